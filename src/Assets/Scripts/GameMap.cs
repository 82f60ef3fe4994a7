using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GameMap
{
	public static void Finish()
	{
		throw new System.NotImplementedException();
	}

	public Texture2D GeneratePreviewTexture(FilterMode a0)
	{
		throw new System.NotImplementedException();
	}

	public void ReadXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public int GAMESPACE_HEIGHT;

	public int GAMESPACE_WIDTH;
}
