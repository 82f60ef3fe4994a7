using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class WorldMachineManager : MonoBehaviour
{
	public void ApplySettngsCode(string a0)
	{
		throw new System.NotImplementedException();
	}
}
