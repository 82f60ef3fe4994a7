using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class AmmoPool
{
	public AmmoManager Get(string a0)
	{
		throw new System.NotImplementedException();
	}

	public void Pool(AmmoManager a0)
	{
		throw new System.NotImplementedException();
	}
}
