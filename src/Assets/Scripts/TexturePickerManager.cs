/*
 * Turns a press on a texture atlas into a texture index and hands it to the chosen selection box.
 */
using UnityEngine;

public class TexturePickerManager : MonoBehaviour
{
	public TexturePickerManager ()
	{}

	public void OnPress(bool isDown)
	{
		if (isDown)
		{
			Vector3 p = transform.InverseTransformPoint(UICamera.lastHit.point);
			// Atlas cells are 50 local units, 8 per row. A hit at (120, 60) gives row 1, column 2,
			// index 10; on the second atlas, 64 is added, giving 74.
			int texture = (int)(p.y / 50) * 8 + (int)(p.x / 50);
			if (name == "TerrainTextureAtlas2")
			{
				texture += 64;
			}
			GameObject.Find("CurrentTextureSelectionBox").GetComponent<CurrentTextureSelectionBoxScript>().GetChosenTexture().selectedTexture = texture;
		}
	}
}
