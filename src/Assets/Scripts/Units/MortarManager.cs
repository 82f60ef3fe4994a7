/*
 * Mortar unit built on MoveManager: sets its build cost before base Awake, and once built requests
 * packets faster as techFireRateCount rises.
 */
using System.Xml;
using UnityEngine;

public class MortarManager : MoveManager {

	public override void Awake() {
		BUILD_COST=UnitSettings.GetUnitCost(UnitSettings.UNIT_MORTAR,0);
		base.Awake();
	}

	public override void GameUpdate () {
		base.GameUpdate();
		if(!isBuilding) {
			PACKET_REQUEST_RATE=15-(2*UnitSettings.techFireRateCount);
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc) {
		return XMLHelper.WriteNode(doc,"Mortar");
	}
}
