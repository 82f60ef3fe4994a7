using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Util
{
	public static float AngleSpan(float a0, float a1)
	{
		throw new System.NotImplementedException();
	}

	public static bool hasLOS(int a0, int a1, int a2, int a3, bool a4, bool a5, bool a6 = false, bool a7 = false, bool a8 = false)
	{
		throw new System.NotImplementedException();
	}

	public static bool heightOK(int a0, int a1, int a2, int a3, double a4, bool a5, bool a6)
	{
		throw new System.NotImplementedException();
	}
}
