using UnityEngine;

// The map editor's overlay: the image the file browser picked becomes the map's first custom image (CRPL's "custom0").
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
