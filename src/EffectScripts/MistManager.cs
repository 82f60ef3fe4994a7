using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class MistManager
{
	public static void GetMist(float a0, float a1, float a2, Color a3, int a4 = 0, int a5 = 0, float a6 = 0, float a7 = 0)
	{
		throw new System.NotImplementedException();
	}
}
