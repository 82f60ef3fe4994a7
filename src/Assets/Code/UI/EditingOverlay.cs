/*
 * Loads a unit image into custom slot 0, logging when it fails.
 */
using UnityEngine;

public class EditingOverlay
{
	public void LoadUnitImage(string fileName)
	{
		if (!GameSpace.instance.customImages.LoadUnitImage(0, fileName))
		{
			Debug.Log("Could not load image: " + fileName);
		}
	}
}
