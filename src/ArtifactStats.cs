using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ArtifactStats
{
	public static int GetArtifactCount(int a0, ArtifactStats.ARTIFACT_TYPE a1)
	{
		throw new System.NotImplementedException();
	}

	public static ArtifactStats.ArtifactData GetData(string a0)
	{
		throw new System.NotImplementedException();
	}

	public static void ReadXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public static void SetData(ArtifactStats.ArtifactData a0)
	{
		throw new System.NotImplementedException();
	}

	public static void WriteXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public enum ARTIFACT_TYPE
	{
		PROSPECTOR_TYPE0,
		PROSPECTOR_TYPE1,
		PROSPECTOR_TYPE2,
		SHIELD_KEY
	}

	public class ArtifactData
	{
		public ArtifactData()
		{
		}

		public ArtifactData(ArtifactStats.ARTIFACT_TYPE type, string guid, string name, long ticks, string gameGUID, int sectorID)
		{
		}

		public void ReadXML(XmlNode node)
		{
		}

		public XmlNode WriteXML(XmlNode node)
		{
			return null;
		}
	}
}
