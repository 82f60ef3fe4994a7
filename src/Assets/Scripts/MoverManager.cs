/*
 * Runs a flying unit that carries terrain one level at a time from a source cell to a destination
 * cell. Jobs arrive through AddMoverSite and wait in order in sites. GameUpdate drives a state
 * machine: the mover takes off, flies to the first site's source, digs, flies to its destination
 * and drops. Once the queue is empty it flies back to moverPadManager's cell and lands. Digging
 * and dropping change the shared terrain array directly, then re-render the cell and redeploy
 * nearby collectors; each site's markers are destroyed when the site finishes or the unit dies.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MoverManager : UnitManager, IManager {
    /// <summary>
    /// Flight phases stepped by GameUpdate; Digging and Dropping are timed waits over the cell the
    /// mover has reached.
    /// </summary>
    public enum State {
        Landed,
        TakingOff,
        Landing,
        Flying,
        Digging,
        Dropping};
    public enum Mode {
        DIG,
        DROP
    };

    /// <summary>
    /// Durations counted in GameUpdate calls: 120 ticks to dig one level and 20 to drop it.
    /// </summary>
    private int DIG_TIME = 120;
    private int DROP_TIME = 20;

    [NonSerialized]
    public float MOVE_SPEED = 5.0f;
    [NonSerialized]
    public float TAKEOFF_SPEED = 0.1f;

    public MoverPadManager moverPadManager;

    /// <summary>
    /// One queued job: take a level of terrain from the source cell and put it on the destination
    /// cell, with srcGO and dstGO as the on-map markers for each end.
    /// </summary>
    public class MoverSite {
        public int srcGameSpaceX, srcGameSpaceY;
        public int dstGameSpaceX, dstGameSpaceY;
        public GameObject srcGO, dstGO;

        public MoverSite(int srcGameSpaceX, int srcGameSpaceY, int dstGameSpaceX, int dstGameSpaceY) {
            this.srcGameSpaceX = srcGameSpaceX;
            this.srcGameSpaceY = srcGameSpaceY;
            this.dstGameSpaceX = dstGameSpaceX;
            this.dstGameSpaceY = dstGameSpaceY;
        }

        /// <summary>
        /// Compares only the four cell coordinates and ignores the markers; it is an overload
        /// rather than an override of object.Equals, so List&lt;T&gt; lookups such as Contains do
        /// not use it.
        /// </summary>
        public bool Equals(MoverSite ms) {
            return ms.srcGameSpaceX == srcGameSpaceX &&
                ms.srcGameSpaceY == srcGameSpaceY &&
                ms.dstGameSpaceX == dstGameSpaceX &&
                ms.dstGameSpaceY == dstGameSpaceY;
        }
    };

    private GameObject tempTargetIndicator;
    private VectorLine tempTargetLine;
    /// <summary>
    /// First-in, first-out job queue; only sites[0] is worked on, and it is removed once its drop
    /// completes or its source is found empty.
    /// </summary>
    private List<MoverSite> sites;
    private int loadCount;
    private int digTimer;
    private int dropTimer;

    private GameObject digEffect;
    private GameObject loadedEffect;

    /// <summary>
    /// Whether the mover carries a level of terrain; the setter also starts and stops the visual
    /// effects that show it.
    /// </summary>
    private bool loaded {
        get { return _loaded; }
        set {
            // Only a change from true to false, which is a finished drop, releases a smoke ring at
            // the mover's position.
            if (_loaded && !value) {
                GameObject trail = ObjectPool.instance.GetObjectForType("SmokeRingEffect", false);
                if (trail != null) {
                    EffectManager efm = (EffectManager)trail.GetComponent(typeof(EffectManager));
                    efm.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
                    efm.SPEED = 1.0f / 90;
                    efm.Reset();
					trail.transform.localPosition = coords + new Vector3(0.0f, 0.0f, 0.01f);
                }
            }
            _loaded = value;
            // Setting true attaches a pooled MoverLoaded effect as a child so it travels with the
            // mover; setting false finishes that effect and releases it.
            if (_loaded) {
                loadedEffect = ObjectPool.instance.GetObjectForType("MoverLoaded", false);
                if (loadedEffect != null) {
                    loadedEffect.transform.parent = transform;
                    EffectManager efm = (EffectManager)loadedEffect.GetComponent(typeof(EffectManager));
                    efm.Reset();
                    loadedEffect.transform.localPosition = new Vector3(0.0f, 0.0f, -0.01f);
                }
            } else {
                if (loadedEffect != null) {
                    loadedEffect.GetComponent<EffectManager>().Finish();
                    loadedEffect = null;
                }
            }
        }
    }
    private bool _loaded;

    [NonSerialized]
    public State currentState;
    [NonSerialized]
    public Mode currentMode;

    Vector2 _tempTargetGameSpaceCoords;
    /// <summary>
    /// Cell the player is pointing at for this mover; an x below zero means no cell and hides the
    /// ghost and the line.
    /// </summary>
    public Vector2 tempTargetGameSpaceCoords {
        get { return _tempTargetGameSpaceCoords; }
        set {
            _tempTargetGameSpaceCoords = value;
            if (_tempTargetGameSpaceCoords.x < 0.0f) {
                if (tempTargetIndicator != null) {
                    tempTargetIndicator.SetActiveRecursively(false);
                    tempTargetLine.active = false;
                }
            } else {
                if (tempTargetIndicator != null) {
                    if (!tempTargetIndicator.active) {
                        tempTargetIndicator.SetActiveRecursively(true);
                        tempTargetLine.active = true;
                    }

                    // The casts to int pick the cell, so fractional coordinates are truncated.
                    tempTargetIndicator.transform.localPosition = new Vector3(GameSpace.instance.GetWorldX((int)_tempTargetGameSpaceCoords.x),
                                                                               GameSpace.instance.GetWorldY((int)_tempTargetGameSpaceCoords.y), 0.01f);
                    GameSpace.instance.commandCenter.SetUnitColor(new Color(0.0f, 1.0f, 0.0f, 1.0f), tempTargetIndicator);
                }
            }
        }
    }

    /// <summary>
    /// On selection the previous line is discarded and a new one is built with both ends at the
    /// mover's cell; the ghost is created only once and stays hidden until a target is set.
    /// </summary>
    public override bool selected {
        get { return base.selected; }
        set {
            base.selected = value;
            if (base.selected) {
                if (tempTargetIndicator != null) {
                    VectorLine.Destroy(ref tempTargetLine);
                    tempTargetLine = null;
                    tempTargetIndicator.SetActiveRecursively(false);
                }

                Vector3 v0 = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), 0.01f);
                if (tempTargetIndicator == null) {
                    tempTargetIndicator = GameSpace.instance.commandCenter.CreateGhost(name, this, false);
                    tempTargetIndicator.SetActiveRecursively(false);
                }
                Vector3[] vArr = new Vector3[]{v0, v0};
                tempTargetLine = new VectorLine("tempTargetLine", vArr, new Color(1.0f, 1.0f, 1.0f, 0.3f), null, 1.0f);
            } else {
                if (tempTargetIndicator != null) {
                    VectorLine.Destroy(ref tempTargetLine);
                    tempTargetLine = null;
                    tempTargetIndicator.SetActiveRecursively(false);
                }
            }
        }
    }

    public override void Start() {
        MAX_ALTITUDE = 2.0f;
        SHADOW_DIST = 2.0f;
        SHADOW_SCALE = 0.9f;
        SHADOW_ALPHA = 0.3f;
        base.Start();
        sites = new List<MoverSite>();
    }

    public override void Update() {
        base.Update();
        // Redraws only while both preview objects exist and are visible, keeping the line's ends
        // on the mover and on the ghost as the mover moves.
        if (tempTargetIndicator != null && tempTargetLine != null && tempTargetIndicator.active && tempTargetLine.active) {
            tempTargetLine.points3[0] = transform.localPosition + new Vector3(0.0f, 0.0f, -10.0f);
            tempTargetLine.points3[1] = tempTargetIndicator.transform.localPosition + new Vector3(0.0f, 0.0f, -10.0f);
            tempTargetLine.Draw3D();
        }
    }

    public override void GameUpdate() {
        base.GameUpdate();
        switch (currentState) {
            case State.Landed:
                break;
            case State.TakingOff:
                // Climbing decreases coordZ until -coordZ reaches MAX_ALTITUDE; the value is then
                // clamped to -MAX_ALTITUDE and flight begins.
                coordZ -= TAKEOFF_SPEED;
                if (-coordZ >= MAX_ALTITUDE) {
                    coordZ = -MAX_ALTITUDE;
                    currentState = State.Flying;
                }
                break;
            case State.Landing:
                // Descends until coordZ reaches baseHeight, then clamps to it so the overshoot
                // from the fixed step is removed.
                coordZ += TAKEOFF_SPEED;
                if (coordZ >= baseHeight) {
                    coordZ = baseHeight;
                    currentState = State.Landed;
                }
                break;
            case State.Flying:
                float spd = MOVE_SPEED;
                if (loaded) {
                    spd /= 5.0f;
                }

                bool returning = false;
                int dstIdx, dstIdy;
                // Choosing the target: an empty queue means return to the pad; otherwise a loaded
                // mover heads for sites[0]'s destination and an empty one for its source.
                if (sites.Count > 0) {
                    if (loaded) {
                        dstIdx = sites[0].dstGameSpaceX;
                        dstIdy = sites[0].dstGameSpaceY;
                    } else {
                        dstIdx = sites[0].srcGameSpaceX;
                        dstIdy = sites[0].srcGameSpaceY;
                    }
                } else {
                    returning = true;
                    dstIdx = moverPadManager.gameSpaceX;
                    dstIdy = moverPadManager.gameSpaceY;
                }
                float distx = GameSpace.instance.GetWorldX(dstIdx) - coordX;
                float disty = GameSpace.instance.GetWorldY(dstIdy) - coordY;
                float totaldist = Mathf.Sqrt(distx * distx + disty * disty);
                // Snaps onto the target once the remaining distance is under one step, so it never
                // overshoots. Example: 3 across and 4 up gives a distance of 5, which is not under
                // a speed of 5, so the mover moves the full 3 and 4; on the next tick the distance
                // is 0, so it snaps and arrives.
                if (totaldist < spd) {
                    coords = new Vector3(GameSpace.instance.GetWorldX(dstIdx), GameSpace.instance.GetWorldY(dstIdy), coordZ);
                    if (returning) {
                        currentState = State.Landing;
                    } else if (loaded) {
                        currentState = State.Dropping;
                    } else {
                        // A source cell at zero or below has nothing to dig, so the whole site is
                        // dropped and the next target is chosen on the following tick.
                        if (GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH] <= 0) {
                            Destroy(sites[0].srcGO);
                            Destroy(sites[0].dstGO);
                            sites.RemoveAt(0);
                        } else {
                            currentState = State.Digging;
                            digEffect = ObjectPool.instance.GetObjectForType("MoverDig", false);
                            if (digEffect != null) {
                                EffectManager efm = (EffectManager)digEffect.GetComponent(typeof(EffectManager));
                                efm.Reset();
                                digEffect.transform.localPosition = transform.localPosition - new Vector3(0.0f, 0.0f, 0.01f);
                            }
                        }
                    }
                } else {
                    // Moves one step of length spd along the unit direction toward the target.
                    coords = new Vector3(coordX + distx / totaldist * spd, coordY + disty / totaldist * spd, coordZ);
                }
                break;
            case State.Digging:
                ++digTimer;
                // The terrain is checked again after the wait because it may have been lowered
                // meanwhile; on success only the source marker goes, and the site stays for its
                // drop.
                if (digTimer >= DIG_TIME) {
                    if (GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH] > 0) {
                        PerformDig();
                        loaded = true;
                        Destroy(sites[0].srcGO);
                    } else {
                        Destroy(sites[0].srcGO);
                        Destroy(sites[0].dstGO);
                        sites.RemoveAt(0);
                    }
                    if (digEffect != null) {
                        digEffect.GetComponent<EffectManager>().Finish();
                        digEffect = null;
                    }
                    // The timer is reset so the next dig waits the full DIG_TIME again; Flying
                    // then heads for the destination or, after an abandoned site, for the next
                    // job.
                    digTimer = 0;
                    currentState = State.Flying;
                }
                break;
            case State.Dropping:
                ++dropTimer;
                if (dropTimer >= DROP_TIME) {
                    // 9 is the highest level a drop may build on; below it the drop completes and
                    // the site is finished.
                    if (GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH] < 9) {
                        PerformDrop();
                        loaded = false;
                        Destroy(sites[0].srcGO);
                        Destroy(sites[0].dstGO);
                        sites.RemoveAt(0);
                    } else {
                        // When the destination is already full, the drop moves to the nearest cell
                        // that can take it and the load is kept; if no cell on the map can take
                        // it, the mover destroys itself.
                        Vector2 alt = FindAlternateMoverSite(new Vector2(gameSpaceX, gameSpaceY));
                        if (alt.x < 0.0f) {
                            DestroyUnit(false);
                        } else {
                            Destroy(sites[0].dstGO);
                            sites[0].dstGameSpaceX = (int)alt.x;
                            sites[0].dstGameSpaceY = (int)alt.y;
                            // A new drop marker replaces the old one at the new destination, and
                            // the Flying state then carries the mover there.
                            sites[0].dstGO = (GameObject)Instantiate(Resources.Load("MoverSiteDropIndicator"),
                                                                     new Vector3(GameSpace.instance.GetWorldX(sites[0].dstGameSpaceX),
                                                                                 GameSpace.instance.GetWorldY(sites[0].dstGameSpaceY),
                                                                                 -0.01f), 
                                                                     Quaternion.identity);
                        }
                    }
                    dropTimer = 0;
                    currentState = State.Flying;
                }
                break;
        }
    }

    /// <summary>
    /// Removes one level from the cell under the mover, then post-processes and re-renders that
    /// cell and refreshes nearby collectors; PerformDrop does the same with one level added.
    /// </summary>
    private void PerformDig() {
        --GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
        GameSpace.instance.terrain.PostProcessTerrain();
        GameSpace.instance.terrain.RenderTerrain(gameSpaceX, gameSpaceY, 1, false);
        UpdateCollectors(gameSpaceX, gameSpaceY);
    }

    private void PerformDrop() {
        ++GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
        GameSpace.instance.terrain.PostProcessTerrain();
        GameSpace.instance.terrain.RenderTerrain(gameSpaceX, gameSpaceY, 1, false);
        UpdateCollectors(gameSpaceX, gameSpaceY);
    }

    /// <summary>
    /// Redeploys the energy grid of each deployed collector whose cell lies strictly inside its
    /// RANGE of the changed cell. Example: with RANGE 5, a collector 3 across and 4 up has
    /// deltaSquared 25, which is not under 25, so it is left as is.
    /// </summary>
    private void UpdateCollectors(int gsx, int gsy) {
        foreach (CollectorManager cm in GameSpace.instance.collectors) {
            int deltax = cm.gameSpaceX - gsx;
            int deltay = cm.gameSpaceY - gsy;
            int deltaSquared = deltax * deltax + deltay * deltay;
            if (deltaSquared < cm.RANGE * cm.RANGE && cm.deployed) {
                cm.UndeployEnergyGrid();
                cm.DeployEnergyGrid();
            }
        }
    }

    /// <summary>
    /// Breadth-first search from currentCoords for the nearest cell with terrain below 9. It
    /// returns currentCoords itself if that cell qualifies, and (-1, -1) when no cell on the map
    /// does.
    /// </summary>
    private Vector2 FindAlternateMoverSite(Vector2 currentCoords) {
        if (GameSpace.instance.terrain.terrain[(int)(currentCoords.x + currentCoords.y * GameSpace.GAMESPACE_WIDTH)] < 9) {
            return currentCoords;
        }
        Queue<Vector2> queue = new Queue<Vector2>();
        HashSet<Vector2> visited = new HashSet<Vector2>();
        visited.Add(currentCoords);
        queue.Enqueue(currentCoords);
        // Every in-bounds neighbour is queued whatever its height, so the search passes through
        // full cells. Each neighbour is tested before it is queued, in the order left, right, y-1,
        // y+1, and this order breaks ties between equally near cells.
        do {
            Vector2 v = queue.Dequeue();
            if (v.x > 0 && GameSpace.instance.terrain.terrain[(int)(v.x - 1 + v.y * GameSpace.GAMESPACE_WIDTH)] < 9) {
                return new Vector2(v.x - 1, v.y);
            }
            if (v.x > 0 && visited.Add(new Vector2(v.x - 1, v.y))) queue.Enqueue(new Vector2(v.x - 1, v.y));
            if (v.x < GameSpace.GAMESPACE_WIDTH - 1 && GameSpace.instance.terrain.terrain[(int)(v.x + 1 + v.y * GameSpace.GAMESPACE_WIDTH)] < 9) {
                return new Vector2(v.x + 1, v.y);
            }
            if (v.x < GameSpace.GAMESPACE_WIDTH - 1 && visited.Add(new Vector2(v.x + 1, v.y))) queue.Enqueue(new Vector2(v.x + 1, v.y));
            if (v.y > 0 && GameSpace.instance.terrain.terrain[(int)(v.x + (v.y - 1) * GameSpace.GAMESPACE_WIDTH)] < 9) {
                return new Vector2(v.x, v.y - 1);
            }
            if (v.y > 0 && visited.Add(new Vector2(v.x, v.y - 1))) queue.Enqueue(new Vector2(v.x, v.y - 1));
            if (v.y < GameSpace.GAMESPACE_HEIGHT - 1 && GameSpace.instance.terrain.terrain[(int)(v.x + (v.y + 1) * GameSpace.GAMESPACE_WIDTH)] < 9) {
                return new Vector2(v.x, v.y + 1);
            }
            if (v.y < GameSpace.GAMESPACE_HEIGHT - 1 && visited.Add(new Vector2(v.x, v.y + 1))) queue.Enqueue(new Vector2(v.x, v.y + 1));
        } while (queue.Count > 0);
        return new Vector2(-1, -1);
    }

    private void createTrail() {
        // Spawns a pooled trail puff on every fourth update.
        if (updateCount % 4 == 0) {
            Vector3 loc = transform.localPosition;
            loc.z += 0.01f;
            GameObject trail = ObjectPool.instance.GetObjectForType("MoveTrail", false);
            if (trail != null) {
                EffectManager efm = (EffectManager)trail.GetComponent(typeof(EffectManager));
                efm.SPEED = 0.006f;
                efm.Reset();
                trail.transform.localPosition = loc;
            }
        }
    }

    /// <summary>
    /// Destroys the markers of every unfinished site, ends any dig effect and removes the ghost
    /// before the base teardown.
    /// </summary>
    public override void DestroyUnit(bool explosionEffect = true, float scale = 1.0f, bool manual = false) {
        foreach (MoverSite ms in sites) {
            Destroy(ms.srcGO);
            Destroy(ms.dstGO);
        }
        if (digEffect != null) {
            digEffect.GetComponent<EffectManager>().Finish();
            digEffect = null;
        }
        if (tempTargetIndicator != null) {
            Destroy(tempTargetIndicator);
        }
        base.DestroyUnit(explosionEffect, scale, manual);
    }

    /// <summary>
    /// Queues the site behind any existing ones. A mover that is landed or landing takes off again
    /// from its current height; one already flying, digging or dropping picks the site up once the
    /// earlier ones are done.
    /// </summary>
    public void AddMoverSite(MoverSite ms) {
        sites.Add(ms);
        if (currentState == State.Landed || currentState == State.Landing || currentState == State.TakingOff) {
            currentState = State.TakingOff;
        }
    }

    public override void TerrainClicked(int gameSpaceX, int gameSpaceY) {
    }
}
