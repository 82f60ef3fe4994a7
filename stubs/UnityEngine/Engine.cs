// Stand-in for UnityEngine (Unity 4): the frame loop Unity runs (not Unity API; the player drives it).
// Unity's order: on load/Instantiate Awake then OnEnable; Start before a script's first Update; each frame FixedUpdate (0.02 s steps),
// Update, Invoke, coroutines, LateUpdate, OnGUI; Destroy and LoadLevel at the end of the frame. A frame is 1/30 s of game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static bool buildingAsset;

		private static List<GameObject> sceneObjects = new List<GameObject>();

		private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		private static List<Coroutine> coroutines = new List<Coroutine>();

		private static List<KeyValuePair<MonoBehaviour, string>> invokeCalls = new List<KeyValuePair<MonoBehaviour, string>>();

		private static List<float> invokeTimes = new List<float>();

		private static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

		private static Dictionary<ValueTuple<Type, string, int>, MethodInfo> methods = new Dictionary<ValueTuple<Type, string, int>, MethodInfo>();

		private static string pendingLevel;

		private static GameObject mouseOver;

		public static string loadedLevel = "";

		public static int frameCount;

		public static bool quitting;

		internal static bool quitCancelled;

		public static float time;

		public static float deltaTime = 1f / 30f;

		public static float timeScale = 1f;

		private static float fixedTime;

		private static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		// Script exceptions, logged and counted as Unity's console does (the frame goes on).
		public static List<Exception> exceptions = new List<Exception>();

		public static string BaseDir = AppContext.BaseDirectory;

		public static string DataDir
		{
			get
			{
				string d = Environment.GetEnvironmentVariable("CW3_DATA");
				if (string.IsNullOrEmpty(d))
				{
					d = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cw3");
				}
				return d;
			}
		}

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		// Loads a scene now (the player's start).
		public static void Start(string scene)
		{
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			quitting = false;
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WWW).TypeHandle);
			LoadScene(scene);
		}

		// Loads a scene's root object NAME (one line of its description) into the running scene.
		public static void LoadObject(string scene, string name)
		{
			foreach (string line in File.ReadAllLines(System.IO.Path.Combine(BaseDir, "Scenes", scene + ".txt")))
			{
				if (line.StartsWith(name + " :"))
				{
					Description.Load(line, scene, false);
				}
			}
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n && !quitting; i++)
			{
				Frame();
			}
		}

		public static void Frame()
		{
			frameCount++;
			deltaTime = timeScale / 30f;
			time += deltaTime;
			Input.BeginFrame();
			while (fixedTime + 0.02f <= time)
			{
				fixedTime += 0.02f;
				Broadcast("FixedUpdate", true);
			}
			// Start runs after this frame's FixedUpdate steps, so a script that has not started
			// yet misses them; Unity calls Start before a script's first FixedUpdate.
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started && Live(mb) && mb.enabledFlag && mb.owner.activeInHierarchy)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			}
			Broadcast("Update", true);
			// OnMouseEnter and OnMouseExit come after Update here; Unity sends its mouse events
			// before Update.
			MouseOverMessages();
			RunInvokes();
			RunCoroutines();
			Broadcast("LateUpdate", true);
			DestroyDue();
			GUIRecorder.BeginPass();
			KeyCode k = Input.FirstKeyDown();
			// There is one OnGUI pass per frame with a single event: KeyDown for one of this
			// frame's newly pressed keys, otherwise Repaint. Unity runs OnGUI several times a
			// frame, with a Layout and a Repaint pass plus one pass for each input event.
			Event.current = k != KeyCode.None ? new Event(EventType.KeyDown, k) : new Event(EventType.Repaint, KeyCode.None);
			Broadcast("OnGUI", true);
			GUIRecorder.EndPass();
			EndOfFrame();
		}

		// As Unity: what Destroy was given goes after the Update loop, before rendering (so before OnGUI), and again at the frame's end.
		private static void DestroyDue()
		{
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => p.Value <= time);
			destroyQueue.RemoveAll(p => p.Value <= time);
			foreach (KeyValuePair<Object, float> p in due)
			{
				DestroyNow(p.Key);
			}
			sceneObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);
		}

		private static void EndOfFrame()
		{
			DestroyDue();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		internal static void RequestLevel(string name)
		{
			pendingLevel = name;
		}

		public static void Quit()
		{
			quitCancelled = false;
			Broadcast("OnApplicationQuit", false);
			PlayerPrefs.Save();
			// quitting is set even when an OnApplicationQuit handler called CancelQuit; in Unity,
			// CancelQuit called there keeps the player running.
			quitting = true;
		}

		private static bool Live(Component c)
		{
			return !c.destroyed && !c.owner.destroyed;
		}

		private static void Broadcast(string message, bool needsStart)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (Live(mb) && (!needsStart || mb.started) && mb.enabledFlag && mb.owner.activeInHierarchy)
				{
					Call(mb, message);
				}
			}
		}

		private static MethodInfo Method(Type type, string name, int args)
		{
			ValueTuple<Type, string, int> key = ValueTuple.Create(type, name, args);
			MethodInfo m;
			if (methods.TryGetValue(key, out m))
			{
				return m;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				// Static methods answer messages too (the file browser's handlers with a static OpenFile).
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethod)
					{
						m = mi;
						break;
					}
				}
				if (m != null)
				{
					break;
				}
			}
			methods[key] = m;
			return m;
		}

		internal static bool Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Method(mb.GetType(), name, 0);
			if (m == null)
			{
				return false;
			}
			object r = Invoke(m, mb, null);
			if (r is IEnumerator)
			{
				StartCoroutine(mb, (IEnumerator)r);
			}
			return true;
		}

		private static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
			return null;
		}

		public static void Report(Exception e)
		{
			exceptions.Add(e);
			Console.Error.WriteLine(e.ToString());
		}

		/// <summary>
		/// A message that no component answers passes silently here; Unity's SendMessage, which by
		/// default requires a receiver, logs an error.
		/// </summary>
		internal static void SendMessage(GameObject go, string name, object value, bool hasValue)
		{
			bool found = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
				{
					continue;
				}
				MethodInfo m = hasValue ? Method(mb.GetType(), name, 1) : null;
				if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				{
					Invoke(m, mb, new object[] { value });
					found = true;
				}
				else if ((m = Method(mb.GetType(), name, 0)) != null)
				{
					Invoke(m, mb, null);
					found = true;
				}
			}
		}

		internal static void Register(GameObject go)
		{
			if (!go.isAsset)
			{
				sceneObjects.Add(go);
			}
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddTree(root.transform, list);
			return list;
		}

		private static void AddTree(Transform t, List<GameObject> list)
		{
			if (t.destroyed)
			{
				return;
			}
			list.Add(t.gameObject);
			foreach (Transform c in t.children)
			{
				AddTree(c, list);
			}
		}

		internal static bool[] ActiveStates(List<GameObject> tree)
		{
			bool[] s = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++)
			{
				s[i] = tree[i].activeInHierarchy;
			}
			return s;
		}

		internal static void ActivationChanged(List<GameObject> tree, bool[] before)
		{
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject go = tree[i];
				if (go.isAsset || go.destroyed)
				{
					continue;
				}
				bool now = go.activeInHierarchy;
				if (now == before[i])
				{
					continue;
				}
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
					{
						continue;
					}
					if (now && !mb.awoken)
					{
						Wake(mb);
					}
					else if (mb.awoken && mb.enabledFlag)
					{
						Call(mb, now ? "OnEnable" : "OnDisable");
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null && mb.awoken && !mb.destroyed && !mb.owner.isAsset && mb.owner.activeInHierarchy)
			{
				Call(mb, mb.enabledFlag ? "OnEnable" : "OnDisable");
			}
		}

		private static void Wake(MonoBehaviour mb)
		{
			mb.awoken = true;
			behaviours.Add(mb);
			Call(mb, "Awake");
			if (mb.enabledFlag && Live(mb) && mb.owner.activeInHierarchy)
			{
				Call(mb, "OnEnable");
			}
		}

		// Awake/OnEnable for the active scene objects of a new tree, in order.
		internal static void WakeTree(List<GameObject> tree)
		{
			foreach (GameObject go in tree)
			{
				go.isAsset = false;
				Register(go);
			}
			foreach (GameObject go in tree)
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					foreach (Component c in go.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.awoken && !mb.destroyed)
						{
							Wake(mb);
						}
					}
				}
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.isAsset && go.activeInHierarchy)
			{
				Wake(mb);
			}
			return c;
		}

		internal static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
				foreach (GameObject go in sceneObjects)
				{
					if (!go.destroyed && go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in sceneObjects)
			{
				if (!go.destroyed && go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal static GameObject[] FindWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in sceneObjects)
			{
				if (!go.destroyed && go.tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}

		// Every live scene object, inactive ones included (for the loader's @references and the player).
		public static List<GameObject> SceneObjects()
		{
			return sceneObjects.FindAll(go => !go.destroyed);
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (!Object.IsNull(obj))
			{
				destroyQueue.Add(new KeyValuePair<Object, float>(obj, time + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go == null && obj is Transform)
			{
				go = ((Transform)obj).gameObject;
			}
			if (go != null)
			{
				List<GameObject> tree = Subtree(go);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
					{
						DestroyComponent(c);
					}
					g.destroyed = true;
				}
				if (go.transform.parentT != null)
				{
					go.transform.parentT.children.Remove(go.transform);
				}
				if (mouseOver != null && mouseOver.destroyed)
				{
					mouseOver = null;
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				DestroyComponent(comp);
				comp.owner.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.awoken && !mb.destroyed)
			{
				if (mb.enabledFlag && mb.owner.activeInHierarchy)
				{
					Call(mb, "OnDisable");
				}
				Call(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static void LoadScene(string name)
		{
			string file = System.IO.Path.Combine(BaseDir, "Scenes", name + ".txt");
			if (!File.Exists(file))
			{
				Debug.Log("Level '" + name + "' (index -1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in sceneObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
				{
					DestroyNow(go);
				}
			}
			sceneObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);
			coroutines.RemoveAll(co => Object.IsNull(co.owner));
			destroyQueue.Clear();
			loadedLevel = name;
			Description.Load(File.ReadAllText(file), name, false);
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject;
			if (src == null && original is Component)
			{
				src = ((Component)original).gameObject;
			}
			if (src == null)
			{
				Object copy = original.CloneAsset();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool was = buildingAsset;
			buildingAsset = true;
			GameObject root;
			try
			{
				root = CloneTree(src, null, map);
				foreach (KeyValuePair<Object, Object> p in new List<KeyValuePair<Object, Object>>(map))
				{
					if (p.Key is Component)
					{
						Serializer.CopyFields(p.Key, p.Value, map);
					}
				}
			}
			finally
			{
				buildingAsset = was;
			}
			root.name = src.name + "(Clone)";
			root.activeFlag = src.activeFlag;
			if (position.HasValue)
			{
				root.transform.position = position.Value;
				root.transform.rotation = rotation.Value;
			}
			if (!buildingAsset)
			{
				WakeTree(Subtree(root));
			}
			return original is Component ? map[original] : root;
		}

		private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeFlag = src.activeFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null)
			{
				go.transform.parentT = parent;
				parent.children.Add(go.transform);
			}
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.owner = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.children)
			{
				if (!child.destroyed)
				{
					CloneTree(child.gameObject, go.transform, map);
				}
			}
			return go;
		}

		internal static void Invoke(MonoBehaviour mb, string name, float delay)
		{
			invokeCalls.Add(new KeyValuePair<MonoBehaviour, string>(mb, name));
			invokeTimes.Add(time + delay);
		}

		private static void RunInvokes()
		{
			for (int i = 0; i < invokeCalls.Count; i++)
			{
				if (invokeTimes[i] <= time)
				{
					KeyValuePair<MonoBehaviour, string> p = invokeCalls[i];
					invokeCalls.RemoveAt(i);
					invokeTimes.RemoveAt(i);
					i--;
					if (Live(p.Key))
					{
						Call(p.Key, p.Value);
					}
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.routine = routine;
			co.owner = mb;
			Step(co);
			if (!co.done)
			{
				coroutines.Add(co);
			}
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			coroutines.ForEach(co => co.done |= co.owner == mb);
		}

		private static void Step(Coroutine co)
		{
			co.lastFrame = frameCount;
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Report(e);
				co.done = true;
				return;
			}
			co.waitFor = co.routine.Current;
			WaitForSeconds w = co.waitFor as WaitForSeconds;
			if (w != null)
			{
				co.resumeTime = time + w.seconds;
			}
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || Object.IsNull(co.owner) || co.owner.owner.destroyed || !co.owner.owner.activeInHierarchy)
				{
					co.done = true;
					coroutines.Remove(co);
					continue;
				}
				if (co.lastFrame == frameCount)
				{
					continue;
				}
				object w = co.waitFor;
				// Any yielded value other than WaitForSeconds, a Coroutine or a WWW resumes in the
				// next frame, including WaitForEndOfFrame and WaitForFixedUpdate; Unity resumes
				// those at the frame's end or after the next physics step.
				bool ready = w is WaitForSeconds ? time >= co.resumeTime : (w is Coroutine ? ((Coroutine)w).done : (w is WWW ? ((WWW)w).isDone : true));
				if (ready)
				{
					Step(co);
					if (co.done)
					{
						coroutines.Remove(co);
					}
				}
			}
		}

		// OnMouseEnter/OnMouseExit for the collider under the mouse, seen through the main camera.
		private static void MouseOverMessages()
		{
			Camera cam = Camera.main;
			GameObject over = null;
			if (cam != null)
			{
				RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(Input.mousePosition));
				float best = float.MaxValue;
				foreach (RaycastHit h in hits)
				{
					if (h.distance < best)
					{
						best = h.distance;
						over = h.collider.gameObject;
					}
				}
			}
			if (over != mouseOver)
			{
				if (mouseOver != null)
				{
					SendMessage(mouseOver, "OnMouseExit", null, false);
				}
				mouseOver = over;
				if (over != null)
				{
					SendMessage(over, "OnMouseEnter", null, false);
				}
			}
		}
	}

	public static class Time
	{
		public static float time { get { return Engine.time; } }

		public static float deltaTime { get { return Engine.deltaTime; } }

		public static float timeScale
		{
			get { return Engine.timeScale; }
			set { Engine.timeScale = value; }
		}

		public static float realtimeSinceStartup { get { return Engine.realtimeSinceStartup; } }
	}

	public enum RuntimePlatform
	{
		WindowsEditor,
		WindowsPlayer,
		WindowsWebPlayer
	}

	public static class Application
	{
		/// <summary>
		/// Starts at 30, where Unity's default is -1 (the platform's own rate).
		/// </summary>
		public static int targetFrameRate = 30;

		/// <summary>
		/// Always WindowsPlayer, whatever machine runs this.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

		public static string persistentDataPath { get { return Engine.DataDir; } }

		public static string loadedLevelName { get { return Engine.loadedLevel; } }

		public static void LoadLevel(string name)
		{
			Engine.RequestLevel(name);
		}

		public static void Quit()
		{
			Engine.Quit();
		}

		public static void CancelQuit()
		{
			Engine.quitCancelled = true;
		}

		// The browser edition's page and links: there is no browser here, so each prints one line.
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			Console.WriteLine("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
		}

		public static void ExternalEval(string script)
		{
			Console.WriteLine("ExternalEval " + script);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount;

		public static int GetQualityLevel()
		{
			// Always 0; Unity returns the quality level currently in use.
			return 0;
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed value; Unity reads the graphics device's shader level.
		/// </summary>
		public static int graphicsShaderLevel { get { return 30; } }
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;

		private static string loadedFrom;

		/// <summary>
		/// Prefs live in this XML file under DataDir; Unity's Windows player keeps them in the
		/// registry.
		/// </summary>
		private static string File
		{
			get { return System.IO.Path.Combine(Engine.DataDir, "PlayerPrefs.xml"); }
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != Engine.DataDir)
				{
					values = new Dictionary<string, string>();
					loadedFrom = Engine.DataDir;
					if (System.IO.File.Exists(File))
					{
						System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
						doc.Load(File);
						foreach (System.Xml.XmlNode n in doc.DocumentElement.ChildNodes)
						{
							values[n.Attributes["key"].Value] = n.InnerText;
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : "";
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			// The number is stored as text, so GetString on this key returns its digits; Unity
			// keeps the value's type, and GetString on an int key gives the default.
			Values[key] = value.ToString();
		}

		public static void Save()
		{
			if (values == null)
			{
				return;
			}
			Directory.CreateDirectory(Engine.DataDir);
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement root = doc.CreateElement("PlayerPrefs");
			doc.AppendChild(root);
			foreach (KeyValuePair<string, string> p in Values)
			{
				System.Xml.XmlElement e = doc.CreateElement("pref");
				e.SetAttribute("key", p.Key);
				e.InnerText = p.Value;
				root.AppendChild(e);
			}
			doc.Save(File);
		}
	}
}
