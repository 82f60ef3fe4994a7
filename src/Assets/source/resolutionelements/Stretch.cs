/*
 * Sets the x scale to the screen width minus both offsets each frame. For example, 1024 - 10 - 20
 * gives 994.
 */
using UnityEngine;

public class Stretch : MonoBehaviour
{
	public int leftOffset;
	public int rightOffset;

	private void Update () {
		Transform my = transform;
		Vector3 scale = my.localScale;
		scale.x = Screen.width - leftOffset - rightOffset;
		my.localScale = scale;
	}
}
