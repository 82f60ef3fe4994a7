/*
 * Draws a flat strip of width 2 between two units, or between fixed points when they are unset, as
 * a four-vertex mesh whose vertex colours run from startColor to endColor. Update copies the
 * units' local positions each frame and rebuilds the strip, stopping it at the midpoint in HALF
 * mode. DestroyPath unregisters the path from both units and destroys its mesh and object once.
 */
using System;
using UnityEngine;

public class Path : MonoBehaviour
{
	public enum MODE
	{
		FULL,
		HALF
	}

	private const float WIDTH = 2f;

	private Mesh lmesh;

	[NonSerialized]
	public UnitManager startUnit;
	[NonSerialized]
	public UnitManager endUnit;

	[NonSerialized]
	public float startX;
	[NonSerialized]
	public float startY;
	[NonSerialized]
	public float endX;
	[NonSerialized]
	public float endY;

	[NonSerialized]
	public Color startColor = new Color(0.3f, 0.3f, 0.3f);
	[NonSerialized]
	public Color endColor = new Color(0.3f, 0.3f, 0.3f);

	[NonSerialized]
	public float zBias;

	[NonSerialized]
	public MODE mode = MODE.FULL;

	private bool destroyed;

	private void Awake()
	{
		lmesh = new Mesh();
		lmesh.vertices = new Vector3[4];
		lmesh.colors = new Color[4];
		lmesh.uv = new Vector2[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) };
		// Vertices 0 and 1 sit at the start, and 2 and 3 sit at the end. The two triangles 0-1-2
		// and 1-3-2 cover the quad between them.
		lmesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null)
		{
			mf.sharedMesh = lmesh;
		}
	}

	private void Update()
	{
		if (destroyed)
		{
			return;
		}
		if (startUnit != null)
		{
			// Local positions are used, so the units and this path are expected to share the same
			// parent space.
			startX = startUnit.transform.localPosition.x;
			startY = startUnit.transform.localPosition.y;
		}
		if (endUnit != null)
		{
			endX = endUnit.transform.localPosition.x;
			endY = endUnit.transform.localPosition.y;
		}
		float ex = endX;
		float ey = endY;
		if (mode == MODE.HALF)
		{
			ex = (startX + endX) / 2f;
			ey = (startY + endY) / 2f;
		}
		SetPositions(new Vector3(startX, startY, 0.5f + zBias), new Vector3(ex, ey, 0.5f + zBias), WIDTH);
	}

	private void SetPositions(Vector3 s, Vector3 e, float w)
	{
		w /= 2f;
		// (v.y, -v.x) is perpendicular to v. Example: s=(0,0), e=(4,0), width 2 gives v=(1,0) and
		// the corners (0,-1), (0,1), (4,-1), (4,1). When s equals e, Normalize leaves a zero
		// vector and the quad collapses to a point.
		Vector3 v = new Vector3(e.x - s.x, e.y - s.y, 0);
		v.Normalize();
		lmesh.vertices = new Vector3[]
		{
			new Vector3(s.x + v.y * w, s.y - v.x * w, s.z),
			new Vector3(s.x - v.y * w, s.y + v.x * w, s.z),
			new Vector3(e.x + v.y * w, e.y - v.x * w, e.z),
			new Vector3(e.x - v.y * w, e.y + v.x * w, e.z)
		};
		lmesh.colors = new Color[] { startColor, startColor, endColor, endColor };
	}

	public UnitManager GetOtherEnd(UnitManager unit)
	{
		// Any unit that is not startUnit, including one at neither end, gets startUnit.
		if (unit == startUnit)
		{
			return endUnit;
		}
		return startUnit;
	}

	public void DestroyPath()
	{
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		// The object cast bypasses Unity's overloaded null check, so a unit whose object is
		// already destroyed still has this path removed from its list.
		if ((object)startUnit != null && startUnit.paths != null)
		{
			startUnit.RemovePath(this);
		}
		if ((object)endUnit != null && endUnit.paths != null)
		{
			endUnit.RemovePath(this);
		}
		// The mesh was created in Awake and belongs to this path alone, so it is destroyed here
		// with the object.
		Destroy(lmesh);
		Destroy(gameObject);
	}
}
