/*
 * Keeps each mission's results in a static table keyed by guid, filled by
 * SaveGameManager.LoadMissionStats on the first GetData call. SetData records a play and keeps the
 * best score and the shortest time, and SetSubmittedScore marks that best as sent; both then save
 * through SaveGameManager.SaveMissionStats. WriteXML and ReadXML turn the whole table into a
 * MissionStats element with one MissionData child per mission, each field under a short tag, and
 * back again.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class MissionStats
{
	public enum MissionStatus
	{
		COMPLETED
	}

	public class MissionData
	{
		public string guid;

		public MissionStatus status;

		public int score;

		public int completionTime;

		public int lastScore;

		public int lastCompletionTime;

		/// <summary>
		/// DateTime.Now.Ticks at the last SetData: local time in 100-nanosecond units.
		/// </summary>
		public long lastPlayed;

		public int playCount;

		/// <summary>
		/// Cleared whenever SetData raises the best score or shortens the best time, and set again
		/// through SetSubmittedScore.
		/// </summary>
		public bool submittedScore;

		/// <summary>
		/// Used by ReadXML, which fills every field from the element.
		/// </summary>
		public MissionData()
		{
		}

		public MissionData(string guid)
		{
			this.guid = guid;
		}

		public XmlElement GetXMLRoot(XmlNode doc)
		{
			return XMLHelper.WriteNode(doc, "MissionData");
		}

		public XmlNode WriteXML(XmlNode doc)
		{
			// These tags must match the ones ReadXML reads; status is stored by its name.
			XmlElement xMLRoot = GetXMLRoot(doc);
			XMLHelper.WriteNode(xMLRoot, "g", guid);
			XMLHelper.WriteNode(xMLRoot, "st", status.ToString());
			XMLHelper.WriteNode(xMLRoot, "s", score);
			XMLHelper.WriteNode(xMLRoot, "t", completionTime);
			XMLHelper.WriteNode(xMLRoot, "ls", lastScore);
			XMLHelper.WriteNode(xMLRoot, "lt", lastCompletionTime);
			XMLHelper.WriteNode(xMLRoot, "lp", lastPlayed);
			XMLHelper.WriteNode(xMLRoot, "pc", playCount);
			XMLHelper.WriteNode(xMLRoot, "sub", submittedScore);
			return xMLRoot;
		}

		public void ReadXML(XmlNode node)
		{
			guid = XMLHelper.ReadStringNode(node, "g");
			// The st element must hold a MissionStatus name, since Enum.Parse throws on a missing
			// or unknown value. Missing numeric tags read as 0, and a missing sub reads as false.
			status = (MissionStatus)Enum.Parse(typeof(MissionStatus), XMLHelper.ReadStringNode(node, "st"));
			score = XMLHelper.ReadIntNode(node, "s");
			completionTime = XMLHelper.ReadIntNode(node, "t");
			lastScore = XMLHelper.ReadIntNode(node, "ls");
			lastCompletionTime = XMLHelper.ReadIntNode(node, "lt");
			lastPlayed = XMLHelper.ReadLongNode(node, "lp");
			playCount = XMLHelper.ReadIntNode(node, "pc");
			submittedScore = XMLHelper.ReadBoolNode(node, "sub");
		}
	}

	private static Dictionary<string, MissionData> data = new Dictionary<string, MissionData>();

	private static bool initialized = false;

	public static MissionData GetData(string guid)
	{
		// The load runs once, before any lookup, so setters also see the saved entries first.
		if (!initialized)
		{
			SaveGameManager.LoadMissionStats();
			initialized = true;
		}
		if (data == null)
		{
			data = new Dictionary<string, MissionData>();
		}
		// A null or unknown guid gives null rather than an entry.
		if (guid != null && data.ContainsKey(guid))
		{
			return data[guid];
		}
		return null;
	}

	public static bool IsMissionComplete(string guid)
	{
		MissionData missionData = GetData(guid);
		// COMPLETED is the only status and also the default, so any stored entry counts as
		// complete.
		return missionData != null && missionData.status == MissionStatus.COMPLETED;
	}

	// A win: the last score and time are this one's; the best score and the best (shortest) time are kept, and an
	// improvement of either is to be submitted again. completionTime is in game frames; 0 when not timed.
	public static void SetData(string guid, MissionStatus status, int score, int completionTime = 0)
	{
		MissionData missionData = GetData(guid);
		if (missionData == null)
		{
			missionData = new MissionData(guid);
			data[guid] = missionData;
		}
		missionData.status = status;
		missionData.lastScore = score;
		missionData.lastCompletionTime = completionTime;
		missionData.lastPlayed = DateTime.Now.Ticks;
		missionData.playCount++;
		if (score > missionData.score)
		{
			missionData.score = score;
			missionData.submittedScore = false;
		}
		// Example: with a stored time of 900, a win in 750 replaces it and clears submittedScore,
		// while 1000 or 0 leave it alone. A stored 0 means no time yet, so any positive time is
		// taken.
		if (completionTime > 0 && (missionData.completionTime == 0 || completionTime < missionData.completionTime))
		{
			missionData.completionTime = completionTime;
			missionData.submittedScore = false;
		}
		SaveGameManager.SaveMissionStats();
	}

	public static bool GetSubmittedScore(string guid)
	{
		MissionData missionData = GetData(guid);
		return missionData != null && missionData.submittedScore;
	}

	public static void SetSubmittedScore(string guid, bool submitted)
	{
		MissionData missionData = GetData(guid);
		// With no entry for the guid, nothing changes and nothing is saved.
		if (missionData != null)
		{
			missionData.submittedScore = submitted;
			SaveGameManager.SaveMissionStats();
		}
	}

	public static XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement xmlElement = doc.CreateElement("MissionStats");
		// AppendChild puts this at the document root, so doc must not already have a root element.
		doc.AppendChild(xmlElement);
		foreach (KeyValuePair<string, MissionData> item in data)
		{
			item.Value.WriteXML(xmlElement);
		}
		return xmlElement;
	}

	public static void ReadXML(XmlDocument doc)
	{
		// The table is replaced, not merged. A later child whose guid was already read overwrites
		// the earlier one.
		data = new Dictionary<string, MissionData>();
		// Expects the MissionStats root element that WriteXML produces.
		XmlNode xmlNode = doc.SelectSingleNode("/MissionStats");
		foreach (XmlNode childNode in xmlNode.ChildNodes)
		{
			MissionData missionData = new MissionData();
			missionData.ReadXML(childNode);
			data[missionData.guid] = missionData;
		}
	}
}
