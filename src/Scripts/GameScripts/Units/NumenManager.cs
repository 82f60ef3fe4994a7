/*
 * Runs the single unit that owns the player's tech upgrades and the totem discharge attack, and
 * mirrors its state into a shared settings class and a UI panel. Each GameUpdate drains the unit's
 * ammo. Whenever the unit is disabled, unarmed or out of ammo, ZeroLevels clears the global tech
 * counts, and SyncLevels restores them once it is working again. Purchases spend the shared totem
 * energy through UpgradeTech and then RefreshPanel redraws the buttons. A discharge runs
 * ChooseTarget, then SetTempStart while aiming, then SetStart, and then a 90-tick countdown in
 * GameUpdate that ends by spawning a black hole at the target.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using UnityEngine;

public class NumenManager : UnitManager 
{
    /// <summary>
    /// Ammo drained per GameUpdate tick while the unit is enabled and armed, so one unit of ammo
    /// lasts 120 ticks.
    /// </summary>
    private const float CONSUMPTION_RATE = 1.0f/120.0f;

    public const string TECH_PACKETSPEED  = "TechPacketSpeed";
    public const string TECH_ENERGYSTORAGE  = "TechEnergyStorage";
    public const string TECH_ACSTORAGE  = "TechACStorage";
    public const string TECH_ENERGYEFFICIENCY  = "TechEnergyEfficiency";
    public const string TECH_OREEFFICIENCY  = "TechOreEfficiency";
    public const string TECH_BUILDSPEED  = "TechBuildSpeed";
    public const string TECH_FIRERATE  = "TechFireRate";
    public const string TECH_FIRERANGE  = "TechFireRange";
    public const string TECH_MOVESPEED  = "TechMoveSpeed";
    
    /// <summary>
    /// Per-instance purchased level of each tech, all starting at 0. These are the authoritative
    /// values: SyncLevels copies them into UnitSettings and WriteXML/ReadXML persist them.
    /// </summary>
    private Dictionary<string, int> techLevels = new Dictionary<string, int>() {{TECH_PACKETSPEED, 0},
                                                                                                                                                             {TECH_ENERGYSTORAGE, 0},
                                                                                                                                                              {TECH_ACSTORAGE, 0},
                                                                                                                                                              {TECH_ENERGYEFFICIENCY, 0},
                                                                                                                                                              {TECH_OREEFFICIENCY, 0},
                                                                                                                                                              {TECH_BUILDSPEED, 0},
                                                                                                                                                              {TECH_FIRERATE, 0},
                                                                                                                                                              {TECH_FIRERANGE, 0},
                                                                                                                                                              {TECH_MOVESPEED, 0}};

    /// <summary>
    /// Base price of each tech, which GetUpgradeCost scales by the level being bought.
    /// </summary>
    private static Dictionary<string, int> techCosts = new Dictionary<string, int>() {{TECH_PACKETSPEED, 10},
                                                                                                                                                             {TECH_ENERGYSTORAGE, 10},
                                                                                                                                                              {TECH_ACSTORAGE, 10},
                                                                                                                                                              {TECH_ENERGYEFFICIENCY, 20},
                                                                                                                                                              {TECH_OREEFFICIENCY, 20},
                                                                                                                                                              {TECH_BUILDSPEED, 10},
                                                                                                                                                              {TECH_FIRERATE, 50},
                                                                                                                                                              {TECH_FIRERANGE, 50},
                                                                                                                                                              {TECH_MOVESPEED, 25}};
    
    /// <summary>
    /// Marker shown at the tentative target while aiming. It is created lazily by ShowIndicators
    /// and destroyed in DestroyUnit.
    /// </summary>
    private GameObject tmpTargetIndicator;

    private UILabel onUnitLabel;

    /// <summary>
    /// Last totem energy written to the on-unit label, so the label text is only rebuilt when the
    /// value changes.
    /// </summary>
    private int lastTotemEnergy = 0;

    /// <summary>
    /// Committed discharge target in game-space cells. It is -1 when unset, and it is saved to XML.
    /// </summary>
    private int gameSpaceTargetX = -1;
    private int gameSpaceTargetY = -1;
    /// <summary>
    /// Tentative target followed by the indicator while aiming. -1 hides the indicator.
    /// </summary>
    private int tmpGameSpaceTargetX = -1;
    private int tmpGameSpaceTargetY = -1;

    /// <summary>
    /// True between ChooseTarget and SetStart while the player is choosing where to fire.
    /// </summary>
    [NonSerialized] public bool targetMode = false;

    /// <summary>
    /// Totem energy committed to the current discharge. It is set in SetStart and turned into black
    /// hole duration when the countdown ends.
    /// </summary>
    [NonSerialized] public int fireAmount = 0;
    /// <summary>
    /// Fraction of the totem energy to discharge, taken from ChooseTarget and used by SetStart.
    /// </summary>
    private float firePercent = 0f;

    /// <summary>
    /// Minimum totem energy RefreshPanel requires before it enables the discharge button.
    /// </summary>
    private const int FIRE_PARTIAL_AMT = 100;
    private const int FIRE_LOTS_AMT = 300;
    /// <summary>
    /// Length of a discharge countdown in GameUpdate ticks.
    /// </summary>
    private const int FIRE_TIME = 90;
    /// <summary>
    /// Ticks left in the current discharge. 0 means idle, and ChooseTarget refuses to start a new
    /// aim while it is above 0.
    /// </summary>
    private int fireTimer = 0;

    private AudioObject fireSound;

    private EffectManager firingEffect;

    /// <summary>
    /// True once ZeroLevels has cleared the global tech counts. It lets the setters and GameUpdate
    /// zero or resync only on a change instead of every time.
    /// </summary>
    private bool zeroed = false;

    /// <summary>
    /// Totems firing in the current discharge. It is collected once from those with ammo and
    /// cleared when the countdown ends.
    /// </summary>
    private List<TotemManager> firingTotems = new List<TotemManager>();

    /// <summary>
    /// Pending count capped at 30 by QueueAetherBall. The delay counter below is decremented on
    /// every GameUpdate tick and is never floored.
    /// </summary>
    private int aetherBallQueue = 0;
    private int aetherBallDelayCounter = 0;

    /// <summary>
    /// Name of the panel button under the pointer. RefreshPanel matches it by prefix to fill the
    /// info labels.
    /// </summary>
    [NonSerialized] public string hoveredTech = null;

    /// <summary>
    /// Whether the unit stood over a power zone when Start ran.
    /// </summary>
    [NonSerialized] public bool overPZ;

    //Labels and other controls
    private UILabel forgeButtonLabel;
    private UILabel totemEnergyLabel;

    private UIButton techPacketSpeedButton;
    private UILabel techPacketSpeedLevelLabel;
    private UILabel techPacketSpeedPriceLabel;

    private UIButton techEnergyStorageButton;
    private UILabel techEnergyStorageLevelLabel;
    private UILabel techEnergyStoragePriceLabel;

    private UIButton techACStorageButton;
    private UILabel techACStorageLevelLabel;
    private UILabel techACStoragePriceLabel;

    private UIButton techEnergyEfficiencyButton;
    private UILabel techEnergyEfficiencyLevelLabel;
    private UILabel techEnergyEfficiencyPriceLabel;

    private UIButton techOreEfficiencyButton;
    private UILabel techOreEfficiencyLevelLabel;
    private UILabel techOreEfficiencyPriceLabel;

    private UIButton techBuildSpeedButton;
    private UILabel techBuildSpeedLevelLabel;
    private UILabel techBuildSpeedPriceLabel;

    private UIButton techFireRateButton;
    private UILabel techFireRateLevelLabel;
    private UILabel techFireRatePriceLabel;

    private UIButton techFireRangeButton;
    private UILabel techFireRangeLevelLabel;
    private UILabel techFireRangePriceLabel;

    private UIButton techMoveSpeedButton;
    private UILabel techMoveSpeedLevelLabel;
    private UILabel techMoveSpeedPriceLabel;

    private GameObject dischargeControl;
    private UIButton dischargeButton;

    private UILabel hoveredTechLabel;
    private UILabel hoveredPriceLabel;
    private UILabel hoveredLevelLabel;

    /// <summary>
    /// Overlay objects sitting over each tech button. SetButtonLabels turns a cover's collider on
    /// whenever its button is disabled.
    /// </summary>
    private GameObject techPacketSpeedCover;
    private GameObject techEnergyStorageCover;
    private GameObject techACStorageCover;
    private GameObject techEnergyEfficiencyCover;
    private GameObject techOreEfficiencyCover;
    private GameObject techBuildSpeedCover;
    private GameObject techMoveSpeedCover;
    private GameObject techFireRateCover;
    private GameObject techFireRangeCover;

    /// <summary>
    /// Selecting redraws the panel. Deselecting leaves target mode, drops the tentative target and
    /// hides the indicator.
    /// </summary>
    public override bool selected
    {
        get
        {
            return base.selected;
        }
        set
        {
            base.selected = value;
            if (this.selected)
            {
                RefreshPanel();
            }
            else
            {
                targetMode = false;
                tmpGameSpaceTargetX = -1;
                tmpGameSpaceTargetY = -1;
                ShowIndicators();
            }
        }
    }

    public override bool enabled
    {
        get{return base.enabled;}
        // The tech counts are only live while the unit is both enabled and armed. Losing either
        // one zeroes them, and having both with ammo left pushes the stored levels back and
        // redraws.
        set
        {
            base.enabled = value;
            if (!value || !armed)
            {
                if (!zeroed)
                    ZeroLevels();
            }
            if (value && armed && ammo > 0)
            {
                SyncLevels();
                RefreshPanel();
            }
        }
    }
    public override bool armed
    {
        get{return base.armed;}
        // Mirrors the enabled setter, so the order in which the two flags change does not matter.
        set
        {
            base.armed = value;
            if (!value || !enabled)
            {
                if (!zeroed)
                    ZeroLevels();
            }
            if (value && enabled && ammo > 0)
            {
                SyncLevels();
                RefreshPanel();
            }
        }
    }

    /// <summary>
    /// BUILD_COST must be set before base.Awake runs.
    /// </summary>
    public override void Awake()
    {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_NUMEN, 0);
        base.Awake();
    }

    /// <summary>
    /// Registers this unit as the game's single numen before base.Start. It also creates the green
    /// label above the unit that shows totem energy.
    /// </summary>
    public override void Start()
    {
        GameSpace.instance.numen = this;

        onUnitLabel = LabelManager.GetLabel(transform, "", new Vector3(0, 20, -0.01f), false, UIWidget.Pivot.Center);
        onUnitLabel.color = Color.green;

        base.Start();

        overPZ = this.OverPowerZone();
    }

    /// <summary>
    /// If the unit is selected when construction finishes, the command center is told again so its
    /// selection UI can reflect the finished unit.
    /// </summary>
    public override void BuildComplete()
    {
        base.BuildComplete();
        if (selected)
            GameSpace.instance.commandCenter.UnitsSelected();
    }

    void Update()
    {
        base.Update();
        HandleSound();
        UpdateLabel();
    }

    /// <summary>
    /// Rewrites the on-unit label only when the totem energy has changed, and not while building.
    /// With no ammo, lastTotemEnergy is set to -1, so the next frame always counts as a change and
    /// rewrites the text.
    /// </summary>
    private void UpdateLabel()
    {
        if (!GameSpace.instance.launched)
            return;
        if (!isBuilding && GameSpace.instance.totemEnergy != lastTotemEnergy)
        {
            onUnitLabel.text = GameSpace.instance.totemEnergy.ToString();
            lastTotemEnergy = GameSpace.instance.totemEnergy;
        }
        if (ammo <= 0)
        {
            lastTotemEnergy = -1;
        }
    }

    /// <summary>
    /// Per-tick logic. It drains ammo and keeps the global tech counts in step with whether the
    /// unit is working, then advances any discharge.
    /// </summary>
    public override void GameUpdate()
    {
        base.GameUpdate();

        if (destroyed)
            return;

        aetherBallDelayCounter--;

        if (enabled && armed)
        {
            // Clamped at 0, so a unit with no ammo stays zeroed until ammo is added from
            // elsewhere. Once that happens, the next tick resyncs the levels.
            ammo -= CONSUMPTION_RATE;
            if (ammo < 0)
                ammo = 0;
            if (ammo <= 0 && !zeroed)
                ZeroLevels();
            else if (ammo > 0 && zeroed)
            {
                SyncLevels();
                RefreshPanel();
            }
        }
        else
        {
            if (!zeroed)
                ZeroLevels();
        }

        // fireTimer is decremented before the test. From 90, ticks 89 down to 1 fire the totems,
        // and the tick that reaches 0 runs the explosion branch. That makes 90 ticks in total.
        if (fireTimer > 0)
        {
            fireTimer--;
            if (fireTimer > 0)
            {
                // The firing set is gathered only once per discharge. If no totem has ammo, the
                // list stays empty and is scanned again each tick.
                if (firingTotems.Count == 0)
                {
                    foreach (TotemManager tem in GameSpace.instance.totems)
                    {
                        if (tem.ammo > 0)
                            firingTotems.Add(tem);
                    }
                }
                foreach (TotemManager tman in firingTotems)
                    tman.FireAt(gameSpaceTargetX, gameSpaceTargetY);

                // The firing effect is created once and kept until the countdown ends.
                if (firingEffect == null)
                    firingEffect = EffectManager.GetEffect("TotemFiring", new Vector3(GameSpace.instance.GetWorldX(gameSpaceTargetX), GameSpace.instance.GetWorldY(gameSpaceTargetY), -0.05f), new Vector3(1,1,1), 0.03333333f);
            }
            else
            {
                // The countdown has finished. Stop the effect, point every totem at (-1, -1) to
                // stop it firing, and leave a black hole at the target.
                firingTotems.Clear();

                if (firingEffect != null)
                {
                    firingEffect.Finish();
                    firingEffect = null;
                }
                AudioController.Play("totemExplosion");
                EffectManager.GetEffect("TotemExplosion", new Vector3(GameSpace.instance.GetWorldX(gameSpaceTargetX), GameSpace.instance.GetWorldY(gameSpaceTargetY), -1), new Vector3(2, 2, 1), 0.01f);
                foreach (TotemManager tem in GameSpace.instance.totems)
                {
                    tem.FireAt(-1, -1);
                }
                GameObject bh = GameSpace.instance.commandCenter.CreateUnit("BlackHole", gameSpaceTargetX, gameSpaceTargetY, true);
                // Integer arithmetic gives a duration of fireAmount * 3. For example, 150 energy
                // gives 4500 / 10 = 450.
                bh.GetComponent<BlackHoleManager>().duration = (fireAmount * 30) / 10;
                fireAmount = 0;
            }
        }
    }

    /// <summary>
    /// Adds one to the queue, ignoring calls once 30 are pending.
    /// </summary>
    public void QueueAetherBall()
    {
        if (aetherBallQueue < 30)
            aetherBallQueue++;
    }

    /// <summary>
    /// Unregisters from GameSpace and clears the global tech counts before the base destroy.
    /// Afterwards it removes the aim indicator and empties the shared totem energy pool.
    /// </summary>
    public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
    {
        GameSpace.instance.numen = null;
        ZeroLevels();
        base.DestroyUnit(explosionEffect, scale, manual);

        if (tmpTargetIndicator != null)
        {
            GameObject.Destroy(tmpTargetIndicator);
            tmpTargetIndicator = null;
        }
        GameSpace.instance.totemEnergy = 0;
    }

    /// <summary>
    /// Starts the firing sound once when a discharge is running, the game is not paused and it is
    /// not the first update. Any other state stops and releases it.
    /// </summary>
    private void HandleSound()
    {
        if (!GameSpace.instance.paused && fireTimer > 0 && !GameSpace.instance.firstUpdate)
        {
            if (fireSound == null)
                fireSound = AudioController.Play("totemFire");
        }
        else
        {
            if (fireSound != null)
            {
                fireSound.Stop();
                fireSound = null;
            }
        }
    }

    /// <summary>
    /// Starts aiming with the fraction of totem energy to spend. It is ignored while a discharge is
    /// in progress, and it hides the numen panel during target selection.
    /// </summary>
    public void ChooseTarget(float firePercent)
    {
        if (fireTimer > 0)
            return;

        UberFind.Find("NumenPanelAnchor","NumenPanel").SetActiveRecursively(false);

        targetMode = true;
        this.firePercent = firePercent;
    }

    /// <summary>
    /// Commits the discharge at the clicked cell. It always leaves target mode and clears the
    /// tentative target, so ShowIndicators at the end hides the marker.
    /// </summary>
    public void SetStart(int gameSpaceX, int gameSpaceY)
    {
        tmpGameSpaceTargetX = -1;
        tmpGameSpaceTargetY = -1;
        targetMode = false;

        bool activeTotems = false;
        // Firing needs at least one totem with a non-negligible amount of ammo.
        foreach (TotemManager tem in GameSpace.instance.totems)
        {
            if (tem.ammo > 0.00001)
            {
                activeTotems = true;
                break;
            }
        }
        if (activeTotems)
        {
            // Rounds the share of energy to the nearest integer, then clamps it to the pool. For
            // example, 250 energy at 0.333 gives 83.25 + 0.499999, which truncates to 83. That
            // leaves 167 in the pool, and the countdown starts.
            fireAmount = (int)((float)(GameSpace.instance.totemEnergy * firePercent) + 0.499999f);
            fireAmount = (fireAmount < GameSpace.instance.totemEnergy) ? fireAmount : GameSpace.instance.totemEnergy;
            GameSpace.instance.totemEnergy -= fireAmount;
            gameSpaceTargetX = gameSpaceX;
            gameSpaceTargetY = gameSpaceY;
            fireTimer = FIRE_TIME;
        }
        else
        {
            // The label is parented to this unit, so its position is the clicked cell's world
            // offset from the unit. This places the warning at the clicked spot.
            float x = GameSpace.instance.GetWorldX(gameSpaceX) - GameSpace.instance.GetWorldX(this.gameSpaceX);
            float y = GameSpace.instance.GetWorldY(gameSpaceY) - GameSpace.instance.GetWorldY(this.gameSpaceY);
            Vector3 worldPos = new Vector3(x, y, -1);
            UILabel label = LabelManager.GetLabel(transform, "CAN NOT FIRE. NO ACTIVE TOTEMS!!!", worldPos, false, UIWidget.Pivot.Center);
            label.color = new Color(1, 1, 1);
            label.GetComponent<LabelManager>().fadeTime = 150;
        }
        ShowIndicators();
    }

    /// <summary>
    /// Moves the tentative target while the player is aiming, without committing anything.
    /// </summary>
    public void SetTempStart(int gameSpaceX, int gameSpaceY)
    {
        tmpGameSpaceTargetX = gameSpaceX;
        tmpGameSpaceTargetY = gameSpaceY;
        ShowIndicators();
    }

    /// <summary>
    /// Creates the marker on first use. It is shown at the tentative target when one is set and
    /// hidden when the X is -1. It does nothing once the unit is destroyed.
    /// </summary>
    private void ShowIndicators()
    {
        if (destroyed)
            return;
        if (tmpTargetIndicator == null)
        {
            tmpTargetIndicator = (GameObject)GameObject.Instantiate(Resources.Load("TargetIndicator"), new Vector3(0,0,-0.01f), Quaternion.identity);
            tmpTargetIndicator.GetComponent<PackedSprite>().SetColor(new Color(1, 1, 1));
        }
        if (tmpGameSpaceTargetX != -1)
        {
            tmpTargetIndicator.renderer.enabled = true;
            tmpTargetIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(tmpGameSpaceTargetX), GameSpace.instance.GetWorldY(tmpGameSpaceTargetY), -0.01f);
        }
        else
        {
            tmpTargetIndicator.renderer.enabled = false;
        }
    }

    /// <summary>
    /// A limit of -1 means unlimited. Otherwise the next level must not exceed the limit, so a
    /// limit of 0 forbids every purchase.
    /// </summary>
    public bool CanUpgrade(string tech)
    {
        int limit = UnitSettings.techLimits[tech];
        int level = techLevels[tech];
        return (limit == -1 || level + 1 <= limit);
    }

    /// <summary>
    /// Buys one level if it is within the limit and affordable from totem energy. Otherwise it
    /// returns silently. A purchase pushes all levels into UnitSettings and redraws the panel.
    /// </summary>
    public void UpgradeTech(string tech)
    {
        int limit = UnitSettings.techLimits[tech];
        int level = techLevels[tech];
        if (limit != -1 && level + 1 > limit)
            return;

        int cost = GetUpgradeCost(tech, level + 1);
        if (cost <= GameSpace.instance.totemEnergy)
        {
            GameSpace.instance.totemEnergy -= cost;
            techLevels[tech] = level + 1;
            SyncLevels();
            RefreshPanel();
        }
    }

    /// <summary>
    /// Price of reaching the given level. Level 0 is free and unknown tech names cost 1. For
    /// example, the third Energy Efficiency level costs 20 * 3 = 60, and the third Move Speed level
    /// costs 25 * 2^2 = 100.
    /// </summary>
    public static int GetUpgradeCost(string tech, int level)
    {
        if (level == 0)
            return 0;
        if (tech == TECH_PACKETSPEED || tech == TECH_ENERGYSTORAGE || tech == TECH_ACSTORAGE || tech == TECH_ENERGYEFFICIENCY || tech == TECH_OREEFFICIENCY || tech == TECH_BUILDSPEED)
        {
            //10, 20, 30...
            return techCosts[tech] * (1 + (level - 1));
        }
        if (tech == TECH_FIRERANGE || tech == TECH_FIRERATE || tech == TECH_MOVESPEED)
        {
            //50, 100, 200, 400, 800
            return (int)(techCosts[tech] * Mathf.Pow(2, level - 1));
        }
        return 1;
    }
    
    /// <summary>
    /// Clears every global tech count so no bonus applies, and marks the levels as zeroed. The
    /// per-instance techLevels are kept.
    /// </summary>
    public void ZeroLevels()
    {
        UnitSettings.techPacketSpeedCount = 0;
        UnitSettings.techEnergyStorageCount = 0;
        UnitSettings.techACStorageCount = 0;
        UnitSettings.techEnergyEfficiencyCount = 0;
        UnitSettings.techOreEfficiencyCount = 0;
        UnitSettings.techBuildSpeedCount = 0;
        UnitSettings.techFireRateCount = 0;
        UnitSettings.techFireRangeCount = 0;
        UnitSettings.techMoveSpeedCount = 0;
        zeroed = true;
    }

    /// <summary>
    /// Copies the stored levels into the global counts that other code reads, and clears the zeroed
    /// mark.
    /// </summary>
    public void SyncLevels()
    {
        UnitSettings.techPacketSpeedCount = techLevels[TECH_PACKETSPEED];
        UnitSettings.techEnergyStorageCount = techLevels[TECH_ENERGYSTORAGE];
        UnitSettings.techACStorageCount = techLevels[TECH_ACSTORAGE];
        UnitSettings.techEnergyEfficiencyCount = techLevels[TECH_ENERGYEFFICIENCY];
        UnitSettings.techOreEfficiencyCount = techLevels[TECH_OREEFFICIENCY];
        UnitSettings.techBuildSpeedCount = techLevels[TECH_BUILDSPEED];
        UnitSettings.techFireRateCount = techLevels[TECH_FIRERATE];
        UnitSettings.techFireRangeCount = techLevels[TECH_FIRERANGE];
        UnitSettings.techMoveSpeedCount = techLevels[TECH_MOVESPEED];
        zeroed = false;
    }


    /// <summary>
    /// Looks up a tech button under the unit panel anchor, its LevelLabel and PriceLabel children,
    /// and a sibling object named after the button with "Cover" appended.
    /// </summary>
    private void GetButton(string name, out UIButton button, out UILabel levelLabel, out UILabel priceLabel, out GameObject cover)
    {
        GameObject obj = UberFind.Find("UnitPanelAnchor", name);
        button = obj.GetComponent<UIButton>();
        levelLabel = obj.transform.Find("LevelLabel").GetComponent<UILabel>();
        priceLabel = obj.transform.Find("PriceLabel").GetComponent<UILabel>();
        cover = UberFind.Find("UnitPanelAnchor", name + "Cover");
    }

    /// <summary>
    /// Redraws the numen panel. Each control is looked up only while its cached reference is still
    /// null, then the energy totals, every tech button and the discharge control are updated.
    /// </summary>
    public void RefreshPanel()
    {
        if (forgeButtonLabel == null) //each can be set independent of the other
        {
            GameObject sub = UberFind.Find("GeneralPanelAnchor","AetherLabel");
            forgeButtonLabel = sub.GetComponent<UILabel>();
        }
        if (totemEnergyLabel == null) //each can be set independent of the other
        {
            GameObject sub = UberFind.Find("UnitPanelAnchor","TotemEnergyLabel");
            totemEnergyLabel = sub.GetComponent<UILabel>();
        }
        if (techPacketSpeedButton == null) //each can be set independent of the other
        {
            this.GetButton("TechPacketSpeedButton", out techPacketSpeedButton, out techPacketSpeedLevelLabel, out techPacketSpeedPriceLabel, out techPacketSpeedCover);
        }
        if (techEnergyStorageButton == null) //each can be set independent of the other
        {
            this.GetButton("TechEnergyStorageButton", out techEnergyStorageButton, out techEnergyStorageLevelLabel, out techEnergyStoragePriceLabel, out techEnergyStorageCover);
        }
        if (techACStorageButton == null) //each can be set independent of the other
        {
            this.GetButton("TechACStorageButton", out techACStorageButton, out techACStorageLevelLabel, out techACStoragePriceLabel, out techACStorageCover);
        }
        if (techEnergyEfficiencyButton == null) //each can be set independent of the other
        {
            this.GetButton("TechEnergyEfficiencyButton", out techEnergyEfficiencyButton, out techEnergyEfficiencyLevelLabel, out techEnergyEfficiencyPriceLabel, out techEnergyEfficiencyCover);
        }
        if (techOreEfficiencyButton == null) //each can be set independent of the other
        {
            this.GetButton("TechOreEfficiencyButton", out techOreEfficiencyButton, out techOreEfficiencyLevelLabel, out techOreEfficiencyPriceLabel, out techOreEfficiencyCover);
        }
        if (techBuildSpeedButton == null) //each can be set independent of the other
        {
            this.GetButton("TechBuildSpeedButton", out techBuildSpeedButton, out techBuildSpeedLevelLabel, out techBuildSpeedPriceLabel, out techBuildSpeedCover);
        }
        if (techFireRateButton == null) //each can be set independent of the other
        {
            this.GetButton("TechFireRateButton", out techFireRateButton, out techFireRateLevelLabel, out techFireRatePriceLabel, out techFireRateCover);
        }
        if (techFireRangeButton == null) //each can be set independent of the other
        {
            this.GetButton("TechFireRangeButton", out techFireRangeButton, out techFireRangeLevelLabel, out techFireRangePriceLabel, out techFireRangeCover);
        }
        if (techMoveSpeedButton == null) //each can be set independent of the other
        {
            this.GetButton("TechMoveSpeedButton", out techMoveSpeedButton, out techMoveSpeedLevelLabel, out techMoveSpeedPriceLabel, out techMoveSpeedCover);
        }
        forgeButtonLabel.text = GameSpace.instance.totemEnergy.ToString();
        totemEnergyLabel.text = GameSpace.instance.totemEnergy.ToString();

        SetButtonLabels(techPacketSpeedButton, techPacketSpeedLevelLabel, techPacketSpeedPriceLabel, techPacketSpeedCover, TECH_PACKETSPEED);
        SetButtonLabels(techEnergyStorageButton, techEnergyStorageLevelLabel, techEnergyStoragePriceLabel, techEnergyStorageCover, TECH_ENERGYSTORAGE);
        SetButtonLabels(techACStorageButton, techACStorageLevelLabel, techACStoragePriceLabel, techACStorageCover, TECH_ACSTORAGE);
        SetButtonLabels(techEnergyEfficiencyButton, techEnergyEfficiencyLevelLabel, techEnergyEfficiencyPriceLabel, techEnergyEfficiencyCover, TECH_ENERGYEFFICIENCY);
        SetButtonLabels(techOreEfficiencyButton, techOreEfficiencyLevelLabel, techOreEfficiencyPriceLabel, techOreEfficiencyCover, TECH_OREEFFICIENCY);
        SetButtonLabels(techBuildSpeedButton, techBuildSpeedLevelLabel, techBuildSpeedPriceLabel, techBuildSpeedCover, TECH_BUILDSPEED);
        SetButtonLabels(techFireRateButton, techFireRateLevelLabel, techFireRatePriceLabel, techFireRateCover, TECH_FIRERATE);
        SetButtonLabels(techFireRangeButton, techFireRangeLevelLabel, techFireRangePriceLabel, techFireRangeCover, TECH_FIRERANGE);
        SetButtonLabels(techMoveSpeedButton, techMoveSpeedLevelLabel, techMoveSpeedPriceLabel, techMoveSpeedCover, TECH_MOVESPEED);
        
        if (dischargeButton == null) //each can be set independent of the other
        {
            dischargeButton = UberFind.Find("UnitPanelAnchor", "DischargeButton").GetComponent<UIButton>();
        }
        if (dischargeControl == null) //each can be set independent of the other
        {
            dischargeControl = UberFind.Find("UnitPanelAnchor", "DischargeControl");
        }

        bool actTotems = false;
        foreach (TotemManager tem in GameSpace.instance.totems)
        {
            if (tem.ammo > 0)
            {
                actTotems = true;
                break;
            }
        }
        // Without singularity permission the discharge control is moved far off-screen instead of
        // being deactivated.
        dischargeControl.transform.localPosition = UnitSettings.allowSingularity ? new Vector3(0,0,0) : new Vector3(-10000,0,0);
        // Discharge is only clickable when singularity is allowed, no countdown is running, the
        // pool holds at least 100 energy, some totem has ammo and the discharge slider is above 0.
        dischargeButton.GetComponent<CoveredUIButton>().isEnabled = (UnitSettings.allowSingularity && fireTimer == 0 && GameSpace.instance.totemEnergy >= FIRE_PARTIAL_AMT && actTotems && UberFind.Find("UnitPanelAnchor","DischargeSlider").GetComponent<UISlider>().sliderValue > 0);

        if (hoveredTechLabel == null)
        {
            hoveredTechLabel = UberFind.Find("UnitPanelAnchor", "InfoTechLabel").GetComponent<UILabel>();
        }
        if (hoveredPriceLabel == null) //each can be set independent of the other
        {
            hoveredPriceLabel = UberFind.Find("UnitPanelAnchor", "InfoPriceValueLabel").GetComponent<UILabel>();
        }
        if (hoveredLevelLabel == null) //each can be set independent of the other
        {
            hoveredLevelLabel = UberFind.Find("UnitPanelAnchor", "InfoLevelValueLabel").GetComponent<UILabel>();
        }

        // Buttons are matched by prefix, so a hovered name that starts with a button's name also
        // fills the info labels for that tech.
        if (hoveredTech != null)
        {
            if (hoveredTech.StartsWith("TechPacketSpeedButton"))
            {
                hoveredTechLabel.text = "Packet Speed";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_PACKETSPEED);
            }
            if (hoveredTech.StartsWith("TechEnergyStorageButton"))
            {
                hoveredTechLabel.text = "Energy Storage";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_ENERGYSTORAGE);
            }
            if (hoveredTech.StartsWith("TechACStorageButton"))
            {
                hoveredTechLabel.text = "AC Storage";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_ACSTORAGE);
            }
            if (hoveredTech.StartsWith("TechEnergyEfficiencyButton"))
            {
                hoveredTechLabel.text = "Energy Efficiency";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_ENERGYEFFICIENCY);
            }
            if (hoveredTech.StartsWith("TechOreEfficiencyButton"))
            {
                hoveredTechLabel.text = "Ore Efficiency";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_OREEFFICIENCY);
            }
            if (hoveredTech.StartsWith("TechBuildSpeedButton"))
            {
                hoveredTechLabel.text = "Build Speed";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_BUILDSPEED);
            }
            if (hoveredTech.StartsWith("TechMoveSpeedButton"))
            {
                hoveredTechLabel.text = "Move Speed";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_MOVESPEED);
            }
            if (hoveredTech.StartsWith("TechFireRateButton"))
            {
                hoveredTechLabel.text = "Fire Rate";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_FIRERATE);
            }
            if (hoveredTech.StartsWith("TechFireRangeButton"))
            {
                hoveredTechLabel.text = "Fire Range";
                SetPriceAndLevelLabels(hoveredLevelLabel, hoveredPriceLabel, TECH_FIRERANGE);
            }
        }
    }


    /// <summary>
    /// Fills a level label and a price label using NGUI colour codes. The level shows as
    /// "level/limit" when a limit exists. A limit of 0 reads NONE and a level at or past the limit
    /// reads MAX, with an empty price in both cases. Otherwise the next level's cost is green when
    /// affordable and red when not. For example, Fire Rate at level 2 of 5 shows "2/5" and a price
    /// of 200.
    /// </summary>
    private void SetPriceAndLevelLabels(UILabel levelLabel, UILabel priceLabel, string tech)
    {
        int level = techLevels[tech];
        levelLabel.text = "[ffff00]" + level.ToString();
        if (UnitSettings.techLimits[tech] > -1)
            levelLabel.text += "/" + UnitSettings.techLimits[tech].ToString();

        if (UnitSettings.techLimits[tech] == 0)
        {
            levelLabel.text = "NONE";
            priceLabel.text = "";
        }
        else if (UnitSettings.techLimits[tech] > -1 && level >= UnitSettings.techLimits[tech])
        {
            levelLabel.text = "MAX";
            priceLabel.text = "";
        }
        else
        {
            int cost = GetUpgradeCost(tech, level + 1);
            if (GameSpace.instance.totemEnergy >= cost)
                priceLabel.text = "[00ff00]" + cost.ToString();
            else
                priceLabel.text = "[ff5050]" + cost.ToString();
        }
    }

    /// <summary>
    /// Disables the button when the tech is maxed or the next level is unaffordable. The cover's
    /// collider follows the button's resulting enabled state.
    /// </summary>
    private void SetButtonLabels(UIButton button, UILabel levelLabel, UILabel priceLabel, GameObject cover, string tech)
    {
        int level = techLevels[tech];
        SetPriceAndLevelLabels(levelLabel, priceLabel, tech);

        if (UnitSettings.techLimits[tech] > -1 && level >= UnitSettings.techLimits[tech])
            button.GetComponent<CoveredUIButton>().isEnabled = false;
        else
        {
            int cost = GetUpgradeCost(tech, level + 1);
            button.GetComponent<CoveredUIButton>().isEnabled = (GameSpace.instance.totemEnergy >= cost);
        }
        cover.collider.enabled = (!button.isEnabled);
    }

    /// <summary>
    /// Save data for this unit is written under a "Numen" node.
    /// </summary>
    public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "Numen");
    }

    //overriding to add a couple of node
    public override XmlNode WriteXML(XmlNode doc)
    {
        // Each tech level is stored as a "name;level" string, such as "TechFireRate;3", alongside
        // the committed fire amount, the target cell and the remaining countdown.
        XmlNode node = base.WriteXML(doc);
        string[] strings = new string[this.techLevels.Count];
        int i = 0;
        foreach (KeyValuePair<string, int> pair in this.techLevels)
        {
            strings[i] = pair.Key + ";" + pair.Value.ToString();
            i++;
        }

        XMLHelper.WriteNode(node, "tl", strings);
        XMLHelper.WriteNode(node, "fa", this.fireAmount);
        XMLHelper.WriteNode(node, "gstx", this.gameSpaceTargetX);
        XMLHelper.WriteNode(node, "gsty", this.gameSpaceTargetY);
        XMLHelper.WriteNode(node, "ft", this.fireTimer);
        return node;
    }

    //overriding to add a couple of node
    public override void ReadXML(XmlNode node)
    {
        // Restores the tech levels and any in-progress discharge, then pushes the levels into
        // UnitSettings.
        base.ReadXML(node);

        // Entries that don't split into exactly two parts are skipped, and a name not already in
        // the table is added. Any exception, such as a non-numeric level, ends parsing silently
        // and keeps the entries read so far.
        try
        {
            if (XMLHelper.NodeExists(node, "tl"))
            {
                string[] strings = XMLHelper.ReadStringArrayNode(node, "tl");
                foreach (string val in strings)
                {
                    string[] strs = val.Split(';');
                    if (strs.Length == 2)
                    {
                        this.techLevels[strs[0]] = int.Parse(strs[1]);
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        //Capping some tech levels to new values
        if (this.techLevels[NumenManager.TECH_ENERGYEFFICIENCY] > 10)
            this.techLevels[NumenManager.TECH_ENERGYEFFICIENCY] = 10;
        // Loaded levels above these ceilings are clamped: 10 for the efficiency and build speed
        // techs, and 5 for fire rate, fire range and move speed.
        if (this.techLevels[NumenManager.TECH_OREEFFICIENCY] > 10)
            this.techLevels[NumenManager.TECH_OREEFFICIENCY] = 10;
        if (this.techLevels[NumenManager.TECH_BUILDSPEED] > 10)
            this.techLevels[NumenManager.TECH_BUILDSPEED] = 10;
        if (this.techLevels[NumenManager.TECH_FIRERATE] > 5)
            this.techLevels[NumenManager.TECH_FIRERATE] = 5;
        if (this.techLevels[NumenManager.TECH_FIRERANGE] > 5)
            this.techLevels[NumenManager.TECH_FIRERANGE] = 5;
        if (this.techLevels[NumenManager.TECH_MOVESPEED] > 5)
            this.techLevels[NumenManager.TECH_MOVESPEED] = 5;

        // The fire amount and countdown are read unconditionally, while a missing target
        // coordinate falls back to -1. A restored fireTimer above 0 resumes the discharge in
        // GameUpdate.
        this.fireAmount = XMLHelper.ReadIntNode(node, "fa");
        if (XMLHelper.NodeExists(node, "gstx"))
            this.gameSpaceTargetX = XMLHelper.ReadIntNode(node, "gstx");
        else
            this.gameSpaceTargetX = -1;
        if (XMLHelper.NodeExists(node, "gsty"))
            this.gameSpaceTargetY = XMLHelper.ReadIntNode(node, "gsty");
        else
            this.gameSpaceTargetY = -1;
        this.fireTimer = XMLHelper.ReadIntNode(node, "ft");
        // Syncs whatever the unit's enabled, armed or ammo state. The next GameUpdate zeroes the
        // counts again if the unit is not working.
        this.SyncLevels();
    }
}
