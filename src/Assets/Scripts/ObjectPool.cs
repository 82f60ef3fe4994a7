using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public GameObject GetObjectForType(string a0, bool a1)
	{
		throw new System.NotImplementedException();
	}

	public static ObjectPool instance;
}
