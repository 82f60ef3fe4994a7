using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class MissionStats
{
	public static MissionStats.MissionData GetData(string a0)
	{
		throw new System.NotImplementedException();
	}

	public static bool GetSubmittedScore(string a0)
	{
		throw new System.NotImplementedException();
	}

	public static bool IsMissionComplete(string a0)
	{
		throw new System.NotImplementedException();
	}

	public static void ReadXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public static void SetData(string a0, MissionStats.MissionStatus a1, int a2)
	{
		throw new System.NotImplementedException();
	}

	public static void SetSubmittedScore(string a0, bool a1)
	{
		throw new System.NotImplementedException();
	}

	public static void WriteXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public class MissionData
	{
		public int score;

		public int completionTime;

		public int lastScore;

		public int lastCompletionTime;

		public long lastPlayed;

		public int playCount;
	}

	public enum MissionStatus
	{
		COMPLETED
	}
}
