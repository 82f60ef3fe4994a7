using System.Xml;
using UnityEngine;

// A power zone: the pad left where an emitter or AE tower was. A unit standing on its cell is over a power zone
// (UnitManager.OverPowerZone) and works harder.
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
