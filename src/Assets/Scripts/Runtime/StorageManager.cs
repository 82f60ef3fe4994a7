/// <summary>
/// Holds an energy stash that is mirrored into ammo. Each enabled tick it adds the stash to a
/// 30-sample rolling sum, then splits the whole stash evenly among the enabled EnergyManagers that
/// list it as connected, and zeroes it. Over a power zone its capacity is multiplied by 10 at
/// Start.
/// </summary>
public class StorageManager : UnitManager
{
	int			rollingIndex			= 0;
	int			rollingSampleCount	= 0;
	float			runningTotal				= 0.0f;
	float			_energyStash			= 0;
	public float			energyStashMax	= 30;

	/// <summary>
	/// Ring buffer of the last 30 stash values, whose sum is kept in runningTotal.
	/// </summary>
	float[]			rollingEnergyStash		= new float[30];

	float PZ_ENERGY_STASH_MAX_MOD	= 10;

	public float	energyStash
	{
		get { return _energyStash; }
		
		set
		{
			_energyStash	= value;

			// Every write to energyStash also updates ammo, including the zeroing in GameUpdate
			// and loading in ReadXML.
			ammo				= energyStash;
		}
	}
	
	//-------------------------------------------------------------------------
	
	public override void Awake()
	{
		base.Awake();
	}
	
	//-------------------------------------------------------------------------
	
	public override void Start()
	{
		base.Start();

		// Improve power stash if we're in a powerzone
		if (OverPowerZone())
		{
			// The default 30 becomes 300.
			energyStashMax	*= PZ_ENERGY_STASH_MAX_MOD;
		}
		
		MAX_AMMO		= energyStashMax;
	}
	
	//-------------------------------------------------------------------------
	
	public override void GameUpdate()
	{
		base.GameUpdate();

		if (enabled)
		{
			// Figure current energy level based on average of energyStash
			runningTotal -= rollingEnergyStash[rollingIndex];
			runningTotal += energyStash;

			rollingEnergyStash[rollingIndex] = energyStash;

			rollingIndex++;
			rollingSampleCount++;

			if (rollingIndex >= rollingEnergyStash.Length)
			{
				rollingIndex = 0;
			}
			
			/////////////////////////////
			
			int count = 0;
			// Connected managers are counted first so the split is even: a stash of 6 with two
			// managers gives each 3.
			foreach (EnergyManager energyManager in GameSpace.instance.energyManagers)
			{
				if (energyManager.enabled && energyManager.connectedUnits.Contains(this))
				{
					count++;
				}
			}

			// With no connected manager the stash is kept and builds up.
			if (count > 0)
			{
				foreach (EnergyManager energyManager in GameSpace.instance.energyManagers)
				{
					if (energyManager.enabled && energyManager.connectedUnits.Contains(this))
					{
						// Spread it among active connected energy managers
						energyManager.energyStash += (energyStash / count);
					}
				}
				
				// Eliminate our own stash
				energyStash = 0;
			}
		}
		else
		{
			// Don't do anything right now
		}
	}
	
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	// SAVE / LOAD FUNCTIONS
	//

	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Storage");
	}
	
	//-------------------------------------------------------------------------
	
	public override System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc)
	{
		System.Xml.XmlNode	node	= base.WriteXML(doc);


		XMLHelper.WriteNode(node, "eS", energyStash);

		return node;
	}
	
	//-------------------------------------------------------------------------

	public override void ReadXML(System.Xml.XmlNode node)
	{
		base.ReadXML(node);


		energyStash			= XMLHelper.ReadFloatNode(node, "eS");
	}
}
