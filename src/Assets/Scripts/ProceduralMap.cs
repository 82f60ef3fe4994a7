using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ProceduralMap : GameMap
{
	public void BuildTerrain(Terrain t)
	{
		throw new System.NotImplementedException();
	}

	public void BuildUnits()
	{
		throw new System.NotImplementedException();
	}

	public ProceduralMap(ProceduralMap.Settings a0)
	{
	}

	public void CreateMap()
	{
		throw new System.NotImplementedException();
	}

	public static ProceduralMap.Settings GetSettingsForGUID(string a0, bool a1)
	{
		throw new System.NotImplementedException();
	}

	public class Settings
	{
		public int mapWidth;

		public int mapHeight;

		public static void ReadMapSize(string s, out short w, out short h)
		{
			throw new System.NotImplementedException();
		}
	}
}
