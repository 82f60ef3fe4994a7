/*
 * Drives a Bertha's gun barrel on each game tick: it turns the barrel toward the chosen cell,
 * plays recoil after a shot and fires shells when aim, cooldown, ammo, range and a creeper or
 * digitalis target all agree. BerthaManager owns the target and passes it in through SetTarget,
 * which also keeps a damage map at the aim points in step with it. GetFireTarget is shared by
 * firing and the damage map, so both use the same one or three aim points. Cooldown, fire cost and
 * turn speed are read from properties that change while the parent unit is over a power zone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class BerthaBarrelManager : MonoBehaviour, IManager
{
	public const int MIN_DIST = 6;

	private int DAMAGE_AMT = -100000000;
	private int DAMAGE_DIGITALIS_AMT = -700000;
	private int DAMAGE_RUNNER_AMT = 9;
	private int DAMAGE_COUNT = 9999;
	private int DAMAGE_MAXDIST = 10;

	// Power Zone modifiers
	private float PZ_FIRE_COST_MOD = 0.5f;  // Bertha fires at half the ammo cost when in a power zone
	private float PZ_COOL_DOWN_MOD = 0.5f;  // Bertha fires at twice the rate when in a power zone
	private float PZ_ROT_SPEED_MOD = 2;		// Bertha rotates to target twice as fast when in a gpower zone

	/// <summary>
	/// Degrees per tick at most; 0.2 normally and 0.4 in a power zone.
	/// </summary>
	private float ROT_SPEED { get { return um.OverPowerZone() ? 0.2f * PZ_ROT_SPEED_MOD : 0.2f; } }

	public float FIRE_COST { get { return um.OverPowerZone() ? 150 * PZ_FIRE_COST_MOD : 150; } }
	/// <summary>
	/// Example: with techFireRateCount 2 this is 300 - 30 = 270 ticks, or 135 in a power zone.
	/// </summary>
	private int COOL_DOWN { get { return um.OverPowerZone() ? (int)((300 - 15 * UnitSettings.techFireRateCount) * PZ_COOL_DOWN_MOD) : 300 - 15 * UnitSettings.techFireRateCount; } }

	private float targetX = 0;
	private float targetY = 0;
	private int updateCount = 0;
	private int coolDown = 0;
	private Transform barrelTransform2;
	private Transform barrelTransform3;
	private Transform barrelShadowTransform;
	private float angularVelocity = 0;
	private BerthaManager um;
	[NonSerialized]
	public int gameSpaceTargetX = -1;
	[NonSerialized]
	public int gameSpaceTargetY = -1;
	[NonSerialized]
	public bool unitEnabled = true;

	/// <summary>
	/// Grid indices (x + y * GAMESPACE_WIDTH) where the damage map was applied, kept so it can be
	/// taken back at the same cells even if the aim points have since changed.
	/// </summary>
	private List<int> damageMapCoords = new List<int>();

	// Use this for initialization
	void Awake()
	{
		this.barrelTransform2 = this.transform.parent.Find("BerthaBarrel2");
		this.barrelTransform3 = this.transform.parent.Find("BerthaBarrel3");
		this.barrelShadowTransform = this.transform.parent.Find("BerthaBarrelShadow");
		this.um = this.transform.parent.gameObject.GetComponent<BerthaManager>();
		this.um.managers.Add(this);
	}

	// Use this for initialization
	void Start()
	{

	}

	public void Reset()
	{
	}

	public void GameUpdate()
	{
		// Counts every tick, including while building, and is saved with the barrel.
		updateCount++;
		if(um.isBuilding) return;

		bool ready = false;
		// A nonzero offset means the barrel is still recoiling from a shot, so it slides back and
		// cannot rotate or fire this tick.
		if (this.barrelTransform2.localPosition.x != 0)
		{
			float cosA = Mathf.Cos(transform.eulerAngles.z * Mathf.PI / 180);
			float sinA = Mathf.Sin(transform.eulerAngles.z * Mathf.PI / 180);
			float distSqrd = (barrelTransform2.localPosition.x * barrelTransform2.localPosition.x + barrelTransform2.localPosition.y * barrelTransform2.localPosition.y);
			float dist = Mathf.Sqrt(distSqrd);
			// The barrel returns 0.05 units per tick; the 16 unit kick set in Fire takes about 320
			// ticks to settle.
			if (dist > 0) dist -= 0.05f;
			PackedSprite outerMissleSprite = barrelTransform2.GetComponent<PackedSprite>();
			if (dist <= 0.05)
			{
				barrelTransform2.localPosition = new Vector3(0, 0, barrelTransform2.localPosition.z);
				outerMissleSprite.spriteMesh.UpdateColorsCW3(new Color(1, 1, 1));
			}
			else
			{
				barrelTransform2.localPosition = new Vector3(-dist * cosA, -dist * sinA, barrelTransform2.localPosition.z);
				// The red tint fades as the barrel nears rest: the green and blue channels are 1 -
				// distSqrd / 16, so they reach 1 only when the offset is gone.
				outerMissleSprite.spriteMesh.UpdateColorsCW3(new Color(1, 1 - distSqrd / 16f, 1 - distSqrd / 16f));
			}
		}
		else
		{
			ready = this.Rotate(false);
		}

		// The small epsilon lets ammo that is a rounding error below the cost still fire.
		if (um.enabled && um.armed && ready && this.unitEnabled && coolDown <= 0 && um.ammo >= FIRE_COST - .000001 && gameSpaceTargetX >= 0 && gameSpaceTargetY >= 0 &&
			gameSpaceTargetX < GameSpace.GAMESPACE_WIDTH && gameSpaceTargetY < GameSpace.GAMESPACE_HEIGHT)
		{
			int xd = um.gameSpaceX - gameSpaceTargetX;
			if (xd < 0) xd = -xd;
			int yd = um.gameSpaceY - gameSpaceTargetY;
			if (yd < 0) yd = -yd;
			// Range holds when either axis differs by 6 or more cells, so a target 6 cells away on
			// x alone is in range.
			if (xd >= MIN_DIST || yd >= MIN_DIST)
			{
				if (GameSpace.instance.creeperSimulation.data[gameSpaceTargetX + gameSpaceTargetY * GameSpace.GAMESPACE_WIDTH] > 0 ||
					GameSpace.instance.digitalis.digitalisData[gameSpaceTargetX + gameSpaceTargetY * GameSpace.GAMESPACE_WIDTH] > 0)
				{
					float tx0, ty0, tx1, ty1, tx2, ty2;
					this.GetFireTarget(out tx0, out ty0, out tx1, out ty1, out tx2, out ty2);

					// Only the first shell charges ammo; the deep-target shells cost nothing.
					Fire(tx0, ty0, FIRE_COST, true);
					if (tx1 >= 0)
						Fire(tx1, ty1, 0, false);
					if (tx2 >= 0)
						Fire(tx2, ty2, 0, false);
					// Cooldown is set even if no shell was available in Fire, and the decrement
					// below runs on this same tick.
					coolDown = COOL_DOWN;
				}
			}
		}

		if (coolDown > 0) coolDown--;
	}

	/// <summary>
	/// Outside a power zone it returns the aim point with -1 in the other outputs; inside, it
	/// returns three points 50 world units around the target, the first one past it along the line
	/// from the unit and the others turned 120 degrees either way. The clamps keep every point at 0
	/// or above, so callers tell the two modes apart by testing tx1 and tx2 for &gt;= 0.
	/// </summary>
	private void GetFireTarget(out float tx0, out float ty0, out float tx1, out float ty1, out float tx2, out float ty2)
	{
		if (!um.OverPowerZone())
		{
			tx0 = this.targetX;
			ty0 = this.targetY;
			tx1 = -1;
			ty1 = -1;
			tx2 = -1;
			ty2 = -1;
		}
		else
		{
			// DEEP TARGET MODE
			float tangent = Mathf.Atan2(targetY - um.coordY, targetX - um.coordX);
			float dist = 50;
			tx0 = targetX + Mathf.Cos(tangent) * dist;
			ty0 = targetY + Mathf.Sin(tangent) * dist;
			tx1 = targetX + Mathf.Cos(tangent + Mathf.PI * 2 / 3) * dist;
			ty1 = targetY + Mathf.Sin(tangent + Mathf.PI * 2 / 3) * dist;
			tx2 = targetX + Mathf.Cos(tangent - Mathf.PI * 2 / 3) * dist;
			ty2 = targetY + Mathf.Sin(tangent - Mathf.PI * 2 / 3) * dist;

			if (tx0 < 0)
				tx0 = 0;
			else if (tx0 >= GameSpace.GAMESPACE_WIDTH * 8)
				tx0 = (GameSpace.GAMESPACE_WIDTH - 1) * 8;
			if (ty0 < 0)
				ty0 = 0;
			else if (ty0 >= GameSpace.GAMESPACE_HEIGHT * 8)
				ty0 = (GameSpace.GAMESPACE_HEIGHT - 1) * 8;

			if (tx1 < 0)
				tx1 = 0;
			else if (tx1 >= GameSpace.GAMESPACE_WIDTH * 8)
				tx1 = (GameSpace.GAMESPACE_WIDTH - 1) * 8;
			if (ty1 < 0)
				ty1 = 0;
			else if (ty1 >= GameSpace.GAMESPACE_HEIGHT * 8)
				ty1 = (GameSpace.GAMESPACE_HEIGHT - 1) * 8;

			if (tx2 < 0)
				tx2 = 0;
			else if (tx2 >= GameSpace.GAMESPACE_WIDTH * 8)
				tx2 = (GameSpace.GAMESPACE_WIDTH - 1) * 8;
			if (ty2 < 0)
				ty2 = 0;
			else if (ty2 >= GameSpace.GAMESPACE_HEIGHT * 8)
				ty2 = (GameSpace.GAMESPACE_HEIGHT - 1) * 8;
		}
	}

	/// <summary>
	/// Passing -1 for x clears the target and its damage map. Otherwise the world position is
	/// worked out from the cell, and the damage map is applied only when the cell is in range by
	/// the same MIN_DIST rule used for firing.
	/// </summary>
	public void SetTarget(int gsx, int gsy)
	{
		this.gameSpaceTargetX = gsx;
		this.gameSpaceTargetY = gsy;
		if (this.gameSpaceTargetX == -1)
		{
			this.targetX = -1;
			this.targetY = -1;
			this.SetDamageMap(false);
		}
		else
		{
			this.targetX = GameSpace.instance.GetWorldX(gsx);
			this.targetY = GameSpace.instance.GetWorldY(gsy);
			// um is assigned in Awake; without it the range cannot be checked, so no damage map is
			// kept.
			if (um != null)
			{
				int xd = um.gameSpaceX - gameSpaceTargetX;
				if (xd < 0) xd = -xd;
				int yd = um.gameSpaceY - gameSpaceTargetY;
				if (yd < 0) yd = -yd;
				if (xd >= MIN_DIST || yd >= MIN_DIST)
				{
					SetDamageMap(true);
				}
				else
					SetDamageMap(false);
			}
			else
				SetDamageMap(false);
		}
	}

	/// <summary>
	/// Applying first removes any existing map, so repeated calls never stack. Removal passes the
	/// negated DAMAGE_AMT at each recorded cell, undoing the earlier application.
	/// </summary>
	public void SetDamageMap(bool apply)
	{
		if (apply)
		{
			// Remove current damage map
			if (damageMapCoords.Count > 0)
				SetDamageMap(false);

			float tx0, ty0, tx1, ty1, tx2, ty2;
			this.GetFireTarget(out tx0, out ty0, out tx1, out ty1, out tx2, out ty2);

			int gsx = GameSpace.instance.GetGameSpaceX(tx0);
			int gsy = GameSpace.instance.GetGameSpaceY(ty0);
			GameSpace.instance.creeperSimulation.ApplyDamageMap(gsx, gsy, DAMAGE_MAXDIST, DAMAGE_AMT, true);
			damageMapCoords.Add(gsx + gsy * GameSpace.GAMESPACE_WIDTH);
			if (tx1 >= 0)
			{
				gsx = GameSpace.instance.GetGameSpaceX(tx1);
				gsy = GameSpace.instance.GetGameSpaceY(ty1);
				GameSpace.instance.creeperSimulation.ApplyDamageMap(gsx, gsy, DAMAGE_MAXDIST, DAMAGE_AMT, true);
				damageMapCoords.Add(gsx + gsy * GameSpace.GAMESPACE_WIDTH);
			}
			if (tx2 >= 0)
			{
				gsx = GameSpace.instance.GetGameSpaceX(tx2);
				gsy = GameSpace.instance.GetGameSpaceY(ty2);
				GameSpace.instance.creeperSimulation.ApplyDamageMap(gsx, gsy, DAMAGE_MAXDIST, DAMAGE_AMT, true);
				damageMapCoords.Add(gsx + gsy * GameSpace.GAMESPACE_WIDTH);
			}
		}
		else
		{
			// Remove current damage map
			foreach (int coord in damageMapCoords)
			{
				int gsx = coord % GameSpace.GAMESPACE_WIDTH;
				int gsy = coord / GameSpace.GAMESPACE_WIDTH;
				GameSpace.instance.creeperSimulation.ApplyDamageMap(gsx, gsy, DAMAGE_MAXDIST, -DAMAGE_AMT, true);
			}
			damageMapCoords.Clear();
		}
	}

	/// <summary>
	/// Adds or takes ROT_SPEED / 5 from the angular velocity each tick, capped at ROT_SPEED, and
	/// snaps to the target angle once what is left is no more than one tick's turn. Example at
	/// normal speed: 0.04, 0.08, ... up to 0.2 degrees per tick. The velocity is kept after
	/// snapping. It returns true only when facing the target, and false with no target.
	/// </summary>
	private bool Rotate(bool baseState)
	{
		if (this.gameSpaceTargetX == -1)
			return false;

		float targetAngle;
		if (baseState)
			targetAngle = -90;
		else
		{
			float dx = targetX - um.coordX;
			float dy = targetY - um.coordY;
			targetAngle = Mathf.Atan2(dy, dx) * 180 / Mathf.PI;
		}
		float diff = Util.AngleSpan(transform.eulerAngles.z, targetAngle);
		float ad = diff < 0 ? -diff : diff;
		if (ad <= Mathf.Abs(angularVelocity))
		{
			transform.eulerAngles = new Vector3(0, 0, targetAngle);
			this.barrelTransform2.eulerAngles = transform.eulerAngles;
			this.barrelTransform3.eulerAngles = transform.eulerAngles;
			this.barrelShadowTransform.eulerAngles = transform.eulerAngles;
			return true;// Facing target
		}
		else
		{
			if (diff < 0)
			{
				// Facing left, turn right
				angularVelocity -= ROT_SPEED / 5;
				if (angularVelocity < -this.ROT_SPEED)
					angularVelocity = -this.ROT_SPEED;
			}
			else
			{
				// Facing right, turn left
				angularVelocity += ROT_SPEED / 5;
				if (angularVelocity > this.ROT_SPEED)
					angularVelocity = this.ROT_SPEED;
			}
			transform.Rotate(0, 0, angularVelocity);
			this.barrelTransform2.eulerAngles = transform.eulerAngles;
			this.barrelTransform3.eulerAngles = transform.eulerAngles;
			this.barrelShadowTransform.eulerAngles = transform.eulerAngles;
			return false;// Still rotating
		}
	}
	
	/// <summary>
	/// Takes a shell from the ammo pool; if none is returned, nothing is spent and no effects play.
	/// Only the charged shell is given a reference to the unit.
	/// </summary>
	private void Fire(float targetX, float targetY, float fireCost, bool recordBertha)
	{
		BerthaShellManager bsm = (BerthaShellManager)AmmoManager.GetAmmo("BerthaShell");
		if (bsm != null)
		{
			if (recordBertha)
				bsm.bertha = um;
			else
				bsm.bertha = null;
			um.ammo -= fireCost;
			// Ammo at or below 0.00001 is floored to 0.
			if (um.ammo <= 0.00001)
				um.ammo = 0;
			bsm.coords = um.coords + new Vector3(0, 0, 0.01f);
			bsm.targetX = targetX;
			bsm.targetY = targetY;
			float xd = targetX - um.coordX;
			float yd = targetY - um.coordY;
			float xyDist = Mathf.Sqrt(xd * xd + yd * yd);
			bsm.startingDistance = xyDist;
			bsm.DAMAGE_AMT = this.DAMAGE_AMT;
			bsm.DAMAGE_DIGITALIS_AMT = this.DAMAGE_DIGITALIS_AMT;
			bsm.DAMAGE_DIGITALIS_DIST = DAMAGE_MAXDIST;
			bsm.DAMAGE_COUNT = this.DAMAGE_COUNT;
			bsm.DAMAGE_MAXDIST = this.DAMAGE_MAXDIST;
			bsm.DAMAGE_RUNNER_AMT = this.DAMAGE_RUNNER_AMT;

			float cosA = Mathf.Cos(transform.eulerAngles.z * Mathf.PI / 180) * 16;
			float sinA = Mathf.Sin(transform.eulerAngles.z * Mathf.PI / 180) * 16;
			// Pushes the barrel 16 units back against the firing direction, which starts the
			// recoil handled in GameUpdate.
			this.barrelTransform2.localPosition = new Vector3(-cosA, -sinA, this.barrelTransform2.localPosition.z);

			um.BarrelFired();

			// The smoke ring sits 32 units ahead of the unit along the barrel direction.
			EffectManager.GetEffect("SmokeRingEffect", um.transform.localPosition + new Vector3(2 * cosA, 2 * sinA, -0.02f), new Vector3(2.0f, 2.0f,1), .01f);
			AudioController.Play("berthaFire");
		}
	}

	public virtual XmlNode WriteXML(XmlNode doc)
	{
		XmlElement node = XMLHelper.WriteNode(doc, "BerthaBarrelManager");
		XMLHelper.WriteNode(node, "gSTX", gameSpaceTargetX);
		XMLHelper.WriteNode(node, "gSTY", gameSpaceTargetY);
		XMLHelper.WriteNode(node, "uc", updateCount);
		XMLHelper.WriteNode(node, "cd", coolDown);
		XMLHelper.WriteNode(node, "p", transform.localPosition);
		// targetX and targetY are not saved; ReadXML rebuilds them from the cell through
		// SetTarget.
		XMLHelper.WriteNode(node, "r", transform.eulerAngles);
		return node;
	}
	public virtual void ReadXML(XmlNode node)
	{
		gameSpaceTargetX = XMLHelper.ReadIntNode(node, "gSTX");
		gameSpaceTargetY = XMLHelper.ReadIntNode(node, "gSTY");
		updateCount = XMLHelper.ReadIntNode(node, "uc");
		coolDown = XMLHelper.ReadIntNode(node, "cd");
		transform.localPosition = XMLHelper.ReadVector3Node(node, "p");
		transform.eulerAngles = XMLHelper.ReadVector3Node(node, "r");
		// The other barrel parts and the shadow must follow the barrel's angle, as Rotate does
		// every tick.
		this.barrelTransform2.eulerAngles = transform.eulerAngles;
		this.barrelTransform3.eulerAngles = transform.eulerAngles;
		this.barrelShadowTransform.eulerAngles = transform.eulerAngles;
		// Also rebuilds the damage map for the loaded target.
		this.SetTarget(gameSpaceTargetX, gameSpaceTargetY);
	}

}
