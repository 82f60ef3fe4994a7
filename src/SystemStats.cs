/*
 * Keeps, for each star system GUID, its mission count, its completed-mission count and a
 * conversation-shown flag in a static dictionary, and converts them to and from XML. The first
 * GetData call loads the saved stats through SaveGameManager. SetData stores an entry and saves at
 * once, so each SetSystemData or SetConversationShown call is saved. WriteXML writes one
 * SystemData element per entry under a SystemStats root, and ReadXML rebuilds the dictionary from
 * that root.
 */
using System.Collections.Generic;
using System.Xml;

public class SystemStats
{
	public class SystemData
	{
		public string systemGUID;

		public int missionCount;

		public int completedCount;

		public bool conversationShown;

		public SystemData()
		{
		}

		public SystemData(string guid, int missionCount, int completedCount)
		{
			systemGUID = guid;
			this.missionCount = missionCount;
			this.completedCount = completedCount;
		}

		public XmlElement GetXMLRoot(XmlNode doc)
		{
			return XMLHelper.WriteNode(doc, "SystemData");
		}

		public XmlNode WriteXML(XmlNode doc)
		{
			XmlElement xMLRoot = GetXMLRoot(doc);
			XMLHelper.WriteNode(xMLRoot, "g", systemGUID);
			XMLHelper.WriteNode(xMLRoot, "c", missionCount);
			XMLHelper.WriteNode(xMLRoot, "d", completedCount);
			XMLHelper.WriteNode(xMLRoot, "s", conversationShown);
			return xMLRoot;
		}

		/// <summary>
		/// Reads the same four short tags that WriteXML writes: g for the GUID, c for the mission
		/// count, d for the completed count and s for the flag.
		/// </summary>
		public void ReadXML(XmlNode node)
		{
			systemGUID = XMLHelper.ReadStringNode(node, "g");
			missionCount = XMLHelper.ReadIntNode(node, "c");
			completedCount = XMLHelper.ReadIntNode(node, "d");
			conversationShown = XMLHelper.ReadBoolNode(node, "s");
		}
	}

	private static Dictionary<string, SystemData> data = new Dictionary<string, SystemData>();

	private static bool initialized = false;

	public static SystemData GetData(string guid)
	{
		if (!initialized)
		{
			SaveGameManager.LoadSystemStats();
			initialized = true;
		}
		if (data == null)
		{
			data = new Dictionary<string, SystemData>();
		}
		// An unknown GUID returns null rather than a new entry; the setters create the entry
		// themselves.
		if (data.ContainsKey(guid))
		{
			return data[guid];
		}
		return null;
	}

	public static void SetData(SystemData sd)
	{
		if (data == null)
		{
			data = new Dictionary<string, SystemData>();
		}
		// Indexing by GUID replaces any entry with the same GUID, so each system has at most one
		// entry.
		data[sd.systemGUID] = sd;
		SaveGameManager.SaveSystemStats();
	}

	/// <summary>
	/// Only PlanetManager objects count as missions. For example, a system with three planets, two
	/// of them complete, stores missionCount 3 and completedCount 2.
	/// </summary>
	public static void SetSystemData(SystemManager s)
	{
		int missionCount = 0;
		int completedCount = 0;
		foreach (GalObjectManager galObject in s.galObjects)
		{
			if (galObject is PlanetManager)
			{
				missionCount++;
				bool complete = false;
				// For these sector IDs the planet's own GUID is checked; in other sectors the
				// mission GUID is derived from the planet's .cw3 file path in the system
				// directory.
				if (SectorManager.ID == 100 || SectorManager.ID == 200)
				{
					complete = MissionStats.IsMissionComplete(galObject.GUID);
				}
				else if (SectorManager.ID == 500 || SectorManager.ID == 1 || SectorManager.ID == 5)
				{
					complete = MissionStats.IsMissionComplete(galObject.GUID);
				}
				else
				{
					complete = MissionStats.IsMissionComplete(SaveGameManager.CalculateMissionGUID(FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + galObject.GUID + ".cw3"));
				}
				if (complete)
				{
					completedCount++;
				}
			}
		}
		SystemData systemData = GetData(s.GUID);
		if (systemData == null)
		{
			systemData = new SystemData(s.GUID, missionCount, completedCount);
		}
		else
		{
			// An existing entry is updated in place, so its conversationShown flag is kept.
			systemData.missionCount = missionCount;
			systemData.completedCount = completedCount;
		}
		SetData(systemData);
	}

	public static bool GetConversationShown(string GUID)
	{
		SystemData systemData = GetData(GUID);
		// A system with no entry counts as not shown.
		return systemData != null && systemData.conversationShown;
	}

	public static void SetConversationShown(string GUID, bool shown)
	{
		SystemData systemData = GetData(GUID);
		if (systemData == null)
		{
			// A zero-count entry lets the flag be stored before any mission counts exist for the
			// system.
			systemData = new SystemData(GUID, 0, 0);
		}
		systemData.conversationShown = shown;
		SetData(systemData);
	}

	public static XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement xmlElement = doc.CreateElement("SystemStats");
		// The root is appended to the document itself, so the document must not already have a
		// root element, because an XmlDocument can hold only one.
		doc.AppendChild(xmlElement);
		foreach (KeyValuePair<string, SystemData> entry in data)
		{
			entry.Value.WriteXML(xmlElement);
		}
		return xmlElement;
	}

	public static void ReadXML(XmlDocument doc)
	{
		// Existing entries are discarded first; if two children share a GUID, the later one wins.
		data = new Dictionary<string, SystemData>();
		XmlNode xmlNode = doc.SelectSingleNode("/SystemStats");
		foreach (XmlNode childNode in xmlNode.ChildNodes)
		{
			SystemData systemData = new SystemData();
			systemData.ReadXML(childNode);
			data[systemData.systemGUID] = systemData;
		}
	}
}
