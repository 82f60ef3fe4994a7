/*
 * A shield generator that, while landed, built, enabled, armed and holding ammo, pushes a radial
 * field into the creeper simulation's four field arrays and spends ammo each tick. DeployField is
 * where the field changes. Deploying adds an outward vector to each cell inside RANGE; retracting
 * subtracts the same vector. GameUpdate decides when to switch, animates the bubble, ring and
 * antenna, and after a retract waits SUPPRESS_TIME ticks before deploying again. HitShield flashes
 * the bubble, and the flash fades over 50 ticks.
 */
using UnityEngine;
using System;
using System.Xml;

public class ShieldGeneratorManager : MoveManager
{
	[NonSerialized]
	public float BUBBLE_COST = 0.05f;
	[NonSerialized]
	public int SUPPRESS_TIME = 30;
	
	public const int BASE_RANGE = 10;
	public const float PZ_RANGE_MOD = 2.0f;
	private float colorShift = 1.0f;
	private float PZ_STRENGTH_MOD = 2.0f;
	
	private Transform antennaTransform;
	private Transform shieldBubble;
	private Transform shieldBubbleRing;
	private int suppressCount = 0;
	
	private bool _deployed = false;
	
	/// <summary>
	/// Over a power zone the range doubles, from 10 to 20 cells.
	/// </summary>
	public int RANGE
	{
		get
		{
			if(OverPowerZone() == false)
			{
				return BASE_RANGE;
			}
			else
			{
				return (int)(((float)BASE_RANGE) * PZ_RANGE_MOD);
			}
		}
	}
	
	/// <summary>
	/// Field strength is 30000 per cell, or 60000 over a power zone.
	/// </summary>
	public int STRENGTH
	{
		get
		{
			if(OverPowerZone() == false)
			{
				return 30000;
			}
			else
			{
				return (int)(30000 * PZ_STRENGTH_MOD);
			}
		}
	}
	
	public bool deployed
	{
		get
		{
			return _deployed;
		}
		set
		{
			_deployed = value;
		}
	}
	
	public override void Awake()
	{
		// Cost, registration and heal rate are set before base.Awake runs.
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_SHIELD);
		GameSpace.instance.shieldGenerators.Add(this);
		HEAL_RATE = 0.0005f;
		
		base.Awake();
		
		shieldBubble = transform.Find("ShieldBubble");
		shieldBubble.renderer.enabled = false;
		
		shieldBubbleRing = transform.Find("ShieldBubbleRing");
		shieldBubbleRing.renderer.enabled = false;
		shieldBubbleRing.localScale = new Vector3(0.1f, 0.1f, 1.0f);
		
		antennaTransform = transform.Find("Antenna");
	}
	
	public override void BuildComplete()
	{
		// Sprites are sized at 8 units per cell across the diameter, so RANGE 10 gives 160.
		shieldBubble.GetComponent<PackedSprite>().SetSize(RANGE * 2 * 8, RANGE * 2 * 8);
		shieldBubbleRing.GetComponent<PackedSprite>().SetSize(RANGE * 2 * 8, RANGE * 2 * 8);
		
		base.BuildComplete();
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		DeployField(false);
		GameSpace.instance.shieldGenerators.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}
	
	public void HitShield()
	{
		colorShift = 0.0f;
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		// HitShield sets this to 0, tinting the bubble red; it climbs by 1/50 per tick back to
		// white in 50 ticks.
		if(colorShift < 1.0f)
		{
			colorShift += (1.0f / 50.0f);
		}
		
		if((currentState == State.Landed) && (deployed == false) && (ammo > 0) && (!destroyed) && !isBuilding && (suppressCount == 0) && enabled && armed)
		{
			// suppressCount must have run down to zero, so a retracted shield does not redeploy at
			// once.
			DeployField(true);
		}
		else if(((currentState != State.Landed) || (ammo == 0) || !enabled || !armed) && (deployed == true))
		{
			// Retract when the unit leaves the landed state, runs out of ammo, or is disabled or
			// disarmed.
			DeployField(false);
		}
		
		if(deployed == true)
		{
			antennaTransform.Rotate(0, 0, 3);
			
			// Ammo drains by BUBBLE_COST each tick, so at 0.05 one unit lasts 20 ticks. A
			// remainder below one cost snaps to 0, which makes the ammo check retract the field
			// next tick.
			ammo -= BUBBLE_COST;
			if(ammo < BUBBLE_COST)
			{
				ammo = 0;
			}
			
			shieldBubble.GetComponent<PackedSprite>().SetColor(new Color(1.0f, colorShift, colorShift));
			
			// The ring grows 0.006 per tick from 0.1, a cycle of 150 ticks. Above 0.8 its alpha
			// falls linearly, for example 0.25 at 0.9. Past 1.0 it resets to 0.1 at alpha 0.5.
			float scale = shieldBubbleRing.localScale.x;
			scale += 0.006f;
			
			if(scale > 0.8f)
			{
				float alpha = (1.0f - scale) * 5.0f * 0.5f;
				shieldBubbleRing.GetComponent<PackedSprite>().SetColor(new Color(1.0f, 1.0f, 1.0f, alpha));
			}
			
			if(scale > 1.0f)
			{
				scale = 0.1f;
				shieldBubbleRing.GetComponent<PackedSprite>().SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
			}
			shieldBubbleRing.localScale = new Vector3(scale, scale, 1.0f);
		}
		
		// Counts down by one per tick and stays at zero.
		suppressCount--;
		if(suppressCount < 0)
		{
			suppressCount = 0;
		}
	}
	
	private void DeployField(bool deploy)
	{
		// RANGE is read once, so the scan and the sprite sizes use one value for the whole call.
		int range = RANGE;
		
		if(destroyed)
		{
			return;
		}
		
		// if already in this state don't do anything
		if(deploy == true)
		{
			if(deployed == true)
			{
				return;
			}
		}
		else
		{
			if(deployed == false)
			{
				return;
			}
		}

		if(deploy == true)
		{
			shieldBubble.GetComponent<PackedSprite>().SetSize(range * 2 * 8, range * 2 * 8);
			shieldBubbleRing.GetComponent<PackedSprite>().SetSize(range * 2 * 8, range * 2 * 8);
		}
		
		deployed = deploy;
		
		shieldBubble.renderer.enabled = deployed;
		shieldBubbleRing.renderer.enabled = deployed;
		
		if(deployed)
		{
			shieldBubbleRing.localScale = new Vector3(0.1f, 0.1f, 1.0f);
			shieldBubbleRing.GetComponent<PackedSprite>().SetColor(new Color(1.0f, 1.0f,1.0f,0.5f));
			
			AudioController.Play("shieldGeneratorOn");
		}
		else
		{
			AudioController.Play("shieldGeneratorOff");
			
			// Blocks redeploying for SUPPRESS_TIME ticks, 30 by default.
			suppressCount = SUPPRESS_TIME;
		}
		
		// Scans a square of side 2*range+1 and skips cells off the map. Cells strictly inside the
		// circle, except the centre, get a unit vector pointing away from the generator, times
		// STRENGTH. At offset (3,4), dist is 25 and the square root is 5, so dx is 18000 and dy is
		// 24000.
		for(int i = gameSpaceY - range; i <= gameSpaceY + range; i++)
		{
			for(int j = gameSpaceX - range; j <= gameSpaceX + range; j++)
			{
				if((j < 0) || (i < 0) || (j >= GameSpace.GAMESPACE_WIDTH) || (i >= GameSpace.GAMESPACE_HEIGHT))
				{
					continue;
				}
				
				int dist = ((gameSpaceX - j) * (gameSpaceX - j)) + ((gameSpaceY - i) * (gameSpaceY - i));
				
				if((dist < (range * range)) && (dist != 0))
				{
					float dx = j - gameSpaceX;
					float dy = i - gameSpaceY;
					
					float dist2 = Mathf.Sqrt(dist);
					
					dx /= dist2;
					dx *= STRENGTH;
					
					dy /= dist2;
					dy *= STRENGTH;
					
					// Retracting applies the same vector negated, which cancels the deploy only if
					// RANGE and STRENGTH give the same values as they did at deploy time.
					if(!deploy)
					{
						dx = -dx;
						dy = -dy;
					}
					
					// The same vector is added to both the evil and the good field pairs at this
					// cell.
					GameSpace.instance.creeperSimulation.fieldsEvilDownUp[j + i * GameSpace.GAMESPACE_WIDTH] += (int)dy;
					GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[j + i * GameSpace.GAMESPACE_WIDTH] += (int)dx;
					
					GameSpace.instance.creeperSimulation.fieldsGoodDownUp[j + i * GameSpace.GAMESPACE_WIDTH] += (int)dy;
					GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[j + i * GameSpace.GAMESPACE_WIDTH] += (int)dx;
				}
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ShieldGenerator");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "sC", suppressCount);
		XMLHelper.WriteNode(node, "d", deployed);
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		suppressCount = XMLHelper.ReadIntNode(node, "sC");
		// _deployed starts false, so calling DeployField(true) on load reapplies the field to the
		// simulation instead of being skipped.
		bool d = XMLHelper.ReadBoolNode(node, "d");
		if(d)
		{
			DeployField(true);
		}
	}
}
