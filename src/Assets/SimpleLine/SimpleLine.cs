using UnityEngine;

public class SimpleLine : MonoBehaviour
{
	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;

	/// <summary>
	/// UV strip covers x 52..66 of the 128-wide atlas at full height.
	/// </summary>
	private float uvx = 52 / ATLAS_WIDTH;
	private float uvy;
	private float uvwidth = 14 / ATLAS_WIDTH;
	private float uvheight = 1f;

	// lines are created on their sides, not upright.
	public Vector3 start = new Vector3(0,0,0);
	public Vector3 end = new Vector3(0,0,0);
	public float startWidth = 1;
	public float endWidth = 1;
	public Color startColor = Color.white;
	public Color endColor = Color.white;

	private Mesh lmesh;



	private bool _enabled;


	/// <summary>
	/// Hides Behaviour.enabled: setting it toggles only the renderer, so Update keeps running.
	/// </summary>
	public new bool enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			renderer.enabled = value;
			_enabled = value;
		}
	}


	/// <summary>
	/// Starting at -1 makes sure the first SetPositions call never matches the cache.
	/// </summary>
	private float lastSW = -1;
	private float lastEW = -1;
	private Vector3 lastS;
	private Vector3 lastE;

	private void Awake()
	{
		lmesh = new Mesh();
		
		Vector3[] vertices = new Vector3[4];
		lmesh.vertices = vertices;
		
		Color[] colors = new Color[4];
		lmesh.colors = colors;
		
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(uvx, uvy + uvheight);
		uvs[1] = new Vector2(uvx, uvy);
		uvs[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
		uvs[3] = new Vector2(uvx + uvwidth, uvy);
		lmesh.uv = uvs;
		
		
		// there are two triangles per quad, and we need three points to draw one. 
		// remember to list them in the correct order.
		int[] triangles = new int[6];
		
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;

		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;
		
		
		lmesh.triangles = triangles;
		
		GetComponent<MeshFilter>().sharedMesh = lmesh;

		SetPositions(start, end, startWidth, endWidth);
	}

	public void Update()
	{
		SetPositions(start, end, startWidth, endWidth);	
	}

	public void SetPositions(Vector3 s, Vector3 e, float sw, float ew)
	{ 
		// Skips the rebuild when no end point or width changed, so a change to startColor or
		// endColor alone is applied only with the next geometry change.
		if(sw == lastSW && ew == lastEW && s == lastS && e == lastE)
			return;
			
		lastSW = sw;
		lastEW = ew;
		lastS = s;
		lastE = e;
		
		// Halved because each side sits half the width away from the centre line.
		sw = sw / 2;
		ew = ew / 2;

		// the cross product of the normalized vector of the line and the vector <0,0,1>
		// gives us the vector in the direction of the lines side. 
		// <(ay*bz - by*az), (az*bx - bz*ax), (ax*by - bx*ay)>

		Vector3 l = (new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0));
		l.Normalize();

		// the z component of this vector will always be zero, so I'm not including it.
		Vector3[] vertices = lmesh.vertices;
		// (l.y, -l.x) is a perpendicular; e.g. a line along +x with width 2 puts vertex 0 at s.y-1
		// and vertex 1 at s.y+1.
		vertices[0] = new Vector3(s.x + (l.y * sw), s.y - (l.x * sw), s.z);
		vertices[1] = new Vector3(s.x - (l.y * sw), s.y + (l.x * sw), s.z);
		vertices[2] = new Vector3(e.x + (l.y * ew), e.y - (l.x * ew), e.z);
		vertices[3] = new Vector3(e.x - (l.y * ew), e.y + (l.x * ew), e.z);

		lmesh.vertices = vertices;
		
		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		
		lmesh.colors = colors;
		
		lmesh.RecalculateBounds();

	}
}
