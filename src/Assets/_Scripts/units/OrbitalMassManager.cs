/*
 * Handles a unit that falls from orbit and, on impact, wipes everything in a radius. First it
 * destroys qualifying units, then it clears creeper, reshapes terrain into a crater and damages
 * digitalis. If any terrain changed, it post-processes and re-renders the terrain and rebuilds the
 * energy grids of collectors the blast could reach. It ends by destroying itself and spawning a
 * smoke ring. The fall behaviour (spin, trail, shrinking drop divisor) matches the other orbital
 * units.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class OrbitalMassManager : UnitManager
{
	[NonSerialized] public int RANGE = 11;
	
	public OrbitalMassManager() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ORBITAL_DROP_DIVISOR = 6f;
	}
	
	public override void Start() 
	{
		base.Start();
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if (destroyed) {
			return;
		}
		
		transform.Rotate(new Vector3(0f, 0f, 20f));
		
		if (droppingFromOrbit) {
			EffectManager.GetEffect("MoveTrail", transform.localPosition + new Vector3(0f, 0f, 0.01f), transform.localScale, 0.025f);
		}
		
		ORBITAL_DROP_DIVISOR = 6 - updateCount / 5;
		
		if (ORBITAL_DROP_DIVISOR < 1) {
			ORBITAL_DROP_DIVISOR = 1;
		}
	}
	
	protected override void DroppedFromOrbit()
	{
		AudioController.Play("OrbitalMassExplode");
		// Both blast steps must precede DestroyUnit, because Kaboom returns early if destroyed is
		// set.
		KaboomUnits();
		Kaboom();
		DestroyUnit(false);
		EffectManager.GetEffect("SmokeRingEffect", gameObject.transform.localPosition + new Vector3(0f, 0f, 0.01f), new Vector3(6f, 6f, 1f), 0.008333334f);
	} 
	
	private void Kaboom()
	{
		int r = RANGE;
		
		if (destroyed) {
			return;
		}
		
		bool killedTerrain = false;
		for (int y = gameSpaceY - r; y <= gameSpaceY + r; ++y) {
			for (int x = gameSpaceX - r; x <= gameSpaceX + r; ++x) {
				if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT) {
					continue;
				}
				
				int dist = ((gameSpaceX - x) * (gameSpaceX - x)) + ((gameSpaceY - y) * (gameSpaceY - y));
				if (dist >= r * r) {
					continue;
				}
				
				int amt = GameSpace.instance.creeperSimulation.data[x + y * GameSpace.GAMESPACE_WIDTH];
				// Spawns mist only where the cell held creeper, with the tint chosen by its sign,
				// before the cell is zeroed.
				if (GameSpace.instance.creeperSimulation.showMist && amt > 0) {
					MistManager.GetMist(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), -1f, new Color(0.6f, 0.6f, 1f));
				}
				if (GameSpace.instance.creeperSimulation.showMist && amt < 0) {
					MistManager.GetMist(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), -1f, new Color(0.3f, 1f, 1f));
				}
				
				GameSpace.instance.creeperSimulation.data[x + y * GameSpace.GAMESPACE_WIDTH] = 0;
				
				int terrProg = 0;
				
				// With r=11, the rim where dist² is in [100,121) becomes 9 or 7 at 50/50, and the
				// band where dist² is in [49,100) becomes 7 with 90% odds or 0 otherwise.
				// Everything nearer the centre becomes 0.
				if (dist >= (r - 1) * (r - 1)) {
					if (GameSpace.instance.RandDouble() < 0.5) {
						terrProg = 9;
					}
					else {
						terrProg = 7;
					}
				}
				else if (dist >= (r - 4) * (r - 4)) {
					if (GameSpace.instance.RandDouble() < 0.9) {
						terrProg = 7;
					}
					else {
						terrProg = 0;
					}
				}
				
				// Cells with the value 500 are left untouched. Any other cell gets the new height,
				// and a terraform target equal to that height is cleared to -1.
				if (GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH] != 500) {
					GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH] = terrProg;
					
					if (GameSpace.instance.terrain.terraformLevels[x + y * GameSpace.GAMESPACE_WIDTH] == terrProg) {
						GameSpace.instance.terrain.terraformLevels[x + y * GameSpace.GAMESPACE_WIDTH] = -1;	
					}
					
					killedTerrain = true;
				}
			}
		}
		
		GameSpace.instance.digitalis.Damage(gameSpaceX, gameSpaceY, -1000000, RANGE);
		
		if (!killedTerrain) {
			return;
		}
		
		GameSpace.instance.terrain.PostProcessTerrain();
		
		int xx = gameSpaceX;
		int yy = gameSpaceY;

        // Clamps the render centre into the grid, since the unit may sit on or past an edge.
        if (xx < 0) {
			xx = 0;
		} else if (xx > GameSpace.GAMESPACE_WIDTH - 1) {
			xx = GameSpace.GAMESPACE_WIDTH - 1;
		}
		if (yy < 0) {
			yy = 0;
		} else if (yy > GameSpace.GAMESPACE_HEIGHT - 1) {
			yy = GameSpace.GAMESPACE_HEIGHT - 1;
		}
		
		GameSpace.instance.terrain.RenderTerrain(xx, yy, r);
		
		UpdateCollectors(gameSpaceX, gameSpaceY, r);
	}
	
	private void UpdateCollectors(int gsx, int gsy, int R)
	{
		// Uses an inclusive reach of collector.RANGE + R, unlike the blast's strict circle. Each
		// deployed collector in that reach is undeployed and then redeployed so its grid reflects
		// the new terrain.
		foreach (CollectorManager collector in GameSpace.instance.collectors) {
			int dx = collector.gameSpaceX - gsx;
			int dy = collector.gameSpaceY - gsy;
			
			int dist = (dx * dx) + (dy * dy);
			
			int r = collector.RANGE + R;
			
			if (dist > r * r)  {
				continue;
			}
			
			if (!collector.deployed) {
				continue;
			}
			
			collector.UndeployEnergyGrid();
			collector.DeployEnergyGrid();
		}
	}
	
	private void KaboomUnits()
	{
		// Targets are collected first and destroyed in a second pass, so no unit's state changes
		// during the scan.
		var destroyList = new List<UnitManager>();
		
		GameObject[] gameObjectList = GameObject.FindGameObjectsWithTag("UnitTag");
		
		foreach (var go in gameObjectList ) {
			var um = go.GetComponent<UnitManager>();
			
			bool playerUnit = GameSpace.instance.IsPlayerUnit(um);

			if (um != null && !um.destroyed && !(um is PowerZoneManager)) {
				// Targets are player units other than ShieldKey and TechArtifact, plus any
				// RunnerManager. Moving units count only while Landed. The reach is RANGE+2 by
				// straight-line distance, inclusive, so 13 with the default range.
				if ((playerUnit && !(um is ShieldKeyManager) && !(um is TechArtifactManager)) || um is RunnerManager) {
					if (um is MoveManager && !(um is MoveManager && (int)(um as MoveManager).currentState == (int)MoveManager.State.Landed)) {
						continue;
					} 
					
					float dx = gameSpaceX - um.gameSpaceX;
					float dy = gameSpaceY - um.gameSpaceY;
					var dist = Mathf.Sqrt(dx * dx + dy * dy);
					if (dist <= RANGE + 2) {
						destroyList.Add(um);
					}
				} 
			}
		}
		
		foreach (UnitManager um in destroyList) {
			// A CommandNodeManager is sent up to orbit instead of being destroyed.
			if (um is CommandNodeManager) {
				um.AscendToOrbit();
			}
			else {
				um.DestroyUnit(false);
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "OrbitalMass");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		// required buffered save variables
		XMLHelper.WriteNode(node, "ra", RANGE);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		RANGE = XMLHelper.ReadIntNode(node, "ra");
	}
}
