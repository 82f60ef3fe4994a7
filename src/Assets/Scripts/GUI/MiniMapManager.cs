using UnityEngine;

/// <summary>
/// Shows a preview of a freshly generated map next to the pointer, plus a size label, whenever a
/// target world is set.
/// </summary>
public class MiniMapManager : MonoBehaviour
{
	private WorldManager _targetWorld;

	public WorldManager targetWorld
	{
		get{ return _targetWorld; }
		// Setting the target rebuilds the preview at once. Setting null or a wormhole hides both
		// the minimap and its label.
		set{ _targetWorld = value; UpdatePreview(); }
	}
	
	void Start ()
	{
	}
	
	private void UpdatePreview ()
	{
		var sizeLabel = UberFind.Find( "UI Root (2D)", "MapSize" ).GetComponent<UILabel>();
		if( targetWorld != null && !targetWorld.wormholeMode )
		{
			this.gameObject.active = true;
			// generate a preview
			var pm = new ProceduralMap( new ProceduralMap.Settings() );
			pm.CreateMap();
			var m = pm.GeneratePreviewTexture( FilterMode.Point );
			
			// use the preview as the UITexture material
			GetComponent<UITexture>().material.mainTexture = m;
			
			// get texture dimensions (larger than the map, since we pad it)
			float w = pm.GAMESPACE_WIDTH * 1.5f;
			float h = pm.GAMESPACE_HEIGHT * 1.5f;

			// resize the minimap to be representative of the map dimensions
			this.transform.localScale = new Vector3( w, h, 1 );
			
			// position it so it fits on whichever side of the screen it opened on
			var mouse = Input.mousePosition;
			float px, py;
			// On the left half the texture starts 10 units right of the anchor. On the right half
			// it ends 10 units left of it. For example, w = 150 gives px = -160.
			if( mouse.x < Screen.width/2 )
				px = 10;
			else
				px = -10 - w;
			if( mouse.y < Screen.height/2 )
				py = 10 + h;
			else
				py = -10;
			this.transform.localPosition = new Vector3( px, py, 0 );
			
			// position and show the map size label
			sizeLabel.gameObject.active = true;
			sizeLabel.text = pm.GAMESPACE_WIDTH + "x" + pm.GAMESPACE_HEIGHT;
			// Centres the label under the texture, 6 units above its bottom edge, at z -1.
			sizeLabel.transform.localPosition = new Vector3( px + w / 2, py-h+6, -1 );
		}
		else
		{
			GetComponent<UITexture>().material.mainTexture = null;
			this.gameObject.active = false;
			sizeLabel.gameObject.active = false;
		}
	}
}
