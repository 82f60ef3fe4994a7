/*
 * Draws one tile of a terrain texture atlas on a unit quad built in Awake, and lets the player
 * pick the tile that one terrain height uses. Setting selectedTexture re-maps the quad's UVs and
 * moves the shared selection box here through OnPress. It then writes the choice into the
 * terrain's texture table at textureHeight. Awake must run before the setter, because it adds the
 * MeshFilter that UpdateUVS reads.
 */
using UnityEngine;

public class ChosenTexture : MonoBehaviour
{
	/// <summary>
	/// Slot index into the terrain's texture table; it is also handed to the selection box as its
	/// position.
	/// </summary>
	public int textureHeight;
	Material material1;
	Material material2;
	public bool showAll;
	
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
			UpdateUVS();
			OnPress(true);
			GameSpace.instance.terrain.terrainTextures[textureHeight] = _selectedTexture;
		}
	}
	
	void Awake()
	{
		material1 = (Material) Resources.Load("TerrainTextureAtlas");
		material2 = (Material) Resources.Load("TerrainTextureAtlas2");
		CreateMesh();
		transform.renderer.material = material1;
	}
	
	public void OnPress(bool isDown)
	{
		if (isDown)
		{	
			GameObject currentTextureSelectionBox = GameObject.Find("CurrentTextureSelectionBox");
			CurrentTextureSelectionBoxScript textureSelecter = currentTextureSelectionBox.GetComponent<CurrentTextureSelectionBoxScript>();
			textureSelecter.selectedTexture = textureHeight;
		}
	}
	
	void UpdateUVS()
	{
		// Tiles 0 to 63 use the material of a UITexture found under the UI root, and tiles 64 and
		// up use the second loaded atlas.
		if(selectedTexture<64)
		transform.renderer.material = UberFind.Find("UI Root (2D)","TTA1DynamicBackground").GetComponent<UITexture>().material;
		else transform.renderer.material = material2;
		
		Mesh mesh = ((MeshFilter)gameObject.transform.gameObject.GetComponent(typeof(MeshFilter))).mesh;
		Vector2[] uvs = new Vector2[4];
		
		int x = selectedTexture;
		if(x>=64)
		x-=64;
		
		// Each atlas is an 8 by 8 grid of cells 0.125 wide. For example, tile 70 becomes 6 after
		// subtracting 64, giving column 6 and row 0, so the bottom-left UV is (0.75, 0).
		float uvs_bottom_left_x = (x%8) * 0.125F;
		float uvs_bottom_left_y = (int)(x/8) * 0.125F;
		
		uvs[0] = new Vector2(uvs_bottom_left_x, uvs_bottom_left_y);// bottom left
		uvs[1] = new Vector2(uvs_bottom_left_x + 0.125F, uvs_bottom_left_y);// bottom right
		uvs[2] = new Vector2(uvs_bottom_left_x + 0.125F, uvs_bottom_left_y + 0.125F);// top right
		uvs[3] = new Vector2(uvs_bottom_left_x, uvs_bottom_left_y + 0.125F); // top left
		mesh.uv = uvs;
	}
	
	void CreateMesh()
	{	
		MeshFilter meshFilter = (MeshFilter)gameObject.transform.gameObject.AddComponent(typeof(MeshFilter));
		gameObject.transform.gameObject.AddComponent(typeof(MeshRenderer));
		Mesh mesh = new Mesh();
		mesh.name = name+ "Mesh";
		Vector3[] vertices = new Vector3[4];
		Vector2[] uvs = new Vector2[4];
		int[] triangles = new int[6];

		vertices[0] = new Vector3(0, 0, 0);
		vertices[1] = new Vector3(1, 0, 0);
		vertices[2] = new Vector3(1, 1, 0);
		vertices[3] = new Vector3(0, 1, 0);

		// showAll maps the whole atlas onto the quad; otherwise only the first cell shows until a
		// tile is selected.
		if(showAll==true)
		{
			uvs[0] = new Vector2(0, 0);// bottom left
			uvs[1] = new Vector2(1, 0);// bottom right
			uvs[2] = new Vector2(1, 1);// top right
			uvs[3] = new Vector2(0, 1); // top left
		}
		else
		{
			uvs[0] = new Vector2(0, 0);// bottom left
			uvs[1] = new Vector2(0.125F, 0);// bottom right
			uvs[2] = new Vector2(0.125F, 0.125F);// top right
			uvs[3] = new Vector2(0, 0.125F); // top left
		}
		
		triangles[0] = 0;
		triangles[1] = 3;
		triangles[2] = 1;
		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;

		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		meshFilter.sharedMesh = mesh;
		
		mesh.RecalculateBounds();
	}

}
