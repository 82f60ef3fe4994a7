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
			GameSettings.Read();
			GameSettings.windowWidth = lastScreenWidth;
			GameSettings.windowHeight = lastScreenHeight;
			GameSettings.Write();
		}
	}

	private void Update()
	{
		CheckForResolutionChange();
		float num = (float)updateCount / 30f;
		if (num > 1f)
		{
			num = 1f;
		}
		if (updateCount <= 30)
		{
			logoBone0.renderer.material.color = new Color(1f, 1f, 1f, num);
			logoBone1.renderer.material.color = new Color(1f, 1f, 1f, num);
		}
		updateCount++;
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
			num = (float)(updateCount - 60) / 30f;
			if (num > 1f)
			{
				num = 1f;
			}
			presents.renderer.material.color = new Color(num, num, num, 1f);
		}
		if (updateCount >= 120 || Input.GetKey(KeyCode.Escape) || GameSettings.skipSplash)
		{
			Application.LoadLevel("MainMenu");
		}
	}

	private void Create()
	{
		splashGO = new GameObject();
		splashGO.transform.position = new Vector3(-160f, -120f, 0f);
		splashGO.name = "SplashGraphic";
		MeshFilter meshFilter = (MeshFilter)splashGO.AddComponent(typeof(MeshFilter));
		splashGO.AddComponent(typeof(MeshRenderer));
		Mesh mesh = new Mesh();
		mesh.name = splashGO.name + "Mesh";
		Vector3[] array = new Vector3[4];
		Vector2[] array2 = new Vector2[4];
		int[] array3 = new int[6];
		array[0] = new Vector3(0f, 0f, 0f);
		array[1] = new Vector3(320f, 0f, 0f);
		array[2] = new Vector3(320f, 240f, 0f);
		array[3] = new Vector3(0f, 240f, 0f);
		array2[0] = new Vector2(0f, 0f);
		array2[1] = new Vector2(1f, 0f);
		array2[2] = new Vector2(1f, 1f);
		array2[3] = new Vector2(0f, 1f);
		array3[0] = 0;
		array3[1] = 3;
		array3[2] = 1;
		array3[3] = 1;
		array3[4] = 3;
		array3[5] = 2;
		mesh.vertices = array;
		mesh.uv = array2;
		mesh.triangles = array3;
		mesh.RecalculateNormals();
		meshFilter.sharedMesh = mesh;
		mesh.RecalculateBounds();
		splashGO.transform.renderer.material = (Material)Resources.Load("SplashMaterial", typeof(Material));
	}
}
