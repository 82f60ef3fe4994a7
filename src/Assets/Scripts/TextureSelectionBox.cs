/*
 * Draws one cell of an 8-by-8 atlas on a unit quad. Awake builds the quad and loads the
 * TerrainTextureAtlas material, a press opens the texture picker panel, and assigning
 * selectedTexture moves the quad's UVs to that cell. CreateMesh must run before selectedTexture is
 * set, because UpdateUVS reads the MeshFilter it adds.
 */
using UnityEngine;

public class TextureSelectionBox : MonoBehaviour
{
	private int _selectedTexture;
	public int selectedTexture
	{
		get{return _selectedTexture;}
		set{
			_selectedTexture = value;
			UpdateUVS();
		}
	}
	
	void Awake() 
	{
		CreateMesh();
	}
	
	public void OnPress(bool isDown)
	{
		if(isDown)
		{
			GameSpace.instance.texturePickerPanel.SetActiveRecursively(true);
		}
	}
	
	private void UpdateUVS()
	{
		Mesh mesh = ((MeshFilter)this.transform.gameObject.GetComponent(typeof(MeshFilter))).mesh;
		
		Vector2[] uvs = new Vector2[4];
		
		// The index splits into a column and a row, each 1/8 of the atlas; texture 10 gives u 0.25
		// and v 0.125.
		float u = (selectedTexture % 8) * 0.125f;
		float v = (selectedTexture / 8) * 0.125f;
		
	    uvs[0] = new Vector2(u, v);
		uvs[1] = new Vector2(u + 0.125f, v);
		uvs[2] = new Vector2(u + 0.125f, v + 0.125f);
		uvs[3] = new Vector2(u, v + 0.125f);
		
		mesh.uv = uvs;
	}
	
	private void CreateMesh()
	{
		MeshFilter meshFilter = (MeshFilter)this.transform.gameObject.AddComponent(typeof(MeshFilter));
		this.transform.gameObject.AddComponent(typeof(MeshRenderer));
		
		Mesh mesh = new Mesh();
		mesh.name = this.name + "Mesh";
		
		Vector3[] vertices = new Vector3[4];
		Vector2[] uvs = new Vector2[4];
		int[] tris = new int[6];
		
		vertices[0] = new Vector3(0,0,0);
		vertices[1] = new Vector3(1,0,0);
		vertices[2] = new Vector3(1,1,0);
		vertices[3] = new Vector3(0,1,0);
		
		uvs[0] = new Vector2(0,0);
		uvs[1] = new Vector2(1,0);
		uvs[2] = new Vector2(1,1);
		uvs[3] = new Vector2(0,1);
		
		// Triangles 0-3-1 and 1-3-2 wind clockwise as seen from the negative z side, which Unity
		// renders as the front face.
		tris[0] = 0;
		tris[1] = 3;
		tris[2] = 1;
		tris[3] = 1;
		tris[4] = 3;
		tris[5] = 2;
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = tris;
		
		mesh.RecalculateNormals();
		
		meshFilter.sharedMesh = mesh;
		
		mesh.RecalculateBounds();
		
		this.transform.renderer.material = (Material)Resources.Load("TerrainTextureAtlas");
	}
}
