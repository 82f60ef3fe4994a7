/*
 * A power zone that adds itself to GameSpace.powerZones in Awake and removes itself before the
 * base teardown. It is saved under a PowerZone root element.
 */
using System.Xml;
using UnityEngine;

public class PowerZoneManager : UnitManager
{
	public override void Awake()
	{
		GameSpace.instance.powerZones.Add(this);
		base.Awake();
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.powerZones.Remove(this);
		base.DestroyUnit(explosionEffect, scale, manual);
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "PowerZone");
	}
}
