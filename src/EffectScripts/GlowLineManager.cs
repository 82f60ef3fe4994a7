/*
 * Draws a flat, stretchable line between two points as a four-vertex quad mesh textured from one
 * fixed region of a texture atlas. Awake builds the mesh once and hands it to the MeshFilter.
 * After that, each SetPositions call overwrites the vertex corners and colors in place.
 * SetPositions relies on Awake having sized the vertex and color arrays to four.
 */
using UnityEngine;
using System;

public class GlowLineManager : MonoBehaviour
{
    private const float ATLAS_WIDTH = 128;
    private const float ATLAS_HEIGHT = 11;
    private Mesh lmesh;
    /// <summary>
    /// Atlas pixel values divided by the atlas size: the region is columns 34 to 48 of the 128-wide
    /// atlas and its full 11-pixel height.
    /// </summary>
    private float uvx = 34 / ATLAS_WIDTH, uvy = 0, uvwidth = 14 / ATLAS_WIDTH, uvheight = 11f / ATLAS_HEIGHT;

    [NonSerialized]
    public Color startColor = Color.white;
    [NonSerialized]
    public Color endColor = Color.white;

    void Awake()
    {
        lmesh = new Mesh();

        // Vertices and colors start zeroed; SetPositions fills them in later, reusing these
        // four-element arrays.
        Vector3[] vertices = new Vector3[4];

        lmesh.vertices = vertices;

        Color[] colors = new Color[4];
        
        lmesh.colors = colors;

        Vector2[] UVs = new Vector2[4];
        UVs[0] = new Vector2(uvx, uvy + uvheight);
        UVs[1] = new Vector2(uvx, uvy);
        UVs[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
        UVs[3] = new Vector2(uvx + uvwidth, uvy);
        lmesh.uv = UVs;

        // Two triangles (0,1,2) and (1,3,2) share the 1–2 diagonal, so the four corners form one
        // quad.
        int[] tri = new int[6];
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 2;

        tri[3] = 1;
        tri[4] = 3;
        tri[5] = 2;

        lmesh.triangles = tri;

        GetComponent<MeshFilter>().sharedMesh = lmesh;
    }

    public void Update()
    {

    }

    public void SetPositions(Vector3 s, Vector3 e, float w)
    {
        // Halve the width so each side of the centre line gets half of it.
        w /= 2;

        // Despite the name, this is the unit direction from s to e in the XY plane, with z
        // ignored; the sideways offset below is (perp.y, -perp.x). Example: s=(0,0), e=(10,0), w=4
        // gives offset 2, v0=(0,-2), v1=(0,2), v2=(10,-2), v3=(10,2).
        Vector3 perp = (new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0));
        perp.Normalize();

        Vector3[] vertices = lmesh.vertices;

        vertices[0] = new Vector3(s.x + perp.y * w, s.y - perp.x * w, s.z);
        vertices[1] = new Vector3(s.x - perp.y * w, s.y + perp.x * w, s.z);
        vertices[2] = new Vector3(e.x + perp.y * w, e.y - perp.x * w, e.z);
        vertices[3] = new Vector3(e.x - perp.y * w, e.y + perp.x * w, e.z);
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
