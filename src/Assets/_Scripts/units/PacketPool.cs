/*
 * Keeps the packets of one pool, both those in use and those put by for reuse. A new packet is
 * made from Resources only when no free one is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class PacketPool
{
	private List<PacketManager> active = new List<PacketManager>();
	private Stack<PacketManager> free = new Stack<PacketManager>();

	// A packet made from the prefab of that name, reused when one is put by.
	public PacketManager Get(string prefabName)
	{
		PacketManager p = null;
		// Entries whose Unity object was destroyed compare null and are passed over.
		while (p == null && free.Count > 0)
		{
			p = free.Pop();
		}
		if (p == null)
		{
			GameObject go = (GameObject)Object.Instantiate(Resources.Load(prefabName));
			go.name = prefabName;
			p = go.GetComponent<PacketManager>();
		}
		active.Add(p);
		return p;
	}

	public void Pool(PacketManager p)
	{
		// Only a packet listed as active goes back, so returning one twice pushes it only once.
		if (active.Remove(p))
		{
			free.Push(p);
		}
	}

	public PacketManager[] GetActiveManagers()
	{
		active.RemoveAll(p => p == null);
		return active.ToArray();
	}
}
