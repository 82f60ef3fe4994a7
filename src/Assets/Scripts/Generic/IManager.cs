using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public interface IManager
{
	void GameUpdate();

	void ReadXML(XmlNode a0);

	void Reset();

	XmlNode WriteXML(XmlNode a0);
}
