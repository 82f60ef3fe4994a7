/*
 * A projectile that moves MOVE_SPEED per tick in a straight line toward (targetX, targetY) and
 * explodes on arrival. The explosion returns it to the pool, then damages the creeper, the
 * digitalis and nearby runners at the impact cell. If aeBlocks is set and that cell is on the AE
 * map, the hit is absorbed instead. Targets, start distance and most damage values are saved to
 * and read from XML.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using System.Xml;

public class ShotManager : AmmoManager
{
	/// <summary>
	/// Distance covered per tick, in world coordinates; it also sets the arrival threshold.
	/// </summary>
	public float MOVE_SPEED;
	[NonSerialized]
	public int DAMAGE_COUNT = 25;
	[NonSerialized]
	public int DAMAGE_MAXDIST = 5;
	/// <summary>
	/// Damage amounts are negative and are passed as they are to the damage routines.
	/// </summary>
	[NonSerialized]
	public int DAMAGE_AMT = -4000000;
	[NonSerialized]
	public int DAMAGE_DIGITALIS_DIST;
	[NonSerialized]
	public int DAMAGE_DIGITALIS_AMT = -200000;
	[NonSerialized]
	public float DAMAGE_RUNNER_AMT;
	
	protected bool aeBlocks = false;
	protected float explosionScale = 1.0f;
	protected string explosionSound = "PulseExplosion";
	protected bool createTrail = false;
	
	[NonSerialized]
	public float targetX;
	[NonSerialized]
	public float targetY;
	
	[NonSerialized]
	public float startingDistance;
	
	/// <summary>
	/// When set, height tracks the fraction of the trip still to go, and the shot lands at z -0.01.
	/// </summary>
	public bool changeAltitude;
	
	public override void Start()
	{
		showHealthBar = false;
		
		base.Start();
	}
	
	public override void GameUpdate()
	{
		float dx = targetX - coordX;
		float dy = targetY - coordY;
		// The heading in degrees comes from atan2, with the vertical offset measured from the
		// transform's local y.
		float dif = targetY - transform.localPosition.y;
		float dist = Mathf.Sqrt((dx * dx) + (dy * dy));
		float rot = (Mathf.Atan2(dif, dx) * 180.0f) / 3.1415927f;
		
		// The shot arrives once less than one step remains and snaps onto the target instead of
		// overshooting; with MOVE_SPEED 2 and 1.5 left, it lands this tick.
		if(dist < MOVE_SPEED)
		{
			if(changeAltitude)
			{
				coords = new Vector3(targetX, targetY, -0.01f);
			}
			else
			{
				coords = new Vector3(targetX, targetY, coordZ);
			}
			
			Kaboom();
		}
		else
		{
			if(changeAltitude)
			{
				// z equals -(dist/startingDistance)*MAX_ALTITUDE: -MAX_ALTITUDE at launch, half
				// that halfway, near 0 at the target. startingDistance must be nonzero.
				coordZ = -dist / startingDistance * MAX_ALTITUDE;
			}
			coords = new Vector3(coordX + ((dx / dist) * MOVE_SPEED), coordY + ((dy / dist) * MOVE_SPEED), coordZ);
		}
		
		rotation = rot;
		
		if(createTrail)
		{
			EffectManager.GetEffect("MoveTrail", new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z), new Vector3(0.5f, 0.5f, 1.0f), 0.05f);
		}
		
		base.GameUpdate();
	}
	
	private void Kaboom()
	{
		if(GameSpace.instance.showExplosions == true)
		{
			EffectManager.GetEffect("ShotExplosion", gameObject.transform.localPosition + new Vector3(0, 0, -1.01f), new Vector3(explosionScale, explosionScale, 1.0f), 0.1f);
		}
		Pool();
		
		// translate to game logic
		int gameLogicX = GameSpace.instance.GetGameSpaceX(coordX);
		int gameLogicY = GameSpace.instance.GetGameSpaceY(coordY);

		// does AE block us?		
		if(aeBlocks == true)
		{
			// did it hit AE zone?
			if((gameLogicX >= 0) && (gameLogicY >= 0) && (gameLogicX < GameSpace.GAMESPACE_WIDTH) && (gameLogicY < GameSpace.GAMESPACE_HEIGHT))
			{
				// The map is indexed only after the bounds check; an impact off the map skips the
				// AE test and still deals damage.
				if(GameSpace.instance.aeMap[gameLogicX + (gameLogicY * GameSpace.GAMESPACE_WIDTH)] > 0)
				{
					AudioController.Play(explosionSound);
					return;		// end here as the AE absords the damage
				}
			}
		}
		
		// Damage The Creeper!
		GameSpace.instance.creeperSimulation.DamageCreeper(gameLogicX, gameLogicY, DAMAGE_COUNT, DAMAGE_MAXDIST, DAMAGE_AMT);
		GameSpace.instance.digitalis.Damage(gameLogicX, gameLogicY, DAMAGE_DIGITALIS_AMT, DAMAGE_DIGITALIS_DIST);
		DamageRunners();
		
		AudioController.Play(explosionSound);
	}
	
	private void DamageRunners()
	{
		List<RunnerManager> hits = null;
		// Runners within one cell on both axes are collected first and damaged in a second pass.
		// This keeps the foreach over GameSpace.instance.runners valid even if Damage removes a
		// runner from that list.
		foreach(RunnerManager rm in GameSpace.instance.runners)
		{
			int diffX = gameSpaceX - rm.gameSpaceX;
			int diffY = gameSpaceY - rm.gameSpaceY;
			if((diffX <= 1) && (diffX >= -1) && (diffY <= 1) && (diffY >= -1))
			{
				if(hits == null)
				{
					hits = new List<RunnerManager>();
				}
				hits.Add(rm);
			}
		}
		if(hits != null)
		{
			foreach(RunnerManager rm in hits)
			{
				rm.Damage(DAMAGE_RUNNER_AMT);
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Shot");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "tX", targetX);
		XMLHelper.WriteNode(node, "tY", targetY);
		XMLHelper.WriteNode(node, "sD", startingDistance);
		XMLHelper.WriteNode(node, "D_C", DAMAGE_COUNT);
		XMLHelper.WriteNode(node, "D_M", DAMAGE_MAXDIST);
		XMLHelper.WriteNode(node, "D_A", DAMAGE_AMT);
		XMLHelper.WriteNode(node, "D_DA", DAMAGE_DIGITALIS_AMT);
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		// The shot's own fields are read before base.ReadXML; DAMAGE_DIGITALIS_DIST and
		// DAMAGE_RUNNER_AMT are not part of the save.
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		startingDistance = XMLHelper.ReadFloatNode(node, "sD");
		DAMAGE_COUNT = XMLHelper.ReadIntNode(node, "D_C");
		DAMAGE_MAXDIST = XMLHelper.ReadIntNode(node, "D_M");
		DAMAGE_AMT = XMLHelper.ReadIntNode(node, "D_A");
		DAMAGE_DIGITALIS_AMT = XMLHelper.ReadIntNode(node, "D_DA");
		
		base.ReadXML(node);
	}
}
