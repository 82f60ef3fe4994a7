/*
 * Drives a landed terraforming unit that keeps picking a cell within range whose terrain differs
 * from its terraform target level and steps that cell's height one unit toward it. While a target
 * is held, each game tick spends a slice of ammo and advances the cell's shared partialTerraform
 * counter. When the counter reaches FIRE_TIME the height changes, the target is released and a new
 * one is sought at once. GameSpace.terraModFireTargets records claimed cells so pods pick distinct
 * cells, and the TerraPodBeam child and a looping sound show the beam while a target is held.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TerraPodManager : MoveManager
{
    /// <summary>
    /// Chooses the dig rule in FindDigSite: the nearest cell when true, otherwise the cell furthest
    /// from its target level. It is kept out of Unity serialization and saved through WriteXML.
    /// </summary>
    [System.NonSerialized]
    public bool closestFirst = false;

    public const float PZ_RANGE_MOD = 2;
    private float PZ_FIRE_COST_MOD = 0.25f;
    private float PZ_FIRE_TIME_MOD = 3.0f/9.0f;

    /// <summary>
    /// Range in cells grows by 2 per fire range tech level: 18 with none and 24 at level 3. RANGE
    /// doubles it inside a power zone.
    /// </summary>
    public static int BASE_RANGE { get { return 10 + 8 + UnitSettings.techFireRangeCount * 2; } }
	private int RANGE { get { return OverPowerZone() ? (int)(BASE_RANGE * 2) : BASE_RANGE; } }
    /// <summary>
    /// FIRE_COST is the ammo for one full step and FIRE_TIME the number of ticks it takes. With no
    /// fire rate tech, a step takes 30 ticks for 2 ammo; in a power zone it takes (int)(4 × 0.25) =
    /// 1 ammo over (int)(30 / 3) = 10 ticks. Each fire rate level removes 3 ticks before the power
    /// zone divisor is applied.
    /// </summary>
    private float FIRE_COST { get { return OverPowerZone() ? (int)((4)*PZ_FIRE_COST_MOD) : 2; } }
    private float FIRE_TIME { get { return OverPowerZone() ? (int)((30 - 3 * UnitSettings.techFireRateCount)*PZ_FIRE_TIME_MOD) : 30 - 3 * UnitSettings.techFireRateCount; } }

    private int firingTargetX = -1;
    private int firingTargetY = -1; 
    private EffectManager cellEffect = null;
    private TerraPodBeam beam;
    private AudioObject beamSound;

    public override void Awake()
    {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TERP, 0);
        base.Awake();

        // Requires a child object named TerraPodBeam; the beam starts hidden.
        beam = transform.Find("TerraPodBeam").GetComponent<TerraPodBeam>();
        beam.visible = false;
    }

    public override void Start()
    {
        // Registers in GameSpace.terps; DestroyUnit removes it again.
        GameSpace.instance.terps.Add(this);
        base.Start();
    }

    public override void BuildComplete()
    {
        base.BuildComplete();
		PACKET_REQUEST_RATE = (int)(6);
    }

    public override void Update()
    {
        base.Update();
        HandleSound();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (isBuilding)
            return;

        if (destroyed) return;

        // Each fire rate tech level lowers the request rate by one: 6 with none and 1 at level 5.
        PACKET_REQUEST_RATE = (int)(6 - UnitSettings.techFireRateCount);

        if (currentState == State.Landed && enabled && armed)
        {
            // A firingTargetX of -1 means no target is held.
            if (firingTargetX != -1)
            {
                // The target is dropped if the cell has reached its level (marked -1) or creeper
                // now covers it. partialTerraform is left untouched, so the cell keeps its
                // progress for whichever pod picks it next.
                if (GameSpace.instance.terrain.terraformLevels[firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH] == -1 ||
                    GameSpace.instance.creeperSimulation.data[firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH] > 0)
                {
                    RemoveFireTarget();
                }
                else
                {
                    // Spreads FIRE_COST over FIRE_TIME ticks: 2 / 30 ≈ 0.067 ammo per tick outside
                    // a power zone.
                    ammo -= FIRE_COST / FIRE_TIME;
                    GameSpace.instance.terrain.partialTerraform[firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH]++;
                    if (GameSpace.instance.terrain.partialTerraform[firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH] >= FIRE_TIME)
                    {
                        GameSpace.instance.terrain.partialTerraform[firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH] = 0;
                        ModTerrain(firingTargetX, firingTargetY);
                        RemoveFireTarget();
                        // Chains straight to the next dig site in the same tick if ammo allows.
                        Fire();
                    }

                    // Running dry releases the target but keeps the cell's partial progress.
                    if (ammo <= 0)
                    {
                        ammo = 0;
                        RemoveFireTarget();
                    }
                }
            }
            else
            {
                Fire();
            }
        }
        else if (firingTargetX != -1)
        {
            // A pod that is not landed, enabled and armed lets go of its cell so others can claim
            // it.
            RemoveFireTarget();
        }
        HandleSound();
    }

    private void HandleSound()
    {
        // Create or stop sound based on if beam is visible
        if (!GameSpace.instance.paused && beam.visible && !GameSpace.instance.firstUpdate)
        {
            if (beamSound == null)
            {
                beamSound = AudioController.Play("terramod");
            }
        }
        else
        {
            if (beamSound != null)
            {
                beamSound.Stop();
                beamSound = null;
            }
        }
    }

    private bool Fire()
    {
        // Needs one tick's worth of ammo; the 0.0001 margin absorbs float rounding in ammo.
        if (ammo >= FIRE_COST / FIRE_TIME - 0.0001f)
        {
            int fireX, fireY;
            FindDigSite(gameSpaceX, gameSpaceY, out fireX, out fireY);
            if (fireX != -1)
            {
                AddFireTarget(fireX, fireY);
                return true;
            }
        }
        return false;
    }

    void AddFireTarget(int gsx, int gsy)
    {
        // Out-of-map coordinates leave no target set.
        if (gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT) return;
        firingTargetX = gsx;
        firingTargetY = gsy;
        // Claims the cell by index x + y × width so FindDigSite skips it for other pods.
        GameSpace.instance.terraModFireTargets.Add(firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH);
        cellEffect = EffectManager.GetEffect("TerraModCell",
            new Vector3(GameSpace.instance.GetWorldX(gsx), GameSpace.instance.GetWorldY(gsy), -0.03f),
            new Vector3(1, 1, 1), 0.02f);
        // The beam runs from the pod's cell to the target cell, 5 wide at the pod and 2 at the
        // target.
        beam.SetTarget(
            new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -0.02f),
            new Vector3(GameSpace.instance.GetWorldX(gsx), GameSpace.instance.GetWorldY(gsy), -0.02f), 5, 2);
        beam.visible = true;
    }

    void RemoveFireTarget()
    {
        if (firingTargetX != -1)
        {
            GameSpace.instance.terraModFireTargets.Remove(firingTargetX + firingTargetY * GameSpace.GAMESPACE_WIDTH);
            firingTargetX = -1;
            firingTargetY = -1;
            if (cellEffect != null)
            {
                cellEffect.Finish();
                cellEffect = null;
            }
        }
        // The beam is hidden even when no target was held.
        beam.visible = false;
    }

    public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
    {
        // Releases the claimed cell before teardown so other pods can take it.
        RemoveFireTarget();
        if (beamSound != null)
        {
            beamSound.Stop();
            beamSound = null;
        }
        GameSpace.instance.terps.Remove(this);
        base.DestroyUnit(explosionEffect, scale, manual);
    }

    void UpdateCollectors(int gsx, int gsy)
    {
        foreach (CollectorManager cm in GameSpace.instance.collectors)
        {
            int xDiff = cm.gameSpaceX - gsx;
            int yDiff = cm.gameSpaceY - gsy;
            int d2 = xDiff * xDiff + yDiff * yDiff;

            // Collectors whose range strictly covers the changed cell rebuild their energy grid to
            // match the new terrain.
            if (d2 < cm.RANGE * cm.RANGE && cm.deployed)
            {
                cm.UndeployEnergyGrid();
                cm.DeployEnergyGrid();
            }
        }
    }

    void ModTerrain(int gsx, int gsy)
    {
        int terrain = GameSpace.instance.terrain.terrain[gsx + gsy * GameSpace.GAMESPACE_WIDTH];
        int level = GameSpace.instance.terrain.terraformLevels[gsx + gsy * GameSpace.GAMESPACE_WIDTH];
        int modify = 0;
        // Moves terrain one unit toward the target level. Example: a cell with terrain 5 and level
        // 3 becomes 4 and keeps its level; the next step makes it 3 and clears the level to -1,
        // which marks the cell done. A cell already at its level is simply cleared.
        if (terrain > level)
        {
            modify = -1;
        }
        else if (terrain < level)
        {
            modify = 1;
        }
        int newTerrain = terrain + modify;
        if (newTerrain != terrain)
        {
            GameSpace.instance.terrain.terrain[gsx + gsy * GameSpace.GAMESPACE_WIDTH] = newTerrain;
        }
        if (newTerrain == level)
        {
            GameSpace.instance.terrain.terraformLevels[gsx + gsy * GameSpace.GAMESPACE_WIDTH] = -1;
        }
        // Only the one changed cell is re-rendered after post-processing.
        GameSpace.instance.terrain.PostProcessTerrain();
        GameSpace.instance.terrain.RenderTerrain(gsx, gsy, 1, false);
        UpdateCollectors(gsx, gsy);
    }

    private void FindDigSite(int gameSpaceX, int gameSpaceY, out int chosenX, out int chosenY)
    {
        int range = RANGE;
        int rangeAbs2 = range * range;

        int chosenD2 = int.MaxValue;
        int chosenDiff = 0;

        int width = GameSpace.GAMESPACE_WIDTH;
        int height = GameSpace.GAMESPACE_HEIGHT;

        int[] terrain = GameSpace.instance.terrain.terrain;
        int[] levels = GameSpace.instance.terrain.terraformLevels;

        // Stays at -1, -1 when no cell qualifies, which Fire checks.
        chosenX = -1;
        chosenY = -1;

        // Scans the square from -range + 1 to range - 1 around the pod, clipped to the map, and
        // keeps offsets with d2 <= range². The exclusive bounds mean points exactly ±range away
        // along an axis are never visited.
        for (int x = gameSpaceX - range + 1; x < gameSpaceX + range; x++)
        {
            for (int y = gameSpaceY - range + 1; y < gameSpaceY + range; y++)
            {
                if (x < 0 || y < 0 || x >= width || y >= height) continue;
                int d2 = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);
                if (d2 <= rangeAbs2)
                {
                    // Can dig here this square?
                    if (levels[x + y * GameSpace.GAMESPACE_WIDTH] != -1
                        && !GameSpace.instance.terraModFireTargets.Contains(x + y * GameSpace.GAMESPACE_WIDTH)
                        && GameSpace.instance.creeperSimulation.data[x + y * GameSpace.GAMESPACE_WIDTH] <= 0
                        && GameSpace.instance.digitalis.digitalisData[x + y * GameSpace.GAMESPACE_WIDTH] <= 0)
                    {
                        // Candidates need a target level, no claim by another pod, and no creeper
                        // or digitalis. diff is how far the cell is from its level.
                        int diff = levels[x + y * GameSpace.GAMESPACE_WIDTH] - terrain[x + y * GameSpace.GAMESPACE_WIDTH];
                        if (diff < 0) diff = -diff;
                        // closestFirst takes the nearest cell. Otherwise the largest diff wins,
                        // with ties going to the nearer cell: diff 3 at d2 1 beats diff 3 at d2 4.
                        // Equal d2 keeps the first cell found, scanning x then y.
                        if (closestFirst)
                        {
                            if (d2 < chosenD2)
                            {
                                chosenD2 = d2;
                                chosenX = x;
                                chosenY = y;
                            }
                        }
                        else if (diff > chosenDiff || (diff == chosenDiff && d2 < chosenD2))
                        {
                            chosenD2 = d2;
                            chosenDiff = diff;
                            chosenX = x;
                            chosenY = y;
                        }
                    }
                }
            }
        }
    }

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "TerraPod");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode _node = base.WriteXML(doc);
		// Only closestFirst is added to the base state, under "cfi".
		XMLHelper.WriteNode(_node, "cfi", closestFirst);
		return _node;
	}

	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		closestFirst = XMLHelper.ReadBoolNode(node, "cfi");
	}
}
