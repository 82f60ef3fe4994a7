/*
 * Drives the rotating barrel of a sprayer unit; on Start it finds the parent UnitManager and adds
 * itself to that unit's managers list. Each GameUpdate scans RANGE cells for the nearest creeper,
 * falling back to digitalis, and turns toward it with a gradually built-up angular velocity.
 * Separately, once the cooldown has run out and FIRE_COST of ammoAC is available, it walks a line
 * along the barrel's current heading and fires a SprayerBullet at the first enemy cell in sight,
 * or at its own cell when alwaysOn. A power zone doubles range and turn speed and halves the
 * cooldown.
 */
using UnityEngine;
using System.Xml;

public class SprayerBarrelManager : MonoBehaviour, IManager
{
    /// <summary>
    /// Multiplier applied to BASE_RANGE while the parent unit is over a power zone.
    /// </summary>
    public const float PZ_RANGE_MOD = 2;

    /// <summary>
    /// ammoAC spent per shot, and the minimum needed before a shot is tried.
    /// </summary>
    private float FIRE_COST = 1f;
    /// <summary>
    /// When set, the barrel works at any height; otherwise it only works while the parent's coordZ
    /// is 0.
    /// </summary>
    public bool AIR_ENABLED = false;
    private float PZ_ROT_SPEED_MOD = 2;
    private float PZ_COOL_DOWN_MOD = 0.5f;

    private float targetX;
    private float targetY;
    private int updateCount = 0;
    /// <summary>
    /// Updates left until the next fire check; reset to COOL_DOWN after every check that passes the
    /// ammo test.
    /// </summary>
    private int coolDown = 0;
    [System.NonSerialized]
    public bool unitEnabled = false;
    private UnitManager um;
    /// <summary>
    /// Signed degrees per update, kept between calls so turns accelerate and carry their speed over
    /// to new targets.
    /// </summary>
    private float angularVelocity;

    public static int BASE_RANGE
    {
        get 
        {
            // Example: two range techs give 13 + 4 = 17 cells, or 34 over a power zone.
            return 13 + UnitSettings.techFireRangeCount * 2;
        }
    }

    private int RANGE
    {
        get
        {
            if (um == null || !um.OverPowerZone())
            {
                return BASE_RANGE;
            } else
            {
                return (int)(BASE_RANGE * PZ_RANGE_MOD);
            }
        }
    }

    private int COOL_DOWN
    {
        get
        {
            if (um == null || !um.OverPowerZone())
            {
                // Example: three rate techs give 7 updates, or (int)3.5 = 3 over a power zone.
                return 10 - UnitSettings.techFireRateCount;
            } else
            {
                return (int)((10 - UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD);
            }
        }
    }

    private float ROT_SPEED
    {
        get
        {
            if (um == null || !um.OverPowerZone())
            {
                return 7;
            } else
            {
                return 7 * PZ_ROT_SPEED_MOD;
            }
        }
    }

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // GameUpdate dereferences um without a null check, so it relies on this having run; the
        // range, cooldown and speed getters fall back to base values while um is null.
        um = transform.parent.gameObject.GetComponent<UnitManager>();
        um.managers.Add(this);
    }

    public void Reset()
    {
    }

    public void GameUpdate()
    {
        // Counted even while the unit is still building.
        updateCount++;

        if (um.isBuilding) return;

        if (AIR_ENABLED)
        {
            unitEnabled = true;
        }
        else if (um.coordZ == 0)
        {
            unitEnabled = true;
        }
        else 
        {
            unitEnabled = false;
        }

        int creeperX;
        int creeperY;
        int digitalisX;
        int digitalisY;
        float creeperDist;
        float digitalisDist;
        FindNearestEnemies(GameSpace.instance.GetGameSpaceX(um.coordX), GameSpace.instance.GetGameSpaceY(um.coordY), out creeperX, out creeperY, out digitalisX, out digitalisY, out creeperDist, out digitalisDist);
        // Creeper wins over digitalis. With neither in range the barrel keeps its heading, and
        // turning happens even when unitEnabled is false.
        if (creeperX > -1)
        {
            targetX = GameSpace.instance.GetWorldX(creeperX);
            targetY = GameSpace.instance.GetWorldY(creeperY);
            Rotate(false);
        }
        else if (digitalisX >= 0)
        {
            targetX = GameSpace.instance.GetWorldX(digitalisX);
            targetY = GameSpace.instance.GetWorldY(digitalisY);
            Rotate(false);
        }

        // The small tolerance lets an ammoAC that drifted just below 1 still pay for a shot.
        if (unitEnabled && coolDown <= 0 && um.ammoAC >= FIRE_COST - 0.000001f)
        {
            if (um.enabled && um.armed)
            {
                int ex = -1;
                int ey = -1;
                // Aims along the barrel's present angle, not at the target found above, so shots
                // only land once the rotation has brought the barrel round.
                FindEnemiesOnLine(GameSpace.instance.GetGameSpaceX(um.coordX), GameSpace.instance.GetGameSpaceY(um.coordY), transform.eulerAngles.z, 0, RANGE, out ex, out ey);
                if (ex > -1)
                {
                    Fire(GameSpace.instance.GetWorldX(ex), GameSpace.instance.GetWorldY(ey));
                } else if (((SprayerManager)um).alwaysOn)
                {
                    Fire(GameSpace.instance.GetWorldX(um.gameSpaceX), GameSpace.instance.GetWorldY(um.gameSpaceY), true);
                }
            }

            // The cooldown restarts even if the unit was unarmed or nothing fired, so checks stay
            // spaced. With COOL_DOWN 7 it is set to 7 and decremented to 6 in the same update,
            // reaching 0 six updates later, so a check runs every 7 updates.
            coolDown = COOL_DOWN;
        }

        if (coolDown > 0) coolDown--;
    }

    /// <summary>
    /// Picks the in-range cell with the highest creeper plus damageMap value. Cells with digitalis
    /// and a value under 100000 get a fixed rank instead: 300000 for digitalis under 500000, 200000
    /// under 1000000, else 100000, so thin digitalis ranks first. Equal values go to the nearer
    /// cell, or to the later-scanned one at equal distance. Outputs -1, -1 if nothing is positive.
    /// </summary>
    private void FindDeepestCreeper(int gameSpaceX, int gameSpaceY, out int cx, out int cy)
    {
        int range = RANGE;
        int bestX = -1;
        int bestY = -1;
        int bestDistSquared = int.MaxValue;
        int rangeSquared = range * range;
        double deepest = 0d;
        int width = GameSpace.GAMESPACE_WIDTH;
        int height = GameSpace.GAMESPACE_HEIGHT;
        int[] digitalisData = GameSpace.instance.digitalis.digitalisData;
        int[] creeperData = GameSpace.instance.creeperSimulation.data;

        for (int y = gameSpaceY - range; y <= gameSpaceY + range; y++)
        {
            if (y < 0 || y >= height) continue;
            for (int x = gameSpaceX - range; x <= gameSpaceX + range; x++)
            {
                if (x < 0 || x >= width) continue;

                int distSquared = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);
                if (distSquared > rangeSquared) continue;

                double depth = creeperData[x + y * width] + GameSpace.instance.creeperSimulation.damageMap[x + y * width];
                int dig = digitalisData[x + y * width];
                if (dig > 0 && depth < 100000d)
                {
                    if (dig < 500000)
                    {
                        depth = 300000d;
                    } else if (dig < 1000000)
                    {
                        depth = 200000d;
                    } else
                    {
                        depth = 100000d;
                    }
                }

                if (depth > 0d && depth >= deepest)
                {
                    if (depth == deepest && distSquared > bestDistSquared) continue;
                    deepest = depth;
                    bestDistSquared = distSquared;
                    bestX = x;
                    bestY = y;
                }
            }
        }

        if (bestX > -1)
        {
            cx = bestX;
            cy = bestY;
        } else
        {
            cx = -1;
            cy = -1;
        }
    }

    /// <summary>
    /// Takes two candidates where an x below 0 means none. Returns false if both are missing;
    /// otherwise it converts the only present one, or the one with the smaller distance, to world
    /// coordinates. On equal distances the second wins.
    /// </summary>
    private bool ChooseClosest(float d1, int dx1, int dy1, float d2, int dx2, int dy2, ref float tx, ref float ty)
    {
        if (dx1 < 0 && dx2 < 0) return false;

        if (dx1 >= 0 && dx2 < 0)
        {
            tx = GameSpace.instance.GetWorldX(dx1);
            ty = GameSpace.instance.GetWorldY(dy1);
            return true;
        }

        if (dx1 < 0 && dx2 >= 0)
        {
            tx = GameSpace.instance.GetWorldX(dx2);
            ty = GameSpace.instance.GetWorldY(dy2);
            return true;
        }

        if (d1 < d2)
        {
            tx = GameSpace.instance.GetWorldX(dx1);
            ty = GameSpace.instance.GetWorldY(dy1);
        } else
        {
            tx = GameSpace.instance.GetWorldX(dx2);
            ty = GameSpace.instance.GetWorldY(dy2);
        }
        return true;
    }

    /// <summary>
    /// Turns toward -90 degrees when baseState is set, else toward the atan2 angle from the unit to
    /// targetX, targetY. If the remaining span is below the current speed, it snaps exactly and
    /// returns true. Otherwise it accelerates by ROT_SPEED / 5 per update in the span's direction,
    /// capped at ROT_SPEED. With ROT_SPEED 7 that is 1.4 per update, so full speed takes 5 updates
    /// and reversing from +7 to -7 takes 10.
    /// </summary>
    private bool Rotate(bool baseState)
    {
        float targetRotation = 0;

        if (baseState)
        {
            targetRotation = -90;
        } else
        {
            float dx = targetX - um.coordX;
            float dy = targetY - um.coordY;
            targetRotation = Mathf.Atan2(dy, dx) * 180f / Mathf.PI;
        }

        float span = Util.AngleSpan(transform.eulerAngles.z, targetRotation);
        float absSpan = span < 0 ? -span : span;

        // A snap leaves angularVelocity unchanged, so the next turn starts at that speed.
        if (absSpan < Mathf.Abs(angularVelocity))
        {
            transform.eulerAngles = new Vector3(0, 0, targetRotation);
            return true;
        }
        else
        {
            if (span < 0)
            {
                angularVelocity -= ROT_SPEED/5f;
                if (angularVelocity < -ROT_SPEED) angularVelocity = -ROT_SPEED;
            } else
            {
                angularVelocity += ROT_SPEED/5f;
                if (angularVelocity > ROT_SPEED) angularVelocity = ROT_SPEED;
            }
        }
        
        transform.Rotate(0, 0, angularVelocity);
        return false;
    }

    private void Fire(float targetX, float targetY, bool suppressSound = false)
    {
        // If the pool returns no bullet, no ammo is spent.
        SprayerBulletManager s = (SprayerBulletManager)AmmoManager.GetAmmo("SprayerBullet");
        if (s != null)
        {
            s.AC_PAYLOAD = 1;
            um.ammoAC -= FIRE_COST;
            // Clamps any residue below 0.00001 to zero, so rounding cannot leave a tiny or
            // negative ammoAC.
            if (um.ammoAC <= 0.00001)
            {
                um.ammoAC = 0;
            }
            s.coords = um.coords + new Vector3(0, 0, 0.01f);
            s.targetX = targetX;
            s.targetY = targetY;
            if (!suppressSound) AudioController.Play("sprayerFire");
        }
    }

    /// <summary>
    /// Samples points every 8 world units along the angle from the unit's cell, with ranges in
    /// cells multiplied by 8 to match. It stops at the map edge, past maxRange, or at an enemy cell
    /// without line of sight. It records the first creeper cell and the first digitalis cell met,
    /// and keeps walking after one is found so the other can still be seen. It outputs creeper if
    /// found, else digitalis, else -1.
    /// </summary>
    private void FindEnemiesOnLine(int gameSpaceX, int gameSpaceY, float angle, int minRange, int maxRange, out int gsx, out int gsy)
    {
        float stepX = Mathf.Cos(angle * Mathf.PI / 180f) * 8f;
        float stepY = Mathf.Sin(angle * Mathf.PI / 180f) * 8f;
        float startX = GameSpace.instance.GetWorldX(gameSpaceX);
        float startY = GameSpace.instance.GetWorldY(gameSpaceY);
        float x = startX;
        float y = startY;
        float dist = Mathf.Sqrt((x - startX) * (x - startX) + (y - startY) * (y - startY));

        gsx = -1;
        gsy = -1;
        int creeperX = -1;
        int creeperY = -1;
        int digitalisX = -1;
        int digitalisY = -1;

        // With maxRange 13, samples sit at distances 0, 8, and so on up to 104, fourteen points in
        // all.
        while ((int)(dist + 0.0001f) <= maxRange * 8)
        {
            int sx = GameSpace.instance.GetGameSpaceX(x);
            int sy = GameSpace.instance.GetGameSpaceY(y);
            if (sx < 0 || sx >= GameSpace.GAMESPACE_WIDTH || sy < 0 || sy >= GameSpace.GAMESPACE_HEIGHT) break;

            if (dist >= minRange * 8)
            {
                int creeper = GameSpace.instance.creeperSimulation.GetCreeper(sx, sy, false);
                int dig = GameSpace.instance.digitalis.digitalisData[sx + sy * GameSpace.GAMESPACE_WIDTH];
                if (creeper > 0 || dig > 0)
                {
                    if (Util.hasLOS(gameSpaceX, gameSpaceY, sx, sy, false, false))
                    {
                        if (creeperX == -1 && creeper > 0)
                        {
                            creeperX = sx;
                            creeperY = sy;
                        }
                        if (digitalisX == -1 && dig > 0)
                        {
                            digitalisX = sx;
                            digitalisY = sy;
                        }
                    } else
                    {
                        // An enemy cell without line of sight ends the walk, so nothing behind it
                        // is considered.
                        break;
                    }
                }
            }

            x += stepX;
            y += stepY;
            dist = Mathf.Sqrt((x - startX) * (x - startX) + (y - startY) * (y - startY));
        }

        if (creeperX != -1)
        {
            gsx = creeperX;
            gsy = creeperY;
        } else
        {
            gsx = digitalisX;
            gsy = digitalisY;
        }
    }

    /// <summary>
    /// Grid-cell form of ChooseClosest with the same rules, returning cell coordinates unchanged.
    /// </summary>
    private bool ChooseClosestOnLine(int d1, int dx1, int dy1, int d2, int dx2, int dy2, ref int tx, ref int ty)
    {
        if (dx1 < 0 && dx2 < 0) return false;

        if (dx1 >= 0 && dx2 < 0)
        {
            tx = dx1;
            ty = dy1;
            return true;
        }

        if (dx1 < 0 && dx2 >= 0)
        {
            tx = dx2;
            ty = dy2;
            return true;
        }

        if (d1 < d2)
        {
            tx = dx1;
            ty = dy1;
        } else
        {
            tx = dx2;
            ty = dy2;
        }
        return true;
    }

    /// <summary>
    /// Scans a circle of RANGE cells for the best-scoring creeper cell and the nearest digitalis
    /// cell, using -1 coordinates and -1 distances for none. The scan runs x outer and y inner, and
    /// strict comparisons keep the first cell found on ties.
    /// </summary>
    private void FindNearestEnemies(int gameSpaceX, int gameSpaceY, out int creeperX, out int creeperY, out int digitalisX, out int digitalisY, out float creeperDist, out float digitalisDist)
    {
        int range = RANGE;
        creeperX = -1;
        creeperY = -1;
        digitalisX = -1;
        digitalisY = -1;
        float bestCreeper = float.MaxValue;
        float bestDigitalis = float.MaxValue;
        int rangeSquared = range * range;
        int width = GameSpace.GAMESPACE_WIDTH;
        int height = GameSpace.GAMESPACE_HEIGHT;
        int[] creeperData = GameSpace.instance.creeperSimulation.data;
        int[] digitalisData = GameSpace.instance.digitalis.digitalisData;
        int[] terrain = GameSpace.instance.terrain.terrain;
        int baseHeight = terrain[gameSpaceX + gameSpaceY * width];

        for (int x = gameSpaceX - range; x <= gameSpaceX + range; x++)
        {
            if (x < 0 || x >= width) continue;
            for (int y = gameSpaceY - range; y <= gameSpaceY + range; y++)
            {
                if (y < 0 || y >= height) continue;

                int distSquared = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);
                if (distSquared > rangeSquared) continue;

                int creeper = creeperData[x + y * width];
                int dig = digitalisData[x + y * width];
                if (creeper <= 0 && dig <= 0) continue;

                float heightPenalty;
                // Creeper below the barrel's own terrain gets a penalty of range - 3, squared into
                // the score. Example with range 13: a lower cell 5 cells away scores 25 + 100 =
                // 125, losing to a level cell 11 cells away at 121.
                if (terrain[x + y * width] < baseHeight)
                {
                    heightPenalty = range - 3;
                } else
                {
                    heightPenalty = 0f;
                }
                float creeperScore = distSquared + heightPenalty * heightPenalty;

                bool betterCreeper = creeper > 0 && creeperScore < bestCreeper;
                bool betterDigitalis = dig > 0 && distSquared < bestDigitalis;
                // The cheap score test runs first, so line of sight is only checked for cells that
                // would improve a result.
                if (!betterCreeper && !betterDigitalis) continue;

                if (!Util.hasLOS(gameSpaceX, gameSpaceY, x, y, false, false)) continue;

                if (betterCreeper)
                {
                    // Penalized creeper is accepted after the basic line-of-sight check; creeper
                    // on level or higher ground must also pass a second Util.hasLOS call with
                    // extra flags.
                    if (heightPenalty != 0f || Util.hasLOS(gameSpaceX, gameSpaceY, x, y, false, false, false, false, true))
                    {
                        bestCreeper = creeperScore;
                        creeperX = x;
                        creeperY = y;
                    }
                }

                if (betterDigitalis)
                {
                    bestDigitalis = distSquared;
                    digitalisX = x;
                    digitalisY = y;
                }
            }
        }

        creeperDist = creeperX != -1 ? bestCreeper : -1f;
        digitalisDist = digitalisX != -1 ? bestDigitalis : -1f;
    }

    /// <summary>
    /// Scores each in-range creeper or digitalis cell by squared distance plus a squared height
    /// term. That term is the barrel's terrain minus the cell's terrain plus creeper / 1000000,
    /// clamped at zero. It takes the lowest score with line of sight, and &lt;= lets later cells
    /// win ties. Outputs -1, -1 if none.
    /// </summary>
    private void FindNearestCreeper2(int gameSpaceX, int gameSpaceY, out int chosenX, out int chosenY)
    {
        int range = RANGE;
        chosenX = -1;
        chosenY = -1;
        float best = int.MaxValue;
        int rangeSquared = range * range;
        int width = GameSpace.GAMESPACE_WIDTH;
        int height = GameSpace.GAMESPACE_HEIGHT;
        int[] creeperData = GameSpace.instance.creeperSimulation.data;
        int[] digitalisData = GameSpace.instance.digitalis.digitalisData;
        int[] terrain = GameSpace.instance.terrain.terrain;

        for (int x = gameSpaceX - range; x <= gameSpaceX + range; x++)
        {
            if (x < 0 || x >= width) continue;
            for (int y = gameSpaceY - range; y <= gameSpaceY + range; y++)
            {
                if (y < 0 || y >= height) continue;

                float heightDiff = terrain[gameSpaceX + gameSpaceY * width] - (terrain[x + y * width] + creeperData[x + y * width] / 1000000f);
                if (heightDiff < 0f) heightDiff = 0f;

                int distSquared = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);
                if (distSquared > rangeSquared) continue;

                float score = distSquared + heightDiff * heightDiff;
                int creeper = creeperData[x + y * width];
                int dig = digitalisData[x + y * width];
                if (creeper > 0 || dig > 0)
                {
                    if (score <= best && Util.hasLOS(gameSpaceX, gameSpaceY, x, y, false, false))
                    {
                        best = score;
                        chosenX = x;
                        chosenY = y;
                    }
                }
            }
        }
    }

    #region IManager implementation

    public virtual XmlNode WriteXML(XmlNode doc)
    {
        XmlElement bNode = XMLHelper.WriteNode(doc, "SprayerBarrelManager");
        XMLHelper.WriteNode(bNode, "uc", updateCount);
        XMLHelper.WriteNode(bNode, "cd", coolDown);
        // Rotation is stored as euler angles and applied directly to the transform in ReadXML.
        XMLHelper.WriteNode(bNode, "r", transform.eulerAngles);
        return bNode;
    }

    public virtual void ReadXML(XmlNode node)
    {
        updateCount = XMLHelper.ReadIntNode(node, "uc");
        coolDown = XMLHelper.ReadIntNode(node, "cd");
        transform.eulerAngles = XMLHelper.ReadVector3Node(node, "r");
    }

    #endregion

}
