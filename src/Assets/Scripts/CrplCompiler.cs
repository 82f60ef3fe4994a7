using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CrplCompiler
{
	public bool Compile(string a0, string a1, out string a2, out List<CrplCore.Command> a3, out Dictionary<string, int> a4, out Dictionary<string, CrplCore.Data> a5, bool a6)
	{
		throw new System.NotImplementedException();
	}
}
