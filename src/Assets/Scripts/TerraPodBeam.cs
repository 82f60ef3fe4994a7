/*
 * Draws a terraform beam as a single tapered quad whose start edge pulses in color each frame
 * while the beam is visible; SetTarget reshapes the quad between two points.
 */
using UnityEngine;

public class TerraPodBeam : MonoBehaviour
{
    private Mesh lmesh;
    private float glowCount = 0;

    public bool visible
    {
        get { return gameObject.renderer.enabled; }
        set { gameObject.renderer.enabled = value; }
    }

    void Awake()
    {
        // Four vertices form two triangles, (0,1,2) and (1,3,2). Vertices 0 and 1 make the start
        // edge and 2 and 3 the end edge, and SetTarget fills in their positions later.
        lmesh = new Mesh();

        Vector3[] verts = new Vector3[4];
        lmesh.vertices = verts;

        Vector2[] uvs = new Vector2[4];
        uvs[0] = new Vector2(0, 1);
        uvs[1] = new Vector2(0, 0);
        uvs[2] = new Vector2(1, 1);
        uvs[3] = new Vector2(1, 0);
        lmesh.uv = uvs;

        int[] tris = new int[6];
        tris[0] = 0;
        tris[1] = 1;
        tris[2] = 2;
        tris[3] = 1;
        tris[4] = 3;
        tris[5] = 2;
        lmesh.triangles = tris;

        Color[] colors = new Color[4];
        lmesh.colors = colors;

        GetComponent<MeshFilter>().sharedMesh = lmesh;
    }

    void Update()
    {
        if(visible)
        {
            // glowCount advances one radian per frame. Glow ends up in the range 0 to 0.5, so the
            // start edge's green and blue swing between 0 and 0.5 against full red.
            float glow = Mathf.Sin(glowCount) * 0.5f + 0.5f;
            Color[] colors = lmesh.colors;
            glow *= 0.5f;
            colors[0] = new Color(1.0f, 0.5f - glow, 0.5f - glow);
            colors[1] = new Color(1.0f, 0.5f - glow, 0.5f - glow);
            colors[2] = Color.red;
            colors[3] = Color.red;
            lmesh.colors = colors;
            glowCount ++;
        }
    }

    public void SetTarget(Vector3 s, Vector3 t, float startWidth, float endWidth)
    {
        // Widths are halved so each edge spans the given width, offset along the perpendicular
        // (norm.y, -norm.x). X and Y are relative to s: for s at the origin, t = (10, 0) and
        // startWidth 5, the start edge runs from (0, -2.5) to (0, 2.5).
        startWidth /= 2;
        endWidth /= 2;

        t -= s;
        Vector3 norm = t;
        norm.Normalize();

        Vector3[] verts = lmesh.vertices;
        verts[0] = new Vector3(norm.y * startWidth, -norm.x * startWidth, s.z);
        verts[1] = new Vector3(-norm.y * startWidth, norm.x * startWidth, s.z);
        verts[2] = new Vector3(t.x + norm.y * endWidth, t.y - norm.x * endWidth, t.z);
        verts[3] = new Vector3(t.x - norm.y * endWidth, t.y + norm.x * endWidth, t.z);
        lmesh.vertices = verts;
        lmesh.RecalculateBounds();
    }
}
