/*
 * Keeps named script texts read from the save's Scripts section. When a world editor directory is
 * set, files in its scripts folder override those texts, both when one script is read and when the
 * save is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class ScriptManager
{
	private Dictionary<string, string> scripts = new Dictionary<string, string>();

	private static string GetScriptsDir()
	{
		string dir = GameSpace.GetWorldEditorDir();
		if (string.IsNullOrEmpty(dir))
		{
			return null;
		}
		// Trailing slashes are trimmed so the folder is joined only once, e.g. "C:/w/" gives
		// "C:/w/scripts/".
		return dir.TrimEnd('/', '\\') + "/scripts/";
	}

	// The script's text (the project's file first), or null when no script has that name.
	public string GetScript(string name)
	{
		string dir = GetScriptsDir();
		// A name holding any invalid file name character skips the file lookup and is served from
		// the saved table only.
		if (dir != null && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0 && File.Exists(dir + name))
		{
			return File.ReadAllText(dir + name);
		}
		string text;
		if (scripts.TryGetValue(name, out text))
		{
			return text;
		}
		return null;
	}

	public void ReadXML(XmlNode doc)
	{
		scripts.Clear();
		XmlNode root = doc.SelectSingleNode("/Game/Scripts");
		if (root == null)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			string name = XMLHelper.ReadStringNode(node, "name");
			if (!string.IsNullOrEmpty(name))
			{
				// Nodes with an empty name are dropped, a repeated name keeps the last text, and a
				// missing text becomes an empty string.
				scripts[name] = XMLHelper.ReadStringNode(node, "text") ?? string.Empty;
			}
		}
	}

	public void WriteXML(XmlNode game)
	{
		// Ordinal sorting writes the scripts in a fixed order; files read below replace saved
		// scripts of the same name.
		SortedDictionary<string, string> all = new SortedDictionary<string, string>(scripts, StringComparer.Ordinal);
		string dir = GetScriptsDir();
		if (dir != null && Directory.Exists(dir))
		{
			foreach (string file in Directory.GetFiles(dir))
			{
				all[System.IO.Path.GetFileName(file)] = File.ReadAllText(file);
			}
		}
		XmlElement root = XMLHelper.WriteNode(game, "Scripts");
		foreach (KeyValuePair<string, string> kvp in all)
		{
			XmlElement node = XMLHelper.WriteNode(root, "Script");
			XMLHelper.WriteNode(node, "name", kvp.Key);
			XMLHelper.WriteNode(node, "text", kvp.Value);
		}
	}
}
