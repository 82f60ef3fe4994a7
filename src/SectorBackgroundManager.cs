/*
 * Draws a screen-sized quad, centred on its object and coloured with color through vertex colours.
 * LateUpdate rebuilds the vertices when the screen size changes, scales the quad by the system
 * zoom level and keeps it behind the main camera at z = -10.
 */
using UnityEngine;

public class SectorBackgroundManager : MonoBehaviour
{
	public Color color = Color.white;

	private float lastWidth = -1f;

	private float lastHeight = -1f;

	public static float width
	{
		get
		{
			return Screen.width;
		}
	}

	public static float height
	{
		get
		{
			return Screen.height;
		}
	}

	private void Start()
	{
		Mesh mesh = new Mesh();
		base.gameObject.GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = new Vector3[]
		{
			new Vector3(-width / 2f, -height / 2f, 0f),
			new Vector3(width / 2f, -height / 2f, 0f),
			new Vector3(width / 2f, height / 2f, 0f),
			new Vector3(-width / 2f, height / 2f, 0f)
		};
		mesh.uv = new Vector2[]
		{
			new Vector2(0f, 0f),
			new Vector2(1f, 0f),
			new Vector2(1f, 1f),
			new Vector2(0f, 1f)
		};
		// Two triangles, 0-2-1 and 0-3-2, cover the four corners.
		mesh.triangles = new int[]
		{
			0,
			2,
			1,
			0,
			3,
			2
		};
		mesh.colors = new Color[]
		{
			this.color,
			this.color,
			this.color,
			this.color
		};
		this.lastWidth = width;
		this.lastHeight = height;
	}

	private void LateUpdate()
	{
		// lastWidth and lastHeight start at -1, so the comparison fails only when the screen has
		// actually been resized.
		if (width != this.lastWidth || height != this.lastHeight)
		{
			Mesh mesh = base.gameObject.GetComponent<MeshFilter>().mesh;
			mesh.vertices = new Vector3[]
			{
				new Vector3(-width / 2f, -height / 2f, 0f),
				new Vector3(width / 2f, -height / 2f, 0f),
				new Vector3(width / 2f, height / 2f, 0f),
				new Vector3(-width / 2f, height / 2f, 0f)
			};
			this.lastWidth = width;
			this.lastHeight = height;
		}
		float zoom = SystemManager.instance.zoomLevel;
		base.transform.localScale = new Vector3(zoom, zoom, 1);
		base.transform.position = new Vector3(Camera.mainCamera.transform.position.x, Camera.mainCamera.transform.position.y, -10f);
	}
}
