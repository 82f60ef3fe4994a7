/*
 * Keeps a static table of collected artifacts keyed by guid, loaded through SaveGameManager on the
 * first lookup and saved through it after every SetData. GetData is the gate: SetData and
 * GetArtifactCount call it first, so the table is loaded before they read or replace entries.
 * WriteXML and ReadXML turn the whole table into an ArtifactStats element, with one ArtifactData
 * child per record under short tag names, and back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class ArtifactStats
{
	public enum ARTIFACT_TYPE
	{
		PROSPECTOR_TYPE0,
		PROSPECTOR_TYPE1,
		PROSPECTOR_TYPE2,
		SHIELD_KEY
	}

	public class ArtifactData
	{
		public ARTIFACT_TYPE type;

		public string guid;

		public string name;

		public long ticks;

		public string gameGUID;

		public int sectorID;

		public ArtifactData()
		{
		}

		public ArtifactData(ARTIFACT_TYPE type, string guid, string name, long ticks, string gameGUID, int sectorID)
		{
			this.type = type;
			this.guid = guid;
			this.name = name;
			this.ticks = ticks;
			this.gameGUID = gameGUID;
			this.sectorID = sectorID;
		}

		/// <summary>
		/// The child element each record is written into.
		/// </summary>
		public XmlElement GetXMLRoot(XmlNode doc)
		{
			return XMLHelper.WriteNode(doc, "ArtifactData");
		}

		public XmlNode WriteXML(XmlNode node)
		{
			XmlElement xMLRoot = GetXMLRoot(node);
			// The type is stored as its enum name, which ReadXML parses back; renaming a member
			// makes older saves fail to read.
			XMLHelper.WriteNode(xMLRoot, "ty", type.ToString());
			XMLHelper.WriteNode(xMLRoot, "g", guid);
			XMLHelper.WriteNode(xMLRoot, "n", name);
			XMLHelper.WriteNode(xMLRoot, "t", ticks);
			XMLHelper.WriteNode(xMLRoot, "gg", gameGUID);
			XMLHelper.WriteNode(xMLRoot, "s", sectorID);
			return xMLRoot;
		}

		public void ReadXML(XmlNode node)
		{
			type = (ARTIFACT_TYPE)Enum.Parse(typeof(ARTIFACT_TYPE), XMLHelper.ReadStringNode(node, "ty"));
			guid = XMLHelper.ReadStringNode(node, "g");
			name = XMLHelper.ReadStringNode(node, "n");
			ticks = XMLHelper.ReadLongNode(node, "t");
			gameGUID = XMLHelper.ReadStringNode(node, "gg");
			sectorID = XMLHelper.ReadIntNode(node, "s");
		}
	}

	private static Dictionary<string, ArtifactData> data = new Dictionary<string, ArtifactData>();

	private static bool initialized = false;

	/// <summary>
	/// Returns null for a null or unknown guid; a null guid only triggers the first load.
	/// </summary>
	public static ArtifactData GetData(string guid)
	{
		if (!initialized)
		{
			// The load runs before the flag is set.
			SaveGameManager.LoadArtifactStats();
			initialized = true;
		}
		if (data == null)
		{
			data = new Dictionary<string, ArtifactData>();
		}
		if (guid != null && data.ContainsKey(guid))
		{
			return data[guid];
		}
		return null;
	}

	public static void SetData(ArtifactData ad)
	{
		// Called only to load the table first, so the new record goes into the loaded table; its
		// result is unused.
		GetData(ad.guid);
		// A record with the same guid is replaced.
		data[ad.guid] = ad;
		SaveGameManager.SaveArtifactStats();
	}

	// How many artifacts of this type were collected in the sector.
	public static int GetArtifactCount(int sectorID, ARTIFACT_TYPE type)
	{
		// Only loads the table if needed.
		GetData(null);
		int count = 0;
		foreach (KeyValuePair<string, ArtifactData> item in data)
		{
			if (item.Value.sectorID == sectorID && item.Value.type == type)
			{
				count++;
			}
		}
		return count;
	}

	public static XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement xmlElement = doc.CreateElement("ArtifactStats");
		// Appends to the document itself, so doc must not have a root element yet; an XmlDocument
		// takes only one.
		doc.AppendChild(xmlElement);
		foreach (KeyValuePair<string, ArtifactData> item in data)
		{
			item.Value.WriteXML(xmlElement);
		}
		return xmlElement;
	}

	public static void ReadXML(XmlDocument doc)
	{
		data = new Dictionary<string, ArtifactData>();
		XmlNode xmlNode = doc.SelectSingleNode("/ArtifactStats");
		// Expects an ArtifactStats root. Records with the same guid collapse to the last one read.
		foreach (XmlNode childNode in xmlNode.ChildNodes)
		{
			ArtifactData artifactData = new ArtifactData();
			artifactData.ReadXML(childNode);
			data[artifactData.guid] = artifactData;
		}
	}
}
