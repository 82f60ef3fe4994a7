/*
 * Drives the ship marker in the galaxy system view as a state machine run each physics tick. It
 * circles the current target body, spins out of orbit toward a new one, flies straight to a point
 * on that body's orbit, and can spiral out and warp to another system. SetTarget and WarpToSystem
 * only change state and targets, while FixedUpdate does all motion, trail effects and warp timing,
 * and HandleSound follows the resulting state each tick. CreateShip and DestroyShip register and
 * clear the ship on SystemManager.instance, and FixedUpdate and SetTarget also update its
 * currentGalObject. WriteXML and ReadXML save and restore position, angles and targets, but warp
 * progress is reset on load.
 */
using System;
using UnityEngine;
using System.Xml;

public class GalShipManager : MonoBehaviour
{
	/// <summary>
	/// Units moved per FixedUpdate tick while travelling; also the distance at which the ship snaps
	/// onto the target's orbit.
	/// </summary>
	private const float TRAVEL_SPEED = 15f;
	private const float ORBIT_SPEED = 0.02f;
	/// <summary>
	/// Radians per tick when leaving orbit; AtExitPoint uses the same value in its tolerance, and
	/// HandleSound passes it as the sound fade time.
	/// </summary>
	private const float EXIT_ORBIT_SPEED = 0.2f;
	private const float ROTATE_SPEED = 10f;
	
	//local vars
	private PackedSprite sprite;
	
	/// <summary>
	/// NonSerialized keeps Unity from storing an inspector value, so it starts null.
	/// </summary>
	[System.NonSerialized]
	public GalObjectManager targetGalObj = null;
	/// <summary>
	/// Next body while in EXITING_ORBIT; moved into targetGalObj once AtExitPoint is true.
	/// </summary>
	private GalObjectManager upcomingTarget = null;
	
	private enum State
	{
		ORBITING,
		EXITING_ORBIT,
		TRAVELLING,
		AFTER_WARP
	}
	
	private State currentState = 0;
	
	/// <summary>
	/// Where the current trip began; the arrival point is chosen from the direction between it and
	/// the target, so it stays put during the trip.
	/// </summary>
	private float travelStartX;
	private float travelStartY;
	
	/// <summary>
	/// Non-null while warping out; it also makes SetTarget ignore requests.
	/// </summary>
	[System.NonSerialized]
	public string warpGUID = null;
	private int afterWarpCount = 0;
	/// <summary>
	/// Warp progress: raised by 2.5 per tick while warping out and lowered by 5 per tick while
	/// fading in; it scales orbit speed, beacon alpha and sound pitch.
	/// </summary>
	[System.NonSerialized]
	public float warpMultiple = 1;
	
	private AudioObject travelSound = null;
	
	private float _rotation;
	public float rotation
	{
		get{return _rotation;}
		// A negative value gets 360 added once (-30 becomes 330); values above 360 drop by 360
		// until at most 360, so 360 itself is kept.
		set{
			_rotation = value;
			
			if (_rotation < 0f)
				_rotation = 360f + _rotation;
			while (_rotation > 360f)
				_rotation -= 360f;
			
			transform.eulerAngles = new Vector3(0,0,_rotation);
		}
	}
	
	
	private float _orbitAngle;
	private float orbitAngle
	{
		get{return _orbitAngle;}
		// Wraps into [-π, π), e.g. 3.3 becomes about -2.98, so Mathf.Atan2 results can be assigned
		// directly.
		set
		{
			_orbitAngle = value;
			
			while (_orbitAngle >= Mathf.PI)
				_orbitAngle -= 2f*Mathf.PI;
			while (_orbitAngle < -Mathf.PI)
				_orbitAngle += 2f*Mathf.PI;
		}
	}
	
	public static GalShipManager CreateShip(Vector3 pos)
	{
		GalShipManager sm = ((GameObject)Instantiate(Resources.Load("GalShip"), pos, Quaternion.identity)).GetComponent<GalShipManager>();
		sm.gameObject.name = "GalShip";
		sm.transform.parent = UberFind.Find("Galaxy", "System").transform;
		
		SystemManager.instance.ship = sm;
		
		return sm;
	}
	
	public virtual void DestroyShip()
	{
		SystemManager.instance.ship = null;
		Destroy(gameObject);
	}
	
	public void Awake()
	{
		sprite = GetComponent<PackedSprite>();
	}
	
	/// <summary>
	/// Puts the ship in orbit around the sun and marks the sun as the current body; orbitAngle is
	/// left unchanged.
	/// </summary>
	public void BasicInit()
	{
		currentState = State.ORBITING;
		targetGalObj = SystemManager.instance.sun;
		SystemManager.instance.currentGalObject = targetGalObj;
	}
	
	public void Start()
	{
	}
	
	public void FixedUpdate()
	{
		float dX = 0;
		float dY = 0;
		float mag = 0;
		EffectManager e;
		
		// Shift+U while targeting a planet records its mission as COMPLETED with time 200000000,
		// but only if there is no record yet or its completionTime is 0.
		if (targetGalObj && targetGalObj is PlanetManager && Input.GetKeyDown(KeyCode.U))
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				string guid = ((PlanetManager)targetGalObj).GUID;
				MissionStats.MissionData data = MissionStats.GetData(guid);
				if (data == null || data.completionTime == 0)
					MissionStats.SetData(guid, MissionStats.MissionStatus.COMPLETED, 200000000);
			}
		}
		
		switch (currentState)
		{
				
		case State.ORBITING:
			// Warp-out: orbit speed grows with warpMultiple. Starting from 1 it reaches 101 after
			// 40 ticks, which switches to AFTER_WARP, while alpha (100-wm)/100 fades the sprite.
			if (warpGUID != null)
			{
				orbitAngle += ORBIT_SPEED*(warpMultiple+20);
				warpMultiple += 2.5f;
				
				// Fade out beacon
				float multiple = (100f-warpMultiple)/100f;
				sprite.SetColor(new Color(1f,1f,1f,multiple));
				
				// The 1.5-wide window is narrower than the 2.5 step, so the warp sound plays on
				// one tick at most; starting from 1 it hits at 81.
				if (warpMultiple >= 80 && warpMultiple < 81.5f)
					AudioController.Play("GalShipWarp");
				
				if (warpMultiple >= 100)
				{
					currentState = State.AFTER_WARP;
				}
				
				e = EffectManager.GetEffect("MoveTrail", transform.localPosition, new Vector3(1.5f,1.5f,1f), 0.025f);
				e.GetComponent<PackedSprite>().SetColor(new Color(0.3f,0.8f,1f));
			}
			else if (warpMultiple > 0)
			{
				// Fade-in: each tick lowers warpMultiple by 5 until it is no longer above 0. With
				// the default of 1 this branch runs once and leaves it at -4.
				if (warpMultiple >= 100)
					AudioController.Play("GalaxyShipEnter");
				
				orbitAngle += 0.04f*warpMultiple;
				warpMultiple -= 5f;
				
				// Fade in beacon
				float multiple = (100f-warpMultiple)/100f;
				sprite.SetColor(new Color(1f,1f,1f,multiple));
				
				e = EffectManager.GetEffect("MoveTrail", transform.localPosition, new Vector3(1.5f,1.5f,1f), 0.025f);
				e.GetComponent<PackedSprite>().SetColor(new Color(0.3f,0.8f,1f));
			}
			else
			{
				orbitAngle += ORBIT_SPEED;
			}
				
			if (targetGalObj != null)
			{
				SetCoords
				(	targetGalObj.transform.localPosition.x + Mathf.Cos(orbitAngle) * targetGalObj.DISTANCE_TO_ORBIT, 
					targetGalObj.transform.localPosition.y + Mathf.Sin(orbitAngle) * targetGalObj.DISTANCE_TO_ORBIT
				);
			}
			
			// Faces along the orbit tangent, angle + π/2 in degrees, e.g. orbitAngle 0 gives 90.
			rotation = ((orbitAngle+Mathf.PI/2f) / Mathf.PI) * 180f;
			
			// SetTarget clears currentGalObject, so it is restored here once the ship is orbiting
			// again.
			if (SystemManager.instance.currentGalObject == null)
				SystemManager.instance.currentGalObject = targetGalObj;
			
			break;
		// Same orbit placement as ORBITING but at 0.2 rad per tick, ten times the normal speed,
		// until the exit angle is reached.
		case State.EXITING_ORBIT:
			SetCoords
			(	targetGalObj.transform.localPosition.x + Mathf.Cos(orbitAngle) * targetGalObj.DISTANCE_TO_ORBIT, 
				targetGalObj.transform.localPosition.y + Mathf.Sin(orbitAngle) * targetGalObj.DISTANCE_TO_ORBIT
			);
			
			rotation = ((orbitAngle+Mathf.PI/2f) / Mathf.PI) * 180f;
			
			e = EffectManager.GetEffect("MoveTrail", transform.localPosition, new Vector3(1.5f,1.5f,1f), 0.025f);
			e.GetComponent<PackedSprite>().SetColor(new Color(0.3f,0.8f,1f));
			
			orbitAngle += EXIT_ORBIT_SPEED;
			
			if (AtExitPoint())
			{
				targetGalObj = upcomingTarget;
				upcomingTarget = null;
				travelStartX = transform.localPosition.x;
				travelStartY = transform.localPosition.y;
				currentState = State.TRAVELLING;
			}
			break;
		case State.TRAVELLING:
			dX = targetGalObj.transform.localPosition.x - transform.localPosition.x;
			dY = targetGalObj.transform.localPosition.y - transform.localPosition.y;
			mag = Mathf.Sqrt(dX*dX + dY*dY);
			
			// Heading is measured from the trip's start, not the current position, so the arrival
			// point does not drift as the ship moves.
			dX = targetGalObj.transform.localPosition.x - travelStartX;
			dY = targetGalObj.transform.localPosition.y - travelStartY;
			
			// The arrival point sits on the target's orbit circle 90° clockwise from that heading,
			// e.g. a heading straight up (π/2) gives angle 0, the point to the right of the
			// target.
			float angle = Mathf.Atan2(dY, dX) - Mathf.PI/2f;
			float x, y;
			
			x = targetGalObj.transform.localPosition.x + Mathf.Cos(angle) * targetGalObj.DISTANCE_TO_ORBIT;
			y = targetGalObj.transform.localPosition.y + Mathf.Sin(angle) * targetGalObj.DISTANCE_TO_ORBIT;
			
			RotateShip(x, y); // First turn towards target
			
			dX = x - transform.localPosition.x;
			dY = y - transform.localPosition.y;
			mag = Mathf.Sqrt(dX*dX + dY*dY);
			
			// Within one step: snap onto the orbit point, derive orbitAngle from the actual offset
			// to the target and resume orbiting from there.
			if (mag <= TRAVEL_SPEED)
			{
				SetCoords(x, y);
				
				dX = transform.localPosition.x - targetGalObj.transform.localPosition.x;
				dY = transform.localPosition.y - targetGalObj.transform.localPosition.y;
				orbitAngle = Mathf.Atan2(dY, dX);
				currentState = State.ORBITING;
			}
			else
			{
				// Otherwise move exactly TRAVEL_SPEED along the unit vector, e.g. offset (30, 40),
				// magnitude 50, moves by (9, 12).
				dX = (dX / mag) * TRAVEL_SPEED;
				dY = (dY / mag) * TRAVEL_SPEED;
				
				SetCoords(transform.localPosition.x + dX, transform.localPosition.y + dY);
			}
			
			e = EffectManager.GetEffect("MoveTrail", transform.localPosition, new Vector3(1.5f,1.5f,1f), 0.025f);
			e.GetComponent<PackedSprite>().SetColor(new Color(0.3f,0.8f,1f));
			break;
		case State.AFTER_WARP:
			// The jump runs only on the 30th tick; afterWarpCount is reset only in ReadXML.
			afterWarpCount ++;
			if (afterWarpCount == 30)
			{
				warpMultiple = 1;
				SectorManager.instance.currentStar = SectorManager.instance.GetStarByGUID(warpGUID);
				SaveGameManager.SaveSector();
				SystemManager.instance.FlyToSystem(warpGUID, true);
				SectorManager.instance.crossHairs.active = false;
			}
			
			break;
		}
		
		HandleSound();
	}
	
	public void WarpToSystem(string guid)
	{
		// Heads back to the sun unless already orbiting it; SetTarget must run before warpGUID is
		// set, because it returns early while a warp is pending.
		if (currentState != State.ORBITING || targetGalObj != SystemManager.instance.sun)
			SetTarget(SystemManager.instance.sun);
		
		warpGUID = guid;
	}
	
	public void SetTarget(GalObjectManager target, bool immediate=false)
	{
		if (warpGUID != null)
			return;
		
		// A non-immediate request from orbit goes through EXITING_ORBIT; an immediate one, or one
		// made while travelling, flies straight from the current spot.
		if (!immediate && (currentState == State.ORBITING || currentState == State.EXITING_ORBIT))
		{
			upcomingTarget = target;
			currentState = State.EXITING_ORBIT;
		}
		else
		{
			targetGalObj = target;
			travelStartX = transform.localPosition.x;
			travelStartY = transform.localPosition.y;
			currentState = State.TRAVELLING;
		}
		// Stays null until ORBITING sets it again.
		SystemManager.instance.currentGalObject = null;
	}
	
	
	private void HandleSound()
	{
		// The move loop plays while travelling, leaving orbit or warping out, and only while
		// SystemManager.instance.active is true.
		if (currentState == State.TRAVELLING || currentState == State.EXITING_ORBIT || (currentState == State.ORBITING && warpGUID != null))
		{
			if (SystemManager.instance.active)
			{
				if (travelSound == null)
				{
					travelSound = AudioController.Play("GalaxyShipMove");
					travelSound.FadeIn(EXIT_ORBIT_SPEED);
				}
				if (travelSound != null && currentState == State.ORBITING && warpGUID != null)
				{
					// Pitch rises with warp progress, e.g. wm 50 gives 1 + 0.5*3 = 2.5.
					travelSound.audio.pitch = 1f + warpMultiple/100f*3f;
				}
			}
			else // no sound if system not active
			{
				if (travelSound != null)
				{
					travelSound.Stop(EXIT_ORBIT_SPEED);
					travelSound = null;
				}
			}
		}
		else if (travelSound != null)
		{
			// Faded out once the ship is in a normal orbit or in AFTER_WARP.
			travelSound.Stop(EXIT_ORBIT_SPEED);
			travelSound = null;
		}
	}
	
	
	
	// Checks if ship is at the point where it should exit orbit
	private bool AtExitPoint()
	{
		// The exit angle is the direction to the next body minus π/2, the orbit position whose
		// tangent points at it. Both angles are moved into [0, 2π) before comparing, and the ±0.2
		// window is twice the per-tick step.
		float dX = upcomingTarget.transform.localPosition.x - targetGalObj.transform.localPosition.x;
		float dY = upcomingTarget.transform.localPosition.y - targetGalObj.transform.localPosition.y;
		float orbitDest = Mathf.Atan2(dY, dX);
		
		orbitDest -= Mathf.PI/2f;
		
		if (orbitDest < 0)
			orbitDest = 2f*Mathf.PI + orbitDest;
		
		float cAngle = orbitAngle;
		
		if (cAngle < 0)
			cAngle = 2f*Mathf.PI + cAngle;
		
		return Mathf.Abs(cAngle - orbitDest) <= EXIT_ORBIT_SPEED;
	}
	
	//Helper function for rotating ship around z axis
	private bool RotateShip(float tx, float ty, bool baseState=false)
	{
		//calculate angle

		float newRotation = 0;
		
		// baseState faces -90 degrees; otherwise the ship faces the direction to (tx, ty) in
		// degrees.
		if (baseState)
			newRotation = 0-90;
		else
		{
			float dX = tx - transform.localPosition.x;
			float dY = ty - transform.localPosition.y;
			newRotation = Mathf.Atan2(dY, dX) * 180f / Mathf.PI;
		}

		// The sign of Util.AngleSpan picks the turn direction; within ROTATE_SPEED the ship snaps
		// to the new angle and returns true.
		float diff = Util.AngleSpan(rotation, newRotation);
		
		float diffMag = diff<0?-diff:diff;
		
		if (diffMag < ROTATE_SPEED)
		{
			rotation = newRotation;
			return true;
		}
		
		if (diff < 0)
			rotation -= ROTATE_SPEED;
		else
			rotation += ROTATE_SPEED;
		
		return false;
	}
	
	//helper function for setting coords
	private void SetCoords(float x, float y)
	{
		transform.localPosition = new Vector3(x,y,-0.1f);
	}
	
	//saving/loading
	public XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "GalShip");
	}
	
	public XmlNode WriteXML(XmlNode doc)
	{
		XmlElement root = GetXMLRoot(doc);
		
		XMLHelper.WriteNode(root, "cX", transform.localPosition.x);
		XMLHelper.WriteNode(root, "cY", transform.localPosition.y);
		XMLHelper.WriteNode(root, "cZ", transform.localPosition.z);
		
		XMLHelper.WriteNode(root, "r", rotation);
		XMLHelper.WriteNode(root, "oa", orbitAngle);
		
		XMLHelper.WriteNode(root, "tsx", travelStartX);
		XMLHelper.WriteNode(root, "tsy", travelStartY);
		
		// State is stored as its enum integer.
		XMLHelper.WriteNode(root, "s", (int)currentState);
		
		if (warpGUID != null)
			XMLHelper.WriteNode(root, "wg", warpGUID);
		
		XMLHelper.WriteNode(root, "wm", warpMultiple);
		XMLHelper.WriteNode(root, "awc", afterWarpCount);
		
		if (targetGalObj != null)
			XMLHelper.WriteNode(root, "cgo", targetGalObj.GUID);
		
		if (upcomingTarget != null)
			XMLHelper.WriteNode(root, "ugo", upcomingTarget.GUID);
		
		return root;
	}
	
	public void ReadXML(XmlNode node)
	{
		if (node == null)
			return;
		
		float x = XMLHelper.ReadFloatNode(node, "cX");
		float y = XMLHelper.ReadFloatNode(node, "cY");
		float z = XMLHelper.ReadFloatNode(node, "cZ");
		transform.localPosition = new Vector3(x,y,z);
		
		rotation = XMLHelper.ReadFloatNode(node, "r");
		orbitAngle = XMLHelper.ReadFloatNode(node, "oa");

		travelStartX = XMLHelper.ReadFloatNode(node, "tsx");
		travelStartY = XMLHelper.ReadFloatNode(node, "tsy");
		
		// Warp progress is not restored: the warp fields are reset, and a ship saved in AFTER_WARP
		// resumes as a plain orbit.
		currentState = (State)Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
		
		warpGUID = null;
		warpMultiple = 1;
		afterWarpCount = 0;
		
		if (currentState == State.AFTER_WARP)
			currentState = State.ORBITING;
		
		// Targets are stored by GUID and resolved through SystemManager.instance; a missing tag
		// leaves the target null.
		if (XMLHelper.NodeExists(node, "cgo"))
			targetGalObj = SystemManager.instance.GetGalObjectByGUID(XMLHelper.ReadStringNode(node, "cgo"));
		else
			targetGalObj = null;
		
		if (XMLHelper.NodeExists(node, "ugo"))
			upcomingTarget = SystemManager.instance.GetGalObjectByGUID(XMLHelper.ReadStringNode(node, "ugo"));
		else
			upcomingTarget = null;
	}
}
