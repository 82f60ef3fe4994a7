/*
 * Pooled mortar shell that flies in a straight line at MOVE_SPEED toward a target set by the
 * firing barrel. It rises and falls along a sine arc whose peak scales with the launch distance.
 * In flight it reserves its damage in the creeper simulation's damage map. On arrival it releases
 * the reservation, returns itself to the pool, and damages creeper, nearby runners and digitalis.
 * Target, launch distance and damage values round-trip through XML, and loading re-registers the
 * reservation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class MortarShellManager:AmmoManager {
	[System.NonSerialized]
	public int DAMAGE_COUNT;
	[System.NonSerialized]
	public int DAMAGE_MAXDIST;
	[System.NonSerialized]
	public int DAMAGE_AMT;

	[System.NonSerialized]
	public int DAMAGE_DIGITALIS_AMT;

	[System.NonSerialized]
	public int DAMAGE_RUNNER_AMT;

	public float MOVE_SPEED=2;
	[System.NonSerialized]
	public float targetX;
	[System.NonSerialized]
	public float targetY;
	private float _startingDistance=1;
	public float startingDistance { get { return _startingDistance; }
		set { _startingDistance=value;
			// Example: a 40-unit shot peaks at altitude 20 and casts its shadow up to 8 units
			// away.
			MAX_ALTITUDE=_startingDistance*0.5f;
			SHADOW_DIST=_startingDistance/5f;
		}
	}
	public bool changeAltitude=true;

	public override void Start () {
		showHealthBar=false;
		base.Start();
	}

	private bool damageMapSet=false;
	public void SetDamageMap(bool apply) {
		if(apply) {
			// Removes any earlier reservation first, so repeated calls never stack reservations on
			// the damage map.
			if(damageMapSet) {
				SetDamageMap(false);
			}
			GameSpace.instance.creeperSimulation.ApplyDamageMap(GameSpace.instance.GetGameSpaceX(targetX),GameSpace.instance.GetGameSpaceY(targetY),DAMAGE_MAXDIST,DAMAGE_AMT,false);
			damageMapSet=true;
		}
		else {
			if(damageMapSet) {
				// Undoes the reservation by applying the negated amount at the same target cell.
				GameSpace.instance.creeperSimulation.ApplyDamageMap(GameSpace.instance.GetGameSpaceX(targetX),GameSpace.instance.GetGameSpaceY(targetY),DAMAGE_MAXDIST,-DAMAGE_AMT,false);
				damageMapSet=false;
			}
		}
	}

	public override void GameUpdate () {
		float difX=targetX-coordX;
		float difY=targetY-coordY;
		float distance=Mathf.Sqrt(difX*difX+difY*difY);

		// Within one step of the target, the shell snaps onto it and explodes instead of
		// overshooting.
		if(distance<MOVE_SPEED) {
			coords=new Vector3(targetX,targetY,coordZ);
			Kaboom();
		} else {
			if(changeAltitude) {
				// distance/startingDistance falls from 1 at launch to 0 at the target, so the sine
				// peaks midway. Halfway there the shell sits at -MAX_ALTITUDE, its highest point,
				// and it is near 0 at both ends.
				coordZ=(-Mathf.Sin((distance/(float)startingDistance)*3.14159f)*MAX_ALTITUDE);
			}
			// Steps MOVE_SPEED along the unit vector to the target. coordZ is already set, so this
			// assignment moves the shell without recomputing the shadow.
			coords=new Vector3(coordX+((difX/distance)*MOVE_SPEED),coordY+((difY/distance)*MOVE_SPEED),coordZ);
			CreateTrail();
		}
		CheckShadowVisibility();
		rotation-=30;
		base.GameUpdate();
	}

	private void CreateTrail() {
		if(updateCount%2==0) {
			Vector3 effectPos=transform.localPosition;
			effectPos.z+=0.01f;
			EffectManager.GetEffect("ShortTrail",effectPos,new Vector3(1f,1,1f),0.005f);
		}
	}
	private void Kaboom() {
		if(GameSpace.instance.showExplosions) {
			EffectManager.GetEffect("MortarShellExplosion",this.gameObject.transform.localPosition,new Vector3(1f,1,1f),3.0f/60.0f);
		}
		// Releases the reservation before the real damage is applied, so the same damage is not
		// counted twice in the map.
		SetDamageMap(false);
		Pool();
		GameSpace.instance.creeperSimulation.DamageCreeper(GameSpace.instance.GetGameSpaceX(coordX),GameSpace.instance.GetGameSpaceY(coordY),DAMAGE_COUNT,DAMAGE_MAXDIST,DAMAGE_AMT,false);
		DamageRunners();
		GameSpace.instance.digitalis.Damage(GameSpace.instance.GetGameSpaceX(coordX),GameSpace.instance.GetGameSpaceY(coordY),DAMAGE_DIGITALIS_AMT,3);
		AudioController.Play("MortarExplosion");
	}

	private void DamageRunners() {
		if(GameSpace.instance.runners.Count==0) {
			return;
		}
		List<RunnerManager> deleteRunners=null;
		foreach(RunnerManager runner in GameSpace.instance.runners) {
			int difX=gameSpaceX - runner.gameSpaceX;
			int difY=gameSpaceY - runner.gameSpaceY;
			int distance=(difX*difX) + (difY*difY);
			// A squared distance of 9 means runners within 3 cells of the impact.
			if(distance<=9) {
				if(deleteRunners==null) {
					deleteRunners=new List<RunnerManager>();
				}
				deleteRunners.Add(runner);
			}
		}
		if(deleteRunners!=null) { 
			// Damage is applied only after the scan, so the foreach over
			// GameSpace.instance.runners finishes before any runner is damaged.
			foreach(RunnerManager runner in deleteRunners) {
				runner.Damage(DAMAGE_RUNNER_AMT);
			}
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc) {
		return XMLHelper.WriteNode(doc,"MortarShell");
	}

	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node=base.WriteXML(doc);
		XMLHelper.WriteNode(node,"tX",targetX);
		XMLHelper.WriteNode(node,"tY",targetY);
		XMLHelper.WriteNode(node,"sD",startingDistance);
		XMLHelper.WriteNode(node,"D_C",DAMAGE_COUNT);
		XMLHelper.WriteNode(node,"D_M",DAMAGE_MAXDIST);
		XMLHelper.WriteNode(node,"D_A",DAMAGE_AMT);
		XMLHelper.WriteNode(node,"D_DA",DAMAGE_DIGITALIS_AMT);
		return node;
	}

	public override void ReadXML(XmlNode node) {
		targetX=XMLHelper.ReadFloatNode(node,"tX");
		targetY=XMLHelper.ReadFloatNode(node,"tY");
		// Goes through the property, so MAX_ALTITUDE and SHADOW_DIST are recomputed for the loaded
		// shell.
		startingDistance=XMLHelper.ReadFloatNode(node,"sD");
		DAMAGE_COUNT=XMLHelper.ReadIntNode(node,"D_C");
		DAMAGE_MAXDIST=XMLHelper.ReadIntNode(node,"D_M");
		DAMAGE_AMT=XMLHelper.ReadIntNode(node,"D_A");
		DAMAGE_DIGITALIS_AMT=XMLHelper.ReadIntNode(node,"D_DA");
		// Reserves damage again at the restored target, once the target and damage fields have
		// been read.
		SetDamageMap(true);
		base.ReadXML(node);
	}
}
