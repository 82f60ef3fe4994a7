/*
 * Builds a one-quad mesh at startup and, when fullScreen is set, rescales and moves it each frame
 * so it covers the main camera's view at the far clip plane. Start must run first: it caches the
 * camera that LateUpdate reads, and in full-screen mode it forces the quad to a unit square so the
 * scale set in LateUpdate is its size.
 */
using UnityEngine;

public class BackgroundQuadManager : MonoBehaviour
{
    public Material material;
    public bool fullScreen;
	public float width = 1f;
	public float height = 1f;
	public Color color = Color.white;
	public float parallax;
	public float zOffset;
	
	
	private Camera mainCamera;
	
	void LateUpdate() 
	{
		if(fullScreen)
		{
			// Position and scale the image to be full screen with the camera at the edge of the map
			
			float scaleRatio = mainCamera.orthographicSize/(Screen.height/2);
		
			// The quad is made 512 pixels larger than the screen in each direction. For example,
			// an 800-pixel-wide screen at ratio 0.0167 gives an x scale of about 21.9.
			transform.localScale = new Vector3(scaleRatio * ((float)Screen.width + 512), scaleRatio * ((float)Screen.height + 512), 1.0f);
			
			// Make the background move on the parallax
			
			if(parallax != 0)
			{
				var np = mainCamera.transform.position;
				np.z = 0;
				// The quad's origin is its lower-left corner, so moving it back by half the margin
				// centres it. Subtracting the camera position scaled by parallax makes it trail
				// the camera.
				transform.position = mainCamera.ViewportToWorldPoint(new Vector3(0.0f,0.0f,mainCamera.farClipPlane + zOffset))
					- (np) * parallax + new Vector3(-scaleRatio * 512f/2,-scaleRatio * 512f/2,0);
			}
			else 
			{
				transform.position = mainCamera.ViewportToWorldPoint(new Vector3(-width/2,-height/2,mainCamera.farClipPlane + zOffset));
			}
			
		}
	}
	
	// Sets up the mesh
	
    void Start() 
    {
		mainCamera = Camera.main;
		
		gameObject.AddComponent<MeshRenderer>().material = material;	// mesh renderer
		var mesh = gameObject.AddComponent<MeshFilter>().mesh;	// mesh
		
        mesh.Clear();
		if(fullScreen){ width = 1; height = 1; }
		
		
        mesh.vertices = new Vector3[] {new Vector3(0, 0, 0), new Vector3(width, 0, 0), new Vector3(width, height, 0), new Vector3(0, height, 0)};
		
        mesh.uv = new Vector2[] {new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1)};
		
        mesh.triangles = new int[] {0, 1, 2, 2, 3, 0};
		
		mesh.colors = new Color[] {color, color, color, color};
    }
}
