// Stand-in for Vectrosity 2.x: VectorLine, LineType, Joins. A line holds its points, colour and active state; its
// vectorObject is a GameObject made for it (layer vectorLayer), whose mesh gets the drawn points on Draw/Draw3D.
// Width, material, line type and joins only shape what would be drawn, so they are not kept.
// Declared in the global namespace (most of the game's files use these without `using Vectrosity;`); the namespace
// Vectrosity below lets the two files that do have that using compile (a namespace of another assembly needs a type).
using UnityEngine;

namespace Vectrosity
{
	internal static class NamespaceMarker
	{
	}
}

public enum LineType
{
	Continuous,
	Discrete
}

public enum Joins
{
	Weld
}

public class VectorLine
{
	// The layer of new lines' objects.
	public static int vectorLayer = 31;

	public Vector3[] points3;

	public GameObject vectorObject;

	private Color lineColor;

	private bool isActive = true;

	private MeshFilter filter;

	public VectorLine(string name, Vector3[] points, Color color, Material material, float width)
		: this(name, points, color, material, width, LineType.Discrete)
	{
	}

	public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType)
	{
		points3 = points;
		lineColor = color;
		vectorObject = new GameObject("Vector " + name);
		vectorObject.layer = vectorLayer;
		filter = vectorObject.AddComponent<MeshFilter>();
	}

	// The joins shape the drawn corners only.
	public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins)
		: this(name, points, color, material, width, lineType)
	{
	}

	public VectorLine(string name, Vector3[] points, Material material, float width)
		: this(name, points, Color.white, material, width, LineType.Discrete)
	{
	}

	public Color color { get { return lineColor; } }

	public bool active
	{
		get { return isActive; }
		set
		{
			isActive = value;
			if (vectorObject != null)
			{
				vectorObject.SetActive(value);
			}
		}
	}

	public void SetColor(Color color)
	{
		lineColor = color;
		if (filter != null)
		{
			Color[] c = new Color[filter.mesh.vertices.Length];
			for (int i = 0; i < c.Length; i++)
			{
				c[i] = color;
			}
			filter.mesh.colors = c;
		}
	}

	// The points as they are now, in world space, go to the line's mesh.
	public void Draw3D()
	{
		Draw(null);
	}

	// The points, placed by this transform when one is given.
	public void Draw(Transform t)
	{
		if (filter == null || !isActive)
		{
			return;
		}
		Vector3[] v = new Vector3[points3 == null ? 0 : points3.Length];
		Color[] c = new Color[v.Length];
		for (int i = 0; i < v.Length; i++)
		{
			v[i] = t != null ? t.TransformPoint(points3[i]) : points3[i];
			c[i] = lineColor;
		}
		filter.mesh.vertices = v;
		filter.mesh.colors = c;
	}

	public static void Destroy(ref VectorLine line)
	{
		if (line != null && line.vectorObject != null)
		{
			Object.Destroy(line.vectorObject);
		}
		line = null;
	}
}
