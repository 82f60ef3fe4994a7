/*
 * Routes unit-menu button presses and checkbox changes to the units currently selected in the
 * command center. Each handler goes through the shared GameSpace.instance singleton and asks its
 * command center for the selected units of one component type. It then applies a single action or
 * setting to every unit in that list. OnPress tells buttons apart by the name of the object the UI
 * camera last hit, while each checkbox has its own handler that receives the new checked state.
 * The idle and total counts returned with each list are never read here.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitMenuHandlers:MonoBehaviour
{

	/// <summary>
	/// Acts only on the press-down half of a click; the release call, with isDown false, does
	/// nothing. Buttons are matched by exact string comparison on the last-hit transform's name, so
	/// renaming a button object leaves its branch unreachable, and a name matching no branch is
	/// ignored.
	/// </summary>
	public void OnPress (bool isDown)
	{
		if (isDown) {
			if (UICamera.lastHit.transform.name == "UnitDeactivateButton") {
				// The first five buttons each make a single call on the command center or
				// GameSpace. The remaining buttons fetch the selected units of one type and loop
				// over them here.
				GameSpace.instance.commandCenter.DeactivateSelectedUnits ();
			} else if (UICamera.lastHit.transform.name == "UnitDisarmButton") {
				GameSpace.instance.commandCenter.DisarmSelectedUnits ();
			} else if (UICamera.lastHit.transform.name == "UnitDestroyButton") {
				GameSpace.instance.commandCenter.OnDestroyButtonDown ();
			} else if (UICamera.lastHit.transform.name == "UnitStopResupplyButton") {
				GameSpace.instance.commandCenter.StopResupplySelectedUnits ();
			} else if (UICamera.lastHit.transform.name == "AscendToOrbitButton") {
				GameSpace.instance.RecallSelectedCommandNodes ();
			} else if (UICamera.lastHit.transform.name == "BerthaClearTargetButton") {
				int idle, total;
				// Only selected units carrying a BerthaManager come back, so in a mixed selection
				// the other unit types are left untouched.
				List<BerthaManager> berthas = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<BerthaManager> (out idle, out total);
				foreach (BerthaManager bm in berthas) {
					bm.ClearTarget ();
				}
			} else if (UICamera.lastHit.transform.name == "ReturnImmediatelyButton") {
				int idle, total;
				// First pass: each pad whose flyingUnit is set sends that unit back. That unit
				// must carry a FlyManager, because the GetComponent result is used without a
				// check. Pads with nothing in the air are skipped.
				List<LandingPadManager> landingPads = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<LandingPadManager> (out idle, out total);
				foreach (LandingPadManager lpm in landingPads) {
					if (lpm.flyingUnit != null) {
						lpm.flyingUnit.GetComponent<FlyManager> ().ReturnImmediately ();
					}
				}

				// Second pass fetches the selected pads again and clears targets on every one,
				// including pads whose unit was just recalled. A pad that had not launched yet
				// therefore also drops its target, and recalls always run before the clearing.
				List<LandingPadManager> landingPadsNotLaunching = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<LandingPadManager> (out idle, out total);
				foreach (LandingPadManager lpm in landingPadsNotLaunching) {
					//this clears the target and stops launch sequence
					lpm.ClearTargets ();
				}
			} else if (UICamera.lastHit.transform.name == "ReturnSupplyDroneImmediatelyButton") {
				int idle, total;
				List<SupplyDroneLandingPadManager> sdlpms = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<SupplyDroneLandingPadManager> (out idle, out total);
				foreach (SupplyDroneLandingPadManager sdlpm in sdlpms) {
					// Pads with no drone out are skipped, and an assigned drone must carry a
					// SupplyDroneManager.
					if (sdlpm.supplyDrone != null) {
						sdlpm.supplyDrone.GetComponent<SupplyDroneManager> ().ReturnImmediately ();
					}
				}
			} else if (UICamera.lastHit.transform.name == "ThorFireButton") {
				int idle, total;
				List<ThorManager> thors = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<ThorManager> (out idle, out total);
				foreach (ThorManager tm in thors) {
					// A Thor may hold several big guns, and each ThorBigGunManager found is
					// flagged. Unity's GetComponentsInChildren without includeInactive skips
					// inactive objects, so a gun on an inactive object is not flagged. Only the
					// fire flag is set here; no firing call is made.
					ThorBigGunManager[] bigGunScripts = tm.GetComponentsInChildren<ThorBigGunManager> ();
					foreach (ThorBigGunManager bg in bigGunScripts) {
						bg.fire = true;
					}
				}
			} else if (UICamera.lastHit.transform.name == "UpgradeTechPodButton") {
				int idle, total;
				List<TechPodManager> techPods = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<TechPodManager> (out idle, out total);
				// Every pod is upgraded before the selection is cleared below. Cancelling first
				// would empty the selection these lists are built from.
				foreach (TechPodManager tp in techPods) {
					tp.Upgrade ();
				}
				//this deselects them, which otherwise is what you would want after an upgrade anyway.
				GameSpace.instance.commandCenter.OnCancelButtonDown ();
			} else if (UICamera.lastHit.transform.name == "DestroyResourceButton") {
				int idle, total;
				List<SiphonManager> siphons = GameSpace.instance.commandCenter.GetSelectedUnitsOfType<SiphonManager> (out idle, out total);
				foreach (SiphonManager sm in siphons) {
					// As with tech pods, every selected siphon acts before the cancel call clears
					// the selection.
					sm.DestroyResourcePack ();
				}
				//this deselects them, which otherwise is what you would want after finishing off the resource pack anyway.
				GameSpace.instance.commandCenter.OnCancelButtonDown ();
			}
		}
	}


	/// <summary>
	/// Boolean checkbox handlers like this copy c onto one field of every selected unit of their
	/// type, for both true and false. One click sets the whole selection alike and overwrites any
	/// differing per-unit values.
	/// </summary>
	public void OnCNACPacketCheckbox (bool c)
	{
		int idle, total;
		List<CommandNodeManager> nodes = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<CommandNodeManager> (out idle, out total);
		foreach (CommandNodeManager cnm in nodes) {
			cnm.dispatchACPackets = c;
		}
	}

	public void OnCNAmmoPacketCheckbox (bool c)
	{
		int idle, total;
		List<CommandNodeManager> nodes = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<CommandNodeManager> (out idle, out total);
		foreach (CommandNodeManager cnm in nodes) {
			cnm.dispatchAmmoPackets = c;
		}
	}

	public void OnCNConstructionPacketCheckbox (bool c)
	{
		int idle, total;
		List<CommandNodeManager> nodes = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<CommandNodeManager> (out idle, out total);
		foreach (CommandNodeManager cnm in nodes) {
			cnm.dispatchConstructionPackets = c;
		}
	}

	public void OnCNOrePacketCheckbox (bool c)
	{
		int idle, total;
		List<CommandNodeManager> nodes = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<CommandNodeManager> (out idle, out total);
		foreach (CommandNodeManager cnm in nodes) {
			cnm.receiveOrePackets = c;
		}
	}

	/// <summary>
	/// Mode handlers act only when c is true, so the false call from a box being unchecked is
	/// ignored. The firing priority stays at whichever option was last checked, whatever order the
	/// on and off calls arrive in.
	/// </summary>
	public void OnPulseCannonTargetCreeperCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<PulseCannonManager> cannons = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<PulseCannonManager> (out idle, out total);
			foreach (PulseCannonManager pcm in cannons) {
				// GetComponentInChildren returns the first PulseCannonBarrelManager on the cannon
				// or its children, so only that barrel gets the priority. Each selected cannon
				// needs a barrel component for this assignment.
				pcm.GetComponentInChildren<PulseCannonBarrelManager> ().
					firePriority = PulseCannonBarrelManager.FIRE_PRIORITY.CREEPER;
			}
		}
	}

	public void OnPulseCannonTargetDigitalisCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<PulseCannonManager> cannons = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<PulseCannonManager> (out idle, out total);
			foreach (PulseCannonManager pcm in cannons) {
				pcm.GetComponentInChildren<PulseCannonBarrelManager> ().
					firePriority = PulseCannonBarrelManager.FIRE_PRIORITY.DIGITALIS;
			}
		}
	}

	public void OnPulseCannonTargetRunnersCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<PulseCannonManager> cannons = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<PulseCannonManager> (out idle, out total);
			foreach (PulseCannonManager pcm in cannons) {
				pcm.GetComponentInChildren<PulseCannonBarrelManager> ().
					firePriority = PulseCannonBarrelManager.FIRE_PRIORITY.RUNNERS;
			}
		}
	}

	/// <summary>
	/// Follows the same true-only pattern, setting the fire mode on the first MortarBarrelManager
	/// under each selected mortar. BOTH, CREEPER and DIGITALIS are the three modes reachable from
	/// this menu.
	/// </summary>
	public void OnMortarTargetBothCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<MortarManager> mortars = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<MortarManager> (out idle, out total);
			foreach (MortarManager mm in mortars) {
				mm.GetComponentInChildren<MortarBarrelManager> ().
					fireMode = MortarBarrelManager.FIRE_MODE.BOTH;
			}
		}
	}

	public void OnMortarTargetCreeperCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<MortarManager> mortars = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<MortarManager> (out idle, out total);
			foreach (MortarManager mm in mortars) {
				mm.GetComponentInChildren<MortarBarrelManager> ().
					fireMode = MortarBarrelManager.FIRE_MODE.CREEPER;
			}
		}
	}

	public void OnMortarTargetDigitalisCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<MortarManager> mortars = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<MortarManager> (out idle, out total);
			foreach (MortarManager mm in mortars) {
				mm.GetComponentInChildren<MortarBarrelManager> ().
					fireMode = MortarBarrelManager.FIRE_MODE.DIGITALIS;
			}
		}
	}

	public void OnTerpClosestFirstCheckbox (bool c)
	{
		int idle, total;
		List<TerraPodManager> terpods = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<TerraPodManager> (out idle, out total);
		foreach (TerraPodManager tp in terpods) {
			tp.closestFirst = c;
		}
	}

	public void OnAutoLaunchCheckbox (bool c)
	{
		int idle, total;
		List<LandingPadManager> pads = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<LandingPadManager> (out idle, out total);
		foreach (LandingPadManager lpm in pads) {
			lpm.autoLaunch = c;
		}
	}

	public void OnACCollectionFieldCheckbox (bool c)
	{
		int idle, total;
		List<SprayerManager> sprayers = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<SprayerManager> (out idle, out total);
		foreach (SprayerManager sm in sprayers) {
			sm.collectionFieldEnabled = c;
		}
	}

	public void OnSprayerDispatchOreCheckbox (bool c)
	{
		int idle, total;
		List<SprayerManager> sprayers = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<SprayerManager> (out idle, out total);
		foreach (SprayerManager sm in sprayers) {
			sm.dispatchOre = c;
		}
	}

	public void OnSprayerAlwaysOnCheckbox (bool c)
	{
		int idle, total;
		List<SprayerManager> sprayers = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<SprayerManager> (out idle, out total);
		foreach (SprayerManager sm in sprayers) {
			sm.alwaysOn = c;
		}
	}

	public void OnTotemForceLoadCheckbox (bool c)
	{
		int idle, total;
		List<TotemManager> totems = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<TotemManager> (out idle, out total);
		foreach (TotemManager tm in totems) {
			tm.forceLoad = c;
		}
	}

	public void OnBerthaAutoTargetCheckbox (bool c)
	{
		int idle, total;
		List<BerthaManager> berthas = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<BerthaManager> (out idle, out total);
		foreach (BerthaManager bm in berthas) {
			bm.autoTarget = c;
		}
	}

	/// <summary>
	/// The four resource-type handlers write the same field, so each selected pad holds exactly one
	/// type at a time. Unchecking is ignored, and the last checked type stays.
	/// </summary>
	public void OnPacketsCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<SupplyDroneLandingPadManager> pads = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<SupplyDroneLandingPadManager> (out idle, out total);
			foreach (SupplyDroneLandingPadManager sdlpm in pads) {
				sdlpm.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;	
			}
		}
	}

	public void OnACCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<SupplyDroneLandingPadManager> pads = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<SupplyDroneLandingPadManager> (out idle, out total);
			foreach (SupplyDroneLandingPadManager sdlpm in pads) {
				sdlpm.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.AC;	
			}
		}
	}

	public void OnOreCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<SupplyDroneLandingPadManager> pads = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<SupplyDroneLandingPadManager> (out idle, out total);
			foreach (SupplyDroneLandingPadManager sdlpm in pads) {
				sdlpm.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE;	
			}
		}
	}

	public void OnEnergyCheckbox (bool c)
	{
		if (c) {
			int idle, total;
			List<SupplyDroneLandingPadManager> pads = GameSpace.instance.commandCenter.
				GetSelectedUnitsOfType<SupplyDroneLandingPadManager> (out idle, out total);
			foreach (SupplyDroneLandingPadManager sdlpm in pads) {
				sdlpm.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY;	
			}
		}
	}

	/// <summary>
	/// Unlike the single-choice modes above, each Thor handler toggles its own independent flag.
	/// Any mix of beam, sniper, left, center and right cannon can be enabled at once.
	/// </summary>
	public void OnThorBeamCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.beamEnabled = c;
		}
	}

	public void OnThorSniperCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.sniperEnabled = c;
		}
	}

	public void OnThorLeftCannonCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.leftCannonEnabled = c;
		}
	}

	public void OnThorCenterCannonCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.centerCannonEnabled = c;
		}
	}

	public void OnThorRightCannonCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.rightCannonEnabled = c;
		}
	}

	public void OnThorTransparentCheckbox (bool c)
	{
		int idle, total;
		List<ThorManager> thors = GameSpace.instance.commandCenter.
			GetSelectedUnitsOfType<ThorManager> (out idle, out total);
		foreach (ThorManager tm in thors) {
			tm.transparent = c;
		}
	}
}
