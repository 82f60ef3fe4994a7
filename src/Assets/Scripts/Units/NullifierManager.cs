/*
 * A nullifier unit charges with ammo, then fires beams at nearby enemy structures and detonates
 * itself. GameUpdate runs the ARMING, FIRING and DONE states. It uses GetNullifierTargets and
 * InRange to find targets, and UpdateBeams keeps one beam object per target in the beams
 * dictionary. HandleSound runs from the per-frame Update and follows the same state and ammo to
 * drive the arming and firing audio. WriteXML and ReadXML save and restore the state and timer so
 * a loaded game can resume mid-fire.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class NullifierManager : UnitManager {

    public const int BASE_RANGE = 10; // measured in squares

    public const float PZ_RANGE_MOD = 2.0f;

	/// <summary>
	/// The numeric values are written to XML as "s", so reordering these members changes how saved
	/// games load (ARMING=0, FIRING=1, DONE=2).
	/// </summary>
	private enum WeaponState { ARMING, FIRING, DONE };
    private WeaponState currentWeaponState;
	private int fireTimer;
	/// <summary>
	/// Ticks of beam time before detonation; it is also the divisor for the per-tick ammo drain
	/// while firing.
	/// </summary>
	public int FIRE_TIME = 60;
	
	/// <summary>
	/// Keyed by target unit so each target gets at most one beam; entries are added and pruned in
	/// UpdateBeams.
	/// </summary>
	private Dictionary<UnitManager, NullifierBeam> beams = new Dictionary<UnitManager, NullifierBeam>();
    
    private AudioObject armingSound;
    private AudioObject firingSound;

    [System.NonSerialized]
    public bool detonating = false;

    /// <summary>
    /// Effective range in squares: 10 normally, or (int)(10*2.0) = 20 when over a power zone.
    /// </summary>
    private int RANGE {
        get {
            if (OverPowerZone()) {
                return (int)(BASE_RANGE*PZ_RANGE_MOD);
            }
            else {
                return BASE_RANGE;
            }
        }
    }
	
	// Use this for initialization
	override public void Awake () {
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_NULLIFIER, 0);
		AMMO_REQUEST_THRESHOLD = 0;
		base.Awake();
	}
	
	// Update is called once per frame
	override public void Update () {
		base.Update();
        HandleSound();
	}
	
	override public void BuildComplete() {
		base.BuildComplete();
	}
	
	override public void DestroyUnit(bool explosionEffect, float scale, bool manual) {
        if (armingSound != null) {
            armingSound.Stop();
            armingSound = null;
        }
        if (firingSound != null) {
            firingSound.Stop();
            firingSound = null;
        }
		foreach (NullifierBeam b in beams.Values) {
			Destroy(b.gameObject);
		}
		base.DestroyUnit(explosionEffect, scale, manual);
	}

    /// <summary>
    /// Scans each enemy structure list in GameSpace and collects those within range. Returns null
    /// rather than an empty list when nothing qualifies, so every caller must null-check.
    /// </summary>
    public static List<UnitManager> GetNullifierTargets(int gsx, int gsy, int range) {
        List<UnitManager> units = null;
        foreach (EmitterManager em in GameSpace.instance.emitters) {
            if (InRange(em, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(em);
            }
        }
        foreach (EmitterManager em in GameSpace.instance.antiEmitters) {
            if (InRange(em, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(em);
            }
        }
        foreach (SporeTowerManager tower in GameSpace.instance.sporeTowers) {
            if (InRange(tower, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(tower);
            }
        }
        foreach (AETowerManager tower in GameSpace.instance.aeTowers) {
            if (InRange(tower, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(tower);
            }
        }
        foreach (RunnerNestManager nest in GameSpace.instance.runnerNests) {
            if (InRange(nest, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(nest);
            }
        }
        // CRPL towers count only when their nullifierDamages flag is set.
        foreach (CRPLTowerManager tower in GameSpace.instance.crplTowers) {
            if (tower.nullifierDamages && InRange(tower, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(tower);
            }
        }
        foreach (InhibitorManager inhibitor in GameSpace.instance.inhibitors) {
            if (InRange(inhibitor, gsx, gsy, range)) {
                if (units == null) units = new List<UnitManager>();
                units.Add(inhibitor);
            }
        }
        return units;
    }

    public List<UnitManager> GetNullifierTargets() {
        return GetNullifierTargets(gameSpaceX, gameSpaceY, RANGE);
    }
	
	override public void GameUpdate() {
		base.GameUpdate();
		
		if (isBuilding) return;
		if (destroyed) return;
		
		// Spin speed scales with how full the ammo is, up to 20 degrees per tick at full.
		float rot = (ammo/MAX_AMMO)*20.0f;
		transform.Rotate(0.0f, 0.0f, rot);
		
		if (ammoBar != null) {
			// The bars are children of the spinning body, so their rotation and position are reset
			// every tick to keep them upright and in place.
			ammoBar.transform.rotation = Quaternion.identity;
			ammoBar.transform.position = new Vector3(
				transform.position.x+ammoBarX, transform.position.y+ammoBarY, 
				transform.position.z-1.05f);
		}
		if (healthBar != null) {
			healthBar.transform.rotation = Quaternion.identity;
			healthBar.transform.position = new Vector3(
				transform.position.x+healthBarX, transform.position.y+healthBarY, 
				transform.position.z-1.05f);
		}
	
		// The two state checks are separate ifs, not else-if, so the tick that enters FIRING also
		// runs the FIRING branch and creates beams at once.
		if (currentWeaponState == WeaponState.ARMING) {
			PACKET_REQUEST_RATE = 7;
			if (ammo >= MAX_AMMO && enabled && armed) {
				currentWeaponState = WeaponState.FIRING;
				fireTimer = FIRE_TIME;
				// Packet requests stop once charged; they resume only if the targets disappear and
				// the unit falls back to ARMING.
				REQUEST_PACKETS = false;
			}
		}
		if (currentWeaponState == WeaponState.FIRING) {
			if (fireTimer <= 0) {
                List<UnitManager> targets = GetNullifierTargets();
				if (targets != null) {
					foreach (UnitManager em in targets) {
						if (!em.destroyed) {
                            // A nonzero nullifierDamageAmt means partial damage; zero means the
                            // target is destroyed outright with a 2.0-scale explosion.
                            if (em.nullifierDamageAmt != 0) {
                                em.Damage(em.nullifierDamageAmt);
                            }
                            else {
							    em.DestroyUnit(true, 2.0f, false);
                            }
						}
					}
				}
				currentWeaponState = WeaponState.DONE;
                detonating = true;
                // The nullifier consumes itself after firing; the detonating flag is set first so
                // it can be read during the teardown.
                DestroyUnit(false);
			} else {
				fireTimer--;
				UpdateBeams();
				// With no beams, nothing is in range, so the unit returns to ARMING and keeps its
				// remaining ammo instead of detonating on nothing.
				if (beams == null || beams.Count == 0) {
					currentWeaponState = WeaponState.ARMING;
					REQUEST_PACKETS = true;
				} else {
					// Draining MAX_AMMO/FIRE_TIME per tick empties a full charge over roughly
					// FIRE_TIME ticks.
					ammo -= MAX_AMMO/FIRE_TIME;
				}
			}
		}
	}

    private void HandleSound() {
        // This runs per frame, not per game tick, so all sounds are stopped while the game is
        // paused or on the first update.
        if (!GameSpace.instance.paused && !GameSpace.instance.firstUpdate) {
            if (currentWeaponState == WeaponState.ARMING && ammo >= 1) {
                if (armingSound == null && ammo < MAX_AMMO) {
                    armingSound = AudioController.Play("nullifierArming");
                }
                else if (armingSound != null && ammo >= MAX_AMMO) {
                    armingSound.Stop();
                    armingSound = null;
                }
                //ramp up sound pitch
                if (armingSound != null) {
                    // Pitch rises from 1.0 at empty to 4.0 at full ammo.
                    armingSound.audio.pitch = 1.0f+((ammo/MAX_AMMO)*3.0f);
                }
            }
            else if (currentWeaponState == WeaponState.FIRING) {
                if (armingSound != null) {
                    armingSound.Stop();
                    armingSound = null;
                }
                if (firingSound == null) {
                    firingSound = AudioController.Play("nullifierFiring");
                }
            }
            // This catches any exit from FIRING, for example back to ARMING, and stops the firing
            // loop.
            if (currentWeaponState != WeaponState.FIRING && firingSound != null) {
                firingSound.Stop();
                firingSound = null;
            }
        }
        else {
            if (armingSound != null) {
                armingSound.Stop();
                armingSound = null;
            }
            if (firingSound != null) {
                firingSound.Stop();
                firingSound = null;
            }
        }
    }

    private static bool InRange(UnitManager em, int gsx, int gsy, int range) {
        int dx = em.gameSpaceX-gsx;
        int dy = em.gameSpaceY-gsy;
        int distanceSq = (dx*dx)+(dy*dy);
        // Strict squared-distance test: at range 10, a unit at dx=6, dy=8 gives 36+64=100, which
        // is not below 100, so it is out of range.
        return (distanceSq < (range*range));
    }

    private bool InRange(UnitManager em) {
        return InRange(em, gameSpaceX, gameSpaceY, RANGE);
    }

	private void UpdateBeams() {
        List<UnitManager> targets = GetNullifierTargets();
        if (targets != null) {
            foreach (UnitManager em in targets) {
                // Every tick, new targets get a freshly instantiated beam and existing ones are
                // re-aimed so the beam follows a moving target.
                if (em != null && !em.destroyed && InRange(em)) {
                    if (!(beams.ContainsKey(em))) {
                        GameObject beamObj = (GameObject)Instantiate(Resources.Load("NullifierBeam"), new Vector3(0, 0, 0), Quaternion.identity);
                        NullifierBeam beam = beamObj.GetComponent<NullifierBeam>();
                        beam.enemy = em;
                        beams.Add(em, beam);
                        beam.transform.localPosition = this.transform.localPosition;
                        beam.SetTarget(this.transform.localPosition, em.transform.localPosition, 8.0f, 5.0f);
                    }
                    else {
                        NullifierBeam beam = null;
                        beams.TryGetValue(em, out beam);
                        if (beam != null) {
                            beam.SetTarget(this.transform.localPosition, em.transform.localPosition, 8.0f, 5.0f);
                        }
                    }
                }
            }
        }
		
		//check for ones that are too far away or are destroyed
		List<UnitManager> toRemove = null;
		// Removals are collected first and applied after the loop, because the dictionary cannot
		// be modified while its keys are being enumerated.
		foreach (UnitManager em in beams.Keys) {
			if (em.destroyed || !InRange(em)) {
				if (toRemove == null) toRemove = new List<UnitManager>();
                try {
                    GameObject gameObj = beams[em].gameObject;
                    // The key is recorded before Destroy so the entry is still removed even if
                    // Destroy throws.
                    toRemove.Add(em); //adding to list first in case destroy causes exception
                    Destroy(gameObj);
                }
                catch (System.Exception) { /* ignore errors */ }
			}
		}
		if (toRemove != null) {
			foreach (UnitManager em in toRemove) {
				beams.Remove(em);
			}
		}
	}

    public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "Nullifier");
    }

    public override XmlNode WriteXML(XmlNode doc) {
        XmlNode node = base.WriteXML(doc);

        XMLHelper.WriteNode(node, "s", (int)currentWeaponState);
        XMLHelper.WriteNode(node, "fT", fireTimer);

        return node;
    }

    public override void ReadXML(XmlNode node) {
        // The state and timer are read before base.ReadXML, using the same "s" and "fT" names that
        // WriteXML writes.
        currentWeaponState = (WeaponState)System.Enum.ToObject(typeof(WeaponState),XMLHelper.ReadIntNode(node,"s"));
        fireTimer = XMLHelper.ReadIntNode(node, "fT");

        base.ReadXML(node);
    }
}
