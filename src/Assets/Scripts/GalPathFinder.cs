/*
 * Searches the star graph. Stars are nodes carrying scratch fields (g_score, h_score, f_score,
 * came_from), and StarPathManager connections are edges weighted by GetDistance. FindNearestStar
 * expands stars in order of path cost from the start until one matches the requested StarType.
 * FindPathToStar is an A* search to a goal that uses straight-line distance and passes only
 * through secured stars. Both share the static open and closed sets and the per-star fields, so
 * one search must finish before another starts; each returns the stars from start to the found
 * star, or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalPathFinder
{
    public static int callCount = 0;

    #region PathFinding

    public enum StarType
    {
        REACHABLE, //node that has a path connected to it that is not secured
        SHIP, //current node that the player is either at or has a secure path to
    }
    
    /// <summary>
    /// Cleared at the start of each search: open holds discovered stars, and closed holds stars
    /// already expanded.
    /// </summary>
    static HashSet<StarManager> openHashSet = new HashSet<StarManager>();
    static HashSet<StarManager> closedHashSet = new HashSet<StarManager>();

    public static List<StarManager> GetTravelPath(StarManager start, StarManager goal)
    {
        return FindPathToStar(start, goal);
    }

    /// <summary>
    /// Follows came_from back to the start, whose came_from was set to null, then reverses the
    /// list. If C came from B and B from A, it builds [C, B, A] and returns [A, B, C], with both
    /// ends included.
    /// </summary>
    static List<StarManager> ReversePath( StarManager place )
    {
        if (place == null)
            return null;

        List<StarManager> path = new List<StarManager>();
        path.Add( place );
               
        StarManager previousNode = place.came_from;
        while( previousNode != null )
        {
            path.Add( previousNode );
            previousNode = previousNode.came_from;
        }
        
        path.Reverse();
                
        return path;
    }

    /// <summary>
    /// Straight-line distance over the x and y of local positions, ignoring z; stars at (0, 0) and
    /// (3, 4) give 5.
    /// </summary>
    static float Hfunc( StarManager start, StarManager goal )
    {
        float x = start.transform.localPosition.x - goal.transform.localPosition.x;
        float y = start.transform.localPosition.y - goal.transform.localPosition.y;
        
        return Mathf.Sqrt(x * x + y * y);
    }

    public static List<StarManager> FindNearestStar(
        StarManager start, StarType wt )
    {

        closedHashSet.Clear();
        openHashSet.Clear();

        openHashSet.Add(start);

        start.g_score = 0;
        start.came_from = null;
   
        while( openHashSet.Count > 0 )
        {
            StarManager current;
           

            // Linear scan for the lowest g_score; on a tie, the first star in HashSet order wins.
            float best = float.MaxValue;
            current = null;
            foreach( StarManager star in openHashSet )
            {                
                if( star.g_score < best )
                {
                    best = star.g_score;
                    current = star;
                }
            }

            openHashSet.Remove( current );
            closedHashSet.Add( current );
            
            // && binds tighter than ||, so this reads (REACHABLE and the star is reachable) or
            // (SHIP and the star is the current star). The start is tested first, so a matching
            // start returns a one-star path.
            if (wt == StarType.REACHABLE && current.IsStarReachable()
                || wt == StarType.SHIP && current == SectorManager.instance.currentStar)
            {
                List<StarManager> result = ReversePath(current);
                // Only closed stars get ResetGraphData here; this is the same cleanup the search
                // runs when it ends without a match.
                CleanUpNodes(closedHashSet);
                return result;
            }

            foreach( StarPathManager conn in current.paths )
            {
                StarManager other = conn.GetOtherEnd( current );

                if( closedHashSet.Contains( other ) )
                    continue;

                float tentativeGScore = current.g_score + conn.GetDistance();
                bool tentativeIsBetter = false;

                // A newly found neighbour always takes this route; a known one switches only on a
                // strictly lower cost.
                if( !openHashSet.Contains( other ) )
                {
                    openHashSet.Add( other );
                    tentativeIsBetter = true;
                }
                else if( tentativeGScore < other.g_score )
                {
                    tentativeIsBetter = true;
                }

                if( tentativeIsBetter == true )
                {
                    other.came_from = current;
                    other.g_score = tentativeGScore;
                }
            }
        }

        CleanUpNodes( closedHashSet );

        return null;
    }
	
    public static List<StarManager> FindPathToStar(StarManager start, StarManager goal)
    {
        closedHashSet.Clear();
        openHashSet.Clear();

        openHashSet.Add(start);

        start.g_score = 0;
        // The start's f_score is its heuristic alone, since its g_score is 0.
        start.h_score = Hfunc(start, goal);
        start.f_score = start.h_score;
        start.came_from = null;

        while( openHashSet.Count > 0 )
        {
            StarManager current;
            
            float best = float.MaxValue;
            current = null;
            foreach( StarManager star in openHashSet )
            {                
                if(star.f_score < best)
                {
                    best = star.f_score;
                    current = star;
                }
            }

            openHashSet.Remove( current );
            closedHashSet.Add( current );
            
            if( current == goal )
            {
                List<StarManager> result = ReversePath(current);
                CleanUpNodes(closedHashSet);
                return result;
            }

            foreach( StarPathManager conn in current.paths )
            {
                StarManager other = conn.GetOtherEnd( current );

                // Example: an unsecured start A linked directly to an unsecured goal B fails this
                // test. Through a secured C, both A→C and C→B pass, so only the endpoints may be
                // unsecured.
                if(!current.secured && !other.secured)
                    continue;

                // Expands only from the start or a secured star, and only into the goal or a
                // secured star.
                if (!(current == start || current.secured)
                    || !(other == goal || other.secured))
                {
                    continue;
                }

                if( closedHashSet.Contains( other ) )
                    continue;

                float tentative_g_score = current.g_score + conn.GetDistance();

                // h_score is computed once, when the star is discovered; a later improvement
                // updates only g_score, f_score and came_from.
                if (!openHashSet.Contains(other) )
                {
                    openHashSet.Add( other );
                    
                    other.h_score = Hfunc( other, goal );
                    other.came_from = current;
                    other.g_score = tentative_g_score;
                    other.f_score = tentative_g_score + other.h_score;
                }

                else if ( tentative_g_score < other.g_score )
                {
                    other.came_from = current;
                    other.g_score = tentative_g_score;
                    other.f_score = tentative_g_score + other.h_score;
                }
            }
        }
        CleanUpNodes( closedHashSet );

        return null;
    }

    static void CleanUpNodes( HashSet<StarManager> nodes )
    {
        foreach( StarManager star in nodes )
        {
            // Clears the scratch fields that the next search would otherwise read.
            star.ResetGraphData();
        }
    }
    #endregion

}
