/*
 * Finds the shortest chain of path-linked units from one unit to another with A*, scoring by
 * straight-line distance between unit coordinates. Per-search scores live on the units themselves,
 * so each search resets every unit it touched before returning. The open and closed sets are
 * shared statics, so two searches must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFinder
{
	private static HashSet<UnitManager> openHashSet = new HashSet<UnitManager>();
	private static HashSet<UnitManager> closedHashSet = new HashSet<UnitManager>();

	public static List<UnitManager> GetTravelPath(UnitManager start, UnitManager goal)
	{
		if (start == null || goal == null || start.destroyed || goal.destroyed)
		{
			return null;
		}
		return FindPathToUnit(start, goal);
	}

	/// <summary>
	/// Sums the straight-line leg lengths; a path of zero or one unit gives 0.
	/// </summary>
	public static float GetTravelPathDistance(List<UnitManager> path)
	{
		float total = 0f;
		for (int i = 1; i < path.Count; i++)
		{
			total += Distance(path[i - 1], path[i]);
		}
		return total;
	}

	private static float Distance(UnitManager a, UnitManager b)
	{
		float dx = a.coordX - b.coordX;
		float dy = a.coordY - b.coordY;
		return Mathf.Sqrt(dx * dx + dy * dy);
	}

	private static List<UnitManager> ReversePath(UnitManager place)
	{
		List<UnitManager> totalPath = new List<UnitManager>();
		totalPath.Add(place);
		// Follows came_from back from the goal and then reverses the list, so index 0 is the
		// start.
		UnitManager temp = place.came_from;
		while (temp != null)
		{
			totalPath.Add(temp);
			temp = temp.came_from;
		}
		totalPath.Reverse();
		return totalPath;
	}

	private static List<UnitManager> FindPathToUnit(UnitManager start, UnitManager goal)
	{
		closedHashSet.Clear();
		openHashSet.Clear();

		openHashSet.Add(start);
		start.g_score = 0;
		start.h_score = Distance(start, goal);
		start.f_score = start.h_score;
		start.came_from = null;
		List<UnitManager> result = null;
		while (openHashSet.Count > 0)
		{
			float minF = float.MaxValue;
			UnitManager current = null;
			foreach (UnitManager u in openHashSet)
			{
				// current == null makes sure some unit is picked even when no f score is below
				// float.MaxValue.
				if (current == null || u.f_score < minF)
				{
					minF = u.f_score;
					current = u;
				}
			}

			openHashSet.Remove(current);
			closedHashSet.Add(current);

			// The goal is accepted before the building check, so a unit under construction can
			// still be a target.
			if (current == goal)
			{
				result = ReversePath(current);
				break;
			}
			// Units under construction only receive
			if (current != start && current.isBuilding)
			{
				continue;
			}

			foreach (Path path in current.paths)
			{
				UnitManager end = path.GetOtherEnd(current);
				// Missing or destroyed ends are never entered, and closed units are not reopened.
				if (end == null || end.destroyed || closedHashSet.Contains(end))
				{
					continue;
				}
				float g_tent_score = current.g_score + Distance(current, end);
				// A new unit gets its heuristic once; a shorter route to an open unit only lowers
				// its g and f. E.g. from a start at (0,0) to a goal at (10,0) through a unit at
				// (4,3): g is 5, h is about 6.7 and f is about 11.7.
				if (!openHashSet.Contains(end))
				{
					openHashSet.Add(end);
					end.h_score = Distance(end, goal);
					end.came_from = current;
					end.g_score = g_tent_score;
					end.f_score = g_tent_score + end.h_score;
				}
				else if (g_tent_score < end.g_score)
				{
					end.came_from = current;
					end.g_score = g_tent_score;
					end.f_score = g_tent_score + end.h_score;
				}
			}
		}

		// Both sets are reset, including units left open, so stale came_from links never reach a
		// later ReversePath.
		CleanUpNodes(closedHashSet);
		CleanUpNodes(openHashSet);
		return result;
	}

	private static void CleanUpNodes(HashSet<UnitManager> nodes)
	{
		foreach (UnitManager n in nodes)
		{
			n.ResetGraphData();
			n.came_from = null;
		}
	}
}
