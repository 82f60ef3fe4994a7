// Stand-in for UnityEngine (Unity 4): the built-in components (renderers, colliders, camera, audio source, text mesh),
// Physics raycasts against box colliders, Input set by the player, Screen, Resources and text assets. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField]
		private bool isEnabled = true;

		[SerializeField]
		private Material sharedMat;

		private Material ownMat;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		// As Unity: the first read makes this renderer's own copy of the shared material.
		public Material material
		{
			get
			{
				if (ownMat == null)
				{
					ownMat = sharedMat != null ? (Material)sharedMat.CloneAsset() : new Material(Shader.Find("Diffuse"));
				}
				return ownMat;
			}
			set
			{
				ownMat = value;
				sharedMat = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	// Nothing reads a line's points, colours or widths back: nothing to keep.
	public class LineRenderer : Renderer
	{
		public void SetColors(Color start, Color end)
		{
		}

		public void SetWidth(float start, float end)
		{
		}

		public void SetVertexCount(int count)
		{
		}

		public void SetPosition(int index, Vector3 position)
		{
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField]
		private Mesh shared;

		public Mesh sharedMesh
		{
			get { return shared; }
			set { shared = value; }
		}

		/// <summary>
		/// Returns the shared mesh itself (made empty when there is none), so edits reach every
		/// filter that shares it; Unity instead gives the filter its own copy of the shared mesh on
		/// the first read.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (shared == null)
				{
					shared = new Mesh();
				}
				return shared;
			}
			set { shared = value; }
		}
	}

	public class Collider : Component
	{
		internal static List<Collider> all = new List<Collider>();

		[SerializeField]
		private bool isEnabled = true;

		public Collider()
		{
			all.Add(this);
		}

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			Bounds b = bounds;
			// Because near starts at 0, a ray that starts inside the box hits at distance 0, with
			// the hit point at the ray's origin; Unity's raycasts do not report a collider that
			// holds the ray's origin.
			float near = 0f;
			float far = maxDistance;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { b.min.x, b.min.y, b.min.z };
			float[] hi = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1E-09f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i];
				float t2 = (hi[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
				{
					return false;
				}
			}
			hitInfo.collider = this;
			hitInfo.distance = near;
			hitInfo.point = ray.origin + ray.direction * near;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;

		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				// The box uses lossyScale and stays aligned with the world axes, whatever the
				// object's rotation; Unity's box collider turns with its object.
				Vector3 s = Vector3.Scale(transform.lossyScale, size);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class MeshCollider : Collider
	{
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Collider.all.RemoveAll(c => c.destroyed);
			foreach (Collider c in Collider.all)
			{
				RaycastHit hit;
				// Only box colliders can be hit, and layers are not checked; Unity's RaycastAll
				// also tests mesh and other colliders, and by default skips the Ignore Raycast
				// layer.
				if (c is BoxCollider && c.enabled && !c.gameObject.isAsset && c.gameObject.activeInHierarchy && c.Raycast(ray, out hit, float.PositiveInfinity))
				{
					hits.Add(hit);
				}
			}
			return hits.ToArray();
		}
	}

	// An orthographic camera looking along +z; its view is the whole screen.
	public class Camera : Behaviour
	{
		private static List<Camera> all = new List<Camera>();

		public float orthographicSize = 5f;

		public float farClipPlane = 1000f;

		public Camera()
		{
			all.Add(this);
		}

		public static Camera main
		{
			get
			{
				all.RemoveAll(c => c.destroyed);
				Camera first = null;
				foreach (Camera c in all)
				{
					if (c.enabled && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
					{
						if (c.gameObject.tag == "MainCamera")
						{
							return c;
						}
						// With no active camera tagged MainCamera, this falls back to the first
						// enabled one; Unity's Camera.main gives null then.
						if (first == null)
						{
							first = c;
						}
					}
				}
				return first;
			}
		}

		public static Camera mainCamera { get { return main; } }

		private float HalfHeight { get { return orthographicSize; } }

		private float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x * 2f - 1f) * HalfWidth, p.y + (v.y * 2f - 1f) * HalfHeight, p.z + v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 p = transform.position;
			return new Vector3(((w.x - p.x) / HalfWidth + 1f) / 2f, ((w.y - p.y) / HalfHeight + 1f) / 2f, w.z - p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 v = WorldToViewportPoint(w);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0.3f)), Vector3.forward);
		}
	}

	public class AudioSource : Behaviour
	{
		public float pitch = 1f;

		/// <summary>
		/// Makes no sound and keeps no playing state, unlike Unity's, which plays the source's
		/// clip.
		/// </summary>
		public void Play()
		{
		}
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public class TextMesh : Component
	{
		public string text = "";

		public Color color = Color.white;

		public int fontSize;

		public TextAlignment alignment;

		public TextAnchor anchor;
	}

	public class GUIText : Behaviour
	{
		public string text = "";

		public Material material = new Material(Shader.Find("GUI/Text Shader"));
	}

	public class TextAsset : Object
	{
		public byte[] bytes;

		public string text;
	}

	public struct Resolution
	{
		public int width;

		public int height;

		public int refreshRate;
	}

	public static class Screen
	{
		public static int width = 1280;

		public static int height = 720;

		public static bool fullScreen;

		/// <summary>
		/// A fixed 1280×720 at 60 Hz, which SetResolution leaves alone; Unity reports the display's
		/// actual mode.
		/// </summary>
		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = 1280;
				r.height = 720;
				r.refreshRate = 60;
				return r;
			}
		}

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	// Resources.Load finds src/Resources/<name>: .prefab (a description, see Description.cs), .txt or .bytes (text assets),
	// .png (textures), .mat (materials); null where nothing by that name exists, as Unity.
	public static class Resources
	{
		private static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string name)
		{
			Object o;
			if (cache.TryGetValue(name, out o) && !Object.IsNull(o))
			{
				return o;
			}
			string b = System.IO.Path.Combine(Engine.BaseDir, "Resources", name);
			if (File.Exists(b + ".prefab"))
			{
				List<GameObject> roots = Description.Load(File.ReadAllText(b + ".prefab"), name + ".prefab", true);
				roots[0].name = System.IO.Path.GetFileName(name);
				o = roots[0];
			}
			else if (File.Exists(b + ".txt") || File.Exists(b + ".bytes"))
			{
				TextAsset t = new TextAsset();
				t.bytes = File.ReadAllBytes(File.Exists(b + ".txt") ? b + ".txt" : b + ".bytes");
				t.text = System.Text.Encoding.UTF8.GetString(t.bytes);
				o = t;
			}
			else if (File.Exists(b + ".png"))
			{
				Texture2D tex = new Texture2D(1, 1);
				tex.LoadImage(File.ReadAllBytes(b + ".png"));
				o = tex;
			}
			else if (File.Exists(b + ".mat"))
			{
				// The .mat file is not read: every such material is a plain Diffuse one, where
				// Unity loads the material's saved settings.
				o = new Material(Shader.Find("Diffuse"));
			}
			if (o != null)
			{
				o.name = System.IO.Path.GetFileName(name);
				cache[name] = o;
			}
			return o;
		}

		public static Object Load(string name, Type type)
		{
			Object o = Load(name);
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		/// <summary>
		/// Frees nothing, and the cache keeps every loaded asset for the rest of the run; Unity's
		/// unloads assets that nothing references.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}

		// Blank art for an Inspector field of a description that names art no file holds.
		internal static Object Blank(string name, Type type)
		{
			Object o = null;
			if (typeof(Texture).IsAssignableFrom(type))
			{
				o = new Texture2D(2, 2);
			}
			else if (type == typeof(Material))
			{
				o = new Material(Shader.Find("Diffuse"));
			}
			else if (type == typeof(Font) || type == typeof(GUISkin))
			{
				o = (Object)Activator.CreateInstance(type);
			}
			if (o != null)
			{
				o.name = name;
			}
			return o;
		}
	}

	// Keys and mouse as the player's command script sets them; GetKeyDown/Up hold for one frame.
	public static class Input
	{
		private static HashSet<KeyCode> held = new HashSet<KeyCode>();

		private static HashSet<KeyCode> down = new HashSet<KeyCode>();

		private static HashSet<KeyCode> up = new HashSet<KeyCode>();

		private static bool[] mouseHeld = new bool[3];

		private static bool[] mouseDown = new bool[3];

		private static bool[] mouseUp = new bool[3];

		private static List<KeyValuePair<int, KeyCode>> keyEvents = new List<KeyValuePair<int, KeyCode>>();

		private static List<KeyValuePair<int, int>> mouseEvents = new List<KeyValuePair<int, int>>();


		public static Vector3 mousePosition;

		// Player side: events land in the coming frames (down in the next frame, up in the one after for a press).
		public static void Press(KeyCode key)
		{
			Hold(key, 1);
			Release(key, 2);
		}

		public static void Hold(KeyCode key, int inFrames)
		{
			keyEvents.Add(new KeyValuePair<int, KeyCode>(Engine.frameCount + inFrames, key));
		}

		public static void Release(KeyCode key, int inFrames)
		{
			keyEvents.Add(new KeyValuePair<int, KeyCode>(-(Engine.frameCount + inFrames), key));
		}

		public static void Click(int button)
		{
			mouseEvents.Add(new KeyValuePair<int, int>(Engine.frameCount + 1, button));
			mouseEvents.Add(new KeyValuePair<int, int>(-(Engine.frameCount + 2), button));
		}

		internal static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++)
			{
				mouseDown[i] = mouseUp[i] = false;
			}
			int f = Engine.frameCount;
			foreach (KeyValuePair<int, KeyCode> e in keyEvents.FindAll(e => Math.Abs(e.Key) <= f))
			{
				if (e.Key > 0 && held.Add(e.Value))
				{
					down.Add(e.Value);
				}
				else if (e.Key < 0 && held.Remove(e.Value))
				{
					up.Add(e.Value);
				}
			}
			keyEvents.RemoveAll(e => Math.Abs(e.Key) <= f);
			foreach (KeyValuePair<int, int> e in mouseEvents.FindAll(e => Math.Abs(e.Key) <= f))
			{
				if (e.Key > 0)
				{
					mouseDown[e.Value] = mouseHeld[e.Value] = true;
				}
				else
				{
					mouseHeld[e.Value] = false;
					mouseUp[e.Value] = true;
				}
			}
			mouseEvents.RemoveAll(e => Math.Abs(e.Key) <= f);
		}

		internal static KeyCode FirstKeyDown()
		{
			foreach (KeyCode k in down)
			{
				return k;
			}
			return KeyCode.None;
		}

		private static KeyCode Named(string name)
		{
			if (name.Length == 1 && char.IsDigit(name[0]))
			{
				return KeyCode.Alpha0 + (name[0] - '0');
			}
			KeyCode k;
			return Enum.TryParse(name.Replace(" ", ""), true, out k) ? k : KeyCode.None;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }

		public static bool GetKey(string name) { return held.Contains(Named(name)); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		public static bool GetKeyDown(string name) { return down.Contains(Named(name)); }

		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		public static bool GetMouseButton(int button) { return mouseHeld[button]; }

		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }

		public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }

		public static float GetAxis(string axisName)
		{
			return 0f; // the player has no mouse wheel
		}

		public static void ResetInputAxes()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++)
			{
				mouseHeld[i] = mouseDown[i] = mouseUp[i] = false;
			}
		}
	}

	// Unity's key codes (Unity's numbers, since bindings are kept by name and value).
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Equals = 61,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightApple = 309,
		LeftApple = 310
	}
}
