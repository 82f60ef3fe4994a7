using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as the player does: a scene from its start, on a fresh data folder, driven by player commands.
public static class Play
{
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
		ForgetStores();
		Engine.exceptions.Clear();
		Engine.Start(scene);
	}

	// A new run of the program reads the game's stores again (each reads its data once and keeps it, as in the game).
	public static void ForgetStores()
	{
		foreach (Type t in new Type[] { typeof(MissionStats), typeof(ArtifactStats), typeof(SystemStats), typeof(DMDStats), typeof(DMDNameCache), typeof(InhibitedManager) })
		{
			t.GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			FieldInfo data = t.GetField("data", BindingFlags.NonPublic | BindingFlags.Static);
			if (data != null && data.GetValue(null) != null)
			{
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
}
