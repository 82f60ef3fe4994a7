/*
 * Keeps game-wide static state for unit types: a limit/cost/count record per type, player build
 * and enemy kill tallies, tech upgrade counters and caps, and two flags. Init resets these to
 * defaults. Callers then read and change them through helpers that catch lookup failures and
 * return fallback values. Changes to unit counts, and limit changes through SetUnitLimit, refresh
 * the build labels through BuildHandlers. WriteXML and ReadXML carry limits, costs, flags, tech
 * caps and tallies through a UnitSettings node, but not the per-type counts, which ReadXML keeps
 * from memory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class UnitSettings
{
	/// <summary>
	/// Enemy type keys, used to index enemyKilledCounts; these fields are static but not readonly,
	/// so the key strings can be reassigned at runtime.
	/// </summary>
	public static string UNIT_EMITTER = "Emitter";
	public static string UNIT_SPORETOWER = "SporeTower";
	public static string UNIT_RUNNER = "Runner";
	public static string UNIT_RUNNERNEST = "RunnerNest";
	public static string UNIT_AIREXCLUSION = "AETower";
	public static string UNIT_INHIBITOR = "Inhibitor";
	
	/// <summary>
	/// Player type keys, used to index unitData and playerUnitBuildCounts. Init creates no unitData
	/// entry for several of them, such as UNIT_GUPPY, UNIT_STRAFER and UNIT_BOMBER, so the unitData
	/// getters return their fallback values for those keys.
	/// </summary>
	public static string UNIT_COMMANDNODE = "CommandNode";
	public static string UNIT_COLLECTOR = "Collector";
	public static string UNIT_RELAY = "Relay";
	public static string UNIT_REACTOR = "Reactor";
	public static string UNIT_OREMINE = "OreMine";
	public static string UNIT_SIPHON = "Siphon";
	public static string UNIT_TERP = "TerraPod";
	public static string UNIT_GUPPYPAD = "SupplyDroneLandingPad";
	public static string UNIT_GUPPY = "SupplyDrone";
	public static string UNIT_PULSECANNON = "PulseCannon";
	public static string UNIT_MORTAR = "Mortar";
	public static string UNIT_STRAFERPAD = "StrafeDroneLandingPad";
	public static string UNIT_STRAFER = "StrafeDrone";
	public static string UNIT_BOMBERPAD = "BomberDroneLandingPad";
	public static string UNIT_BOMBER = "BomberDrone";
	public static string UNIT_SPRAYER = "Sprayer";
	public static string UNIT_NULLIFIER = "Nullifier";
	public static string UNIT_SHIELD = "ShieldGenerator";
	public static string UNIT_BEAM = "ParticleBeam";
	public static string UNIT_SNIPER = "Sniper";
	public static string UNIT_NUMEN = "Numen";
	public static string UNIT_BERTHA = "Bertha";
	public static string UNIT_THOR = "Thor";
	public static string UNIT_ANTIEMITTER = "AntiEmitter";
	public static string UNIT_OREDEPOSIT = "OreDeposit";
	public static string UNIT_RESOURCEPACK = "ResourcePack";
	public static string UNIT_POWERZONE = "PowerZone";

	/// <summary>
	/// Tech pod keys; Init gives each a unitData limit of 1.
	/// </summary>
	public static string UNIT_TECHPODPACKETSPEED = "TechPodPacketSpeed";
	public static string UNIT_TECHPODENERGYSTORAGE = "TechPodEnergyStorage";
	public static string UNIT_TECHPODACSTORAGE = "TechPodACStorage";
	public static string UNIT_TECHPODFIRERANGE = "TechPodFireRange";
	public static string UNIT_TECHPODFIRERATE = "TechPodFireRate";
	public static string UNIT_TECHPODMOVESPEED = "TechPodMoveSpeed";
	
	/// <summary>
	/// Upgrade counters, reset to zero by Init; WriteXML does not save them.
	/// </summary>
	public static int techPacketSpeedCount;
	public static int techEnergyStorageCount;
	public static int techACStorageCount;
	public static int techEnergyEfficiencyCount;
	public static int techOreEfficiencyCount;
	public static int techBuildSpeedCount;
	public static int techFireRangeCount;
	public static int techFireRateCount;
	public static int techMoveSpeedCount;
	
	/// <summary>
	/// Reset by Init and saved under the "fbn" tag.
	/// </summary>
	public static bool freeBuildNullifier = false;

	/// <summary>
	/// Per-tech caps, where -1 means no cap. Init assigns the same values again, so this
	/// initializer only matters before the first Init call.
	/// </summary>
	public static Dictionary<string, int> techLimits = new Dictionary<string, int>() {
		{"TechPacketSpeed", -1}, //infinite
		{"TechEnergyStorage", -1},
		{"TechACStorage", -1},
		{"TechEnergyEfficiency", 10},
		{"TechOreEfficiency", 10},
		{"TechBuildSpeed", 10},
		{"TechFireRate", 5},
		{"TechFireRange", 5},
		{"TechMoveSpeed", 5}
	};

	/// <summary>
	/// Saved under "sing"; ReadXML overwrites it only when that tag is present.
	/// </summary>
	public static bool allowSingularity = true;

	/// <summary>
	/// A value type, so changing a field means reading a copy from unitData, editing it and storing
	/// it back, as every setter below does. A negative limit means unlimited to GetRemainingCount.
	/// </summary>
	public struct UnitData
	{
		public int limit;
		public int cost;
		public int count;
		public UnitData(int limit, int cost, int count)
		{
			this.limit = limit;
			this.cost = cost;
			this.count = count;
		}
	}

	/// <summary>
	/// The per-type record store that all the limit, cost and count helpers read and write.
	/// </summary>
	public static Dictionary<string, UnitData> unitData = new Dictionary<string, UnitData>();
	public static Dictionary<string, int> playerUnitBuildCounts = new Dictionary<string, int>();
	public static Dictionary<string, int> enemyKilledCounts = new Dictionary<string, int>();

	/// <summary>
	/// Overwrites the listed entries with defaults but never clears the dictionaries, so entries
	/// that ReadXML added under other keys survive a reset.
	/// </summary>
	public static void Init()
	{
		unitData[UNIT_COMMANDNODE] = new UnitData(-1, 0, 0);
		unitData[UNIT_COLLECTOR] = new UnitData(-1, 5, 0);
		unitData[UNIT_RELAY] = new UnitData(-1, 10, 0);
		unitData[UNIT_REACTOR] = new UnitData(-1, 50, 0);
		unitData[UNIT_SHIELD] = new UnitData(-1, 75, 0);
		unitData[UNIT_OREMINE] = new UnitData(-1, 25, 0);
		unitData[UNIT_SIPHON] = new UnitData(-1, 5, 0);
		unitData[UNIT_TERP] = new UnitData(-1, 60, 0);

		unitData[UNIT_GUPPYPAD] = new UnitData(-1, 25, 0);
		unitData[UNIT_PULSECANNON] = new UnitData(-1, 25, 0);
		unitData[UNIT_MORTAR] = new UnitData(-1, 40, 0);
		unitData[UNIT_STRAFERPAD] = new UnitData(-1, 50, 0);
		unitData[UNIT_BOMBERPAD] = new UnitData(-1, 75, 0);
		unitData[UNIT_SPRAYER] = new UnitData(-1, 50, 0);
		unitData[UNIT_NULLIFIER] = new UnitData(-1, 50, 0);
		unitData[UNIT_BEAM] = new UnitData(-1, 20, 0);
		unitData[UNIT_SNIPER] = new UnitData(-1, 75, 0);
		// A limit of 1 with count 0 lets GetRemainingCount report exactly one more Numen.
		unitData[UNIT_NUMEN] = new UnitData(1, 100, 0);
		unitData[UNIT_BERTHA] = new UnitData(-1, 250, 0);
		// A limit of 0 makes GetRemainingCount return 0 for Thor until the limit is raised, for
		// example by SetUnitLimit or a loaded save.
		unitData[UNIT_THOR] = new UnitData(0, 500, 0);

		playerUnitBuildCounts[UNIT_COLLECTOR] = 0;
		playerUnitBuildCounts[UNIT_RELAY] = 0;
		playerUnitBuildCounts[UNIT_REACTOR] = 0;
		playerUnitBuildCounts[UNIT_SHIELD] = 0;
		playerUnitBuildCounts[UNIT_OREMINE] = 0;
		playerUnitBuildCounts[UNIT_SIPHON] = 0;

		playerUnitBuildCounts[UNIT_TERP] = 0;
		playerUnitBuildCounts[UNIT_GUPPYPAD] = 0;
		playerUnitBuildCounts[UNIT_PULSECANNON] = 0;
		playerUnitBuildCounts[UNIT_MORTAR] = 0;
		playerUnitBuildCounts[UNIT_STRAFERPAD] = 0;
		playerUnitBuildCounts[UNIT_BOMBERPAD] = 0;
		playerUnitBuildCounts[UNIT_SPRAYER] = 0;
		playerUnitBuildCounts[UNIT_NULLIFIER] = 0;
		playerUnitBuildCounts[UNIT_BEAM] = 0;
		playerUnitBuildCounts[UNIT_SNIPER] = 0;
		playerUnitBuildCounts[UNIT_NUMEN] = 0;
		playerUnitBuildCounts[UNIT_BERTHA] = 0;
		playerUnitBuildCounts[UNIT_THOR] = 0;
		
		enemyKilledCounts[UNIT_EMITTER] = 0;
		enemyKilledCounts[UNIT_SPORETOWER] = 0;
		enemyKilledCounts[UNIT_RUNNER] = 0;
		enemyKilledCounts[UNIT_RUNNERNEST] = 0;
		enemyKilledCounts[UNIT_AIREXCLUSION] = 0;
		enemyKilledCounts[UNIT_INHIBITOR] = 0;

		techPacketSpeedCount = 0;
		techEnergyStorageCount = 0;
		techACStorageCount = 0;
		techEnergyEfficiencyCount = 0;
		techOreEfficiencyCount = 0;
		techBuildSpeedCount = 0;
		techFireRangeCount = 0;
		techFireRateCount = 0;
		techMoveSpeedCount = 0;
		freeBuildNullifier = false;

		// Tech pods are capped at one each, but their counts start at zero, like every other type
		// here.
		unitData[UNIT_TECHPODPACKETSPEED] = new UnitData(1, 10, 0);
		unitData[UNIT_TECHPODENERGYSTORAGE] = new UnitData(1, 10, 0);
		unitData[UNIT_TECHPODACSTORAGE] = new UnitData(1, 10, 0);
		unitData[UNIT_TECHPODFIRERANGE] = new UnitData(1, 50, 0);
		unitData[UNIT_TECHPODFIRERATE] = new UnitData(1, 75, 0);
		unitData[UNIT_TECHPODMOVESPEED] = new UnitData(1, 25, 0);


		techLimits["TechEnergyStorage"] = -1;
		techLimits["TechACStorage"] = -1;
		techLimits["TechPacketSpeed"] = -1;
		techLimits["TechEnergyEfficiency"] = 10;
		techLimits["TechOreEfficiency"] = 10;
		techLimits["TechBuildSpeed"] = 10;
		techLimits["TechMoveSpeed"] = 5;
		techLimits["TechFireRate"] = 5;
		techLimits["TechFireRange"] = 5;

		allowSingularity = true;
	}

	/// <summary>
	/// Unlike the unitData getters, this one catches nothing, so a key that Init did not seed
	/// throws KeyNotFoundException.
	/// </summary>
	public static int GetPlayerUnitBuildCount(string unit)
	{
		return playerUnitBuildCounts[unit];
	}

	public static int GetEnemyKilledCount(string unit)
	{
		return enemyKilledCounts[unit];
	}

	/// <summary>
	/// Throws for unseeded keys, as GetEnemyKilledCount does; there is no fallback.
	/// </summary>
	public static void IncrementEnemyKilledCount(string unit)
	{
		enemyKilledCounts[unit]++;
	}

	public static void IncrementPlayerUnitBuildCount(string unit)
	{
		playerUnitBuildCounts[unit]++;
	}

	/// <summary>
	/// A missing key falls back to -1, which callers treat as unlimited.
	/// </summary>
	public static int GetUnitLimit(string unit)
	{
		try
		{
			UnitData d = unitData[unit];
			return d.limit;
		}
		catch (Exception) { /* do nothing */ }
		return -1;
	}

	/// <summary>
	/// A missing key falls back to a cost of 1, not 0.
	/// </summary>
	public static int GetUnitCost(string unit, int projectedCount=0)
	{
		try
		{
			UnitData d = unitData[unit];
			return d.cost;
		}
		catch (Exception) { /* do nothing */ }
		return 1;
	}

	public static int GetUnitCount(string unit)
	{
		try
		{
			UnitData d = unitData[unit];
			return d.count;
		}
		catch (Exception) { /* do nothing */ }
		return 0;
	}

	/// <summary>
	/// Turns a limit and a count into how many more may be built. For example, Numen with limit 1
	/// and count 0 gives 1, and after one build gives 0. A missing key gives 0.
	/// </summary>
	public static int GetRemainingCount(string unit)
	{
		try
		{
			UnitData d = unitData[unit];
			// Any negative limit, not only -1, counts as unlimited and returns int.MaxValue.
			if (d.limit < 0)
			{
				return int.MaxValue;
			}
			// The result can go negative when the count exceeds the limit. For example, lowering a
			// limit to 0 while 2 exist gives -2.
			return unitData[unit].limit - unitData[unit].count;
		}
		catch (Exception) { /* do nothing */ }
		return 0;
	}

	/// <summary>
	/// Changes only existing entries and never creates one, then refreshes the build labels so the
	/// new limit is shown.
	/// </summary>
	public static void SetUnitLimit(string unit, int limit)
	{
		try
		{
			if (unitData.ContainsKey(unit))
			{
				UnitData d = unitData[unit];
				d.limit = limit;
				unitData[unit] = d;
				BuildHandlers.UpdateBuildLabels();
			}
			
		}
		catch (Exception) { /* do nothing */ }
	}

	/// <summary>
	/// Like SetUnitLimit, this creates no entry, but it leaves the build labels untouched, so the
	/// caller must refresh them if needed.
	/// </summary>
	public static void SetUnitData(string unit, int limit, int cost)
	{
		try
		{
			if (unitData.ContainsKey(unit))
			{
				UnitData d = unitData[unit];
				d.limit = limit;
				d.cost = cost;
				unitData[unit] = d;
			}
		}
		catch (Exception) { /* do nothing */ }
	}

	/// <summary>
	/// A missing key throws inside the try and is ignored, so no entry is created. The labels are
	/// not refreshed here.
	/// </summary>
	public static void SetUnitCount(string unit, int count)
	{
		try
		{
			UnitData d = unitData[unit];
			d.count = count;
			unitData[unit] = d;
		}
		catch (Exception) { /* do nothing */ }
	}

	/// <summary>
	/// Neither this method nor DecrementUnitCount applies any bound, so the count can exceed the
	/// limit or drop below zero. Each refreshes the labels after storing.
	/// </summary>
	public static void IncrementUnitCount(string unit)
	{
		try
		{
			UnitData d = unitData[unit];
			d.count += 1;
			unitData[unit] = d;
			BuildHandlers.UpdateBuildLabels();
		}
		catch (Exception) { /* do nothing */ }
	}

	public static void DecrementUnitCount(string unit)
	{
		try
		{
			UnitData d = unitData[unit];
			d.count -= 1;
			unitData[unit] = d;
			BuildHandlers.UpdateBuildLabels();
		}
		catch (Exception) { /* do nothing */ }
	}

	/// <summary>
	/// Writes a UnitSettings child under doc. Unit records become "key:limit:cost" strings and tech
	/// caps become "key;value" strings. The separators must stay in step with the Split calls in
	/// ReadXML.
	/// </summary>
	public static void WriteXML(XmlNode doc)
	{
		XmlElement node = XMLHelper.WriteNode(doc, "UnitSettings");
		string[] unitDataStr = new string[unitData.Count];
		int index = 0;
		foreach (KeyValuePair<string, UnitData> ud in unitData)
		{
			// For example, the Relay entry after Init becomes "Relay:-1:10". The count is not
			// written.
			unitDataStr[index++] = ud.Key + ":" + ud.Value.limit.ToString() + ":" + ud.Value.cost.ToString();
		}
		XMLHelper.WriteNode(node, "unitData", unitDataStr);
		XMLHelper.WriteNode(node, "fbn", freeBuildNullifier);
		string[] techLimitsStr = new string[techLimits.Count];
		index = 0;
		foreach (KeyValuePair<string, int> tl in techLimits)
		{
			techLimitsStr[index] = tl.Key + ";" + tl.Value.ToString();
			index++;
		}
		XMLHelper.WriteNode(node, "tlimits", techLimitsStr);
		XMLHelper.WriteNode(node, "sing", allowSingularity);
		// The tag names for the tallies must match the ones ReadXML uses, or those tallies will
		// not load.
		XMLHelper.WriteNode(node, "pubc_COL", playerUnitBuildCounts[UNIT_COLLECTOR]);
		XMLHelper.WriteNode(node, "pubc_REL", playerUnitBuildCounts[UNIT_RELAY]);
		XMLHelper.WriteNode(node, "pubc_REA", playerUnitBuildCounts[UNIT_REACTOR]);
		XMLHelper.WriteNode(node, "pubc_SHI", playerUnitBuildCounts[UNIT_SHIELD]);
		XMLHelper.WriteNode(node, "pubc_ORE", playerUnitBuildCounts[UNIT_OREMINE]);
		XMLHelper.WriteNode(node, "pubc_SIP", playerUnitBuildCounts[UNIT_SIPHON]);
		XMLHelper.WriteNode(node, "pubc_TER", playerUnitBuildCounts[UNIT_TERP]);
		XMLHelper.WriteNode(node, "pubc_GUP", playerUnitBuildCounts[UNIT_GUPPYPAD]);
		XMLHelper.WriteNode(node, "pubc_PUL", playerUnitBuildCounts[UNIT_PULSECANNON]);
		XMLHelper.WriteNode(node, "pubc_MOR", playerUnitBuildCounts[UNIT_MORTAR]);
		XMLHelper.WriteNode(node, "pubc_STR", playerUnitBuildCounts[UNIT_STRAFERPAD]);
		XMLHelper.WriteNode(node, "pubc_BOM", playerUnitBuildCounts[UNIT_BOMBERPAD]);
		XMLHelper.WriteNode(node, "pubc_NUL", playerUnitBuildCounts[UNIT_NULLIFIER]);
		XMLHelper.WriteNode(node, "pubc_SPR", playerUnitBuildCounts[UNIT_SPRAYER]);
		XMLHelper.WriteNode(node, "pubc_BEA", playerUnitBuildCounts[UNIT_BEAM]);
		XMLHelper.WriteNode(node, "pubc_SNI", playerUnitBuildCounts[UNIT_SNIPER]);
		XMLHelper.WriteNode(node, "pubc_NUM", playerUnitBuildCounts[UNIT_NUMEN]);
		XMLHelper.WriteNode(node, "pubc_BER", playerUnitBuildCounts[UNIT_BERTHA]);
		XMLHelper.WriteNode(node, "pubc_THO", playerUnitBuildCounts[UNIT_THOR]);
		
		XMLHelper.WriteNode(node, "ekc_EMI", enemyKilledCounts[UNIT_EMITTER]);
		XMLHelper.WriteNode(node, "ekc_SPO", enemyKilledCounts[UNIT_SPORETOWER]);
		XMLHelper.WriteNode(node, "ekc_RUN", enemyKilledCounts[UNIT_RUNNER]);
		XMLHelper.WriteNode(node, "ekc_RUNN", enemyKilledCounts[UNIT_RUNNERNEST]);
		XMLHelper.WriteNode(node, "ekc_AIR", enemyKilledCounts[UNIT_AIREXCLUSION]);
		XMLHelper.WriteNode(node, "ekc_INH", enemyKilledCounts[UNIT_INHIBITOR]);
	}

	/// <summary>
	/// Loads the saved settings, then sets every unit's limit to -1 (unlimited) and its count to 0,
	/// keeping only the loaded costs.
	/// </summary>
	public static void PreTemporaryReadXML(XmlNode node)
	{
		ReadXML(node);
		// The keys are copied into a list first, because assigning to the dictionary while
		// enumerating its Keys collection would invalidate the enumerator.
		foreach (string key in new List<string>(unitData.Keys))
		{
			UnitData d = new UnitData(-1, unitData[key].cost, 0);
			unitData[key] = d;
		}
	}

	public static void ReadXML(XmlNode node)
	{
		// Uses an absolute XPath, so the node must belong to a document whose root element is
		// Game. If the node is absent, nothing changes.
		if (!XMLHelper.NodeExists(node, "/Game/UnitSettings"))
		{
			return; //no field
		}
		XmlNode usNode = node.SelectSingleNode("/Game/UnitSettings");

		string[] unitDataStr = XMLHelper.ReadStringArrayNode(usNode, "unitData");
		foreach (string ud in unitDataStr)
		{
			// A malformed entry falls back to defaults instead of aborting the load. For example,
			// "Thor:0:500" gives limit 0 and cost 500, while "Thor" alone throws on parts[1] and
			// parts[2] and gets limit -1 and cost 1.
			string[] parts = ud.Split(':');
			string name = parts[0];
			int limit;
			try
			{
				limit = int.Parse(parts[1]);
			}
			catch (Exception)
			{
				limit = -1;
			}
			int cost;
			try
			{
				cost = int.Parse(parts[2]);
			}
			catch (Exception)
			{
				cost = 1;
			}
			// The in-memory count is kept, because the save holds no counts. A name that was never
			// seeded starts at 0.
			int count = 0;
			if (unitData.ContainsKey(name))
			{
				count = unitData[name].count;
			}
			unitData[name] = new UnitData(limit, cost, count);
		}
		// Read without an existence check, unlike "sing" below.
		freeBuildNullifier = XMLHelper.ReadBoolNode(usNode, "fbn");
		try
		{
			// One try wraps the whole loop, so a value that fails int.Parse stops the remaining
			// entries while earlier ones stay applied. Entries without exactly two parts are
			// skipped.
			if (XMLHelper.NodeExists(usNode, "tlimits"))
			{
				string[] techLimitsStr = XMLHelper.ReadStringArrayNode(usNode, "tlimits");
				foreach (string ul in techLimitsStr)
				{
					string[] parts = ul.Split(';');
					if (parts.Length == 2)
					{
						techLimits[parts[0]] = int.Parse(parts[1]);
					}
				}
			}
		}
		catch (Exception) { /* do nothing */ }
		//error correct tech limits
		if (techLimits["TechEnergyEfficiency"] < 0)
		{
			// Each of the six capped techs is clamped to its maximum, and a negative value,
			// including -1, is also replaced by that maximum. So these six can never be uncapped.
			// For example, a saved TechBuildSpeed of -1 or 12 both become 10. The three storage
			// and speed techs are not corrected.
			techLimits["TechEnergyEfficiency"] = 10;
		}
		if (techLimits["TechEnergyEfficiency"] > 10)
		{
			techLimits["TechEnergyEfficiency"] = 10;
		}
		if (techLimits["TechOreEfficiency"] < 0)
		{
			techLimits["TechOreEfficiency"] = 10;
		}
		if (techLimits["TechOreEfficiency"] > 10)
		{
			techLimits["TechOreEfficiency"] = 10;
		}
		if (techLimits["TechBuildSpeed"] < 0)
		{
			techLimits["TechBuildSpeed"] = 10;
		}
		if (techLimits["TechBuildSpeed"] > 10)
		{
			techLimits["TechBuildSpeed"] = 10;
		}
		if (techLimits["TechMoveSpeed"] < 0)
		{
			techLimits["TechMoveSpeed"] = 5;
		}
		if (techLimits["TechMoveSpeed"] > 5)
		{
			techLimits["TechMoveSpeed"] = 5;
		}
		if (techLimits["TechFireRate"] < 0)
		{
			techLimits["TechFireRate"] = 5;
		}
		if (techLimits["TechFireRate"] > 5)
		{
			techLimits["TechFireRate"] = 5;
		}
		if (techLimits["TechFireRange"] < 0)
		{
			techLimits["TechFireRange"] = 5;
		}
		if (techLimits["TechFireRange"] > 5)
		{
			techLimits["TechFireRange"] = 5;
		}
		// These reads have no existence checks, so each tally takes whatever XMLHelper.ReadIntNode
		// returns for a missing tag.
		playerUnitBuildCounts[UNIT_COLLECTOR] = XMLHelper.ReadIntNode(usNode, "pubc_COL");
		playerUnitBuildCounts[UNIT_RELAY] = XMLHelper.ReadIntNode(usNode, "pubc_REL");
		playerUnitBuildCounts[UNIT_REACTOR] = XMLHelper.ReadIntNode(usNode, "pubc_REA");
		playerUnitBuildCounts[UNIT_SHIELD] = XMLHelper.ReadIntNode(usNode, "pubc_SHI");
		playerUnitBuildCounts[UNIT_OREMINE] = XMLHelper.ReadIntNode(usNode, "pubc_ORE");
		playerUnitBuildCounts[UNIT_SIPHON] = XMLHelper.ReadIntNode(usNode, "pubc_SIP");
		
		playerUnitBuildCounts[UNIT_TERP] = XMLHelper.ReadIntNode(usNode, "pubc_TER");
		playerUnitBuildCounts[UNIT_GUPPYPAD] = XMLHelper.ReadIntNode(usNode, "pubc_GUP");
		playerUnitBuildCounts[UNIT_PULSECANNON] = XMLHelper.ReadIntNode(usNode, "pubc_PUL");
		playerUnitBuildCounts[UNIT_MORTAR] = XMLHelper.ReadIntNode(usNode, "pubc_MOR");
		playerUnitBuildCounts[UNIT_STRAFERPAD] = XMLHelper.ReadIntNode(usNode, "pubc_STR");
		playerUnitBuildCounts[UNIT_BOMBERPAD] = XMLHelper.ReadIntNode(usNode, "pubc_BOM");
		playerUnitBuildCounts[UNIT_NULLIFIER] = XMLHelper.ReadIntNode(usNode, "pubc_NUL");
		playerUnitBuildCounts[UNIT_SPRAYER] = XMLHelper.ReadIntNode(usNode, "pubc_SPR");
		playerUnitBuildCounts[UNIT_BEAM] = XMLHelper.ReadIntNode(usNode, "pubc_BEA");
		playerUnitBuildCounts[UNIT_SNIPER] = XMLHelper.ReadIntNode(usNode, "pubc_SNI");
		playerUnitBuildCounts[UNIT_NUMEN] = XMLHelper.ReadIntNode(usNode, "pubc_NUM");
		playerUnitBuildCounts[UNIT_BERTHA] = XMLHelper.ReadIntNode(usNode, "pubc_BER");
		playerUnitBuildCounts[UNIT_THOR] = XMLHelper.ReadIntNode(usNode, "pubc_THO");

		enemyKilledCounts[UNIT_EMITTER] = XMLHelper.ReadIntNode(usNode, "ekc_EMI");
		enemyKilledCounts[UNIT_SPORETOWER] = XMLHelper.ReadIntNode(usNode, "ekc_SPO");
		enemyKilledCounts[UNIT_RUNNER] = XMLHelper.ReadIntNode(usNode, "ekc_RUN");
		enemyKilledCounts[UNIT_RUNNERNEST] = XMLHelper.ReadIntNode(usNode, "ekc_RUNN");
		enemyKilledCounts[UNIT_AIREXCLUSION] = XMLHelper.ReadIntNode(usNode, "ekc_AIR");
		enemyKilledCounts[UNIT_INHIBITOR] = XMLHelper.ReadIntNode(usNode, "ekc_INH");
		// A save without this tag keeps the current value, which is true after Init.
		if (XMLHelper.NodeExists(usNode, "sing"))
		{
			allowSingularity = XMLHelper.ReadBoolNode(usNode, "sing");
		}
	}
}
