using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PacketPool
{
	public PacketManager[] GetActiveManagers()
	{
		throw new System.NotImplementedException();
	}
}
