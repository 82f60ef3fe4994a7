/*
 * Runs a supply drone that carries one resource from its landing pad to a target cell and then
 * serves as a remote source there. GameUpdate steps a state machine each tick: Landed, then
 * TakingOff (climb while turning), then Flying (turn and advance until within one step of the
 * target), then Landing (descend to baseHeight), then Landed again. FlyTo sets the target and
 * starts the cycle, loading from the pad first when it leaves while landed. A drone landed away
 * from its pad joins the network: packets and AC are drawn through the Dispatch and CanSupply
 * methods, while ore and energy are pushed each tick, and an empty drone flies home after a wait.
 * WriteXML and ReadXML save the flight state and link back to the pad by its UID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class SupplyDroneManager : UnitManager, IPacketACDispatcher, IPacketDispatcher
{
	/// <summary>
	/// Flight phases driven by GameUpdate; they are saved as ints, so reordering the members
	/// changes how saved games load.
	/// </summary>
	public enum State{
		Landed, TakingOff, Flying, Landing, AbortLanding,
	};
	
	/// <summary>
	/// Ticks ore dispatch pauses after finding neither a landing pad nor a refinery to send to.
	/// </summary>
	private const int ORE_QUELL_TIME = 30;
	/// <summary>
	/// Ticks between ore packets; see DispatchPacketOre for the resulting send rate.
	/// </summary>
	private const int ORE_COOL_DOWN = 5;
	/// <summary>
	/// Ticks an empty drone waits away from its pad before it flies home; takeOffTimer counts up to
	/// this.
	/// </summary>
	private const int RETURN_TAKEOFF_TIME = 45;

	private SupplyDroneLandingPadManager.RESOURCE_TYPE _currentResourceType;
	/// <summary>
	/// The setter also tints the sprite by type, so sprite must already be cached by Awake before
	/// anything assigns this.
	/// </summary>
	public SupplyDroneLandingPadManager.RESOURCE_TYPE currentResourceType{
		get{return _currentResourceType;}
		set{
			_currentResourceType = value;
			if(_currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET)
				sprite.SetColor(new Color(0.8f, 0.8f, 0.8f));
			else if(_currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC)
				sprite.SetColor(new Color(0.5f, 0.8f, 0.8f));
			else if(_currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE)
				sprite.SetColor(new Color(0.8f, 0.8f, 0.5f));
			else if(_currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY)
				sprite.SetColor(new Color(.5f, 1f, .5f));
		}
	}
		
	/// <summary>
	/// Set of units reached from this drone over paths, filled by UpdateConnectedUnits; null means
	/// it has not been built yet.
	/// </summary>
	[NonSerialized]
	public HashSet<UnitManager> connectedUnits;
	
	private int targetGameSpaceX, targetGameSpaceY;
	private float targetX, targetY;
	/// <summary>
	/// Anti-circling guard: Move adds up turning done without facing the target in
	/// safetyCounterTurn, and past 400 degrees it sets this counter so the drone flies straight for
	/// OVERRIDE_STRAIGHT_TIME ticks, skipping Rotate.
	/// </summary>
	private int safetyStraightOverrideCounter;
	[NonSerialized]
	public float safetyCounterTurn;
	
	protected float maxAltitudeMultiple = 1f;
	/// <summary>
	/// Angle and distance CreateTrail uses to place the two trail puffs behind the drone while
	/// flying.
	/// </summary>
	protected float trailDisplacementAngle;
	protected float trailDisplacementDistance;
	
	[NonSerialized]
	private int OVERRIDE_STRAIGHT_TIME = 72;
	private float PZ_MOVE_SPEED_MOD = 3;
	private float PZ_ROT_SPEED_MOD = 3;
	private int oreRefineryIndex;
	private int oreQuell;
	private int oreCoolDown;
	
	/// <summary>
	/// Degrees turned per tick: 6 normally, 18 when the pad is over a PZ; Rotate adds the tech
	/// move-speed count on top.
	/// </summary>
	public float ROT_SPEED{
		get{
			if(!landingPadManager.overPZ)
				return 6f;
			return 6 * PZ_ROT_SPEED_MOD;
		}
	}
	/// <summary>
	/// Distance moved per tick: 1.5 normally, 4.5 over a PZ; Move adds half the tech move-speed
	/// count on top.
	/// </summary>
	public float MOVE_SPEED{
		get{
			if(!landingPadManager.overPZ)
				return 1.5f;
			return 1.5f * PZ_MOVE_SPEED_MOD;
		}
	}
	
	private PackedSprite sprite;
	
	[NonSerialized]
	public SupplyDroneLandingPadManager landingPadManager;
	protected float takeoffSpeed = 1f;
	protected float landSpeed = 1f;
	private int takeOffTimer;
	
	[NonSerialized]
	public State currentState;
	
	private GameObject indicationIndicator;
	private bool _indicated;
	/// <summary>
	/// The indicator is created or destroyed only when the value changes; it is parented to the
	/// drone at z -0.1 so it draws in front of the sprite.
	/// </summary>
	public bool indicated{
		get{return _indicated;}
		set{
			if(!_indicated && value){
				if(indicationIndicator != null)
					Destroy(indicationIndicator);
				indicationIndicator = (GameObject)Instantiate(Resources.Load("SelectionIndicator"));
				indicationIndicator.transform.parent = transform;
				indicationIndicator.transform.localPosition = new Vector3(0, 0, -0.1f);
			}else if(_indicated && !value){
				if(indicationIndicator != null)
					Destroy(indicationIndicator);
				indicationIndicator = null;
			}
			_indicated = value;
		}
	}
	
	/// <summary>
	/// Caching the sprite here lets the currentResourceType setter tint it later.
	/// </summary>
	public override void Awake() {
		base.Awake();
		sprite = GetComponent<PackedSprite>();
	}
	// Use this for initialization
	public override void Start () {
		GameSpace.instance.supplyDrones.Add(this);
		base.Start();
		MAX_AMMO = landingPadManager.MAX_AMMO;
		if(landingPadManager.overPZ){
			transform.Find("UnitGlow").gameObject.SetActive(true);
		}else{
			transform.Find("UnitGlow").gameObject.SetActive(false);
		}
	}
	
	public override void GameUpdate () {
		base.GameUpdate();
		// Cleared every tick and set true only when landed away from the pad, so creeper cannot
		// damage the drone while it flies or sits on its pad.
		creeperDamages = false;
		switch(currentState){
		case State.Landed:
			if(gameSpaceX == landingPadManager.gameSpaceX && gameSpaceY == landingPadManager.gameSpaceY){
				// Relaunch needs pad plus drone stock to fill a load, a deploy start (-1 means
				// none) and a squared distance of at least 9. Example: pad (10,10), start (12,11)
				// gives 4+1=5, so it stays; start (10,13) gives 9, so it flies.
				if(landingPadManager.ammo + landingPadManager.ammoAC + ammo >= MAX_AMMO
					&& landingPadManager.deployedStartGameSpaceX != -1 && landingPadManager.deployedStartGameSpaceY != -1){
					int dx = landingPadManager.gameSpaceX - landingPadManager.deployedStartGameSpaceX;
					int dy = landingPadManager.gameSpaceY - landingPadManager.deployedStartGameSpaceY;
					int dist = dx * dx + dy * dy;
					if(dist >= 9){
						FlyTo(landingPadManager.deployedStartGameSpaceX, landingPadManager.deployedStartGameSpaceY);
					}
				}
			}else{
				creeperDamages = true;
				// Empty away from the pad: the timer counts each tick, and once it reaches 45 the
				// drone heads home and the timer restarts, reading 1 after this tick.
				if(ammo <= 0.0001f){
					//return to landing pad since we are out of ammo
					if(landingPadManager != null && takeOffTimer >= RETURN_TAKEOFF_TIME){
						FlyTo(landingPadManager.gameSpaceX, landingPadManager.gameSpaceY);
						takeOffTimer = 0;
					}
					takeOffTimer++;
				}else if(enabled && armed){
					if(currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE){
						DispatchPacketOre();
					}else if(currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY){
						DispatchEnergy();
					}
				}
			}
			break;
		case State.TakingOff:
			// coordZ falls as the drone rises; it climbs one unit per tick, clamps at the cruise
			// height, and turns toward the target while climbing.
			coordZ--;
			if(-coordZ >= MAX_ALTITUDE * maxAltitudeMultiple){
				coordZ = -MAX_ALTITUDE * maxAltitudeMultiple;
				currentState = State.Flying;
			}else{
				Rotate(false);
			}
			CreateTrail(false);
			break;
		case State.Flying:
			// Move returns true once the drone has snapped onto the target, which starts the
			// descent.
			if(Move())
				currentState = State.Landing;
			CreateTrail(true);
			break;
		case State.Landing:
			// Clearing the ore timers on touchdown lets ore dispatch begin on the next landed
			// tick.
			coordZ++;
			if(coordZ >= baseHeight){
				coordZ = baseHeight;
				currentState = State.Landed;
				oreCoolDown = 0;
				oreQuell = 0;
				// Only a drone landed away from its pad joins the network; on the pad it stays
				// disconnected.
				if(!OnPad()){
					CONNECTABLE = true;
					HookUp();
				}
				// If the pad switched resource type during the trip, the carried load is discarded
				// before the drone adopts the pad's type.
				if(currentResourceType != landingPadManager.currentResourceType)
					ammo = 0;
				currentResourceType = landingPadManager.currentResourceType;
			}
			break;
		}
	}
	
	private void AcquireAmmo(){
		// Runs only on the pad and fills up to MAX_AMMO with min(space left, pad stock). Example:
		// MAX_AMMO 20, ammo 5, pad stock 8 gives a transfer of 8, ammo 13 and pad stock 0.
		if(gameSpaceX == landingPadManager.gameSpaceX && gameSpaceY == landingPadManager.gameSpaceY){
			if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET && ammo < MAX_AMMO){
				float spaceNeeded = MAX_AMMO - ammo;
				float ammoTransfered = (spaceNeeded <= landingPadManager.ammo)? spaceNeeded: landingPadManager.ammo;
				ammo += ammoTransfered;
				landingPadManager.ammo -= ammoTransfered;
				currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;
			}else if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC && ammo < MAX_AMMO){
				float spaceNeeded = MAX_AMMO - ammo;
				float ammoTransfered = (spaceNeeded <= landingPadManager.ammoAC)? spaceNeeded: landingPadManager.ammoAC;
				ammo += ammoTransfered;
				landingPadManager.ammoAC -= ammoTransfered;
				currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.AC;
			}else if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE && ammo < MAX_AMMO){
				float spaceNeeded = MAX_AMMO - ammo;
				float ammoTransfered = (spaceNeeded <= landingPadManager.ammo)? spaceNeeded: landingPadManager.ammo;
				ammo += ammoTransfered;
				landingPadManager.ammo -= ammoTransfered;
				currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE;
			}else if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY && ammo < MAX_AMMO){
				float spaceNeeded = MAX_AMMO - ammo;
				float ammoTransfered = (spaceNeeded <= landingPadManager.ammo)? spaceNeeded: landingPadManager.ammo;
				ammo += ammoTransfered;
				landingPadManager.energyManager.energyStash -= ammoTransfered;
				currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY;
			}
		}
	}
	
	/// <summary>
	/// True only for a drone landed away from a live pad, enabled and armed, carrying packets with
	/// at least one whole unit.
	/// </summary>
	public bool CanSupplyPackets(){
		return currentState == State.Landed && landingPadManager != null && !landingPadManager.destroyed 
			&& enabled && armed && (gameSpaceX != landingPadManager.gameSpaceX || gameSpaceY != landingPadManager.gameSpaceY)
			&& currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET && ammo >= 1;
	}

	public bool CanSupplyPacketACs(){
		return currentState == State.Landed && landingPadManager != null && !landingPadManager.destroyed 
			&& enabled && armed && (gameSpaceX != landingPadManager.gameSpaceX || gameSpaceY != landingPadManager.gameSpaceY)
			&& currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC && ammo >= 1;
	}
	
	/// <summary>
	/// Energy drones report true while they still have room, which is the reverse of the supply
	/// checks.
	/// </summary>
	public bool CanReceiveBalancedEnergy(){
		return currentState == State.Landed && landingPadManager != null && !landingPadManager.destroyed 
			&& enabled && armed && (gameSpaceX != landingPadManager.gameSpaceX || gameSpaceY != landingPadManager.gameSpaceY)
			&& currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY && ammo < MAX_AMMO;
	}
	
	/// <summary>
	/// Spends one unit per packet sent; below one whole unit it sends nothing and returns false.
	/// </summary>
	public bool DispatchPacket(UnitManager u, PacketManager.PACKET_TYPE type){
		if(ammo >= 1){
			PacketManager.GetPacket(type, this, u);
			ammo--;
			return true;
		}
		return false;
	}
	
	public bool DispatchPacketAC(UnitManager u){
		if(ammo >= 1){
			PacketManager.GetPacket(PacketManager.PACKET_TYPE.AC, this, u);
			ammo--;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Prefers another landing pad over a refinery, and pauses for ORE_QUELL_TIME when neither
	/// exists. Timers only tick down on calls that do not send, so with ORE_COOL_DOWN 5 a packet
	/// leaves at most every 6 ticks.
	/// </summary>
	private void DispatchPacketOre(){
		if(ammo >= 1 && oreCoolDown <= 0 && oreQuell == 0){
			// oreRefineryIndex is passed by ref so the lookup can keep its position between calls.
			ACRefineryManager ac = OreMineManager.GetACRefinery(this, ref oreRefineryIndex);
			SupplyDroneLandingPadManager supplyDrone = OreMineManager.GetSupplyDroneLandingPad(this, landingPadManager);
			if(supplyDrone != null){
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, supplyDrone);
				ammo--;
				oreCoolDown = ORE_COOL_DOWN;
			}else if(ac != null){
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, ac.baseUnit);
				ammo--;
				oreCoolDown = ORE_COOL_DOWN;
			}else{
				oreQuell = ORE_QUELL_TIME;
			}
		}else{
			if(oreQuell > 0)
				oreQuell--;
			if(oreCoolDown > 0)
				oreCoolDown--;
		}
	}
	
	/// <summary>
	/// Two passes: the first counts the enabled energy managers other than its own pad that list
	/// this drone, and the second splits the whole load evenly. Example: ammo 12 and 3 managers
	/// give each one 4, then ammo becomes 0. With none, the load is kept.
	/// </summary>
	private void DispatchEnergy(){
		int numBalancedEnergy = 0;
		foreach(EnergyManager em in GameSpace.instance.energyManagers){
			if(em.enabled && em.baseUnit != landingPadManager && em.connectedUnits.Contains(this))
				numBalancedEnergy++;
		}
		if(numBalancedEnergy > 0){
			foreach(EnergyManager em in GameSpace.instance.energyManagers){
				if(em.enabled && em.baseUnit != landingPadManager && em.connectedUnits.Contains(this))
					em.energyStash += ammo / numBalancedEnergy;
			}
			ammo = 0;
		}
	}
	
	/// <summary>
	/// Breadth-first walk over paths starting at this drone. It returns at once if the set already
	/// exists.
	/// </summary>
	public void UpdateConnectedUnits(){
		if(connectedUnits != null)
			return;
		connectedUnits = new HashSet<UnitManager>();
		connectedUnits.Add(this);
		Queue<UnitManager> unitQueue = new Queue<UnitManager>();
		unitQueue.Enqueue(this);
		do{
			UnitManager u = unitQueue.Dequeue();
			for(int i = 0, imax = u.paths.Count; i < imax; i++){
				Path p = u.paths[i];
				UnitManager o = p.GetOtherEnd(u);
				// Packet drones claim every neighbour they reach, including units already visited
				// and buildings.
				if(currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET){
					o.primarySupplyDrone = this;
				}
				if(!connectedUnits.Contains(o)){
					connectedUnits.Add(o);
					// Buildings are recorded but not expanded, so the walk continues only through
					// non-building units.
					if(!o.isBuilding){
						unitQueue.Enqueue(o);
					}
				}
			}
		}while(unitQueue.Count > 0);
	}
	
	/// <summary>
	/// Emits two puffs every fifth update. When displaced, each puff is pulled back along rotation
	/// plus or minus the trail angle, which places them behind the drone on either side.
	/// </summary>
	private void CreateTrail(bool displace){
		if(!GameSpace.instance.showDroneTrails)
			return;
		if(updateCount % 5 == 0){
			Vector3 loc1 = transform.localPosition;
			Vector3 loc2 = transform.localPosition;
			if(displace){
				float dx, dy;
				dx = Mathf.Cos((rotation + trailDisplacementAngle) * Mathf.PI / 180)
					* trailDisplacementDistance;
				dy = Mathf.Sin((rotation + trailDisplacementAngle) * Mathf.PI / 180) 
					* trailDisplacementDistance;
				loc1 += new Vector3(-dx, -dy, 0);
				dx = Mathf.Cos((rotation - trailDisplacementAngle) * Mathf.PI / 180)
					* trailDisplacementDistance;
				dy = Mathf.Sin((rotation - trailDisplacementAngle) * Mathf.PI / 180) 
					* trailDisplacementDistance;
				loc2 += new Vector3(-dx, -dy, 0);
			}
			
			// Raising z slightly keeps the puffs drawn behind the drone.
			loc1.z += 0.01f;
			loc2.z += 0.01f;
			EffectManager.GetEffect("MoveTrail", loc1, new Vector3(1, 1, 1), 0.025f);
			EffectManager.GetEffect("MoveTrail", loc2, new Vector3(1, 1, 1), 0.025f);
		}
	}
	
	/// <summary>
	/// The drone advances along its current heading rather than straight at the target, and snaps
	/// onto the target once it is closer than one step.
	/// </summary>
	bool Move(){
		if(safetyStraightOverrideCounter > 0){
			safetyStraightOverrideCounter--;
		}else if(!Rotate(false)){
			safetyCounterTurn += ROT_SPEED;
		}else{
			safetyCounterTurn = 0;
		}
		// 400 degrees is more than a full circle of turning without lining up, which means the
		// drone is orbiting the target.
		if(safetyCounterTurn > 400){
			safetyCounterTurn = 0;
			safetyStraightOverrideCounter = OVERRIDE_STRAIGHT_TIME;
		}
		
		float mx = targetX - coordX;
		float my = targetY - coordY;
		float dist = Mathf.Sqrt(mx * mx + my * my);
		
		float moveSpeed = MOVE_SPEED;
		// Example: with tech count 2 and no PZ, the speed is 1.5 + 1 = 2.5 per tick.
		moveSpeed = moveSpeed + (UnitSettings.techMoveSpeedCount * 0.5f);
		
		if(dist < moveSpeed){
			coords = new Vector3(targetX, targetY, coordZ);
			return true;
		}else{
			coords = new Vector3(
				coordX + Mathf.Cos(rotation * Mathf.PI / 180f) * moveSpeed, 
				coordY + Mathf.Sin(rotation * Mathf.PI / 180f) * moveSpeed, 
				coordZ);
		}
		return false;
	}
	
	/// <summary>
	/// baseState aims at -90 degrees; otherwise the drone aims at the target. It turns by rotSpeed
	/// toward the signed span from Util.AngleSpan and snaps, returning true, when the remaining gap
	/// is smaller. Example: ROT_SPEED 6 and tech 2 give 8, so a 5-degree gap snaps.
	/// </summary>
	bool Rotate(bool baseState){
		float newRot;
		if(baseState){
			newRot = -90;
		}else{
			float mx = targetX - coordX;
			float my = targetY - coordY;
			newRot = Mathf.Atan2(my, mx) * 180 / Mathf.PI;
		}
		
		float d = Util.AngleSpan(rotation, newRot);
		float ad = (d < 0) ? -d : d;
		
		float rotSpeed = ROT_SPEED;
		rotSpeed = rotSpeed + UnitSettings.techMoveSpeedCount;
		
		if(ad < rotSpeed){
			rotation = newRot;
			return true;
		}else{
			if(d < 0)
				rotation -= rotSpeed;
			else
				rotation += rotSpeed;
		}
		return false;
	}
	
	/// <summary>
	/// Both the grid target and the world target are stored.
	/// </summary>
	public void FlyTo(int gameSpaceX, int gameSpaceY){
		targetGameSpaceX = gameSpaceX;
		targetGameSpaceY = gameSpaceY;
		targetX = GameSpace.instance.GetWorldX(targetGameSpaceX);
		targetY = GameSpace.instance.GetWorldY(targetGameSpaceY);
		
		// From any ground or near-ground state the takeoff restarts and the drone leaves the
		// network. Only a landed drone loads ammo first, and AcquireAmmo does so only on the pad.
		if(currentState == State.Landed || currentState == State.Landing || currentState == State.TakingOff){
			if(currentState == State.Landed){
				AcquireAmmo();
			}
			currentState = State.TakingOff;
			CONNECTABLE = false;
			HookUp();
		}else{
			// Mid-flight, only the target changes; Move steers toward it from the next tick.
			currentState = State.Flying;
		}
	}
	
	public void ReturnImmediately(){
		landingPadManager.SetStart(landingPadManager.gameSpaceX, landingPadManager.gameSpaceY);
	}
	
	/// <summary>
	/// Repeat calls return at once. The drone clears its indicator and unregisters before the base
	/// teardown, then also destroys its pad without an explosion.
	/// </summary>
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual){
		if(destroyed)
			return;
		indicated = false;
		GameSpace.instance.supplyDrones.Remove(this);
		base.DestroyUnit(explosionEffect, scale, manual);
		if(landingPadManager != null){
			landingPadManager.DestroyUnit(false, 1, manual);
		}
	}
	
	public bool OnPad(){
		return currentState == State.Landed && gameSpaceX == landingPadManager.gameSpaceX && gameSpaceY == landingPadManager.gameSpaceY;
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "SupplyDrone");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		// Key names here must match those read in ReadXML.
		XmlNode root = base.WriteXML(doc);
		//unit
		XMLHelper.WriteNode(root, "s", (int)currentState);
		XMLHelper.WriteNode(root, "tX", targetX);
		XMLHelper.WriteNode(root, "tY", targetY);
		XMLHelper.WriteNode(root, "tGSX", targetGameSpaceX);
		XMLHelper.WriteNode(root, "tGSY", targetGameSpaceY);
		XMLHelper.WriteNode(root, "sSOC", safetyStraightOverrideCounter);
		XMLHelper.WriteNode(root, "sori", oreRefineryIndex);
		XMLHelper.WriteNode(root, "soq", oreQuell);
		XMLHelper.WriteNode(root, "scd", oreCoolDown);
		XMLHelper.WriteNode(root, "scrt", (int)currentResourceType);
		XMLHelper.WriteNode(root, "srtot", takeOffTimer);
		
		//this is backwards, but unfortunately the dependency injection system refers to supply drone as the object, 
		//	so we have to invert the roles of the objects
		XMLHelper.WriteNode(root, "lPM", landingPadManager.unitUID);
		
		return root;
	}
	
	/// <summary>
	/// The currentResourceType property setter restores the sprite tint.
	/// </summary>
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		currentState = (State)Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		targetGameSpaceX = XMLHelper.ReadIntNode(node, "tGSX");
		targetGameSpaceY = XMLHelper.ReadIntNode(node, "tGSY");
		safetyStraightOverrideCounter = XMLHelper.ReadIntNode(node, "sSOC");
		oreRefineryIndex = XMLHelper.ReadIntNode(node, "sori");
		oreQuell = XMLHelper.ReadIntNode(node, "soq");
		oreCoolDown = XMLHelper.ReadIntNode(node, "scd");
		takeOffTimer = XMLHelper.ReadIntNode(node, "srtot");
		currentResourceType = (SupplyDroneLandingPadManager.RESOURCE_TYPE)Enum.ToObject(typeof(SupplyDroneLandingPadManager.RESOURCE_TYPE), XMLHelper.ReadIntNode(node, "scrt"));
		
		//dependency injection for landing Pad Manager
		try
		{
			// Any failure to resolve the pad by UID destroys the drone and stops loading.
			landingPadManager = (SupplyDroneLandingPadManager)XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "lPM"));
			landingPadManager.supplyDrone = gameObject;
		}
		catch
		{
			DestroyUnit(true);
			return;
		}
		
		// A drone saved landed away from its pad rejoins the network, matching what the Landing
		// step does.
		if(currentState == State.Landed && !OnPad()){
			CONNECTABLE = true;
			HookUp();
		}
	}
}
