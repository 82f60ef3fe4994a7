using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class MD5
{
	public static int GetHashInt(string a0)
	{
		throw new System.NotImplementedException();
	}

	public static string Hash(object a0)
	{
		throw new System.NotImplementedException();
	}
}
