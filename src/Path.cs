using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Path : MonoBehaviour
{
	public void DestroyPath()
	{
		throw new System.NotImplementedException();
	}

	public UnitManager GetOtherEnd(UnitManager a0)
	{
		throw new System.NotImplementedException();
	}

	public Color endColor;

	public UnitManager endUnit;

	public float endX;

	public float endY;

	public Path.MODE mode;

	public Color startColor;

	public UnitManager startUnit;

	public float startX;

	public float startY;

	public float zBias;

	public enum MODE
	{
		FULL,
		HALF
	}
}
