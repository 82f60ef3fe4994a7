using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class InhibitorManager : UnitManager
{
	public void DeployField(bool a0)
	{
		throw new System.NotImplementedException();
	}

	public int RANGE;
}
