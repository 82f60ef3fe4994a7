/*
 * Pulse cannon unit that takes its build cost from the unit settings before base setup. Once
 * built, it sets PACKET_REQUEST_RATE to 15 minus twice the fire-rate tech count, for example 11 at
 * a count of 2.
 */
using UnityEngine;
using System.Xml;

public class PulseCannonManager : MoveManager {

    public override void Awake() {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_PULSECANNON, 0);
        base.Awake();
    }

    public override void GameUpdate() {
        base.GameUpdate();

        if (isBuilding == false) {
            PACKET_REQUEST_RATE = 15 - 2 * UnitSettings.techFireRateCount;
        }
    }

    public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "PulseCannon");
    }
}
