/*
 * Implements the CRPL helpers that read and write unit attributes, show game event tags, probe
 * creeper around a cell and search for units, all working through the shared CrplCore stack.
 * GetUnitAttribute and SetUnitAttribute find a unit by UID with XMLHelper.GetUnitByUID, turn an
 * integer into a CONST_UNIT_ATTRIBUTES value, then read or write one field. A recognised read
 * pushes one Data value, while a write consumes the given Data and pushes nothing. The unit
 * searches scan every GameObject tagged "UnitTag" and push the matching UIDs followed by their
 * count, so the count ends on top. Creeper amounts pass between floats and integers scaled by one
 * million through GetCreeperFromFloat and GetFloatFromCreeper.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

/// <summary>
/// The class containing the core logic for all CRPL instructions. 
/// </summary>
public partial class CrplCore
{
    // Other helper functions
    #region OTHER_HELPERS

    private void GetUnitAttribute(int unitUID, int attrInt)
    {
        // Reads one attribute of the unit with UID unitUID and pushes it as a single Data value,
        // with booleans pushed as 1 or 0. The unit is looked up before the attribute is decoded,
        // and a missing unit does not stop the read: each branch pushes its own default for a null
        // unit, so the script always gets a value to pop for any attribute that matches a branch.
        UnitManager u = XMLHelper.GetUnitByUID(unitUID);

        CONST_UNIT_ATTRIBUTES a;
        // Enum.ToObject does not check that attrInt names a defined member. An undefined number
        // passes this step, matches none of the branches below and leaves the stack unchanged. The
        // catch also returns without pushing.
        try
        {
            a = (CONST_UNIT_ATTRIBUTES)Enum.ToObject(typeof(CONST_UNIT_ATTRIBUTES), attrInt);
        }
        catch (Exception)
        {
            return;
        }

        // COORDX and COORDY give the unit's game-space cell. PIXELCOORDX and PIXELCOORDY below
        // give its coordX and coordY world position instead.
        if (a == CONST_UNIT_ATTRIBUTES.COORDX)
        {
            if (u == null)
            {
                // -1 marks a missing unit for all four coordinate attributes, since 0 is a usable
                // cell index (IsCreeperInRange clamps its box to start at 0).
                stack.Push(new Data(-1));
            }
            else
            {
                stack.Push(new Data(u.gameSpaceX));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.COORDY)
        {
            if (u == null)
            {
                stack.Push(new Data(-1));
            }
            else
            {
                stack.Push(new Data(u.gameSpaceY));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PIXELCOORDX)
        {
            if (u == null)
            {
                stack.Push(new Data(-1));
            }
            else
            {
                stack.Push(new Data(u.coordX));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PIXELCOORDY)
        {
            if (u == null)
            {
                stack.Push(new Data(-1));
            }
            else
            {
                stack.Push(new Data(u.coordY));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ISBUILDING)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.isBuilding ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.BUILDCOST)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.BUILD_COST));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CONNECTABLE)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.CONNECTABLE ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.REQUESTPACKETS)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.REQUEST_PACKETS ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.REQUESTACPACKETS)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.REQUEST_PACKETACS ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PACKETREQUESTDELAY)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.PACKET_REQUEST_RATE));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ACPACKETREQUESTDELAY)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.PACKETAC_REQUEST_RATE));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CANREQUESTAMMO)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.CAN_REQUEST_AMMO ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.HEALRATE)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.HEAL_RATE));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ISDESTROYED)
        {
            // A missing unit reads as destroyed (1), while most other attributes default to 0 for
            // a null unit.
            if (u == null)
            {
                stack.Push(new Data(1));
            }
            else
            {
                stack.Push(new Data(u.destroyed ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ISLANDED)
        {
            if (u == null)
            {
                stack.Push(new Data(1));
            }
            else
            {
                // Only MoveManager, FlyManager and SupplyDroneManager are checked for a landed
                // state, and each gives 1 only in its Landed state. Every other unit type, and a
                // missing unit, reports 1. For example, a FlyManager in any other state yields 0,
                // while a static tower yields 1.
                stack.Push(new Data(
                    (u is MoveManager) ? ((((MoveManager) u).currentState == MoveManager.State.Landed) ? 1 : 0) :
                    ((u is FlyManager) ? ((((FlyManager) u).currentState == FlyManager.State.Landed) ? 1 : 0) :
                    ((u is SupplyDroneManager) ? ((((SupplyDroneManager)u).currentState == SupplyDroneManager.State.Landed) ? 1 : 0) :
                    1))));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.HEALTH)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.health));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXHEALTH)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.MAX_HEALTH));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.AMMO)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.ammo));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXAMMO)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.MAX_AMMO));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.AMMOAC)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.ammoAC));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXAMMOAC)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.MAX_AMMOAC));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CREATEPZ)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // A CRPLTowerManager reports its own flag. Emitters, runner nests and spore towers
                // report a fixed 1 and every other type a fixed 0. The setter cannot change these
                // fixed values, because it writes this flag only on a CRPLTowerManager.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).createPowerZone ? 1 : 0));
                }
                else if (u is EmitterManager || u is RunnerNestManager || u is SporeTowerManager)
                {
                    stack.Push(new Data(1));
                }
                else {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.DESTROYONDAMAGE)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.DESTROY_ON_FULL_DAMAGE ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.TAKEMAPSPACE)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.createFootprint ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CELLWIDTH)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.unitGameSpaceWidth));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CELLHEIGHT)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.unitGameSpaceHeight));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SUPPORTSDIGITALIS)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // Only a CRPLTowerManager has its own flag here. EmitterManager is fixed at 1 and
                // every other type at 0.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).supportsDigitalis ? 1 : 0));
                }
                else if (u is EmitterManager)
                {
                    stack.Push(new Data(1));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.COUNTSFORVICTORY)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // EmitterManager, SporeTowerManager, AETowerManager and RunnerNestManager report a
                // fixed 1 here and for NULLIFIERDAMAGES below. Any other unit that is not a
                // CRPLTowerManager reports 0.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).countsForVictory ? 1 : 0));
                }
                else if (u is EmitterManager || u is SporeTowerManager || u is AETowerManager || u is RunnerNestManager)
                {
                    stack.Push(new Data(1));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.NULLIFIERDAMAGES)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).nullifierDamages ? 1 : 0));
                }
                else if (u is EmitterManager || u is SporeTowerManager || u is AETowerManager || u is RunnerNestManager)
                {
                    stack.Push(new Data(1));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.NULLIFIERDAMAGEAMT)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.nullifierDamageAmt));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SNIPERTARGET)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // RunnerManager is the one type besides CRPLTowerManager that reports 1 here.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).sniperTarget ? 1 : 0));
                }
                else if (u is RunnerManager)
                {
                    stack.Push(new Data(1));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SNIPERIGNORELOS)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).sniperIgnoreLOS ? 1 : 0));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.BEAMTARGET)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // SporeManager is the one type besides CRPLTowerManager that reports 1 here.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).beamTarget ? 1 : 0));
                }
                else if (u is SporeManager)
                {
                    stack.Push(new Data(1));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.THORTARGET)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).thorTarget ? 1 : 0));
                }
                else
                {
                    stack.Push(new Data(0));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.DESTROYMODE)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                // The setter stores only 0 to 3 in destroyMode. The -1 below therefore marks a
                // unit that is not a CRPLTowerManager, while a missing unit gets 0.
                if (u is CRPLTowerManager)
                {
                    stack.Push(new Data(((CRPLTowerManager)u).destroyMode));
                }
                else
                {
                    stack.Push(new Data(-1));
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWHEALTHBAR)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.showHealthBar ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWAMMOBAR)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.showAmmoBar ? 1 : 0));
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWAMMOACBAR)
        {
            if (u == null)
            {
                stack.Push(new Data(0));
            }
            else
            {
                stack.Push(new Data(u.showAmmoACBar ? 1 : 0));
            }
        }
    }

    /// <summary>
    /// Writes one attribute of the unit with UID unitUID from d and pushes nothing. Unlike the
    /// getter, it returns at once for a missing unit. Many attributes are written only when the
    /// unit is a CRPLTowerManager, and for any other type those branches do nothing and report no
    /// error. Boolean attributes are read as integers, with any non-zero value meaning true.
    /// </summary>
    private void SetUnitAttribute(int unitUID, int attrInt, Data d)
    {
        UnitManager u = XMLHelper.GetUnitByUID(unitUID);

        CONST_UNIT_ATTRIBUTES a;
        try
        {
            a = (CONST_UNIT_ATTRIBUTES)Enum.ToObject(typeof(CONST_UNIT_ATTRIBUTES), attrInt);
        }
        catch (Exception e)
        {
            // If the conversion throws, its stack trace is logged and no attribute changes. A
            // numeric but undefined attrInt does not throw; it simply matches no branch.
            Debug.Log(e.StackTrace);
            return;
        }

        if (u == null)
        {
            return;
        }

        // The coordinates, ISBUILDING, HEALRATE, HEALTH, MAXHEALTH, AMMO, AMMOAC,
        // NULLIFIERDAMAGEAMT and the three bar toggles are written on any unit type. Every other
        // attribute below requires a CRPLTowerManager.
        if (a == CONST_UNIT_ATTRIBUTES.COORDX)
        {
            int i = d.GetInt();
            // The script supplies a game-space cell, which GetWorldX converts to world units
            // before it is stored in coordX. PIXELCOORDX writes that same coordX field directly.
            u.coordX = GameSpace.instance.GetWorldX(i);
        }
        else if (a == CONST_UNIT_ATTRIBUTES.COORDY)
        {
            int i = d.GetInt();
            u.coordY = GameSpace.instance.GetWorldY(i);
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PIXELCOORDX)
        {
            float f = d.GetFloat();
            u.coordX = f;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PIXELCOORDY)
        {
            float f = d.GetFloat();
            u.coordY = f;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ISBUILDING)
        {
            u.isBuilding = (d.GetInt() != 0);
        }
        else if (a == CONST_UNIT_ATTRIBUTES.BUILDCOST)
        {
            if (u is CRPLTowerManager)
            {
                u.BUILD_COST = d.GetInt();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CONNECTABLE)
        {
            if (u is CRPLTowerManager)
            {
                u.CONNECTABLE = (d.GetInt() != 0);
                // HookUp runs after the flag is stored, so it acts on the new CONNECTABLE value.
                u.HookUp();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.REQUESTPACKETS)
        {
            if (u is CRPLTowerManager)
            {
                u.REQUEST_PACKETS = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.REQUESTACPACKETS)
        {
            if (u is CRPLTowerManager)
            {
                u.REQUEST_PACKETACS = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.PACKETREQUESTDELAY)
        {
            if (u is CRPLTowerManager)
            {
                u.PACKET_REQUEST_RATE = d.GetInt();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.ACPACKETREQUESTDELAY)
        {
            if (u is CRPLTowerManager)
            {
                u.PACKETAC_REQUEST_RATE = d.GetInt();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CANREQUESTAMMO)
        {
            if (u is CRPLTowerManager)
            {
                u.CAN_REQUEST_AMMO = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.HEALRATE)
        {
            u.HEAL_RATE = d.GetFloat();
        }
        else if (a == CONST_UNIT_ATTRIBUTES.HEALTH)
        {
            // Health is clamped to the range 0 to MAX_HEALTH. With MAX_HEALTH 10, writing 15
            // stores 10 and writing -3 stores 0.
            float h = d.GetFloat();
            if (h < 0) h = 0;
            else if (h > u.MAX_HEALTH) h = u.MAX_HEALTH;
            u.health = h;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXHEALTH)
        {
            float mh = d.GetFloat();
            if (mh < 0) mh = 0;
            u.MAX_HEALTH = mh;

            // The new maximum is stored first, and current health is then lowered to fit it but
            // never raised. Health 8 with a new maximum of 5 becomes 5, while with a new maximum
            // of 12 it stays 8.
            if (u.health > mh) u.health = mh;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.AMMO)
        {
            // Ammo is clamped to the range 0 to MAX_AMMO in the same way, so a MAX_AMMO of 0
            // forces every write to 0.
            float am = d.GetFloat();
            if (am < 0) am = 0;
            else if (am > u.MAX_AMMO) am = u.MAX_AMMO;
            u.ammo = am;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXAMMO)
        {
            // Only a CRPLTowerManager can change its ammo capacity. AMMO above can still be
            // written on any unit, but only within that unit's existing capacity.
            if (u is CRPLTowerManager)
            {
                float ma = d.GetFloat();
                if (ma < 0) ma = 0;
                u.MAX_AMMO = ma;

                if (u.ammo > ma) u.ammo = ma;
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.AMMOAC)
        {
            // Anti-creeper ammo follows the same rule, clamped to the range 0 to MAX_AMMOAC.
            float ac = d.GetFloat();
            if (ac < 0) ac = 0;
            else if (ac > u.MAX_AMMOAC) ac = u.MAX_AMMOAC;
            u.ammoAC = ac;
        }
        else if (a == CONST_UNIT_ATTRIBUTES.MAXAMMOAC)
        {
            if (u is CRPLTowerManager)
            {
                float mac = d.GetFloat();
                if (mac < 0) mac = 0;
                u.MAX_AMMOAC = mac;

                // As with MAXAMMO, stored ammoAC is cut down to the new capacity but never raised.
                if (u.ammoAC > mac) u.ammoAC = mac;
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CREATEPZ)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).createPowerZone = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.DESTROYONDAMAGE)
        {
            if (u is CRPLTowerManager)
            {
                u.DESTROY_ON_FULL_DAMAGE = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.TAKEMAPSPACE)
        {
            if (u is CRPLTowerManager)
            {
                // The footprint is always undeployed first and redeployed only if the flag is now
                // set. Turning it on places it, turning it off just removes it, and setting it on
                // again removes and replaces it rather than deploying it a second time.
                bool b = (d.GetInt() != 0);
                ((CRPLTowerManager)u).createFootprint = b;
                ((CRPLTowerManager)u).UndeployFootprint();
                if (u.createFootprint)
                {
                    ((CRPLTowerManager)u).DeployFootprint();
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CELLWIDTH)
        {
            // The footprint is removed while the old width is still in place, and it is redeployed
            // only after the new width is stored and only if the unit takes map space.
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).UndeployFootprint();
                ((CRPLTowerManager)u).unitGameSpaceWidth = d.GetInt();
                if (u.createFootprint)
                {
                    ((CRPLTowerManager)u).DeployFootprint();
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.CELLHEIGHT)
        {
            // Same order as CELLWIDTH: undeploy with the old height, store the new height, then
            // redeploy if a footprint is wanted.
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).UndeployFootprint();
                ((CRPLTowerManager)u).unitGameSpaceHeight = d.GetInt();
                if (u.createFootprint)
                {
                    ((CRPLTowerManager)u).DeployFootprint();
                }
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SUPPORTSDIGITALIS)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).supportsDigitalis = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.COUNTSFORVICTORY)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).countsForVictory = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.NULLIFIERDAMAGES)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).nullifierDamages = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.NULLIFIERDAMAGEAMT)
        {
            u.nullifierDamageAmt = d.GetFloat();
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SNIPERTARGET)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).sniperTarget = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SNIPERIGNORELOS)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).sniperIgnoreLOS = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.BEAMTARGET)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).beamTarget = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.THORTARGET)
        {
            if (u is CRPLTowerManager)
            {
                ((CRPLTowerManager)u).thorTarget = (d.GetInt() != 0);
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.DESTROYMODE)
        {
            if (u is CRPLTowerManager)
            {
                int i = d.GetInt();
                // Clamped to the range 0 to 3, so 7 stores 3 and -2 stores 0.
                if (i < 0) i = 0;
                else if (i > 3) i = 3;
                ((CRPLTowerManager)u).destroyMode = i;
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWHEALTHBAR)
        {
            u.showHealthBar = (d.GetInt() != 0);
            // The bar object is created or destroyed to match the new flag, so the flag and the
            // visible bar change together. The two ammo bars below follow the same pattern.
            if (u.showHealthBar)
            {
                u.CreateHealthBar();
            }
            else
            {
                u.DestroyHealthBar();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWAMMOBAR)
        {
            u.showAmmoBar = (d.GetInt() != 0);
            if (u.showAmmoBar)
            {
                u.CreateAmmoBar();
            }
            else
            {
                u.DestroyAmmoBar();
            }
        }
        else if (a == CONST_UNIT_ATTRIBUTES.SHOWAMMOACBAR)
        {
            u.showAmmoACBar = (d.GetInt() != 0);
            if (u.showAmmoACBar)
            {
                u.CreateAmmoACBar();
            }
            else
            {
                u.DestroyAmmoACBar();
            }
        }
    }

    /// <summary>
    /// Shows a game event tag at (x, y) through GameEventManager.ShowEvent. The colour is picked by
    /// name, Color.white is passed as the second colour, and icon and both text lines are passed
    /// through unchanged. The name is uppercased, so matching ignores case ("red", "Red" and "RED"
    /// all give RED). Any other string, including an empty one, falls back to GRAY. color must not
    /// be null, because ToUpper is called on it.
    /// </summary>
    private void CreateGameEventTag(string color, string icon, string line1, string line2, float x, float y)
    {
        Color c;

        string upper = color.ToUpper();

        if (upper.ToUpper() == "RED")
        {
            c = GameEventWidgetManager.RED;
        }
        else if (upper.ToUpper() == "GREEN")
        {
            c = GameEventWidgetManager.GREEN;
        }
        else if (upper.ToUpper() == "BLUE")
        {
            c = GameEventWidgetManager.BLUE;
        }
        else if (upper.ToUpper() == "CYAN")
        {
            c = GameEventWidgetManager.CYAN;
        }
        else if (upper.ToUpper() == "YELLOW")
        {
            c = GameEventWidgetManager.YELLOW;
        }
        else if (upper.ToUpper() == "PURPLE")
        {
            c = GameEventWidgetManager.PURPLE;
        }
        else if (upper.ToUpper() == "GRAY")
        {
            c = GameEventWidgetManager.GRAY;
        }
        else if (upper.ToUpper() == "BLACK")
        {
            c = GameEventWidgetManager.BLACK;
        }
        else
        {
            c = GameEventWidgetManager.GRAY;
        }

        // The GameEventManager component is looked up on the GameSpace object on every call.
        GameSpace.instance.GetComponent<GameEventManager>().ShowEvent(c, Color.white, icon, line1, line2, new Vector2(x, y));
    }

    /// <summary>
    /// Reports whether any cell around (x, y) holds creeper that meets threshold, and returns at
    /// the first such cell. With square set, every cell of the clamped (2*range+1)-wide box is
    /// tested; otherwise only cells strictly inside the circle are tested. For range 2, square mode
    /// tests 25 cells and circle mode tests only the 3x3 block of 9, since (2,0) has distSq 4,
    /// which is not below 4. With range 0, circle mode tests no cell and returns false.
    /// </summary>
    private bool IsCreeperInRange(int x, int y, int range, int threshold, bool lessThan, bool square, bool AC)
    {
        // Clamping keeps every GetCreeper call inside the grid, so a point near an edge or corner
        // simply searches a smaller box.
        int x1 = x - range;
        if (x1 < 0) x1 = 0;
        int x2 = x + range;
        if (x2 >= GameSpace.GAMESPACE_WIDTH) x2 = GameSpace.GAMESPACE_WIDTH - 1;

        int y1 = y - range;
        if (y1 < 0) y1 = 0;
        int y2 = y + range;
        if (y2 >= GameSpace.GAMESPACE_HEIGHT) y2 = GameSpace.GAMESPACE_HEIGHT - 1;

        for (int r_y = y1; r_y <= y2; r_y++)
        {
            for (int r_x = x1; r_x <= x2; r_x++)
            {
                int distSq = (x - r_x) * (x - r_x) + (y - r_y) * (y - r_y);

                if (square || range < 0 || distSq < range * range)
                {
                    int cr = GameSpace.instance.creeperSimulation.GetCreeper(r_x, r_y, false);

                    // With AC set, cells holding a positive amount are skipped; without it,
                    // negative cells are skipped. A cell holding exactly 0 passes either filter.
                    if (AC && cr > 0)
                    {
                        continue;
                    }
                    if (!AC && cr < 0)
                    {
                        continue;
                    }


                    // Negating an AC value lets the same threshold compare magnitudes. For
                    // example, a cell of -3,000,000 becomes 3,000,000 before the comparison.
                    if (AC) cr = -cr;

                    // Both comparisons include the threshold. With lessThan set and a threshold of
                    // 0 or more, a cell holding 0 already satisfies cr <= threshold, so the call
                    // returns true at the first such cell.
                    if (lessThan)
                    {
                        if (cr <= threshold)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (cr >= threshold)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Converts a float amount to an integer scaled by one million, after clamping it to the range
    /// -2000 to 2000. The clamp keeps the product within int range: the largest result is
    /// 2,000,000,000, below 2,147,483,647. For example, 1.5 becomes 1,500,000 and 5000 becomes
    /// 2,000,000,000. The cast truncates toward zero, so 0.0000015 becomes 1.
    /// </summary>
    private int GetCreeperFromFloat(float f)
    {
        if (f > 2000f)
        {
            f = 2000f;
        }
        else if (f < -2000f)
        {
            f = -2000f;
        }
        return (int)(f * (1000f * 1000f));
    }

    /// <summary>
    /// Reverses GetCreeperFromFloat by dividing by one million, so 1,500,000 gives 1.5. Any int
    /// fits in a float, but values above 2^24 can lose their lowest digits.
    /// </summary>
    private float GetFloatFromCreeper(int c)
    {
        return ((float) c) / (1000f * 1000f);
    }

    /// <summary>
    /// Returns the UID of a unit standing on game-space cell (gsx, gsy), or -1 if there is none.
    /// Destroyed units are skipped, and a MoveManager counts only while Landed, so one passing over
    /// the cell is not found. When several units share the cell, the result is whichever one
    /// FindGameObjectsWithTag lists first.
    /// </summary>
    private int GetUnitAt(int gsx, int gsy)
    {
        GameObject[] unitGameObjs = GameObject.FindGameObjectsWithTag("UnitTag");
        foreach (GameObject go in unitGameObjs)
        {
            UnitManager unitMgr = go.GetComponent<UnitManager>();

            if (unitMgr != null && !unitMgr.destroyed)
            {
                if (!(unitMgr is MoveManager) || (unitMgr is MoveManager && ((MoveManager) unitMgr).currentState == MoveManager.State.Landed))
                {
                    if (unitMgr.gameSpaceX == gsx && unitMgr.gameSpaceY == gsy)
                    {
                        return unitMgr.unitUID;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Pushes the UID of every unit within range of (gsx, gsy), then the count. Destroyed units and
    /// units ascending to orbit are left out. Unlike GetUnitsInRange, it keeps units flagged
    /// isBuilding and MoveManagers that are not landed, and it does not filter by side. Square mode
    /// uses the larger of |dx| and |dy|, otherwise the straight-line distance applies, and both
    /// include the boundary. A unit 3 cells across and 4 down is 5 away, so it is included for
    /// range 5 in either mode, but for range 4 only in square mode.
    /// </summary>
    private void GetAllUnitsInRange(int gsx, int gsy, float range, bool square) 
    {
        List<UnitManager> l = new List<UnitManager>();
        GameObject[] unitGameObjs = GameObject.FindGameObjectsWithTag("UnitTag");
        
        foreach (GameObject go in unitGameObjs)
        {
            UnitManager unitMgr = go.GetComponent<UnitManager>();

            if (unitMgr != null && !unitMgr.destroyed && !unitMgr.ascendingToOrbit)
            {
                int dx = gsx - unitMgr.gameSpaceX;
                int dy = gsy - unitMgr.gameSpaceY;
                if (square)
                {
                    if (Mathf.Abs(dx) <= range && Mathf.Abs(dy) <= range) 
                    {
                        l.Add(unitMgr);
                    }
                }
                else
                {
                    double dist = Mathf.Sqrt(dx * dx + dy * dy);
                    if (dist <= range)
                    {
                        l.Add(unitMgr);
                    }
                }
            }
        }
        
        // Pushing waits until the scan ends so that the count can go on top of the UIDs. Popping
        // the UIDs after the count yields them in reverse of the order they were found, and with
        // no match only 0 is pushed.
        foreach (UnitManager u in l)
        {
            stack.Push(new Data(u.unitUID));
        }
        
        stack.Push(new Data(l.Count));
    }

    /// <summary>
    /// Pushes the UIDs of units on one side that lie within straight-line distance range of (gsx,
    /// gsy), then their count. Units flagged isBuilding are dropped, along with destroyed units,
    /// units ascending to orbit and any MoveManager not in its Landed state. The distance test
    /// includes the boundary, so a unit exactly range cells away is returned. There is no square
    /// mode.
    /// </summary>
    private void GetUnitsInRange(int gsx, int gsy, float range, bool enemy)
    {
        List<UnitManager> l = new List<UnitManager>();
        GameObject[] unitGameObjs = GameObject.FindGameObjectsWithTag("UnitTag");

        foreach (GameObject go in unitGameObjs)
        {
            UnitManager unitMgr = go.GetComponent<UnitManager>();

            // Drones, ore deposits, totems and resource packs are never returned as enemy units.
            if (enemy && (unitMgr is StrafeDroneManager || unitMgr is BomberDroneManager || unitMgr is SupplyDroneManager || unitMgr is OreDepositManager || unitMgr is TotemManager || unitMgr is ResourcePackManager))
            {
                continue;
            }

            bool isPlayerUnit = GameSpace.instance.IsPlayerUnit(unitMgr);

            // A unit is kept when isPlayerUnit differs from enemy: with enemy false only units
            // IsPlayerUnit accepts pass, and with enemy true only the rest pass.
            if (unitMgr != null && !unitMgr.isBuilding && !unitMgr.destroyed && ((!enemy && isPlayerUnit) || (enemy && !isPlayerUnit)) &&
                    (!(unitMgr is MoveManager) || (unitMgr is MoveManager && ((MoveManager) unitMgr).currentState == MoveManager.State.Landed)))
            {
                if (!unitMgr.ascendingToOrbit)
                {
                    double dist = Mathf.Sqrt((gsx - unitMgr.gameSpaceX) * (gsx - unitMgr.gameSpaceX) + (gsy - unitMgr.gameSpaceY) * (gsy - unitMgr.gameSpaceY));
                    if (dist <= range)
                    {
                        l.Add(unitMgr);
                    }
                }
            }
        }

        // As in GetAllUnitsInRange, the UIDs go onto the stack first and the count last, so the
        // caller pops the count before reading that many UIDs.
        foreach (UnitManager u in l)
        {
            stack.Push(new Data(u.unitUID));
        }

        stack.Push(new Data(l.Count));
    }
    #endregion
}
