/*
 * Drives a sniper unit's turret barrel, one GameUpdate per tick. Each tick it fades the last shot
 * line, then either eases the barrel back from recoil or aims. Aiming keeps the current target
 * while it stays valid, otherwise calls FindRunner to scan the grid for the nearest reachable
 * runner or CRPL tower. It then turns the barrel toward the target with accelerating angular
 * velocity, and fires once aligned, cooled down and stocked with ammo. Start must run before
 * GameUpdate, because it binds um, the parent UnitManager that the tick reads without a null
 * check; standing over a power zone scales range, cost, cooldown and turn speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SniperBarrelManager : MonoBehaviour, IManager {
    //----
    //static
    //----
    public const float PZ_RANGE_MOD = 2f;
    /// <summary>
    /// 20 cells plus 2 per fire-range tech, so 3 techs give 26, and RANGE doubles that to 52 over a
    /// power zone.
    /// </summary>
    public static int BASE_RANGE { get { return 20 + UnitSettings.techFireRangeCount * 2; } }

    //----
    //members
    //----
    public bool AIR_ENABLED = false;

    /// <summary>
    /// World coordinates of the current target's aim point, refreshed every aiming tick and passed
    /// to Fire for the line end and hit effect.
    /// </summary>
    private float targetX;
    private float targetY;

    private int updateCount = 0;

    /// <summary>
    /// Ticks left until the next shot; coolDownMax keeps the value it started from so the red tint
    /// can be drawn as a fraction, and is cleared to 0 once the countdown ends.
    /// </summary>
    private int coolDown = 0;
    private int coolDownMax = 0;

    [System.NonSerialized]
    public bool unitEnabled = false;

    /// <summary>
    /// Kept across ticks and replaced only when one of the validity checks in GameUpdate fails;
    /// saved and restored by unit UID.
    /// </summary>
    UnitManager currentRunnerTarget;

    //considered protectedmembers
    UnitManager um;
    SniperLineManager sniperLineManager;
    /// <summary>
    /// The end alpha drops 0.02 per tick (about 50 ticks) and the start alpha drops 1/15 per tick
    /// (15 ticks), so the line fades from the barrel end first.
    /// </summary>
    float sniperLineAlpha = 0f;
    float sniperLineAlpha2 = 0f;
    /// <summary>
    /// Degrees per tick, kept between calls so turning speeds up and keeps its speed into the next
    /// target.
    /// </summary>
    float angularVelocity = 0f;
    float DAMAGE_RUNNER_AMT = 20f;

    //power zone upgrades
    private float PZ_ROT_SPEED_MOD = 1.5f;
    /// <summary>
    /// Over a power zone the fire cost of 5 drops to about 1.67, and a 45-tick cooldown becomes
    /// (int)(45 * 0.33333334) = 15.
    /// </summary>
    private float PZ_FIRE_COST_MOD = 0.33333334f;
    private float PZ_COOL_DOWN_MOD = 0.33333334f;

    //get/set
    private int RANGE {
        get {
            // With um still null, which is the case before Start, every one of these properties
            // falls back to the non-power-zone value.
            if (um == null || !um.OverPowerZone()) return BASE_RANGE;
            else return (int)(BASE_RANGE * PZ_RANGE_MOD);
        }
    }
    private float FIRE_COST {
        get {
            if (um == null || !um.OverPowerZone()) return 5f;
            else return 5f * PZ_FIRE_COST_MOD;
        }
    }
    /// <summary>
    /// 45 ticks minus 4 per fire-rate tech, so 2 techs give 37, and over a power zone (int)(37 *
    /// 0.33333334) = 12.
    /// </summary>
    private int COOL_DOWN {
        get {
            if (um == null || !um.OverPowerZone()) return 45 - 4 * UnitSettings.techFireRateCount;
            else return (int)((45 - 4 * UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD);
        }
    }
    /// <summary>
    /// 10 degrees per tick, or 15 over a power zone.
    /// </summary>
    private float ROT_SPEED {
        get {
            if (um == null || !um.OverPowerZone()) return 10f;
            else return 10f * PZ_ROT_SPEED_MOD;
        }
    }

    /// <summary>
    /// The line object is instantiated without a parent, so it does not go away with the unit; it
    /// stays hidden until the first shot and is removed by Reset.
    /// </summary>
    void Awake(){
        //create sniper line
        sniperLineManager = (
            (GameObject)Instantiate(Resources.Load("SniperLine"), Vector3.zero, Quaternion.identity)
        ).GetComponent<SniperLineManager>();
        sniperLineManager.renderer.enabled = false;
    }

    void Start(){
        // The barrel sits on a child object of the unit, and Start adds it to the parent's
        // managers list.
        um = transform.parent.gameObject.GetComponent<UnitManager>();
        um.managers.Add(this);
    }

    public void Reset(){
        // SniperManager.DestroyUnit calls this before destroying the unit, since the line object
        // lives outside the unit's hierarchy.
        if(this.sniperLineManager != null) GameObject.Destroy(this.sniperLineManager.gameObject);
        this.sniperLineManager = null;
    }

    public void GameUpdate(){
        // Counts even while building; it is only written to and read from the save.
        this.updateCount ++;
        if(um.isBuilding) return;

        // Shots are allowed only at ground level (coordZ 0) unless AIR_ENABLED is set; aiming
        // still runs while this is false.
        if(AIR_ENABLED) this.unitEnabled = true;
        else if(um.coordZ == 0f) this.unitEnabled = true;
        else this.unitEnabled = false;

        //fade out line
        if(sniperLineAlpha > 0f){
            sniperLineAlpha -= 0.02f;
            sniperLineAlpha2 -= 0.066666667f;

            if(sniperLineAlpha <= 0f){
                sniperLineAlpha = 0f;
                // The renderer is hidden when the end alpha, the slower of the two fades, reaches
                // zero.
                sniperLineManager.renderer.enabled = false;
            }
            if(sniperLineAlpha2 <= 0f) sniperLineAlpha2 = 0f;

            sniperLineManager.startColor = new Color(1f,1f,1f,sniperLineAlpha2);
            sniperLineManager.endColor = new Color(1f,1f,1f,sniperLineAlpha);
            sniperLineManager.RefreshColors();
        }

        //recoil
        if(transform.localPosition.x != 0){
            // Unit vector along the barrel's rotation; the barrel is kept on the opposite side of
            // its pivot while it returns.
            float recoilXDist = Mathf.Cos(transform.eulerAngles.z * Mathf.PI/180f);
            float recoilYDist = Mathf.Sin(transform.eulerAngles.z * Mathf.PI/180f);

            float distSqd = transform.localPosition.x * transform.localPosition.x + 
                transform.localPosition.y * transform.localPosition.y;
            float dist = Mathf.Sqrt(distSqd);
            if(dist > 0f){
                // Shrinks the offset by 0.2 / 0.33333334 = 0.6 per tick; from Fire's 10-unit kick
                // it passes the 0.6 snap limit after 16 ticks.
                dist -= 18f/90f / PZ_COOL_DOWN_MOD;
            }
            if(dist <= 0.2/PZ_COOL_DOWN_MOD){
                transform.localPosition = 
                    new Vector3(0f, 0f, transform.localPosition.z);
            }
            else{
                transform.localPosition = 
                    new Vector3(-dist * recoilXDist, -dist * recoilYDist, transform.localPosition.z);
            }
        }
        //aim
        else{
            // Retargets if there is no target, it was destroyed, it is a CRPL tower no longer
            // marked sniperTarget, ammo is below one shot, or it is out of range or out of sight;
            // low ammo therefore forces a fresh scan every tick.
            if(currentRunnerTarget == null || currentRunnerTarget.destroyed || (
               (currentRunnerTarget is CRPLTowerManager) && !((CRPLTowerManager)currentRunnerTarget).sniperTarget) ||
               um.ammo < FIRE_COST || !this.InRange(um.gameSpaceX, um.gameSpaceY, currentRunnerTarget.gameSpaceX, currentRunnerTarget.gameSpaceY, this.RANGE) ||
               !Util.hasLOS(um.gameSpaceX, um.gameSpaceY, currentRunnerTarget.gameSpaceX, currentRunnerTarget.gameSpaceY, false, false)){
                // May leave the target null, in which case this tick neither turns nor fires.
                this.FindRunner(um.gameSpaceX, um.gameSpaceY, out this.currentRunnerTarget);
            }
            if(currentRunnerTarget != null){
                this.targetX = currentRunnerTarget.coordX + currentRunnerTarget.targetCoordOffsetX;
                this.targetY = currentRunnerTarget.coordY + currentRunnerTarget.targetCoordOffsetY;

                // True only on the tick the barrel snaps exactly onto the target angle.
                bool aimed = this.Rotate(false);

                // The 1e-6 slack lets ammo that equals the cost only up to float error, such as 5
                // * 0.33333334, still pay for a shot.
                if(aimed && this.unitEnabled && this.coolDown <= 0 && um.ammo >= FIRE_COST - 0.000001){
                    if(um.enabled && um.armed)
                        this.Fire(this.currentRunnerTarget, this.targetX, this.targetY);

                    // The cooldown restarts even when the unit is not enabled or armed, so a
                    // skipped shot still uses a full cycle.
                    this.coolDown = COOL_DOWN;
                    this.coolDownMax = this.coolDown;
                }
            }
            //cool down
            if(coolDown > 0){
                coolDown --;
            }
            //refresh visuals
            if(coolDownMax > 0){
                PackedSprite p = this.GetComponent<PackedSprite>();
                // Right after firing cdPosn is 1, giving pure red (1,0,0); with 18 of 37 ticks
                // left it is about 0.49, giving green and blue of about 0.51, and it reaches white
                // at 0.
                float cdPosn = (float)coolDown / (float)coolDownMax;
                p.spriteMesh.UpdateColorsCW3(new Color(1f, 1f - cdPosn, 1f - cdPosn));
            }
            if(coolDown <= 0){
                // Clearing the max stops further tint updates once the barrel has been drawn
                // white.
                coolDownMax = 0;
            }
        }
    }

    //----
    //protected methods
    //----
    bool Rotate(bool baseState){
        // baseState true turns toward a fixed -90 degrees instead of the target.
        float angle;
        if(baseState){
            angle = -90f;
        }
        else{
            float dy = targetX - um.coordX;
            float dx = targetY - um.coordY;
            // Atan2 of (target y - unit y, target x - unit x), so the angle is measured from +x in
            // degrees.
            angle = Mathf.Atan2(dx, dy) * 180f/Mathf.PI;
        }

        //slow down around target
        float angSpan = Util.AngleSpan(this.transform.eulerAngles.z, angle);
        float angSpanAbs = (angSpan < 0) ? -angSpan : angSpan;

        // Snaps and reports aimed only when the remaining gap is smaller than the current per-tick
        // speed; a gap at least that large keeps turning.
        if(angSpanAbs < Mathf.Abs(angularVelocity)){
            this.transform.eulerAngles = new Vector3(0f, 0f, angle);
            return true;
        }
        else{
            // Speed changes by half of ROT_SPEED per tick toward the target side and is clamped;
            // at 10, turning from +10 toward the other side goes 5, 0, -5, -10.
            if(angSpan < 0){
                angularVelocity -= ROT_SPEED/2f;
                if(angularVelocity < -ROT_SPEED){
                    angularVelocity = -ROT_SPEED;
                }
            }
            else{
                angularVelocity += ROT_SPEED/2f;
                if(angularVelocity > ROT_SPEED){
                    angularVelocity = ROT_SPEED;
                }
            }

            this.transform.Rotate(0f, 0f, angularVelocity);
            return false;
        }
    }
    void Fire(UnitManager target, float targetX, float targetY){
        //add recoil
        um.ammo -= FIRE_COST;
        // Clears a tiny leftover from float subtraction so ammo reaches exactly zero.
        if(um.ammo <= 1e-5) um.ammo = 0f;
        // Pushes the barrel 10 units back along its own angle; the resulting nonzero local x sends
        // the next GameUpdate into the recoil branch.
        float recoilXDist = Mathf.Cos(transform.eulerAngles.z * Mathf.PI/180f) * 10f;
        float recoilYDist = Mathf.Sin(transform.eulerAngles.z * Mathf.PI/180f) * 10f;
        transform.localPosition = new Vector3(-recoilXDist, -recoilYDist, transform.localPosition.z);

        //deal damage
        if(target != null && !target.destroyed)
            target.Damage(this.DAMAGE_RUNNER_AMT);

        //create sniper line
        sniperLineAlpha = 1f;
        sniperLineAlpha2 = 1f;
        sniperLineManager.startColor = new Color(
            1f, 1f, 1f, sniperLineAlpha);
        sniperLineManager.endColor = new Color(
            1f, 1f, 1f, sniperLineAlpha);
        // Runs from the unit's position, pulled 0.01 toward negative z, to the aim point at z 0, 2
        // units wide.
        sniperLineManager.SetPositions(
            this.um.transform.localPosition + new Vector3(0,0,-0.01f), new Vector3(targetX, targetY, 0f), 2f);
        sniperLineManager.renderer.enabled = true;

        AudioController.Play("sniperFire");
        if(GameSpace.instance.showExplosions) 
            EffectManager.GetEffect("ShotExplosion", 
                                    new Vector3(targetX, targetY, -0.01f), new Vector3(0.5f, 0.5f, 1f), 0.1f);
    }
    /// <summary>
    /// Inclusive Euclidean distance in grid cells, so an offset of (12, 16) is exactly 20 and
    /// counts as in range for RANGE 20.
    /// </summary>
    bool InRange(int gameSpaceX, int gameSpaceY, int targetGameSpaceX, int targetGameSpaceY, int range){
        int dx = targetGameSpaceX - gameSpaceX;
        int dy = targetGameSpaceY - gameSpaceY;
        float dist = Mathf.Sqrt(dx * dx + dy * dy);
        return dist <= range;
    }

    /// <summary>
    /// Scans every cell within a circle of RANGE around the given cell and returns one unit from
    /// the nearest occupied cell that is in sight, or null if none is found.
    /// </summary>
    void FindRunner(int gameSpaceX, int gameSpaceY, out UnitManager runner){
        bool findCRPLTower = GameSpace.instance.crplTowers.Count > 0;
        bool findRunner = GameSpace.instance.runners.Count > 0;
        if(!findRunner && !findCRPLTower){
            runner = null;
            return;
        }

        // Caches the property so the power-zone check runs once per scan rather than once per
        // cell.
        int RANGE = this.RANGE;
        int x, y, sqrMag;

        //assume no units are found
        float bestMag = float.MaxValue;

        bool ignoreLOS = false;

        int rangeSqd = RANGE * RANGE;
        int width = GameSpace.GAMESPACE_WIDTH;
        int height = GameSpace.GAMESPACE_HEIGHT;
        HashSet<UnitManager>[] runnerMap = GameSpace.instance.runnerMap;
        HashSet<UnitManager>[] crplTowerMap = GameSpace.instance.crplTowerMap;

        runner = null;

        HashSet<UnitManager> s;
        for(x = gameSpaceX - RANGE; x <= gameSpaceX + RANGE; x ++){
            if(x < 0 || x >= width) continue;
            for(y = gameSpaceY - RANGE; y <= gameSpaceY + RANGE; y ++){
                if(y < 0 || y >= height) continue;

                //check is in range
                sqrMag = (x - gameSpaceX)*(x - gameSpaceX) + (y - gameSpaceY)*(y - gameSpaceY);
                // Squared distances avoid a square root and cut the corners off the square loop.
                if(sqrMag > rangeSqd) continue;

                //retrieve set of runners at location of order
                ignoreLOS = false;
                s = runnerMap[x + y * width];
                //search towers if no runners are found
                if(findCRPLTower && s.Count == 0){ //search crpl if no runners found
                    // Tower cells are read only when a cell holds no runners, so runners win
                    // within a cell, but a nearer tower cell still beats a farther runner cell.
                    s = crplTowerMap[x + y * width];
                    //bare minimum check that a sniper is counterable
                    foreach(UnitManager u in s){
                        // If any tower in the cell has sniperIgnoreLOS set, that cell skips the
                        // line-of-sight test; each entry in crplTowerMap is cast to
                        // CRPLTowerManager.
                        if(((CRPLTowerManager)u).sniperIgnoreLOS) ignoreLOS = true;
                    }
                }

                //check if there are any units
                if(s.Count > 0) {
                    //check if LOS is satisfied
                    if(sqrMag < bestMag && (ignoreLOS || Util.hasLOS(gameSpaceX, gameSpaceY, x, y, false, false))){
                        // A strict less-than keeps the first cell at a given distance in scan
                        // order (x, then y, ascending), and line of sight is tested only for
                        // closer cells.
                        bestMag = sqrMag;
                        //use first unit in set
                        foreach(UnitManager u in s){
                            // HashSet order is unspecified, so which unit in a shared cell gets
                            // picked is not fixed.
                            runner = u;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the update count, cooldown, rotation and target UID; coolDownMax is not saved, so the
    /// tint resumes only after the next shot.
    /// </summary>
    public virtual System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc){
        System.Xml.XmlElement SniperBarrelManager = XMLHelper.WriteNode(doc, "SniperBarrelManager");
        
        XMLHelper.WriteNode(SniperBarrelManager, "uc", this.updateCount);
        XMLHelper.WriteNode(SniperBarrelManager, "cd", this.coolDown);

        XMLHelper.WriteNode(SniperBarrelManager, "r", this.transform.eulerAngles);

        if(this.currentRunnerTarget != null)
            XMLHelper.WriteNode(SniperBarrelManager, "crt", this.currentRunnerTarget.unitUID);

        return SniperBarrelManager;
    }

    public virtual void ReadXML(System.Xml.XmlNode node){
        this.updateCount = XMLHelper.ReadIntNode(node, "uc");
        this.coolDown = XMLHelper.ReadIntNode(node, "cd");

        this.transform.eulerAngles = XMLHelper.ReadVector3Node(node, "r");

        // A missing crt node leaves no target, and the barrel rescans on its next aiming tick.
        if(XMLHelper.NodeExists(node, "crt"))
            this.currentRunnerTarget = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "crt"));
        else
            this.currentRunnerTarget = null;
    }
}
