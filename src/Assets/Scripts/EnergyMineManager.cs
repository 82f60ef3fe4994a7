/*
 * Draws energy from the deposit on its tile: each game tick it re-resolves the deposit, mirrors
 * its remaining and maximum energy into ammo and MAX_AMMO, and empties the deposit evenly into
 * every enabled energy manager whose network contains this mine. When the deposit falls to 0.01 or
 * below, the deposit and the mine are both destroyed.
 */
using UnityEngine;
using System.Xml;

public class EnergyMineManager : UnitManager {
	
	[System.NonSerialized] public EnergyDepositManager energyDeposit;
	[System.NonSerialized] public float lastEnergyStorage = -1f;
	
	// Awake
	public override void Awake () {
		// Cost is assigned before base.Awake runs, using the siphon's cost entry.
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_SIPHON, 0);
		
		base.Awake();
	}
	
	// Start
	public override void Start () {
		base.Start();

		UpdateEnergyDeposit();
		if (energyDeposit != null) {
			lastEnergyStorage = energyDeposit.energyStorage;
			MAX_AMMO = energyDeposit.storageSize;
			// Starts with zero ammo; the first armed tick sets it from the deposit.
			ammo = 0;
		}
	}

	// game update
	public override void GameUpdate() {
		base.GameUpdate();

		UpdateEnergyDeposit();
		if (destroyed || isBuilding || !enabled || !armed) {
			return;
		}

		lastEnergyStorage = energyDeposit.energyStorage;

		// if out of energy, self-destruct b/c can't move.
		if (lastEnergyStorage <= 0.01f) {
			energyDeposit.DestroyUnit(false, 1f, false);
			DestroyUnit(false, 1f, false);
		}
		else {
			MAX_AMMO = energyDeposit.storageSize;
			ammo = energyDeposit.energyStorage;
			if (armed) {
				DispatchEnergy();
			}
		}
	}

	// updates the energy deposit we should be using
	private void UpdateEnergyDeposit() {
		// Looks up a deposit again when none is held or the mine's tile differs from the
		// deposit's; finding none destroys the mine.
		if (energyDeposit == null || gameSpaceX != energyDeposit.gameSpaceX  || gameSpaceY != energyDeposit.gameSpaceY) {
			energyDeposit = GetEnergyDepositManager();
			if (energyDeposit == null) {
				DestroyUnit(false, 1f, false);
			}
		}
	}
	
	// dispatches the energy
	private void DispatchEnergy() {
		
		// count energy managers connected to this mine
		int energyManagerCount = 0;
		// The first pass counts recipients so the second pass can divide by that count.
		foreach (EnergyManager energyManager in GameSpace.instance.energyManagers) {
			if (energyManager.enabled && energyManager.connectedUnits.Contains(this)) {
				energyManagerCount++;
			}
		}
		if (energyManagerCount > 0) {
			float energyDepositAmt = energyDeposit.energyStorage;
			
			// distribute energy evenly across every energy manager.
			foreach (EnergyManager energyManager in GameSpace.instance.energyManagers) {
				if (energyManager.enabled && energyManager.connectedUnits.Contains(this)) {
					// With 250 stored and two managers, each gets 125 and the deposit drops to 0;
					// with no managers nothing moves.
					energyManager.energyStash += energyDepositAmt/energyManagerCount;
				}
			}
			
			energyDeposit.energyStorage = 0;
		}
	}

	private EnergyDepositManager GetEnergyDepositManager() {
		return null;
	}

	// DestroyUnit
	public override void DestroyUnit (bool explosionEffect, float scale, bool manual) {

		base.DestroyUnit(explosionEffect, scale, manual);
		
		// The trail effect is shown only on non-manual destruction.
		if (manual != true) {
			EffectManager.GetEffect("MoveTrail", gameObject.transform.localPosition + new Vector3(0, 0, -0.01f), new Vector3(2,2,1), 1f/30f);
		}
	}
	
	// XML Write
	public override XmlElement GetXMLRoot (XmlNode doc) {
		return XMLHelper.WriteNode(doc, "EnergyMine");
	}
	public override XmlNode WriteXML (XmlNode doc) {
		XmlNode node = base.WriteXML (doc);
		
		return node;
	}
	
	// XML Read
	public override void ReadXML (XmlNode node) {
		base.ReadXML (node);
	}
}
