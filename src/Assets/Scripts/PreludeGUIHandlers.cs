/*
 * On click, the awaken and skip buttons both load the same scene, Gal; other names do nothing.
 */
using UnityEngine;

public class PreludeGUIHandlers : MonoBehaviour
{
	public void OnClick()
	{
		if (UICamera.lastHit.transform.name == "AwakenButton") Application.LoadLevel("Gal");
		else if (UICamera.lastHit.transform.name == "SkipButton") Application.LoadLevel("Gal");
	}
}
