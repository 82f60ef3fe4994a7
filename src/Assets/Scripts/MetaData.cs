using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class MetaData : MonoBehaviour
{
	public void Add(string a0, object a1)
	{
		throw new System.NotImplementedException();
	}

	public void Clear()
	{
		throw new System.NotImplementedException();
	}

	public object Get(string a0)
	{
		throw new System.NotImplementedException();
	}
}
