/*
 * Flies a drone between its landing pad and one or two target cells, advancing a state machine by
 * one step per GameUpdate. Fly sets the targets and mode: a second target of -1 means Single,
 * otherwise Dual. It then starts a take-off or retargets a unit already in the air. Move and
 * Rotate turn and advance the drone toward the shared targetX/targetY steering point, which every
 * state rewrites. Subclasses supply the weapon hooks that decide when to fire and when to head
 * home. The flight state, targets and landing-pad link are saved to and read back from XML.
 */
using UnityEngine;
using System;
using System.Xml;

public class FlyManager : UnitManager, IManager
{
    /// <summary>
    /// Grid cell of the first target; Single mode uses only this one.
    /// </summary>
    private int targetGameSpaceX, targetGameSpaceY;
    /// <summary>
    /// Grid cell of the second target, used only in Dual mode; -1 in the X field selects Single
    /// mode in Fly.
    /// </summary>
    private int targetGameSpaceX1, targetGameSpaceY1;
    /// <summary>
    /// World-space point that Move and Rotate steer toward; each state overwrites it with a target,
    /// align spot or pad position.
    /// </summary>
    private float targetX, targetY;
    /// <summary>
    /// Updates left during which Move skips turning and flies straight ahead.
    /// </summary>
    private int safetyStraightOverrideCounter;
    /// <summary>
    /// Sums ROT_SPEED for every update on which Rotate has not reached the heading. Passing 400
    /// forces a straight run; at 2.1 per update that takes 191 updates of continuous turning.
    /// </summary>
    [NonSerialized]
    public float safetyCounterTurn;

    public enum State
    {
        Landed,
        TakingOff,
        Attack,
        Align,
        Return,
        Landing,
        AbortLanding
    }

    public enum FlightMode
    {
        Single,
        Dual
    }

    [NonSerialized]
    public LandingPadManager landingPadManager;
    [NonSerialized]
    public State currentState;

    private GameObject indicationIndicator;
    private Color savedAmmoBarColor;
    private Color savedAmmoACBarColor;

	private bool _indicated;
	/// <summary>
	/// Going from false to true adds a SelectionIndicator child slightly in front of the drone
	/// (local z -0.1); going from true to false destroys it. Setting the same value again does
	/// nothing.
	/// </summary>
	public bool indicated
	{
		get
		{
			return _indicated;
		}
		set
		{
			if (!_indicated && value)
			{
				if (indicationIndicator != null)
				{
					Destroy(indicationIndicator);
				}
				indicationIndicator = (GameObject)Instantiate(Resources.Load("SelectionIndicator"));
				indicationIndicator.transform.parent = transform;
				indicationIndicator.transform.localPosition = new Vector3(0, 0, -0.1f);
			}
			else if (_indicated && !value)
			{
				if (indicationIndicator != null)
				{
					Destroy(indicationIndicator);
				}
				indicationIndicator = null;
			}
			_indicated = value;
		}
	}

    public FlightMode flightMode;
    /// <summary>
    /// Which end of the Dual line (0 or 1) the drone is currently lining up from.
    /// </summary>
    private int currentTarget;
    /// <summary>
    /// Which end (0 or 1) the current Attack leg is flying toward.
    /// </summary>
    private int attackTarget;
    [NonSerialized]
    public bool playTakeoffSound = true;
    private bool returnImmediately;

    /// <summary>
    /// Scale factors that subclasses may change: cruise altitude, and the align and approach
    /// distances in Dual mode.
    /// </summary>
    protected float maxAltitudeMultiple = 1;
    protected float takeoffSpeed = 1;
    protected float landSpeed = 1;
    protected float dualAlignmentMultiple = 1.5f;

    /// <summary>
    /// Length of the forced straight run in updates, once safetyCounterTurn passes 400.
    /// </summary>
    [NonSerialized]
    private int OVERRIDE_STRAIGHT_TIME = 72;
    [NonSerialized]
    protected float ATTACK_RADIUS = 100;
    [NonSerialized]
    protected float ROT_SPEED = 2.1f;
    [NonSerialized]
    public float MOVE_SPEED = 1.2f;

	/// <summary>
	/// Re-applies transparency each time the flag is set, whenever air units are drawn non-opaque.
	/// </summary>
	public override bool isBuilding
	{
		get
		{
			return base.isBuilding;
		}
		set
		{
			base.isBuilding = value;

			if (!GameSpace.instance.opaqueAirUnits)
			{
				MakeTransparent(true);
			}
		}
	}

    /// <summary>
    /// Fades the drone to alpha 0.15, hides its shadow and zeroes the ammo bar colors. The opaque
    /// branch sets the shadow and drone back to full alpha, sets the bars to ammoBarColor and
    /// white, and refreshes the transform.
    /// </summary>
    public void MakeTransparent(bool transparent)
    {
        if (transparent)
        {
            applyAlphaToShadow = false;
            SetColorRecursive(new Color(1, 1, 1, 0.15f));

            if (shadowTransform != null)
            {
				PackedSprite spr = shadowTransform.gameObject.GetComponent<PackedSprite>();
				if (spr != null)
					spr.SetColor(new Color(1, 1, 1, 0));
			}
            if (ammoBar != null)
            {
                savedAmmoBarColor = ammoBar.barColor;
                ammoBar.barColor = new Color(0, 0, 0, 0);
                ammoBar.RefreshColors();
            }
            if (ammoACBar != null)
            {
                savedAmmoACBarColor = ammoACBar.barColor;
                ammoACBar.barColor = new Color(0, 0, 0, 0);
                ammoACBar.RefreshColors();
            }
        }
        else
        {
            applyAlphaToShadow = true;
            SetColorRecursive(new Color(1, 1, 1, 1));

			PackedSprite spr = shadowTransform.gameObject.GetComponent<PackedSprite>();
			if (spr != null)
				spr.SetColor(new Color(1, 1, 1, 1));

            if (ammoBar != null)
            {
                ammoBar.barColor = ammoBarColor;
                ammoBar.RefreshColors();
            }
            if (ammoACBar != null)
            {
                ammoACBar.barColor = Color.white;
                ammoACBar.RefreshColors();
            }

            UpdateTransform(true);
        }
    }

    public override void Start()
    {
        base.Start();

		if (!GameSpace.instance.opaqueAirUnits)
		{
			MakeTransparent(true);
		}
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        switch (currentState)
        {
            case State.Landed:
                EnableWeapons(false);

                // With auto-launch, the pad relaunches once its stock plus the drone's ammo
                // reaches the pad's maximum. Bomber pads count AC ammo, and other pads count
                // regular ammo; e.g. pad ammo 60 and drone ammo 40 against MAX_AMMO 100
                // relaunches.
                if (landingPadManager.autoLaunch && landingPadManager.enabled)
                {
                    if (landingPadManager is BomberDroneLandingPadManager && landingPadManager.ammoAC + ammoAC >= landingPadManager.MAX_AMMOAC
                        || !(landingPadManager is BomberDroneLandingPadManager) && landingPadManager.ammo + ammo >= landingPadManager.MAX_AMMO)
                        landingPadManager.Relaunch(true);
                }

                break;

            case State.TakingOff:
                EnableWeapons(false);

                // Move vertical
                coordZ--;
                if (-coordZ >= MAX_ALTITUDE * maxAltitudeMultiple)
                {
                    coordZ = -MAX_ALTITUDE * maxAltitudeMultiple;
                    if (flightMode == FlightMode.Single)
                    {
                        currentState = State.Attack;
                    }
                    else if (flightMode == FlightMode.Dual)
                    {   // Move along the line
                        currentTarget = 0;
                        ChooseAlignSpot();
                        currentState = State.Align;
                    }
                }
                else
                {
                    // Turns toward the target only while climbing; the update that reaches the cap
                    // skips the turn.
                    Rotate(false);
                }

                CreateTrail(false);
                break;

            case State.Attack:
                // Single mode fires only within ATTACK_RADIUS of the first target's cell.
                if (flightMode == FlightMode.Single)
                {
                    if (GetDistanceToTarget(0) <= ATTACK_RADIUS)
                    {
                        // Turn on weapons
                        EnableWeapons(true);
                    }
                    else
                    {
                        EnableWeapons(false);
                    }
                }
                else if (flightMode == FlightMode.Dual)
                {
                    // Dual mode fires only on the pass from one end toward the other, and stops
                    // within ATTACK_RADIUS*dualAlignmentMultiple/3 of the far end; with the
                    // defaults that is 100*1.5/3 = 50 units.
                    if (currentTarget == 0 && attackTarget == 1 || currentTarget == 1 && attackTarget == 0)
                    {
                        if (GetDistanceToTarget(attackTarget) >= ATTACK_RADIUS * dualAlignmentMultiple / 3f)
                        {
                            EnableWeapons(true);
                        }
                        else
                        {
                            EnableWeapons(false);
                        }
                    }
                    else
                    {
                        EnableWeapons(false);
                    }
                }

                // With the base CanFireWeapons returning false, a drone that is not subclassed
                // returns on its first Attack update. A ReturnImmediately request is consumed here
                // as well.
                if (!CanFireWeapons() || returnImmediately)
                {
                    returnImmediately = false;
                    currentState = State.Return;

                    if (!landingPadManager.autoLaunch)
                    {
                        landingPadManager.ClearTargets();
                    }

                    if (landingPadManager != null)
                    {
                        targetX = landingPadManager.coordX;
                        targetY = landingPadManager.coordY;
                    }
                }
                else
                {
                    // Move returns true only on arrival, so the transitions below happen once per
                    // leg.
                    if (Move())
                    {
                        // Single mode alternates between Attack (fly to the target cell) and Align
                        // (overshoot past it), keeping weapons on near the target.
                        if (flightMode == FlightMode.Single)
                        {
                            currentState = State.Align;
                            ChooseAlignSpot();
                        }
                        else if (flightMode == FlightMode.Dual)
                        {   // Move along the line
                            // Dual loop: after lining up at end A, fly to a point just outside A
                            // (attackTarget = A), then across to end B (attackTarget = B), then
                            // align past B with currentTarget = B, and repeat in the other
                            // direction.
                            if (currentTarget == 0)
                            {
                                if (attackTarget == 0)
                                {
                                    targetX = GameSpace.instance.GetWorldX(targetGameSpaceX1);
                                    targetY = GameSpace.instance.GetWorldY(targetGameSpaceY1);
                                    attackTarget = 1;
                                }
                                else
                                {
                                    currentState = FlyManager.State.Align;
                                    currentTarget = 1;
                                    ChooseAlignSpot();
                                }
                            }
                            else
                            {
                                if (attackTarget == 1)
                                {
                                    targetX = GameSpace.instance.GetWorldX(targetGameSpaceX);
                                    targetY = GameSpace.instance.GetWorldY(targetGameSpaceY);
                                    attackTarget = 0;
                                }
                                else
                                {
                                    currentState = FlyManager.State.Align;
                                    currentTarget = 0;
                                    ChooseAlignSpot();
                                }
                            }
                        }
                    }
                }

                CreateTrail(true);
                break;

            case State.Align:
                if (flightMode == FlightMode.Single)
                {
                    EnableWeapons(true);
                }
                else if (flightMode == FlightMode.Dual)
                {
                    EnableWeapons(false);
                }

                // Same return check as in Attack, so a drone in either state heads home once it
                // can no longer fire or is recalled.
                if (!CanFireWeapons() || returnImmediately)
                {
                    returnImmediately = false;
                    currentState = State.Return;

                    if (!landingPadManager.autoLaunch)
                    {
                        landingPadManager.ClearTargets();
                    }

                    if (landingPadManager != null)
                    {
                        targetX = landingPadManager.coordX;
                        targetY = landingPadManager.coordY;
                    }
                }
                else
                {
                    if (Move())
                    {
                        if (flightMode == FlightMode.Single)
                        {
                            currentState = State.Attack;
                            targetX = GameSpace.instance.GetWorldX(targetGameSpaceX);
                            targetY = GameSpace.instance.GetWorldY(targetGameSpaceY);
                        }
                        else if (flightMode == FlightMode.Dual)
                        {   // Retarget and return
                            currentState = State.Attack;

                            if (currentTarget == 0)
                            {
                                // Half the align distance beyond this end (75 units with the
                                // defaults), so the drone heads back in toward the line before its
                                // firing pass.
                                Vector2 pos = GetExtendedSpot(0, ATTACK_RADIUS * dualAlignmentMultiple / 2.0f);
                                targetX = (int)pos.x;
                                targetY = (int)pos.y;
                                attackTarget = 0;
                            }
                            else
                            {
                                Vector2 pos = GetExtendedSpot(1, ATTACK_RADIUS * dualAlignmentMultiple / 2.0f);
                                targetX = (int)pos.x;
                                targetY = (int)pos.y;
                                attackTarget = 1;
                            }
						}
                    }
                }

                CreateTrail(true);
                break;

            case State.Return:
                EnableWeapons(false);
                if (landingPadManager != null)
                {
                    // Re-reads the pad's coordinates every update, so the drone follows the pad if
                    // its position changes.
                    if (targetX != landingPadManager.coordX || targetY != landingPadManager.coordY)
                    {
                        targetX = landingPadManager.coordX;
                        targetY = landingPadManager.coordY;
                    }
                }
                if (Move())
                {
                    currentState = State.Landing;
                }

                CreateTrail(true);
                break;

            case State.Landing:
                EnableWeapons(false);
                coordZ++;
                // The descent ends at baseHeight. The drone is Landed only if it is in the pad's
                // grid cell; otherwise it climbs back up through AbortLanding and returns again.
                if (coordZ >= baseHeight)
                {
                    coordZ = baseHeight;

                    if (gameSpaceX == landingPadManager.gameSpaceX && gameSpaceY == landingPadManager.gameSpaceY)
                    {
                        currentState = State.Landed;
                        if (!landingPadManager.autoLaunch)
                        {
                            landingPadManager.ClearTargets();
                        }
                    }
                    else
                    {
                        currentState = State.AbortLanding;
                    }
                }
                break;


            case State.AbortLanding:
                EnableWeapons(false);
                coordZ--;
                if (-coordZ >= MAX_ALTITUDE * maxAltitudeMultiple)
                {
                    coordZ = -MAX_ALTITUDE * maxAltitudeMultiple;
                    currentState = State.Return;
                }

                CreateTrail(false);
                break;
        }
        // Shadow visibility is left unchanged while Landed.
        if (currentState != State.Landed)
            CheckShadowVisibility();
    }

    public void ReturnImmediately()
    {
        // A request is ignored once the drone is heading home or on the ground. Otherwise the flag
        // waits until the next Attack or Align update, including through a take-off.
        if (currentState == State.Landed || currentState == State.Landing || currentState == State.Return)
        {
            return;
        }

        returnImmediately = true;
    }

    public override bool Damage(float amt)
    {
        return base.Damage(amt);
    }

    /// <summary>
    /// Tops the drone up from the pad, limited by the pad's stock. E.g. MAX_AMMO 100, ammo 30, pad
    /// 50: difference 70, takes 50, and the pad is left with 0. AC ammo follows the same rule.
    /// </summary>
    private void AcquireAmmo()
    {
        if (ammo < MAX_AMMO)
        {
            float difference = MAX_AMMO - ammo;
            float retrieveAmount = difference <= landingPadManager.ammo ? difference : landingPadManager.ammo;
            ammo += retrieveAmount;
            landingPadManager.ammo -= retrieveAmount;
        }
        if (ammoAC < MAX_AMMOAC)
        {
            float difference = MAX_AMMOAC - ammoAC;
            float retrieveAmount = difference <= landingPadManager.ammoAC ? difference : landingPadManager.ammoAC;
            ammoAC += retrieveAmount;
            landingPadManager.ammoAC -= retrieveAmount;
        }
    }

    protected float trailDisplacementAngle;
    protected float trailDisplacementDistance;

    private void CreateTrail(bool displace)
    {
		// Trails are drawn only for opaque air units, and only on every fifth update.
		if (!GameSpace.instance.opaqueAirUnits)
		{
			return;
		}

        if (updateCount % 5 == 0)
        {
            Vector3 pos = transform.localPosition;
            Vector3 pos1 = transform.localPosition;
            // Places two puffs behind the drone, angled trailDisplacementAngle degrees to either
            // side of its heading and trailDisplacementDistance away. With displace false both
            // puffs sit on the drone's own position.
            if (displace)
            {
                float addX = Mathf.Cos((rotation + trailDisplacementAngle) * Mathf.PI / 180) * trailDisplacementDistance;
                float addY = Mathf.Sin((rotation + trailDisplacementAngle) * Mathf.PI / 180) * trailDisplacementDistance;
                pos += new Vector3(-addX, -addY, 0);
                addX = Mathf.Cos((rotation - trailDisplacementAngle) * Mathf.PI / 180) * trailDisplacementDistance;
                addY = Mathf.Sin((rotation - trailDisplacementAngle) * Mathf.PI / 180) * trailDisplacementDistance;
                pos1 += new Vector3(-addX, -addY, 0);
            }
            // Raises each puff's z by 0.01 relative to the drone.
            pos.z += 0.01f;
            pos1.z += 0.01f;

			EffectManager.GetEffect("MoveTrail", pos, new Vector3(1, 1, 1), 0.025f);
			EffectManager.GetEffect("MoveTrail", pos1, new Vector3(1, 1, 1), 0.025f);
        }
    }

    /// <summary>
    /// Weapon hooks for subclasses; these defaults never fire, which sends the drone home from
    /// Attack and Align at once.
    /// </summary>
    protected virtual bool CanFireWeapons() { return false; }
    protected virtual void EnableWeapons(bool enabled) { }
    protected virtual bool AreWeaponsEnabled() { return false; }

    /// <summary>
    /// Distance between the two targets measured in grid cells, not world units.
    /// </summary>
    public float GetDualModeDistance()
    {
        int differenceX = targetGameSpaceX - targetGameSpaceX1;
        int differenceY = targetGameSpaceY - targetGameSpaceY1;

        float distance = Mathf.Sqrt(differenceX * differenceX + differenceY * differenceY);

        return distance;
    }

    /// <summary>
    /// World-space straight-line distance from the drone to target 0 or 1.
    /// </summary>
    private float GetDistanceToTarget(int target)
    {
        float targetXPos, targetYPos;
        if (target == 0)
        {
            targetXPos = GameSpace.instance.GetWorldX(targetGameSpaceX);
            targetYPos = GameSpace.instance.GetWorldY(targetGameSpaceY);
        }
        else
        {
            targetXPos = GameSpace.instance.GetWorldX(targetGameSpaceX1);
            targetYPos = GameSpace.instance.GetWorldY(targetGameSpaceY1);
        }

        float differenceX = targetXPos - coordX;
        float differenceY = targetYPos - coordY;

        float distance = Mathf.Sqrt(differenceX * differenceX + differenceY * differenceY);

        return distance;
    }

    // Returns a point outside of the target, either to align on or to follow through
    private Vector2 GetExtendedSpot(int target, float distance)
    {
        // The direction runs from target 0 toward target 1, and is flipped for target 0. The
        // result lies on the line through both targets, `distance` beyond the chosen one on the
        // side away from the other. E.g. targets at (0,0) and (100,0) with distance 150 give
        // (-150,0) for target 0 and (250,0) for target 1.
        float angle = Mathf.Atan2(GameSpace.instance.GetWorldY(targetGameSpaceY1) - GameSpace.instance.GetWorldY(targetGameSpaceY),
            GameSpace.instance.GetWorldX(targetGameSpaceX1) - GameSpace.instance.GetWorldX(targetGameSpaceX));
        if (target == 0)
        {
            angle += Mathf.PI;
        }

        float addX = Mathf.Cos(angle) * distance;
        float addY = Mathf.Sin(angle) * distance;

        if (target == 0)
        {
            return new Vector2(GameSpace.instance.GetWorldX(targetGameSpaceX) + addX, GameSpace.instance.GetWorldY(targetGameSpaceY) + addY);
        }
        else
        {
            return new Vector2(GameSpace.instance.GetWorldX(targetGameSpaceX1) + addX, GameSpace.instance.GetWorldY(targetGameSpaceY1) + addY);
        }
    }

    // Aims drone in, with some offset
    private void ChooseAlignSpot()
    {
        // In Single mode this extends targetX/targetY by ATTACK_RADIUS along the current heading
        // and adds up to ±25 of random jitter on each axis. Called on arrival, when Move has just
        // snapped the drone onto the target, this places the spot past the target.
        if (flightMode == FlightMode.Single)
        {
            float addX = Mathf.Cos(rotation * Mathf.PI / 180) * ATTACK_RADIUS;
            float addY = Mathf.Sin(rotation * Mathf.PI / 180) * ATTACK_RADIUS;
            targetX += addX;
            targetY += addY;
            targetX += UnityEngine.Random.value * 50 - 25;
            targetY += UnityEngine.Random.value * 50 - 25;
        }
        else if (flightMode == FlightMode.Dual)
        {
            // Dual align spot: ATTACK_RADIUS*dualAlignmentMultiple (150 with the defaults) outside
            // the current end, truncated to whole units.
            Vector2 pos = GetExtendedSpot(currentTarget, ATTACK_RADIUS * dualAlignmentMultiple);
            targetX = (int)pos.x;
            targetY = (int)pos.y;
        }
    }

    private bool Move()
    {
        // During a forced straight run the heading is frozen. Otherwise an unfinished turn adds to
        // safetyCounterTurn, and reaching the heading resets it.
        if (safetyStraightOverrideCounter > 0)
        {
            safetyStraightOverrideCounter--;
        }
        else
        {
            if (!Rotate(false))
            {
                safetyCounterTurn += ROT_SPEED;
            }
            else
            {
                safetyCounterTurn = 0;
            }
        }

        // Starts a straight run when the drone has turned too long without lining up; after the
        // run, turning resumes.
        if (safetyCounterTurn > 400)
        {
            safetyCounterTurn = 0;
            safetyStraightOverrideCounter = OVERRIDE_STRAIGHT_TIME;
        }

        float differenceX = targetX - coordX;
        float differenceY = targetY - coordY;

        float distance = Mathf.Sqrt(differenceX * differenceX + differenceY * differenceY);

        float moveDistance = MOVE_SPEED;
        // The tech speed bonus applies only while weapons are off, at +0.3 per level; e.g. 1.2 +
        // 2*0.3 = 1.8.
        if (!AreWeaponsEnabled())
        {
            moveDistance += UnitSettings.techMoveSpeedCount * 0.3f;
        }

        // Reach destination
        if (distance < moveDistance)
        {
            coords = new Vector3(targetX, targetY, coordZ);
            return true;
        }
        // Move to destination
        else
        {
            // Steps along the current heading rather than straight at the target, so the path
            // curves as Rotate catches up.
            coords = new Vector3(coordX + Mathf.Cos(rotation * Mathf.PI / 180) * moveDistance, coordY + Mathf.Sin(rotation * Mathf.PI / 180) * moveDistance, coordZ);
            return false;
        }
    }

    /// <summary>
    /// Turns rotation toward the target, or toward -90 degrees when baseState is set. It returns
    /// true once within one step of that angle. The turn direction follows the sign of
    /// Util.AngleSpan, and the speed gains +1 per tech level while weapons are off.
    /// </summary>
    private bool Rotate(bool baseState)
    {
        float angle;

        if (baseState)
        {
            angle = -90;
        }
        else
        {
            float differenceX = targetX - coordX;
            float differenceY = targetY - coordY;

            angle = Mathf.Atan2(differenceY, differenceX) * 180 / Mathf.PI;
        }

        float difference = Util.AngleSpan(rotation, angle);
        float span = difference < 0 ? -difference : difference;

        float rotSpeed = ROT_SPEED;
        if (!AreWeaponsEnabled())
        {
            rotSpeed += UnitSettings.techMoveSpeedCount * 1;
        }
        // Reached angle
        if (span < rotSpeed)
        {
            rotation = angle;
            return true;
        }
        // Rotate
        else
        {
            if (difference < 0)
            {
                rotation -= rotSpeed;
            }
            else
            {
                rotation += rotSpeed;
            }
            return false;
        }
    }

    /// <summary>
    /// Sets pad alpha to 1 and stores the targets. A drone on or near the ground restarts its
    /// take-off, taking ammo first only if it is Landed. A drone already airborne retargets at once
    /// and skips the take-off.
    /// </summary>
    public virtual void Fly(int gameSpaceX, int gameSpaceY, int gameSpaceX1, int gameSpaceY1)
    {
        landingPadManager.alpha = 1;

        targetGameSpaceX = gameSpaceX;
        targetGameSpaceY = gameSpaceY;

        targetGameSpaceX1 = gameSpaceX1;
        targetGameSpaceY1 = gameSpaceY1;

        targetX = GameSpace.instance.GetWorldX(targetGameSpaceX);
        targetY = GameSpace.instance.GetWorldY(targetGameSpaceY);

        if (gameSpaceX1 == -1)
        {
            flightMode = FlightMode.Single;
        }
        else
        {
            flightMode = FlightMode.Dual;
        }

        // From Landing or TakingOff the climb resumes from the current altitude.
        if (currentState == State.Landed || currentState == State.Landing || currentState == State.TakingOff)
        {
            if (currentState == State.Landed)
            {
                AcquireAmmo();
            }
            currentState = State.TakingOff;
            if (playTakeoffSound)
            {
                AudioController.Play("DroneTakeoff");
            }
        }
        else
        {
            EnableWeapons(false);

            if (flightMode == FlightMode.Single)
            {
                currentState = State.Attack;
            }
            else if (flightMode == FlightMode.Dual)
            {   // Move along the line
                currentTarget = 0;
                ChooseAlignSpot();
                currentState = State.Align;
            }
        }
    }

    public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
    {
        // Repeat calls are ignored. Otherwise the selection indicator is removed and the drone's
        // landing pad is destroyed along with it.
        if (destroyed)
            return;

        indicated = false;

        base.DestroyUnit(explosionEffect, scale, manual);

        if (landingPadManager != null)
        {
            landingPadManager.DestroyUnit(manual);
        }
    }

    /// <summary>
    /// Saved under a "FlyingUnit" node; WriteXML adds the fields under short keys that ReadXML
    /// reads back with the same names.
    /// </summary>
    public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "FlyingUnit");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode node = base.WriteXML(doc);
        XMLHelper.WriteNode(node, "s", (int)currentState);
        XMLHelper.WriteNode(node, "fM", (int)flightMode);
        XMLHelper.WriteNode(node, "tX", targetX);
        XMLHelper.WriteNode(node, "tY", targetY);
        XMLHelper.WriteNode(node, "tGSX", targetGameSpaceX);
        XMLHelper.WriteNode(node, "tGSY", targetGameSpaceY);
        XMLHelper.WriteNode(node, "tGSX1", targetGameSpaceX1);
        XMLHelper.WriteNode(node, "tGSY1", targetGameSpaceY1);
        XMLHelper.WriteNode(node, "sSOC", safetyStraightOverrideCounter);
        XMLHelper.WriteNode(node, "cT", currentTarget);
        XMLHelper.WriteNode(node, "aT", attackTarget);
        // The pad is stored by its unitUID and looked up again when the save is read.
        XMLHelper.WriteNode(node, "lPM", landingPadManager.unitUID);
        return node;
    }

    public override void ReadXML(XmlNode node)
    {
        base.ReadXML(node);

        currentState = (State)Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
        flightMode = (FlightMode)Enum.ToObject(typeof(FlightMode), XMLHelper.ReadIntNode(node, "fM"));
        targetX = XMLHelper.ReadFloatNode(node, "tX");
        targetY = XMLHelper.ReadFloatNode(node, "tY");
        targetGameSpaceX = XMLHelper.ReadIntNode(node, "tGSX");
        targetGameSpaceY = XMLHelper.ReadIntNode(node, "tGSY");
        targetGameSpaceX1 = XMLHelper.ReadIntNode(node, "tGSX1");
        targetGameSpaceY1 = XMLHelper.ReadIntNode(node, "tGSY1");
        safetyStraightOverrideCounter = XMLHelper.ReadIntNode(node, "sSOC");
        currentTarget = XMLHelper.ReadIntNode(node, "cT");
        attackTarget = XMLHelper.ReadIntNode(node, "aT");
        // If any step of the pad lookup throws, including a missing UID, a failed cast or a null
        // pad, the drone destroys itself. On success the pad's flyingUnit is pointed back at this
        // drone.
        try
        {
            landingPadManager = (LandingPadManager)XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "lPM"));
            landingPadManager.flyingUnit = gameObject;
        }
        catch
        {
            DestroyUnit(true);
        }
    }
}
