/*
 * Gives the script runtime its unit-level commands: spawning units by a script-facing name,
 * mapping a unit back to that name, destroying or damaging units, attaching scripts, and reading
 * or writing a fixed set of per-type settings. Most commands take a unit UID and resolve it with
 * XMLHelper.GetUnitByUID. When the lookup or a type check fails they return a failure value
 * (false, 0, an empty string or an argument-less Data) instead of throwing. SetScriptVar and
 * GetScriptVar are a matched pair over the same upper-cased setting names, so a value read back
 * can usually be written again unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class CrplCore {

    /// <summary>
    /// Rebuilds every nested LIST element as a new list, recursing to any depth, and adds non-list
    /// elements as they are. For example, copying [1, [2, 3]] produces a new outer list and a new
    /// inner list, so adding to the copy's inner list leaves the original's inner list unchanged.
    /// </summary>
    private List<Data> DeepCopyList(List<Data> l) {
        List<Data> ret = new List<Data>();
        foreach(Data d in l) {
            if(d.GetType() == Data.TYPE.LIST) {
                ret.Add(new Data(DeepCopyList(d.GetList())));
            }
            else {
                ret.Add(d);
            }
        }
        return ret;
    }

    /// <summary>
    /// Maps a script-supplied effect number to a prefab name through the switch below; only 0 to 16
    /// are recognised. Any other number leaves effectName null, so nothing is spawned and no error
    /// is raised. An abortTime of -1 means the caller gave none.
    /// </summary>
    private void CreateEffect(int effectNum, float px, float py, float pz, float sx, float sy, float speed, int abortTime = -1) {
        string effectName = null;
        switch(effectNum) {
            case 0:
                effectName = "ShotExplosion";
                break;
            case 1:
                effectName = "MortarShellExplosion";
                break;
            case 2:
                effectName = "BerthaShellExplosion";
                break;
            case 3:
                effectName = "RunnerExplosion";
                break;
            case 4:
                effectName = "SporeExplosion";
                break;
            case 5:
                effectName = "TotemExplosion";
                break;
            case 6:
                effectName = "CreeperAAShellExplosion";
                break;
            case 7:
                effectName = "UnitExplosion";
                break;
            case 8:
                effectName = "MoveTrail";
                break;
            case 9:
                effectName = "ShortTrail";
                break;
            case 10:
                effectName = "SporeTrail";
                break;
            case 11:
                effectName = "SmokeRingEffect";
                break;
            case 12:
                effectName = "ParticleBeamDamage";
                break;
            case 13:
                effectName = "PulseCannonShellEffect";
                break;
            case 14:
                effectName = "StunnedEffect";
                break;
            case 15:
                effectName = "TerraModCell";
                break;
            case 16:
                effectName = "TotemFiring";
                break;
            default:
                break;
        }
        if(effectName != null) {
            // Position comes from all three coordinates, but only the x and y scale are
            // scriptable; z scale is always 1.
            EffectManager em = EffectManager.GetEffect(effectName, new Vector3(px,py,pz), new Vector3(sx,sy,1f), speed);
            // An explicit abortTime always wins. Otherwise 12, 15 and 16 get 30, 14 gets 60, and
            // every other effect keeps whatever abortTime GetEffect left on it. For example,
            // CreateEffect(14, ...) gets 60, while CreateEffect(14, ..., 10) gets 10.
            if(abortTime != -1) {
                em.abortTime = abortTime;
            }
            else {
                if(effectNum == 12 || effectNum == 15 || effectNum == 16) {
                    em.abortTime = 30;
                }
                else if(effectNum == 14) {
                    em.abortTime = 60;
                }
            }
        }
    }

    /// <summary>
    /// The name is upper-cased before the UNITS lookup, so "collector" and "COLLECTOR" resolve the
    /// same way. The result is the new unit's UID, or 0 when the name is unknown or the command
    /// center returns no object.
    /// </summary>
    public int CreateUnit(string unit, int gsx, int gsy) {
        // create a unit and return its UID.
        if(UNITS.ContainsKey(unit.ToUpper())) {
            string unitString = UNITS[unit.ToUpper()];
            int unitUID = -1;
            GameObject createdUnit = GameSpace.instance.commandCenter.CreateUnit(unitString, gsx, gsy, true);
            if(createdUnit != null) {
                UnitManager created = createdUnit.GetComponent<UnitManager>();
                // The three drone landing pads are matched on the resolved unit string. Each gets
                // its aircraft created right away, so a scripted pad starts with its drone.
                if(unitString == "SupplyDroneLandingPad") {
                    (created as SupplyDroneLandingPadManager).CreateAircraft();
                }
                else if(unitString == "StrafeDroneLandingPad") {
                    (created as StrafeDroneLandingPadManager).CreateAircraft();
                }
                else if(unitString == "BomberDroneLandingPad") {
                    (created as BomberDroneLandingPadManager).CreateAircraft();
                }
                // Each unit this core spawns is also recorded in createdUnits.
                createdUnits.Add(created);
                return created.unitUID;
            }
            else {
                return 0;
            }
        }
        return 0;
    }

    /// <summary>
    /// Six special unit names are matched directly on the object name. Anything else goes through
    /// REVERSE_UNITS, which maps an object name back to its script-facing name. A missing unit or
    /// an unmapped name yields an empty string, not null.
    /// </summary>
    private string GetUnitType(int unitUID) {
        // get the type of a specified unit
        UnitManager um = XMLHelper.GetUnitByUID(unitUID);
        if(um != null) {
            if(um.name == "Emitter") {
                return "EMITTER";
            }
            if(um.name == "RunnerNest") {
                return "RUNNERNEST";
            }
            if(um.name == "SporeTower") {
                return "SPORETOWER";
            }
            if(um.name == "Inhibitor") {
                return "INHIBITOR";
            }
            if(um.name == "AETower") {
                return "AETOWER";
            }
            if(um.name == "CommandNode") {
                return "COMMANDNODE";
            }
            string res;
            // TryGetValue leaves res unset on a miss, and control then falls through to the
            // empty-string return.
            if(REVERSE_UNITS.TryGetValue(um.name, out res)) {
                return res;
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// Resolves the UID and defers to the UnitManager overload, which treats a null lookup result
    /// as a failed destroy.
    /// </summary>
    private bool DestroyUnit(int unitUID, int mode) {
        // destroy a unit and return whether it was valid/successful
        UnitManager um = XMLHelper.GetUnitByUID(unitUID);
        return DestroyUnit(um, mode);
    }

    /// <summary>
    /// Returns false for a null unit or one already marked destroyed, so destroying the same UID
    /// twice succeeds only the first time. A command node is sent to orbit rather than destroyed,
    /// whatever the mode, and still counts as success.
    /// </summary>
    private bool DestroyUnit(UnitManager unit, int mode) {
        // destroy a unit and return whether it was valid/successful
        if(unit != null) {
            if(!unit.destroyed) {
                if(unit is CommandNodeManager) {
                    unit.AscendToOrbit();
                    return true;
                }
                // modes: 0 - no effect, 1 - explosion, 2 - effect only, 3 - no sound
                if(mode == 0) {
                    unit.DestroyUnit(false, 1f, false);
                }
                else if(mode == 1) {
                    unit.DestroyUnit(true, 1f, true);
                }
                else if(mode == 2) {
                    unit.DestroyUnit(true, 1f, false);
                }
                else if(mode == 3) {
                    // Mode 3 makes the same DestroyUnit call as mode 2 but first clears
                    // audioOnDestroy on the unit.
                    unit.audioOnDestroy = false;
                    unit.DestroyUnit(true, 1f, false);
                }
                else {
                    // Any mode outside 0 to 3 behaves exactly like mode 0.
                    unit.DestroyUnit(false, 1f, false);
                }
                return true;
            }
            else {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// The amount goes straight to Damage, and the result is true only for a live, existing unit. A
    /// destroyed or unknown UID returns false without touching anything.
    /// </summary>
    private bool DamageUnit(int unitUID, float amt) {
        // damage a unit, bypassing armor
        UnitManager unit = XMLHelper.GetUnitByUID(unitUID);
        if(unit != null) {
            if(!unit.destroyed) {
                unit.Damage(amt);
                return true;
            }
            else {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Only CRPLTowerManager units can host scripts. The script string is handed to AddCrplCore as
    /// given.
    /// </summary>
    private bool AddScriptToUnit(int unitUID, string script) {
        // add a script to a specific unit
        UnitManager unit = XMLHelper.GetUnitByUID(unitUID);
        if(unit != null) {
            if(unit is CRPLTowerManager) {
                (unit as CRPLTowerManager).AddCrplCore(script);
                return true;
            }
            else {
                return false;// unit not compatible with crpl
            }
        }
        else {
            return false;// invalid unit
        }
    }

    /// <summary>
    /// For CRPL towers the variable name is passed unchanged to the named script's SetVar. For the
    /// other supported unit types the name is upper-cased and compared against a fixed list per
    /// type. Numeric settings are read with val.GetInt() and mode-like settings with
    /// val.GetString(). An unknown unit, an unsupported type or an unrecognised name returns false.
    /// </summary>
    private bool SetScriptVar(int unitUID, string script, string varName, Data val) {
        // set a script var in a specific unit
        UnitManager unit = XMLHelper.GetUnitByUID(unitUID);
        if(unit != null) {
            if(unit is CRPLTowerManager) {
                // GetCrplCore returning null means the tower exists but has no script by that
                // name. The result is then false, not an error.
                CrplCore sc = (unit as CRPLTowerManager).GetCrplCore(script);
                if(sc != null) {
                    sc.SetVar(varName, val);
                    return true;
                }
                else {
                    return false;// unit found, but the script could not be found
                }
            }
            else if(unit is EmitterManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    (unit as EmitterManager).pm.startTime = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "FINISHTIME") {
                    (unit as EmitterManager).pm.finishTime = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "PRODUCTIONINTERVAL") {
                    (unit as EmitterManager).pm.productionInterval = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "PRODUCTIONAMT") {
                    (unit as EmitterManager).pm.productionBaseAmt = val.GetInt();
                    return true;
                }
            }
            else if(unit is SporeTowerManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    (unit as SporeTowerManager).initialDelay = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "WAVEINTERVAL") {
                    (unit as SporeTowerManager).waveInterval = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "WAVECOUNT") {
                    (unit as SporeTowerManager).waveCount = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "SPOREPAYLOAD") {
                    (unit as SporeTowerManager).sporePayload = val.GetInt();
                    return true;
                }
            }
            else if(unit is AETowerManager) {
                if(varName.ToUpper() == "RANGE") {
                    (unit as AETowerManager).RANGE = val.GetInt();
                    return true;
                }
            }
            else if(unit is RunnerNestManager) {
                if(varName.ToUpper() == "SPAWNINTERVAL") {
                    (unit as RunnerNestManager).RUNNER_SPAWN_INTERVAL = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "MAXPOPULATION") {
                    (unit as RunnerNestManager).MAX_RUNNER_POPULATION = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "MOVESPEED") {
                    (unit as RunnerNestManager).RUNNER_MOVE_SPEED = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "RUNNERMAXHEALTH") {
                    (unit as RunnerNestManager).RUNNER_MAX_HEALTH = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "CREEPERPAYLOAD") {
                    (unit as RunnerNestManager).RUNNER_CREEPER_PAYLOAD = val.GetInt();
                    return true;
                }
            }
            else if(unit is InhibitorManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    // Inhibitor production timing lives on a separate ProducerManager component on
                    // the same object, not on InhibitorManager itself. The getter reads it from
                    // the same place.
                    unit.GetComponent<ProducerManager>().startTime = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "PRODUCTIONINTERVAL") {
                    unit.GetComponent<ProducerManager>().productionInterval = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "PRODUCTIONAMT") {
                    unit.GetComponent<ProducerManager>().productionBaseAmt = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "RANGE") {
                    (unit as InhibitorManager).DeployField(false);
                    (unit as InhibitorManager).RANGE = val.GetInt();
                    // For RANGE, DeployField(false) is called on the inhibitor before the new
                    // value is stored.
                    return true;
                }
            }
            else if(unit is ResourcePackManager) {
                if(varName.ToUpper() == "AMT") {
                    // Setting AMT raises max_amt first whenever the new amount exceeds it. For
                    // example, with max_amt 40, setting AMT to 50 leaves both max_amt and amt at
                    // 50.
                    if(val.GetInt() > unit.GetComponent<ResourcePackManager>().max_amt) {
                        unit.GetComponent<ResourcePackManager>().max_amt = val.GetInt();
                    }
                    unit.GetComponent<ResourcePackManager>().amt = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "MAXAMT") {
                    unit.GetComponent<ResourcePackManager>().max_amt = val.GetInt();
                    return true;
                }
                else if(varName.ToUpper() == "RESOURCETYPE") {
                    ResourcePackManager.RESOURCE_TYPE toSet;
                    // Only ORE and AETHER are matched, case-insensitively; every other string,
                    // including an empty one, selects ENERGY.
                    if(val.GetString().ToUpper() == "ORE") {
                        toSet = ResourcePackManager.RESOURCE_TYPE.ORE;
                    }
                    else if(val.GetString().ToUpper() == "AETHER") {
                        toSet = ResourcePackManager.RESOURCE_TYPE.AETHER;
                    }
                    else {
                        toSet = ResourcePackManager.RESOURCE_TYPE.ENERGY;
                    }
                    unit.GetComponent<ResourcePackManager>().resourceType = toSet;
                    return true;
                }
            }
            else if(unit is SupplyDroneLandingPadManager) {
                if(varName.ToUpper() == "MODE") {
                    // ORE and AC are matched case-insensitively. Any other string selects PACKET.
                    if(val.GetString().ToUpper() == "ORE") {
                        (unit as SupplyDroneLandingPadManager).currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE;
                    }
                    else if(val.GetString().ToUpper() == "AC") {
                        (unit as SupplyDroneLandingPadManager).currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.AC;
                    }
                    else {
                        (unit as SupplyDroneLandingPadManager).currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;
                    }
                }
            }
            else if(unit is ProspectorArtifactManager) {
                if(varName.ToUpper() == "TYPE") {
                    ArtifactStats.ARTIFACT_TYPE toSet;
                    // FREEZE and MASS select the first two prospector types, and any other string
                    // selects the third. GetScriptVar reports that third type as CONVERT, so
                    // reading TYPE and writing it back keeps the value unchanged.
                    if(val.GetString().ToUpper() == "FREEZE") {
                        toSet = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0;
                    }
                    else if(val.GetString().ToUpper() == "MASS") {
                        toSet = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1;
                    }
                    else {
                        toSet = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE2;
                    }
                    unit.GetComponent<ProspectorArtifactManager>().artifactType = toSet;
                    return true;
                }
            }
            else if(unit is TechArtifactManager) {
                if(varName.ToUpper() == "COUNT") {
                    unit.GetComponent<TechArtifactManager>().techCount = val.GetInt();
                    return true;
                }
            }
            // Reached when the unit type is supported but the variable name is not in its list, or
            // when the type has no settable variables at all.
            return false;
        }
        else {
            return false;// invalid unit
        }
    }

    /// <summary>
    /// Mirrors SetScriptVar type by type and name by name, wrapping each field in a new Data.
    /// Numeric fields become integer Data and enum-backed fields become upper-case strings.
    /// </summary>
    private Data GetScriptVar(int unitUID, string script, string varName) {
        // get a script var in a specific unit
        UnitManager unit = XMLHelper.GetUnitByUID(unitUID);
        if(unit != null) {
            if(unit is CRPLTowerManager) {
                CrplCore sc = (unit as CRPLTowerManager).GetCrplCore(script);
                if(sc != null) {
                    return sc.GetVar(varName);
                }
                else {
                    // A tower without the named script returns the same argument-less Data as
                    // every other failure. A caller therefore cannot tell a missing script from a
                    // missing variable.
                    return new CrplCore.Data();// unit found, but the script could not be found
                }
            }
            else if(unit is EmitterManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    return new Data((unit as EmitterManager).pm.startTime);
                }
                else if(varName.ToUpper() == "FINISHTIME") {
                    return new Data((unit as EmitterManager).pm.finishTime);
                }
                else if(varName.ToUpper() == "PRODUCTIONINTERVAL") {
                    return new Data((unit as EmitterManager).pm.productionInterval);
                }
                else if(varName.ToUpper() == "PRODUCTIONAMT") {
                    return new Data((unit as EmitterManager).pm.productionBaseAmt);
                }
            }
            else if(unit is SporeTowerManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    return new Data((unit as SporeTowerManager).initialDelay);
                }
                else if(varName.ToUpper() == "WAVEINTERVAL") {
                    return new Data((unit as SporeTowerManager).waveInterval);
                }
                else if(varName.ToUpper() == "WAVECOUNT") {
                    return new Data((unit as SporeTowerManager).waveCount);
                }
                else if(varName.ToUpper() == "SPOREPAYLOAD") {
                    return new Data((unit as SporeTowerManager).sporePayload);
                }
            }
            else if(unit is AETowerManager) {
                if(varName.ToUpper() == "RANGE") {
                    return new Data((unit as AETowerManager).RANGE);
                }
            }
            else if(unit is RunnerNestManager) {
                if(varName.ToUpper() == "SPAWNINTERVAL") {
                    return new Data((unit as RunnerNestManager).RUNNER_SPAWN_INTERVAL);
                }
                else if(varName.ToUpper() == "MAXPOPULATION") {
                    return new Data((unit as RunnerNestManager).MAX_RUNNER_POPULATION);
                }
                else if(varName.ToUpper() == "MOVESPEED") {
                    return new Data((unit as RunnerNestManager).RUNNER_MOVE_SPEED);
                }
                else if(varName.ToUpper() == "RUNNERMAXHEALTH") {
                    return new Data((unit as RunnerNestManager).RUNNER_MAX_HEALTH);
                }
                else if(varName.ToUpper() == "CREEPERPAYLOAD") {
                    return new Data((unit as RunnerNestManager).RUNNER_CREEPER_PAYLOAD);
                }
            }
            else if(unit is InhibitorManager) {
                if(varName.ToUpper() == "STARTTIME") {
                    return new Data(unit.GetComponent<ProducerManager>().startTime);
                }
                else if(varName.ToUpper() == "PRODUCTIONINTERVAL") {
                    return new Data(unit.GetComponent<ProducerManager>().productionInterval);
                }
                else if(varName.ToUpper() == "PRODUCTIONAMT") {
                    return new Data(unit.GetComponent<ProducerManager>().productionBaseAmt);
                }
                else if(varName.ToUpper() == "RANGE") {
                    return new Data((unit as InhibitorManager).RANGE);
                }
            }
            else if(unit is ResourcePackManager) {
                if(varName.ToUpper() == "AMT") {
                    return new Data((unit as ResourcePackManager).amt);
                }
                else if(varName.ToUpper() == "MAXAMT") {
                    return new Data((unit as ResourcePackManager).max_amt);
                }
                else if(varName.ToUpper() == "RESOURCETYPE") {
                    // The enum name is upper-cased, so the result is ORE, AETHER or ENERGY, the
                    // same strings SetScriptVar accepts for RESOURCETYPE.
                    return new Data((unit as ResourcePackManager).resourceType.ToString().ToUpper());
                }
            }
            else if(unit is SupplyDroneLandingPadManager) {
                if(varName.ToUpper() == "MODE") {
                    // Returns the pad's current mode as ORE, AC or PACKET, the same strings
                    // SetScriptVar matches for MODE.
                    return new Data((unit as SupplyDroneLandingPadManager).currentResourceType.ToString().ToUpper());
                }
            }
            else if(unit is ProspectorArtifactManager) {
                if(varName.ToUpper() == "TYPE") {
                    // Inverse of the FREEZE/MASS mapping in SetScriptVar. Any type other than the
                    // first two prospector types reads as CONVERT.
                    ArtifactStats.ARTIFACT_TYPE type = (unit as ProspectorArtifactManager).artifactType;
                    if(type == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0) {
                        return new Data("FREEZE");
                    }
                    else if(type == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1) {
                        return new Data("MASS");
                    }
                    else {
                        return new Data("CONVERT");
                    }
                }
            }
            else if(unit is TechArtifactManager) {
                if(varName.ToUpper() == "COUNT") {
                    return new Data((unit as TechArtifactManager).techCount);
                }
            }
        }
        // Shared fallback for an unknown UID, an unsupported unit type, or an unrecognised name on
        // a supported type.
        return new Data();// invalid unit, or script/var could not be found
    }

}
