/*
 * Defines the landing pad for bomber drones, which takes its build cost from the bomber-pad
 * setting and quadruples its anti-creeper ammo capacity when built inside an overpower zone.
 */
using UnityEngine;
using System.Xml;

public class BomberDroneLandingPadManager : LandingPadManager
{
  public override void Awake() 
  {
    // The cost is set before base.Awake, so the base sees it during its own setup.
    BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_BOMBERPAD, 0);
    base.Awake();
  }
  public override string GetUnitName() { return "BomberDrone"; }

  //Overpower Zone changes.
  public override void BuildComplete()
  {
    base.BuildComplete();
    // The multiplier is applied once, when construction finishes.
    if (OverPowerZone()) { MAX_AMMOAC *= 4; }
  }
  public override XmlElement GetXMLRoot(XmlNode doc) { return XMLHelper.WriteNode(doc, "BomberDroneLandingPad"); }
}
