/*
 * Moves a ship sprite on the galaxy map with a per-frame state machine. The ship orbits its
 * current world, and when it is given a target it centres on the world, turns toward each hop and
 * flies hop by hop, then drifts back into orbit. SetTargetWorld starts a trip, and
 * CalculateNextWorld picks each hop from GalaxyPathFinder's path. ExitToSector and EnterSector run
 * wormhole animations that reshape the sprite's mesh vertices; an exit ends by loading the
 * "Galaxy" level. WriteXML and ReadXML save and restore position, heading, state, worlds by UID,
 * turn speed and orbit angle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GalaxyShipManager : MonoBehaviour
{
	private enum State 
	{
		ORBITING, CENTERING, ROTATING, TRAVELLING, EXITING, WORMHOLE_EXIT_SECTOR, WORMHOLE_ENTER_SECTOR
	}
	
	private enum WormholeState
	{
		ROTATING, WARPING, FLASHING
	}
	
	/// <summary>
	/// Selects the branch Update runs each frame. The public entry points and the XML loader change
	/// it, and it must agree with nextWorld and targetWorld.
	/// </summary>
	private State currentState = State.ORBITING;
	private WormholeState currentWormholeState = WormholeState.ROTATING;
	
	[System.NonSerialized]
	public WorldManager currentWorld;
	private WorldManager nextWorld;
	
	private WorldManager targetWorld;
	private int wormholeUpdateCount = 0;
	
	private int sectorToExitTo; //this is the sector that we selected in the UI that we want to travel to. when we get to the wormhole in the current system we actually jump
	private State stateBeforeWormhole = State.ORBITING;  //state we were in before jumping into the wormhole
	
	/// <summary>
	/// Orbit radius in local units. The exit point and the wormhole entry point also sit this far
	/// along +x from the world.
	/// </summary>
	public const float ORBIT_DISTANCE = 30f;
	private const float ORBIT_SPEED = 0.01f;	
	
	private const float CENTER_SPEED = 2f;
	private const float EXIT_SPEED = 2f;
	private const float TRAVEL_SPEED = 20f;
	private const int EXIT_TIME = 60;
	private const int EXIT_INITIAL_DELAY = 30;
	private const int ENTER_TIME = 60;
	private const int ENTER_INITIAL_DELAY = 30;
	
	private AudioObject travelSound;
	
	private float orbitAngle = 0f;
	float _rotation = 0f;
	
	/// <summary>
	/// Degrees turned per rotation step. Centering and exiting set it to TRAVEL_SPEED (20);
	/// travelling sets it to 360, so any turn span under 360 degrees completes in one step.
	/// </summary>
	float ROTATE_SPEED = 30f;

	public float rotation
	{
		get
		{
			return _rotation;
		}
		set
		{
			// Normalises the heading before applying it as the z Euler angle. For example -30
			// becomes 330 and 725 becomes 5; a value of exactly 360 is kept.
			_rotation = value;
			if (_rotation < 0f) _rotation = 360f + _rotation;
			while (_rotation > 360f) _rotation -= 360f;
			transform.eulerAngles = new Vector3(0f, 0f, _rotation);
		}
	}
	
	// Use this for initialization
	void Awake () 
	{
	}
	
	void Start()
	{	
	}
	
	float warpDeltaX = 0.9f;
	float warpDeltaY = 0.8f;
	
	int warpUpdateCount = 0;
	
	// Update is called once per frame
	void Update () 
	{
		float dx = 0f;
		float dy = 0f;
		float dist = 0f;
		
		switch(currentState)
		{
		case State.ORBITING:
			// orbitAngle is in radians and drops by 0.01 each frame, so the ship circles
			// clockwise. The heading is the angle minus 90 degrees, which is the clockwise
			// tangent: angle 0 gives -90, stored as 270.
			SetCoords( currentWorld.transform.localPosition.x + Mathf.Cos(orbitAngle) * ORBIT_DISTANCE, 
						currentWorld.transform.localPosition.y + Mathf.Sin(orbitAngle) * ORBIT_DISTANCE);
			rotation = (orbitAngle- (Mathf.PI/2f)) / Mathf.PI * 180f;
			
			orbitAngle -= ORBIT_SPEED;
			
			// Restores the world that SetTargetWorld cleared when the ship left orbit.
			if (GalaxySpace.instance.currentWorld == null)
			{
				GalaxySpace.instance.currentWorld = currentWorld;	
			}
			break;
			
		case State.CENTERING:
		
			ROTATE_SPEED = TRAVEL_SPEED;
		
			dx = currentWorld.transform.localPosition.x - transform.localPosition.x;
			dy = currentWorld.transform.localPosition.y - transform.localPosition.y;
			
			dist = Mathf.Sqrt(dx*dx + dy*dy);

			// Snaps to the centre once it is within one step, so the ship never overshoots. It
			// then either heads for the first hop or returns to orbit when no hop exists.
			if (dist <= CENTER_SPEED)
			{
				SetCoords(currentWorld.transform.localPosition.x, currentWorld.transform.localPosition.y);
				
				WorldManager world = CalculateNextWorld();
				if (world == null)
				{
					nextWorld = null;
					currentState = State.EXITING;
				} else
				{
					nextWorld = world;
					currentState = State.ROTATING;	
				}
			} else
			{
				// Scales the offset to a unit vector times CENTER_SPEED, giving a fixed step of 2
				// units per frame.
				dx = (dx/dist) * CENTER_SPEED;
				dy = (dy/dist) * CENTER_SPEED;
				SetCoords( transform.localPosition.x + dx, transform.localPosition.y + dy);
			}
			
			RotateTowardsNextWorld();
			break;
			
		case State.ROTATING:
			if (nextWorld == null)
			{
				currentState = State.EXITING;
			} else if (RotateTowardsNextWorld())
			{
				currentState = State.TRAVELLING;
			}
			
			break;
			
		case State.TRAVELLING:
			
			ROTATE_SPEED = 360f;
						
			dx = nextWorld.transform.localPosition.x - transform.localPosition.x;
			dy = nextWorld.transform.localPosition.y - transform.localPosition.y;
		
			dist = Mathf.Sqrt(dx*dx + dy*dy);
		
			// On arrival currentWorld advances one hop. If this was not the target, the next hop
			// is chosen at once; the ship stays TRAVELLING when the single turn step already lines
			// it up.
			if (dist <= TRAVEL_SPEED)
			{
				SetCoords(nextWorld.transform.localPosition.x, nextWorld.transform.localPosition.y);
				currentWorld = nextWorld;
				
				if (currentWorld == targetWorld)
				{
					currentState = State.EXITING;
				} else
				{
					WorldManager world = CalculateNextWorld();
					if (world == null)
					{
						nextWorld = null;
						currentState = State.EXITING;
					} else
					{
						nextWorld = world;
						if (!RotateTowardsNextWorld())
						{
							currentState = State.ROTATING;
						}
					}
				}
			} else
			{
				dx = (dx/dist) * TRAVEL_SPEED;
				dy = (dy/dist) * TRAVEL_SPEED;
				SetCoords( transform.localPosition.x + dx, transform.localPosition.y + dy);
			}
			// Spawns a trail effect on every travelling frame.
			EffectManager effect = EffectManager.GetEffect("MoveTrail", transform.localPosition, new Vector3(1.5f, 1.5f, 1f), 0.025f);
			effect.GetComponent<PackedSprite>().SetColor(new Color(0.3f,0.8f,1f));
			break;
			
		case State.EXITING:
			
			ROTATE_SPEED = TRAVEL_SPEED;
			
			// Aims for the orbit point at angle 0, the point where ORBITING resumes once
			// orbitAngle is reset to 0.
			dx = (currentWorld.transform.localPosition.x + ORBIT_DISTANCE) - transform.localPosition.x;
			dy = currentWorld.transform.localPosition.y - transform.localPosition.y;
			
			dist = Mathf.Sqrt(dx*dx + dy*dy);

			if (dist <= CENTER_SPEED)
			{
				SetCoords(currentWorld.transform.localPosition.x + ORBIT_DISTANCE, currentWorld.transform.localPosition.y);
				currentState = State.ORBITING;
				orbitAngle = 0f;
				
				GalaxySpace.instance.currentWorld = currentWorld;
			} else
			{
				dx = (dx/dist) * CENTER_SPEED;
				dy = (dy/dist) * CENTER_SPEED;
				SetCoords( transform.localPosition.x + dx, transform.localPosition.y + dy);
			}
			
			// baseState turns toward -90, the orbit heading at angle 0. This only happens while
			// nextWorld is still set, because the method returns early on null.
			RotateTowardsNextWorld(true);
			break;
			
		case State.WORMHOLE_EXIT_SECTOR:
			// Wormhole exit runs in three phases. The ship first turns toward the world's centre,
			// then plays the warp mesh animation, then flashes and loads the level.
			if (currentWormholeState == WormholeState.ROTATING)
			{
				if (RotateShip(currentWorld.transform.localPosition.x, currentWorld.transform.localPosition.y))
				{
					currentWormholeState = WormholeState.WARPING;	
					// Resets the call counter that WarpShip uses to pick its animation phase.
					warpUpdateCount = 0;
				}
			} else if (currentWormholeState == WormholeState.WARPING)
			{
				if (WarpShip(true))
				{
					currentWormholeState = WormholeState.FLASHING;
					
					renderer.enabled = false;
					
					EffectManager.GetEffect("GalaxyWormholeFlash", currentWorld.transform.localPosition + new Vector3(0f, 0f, -0.1f), new Vector3(1f, 1f, 1f), 0.05f);	
					AudioController.Play("GalaxyShipExit");
				}
			} else if (currentWormholeState == WormholeState.FLASHING)
			{
				// After about 30 flash frames, stores the chosen sector and the entry flag in
				// GalaxySpace statics. It then reloads the "Galaxy" level, where EnterSector is
				// expected to pick them up.
				if (wormholeUpdateCount > 30)
				{
					GalaxySpace.sectorUID = sectorToExitTo;
					
					GalaxySpace.wormHoleEntry = true;
					Application.LoadLevel("Galaxy");
				}
				wormholeUpdateCount++;
			}
			break;
		
		case State.WORMHOLE_ENTER_SECTOR:
			// Entry runs the warp-in animation, turns to -90, then resumes orbiting from the point
			// EnterSector placed the ship at.
			if (currentWormholeState == WormholeState.WARPING)
			{
				if (WarpShip(false))
				{
					currentWormholeState = WormholeState.ROTATING;	
				}
			} else if (currentWormholeState == WormholeState.ROTATING)
			{
				if (RotateShip(0f, 0f, true))
				{
					currentState = State.ORBITING;
				}
			}
			break;
		}	
		
		
		HandleSound(); 
	}
	
	void HandleSound()
	{
		// Starts the move sound with a fade-in only once per trip, and fades it out when any other
		// state begins.
		if (this.currentState == State.TRAVELLING)
		{
			if (travelSound == null)
			{
				travelSound = AudioController.Play("GalaxyShipMove");
				travelSound.FadeIn(0.2f);
			}
		} else
		{
			if (travelSound != null)
			{
				travelSound.Stop(0.2f);
				travelSound = null;	
			}
		}
	}
	
	
	/// <summary>
	/// Takes the path entry after the first as the next hop. The result is null when there is no
	/// path or the path has only one entry.
	/// </summary>
	WorldManager CalculateNextWorld()
	{
		List<WorldManager> path = GalaxyPathFinder.GetTravelPath(currentWorld, targetWorld);
		
		if (path != null)
		{
			if (path.Count > 1)
			{
				return path[1];
			}
		}
		
		return null;
	}
	
	public void SetCoords(float x, float y)
	{
		// Always writes z as -0.1, whatever the caller's depth.
		transform.localPosition = new Vector3(x, y, -0.1f);
	}
	
	/// <summary>
	/// Edits the four sprite mesh vertices once per call and pushes them with UpdateVerts. It
	/// returns true once more than 20 calls have run since warpUpdateCount was last reset. When
	/// leaving, calls 0–15 stretch the quad and later calls slide vertices 0 and 1 by 5.4 units in
	/// x per call.
	/// </summary>
	bool WarpShip(bool leave)
	{       
        ISpriteMesh spriteMesh = GetComponent<PackedSprite>().spriteMesh;
        Vector3[] verts = spriteMesh.vertices;
		
		if (leave)
		{
			if (warpUpdateCount <= 15)
			{
	            verts[0].y -= warpDeltaY;
	            verts[1].y += warpDeltaY;            
	            verts[2].x += warpDeltaX;
				verts[2].y += warpDeltaY;
	            verts[3].x += warpDeltaX;
	            verts[3].y -= warpDeltaY;
			} else
			{
				verts[0].x += warpDeltaX*6f;
				verts[1].x += warpDeltaX*6f;
			}
		} else
		{
			// Entry starts from a small quad at x -32 to -28, y -2 to 2. The quad is built only on
			// the first call after the counter is reset.
			if (warpUpdateCount == 0)
			{
				verts[0].x = -32f;
				verts[0].y = 2f;
				verts[1].x = -32f;
				verts[1].y = -2f;            
				verts[2].x = -28f;
				verts[2].y = -2f;
				verts[3].x = -28f;
				verts[3].y = 2f;
			}
			
			// This local value of 15 shadows the class constant ENTER_TIME (60) inside this
			// method.
			int ENTER_TIME = 15;
			float startX = 24f;
			
			if (warpUpdateCount < ENTER_TIME) //0 - 15
			{
				// stepX is 52/15 ≈ 3.47 and stepY is 22/15 ≈ 1.47. After 15 calls vertices 2 and 3
				// reach x 24, and vertex 0 reaches y 24 while vertex 1 reaches -24. Later calls
				// move vertices 0 and 1 right by 1.6 each.
				float stepX = (startX + ORBIT_DISTANCE - 2f) / 15f;
				float stepY = (startX - 2f) / ENTER_TIME;
				verts[0].y += stepY;
				verts[1].y -= stepY;            
				verts[2].x += stepX;
				verts[2].y -= stepY;
				verts[3].x += stepX;
				verts[3].y += stepY;
			} else
			{
				float stepX = (32f - startX) / 5f;
				verts[0].x += stepX;
				verts[1].x += stepX;
			}
		}
		spriteMesh.UpdateVerts();
		
		warpUpdateCount++;
		
		return (warpUpdateCount > 20);
	}
	
	/// <summary>
	/// Turns one ROTATE_SPEED step toward the bearing of nextWorld, or toward -90 when baseState is
	/// set. The direction comes from the sign of Util.AngleSpan. It snaps and returns true when the
	/// remaining span is under one step.
	/// </summary>
	bool RotateTowardsNextWorld(bool baseState = false)
	{
		if (nextWorld == null) return false;
		
		float targetAngle;
		
		//check base state first
		if (baseState)
		{
			targetAngle = -90f;
		} else
		{
			float dx = nextWorld.transform.localPosition.x - transform.localPosition.x;
			float dy = nextWorld.transform.localPosition.y - transform.localPosition.y;
		
			targetAngle = Mathf.Atan2(dy, dx) * 180f / Mathf.PI;
		}
		
		float angle = Util.AngleSpan(rotation, targetAngle);
		
		float angleAbs = (angle < 0f ? -angle : angle);
		
		if (angleAbs < ROTATE_SPEED)
		{
			rotation = targetAngle;
			return true;
		} else
		{
			if (angle < 0f)
			{			
				rotation -= ROTATE_SPEED;
			} else
			{
				rotation += ROTATE_SPEED;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Uses the same stepping as RotateTowardsNextWorld, but aims at a given point and works
	/// without any nextWorld.
	/// </summary>
	bool RotateShip(float tx, float ty, bool baseState = false)
	{
		float targetAngle;
		
		//check base state first
		if (baseState)
		{
			targetAngle = -90f;
		} else
		{
			float dx = tx - transform.localPosition.x;
			float dy = ty - transform.localPosition.y;
		
			targetAngle = Mathf.Atan2(dy, dx) * 180f / Mathf.PI;
		}
		
		float angle = Util.AngleSpan(rotation, targetAngle);
		
		float angleAbs = (angle < 0f ? -angle : angle);
		
		if (angleAbs < ROTATE_SPEED)
		{
			rotation = targetAngle;
			return true;
		} else
		{
			if (angle < 0f)
			{			
				rotation -= ROTATE_SPEED;
			} else
			{
				rotation += ROTATE_SPEED;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Places the ship at the orbit start point with heading 0 and starts the warp-in. currentWorld
	/// must already be set.
	/// </summary>
	public void EnterSector()
	{
		wormholeUpdateCount = 0;
		stateBeforeWormhole = currentState;
		currentState = State.WORMHOLE_ENTER_SECTOR;
		currentWormholeState = WormholeState.WARPING;
		
		rotation = 0f;
		orbitAngle = 0f;
		SetCoords( currentWorld.transform.localPosition.x + ORBIT_DISTANCE, currentWorld.transform.localPosition.y);
	}
	
	/// <summary>
	/// Only records the sector here; Update then runs the turn, warp and flash before the level
	/// reloads.
	/// </summary>
	public void ExitToSector(int sector)
	{	
		wormholeUpdateCount = 0;
		stateBeforeWormhole = currentState;
		currentState = State.WORMHOLE_EXIT_SECTOR;
		sectorToExitTo = sector;
	}
	
	/// <summary>
	/// Leaves orbit only from ORBITING or EXITING. In flight, the new target is used when the ship
	/// next reaches a world. When no hop exists, a ship that is centering or rotating goes back to
	/// orbit.
	/// </summary>
	public void SetTargetWorld(WorldManager wm)
	{
		targetWorld = wm;
		
		WorldManager next = CalculateNextWorld();
		
		if (next != null)
		{
			if ( (currentState == State.ORBITING) || (currentState == State.EXITING) )
			{
				currentState = State.CENTERING;
				AudioController.Play("GalaxyShipCentering");
				
				//start for next world in the path
				nextWorld = next;
				
				// Clearing this marks the ship as not at any world until it orbits again.
				GalaxySpace.instance.currentWorld = null;
			}
		} else
		{
			//this is already the target
			if ((currentState == State.CENTERING) || (currentState == State.ROTATING))
			{
				currentState = State.EXITING;
			}
		}
	}
	
	public XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "GalaxyShip");
	}
	
	public XmlNode WriteXML(XmlNode doc)
	{
		XmlElement spriteBase = GetXMLRoot(doc);
		
		XMLHelper.WriteNode( spriteBase, "cX", transform.localPosition.x);
		XMLHelper.WriteNode( spriteBase, "cY", transform.localPosition.y);
		XMLHelper.WriteNode( spriteBase, "cZ", transform.localPosition.z);
		
		XMLHelper.WriteNode( spriteBase, "r", rotation);
		
		// A pending wormhole exit is saved as the state before it, and the live state is also
		// changed. States are written as integers, so reordering the State enum changes what saved
		// numbers mean.
		if (currentState == State.WORMHOLE_EXIT_SECTOR)
		{
			currentState = stateBeforeWormhole;
		}
		XMLHelper.WriteNode( spriteBase, "s", (int)currentState);
		
		// Unlike nextWorld and targetWorld, currentWorld is written without a null check.
		XMLHelper.WriteNode( spriteBase, "cw", currentWorld.worldUID);
				
		if (nextWorld != null)
		{
			XMLHelper.WriteNode( spriteBase, "nw", nextWorld.worldUID);
		}
		
		if (targetWorld != null) 
		{
			XMLHelper.WriteNode( spriteBase, "tw", targetWorld.worldUID);
		}
		XMLHelper.WriteNode( spriteBase, "RS", ROTATE_SPEED);
		XMLHelper.WriteNode( spriteBase, "oa", orbitAngle);
		
		return spriteBase;
	}
	
	public void ReadXML( XmlNode node)
	{
		float x = XMLHelper.ReadFloatNode(node, "cX");
		float y = XMLHelper.ReadFloatNode(node, "cY");
		float z = XMLHelper.ReadFloatNode(node, "cZ");
		transform.localPosition = new Vector3(x, y, z);
		
		rotation = XMLHelper.ReadFloatNode(node, "r");
		
		currentState = (State)System.Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
		
		// Wormhole states are never resumed from a save; they load as ORBITING.
		if ((currentState == State.WORMHOLE_EXIT_SECTOR) || (currentState == State.WORMHOLE_ENTER_SECTOR))
		{
			currentState = State.ORBITING;
		}
		
		// Worlds are looked up by UID, so they must already be registered with WorldManager before
		// this is read.
		currentWorld = WorldManager.GetWorldByUID( XMLHelper.ReadIntNode(node, "cw"));
		
		if (XMLHelper.NodeExists(node, "nw"))
		{
			nextWorld = WorldManager.GetWorldByUID( XMLHelper.ReadIntNode(node, "nw"));
		} else
		{
			nextWorld = null;
		}
		
		if (XMLHelper.NodeExists(node, "tw"))
		{
			targetWorld = WorldManager.GetWorldByUID( XMLHelper.ReadIntNode(node, "tw"));
		} else
		{
			targetWorld = null;
		}
		ROTATE_SPEED = XMLHelper.ReadFloatNode(node, "RS");
		orbitAngle = XMLHelper.ReadFloatNode(node, "oa");
	}
}
