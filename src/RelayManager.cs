/*
 * Relay unit that only sets its build cost from the unit settings before base setup and saves
 * under the "Relay" tag.
 */
using UnityEngine;
using System.Xml;

public class RelayManager : UnitManager {

    public RelayManager() {
    }

    public override void Awake() {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_RELAY, 0);
        base.Awake();
    }

    public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "Relay");
    }
}
