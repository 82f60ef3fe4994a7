/*
 * Draws one link between two stars as a four-vertex quad built in code, plus a wider glow line on
 * a child object. Update checks both stars' positions and the colors every frame and rebuilds the
 * quad only when something changed or SetColor forced it. The enabled property hides
 * Behaviour.enabled: it moves the link to z -10000 instead of stopping Update. DestroyPath unlinks
 * it from both stars and frees its mesh.
 */
using UnityEngine;

public class StarPathManager : MonoBehaviour
{
	private const float ATLAS_WIDTH = 128;
	private const float ATLAS_HEIGHT = 11;
	private const float WIDTH = 2;
	
	/// <summary>
	/// UV rectangle within the atlas: u runs from 52/128 to 66/128, and v covers the full 0 to 1
	/// height.
	/// </summary>
	private float uvx = 52/ATLAS_WIDTH;
	private float uvy = 0/ATLAS_HEIGHT;
	private float uvwidth = 14/ATLAS_WIDTH;
	private float uvheight = 11/ATLAS_HEIGHT;

	private Mesh lmesh;

	[System.NonSerialized]
	public StarManager startStar;
	[System.NonSerialized]
	public StarManager endStar;

	[System.NonSerialized]
	public Color startColor = new Color(0.7f,0.7f,0.7f,0.2f);
	[System.NonSerialized]
	public Color endColor = new Color(0.7f,0.7f,0.7f,0.2f);
	private Color lastStartColor = new Color(0.7f,0.7f,0.7f,0.2f);
	private Color lastEndColor = new Color(0.7f,0.7f,0.7f,0.2f);

	[System.NonSerialized]
	public float startX;
	[System.NonSerialized]
	public float startY;
	[System.NonSerialized]
	public float endX;
	[System.NonSerialized]
	public float endY;
	/// <summary>
	/// Cached star coordinates that Update compares against each frame to detect movement.
	/// </summary>
	private float lastStartWorldX = -1;
	private float lastStartWorldY = -1;
	private float lastEndWorldX = -1;
	private float lastEndWorldY = -1;
	
	[System.NonSerialized]
	public bool destroyed;
	/// <summary>
	/// Set by SetColor so that both Update and SetPositions rebuild even when no position changed;
	/// only Update clears it.
	/// </summary>
	private bool forceUpdate = false;
	
	private float lastW = -1;
	private GlowLineManager glowLineManager;

	private bool _enabled;
	public bool enabled {
		get {
			return _enabled;
		}
		set {
			_enabled = value;
			if(_enabled == false) {
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -10000f);
			} else {
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
			}
		}
	}

	public void SetColor(Color c)
	{
		startColor = c;
		endColor = c;
		forceUpdate = true;
	}
	
	public void ResetColor()
	{
		Color col = new Color(0.7f,0.7f,0.7f,0.2f);
		SetColor(col);
	}

	private Vector3 lastS;
	private Vector3 lastE;

	/// <summary>
	/// Vertices 0 and 1 are the start corners and 2 and 3 the end corners, so triangles (0,1,2) and
	/// (1,3,2) cover the quad that SetPositions fills in.
	/// </summary>
	private void Awake()
	{
		lmesh = new Mesh();
		Vector3[] newVertices = new Vector3[4];
		lmesh.vertices = newVertices;
		Color[] colors = new Color[4];
		lmesh.colors = colors;
		Vector2[] newUV = new Vector2[4];
		newUV[0] = new Vector2(uvx, uvy+uvheight);
		newUV[1] = new Vector2(uvx, uvy);
		newUV[2] = new Vector2(uvx+uvwidth, uvy+uvheight);
		newUV[3] = new Vector2(uvx+uvwidth, uvy);
		lmesh.uv = newUV;
		int[] newTriangles = new int[6];
		newTriangles[0] = 0;
		newTriangles[1] = 1;
		newTriangles[2] = 2;
		newTriangles[3] = 1;
		newTriangles[4] = 3;
		newTriangles[5] = 2;
		lmesh.triangles = newTriangles;
		
		// This mesh belongs to this path alone and is destroyed in DestroyPath.
		GetComponent<MeshFilter>().sharedMesh = lmesh;
		
		glowLineManager = transform.Find("GlowLine").GetComponent<GlowLineManager>();
		Color col = new Color(1,1,1,0.1f);
		glowLineManager.startColor = col;
		glowLineManager.endColor = col;
	}

	public void Update()
	{
		if(startStar != null && endStar != null && (forceUpdate || 
		   startStar.transform.localPosition.x != lastStartWorldX ||
		   startStar.transform.localPosition.y != lastStartWorldY ||
		   endStar.transform.localPosition.x != lastEndWorldX ||
		   endStar.transform.localPosition.y != lastEndWorldY ||
		   lastStartColor != startColor ||
		   lastEndColor != endColor)) {
		   lastStartColor = startColor;
		   lastEndColor = endColor;

			lastStartWorldX = startStar.transform.localPosition.x;
			lastStartWorldY = startStar.transform.localPosition.y;
			lastEndWorldX = endStar.transform.localPosition.x;
			lastEndWorldY = endStar.transform.localPosition.y;
		
			SetPositions(
				startStar.transform.localPosition + new Vector3(0,0,0.01f),
				endStar.transform.localPosition + new Vector3(0,0,0.01f),
			                 WIDTH);
			forceUpdate = false;
		}
	}

	/// <summary>
	/// w arrives as the full width and is halved into a side offset. (v.y, -v.x) is perpendicular
	/// to the unit direction; for example, s=(0,0), e=(10,0) and w=2 give corners (0,-1), (0,1),
	/// (10,-1) and (10,1). If s and e share x and y, v normalizes to zero and the quad collapses to
	/// a point.
	/// </summary>
	public void SetPositions(Vector3 s, Vector3 e, float w)
	{
		if(!forceUpdate && w == lastW && s == lastS && e == lastE) {
			return;
		}
		lastW = w;
		lastS = s;
		lastE = e;
		w /= 2f;

		Vector3 v = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
		v.Normalize();

		Vector3[] newVertices = lmesh.vertices;
		newVertices[0] = new Vector3(s.x + v.y * w, s.y - v.x * w, s.z);
		newVertices[1] = new Vector3(s.x - v.y * w, s.y + v.x * w, s.z);
		newVertices[2] = new Vector3(e.x + v.y * w, e.y - v.x * w, e.z);
		newVertices[3] = new Vector3(e.x - v.y * w, e.y + v.x * w, e.z);
		lmesh.vertices = newVertices;

		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		lmesh.colors = colors;
		
		lmesh.RecalculateBounds();
		
		// The glow gets the half-width plus 3, which is 4 for the default width of 2.
		glowLineManager.SetPositions(s,e,w+3);
	}

	/// <summary>
	/// Any star other than startStar, including one not on this path, gets startStar back.
	/// </summary>
	public StarManager GetOtherEnd(StarManager world)
	{
		if(world == startStar) {
			return endStar;
		} else {
			return startStar;
		}
	}

	public float GetDistance()
	{
		float dX = endStar.transform.localPosition.x - startStar.transform.localPosition.x;
		float dY = endStar.transform.localPosition.y - startStar.transform.localPosition.y;
		return Mathf.Sqrt(dX*dX+dY*dY);
	}

	/// <summary>
	/// Unregisters from both stars before destroying, so neither paths list keeps a reference to
	/// the dead object.
	/// </summary>
	public void DestroyPath()
	{
		destroyed = true;
		startStar.RemovePath(this);
		endStar.RemovePath(this);
		Destroy(GetComponent<MeshFilter>().sharedMesh);
		Destroy(gameObject);
	}
}
