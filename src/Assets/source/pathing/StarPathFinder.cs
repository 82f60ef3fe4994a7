using System.Collections.Generic;
using UnityEngine;

public class StarPathFinder
{
	/// <summary>
	/// Shared static sets: only one search may run at a time, and each search clears them when it
	/// starts.
	/// </summary>
	private static HashSet<StarManager> openHashSet = new HashSet<StarManager>();
	private static HashSet<StarManager> closedHashSet = new HashSet<StarManager>();

	public static int callCount;

	public enum StarType
	{
		REACHABLE = 0,
		SHIP = 1,
	}

	/*
	Entry point for General Movement Path Finding
	*/
	public static List<StarManager> GetTravelPath(StarManager start, StarManager goal)
	{
		return FindPathToStar(start, goal);
	}

	/// <summary>
	/// Follows came_from back to the start, then reverses the list so it runs from the start to
	/// place; null in gives null out.
	/// </summary>
	private static List<StarManager> ReversePath(StarManager place)
	{
		if(place == null)
		{
			return null;
		}
		
		List<StarManager> totalPath = new List<StarManager>();
		
		totalPath.Add(place);
		
		StarManager temp = place.came_from;
		
		while(temp != null)
		{
			totalPath.Add(temp);
			temp = temp.came_from;
		}
		
		totalPath.Reverse();
		
		return totalPath;
	}

	/// <summary>
	/// Straight-line distance between local x-y positions, used as the heuristic.
	/// </summary>
	private static float Hfunc(StarManager start, StarManager goal)
	{
		float xDiff = start.transform.localPosition.x - goal.transform.localPosition.x;
		float yDiff = start.transform.localPosition.y - goal.transform.localPosition.y;
		return Mathf.Sqrt( xDiff * xDiff + yDiff * yDiff);
	}

	/*
	A* for finding the first star that matches a given star type 
	wt: the desired star type
	*/
	public static List<StarManager> FindNearestStar(StarManager start, StarType wt)
	{

		closedHashSet.Clear();
		openHashSet.Clear();
		
		openHashSet.Add(start);
		start.g_score = 0;
		start.came_from = null;
		
		while(openHashSet.Count > 0)
		{
			// find the star with the min f_score
			float minF = float.MaxValue;
			StarManager current = null;
			foreach(StarManager star in openHashSet)
			{
				// On a tie, the first star met in set order wins.
				if(star.g_score < minF)
				{
					minF = star.g_score;
					
					current = star;
				}
			}
			
			openHashSet.Remove(current);
			closedHashSet.Add(current);
			
			if(((wt == StarType.REACHABLE) && (current.IsStarReachable())) || ((wt == StarType.SHIP) && (current == SectorManager.instance.currentStar)) )
			{
				List<StarManager> nearestStarPath = ReversePath(current);

				// Only closed stars are reset; stars still in the open set keep their scores and
				// came_from.
				CleanUpNodes(closedHashSet);
				return nearestStarPath;
			}
			
			foreach(StarPathManager path in current.paths)
			{
				StarManager end = path.GetOtherEnd(current);
				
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
	A* for finding the path to given star 
	*/
	public static List<StarManager> FindPathToStar(StarManager start, StarManager goal)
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
			// find the star with the min f_score
			float minF = float.MaxValue;
			
			StarManager current = null;
			foreach(StarManager star in openHashSet)
			{
				if(star.f_score < minF)
				{
					minF = star.f_score;
					
					current = star;
				}
			}
			
			openHashSet.Remove(current);
			closedHashSet.Add(current);
			
			if(current == goal)
			{
				List<StarManager> totalPath = ReversePath(current);

				CleanUpNodes(closedHashSet);
				return totalPath;
			}
			
			foreach(StarPathManager path in current.paths)
			{
				StarManager end = path.GetOtherEnd(current);
				/* Only traverse past nodes if they are secured */
				if( (current.secured != true) && (end.secured != true) )
				{
					continue;
				}
				/* Similarly, if the goal star is not secured, yet the node is secured */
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
					// The heuristic is computed once, when a star first enters the open set, and
					// reused on later improvements.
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

	private static void CleanUpNodes(HashSet<StarManager> nodes)
	{
		foreach (StarManager n in nodes)
		{
			n.ResetGraphData();
		}
	}

	/// <summary>
	/// Breadth-first flood from startStar along paths; returns the stars in the list that it never
	/// reached.
	/// </summary>
	public static List<StarManager> GetMaroonedStars(StarManager startStar, List<StarManager> stars)
	{
		// Flags are reset only on stars in the list, so a star outside it keeps its old flag.
		foreach(StarManager s in stars)
		{
			// clean up
			s.touchedByFlood = false;
		}
		
		Queue<StarManager> queue = new Queue<StarManager>();  
		
		queue.Enqueue(startStar);  
		
		StarManager current;
		StarPathManager path;
		StarManager other;
		int ppLength;
		int i;
		
		do  
		{  
			// get the next star to test for flood
			current = queue.Dequeue();

			// if it isn't flooded  
			current.touchedByFlood = true;  

			for(ppLength = current.paths.Count, i = 0; i < ppLength; i++)
			{
				path = current.paths[i];
				other = path.GetOtherEnd(current);
				
				// if the star hasn't been flooded yet, enqueue it to its neighbors
				if(!other.touchedByFlood)
				{
					queue.Enqueue(other);
				}
			}
			
			// continue until the queue is empty
		} while(queue.Count > 0);
		
		List<StarManager> marooned = new List<StarManager>();
		
		foreach(StarManager x in stars)
		{
			if(x.touchedByFlood == false)
			{
				marooned.Add(x);
			}
		}
		
		return marooned;
	}
}
