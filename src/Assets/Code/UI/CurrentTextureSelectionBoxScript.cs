/*
 * Moves a highlight box over the chosen texture slot and, in the atlas view, a second box over
 * that slot's atlas tile. Setting selectedTexture repositions both boxes. The slot's ChosenTexture
 * is found by the object name "ChosenTexture" plus the slot number.
 */
using UnityEngine;

public class CurrentTextureSelectionBoxScript : MonoBehaviour
{
	public GameObject terrainTextureSelectionBoxObject;
	
	int _selectedTexture;
	public int selectedTexture
	{
		get
		{
			return _selectedTexture;
		}
		set
		{
			_selectedTexture = value;

			// Slots are 74 units apart with a 3-unit offset; for example, slot 2 puts the box at x
			// = 145.
			int x = _selectedTexture * 74 - 3;
			int y = -3;

			transform.localPosition = new Vector3(x, y, transform.localPosition.z);
			ChosenTexture chosenTexture = GetChosenTexture();
			if(chosenTexture != null)
			{
				int th = chosenTexture.selectedTexture;

				GameObject box = terrainTextureSelectionBoxObject;
				if(box != null)
				{
					if(th >= 64)
						th -= 64;
					
					// Uses the same 8 by 8 grid as the atlas UVs at 50 units per cell, with tiles
					// above 63 folded onto the second atlas.
					x = (th%8)*50;
					y = (int)(th/8)*50;
					box.transform.localPosition = new Vector3(x, y, box.transform.localPosition.z);
					
					GameObject go1 = GameObject.Find("TerrainTextureAtlas1");
					GameObject go2 = GameObject.Find("TerrainTextureAtlas2");
					
					// The atlas box stays visible only when the atlas object holding the tile has
					// a local x of 0.
					if(go1.transform.localPosition.x == 0 && chosenTexture.selectedTexture < 64)
					{
						box.active = true;
					}
					else if(go2.transform.localPosition.x == 0 && chosenTexture.selectedTexture >= 64)
					{
						box.active = true;
					}
					else
					{
						box.active = false;
					}
				}
			}
		}
	}
	void Awake()
	{
		
	}
	
	public int GetLevel()
	{
		return GetChosenTexture().textureHeight;
	}
	
	public ChosenTexture GetChosenTexture()
	{
		GameObject g = GameObject.Find("ChosenTexture"+_selectedTexture);
		if(g != null)
		{
			ChosenTexture b = g.GetComponent<ChosenTexture>();
			return b;
		}
		else
		{
			return null;
		}
	}
}
