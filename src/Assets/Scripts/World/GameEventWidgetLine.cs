using UnityEngine;

/// <summary>
/// a mesh based canvas for drawing lines in screen space.
/// </summary>
public class GameEventWidgetLine : MonoBehaviour
{
	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;
	
	/// <summary>
	/// Samples a 14-pixel-wide strip starting at x = 18 of the 128-pixel atlas, using the full
	/// height (uvheight = 1).
	/// </summary>
	private float uvx = 18f / ATLAS_WIDTH;
	private float uvwidth = 14f / ATLAS_WIDTH;
	private float uvy = 0;
	private float uvheight = ATLAS_HEIGHT / ATLAS_HEIGHT;
	
	private Mesh lmesh;
	
	private GlowLineManager glowLineManager;
	
	[System.NonSerialized]
	public Color startColor = new Color( 1f, 1f, 1f );
	[System.NonSerialized]
	public Color endColor = new Color( 1f, 0.5f, 0.45f );
	
	private bool _enabled = false;
	public bool enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			// The renderer is touched only on an actual change.
			if( (renderer.enabled && !value) || (!renderer.enabled && value) )
			{
				renderer.enabled = value;
				_enabled = value;
			}
		}
	}
	
	void Awake()
	{
		lmesh = new Mesh();
		
		Vector3[] vertices = new Vector3[4];
		lmesh.vertices = vertices;
		
		// The colour array must exist before RefreshColors reads it back and fills it.
		Color[] colors = new Color[4];
		lmesh.colors = colors;
		RefreshColors();
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2( uvx, uvy+uvheight );
		uv[1] = new Vector2( uvx, uvy );
		uv[2] = new Vector2( uvx+uvwidth, uvy+uvheight );
		uv[3] = new Vector2( uvx+uvwidth, uvy );
		lmesh.uv = uv;
		
		int[] triangles = new int[6];
		triangles[0] = 0; // top, left
		triangles[1] = 1; // bottom, left
		triangles[2] = 2; // top, right
		
		triangles[3] = 1; // bottom, left
		triangles[4] = 3; // bottom, right
		triangles[5] = 2; // top, right
		lmesh.triangles = triangles;
		
		GetComponent< MeshFilter >().sharedMesh = lmesh;
	}
	
	public void RefreshColors()
	{
		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		lmesh.colors = colors;
	}
	
	/// The width is the width IN PIXELS on screen, not in world geered units! I.e. don't set this to 3 and wonder why it's really tiny (should be 20 maybe)
	public void SetPositions( Vector3 s, Vector3 e, float w )
	{
		// Skips the rebuild when nothing has changed. lastW starts at -1, so the first call always
		// builds the mesh.
		if( w == lastW && s == lastS && e == lastE )
			return;
		lastW = w;
		lastS = s;
		lastE = e;
		// Half the width goes on each side of the centre line.
		w = w/2;
		
		Vector3 inc = new Vector3( e.x, e.y, 0f ) - new Vector3( s.x, s.y, 0f );
		// Only xy is used for direction. If s and e coincide in xy, the vector normalizes to zero
		// and the quad collapses.
		inc.Normalize();
		
		Vector3[] vertices = lmesh.vertices;
		// (inc.y, -inc.x) is perpendicular to the line. For example, a horizontal line with w = 20
		// gets corners 10 above and 10 below.
		vertices[0] = new Vector3( s.x + inc.y * w, s.y - inc.x * w, s.z );
		vertices[1] = new Vector3( s.x - inc.y * w, s.y + inc.x * w, s.z );
		vertices[2] = new Vector3( e.x + inc.y * w, e.y - inc.x * w, e.z );
		vertices[3] = new Vector3( e.x - inc.y * w, e.y + inc.x * w, e.z );
		lmesh.vertices = vertices;
		
		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		lmesh.colors = colors;
		
		// Bounds are recalculated so the mesh is not culled at its old extent.
		lmesh.RecalculateBounds();
	}
	
	// position cache so we don't rebuild lines if we don't need to
	private float lastW = -1;
	private Vector3 lastS, lastE;
}
