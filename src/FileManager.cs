/*
 * Works out the folders the game reads and writes under the platform's persistent data path. The
 * data folder moves to GameSettings' custom path only when that folder exists. The world-editor
 * and finalized folders are created every time they are asked for, so callers can list or write
 * into them straight away. Listings come back sorted by path.
 */
using System;
using System.IO;
using UnityEngine;

public class FileManager
{
	public static string GetAppDataDir()
	{
		return Application.persistentDataPath + "/";
	}

	public static string GetBaseDataDir()
	{
		return Application.persistentDataPath + "/";
	}

	public static string GetDataDir()
	{
		// The custom path is used only when it is switched on, non-empty and existing. Its
		// trailing slashes are trimmed so exactly one "/" follows, e.g. "D:\maps\" gives
		// "D:\maps/".
		if (GameSettings.useCustomDataPath && !string.IsNullOrEmpty(GameSettings.customDataPath) && Directory.Exists(GameSettings.customDataPath))
		{
			return GameSettings.customDataPath.TrimEnd('/', '\\') + "/";
		}
		return GetBaseDataDir();
	}

	public static string GetWorldEditorBaseDir()
	{
		string dir = GetDataDir() + "worldeditor/";
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string[] GetWorldEditorDirectories()
	{
		string[] dirs = Directory.GetDirectories(GetWorldEditorBaseDir());
		Array.Sort(dirs);
		return dirs;
	}

	public static string GetWorldEditorSaveFile(string worldEditorDir)
	{
		// Folder paths from GetDirectories and CreateWorldEditorDirectory have no trailing
		// separator, hence the "/" added here.
		return worldEditorDir + "/save.cw3";
	}

	// A new project folder, or null when the name is empty, not a plain name, or taken.
	public static string CreateWorldEditorDirectory(string name)
	{
		if (string.IsNullOrEmpty(name) || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
		{
			return null;
		}
		string dir = GetWorldEditorBaseDir() + name;
		if (Directory.Exists(dir))
		{
			return null;
		}
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string GetFinalizedDir()
	{
		string dir = GetDataDir() + "finalized/";
		Directory.CreateDirectory(dir);
		return dir;
	}

	// Each finalized world is finalized/<name>/<name>.cw3.
	public static string[] GetFinalizedFiles()
	{
		// AllDirectories finds .cw3 files at any depth under finalized/, not just one folder down.
		string[] files = Directory.GetFiles(GetFinalizedDir(), "*.cw3", SearchOption.AllDirectories);
		Array.Sort(files);
		return files;
	}

	public static string GetKey()
	{
		string file = GetAppDataDir() + "key.txt";
		return File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
	}

	public static void SaveKey(string key)
	{
		Directory.CreateDirectory(GetAppDataDir());
		File.WriteAllText(GetAppDataDir() + "key.txt", key);
	}
}
