/*
 * A static store of named on/off flags that loads through SaveGameManager on first use and saves
 * the whole set after every change. Keys missing from the dictionary count as inhibited. WriteXML
 * and ReadXML convert it to an Inhibited element of "key;True" and "key;False" strings and back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class InhibitedManager {

	private static Dictionary<string, bool> data = new Dictionary<string, bool>();
	
	private static bool initialized = false;
	
	public static bool GetInhibited(string key)
	{
		if (!initialized)
		{
			SaveGameManager.LoadInhibited();
			
			initialized = true;
		}
		
		// True unless the key is stored as false, so unknown keys also report true.
		return !(data.ContainsKey(key) && !data[key]);
	}
	
	public static void SetInhibited(string key, bool val)
	{
		if (!initialized)
		{
			SaveGameManager.LoadInhibited();
			
			initialized = true;
		}
		
		data[key] = val;
		
		SaveGameManager.SaveInhibited();
	}
	
	public static int GetInhibitedCount(string prefix)
	{
		if (!initialized)
		{
			SaveGameManager.LoadInhibited();
			
			initialized = true;
		}
		
		int count = 0;
		foreach (KeyValuePair<string, bool> pair in data)
		{
			// Counts every key with the prefix, whatever its value.
			if (pair.Key.StartsWith(prefix))
				count++;
		}
		return count;
	}
	
	public static XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement inner = doc.CreateElement("Inhibited");
		
		doc.AppendChild(inner);
		
		string[] arr = new string[data.Count];
		int i = 0;
		foreach (KeyValuePair<string, bool> pair in data)
		{
			arr[i] = pair.Key + ";" + pair.Value.ToString();
			i++;
		}
		
		XMLHelper.WriteNode(inner, "data", arr);

		return inner;
	}
	
	public static void ReadXML(XmlDocument doc)
	{
		data = new Dictionary<string, bool>();
		
		XmlNode node = doc.SelectSingleNode("/Inhibited");
		
		string[] arr = XMLHelper.ReadStringArrayNode(node, "data");

		foreach (string s in arr)
		{
			string[] split = s.Split(new char[]{';'});
			// Entries that do not split into exactly two parts are skipped, so a key containing
			// ';' is lost; only "True" reads as true.
			if (split.Length == 2)
			{
				data[split[0]] = split[1] == "True";
			}
		}
	}
}
