using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ParticleBeamLineManager : MonoBehaviour
{
	public void SetPositions(Vector3 a0, Vector3 a1, int a2)
	{
		throw new System.NotImplementedException();
	}
}
