/*
 * Turns a landed unit into an ore collector. It draws negative creeper, which is ore, from the
 * cell under it into ammoAC. It can also spread a radial field into the creeper simulation's field
 * arrays and send ore packets to a landing pad or refinery. GameUpdate runs everything each tick,
 * in order: it caches the power-zone state on landing, sets the packet request rate, deploys or
 * retracts the field to match collectionFieldEnabled and the landed state, draws ore, then
 * dispatches. DeployField(false) adds the same vectors negated, so it only cancels a deployment
 * made at the same gameSpaceX/Y and RANGE. Destruction returns stored ore to the cell.
 */
using UnityEngine;

public class SprayerManager : MoveManager
{
	/// <summary>
	/// Number of DispatchPacketOre calls to wait after neither a landing pad nor a refinery was
	/// found.
	/// </summary>
	const int ORE_QUELL_TIME			= 30;
	/// <summary>
	/// Number of DispatchPacketOre calls between two ore packets.
	/// </summary>
	const int ORE_COOL_DOWN			= 5;

	/// <summary>
	/// Field radius in cells, doubled by RANGE over a power zone.
	/// </summary>
	int BASE_RANGE							= 14;
	/// <summary>
	/// Size of the vector added to each cell's field entries by DeployField.
	/// </summary>
	public	int STRENGTH					= 2000000;

	bool	deployed							= false;
	/// <summary>
	/// Passed by ref to GetACRefinery, so its value carries over from one dispatch to the next.
	/// </summary>
	int		oreRefineryIndex			= 0;
	int		oreQuell							= 0;
	int		oreCoolDown					= 0;

	/// <summary>
	/// Makes the power-zone check run once per landing rather than every tick.
	/// </summary>
	bool	checkLandedState					= false;
	bool	overPZ								= false;

	[System.NonSerialized]
	public bool		collectionFieldEnabled 	= false;
	[System.NonSerialized]
	public bool		dispatchOre					= false;
	[System.NonSerialized]
	public bool		alwaysOn						= false;
	
	int RANGE
	{
		// Evaluated live on each read rather than taken from overPZ: 14 normally, 28 over a power
		// zone.
		get { return OverPowerZone() ? (int)(BASE_RANGE * 2.0f) : BASE_RANGE; }
	}
	
	//-------------------------------------------------------------------------
	
	public override void Awake()
	{
		// Set before base.Awake() so the value is already in place while the base Awake runs.
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_SPRAYER, 0);

		base.Awake();
	}
	
	//-------------------------------------------------------------------------
	
	public override void Start()
	{
		// Registers in the shared sprayers list, and DestroyUnit removes it again.
		GameSpace.instance.sprayers.Add(this);
		
		base.Start();
	}
	
	//-------------------------------------------------------------------------
	
	public override void BuildComplete()
	{
		base.BuildComplete();
		
        PACKETAC_REQUEST_RATE	= 8;
	}
	
	//-------------------------------------------------------------------------
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// DeployField returns at once when destroyed is set, so the field must be retracted here,
		// before base.DestroyUnit.
		DeployField(false);
		GameSpace.instance.sprayers.Remove(this);
		
		// Puts stored ore back as negative creeper at the same 5,000,000-per-unit rate used when
		// drawing: an ammoAC of 3 adds -15,000,000.
		GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, (int)(this.ammoAC * (-5000000)), true, false);
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}

	//-------------------------------------------------------------------------
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if ((currentState == State.Landed) && !checkLandedState)
		{
			overPZ = OverPowerZone();
			
			checkLandedState = true;
		}
		else if (currentState != State.Landed)
		{
			checkLandedState = false;
			overPZ = false;
		}
		
		// Example: over a power zone with techFireRateCount 2 this gives 8 - 5 - 2 = 1, and larger
		// tech counts are clamped to 0 below.
		PACKETAC_REQUEST_RATE = 8 - (overPZ ? 5 : 0) - UnitSettings.techFireRateCount;
		if (PACKETAC_REQUEST_RATE < 0)
		{
			PACKETAC_REQUEST_RATE = 0;
		}
		
		// If landed and enabled but not yet enabled, do it
		if (collectionFieldEnabled && (currentState == State.Landed) && !deployed && !destroyed && !isBuilding && enabled)
		{
			DeployField(true);
		}
		else if ((currentState != State.Landed) || !enabled || !collectionFieldEnabled)
		{
			// If deployed but we don't want to be--disable
			if (deployed)
			{
				DeployField(false);
			}
		}

		// The field logic above still runs while building, but no ore is drawn or dispatched.
		if (isBuilding)
		{
			return;
		}
		
		// Once on the ground, we start pulling up ore from the cell below
		if ((currentState == State.Landed) && (ammoAC < MAX_AMMOAC))
		{
			// Ore is drawn only when dispatching or when the field is deployed.
			if (dispatchOre || deployed)
			{
				int creeper = GameSpace.instance.creeperSimulation.GetCreeper(gameSpaceX, gameSpaceY, false);
				if (creeper < 0)
				{
					float spaceLeft = MAX_AMMOAC - ammoAC;
					// Example: a cell at -2,500,000 yields 0.5, which is capped by the room left
					// in ammoAC.
					float howMuch = ((float)creeper) / (-5000000);	// Getting ore from a single source is 5 times slower than creeper
					float chunkCreeper = (spaceLeft < howMuch ? spaceLeft : howMuch);
					
					ammoAC += chunkCreeper;
					// The two negations cancel, so this is a positive amount: taking 0.5 adds
					// 2,500,000 and brings the -2,500,000 cell back to 0.
					int chunkAmount = (int)(-chunkCreeper * -5000000);
					GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, chunkAmount, false, false);
				}
			}
		}
		
		if (dispatchOre && (ammoAC > MAX_AMMOAC - MAX_AMMOAC_HEDGE + 1.0f))
		{
			DispatchPacketOre();
		}
	}
	
	//-------------------------------------------------------------------------
	
	void DispatchPacketOre()
	{
		// A packet needs at least one whole unit of ore, an expired cool-down and no quell.
		// Otherwise the call only counts both timers down.
		if ((ammoAC >= 1.0f) && (oreCoolDown <= 0) && (oreQuell == 0))
		{
			ACRefineryManager acRefinery		= OreMineManager.GetACRefinery(this, ref oreRefineryIndex);
			// A landing pad takes precedence over the refinery, although GetACRefinery is still
			// called first.
			SupplyDroneLandingPadManager landingPad	= OreMineManager.GetSupplyDroneLandingPad(this, null);

			if (landingPad != null)
			{
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, landingPad);					
				ammoAC--;
				oreCoolDown = ORE_COOL_DOWN;
			}
			else if (acRefinery != null)
			{
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, acRefinery.baseUnit);					
				ammoAC--;
				oreCoolDown = ORE_COOL_DOWN;
			}
			else
			{
				oreQuell = ORE_QUELL_TIME;
			}
		}
		else
		{
			if (oreQuell > 0)
			{
				oreQuell--;
			}
			if (oreCoolDown > 0)
			{
				oreCoolDown--;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	
	void DeployField(bool deploy)
	{
		int			range		= RANGE;
		
		// The early returns make repeated deploy or retract calls no-ops, so the field vectors are
		// never added twice.
		if (destroyed)
		{
			return;
		}
		if (deploy && deployed)
		{
			return;
		}
		if (!deploy && !deployed)
		{
			return;
		}

		deployed			= deploy;

		///////////////////////////////////////////////////
		// Update field dynamics
		
		for (int usy = gameSpaceY - range; usy <= gameSpaceY + range; usy++)
		{
			for (int usx = gameSpaceX - range; usx <= gameSpaceX + range; usx++)
			{
				if ((usx < 0) || (usy < 0) || (usx >= GameSpace.GAMESPACE_WIDTH) || (usy >= GameSpace.GAMESPACE_HEIGHT))
				{
					continue;
				}
				
				int distSqr = (gameSpaceX - usx) * (gameSpaceX - usx) + (gameSpaceY - usy) * (gameSpaceY - usy);
				// Keeps cells strictly inside the circle and skips the centre, which would also
				// divide by zero below. With range 14, cells need distSqr < 196.
				if ((distSqr >= (range * range)) || (distSqr == 0))
				{
					continue;
				}
		        
				float dX 		= gameSpaceX - usx;
				float dY 		= gameSpaceY - usy;
		        float dist 		= Mathf.Sqrt(distSqr);
		        float strength	= STRENGTH * dist / range;
		        // This is the unit vector from the cell toward the sprayer, scaled by STRENGTH. A
		        // cell 3 to the left has dX = 3 and dist = 3, giving chunkX = 2,000,000 and chunkY
		        // = 0.
		        float chunkX	= (dX /= dist) * STRENGTH;
		        float chunkY	= (dY /= dist) * STRENGTH;
		        
		        if (!deploy)
		        {
		        	chunkX = -chunkX;
		        	chunkY = -chunkY;
		        }
				
				// The field arrays are row-major, indexed by x + y * GAMESPACE_WIDTH.
				GameSpace.instance.creeperSimulation.fieldsGoodDownUp[usx + usy * GameSpace.GAMESPACE_WIDTH] += (int)chunkY;
				GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[usx + usy * GameSpace.GAMESPACE_WIDTH] += (int)chunkX;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	// SAVE / LOAD FUNCTIONS
	//

	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Sprayer");
	}
	
	//-------------------------------------------------------------------------
	
	public override System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc)
	{
		System.Xml.XmlNode	node	= base.WriteXML(doc);

		XMLHelper.WriteNode(node, "d", deployed);
		XMLHelper.WriteNode(node, "cfe", collectionFieldEnabled);
		XMLHelper.WriteNode(node, "do", dispatchOre);
		XMLHelper.WriteNode(node, "aon", alwaysOn);

		return node;
	}
	
	//-------------------------------------------------------------------------

	public override void ReadXML(System.Xml.XmlNode node)
	{
		base.ReadXML(node);

		collectionFieldEnabled	= XMLHelper.ReadBoolNode(node, "cfe");
		dispatchOre				= XMLHelper.ReadBoolNode(node, "do");
		alwaysOn				= XMLHelper.ReadBoolNode(node, "aon");
		// The saved deployed flag is not copied directly. DeployField(true) rebuilds the field
		// vectors and sets deployed, which works only while deployed is still false.
		bool		dep			= XMLHelper.ReadBoolNode(node, "d");
		if (dep)
        {
			DeployField(true);
        }
	}
}
