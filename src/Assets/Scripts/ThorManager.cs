/*
 * Drives a Thor unit: once built it climbs to cruising altitude, turns toward a deployment point,
 * flies there, then turns to face a chosen heading and waits. Players set the route as a start
 * cell and a finish cell. SetStart, SetFinish and the Temp variants fill a pending pair, and
 * SetFinish copies it into the deployed pair that the GameUpdate state machine acts on.
 * ShowIndicators redraws the ghost, marker and arrow lines from both pairs and is called after
 * either changes. Update and GameUpdate share an alpha value that brightens the deployed markers
 * on hover or selection and fades them afterwards.
 */
using UnityEngine;
using System;
using System.Xml;

public class ThorManager : UnitManager, IManager
{
	/// <summary>
	/// Flight states in the order GameUpdate advances through them; Waiting has no case there and
	/// is left only when SetFinish sends the unit back to Rotating.
	/// </summary>
	public enum State {
		Landed,
		TakingOff,
		Rotating,
		Moving,
		ParkRotating,
		Waiting
	}
	
	/// <summary>
	/// startIndicator marks the pending start and deployedStartIndicator is a ghost at the
	/// committed start; ShowIndicators creates them on demand and DestroyUnit releases them.
	/// </summary>
	private GameObject startIndicator;
	private GameObject finishIndicator;
	private GameObject deployedStartIndicator;
	private GameObject deployedFinishIndicator;
	/// <summary>
	/// Arrow lines for the pending route and the committed route, each drawn through five points.
	/// </summary>
	private VectorLine dualTargetLine;
	private VectorLine deployedDualTargetLine;
	private PackedSprite deployedStartIndicatorSprite;
	private PackedSprite deployedFinishIndicatorSprite;
	
	/// <summary>
	/// Game-space cells of the pending route, with -1 meaning unset; SetFinish clears them after
	/// copying them into the deployed fields.
	/// </summary>
	private int startGameSpaceX = -1;
	private int startGameSpaceY = -1;
	private int finishGameSpaceX = -1;
	private int finishGameSpaceY = -1;
	/// <summary>
	/// Game-space cells of the committed route, also -1 when unset; Rotate(true) and ShowIndicators
	/// derive the parked heading from the start-to-finish difference.
	/// </summary>
	private int deployedStartGameSpaceX = -1;
	private int deployedStartGameSpaceY = -1;
	private int deployedFinishGameSpaceX = -1;
	private int deployedFinishGameSpaceY = -1;
	/// <summary>
	/// World coordinates of the deployed start, where Move flies the unit; a negative targetX means
	/// there is no destination yet.
	/// </summary>
	private float targetX = -1;
	private float targetY = -1;
	
	[NonSerialized] public bool weaponsEnabled = false;
	protected float maxAltitudeMultiple = 1f;
	protected float takeoffSpeed = 1f;
	protected float landSpeed = 1f;
	[NonSerialized] protected new float ATTACK_RANGE = 20;
	[NonSerialized] protected new float ROT_SPEED = 2;
	[NonSerialized] public float MOVE_SPEED = 0.6f;
	[NonSerialized] public bool beamEnabled = true;
	[NonSerialized] public bool sniperEnabled = true;
	[NonSerialized] public bool leftCannonEnabled = true;
	[NonSerialized] public bool centerCannonEnabled = true;
	[NonSerialized] public bool rightCannonEnabled = true;
	
	/// <summary>
	/// first forces the orb to be set on the first airborne update even if the connection hasn't
	/// changed; connected remembers the last applied orb state, so SetActive runs only on a change.
	/// </summary>
	private bool first = true;
	/// <summary>
	/// Visibility of the deployed markers: Update sets it to 1 on hover or selection, and each
	/// GameUpdate lowers it by 0.005, so a full fade takes 200 calls.
	/// </summary>
	private float alpha = 0;
	protected float trailDisplacementAngle;
	protected float trailDisplacementDistance;
	private bool connected = false;
	
	public GameObject orb;
	
	[NonSerialized] public State currentState = State.Landed;
	
	// This property is overridden to control different behavior for each selected state
	public override bool selected
	{
		get
		{
			return base.selected;
		}
		set
		{
			base.selected = value;
			// Deselecting discards any half-made route but leaves the committed route alone;
			// ShowIndicators then redraws from whatever remains.
			if (!selected)
			{
				// Cancel both start and finish indicators
				startGameSpaceX = -1;
				startGameSpaceY = -1;
				finishGameSpaceX = -1;
				finishGameSpaceY = -1;
			}
			ShowIndicators();
		}
	}
	
	public override bool isBuilding
	{
		get
		{
			return base.isBuilding;
		}
		set
		{
			base.isBuilding = value;
			// Reapply the transparent tint after the base setter has run, when the unit is
			// transparent.
			if (transparent)
			{
				MakeTransparent(true);
			}
		}
	}
	
	private bool _transparent = false;
	public bool transparent
	{
		get
		{
			return _transparent;
		}
		set
		{
			// MakeTransparent runs only on a real change; the backing field is written afterwards,
			// so these checks still read the old value.
			if (value && !transparent)
			{
				MakeTransparent(true);
			}
			else if (!value && transparent)
			{
				MakeTransparent(false);
			}
			_transparent = value;
		}
	}
	
	public override void BuildComplete()
	{
		base.BuildComplete();
		// Thors create more packets than other units.
		PACKET_REQUEST_RATE = 2;
		// Thors cannot be used as creeper nodes
		creeperDamages = false;
	}
	
	public override void Awake ()
	{
		// The cost is assigned before base.Awake runs.
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_THOR, 0);
		base.Awake ();
	}

	public override void Start()
	{
		base.Start ();
		// Repeat the hide here because transparent can be set before Start, when MakeTransparent
		// may have found no ammo bar to hide.
		if (transparent && ammoBar != null)
		{
			// Hide ammo bars during transparent mode
			ammoBar.barColor = new Color(0, 0, 0, 0);
			ammoBar.RefreshColors();
		}
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (deployedStartIndicatorSprite != null)
		{
			// Special case: if user presses over deployed indicator, show it via the initial mouse press, rather than the mouse up.
			if (alpha != 1f && (selected ||
				IsMouseOver(gameSpaceX, gameSpaceY, 5) ||
				(deployedStartIndicator != null &&
				deployedStartIndicatorSprite.color.a > 0 &&
				IsMouseOver(GameSpace.instance.GetGameSpaceX(deployedStartIndicator.transform.localPosition.x), GameSpace.instance.GetGameSpaceY(deployedStartIndicator.transform.position.y), 3))))
			{
				alpha = 1;
			}
			// Apply the shared alpha to the ghost and, if present, the finish sprite, keeping
			// their RGB; the dual target line gets half of it, so at alpha 1 the line is drawn at
			// 0.5 opacity.
			if (deployedStartIndicatorSprite.color.a != alpha)
			{
				deployedStartIndicatorSprite.SetColor(new Color(deployedStartIndicatorSprite.color.r, deployedStartIndicatorSprite.color.g, deployedStartIndicatorSprite.color.b, alpha));
			}
			if (deployedFinishIndicatorSprite != null && deployedFinishIndicatorSprite.color.a != alpha)
			{
				deployedFinishIndicatorSprite.SetColor(new Color(deployedFinishIndicatorSprite.color.r, deployedFinishIndicatorSprite.color.g, deployedFinishIndicatorSprite.color.b, alpha));
			}
			if (deployedDualTargetLine != null)
			{
				if (deployedDualTargetLine.color.a != alpha)
				{
					deployedDualTargetLine.SetColor(new Color(deployedDualTargetLine.color.r, deployedDualTargetLine.color.g, deployedDualTargetLine.color.b, alpha / 2));
				}
			}
		}
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate ();
		
		if (alpha > 0)
		{
			// Fade the deployed markers, stopping once alpha is no longer positive.
			alpha -= 0.005f;
		}
		
		// Override certain UnitManager functionality
		switch (currentState)
		{
		// Landed lasts only while building; the first update after construction starts the
		// takeoff.
		case State.Landed:
			EnableWeapons(false);
			if (!isBuilding)
			{
				currentState = State.TakingOff;
				UndeployFootprint();
				// Thors always deploy immediately when built or constructed, so we'll want
				// to create a footprint immediately.
				createFootprint = false;
			}
			break;
		case State.TakingOff:
			EnableWeapons(false);
			// Altitude is stored as negative Z, so each call climbs one unit until -coordZ reaches
			// MAX_ALTITUDE times maxAltitudeMultiple, where it is clamped.
			coordZ--;
			if (-coordZ >= MAX_ALTITUDE * maxAltitudeMultiple)
			{
				coordZ = -MAX_ALTITUDE * maxAltitudeMultiple;
				currentState = State.Rotating;
			}
			break;
		case State.Rotating:
			EnableWeapons(true);
			// Rotate(false) turns toward targetX and targetY, the deployed start.
			if (Rotate(false))
			{
				currentState = State.Moving;
			}
			break;
		case State.Moving:
			EnableWeapons(true);
			// Arrived? Change state
			if (Move())
			{
				// A finish different from the start means a heading was chosen, so the unit turns
				// to face it; otherwise it goes straight to Waiting.
				if (deployedFinishGameSpaceX != deployedStartGameSpaceX || deployedFinishGameSpaceY != deployedStartGameSpaceY)
				{
					currentState = State.ParkRotating;
				}
				else
				{
					currentState = State.Waiting;
				}
			}
			HookUp();
			break;
		case State.ParkRotating:
			EnableWeapons(true);
			if (Rotate(true))
			{
				currentState = State.Waiting;
			}
			break;
		}
		
		// The shadow and the connection orb are managed only once the unit has left Landed.
		if (currentState != State.Landed)
		{
			CheckShadowVisibility();
		
			bool tempConnected = IsConnected();
			if (tempConnected && (first || !connected))
			{
				connected = true;
				orb.SetActive(true);
			}
			else if (!tempConnected && (first || connected))
			{
				connected = false;
				orb.SetActive(false);
			}
			
			first = false;
		}
	}
	
	private bool IsConnected()
	{
		// Connected means the inherited paths collection has at least one entry.
		return paths.Count > 0;
	}
	
	/// <summary>
	/// GameUpdate sets this by state: off while Landed or TakingOff, on while Rotating, Moving or
	/// ParkRotating, and unchanged while Waiting.
	/// </summary>
	protected virtual void EnableWeapons(bool enabled)
	{
		weaponsEnabled = enabled;
	}
	
	private void MakeTransparent(bool transparent)
	{
		// Transparent mode tints the whole unit to 30% alpha and hides the shadow sprite and ammo
		// bar; leaving it restores full alpha, the shadow and ammoBarColor, then updates the
		// transform so the shadow shows at once.
		if (transparent)
		{
			applyAlphaToShadow = false;
			SetColorRecursive(new Color(1f, 1f, 1f, 0.3f));
			if (shadowTransform != null)
			{
				// Make the shadow completely invisible -- it's a shadow of a HLT, and that technology
				// has become better than that.
				PackedSprite shadowSprite = shadowTransform.GetComponent<PackedSprite>();
				if (shadowSprite != null)
				{
					shadowSprite.SetColor(new Color(1f, 1f, 1f, 0f));
				}
			}
			if (ammoBar != null)
			{
				// Hide ammo bars during transparent mode
				ammoBar.barColor = new Color(0, 0, 0, 0);
				ammoBar.RefreshColors();
			}
		}
		else
		{
			applyAlphaToShadow = true;
			SetColorRecursive(new Color(1f, 1f, 1f, 1f));
			// Show the shadow also
			PackedSprite shadowSprite = shadowTransform.GetComponent<PackedSprite>();
			if (shadowSprite != null)
			{
				shadowSprite.SetColor(new Color(1f, 1f, 1f, 1f));
			}
			if (ammoBar != null)
			{
				ammoBar.barColor = ammoBarColor;
				ammoBar.RefreshColors();
			}
			// Update the shadow transform so it appears immediately
			UpdateTransform(true);
		}
	}
	
	private bool Move()
	{
		// Set to deployment? Unregistered units cannot move.
		if (targetX < 0)
		{
			return false;
		}
		
		// Distance is measured straight to the target, but the step below follows the current
		// rotation, so Move relies on Rotating having already pointed the unit at the target.
		float deltaX = targetX - coordX;
		float deltaY = targetY - coordY;

		float magnitude = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);

		// One step is MOVE_SPEED (0.6) world units; once less than that remains, for example 0.4,
		// the unit snaps onto the target instead of overshooting.
		float movement = MOVE_SPEED;
		
		// Handles arrival gracefully
		if (magnitude < movement)
		{
			coords = new Vector3(targetX, targetY, coordZ);
			// Arrived?
			return true;
		}
		
		// Normal movement
		coords = new Vector3(coordX + Mathf.Cos(rotation * Mathf.PI / 180f) * movement, coordY + Mathf.Sin(rotation * Mathf.PI / 180f) * movement, coordZ);
		// Not arrived yet
		return false;
	}
	
	/// <summary>
	/// Turns by at most ROT_SPEED (2) degrees per call toward the target angle, in the direction
	/// given by the sign of the span, and returns true once aligned.
	/// </summary>
	private bool Rotate(bool parkRotate)
	{
		float targetAngle;
		if (parkRotate)
		{
			// The parked heading points from deployed start to deployed finish; the Y difference
			// is taken start minus finish, the reverse of X, before converting to degrees.
			float deltaX = deployedFinishGameSpaceX - deployedStartGameSpaceX;
			float deltaY = deployedStartGameSpaceY - deployedFinishGameSpaceY;
			
			targetAngle = Mathf.Atan2(deltaY, deltaX) * 180 / Mathf.PI;
		}
		else
		{
			float deltaX = targetX - coordX;
			float deltaY = targetY - coordY;
			targetAngle = Mathf.Atan2(deltaY, deltaX) * 180 / Mathf.PI;
		}

		// With a span of +5, for example, the heading moves +2 and +2, then snaps to the target
		// with 1 degree left because that is under rotationSpeed.
		float span = Util.AngleSpan(rotation, targetAngle);
		float distance = span < 0 ? - span : span;
		float rotationSpeed = ROT_SPEED;

		if (distance < rotationSpeed)
		{
			// Close enough?
			rotation = targetAngle;
			return true;
		}
		else if (span < 0)
		{
			rotation -= rotationSpeed;
		}
		else
		{
			rotation += rotationSpeed;
		}
		return false;
	}
	
	/// <summary>
	/// Starts a new pending route at the given cell and drops any pending finish.
	/// </summary>
	public void SetStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		finishGameSpaceX = -1;
		finishGameSpaceY = -1;
		ShowIndicators();
	}
	
	/// <summary>
	/// Commits the route only when a pending start exists; otherwise it just redraws.
	/// </summary>
	public void SetFinish(int gameSpaceX, int gameSpaceY)
	{
		if (startGameSpaceX != -1)
		{
			finishGameSpaceX = gameSpaceX;
			finishGameSpaceY = gameSpaceY;
			
			// Copy the pending pair into the deployed pair that GameUpdate and Rotate act on.
			deployedStartGameSpaceX = startGameSpaceX;
			deployedStartGameSpaceY = startGameSpaceY;
			deployedFinishGameSpaceX = finishGameSpaceX;
			deployedFinishGameSpaceY = finishGameSpaceY;
			
			if (enabled && !isBuilding)
			{
				// If disabled, or under construction, delay state change
				targetX = GameSpace.instance.GetWorldX(deployedStartGameSpaceX);
				targetY = GameSpace.instance.GetWorldY(deployedStartGameSpaceY);

				// Moving, Waiting and ParkRotating go back to Rotating so the unit re-aims at the
				// new start; Landed and TakingOff carry on and reach Rotating by themselves, with
				// targetX already set.
				if (currentState == State.Moving || currentState == State.Waiting || currentState == State.ParkRotating)
				{
					currentState = State.Rotating;
				}
			}
			
			// Clear the pending pair so that only the deployed markers remain.
			startGameSpaceX = -1;
			startGameSpaceY = -1;
			finishGameSpaceX = -1;
			finishGameSpaceY = -1;
			
			// Special case: the user selected the target, and then clicked it, completing the drag operation
			// Therefore deselect without waiting for user input.
			if (selected)
			{
				// Assigning through the property also runs the setter's ShowIndicators call.
				selected = false;
			}
		}
		ShowIndicators();
	}
	
	/// <summary>
	/// Preview variants move the pending markers without committing anything; unlike SetStart,
	/// SetTempStart keeps any pending finish.
	/// </summary>
	public void SetTempStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		ShowIndicators();
	}
	
	public void SetTempFinish(int gameSpaceX, int gameSpaceY)
	{
		// A finish preview needs a pending start to draw the arrow from.
		if (startGameSpaceX != -1)
		{
			finishGameSpaceX = gameSpaceX;
			finishGameSpaceY = gameSpaceY;
			ShowIndicators();
		}
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// Repeated calls return early, so teardown runs once.
		if (destroyed)
		{
			return;
		}
		base.DestroyUnit(explosionEffect, scale, manual);
		// Release the arrow lines and marker objects this unit created in ShowIndicators, nulling
		// each field after destroying it.
		if (dualTargetLine != null)
		{
			VectorLine.Destroy(ref dualTargetLine);
			dualTargetLine = null;
		}
		if (deployedDualTargetLine != null)
		{
			VectorLine.Destroy(ref deployedDualTargetLine);
			deployedDualTargetLine = null;
		}
		if (startIndicator != null)
		{
			GameObject.Destroy(startIndicator);
			startIndicator = null;
		}
		if (finishIndicator != null)
		{
			GameObject.Destroy(finishIndicator);
			finishIndicator = null;
		}
		if (deployedStartIndicator != null)
		{
			GameObject.Destroy(deployedStartIndicator);
			deployedStartIndicator = null;
		}
		if (deployedFinishIndicator != null)
		{
			GameObject.Destroy(deployedFinishIndicator);
			deployedFinishIndicator = null;
		}
	}

	private void ShowIndicators()
	{
		// Once destroyed, return before the lazy creation below could rebuild the objects
		// DestroyUnit released.
		if (destroyed)
		{
			return;
		}
		// visible lines
		// visible will be set true/false in setpoints
		if (dualTargetLine == null)
		{
			// Five placeholder points; real positions are written when a route is drawn, and the
			// line stays inactive until then.
			Vector3[] points = new Vector3[5] { Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one };
			dualTargetLine = new VectorLine("dualTargetLine", points, new Color(1f, 1f, 1f, 0.5f), null, 3f, LineType.Continuous);
			dualTargetLine.active = false;
		}

		// visible lines
		// visible will be set true/false in setpoints
		if (deployedDualTargetLine == null)
		{
			Vector3[] points = new Vector3[5] { Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one };
			deployedDualTargetLine = new VectorLine("deployedDualTargetLine", points, new Color(1f, 1f, 1f, 0.5f), null, 3f, LineType.Continuous);
			deployedDualTargetLine.active = false;
		}
		
		if (deployedStartIndicator == null)
		{
			// The ghost's sprite is cached because Update changes its alpha.
			deployedStartIndicator = GameSpace.instance.commandCenter.CreateGhost("Drone", this, true);
			deployedStartIndicatorSprite = deployedStartIndicator.GetComponent<PackedSprite>();
		}

		if (startIndicator == null)
		{
			startIndicator = (GameObject) GameObject.Instantiate(Resources.Load("DroneTargetIndicator"), new Vector3(0, 0, -0.01f), Quaternion.identity);
		}

		// The pending start marker is shown in green at the cell's world position, or hidden when
		// no start is pending.
		if (startGameSpaceX != -1)
		{
			startIndicator.renderer.enabled = true;
			startIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(startGameSpaceX), GameSpace.instance.GetWorldY(startGameSpaceY), -0.01f);
			PackedSprite ps = startIndicator.GetComponent<PackedSprite>();
			ps.SetColor(new Color(0, 1, 0));
		}
		else
		{
			startIndicator.renderer.enabled = false;
		}
		
		if (deployedStartGameSpaceX != -1)
		{
			deployedStartIndicator.renderer.enabled = true;
			deployedStartIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX), GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			// Green if the finish indicator is not showing, otherwise white. Keep it consistent with indicators.
			if (startIndicator.renderer.enabled)
			{
				deployedStartIndicatorSprite.SetColor(new Color(1, 1, 1));
			}
			else
			{
				deployedStartIndicatorSprite.SetColor(new Color(0, 1, 0));
			}
		}
		else
		{
			deployedStartIndicator.renderer.enabled = false;
		}
		
		// The arrow follows the start-to-finish direction, but its length is clamped for display:
		// under 20 becomes 24 and over 80 becomes 80, so a 120-unit drag draws an 80-unit arrow.
		if (finishGameSpaceX != -1)
		{
			// Vector between points
			float deltaX = GameSpace.instance.GetWorldX(finishGameSpaceX) - GameSpace.instance.GetWorldX(startGameSpaceX);
			float deltaY = GameSpace.instance.GetWorldY(finishGameSpaceY) - GameSpace.instance.GetWorldY(startGameSpaceY);
			float distance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
			float angle = Mathf.Atan2(deltaY, deltaX);
			// Stretch if the distance is too short
			if (distance < 20f)
			{
				distance = 24f;
			}
			else if (distance > 80f)
			{
				distance = 80f;
			}
			// Cache start
			dualTargetLine.active = true;
			float startX = GameSpace.instance.GetWorldX(startGameSpaceX);
			float startY = GameSpace.instance.GetWorldY(startGameSpaceY);
			// The points trace the shaft to the tip, then a barb 10 back and 8 to one side, across
			// to the mirrored barb and back to the tip, closing the arrowhead.
			dualTargetLine.points3[0] = new Vector3(startX, startY, -0.01f);
			dualTargetLine.points3[1] = new Vector3(startX + Mathf.Cos(angle) * distance, startY + Mathf.Sin(angle) * distance, -0.01f);
			dualTargetLine.points3[2] = new Vector3(startX + Mathf.Cos(angle) * (distance - 10) + Mathf.Cos(angle + Mathf.PI / 2) * 8,
				startY + Mathf.Sin(angle) * (distance - 10) + Mathf.Sin(angle + Mathf.PI / 2) * 8, -0.01f);
			dualTargetLine.points3[3] = new Vector3(startX + Mathf.Cos(angle) * (distance - 10) + Mathf.Cos(angle - Mathf.PI / 2) * 8,
				startY + Mathf.Sin(angle) * (distance - 10) + Mathf.Sin(angle - Mathf.PI / 2) * 8, -0.01f);
			dualTargetLine.points3[4] = new Vector3(startX + Mathf.Cos(angle) * distance, startY + Mathf.Sin(angle) * distance, -0.01f);
			dualTargetLine.Draw3D();
		}
		else
		{
			dualTargetLine.active = false;
		}
		
		// The committed arrow shows only when the deployed finish differs from the deployed start,
		// the same test GameUpdate uses for ParkRotating; when both pairs are -1 it stays hidden.
		if (deployedStartGameSpaceX != deployedFinishGameSpaceX || deployedStartGameSpaceY != deployedFinishGameSpaceY)
		{
			// Vector between points
			float deltaX = GameSpace.instance.GetWorldX(deployedFinishGameSpaceX) - GameSpace.instance.GetWorldX(deployedStartGameSpaceX);
			float deltaY = GameSpace.instance.GetWorldY(deployedFinishGameSpaceY) - GameSpace.instance.GetWorldY(deployedStartGameSpaceY);
			float distance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
			float angle = Mathf.Atan2(deltaY, deltaX);
			// Stretch if the distance is too short
			if (distance != 0 && distance < 20f)
			{
				distance = 24f;
			}
			else if (distance > 80f)
			{
				distance = 80f;
			}
			
			// Cache start
			deployedDualTargetLine.active = true;
			float deployedStartX = GameSpace.instance.GetWorldX(deployedStartGameSpaceX);
			float deployedStartY = GameSpace.instance.GetWorldY(deployedStartGameSpaceY);
			deployedDualTargetLine.points3[0] = new Vector3(deployedStartX, deployedStartY, -0.01f);
			deployedDualTargetLine.points3[1] = new Vector3(deployedStartX + Mathf.Cos(angle) * distance, deployedStartY + Mathf.Sin(angle) * distance, -0.01f);
			deployedDualTargetLine.points3[2] = new Vector3(deployedStartX + Mathf.Cos(angle) * (distance - 10) + Mathf.Cos(angle + Mathf.PI / 2) * 8,
				deployedStartY + Mathf.Sin(angle) * (distance - 10) + Mathf.Sin(angle + Mathf.PI / 2) * 8, -0.01f);
			deployedDualTargetLine.points3[3] = new Vector3(deployedStartX + Mathf.Cos(angle) * (distance - 10) + Mathf.Cos(angle - Mathf.PI / 2) * 8,
				deployedStartY + Mathf.Sin(angle) * (distance - 10) + Mathf.Sin(angle - Mathf.PI / 2) * 8, -0.01f);
			deployedDualTargetLine.points3[4] = new Vector3(deployedStartX + Mathf.Cos(angle) * distance, deployedStartY + Mathf.Sin(angle) * distance, -0.01f);
			deployedDualTargetLine.Draw3D();
		}
		else
		{
			deployedDualTargetLine.active = false;
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		// Element name under which this unit is saved.
		return XMLHelper.WriteNode(doc, "Thor");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode elem = base.WriteXML(doc);
		// Keys written here must match those ReadXML reads back; the state is stored as its
		// integer value.
		XMLHelper.WriteNode(elem, "s", (int)currentState);
		XMLHelper.WriteNode(elem, "tX", targetX);
		XMLHelper.WriteNode(elem, "tY", targetY);
		XMLHelper.WriteNode(elem, "tbe", beamEnabled);
		XMLHelper.WriteNode(elem, "tse", sniperEnabled);
		XMLHelper.WriteNode(elem, "tlce", leftCannonEnabled);
		XMLHelper.WriteNode(elem, "tcce", centerCannonEnabled);
		XMLHelper.WriteNode(elem, "trce", rightCannonEnabled);
		XMLHelper.WriteNode(elem, "tran", transparent);
		XMLHelper.WriteNode(elem, "dSGSX", deployedStartGameSpaceX);
		XMLHelper.WriteNode(elem, "dSGSY", deployedStartGameSpaceY);
		XMLHelper.WriteNode(elem, "dFGSX", deployedFinishGameSpaceX);
		XMLHelper.WriteNode(elem, "dFGSY", deployedFinishGameSpaceY);
		return elem;
	}
	
	public override void ReadXML(XmlNode node)
	{
		// The state is read back as an integer, so the order of the State members must stay as
		// declared for saved games to load correctly.
		currentState = (State)Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
		// Mark reinstated states as "already built"
		if (currentState != State.Landed)
		{
			createFootprint = false;
		}
		
		// Need to set this first, because it clobbers the position otherwise
		base.ReadXML(node);
		
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		beamEnabled = XMLHelper.ReadBoolNode(node, "tbe");
		sniperEnabled = XMLHelper.ReadBoolNode(node, "tse");
		leftCannonEnabled = XMLHelper.ReadBoolNode(node, "tlce");
		centerCannonEnabled = XMLHelper.ReadBoolNode(node, "tcce");
		rightCannonEnabled = XMLHelper.ReadBoolNode(node, "trce");
		// Assigned through the property, so the transparent tint is applied when the flag turns
		// on.
		transparent = XMLHelper.ReadBoolNode(node, "tran");
		deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "dSGSX");
		deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "dSGSY");
		deployedFinishGameSpaceX = XMLHelper.ReadIntNode(node, "dFGSX");
		deployedFinishGameSpaceY = XMLHelper.ReadIntNode(node, "dFGSY");
		
		// Redraw so the restored deployed route shows its ghost and arrow.
		ShowIndicators();
	}
}
