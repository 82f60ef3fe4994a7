/*
 * Recycles ammo by prefab name: Pool stacks an ammo under its object's name, and Get pops one back
 * or instantiates the prefab from Resources.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmmoPool
{
	private Dictionary<string, Stack<AmmoManager>> free = new Dictionary<string, Stack<AmmoManager>>();

	// One of that name: a pooled one, or a new one from its prefab (tagged "AmmoTag").
	public AmmoManager Get(string name)
	{
		Stack<AmmoManager> stack;
		if (free.TryGetValue(name, out stack))
		{
			while (stack.Count > 0)
			{
				AmmoManager pooled = stack.Pop();
				// Pooled ammo that has been destroyed since counts as null in Unity and is
				// skipped.
				if (pooled != null)
				{
					return pooled;
				}
			}
		}
		Object prefab = Resources.Load(name);
		if (prefab == null)
		{
			return null;
		}
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.name = name;
		return go.GetComponent<AmmoManager>();
	}

	public void Pool(AmmoManager ammo)
	{
		Stack<AmmoManager> stack;
		if (!free.TryGetValue(ammo.name, out stack))
		{
			stack = new Stack<AmmoManager>();
			free[ammo.name] = stack;
		}
		// Keeps one ammo pooled twice from going to two callers.
		if (!stack.Contains(ammo))
		{
			stack.Push(ammo);
		}
	}
}
