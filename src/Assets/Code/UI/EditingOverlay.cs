using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class EditingOverlay
{
	public void LoadUnitImage(string a0)
	{
		throw new System.NotImplementedException();
	}
}
