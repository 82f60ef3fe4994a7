/*
 * Holds the energy stash and the connection graph for one unit; each instance registers itself in
 * GameSpace's energyManagers list when constructed and leaves it through Destroy.
 * UpdateConnectedUnits walks the paths outward from the base unit once and sorts what it reaches
 * into typed sets, and ClearConnectedUnits drops them so the next call rebuilds. When the walk
 * reaches another command node or landing pad, that unit's manager is handed the very same set
 * objects, so one network shares one set of collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class EnergyManager {
	
	public bool enabled = false;
	public float energyStash = 0f;
	public HashSet<UnitManager> connectedUnits;
	public HashSet<EnergyManager> connectedEnergyManagers;
	public HashSet<UnitManager> connectedCommandNodes;
	public HashSet<UnitManager> connectedStorageUnits;
	public HashSet<UnitManager> connectedSiphons;
	public HashSet<UnitManager> connectedOreMines;
	public HashSet<UnitManager> connectedSupplyDrones;
	public HashSet<UnitManager> connectedSupplyDroneLandingPads;
	
	public float _energyStashMax = 25f;
	/// <summary>
	/// Capacity grows by 50 per energy storage tech, e.g. a base of 25 with a count of 2 gives 125;
	/// the setter changes only the base part.
	/// </summary>
	public float energyStashMax {
		get {
			return _energyStashMax + 50*UnitSettings.techEnergyStorageCount; 
		}
		set {
			_energyStashMax = value;
		}
	}
	
	public bool balanced = false;
	
	public UnitManager baseUnit;
	
	public EnergyManager(UnitManager baseUnit) {
		this.baseUnit = baseUnit;
		GameSpace.instance.energyManagers.Add(this);
	}
	
	public void Destroy() {
		GameSpace.instance.energyManagers.Remove(this);
	}
	
	/// <summary>
	/// Resets balanced every game tick, so a true value lasts at most until the next tick.
	/// </summary>
	public void GameUpdate() {
		balanced = false;
	}
	
	// wipe connected units
	public void ClearConnectedUnits() {
		connectedUnits = null;
		connectedCommandNodes = null;
		connectedStorageUnits = null;
		connectedSiphons = null;
		connectedOreMines = null;
		connectedSupplyDrones = null;
		connectedSupplyDroneLandingPads = null;
	}
	
	// find all units connected to this node
	public void UpdateConnectedUnits() {
		// A non-null set means the graph is cached, including sets handed over by another
		// manager's walk, so nothing is recomputed until cleared.
		if (connectedUnits != null) {
			return;
		}
		connectedUnits = new HashSet<UnitManager>();
		connectedEnergyManagers = new HashSet<EnergyManager>();
		connectedCommandNodes = new HashSet<UnitManager>();
		connectedStorageUnits = new HashSet<UnitManager>();
		connectedSiphons = new HashSet<UnitManager>();
		connectedOreMines = new HashSet<UnitManager>();
		connectedSupplyDrones = new HashSet<UnitManager>();
		connectedSupplyDroneLandingPads = new HashSet<UnitManager>();
		
		connectedUnits.Add(baseUnit);
		connectedEnergyManagers.Add(this);
		if (baseUnit is CommandNodeManager) {
			connectedCommandNodes.Add(baseUnit);
		}
		else if (baseUnit is SupplyDroneLandingPadManager) {
			connectedSupplyDroneLandingPads.Add(baseUnit);
		}
		// Breadth-first walk over paths, starting at the base unit.
		Queue<UnitManager> tempConnections = new Queue<UnitManager>();
		tempConnections.Enqueue(baseUnit);
		
		do {
			UnitManager currentUnit = tempConnections.Dequeue();
			
			// obtain new connections
			Path testPath;
			UnitManager testUnit;
			int i, l;
			for (l = currentUnit.paths.Count, i = 0; i < l; i++) {
				testPath = currentUnit.paths[i];
				testUnit = testPath.GetOtherEnd(currentUnit);
				
				// Every unit seen across a path, already visited or not, gets this command node as
				// its primary one.
				if (baseUnit is CommandNodeManager) {
					testUnit.primaryCommandNode = baseUnit as CommandNodeManager;
				}
				
				if (connectedUnits.Contains(testUnit) == false) {
					connectedUnits.Add(testUnit);
					if (testUnit is StorageManager) {
						connectedStorageUnits.Add(testUnit);
					}
					else if (testUnit is SiphonManager) {
						connectedSiphons.Add(testUnit);
					}
					else if (testUnit is OreMineManager) {
						connectedOreMines.Add(testUnit);
					}
					else if (testUnit is SupplyDroneManager) {
						// The drone is given a reference to the shared connectedUnits set, not a
						// copy.
						connectedSupplyDrones.Add(testUnit);
						((SupplyDroneManager)testUnit).connectedUnits = connectedUnits;
					}
					else if (testUnit is SupplyDroneLandingPadManager) {
						// Joining another manager's node: that manager is added and all its set
						// fields point at this walk's sets, so its own UpdateConnectedUnits later
						// returns early.
						connectedSupplyDroneLandingPads.Add(testUnit);
						connectedEnergyManagers.Add (((SupplyDroneLandingPadManager)testUnit).energyManager);
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedUnits = connectedUnits;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedEnergyManagers = connectedEnergyManagers;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedCommandNodes = connectedCommandNodes;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedStorageUnits = connectedStorageUnits;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedSiphons = connectedSiphons;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedOreMines = connectedOreMines;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedSupplyDrones = connectedSupplyDrones;
						((SupplyDroneLandingPadManager)testUnit).energyManager.connectedSupplyDroneLandingPads = connectedSupplyDroneLandingPads;
					}
					else if (testUnit is CommandNodeManager) {
						connectedCommandNodes.Add(testUnit);
						connectedEnergyManagers.Add (((CommandNodeManager)testUnit).energyManager);
						((CommandNodeManager)testUnit).energyManager.connectedUnits = connectedUnits;
						((CommandNodeManager)testUnit).energyManager.connectedEnergyManagers = connectedEnergyManagers;
						((CommandNodeManager)testUnit).energyManager.connectedCommandNodes = connectedCommandNodes;
						((CommandNodeManager)testUnit).energyManager.connectedStorageUnits = connectedStorageUnits;
						((CommandNodeManager)testUnit).energyManager.connectedSiphons = connectedSiphons;
						((CommandNodeManager)testUnit).energyManager.connectedOreMines = connectedOreMines;
						((CommandNodeManager)testUnit).energyManager.connectedSupplyDrones = connectedSupplyDrones;
						((CommandNodeManager)testUnit).energyManager.connectedSupplyDroneLandingPads = connectedSupplyDroneLandingPads;
					}
					
					// Units still under construction are recorded but not expanded, so the walk
					// does not reach units beyond them.
					if (testUnit.isBuilding == false) {
						tempConnections.Enqueue(testUnit);
					}
				}
			}
			
		} while (tempConnections.Count > 0);
	}
	
	// XML Write
	public XmlNode WriteXML (XmlNode doc) {
		// Only the stash is saved; the connection sets are rebuilt by UpdateConnectedUnits
		// instead.
		XmlElement node = XMLHelper.WriteNode(doc, "EnergyManager");
		XMLHelper.WriteNode(node, "eS", energyStash);
		
		return node;
	}
	
	// XML Read
	public void ReadXML (XmlNode node) {
		// A missing node leaves the stash at its current value.
		if (node == null) {
			return;
		}
		energyStash = XMLHelper.ReadFloatNode(node, "eS");
	}
}
