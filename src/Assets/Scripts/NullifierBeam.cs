/*
 * Draws a glowing quad as a beam between two points, with its own width at each end. Awake builds
 * the four-vertex mesh from triangles (0,1,2) and (1,3,2), with vertices 0 and 1 on the start edge
 * and 2 and 3 on the end edge. SetTarget places the vertices, and Update pulses their colors while
 * the renderer is enabled.
 */
using UnityEngine;
using System;

public class NullifierBeam : MonoBehaviour {
    [NonSerialized]
    public UnitManager enemy = null;

    private float glowCount = 0.0f;

    public bool visible {
        get { return gameObject.renderer.enabled; }
        set { gameObject.renderer.enabled = value; }
    }

    private Mesh lmesh;

    void Awake() {
        lmesh = new Mesh();

        Vector3[] vertices = new Vector3[4];
        lmesh.vertices = vertices;

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(0f, 1f);
        uv[1] = new Vector2(0f, 0f);
        uv[2] = new Vector2(1f, 1f);
        uv[3] = new Vector2(1f, 0f);
        lmesh.uv = uv;

        int[] triangles = new int[6];
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 1;
        triangles[4] = 3;
        triangles[5] = 2;
        lmesh.triangles = triangles;

        Color[] clrs = new Color[4];
        lmesh.colors = clrs;

        gameObject.GetComponent<MeshFilter>().sharedMesh = lmesh;
    }

    void Update() {
        if (visible) {
            // brightness swings between 0 and 0.5, so the start edge fades between (1, 0.5, 0.5)
            // and pure red while the end edge stays red; adding 0.5 per frame repeats the pulse
            // about every 12.6 frames.
            float brightness = Mathf.Sin(glowCount) * 0.5f + 0.5f;
            Color[] clrs = lmesh.colors;
            brightness *= 0.5f;
            clrs[0] = new Color(1.0f, 0.5f - brightness, 0.5f - brightness);
            clrs[1] = new Color(1.0f, 0.5f - brightness, 0.5f - brightness);
            clrs[2] = new Color(1.0f, 0.0f, 0.0f);
            clrs[3] = new Color(1.0f, 0.0f, 0.0f);
            lmesh.colors = clrs;

            glowCount += 0.5f;
        }
    }

    /// <summary>
    /// Places the vertices relative to s, offset along the perpendicular (n.y, -n.x) by half of
    /// each width. Example: s at the origin, t at (4,0,0) and widths 2 and 1 give (0,-1), (0,1),
    /// (4,-0.5) and (4,0.5).
    /// </summary>
    public void SetTarget(Vector3 s, Vector3 t, float startWidth, float endWidth) {
        startWidth /= 2.0f;
        endWidth /= 2.0f;
        t -= s;

        Vector3 n = t;
        n.Normalize();

        Vector3[] v = lmesh.vertices;
        v[0] = new Vector3(n.y * startWidth, -n.x * startWidth, s.z);
        v[1] = new Vector3(-n.y * startWidth, n.x * startWidth, s.z);
        v[2] = new Vector3(t.x + n.y * endWidth, t.y - n.x * endWidth, t.z);
        v[3] = new Vector3(t.x - n.y * endWidth, t.y + n.x * endWidth, t.z);

        lmesh.vertices = v;
        lmesh.RecalculateBounds();
    }
}
