/*
 * Runs a collectible artifact unit that holds a technology type and a count. Once it has a command
 * node and is enabled and armed, it ascends to orbit. On arrival it raises the matching unit limit
 * in UnitSettings, shows a message built from techNames and GetTechDescription, and destroys
 * itself. A label on the unit shows the count and stays hidden until the game is launched. Type
 * and count are saved to XML.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class TechArtifactManager : UnitManager {
	/// <summary>
	/// The int value of each member indexes techNames, picks the icon frame and is saved in XML, so
	/// the enum and techNames must keep the same 20 entries in the same order.
	/// </summary>
	public enum TECH_TYPE{
		COLLECTOR, RELAY, REACTOR, SHIELD, OREMINE, SIPHON, TERP, GUPPY, CANNON, MORTAR, STRAFER, BOMBER, NULLIFIER,
		SPRAYER, BEAM, SNIPER, FORGE, BERTHA, THOR, COMMANDNODE,
	};
	
	public static string[] techNames = {"Collector", "Relay", "Reactor", "Shield", "Ore Mine", "Siphon", "Terp", "Guppy", "Pulse Cannon",
		"Mortar", "Strafer", "Bomber", "Nullifier", "Sprayer", "Beam", "Sniper", "Forge", "Bertha", "Thor", "CommandNode"};
	
	public PackedSprite techIcon;
	private TECH_TYPE _techType;
	/// <summary>
	/// Plays the icon frame numbered by the type, so techIcon must be assigned before this is set.
	/// </summary>
	public TECH_TYPE techType{
		get{return _techType;}
		set{
			_techType = value;
			techIcon.GetComponent<PackedSprite>().PlayAnim("Default", (int)_techType);
		}
	}
	
	private int _techCount;
	/// <summary>
	/// A count of 0 shows an empty label. Before Start creates the label, the value is only stored.
	/// </summary>
	public int techCount{
		get{return _techCount;}
		set{
			_techCount = value;
			if(onUnitLabel != null){
				if(_techCount == 0){
					onUnitLabel.text = string.Empty;
				}else{
					onUnitLabel.text = _techCount.ToString();
				}
			}
		}
	}
	
	private UILabel onUnitLabel;
	
	public override void Awake()
	{
		base.Awake();
	}
	
	// Use this for initialization
	public override void Start () {
		base.Start();
		GameSpace.instance.techArtifacts.Add(this);
		onUnitLabel = LabelManager.GetLabel(transform, string.Empty, new Vector3(0, -5, -0.02f), false, UIWidget.Pivot.Center);
		NGUITools.SetActive(onUnitLabel.gameObject, false);
		// Reassigning the count pushes any value set before Start onto the newly created label.
		techCount = techCount;
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
		// Checked every frame until launch, then the label stays visible.
		if(!onUnitLabel.gameObject.active && GameSpace.instance.launched){
			NGUITools.SetActive(onUnitLabel.gameObject, true);
		}
	}
	
	public override void GameUpdate () {
		base.GameUpdate();
		if(primaryCommandNode != null && enabled && armed){
			AscendToOrbit();
			AudioController.Play("blastoff");
		}
		// Leaves a trail puff at the artifact's position every tick while it rises.
		if(ascendingToOrbit){
			EffectManager.GetEffect("MoveTrail", transform.localPosition + new Vector3(0, 0, 0.01f), transform.localScale, 0.025f);
		}
	}
	
	protected override void ArrivedInOrbit(){
		base.ArrivedInOrbit();
		int oldTechCount = techCount;
		int newLimit = UnitSettings.GetUnitLimit(GetUnitSettingsUnitName((int)techType));
		// A current limit of -1 leaves the limit untouched. A count of 0 or less sets the limit to
		// -1; otherwise the count is added to the current limit.
		if(newLimit != -1){
			int newTechCount;
			if(techCount <= 0)
				newTechCount = -1;
			else
				newTechCount = newLimit + oldTechCount;
			// Forge is capped at 1 and command node at 3, and -1 also becomes the cap. Example:
			// limit 2 plus count 3 gives 5, which becomes 3 for a command node.
			if(techType == TECH_TYPE.FORGE){
				if(newTechCount < 0 || newTechCount > 1)
					newTechCount = 1;
			}else if(techType == TECH_TYPE.COMMANDNODE){
				if(newTechCount < 0 || newTechCount > 3)
					newTechCount = 3;
			}
			UnitSettings.SetUnitLimit(GetUnitSettingsUnitName((int)techType), newTechCount);
		}

		string msg = "Collected: " + techNames[(int)techType] + "\n\n" + GetTechDescription(techType);
		// The extra count line appears only for a positive count.
		if(techCount > 0)
			msg += "\nAdditional Number: " + techCount;
		InfoPanel.ShowInfoMessage(msg);
		// The artifact is consumed once collected.
		DestroyUnit(false, 1f, false);
	}
	
	public static string GetTechDescription(TECH_TYPE techType){
		if(techType == TECH_TYPE.COLLECTOR)
			return "The backbone of any network.\n Collects energy based on green soylent field it projects.";
		if(techType == TECH_TYPE.RELAY)
			return "Relays creates long distance connections,\nbut only to other Relays.\nRelays also double packet speed.";
		if(techType == TECH_TYPE.REACTOR)
			return "Reactors generate energy.\nThey can be packed tightly.";
		if(techType == TECH_TYPE.SHIELD)
			return "Creeper respulsion field.\nCan also block spore hits.";
		if(techType == TECH_TYPE.OREMINE)
			return "Ore Mines extract ore from ore deposits.\nOre is used to make Anti-Creeper (AC)";
		if(techType == TECH_TYPE.SIPHON)
			return "Siphons extract resources from Resource Packs.";
		if(techType == TECH_TYPE.TERP)
			return "Terps terraform land.\nPaint terrain by pressing the Terraform button.";
		if(techType == TECH_TYPE.GUPPY)
			return "Packet trasporter.\nLand in remote locations to provide packets.";
		if(techType == TECH_TYPE.CANNON)
			return "Primary defense weapon.  Fires at nearest Creeper.\nDoes light damage.";
		if(techType == TECH_TYPE.MORTAR)
			return "Mortars fire shells that damage deep Creeper.\nMortars do not require line of sight.";
		if(techType == TECH_TYPE.STRAFER)
			return "Strafers are remote strike craft.\nTarget them at remote Creeper.";
		if(techType == TECH_TYPE.BOMBER)
			return "Bombers deliver AC remotely.\nTarget them at remote locations.";
		if(techType == TECH_TYPE.NULLIFIER)
			return "Device for destroying Emitters and other enemies.";
		if(techType == TECH_TYPE.SPRAYER)
			return "Sprayers fire Anti-Creeper.\nSprayers can also collect AC and dispatch as ore.";
		if(techType == TECH_TYPE.BEAM)
			return "Beams defend against Aerial Spores from Spore Towers.";
		if(techType == TECH_TYPE.SNIPER)
			return "Anti Runner and special enemy unit.";
		if(techType == TECH_TYPE.FORGE)
			return "Upgrade center.\nRequires Aether from Totems.";
		if(techType == TECH_TYPE.BERTHA)
			return "Super Gun that can hit any part of map.\nDoes massive damage to Creeper.";
		if(techType == TECH_TYPE.THOR)
			return "Unknown weapon technology.\nOrigins uncertain.";
		if(techType == TECH_TYPE.COMMANDNODE)
			return "Control additional Command Nodes.";
		return string.Empty;
	}
	
	/// <summary>
	/// Converts an enum int to its UnitSettings name. FORGE maps to UNIT_NUMEN, and unknown values
	/// fall back to the collector.
	/// </summary>
	private string GetUnitSettingsUnitName(int tt){
		if(tt == (int)TECH_TYPE.COLLECTOR)
			return UnitSettings.UNIT_COLLECTOR;
		if(tt == (int)TECH_TYPE.RELAY)
			return UnitSettings.UNIT_RELAY;
		if(tt == (int)TECH_TYPE.REACTOR)
			return UnitSettings.UNIT_REACTOR;
		if(tt == (int)TECH_TYPE.SHIELD)
			return UnitSettings.UNIT_SHIELD;
		if(tt == (int)TECH_TYPE.OREMINE)
			return UnitSettings.UNIT_OREMINE;
		if(tt == (int)TECH_TYPE.SIPHON)
			return UnitSettings.UNIT_SIPHON;
		if(tt == (int)TECH_TYPE.TERP)
			return UnitSettings.UNIT_TERP;
		if(tt == (int)TECH_TYPE.GUPPY)
			return UnitSettings.UNIT_GUPPYPAD;
		if(tt == (int)TECH_TYPE.CANNON)
			return UnitSettings.UNIT_PULSECANNON;
		if(tt == (int)TECH_TYPE.MORTAR)
			return UnitSettings.UNIT_MORTAR;
		if(tt == (int)TECH_TYPE.STRAFER)
			return UnitSettings.UNIT_STRAFERPAD;
		if(tt == (int)TECH_TYPE.BOMBER)
			return UnitSettings.UNIT_BOMBERPAD;
		if(tt == (int)TECH_TYPE.NULLIFIER)
			return UnitSettings.UNIT_NULLIFIER;
		if(tt == (int)TECH_TYPE.SPRAYER)
			return UnitSettings.UNIT_SPRAYER;
		if(tt == (int)TECH_TYPE.BEAM)
			return UnitSettings.UNIT_BEAM;
		if(tt == (int)TECH_TYPE.SNIPER)
			return UnitSettings.UNIT_SNIPER;
		if(tt == (int)TECH_TYPE.FORGE)
			return UnitSettings.UNIT_NUMEN;
		if(tt == (int)TECH_TYPE.BERTHA)
			return UnitSettings.UNIT_BERTHA;
		if(tt == (int)TECH_TYPE.THOR)
			return UnitSettings.UNIT_THOR;
		if(tt == (int)TECH_TYPE.COMMANDNODE)
			return UnitSettings.UNIT_COMMANDNODE;
		
		return UnitSettings.UNIT_COLLECTOR;
	}
	
	/// <summary>
	/// Passes false for the explosion whatever the caller asked, and unregisters before the base
	/// teardown.
	/// </summary>
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual){
		GameSpace.instance.techArtifacts.Remove(this);
		base.DestroyUnit(false, scale, manual);
		if(onUnitLabel != null)
			Destroy(onUnitLabel);
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "TechArtifact");
	}
	
	/// <summary>
	/// The tat and tac keys must match those read in ReadXML.
	/// </summary>
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode root = base.WriteXML(doc);
		//unit
		XMLHelper.WriteNode(root, "tat", (int)techType);
		XMLHelper.WriteNode(root, "tac", techCount);

		return root;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		// The techType property setter updates the icon as the value loads.
		techType = (TECH_TYPE)Enum.ToObject(typeof(TECH_TYPE), XMLHelper.ReadIntNode(node, "tat"));
		techCount = XMLHelper.ReadIntNode(node, "tac");
	}
}
