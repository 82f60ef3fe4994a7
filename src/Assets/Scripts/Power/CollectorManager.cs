/*
 * A collector claims the cells within RANGE of itself that it has line of sight to, adding one to
 * each cell's count in the shared energyGrid. Every update it turns its claimed cells into energy
 * for the enabled energy managers it is connected to. A cell claimed by several collectors is
 * shared, and each gets an equal part. The claim is held only while the collector is connected,
 * enabled, armed and not stunned. energyGridCache records exactly which cells were claimed, so
 * undeploying subtracts the same ones.
 */
using UnityEngine;
using System.Xml;

public class CollectorManager : UnitManager {
	public const int	BASE_RANGE = 6;

	public const float PZ_RANGE_MOD = 3f;
	
	private float ENERGY_CELL_PRODUCTION = 9.174312e-05f;
	
	private bool connected = false;
	[System.NonSerialized] public bool deployed = false;
	[System.NonSerialized] public int RANGE = BASE_RANGE;

	/// <summary>
	/// One flag per cell of the (2·RANGE+1)² square centred on the collector, marking the cells
	/// this collector has added to energyGrid. RANGE 6 gives 13×13 = 169 entries.
	/// </summary>
	private bool[] energyGridCache = null;
	private int egcWidth = 0;
	
	public override void Awake() {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_COLLECTOR,0);
		base.Awake();
	}
	public override void Start() {
		GameSpace.instance.collectors.Add(this);
		base.Start();

		// RANGE must be final before CreateEnergyGridCache sizes the cache, since every cache
		// index is computed from RANGE.
		if (OverPowerZone()) {
			RANGE = 18;	
		}
		
		CreateEnergyGridCache();
	}
	
	private void CreateEnergyGridCache() {
		// The cache is built only once; if ReadXML already made it, this call returns here.
		if (energyGridCache != null) {
			return;	
		}
		egcWidth = RANGE*2+1;
		energyGridCache = new bool[egcWidth*egcWidth];
		for (int i = 0; i < energyGridCache.Length; i ++) {
			energyGridCache[i] = false;	
		}
	}
	
	public override void BuildComplete() {
		base.BuildComplete();

	}
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)  {
		UndeployEnergyGrid();
		GameSpace.instance.collectors.Remove(this);
        base.DestroyUnit(explosionEffect, scale, manual);
    }
	public override void GameUpdate() {
		base.GameUpdate();

		// Production is computed from the claim as it stands before this update's deploy or
		// undeploy.
		int connected_energy = GetConnectedEnergyManagers();
		// Production Logic
		if (connected_energy > 0) {
			float retProduction;
			float production = GetEnergyCollection();
			// Each energy efficiency tech adds 20 percent, so two techs give 1.4 times the base
			// production.
			production = production * (1f + (UnitSettings.techEnergyEfficiencyCount * 0.2f));
			foreach (EnergyManager em in GameSpace.instance.energyManagers) {
				if (!em.enabled) {
					continue;
				}
				if (em.connectedUnits.Contains(this)) {
					// Production is split evenly across connected, enabled energy managers; with
					// two managers, each gets half.
					retProduction = production / connected_energy;
					em.energyStash += retProduction;

					if (em.baseUnit is CommandNodeManager) {
						(em.baseUnit as CommandNodeManager).networkEnergyProduction += retProduction;
					}
					GameSpace.instance.energyProduction += retProduction;

				}
			}
		}
		
		this.connected = connected_energy > 0;
		if (!this.connected || !enabled || !armed || stunnedCount > 0) {
			if (deployed) {
				UndeployEnergyGrid();
				if (stunnedCount <= 0) {
					AudioController.Play ("collectorOff");
				}

			}
		}
		if (!isBuilding && connected && enabled && armed && stunnedCount <= 0 && !deployed && !destroyed) {
            DeployEnergyGrid();
			AudioController.Play ("collectorOn");
        }
	}

	
	private int GetConnectedEnergyManagers() {
		int connected = 0;
		foreach (EnergyManager bm in GameSpace.instance.energyManagers) {
			if (!bm.enabled) {
				continue;
			}
			if (bm.connectedUnits.Contains(this)) {
				connected ++;
			}
		}
		return connected;
	}
	
	private float GetEnergyCollection() {
		if (!deployed) {
			return 0;
		}
		float total = 0;
		int x,y;
		int top = gameSpaceY - RANGE;
		int bottom = gameSpaceY + RANGE;
		int left = gameSpaceX - RANGE;
		int right = gameSpaceX + RANGE;
		try {
			// The loops stop short of +RANGE, matching DeployEnergyGrid; those edge cells lie
			// outside the circle anyway.
			for (y = top; y < bottom; y ++) {
				for (x = left; x < right; x ++) {
					if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
						if (energyGridCache[x - gameSpaceX + RANGE + (y - gameSpaceY + RANGE) * egcWidth]) {
							int grid = GameSpace.instance.energyGrid[x + GameSpace.GAMESPACE_WIDTH * y];
							if (grid != 0) {

								// A cell counted by two collectors gives each of them half of
								// ENERGY_CELL_PRODUCTION.
								total += ENERGY_CELL_PRODUCTION / grid; // sharing
							}
						}
					}
				}
			}
		} catch (System.Exception) {
			Debug.Log ("COLLECTION ERROR: " + gameSpaceX + " " + gameSpaceY + " " + deployed);
		}	
		return total;
	}
	
	public void UndeployEnergyGrid() {
		if (!deployed) {
			return;
		}
		deployed = false;
		// dirtySoylent is set whenever this collector changes energyGrid.
		GameSpace.instance.dirtySoylent = true;
		for (int y = gameSpaceY - RANGE; y < gameSpaceY + RANGE; y ++) {
			for (int x = gameSpaceX - RANGE; x < gameSpaceX + RANGE; x ++) {
				// don't invalidate
				if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
					if (energyGridCache[x - gameSpaceX + RANGE + (y - gameSpaceY + RANGE) * egcWidth]) {
						GameSpace.instance.energyGrid[x + GameSpace.GAMESPACE_WIDTH * y] --;
						energyGridCache[x - gameSpaceX + RANGE + (y - gameSpaceY + RANGE) * egcWidth] = false;
					}
				}
			}
		}
	}
	
	public void DeployEnergyGrid() {
		if (destroyed) {
			return;
		}
        if (deployed) {
            return;            
        }
		UndeployEnergyGrid();
		deployed = true;
		GameSpace.instance.dirtySoylent = true;
		for (int y = gameSpaceY - RANGE; y < gameSpaceY + RANGE; y ++) {
			for (int x = gameSpaceX - RANGE; x < gameSpaceX + RANGE; x ++) {
				if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
					// Only cells strictly inside the circle of radius RANGE and in line of sight
					// are claimed. For RANGE 6, a cell 6 across is left out because 36 is not
					// below 36.
					int distance = (gameSpaceX - x) * (gameSpaceX - x) + (gameSpaceY - y) * (gameSpaceY - y);
					if (distance < RANGE*RANGE && Util.hasLOS(gameSpaceX,gameSpaceY,x,y,false,true,false,true,false)) {
						GameSpace.instance.energyGrid[x + GameSpace.GAMESPACE_WIDTH * y] ++;
						energyGridCache[x - gameSpaceX + RANGE + (y - gameSpaceY + RANGE) * egcWidth] = true;
					}
				}
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc) {
		return XMLHelper.WriteNode(doc,"Collector");
	}
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
        XMLHelper.WriteNode(node, "de", deployed);
        return node;
	}
	
	public override void ReadXML(XmlNode node) {
		base.ReadXML(node);
		// ReadXML builds the cache itself when the save was deployed, so RANGE has to be fixed for
		// the power zone first.
		if (OverPowerZone()) {
			RANGE = 18;	
		}
		if (XMLHelper.ReadBoolNode(node, "de")) {
			CreateEnergyGridCache();
			DeployEnergyGrid();
		}
	}
}
