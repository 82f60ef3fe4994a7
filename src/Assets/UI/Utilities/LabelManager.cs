using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class LabelManager : MonoBehaviour
{
	public static UILabel GetLabel(Transform a0, string a1, Vector3 a2, bool a3, UIWidget.Pivot a4 = default(UIWidget.Pivot))
	{
		throw new System.NotImplementedException();
	}

	public int fadeTime;

	public Vector3 labelPos;
}
