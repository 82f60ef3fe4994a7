/*
 * Builds a four-vertex quad textured from a thin strip of a sprite atlas and stretches it between
 * two points as a line of chosen width. Vertices 0 and 1 take startColor and vertices 2 and 3 take
 * endColor. SniperBarrelManager places the line with SetPositions on each shot and calls
 * RefreshColors while it fades. Awake creates the mesh and hides the child GlowLine, so it must
 * run before either call.
 */
using UnityEngine;

public class SniperLineManager : MonoBehaviour {
    //static
    const float ATLAS_WIDTH = 128f;
    const float ATLAS_HEIGHT = 11f;

    //members
    float uvx = 18f/ATLAS_WIDTH;
    /// <summary>
    /// uvy stays 0 and uvheight is 1, so the quad samples the full atlas height in a 14-pixel
    /// column starting at pixel 18 of 128.
    /// </summary>
    float uvy;
    float uvwidth = 14f/ATLAS_WIDTH;
    float uvheight = 1f;

    [System.NonSerialized]
    public Color startColor = new Color(0.7f, 0.75f, 1f);
    [System.NonSerialized]
    public Color endColor = new Color(0.9f, 0.95f, 1f);

    Mesh lmesh;
    GlowLineManager glowLineManager;
    EffectManager damageEffect;

    int setCount = 0;
    bool _enabled;
    /// <summary>
    /// Acts only when the request differs from the renderer's current state; turning off also
    /// finishes and drops damageEffect.
    /// </summary>
    public bool enabled { 
        get {
            return _enabled;
        }
        set {
            if((renderer.enabled && value==false) || (renderer.enabled == false && value == true)){
                renderer.enabled = value;
                this._enabled = value;
                if(!_enabled && damageEffect != null){
                    damageEffect.Finish();
                    damageEffect = null;
                }
            }
        }
    }
    /// <summary>
    /// Starts at -1 so the first call with a non-negative width is never taken for a repeat.
    /// </summary>
    float lastW = -1;
    Vector3 lastS = new Vector3();
    Vector3 lastE = new Vector3();

    void Awake(){
        lmesh = new Mesh();
        
        Vector3[] verts = new Vector3[4];
        lmesh.vertices = verts;
        
        Color[] colors = new Color[4];
        lmesh.colors = colors;
        
        Vector2[] uvs = new Vector2[4];
        // Vertices 0 and 1 sit at the start point, 2 and 3 at the end, and 0 and 2 lie on the same
        // side of the line.
        uvs[0] = new Vector2(uvx, uvy+uvheight);
        uvs[1] = new Vector2(uvx, uvy);
        uvs[2] = new Vector2(uvx+uvwidth, uvy+uvheight);
        uvs[3] = new Vector2(uvx+uvwidth, uvy);
        lmesh.uv = uvs; 
        
        int[] triangles = new int[6];
        // Two triangles, 0-1-2 and 1-3-2, share the 1-2 diagonal to fill the quad.
        triangles[0] = 0; triangles[1] = 1; triangles[2] = 2;
        triangles[3] = 1; triangles[4] = 3; triangles[5] = 2;
        lmesh.triangles = triangles;
        
        this.GetComponent<MeshFilter>().sharedMesh = lmesh;

        this.glowLineManager = this.transform.Find("GlowLine").GetComponent<GlowLineManager>();
        this.glowLineManager.renderer.enabled = false;
    }

	public void RefreshColors () {
        // Rewrites only the vertex colors, so fades avoid rebuilding the geometry.
        Color[] colors = lmesh.colors;
        colors[0] = startColor;
        colors[1] = startColor;
        colors[2] = endColor;
        colors[3] = endColor;
        lmesh.colors = colors;
	}

    public void SetPositions(Vector3 s, Vector3 e, float w){
        //spare calculations
        if(w == this.lastW && s == this.lastS && e == this.lastE) return;
        else{
            // Caches the inputs; the check above skips the whole rebuild, colors included, when
            // width and both ends match the last call.
            this.lastW = w;
            this.lastS = s;
            this.lastE = e;
        }
        // Each side is offset by half the width along the normal.
        w /= 2f;

        // Direction uses x and y only; from (0,0) to (10,0) with width 2 it gives vertices (0,-1),
        // (0,1), (10,-1), (10,1).
        Vector3 dir = new Vector3(e.x, e.y, 0f) - new Vector3(s.x, s.y, 0f);
        dir.Normalize();

        Vector3[] verts = lmesh.vertices;
        verts[0] = new Vector3(s.x + dir.y * w, s.y - dir.x * w, s.z);
        verts[1] = new Vector3(s.x - dir.y * w, s.y + dir.x * w, s.z);
        verts[2] = new Vector3(e.x + dir.y * w, e.y - dir.x * w, e.z);
        verts[3] = new Vector3(e.x - dir.y * w, e.y + dir.x * w, e.z);
        lmesh.vertices = verts;
        
        Color[] colors = lmesh.colors;
        colors[0] = startColor;
        colors[1] = startColor;
        colors[2] = endColor;
        colors[3] = endColor;
        lmesh.colors = colors;

        //set bounds check
        lmesh.RecalculateBounds();

        setCount ++;
   }
}
