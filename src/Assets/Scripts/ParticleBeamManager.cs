/*
 * A particle beam turret. On each GameUpdate it fires only when built, enabled, armed, unstunned,
 * landed and holding at least FIRE_COST ammo. While firing it locks on the nearest beam target,
 * spends ammo, damages the target and shows a beam line and a looping sound. Otherwise it hides
 * the line and stops the sound.
 */
using System;
using System.Xml;
using UnityEngine;

public class ParticleBeamManager : MoveManager
{
	/// <summary>
	/// Three fire-range techs give 20 + 6 = 26. RANGE doubles this over a power zone.
	/// </summary>
	public static int BASE_RANGE { get { return 20 + UnitSettings.techFireRangeCount * 2; } }
	private int RANGE { get { return OverPowerZone() ? BASE_RANGE * 2 : BASE_RANGE; } }

	private const float FIRE_COST = 1f / 30f;
	/// <summary>
	/// With no fire-rate techs this is 2/70, about 0.029 per update; with two techs it is 2/60.
	/// </summary>
	private float DAMAGE_AMT { get { return 1.0f / (70 - 5 * UnitSettings.techFireRateCount) * 2f; } }

	private ParticleBeamLineManager beamLine;
	private AudioObject beamSound;

	private UnitManager target;

	public override void Awake()
	{
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_BEAM, 0);
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		beamLine = ((GameObject)Instantiate(Resources.Load("ParticleBeamLine"), Vector3.zero, Quaternion.identity)).GetComponent<ParticleBeamLineManager>();
		beamLine.enabled = false;
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		if (destroyed)
		{
			return;
		}
		// The target is cleared on every update, so the beam stops as soon as any firing condition
		// fails.
		target = null;
		if (!isBuilding && enabled && armed && stunnedCount == 0 && currentState == State.Landed && ammo >= FIRE_COST)
		{
			target = FindTarget();
		}
		if (target != null)
		{
			ammo -= FIRE_COST;
			// A tiny float remainder is snapped to zero.
			if (ammo < 0.00001f)
			{
				ammo = 0f;
			}
			if (beamLine != null)
			{
				beamLine.enabled = true;
				beamLine.SetPositions(transform.localPosition + new Vector3(0, 0, -0.01f), target.transform.localPosition + new Vector3(0, 0, -10), 3);
			}
			target.Damage(DAMAGE_AMT);
			if (beamSound == null)
			{
				// The sound starts once and loops until the beam stops.
				beamSound = AudioController.Play("particleBeamFire");
			}
		}
		else
		{
			if (beamLine != null)
			{
				beamLine.enabled = false;
			}
			if (beamSound != null)
			{
				beamSound.Stop();
				beamSound = null;
			}
		}
	}

	private UnitManager FindTarget()
	{
		// RANGE is scaled by 8 and squared, so distances are compared without a square root.
		float range = RANGE * 8f;
		float best = range * range;
		UnitManager found = null;
		foreach (UnitManager sm in GameSpace.instance.beamTargets)
		{
			if (sm == null || sm.destroyed)
			{
				continue;
			}
			// Spores carrying no creeper are ignored.
			if (sm is SporeManager && ((SporeManager)sm).CREEPER_PAYLOAD <= 0)
			{
				continue;
			}
			float dx = sm.transform.localPosition.x - coordX;
			float dy = sm.transform.localPosition.y - coordY;
			float d2 = dx * dx + dy * dy;
			// Because of <=, a target at equal distance replaces the earlier one.
			if (d2 <= best)
			{
				best = d2;
				found = sm;
			}
		}
		return found;
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// The line object and the sound are released before the base teardown.
		if (beamLine != null)
		{
			Destroy(beamLine.gameObject);
			beamLine = null;
		}
		if (beamSound != null)
		{
			beamSound.Stop();
			beamSound = null;
		}
		base.DestroyUnit(explosionEffect, scale, manual);
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ParticleBeam");
	}
}
