using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CustomImageManager : MonoBehaviour
{
	public void SetColor(Color a0)
	{
		throw new System.NotImplementedException();
	}

	public void SetMaterial(bool a0)
	{
		throw new System.NotImplementedException();
	}

	public void SetUVs(Rect a0)
	{
		throw new System.NotImplementedException();
	}

	public Color color;
}
