using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ParticleBeamManager : UnitManager
{
	public static int BASE_RANGE;
}
