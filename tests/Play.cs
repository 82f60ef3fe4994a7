using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as the player does: a scene from its start, on a fresh data folder, driven by player commands.
public static class Play
{
	/// <summary>
	/// A new folder per run, given through CW3_DATA, so one test's saves and stats never reach the
	/// next.
	/// </summary>
	public static string NewDataDir()
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cw3-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("CW3_DATA", dir);
		return dir;
	}

	public static void Start(string scene, bool freshData = true)
	{
		if (freshData)
		{
			NewDataDir();
		}
		// Static state outlives a run in this process, so stores, exceptions, ids and the
		// resolution flag are reset here.
		ForgetStores();
		Engine.exceptions.Clear();
		SectorManager.ID = 0;
		MainMenu.resolutionSet = false;
		// A fixed window size, so screen points and layout match on every run.
		UnityEngine.Screen.SetResolution(1280, 720, false);
		Program.Start(scene);
	}

	// A new run of the program reads the game's stores again (each reads its data once and keeps it, as in the game).
	public static void ForgetStores()
	{
		foreach (Type t in new Type[] { typeof(MissionStats), typeof(ArtifactStats), typeof(SystemStats), typeof(DMDStats), typeof(DMDNameCache), typeof(InhibitedManager) })
		{
			// Every listed type needs a static non-public "initialized" field, or this throws;
			// "data" may be absent or null and is then left alone.
			t.GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			FieldInfo data = t.GetField("data", BindingFlags.NonPublic | BindingFlags.Static);
			if (data != null && data.GetValue(null) != null)
			{
				// Clear is found by name, so data can be any collection with a parameterless
				// Clear.
				data.FieldType.GetMethod("Clear").Invoke(data.GetValue(null), null);
			}
		}
	}

	public static void Run(params string[] commands)
	{
		foreach (string c in commands)
		{
			Program.Run(c);
		}
	}

	public static string Screen()
	{
		return Program.Screen();
	}

	// What the commands print.
	public static string Output(params string[] commands)
	{
		TextWriter was = Console.Out;
		StringWriter sw = new StringWriter();
		Console.SetOut(sw);
		try
		{
			Run(commands);
		}
		finally
		{
			// Restored even when a command throws, so later output does not go to this writer.
			Console.SetOut(was);
		}
		return sw.ToString();
	}

	// Mission 0 from the main menu, in this mode (a checkbox's name) if one is given.
	public static GameSpace Mission0(string mode = null, bool freshData = true)
	{
		Start("MainMenu", freshData);
		Run("press MissionsButton", "frames 2");
		if (mode != null)
		{
			Run("set " + mode + " true");
		}
		Run("press Mission0Button", "frames 20");
		return GameSpace.instance;
	}

	// Mission 0 with Command Node 1 on its start area (cell 12,12), launched.
	public static GameSpace Launched(string mode = null, bool freshData = true)
	{
		GameSpace gs = Mission0(mode, freshData);
		Run("press CN1Button", "frames 2", Click(gs, 12, 12), "frames 3", "press LaunchButton", "frames 120");
		return gs;
	}

	// The player's click on a cell of the map.
	public static string Click(GameSpace gs, int gsx, int gsy)
	{
		Vector3 p = gs.mainCamera.WorldToScreenPoint(new Vector3(gs.GetWorldX(gsx), gs.GetWorldY(gsy), 0f));
		// Pixel coordinates are truncated to int.
		return "click " + (int)p.x + " " + (int)p.y;
	}

	// A unit put down as the build panel's click puts it (CommandCenter.CreateUnit).
	public static UnitManager Make(string unit, int gsx, int gsy)
	{
		return GameSpace.instance.commandCenter.CreateUnit(unit, gsx, gsy).GetComponent<UnitManager>();
	}

	// My Sector (started as Gal:999, or where the last project was left): the world project "Map" (64x48), made with
	// CREATE when `create`, with these scripts (name, text, ...) in its scripts folder, opened with its "Edit" button.
	public static GameSpace Project(bool create, params string[] scripts)
	{
		if (create)
		{
			Start("Gal:999");
			Run("frames 3", "type 0 Map", "frames 1", "type 1 64", "frames 1", "type 2 48", "frames 1", "gui CREATE", "frames 2");
		}
		string dir = FileManager.GetWorldEditorBaseDir() + "Map";
		Directory.CreateDirectory(dir + "/scripts");
		// Arguments come in pairs of name and text; an odd count has no text for the last name and
		// throws.
		for (int i = 0; i < scripts.Length; i += 2)
		{
			File.WriteAllText(dir + "/scripts/" + scripts[i], scripts[i + 1]);
		}
		Run("gui Edit", "frames 3");
		Assert.Equal("Game", Engine.loadedLevel);
		Assert.Equal(dir, GameSpace.GetWorldEditorDir());
		return GameSpace.instance;
	}

	// A CRPL tower with its script, as the editor's placing panel (not in the files) would put it.
	public static CRPLTowerManager PlaceTower(int x, int y, string script)
	{
		CRPLTowerManager tower = GameSpace.instance.commandCenter.CreateUnit("CRPLTower", x, y, false).GetComponent<CRPLTowerManager>();
		tower.AddCrplCore(script);
		return tower;
	}

	// Menu, "Save 0", yes, close.
	public static void Save()
	{
		Run("press MenuButton", "frames 1", "press SaveSlot0Button", "frames 1", "press InfoPanel/InfoOKButton", "frames 1", "press InfoPanel/InfoCloseButton", "frames 1");
	}

	// Saved to slot 0 and loaded again (the mission loads after the menu's short wait).
	public static void SaveAndLoad()
	{
		Save();
		// 12 frames cover the menu's wait before the mission loads.
		Run("press LoadSlot0Button", "frames 1", "press InfoPanel/InfoOKButton", "frames 12");
	}
}
