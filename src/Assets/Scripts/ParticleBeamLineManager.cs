/*
 * Draws a beam as one quad mesh between two points. SetPositions rebuilds the four corners on each
 * call, and the enabled property shows or hides the beam through the renderer.
 */
using UnityEngine;

public class ParticleBeamLineManager : MonoBehaviour
{
	private Mesh lmesh;
	private Color color = new Color(1f, 0.3f, 1f);
	private bool _enabled;

	public new bool enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			_enabled = value;
			if (renderer != null)
			{
				renderer.enabled = value;
			}
		}
	}

	private void Awake()
	{
		lmesh = new Mesh();
		lmesh.vertices = new Vector3[4];
		lmesh.colors = new Color[] { color, color, color, color };
		lmesh.uv = new Vector2[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) };
		// Two triangles, 0-1-2 and 1-3-2, cover the quad. Vertices 0 and 1 sit at the start point,
		// and 2 and 3 at the end point.
		lmesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null)
		{
			mf.sharedMesh = lmesh;
		}
	}

	public void SetPositions(Vector3 s, Vector3 e, float w)
	{
		// The corners are offset by half the width along (v.y, -v.x), perpendicular to the beam in
		// the XY plane. For s=(0,0), e=(10,0) and w=4, the corners are (0,-2), (0,2), (10,-2) and
		// (10,2).
		w /= 2f;
		Vector3 v = new Vector3(e.x - s.x, e.y - s.y, 0f);
		v.Normalize();
		lmesh.vertices = new Vector3[]
		{
			new Vector3(s.x + v.y * w, s.y - v.x * w, s.z),
			new Vector3(s.x - v.y * w, s.y + v.x * w, s.z),
			new Vector3(e.x + v.y * w, e.y - v.x * w, e.z),
			new Vector3(e.x - v.y * w, e.y + v.x * w, e.z)
		};
	}

	private void OnDestroy()
	{
		// The mesh is made in Awake for this component, so it is destroyed along with it.
		Destroy(lmesh);
	}
}
