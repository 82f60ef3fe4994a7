using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake builds the mesh, so SetUVs and SetColor must not be called before it has run.
/// </summary>
public class CustomImageManager : MonoBehaviour
{
	// The quad's side in world units at scale 1 (a tower of 3x3 cells).
	public float size = 24f;

	public Color color = Color.white;

	private Mesh mesh;

	void Awake()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		mesh = new Mesh();
		filter.mesh = mesh;
		float h = size / 2f;
		mesh.vertices = new Vector3[] { new Vector3(-h, h, 0f), new Vector3(-h, -h, 0f), new Vector3(h, -h, 0f), new Vector3(h, h, 0f) };
		// Vertices run top-left, bottom-left, bottom-right, top-right, and both triangles are
		// wound clockwise as seen from negative z.
		mesh.triangles = new int[] { 0, 3, 1, 3, 2, 1 };
		SetUVs(new Rect(0f, 0f, 1f, 1f));
		SetColor(color);
	}

	// The atlas rectangle (0..1) the quad shows; the "NONE" image's rectangle shows nothing.
	public void SetUVs(Rect uvs)
	{
		float right = uvs.x + uvs.width;
		float top = uvs.y + uvs.height;
		// UVs follow the same vertex order as the mesh.
		mesh.uv = new Vector2[] { new Vector2(uvs.x, top), new Vector2(uvs.x, uvs.y), new Vector2(right, uvs.y), new Vector2(right, top) };
	}

	public void SetColor(Color c)
	{
		color = c;
		mesh.colors = new Color[] { c, c, c, c };
	}

	// pp: the image is one of the "...pp" slots, which live in the second atlas.
	public void SetMaterial(bool pp)
	{
		GetComponent<Renderer>().material.mainTexture = pp ? GameSpace.instance.customImagePPAtlas : GameSpace.instance.customImageAtlas;
	}
}
