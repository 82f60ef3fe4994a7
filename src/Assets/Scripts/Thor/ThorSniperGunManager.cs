/*
 * A gun mounted on a parent unit that, on each game tick, picks the nearest runner or CRPL tower
 * within range, deals fixed damage and draws a fading shot line. Start finds the parent
 * UnitManager, registers this component in its managers list and turns the mount offset into an
 * angle and a distance. GameUpdate rotates that offset by the unit's rotation to find the muzzle
 * cell, keeps the current target while it stays valid and otherwise calls FindRunner. Fire spends
 * the parent's ammo, and coolDown counts ticks between shots. WriteXML and ReadXML save the
 * counters and the target's UID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ThorSniperGunManager : MonoBehaviour, IManager
{
	float targetX, targetY;
	int updateCount;
	int coolDown;
	UnitManager currentRunnerTarget;
	UnitManager um;
	float DAMAGE_RUNNER_AMT = 20;
	SniperLineManager sniperLineManager;
	float sniperLineAlpha;
	float sniperLineAlpha2;
	public float mountPosX, mountPosY;
	float mountAngle;
	float mountDist;

	/// <summary>
	/// Range in game-space cells grows by 2 per fire-range tech count; with a count of 3 it is 30 +
	/// 6 = 36.
	/// </summary>
	public static int BASE_RANGE
	{
		get
		{
			return 30 + UnitSettings.techFireRangeCount * 2;
		}
	}

	int RANGE
	{
		get
		{
			return BASE_RANGE;
		}
	}

	float FIRE_COST
	{
		get
		{
			return 5;
		}
	}

	/// <summary>
	/// Ticks between shots drop by one per fire-rate tech count, e.g. 10 - 4 = 6 ticks, and
	/// GameUpdate decrements coolDown once per tick.
	/// </summary>
	int COOL_DOWN
	{
		get
		{
			return 10 - UnitSettings.techFireRateCount;
		}
	}
	void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{
		sniperLineManager = ((GameObject)GameObject.Instantiate(Resources.Load("SniperLine"), Vector3.zero, Quaternion.identity)).GetComponent<SniperLineManager>();
		sniperLineManager.renderer.enabled = false;
		um = transform.parent.gameObject.GetComponent<UnitManager>();
		um.managers.Add(this);
		// Y is negated before Atan2, so mountPosY is taken with the opposite sign to the world y
		// axis; an offset of (3, 4) gives a distance of 5 * 8 = 40.
		mountAngle = Mathf.Atan2(-mountPosY, mountPosX);
		mountDist = Mathf.Sqrt(mountPosX * mountPosX + mountPosY * mountPosY) * 8;
	}

	/// <summary>
	/// After this, sniperLineManager is null, while Fire and the fade step in GameUpdate
	/// dereference it.
	/// </summary>
	public void Reset()
	{
		if (sniperLineManager != null)
		{
			GameObject.Destroy(sniperLineManager.gameObject);
			sniperLineManager = null;
		}
	}

	public void GameUpdate()
	{
		updateCount++;

		// do not do anything if unit is under construction
		if (um.isBuilding) return;
		// The end alpha drops by 0.02 per tick (50 ticks to vanish) and the start alpha by about
		// 0.0667 (15 ticks), so the line fades from the muzzle end first; the renderer is hidden
		// once the end alpha reaches zero.
		if (sniperLineAlpha > 0)
		{
			sniperLineAlpha -= 0.02f;
			sniperLineAlpha2 -= 0.04f * 1.6666666f;
			if (sniperLineAlpha <= 0)
			{
				sniperLineAlpha = 0;
				sniperLineManager.renderer.enabled = false;
			}
			if (sniperLineAlpha2 <= 0)
			{
				sniperLineAlpha2 = 0;
			}
			sniperLineManager.startColor = new Color(1, 1, 1, sniperLineAlpha2);
			sniperLineManager.endColor = new Color(1, 1, 1, sniperLineAlpha);
			sniperLineManager.RefreshColors();
		}
		// The cast to ThorManager requires the parent unit to be one.
		if (coolDown <= 0 && um.enabled && um.armed && ((ThorManager)um).sniperEnabled)
		{
			// Rotate the mount offset by the unit's rotation, converted from degrees to radians,
			// to get the muzzle position, then map it to game-space cells for the range checks.
			float angle = um.rotation * Mathf.PI / 180 + mountAngle;
			float fx = um.coordX + Mathf.Cos(angle) * mountDist;
			float fy = um.coordY + Mathf.Sin(angle) * mountDist;
			int gsx = GameSpace.instance.GetGameSpaceX(fx);
			int gsy = GameSpace.instance.GetGameSpaceY(fy);
			// Retarget when the target is gone, is a tower no longer flagged as a sniper target,
			// ammo is below one shot, or the target has left range of the muzzle cell; while ammo
			// stays short this search runs on every ready tick.
			if (currentRunnerTarget == null || currentRunnerTarget.destroyed || ((currentRunnerTarget is CRPLTowerManager) && !(currentRunnerTarget as CRPLTowerManager).sniperTarget) ||
				um.ammo < FIRE_COST || !InRange(gsx, gsy, currentRunnerTarget.gameSpaceX, currentRunnerTarget.gameSpaceY, RANGE))
			{
				FindRunner(gsx, gsy, out currentRunnerTarget);
			}
			if (currentRunnerTarget != null)
			{
				targetX = currentRunnerTarget.coordX + currentRunnerTarget.targetCoordOffsetX;
				targetY = currentRunnerTarget.coordY + currentRunnerTarget.targetCoordOffsetY;
				// The 0.000001 tolerance lets a float ammo value that is a hair under FIRE_COST
				// still fire.
				if (coolDown <= 0 && um.ammo >= FIRE_COST - 0.000001)
				{
					if (um.enabled && um.armed)
					{
						Fire(currentRunnerTarget, targetX, targetY);
					}
					coolDown = COOL_DOWN;
				}
			}
		}

		if (coolDown > 0) coolDown--;
	}

	void Fire(UnitManager target, float targetX, float targetY)
	{
		// Remainders below 0.00001 are clamped to zero so float drift leaves no tiny or negative
		// ammo.
		um.ammo -= FIRE_COST;
		if (um.ammo <= 0.00001) um.ammo = 0;
		if (target != null && !target.destroyed)
		{
			target.Damage(DAMAGE_RUNNER_AMT);
		}

		float angle = um.rotation * Mathf.PI / 180 + mountAngle;
		// The visible line starts at the muzzle computed from the unit transform's local position;
		// both ends sit at z = -22.
		float startX = um.transform.localPosition.x + Mathf.Cos(angle) * mountDist;
		float startY = um.transform.localPosition.y + Mathf.Sin(angle) * mountDist;
		sniperLineAlpha = 1;
		sniperLineAlpha2 = 1;
		sniperLineManager.startColor = new Color(1, 1, 1, sniperLineAlpha);
		sniperLineManager.endColor = new Color(1, 1, 1, sniperLineAlpha);
		sniperLineManager.SetPositions(new Vector3(startX, startY, -22), new Vector3(targetX, targetY, -22), 2);
		sniperLineManager.renderer.enabled = true;

		// Turn this gun's transform to face the target, converting the Atan2 result from radians
		// to degrees about z.
		float diffy = targetY - transform.position.y;
		float diffx = targetX - transform.position.x;
		float rot = Mathf.Atan2(diffy, diffx);
		transform.eulerAngles = new Vector3(0, 0, rot * 180 / 3.1415926f);

		AudioController.Play("sniperFire");
		if (GameSpace.instance.showExplosions)
		{
			EffectManager.GetEffect("ShotExplosion", new Vector3(targetX, targetY, -0.01f), new Vector3(0.5f, 0.5f, 1), 0.1f);
		}
	}

	/// <summary>
	/// Euclidean distance in cells, with the bound inclusive: an offset of (18, 24) gives 30, which
	/// is in range when range is 30.
	/// </summary>
	bool InRange(int gameSpaceX, int gameSpaceY, int targetGameSpaceX, int targetGameSpaceY, int range)
	{
		int diffx = targetGameSpaceX - gameSpaceX;
		int diffy = targetGameSpaceY - gameSpaceY;
		float dist = Mathf.Sqrt(diffx * diffx + diffy * diffy);
		if (dist <= range)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans every cell in the square around the muzzle, keeps those inside the circle (squared
	/// distance &lt;= range²), and picks the closest cell that holds a unit. The tower map is used
	/// only where a cell has no runner, so a closer tower cell still beats a farther runner cell.
	/// On equal distance the first cell scanned wins (lower x, then lower y). Cells off the map are
	/// skipped, and runner stays null if nothing is found.
	/// </summary>
	void FindRunner(int gameSpaceX, int gameSpaceY, out UnitManager runner)
	{
		HashSet<UnitManager>[] towerMap = GameSpace.instance.crplTowerMap;
		bool crplTowersExist = GameSpace.instance.crplTowers.Count > 0;
		HashSet<UnitManager>[] runnerMap = GameSpace.instance.runnerMap;
		bool runnersExist = GameSpace.instance.runners.Count > 0;

		if (!runnersExist && !crplTowersExist)
		{
			runner = null;
			return;
		}

		int gameSpaceRange = RANGE;
		int sx, sy, dist;
		float minDist = float.MaxValue;
		int range2 = gameSpaceRange * gameSpaceRange;
		int width = GameSpace.GAMESPACE_WIDTH;
		int height = GameSpace.GAMESPACE_HEIGHT;
		runner = null;
		for (sx = gameSpaceX - gameSpaceRange; sx <= gameSpaceX + gameSpaceRange; sx++)
		{
			if (sx < 0 || sx >= width) continue;
			for (sy = gameSpaceY - gameSpaceRange; sy <= gameSpaceY + gameSpaceRange; sy++)
			{
				if (sy < 0 || sy >= height) continue;
				dist = (sx - gameSpaceX) * (sx - gameSpaceX) + (sy - gameSpaceY) * (sy - gameSpaceY);
				if (dist <= range2)
				{
					// Cell sets are stored row by row: index = x + y * width.
					HashSet<UnitManager> unitSet = runnerMap[sx + sy * width];
					// if no runners present here, use tower map instead
					if (crplTowersExist && unitSet.Count == 0)
					{
						unitSet = towerMap[sx + sy * width];
					}
					if (unitSet.Count > 0)
					{
						if (dist < minDist)
						{
							minDist = dist;
							// Takes whichever element the HashSet enumerates first; which one that
							// is is not defined.
							foreach (UnitManager unit in unitSet)
							{
								runner = unit;
								break;
							}
						}
					}
				}
			}
		}
	}

	#region IO

	/// <summary>
	/// The target is saved by unit UID and left out when there is none; ReadXML turns the UID back
	/// into a unit through XMLHelper.GetUnitByUID.
	/// </summary>
	public virtual XmlNode WriteXML(XmlNode doc)
	{
		XmlElement node = XMLHelper.WriteNode(doc, "ThorSniperGunManager");
		XMLHelper.WriteNode(node, "uc", updateCount);
		XMLHelper.WriteNode(node, "cd", coolDown);
		if (currentRunnerTarget != null)
		{
			XMLHelper.WriteNode(node, "crt", currentRunnerTarget.unitUID);
		}
		return node;
	}

	public virtual void ReadXML(XmlNode node)
	{
		updateCount = XMLHelper.ReadIntNode(node, "uc");
		coolDown = XMLHelper.ReadIntNode(node, "cd");
		if (XMLHelper.NodeExists(node, "crt"))
		{
			currentRunnerTarget = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "crt"));
		}
		else
		{
			currentRunnerTarget = null;
		}
	}

	#endregion
}
