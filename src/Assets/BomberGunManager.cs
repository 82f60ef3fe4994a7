/*
 * Drives a drone's bomb release. Each GameUpdate predicts where a bomb dropped now would land and
 * fires once the attack conditions hold, then starts a cooldown. Fire takes a pooled bomb, charges
 * ammo, copies altitude, shadow and damage settings onto it, and gives it per-update deltas. Those
 * deltas make it reach the ground after DROP_TIME updates at the predicted point. Inside an
 * overpower zone two bombs are dropped, offset to either side. Start registers this component in
 * the FlyManager's managers list.
 */
using UnityEngine;
using System;
using System.Xml;

public class BomberGunManager : MonoBehaviour, IManager
{
	private int updateCount = 0;
	public int desiredCoolDown = 0;
    private int coolDown = 0;
    private int bayCycle;

	[NonSerialized]
	public bool unitEnabled=false;
	
	private FlyManager um;
	
	[NonSerialized]
    public int DAMAGE_COUNT = 25;
    [NonSerialized]
    public int DAMAGE_MAXDIST = 2;
    [NonSerialized]
    public int DAMAGE_AMT = -2000000;
	[NonSerialized]
	public float FIRE_COST = 3;
	[NonSerialized]
	public int FIRE_COST_AC = 3;
    [NonSerialized]
    public float DROP_TIME = 60;

    private int COOL_DOWN
    {
        get
        {
          // Outside a zone each fire-rate tech removes 5 updates, so 2 techs give 40. Inside a
          // zone with 2 techs the value is (50 - 2) * 0.5 = 24.
          if(!um.landingPadManager.OverPowerZone()){ return 50 - 5 * UnitSettings.techFireRateCount; }
          else { return (int)((50 - UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD); }
        }
    }
    
  private float PZ_COOL_DOWN_MOD = 0.5f; //Used in Overpower zone calculations.

	private void Start()
	{
		um = this.gameObject.GetComponent<FlyManager>();
		um.managers.Add(this);
	}

    public void Reset()
    {
    }
	
	public void GameUpdate()
	{
		updateCount++;

        // This is the drone's per-update velocity. The bomb is given the same horizontal deltas,
        // so the landing point is the current position plus velocity × DROP_TIME. At speed 0.8 and
        // DROP_TIME 60 that is 48 units ahead.
        float dirMoveSpeedX = Mathf.Cos(um.rotation * Mathf.PI / 180.0f ) * um.MOVE_SPEED;
        float dirMoveSpeedY = Mathf.Sin(um.rotation * Mathf.PI / 180.0f ) * um.MOVE_SPEED;

        if (um.landingPadManager.enabled &&
            um.landingPadManager.armed &&
            unitEnabled &&
            coolDown <= 0)
        {
            if (um.currentState == FlyManager.State.Attack || um.currentState == FlyManager.State.Align)
            {
                if (um.safetyCounterTurn == 0
                    && (um.ammo >= FIRE_COST-0.000001f || um.ammoAC >= FIRE_COST_AC-0.000001f)
                    && CreeperUnderCrossHairs(um.coordX + dirMoveSpeedX * DROP_TIME, 
                        			      um.coordY + dirMoveSpeedY * DROP_TIME))
                {
                  if(um.landingPadManager.OverPowerZone())
                  {
                    // This adds a sideways drift of 0.1 per update perpendicular to the heading.
                    // Over a drop time of 60 it lands the bomb 6 units to the left, and the second
                    // bomb 6 units to the right.
                    float pwrMod = Mathf.Cos((um.rotation+90)*Mathf.PI/180.0f) * 0.1f;
                    float pwrMod1 = Mathf.Sin((um.rotation+90)*Mathf.PI/180.0f) * 0.1f;
                    if (TargetOnMap(GameSpace.instance.GetGameSpaceX(um.coordX + (dirMoveSpeedX+pwrMod) * DROP_TIME), 
                                    GameSpace.instance.GetGameSpaceY(um.coordY + (dirMoveSpeedY+pwrMod1) * DROP_TIME)))
                    {
                         Fire(dirMoveSpeedX+pwrMod, dirMoveSpeedY+pwrMod1);
                    }
                    pwrMod = Mathf.Cos((um.rotation-90)*Mathf.PI/180.0f) * 0.1f;
                    pwrMod1 = Mathf.Sin((um.rotation-90)*Mathf.PI/180.0f) * 0.1f;
                    if (TargetOnMap(GameSpace.instance.GetGameSpaceX(um.coordX + (dirMoveSpeedX+pwrMod) * DROP_TIME), 
                                    GameSpace.instance.GetGameSpaceY(um.coordY + (dirMoveSpeedY+pwrMod1) * DROP_TIME)))
                    {       
                         Fire(dirMoveSpeedX+pwrMod, dirMoveSpeedY+pwrMod1);
                    }
                  }
                  else if (TargetOnMap(GameSpace.instance.GetGameSpaceX(um.coordX + dirMoveSpeedX * DROP_TIME),
                                    GameSpace.instance.GetGameSpaceY(um.coordY + dirMoveSpeedY * DROP_TIME)))
                    {
                         Fire(dirMoveSpeedX, dirMoveSpeedY);
                    }

                    // The longer of the route-spacing cooldown and the base cooldown wins. It is
                    // set whenever the crosshair check passes, even if TargetOnMap rejected every
                    // drop.
                    if (desiredCoolDown > COOL_DOWN)
                    {
                        coolDown = desiredCoolDown;
                    }
                    else
                    {
                        coolDown = COOL_DOWN;
                    }
                }
            }
        }

        if (coolDown > 0)
        {
            coolDown--;
        }
	}
	
	void Fire(float deltaX, float deltaY)
	{
		BombManager bomb = (BombManager)AmmoManager.GetAmmo("Bomb");
		
		// With no pooled bomb available nothing is charged and nothing is dropped.
		if(bomb != null)
		{
            bool pZOn = um.landingPadManager.OverPowerZone();
          
      float machineCost = 0;
            if (um.ammoAC > 0)
            {
          float currentFireCost = (pZOn)?(FIRE_COST_AC*2):FIRE_COST;
          // The bomb charges at most what remains. Inside a zone the cost is FIRE_COST_AC × 2,
          // otherwise FIRE_COST, so ammoAC 2 against cost 3 spends 2.
          machineCost = um.ammoAC < (currentFireCost ) ? um.ammoAC : (currentFireCost);
                um.ammoAC -= machineCost;
            }
            else
            {
                um.ammo -= FIRE_COST;
            }
            // Float residue is cleared so that later checks on ammoAC > 0 don't treat a tiny
            // leftover as ammo.
            if (um.ammoAC < 0.00001f)
            {
                um.ammoAC = 0;
            }
	
			bomb.MAX_ALTITUDE = um.MAX_ALTITUDE;
			bomb.SHADOW_SCALE = um.SHADOW_SCALE;
			bomb.SHADOW_ALPHA = um.SHADOW_ALPHA;
			bomb.SHADOW_DIST = um.SHADOW_DIST;
			
			bomb.DAMAGE_AMT = DAMAGE_AMT;
			bomb.DAMAGE_COUNT = DAMAGE_COUNT;
			bomb.DAMAGE_MAXDIST = DAMAGE_MAXDIST;
			
			// The payload is the anti-creeper actually spent, truncated. Bombs paid for with
			// ordinary ammo carry payload 0.
			bomb.AC_PAYLOAD = (int)machineCost;
			
			bayCycle = 0;
			
			bomb.coords = um.coords + new Vector3(bayCycle * deltaY * 8, -bayCycle * deltaX * 8, 0.01f);
			bomb.deltaX = deltaX;
			
			bomb.deltaY = deltaY;
            
            // The bomb covers the drone's depth in DROP_TIME steps, e.g. coordZ -60 over 60
            // updates moves +1 each update until it reaches 0.
            bomb.deltaZ = -um.coordZ / DROP_TIME;
		}
	}
	

    private bool TargetOnMap(int gsx, int gsy)
    {
        if (gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT )
            return false;

        // A cell is worth bombing if it holds creeper or digitalis, or if neither its terrain
        // value nor its faux height is 500.
        return (GameSpace.instance.creeperSimulation.data[gsx + gsy * GameSpace.GAMESPACE_WIDTH] > 0 || 
                GameSpace.instance.digitalis.digitalisData[gsx + gsy * GameSpace.GAMESPACE_WIDTH] > 0 ||
            (GameSpace.instance.terrain.terrain[gsx + gsy * GameSpace.GAMESPACE_WIDTH] != 500 &&
             GameSpace.instance.terrain.mapData[gsx + gsy * GameSpace.GAMESPACE_WIDTH].GetFauxHeight() != 500));
    }

    bool CreeperUnderCrossHairs(float targetX, float targetY)
    {
        int gridX = GameSpace.instance.GetGameSpaceX(targetX);
        int gridY = GameSpace.instance.GetGameSpaceY(targetY);

        if (gridX < 0 || gridY < 0 || gridX >= GameSpace.GAMESPACE_WIDTH || gridY >= GameSpace.GAMESPACE_HEIGHT)
        {
            return false;
        }

        // The check only rejects off-map cells and cells with a positive aeMap value. It does not
        // read creeper data.
        if (GameSpace.instance.aeMap[gridX + gridY * GameSpace.GAMESPACE_WIDTH] > 0)
        {
            return false;   //Targeting Container.
        }

        return true;
    }

    public XmlNode WriteXML(XmlNode doc)
    {

        XmlElement bomberGunNode = XMLHelper.WriteNode(doc, "BomberGunManager");

        // Saves the counters and the enabled flag under tags that ReadXML reads back.
        XMLHelper.WriteNode(bomberGunNode, "uc", updateCount);
        XMLHelper.WriteNode(bomberGunNode, "cd", coolDown);
        XMLHelper.WriteNode(bomberGunNode, "bc", bayCycle);
        XMLHelper.WriteNode(bomberGunNode, "e", unitEnabled);

        return bomberGunNode;
    }

    public void ReadXML(XmlNode node)
    {
        updateCount = XMLHelper.ReadIntNode(node, "uc");
        coolDown = XMLHelper.ReadIntNode(node, "cd");
        bayCycle = XMLHelper.ReadIntNode(node, "bc");
        unitEnabled = XMLHelper.ReadBoolNode(node, "e");
    }
}
