/*
 * Draws a flat strip between two WorldManager objects as a single quad mesh, textured from a
 * 14x11-texel slice of a 128x11 atlas, with a child GlowLineManager drawn wider behind it. Update
 * compares the worlds' local positions and the colors with cached copies each frame and calls
 * SetPositions only when something changed or SetColor set forceUpdate. SetPositions keeps its own
 * cache of endpoints and width. Awake must run before the enabled setter or SetPositions, since it
 * creates the mesh and finds the glow line. DestroyPath unregisters the strip from both worlds and
 * frees the mesh.
 */
using UnityEngine;

public class GalaxyPathManager : MonoBehaviour
{
    const float ATLAS_WIDTH = 128;
    const float ATLAS_HEIGHT = 11;
    const float WIDTH = 2.0f;

    float uvy = 0.0f;
    /// <summary>
    /// Example: the slice starts at atlas column 52, giving u = 52/128 = 0.40625 and width 14/128 =
    /// 0.109375. uvheight is 11/11 = 1, the full atlas height.
    /// </summary>
    float uvx = 52.0f / ATLAS_WIDTH;
    float uvwidth = 14 / ATLAS_WIDTH;
    float uvheight = 11 / ATLAS_HEIGHT;

    Mesh lmesh;

    [System.NonSerialized]
    public WorldManager startWorld;

    [System.NonSerialized]
    public WorldManager endWorld;

    [System.NonSerialized]
    public float startX;

    [System.NonSerialized]
    public float startY;

    [System.NonSerialized]
    public float endX;

    [System.NonSerialized]
    public float endY;

    [System.NonSerialized]
    public Color startColor = new Color(0.7f,0.7f,0.7f,0.2f);

    [System.NonSerialized]
    public Color endColor = new Color(0.7f,0.7f,0.7f,0.2f);

    [System.NonSerialized]
    public bool destroyed = false;

    /// <summary>
    /// Set by SetColor. It makes both Update and SetPositions rebuild even when nothing they cache
    /// has changed.
    /// </summary>
    private bool forceUpdate = false;

    private GlowLineManager glowLineManager;
    private bool _enabled = false;
    /// <summary>
    /// Shows or hides this strip and its glow through their renderers only. Update keeps running
    /// either way.
    /// </summary>
    public bool enabled {
        get { return _enabled; }
        set {
            renderer.enabled = value;
            glowLineManager.renderer.enabled = value;
            _enabled = value;
        }
    }

    public void SetColor ( Color c ) {
        startColor = c;
        endColor = c;
        forceUpdate = true;
    
    }
    public void ResetColor () {
        Color c = new Color( 0.7f,0.7f,0.7f,0.2f );
        SetColor( c );
    }
	
	void Awake () {
        lmesh = new Mesh();
        var verts = new Vector3[4];
        lmesh.vertices = verts;

        var colors = new Color[4];
        lmesh.colors = colors;

        var uv = new Vector2[4];
        // Vertices 0 and 1 sit at the start, 2 and 3 at the end. The triangles (0,1,2) and (1,3,2)
        // cover the quad.
        uv[0] = new Vector2(uvx,uvy + uvheight);
        uv[1] = new Vector2(uvx,uvy);
        uv[2] = new Vector2(uvx+ uvwidth,uvy+uvheight);
        uv[3] = new Vector2(uvx+ uvwidth,uvy);
        lmesh.uv = uv;

        var tri = new int[6];
        tri[0]= 0; tri[1]=1;tri[2]=2;tri[3]=1;tri[4]=3;tri[5]=2;
        lmesh.triangles = tri;

        // The mesh is assigned as sharedMesh, so DestroyPath destroys exactly this mesh.
        GetComponent<MeshFilter>().sharedMesh = lmesh;

        glowLineManager = transform.Find("GlowLine").GetComponent<GlowLineManager>();
        Color glowColor = new Color(1,1,1,0.1f);
        glowLineManager.startColor = glowColor;
        glowLineManager.endColor = glowColor;

    }

    private Vector3 lastS;
    private Vector3 lastE;
    /// <summary>
    /// -1 never equals WIDTH, so the first SetPositions call never takes the early return.
    /// </summary>
    private float lastW = -1f;
    private Color lastStartColor = new Color(0.7f,0.7f,0.7f,0.2f);
    private Color lastEndColor = new Color(0.7f,0.7f,0.7f,0.2f);
    private float lastStartWorldX = -1f;
    private float lastStartWorldY = -1f;
    private float lastEndWorldX = -1f;
    private float lastEndWorldY = -1f;
    public void Update () {
        if( startWorld != null && endWorld != null) {
            if( forceUpdate || startWorld.transform.localPosition.x != lastStartWorldX 
                            || startWorld.transform.localPosition.y != lastStartWorldY 
                            || endWorld.transform.localPosition.x != lastEndWorldX 
                            || endWorld.transform.localPosition.y != lastEndWorldY
                            || lastStartColor!=startColor || lastEndColor!=endColor ) {
                lastStartColor = startColor;
                lastEndColor = endColor;
                lastStartWorldX = startWorld.transform.localPosition.x;
                lastStartWorldY = startWorld.transform.localPosition.y;
                lastEndWorldX = endWorld.transform.localPosition.x;
                lastEndWorldY = endWorld.transform.localPosition.y;
                // Both endpoints are offset 0.01 on z from the world positions.
                SetPositions( startWorld.transform.localPosition+new Vector3(0,0,0.01f), endWorld.transform.localPosition+new Vector3(0,0,0.01f), WIDTH );
                forceUpdate = false;
            }
        }
	}

    public void SetPositions ( Vector3 s, Vector3 e, float w) {
        // forceUpdate is cleared by Update only after this call, so a forced rebuild gets past
        // this check.
        if( !forceUpdate && w == lastW && s == lastS && e == lastE ) {
            return;
        }
        lastW = w; lastS = s; lastE = e;

        // The corners are offset by half the width along the perpendicular (v.y,-v.x). Example:
        // s=(0,0), e=(10,0), w=2 gives v=(1,0) and corners (0,-1),(0,1),(10,-1),(10,1). If s and e
        // share x and y, v stays zero and the quad collapses.
        w /= 2;
        Vector3 v = new Vector3(e.x,e.y,0)-new Vector3(s.x,s.y,0);
        v.Normalize();
        

        var verts = lmesh.vertices;
        verts[0] = new Vector3(s.x+v.y*w,s.y-v.x*w,s.z);
        verts[1] = new Vector3(s.x-v.y*w,s.y+v.x*w,s.z);
        verts[2] = new Vector3(e.x+v.y*w,e.y-v.x*w,e.z);
        verts[3] = new Vector3(e.x-v.y*w,e.y+v.x*w,e.z);

        lmesh.vertices = verts;

        var colors = lmesh.colors;
        colors[0] = startColor;
        colors[1] = startColor;
        colors[2] = endColor;
        colors[3] = endColor;
        lmesh.colors = colors;

        lmesh.RecalculateBounds();


        //Update the glowline positions
        glowLineManager.SetPositions( s,e, w + 3 );

    }

    /// <summary>
    /// Any world other than startWorld, null included, gets startWorld back.
    /// </summary>
    public WorldManager GetOtherEnd( WorldManager world) {
        if (world==startWorld) {
            return endWorld;
        } 

        return startWorld;
    }

    /// <summary>
    /// Planar distance that ignores z. Both worlds must be set.
    /// </summary>
    public float GetDistance () {
        var dx = endWorld.transform.localPosition.x - startWorld.transform.localPosition.x;
        var dy = endWorld.transform.localPosition.y - startWorld.transform.localPosition.y;

        return Mathf.Sqrt(dx*dx+dy*dy);
    }

    public void DestroyPath() {
        // The flag is set before the worlds are told, so code run by RemovePath can see the path
        // is being removed.
        destroyed = true;
        startWorld.RemovePath(this);
        endWorld.RemovePath(this);
        Destroy (GetComponent<MeshFilter>().sharedMesh);
        Destroy (gameObject);

    }

}
