using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class NGUIFollower : MonoBehaviour
{
	public Transform target;
}
