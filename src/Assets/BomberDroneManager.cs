/*
 * Configures the bomber drone's flight parameters and wires it to the BomberGunManager on the same
 * object. Inside an overpower zone it doubles speed and turn rate, halves the bomb drop time and
 * quadruples anti-creeper capacity. In Dual flight mode Fly sets the gun's desiredCoolDown so that
 * the bombs the drone can afford are spaced out along the route.
 */
using UnityEngine;
using System.Xml;

public class BomberDroneManager : FlyManager, IManager
{
    [System.NonSerialized]
    public BomberGunManager bomberGunManager;

    public override void Start()
    {
        // configure base variables before start 
        ATTACK_RADIUS = 100;
        ROT_SPEED = 3;
        MOVE_SPEED = 0.8f;
        MAX_ALTITUDE = 60;
        SHADOW_DIST = 60f;
        SHADOW_SCALE = 0.5f;
        SHADOW_ALPHA = 0.3f;

        trailDisplacementAngle = 35;
        trailDisplacementDistance = 18;

        dualAlignmentMultiple = 1.0f;

        takeoffSpeed = 0.8f;
        landSpeed = 0.8f;

        base.Start();
        bomberGunManager = this.gameObject.GetComponent<BomberGunManager>();

        //Overpower Zone changes.
        if (landingPadManager.OverPowerZone())
        {
            MOVE_SPEED *= 2;
            ROT_SPEED *= 2;
            GetComponent<BomberGunManager>().DROP_TIME = GetComponent<BomberGunManager>().DROP_TIME / 2;
            MAX_AMMOAC *= 4;
        }

        if (landingPadManager.overPZ) { this.transform.Find("UnitGlow").gameObject.SetActive(true); }
        else { this.transform.Find("UnitGlow").gameObject.SetActive(false); }
    }

    public override void Fly(int gameSpaceX, int gameSpaceY, int gameSpaceX1, int gameSpaceY1)
    {
        base.Fly(gameSpaceX, gameSpaceY, gameSpaceX1, gameSpaceY1);

        if (flightMode == FlightMode.Dual)
        {
            int costPerShot = bomberGunManager.FIRE_COST_AC;
            if (landingPadManager.OverPowerZone()) { costPerShot = costPerShot * 2 * 2; }

            // One shot is held back and at least one is assumed. For example, ammoAC 30 at cost 3
            // gives 9 bombs, and inside a zone the cost becomes 12.
            int availableBombs = (int)(ammoAC / costPerShot) - 1;
            if (availableBombs < 1) { availableBombs = 1; }

            float distTravelled = GetDualModeDistance() * 8;

            // The spacing is updates of travel per bomb. A scaled distance of 360 at speed 0.8
            // takes 450 updates, and 450 / 9 = 50.
            bomberGunManager.desiredCoolDown = (int)(distTravelled / MOVE_SPEED / availableBombs);
        }
        else
        {
            bomberGunManager.desiredCoolDown = 0;
        }
    }

    protected override bool CanFireWeapons()
    {
        // Either ordinary ammo or anti-creeper ammo is enough to count as able to fire.
        return ammo >= bomberGunManager.FIRE_COST || ammoAC >= bomberGunManager.FIRE_COST_AC;
    }

    protected override void EnableWeapons(bool enabled)
    {
        if (bomberGunManager != null)
        {
            bomberGunManager.unitEnabled = enabled;
        }
    }

    protected override bool AreWeaponsEnabled()
    {
        if (bomberGunManager != null)
        {
            return bomberGunManager.unitEnabled;
        }

        return false;
    }

    public override XmlElement GetXMLRoot(XmlNode doc) { return XMLHelper.WriteNode(doc, "BomberDrone"); }
}
