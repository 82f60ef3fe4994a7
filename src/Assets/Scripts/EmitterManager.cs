using UnityEngine;
using System.Collections;
using System.Xml;
using System;

/// <summary>
/// Emitter unit. It joins the antiEmitters or the emitters list by GameObject name. When destroyed,
/// it leaves a PowerZone and a pad on its tile.
/// </summary>
public class EmitterManager : UnitManager {

	private Transform emitterTransform2;

	private int randomUCOffset;

	private System.Random r;

	[System.NonSerialized] public ProducerManager pm;

	// tells us if space or ground has been already altered
	[System.NonSerialized] public System.Collections.BitArray digitalisMap = null;

	// distance the zombie-emitters will fire between.
	private int FIRE_DISTANCE = 40;

	// distance the zombie-emitters will detect drones within.
	private int DRONE_DETECT_DISTANCE = 160;

	private UILabel infoLabel = null;
	private UILabel infoLabel2 = null;

	// for detecting when to change infolabels
	private int setAmt;
	private int setInterval;

	// Use this for initialization
	public override void Awake () {
		// This name test must match the one in RemoveFromDatastructures, or the unit is removed
		// from a list it was never added to.
		if (name == "AntiEmitter(Clone)" || name == "AntiEmitter") {
			GameSpace.instance.antiEmitters.Add(this);
		}
		else {
			GameSpace.instance.emitters.Add(this);
		}

		base.Awake();

		// we don't want this to get drained by supply drones.
		isBuilding = false;

		emitterTransform2 = transform.Find("TopEmitter");
		
		// Offset in 0..29 added to updateCount, so that emitters do not pulse in step with each
		// other.
		randomUCOffset = GameSpace.instance.masterRandom.Next(30);
		pm = gameObject.GetComponent<ProducerManager>();
	}
	
	// Use this for initialization
	public override void Start () {
		
		base.Start();

		infoLabel = LabelManager.GetLabel(transform, "", new Vector3(0,15,0), false, UIWidget.Pivot.Center);
		infoLabel2 = LabelManager.GetLabel(transform, "", new Vector3(0,5,0), false, UIWidget.Pivot.Center);

		// The seed is the tile index, e.g. x=3, y=2 gives 3 + 2*GAMESPACE_WIDTH. The same tile
		// always gives the same shrapnel target sequence.
		int seed = gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH;
		r = new System.Random(seed);

		// Display values, rounded to two decimals: productionBaseAmt 2500000 shows "2.5",
		// productionInterval 45 shows "1.5".
		float amt = Mathf.Round(pm.productionBaseAmt/1000000f * 100f)/100f;
		float interval = Mathf.Round(pm.productionInterval/30f * 100f)/100f;
		infoLabel.text = "Amt: " + amt.ToString();
		infoLabel2.text = "Interval: " + interval.ToString();

		// Cached so that Update rebuilds the label text only when a value changes.
		setAmt = pm.productionBaseAmt;
		setInterval = pm.productionInterval;
	}

	public override void Update () {
		base.Update();

		// do not worry if mouse is over UI.
		if (UICamera.hoveredObject != null) {
			return;
		}
	
		Vector3 mP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		int gsx = GameSpace.instance.GetGameSpaceX(mP.x);
		int gsy = GameSpace.instance.GetGameSpaceY(mP.y);

		// Labels show only while the mouse is within one tile on both axes, a 3x3 block.
		if (Mathf.Abs(gsx - gameSpaceX) < 2 && Mathf.Abs(gsy - gameSpaceY) < 2) {
			infoLabel.enabled = true;
			infoLabel2.enabled = true;
		}

		else {
			infoLabel.enabled = false;
			infoLabel2.enabled = false;
		}

		if (pm.productionBaseAmt != setAmt) {
			setAmt = pm.productionBaseAmt;
			float amt = Mathf.Round(pm.productionBaseAmt/1000000f * 100f)/100f;
			infoLabel.text = "Amt: " + amt.ToString();
		}

		if (pm.productionInterval != setInterval) {
			setInterval = pm.productionInterval;
			float interval = Mathf.Round(pm.productionInterval/30f * 100f)/100f;
			infoLabel2.text = "Interval: " + interval.ToString();
		}

	}
	
	public override void DestroyUnit (bool explosionEffect, float scale, bool manual) {
		RemoveFromDatastructures();
		// Tile coordinates are copied before base teardown so the PowerZone and pad land on this
		// tile.
		int tgsx = gameSpaceX;
		int tgsy = gameSpaceY;
		
		base.DestroyUnit(explosionEffect, scale, manual);

		// No replacement units are spawned while the map is being resized.
		if (!GameSpace.instance.resizingMap) {
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", tgsx, tgsy, false);
			GameSpace.instance.terrain.CreatePad(tgsx, tgsy);

			if (GameSpace.missionMode == 2) {
				// Pushes the survival timer 9000 updates later. The EmitterZombie created here
				// turns back into an Emitter when updateCount reaches that time, carrying the same
				// amount and interval.
				GameSpace.instance.SURVIVAL_SPAWN_TIME += 9000;

				GameObject newEmitter = GameSpace.instance.commandCenter.CreateUnit("EmitterZombie", gameSpaceX, gameSpaceY, true);
				newEmitter.GetComponent<EmitterZombie>().amt = this.pm.productionBaseAmt;
				newEmitter.GetComponent<EmitterZombie>().interval = this.pm.productionInterval;
			}
		}

		// get rid of the infolabels
		if (infoLabel != null) {
			Destroy(infoLabel);
		}
		if (infoLabel2 != null) {
			Destroy(infoLabel2);
		}
	}
	
	public void RemoveFromDatastructures() {
		if (name == "AntiEmitter(Clone)" || name == "AntiEmitter") {
			GameSpace.instance.antiEmitters.Remove(this);
		}
		else {
			GameSpace.instance.emitters.Remove(this);
		}
	}

	public override void GameUpdate () {
		base.GameUpdate();

		// One bit per tile, allocated once and cleared every update.
		if (digitalisMap == null) {
			digitalisMap = new System.Collections.BitArray(GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT);
		} else {
			digitalisMap.SetAll(false);
		}
		
		float x = (updateCount + randomUCOffset) / 30f;
		float x2 = (updateCount + randomUCOffset) / 20f;
		float x3 = (updateCount + randomUCOffset) / 15f;
		// sin ranges over -1..1, so scale runs 1.0..1.2, scale2 runs 0.95..about 1.083, and alpha2
		// runs 0.6..1.0.
		float scale = 1f + (1f + Mathf.Sin(x)) / 10f;
		transform.localScale = new Vector3(scale, scale, 1);
		// secondary center emitter.
		if (emitterTransform2 != null) {
			float scale2 = 0.95f + (1f + Mathf.Sin(x2)) / 15f;
			emitterTransform2.localScale = new Vector3(scale2, scale2, 1);
			float alpha2 = 0.6f + (1f + Mathf.Sin(x3)) / 5f;
			emitterTransform2.GetComponent<PackedSprite>().SetColor(new Color(1f, 1f, 1f, alpha2));
		}

		// destroy intrinsic defenses.
		if (pm.productionBaseAmt > 0 && GameSpace.instance.digitalis.GetGrowthSpot(gameSpaceX, gameSpaceY)) {
			GameSpace.instance.digitalis.CreateDigitalis(gameSpaceX, gameSpaceY);
		}

		// shrapnel zombie fire.
		if (GameSpace.missionMode == 2) {
		if (pm.productionBaseAmt >= 2000000000) {
			// manage a dynamic fire rate and distance.
			int l_updateInterval = (int)(((GameSpace.instance.updateCount - GameSpace.instance.SURVIVAL_SPAWN_TIME) - 19000) / (3f*6000f) * 30f);
			
			int updateInterval = 60 - l_updateInterval;
			// The floor of 10 is reached at l_updateInterval >= 50. It also keeps the modulo below
			// from dividing by zero.
			if (updateInterval < 10) {
				updateInterval = 10;
			}
			
			int disMod = l_updateInterval/3;
			// Range is capped at 140 (40 + 100).
			if (disMod > 100) {
				disMod = 100;
			}
			FIRE_DISTANCE = 40 + disMod;
			// Keeps maxD >= minD (5) in GetTarget, so r.Next never gets a negative argument.
			if (FIRE_DISTANCE < 5) {
				FIRE_DISTANCE = 5;
			}
			Debug.Log(FIRE_DISTANCE);

			if (updateCount % updateInterval == 0) {
				FireShrapnelPiece();
			}
		}
		}
	}

	// returns yes if drones are in the vicinity
	private bool ScanForDrones() {
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		
		UnitManager testUnit;
		float tdX; // testUnits delta X
		float tdY; // testUnits delta Y
		
		foreach (GameObject testObject in units) {
			
			// get testUnit's manager
			testUnit = testObject.GetComponent<UnitManager>();
			if  (testUnit is FlyManager) {
				if ((testUnit as FlyManager).currentState != FlyManager.State.Return) {
					// get deltaX and deltaY
					tdX = coordX - testUnit.coordX;
					tdY = coordY - testUnit.coordY;
					if (tdX < DRONE_DETECT_DISTANCE && tdY < DRONE_DETECT_DISTANCE) {
						// Squared comparison against a radius of 160 avoids a square root. Drones
						// in the Return state are ignored.
						if (DRONE_DETECT_DISTANCE * DRONE_DETECT_DISTANCE >= tdX*tdX + tdY*tdY) {
							// drone inside sphere.
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}

	// fires 8 times
	private void FireShrapnel() {
		for (int i = 0; i < 8; i++) {
			FireShrapnelPiece();
		}
	}

	// launches one attack (non recursive)
	private void FireShrapnelPiece() {	
		
		ProducerManager pM = GetComponent<ProducerManager>();
		int energyRemaining = pM.productionBaseAmt;
		
		// get random target coordinate between [5, FIRE_DISTANCE].
		Vector2 target = GetTarget(5, FIRE_DISTANCE);
		// only spawn the shrapnel piece if it has a target.
		if (target.x != -1) {
			Fire((int)target.x, (int)target.y, 1000000000);
		}
	}

	// gets a target within a region of size (2maxD)^2 with rings from min to max.
	private Vector2 GetTarget(int minD, int maxD) {
		int xCoor = 0;
		int yCoor = 0;
		
		// lazily use a loop to re-take a coordinate if out of bounds.
		int i = 0;
		do {
			float theta = r.Next(360);
			// dist falls in [minD, maxD-1]. When maxD equals minD, r.Next(0) returns 0 and dist is
			// exactly minD.
			float dist = minD + r.Next(maxD-minD);
			xCoor = gameSpaceX + (int)(Mathf.Cos(theta*Mathf.PI/180f)*dist);
			yCoor = gameSpaceY + (int)(Mathf.Sin(theta*Mathf.PI/180f)*dist);
			i++;
			// if this loops more than 500 times, then it's probably bad luck.
			if (i >= 500) {
				return new Vector2(-1, -1);
			}
		} while (xCoor < 0 || yCoor < 0 || xCoor >= GameSpace.GAMESPACE_WIDTH || yCoor >= GameSpace.GAMESPACE_HEIGHT);
		
		// Tile coordinates are converted to world coordinates, the space Fire works in.
		return new Vector2(GameSpace.instance.GetWorldX(xCoor), GameSpace.instance.GetWorldY(yCoor));
	}

	// creates a shrapnel peice which creeps towards the target tile location and removes energy at
	// the rate of "amt" per peice.
	private void Fire(float targetX, float targetY, int amt) {
		AmmoManager am = AmmoManager.GetAmmo("CreeperShrapnel");
		if (am != null) {
			CreeperShrapnelManager sM = (CreeperShrapnelManager)am;
			sM.coords = coords + new Vector3(0, 0, 0.01f);
			sM.targetX = targetX;
			sM.targetY = targetY;
			float deltaX = targetX - coordX;
			float deltaY = targetY - coordY;
			float dist = Mathf.Sqrt(deltaX*deltaX + deltaY*deltaY);
			// Straight-line world distance from the emitter to the target.
			sM.startingDistance = dist;
			sM.CREEPER_PAYLOAD = amt;
		}
	}

	// deploys an AA missile (not used right now)
	private void FireAA(float targetX, float targetY) {
		AmmoManager am = AmmoManager.GetAmmo("CreeperAAShell");
		if (am != null) {
			CreeperAAShellManager sM = (CreeperAAShellManager)am;
			sM.coords = coords + new Vector3(0, 0, 0.01f);
			sM.SetTarget(targetX, targetY);
		}
	}
	
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "pba", pm.productionBaseAmt);
		XMLHelper.WriteNode(node, "pi", pm.productionInterval);
		return node;
	}

	public override void ReadXML(XmlNode node) {
		base.ReadXML(node);
		// "pi" is read only when "pba" exists. Nodes without either keep the ProducerManager's
		// current values.
		if (XMLHelper.NodeExists(node, "pba")) {
			pm.productionBaseAmt = XMLHelper.ReadIntNode(node, "pba");
			pm.productionInterval = XMLHelper.ReadIntNode(node, "pi");
		}
	}

	public override XmlElement GetXMLRoot (XmlNode doc) {
		ProducerManager pM = GetComponent<ProducerManager>();
		// A negative amount is saved as AntiEmitter, which pairs with the name test used for list
		// membership.
		if (pM.productionBaseAmt < 0) {
			return XMLHelper.WriteNode(doc, "AntiEmitter");
		}
		else {
			return XMLHelper.WriteNode(doc, "Emitter");
		}
	}
}
