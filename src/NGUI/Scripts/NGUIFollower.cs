/*
 * Each LateUpdate, keeps this UI object over a world target by projecting the target through its
 * layer's camera to the screen, then back through the UI camera, keeping its own z.
 */
using UnityEngine;

public class NGUIFollower : MonoBehaviour
{
	public Transform target;

	private void LateUpdate()
	{
		if (target == null)
		{
			return;
		}
		Camera worldCam = NGUITools.FindCameraForLayer(target.gameObject.layer);
		Camera uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
		if (worldCam == null || uiCam == null)
		{
			return;
		}
		Vector3 p = uiCam.ScreenToWorldPoint(worldCam.WorldToScreenPoint(target.position));
		transform.position = new Vector3(p.x, p.y, transform.position.z);
	}
}
