/*
 * One cannon mounted on a ThorManager parent, which it registers with in Start and which drives
 * its GameUpdate. Setting fire asks for one shot, taken only when the parent is armed, built,
 * enabled, has this cannon on and can pay the ammo. The shot goes to the in-range cell with the
 * most creeper, as a pooled BerthaShell placed at the mount point turned with the parent.
 */
using System;
using System.Xml;
using UnityEngine;

public class ThorBigGunManager : MonoBehaviour, IManager
{
	public int cannon;
	public float mountPosX;
	public float mountPosY;

	[NonSerialized]
	public bool fire;

	private const float FIRE_COST = 50f;
	private const int DAMAGE_AMT = -100000000;
	private const int DAMAGE_DIGITALIS_AMT = -700000;
	private const int DAMAGE_RUNNER_AMT = 9;
	private const int DAMAGE_COUNT = 9999;
	private const int DAMAGE_MAXDIST = 10;

	/// <summary>
	/// Range grows two cells per range tech, e.g. 3 techs give 56.
	/// </summary>
	private static int BASE_RANGE { get { return 50 + UnitSettings.techFireRangeCount * 2; } }

	private ThorManager um;

	private void Start()
	{
		um = transform.parent.gameObject.GetComponent<ThorManager>();
		um.managers.Add(this);
	}

	public void Reset()
	{
	}

	private bool CannonEnabled()
	{
		// 0 is the left cannon, 1 the center one, and any other value the right one.
		return cannon == 0 ? um.leftCannonEnabled : cannon == 1 ? um.centerCannonEnabled : um.rightCannonEnabled;
	}

	public void GameUpdate()
	{
		if (!fire)
		{
			return;
		}
		// The request is used up even when the shot cannot be taken, so one fire gives at most one
		// shot.
		fire = false;
		if (um.isBuilding || !um.enabled || !um.armed || !CannonEnabled() || um.ammo < FIRE_COST)
		{
			return;
		}
		int tx;
		int ty;
		if (!FindTarget(out tx, out ty))
		{
			return;
		}
		BerthaShellManager shell = (BerthaShellManager)AmmoManager.GetAmmo("BerthaShell");
		if (shell == null)
		{
			return;
		}
		// Ammo is paid only once both a target and a shell are in hand.
		um.ammo -= FIRE_COST;
		// The mount offset is turned by the parent's rotation, with its Y flipped and its length
		// scaled by 8. E.g. mount (1, 0) at rotation 90 puts the shell 8 units along +Y from the
		// parent.
		float angle = um.rotation * Mathf.Deg2Rad + Mathf.Atan2(-mountPosY, mountPosX);
		float dist = Mathf.Sqrt(mountPosX * mountPosX + mountPosY * mountPosY) * 8f;
		shell.bertha = null;
		shell.coords = um.coords + new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist, 0.01f);
		shell.targetX = GameSpace.instance.GetWorldX(tx);
		shell.targetY = GameSpace.instance.GetWorldY(ty);
		float xd = shell.targetX - shell.coordX;
		float yd = shell.targetY - shell.coordY;
		// This is measured from the start point just set, so the shell holds its full flight
		// length.
		shell.startingDistance = Mathf.Sqrt(xd * xd + yd * yd);
		shell.DAMAGE_AMT = DAMAGE_AMT;
		shell.DAMAGE_DIGITALIS_AMT = DAMAGE_DIGITALIS_AMT;
		shell.DAMAGE_DIGITALIS_DIST = DAMAGE_MAXDIST;
		shell.DAMAGE_COUNT = DAMAGE_COUNT;
		shell.DAMAGE_MAXDIST = DAMAGE_MAXDIST;
		shell.DAMAGE_RUNNER_AMT = DAMAGE_RUNNER_AMT;
		AudioController.Play("berthaFire");
	}

	// The cell in range with the most creeper.
	private bool FindTarget(out int tx, out int ty)
	{
		tx = -1;
		ty = -1;
		int gsx = um.gameSpaceX;
		int gsy = um.gameSpaceY;
		int r = BASE_RANGE;
		int best = 0;
		for (int y = gsy - r; y <= gsy + r; y++)
		{
			for (int x = gsx - r; x <= gsx + r; x++)
			{
				if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
				{
					continue;
				}
				// Cells in the square but outside the circle of radius r are skipped.
				if ((x - gsx) * (x - gsx) + (y - gsy) * (y - gsy) > r * r)
				{
					continue;
				}
				int c = GameSpace.instance.creeperSimulation.GetCreeper(x, y, false);
				// best starts at 0, so only cells with positive creeper can be chosen. On a tie,
				// the first cell in scan order (lowest y, then lowest x) stays.
				if (c > best)
				{
					best = c;
					tx = x;
					ty = y;
				}
			}
		}
		return tx != -1;
	}

	public XmlNode WriteXML(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ThorBigGunManager");
	}

	public void ReadXML(XmlNode node)
	{
	}
}
