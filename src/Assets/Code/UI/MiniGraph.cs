using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class MiniGraph : MonoBehaviour
{
	public void SetData(float[] a0)
	{
		throw new System.NotImplementedException();
	}
}
