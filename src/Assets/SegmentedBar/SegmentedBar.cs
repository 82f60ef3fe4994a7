/*
 * Draws a horizontal bar as one mesh with eight vertices, made of two quads. The left quad runs
 * from 0 to the filled width in barColor, and the right quad runs from there to WIDTH in
 * unusedBarColor. Awake builds the mesh, SetValue moves the edge the two quads share,
 * RefreshColors applies color changes, and Update holds the bar at the position given by
 * SetPosition.
 */
using UnityEngine;

// Creates a segmented health bar as a mesh
public class SegmentedBar : MonoBehaviour
{
	private Mesh lmesh;

	private Vector3 position;

	[System.NonSerialized]
	public Color barColor = Color.white;
	[System.NonSerialized]
	public Color unusedBarColor = Color.black;
	[System.NonSerialized]
	public Color borderColor = Color.white;

	private void Awake()
	{
		// The platform is checked once here, so HalfPixelOffset can test a stored flag each frame.
		mIsWindows =( Application.platform == RuntimePlatform.WindowsEditor || 
				      Application.platform == RuntimePlatform.WindowsPlayer ||
				      Application.platform == RuntimePlatform.WindowsWebPlayer);

		Vector3[] vertices = new Vector3[8];
		lmesh = new Mesh();
		lmesh.vertices = vertices;
		
		
		vertices[0] = new Vector3(0,0,0);
		vertices[1] = new Vector3(0,0,0);
		vertices[2] = new Vector3(0,0,0);
		vertices[3] = new Vector3(0,0,0);
		vertices[4] = new Vector3(0,0,0);
		vertices[5] = new Vector3(0,0,0);
		vertices[6] = new Vector3(0,0,0);
		vertices[7] = new Vector3(0,0,0);

		Color[] colors = new Color[8];
		// Vertices 0-3 are the filled quad and 4-7 the unused quad. The colors are taken from the
		// fields as they are at Awake, so later changes need RefreshColors.
		colors[0] = barColor;
		colors[1] = barColor;
		colors[2] = barColor;
		colors[3] = barColor;
		colors[4] = unusedBarColor;
		colors[5] = unusedBarColor;
		colors[6] = unusedBarColor;
		colors[7] = unusedBarColor;
		lmesh.colors = colors;
		
		Vector2[] uvs = new Vector2[8];
		for(int i = 0; i < 8; i++)
		{
			// All vertices sample the same texture point, so the vertex colors set each quad's
			// color.
			uvs[i] = new Vector2(1,1);
		}
		lmesh.uv = uvs;
		
		
		// there are two triangles per quad, and we need three points to draw one. 
		// remember to list them in the correct order.
		int[] triangles = new int[12];
		
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;

		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;
		
		triangles[6] = 4;
		triangles[7] = 5;
		triangles[8] = 6;
		
		triangles[9] = 5;
		triangles[10] = 7;
		triangles[11] = 6;
		
		lmesh.triangles = triangles;
		
		GetComponent<MeshFilter>().sharedMesh = lmesh;
		
		
		transform.localScale = new Vector3(0.5f,0.5f,1);
	}

	public void RefreshColors()
	{
		Color[] colors = new Color[8];
		colors[0] = barColor;
		colors[1] = barColor;
		colors[2] = barColor;
		colors[3] = barColor;
		colors[4] = unusedBarColor;
		colors[5] = unusedBarColor;
		colors[6] = unusedBarColor;
		colors[7] = unusedBarColor;
		lmesh.colors = colors;
	}

	private const float WIDTH = 62f;
	private const float HEIGHT = 6f;

	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;
	private const float BORDER_Z = 0f;


	private const int SEGMENTS = 10;

	public void SetValue(float val, float maxValue, bool segmented = false)
	{
		// A zero max is replaced before the division below. 0 of 0 gives an empty bar, and any
		// other value over a max of 0 gives a full bar.
		if(val == 0 && maxValue == 0)
		{
			maxValue = 1.0f;
		}
		else if(maxValue == 0)
		{
			maxValue = val;
		}
		
		float w;
		if(segmented)
		{
			// Each segment is 6 units wide. For example, 5 of 10 gives segment 5 and width 36. A
			// value equal to max gives segment 10, clamped to 9, so the width is 60. A value of 0
			// always gives width 0.
			int glowSegment = (int)((val / maxValue) * SEGMENTS);
			if(glowSegment == SEGMENTS)
			{
				glowSegment = SEGMENTS - 1;
			}
			w = (glowSegment*6)+6;
			if(val == 0)
				w = 0;
		}
		else
		{
			// The fill is continuous: 5 of 10 gives 31 of the 62 units.
			w = (val / maxValue) * WIDTH;
		}
		
		
		// set up what the graphics will be

		Vector3[] vertices = lmesh.vertices;
		// Both quads share the x = w edge, so the filled part and the unused part meet with no
		// gap.
		vertices[0] = new Vector3(0,HEIGHT,0);
		vertices[1] = new Vector3(0,0,0);
		vertices[2] = new Vector3(w,HEIGHT,0);
		vertices[3] = new Vector3(w,0,0);
		vertices[4] = new Vector3(w,HEIGHT,0);
		vertices[5] = new Vector3(w,0,0);
		vertices[6] = new Vector3(WIDTH,HEIGHT,0);
		vertices[7] = new Vector3(WIDTH,0,0);
		lmesh.vertices = vertices;

		lmesh.RecalculateBounds();
	}

	public void DestroySegmentedBar()
	{
		// Destroys the mesh built in Awake as well as the object.
		Destroy(GetComponent<MeshFilter>().sharedMesh);
		Destroy(gameObject);
	}

	public void SetPosition(Vector3 pos)
	{
		position = pos;
	}

	private void Update()
	{
		// Restoring the stored local position each frame stops the half-pixel shift from adding up
		// over frames.
		transform.localPosition = position;
		HalfPixelOffset();
	}

	private bool mIsWindows;
	private void HalfPixelOffset(){
		if(mIsWindows){
			// Using world coords
			Vector3 v = Camera.mainCamera.WorldToScreenPoint(transform.position);
			
			// Rounding the position works to reduce gaps in boarders. But the line is not as bright as we would want it to be.
			v.x = Mathf.RoundToInt( v.x );
			v.y = Mathf.RoundToInt( v.y );
			
			// Offset half a pixel.
			v.x -= 0.5f;
			v.y += 0.5f;
			
			// Back in world space, the bar sits on a whole pixel, shifted half a pixel left and
			// up.
			v = Camera.mainCamera.ScreenToWorldPoint( v );
			transform.position = v;
		}
	}
}
