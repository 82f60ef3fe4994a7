/*
 * Refinery component on a command node. Each ore packet applied adds one unit of AC, the stock is
 * capped at the tank size each tick and copied to the node's ammoAC, and each AC packet dispatched
 * to a unit spends one. Reserved deliveries count against free space. A piston and mist animation
 * runs after each arrival.
 */
using System;
using System.Xml;
using UnityEngine;

public class ACRefineryManager : MonoBehaviour, IManager, IPacketACDispatcher
{
	public const int PACKET_SIZE = 1;

	[NonSerialized]
	public CommandNodeManager baseUnit;

	[NonSerialized]
	public float distanceToOreMine;

	public const int ORE_PACKET_PROCESS_TIME = 0;

	private int _TANK_SIZE = 200;

	[NonSerialized]
	public int containedAC;

	private int waitingOrePackets;

	private int processCounter;

	[NonSerialized]
	public int assignedPacketOres;

	private const int SHOW_MIST_TIME = 60;

	private const float pistonBaseX = 16f;

	private const float pistonBaseY = -17f;

	private Transform pistonTransform;

	private float pistonCounter;

	private int showMistCounter;

	private int updateCount;

	/// <summary>
	/// The tank is a base of 200 plus 100 per AC storage tech, so with two techs it holds 400. The
	/// setter changes only the base.
	/// </summary>
	public int TANK_SIZE
	{
		get
		{
			return _TANK_SIZE + 100 * UnitSettings.techACStorageCount;
		}
		set
		{
			_TANK_SIZE = value;
		}
	}

	public void Awake()
	{
		pistonTransform = base.transform.Find("Piston");
		pistonTransform.localPosition = new Vector3(16f, -17f, -0.005f);
	}

	public void Start()
	{
		GameSpace.instance.refineries.Add(this);
		baseUnit = base.gameObject.GetComponent<CommandNodeManager>();
		baseUnit.managers.Add(this);
	}

	public void Destroy()
	{
		GameSpace.instance.refineries.Remove(this);
	}

	public void Reset()
	{
	}

	public void ApplyPacket(PacketManager pm)
	{
		if (pm.type == PacketManager.PACKET_TYPE.ORE)
		{
			containedAC++;
			// Restarts the animation, which ends after 60 mist puffs at one every fourth tick,
			// about 240 ticks.
			showMistCounter = 60;
		}
	}

	public void AssignPacketOre()
	{
		assignedPacketOres++;
	}

	public void UnassignPacketOre()
	{
		if (assignedPacketOres > 0)
		{
			assignedPacketOres--;
		}
	}

	public bool NeedsPacketOre()
	{
		// Delivered, waiting and reserved ore all count toward the tank, so a 200 tank holding 150
		// with 50 reserved reports no need.
		return baseUnit.enabled && containedAC + waitingOrePackets + assignedPacketOres < TANK_SIZE;
	}

	public void GameUpdate()
	{
		if (baseUnit.isBuilding || baseUnit.destroyed)
		{
			return;
		}
		// ApplyPacket adds ore without checking the tank, so any excess is trimmed here before
		// being copied to the node.
		if (containedAC > TANK_SIZE)
		{
			containedAC = TANK_SIZE;
		}
		baseUnit.ammoAC = containedAC;
		if (showMistCounter > 0)
		{
			if (pistonTransform != null)
			{
				pistonTransform.localPosition = new Vector3(16f + Mathf.Sin(pistonCounter) * 3f, -17f, -0.005f);
			}
			pistonCounter += 0.1f;
			if (updateCount % 4 == 0)
			{
				MistManager.GetMist(baseUnit.coordX + 29f, baseUnit.coordY, -0.02f, new Color(0f, 1f, 1f));
				showMistCounter--;
			}
		}
		updateCount++;
	}

	public bool DispatchPacketAC(UnitManager u)
	{
		if (containedAC >= 1)
		{
			PacketManager packet = PacketManager.GetPacket(PacketManager.PACKET_TYPE.AC, baseUnit, u);
			// A unit is spent only if a live packet was obtained, so a failed request keeps the
			// stock.
			if (packet != null && !packet.destroyed)
			{
				containedAC--;
				baseUnit.acUse++;
				return true;
			}
		}
		return false;
	}

	public XmlNode WriteXML(XmlNode doc)
	{
		XmlElement xmlElement = XMLHelper.WriteNode(doc, "ACRefineryManager");
		XMLHelper.WriteNode(xmlElement, "arc", containedAC);
		XMLHelper.WriteNode(xmlElement, "arw", waitingOrePackets);
		XMLHelper.WriteNode(xmlElement, "arp", processCounter);
		return xmlElement;
	}

	public void ReadXML(XmlNode node)
	{
		containedAC = XMLHelper.ReadIntNode(node, "arc");
		waitingOrePackets = XMLHelper.ReadIntNode(node, "arw");
		processCounter = XMLHelper.ReadIntNode(node, "arp");
	}
}
