using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GameEventWidgetManager : MonoBehaviour
{
	public void Dismiss()
	{
		throw new System.NotImplementedException();
	}

	public void SetLine(GameObject a0, Vector2 a1)
	{
		throw new System.NotImplementedException();
	}

	public void SetTag(Color a0, Color a1, string a2, string a3, string a4)
	{
		throw new System.NotImplementedException();
	}

	public static Color BLACK;

	public static Color BLUE;

	public static Color CYAN;

	public static Color GRAY;

	public static Color GREEN;

	public static Color PURPLE;

	public static Color RED;

	public int tagID;

	public static Color YELLOW;
}
