/*
 * Runs a landing pad that owns one supply drone, a chosen resource type and a player-set target
 * cell the drone flies to. Setting the resource type resets the stock, swaps the pad sprite,
 * passes the type to a landed drone and switches which packet requests and energy generation are
 * active. Targets go through SetTempStart as a preview, then SetStart as a commit; a commit
 * reserves a 3x3 block in the shared occupiedMap, which UndeployTargetFootprint releases.
 * ShowIndicators redraws the marker, ghost and line from the coordinate fields, where -1 means
 * unset. Awake must run before Start, because Start reads energyManager, and all target state
 * round-trips through XML.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class SupplyDroneLandingPadManager : UnitManager 
{
	/// <summary>
	/// Order matters: WriteXML stores the value as an int under "scrt", and ReadXML turns it back
	/// into an enum with the same numbering, PACKET=0 to ORE=3.
	/// </summary>
	public enum RESOURCE_TYPE
	{
		PACKET,
		AC,
		ENERGY,
		ORE,
	};

	public RESOURCE_TYPE currentResourceType
	{
		get
		{
			return _currentResourceType;
		}
		set
		{
			// Only a real change discards the stock, so assigning the same value keeps it;
			// BuildComplete relies on this to rerun the side effects safely.
			if(value != _currentResourceType)
			{
				ammo = 0;
				ammoAC = 0;
				energyManager.energyStash = 0;
			}
			
			_currentResourceType = value;
			
			// Animation frames do not follow enum order: ENERGY uses frame 3 and ORE uses 2.
			// ShowIndicators uses the same mapping.
			if(_currentResourceType == RESOURCE_TYPE.PACKET)
			{ sprite.PlayAnim("Pads", 0); }
			else if(_currentResourceType == RESOURCE_TYPE.AC)
			{ sprite.PlayAnim("Pads", 1); }
			else if(_currentResourceType == RESOURCE_TYPE.ENERGY)
			{ sprite.PlayAnim("Pads", 3); }
			else if(_currentResourceType == RESOURCE_TYPE.ORE)
			{ sprite.PlayAnim("Pads", 2); }
			
			if(supplyDrone != null)
			{
				SupplyDroneManager sdm = supplyDrone.GetComponent<SupplyDroneManager>();
				// Only a drone sitting on the pad takes the new type; a drone in flight keeps its
				// old one.
				if(sdm.OnPad())
				{ sdm.currentResourceType = _currentResourceType; }
			}
			
			// While under construction the pad requests plain packets to build itself, whatever
			// its type, and the energy manager is left untouched.
			if(isBuilding)
			{
				REQUEST_PACKETS = true;
				REQUEST_PACKETACS = false;
			}
			else if(_currentResourceType == RESOURCE_TYPE.PACKET)
			{ 
				REQUEST_PACKETS = true;
				REQUEST_PACKETACS = false;
				
				energyManager.enabled = false;
			}
			else if(_currentResourceType == RESOURCE_TYPE.AC)
			{ 
				REQUEST_PACKETS = false;
				REQUEST_PACKETACS = true;
				
				energyManager.enabled = false;
			}
			else if(_currentResourceType == RESOURCE_TYPE.ENERGY)
			{ 
				REQUEST_PACKETS = false; 
				REQUEST_PACKETACS = false; 
				
				if(!isBuilding)
				{ energyManager.enabled = true; }
			}
			else if(_currentResourceType == RESOURCE_TYPE.ORE)
			{ 
				REQUEST_PACKETS = false; 
				REQUEST_PACKETACS = false; 
				
				energyManager.enabled = false;
			}
		}
	}
	/// <summary>
	/// Defaults to PACKET, the enum's zero value.
	/// </summary>
	private RESOURCE_TYPE _currentResourceType;
	
	[System.NonSerialized] public GameObject supplyDrone;
	public GameObject startIndicator;
	public GameObject deployedStartIndicator;
	
	/// <summary>
	/// Counts ore packets promised but not yet delivered; NeedsPacketOre adds them to ammo so the
	/// pad is never over-assigned.
	/// </summary>
	[System.NonSerialized] public int assignedPacketOres = 0;
	[System.NonSerialized] public bool overPZ;
	
	//target position values:
	private const int MIN_LINE_RANGE = 3; //load important
	[System.NonSerialized] public float distanceToOreMine;
	
	private VectorLine targetLine;
	/// <summary>
	/// -1 in any of these pairs means unset: no footprint is reserved, no temporary marker is
	/// shown, or no target is committed.
	/// </summary>
	private int targetFootprintDeployedX = -1;
	private int targetFootprintDeployedY = -1;
	private int startGameSpaceX = -1;
	private int startGameSpaceY = -1;
	[System.NonSerialized] public int deployedStartGameSpaceX = -1;
	[System.NonSerialized] public int deployedStartGameSpaceY = -1;
	
	[System.NonSerialized] public EnergyManager energyManager;
	
	public override bool selected
	{
		get { return base.selected; }
		set
		{
			base.selected = value;
			
			if(supplyDrone != null)
			{ supplyDrone.GetComponent<SupplyDroneManager>().indicated = base.selected; }
			
			// Deselecting drops the uncommitted preview target so its marker hides.
			if(base.selected == false)
			{
				startGameSpaceX = -1;
				startGameSpaceY = -1;
			}
			
			ShowIndicators();
		}
	}
	
	public override bool enabled
	{
		get { return base.enabled; }
		set
		{
			base.enabled = value;
			
			// The drone is switched on and off together with its pad.
			if(supplyDrone != null)
			{ supplyDrone.GetComponent<SupplyDroneManager>().enabled = value; }
		}
	}
	
	public override bool armed
	{
		get { return base.armed; }
		set
		{
			base.armed = value;
			
			if(supplyDrone != null)
			{ supplyDrone.GetComponent<SupplyDroneManager>().armed = value; }
		}
	}
	
	private PackedSprite sprite;
	public override void Awake()
	{
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_GUPPYPAD, 0);
		
		// The energy manager exists before base.Awake runs. Its cap is synced again in Start if
		// the capacities are doubled.
		energyManager = new EnergyManager(this);
		energyManager.energyStashMax = MAX_AMMO;
		
		base.Awake();
		sprite = GetComponent<PackedSprite>();
	}
	
	public override void Start()
	{
		GameSpace.instance.supplyDroneLandingPads.Add(this);
		
		base.Start();
		
		// Over a power zone both capacities double (for example, a MAX_AMMO of 10 becomes 20), and
		// the energy cap follows.
		overPZ = OverPowerZone();
		if(overPZ)
		{
			MAX_AMMO *= 2;
			MAX_AMMOAC *= 2;
			
			energyManager.energyStashMax = MAX_AMMO;
		}
		
		// Runs after the doubling, so the drone is created once the pad's final capacities are
		// known.
		CreateAircraft();
	}
	
	public void CreateAircraft()
	{
		if(supplyDrone == null)
		{
			// Spawns the drone on the pad's own cell at full health and finished, but hidden until
			// BuildComplete activates it.
			supplyDrone = GameSpace.instance.commandCenter.CreateUnit("SupplyDrone", gameSpaceX, gameSpaceY);
			SupplyDroneManager sdm = supplyDrone.GetComponent<SupplyDroneManager>();
			sdm.health = sdm.MAX_HEALTH;
			sdm.isBuilding = false;
			
			supplyDrone.SetActiveRecursively(false);
			
			sdm.landingPadManager = this;
		}
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		// In ENERGY mode the stock mirrors the energy stash, clamped to MAX_AMMO.
		if(currentResourceType == RESOURCE_TYPE.ENERGY)
		{
			energyManager.GameUpdate();
			ammo = energyManager.energyStash;
			if(ammo > MAX_AMMO)
			{ ammo = MAX_AMMO; }
		}
	}
	
	public override void BuildComplete()
	{
		base.BuildComplete();
		
		// Self-assignment reruns the setter's sprite, request-flag and energy toggles for the
		// finished pad without resetting stock, since the value is unchanged.
		currentResourceType = currentResourceType;
		
		if(supplyDrone != null)
		{
			supplyDrone.SetActiveRecursively(true);
		}
		
		// Request rates are 2 over a power zone and 5 elsewhere.
		if(OverPowerZone())
		{
			PACKET_REQUEST_RATE = 2;
			PACKETAC_REQUEST_RATE = 2;
		}
		else
		{
			PACKET_REQUEST_RATE = 5;
			PACKETAC_REQUEST_RATE = 5;
		}
	}

	public override void ApplyPacket(PacketManager pm)
	{
		// Once built, a packet is accepted only if its type matches the pad's type; mismatched
		// packets are ignored. ENERGY falls through to the base handler.
		if(isBuilding)
		{ base.ApplyPacket(pm); }
		else if(currentResourceType == RESOURCE_TYPE.ORE)
		{
			if(pm.type == PacketManager.PACKET_TYPE.ORE)
			{ ApplyPacketOre(pm); }
		}
		else if(currentResourceType == RESOURCE_TYPE.AC)
		{
			if(pm.type == PacketManager.PACKET_TYPE.AC)
			{ base.ApplyPacket(pm); }
		}
		else if(currentResourceType == RESOURCE_TYPE.PACKET)
		{
			if(pm.type == PacketManager.PACKET_TYPE.AMMO)
			{ base.ApplyPacket(pm); }
		}
		else
		{ base.ApplyPacket(pm); }
	}
	
	public void ApplyPacketOre(PacketManager pm)
	{
		// Each ore packet adds one unit, up to MAX_AMMO.
		if(ammo < MAX_AMMO && currentResourceType == RESOURCE_TYPE.ORE)
		{ ammo++; }
	}
	
	public void AssignPacketOre()
	{ assignedPacketOres++; }
	
	public void UnassignPacketOre()
	{
		// Never goes below zero, even on an unmatched unassign.
		if(assignedPacketOres > 0)
		{ assignedPacketOres--; }
	}
	
	public bool NeedsPacketOre()
	{ return currentResourceType == RESOURCE_TYPE.ORE && enabled && ammo + assignedPacketOres < MAX_AMMO; }
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// Guards against a second destroy, which would remove the pad twice and repeat the
		// respawn.
		if(destroyed)
		{ return; }
		
		// Releases the reserved footprint cells in occupiedMap before the pad goes away.
		ClearTargets();
		
		energyManager.Destroy();
		
		GameSpace.instance.supplyDroneLandingPads.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
		
		if(targetLine != null)
		{ VectorLine.Destroy(ref targetLine); targetLine = null; }
		if(startIndicator != null)
		{ Destroy(startIndicator); startIndicator = null; }
		if(deployedStartIndicator != null)
		{ Destroy(deployedStartIndicator); deployedStartIndicator = null; }
		
		if(supplyDrone != null)
		{
			SupplyDroneManager sdm = supplyDrone.GetComponent<SupplyDroneManager>();
			sdm.DestroyUnit(manual);
		}
		
		// The respawned pad keeps the resource type but not the target, which ClearTargets has
		// already wiped.
		if(!manual && !isBuilding && !InCreeper())
		{
			//this looks a little fucked up, but it's the best
			//way i could come up with to deal with how building
			//cloning works...
			GameObject gO = GameSpace.instance.commandCenter.CreateUnit("SupplyDroneLandingPad", gameSpaceX, gameSpaceY);
			gO.GetComponent<SupplyDroneLandingPadManager>().currentResourceType = currentResourceType;
		}
	}
	
	public void ClearTargets()
	{
		UndeployTargetFootprint();
		
		startGameSpaceX = -1;
		startGameSpaceY = -1;
		deployedStartGameSpaceX = -1;
		deployedStartGameSpaceY = -1;
		
		ShowIndicators();
	}
	
	public void SetStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		
		if(supplyDrone != null)
		{
			SupplyDroneManager sdm = supplyDrone.GetComponent<SupplyDroneManager>();
			// Picking the pad's own cell cancels the target and recalls the drone if it is
			// elsewhere.
			if(gameSpaceX == this.gameSpaceX && gameSpaceY == this.gameSpaceY)
			{
				ClearTargets();
				
				if(sdm.gameSpaceX != this.gameSpaceX || sdm.gameSpaceY != this.gameSpaceY)
				{
					sdm.FlyTo(this.gameSpaceX, this.gameSpaceY);
				}
				
				if(selected == true)
				{ selected = false; }
			}
			else if(GameSpace.instance.IsLegalPosition(this, gameSpaceX, gameSpaceY))
			{
				// The drone is not dispatched while it is landed on the pad or nearly empty (ammo
				// below 0.0001), but the target is still committed.
				if(sdm.currentState == SupplyDroneManager.State.Landed && sdm.gameSpaceX == this.gameSpaceX && sdm.gameSpaceY == this.gameSpaceY || sdm.ammo < 0.0001)
				{ }
				else
				{ sdm.FlyTo(startGameSpaceX, startGameSpaceY); }
				
				// Commits the target: the preview is copied to the deployed pair and its footprint
				// is reserved. If the cell was illegal the preview remains, so its marker shows
				// red.
				deployedStartGameSpaceX = startGameSpaceX;
				deployedStartGameSpaceY = startGameSpaceY;
				DeployTargetFootprint(deployedStartGameSpaceX, deployedStartGameSpaceY);
				
				startGameSpaceX = -1;
				startGameSpaceY = -1;
				
				if(selected == true)
				{ selected = false; }
			}
		}
		
		ShowIndicators();
	}

	public void SetTempStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		
		ShowIndicators();
	}
	
	protected void DeployTargetFootprint(int gsx, int gsy)
	{
		// Releases any earlier reservation first so that the occupiedMap counts stay balanced.
		if(targetFootprintDeployedX != -1)
		{ UndeployTargetFootprint(); }
		
		int hWidth = 1;
		int hHeight = 1;

		// Covers the 3x3 block centred on the target and skips cells off the map; a target at
		// (0,0) touches only 4 cells.
		for(int i = gsy - hHeight; i <= gsy + hHeight; ++i)
		{
			for(int j = gsx - hWidth; j <= gsx + hWidth; ++j)
			{
				if(j < 0 || i < 0 || j >= GameSpace.GAMESPACE_WIDTH || i >= GameSpace.GAMESPACE_HEIGHT)
				{ continue; }
				
				// Counts are incremented, not set, so overlapping reservations stack;
				// UndeployTargetFootprint decrements exactly the same block.
				GameSpace.instance.occupiedMap[j + i * GameSpace.GAMESPACE_WIDTH]++;
			}
		}
		
		targetFootprintDeployedX = gsx;
		targetFootprintDeployedY = gsy;
	}
	
	protected void UndeployTargetFootprint()
	{
		if(targetFootprintDeployedX == -1)
		{ return; }
		
		int hWidth = 1;
		int hHeight = 1;

		for(int i = targetFootprintDeployedY - hHeight; i <= targetFootprintDeployedY + hHeight; ++i)
		{
			for(int j = targetFootprintDeployedX - hWidth; j <= targetFootprintDeployedX + hWidth; ++j)
			{
				if(j < 0 || i < 0 || j >= GameSpace.GAMESPACE_WIDTH || i >= GameSpace.GAMESPACE_HEIGHT)
				{ continue; }
				GameSpace.instance.occupiedMap[j + i * GameSpace.GAMESPACE_WIDTH]--;
			}
		}
		
		targetFootprintDeployedX = -1;
		targetFootprintDeployedY = -1;
	}
	
	private void ShowIndicators()
	{
		// Stops indicators from being recreated after DestroyUnit has destroyed them.
		if(destroyed)
		{ return; }
		
		if(deployedStartIndicator == null)
		{ deployedStartIndicator = GameSpace.instance.commandCenter.CreateGhost("SupplyDrone", this, true); }
		
		if(startIndicator == null)
		{ startIndicator = (GameObject)Instantiate(Resources.Load("SupplyDroneTargetIndicator"), new Vector3(0, 0, -0.01f), Quaternion.identity); }
		
		if(startGameSpaceX != -1)
		{
			startIndicator.renderer.enabled = true;
			
			startIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(startGameSpaceX), GameSpace.instance.GetWorldY(startGameSpaceY), -0.01f);

			int index = 0;
			if(currentResourceType == RESOURCE_TYPE.PACKET)
			{ index = 0; }
			else if(currentResourceType == RESOURCE_TYPE.AC)
			{ index = 1; }
			else if(currentResourceType == RESOURCE_TYPE.ORE)
			{ index = 2; }
			else if(currentResourceType == RESOURCE_TYPE.ENERGY)
			{ index = 3; }
			
			startIndicator.GetComponent<PackedSprite>().PlayAnim("Types", index);
			
			// Green marks a legal position, red an illegal one.
			if(GameSpace.instance.IsLegalPosition(this, startGameSpaceX, startGameSpaceY))
			{ startIndicator.GetComponent<PackedSprite>().SetColor(new Color(0,1,0)); }
			else
			{ startIndicator.GetComponent<PackedSprite>().SetColor(new Color(1,0,0)); }
		}
		else
		{
			startIndicator.renderer.enabled = false;
		}
		
		if(deployedStartGameSpaceX != -1)
		{
			deployedStartIndicator.renderer.enabled = true;
			
			deployedStartIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX), GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			
			Color color = new Color();
			if(selected)
			{ color = new Color(1,1,0); }
			else
			{ color = new Color(1, 1, 1); }

			int index = 0;
			if(currentResourceType == RESOURCE_TYPE.PACKET)
			{ index = 0; }
			else if(currentResourceType == RESOURCE_TYPE.AC)
			{ index = 1; }
			else if(currentResourceType == RESOURCE_TYPE.ORE)
			{ index = 2; }
			else if(currentResourceType == RESOURCE_TYPE.ENERGY)
			{ index = 3; }
			
			deployedStartIndicator.GetComponent<PackedSprite>().PlayAnim("Types", index);
			
			
			// The deployed ghost is tinted yellow only when the pad is selected and a preview
			// marker is showing; otherwise it is white.
			if(startIndicator.renderer.enabled)
			{ deployedStartIndicator.GetComponent<PackedSprite>().SetColor(color); }
			else
			{ deployedStartIndicator.GetComponent<PackedSprite>().SetColor(new Color(1, 1, 1)); }
		}
		else
		{
			deployedStartIndicator.renderer.enabled = false;
		}
		
		if(targetLine == null)
		{
			// Placeholder points; they are overwritten with the pad and target positions before
			// each draw.
			Vector3[] linePoints = new Vector3[]{Vector3.one, Vector3.one};
			targetLine = new VectorLine("targetLine", linePoints, new Color(1, 1, 1, 0.3f), null, 1.0f);
			targetLine.active = false;
		}
		
		if(deployedStartGameSpaceX != -1)
		{
			targetLine.active = true;
			
			targetLine.points3[0] = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -0.01f);
			targetLine.points3[1] = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX), GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			
			targetLine.Draw3D();
		}
		else
		{
			targetLine.active = false;
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "SupplyDroneLandingPad");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		
		XMLHelper.WriteNode(node, "sGSX", startGameSpaceX);
		XMLHelper.WriteNode(node, "sGSY", startGameSpaceY);
		XMLHelper.WriteNode(node, "dSGSX", deployedStartGameSpaceX);
		XMLHelper.WriteNode(node, "dSGSY", deployedStartGameSpaceY);
		XMLHelper.WriteNode(node, "scrt", (int)currentResourceType);
		
		energyManager.WriteXML(node);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		startGameSpaceX = XMLHelper.ReadIntNode(node, "sGSX");
		startGameSpaceY = XMLHelper.ReadIntNode(node, "sGSY");
		deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "dSGSX");
		deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "dSGSY");
		// Assigned before base.ReadXML, so the setter's reset of ammo, ammoAC and the energy stash
		// cannot overwrite what base.ReadXML loads afterwards.
		currentResourceType = (RESOURCE_TYPE)System.Enum.ToObject(typeof(RESOURCE_TYPE), XMLHelper.ReadIntNode(node, "scrt"));
		
		base.ReadXML(node);

		energyManager.ReadXML(node.SelectSingleNode("EnergyManager"));
		
		// The footprint reservation is not saved itself; it is rebuilt from the loaded deployed
		// target.
		if(deployedStartGameSpaceX != -1)
		{ DeployTargetFootprint(deployedStartGameSpaceX, deployedStartGameSpaceY); }
		ShowIndicators();
	}
}
