/*
 * Moves pooled packets along unit-to-unit travel paths and runs the network step that sends them
 * out. GetPacket takes a packet from its type's pool, finds a path and marks the target as
 * expecting it. GameUpdate moves the packet along the path each step, rerouting when a leg is
 * gone, and Deliver hands it to the target. Finish releases the target's expectation and returns
 * the packet to the pool. NetworkUpdate rebuilds the network connections, shares energy, then
 * dispatches packets oldest request first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PacketManager : MonoBehaviour
{
	public enum PACKET_TYPE
	{
		AC,
		AMMO,
		CONSTRUCTION,
		OPERATE,
		ORE
	}

	// World units a packet travels in one game step, before the packet speed tech.
	private const float BASE_SPEED = 2.5f;

	[NonSerialized]
	public PACKET_TYPE type;
	/// <summary>
	/// True while the packet is out of play; GetPacket clears it and Finish sets it again.
	/// </summary>
	[NonSerialized]
	public bool destroyed = true;
	[NonSerialized]
	public bool rotateWhenMoving;
	private UnitManager sourceUnit;
	private UnitManager targetUnit;

	/// <summary>
	/// The units from start to target as PathFinder gives them; index 0 is the unit the packet set
	/// out from.
	/// </summary>
	private List<UnitManager> travelPath;
	/// <summary>
	/// Index in travelPath of the unit the packet is moving toward; the leg in progress runs from
	/// nextIndex - 1 to that unit.
	/// </summary>
	private int nextIndex;
	private float x;
	private float y;
	/// <summary>
	/// Whether the target currently counts this packet as on its way, so that the count is released
	/// only once.
	/// </summary>
	private bool assigned;
	private PacketPool pool;
	private PackedSprite sprite;

	private float Speed
	{
		get
		{
			// Each packet speed tech adds a quarter of the base speed: with 2 techs, 2.5 × 1.5 =
			// 3.75 per step.
			return BASE_SPEED * (1f + 0.25f * UnitSettings.techPacketSpeedCount);
		}
	}

	public virtual void Awake()
	{
		sprite = GetComponent<PackedSprite>();
	}

	/// <summary>
	/// Ore and anti-creeper packets have their own prefab and pool. Every other type shares the
	/// plain Packet pool and is told apart by color in SetLook.
	/// </summary>
	private static PacketPool GetPool(PACKET_TYPE type, out string prefab)
	{
		if (type == PACKET_TYPE.ORE)
		{
			prefab = "PacketOre";
			return GameSpace.instance.packetOrePool;
		}
		if (type == PACKET_TYPE.AC)
		{
			prefab = "PacketAC";
			return GameSpace.instance.packetACPool;
		}
		prefab = "Packet";
		return GameSpace.instance.packetPool;
	}

	// A packet of the type on its way from one unit to the other; destroyed at once when no line leads there.
	// With no units (a saved packet about to be read) it only comes out of the pool.
	public static PacketManager GetPacket(PACKET_TYPE type, UnitManager from, UnitManager to)
	{
		string prefab;
		PacketPool pool = GetPool(type, out prefab);
		PacketManager p = pool.Get(prefab);
		p.pool = pool;
		p.type = type;
		p.destroyed = false;
		p.assigned = false;
		p.sourceUnit = from;
		p.targetUnit = to;
		p.travelPath = null;
		// Starts at 1 because the first entry of the path is the sending unit itself.
		p.nextIndex = 1;
		// Renderers are turned back on here, since Finish hid them when the packet was pooled.
		p.SetLook();
		if (from == null || to == null)
		{
			return p;
		}
		p.travelPath = PathFinder.GetTravelPath(from, to);
		if (p.travelPath == null)
		{
			// The packet returned here is already finished and back in its pool, with destroyed
			// set.
			p.Finish();
			return p;
		}
		// The target is told before the packet is placed, so it counts the packet from the moment
		// the packet exists.
		p.Assign();
		p.x = from.coordX;
		p.y = from.coordY;
		p.UpdateTransform(0f, 0f);
		return p;
	}

	private void SetLook()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.enabled = true;
		}
		if (sprite == null)
		{
			return;
		}
		if (type == PACKET_TYPE.CONSTRUCTION)
		{
			sprite.SetColor(new Color(0.6f, 0.8f, 1f));
		}
		else if (type == PACKET_TYPE.AMMO)
		{
			sprite.SetColor(new Color(1f, 0.3f, 0.3f));
		}
		else if (type == PACKET_TYPE.OPERATE)
		{
			sprite.SetColor(new Color(0.3f, 1f, 0.3f));
		}
		else if (type == PACKET_TYPE.ORE)
		{
			sprite.SetColor(new Color(1f, 0.6f, 0.1f));
		}
		else
		{
			sprite.SetColor(new Color(0f, 1f, 1f));
		}
	}

	// The unit counts the packet as on its way (it asks for no more than it needs).
	private void Assign()
	{
		// AC and ore packets use their own counters on the target; an ore packet sent to a Command
		// Node is counted by that node's refinery.
		if (type == PACKET_TYPE.AC)
		{
			targetUnit.AssignPacketAC();
		}
		else if (type == PACKET_TYPE.ORE)
		{
			if (targetUnit is SupplyDroneLandingPadManager)
			{
				((SupplyDroneLandingPadManager)targetUnit).AssignPacketOre();
			}
			else if (targetUnit is CommandNodeManager)
			{
				((CommandNodeManager)targetUnit).refineryManager.AssignPacketOre();
			}
		}
		else
		{
			targetUnit.AssignPacket();
		}
		assigned = true;
	}

	private void Unassign()
	{
		if (!assigned)
		{
			return;
		}
		assigned = false;
		// This is a reference test rather than Unity's ==, so a target whose object was destroyed
		// is still released.
		if ((object)targetUnit == null)
		{
			return;
		}
		if (type == PACKET_TYPE.AC)
		{
			targetUnit.UnassignPacketAC();
		}
		else if (type == PACKET_TYPE.ORE)
		{
			if (targetUnit is SupplyDroneLandingPadManager)
			{
				((SupplyDroneLandingPadManager)targetUnit).UnassignPacketOre();
			}
			else if (targetUnit is CommandNodeManager && ((CommandNodeManager)targetUnit).refineryManager != null)
			{
				((CommandNodeManager)targetUnit).refineryManager.UnassignPacketOre();
			}
		}
		else
		{
			targetUnit.UnassignPacket();
		}
	}

	public void GameUpdate()
	{
		if (destroyed)
		{
			return;
		}
		// A lost path or a lost target ends the packet without delivery.
		if (travelPath == null || targetUnit == null || targetUnit.destroyed)
		{
			Finish();
			return;
		}
		// A path holding only the sender, as when sender and target are the same unit, delivers on
		// the next step.
		if (nextIndex >= travelPath.Count)
		{
			Deliver();
			return;
		}
		// One step of travel; a line between two relays is crossed twice as fast.
		float time = 1f;
		float dirX = 0f;
		float dirY = 0f;
		// time is the fraction of this step still to travel; reaching a unit with some left over
		// carries on along the next leg. E.g. at speed 3.75 with 3 units to go, the packet reaches
		// the unit and 0.2 of the step remains for the following leg.
		while (time > 0f)
		{
			UnitManager prev = travelPath[nextIndex - 1];
			UnitManager next = travelPath[nextIndex];
			// Lost with the line it was on
			if (next == null || next.destroyed || prev == null || prev.destroyed || prev.GetPathTo(next) == null)
			{
				Finish();
				return;
			}
			// Speed is chosen per leg, so a step that passes a unit can change speed there.
			float speed = Speed * (prev is RelayManager && next is RelayManager ? 2f : 1f);
			float dx = next.coordX - x;
			float dy = next.coordY - y;
			float dist = Mathf.Sqrt(dx * dx + dy * dy);
			// At zero distance the last direction is kept, so the rotation does not reset.
			if (dist > 0f)
			{
				dirX = dx / dist;
				dirY = dy / dist;
			}
			// The packet stops short of the unit, with all of the remaining time used.
			if (dist > speed * time)
			{
				x += dirX * speed * time;
				y += dirY * speed * time;
				break;
			}
			x = next.coordX;
			y = next.coordY;
			// This subtracts the share of the step that the leg took.
			time -= dist / speed;
			nextIndex++;
			if (nextIndex >= travelPath.Count)
			{
				Deliver();
				return;
			}
			// At a unit on the way: go round a line that is gone
			UnitManager after = travelPath[nextIndex];
			if (after == null || after.destroyed || next.GetPathTo(after) == null)
			{
				// The new path starts at the unit just reached, so index 1 is again the next unit.
				travelPath = PathFinder.GetTravelPath(next, targetUnit);
				nextIndex = 1;
				if (travelPath == null)
				{
					Finish();
					return;
				}
			}
		}
		UpdateTransform(dirX, dirY);
	}

	private void UpdateTransform(float dirX, float dirY)
	{
		// Positions are local to the parent, with a fixed z of -0.5.
		transform.localPosition = new Vector3(x, y, -0.5f);
		if (rotateWhenMoving && (dirX != 0f || dirY != 0f))
		{
			transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(dirY, dirX) * Mathf.Rad2Deg);
		}
	}

	private void Deliver()
	{
		UnitManager t = targetUnit;
		// The packet is released before ApplyPacket, so the target no longer counts it as coming
		// when it receives it.
		Unassign();
		if (t != null && !t.destroyed)
		{
			t.ApplyPacket(this);
		}
		Finish();
	}

	// Out of play: back to its pool.
	private void Finish()
	{
		Unassign();
		destroyed = true;
		travelPath = null;
		sourceUnit = null;
		targetUnit = null;
		// The packet is moved far off the map and hidden, so a pooled packet is never seen.
		transform.localPosition = new Vector3(-10000f, 0f, 0f);
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.enabled = false;
		}
		if (pool != null)
		{
			// Pool ignores a packet it does not hold as active, so a second Finish does not push
			// the packet twice.
			pool.Pool(this);
		}
	}

	public void WriteXML(XmlNode doc)
	{
		// Expects a packet in play, with targetUnit and travelPath set; a missing source is
		// written as -1.
		XmlElement node = XMLHelper.WriteNode(doc, "Packet");
		XMLHelper.WriteNode(node, "t", (int)type);
		XMLHelper.WriteNode(node, "su", sourceUnit != null ? sourceUnit.unitUID : -1);
		XMLHelper.WriteNode(node, "tu", targetUnit.unitUID);
		XMLHelper.WriteNode(node, "x", x);
		XMLHelper.WriteNode(node, "y", y);
		XMLHelper.WriteNode(node, "ni", nextIndex);
		int[] uids = new int[travelPath.Count];
		for (int i = 0; i < uids.Length; i++)
		{
			uids[i] = travelPath[i].unitUID;
		}
		XMLHelper.WriteNode(node, "p", uids);
	}

	public void ReadXML(XmlNode node)
	{
		// Type and pool are not read here; they stay as GetPacket set them.
		sourceUnit = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "su"));
		targetUnit = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "tu"));
		x = XMLHelper.ReadFloatNode(node, "x");
		y = XMLHelper.ReadFloatNode(node, "y");
		nextIndex = XMLHelper.ReadIntNode(node, "ni");
		travelPath = new List<UnitManager>();
		foreach (int uid in XMLHelper.ReadIntArrayNode(node, "p"))
		{
			UnitManager u = XMLHelper.GetUnitByUID(uid);
			if (u == null)
			{
				// One missing unit drops the whole path, and the check below then finishes the
				// packet.
				travelPath = null;
				break;
			}
			travelPath.Add(u);
		}
		// nextIndex must name a unit after the first, because GameUpdate reads
		// travelPath[nextIndex - 1] and travelPath[nextIndex].
		if (targetUnit == null || travelPath == null || nextIndex < 1 || nextIndex >= travelPath.Count)
		{
			Finish();
			return;
		}
		// On load the packet takes no request: its unit's saved request count stands.
		UpdateTransform(0f, 0f);
	}

	// The network step that GameSpace runs before the units' update each game step: which units each Command Node
	// and each landed Guppy reaches, energy shared across the energy managers of a network (the overflow into its
	// storage), packets dispatched to the units asking for them (oldest request first), the Command Nodes' figures.
	public static void NetworkUpdate()
	{
		GameSpace gs = GameSpace.instance;
		List<UnitManager> units = new List<UnitManager>();
		// Only live units with a paths list take part. Their primary Command Node and supply drone
		// are cleared before the connection passes below run.
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (um != null && !um.destroyed && um.paths != null)
			{
				um.primaryCommandNode = null;
				um.primarySupplyDrone = null;
				units.Add(um);
			}
		}
		// Every energy manager's list is cleared before any list is rebuilt.
		foreach (EnergyManager em in gs.energyManagers)
		{
			em.ClearConnectedUnits();
		}
		foreach (EnergyManager em in gs.energyManagers)
		{
			em.UpdateConnectedUnits();
		}
		foreach (SupplyDroneManager sd in gs.supplyDrones)
		{
			// Destroyed drones keep a null list, which Dispatchers and ACDispatchers read as
			// reaching no unit.
			sd.connectedUnits = null;
			if (!sd.destroyed)
			{
				sd.UpdateConnectedUnits();
			}
		}
		// Energy is shared before packets go out, and the Command Node figures are rolled over
		// only after dispatch.
		BalanceEnergy(gs);
		DispatchPackets(units);
		// A copy is iterated, so the list can change during LateGameUpdate without breaking the
		// loop.
		foreach (CommandNodeManager cn in gs.commandNodes.ToArray())
		{
			if (cn.destroyed)
			{
				continue;
			}
			// The finished step's production is kept in lastNetworkEnergyProduction, and the
			// counter restarts at zero.
			cn.lastNetworkEnergyProduction = cn.networkEnergyProduction;
			cn.networkEnergyProduction = 0f;
			cn.LateGameUpdate();
			cn.energyUse = 0f;
			cn.acUse = 0f;
		}
	}

	private static void BalanceEnergy(GameSpace gs)
	{
		foreach (EnergyManager em in gs.energyManagers)
		{
			// A manager already marked while balancing an earlier manager's network is skipped, so
			// each network is shared once per pass.
			if (!em.enabled || em.balanced)
			{
				continue;
			}
			float total = 0f;
			float capacity = 0f;
			foreach (EnergyManager e in em.connectedEnergyManagers)
			{
				if (e.enabled)
				{
					total += e.energyStash;
					capacity += e.energyStashMax;
				}
			}
			float kept = Mathf.Min(total, capacity);
			foreach (EnergyManager e in em.connectedEnergyManagers)
			{
				if (e.enabled)
				{
					// Energy is spread in proportion to each manager's maximum: stashes 30 and 10
					// with maxima 50 and 50 give 20 each. With a total of 120 over a capacity of
					// 100, each manager is filled and 20 overflows.
					e.energyStash = capacity > 0f ? kept * e.energyStashMax / capacity : 0f;
					e.balanced = true;
				}
			}
			float overflow = total - kept;
			// Overflow fills usable storage units in list order; whatever none of them can take is
			// not kept.
			foreach (UnitManager u in em.connectedStorageUnits)
			{
				StorageManager s = u as StorageManager;
				if (overflow <= 0f)
				{
					break;
				}
				if (s == null || s.destroyed || s.isBuilding || !s.enabled)
				{
					continue;
				}
				float take = Mathf.Min(overflow, s.energyStashMax - s.energyStash);
				if (take > 0f)
				{
					s.energyStash += take;
					overflow -= take;
				}
			}
		}
	}

	// Who can send a unit packets: the Command Nodes of its network (its own first, if on, with that kind of
	// packet allowed), then the landed Guppies carrying packets that reach it.
	private static List<IPacketDispatcher> Dispatchers(UnitManager u, PACKET_TYPE t)
	{
		List<IPacketDispatcher> list = new List<IPacketDispatcher>();
		foreach (CommandNodeManager cn in CommandNodes(u))
		{
			// Every packet type other than CONSTRUCTION is gated by the ammo dispatch switch.
			if (t == PACKET_TYPE.CONSTRUCTION ? cn.dispatchConstructionPackets : cn.dispatchAmmoPackets)
			{
				list.Add(cn);
			}
		}
		foreach (SupplyDroneManager sd in GameSpace.instance.supplyDrones)
		{
			if (!sd.destroyed && sd.CanSupplyPackets() && sd.connectedUnits != null && sd.connectedUnits.Contains(u))
			{
				list.Add(sd);
			}
		}
		return list;
	}

	// The same for anti-creeper: the refineries of its network's Command Nodes, then Guppies carrying AC.
	private static List<IPacketACDispatcher> ACDispatchers(UnitManager u)
	{
		List<IPacketACDispatcher> list = new List<IPacketACDispatcher>();
		foreach (CommandNodeManager cn in CommandNodes(u))
		{
			if (cn.dispatchACPackets && cn.refineryManager != null)
			{
				list.Add(cn.refineryManager);
			}
		}
		foreach (SupplyDroneManager sd in GameSpace.instance.supplyDrones)
		{
			if (!sd.destroyed && sd.CanSupplyPacketACs() && sd.connectedUnits != null && sd.connectedUnits.Contains(u))
			{
				list.Add(sd);
			}
		}
		return list;
	}

	// The active Command Nodes whose network reaches the unit, its primary one first.
	private static List<CommandNodeManager> CommandNodes(UnitManager u)
	{
		List<CommandNodeManager> list = new List<CommandNodeManager>();
		CommandNodeManager primary = u.primaryCommandNode;
		// A unit with no primary node, or outside its primary node's network, gets an empty list.
		if (primary == null || primary.destroyed || primary.energyManager.connectedUnits == null || !primary.energyManager.connectedUnits.Contains(u))
		{
			return list;
		}
		// A Command Node never lists itself, so it is never sent its own packets.
		if (primary.enabled && primary != u)
		{
			list.Add(primary);
		}
		foreach (UnitManager c in primary.energyManager.connectedCommandNodes)
		{
			CommandNodeManager cn = c as CommandNodeManager;
			if (cn != primary && cn != u && !cn.destroyed && cn.enabled)
			{
				list.Add(cn);
			}
		}
		return list;
	}

	private static void DispatchPackets(List<UnitManager> units)
	{
		List<UnitManager> wanting = units.FindAll(u => u.NeedsPacket());
		// Oldest request first, with the unit id breaking ties so the order is fixed.
		wanting.Sort((a, b) => a.packetRequestTime != b.packetRequestTime ? a.packetRequestTime.CompareTo(b.packetRequestTime) : a.unitUID.CompareTo(b.unitUID));
		foreach (UnitManager u in wanting)
		{
			// Each unit is checked again at its turn, because the list was built before any
			// dispatch this step.
			if (u.destroyed || !u.NeedsPacket())
			{
				continue;
			}
			foreach (IPacketDispatcher d in Dispatchers(u, u.packetRequestType))
			{
				// The first dispatcher that sends a packet ends the search for this unit.
				if (d.DispatchPacket(u, u.packetRequestType))
				{
					break;
				}
			}
		}

		// Anti-creeper requests are ordered and served the same way, after the other packets.
		List<UnitManager> wantingAC = units.FindAll(u => u.NeedsPacketAC());
		wantingAC.Sort((a, b) => a.packetACRequestTime != b.packetACRequestTime ? a.packetACRequestTime.CompareTo(b.packetACRequestTime) : a.unitUID.CompareTo(b.unitUID));
		foreach (UnitManager u in wantingAC)
		{
			if (u.destroyed || !u.NeedsPacketAC())
			{
				continue;
			}
			foreach (IPacketACDispatcher d in ACDispatchers(u))
			{
				if (d.DispatchPacketAC(u))
				{
					break;
				}
			}
		}
	}
}
