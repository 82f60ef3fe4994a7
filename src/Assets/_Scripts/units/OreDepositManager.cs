/*
 * Represents an ore deposit that registers itself in GameSpace's oreDeposits list from Awake until
 * DestroyUnit. On Start it shows exactly one of three size sprites, chosen by productionRate. Its
 * mined total is updated by the mines working it. Save data stores the rate, oreAmt and the mined
 * total, and these are read back before the base state.
 */
using UnityEngine;
using System;
using System.Xml;

public class OreDepositManager : UnitManager
{
	/// <summary>
	/// Size thresholds are inclusive upper bounds on productionRate. The trailing 1 in the small
	/// and medium values keeps rates of exactly 0.01 and 0.02 at or below them.
	/// </summary>
	public const float SIZE_SMALL = 0.010000001f;
	public const float SIZE_MEDIUM = 0.020000001f;
	public const float SIZE_LARGE = 0.03f;

	[NonSerialized] public float productionRate = 0.03f;
	[NonSerialized] public float oreAmt = -1.0f;
	[NonSerialized] public float minedAmt;
	
	private Transform level1Transform;
	private Transform level2Transform;
	private Transform level3Transform;
	
	public OreDepositManager() : base() {}
	
	public override void Awake()
	{
		// Registers before base.Awake, so the deposit is in the list before any base setup runs.
		GameSpace.instance.oreDeposits.Add(this);
		
		base.Awake();
		
		level1Transform = transform.Find("OreLevel1");
		level2Transform = transform.Find("OreLevel2");
		level3Transform = transform.Find("OreLevel3");
		
		level1Transform.renderer.enabled = false;
		level2Transform.renderer.enabled = false;
		level3Transform.renderer.enabled = false;
	}
	
	public override void Start()
	{
		base.Start();
		
		SetLevelVisibility();
	}
	
	public override void DestroyUnit(bool explosionEffect = true, float scale = 1f, bool manual = false)
	{
		GameSpace.instance.oreDeposits.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}
	
	private void SetLevelVisibility()
	{
		// With the default rate of 0.03, both comparisons fail, so the large sprite shows.
		if (productionRate <= SIZE_SMALL) {
			level1Transform.renderer.enabled = true;
			level2Transform.renderer.enabled = false;
			level3Transform.renderer.enabled = false;
		}
		else if (productionRate <= SIZE_MEDIUM) {
			level1Transform.renderer.enabled = false;
			level2Transform.renderer.enabled = true;
			level3Transform.renderer.enabled = false;
		}
		else {
			level1Transform.renderer.enabled = false;
			level2Transform.renderer.enabled = false;
			level3Transform.renderer.enabled = true;
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "OreDeposit");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		
		// required buffered save variables
		XMLHelper.WriteNode(node, "odp", productionRate);
		XMLHelper.WriteNode(node, "odo", oreAmt);
		XMLHelper.WriteNode(node, "odm", minedAmt);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		// required buffered save variables
		productionRate = XMLHelper.ReadFloatNode(node, "odp");
		oreAmt = XMLHelper.ReadFloatNode(node, "odo");
		minedAmt = XMLHelper.ReadFloatNode(node, "odm");
		
		base.ReadXML(node);
	}
}
