/*
 * Runs a tech pod that, once built, publishes its upgrade level to a global counter in
 * UnitSettings; the TerraPod and Thor beam code read these counters to scale range and fire rate.
 * Upgrades reuse the unit's ammo fields as a progress meter: Upgrade sets MAX_AMMO to the cost and
 * zeroes ammo, and GameUpdate completes the upgrade once ammo reaches that cost. SetDeployedCount
 * republishes the counter, redraws the level lights and toggles the progress bar. It is called on
 * start, on build completion, when an upgrade starts or ends, on destruction and after loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TechPodManager : UnitManager
{
    /// <summary>
    /// Maximum level count per pod type, keyed by object name. Unity appends "(Clone)" to
    /// instantiated copies, so each type appears under both names. The same number sets how many
    /// level lights UpdateLights looks for.
    /// </summary>
    private static Dictionary<string, int> upgradeLimits = new Dictionary<string, int>
    {
        // -1 means no limit
        {"TechPodPacketSpeed", 10}, {"TechPodPacketSpeed(Clone)", 10},
        {"TechPodEnergyStorage", 10}, {"TechPodEnergyStorage(Clone)", 10},
        {"TechPodACStorage", 10}, {"TechPodACStorage(Clone)", 10},
        {"TechPodFireRate", 5}, {"TechPodFireRate(Clone)", 5},
        {"TechPodFireRange", 5}, {"TechPodFireRange(Clone)", 5},
        {"TechPodMoveSpeed", 5}, {"TechPodMoveSpeed(Clone)", 5}
    };
    private bool _isUpgrading = false;
    /// <summary>
    /// Zero-based level; the published counter is upgradeLevel + 1, so a freshly built pod counts
    /// as 1.
    /// </summary>
    public int upgradeLevel = 0;

    public bool isUpgrading
	{
		get { return _isUpgrading; }
		set { _isUpgrading = value; }
	}

	public override void Awake()
    {
        // Build cost is picked by object name before base.Awake runs; a name not matched here
        // leaves BUILD_COST unchanged.
        if (name == "TechPodPacketSpeed" || name == "TechPodPacketSpeed(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODPACKETSPEED, 0);
        }
        else if (name == "TechPodEnergyStorage" || name == "TechPodEnergyStorage(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODENERGYSTORAGE, 0);
        }
        else if (name == "TechPodACStorage" || name == "TechPodACStorage(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODACSTORAGE, 0);
        }
        else if (name == "TechPodFireRange" || name == "TechPodFireRange(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODFIRERANGE, 0);
        }
        else if (name == "TechPodFireRate" || name == "TechPodFireRate(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODFIRERATE, 0);
        }
        else if (name == "TechPodMoveSpeed" || name == "TechPodMoveSpeed(Clone)")
        {
            BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_TECHPODMOVESPEED, 0);
        }

        ammoBarY = 19;

        base.Awake();

        // Draws the initial light state; SetDeployedCount redraws the lights on every later
        // change.
        UpdateLights();
    }

    public override void Start()
    {
        base.Start();

        if (OverPowerZone())
        {
        }

        SetDeployedCount();
    }

	public override void BuildComplete()
	{
		base.BuildComplete();
		// Republishes the counter at build completion, since it was held at zero while building.
		SetDeployedCount();
	}

	public override void GameUpdate()
    {
        base.GameUpdate();

		// An upgrade finishes once the ammo meter fills to the cost stored in MAX_AMMO; both are
		// then zeroed so the meter stays empty until the next Upgrade.
		if(isUpgrading && ammo >= MAX_AMMO) 
		{
			isUpgrading = false;
			upgradeLevel ++;
			ammo = 0;
            MAX_AMMO = 0;

			SetDeployedCount();
		}
    }

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		base.DestroyUnit(explosionEffect, scale, manual);

		// Republishes the counter after the base teardown and refreshes the tech labels.
		SetDeployedCount();
        BuildHandlers.UpdateTechLabels();
	}
	
	/// <summary>
	/// Example with limit 5: upgrades are allowed while upgradeLevel + 1 &lt; 5, so the highest
	/// reachable level is 4, which lights all five lights (0 to 4). A name absent from the table
	/// throws KeyNotFoundException.
	/// </summary>
	public bool CanUpgrade()
	{
		int limit = upgradeLimits[name];
		return limit == -1 || upgradeLevel + 1 < limit;
	}

	public void Upgrade()
	{
		// Ignores the call while an upgrade is running or the level cap is reached, using the same
		// test as CanUpgrade.
		if(isUpgrading) return;

		int limit = upgradeLimits[name];
		if(limit != -1 && upgradeLevel + 1 >= limit) return;

		isUpgrading = true;
		ammoBar.active = true;
		ammo = 0;
		// The cost of the next level becomes the meter's target, and the ammo bar shows progress
		// toward it.
		MAX_AMMO = GetUpgradeCost(name, upgradeLevel + 1);
		RefreshAmmoBar();
		SetDeployedCount();
	}

	/// <summary>
	/// Packet speed and storage pods cost linearly, while fire and move pods double each level.
	/// Example with a base cost of 10: level 2 costs 10 × 3 = 30 for a storage pod and 10 × 4 = 40
	/// for a fire range pod. Any other unit string yields 1.
	/// </summary>
	public static int GetUpgradeCost(string unit, int level) 
	{
		if(unit == UnitSettings.UNIT_TECHPODPACKETSPEED || unit == UnitSettings.UNIT_TECHPODENERGYSTORAGE || unit == UnitSettings.UNIT_TECHPODACSTORAGE)
		{
			return UnitSettings.GetUnitCost(unit, 0) * (1 + level);
		}
		else if(unit == UnitSettings.UNIT_TECHPODFIRERANGE || unit == UnitSettings.UNIT_TECHPODFIRERATE || unit == UnitSettings.UNIT_TECHPODMOVESPEED)
		{
			return (int)(UnitSettings.GetUnitCost(unit, 0) * Mathf.Pow(2, level));
		}
		return 1; // Should never happen
	}

    private void SetDeployedCount()
    {
        // Each pod type writes its own global counter: zero while the pod is building or
        // destroyed, otherwise upgradeLevel + 1.
        if (name == "TechPodPacketSpeed")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techPacketSpeedCount = 0;
            }
            else
            {
                UnitSettings.techPacketSpeedCount = upgradeLevel + 1;
            }
        }
        else if (name == "TechPodEnergyStorage")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techEnergyStorageCount = 0;
            }
            else
            {
                UnitSettings.techEnergyStorageCount = upgradeLevel + 1;
            }
        }
        else if (name == "TechPodACStorage")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techACStorageCount = 0;
            }
            else
            {
                UnitSettings.techACStorageCount = upgradeLevel + 1;
            }
        }
        else if (name == "TechPodFireRange")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techFireRangeCount = 0;
            }
            else
            {
                UnitSettings.techFireRangeCount = upgradeLevel + 1;
            }
        }
        else if (name == "TechPodFireRate")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techFireRateCount = 0;
            }
            else
            {
                UnitSettings.techFireRateCount = upgradeLevel + 1;
            }
        }
        else if (name == "TechPodMoveSpeed")
        {
            if (isBuilding || destroyed)
            {
                UnitSettings.techMoveSpeedCount = 0;
            }
            else
            {
                UnitSettings.techMoveSpeedCount = upgradeLevel + 1;
            }
        }

        UpdateLights();
        // The progress bar is shown only while an upgrade is running.
        if (ammoBar != null)
        {
            if (isUpgrading)
            {
                ammoBar.active = true;
            }
            else
            {
                ammoBar.active = false;
            }
        }
        // Notifies the command center through UnitsSelected after every counter change.
        GameSpace.instance.commandCenter.UnitsSelected();
    }

    private void UpdateLights()
    {
        // Lights named light0 up to light(limit - 1) are recolored: dim while building or
        // destroyed, red for each index up to upgradeLevel, and white above it. At level 2 with
        // limit 5, lights 0 to 2 are red and lights 3 to 4 are white.
        int limit = upgradeLimits[name];
        for (int i = 0; i < limit; i ++)
        {
            Transform light = transform.Find("light" + i);
            if (light != null)
            {
                Color lightColor;
                if (isBuilding || destroyed)
                {
                    lightColor = new Color(0f, 0f, 0f, 0.1f);
                }
                else if (i <= upgradeLevel)
                {
                    lightColor = Color.red;
                }
                else
                {
                    lightColor = Color.white;
                }
                light.GetComponent<PackedSprite>().SetColor(lightColor);
            }
        }
    }

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, name);
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode _node = base.WriteXML(doc);
		// Upgrade progress is saved as the cost target (ma), the running flag (iu) and the level
		// (ul).
		XMLHelper.WriteNode(_node, "ma", MAX_AMMO);
		XMLHelper.WriteNode(_node, "iu", isUpgrading);
		XMLHelper.WriteNode(_node, "ul", upgradeLevel);
		return _node;
	}

	public override void ReadXML(XmlNode node)
	{
		// MAX_AMMO holds the upgrade cost and is not recomputed on load, so it is restored from
		// "ma" ahead of the base state.
		MAX_AMMO = XMLHelper.ReadFloatNode(node, "ma");
		base.ReadXML(node);

		isUpgrading = XMLHelper.ReadBoolNode(node, "iu");
		upgradeLevel = XMLHelper.ReadIntNode(node, "ul");
		// Republishes the loaded level and redraws the lights and the bar.
		SetDeployedCount();
	}
}
