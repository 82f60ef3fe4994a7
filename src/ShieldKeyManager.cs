/*
 * A collectible key that launches to orbit once it has a primaryCommandNode and is enabled and
 * armed. It records a SHIELD_KEY artifact under its GUID, unless a world editor directory is set
 * or ArtifactStats already holds that GUID. On arriving in orbit it shows a collection message and
 * destroys itself, leaving shieldKeys. The GUID is generated in Awake and replaced by the saved
 * value on load, so a reloaded key keeps its identity.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ShieldKeyManager : UnitManager
{
	[NonSerialized]
	public string shieldKeyName = "Shield Key";
	[NonSerialized]
	public string GUID;
	
	
	public override void Awake()
	{
		base.Awake();
		
		// The "N" format gives 32 hex digits with no hyphens.
		GUID = System.Guid.NewGuid().ToString("N");
	}
	
	public override void Start()
	{
		base.Start();
		
		GameSpace.instance.shieldKeys.Add(this);
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if((primaryCommandNode != null) && enabled && armed)
		{
			AscendToOrbit();
			AudioController.Play("blastoff");
			
			// check for duplicates before creating new artifact
			if(GameSpace.GetWorldEditorDir() == null || GameSpace.GetWorldEditorDir() == string.Empty)
			{
				// before we set artifact, check to see if one exists with the same guid
				ArtifactStats.ArtifactData artifactData = ArtifactStats.GetData(GUID);
				// Looking up the GUID first means passing through this block again does not record
				// a second artifact for the same key.
				if(artifactData == null)
				{
					ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY,
					                                                     GUID,
					                                                     shieldKeyName,
					                                                     System.DateTime.Now.Ticks,
					                                                     GameSpace.instance.GUID,
					                                                     SectorManager.ID));
				}
			}
		}
		
		if(ascendingToOrbit)
		{
			// A small trail is drawn each tick during the ascent, offset slightly in z.
			EffectManager.GetEffect("MoveTrail", transform.localPosition + new Vector3(0, 0, 0.01f), transform.localScale, 0.025f);
		}
	}
	
	protected override void ArrivedInOrbit()
	{
		base.ArrivedInOrbit();

		InfoPanel.ShowInfoMessage("Collected: " + shieldKeyName);
		DestroyUnit(false, 1.0f, false);
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.shieldKeys.Remove(this);
		
		// No explosion effect is ever shown, whatever the caller passed.
		base.DestroyUnit(false, scale, manual);
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ShieldKey");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		
		XMLHelper.WriteNode(node, "u", GUID);
		XMLHelper.WriteNode(node, "n", shieldKeyName);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		GUID = XMLHelper.ReadStringNode(node, "u");
		shieldKeyName = XMLHelper.ReadStringNode(node, "n");
	}
}
