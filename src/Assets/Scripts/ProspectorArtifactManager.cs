/*
 * A unit that fills with ammo and then launches itself into orbit once full. On arrival it raises
 * the game's count for its artifact type, refreshes the orbital GUI and shows a pickup message.
 * When GetWorldEditorDir gives null or empty, it also queues an artifact record to apply on
 * victory. Its type and per-instance GUID are saved and restored through XML.
 */
using System;
using System.Xml;
using UnityEngine;

public class ProspectorArtifactManager : UnitManager
{
	[NonSerialized]
	public ArtifactStats.ARTIFACT_TYPE artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0;

	[NonSerialized]
	public string GUID;

	public override void Awake()
	{
		base.Awake();
		// Each instance gets a fresh 32-hex-digit id; ReadXML replaces it for a unit loaded from a
		// save.
		GUID = System.Guid.NewGuid().ToString("N");
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		// These checks stop a second launch once the ascent has begun.
		if (destroyed || ascendingToOrbit)
		{
			return;
		}
		// MAX_AMMO > 0 keeps a unit with no ammo capacity from launching at once, since ammo >= 0
		// would otherwise hold.
		if (!isBuilding && MAX_AMMO > 0 && ammo >= MAX_AMMO)
		{
			AscendToOrbit();
			AudioController.Play("blastoff");
		}
	}

	protected override void ArrivedInOrbit()
	{
		base.ArrivedInOrbit();
		// Any type other than TYPE0 or TYPE1 is counted as type 2.
		if (artifactType == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0)
		{
			GameSpace.instance.prospectorArtifactType0Count++;
		}
		else if (artifactType == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1)
		{
			GameSpace.instance.prospectorArtifactType1Count++;
		}
		else
		{
			GameSpace.instance.prospectorArtifactType2Count++;
		}
		BuildHandlers.UpdateOrbitalGUI();
		if (GameSpace.GetWorldEditorDir() == null || GameSpace.GetWorldEditorDir() == string.Empty)
		{
			// The record carries the arrival moment as DateTime ticks, plus this game's and this
			// sector's ids.
			GameSpace.instance.AddArtifactToApplyOnVictory(new ArtifactStats.ArtifactData(artifactType, GUID, GetUnitGameName(), DateTime.Now.Ticks, GameSpace.instance.GUID, SectorManager.ID));
		}
		InfoPanel.ShowInfoMessage("Collected: Artifact of Odin");
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ProspectorArtifact");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "at", (int)artifactType);
		XMLHelper.WriteNode(node, "u", GUID);
		return node;
	}

	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		artifactType = (ArtifactStats.ARTIFACT_TYPE)XMLHelper.ReadIntNode(node, "at");
		GUID = XMLHelper.ReadStringNode(node, "u");
	}
}
