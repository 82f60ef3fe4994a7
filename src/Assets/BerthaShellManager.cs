/*
 * Flies an artillery shell in a straight line on the map toward a fixed target while tracing an
 * arc in depth, then applies area damage where it lands. Each GameUpdate moves the shell
 * MOVE_SPEED toward (targetX, targetY) and leaves a trail. When the shell is within one step of
 * the target, Kaboom plays effects, pools the shell, damages creeper, digitalis and runners, and
 * reports back to the owning bertha. The startingDistance setter also sets MAX_ALTITUDE, so it
 * must be assigned before flight begins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class BerthaShellManager : AmmoManager
{
	private float _startingDistance = 1;
	//x,y target
	[NonSerialized]
	public float targetX;
	[NonSerialized]
	public float targetY;
	
	
	public float MOVE_SPEED;
	
	[NonSerialized]
	public int DAMAGE_COUNT;
	[NonSerialized]
	public int DAMAGE_MAXDIST;
	[NonSerialized]
	public int DAMAGE_AMT;
	
	[NonSerialized]
	public int DAMAGE_DIGITALIS_AMT;
	[NonSerialized]
	public int DAMAGE_DIGITALIS_DIST;
	
	[NonSerialized]
	public int DAMAGE_RUNNER_AMT;
	
	private bool damageMapSet;
	
	public bool changeAltitude = true;
	
	[NonSerialized]
	public BerthaManager bertha;
	
	/// <summary>
	/// Setting this also scales the arc height to 8% of the distance, e.g. a distance of 1000 gives
	/// MAX_ALTITUDE 80.
	/// </summary>
	public float startingDistance 
	{
		get
		{
			return _startingDistance;
		}
		set
		{
			_startingDistance = value;
			MAX_ALTITUDE = _startingDistance * 0.08f;
		}
	}
	
	public override void Start()
	{
		// Cleared before base.Start so that the base setup sees the flag already off.
		showHealthBar = false;  //need to kill the health bar that is defined in unit manager
		base.Start();
	}
	
	public override void GameUpdate()
	{
		float deltaX = targetX - coordX;
		float deltaY = targetY - coordY;
		float deltaZ = targetY - this.transform.localPosition.y;
		
		float distance = Mathf.Sqrt(deltaX*deltaX + deltaY*deltaY);
		
		float rotation = Mathf.Atan2(deltaZ, deltaX) * 180f / Mathf.PI;
		
		// When the remaining distance is shorter than one step, the shell snaps onto the target
		// instead of overshooting, e.g. MOVE_SPEED 2 with 1.5 left.
		if(distance < MOVE_SPEED)
		{
			coords = new Vector3(targetX, targetY, coordZ);
			Kaboom();
		}
		else
		{
			if(changeAltitude)
			{
				// Depth follows a half sine over the flight. It is 0 at the start (distance equals
				// startingDistance) and 0 at impact, and reaches -MAX_ALTITUDE at the midpoint
				// (distance/startingDistance = 0.5).
				coordZ = - Mathf.Sin(distance / startingDistance * Mathf.PI) * MAX_ALTITUDE;
			}
			
			// Steps exactly MOVE_SPEED along the unit vector toward the target. distance is at
			// least MOVE_SPEED here, so the division is never by zero.
			coords = new Vector3(coordX + deltaX/distance * MOVE_SPEED, coordY + deltaY/distance * MOVE_SPEED, coordZ );
			
			CreateTrail();
		}
		
		this.transform.eulerAngles = new Vector3(0, 0,  rotation);
			

		
		base.GameUpdate();
	}
	
	private void CreateTrail()
	{
		// A trail puff is spawned only on even update counts, so one appears every second update,
		// placed 0.01 further along z than the shell.
		if(updateCount % 2 == 0)
		{
			Vector3 trailCoords = this.transform.localPosition; 
			trailCoords.z += 0.01f;
			EffectManager.GetEffect("ShortTrail", trailCoords, new Vector3(1, 1, 1), 0.003003003f);
		}
	}
	
	private void Kaboom()
	{
		if(GameSpace.instance.showExplosions)
		{
			EffectManager eff = EffectManager.GetEffect("BerthaShellExplosion", this.gameObject.transform.localPosition, new Vector3(1.7f, 1.7f, 1), 0.033333335f);
			EffectManager effSmoke = EffectManager.GetEffect("BerthaShellExplosion", this.gameObject.transform.localPosition, new Vector3(1.7f, 1.7f, 1), 0.02f);
			EffectManager effKaboom = EffectManager.GetEffect("ShotExplosion", this.gameObject.transform.localPosition, new Vector3(4,4,1), 0.033333335f );
			eff.GetComponent<PackedSprite>().SetColor( new Color(255, 255, 100) );
			effSmoke.GetComponent<PackedSprite>().SetColor( new Color(255, 150, 50) );
		}
		
		Pool();
		
		// Damage is centred on the grid cell converted from the shell's current coordinates, which
		// were snapped onto the target just before Kaboom was called.
		GameSpace.instance.creeperSimulation.DamageCreeper(GameSpace.instance.GetGameSpaceX(coordX), GameSpace.instance.GetGameSpaceY(coordY), DAMAGE_COUNT, 
			DAMAGE_MAXDIST, DAMAGE_AMT, false);
		
		GameSpace.instance.digitalis.Damage(GameSpace.instance.GetGameSpaceX(coordX), GameSpace.instance.GetGameSpaceY(coordY), DAMAGE_DIGITALIS_AMT, DAMAGE_DIGITALIS_DIST);
		
		DamageRunners();
		
		AudioController.Play("berthaShellHit");
		
		// The shell only reports back if its launcher still exists and is not destroyed.
		if(bertha != null && !bertha.destroyed)
		{
			bertha.ShellExploded(this);
		}
	}
	
	private void DamageRunners()
	{
		List<RunnerManager> damageRunners = null;
		// Runners are collected in a first pass and damaged in a second, which keeps the Damage
		// calls outside the enumeration of GameSpace.instance.runners.
		foreach(RunnerManager runner in GameSpace.instance.runners)
        {
            int deltaX = gameSpaceX - runner.gameSpaceX;
            int deltaY = gameSpaceY - runner.gameSpaceY;
            int distSq = deltaX * deltaX + deltaY * deltaY;

            // This is an inclusive circle test on squared grid distance. With DAMAGE_MAXDIST 3, a
            // runner 2 cells over and 2 cells up has distSq 8 ≤ 9 and is hit.
            if (distSq <= DAMAGE_MAXDIST * DAMAGE_MAXDIST)
            {
                if (damageRunners == null)
                {
                    damageRunners = new List<RunnerManager>();
                }
                damageRunners.Add(runner);
            }
        }
		
		if (damageRunners != null)
        {
            foreach (RunnerManager runner in damageRunners)
            {
                runner.Damage(DAMAGE_RUNNER_AMT);
            }
        }
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "BerthaShell");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode shellNode = base.WriteXML(doc);

        // The short tags written here must match the tags that ReadXML reads.
        XMLHelper.WriteNode(shellNode, "tX", targetX);
        XMLHelper.WriteNode(shellNode, "tY", targetY);
        XMLHelper.WriteNode(shellNode, "sD", startingDistance);

        XMLHelper.WriteNode(shellNode, "D_C", DAMAGE_COUNT);
        XMLHelper.WriteNode(shellNode, "D_M", DAMAGE_MAXDIST);
        XMLHelper.WriteNode(shellNode, "D_A", DAMAGE_AMT);

        return shellNode;
    }


    public override void ReadXML(XmlNode node)
    {
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		// This assigns through the property, so MAX_ALTITUDE is recomputed on load.
		startingDistance = XMLHelper.ReadFloatNode(node, "sD");

        DAMAGE_COUNT = XMLHelper.ReadIntNode(node, "D_C");
        DAMAGE_MAXDIST = XMLHelper.ReadIntNode(node, "D_M");
        DAMAGE_AMT = XMLHelper.ReadIntNode(node, "D_A");

        base.ReadXML(node);
    }
	
}
