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
		data[sd.systemGUID] = sd;
		SaveGameManager.SaveSystemStats();
	}

	public static void SetSystemData(SystemManager s)
	{
		int num = 0;
		int num2 = 0;
		foreach (GalObjectManager item in s.galObjects)
		{
			if (item is PlanetManager)
			{
				num++;
				bool flag = false;
				if (SectorManager.ID == 100 || SectorManager.ID == 200)
				{
					flag = MissionStats.IsMissionComplete(item.GUID);
				}
				else if (SectorManager.ID == 500 || SectorManager.ID == 1 || SectorManager.ID == 5)
				{
					flag = MissionStats.IsMissionComplete(item.GUID);
				}
				else
				{
					flag = MissionStats.IsMissionComplete(SaveGameManager.CalculateMissionGUID(FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + item.GUID + ".cw3"));
				}
				if (flag)
				{
					num2++;
				}
			}
		}
		SystemData systemData = GetData(s.GUID);
		if (systemData == null)
		{
			systemData = new SystemData(s.GUID, num, num2);
		}
		else
		{
			systemData.missionCount = num;
			systemData.completedCount = num2;
		}
		SetData(systemData);
	}

	public static bool GetConversationShown(string GUID)
	{
		SystemData systemData = GetData(GUID);
		return systemData != null && systemData.conversationShown;
	}

	public static void SetConversationShown(string GUID, bool shown)
	{
		SystemData systemData = GetData(GUID);
		if (systemData == null)
		{
			systemData = new SystemData(GUID, 0, 0);
		}
		systemData.conversationShown = shown;
		SetData(systemData);
	}

	public static XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement xmlElement = doc.CreateElement("SystemStats");
		doc.AppendChild(xmlElement);
		foreach (KeyValuePair<string, SystemData> item in data)
		{
			item.Value.WriteXML(xmlElement);
		}
		return xmlElement;
	}

	public static void ReadXML(XmlDocument doc)
	{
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
