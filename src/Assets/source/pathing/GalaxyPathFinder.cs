using System.Collections.Generic;
using UnityEngine;

public class GalaxyPathFinder
{
	private static HashSet<WorldManager> openHashSet = new HashSet<WorldManager>();
	private static HashSet<WorldManager> closedHashSet = new HashSet<WorldManager>();

	public enum WorldType
	{
		REACHABLE = 0,
		SHIP = 1,
	}

	/*
	Entry point for General Movement Path Finding
	*/
	public static List<WorldManager> GetTravelPath(WorldManager start, WorldManager goal)
	{
		return FindPathToWorld(start, goal);
	}

	private static List<WorldManager> ReversePath(WorldManager place)
	{
		if(place == null)
		{
			return null;
		}

		List<WorldManager> totalPath = new List<WorldManager>();

		totalPath.Add(place);

		WorldManager temp = place.came_from;

		while(temp != null)
		{
			totalPath.Add(temp);
			temp = temp.came_from;
		}

		totalPath.Reverse();

		return totalPath;
	}

	private static float Hfunc(WorldManager start, WorldManager goal)
	{
		float xDiff = start.transform.localPosition.x - goal.transform.localPosition.x;
		float yDiff = start.transform.localPosition.y - goal.transform.localPosition.y;
		return Mathf.Sqrt(xDiff * xDiff + yDiff * yDiff);
	}

	/*
	A* for finding the first world that matches a given world type
	wt: the desired world type
	*/
	public static List<WorldManager> FindNearestWorld(WorldManager start, WorldType wt)
	{
		closedHashSet.Clear();
		openHashSet.Clear();

		openHashSet.Add(start);
		start.g_score = 0;
		start.came_from = null;

		while(openHashSet.Count > 0)
		{
			// find the world with the min g_score
			float minF = float.MaxValue;
			WorldManager current = null;
			foreach(WorldManager world in openHashSet)
			{
				if(world.g_score < minF)
				{
					minF = world.g_score;

					current = world;
				}
			}

			openHashSet.Remove(current);
			closedHashSet.Add(current);

			if(((wt == WorldType.REACHABLE) && (current.IsWorldReachable())) || ((wt == WorldType.SHIP) && (current == GalaxySpace.instance.currentWorld)))
			{
				List<WorldManager> nearestWorldPath = ReversePath(current);

				CleanUpNodes(closedHashSet);
				return nearestWorldPath;
			}

			foreach(GalaxyPathManager path in current.paths)
			{
				WorldManager end = path.GetOtherEnd(current);

				if(closedHashSet.Contains(end))
				{
					continue;
				}

				float g_tent_score = current.g_score + path.GetDistance();
				bool new_path = false;

				if(!openHashSet.Contains(end))
				{
					openHashSet.Add(end);
					new_path = true;
				}
				else if(g_tent_score < end.g_score)
				{
					new_path = true;
				}

				if(new_path == true)
				{
					end.came_from = current;
					end.g_score = g_tent_score;
				}
			}
		}

		// if it reaches here, a path was never found

		CleanUpNodes(closedHashSet);

		return null;
	}

	/*
	A* for finding the path to given world
	*/
	public static List<WorldManager> FindPathToWorld(WorldManager start, WorldManager goal)
	{
		closedHashSet.Clear();
		openHashSet.Clear();

		openHashSet.Add(start);
		start.g_score = 0;
		start.h_score = Hfunc(start, goal);

		start.f_score = start.h_score;
		start.came_from = null;
		while(openHashSet.Count > 0)
		{
			// find the world with the min f_score
			float minF = float.MaxValue;

			WorldManager current = null;
			foreach(WorldManager world in openHashSet)
			{
				if(world.f_score < minF)
				{
					minF = world.f_score;

					current = world;
				}
			}

			openHashSet.Remove(current);
			closedHashSet.Add(current);

			if(current == goal)
			{
				List<WorldManager> totalPath = ReversePath(current);

				CleanUpNodes(closedHashSet);
				return totalPath;
			}

			foreach(GalaxyPathManager path in current.paths)
			{
				WorldManager end = path.GetOtherEnd(current);
				/* Only traverse past nodes if they are secured */
				if( (current.secured != true) && (end.secured != true) )
				{
					continue;
				}
				/* Similarly, if the goal world is not secured, yet the node is secured */
				if( (current != start) && (current.secured != true) || (end != goal) && (end.secured != true) )
				{
					continue;
				}

				if(closedHashSet.Contains(end))
				{
					continue;
				}

				float g_tent_score = current.g_score + path.GetDistance();

				if(!openHashSet.Contains(end))
				{
					openHashSet.Add(end);
					end.h_score = Hfunc(end, goal);
					end.came_from = current;
					end.g_score = g_tent_score;
					end.f_score = g_tent_score + end.h_score;
				}
				else if(g_tent_score < end.g_score)
				{
					end.came_from = current;
					end.g_score = g_tent_score;
					end.f_score = g_tent_score + end.h_score;
				}
			}
		}

		// if it reaches here, a path was never found

		CleanUpNodes(closedHashSet);

		return null;
	}

	private static void CleanUpNodes(HashSet<WorldManager> nodes)
	{
		foreach (WorldManager n in nodes)
		{
			n.ResetGraphData();
		}
	}

	public static List<WorldManager> GetMaroonedWorlds(WorldManager startWorld, List<WorldManager> worlds)
	{
		foreach(WorldManager w in worlds)
		{
			// clean up
			w.touchedByFlood = false;
		}

		Queue<WorldManager> queue = new Queue<WorldManager>();

		queue.Enqueue(startWorld);

		WorldManager current;
		WorldManager other;

		do
		{
			// get the next world to test for flood
			current = queue.Dequeue();

			// if it isn't flooded
			current.touchedByFlood = true;

			foreach(GalaxyPathManager path in current.paths)
			{
				other = path.GetOtherEnd(current);

				// if the world hasn't been flooded yet, enqueue it to its neighbors
				if(!other.touchedByFlood)
				{
					queue.Enqueue(other);
				}
			}

			// continue until the queue is empty
		} while(queue.Count > 0);

		List<WorldManager> marooned = new List<WorldManager>();

		foreach(WorldManager x in worlds)
		{
			if(x.touchedByFlood == false)
			{
				marooned.Add(x);
			}
		}

		return marooned;
	}
}
