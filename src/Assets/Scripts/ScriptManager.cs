using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ScriptManager
{
	public string GetScript(string a0)
	{
		throw new System.NotImplementedException();
	}

	public void ReadXML(XmlNode a0)
	{
		throw new System.NotImplementedException();
	}

	public void WriteXML(XmlNode a0)
	{
		throw new System.NotImplementedException();
	}
}
