using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class LandingPadManager : UnitManager
{
	public void CreateAircraft()
	{
		throw new System.NotImplementedException();
	}

	public void ClearTargets()
	{
		throw new System.NotImplementedException();
	}

	public virtual string GetUnitName()
	{
		throw new System.NotImplementedException();
	}

	public void Relaunch(bool a0)
	{
		throw new System.NotImplementedException();
	}

	public void SetFinish(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public void SetStart(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public void SetTempFinish(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public void SetTempStart(int a0, int a1)
	{
		throw new System.NotImplementedException();
	}

	public int alpha;

	public bool autoLaunch;

	public GameObject flyingUnit;

	public bool overPZ;
}
