/*
 * Simulates digitalis over the gamespace grid: growthData marks the cells where it may live and
 * digitalisData holds each cell's health up to MAX_HEALTH. Emitters call CreateDigitalis to fill
 * their cell and mark it a root; GameUpdate floods out from the roots to find connected cells and,
 * every GROWTH_INTERVAL steps, heals and spreads connected cells and withers cut-off ones. Edits
 * that may cut or join the network set forceRefresh so the flood reruns at the next step. WriteXML
 * and ReadXML keep health, growth spots and the step counter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Digitalis
{
	private const int MAX_HEALTH = 1000000;

	// Steps between growth rounds; health gained, lost (cut off) and started with per round.
	private const int GROWTH_INTERVAL = 10;
	private const int HEAL_AMT = 100000;
	private const int WITHER_AMT = 100000;
	private const int NEW_CELL_HEALTH = 200000;

	public int[] digitalisData;

	public bool[] growthData;

	// Show the growth cells on the map (the visibility checkbox)
	public bool showGrowth;

	// Work out the connections again at the next step (walls or growth changed)
	public bool forceRefresh;

	private bool[] connected;
	/// <summary>
	/// roots gathers the emitter cells since the last growth round and lastRoots those of the round
	/// before; both seed the flood, and the two sets swap at each growth round.
	/// </summary>
	private HashSet<int> roots = new HashSet<int>();
	private HashSet<int> lastRoots = new HashSet<int>();
	private int updateCount;
	private int width;
	private int height;

	public Digitalis()
	{
		width = GameSpace.GAMESPACE_WIDTH;
		height = GameSpace.GAMESPACE_HEIGHT;
		digitalisData = new int[width * height];
		growthData = new bool[width * height];
		connected = new bool[width * height];
	}

	/// <summary>
	/// Cells off the map read as empty.
	/// </summary>
	public int GetDigitalis(int x, int y)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return 0;
		}
		return digitalisData[x + y * width];
	}

	public bool GetGrowthSpot(int x, int y)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return false;
		}
		return growthData[x + y * width];
	}

	/// <summary>
	/// With refresh false the connections are not redone, so several edits can share one flood.
	/// </summary>
	public void AddGrowthSpot(int x, int y, bool refresh)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		growthData[x + y * width] = true;
		if (refresh)
		{
			forceRefresh = true;
		}
	}

	// No more growth there; digitalis on the cell goes with it.
	public void RemoveGrowthSpot(int x, int y, bool refresh)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		growthData[x + y * width] = false;
		digitalisData[x + y * width] = 0;
		if (refresh)
		{
			forceRefresh = true;
		}
	}

	// An emitter feeding the network at its cell: full health there, and the cell is a root of the connections.
	public void CreateDigitalis(int x, int y)
	{
		// Only growth spots can be fed; a cell already connected needs no new flood.
		if (x < 0 || y < 0 || x >= width || y >= height || !growthData[x + y * width])
		{
			return;
		}
		int i = x + y * width;
		digitalisData[i] = MAX_HEALTH;
		if (!connected[i])
		{
			forceRefresh = true;
		}
		roots.Add(i);
	}

	public bool IsConnected(int x, int y)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return false;
		}
		return connected[x + y * width];
	}

	// amt (negative hurts) to every cell within dist of (x, y).
	public void Damage(int x, int y, int amt, int dist)
	{
		// With dist 1 this reaches the centre and its four neighbours, as the corners lie at
		// squared distance 2 > 1. Empty cells are skipped, so a positive amt cannot make
		// digitalis.
		bool killed = false;
		for (int j = y - dist; j <= y + dist; j++)
		{
			for (int i = x - dist; i <= x + dist; i++)
			{
				if (i < 0 || j < 0 || i >= width || j >= height)
				{
					continue;
				}
				if ((i - x) * (i - x) + (j - y) * (j - y) > dist * dist)
				{
					continue;
				}
				int c = i + j * width;
				if (digitalisData[c] <= 0)
				{
					continue;
				}
				// Summed as long so a large amt cannot overflow; the result is held to
				// 0..MAX_HEALTH.
				long v = (long)digitalisData[c] + amt;
				if (v <= 0)
				{
					digitalisData[c] = 0;
					killed = true;
				}
				else
				{
					digitalisData[c] = (int)Math.Min(v, MAX_HEALTH);
				}
			}
		}
		// Only a killed cell can cut the network, so only that forces a flood.
		if (killed)
		{
			forceRefresh = true;
		}
	}

	private bool CanHold(int i)
	{
		// A growth spot with no wall that is not void.
		return growthData[i] && GameSpace.instance.terrain.walls[i] <= 0 && GameSpace.instance.terrain.terrain[i] != Terrain.VOID_VALUE;
	}

	// Connections: flood from the emitters' cells through the cells with digitalis.
	private void RefreshConnections()
	{
		// The flood goes through the four neighbours of each cell with health above 0; it does not
		// look at growthData.
		Array.Clear(connected, 0, connected.Length);
		Queue<int> queue = new Queue<int>();
		foreach (int r in roots)
		{
			if (digitalisData[r] > 0 && !connected[r])
			{
				connected[r] = true;
				queue.Enqueue(r);
			}
		}
		foreach (int r in lastRoots)
		{
			if (digitalisData[r] > 0 && !connected[r])
			{
				connected[r] = true;
				queue.Enqueue(r);
			}
		}
		while (queue.Count > 0)
		{
			int c = queue.Dequeue();
			int x = c % width;
			int y = c / width;
			for (int k = 0; k < 4; k++)
			{
				int nx = x + (k == 0 ? 1 : k == 1 ? -1 : 0);
				int ny = y + (k == 2 ? 1 : k == 3 ? -1 : 0);
				if (nx < 0 || ny < 0 || nx >= width || ny >= height)
				{
					continue;
				}
				int n = nx + ny * width;
				if (!connected[n] && digitalisData[n] > 0)
				{
					connected[n] = true;
					queue.Enqueue(n);
				}
			}
		}
	}

	// One game step, run by GameSpace before the units.
	public void GameUpdate()
	{
		updateCount++;
		// Between growth rounds only a flagged refresh runs.
		if (updateCount % GROWTH_INTERVAL != 0)
		{
			if (forceRefresh)
			{
				forceRefresh = false;
				RefreshConnections();
			}
			return;
		}
		forceRefresh = false;
		int n = width * height;
		// Cells that can no longer hold digitalis are cleared before the flood, so they cut the
		// network this round.
		for (int i = 0; i < n; i++)
		{
			if (digitalisData[i] > 0 && !CanHold(i))
			{
				digitalisData[i] = 0;
			}
		}
		RefreshConnections();

		// Grow and heal where connected, wither where cut off
		List<int> newCells = new List<int>();
		for (int i = 0; i < n; i++)
		{
			int v = digitalisData[i];
			if (v <= 0)
			{
				continue;
			}
			if (!connected[i])
			{
				// A cut-off cell at 150000 drops to 50000, then to 0 a round later.
				digitalisData[i] = Math.Max(0, v - WITHER_AMT);
				continue;
			}
			// Healing and spreading use v, the health before healing: a cell at 300000 heals to
			// 400000 but spreads only the next round, once v reaches MAX_HEALTH * 2 / 5 = 400000.
			digitalisData[i] = Math.Min(MAX_HEALTH, v + HEAL_AMT);
			// A cell grows on once it is two fifths strong
			if (v < MAX_HEALTH * 2 / 5)
			{
				continue;
			}
			int x = i % width;
			int y = i / width;
			for (int k = 0; k < 4; k++)
			{
				int nx = x + (k == 0 ? 1 : k == 1 ? -1 : 0);
				int ny = y + (k == 2 ? 1 : k == 3 ? -1 : 0);
				if (nx < 0 || ny < 0 || nx >= width || ny >= height)
				{
					continue;
				}
				int c = nx + ny * width;
				if (digitalisData[c] <= 0 && CanHold(c))
				{
					newCells.Add(c);
				}
			}
		}
		foreach (int c in newCells)
		{
			// A cell listed by several neighbours is set once; new cells start connected without a
			// new flood.
			if (digitalisData[c] <= 0)
			{
				digitalisData[c] = NEW_CELL_HEALTH;
				connected[c] = true;
			}
		}
		// This round's roots become lastRoots and the cleared set takes the next round's
		// CreateDigitalis calls.
		HashSet<int> t = lastRoots;
		lastRoots = roots;
		roots = t;
		roots.Clear();
	}

	public void WriteXML(XmlElement doc)
	{
		XmlElement node = XMLHelper.WriteNode(doc, "Digitalis");
		XMLHelper.WriteNode(node, "data", digitalisData);
		List<int> spots = new List<int>();
		for (int i = 0; i < growthData.Length; i++)
		{
			if (growthData[i])
			{
				spots.Add(i);
			}
		}
		// Growth spots are saved as the indices of the set cells.
		XMLHelper.WriteNode(node, "growth", spots.ToArray());
		XMLHelper.WriteNode(node, "uc", updateCount);
	}

	public void ReadXML(XmlDocument doc)
	{
		XmlNode node = doc.SelectSingleNode("/Game/Digitalis");
		if (node == null)
		{
			return;
		}
		int[] data = XMLHelper.ReadIntArrayNode(node, "data");
		// A missing array or one of another size keeps the current health.
		if (data != null && data.Length == digitalisData.Length)
		{
			digitalisData = data;
		}
		Array.Clear(growthData, 0, growthData.Length);
		int[] spots = XMLHelper.ReadIntArrayNode(node, "growth");
		if (spots != null)
		{
			foreach (int i in spots)
			{
				// Out-of-range indices are dropped.
				if (i >= 0 && i < growthData.Length)
				{
					growthData[i] = true;
				}
			}
		}
		if (XMLHelper.NodeExists(node, "uc"))
		{
			updateCount = XMLHelper.ReadIntNode(node, "uc");
		}
		// The connections are rebuilt at the next step.
		forceRefresh = true;
	}
}
