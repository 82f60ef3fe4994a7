// The start: does Unity's part for the game's scripts. It loads the first scene (Splash, or the one named), runs frames and
// delivers the input of a command script (a file, or standard input), then quits. It creates nothing of the game itself;
// a run started past Splash first takes from Splash's description the KongObject that Splash keeps for every later scene.
//   dotnet run --project player -- [SCENE[:SECTOR]] [SCRIPT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "Splash";
		TextReader script = args.Length > 1 ? File.OpenText(args[1]) : Console.In;
		Start(scene);
		string line;
		while (!Engine.quitting && (line = script.ReadLine()) != null)
		{
			Run(line);
		}
		if (!Engine.quitting)
		{
			Engine.Quit();
		}
		return 0;
	}

	// SCENE:SECTOR sets SectorManager.ID first (1 Arc Eternal, 5 credits, 999 My Sector), as the desktop main menu's
	// buttons did; that menu is not in the files.
	public static void Start(string scene)
	{
		string[] s = scene.Split(':');
		if (s.Length > 1)
		{
			SectorManager.ID = int.Parse(s[1]);
		}
		if (s[0] != "Splash" && KongHandler.instance == null)
		{
			Engine.LoadObject("Splash", "KongObject");
		}
		Engine.Start(s[0]);
	}

	public static void Run(string line)
	{
		List<string> a = Words(line);
		if (a.Count == 0 || a[0].StartsWith("#"))
		{
			return;
		}
		switch (a[0])
		{
		case "frames":
			Engine.Frames(int.Parse(a[1]));
			break;
		case "key":
			Input.Press(Key(a[1]));
			break;
		case "hold":
			Input.Hold(Key(a[1]), 1);
			break;
		case "release":
			Input.Release(Key(a[1]), 1);
			break;
		case "mouse":
			Input.mousePosition = new Vector3(float.Parse(a[1]), float.Parse(a[2]), 0f);
			break;
		case "click":
			Input.mousePosition = new Vector3(float.Parse(a[1]), float.Parse(a[2]), 0f);
			Input.Click(a.Count > 3 ? int.Parse(a[3]) : 0);
			break;
		case "press":
			if (a.Count > 3)
			{
				UICamera.PressAt(Object(a[1]), new Vector3(float.Parse(a[2]), float.Parse(a[3]), 0f));
			}
			else
			{
				UICamera.Press(Object(a[1]));
			}
			break;
		case "set":
			UICamera.Set(Object(a[1]), a[2]);
			break;
		case "gui":
			GUIRecorder.Click(a[1]);
			break;
		case "type":
			GUIRecorder.Type(a[1], a.Count > 2 ? a[2] : "");
			break;
		case "send":
			if (a.Count > 3)
			{
				Object(a[1]).SendMessage(a[2], a[3]);
			}
			else
			{
				Object(a[1]).SendMessage(a[2]);
			}
			break;
		case "screen":
			Console.Write(Screen());
			break;
		default:
			throw new ArgumentException("unknown command: " + line);
		}
	}

	private static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	// An object by name, inactive ones too (the first active one when several share the name). "Parent/Name" picks the
	// one under that parent (the rows of a list share their child names).
	private static GameObject Object(string name)
	{
		GameObject found = null;
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (Named(go.transform, name))
			{
				if (go.activeInHierarchy)
				{
					return go;
				}
				found = found ?? go;
			}
		}
		if (found == null)
		{
			throw new ArgumentException("no object named " + name);
		}
		return found;
	}

	private static bool Named(Transform t, string path)
	{
		int slash = path.LastIndexOf('/');
		if (slash < 0)
		{
			return t.name == path;
		}
		return t.name == path.Substring(slash + 1) && t.parent != null && Named(t.parent, path.Substring(0, slash));
	}

	public static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("== " + Engine.loadedLevel + " (frame " + Engine.frameCount + ")");
		foreach (GameObject go in Engine.SceneObjects())
		{
			UILabel l = go.GetComponent<UILabel>();
			if (!go.activeInHierarchy || (l != null && !l.enabled))
			{
				continue;
			}
			UIButton b = go.GetComponent<UIButton>();
			UISlider slider = go.GetComponent<UISlider>();
			UICheckbox checkbox = go.GetComponent<UICheckbox>();
			UIInput input = go.GetComponent<UIInput>();
			TextMesh mesh = go.GetComponent<TextMesh>();
			if (input != null)
			{
				sb.AppendLine("input " + go.name + ": " + input.text);
			}
			else if (mesh != null)
			{
				sb.AppendLine("text " + go.name + ": " + (mesh.text ?? "").Replace("\n", "\\n"));
			}
			else if (slider != null)
			{
				sb.AppendLine("slider " + go.name + ": " + slider.sliderValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
			}
			else if (checkbox != null)
			{
				sb.AppendLine("checkbox " + go.name + ": " + (checkbox.isChecked ? "[x]" : "[ ]"));
			}
			else if (b != null)
			{
				UILabel text = go.GetComponentInChildren<UILabel>();
				sb.AppendLine("button " + go.name + (b.isEnabled ? "" : " (disabled)") + (text != null ? ": " + text.text : ""));
			}
			else if (l != null && (go.transform.parent == null || go.transform.parent.GetComponent<UIButton>() == null))
			{
				sb.AppendLine("label " + go.name + ": " + (l.text ?? "").Replace("\n", "\\n"));
			}
		}
		foreach (string s in GUIRecorder.lastPass)
		{
			sb.AppendLine("gui " + s);
		}
		return sb.ToString();
	}

	private static List<string> Words(string line)
	{
		List<string> list = new List<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false;
		bool any = false;
		foreach (char c in line)
		{
			if (c == '"')
			{
				quoted = !quoted;
				any = true;
			}
			else if (!quoted && char.IsWhiteSpace(c))
			{
				if (any)
				{
					list.Add(sb.ToString());
				}
				sb.Length = 0;
				any = false;
			}
			else
			{
				sb.Append(c);
				any = true;
			}
		}
		if (any)
		{
			list.Add(sb.ToString());
		}
		return list;
	}
}
