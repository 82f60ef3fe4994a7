/*
 * Runs the splash screen by counting Update calls. Over the first 30 frames the two logo objects
 * fade in. At frame 60 they are moved apart and tilted, a sound plays, and the presents object is
 * shown and brightens over the next 30 frames. At frame 120, on Escape, or when
 * GameSettings.skipSplash is set, the MainMenu scene loads. Awake caps the frame rate at 30 and
 * applies the saved window mode only while MainMenu.resolutionSet is false. Each Update also
 * writes any windowed size change back to GameSettings.
 */
using UnityEngine;

public class SplashManager : MonoBehaviour
{
	private GameObject splashGO;

	private int updateCount;

	public GameObject logoBone0;

	public GameObject logoBone1;

	public GameObject presents;

	public Font f;

	private bool set;

	/// <summary>
	/// The -1 starting values never match a real size, so the first windowed Update always counts
	/// as a change and stores the current size.
	/// </summary>
	private int lastScreenWidth = -1;

	private int lastScreenHeight = -1;

	public static void SetDefaultCulture()
	{
	}

	private void Awake()
	{
		SetDefaultCulture();
		Application.targetFrameRate = 30;
		GameSettings.Read();
		if (!MainMenu.resolutionSet)
		{
			MainMenu.SetFullScreen(GameSettings.fullScreen, GameSettings.windowWidth, GameSettings.windowHeight);
			MainMenu.resolutionSet = true;
		}
	}

	private void OnGUI()
	{
	}

	private void Start()
	{
	}

	private void CheckForResolutionChange()
	{
		if (!Screen.fullScreen && (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight))
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			// Settings are loaded again before the two size fields are replaced, so Write saves
			// them together with the other loaded values.
			GameSettings.Read();
			GameSettings.windowWidth = lastScreenWidth;
			GameSettings.windowHeight = lastScreenHeight;
			GameSettings.Write();
		}
	}

	private void Update()
	{
		CheckForResolutionChange();
		// Alpha rises linearly with the frame count and is clamped at 1; at updateCount 15 it is
		// 15 / 30 = 0.5.
		float fade = (float)updateCount / 30f;
		if (fade > 1f)
		{
			fade = 1f;
		}
		// After frame 30 the logos are already fully opaque, so their colours are no longer set.
		if (updateCount <= 30)
		{
			logoBone0.renderer.material.color = new Color(1f, 1f, 1f, fade);
			logoBone1.renderer.material.color = new Color(1f, 1f, 1f, fade);
		}
		updateCount++;
		// The counter is incremented just above, so it equals 60 on exactly one frame, and this
		// block runs once.
		if (updateCount == 60)
		{
			logoBone0.transform.localPosition = new Vector3(-45f, -3f, 0f);
			logoBone1.transform.localPosition = new Vector3(45f, -3f, 0f);
			logoBone0.transform.eulerAngles = new Vector3(0f, 0f, 4f);
			logoBone1.transform.eulerAngles = new Vector3(0f, 0f, -4f);
			audio.Play();
			presents.SetActiveRecursively(true);
		}
		if (updateCount >= 60)
		{
			// Grey level rises from 0 at frame 60 to 1 at frame 90; at updateCount 75 it is 15 /
			// 30 = 0.5.
			fade = (float)(updateCount - 60) / 30f;
			if (fade > 1f)
			{
				fade = 1f;
			}
			presents.renderer.material.color = new Color(fade, fade, fade, 1f);
		}
		if (updateCount >= 120 || Input.GetKey(KeyCode.Escape) || GameSettings.skipSplash)
		{
			Application.LoadLevel("MainMenu");
		}
	}

	/// <summary>
	/// Builds a 320x240 textured quad from two triangles, (0,3,1) and (1,3,2), which share the
	/// diagonal from vertex 1 to vertex 3; placing it at (-160,-120) centres it on the origin.
	/// </summary>
	private void Create()
	{
		splashGO = new GameObject();
		splashGO.transform.position = new Vector3(-160f, -120f, 0f);
		splashGO.name = "SplashGraphic";
		MeshFilter meshFilter = (MeshFilter)splashGO.AddComponent(typeof(MeshFilter));
		splashGO.AddComponent(typeof(MeshRenderer));
		Mesh mesh = new Mesh();
		mesh.name = splashGO.name + "Mesh";
		Vector3[] vertices = new Vector3[4];
		Vector2[] uvs = new Vector2[4];
		int[] triangles = new int[6];
		vertices[0] = new Vector3(0f, 0f, 0f);
		vertices[1] = new Vector3(320f, 0f, 0f);
		vertices[2] = new Vector3(320f, 240f, 0f);
		vertices[3] = new Vector3(0f, 240f, 0f);
		uvs[0] = new Vector2(0f, 0f);
		uvs[1] = new Vector2(1f, 0f);
		uvs[2] = new Vector2(1f, 1f);
		uvs[3] = new Vector2(0f, 1f);
		triangles[0] = 0;
		triangles[1] = 3;
		triangles[2] = 1;
		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		meshFilter.sharedMesh = mesh;
		mesh.RecalculateBounds();
		splashGO.transform.renderer.material = (Material)Resources.Load("SplashMaterial", typeof(Material));
	}
}
