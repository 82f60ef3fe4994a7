using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Digitalis
{
	public void GameUpdate()
	{
	}

	public void AddGrowthSpot(int a0, int a1, bool a2)
	{
		throw new System.NotImplementedException();
	}

	public void CreateDigitalis(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public void Damage(int a0, int a1, int a2, int a3)
	{
		throw new System.NotImplementedException();
	}

	public int GetDigitalis(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public bool GetGrowthSpot(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public bool IsConnected(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public void ReadXML(XmlDocument a0)
	{
		throw new System.NotImplementedException();
	}

	public void RemoveGrowthSpot(int a0, int a1, bool a2)
	{
		throw new System.NotImplementedException();
	}

	public void WriteXML(XmlElement a0)
	{
		throw new System.NotImplementedException();
	}

	public int[] digitalisData;

	public bool forceRefresh;

	public bool[] growthData;

	public bool showGrowth;
}
