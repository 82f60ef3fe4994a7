/*
 * Draws a line as a textured quad between two points, with a child glow line drawn wider and
 * pulsing. Awake builds a four-vertex mesh whose UVs take a 14-pixel-wide column starting at x 18
 * of the 128-wide atlas. SetPositions rebuilds the vertices and colors only when the ends or the
 * width change.
 */
using System;
using UnityEngine;

public class TotemLineManager : MonoBehaviour
{
    const float ATLAS_WIDTH = 128;
    const float ATLAS_HEIGHT = 11;

	[NonSerialized]
	public Color startColor = Color.white;
	[NonSerialized]
	public Color endColor = Color.white;
	float uvx = 18/ATLAS_WIDTH;
	float uvy = 0;
	float uvwidth = 14/ATLAS_WIDTH;
	float uvheight = 1;
	Mesh lmesh;
	float lastW = -1;
	
	GlowLineManager glowLineManager;
	int setCount;
	
	bool _enabled;
	/// <summary>
	/// Shows or hides this renderer and the glow line together.
	/// </summary>
	public bool enabled {
		get {
			return _enabled;
		}
		set {
			this.renderer.enabled = value;
			if (glowLineManager != null) {
				glowLineManager.renderer.enabled = value;
			}
			_enabled = value;
		}
	}

	Vector3 lastS;
	Vector3 lastE;

	void Awake ()
	{
		lmesh = new Mesh ();
		Vector3[] vertices = new Vector3[4];
		lmesh.vertices = vertices;
		Color[] colors = new Color[4];
		lmesh.colors = colors;
		Vector2[] uvs = new Vector2[4];
		uvs [0] = new Vector2 (uvx, uvy + uvheight);
		uvs [1] = new Vector2 (uvx, uvy);
		uvs [2] = new Vector2 (uvx + uvwidth, uvy + uvheight);
		uvs [3] = new Vector2 (uvx + uvwidth, uvy);
		lmesh.uv = uvs;
		int[] triangles = new int[6];
		triangles [0] = 0;
		triangles [1] = 1;
		triangles [2] = 2;
		triangles [3] = 1;
		triangles [4] = 3;
		triangles [5] = 2;
		lmesh.triangles = triangles;
		
		GetComponent<MeshFilter> ().sharedMesh = lmesh;
		glowLineManager = transform.Find ("GlowLine").GetComponent<GlowLineManager> ();
		glowLineManager.startColor = new Color (0.5f, 1, 0f);
		glowLineManager.endColor = new Color (1f, 1, 0f);
	}

	public void SetPositions (Vector3 s, Vector3 e, float w)
	{
		// The glow width pulses with the sine of the call count, adding 0 to 6 on top of w + 5;
		// the glow updates on every call, before the unchanged check.
		float glowFactor = (Mathf.Sin (setCount) + 1f) * 3;
		glowLineManager.SetPositions (s, e, w + 5 + glowFactor);
		setCount++;
		// Colors are rewritten only when the geometry changes, so a new startColor or endColor
		// alone does not show.
		if (w == lastW && s == lastS && e == lastE) {
			return;
		}
		lastW = w;
		lastS = s;
		lastE = e;
		w = w / 2;
		Vector3 v = new Vector3 (e.x, e.y, 0) - new Vector3 (s.x, s.y, 0);
		v.Normalize ();
		Vector3[] vertices = lmesh.vertices;
		// Each end is offset by ±w/2 along the perpendicular of the 2D direction; a horizontal
		// line of width 4 puts vertices 2 units above and below each end.
		vertices [0] = new Vector3 (s.x + v.y * w, s.y - v.x * w, s.z);
		vertices [1] = new Vector3 (s.x - v.y * w, s.y + v.x * w, s.z);
		vertices [2] = new Vector3 (e.x + v.y * w, e.y - v.x * w, e.z);
		vertices [3] = new Vector3 (e.x - v.y * w, e.y + v.x * w, e.z);
		lmesh.vertices = vertices;
		Color[] colors = lmesh.colors;
		colors [0] = startColor;
		colors [1] = startColor;
		colors [2] = endColor;
		colors [3] = endColor;
		lmesh.colors = colors;
		lmesh.RecalculateBounds ();
	}
}
