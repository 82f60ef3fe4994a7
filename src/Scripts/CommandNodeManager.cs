/*
 * Runs a command node: it mirrors the node's energy stash into the inherited ammo bar, adds
 * intrinsic energy each update while landed, charges packet dispatches against the stash of every
 * connected node, and keeps rolling usage and production figures for display. Awake creates the
 * EnergyManager and the two segmented bars that GameUpdate refreshes, and Start registers the node
 * in GameSpace.commandNodes, which DestroyUnit and DestroyUnitDuringLaunch remove it from.
 * LateGameUpdate reads energyUse and acUse, which dispatches add to, and turns them into stats and
 * mini-graph samples. On reaching orbit or on an exploding destruction, the node sets the
 * GameSpace timer that matches its number.
 */
using UnityEngine;
using System.Xml;

public class CommandNodeManager : MoveManager, IPacketDispatcher {
	private const float INTRINSIC_ENERGY_PRODUCTION = 0.05f;
	
	[System.NonSerialized]
	public int commandNodeNumber;
	
	[System.NonSerialized]
	public EnergyManager energyManager;
	
	[System.NonSerialized]
	public float networkEnergyProduction = 0f;
	
	[System.NonSerialized]
	public float networkACProduction = 0f;
	
	[System.NonSerialized]
	public float lastNetworkEnergyProduction = 0f;
	
	[System.NonSerialized]
	public float energyUse = 0f;
	
	/// <summary>
	/// Ring buffer of per-update energyUse samples; energyUseArrayPos is the next slot to
	/// overwrite, and LateGameUpdate averages all 150 entries.
	/// </summary>
	private float[] energyUseArray = new float[150]; // the last five seconds
	private int energyUseArrayPos = 0;
	
	[System.NonSerialized]
	public float acUse = 0f;
	
	private float[] acUseArray = new float[150]; // the last five seconds
	private int acUseArrayPos = 0;
	
	private bool _dispatchConstructionPackets = true;
	private bool _dispatchAmmoPackets = true;
	private bool _dispatchACPackets = true;
	private bool _receiveOrePackets = true;
	
	private Transform radarTransform;
	
	[System.NonSerialized]
	public ACRefineryManager refineryManager;
	
	private SegmentedBar energyBar;
	private SegmentedBar acBar;
	
	private UILabel numberLabel;
	
	public PackedSprite constructionPacketX;
	public PackedSprite ammoPacketX;
	public PackedSprite acPacketX;
	public PackedSprite orePacketX;
	
	[System.NonSerialized]
	public int stats_energyTotalVal = 0;
	
	[System.NonSerialized]
	public float stats_energyProductionVal = 0;
	
	[System.NonSerialized]
	public float stats_energyUseVal = 0;
	
	[System.NonSerialized]
	public float stats_energyDeficit = 0;
	
	// ac values
	[System.NonSerialized]
	public int stats_acTotalVal = 0;
	
	[System.NonSerialized]
	public float stats_acProductionVal = 0;
	
	[System.NonSerialized]
	public float stats_acUseVal = 0;
	
	[System.NonSerialized]
	public float stats_acDeficit = 0;
	
	[System.NonSerialized]
	public float[] miniGraph_energyTotalData = new float[14];
	
	[System.NonSerialized]
	public float[] miniGraph_energyProductionData = new float[14];
	
	[System.NonSerialized]
	public float[] miniGraph_energyUseData = new float[14];
	
	// ac values
	[System.NonSerialized]
	public float[] miniGraph_acTotalData = new float[14];
	
	[System.NonSerialized]
	public float[] miniGraph_acProductionData = new float[14];
	
	[System.NonSerialized]
	public float[] miniGraph_acUseData = new float[14];
	

	public CommandNodeManager() : base() {}
	
	/// <summary>
	/// Each of the four flag setters also shows its "X" sprite whenever the flag is off, so the
	/// marker always matches the flag.
	/// </summary>
	public bool dispatchConstructionPackets {
		get {
			return _dispatchConstructionPackets;
		}
		
		set {
			_dispatchConstructionPackets = value;
			constructionPacketX.renderer.enabled = !_dispatchConstructionPackets;
		}
	}
	
	public bool dispatchAmmoPackets {
		get {
			return _dispatchAmmoPackets;
		}
		
		set {
			_dispatchAmmoPackets = value;
			ammoPacketX.renderer.enabled = !_dispatchAmmoPackets;
		}
	}
	
	public bool dispatchACPackets {
		get {
			return _dispatchACPackets;
		}
		
		set {
			_dispatchACPackets = value;
			acPacketX.renderer.enabled = !_dispatchACPackets;
		}
	}
	
	public bool receiveOrePackets {
		get {
			return _receiveOrePackets;
		}
		
		set {
			_receiveOrePackets = value;
			orePacketX.renderer.enabled = !_receiveOrePackets;
		}
	}
	
	/// <summary>
	/// Runs before base.Awake so energyManager exists by the time GameUpdate or ReadXML use it.
	/// </summary>
	public override void Awake() {
		if( GameSpace.missionMode == 2 ) {
			this.disallowMove = true;
		}

		ALARMDELAY = 90;

		energyManager = new EnergyManager(this);
		energyManager.enabled = true;
		
		returnToOrbitRatherThanDestroy = true;
		
		base.Awake();
		
		// turn ammo bar into energy bar
		ammoBarX = -15;
		ammoBarY = 7;
		ammoBarWidth = 30;
		
		ammoBarACX = -15;
		ammoBarACY = -7;
		ammoBarACWidth = 30;

		isBuilding = false;
		
		radarTransform = this.transform.Find("Radar");
		
		refineryManager = this.GetComponent<ACRefineryManager>();
		energyBar = ((GameObject) GameObject.Instantiate( Resources.Load("SegmentedBar") )).GetComponent<SegmentedBar>();
		acBar = ((GameObject) GameObject.Instantiate( Resources.Load("SegmentedBar") )).GetComponent<SegmentedBar>();
		
		energyBar.transform.parent = this.transform;
		acBar.transform.parent = this.transform;
		
		energyBar.SetPosition( new Vector3(-2f, 24f, -0.02f) );
		acBar.SetPosition( new Vector3(-2f, 19f, -0.02f) );
		
		energyBar.barColor = new Color(0, 1.0f, 0);
		energyBar.RefreshColors();
		acBar.barColor = new Color(0, 1.0f, 1.0f);
		acBar.RefreshColors();
		
		energyBar.SetValue(0, 1);
		acBar.SetValue(0, 1);
		
		// All four X markers start hidden, which matches the flags' default of true.
		constructionPacketX.renderer.enabled = false;
		ammoPacketX.renderer.enabled = false;
		acPacketX.renderer.enabled = false;
		orePacketX.renderer.enabled = false;
		
		this.health = MAX_HEALTH;
	}
	
	/// <summary>
	/// Adding the node to commandNodes is what makes DispatchPacket see its stash.
	/// </summary>
	public override void Start() {
		GameSpace.instance.commandNodes.Add(this);
		
		MAX_ALTITUDE = 40;
		SHADOW_DIST = 50;
		SHADOW_SCALE = 0.5f;
		SHADOW_ALPHA = 0.3f;
		
		base.Start();
		
		// The label shows the node number plus one (node 0 reads "1") and stays hidden until
		// Update sees the game launched.
		numberLabel = LabelManager.GetLabel(transform, (commandNodeNumber+1).ToString(), new Vector3(0,-21,-0.01f), false);
		NGUITools.SetActive(numberLabel.gameObject, false);
	}
	
	public override void AscendToOrbit() {
		base.AscendToOrbit();
	}
	
	protected override void ArrivedInOrbit() {
		// Leftover AC is released as rain before the node leaves; with no AC nothing falls.
		if( ammoAC > 0 ) {
			MakeItRain();
		}
		
		base.ArrivedInOrbit();
		
		// Only node numbers 0, 1 and 2 have a matching GameSpace timer; any other number sets
		// none.
		int cnTimerAmount = 900;
		if( commandNodeNumber == 0 ) {
			GameSpace.instance.cnTimer0 = cnTimerAmount;
		} else if ( commandNodeNumber == 1 ) {
			GameSpace.instance.cnTimer1 = cnTimerAmount;
		} else if ( commandNodeNumber == 2 ) {
			GameSpace.instance.cnTimer2 = cnTimerAmount;
		}
	}
		
	private void MakeItRain() {
		// Scales stored AC into a negative liquid amount per drop, clamped near int.MinValue so
		// the int cast in Setup stays in range. For example, ammoAC 10 gives -500000.
		float totalLiquid = ammoAC * -5000000f / 100;
		if( totalLiquid < -2.147e+09f) totalLiquid = -2.147e+09f;
		if( totalLiquid == 0 ) return;
		const int RAIN_DROP_COUNT = 100;
		for( int i = 0; i < RAIN_DROP_COUNT; i++ ) {
			RainDropManager r = AmmoManager.GetAmmo("RainDrop") as RainDropManager;
			int gameSpaceX = (int) (GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_WIDTH);
			int gameSpaceY = (int) (GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_HEIGHT);
			// Each drop starts over a random grid cell at a random depth between -4000 and -8000.
			Vector3 startLocation = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), (float)(-4000 - GameSpace.instance.RandDouble() * 4000));
			r.Setup(startLocation, (int)totalLiquid);
		}
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual) {
		if( explosionEffect ) {
			// enough to ground destroyed command nodes, no matter what
			int cnTimerAmount = 1800;
			if( commandNodeNumber == 0 ) {
				GameSpace.instance.cnTimer0 = cnTimerAmount;
			} else if ( commandNodeNumber == 1 ) {
				GameSpace.instance.cnTimer1 = cnTimerAmount;
			} else if ( commandNodeNumber == 2 ) {
				GameSpace.instance.cnTimer2 = cnTimerAmount;
			}
		}
		
		energyManager.Destroy();
		refineryManager.Destroy();
		
		GameSpace.instance.commandNodes.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
		
		if( numberLabel != null ) {
			Destroy(numberLabel);
		}
		
		// In mission mode 2, losing the node ends the mission: it is a win if updateCount has
		// passed SURVIVAL_SPAWN_TIME and a failure otherwise.
		if( GameSpace.missionMode == 2 ) {
			if( GameSpace.instance.updateCount > GameSpace.instance.SURVIVAL_SPAWN_TIME )
				GameSpace.instance.WinMission();
			else
				GameSpace.instance.FailMission();
		}
	}
	
	/// <summary>
	/// Unlike DestroyUnit, sets no timer, skips the explosion and the refinery and label teardown,
	/// and never decides the mission outcome.
	/// </summary>
	public void DestroyUnitDuringLaunch() {
		energyManager.Destroy();
		
		GameSpace.instance.commandNodes.Remove(this);
		
		// never do the explosion
		base.DestroyUnit(false, 1, false);
	}
	
	/// <summary>
	/// Packets delivered to the node are all handed to the refinery.
	/// </summary>
	public override void ApplyPacket(PacketManager pm) {
		refineryManager.ApplyPacket(pm);
	}
	
	public override void Update() {
		base.Update();
		
		// delayed label turn on
		if( !numberLabel.gameObject.active && GameSpace.instance.launched ) {
			NGUITools.SetActive(numberLabel.gameObject, true);
		}
	}
	
	/// <summary>
	/// Called once per update after game logic. energyUse and acUse are read here but not reset in
	/// this class.
	/// </summary>
	public void LateGameUpdate() {
		// energy use computation
		energyUseArray[energyUseArrayPos] = energyUse;
		energyUseArrayPos++;
		if( energyUseArrayPos >= energyUseArray.Length ) { energyUseArrayPos = 0; }
		
		// Averages the whole buffer, so for the first 150 updates the empty zero slots pull the
		// average down.
		float avgUse = 0;
		for( int u = 0; u < energyUseArray.Length; u++ ) {
			avgUse += energyUseArray[u];
		}
		avgUse /= energyUseArray.Length;
		
		float localEnergyProduction = 0;
		foreach( CommandNodeManager cn in energyManager.connectedCommandNodes ) {
			localEnergyProduction += cn.lastNetworkEnergyProduction;
		}
		
		stats_energyTotalVal = (int) energyManager.energyStash;
		// Multiplying by 30 turns a per-update amount into a per-second one (150 samples span five
		// seconds), and the int cast keeps one decimal place. For example, 0.0123 per update gives
		// 3.69, which truncates to 3.6.
		stats_energyProductionVal = (int) (localEnergyProduction * 30 * 10) / 10.0f;
		// The 0.001 nudge stops float error from truncating a value such as 4.9999 down a tenth.
		// For example, avgUse 0.0123 gives 3.691, stored as 3.6.
		stats_energyUseVal = (int) (0.001f + avgUse * 30 * 10) / 10.0f;
		
		// ac available
		acUseArray[acUseArrayPos] = acUse;
		acUseArrayPos++;
		if( acUseArrayPos >= acUseArray.Length ) { acUseArrayPos = 0; }
		
		avgUse = 0;
		for( int u = 0; u < acUseArray.Length; u++ ) {
			avgUse += acUseArray[u];
		}
		avgUse /= acUseArray.Length;
		
		float totalACProduction = 0;
		foreach( OreMineManager o in energyManager.connectedOreMines ) {
			// Only finished, enabled, armed mines on a deposit count, each scaled up by 20% per
			// ore-efficiency tech.
			if( o.oreDeposit != null && !o.isBuilding && o.enabled && o.armed ) {
				totalACProduction += o.oreDeposit.productionRate * (1 + UnitSettings.techOreEfficiencyCount*0.2f);
			}
		}
		
		stats_acTotalVal = refineryManager.containedAC;
		stats_acProductionVal = (int) (0.00001 + totalACProduction * 30 * 10) / 10.0f;
		stats_acUseVal = (int) (0.001f + avgUse * 30 * 10) / 10.0f;
		
		// Every 15th update pushes one sample, so the 14-slot graphs cover the last 210 updates.
		if( updateCount % 15 == 0 ) {
			AddMiniGraphData ( stats_energyTotalVal, miniGraph_energyTotalData );
			AddMiniGraphData ( stats_energyProductionVal, miniGraph_energyProductionData );
			AddMiniGraphData ( stats_energyUseVal, miniGraph_energyUseData );
			AddMiniGraphData ( stats_acTotalVal, miniGraph_acTotalData );
			AddMiniGraphData ( stats_acProductionVal, miniGraph_acProductionData );
			AddMiniGraphData ( stats_acUseVal, miniGraph_acUseData );
		}
	}
	
	/// <summary>
	/// Shifts the array one slot toward the end, dropping the oldest value, and puts the newest at
	/// index 0.
	/// </summary>
	public void AddMiniGraphData( float val, float[] data ) {
		for( int i = data.Length - 1; i > 0; i-- ) {
			data[i] = data[i-1];
		}
		data[0] = val;
	}
	
	public override bool Damage(float amt) {
		// The alarm sound respects alarmQuell and the player setting, but damage is applied either
		// way.
		if( alarmQuell <= 0 && GameSettings.cnAlarm ) {
			AudioController.Play("CNAlarm");
		}
		return base.Damage(amt);
	}
	
	public override void GameUpdate() {
		// The stash is mirrored into ammo only while landed or grounded, so the base class's bar
		// shows energy. During flight, ammo keeps whatever it held before.
		if( !droppingFromOrbit && !ascendingToOrbit ) {
			MAX_AMMO = energyManager.energyStashMax;
			ammo = energyManager.energyStash;
			if( ammo > MAX_AMMO ) {
				ammo = MAX_AMMO;
			}
		}
		
		base.GameUpdate();
		
		energyBar.SetValue( ammo, MAX_AMMO );
		acBar.SetValue( refineryManager.containedAC, refineryManager.TANK_SIZE );
		
		if( !droppingFromOrbit && !ascendingToOrbit ) {
			energyManager.GameUpdate();
			
			if( enabled && currentState == State.Landed ) {
				// Intrinsic gain per update is 0.05 times (1 + 0.2 per energy tech). For example,
				// two techs give 0.07. The same amount is added to the stash, the node's network
				// production and the global total.
				energyManager.energyStash += INTRINSIC_ENERGY_PRODUCTION * (1 + UnitSettings.techEnergyEfficiencyCount*0.2f);
				networkEnergyProduction += INTRINSIC_ENERGY_PRODUCTION * (1 + UnitSettings.techEnergyEfficiencyCount*0.2f);
				GameSpace.instance.energyProduction += INTRINSIC_ENERGY_PRODUCTION * (1 + UnitSettings.techEnergyEfficiencyCount*0.2f);
			}
			
			// The radar spins clockwise at a speed proportional to last update's network
			// production.
			radarTransform.Rotate(0f, 0f, -lastNetworkEnergyProduction * 20f);
		}
	}
	
	/// <summary>
	/// Returns true only if a packet was created and paid for. One energy unit is drawn from the
	/// connected nodes' combined stash.
	/// </summary>
	public bool DispatchPacket(UnitManager u, PacketManager.PACKET_TYPE type) {
		float totalEnergy = 0;
		
		foreach(CommandNodeManager c in GameSpace.instance.commandNodes ) {
			if( energyManager.connectedCommandNodes.Contains(c) ) {
				totalEnergy += c.energyManager.energyStash;
			}
		}
		
		const float ENERGY_COST = 1;
		float packetEnergy = ENERGY_COST;
		
		if( totalEnergy >= packetEnergy ) {
			PacketManager p = PacketManager.GetPacket(type, this, u);
			// If the packet comes back destroyed, nothing is charged.
			if( p.destroyed ) return false;
			
			// Drains nodes in commandNodes order until the cost is paid. For example, stashes of
			// 0.4 then 5 give 0.4 and 0.6. The whole cost counts toward this node's energyUse.
			foreach(CommandNodeManager c in GameSpace.instance.commandNodes ) {
				if( !energyManager.connectedCommandNodes.Contains(c) ) continue;
				
				float amt;
				if( packetEnergy > c.energyManager.energyStash ) {
					amt = c.energyManager.energyStash;
				} else {
					amt = packetEnergy;
				}
				
				packetEnergy -= amt;
				c.energyManager.energyStash -= amt;
				
				energyUse += amt;
				
				// The small threshold absorbs float error left after subtraction.
				if( packetEnergy < 0.0000001 ) {
					// assume zero
					packetEnergy = 0;
					break;
				}
			}
			
			return true;
		} else {
			return false;
		}
	}
	
	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc) {
		return XMLHelper.WriteNode(doc, "CommandNode");
	}
	
	public override System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc) {
		System.Xml.XmlNode node = base.WriteXML(doc);
		
		XMLHelper.WriteNode(node, "cnn", commandNodeNumber);
		
		energyManager.WriteXML(node);
		
		XMLHelper.WriteNode(node, "dcp", dispatchConstructionPackets);
		XMLHelper.WriteNode(node, "dap", dispatchAmmoPackets);
		XMLHelper.WriteNode(node, "dacp", dispatchACPackets);
		XMLHelper.WriteNode(node, "rop", receiveOrePackets);
		
		return node;
	}
	
	/// <summary>
	/// Older saves lacking a flag default it to true. Setting the flags through the properties also
	/// restores the X markers.
	/// </summary>
	public override void ReadXML(XmlNode node) {
		base.ReadXML(node);
		
		commandNodeNumber = XMLHelper.ReadIntNode(node, "cnn");
		
		energyManager.ReadXML(node.SelectSingleNode("EnergyManager"));
		
		if( XMLHelper.NodeExists(node, "dcp") ) {
			dispatchConstructionPackets = XMLHelper.ReadBoolNode(node, "dcp");
		} else {
			dispatchConstructionPackets = true;
		}
		
		if( XMLHelper.NodeExists(node, "dap") ) {
			dispatchAmmoPackets = XMLHelper.ReadBoolNode(node, "dap");
		} else {
			dispatchAmmoPackets = true;
		}
		
		if( XMLHelper.NodeExists(node, "dacp") ) {
			dispatchACPackets = XMLHelper.ReadBoolNode(node, "dacp");
		} else {
			dispatchACPackets = true;
		}
		
		if( XMLHelper.NodeExists(node, "rop") ) {
			receiveOrePackets = XMLHelper.ReadBoolNode(node, "rop");
		} else {
			receiveOrePackets = true;
		}
	}
}
