/*
 * Implements an ore mine that sits on a deposit's grid cell and turns the deposit's production
 * into ore packets. Each update it relinks to a deposit at its own cell or destroys itself. Once
 * built, enabled and armed, it accumulates ore until one packet is full, then sends the packet to
 * a landing pad if one qualifies or otherwise to the nearest refinery. If neither qualifies, it
 * waits QUELL_TIME updates before retrying. Two static helpers pick those destinations, and the
 * mine puts itself into GameSpace's oreMines list in Start and takes itself out in DestroyUnit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class OreMineManager : UnitManager
{
	public const int PACKET_SIZE = 1;
	private const int QUELL_TIME = 30;
	
	[NonSerialized] public OreDepositManager oreDeposit;
	
	private float minedAmt;
	private int refineryIndex;
	private int quell;
	private bool rotate;

	private Transform barTransform;
	
	public OreMineManager() : base() {}
	
	public override void Awake()
	{
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_OREMINE);
		
		base.Awake();
		
		barTransform = transform.Find("OreMineBar");
	}
	
	public override void Start() 
	{
		GameSpace.instance.oreMines.Add(this);
		
		base.Start();
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		// Relinks when the cached deposit is null or sits on a different cell, which covers a
		// moved mine or a freshly loaded one.
		if (oreDeposit == null || gameSpaceX != oreDeposit.gameSpaceX || gameSpaceY != oreDeposit.gameSpaceY) {
			oreDeposit = GetOreDepositManager();
			if (oreDeposit == null) {
				DestroyUnit(true);
			}
		}
		 
		if (destroyed) {
			return;
		}
		
		if (isBuilding) {
			return;
		}
		
		if (quell > 0) {
			quell--;
		}
		
		if (!enabled || !armed) {
			return;
		}
		
		if (minedAmt < (float)PACKET_SIZE) {
			// Each update adds the rate times (1 + 0.2 × tech count) to both the mine and the
			// deposit. For example, a rate of 0.03 with one tech gives 0.036, so 28 updates reach
			// 1.008. Accumulation stops once one packet's worth is held.
			minedAmt += oreDeposit.productionRate * (1f + UnitSettings.techOreEfficiencyCount * 0.2f);
			oreDeposit.minedAmt += oreDeposit.productionRate * (1f + UnitSettings.techOreEfficiencyCount * 0.2f);
		}
		
		// Simplifies to BLOCK_UPDATE_RATE / (rate × 100), so with a rate of 0.03 the interval is a
		// third of BLOCK_UPDATE_RATE. Faster deposits puff mist more often.
		int interval = (int)((float)(BLOCK_UPDATE_RATE * 3) / (oreDeposit.productionRate * 300f));
				
		if (minedAmt >= (float)PACKET_SIZE && quell == 0) {
			float resid = minedAmt - (float)PACKET_SIZE;
		
			// The excess over one packet is taken back from the deposit's total, and minedAmt is
			// later reset to 0. In the 1.008 example, 0.008 is dropped from both.
			oreDeposit.minedAmt -= resid;
			
			ACRefineryManager refinery = GetACRefinery(this, ref refineryIndex);
			SupplyDroneLandingPadManager sdLandingPad = GetSupplyDroneLandingPad(this);
			
			rotate = true;
			
			// A landing pad wins over a refinery whenever both qualify.
			if (sdLandingPad != null) {
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, sdLandingPad);
				minedAmt = 0f;
			}
			else if (refinery != null) {
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, refinery.baseUnit);
				minedAmt = 0f;
			}
			else {
				// With no destination, the full load is kept, the bar stops, and retries pause for
				// QUELL_TIME updates.
				rotate = false;
				quell = QUELL_TIME;
			}
		}
		
		// rotate persists between updates, so the bar and mist continue after a delivery until a
		// delivery attempt fails.
		if (rotate) {
			
			if (updateCount % interval == 0) {
				MistManager.GetMist(coordX, coordY, coordZ, new Color(1.0f, 0.6f, 0.1f));
			}

			barTransform.Rotate(0f, 0f, -oreDeposit.productionRate * 100f);
		}  
	}
	
	public static SupplyDroneLandingPadManager GetSupplyDroneLandingPad(UnitManager sourceUnit, UnitManager excludeSourceNetworkUnit = null)
	{
		var refineries = new List<SupplyDroneLandingPadManager>();
		
		float min = -1f;
		SupplyDroneLandingPadManager toRet = null;
		
		foreach (SupplyDroneLandingPadManager sd in GameSpace.instance.supplyDroneLandingPads) {
			if (sd.isBuilding) {
				continue;
			}
			
			if (!sd.enabled) {
				continue;
			}
			
			if (!sd.resupplied) {
				continue;
			}
			
			if (!sd.NeedsPacketOre()) {
				continue;
			}
			
			if (excludeSourceNetworkUnit != null) {
				if (excludeSourceNetworkUnit is SupplyDroneLandingPadManager) {
					var exclManager = excludeSourceNetworkUnit as SupplyDroneLandingPadManager;
					if (exclManager.energyManager.connectedUnits.Contains(sd)) {
						continue;
					}
				}
			}
			
			var travelPath = PathFinder.GetTravelPath(sourceUnit, sd);
	        if (travelPath != null) {
		        float travelDistance = PathFinder.GetTravelPathDistance(travelPath);
				sd.distanceToOreMine = travelDistance;
				// min starts at -1, so the first reachable pad is taken. A later pad replaces it
				// only if its ammo exceeds the current pick's ammo plus assigned ores. For
				// example, after a pick with 5 plus 2, a pad with 6 is passed over and a pad with
				// 8 is taken.
				if (sd.ammo > min) {
					min = sd.ammo + sd.assignedPacketOres;
					toRet = sd;
				}
			}
		}
		
		return toRet;
	}
	
	public static ACRefineryManager GetACRefinery(UnitManager sourceUnit, ref int refineryIndex)
	{
		var refineries = new List<ACRefineryManager>();
		
		foreach (ACRefineryManager acRef in GameSpace.instance.refineries) {
			if (acRef.baseUnit.isBuilding) {
				continue;
			}
			
			if (!acRef.baseUnit.enabled) {
				continue;
			}
			
			if (!acRef.NeedsPacketOre()) {
				continue;
			}
			
			if (!acRef.baseUnit.receiveOrePackets) {
				continue;
			}
			
			var travelPath = PathFinder.GetTravelPath(sourceUnit, acRef.baseUnit);
	        if (travelPath != null) {
		        float travelDistance = PathFinder.GetTravelPathDistance(travelPath);
				acRef.distanceToOreMine = travelDistance;
				refineries.Add(acRef);
			}
		}
		
		if (refineries.Count > 1) {
			// Sorts by path distance in ascending order. Distances within 1e-5 of each other fall
			// back to unitUID order, so ties always resolve the same way.
			refineries.Sort( 
				delegate (ACRefineryManager rm1, ACRefineryManager rm2) {
					float dif = rm1.distanceToOreMine - rm2.distanceToOreMine;
					if (Mathf.Abs(dif) < 0.00001f) {
						return rm1.baseUnit.unitUID - rm2.baseUnit.unitUID;
					}
					
					if (dif > 0) {
						return 1;
					}
					
					return -1;
				}
			);
		}
		
		// Resets the caller's index to 0 once it is past the list end. The returned refinery is
		// the first, nearest entry.
		if (refineryIndex >= refineries.Count) {
			refineryIndex = 0;
		}
		
		if (refineries.Count == 0) {
			return null;
		} 
		
		return refineries[0];
	}
	
	private OreDepositManager GetOreDepositManager()
	{
		foreach (OreDepositManager om in GameSpace.instance.oreDeposits) {
			// Returns the first registered deposit on the mine's exact grid cell.
			if (gameSpaceX == om.gameSpaceX && gameSpaceY == om.gameSpaceY) {
				return om;
			}
		}
		
		return null;
	}
	
	public override void DestroyUnit(bool explosionEffect = true, float scale = 1f, bool manual = false)
	{
		GameSpace.instance.oreMines.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "OreMine");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		// required buffered save variables
		
		XMLHelper.WriteNode(node, "oma", minedAmt);
		XMLHelper.WriteNode(node, "omr", refineryIndex);
		XMLHelper.WriteNode(node, "omq", quell);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		// required buffered save variables
		minedAmt = XMLHelper.ReadFloatNode(node, "oma");
		refineryIndex = XMLHelper.ReadIntNode(node, "omr");
		quell = XMLHelper.ReadIntNode(node, "omq");
		
		base.ReadXML(node);
	}
}
