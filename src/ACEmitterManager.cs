/*
 * Emitter unit that stores a production amount, saved under its XML node, and tints its sprite
 * with a slow red pulse on each game tick.
 */
using System;
using System.Xml;
using UnityEngine;

public class ACEmitterManager : UnitManager
{
	[NonSerialized]
	public int production;

	public override void Awake()
	{
		base.Awake();
		isBuilding = false;
	}

	public override void Start()
	{
		base.Start();
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		base.DestroyUnit(explosionEffect, scale, manual);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		// The sine is mapped from -1..1 into 0..1, so the red channel completes one cycle every
		// 2π×30 ticks, about 188.
		float num = (Mathf.Sin((float)updateCount / 30f) + 1f) / 2f;
		GetComponent<PackedSprite>().SetColor(new Color(num, 1f, 1f));
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ACEmitter");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode xmlNode = base.WriteXML(doc);
		XMLHelper.WriteNode(xmlNode, "aep", production);
		return xmlNode;
	}

	public override void ReadXML(XmlNode node)
	{
		production = XMLHelper.ReadIntNode(node, "aep");
		base.ReadXML(node);
	}
}
