/*
 * Weapon for a FlyManager on the same object, which it adds itself to at Start. Each GameUpdate
 * projects a point RANGE * 8 ahead along the unit's rotation. It fires when the pad is enabled and
 * armed, the gun is enabled, the cool-down is over, ammo covers FIRE_COST and an enemy is near
 * that point. Over a power zone it fires two shots 8 degrees either side. Fire takes a pooled
 * StrafeBullet, charges ammo and copies flight and damage settings onto it. The crosshair check
 * looks at a 3x3 block for creeper or runners and a 5x5 block for digitalis, and ignores AE cells.
 */
using UnityEngine;

public class StrafeGunManager : MonoBehaviour, IManager
{
	int		RANGE				= 10;
    
    public int		DAMAGE_COUNT			= 9;
    public int		DAMAGE_MAXDIST			= 8;
    /// <summary>
    /// The damage values are copied onto each shot in Fire.
    /// </summary>
    public int		DAMAGE_AMT				= -1000000;
    int		DAMAGE_DIGITALIS_AMT	= -350000;
    int		DAMAGE_DIGITALIS_DIST	= 2;
    int		DAMAGE_RUNNER_AMT		= 1;

	/// <summary>
	/// Cuts FIRE_COST from 0.5 to 0.125 over a power zone.
	/// </summary>
	float		PZ_FIRE_COST_MOD			= 0.25f;
	/// <summary>
	/// Example: with techFireRateCount 2 the cool-down is 6, and over a power zone it is (int)(6 *
	/// 0.6666667) = 4.
	/// </summary>
	float		PZ_COOL_DOWN_MOD			= 0.6666667f;

	/// <summary>
	/// Only incremented and saved.
	/// </summary>
	int			updateCount				= 0;
	int			coolDown				= 0;
    [System.NonSerialized]
    public	bool		unitEnabled			= false;

	public float	FIRE_COST
	{
		// Reads um.landingPadManager on every call, so it is only valid after Start has set um.
		get { return um.landingPadManager.OverPowerZone() ? (0.5f * PZ_FIRE_COST_MOD) : 0.5f; }
	}
	
	int COOL_DOWN
	{
		get { return um.landingPadManager.OverPowerZone() ? (int)((8 - UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD) : (8 - UnitSettings.techFireRateCount); }
	}
	
	FlyManager um;
	
    //-------------------------------------------------------------------------
    
    void Start()
    {
    	// Requires a FlyManager on the same GameObject.
    	um = (FlyManager) gameObject.GetComponent(typeof(FlyManager));
    	um.managers.Add(this);
    }
    
    //-------------------------------------------------------------------------

    public void Reset()
    {
    }
   	
   	//-------------------------------------------------------------------------

	public void GameUpdate()
	{
		updateCount++;

		// Rotation is in degrees. With RANGE 10 the point is 80 units ahead.
		float targetX = um.coordX + Mathf.Cos(um.rotation * Mathf.PI / 180.0f) * RANGE * 8.0f;
		float targetY = um.coordY + Mathf.Sin(um.rotation * Mathf.PI / 180.0f) * RANGE * 8.0f;

		// See if ammo is in range and ammo constains creeps.
		if (um.landingPadManager.enabled && um.landingPadManager.armed && unitEnabled && (coolDown <= 0) && (um.ammo >= (FIRE_COST - 0.000001f)) && CreeperUnderCrossHairs(targetX, targetY))
		{
			// Player request. StrafeDrone fires two angled shots when powerzone boosts fire rate.
			if (um.landingPadManager.OverPowerZone())
			{
				// Each Fire call charges FIRE_COST, so the twin shot costs twice as much.
				targetX = um.coordX + Mathf.Cos((um.rotation - 8.0f) * Mathf.PI / 180.0f) * RANGE * 8.0f;
				targetY = um.coordY + Mathf.Sin((um.rotation - 8.0f) * Mathf.PI / 180.0f) * RANGE * 8.0f;
				Fire(targetX, targetY);
				
				targetX = um.coordX + Mathf.Cos((um.rotation + 8.0f) * Mathf.PI / 180.0f) * RANGE * 8.0f;
				targetY = um.coordY + Mathf.Sin((um.rotation + 8.0f) * Mathf.PI / 180.0f) * RANGE * 8.0f;
				Fire(targetX, targetY);
			}
			else
			{
				Fire(targetX, targetY);
			}
			
			// The decrement below runs in the same tick, so with COOL_DOWN 6 the next shot comes
			// exactly 6 ticks later.
			coolDown = COOL_DOWN;
		}
		
		if (coolDown > 0)
		{
			coolDown--;
		}
	}

   	//-------------------------------------------------------------------------

	void Fire(float targetX, float targetY)
	{
		UnitManager				unit			= ((UnitManager) GetComponent(typeof(UnitManager)));
        // Without a pooled bullet nothing is charged and no sound plays.
        ShotManager				shot			= (ShotManager) AmmoManager.GetAmmo("StrafeBullet");

        if (shot != null)
        {
			um.ammo				-= FIRE_COST;
			
			// When MAX_AMMO is effectively zero, ammo is pinned to 0 instead of going negative.
			if (um.MAX_AMMO < 0.00001f)
			{
				um.ammo			= 0.0f;
			}

        	shot.MAX_ALTITUDE			= unit.MAX_ALTITUDE;
        	shot.SHADOW_SCALE			= unit.SHADOW_SCALE;
        	shot.SHADOW_ALPHA			= unit.SHADOW_ALPHA;
        	shot.SHADOW_DIST			= unit.SHADOW_DIST;
        	
        	shot.DAMAGE_AMT				= DAMAGE_AMT;
        	shot.DAMAGE_DIGITALIS_AMT	= DAMAGE_DIGITALIS_AMT;
        	shot.DAMAGE_DIGITALIS_DIST	= DAMAGE_DIGITALIS_DIST;
        	shot.DAMAGE_COUNT			= DAMAGE_COUNT;
        	shot.DAMAGE_MAXDIST			= DAMAGE_MAXDIST;
        	shot.DAMAGE_RUNNER_AMT		= DAMAGE_RUNNER_AMT;

			// Shot needs to get out from underneath the nose of the Drone.
            shot.coords					= unit.coords + new Vector3(0, 0, 0.01f);
       		shot.targetX				= targetX;
     		shot.targetY				= targetY;
			
			float	deltaX				= targetX - unit.coordX;
			float	deltaY				= targetY - unit.coordY;
			// startingDistance is the straight-line distance to the target, 80 for a straight
			// shot.
			float	dist				= Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
			shot.startingDistance		= dist;

			AudioController.Play("DroneFire");
        }
	}
	
	//-------------------------------------------------------------------------

	bool CreeperUnderCrossHairs(float targetX, float targetY)
	{
		int		gx			= GameSpace.instance.GetGameSpaceX(targetX);
		int		gy			= GameSpace.instance.GetGameSpaceY(targetY);
		
		// Targets off the map never count as under the crosshairs.
		if ((gx < 0) || (gy < 0) || (gx >= GameSpace.GAMESPACE_WIDTH) || (gy >= GameSpace.GAMESPACE_HEIGHT))
		{
			return false;
		}

		// Player request - Can't see Creeperosaurs in AE arena
		if (GameSpace.instance.aeMap[gx + gy * GameSpace.GAMESPACE_WIDTH] > 0)
		{
			return false;
		}
		
		// Checks the 3x3 block around the target for creeper or runners, and returns on the first
		// hit.
		int		design	= 1;
		
		for (int usy = -design; usy <= design; usy++)
		{
			for (int usx = -design; usx <= design; usx++)
			{
				if (CellContainsEnemy(gx + usx, gy + usy))
				{
					return true;
				}
			}
		}
		
		// Digitalis is looked for in the wider 5x5 block.
		design	= 2;
		
		for (int usy = -design; usy <= design; usy++)
		{
			for (int usx = -design; usx <= design; usx++)
			{
				if (CellContainsDigitalis(gx + usx, gy + usy))
				{
					return true;
				}
			}
		}
		
		return false;
	}

	//-------------------------------------------------------------------------
	
	bool CellContainsEnemy(int gsx, int gsy)
	{
		if ((gsx < 0) || (gsy < 0) || (gsx >= GameSpace.GAMESPACE_WIDTH) || (gsy >= GameSpace.GAMESPACE_HEIGHT))
		{
			return false;
		}
		
		int		creeper			= GameSpace.instance.creeperSimulation.GetCreeper(gsx, gsy, false);
		// Only positive creeper counts, because negative values are ore. Any runner in the cell
		// also counts.
		return ((creeper > 0) || (GameSpace.instance.runnerMap[gsx + gsy * GameSpace.GAMESPACE_WIDTH].Count > 0));
	}
	
	//-------------------------------------------------------------------------
	
	bool CellContainsDigitalis(int gsx, int gsy)
	{
		if ((gsx < 0) || (gsy < 0) || (gsx >= GameSpace.GAMESPACE_WIDTH) || (gsy >= GameSpace.GAMESPACE_HEIGHT))
		{
			return false;
		}
		
		return (GameSpace.instance.digitalis.GetDigitalis(gsx, gsy) > 0);
	}
	
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	// SAVE / LOAD FUNCTIONS
	//

	public System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc)
	{
		// Saves the timers and enable flag under the keys that ReadXML reads back. um is not saved
		// because Start finds it again.
		System.Xml.XmlElement	node = XMLHelper.WriteNode(doc, "StrafeGunManager");

		XMLHelper.WriteNode(node, "uc", updateCount);
		XMLHelper.WriteNode(node, "cd", coolDown);
		XMLHelper.WriteNode(node, "e", unitEnabled);

		return node;
	}

	//-------------------------------------------------------------------------

	public void ReadXML(System.Xml.XmlNode node)
	{
		updateCount				= XMLHelper.ReadIntNode(node, "uc");
		coolDown				= XMLHelper.ReadIntNode(node, "cd");
		unitEnabled				= XMLHelper.ReadBoolNode(node, "e");
	}
}
