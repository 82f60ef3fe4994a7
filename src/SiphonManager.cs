/*
 * A siphon that drains the resource pack on its own cell according to the pack's type. Energy is
 * split among the enabled energy managers connected to it. Ore goes out as packets to a landing
 * pad or a refinery. Aether becomes aether balls while the numen can take them. UpdateResourcePack
 * relinks the pack whenever it is missing or on another cell, and destroys the siphon if none is
 * found. Once the pack is empty, both pack and siphon are destroyed; ore waits 60 ticks first.
 * quell spaces out ore and aether dispatches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class SiphonManager : UnitManager
{
	/// <summary>
	/// A dispatch sets quell to 5 and the same call lowers it to 4. Four more calls bring it to 0,
	/// so dispatches happen once every 5 calls.
	/// </summary>
	private const int QUELL_TIME = 5;

	[NonSerialized]
	public ResourcePackManager resourcePack;
	private int quell = 0;
	private int refineryIndex = 0;
	private int destroyCount;
	[NonSerialized]
	public float lastResourceStorage = -1;
	[NonSerialized]
	public bool emptied = false;

	
	public override void Awake()
	{
		BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_SIPHON);
		
		base.Awake();
	}
	
	public override void Start()
	{
		GameSpace.instance.siphons.Add(this);
		
		base.Start();

		// Starting ammo at 0 with MAX_AMMO taken from the pack; GameUpdate then copies the pack's
		// amt into ammo.
		UpdateResourcePack();
		if(resourcePack != null)
		{
			lastResourceStorage = resourcePack.amt;
			MAX_AMMO = resourcePack.max_amt;
			ammo = 0;
		}
	}
	
	public override void BuildComplete()
	{
		base.BuildComplete();
		
		// fix for 253 instant deploy
		if(selected)
		{
			try
			{
				UberFind.Find("SiphonPanel", "DestroyResourceButton").GetComponent<UIButton>().isEnabled = true;
			}
			catch(System.Exception)
			{
				return;
			}
		}
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		UpdateResourcePack();
		
		if(destroyed)
		{
			return;
		}
		
		if(isBuilding)
		{
			return;
		}
		
		if(!enabled || !armed)
		{
			return;
		}
		
		// Green mist appears when an energy pack's amount dropped since the last tick.
		if((resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY) && (resourcePack.amt < lastResourceStorage))
		{
			MistManager.GetMist(coordX, coordY, coordZ, new Color(0.1f, 1.0f, 0.1f), 12, 6, 0.5f, 2.0f);
		}
		lastResourceStorage = resourcePack.amt;
		
		// The pack counts as empty at 0.05 or less for energy, and below 1 for other types.
		if(((resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY) && (lastResourceStorage <= 0.05f))
		   || ((resourcePack.resourceType != ResourcePackManager.RESOURCE_TYPE.ENERGY) && (lastResourceStorage < 1.0f)))
		{
			emptied = true;		// mark that the pack has been emptied.  siphons will not put them back.
			if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE)
			{
				// destroyCount rises once per empty tick from 0, so an ore pack and its siphon are
				// destroyed on the 61st empty tick.
				if(destroyCount >= 60)
				{
					resourcePack.DestroyUnit(false, 1.0f, false);
					DestroyUnit(false, 1.0f, false);
				}
				destroyCount++;
			}
			else
			{
				resourcePack.DestroyUnit(false, 1.0f, false);
				DestroyUnit(false, 1.0f, false);
			}
			return;
		}
		else
		{
			MAX_AMMO = resourcePack.max_amt;
			// Ammo mirrors the pack so the unit shows how much is left.
			ammo = resourcePack.amt;
			
			if(armed)
			{
				if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY)
				{
					DispatchEnergy();
				}
				else if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE)
				{
					DispatchOre();
				}
				else if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.AETHER)
				{
					DispatchAether();
				}
			}
		}
	}
	
	public void DestroyResourcePack()
	{
		if(isBuilding == false)
		{
			UpdateResourcePack();
			if(resourcePack != null)
			{
				resourcePack.DestroyUnit(true, 1.0f, false);
				DestroyUnit(false, 1.0f, false);
			}
		}
	}
	
	private void UpdateResourcePack()
	{
		// The pack is looked up again when none is linked or when its cell no longer matches this
		// siphon's cell.
		if((resourcePack == null) || (gameSpaceX != resourcePack.gameSpaceX) || (gameSpaceY != resourcePack.gameSpaceY))
		{
			resourcePack = GetResourcePackManager();
			if(resourcePack == null)
			{
				DestroyUnit(false, 1.0f, false);
			}
		}
	}
	
	private void DispatchEnergy()
	{
		// The first pass counts connected enabled managers, and the second gives each an equal
		// share of the whole stash. A stash of 3.0 over two managers gives 1.5 each. With none
		// connected the pack is left untouched.
		int connectedPylonCount = 0;
		foreach(EnergyManager em in GameSpace.instance.energyManagers)
		{
			if(em.enabled && em.connectedUnits.Contains(this))
			{
				connectedPylonCount++;
			}
		}
		
		if(connectedPylonCount > 0)
		{
			float stash = resourcePack.amt;
			foreach(EnergyManager em in GameSpace.instance.energyManagers)
			{
				if(em.enabled && em.connectedUnits.Contains(this))
				{
					em.energyStash += stash / connectedPylonCount;
				}
			}
			resourcePack.amt = 0;
		}
	}
	

	
	private void DispatchOre()
	{
		if((resourcePack.amt >= 1) && (quell == 0))
		{
			bool dispatchComplete = false;
			// A landing pad takes priority over a refinery; refineryIndex is passed by reference
			// and saved in the XML. The amount drops only if a packet was sent, but quell resets
			// either way.
			ACRefineryManager acRefinery = OreMineManager.GetACRefinery(this, ref refineryIndex);
			SupplyDroneLandingPadManager supplyDroneLandingPad = OreMineManager.GetSupplyDroneLandingPad(this);
			if(supplyDroneLandingPad != null)
			{
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, supplyDroneLandingPad);
				dispatchComplete = true;
			}
			else if(acRefinery != null)
			{
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, acRefinery.baseUnit);
				dispatchComplete = true;
			}
			
			if(dispatchComplete)
			{
				resourcePack.amt--;
				MistManager.GetMist(coordX, coordY, coordZ, new Color(0.8f, 0.5f, 0.0f), 12, 6, 0.5f, 2.0f);
			}
			
			quell = QUELL_TIME;
		}
		if(quell > 0)
		{
			quell--;
		}
	}
	
	private void DispatchAether()
	{
		if((resourcePack.amt >= 1) && (quell == 0))
		{
			if(GameSpace.instance.numen != null)
			{
				// Aether is spent only while the numen exists, is built, is enabled and has ammo;
				// otherwise quell still resets.
				if(!GameSpace.instance.numen.isBuilding && GameSpace.instance.numen.enabled && (GameSpace.instance.numen.ammo > 0))
				{
					resourcePack.amt--;
					// The amount is already taken before the cast, so a null ball still uses up
					// one unit.
					AetherBallManager aetherBall = AmmoManager.GetAmmo("AetherBall") as AetherBallManager;
					if(aetherBall != null)
					{
						aetherBall.Setup(transform.localPosition);
					}

					MistManager.GetMist(coordX, coordY, coordZ, new Color(1.0f, 1.0f, 1.0f), 12, 6, 0.5f, 2.0f);
				}
			}

			quell = QUELL_TIME;
		}
		if(quell > 0)
		{
			quell--;
		}
	}
	
	private ResourcePackManager GetResourcePackManager()
	{
		foreach(ResourcePackManager rpm in GameSpace.instance.resourcePacks)
		{
			if((gameSpaceX == rpm.gameSpaceX) && (gameSpaceY == rpm.gameSpaceY))
			{
				return rpm;
			}
		}
		return null;
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.siphons.Remove(this);
		
		base.DestroyUnit(explosionEffect, scale, manual);
		// Only destruction that was not manual leaves a trail effect at the siphon's position.
		if(!manual)
		{
			EffectManager.GetEffect("MoveTrail", gameObject.transform.localPosition + new Vector3(0, 0, -0.01f), new Vector3(2.0f, 2.0f, 1.0f), 1.0f / 30.0f);
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Siphon");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "sipr", refineryIndex);
		XMLHelper.WriteNode(node, "sipq", quell);
		XMLHelper.WriteNode(node, "sidc", destroyCount);
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		// The siphon's own counters are read before base.ReadXML runs.
		refineryIndex = XMLHelper.ReadIntNode(node, "sipr");
		quell = XMLHelper.ReadIntNode(node, "sipq");
		destroyCount = XMLHelper.ReadIntNode(node, "sidc");
		
		base.ReadXML(node);
	}
}
