/*
 * Runs a unit that ferries ore between a deposit and its landing pad. When it is landed away from
 * the pad, it fills ammo from the deposit beneath it until MAX_AMMO, then flies back. When it is
 * landed on the pad, it sends ore packets to reachable refineries while ammo lasts, and once ammo
 * is below one it returns to the pad's deployed start cell if one is set. GameUpdate drives a
 * Landed, TakingOff, Flying, Landing cycle, with altitude held in coordZ and heading in rotation.
 * FlyTo sets the target and disconnects from the grid, and landing reconnects; the XML methods
 * save and restore this state.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class CarryAllManager : UnitManager {
	public enum State {Landed,TakingOff,Flying,Landing};
    private const int QUELL_TIME = 30;              // 30 frames of not going to refineries before we go back
	private const int COOL_DOWN = 10;                // Periodic timer to prevent updating too often
	
	[System.NonSerialized]  public HashSet<UnitManager> connectedUnits;
	private int	targetGameSpaceX;				// Desitnation in game units
	private int targetGameSpaceY;
	private float targetX = 0;					// World coordinates of target
	private float targetY = 0;

	/// <summary>
	/// Frames left in which Move skips rotation and flies straight along the current heading; it is
	/// set to OVERRIDE_STRAIGHT_TIME once safetyCounterTurn passes 400.
	/// </summary>
	private int safetyStraightOverrideCounter = 0;
	/// <summary>
	/// Grows by ROT_SPEED each flying frame that Rotate has not reached the heading, and resets on
	/// alignment; at 6 per frame it passes 400 after 67 frames (402), and over a power zone at 18
	/// per frame after 23 frames (414).
	/// </summary>
	[System.NonSerialized]  public float safetyCounterTurn = 0;

	// trail effect
	protected float trailDisplacementAngle = 0;
	/// <summary>
	/// Both displacement values default to 0, which puts both trail puffs on the unit itself.
	/// </summary>
	protected float trailDisplacementDistance = 0;
	
    private int coolDown = 0;
	private OreDepositManager 		oreDeposit;
	/// <summary>
	/// Round-robin position in GetACRefinery's sorted list; it wraps to 0 when it reaches the list
	/// count.
	/// </summary>
	private int refineryIndex = 0;
    private int quell = 0;
	[System.NonSerialized]  public CarryAllLandingPadManager landingPadManager;
	[System.NonSerialized]  public State	currentState;

	protected float maxAltitudeMultiple = 1;
	protected float takeoffSpeed = 1;
	protected float landSpeed = 1;
	[System.NonSerialized]  private int OVERRIDE_STRAIGHT_TIME = 72;
	
	private float PZ_MOVE_SPEED_MOD = 3.0f;
	/// <summary>
	/// Turn step in degrees per frame: 6, or 18 over a power zone. Requires landingPadManager to be
	/// set.
	/// </summary>
	public float ROT_SPEED {
		get {
			if (!landingPadManager.OverPowerZone()) {
				return 6;
			}
			return 6 * PZ_MOVE_SPEED_MOD;
		}
	}
	/// <summary>
	/// Step length in world units per frame: 1.5, or 4.5 over a power zone.
	/// </summary>
	public float MOVE_SPEED {
		get {
			if (!landingPadManager.OverPowerZone()) {
				return 1.5f;
			}
			return 1.5f * PZ_MOVE_SPEED_MOD;
		}	
	}

	private GameObject indicationIndicator = null;
	private bool _indicated = false;
	// indication state
	public bool indicated {
		get {
			return _indicated;
		}
		// Acts only on a change of value, so setting true twice keeps the one existing indicator.
		set {
			if (!_indicated && value) {  // creating an indicator
				if (indicationIndicator != null) { // exists
					Destroy(indicationIndicator);
				}
				indicationIndicator = (GameObject) Instantiate(Resources.Load("SelectionIndicator") as GameObject);
				indicationIndicator.transform.parent = this.transform;
				indicationIndicator.transform.localPosition = new Vector3(0,0,-0.1f);
			} else if (_indicated && !value) { // destroying indicator
				if (indicationIndicator != null) { // exists
					Destroy(indicationIndicator);
				}
				indicationIndicator = null;
			}
			_indicated = value;
		}
	}
	
	public override void Start() {
        // Registers in the global list before the base start runs; DestroyUnit removes it again.
        GameSpace.instance.carryAlls.Add(this);
		base.Start();
	}
	
	public override void GameUpdate () {
		base.GameUpdate();
		// Reset every frame, and set true only while landed away from the pad, so the unit takes
		// creeper damage only at a deposit.
		creeperDamages = false;
		switch (currentState) {
		case(State.Landed):
			if (gameSpaceX == landingPadManager.gameSpaceX && gameSpaceY == landingPadManager.gameSpaceY) {
				// A value of -1 in either deployed coordinate means no deposit target has been
				// set, so the unit stays and keeps unloading.
				if (ammo < 1f && landingPadManager.deployedStartGameSpaceX != -1 && landingPadManager.deployedStartGameSpaceY != -1) {
					FlyTo(landingPadManager.deployedStartGameSpaceX,landingPadManager.deployedStartGameSpaceY);
				} else {
					UnloadOre();
				}
			} else {
				creeperDamages = true;
				if (ammo >= MAX_AMMO) {
					// go to refinery
					if (landingPadManager != null) {
						FlyTo(landingPadManager.gameSpaceX,landingPadManager.gameSpaceY);
					}
                } else {
					// The cached deposit is reused while it still lies under the unit; otherwise
					// the deposit list is scanned and the last match wins.
					if (oreDeposit == null || oreDeposit.gameSpaceX != gameSpaceX || oreDeposit.gameSpaceY != gameSpaceY) {
						foreach (OreDepositManager odm in GameSpace.instance.oreDeposits) {
							if (odm.gameSpaceX == gameSpaceX && odm.gameSpaceY == gameSpaceY) {
								oreDeposit = odm;
							}
						}
					}
					ammo += oreDeposit.productionRate;
					if (ammo > MAX_AMMO) {
						ammo = MAX_AMMO;
					}
					// Sets how often mist appears; for example, a productionRate of 0.01 gives 90
					// / 3 = 30, so mist spawns every 30th update.
					int freq = (int) (90 / (oreDeposit.productionRate * 300));
					if (updateCount % freq == 0) {
						MistManager.GetMist(coordX,coordY, coordZ, new Color(1f,0.6f,0.1f));
					}
                }
			}
		break;
		case(State.TakingOff):
			// Altitude is negative z, so decreasing coordZ climbs; the unit turns toward the
			// target while climbing, so it leaves already heading roughly the right way.
			coordZ --;
			if (-coordZ >= (MAX_ALTITUDE * maxAltitudeMultiple)) {
				coordZ = -MAX_ALTITUDE * maxAltitudeMultiple;
				currentState = State.Flying;
			} else {
				Rotate(false);
			}
			CreateTrail(false);
		break;
		case(State.Flying):
			// Move reports arrival once the unit is within one step of the target, which switches
			// it to descent.
			if (Move()) {
				currentState = State.Landing;
			}
			CreateTrail(true);
		break;
		case(State.Landing):
			coordZ ++;
			// On touchdown CONNECTABLE is set before HookUp so the unit rejoins the power grid,
			// which undoes the disconnect in FlyTo.
			if (coordZ >= baseHeight) {
				coordZ = baseHeight;
				currentState = State.Landed;
				CONNECTABLE = true;
				HookUp();
			}
		break;
		}
	}

	/// <summary>
	/// Sends at most one packet per call. After a send, coolDown counts 10 down to 0 over the next
	/// ten frames, so packets go out once every 11 frames. With no refinery available, quell blocks
	/// further attempts for 30 frames.
	/// </summary>
	private void UnloadOre() {
        if (ammo >= 1f && coolDown <= 0 && quell <= 0) {
            ACRefineryManager refineryManager = GetACRefinery();
            if (refineryManager != null) {
                PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, landingPadManager, refineryManager.baseUnit);
                coolDown = COOL_DOWN;
                ammo -= 1;
            } else {
                quell = QUELL_TIME;
            }
        } else {
            if (quell > 0) {
                quell --;
            }
            if (coolDown > 0) {
                coolDown --;
            }
        }
	}
    
    /// <summary>
    /// Keeps refineries that are finished, enabled and in need of ore and have a path from the pad,
    /// stores each path length on the refinery, and sorts them nearest first. It returns the entry
    /// at refineryIndex and advances the index, so three reachable refineries are served 0, 1, 2,
    /// then 0 again.
    /// </summary>
    private ACRefineryManager GetACRefinery() {
		List<ACRefineryManager> reachableRefineries = new List<ACRefineryManager>();
		foreach (ACRefineryManager rm in GameSpace.instance.refineries) { // for each one
            if (rm.baseUnit.isBuilding || !rm.baseUnit.enabled || !rm.NeedsPacketOre()) { // Building or dormant or if it does not need ore
                continue;
            }
			List<UnitManager> path = PathFinder.GetTravelPath(landingPadManager, rm.baseUnit);
            if (path != null) { // found one!
                float dist = PathFinder.GetTravelPathDistance(path);
				rm.distanceToOreMine = dist;
				reachableRefineries.Add(rm);
            }
		}
		if (reachableRefineries.Count > 1) {
            reachableRefineries.Sort(delegate(ACRefineryManager rm1, ACRefineryManager rm2) {
                float difference = rm1.distanceToOreMine - rm2.distanceToOreMine;
                // Distances within 0.00001 count as equal and are ordered by UID, which keeps the
                // ordering stable between calls.
                if (Mathf.Abs(difference) < 0.00001) {
                    return rm1.baseUnit.unitUID - rm2.baseUnit.unitUID;
                } else if (difference > 0) {
                    return 1;
                } else {
                    return -1;
                }
            });	
		}
		if (refineryIndex >= reachableRefineries.Count) {
			refineryIndex = 0;
		}
		if (reachableRefineries.Count == 0) {
			return null;
		}
		return reachableRefineries[refineryIndex ++];
	}
	private void CreateTrail(bool displace) {
		if (!GameSpace.instance.showDroneTrails) {
			return;
		}
		// Spawns trail puffs every fifth update. In flight the two puffs sit behind the unit,
		// mirrored at plus and minus trailDisplacementAngle from the heading; the offsets are
		// negated to place them behind it.
		if (updateCount % 5 == 0) {
			Vector3 trailCoords = transform.localPosition;
			Vector3 trailCoords2 = transform.localPosition;
			if (displace) {
				float adj = Mathf.Cos((rotation + trailDisplacementAngle) * Mathf.PI/180) * trailDisplacementDistance;
				float op = Mathf.Sin((rotation + trailDisplacementAngle) * Mathf.PI/180) * trailDisplacementDistance;
				trailCoords += new Vector3(-adj,-op,0);
				adj = Mathf.Cos((rotation - trailDisplacementAngle) * Mathf.PI/180) * trailDisplacementDistance;
				op = Mathf.Sin((rotation - trailDisplacementAngle) * Mathf.PI/180) * trailDisplacementDistance;
				trailCoords2 += new Vector3(-adj, -op,0);
			}
			// Pushes the puffs slightly to larger z than the unit.
			trailCoords.z += .01f;
			trailCoords2.z += .01f;
			EffectManager.GetEffect("MoveTrail", trailCoords, new Vector3(1,1,1), .025f);
			EffectManager.GetEffect("MoveTrail", trailCoords2, new Vector3(1,1,1), .025f);
		}
	}
	private bool Move() {
		// rotating
		if (safetyStraightOverrideCounter > 0) {
			safetyStraightOverrideCounter --;
		} else if (!Rotate(false)) {
			safetyCounterTurn += ROT_SPEED;
		} else {
			safetyCounterTurn = 0;
		}
		if (safetyCounterTurn > 400) {
			safetyCounterTurn = 0;
			safetyStraightOverrideCounter = OVERRIDE_STRAIGHT_TIME;	
		}
		
		// moving
		float xOff = targetX - coordX;
		float yOff = targetY - coordY;
		float distance = Mathf.Sqrt(xOff * xOff + yOff * yOff);
		// Snaps onto the target when it is closer than one step, so the unit cannot overshoot and
		// circle the target.
		if (distance < MOVE_SPEED) {
			coords = new Vector3(targetX,targetY,coordZ);
			return true;
		}
		// Advances along the current heading rather than straight at the target, which is why a
		// unit that cannot finish its turn needs the straight-flight override.
		coords = new Vector3(coordX + Mathf.Cos(rotation * Mathf.PI/180)* MOVE_SPEED, coordY + Mathf.Sin(rotation * Mathf.PI/180) * MOVE_SPEED, coordZ);
		return false;
	}
	/// <summary>
	/// Aims at -90 degrees when baseState is true, and otherwise at the target. It steps ROT_SPEED
	/// toward the target angle in the direction given by the sign of Util.AngleSpan, snaps when
	/// within one step, and returns true only when aligned.
	/// </summary>
	private bool Rotate(bool baseState) {
		// Find direction neededf
		float dir;
		if (baseState) {
			dir = -90;
		} else {
			float xOff = targetX - coordX;
			float yOff = targetY - coordY;
			dir = Mathf.Atan2(yOff,xOff) * 180 / Mathf.PI ;
		}

		float span = Util.AngleSpan(rotation,dir);
		float span_abs = span < 0 ? -span : span;
		
		if (span_abs < ROT_SPEED) {
			rotation = dir;
			return true;
		} else if (span < 0) {
			rotation -= ROT_SPEED;
		} else {
			rotation += ROT_SPEED;
		}
		return false;
	}
	
	public void FlyTo(int gameSpaceX, int gameSpaceY) {
		targetGameSpaceX = gameSpaceX;
		targetGameSpaceY = gameSpaceY;

		targetX = GameSpace.instance.GetWorldX(targetGameSpaceX);
		targetY = GameSpace.instance.GetWorldY(targetGameSpaceY);

		// A unit that is already flying is just retargeted. From Landed, Landing or TakingOff it
		// restarts the climb from its current altitude and leaves the grid.
		if (currentState == State.Landed || currentState == State.Landing || currentState == State.TakingOff) {
			currentState = State.TakingOff;
			// disconnet from power grid

			CONNECTABLE = false;
			HookUp();
			AudioController.Play("DroneTakeoff");	
		} else {
			currentState = State.Flying;
		}
	}
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual) {
		// The guard stops a second call from removing the unit again and from destroying the pad
		// twice.
		if (destroyed) { return;	}
		indicated = false;

        GameSpace.instance.carryAlls.Remove(this);
		base.DestroyUnit(explosionEffect, scale, manual);
		
		// Destroying the carrier also destroys its landing pad, with no explosion effect.
		if (landingPadManager != null) {
			landingPadManager.DestroyUnit(false, 1, manual);	
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "CarryAll");
	}
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
        XMLHelper.WriteNode(node, "s", (int)currentState);
        XMLHelper.WriteNode(node, "tX", targetX);
        XMLHelper.WriteNode(node, "tY", targetY);
        XMLHelper.WriteNode(node, "tGSX", targetGameSpaceX);
        XMLHelper.WriteNode(node, "tGSY", targetGameSpaceY);
        XMLHelper.WriteNode(node, "sSOC", safetyStraightOverrideCounter);
        XMLHelper.WriteNode(node, "car", refineryIndex);
        XMLHelper.WriteNode(node, "caq", quell);
        XMLHelper.WriteNode(node, "cd", coolDown);
        // The pad is saved by UID, so landingPadManager must be set when saving.
        XMLHelper.WriteNode(node, "lPM", landingPadManager.unitUID);
        return node;
	}

	public override void ReadXML(XmlNode node) {
		base.ReadXML(node);
        currentState = (State)System.Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
        targetX = XMLHelper.ReadFloatNode(node, "tX");
        targetY = XMLHelper.ReadFloatNode(node, "tY");
        targetGameSpaceX = XMLHelper.ReadIntNode(node, "tGSX");
        targetGameSpaceY = XMLHelper.ReadIntNode(node, "tGSY");
        safetyStraightOverrideCounter = XMLHelper.ReadIntNode(node, "sSOC");
		refineryIndex = XMLHelper.ReadIntNode(node, "car");
        quell = XMLHelper.ReadIntNode(node, "caq");
        coolDown = XMLHelper.ReadIntNode(node, "cd");
		try {
			// If the pad UID cannot be resolved to a landing pad, the unit destroys itself instead
			// of running without one.
			landingPadManager = (CarryAllLandingPadManager) XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "lPM"));
			landingPadManager.carryAll = this.gameObject;
		} catch {
			DestroyUnit(true);
			return;
		}

		// A unit restored as Landed rejoins the grid the same way it does on landing.
		if (currentState == State.Landed) {
			CONNECTABLE = true;
        	HookUp();
        }
	}
}
