/*
 * Controls a turret barrel on each game tick. It scans the grid cells in range for creeper,
 * digitalis and runners, and picks a target by the current fire priority. It then turns the barrel
 * toward that target with accelerating rotation, and fires along the barrel's line when cooldown,
 * ammo and the parent unit allow. The targetX and targetY fields carry the aim from GameUpdate and
 * ChooseClosest into Rotate, while coolDown, gunHeat and angularVelocity carry over from tick to
 * tick. Awake must find the second barrel and Start must find the parent UnitManager before
 * GameUpdate runs, and each shot kicks both barrels backward for later ticks to pull back in.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class PulseCannonBarrelManager : MonoBehaviour, IManager {

    /// <summary>
    /// The numeric order matters: WriteXML stores the priority as its int value, and ReadXML casts
    /// it back.
    /// </summary>
    public enum FIRE_PRIORITY { RUNNERS, CREEPER, DIGITALIS };

    /// <summary>
    /// When true, the barrel is enabled at any altitude. Otherwise it is enabled only while the
    /// parent's coordZ is exactly 0.
    /// </summary>
    public bool AIR_ENABLED = false;

    /// <summary>
    /// World coordinates of the current aim, read by Rotate. They keep their old values when a tick
    /// finds nothing to aim at, so the barrel holds its heading.
    /// </summary>
    float targetX;
    float targetY;
    /// <summary>
    /// Counts every GameUpdate call, including ticks spent building, and is saved and restored
    /// through XML.
    /// </summary>
    int updateCount = 0;

    /// <summary>
    /// Ticks left until the next firing check is allowed.
    /// </summary>
    int coolDown = 0;
    /// <summary>
    /// Runs from 0 to 1 and tints the sprite by lowering its green and blue channels, so a hot
    /// barrel shows red. Each shot adds 0.05, and each tick takes away 0.006.
    /// </summary>
    float gunHeat = 0.0f;

    /// <summary>
    /// Damage settings copied onto every shot that Fire launches.
    /// </summary>
    int DAMAGE_COUNT = 12;
    int DAMAGE_MAXDIST = 6;
    int DAMAGE_AMT = -1000000;
    int DAMAGE_DIGITALIS_AMT = -520000;
    float DAMAGE_RUNNER_AMT = 0.5f;

    /// <summary>
    /// Counted in grid cells. For example, a techFireRangeCount of 2 gives 13 cells, and RANGE
    /// doubles that to 26 over a power zone.
    /// </summary>
    public static int BASE_RANGE { get { return 9 + UnitSettings.techFireRangeCount * 2; } }
    int RANGE { get { if (um == null || !um.OverPowerZone()) { return BASE_RANGE; } return (int) (BASE_RANGE * PZ_RANGE_MOD); } }
    public const float PZ_RANGE_MOD = 2.0f;

    /// <summary>
    /// Costs 0.25 ammo per shot normally, and a third of that, about 0.083, over a power zone.
    /// </summary>
    float FIRE_COST { get { if (um == null || !um.OverPowerZone()) { return 0.25f; } return 0.25f * PZ_FIRE_COST_MOD; } }
    float PZ_FIRE_COST_MOD = 1.0f / 3.0f;
    /// <summary>
    /// The result is truncated to an int. For example, a techFireRateCount of 2 gives 6 ticks
    /// normally and (int)(6 / 3) = 2 over a power zone, while a count of 7 gives 1 normally and 0
    /// over a power zone.
    /// </summary>
    int COOL_DOWN { get { if (um == null || !um.OverPowerZone()) { return 8 - UnitSettings.techFireRateCount; } return (int) ((8 - UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD); } }
    float PZ_COOL_DOWN_MOD = 1.0f / 3.0f;
    /// <summary>
    /// The maximum angular speed in degrees per tick: 7 normally and 14 over a power zone. Rotate
    /// accelerates toward it in steps of one fifth.
    /// </summary>
    float ROT_SPEED { get { if (um == null || !um.OverPowerZone()) { return 7.0f; } return 7.0f * PZ_ROT_SPEED_MOD; } }
    float PZ_ROT_SPEED_MOD = 2.0f;

    /// <summary>
    /// Recomputed at the start of each tick that is not spent building, so it is excluded from
    /// Unity serialization.
    /// </summary>
    [NonSerialized]
    public bool unitEnabled = false;
    /// <summary>
    /// Assigned in Start. Until then, RANGE, FIRE_COST, COOL_DOWN and ROT_SPEED treat the unit as
    /// not over a power zone.
    /// </summary>
    UnitManager um = null;
    /// <summary>
    /// A sibling barrel that copies this barrel's rotation and recoils twice as far when a shot is
    /// fired.
    /// </summary>
    Transform barrelTransform2;

    /// <summary>
    /// The signed rotation speed in degrees per tick. It persists between ticks, so a change of
    /// direction has to decelerate through zero first.
    /// </summary>
    float angularVelocity = 0.0f;

    /// <summary>
    /// Targets default to creeper. The setter also switches the "Barrel" animation frame: 0 for
    /// CREEPER, 1 for DIGITALIS and 2 for RUNNERS.
    /// </summary>
    FIRE_PRIORITY _firePriority = FIRE_PRIORITY.CREEPER;
    public FIRE_PRIORITY firePriority {
        get { return _firePriority; }
        set {
            _firePriority = value;
            if (_firePriority == FIRE_PRIORITY.CREEPER) {
                GetComponent<PackedSprite>().PlayAnim("Barrel", 0);
            } else if (_firePriority == FIRE_PRIORITY.DIGITALIS) {
                GetComponent<PackedSprite>().PlayAnim("Barrel", 1);
            } else if (_firePriority == FIRE_PRIORITY.RUNNERS) {
                GetComponent<PackedSprite>().PlayAnim("Barrel", 2);
            }
        }
    }


    // Use this for initialization
    void Awake() {
        // The second barrel is looked up by name under the same parent. GameUpdate, Rotate, Fire
        // and ReadXML all dereference it without a null check.
        barrelTransform2 = transform.parent.Find("PulseCannonBarrel2");
    }

    void Start() {
        // Registers this barrel in the parent unit's managers list.
        um = transform.parent.gameObject.GetComponent<UnitManager>();
        um.managers.Add(this);
    }

    public void Reset() {

    }

    public void GameUpdate() {
        updateCount++;

        // While the parent is building, only updateCount advances: targeting, cooldown, heat decay
        // and recoil recovery all pause.
        if (um.isBuilding) {
            return;
        }

        if (AIR_ENABLED) {
            unitEnabled = true;
        } else if (um.coordZ == 0.0f) {
            unitEnabled = true;
        } else {
            unitEnabled = false;
        }

        // These stay at -1 unless the barrel has finished turning onto a target of the preferred
        // kind. In that case FindEnemiesOnLine traces straight to that cell rather than along the
        // barrel's angle.
        int nearestOnLineX = -1;
        int nearestOnLineY = -1;


        int creeperX;
        int creeperY;
        int digitalisX;
        int digitalisY;
        int runnerX;
        int runnerY;
        float creeperDist;
        float digitalisDist;
        float runnerDist;
        // The search works in grid coordinates. Each distance it returns is a squared score, or -1
        // when that kind was not found.
        FindNearestEnemies(
            GameSpace.instance.GetGameSpaceX(um.coordX),
            GameSpace.instance.GetGameSpaceY(um.coordY),
            out creeperX, out creeperY, out digitalisX, out digitalisY, out runnerX, out runnerY, out creeperDist, out digitalisDist, out runnerDist);


        // If no target of the preferred kind is in view, the barrel aims at the nearer of the
        // other two kinds by squared score. Only creeper scores include a height penalty, and the
        // nearestOnLine values are not set in this case.
        if (firePriority == FIRE_PRIORITY.CREEPER) {
            if (creeperX > -1) {
                targetX = GameSpace.instance.GetWorldX(creeperX);
                targetY = GameSpace.instance.GetWorldY(creeperY);
                if (Rotate(false)) {
                    nearestOnLineX = creeperX;
                    nearestOnLineY = creeperY;
                }
            } else {
                if (ChooseClosest(digitalisDist, digitalisX, digitalisY, runnerDist, runnerX, runnerY, ref targetX, ref targetY)) {
                    Rotate(false);
                }
            }
        }

        if (firePriority == FIRE_PRIORITY.DIGITALIS) {
            if (digitalisX > -1) {
                targetX = GameSpace.instance.GetWorldX(digitalisX);
                targetY = GameSpace.instance.GetWorldY(digitalisY);
                if (Rotate(false)) {
                    nearestOnLineX = digitalisX;
                    nearestOnLineY = digitalisY;
                }
            } else {
                if (ChooseClosest(creeperDist, creeperX, creeperY, runnerDist, runnerX, runnerY, ref targetX, ref targetY)) {
                    Rotate(false);
                }
            }
        }

        if (firePriority == FIRE_PRIORITY.RUNNERS) {
            if (runnerX > -1) {
                targetX = GameSpace.instance.GetWorldX(runnerX);
                targetY = GameSpace.instance.GetWorldY(runnerY);
                if (Rotate(false)) {
                    nearestOnLineX = runnerX;
                    nearestOnLineY = runnerY;
                }
            } else {
                if (ChooseClosest(creeperDist, creeperX, creeperY, digitalisDist, digitalisX, digitalisY, ref targetX, ref targetY)) {
                    Rotate(false);
                }
            }
        }

        // The 0.000001 tolerance lets an ammo value that float drift has left just under
        // FIRE_COST, such as 0.2499999, still count. The cooldown restarts even when the unit is
        // unarmed or no target is found on the line.
        if (unitEnabled && coolDown <= 0 && um.ammo >= FIRE_COST - 0.000001) {
            if (um.enabled && um.armed) {
                int creeperXLine;
                int creeperYLine;
                FindEnemiesOnLine(um.gameSpaceX, um.gameSpaceY, transform.eulerAngles.z, RANGE, nearestOnLineX, nearestOnLineY, out creeperXLine, out creeperYLine);
                if (creeperXLine > -1) {
                    Fire(GameSpace.instance.GetWorldX(creeperXLine), GameSpace.instance.GetWorldY(creeperYLine));
                }
            }
            coolDown = COOL_DOWN;
        }

        // Counting down in the same tick as the reset means a COOL_DOWN of 6 gives a firing check
        // every 6 ticks, and a COOL_DOWN of 0 allows one every tick.
        if (coolDown > 0) {
            coolDown--;
        }

        PackedSprite sprite = (PackedSprite) GetComponent(typeof(PackedSprite));
        sprite.spriteMesh.UpdateColorsCW3(new Color(1.0f, 1.0f - gunHeat, 1.0f - gunHeat));

        // Cooling from full heat at 1.0 back to 0 takes about 167 ticks.
        gunHeat -= 0.006f;
        if (gunHeat < 0.0f) {
            gunHeat = 0.0f;
        }

        // Recoil recovery pulls the barrel 0.5 units per tick toward its origin, opposite its
        // current facing, and snaps it to zero once the remaining distance is 1 or less. After a
        // shot at 4 units, it goes 3.5, 3.0, 2.5, 2.0, 1.5, then 0.
        if (transform.localPosition.x != 0) {
            float deltaX = Mathf.Cos(transform.eulerAngles.z * Mathf.PI / 180.0f);
            float deltaY = Mathf.Sin(transform.eulerAngles.z * Mathf.PI / 180.0f);

            float len = transform.localPosition.x * transform.localPosition.x + transform.localPosition.y * transform.localPosition.y;
            float dist = Mathf.Sqrt(len);

            if (dist > 0.0f) {
                dist -= 0.5f;
            }

            if (dist <= 1.0f) {
                transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
            } else {
                transform.localPosition = new Vector3(-dist * deltaX, -dist * deltaY, transform.localPosition.z);
            }
        }
        // The second barrel uses the first barrel's angle and returns 1 unit per tick. From 8
        // units it goes 7, 6, 5, 4, 3, 2, then 0.
        if (barrelTransform2.localPosition.x != 0) {
            float deltaX = Mathf.Cos(transform.eulerAngles.z * Mathf.PI / 180.0f);
            float deltaY = Mathf.Sin(transform.eulerAngles.z * Mathf.PI / 180.0f);

            float len = barrelTransform2.localPosition.x * barrelTransform2.localPosition.x + barrelTransform2.localPosition.y * barrelTransform2.localPosition.y;
            float dist = Mathf.Sqrt(len);

            if (dist > 0.0f) {
                dist -= 1.0f;
            }

            if (dist <= 1.0f) {
                barrelTransform2.localPosition = new Vector3(0, 0, barrelTransform2.localPosition.z);
            } else {
                barrelTransform2.localPosition = new Vector3(-dist * deltaX, -dist * deltaY, barrelTransform2.localPosition.z);
            }
        }
    }

    /// <summary>
    /// An x index of -1 means that kind is absent. When both kinds are present, a tie goes to the
    /// second one. On false, tx and ty are left unchanged.
    /// </summary>
    private bool ChooseClosest(float d1, int dx1, int dy1, float d2, int dx2, int dy2, ref float tx, ref float ty) {
        if (dx1 < 0 && dx2 < 0) { // there is nothing in either spot
            return false;
        }
        if (dx1 >= 0 && dx2 < 0) {
            tx = GameSpace.instance.GetWorldX(dx1);
            ty = GameSpace.instance.GetWorldY(dy1);
            return true;
        }
        if (dx1 < 0 && dx2 >= 0) {
            tx = GameSpace.instance.GetWorldX(dx2);
            ty = GameSpace.instance.GetWorldY(dy2);
            return true;
        }
        if (d1 < d2) {
            tx = GameSpace.instance.GetWorldX(dx1);
            ty = GameSpace.instance.GetWorldY(dy1);
        } else {
            tx = GameSpace.instance.GetWorldX(dx2);
            ty = GameSpace.instance.GetWorldY(dy2);
        }
        return true;
    }

    /// <summary>
    /// Walks a Bresenham line from the barrel's cell and notes the first cell of each enemy kind
    /// along with its step count. It then applies the fire priority, falling back to the kind with
    /// fewer steps, and leaves gsx and gsy at -1 if nothing was found.
    /// </summary>
    private void FindEnemiesOnLine(
        int x0, int y0, float angle, int maxRange, int hardTargetX, int hardTargetY, out int gsx, out int gsy
    ) {
        gsx = -1;
        gsy = -1;
        int creeperXLine = -1;
        int creeperYLine = -1;
        int digitalisXLine = -1;
        int digitalisYLine = -1;
        int runnerXLine = -1;
        int runnerYLine = -1;
        int distCreeperLine = int.MaxValue;
        int distDigitalisLine = int.MaxValue;
        int distRunnerLine = int.MaxValue;
        int distTemp = 0;

        int cX, cY, incX, incY, bigD, i, u, v;

        int[] terrainData = GameSpace.instance.terrain.terrain;
        int[] wallsData = GameSpace.instance.terrain.walls;
        int[] creeperData = GameSpace.instance.creeperSimulation.data;

        double baseHeight = terrainData[x0 + y0 * GameSpace.GAMESPACE_WIDTH];
        int creepPut, digitalis, runners;

        cX = x0;
        cY = y0;

        // With a hard target, the line ends exactly at that cell. Otherwise it runs maxRange cells
        // along the angle; for example, angle 0 with a range of 13 gives incX 13 and incY 0.
        if (hardTargetX != -1) {
            incX = hardTargetX - x0;
            incY = hardTargetY - y0;
        } else {
            incX = (int) (Mathf.Cos(angle * Mathf.Deg2Rad) * maxRange);
            // The sine is negated, so grid Y steps run opposite to the positive Y direction of the
            // angle.
            incY = -(int) (Mathf.Sin(angle * Mathf.Deg2Rad) * maxRange);
        }

        // A zero delta gets a sign of -1, which is harmless because a zero minor axis never
        // accumulates a step. If both deltas are zero, no loop runs and only the start cell is
        // checked.
        u = incX > 0 ? 1 : -1;
        v = incY > 0 ? 1 : -1;

        incX = incX < 0 ? -incX : incX;     // performance is better if I don't use abs all the time
        incY = incY < 0 ? -incY : incY;

        // The start cell is checked at step 0 before the walk begins, so an enemy on the unit's
        // own cell can be chosen.
        creepPut = GameSpace.instance.creeperSimulation.GetCreeper(cX, cY, false);
        digitalis = GameSpace.instance.digitalis.digitalisData[cX + cY * GameSpace.GAMESPACE_WIDTH];
        runners = GameSpace.instance.runnerMap[cX + cY * GameSpace.GAMESPACE_WIDTH].Count;
        if (creepPut > 0 || digitalis > 0 || runners > 0) {
            if (creeperXLine == -1 && creepPut > 0) {
                creeperXLine = cX;
                creeperYLine = cY;
                distCreeperLine = distTemp;
            }
            if (digitalisXLine == -1 && digitalis > 0) {
                digitalisXLine = cX;
                digitalisYLine = cY;
                distDigitalisLine = distTemp;
            }
            if (runnerXLine == -1 && runners > 0) {
                runnerXLine = cX;
                runnerYLine = cY;
                distRunnerLine = distTemp;
            }
        }
        distTemp++;

        // X is the major axis here. bigD starts at half of incX so the minor steps fall near the
        // true line: with incX 4 and incY 2, Y advances at steps 1 and 3.
        if (incX > incY) {
            bigD = incX / 2;
            for (i = 1; i <= incX; i++) {
                cX += u;
                bigD += incY;
                if (bigD >= incX) {
                    bigD -= incX;
                    cY += v;
                }
                // The trace ends at the map edge, at the first wall, or at the first cell that
                // fails Util.heightOK against the starting terrain height, so nothing past those
                // points can be chosen.
                if (cX < 0 || cX >= GameSpace.GAMESPACE_WIDTH || cY < 0 || cY >= GameSpace.GAMESPACE_HEIGHT) {
                    break;
                }
                if (wallsData[cX + cY * GameSpace.GAMESPACE_WIDTH] > 0) {
                    break;
                }
                if (!Util.heightOK(cX, cY, u, v, baseHeight, false, false)) {
                    break;
                }

                creepPut = GameSpace.instance.creeperSimulation.GetCreeper(cX, cY, false);
                digitalis = GameSpace.instance.digitalis.digitalisData[cX + cY * GameSpace.GAMESPACE_WIDTH];
                runners = GameSpace.instance.runnerMap[cX + cY * GameSpace.GAMESPACE_WIDTH].Count;
                if (creepPut > 0 || digitalis > 0 || runners > 0) {
                    if (creeperXLine == -1 && creepPut > 0) {
                        creeperXLine = cX;
                        creeperYLine = cY;
                        distCreeperLine = distTemp;
                    }
                    if (digitalisXLine == -1 && digitalis > 0) {
                        digitalisXLine = cX;
                        digitalisYLine = cY;
                        distDigitalisLine = distTemp;
                    }
                    if (runnerXLine == -1 && runners > 0) {
                        runnerXLine = cX;
                        runnerYLine = cY;
                        distRunnerLine = distTemp;
                    }
                }
                distTemp++;
            }
        } else {
            bigD = incY / 2;
            for (i = 1; i <= incY; i++) {
                cY += v;
                bigD += incX;
                if (bigD >= incY) {
                    bigD -= incY;
                    cX += u;
                }

                if (cX < 0 || cX >= GameSpace.GAMESPACE_WIDTH || cY < 0 || cY >= GameSpace.GAMESPACE_HEIGHT) {
                    break;
                }
                if (wallsData[cX + cY * GameSpace.GAMESPACE_WIDTH] > 0) {
                    break;
                }
                if (!Util.heightOK(cX, cY, u, v, baseHeight, false, false)) {
                    break;
                }

                creepPut = GameSpace.instance.creeperSimulation.GetCreeper(cX, cY, false);
                digitalis = GameSpace.instance.digitalis.digitalisData[cX + cY * GameSpace.GAMESPACE_WIDTH];
                runners = GameSpace.instance.runnerMap[cX + cY * GameSpace.GAMESPACE_WIDTH].Count;
                if (creepPut > 0 || digitalis > 0 || runners > 0) {
                    if (creeperXLine == -1 && creepPut > 0) {
                        creeperXLine = cX;
                        creeperYLine = cY;
                        distCreeperLine = distTemp;
                    }
                    if (digitalisXLine == -1 && digitalis > 0) {
                        digitalisXLine = cX;
                        digitalisYLine = cY;
                        distDigitalisLine = distTemp;
                    }
                    if (runnerXLine == -1 && runners > 0) {
                        runnerXLine = cX;
                        runnerYLine = cY;
                        distRunnerLine = distTemp;
                    }
                }
                distTemp++;
            }
        }

        // Line distances are counted in steps, not Euclidean units. The ChooseClosestOnLine result
        // is ignored because gsx staying at -1 already signals that nothing was found.
        if (firePriority == FIRE_PRIORITY.CREEPER) {
            if (creeperXLine != -1) {
                gsx = creeperXLine;
                gsy = creeperYLine;
            } else {
                ChooseClosestOnLine(distDigitalisLine, digitalisXLine, digitalisYLine, distRunnerLine, runnerXLine, runnerYLine, ref gsx, ref gsy);
            }
        }

        if (firePriority == FIRE_PRIORITY.DIGITALIS) {
            if (digitalisXLine != -1) {
                gsx = digitalisXLine;
                gsy = digitalisYLine;
            } else {
                ChooseClosestOnLine(distCreeperLine, creeperXLine, creeperYLine, distRunnerLine, runnerXLine, runnerYLine, ref gsx, ref gsy);
            }
        }

        if (firePriority == FIRE_PRIORITY.RUNNERS) {
            if (runnerXLine != -1) {
                gsx = runnerXLine;
                gsy = runnerYLine;
            } else {
                ChooseClosestOnLine(distCreeperLine, creeperXLine, creeperYLine, distDigitalisLine, digitalisXLine, digitalisYLine, ref gsx, ref gsy);
            }
        }
    }

    /// <summary>
    /// Works the same way as ChooseClosest but with grid indices and step counts: -1 means absent,
    /// and ties go to the second kind.
    /// </summary>
    private bool ChooseClosestOnLine(int d1, int dx1, int dy1, int d2, int dx2, int dy2, ref int tx, ref int ty) {
        if (dx1 < 0 && dx2 < 0) { // there is nothing in either spot
            return false;
        }
        if (dx1 >= 0 && dx2 < 0) {
            tx = dx1;
            ty = dy1;
            return true;
        }
        if (dx1 < 0 && dx2 >= 0) {
            tx = dx2;
            ty = dy2;
            return true;
        }
        if (d1 < d2) {
            tx = dx1;
            ty = dy1;
        } else {
            tx = dx2;
            ty = dy2;
        }
        return true;
    }

    /// <summary>
    /// Scans a square of side 2 × RANGE + 1, clipped to the map and trimmed to a circle by squared
    /// distance. For each kind it keeps the lowest-scoring cell that has line of sight.
    /// </summary>
    private void FindNearestEnemies(
        int gameSpaceX, int gameSpaceY,
        out int creeperX, out int creeperY,
        out int digitalisX, out int digitalisY,
        out int runnerX, out int runnerY,
        out float creeperDist, out float digitalisDist, out float runnerDist
    ) {
        int maxDist = RANGE;

        creeperX = -1;
        creeperY = -1;
        digitalisX = -1;
        digitalisY = -1;
        runnerX = -1;
        runnerY = -1;

        float creeperNum = Mathf.Infinity;
        float digitalisNum = Mathf.Infinity;
        float runnerNum = Mathf.Infinity;

        float viewEval;
        float shortDist;

        // Some speedup properties
        int maxDistSqr = maxDist * maxDist;
        int gameSpaceWidthLocal = GameSpace.GAMESPACE_WIDTH;
        int gameSpaceHeightLocal = GameSpace.GAMESPACE_HEIGHT;

        int[] creeperDataLocalCopy = GameSpace.instance.creeperSimulation.data;
        int[] digitalisDataLocalCopy = GameSpace.instance.digitalis.digitalisData;
        int[] terrainDataLocalCopy = GameSpace.instance.terrain.terrain;
        HashSet<UnitManager>[] runnerMapLocalCopy = GameSpace.instance.runnerMap;

        int i, j;

        // The unit's own terrain height, which decides whether the creeper height penalty applies.
        int myReal = terrainDataLocalCopy[gameSpaceX + gameSpaceY * gameSpaceWidthLocal]; // 1             // my height
        for (i = gameSpaceX - maxDist; i <= gameSpaceX + maxDist; i++) {                       // Outer Loop - maximum calculation space
            if (i < 0 || i >= gameSpaceWidthLocal) {
                continue;
            }
            for (j = gameSpaceY - maxDist; j <= gameSpaceY + maxDist; j++) {

                if (j < 0 || j >= gameSpaceHeightLocal) {
                    continue;
                }

                int useDistSqr = (i - gameSpaceX) * (i - gameSpaceX) + (j - gameSpaceY) * (j - gameSpaceY);

                if (useDistSqr > maxDistSqr) {                // Skip if far away
                    continue;
                }

                // Get values
                int creeperVal = creeperDataLocalCopy[i + j * gameSpaceWidthLocal];
                int digiVal = digitalisDataLocalCopy[i + j * gameSpaceWidthLocal];
                int runnersVal = runnerMapLocalCopy[i + j * gameSpaceWidthLocal].Count;

                // Skip if no enemies in the space
                if (creeperVal <= 0 && digiVal <= 0 && runnersVal <= 0) {
                    continue;
                }

                if (terrainDataLocalCopy[i + j * gameSpaceWidthLocal] < myReal) {   // 6         // They are below
                    // For a lower creeper cell, (RANGE - 3) squared is added to the score. With
                    // RANGE 13, a lower cell 3 away scores 9 + 100 = 109 and loses to a level cell
                    // 10 away, which scores 100.
                    shortDist = (float) (RANGE - 3);
                } else {                                                                // 7         // They are above
                    shortDist = 0.0f;
                }

                viewEval = useDistSqr + shortDist * shortDist;

                // This pre-check skips the line-of-sight calls when the cell could not improve any
                // of the three kinds.
                if ((creeperVal > 0 && viewEval < creeperNum) ||
                    (digiVal > 0 && useDistSqr < digitalisNum) ||
                    (runnersVal > 0 && useDistSqr < runnerNum)) {
                    if (Util.hasLOS(gameSpaceX, gameSpaceY, i, j, false, false)) {    // at least someone can detect them
                        if (creeperVal > 0 && viewEval < creeperNum) {
                            // Creeper on level or higher ground must also pass a second hasLOS
                            // call with extra flags set.
                            if (shortDist != 0.0f || (Util.hasLOS(gameSpaceX, gameSpaceY, i, j, false, false, false, false, true))) {
                                creeperNum = viewEval;
                                creeperX = i;
                                creeperY = j;
                            }
                        }
                        if (digiVal > 0 && useDistSqr < digitalisNum) {
                            digitalisNum = useDistSqr;
                            digitalisX = i;
                            digitalisY = j;
                        }
                        if (runnersVal > 0 && useDistSqr < runnerNum) {
                            runnerNum = useDistSqr;
                            runnerX = i;
                            runnerY = j;
                        }
                    }
                }
            }
        }

        // A found kind reports its squared score, not the square root, which is what ChooseClosest
        // compares.
        if (creeperX != -1) {
            creeperDist = creeperNum;
        } else {
            creeperDist = -1;
        }
        if (digitalisX != -1) {
            digitalisDist = digitalisNum;
        } else {
            digitalisDist = -1;
        }
        if (runnerX != -1) {
            runnerDist = runnerNum;
        } else {
            runnerDist = -1;
        }
    }

    /// <summary>
    /// Scores each cell holding creeper or digitalis by squared distance plus the squared drop from
    /// the unit's terrain to the cell's terrain plus creeper / 1,000,000, clamped at 0 for higher
    /// cells. The lowest score with line of sight wins. For example, own terrain 5 and a cell at
    /// terrain 3 with 1,000,000 creeper gives a drop of 1.
    /// </summary>
    private void FindNearestCreeper2(int gameSpaceX, int gameSpaceY, out int chosenX, out int chosenY) {
        int maxDist = RANGE;

        chosenX = -1;
        chosenY = -1;

        float chosenCreeperEval = System.Int32.MaxValue;

        // Some speedup properties
        int maxDistSqr = maxDist * maxDist;
        int gameSpaceWidthLocal = GameSpace.GAMESPACE_WIDTH;
        int gameSpaceHeightLocal = GameSpace.GAMESPACE_HEIGHT;

        int[] creeperDataLocalCopy = GameSpace.instance.creeperSimulation.data;
        int[] digitalisDataLocalCopy = GameSpace.instance.digitalis.digitalisData;
        int[] terrainDataLocalCopy = GameSpace.instance.terrain.terrain;

        int i, j;

        for (i = gameSpaceX - maxDist; i <= gameSpaceX + maxDist; i++) {                       // Outer Loop - maximum calculation space
            if (i < 0 || i >= gameSpaceWidthLocal) {
                continue;
            }
            for (j = gameSpaceY - maxDist; j <= gameSpaceY + maxDist; j++) {

                if (j < 0 || j >= gameSpaceHeightLocal) {
                    continue;
                }

                float innerReal = terrainDataLocalCopy[i + j * gameSpaceWidthLocal] + creeperDataLocalCopy[i + j * gameSpaceWidthLocal] / 1000000.0f;   // their height (including creeper)
                float heightCost = terrainDataLocalCopy[gameSpaceX + gameSpaceY * gameSpaceWidthLocal] - innerReal;   // relative height to me

                if (heightCost < 0) {
                    heightCost = 0;
                }

                int useDistSqr = (i - gameSpaceX) * (i - gameSpaceX) + (j - gameSpaceY) * (j - gameSpaceY);

                if (useDistSqr > maxDistSqr) {                // Skip if far away
                    continue;
                }

                float viewEval2 = useDistSqr + heightCost * heightCost;

                // Get values
                int creeperVal = creeperDataLocalCopy[i + j * gameSpaceWidthLocal];
                int digiVal = digitalisDataLocalCopy[i + j * gameSpaceWidthLocal];

                // Skip if no enemies in the space
                if (creeperVal <= 0 && digiVal <= 0) {
                    continue;
                }

                // Because the test is <=, a tie goes to the cell scanned later, meaning larger i
                // and then larger j.
                if (viewEval2 <= chosenCreeperEval) {
                    if (Util.hasLOS(gameSpaceX, gameSpaceY, i, j, false, false)) {
                        chosenCreeperEval = viewEval2;
                        chosenX = i;
                        chosenY = j;
                    }
                }
            }
        }
    }


    // Return value indicates whether barrel has arrived to target
    private bool Rotate(bool baseState) {
        float useAngle;

        if (baseState) {
            useAngle = -90.0f;
        } else {
            float xSpan = targetX - um.coordX;
            float ySpan = targetY - um.coordY;
            useAngle = Mathf.Atan2(ySpan, xSpan) * 180.0f / Mathf.PI;
        }

        float angDif = Util.AngleSpan(transform.eulerAngles.z, useAngle);
        float angDifAbs = angDif < 0 ? -angDif : angDif;

        // Close enough or finished
        if (angDifAbs < Mathf.Abs(angularVelocity)) {
            transform.eulerAngles = transform.eulerAngles = new Vector3(0, 0, useAngle);
            barrelTransform2.eulerAngles = transform.eulerAngles;
            return true;
        }

        // Acceleration
        if (angDif < 0) {
            angularVelocity -= ROT_SPEED / 5.0f;
            if (angularVelocity < -ROT_SPEED) {
                angularVelocity = -ROT_SPEED;
            }
        } else {                                                     // spin clockwise
            angularVelocity += ROT_SPEED / 5.0f;
            if (angularVelocity > ROT_SPEED) {
                angularVelocity = ROT_SPEED;
            }
        }
        transform.Rotate(0, 0, angularVelocity);
        barrelTransform2.eulerAngles = transform.eulerAngles;

        return false;
    }

    /// <summary>
    /// If the pool returns no shot, nothing happens: no ammo is spent and no heat is added,
    /// although the caller still restarts the cooldown.
    /// </summary>
    void Fire(float targetX, float targetY) {
        ShotManager shot = (ShotManager) AmmoManager.GetAmmo("PulseBullet");

        if (shot != null) {
            gunHeat += 0.05f;
            um.ammo -= FIRE_COST;
            // Clamping ammo to zero keeps float leftovers from leaving a tiny positive or negative
            // balance.
            if (um.ammo <= 0.00001) {
                um.ammo = 0.0f;
            }
            if (gunHeat > 1) {
                gunHeat = 1.0f;
            }
            // The shot starts at the parent's coordinates, nudged 0.01 along Z.
            shot.coords = um.coords + new Vector3(0, 0, 0.01f);
            shot.targetX = targetX;
            shot.targetY = targetY;
            shot.DAMAGE_AMT = DAMAGE_AMT;
            shot.DAMAGE_DIGITALIS_AMT = DAMAGE_DIGITALIS_AMT;
            shot.DAMAGE_DIGITALIS_DIST = 1;
            shot.DAMAGE_COUNT = DAMAGE_COUNT;
            shot.DAMAGE_MAXDIST = DAMAGE_MAXDIST;
            shot.DAMAGE_RUNNER_AMT = DAMAGE_RUNNER_AMT;

            float horiz = Mathf.Cos(transform.eulerAngles.z * Mathf.PI / 180.0f);
            float vert = Mathf.Sin(transform.eulerAngles.z * Mathf.PI / 180.0f);

            // Recoil pushes the first barrel 4 units and the second barrel 8 units opposite the
            // facing, and GameUpdate then pulls them back.
            float newLocalX = horiz * 4;
            float newLocalY = vert * 4;
            transform.localPosition = new Vector3(-newLocalX, -newLocalY, transform.localPosition.z);
            barrelTransform2.localPosition = new Vector3(-newLocalX * 2, -newLocalY * 2, barrelTransform2.localPosition.z);

            if (GameSpace.instance.showExplosions) {
                // The shell effect appears 5 units opposite the facing and takes the barrel's
                // rotation.
                EffectManager effect = EffectManager.GetEffect("PulseCannonShellEffect", um.transform.localPosition + new Vector3(-horiz * 5, -vert * 5, -0.02f), new Vector3(1, 1, 1), 1.0f / 30.0f);
                effect.transform.rotation = transform.rotation;
            }

            AudioController.Play("PulseCannonFire");
        }
    }

    public virtual XmlNode WriteXML(XmlNode doc) {
        XmlElement node = XMLHelper.WriteNode(doc, "PulseCannonBarrelManager");
        // The short tag names must match the ones ReadXML reads.
        XMLHelper.WriteNode(node, "uc", updateCount);
        XMLHelper.WriteNode(node, "cd", coolDown);
        XMLHelper.WriteNode(node, "gh", gunHeat);
        // angularVelocity and the target coordinates are not saved, so a loaded barrel starts from
        // rest and picks a new aim on its next tick.
        XMLHelper.WriteNode(node, "r", transform.eulerAngles);
        XMLHelper.WriteNode(node, "fp", (int) firePriority);
        return node;
    }

    public virtual void ReadXML(XmlNode node) {
        updateCount = XMLHelper.ReadIntNode(node, "uc");
        coolDown = XMLHelper.ReadIntNode(node, "cd");
        gunHeat = XMLHelper.ReadFloatNode(node, "gh");
        transform.eulerAngles = XMLHelper.ReadVector3Node(node, "r");
        // Setting the second barrel after the first keeps the two angles matched. Assigning
        // firePriority through the setter also restores the barrel's animation frame.
        barrelTransform2.eulerAngles = transform.eulerAngles;
        firePriority = (FIRE_PRIORITY) Enum.ToObject(typeof(FIRE_PRIORITY), XMLHelper.ReadIntNode(node, "fp"));
    }
}
