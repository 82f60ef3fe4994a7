/*
 * Renders a flat bar as a single quad built in Awake. SetValue sets its width from a
 * value-to-maximum ratio, and its colour comes from vertex colours. Position and colour changes go
 * through SetPosition and RefreshColors, and DestroyResourceBar removes both the mesh and the
 * object. The object needs a MeshFilter, and the bar has no size until SetValue runs.
 */
using System;
using UnityEngine;

public class ResourceBar : MonoBehaviour
{
	private Mesh lmesh;

	private Vector3 position;

	private const float HEIGHT = 2f;

	public float WIDTH = 20f;

	[NonSerialized]
	public Color barColor = Color.white;

	[NonSerialized]
	public Color unusedBarColor = new Color(0f, 0f, 0f, 0f);

	[NonSerialized]
	public Color borderColor = Color.white;

	private const float ATLAS_WIDTH = 128f;

	private const float ATLAS_HEIGHT = 11f;

	private const float BORDER_Z = 0f;

	private const int SEGMENTS = 10;

	private void Awake()
	{
		lmesh = new Mesh();
		// The four corners in use all start at the origin, so the bar is invisible until SetValue
		// places them.
		Vector3[] vertices = (lmesh.vertices = new Vector3[8]);
		vertices[0] = new Vector3(0f, 0f, 0f);
		vertices[1] = new Vector3(0f, 0f, 0f);
		vertices[2] = new Vector3(0f, 0f, 0f);
		vertices[3] = new Vector3(0f, 0f, 0f);
		Color[] colors = new Color[8];
		colors[0] = barColor;
		colors[1] = barColor;
		colors[2] = barColor;
		colors[3] = barColor;
		lmesh.colors = colors;
		Vector2[] uvs = new Vector2[8];
		// Every UV samples the same texel, so the tint comes from the vertex colours.
		uvs[0] = new Vector2(1f, 1f);
		uvs[1] = new Vector2(1f, 1f);
		uvs[2] = new Vector2(1f, 1f);
		uvs[3] = new Vector2(1f, 1f);
		lmesh.uv = uvs;
		int[] triangles = new int[12];
		// Once SetValue runs, the corners are 0 top-left, 1 bottom-left, 2 top-right and 3
		// bottom-right.
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;
		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;
		lmesh.triangles = triangles;
		GetComponent<MeshFilter>().sharedMesh = lmesh;
		base.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
	}

	/// <summary>
	/// barColor is copied into the mesh only here and in Awake, so a change to it shows only after
	/// this call.
	/// </summary>
	public void RefreshColors()
	{
		Color[] colors = new Color[8];
		colors[0] = barColor;
		colors[1] = barColor;
		colors[2] = barColor;
		colors[3] = barColor;
		lmesh.colors = colors;
	}

	public void SetValue(float val, float maxValue)
	{
		// 0 of 0 shows an empty bar, and any value with a maximum of 0 shows a full bar. There is
		// no clamping: 5 of 10 with WIDTH 20 gives 10 units, while 15 of 10 gives 30.
		if (val == 0f && maxValue == 0f) {
			maxValue = 1f;
		} else if (maxValue == 0f) {
			maxValue = val;
		}
		float barWidth = (val / maxValue * WIDTH);
		Vector3[] vertices = lmesh.vertices;
		vertices[0] = new Vector3(0f, 2f, 0f);
		vertices[1] = new Vector3(0f, 0f, 0f);
		vertices[2] = new Vector3(barWidth, 2f, 0f);
		vertices[3] = new Vector3(barWidth, 0f, 0f);
		lmesh.vertices = vertices;
		lmesh.RecalculateBounds();
	}

	public void DestroyResourceBar()
	{
		// The mesh was made with new Mesh, which destroying the GameObject does not free, so it is
		// destroyed separately.
		UnityEngine.Object.Destroy(lmesh);
		UnityEngine.Object.Destroy(gameObject);
	}

	public void SetPosition(Vector3 pos)
	{
		position = pos;
		base.transform.localPosition = position;
	}
}
