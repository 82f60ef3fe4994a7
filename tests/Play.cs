using System;
using System.IO;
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
		Engine.exceptions.Clear();
		Engine.Start(scene);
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
