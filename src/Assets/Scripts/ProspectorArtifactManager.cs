using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ProspectorArtifactManager : UnitManager
{
	public ArtifactStats.ARTIFACT_TYPE artifactType;
}
