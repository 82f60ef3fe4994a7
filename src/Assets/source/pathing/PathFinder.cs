using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PathFinder
{
	public static List<UnitManager> GetTravelPath(UnitManager a0, UnitManager a1)
	{
		throw new System.NotImplementedException();
	}

	public static float GetTravelPathDistance(List<UnitManager> a0)
	{
		throw new System.NotImplementedException();
	}
}
