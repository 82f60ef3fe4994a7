using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GalaxyPathFinder
{
	public static List<WorldManager> FindNearestWorld(WorldManager a0, GalaxyPathFinder.WorldType a1)
	{
		throw new System.NotImplementedException();
	}

	public static List<WorldManager> FindPathToWorld(WorldManager a0, WorldManager a1)
	{
		throw new System.NotImplementedException();
	}

	public static List<WorldManager> GetMaroonedWorlds(WorldManager a0, List<WorldManager> a1)
	{
		throw new System.NotImplementedException();
	}

	public static List<WorldManager> GetTravelPath(WorldManager a0, WorldManager a1)
	{
		throw new System.NotImplementedException();
	}

	public enum WorldType
	{
		REACHABLE,
		SHIP
	}
}
