/*
 * Builds a textured quad, once only, that previews the map for a GUID. SetGUID either decompresses
 * a stored map from Resources or generates a procedural one. It then renders the map's preview
 * texture and sizes the quad to the map's gamespace dimensions.
 */
using System;
using SevenZip.Compression.LZMA;
using System.IO;
using System.Xml;
using UnityEngine;

public class MapPreviewManager : MonoBehaviour
{
	[System.NonSerialized]
	public int width, height;
	
	public Color color = Color.white;
	
	private bool initialized = false;
	
	//local vars
	void LateUpdate ()
	{
	}
	
	public void SetGUID(string guid, bool inhibitorPresent)
	{
		// Only the first call does any work.
		if(initialized) {
			return;
		}
		
		GameMap map = null;
		// Stored maps are used only for these SectorManager.ID values and only when a TextAsset
		// exists for the GUID; the asset holds LZMA-compressed map XML.
		if ((SectorManager.ID == 500 || 
			SectorManager.ID == 1 || 
			SectorManager.ID == 5 ||
			SectorManager.ID == 999) && Resources.Load(guid) is TextAsset)
		{
			map = new GameMap();
			
			TextAsset ta = Resources.Load(guid) as TextAsset;
			MemoryStream memstr = new MemoryStream(SevenZipHelper.Decompress(ta.bytes));
			XmlDocument doc = new XmlDocument();
			doc.Load(memstr);
			memstr.Close();
			
			map.ReadXML(doc);
		}
		else
		{
			map = new ProceduralMap(ProceduralMap.GetSettingsForGUID(guid, inhibitorPresent));
			((ProceduralMap)map).CreateMap();
		}
		
		Texture2D preview = map.GeneratePreviewTexture(FilterMode.Bilinear); //generate preview texture
		
		width = map.GAMESPACE_WIDTH; //allow access to gamespace width and height
		height = map.GAMESPACE_HEIGHT;
		
		MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
		mr.material = new Material(Shader.Find("Sprite/Vertex Colored, Fast"));
		
		Mesh mesh = gameObject.AddComponent<MeshFilter>().mesh;
		                  
		mesh.Clear();
		// The quad is centred on x and rises from y=0. width/2 is integer division, so a width of
		// 101 spans -50 to 50.
		mesh.vertices = new Vector3[] {
			new Vector3(-width/2,0,0),
			new Vector3(width/2,0,0),
			new Vector3(width/2,height,0),
			new Vector3(-width/2,height,0)
			};
		                        
		mesh.uv = new Vector2[] {
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(1, 1),
			new Vector2(0, 1)
			};
		
		mesh.triangles = new int[] {0,1,2, 2,3,0};
		
		// Vertex colors tint the texture with color as it is at the time of this call.
		mesh.colors = new Color[] {color, color, color, color};
		
		mr.material.mainTexture = preview;
		
		initialized = true;
	}
}
