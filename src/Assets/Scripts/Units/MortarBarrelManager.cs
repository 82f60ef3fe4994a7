/*
 * Barrel of a mortar unit, registered with its parent UnitManager. On each GameUpdate, if the
 * cooldown is over and enough ammo is stored, it picks the highest-value creeper or digitalis cell
 * in range and launches a pooled mortar shell at it. Range, ammo cost and cooldown all improve
 * while the unit is over a power zone, and scale with tech counts. The barrel pair plays a recoil
 * animation after each shot. The update counter and cooldown round-trip through XML.
 */
using System.Xml;
using UnityEngine;

public class MortarBarrelManager : MonoBehaviour,IManager {
	private int DAMAGE_COUNT=9999;
	private int DAMAGE_MAXDIST=4;
	private int DAMAGE_AMT=-3500000;
	private int DAMAGE_DIGITALIS_AMT=-520000;
	private int DAMAGE_RUNNER_AMT=6;

	public bool AIR_ENABLED=false;

	private float targetX=0;
	private float targetY=0;

	public FIRE_MODE fireMode=FIRE_MODE.BOTH;

	[System.NonSerialized]
	public bool unitEnabled=false;

	private int updateCount=0;
	private int coolDown;
	private float PZ_FIRE_COST_MOD=(1.0f/3.0f);
	/// <summary>
	/// A shot costs 3 ammo normally and 1 over a power zone.
	/// </summary>
	private float FIRE_COST { get { if(um==null || !um.OverPowerZone()) { return 3.0f; } return 3.0f*PZ_FIRE_COST_MOD; } }
	public const float PZ_RANGE_MOD=2.0f;
	/// <summary>
	/// Example: techFireRangeCount 1 gives 15 cells, doubled to 30 over a power zone.
	/// </summary>
	public static int BASE_RANGE { get { return 13+(UnitSettings.techFireRangeCount*2); } }
	private int RANGE { get { if(um==null || !um.OverPowerZone()) { return BASE_RANGE; } return (int)((float)BASE_RANGE*PZ_RANGE_MOD); } }
	private float PZ_COOL_DOWN_MOD=(1.0f/3.0f);
	/// <summary>
	/// Example: techFireRateCount 2 gives 70 updates, or (int)(70/3)=23 over a power zone.
	/// </summary>
	private int COOL_DOWN { get { if(um==null || !um.OverPowerZone()) { return 90 - (10 * UnitSettings.techFireRateCount); } return (int)((90-(10*UnitSettings.techFireRateCount))*PZ_COOL_DOWN_MOD); } }

	private UnitManager um;

	private Transform transformBarrel2;

	void Awake() {
		// The second barrel is a sibling under the unit's parent object, not a child of this
		// barrel.
		transformBarrel2=transform.parent.Find("MortarBarrel2");
	}

	// Use this for initialization
	void Start() {
		um=(UnitManager)transform.parent.gameObject.GetComponent(typeof(UnitManager));
		um.managers.Add(this);
	}
	
	public void Reset() {
	}

	public void GameUpdate() {
		updateCount++;
		if(AIR_ENABLED) {
			unitEnabled=true;
		} 
		else {
			// Unless AIR_ENABLED is set, the barrel fires only while the unit is on the ground
			// (coordZ 0).
			if(um.coordZ==0) {
				unitEnabled=true;
			}
			else {
				unitEnabled=false;
			}
		}

		// Recoil recovery: Fire shrinks this barrel to 0.7 and grows the second barrel to 1.4.
		// Steps of 0.008 per update bring them back to 1.0 in about 38 and 50 updates.
		if(transform.localScale.x<1) {
			float scale=transform.localScale.x+0.008f;
			if(scale>1.0f) {
				scale=1.0f;
			}
			transform.localScale=new Vector3(scale,scale,1.0f);
		}
		if(transformBarrel2.localScale.x>1) {
			float scale=transformBarrel2.localScale.x-0.008f;
			if(scale<1.0f) {
				scale=1.0f;
			}
			transformBarrel2.localScale=new Vector3(scale,scale,1.0f);
		}

		if(um.enabled && um.armed && unitEnabled) {
			//ammo management
			if(coolDown<=0 && um.ammo>=FIRE_COST) {
				Vector2 target=FindDeepestCreeper(GameSpace.instance.GetGameSpaceX(um.coordX),GameSpace.instance.GetGameSpaceY(um.coordY));
				if(target.x>-1) {
					Fire(GameSpace.instance.GetWorldX((int)target.x),GameSpace.instance.GetWorldY((int)target.y));
					// The cooldown is set whenever a target is found, even if the pool had no
					// shell to give.
					coolDown=COOL_DOWN;
				}

			}
		}
		// Counts down on every update, including while the unit is disabled or unarmed.
		if(coolDown>0) {
			coolDown--;
		}
	}

	private void Fire(float targetX,float targetY) {
		MortarShellManager shell = (MortarShellManager)AmmoManager.GetAmmo("MortarShell");
		if(shell!=null) {
			um.ammo-=FIRE_COST;

			// The shell starts at the unit's position, nudged slightly in z.
			shell.coords=um.coords+new Vector3(0,0,.01f);
			shell.targetX=targetX;
			shell.targetY=targetY;
			float difX=targetX-um.coordX;
			float difY=targetY-um.coordY;
			float distance=Mathf.Sqrt((difX*difX)+(difY*difY));
			// Guards against a zero starting distance, which the shell divides by to shape its
			// arc.
			if(distance==0) {
				distance=1;
			}
			shell.startingDistance=distance;
			shell.DAMAGE_AMT=DAMAGE_AMT;
			shell.DAMAGE_DIGITALIS_AMT=DAMAGE_DIGITALIS_AMT;
			shell.DAMAGE_COUNT=DAMAGE_COUNT;
			shell.DAMAGE_MAXDIST=DAMAGE_MAXDIST;
			shell.DAMAGE_RUNNER_AMT=DAMAGE_RUNNER_AMT;
			transform.localScale=new Vector3(0.7f,0.7f,1.0f);
			transformBarrel2.localScale=new Vector3(1.4f,1.4f,1.0f);

			// Reserves this shell's damage on the target area in the simulation's damage map.
			// FindDeepestCreeper adds that map to creeper depth, so other mortars see the cell as
			// already weakened.
			shell.SetDamageMap(true);

			EffectManager.GetEffect("SmokeRingEffect",transform.parent.localPosition+new Vector3(0,0,-0.02f),new Vector3(0.65f,0.65f,1.0f),0.75f/56.0f);

			AudioController.Play("MortarFire");
		}
		else {
			Debug.Log("MortarShell not Created");
		}
	}


	private Vector2 FindDeepestCreeper(int gameSpaceX,int gameSpaceY) { return FindDeepestCreeper(gameSpaceX,gameSpaceY,true); }
	private Vector2 FindDeepestCreeper(int gameSpaceX,int gameSpaceY,bool ignoreElevation) {
		int RANGE=this.RANGE;
		int x,y;
		int nearestX=-1;
		int nearestY=-1;
		int nearestDistance=int.MaxValue;
		int MAX_RANGE=RANGE*RANGE;
		double highestCreeper=0;
		int GAMESPACE_WIDTH=GameSpace.GAMESPACE_WIDTH;
		int GAMESPACE_HEIGHT=GameSpace.GAMESPACE_HEIGHT;
		int[] digitalisData=GameSpace.instance.digitalis.digitalisData;
		int[] data=GameSpace.instance.creeperSimulation.data;

		for(y=gameSpaceY-RANGE;y<=gameSpaceY+RANGE;y++) {
			if(y<0 || y>=GAMESPACE_HEIGHT) {
				continue;
			}
			for(x=gameSpaceX-RANGE;x<=gameSpaceX+RANGE;x++) {
				if(x<0 || x>=GAMESPACE_WIDTH) {
					continue;
				}
				int distance=(x-gameSpaceX)*(x-gameSpaceX)+(y-gameSpaceY)*(y-gameSpaceY);
				if(distance>MAX_RANGE) {
					continue;
				}
				// Adding damageMap subtracts damage already committed by shells still in flight.
				double creeper=data[x+(y*GAMESPACE_WIDTH)]+GameSpace.instance.creeperSimulation.damageMap[x+(y*GAMESPACE_WIDTH)];
				int digi=digitalisData[x+(y*GAMESPACE_WIDTH)];
				if(this.fireMode==FIRE_MODE.CREEPER) {
					digi=0;
				}
				else if(this.fireMode==FIRE_MODE.DIGITALIS) {
					creeper=0.0;
				}
				// Thin digitalis ranks above thick, but only where creeper is below 100000. Under
				// 500000 it scores 300000, under 1000000 it scores 200000, and otherwise 100000.
				if(digi>0 && creeper<100000.0) {
					if(digi<500000) {
						creeper=300000.0;
					}
					else if(digi<1000000) {
						creeper=200000.0;
					}
					else {
						creeper=100000.0;
					}
				}
				// The highest value wins. Among equal values the nearer cell wins, and an equally
				// near cell scanned later replaces the earlier one.
				if(creeper>0.0 && creeper>=highestCreeper) {
					if(creeper==highestCreeper && distance>nearestDistance) {
						continue;
					}
					highestCreeper=creeper;
					nearestDistance=distance;
					nearestX=x;
					nearestY=y;
				}
			}
		}
		if(nearestX>-1) {
			return new Vector2(nearestX,nearestY);
		}
		return new Vector2(-1,-1);
	}

	/// <summary>
	/// Only the update counter and the cooldown are saved.
	/// </summary>
	public virtual XmlNode WriteXML(XmlNode doc) {
		XmlElement node=XMLHelper.WriteNode(doc,"MortarBarrelManager");
		XMLHelper.WriteNode(node,"uc",updateCount);
		XMLHelper.WriteNode(node,"cd",coolDown);
		return node;
	}

	public virtual void ReadXML(XmlNode node) {
		updateCount=XMLHelper.ReadIntNode(node,"uc");
		coolDown=XMLHelper.ReadIntNode(node,"cd");
	}
		
	public enum FIRE_MODE { BOTH,CREEPER,DIGITALIS };
}
