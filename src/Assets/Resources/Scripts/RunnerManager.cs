/*
 * A unit that wanders over digitalis. When it stands on or beside digitalis, it picks a random
 * reachable digitalis cell, plans an A* course there and walks it waypoint by waypoint, turning
 * before each step. It also fires bullets at the nearest free friendly unit in range. Off
 * digitalis, or on negative creeper, it loses health and dies at zero, dropping creeper and
 * notifying its nest and owner. It is listed in GameSpace.instance.runners and in the runnerMap
 * bucket for its cell, both kept in step on start, move and destruction. A positive freeze value
 * on its cell halts driving and firing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class RunnerManager : UnitManager 
{
  /// <summary>
  /// Distance moved per game update; Start also derives the turn rate from it, and GameUpdate
  /// derives the leg swing speed.
  /// </summary>
  [System.NonSerialized]
  public float MOVE_SPEED = 2.0f;
  float ROT_SPEED = 1.0f;
  
  [System.NonSerialized]
  public int CREEPER_PAYLOAD = 5000000;

  [System.NonSerialized]
  public RunnerNestManager nest;
  [System.NonSerialized]
  public UnitManager ownerUnit;
  
  /// <summary>
  /// Grid index (x + y * GAMESPACE_WIDTH) of the chosen destination, or -1 when there is none.
  /// </summary>
  int targetLocation = -1;
  
  enum DRIVE_STATE
  {
    MOVE,
    TURN
  };
  /// <summary>
  /// MOVE walks toward the current waypoint; TURN first rotates to face it. MOVE is the default
  /// value, so a fresh runner heads to its first waypoint without turning.
  /// </summary>
  DRIVE_STATE driveState;
  
  /// <summary>
  /// Drive returns STRAIGHT, POS or NEG; NONE means Drive was not called this update. Legs animate
  /// only when the value is not NONE.
  /// </summary>
  enum DRIVE_DIRECTION
  {
    NONE,
    STRAIGHT,
    POS, 
    NEG
  };
  
  /// <summary>
  /// Cell of the runnerMap bucket the runner is registered in; GameUpdate does nothing while this
  /// is -1.
  /// </summary>
  int lastGameSpaceX = -1;
  int lastGameSpaceY = -1;
  
  /// <summary>
  /// Waypoints as grid indices, from the start cell through to the goal; null when there is no
  /// course.
  /// </summary>
  List<int> currentCourse;
  int currentCourseIndex;
  
  PackedSprite sprite;
  RunnerLeg[] legs;
  
  /// <summary>
  /// Last health used for the tint, so the colour is recomputed only when health changes; -999
  /// makes the first update set it.
  /// </summary>
  float lastH = -999.0f;
  
  public override void Awake()
  {
    GameSpace.instance.runners.Add(this);
    
    base.Awake();

    // Set after base.Awake, so these values are the ones left in place.
    isBuilding = false;
    
    health = MAX_HEALTH;
    HEAL_RATE = 0.01f;
    
    // The object needs children Leg0 to Leg3, each with a RunnerLeg; otherwise Find returns null
    // and GetComponent throws.
    legs = new RunnerLeg[4];
    
    legs[0] = transform.Find("Leg0").GetComponent<RunnerLeg>();
    legs[1] = transform.Find("Leg1").GetComponent<RunnerLeg>();
    legs[2] = transform.Find("Leg2").GetComponent<RunnerLeg>();
    legs[3] = transform.Find("Leg3").GetComponent<RunnerLeg>();
  }
  
	public override void Start () 
	{    
	  base.Start();
	  
    // Records the starting cell and registers the runner in that cell's bucket, so Drive can later
    // move it between buckets.
    lastGameSpaceX = gameSpaceX;
    lastGameSpaceY = gameSpaceY;
	  
	  if (this != null)
	  {
      GameSpace.instance.runnerMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH].Add(this);
	  }
	  
	  sprite = GetComponent<PackedSprite>();
	  
	  // Scale grows with MAX_HEALTH, clamped to 0.5–2. MAX_HEALTH 10 gives 1.0, 60 or more gives
	  // 2.0, and -15 or less gives 0.5.
	  float s = (MAX_HEALTH + 40.0f) / 50.0f;
	  
	  if (s < 0.5f) s = 0.5f;
	  if (s > 2.0f) s = 2.0f;
	  
	  transform.localScale = new Vector3(s, s, 1.0f);
	  
	  // Turn rate in degrees per update is ten times the move speed.
	  ROT_SPEED = MOVE_SPEED * 10.0f;
	}
	
  public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
  {
    // Stops a second teardown, which would notify the nest and owner and drop creeper again.
    if (destroyed) return;
    
    if (nest != null) nest.RunnerDestroyed(this);
    
    if (ownerUnit != null) ownerUnit.RunnerDestroyed(this);
    
    GameSpace.instance.runners.Remove(this); 
    
    // No creeper is dropped while the map is resizing, and the explosion effect and sound below
    // are skipped too.
    if (!GameSpace.instance.resizingMap) GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, CREEPER_PAYLOAD, true, false);
      
    GameSpace.instance.runnerMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH].Remove(this);
    
    if (!GameSpace.instance.resizingMap && (GameSpace.instance.showExplosions))
    {
      Vector3 pos = gameObject.transform.localPosition + new Vector3(0.0f, 0.0f, -0.05f);
      EffectManager.GetEffect("RunnerExplosion", pos, new Vector3(1.0f, 1.0f, 1.0f), 0.02f);
    }

    base.DestroyUnit(false, scale, manual);
    
    if (!GameSpace.instance.resizingMap)
    {
      AudioController.Play("runnerExplosion");
    }
  }
  
  /// <summary>
  /// FIRE_RANGE is the search radius in cells for FindTarget; COOL_DOWN is the number of update
  /// ticks between shots.
  /// </summary>
  const int FIRE_RANGE = 9;
  const int COOL_DOWN = 60;
  
  int coolDown;
  
	public override void GameUpdate()
	{  	  	    
    base.GameUpdate();
    
    // Waits until Start, or a load, has recorded the cell.
    if (lastGameSpaceX == -1) return;
    
    if (destroyed) return;
	  
    DRIVE_DIRECTION direction = DRIVE_DIRECTION.NONE;
	  
    // A positive freeze value skips driving, firing, the cooldown countdown and the off-digitalis
    // health loss for this update; creeper damage below still applies.
    int freeze = GameSpace.instance.freezeMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];

    if (freeze <= 0)
    {
      if (NearDigitalis())
      {
        // A new destination and course are chosen only after the last course has ended. If no path
        // exists, the course stays null and the search repeats next update.
        if (currentCourse == null)
        {
          targetLocation = GetNextLocation();
          
          currentCourse = GetCourse(targetLocation);
          currentCourseIndex = 0;
        }

        if (currentCourse != null)
        {
          direction = Drive();
        }
      }
      else
      {
        // Leaving digitalis drops the course, so a fresh one is planned once the runner reaches
        // digitalis again.
        currentCourse = null;
        currentCourseIndex = 0;
        
        targetLocation = -1;
        
        if (health > 0.0f)
        {
          // With HEAL_RATE at 0.01 this drains 0.02 health per update, so a runner with 10 health
          // dies after 500 updates off digitalis.
          health -= 2.0f * HEAL_RATE;

          if (health <= 0.0f)
          {
            health = 0.0f;
            DestroyUnit(false);
            return;
          }
        }
      }
        
      // Targets are sought only on every fourth update while the cooldown is zero; a found target
      // resets the cooldown to COOL_DOWN ticks.
      if (coolDown <= 0 && updateCount % 4 == 0)
      {
        int targetLoc = FindTarget(gameSpaceX, gameSpaceY);
        
        if (targetLoc != -1)
        {
          // Splits the grid index back into x = index % width and y = index / width.
          Fire(GameSpace.instance.GetWorldX(targetLoc % GameSpace.GAMESPACE_WIDTH), GameSpace.instance.GetWorldY(targetLoc / GameSpace.GAMESPACE_WIDTH));
          coolDown = COOL_DOWN;
        }
      }
      
      if (coolDown > 0) coolDown--;
     
       
      if (direction != DRIVE_DIRECTION.NONE)
      {
        foreach (RunnerLeg leg in legs)
        {
          leg.speed = MOVE_SPEED * 10.0f;
          leg.GameUpdate();
        }
      }
    }

    // Negative creeper at the cell damages the runner even while it is frozen.
    if (GameSpace.instance.creeperSimulation.GetCreeper(gameSpaceX, gameSpaceY, false) < 0)
    {
      health -= 2.0f * HEAL_RATE;

      if (health <= 0.0f)
      {
        health = 0.0f;
        DestroyUnit(false);
      }
    }

    if (health != lastH)
    {
      // Red stays at 1 while green and blue follow the health fraction: full health is white, half
      // health is (1, 0.5, 0.5) and zero is pure red.
      float h = health / MAX_HEALTH;
  
      Color color = new Color(1.0f, h, h);
      
      sprite.SetColor(color);
      
      lastH = health;
    }
	}
	
	/// <summary>
	/// If the pool returns no bullet nothing fires, but GameUpdate still starts the cooldown.
	/// </summary>
	void Fire(float targetX, float targetY)
	{
	  RunnerBulletManager bullet = (RunnerBulletManager)AmmoManager.GetAmmo("RunnerBullet");
	  
	  if (bullet != null)
	  {	  
	    bullet.coords = coords + new Vector3(0.0f, 0.0f, 0.01f);
	    bullet.targetX = targetX;
	    bullet.targetY = targetY;
	    
	    AudioController.Play("RunnerFire");
	  }
	}
	
	/// <summary>
	/// Advances one update along currentCourse. It turns toward the current waypoint, then moves at
	/// it, and shifts the runner between runnerMap buckets when its cell changes.
	/// </summary>
	DRIVE_DIRECTION Drive()
	{
	  int nextLocation = currentCourse[currentCourseIndex];

    int nextX = nextLocation % GameSpace.GAMESPACE_WIDTH;
    int nextY = nextLocation / GameSpace.GAMESPACE_WIDTH;
    
    float targetX = GameSpace.instance.GetWorldX(nextX);
    float targetY = GameSpace.instance.GetWorldY(nextY);
    
    float deltaX = targetX - coordX;
    float deltaY = targetY - coordY;
    
    float distance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
    
    DRIVE_DIRECTION direction = DRIVE_DIRECTION.STRAIGHT;

    if (driveState == DRIVE_STATE.TURN)
    {
      float angle = Mathf.Atan2(deltaY, deltaX) * 180.0f / Mathf.PI;
      float angleSpan = Util.AngleSpan(rotation, angle);
      float aS = angleSpan < 0.0f ? -angleSpan : angleSpan;
      
      // Within one turn step, the heading snaps to the waypoint and the state switches to MOVE, so
      // the runner also moves in this same call.
      if (aS < ROT_SPEED)
      {
        rotation = angle;
        
        driveState = DRIVE_STATE.MOVE;
        
        rotation = Mathf.Atan2(deltaY, deltaX) * 180.0f / Mathf.PI;
      }
      else if (angleSpan < 0.0f)
      {
        rotation -= ROT_SPEED;
        
        direction = DRIVE_DIRECTION.NEG;
      }
      else
      {
        rotation += ROT_SPEED;
        
        direction = DRIVE_DIRECTION.POS;
      }
    }
		
		if (driveState == DRIVE_STATE.MOVE)
		{
  		// On arrival the runner snaps onto the waypoint, advances to the next one and returns to
  		// TURN. Past the last waypoint the course is cleared, so GameUpdate plans a new one.
  		if (distance <= MOVE_SPEED)
  		{
    	  currentCourseIndex++;
    	  
    	  if (currentCourseIndex >= currentCourse.Count)
    	  {
      	  currentCourse = null;
    	  }

    	  driveState = DRIVE_STATE.TURN;
  	    coordX = targetX;
  	    coordY = targetY;  	                  	    
  		}
  		else
  		{
        // Otherwise it steps MOVE_SPEED along the unit vector toward the waypoint.
        coordX += deltaX / distance * MOVE_SPEED;
        coordY += deltaY / distance * MOVE_SPEED;
      }
    }
		
    // After a cell change, the runner leaves the old cell's bucket and joins the new one, and the
    // recorded cell is updated to match.
    if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY)
    {        
      GameSpace.instance.runnerMap[lastGameSpaceX + lastGameSpaceY * GameSpace.GAMESPACE_WIDTH].Remove(this);
        
      if (this != null)
      {
        GameSpace.instance.runnerMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH].Add(this);
      }
      
      
      lastGameSpaceX = gameSpaceX;
      lastGameSpaceY = gameSpaceY;
    }
    
    return direction;
	}
	
	/// <summary>
	/// Searches square rings around the cell, radius 1 to FIRE_RANGE - 1, for an occupied cell
	/// whose units are all ripe, and stops at the first ring with a hit. Within a ring the smallest
	/// squared distance wins, with ties going to the later cell. Cells past squared distance 81 are
	/// skipped: a ring-8 corner at 128 is skipped, while (8, 0) at 64 is checked. The runner's own
	/// cell is never checked. Returns the grid index or -1.
	/// </summary>
	int FindTarget(int gameSpaceX, int gameSpaceY)
	{
	  int fireRangeSqrt = FIRE_RANGE;
	  
	  int x, y, i, j;
	  
	  int targetX = -1;
	  int targetY = -1;
	  
	  int minDistance = int.MaxValue;
	  
	  int fireRange = fireRangeSqrt * fireRangeSqrt;

	  int mapWidth = GameSpace.GAMESPACE_WIDTH;
	  int mapHeight = GameSpace.GAMESPACE_HEIGHT;

	  UnitMap map = GameSpace.instance.friendlyUnitMap;

	  for (i = 1; i < fireRangeSqrt; ++i)
	  {
	  
  	  // Top and bottom rows of the ring, corners included; both rows share one distance because
  	  // they mirror each other.
  	  for (x = gameSpaceX - i; x <= gameSpaceX + i; x++)
      {
        if (x >= 0 && x < mapWidth)
        {
          y = gameSpaceY - i;
          
          int distance = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);

  	      if (distance <= fireRange)
  	      {
            if (y >= 0 && y < mapHeight)
        	  {
  	          if (distance <= minDistance && map.Count(x, y) > 0 && RipeUnit(map.GetUnits(x, y)))
		          {
  	            minDistance = distance;
  	            
		            targetX = x;
		            targetY = y;
	            }	            	           	            
    	      }
    	      
            y = gameSpaceY + i;
            
            if (y >= 0 && y < mapHeight)
        	  {
  	          if (distance <= minDistance && map.Count(x, y) > 0 && RipeUnit(map.GetUnits(x, y)))
		          {
  	            minDistance = distance;
  	            
		            targetX = x;
		            targetY = y;
	            }
    	      }
    	    }
    	    
    	  }
      }
      
      // Left and right columns, without the corners the rows already covered.
      for (j = gameSpaceY - i + 1; j <= gameSpaceY + i - 1; j++)
      {
        if (j >= 0 && j < mapHeight)
        {
          x = gameSpaceX - i;

          int distance = (x - gameSpaceX) * (x - gameSpaceX) + (j - gameSpaceY) * (j - gameSpaceY);

  	      if (distance <= fireRange)
  	      {
    	      if (x >= 0 && x < mapWidth)
        	  {
  	          if (distance <= minDistance && map.Count(x, j) > 0 && RipeUnit(map.GetUnits(x, j)))
		          {
  	            minDistance = distance;
  	            
		            targetX = x;
		            targetY = j;
	            }	            	           	            
    	      }
    	      
            x = gameSpaceX + i;
            
            if (x >= 0 && x < mapWidth)
        	  {
  	          if (distance <= minDistance && map.Count(x, j) > 0 && RipeUnit(map.GetUnits(x, j)))
		          {
  	            minDistance = distance;
  	            
		            targetX = x;
		            targetY = j;
	            }
    	      }
    	    }
        }
      }

      if (targetX > -1) break;
	  }
	  	  
	  if (targetX > -1) return targetX + targetY * GameSpace.GAMESPACE_WIDTH;
    else return -1;
	}
	
	/// <summary>
	/// A cell is a target only if none of its units is a building or stunned. An empty set counts
	/// as ripe, so the callers check Count first.
	/// </summary>
	bool RipeUnit(HashSet<UnitManager> units)
	{
	  foreach (UnitManager unit in units)
	  {
	    if (unit.isBuilding || unit.stunnedCount > 0) return false;
	  }
	  
	  return true;
	}
	
	/// <summary>
	/// True if the cell or any of its eight neighbours has digitalis above zero; bounds checks skip
	/// neighbours off the map edge.
	/// </summary>
	bool NearDigitalis()
	{
	  int[] digitalisData = GameSpace.instance.digitalis.digitalisData;

	  if (digitalisData[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceX > 0 && digitalisData[(gameSpaceX-1) + (gameSpaceY) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceX < GameSpace.GAMESPACE_WIDTH - 1 && digitalisData[(gameSpaceX+1) + (gameSpaceY) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceY > 0 && digitalisData[(gameSpaceX) + (gameSpaceY-1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceY < GameSpace.GAMESPACE_HEIGHT - 1 && digitalisData[(gameSpaceX) + (gameSpaceY+1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;

	  if (gameSpaceX < GameSpace.GAMESPACE_WIDTH - 1 && gameSpaceY > 0 && digitalisData[(gameSpaceX+1) + (gameSpaceY-1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceX > 0 && gameSpaceY > 0 && digitalisData[(gameSpaceX-1) + (gameSpaceY-1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceX > 0 && gameSpaceY < GameSpace.GAMESPACE_HEIGHT - 1 && digitalisData[(gameSpaceX-1) + (gameSpaceY+1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  if (gameSpaceX < GameSpace.GAMESPACE_WIDTH - 1 && gameSpaceY < GameSpace.GAMESPACE_HEIGHT - 1 && digitalisData[(gameSpaceX+1) + (gameSpaceY+1) * GameSpace.GAMESPACE_WIDTH] > 0) return true;
	  
	  return false;
	}
	
	/// <summary>
	/// Turns PathFind's predecessor map into a list from the start cell to the goal by walking back
	/// from the goal and reversing. If the goal is the start, the course is just that cell. Returns
	/// null for a negative goal or when no path exists.
	/// </summary>
	List<int> GetCourse(int goal)
	{
	  if (goal < 0) return null;

	  Dictionary<int, int> prev = PathFind(gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH, goal);
	  
	  if (prev == null) return null;
	  
	  List<int> course = new List<int>();
	  
	  int c = goal;
	  
	  while (true)
	  {
  	  course.Add(c);
  	  
  	  if (prev.ContainsKey(c))
  	  {
  	    c = prev[c];
  	  }
  	  else
  	  {
  	    course.Reverse();
  	    break;
  	  }
	  }
	  
	  return course; 
	}
	
	/// <summary>
	/// Picks one digitalis cell reachable from the runner's cell using GameSpace's Rand, or returns
	/// -1 when none is reachable.
	/// </summary>
	int GetNextLocation()
	{
	  List<int> validLocations;
	  
	  FloodFill(gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH, out validLocations);
	  
    if (validLocations == null || validLocations.Count == 0) return -1;

    int index = GameSpace.instance.Rand() % validLocations.Count;
    
    return validLocations[index];  
	}
	
	/// <summary>
	/// Breadth-first search over four-connected digitalis cells from start, stopping after 3000
	/// dequeues. The start is expanded even without digitalis but never added to list, which
	/// receives each other reached cell once. The returned array marks the visited cells.
	/// </summary>
	bool[] FloodFill(int start, out List<int> list)
	{
	  Queue<int> queue = new Queue<int>();
	  queue.Enqueue(start);
	  
	  int c;
	  
	  int x, y;

	  int index = 0;
	  
	  int count = 0;
	  
	  bool[] visited = new bool[GameSpace.instance.digitalis.digitalisData.Length];
	  
	  list = new List<int>();
	  
	  int[] digitalisData = GameSpace.instance.digitalis.digitalisData;

    do
    {
      count++;
      
	    c = queue.Dequeue();
	    
	    // Queued neighbours already passed the digitalis check, so this test mainly lets the start
	    // cell through.
	    if (c == start || digitalisData[c] > 0)
	    {
	      visited[c] = true;

        x = c % GameSpace.GAMESPACE_WIDTH;
	      y = c / GameSpace.GAMESPACE_WIDTH;
 
 	      index = (x-1) + y * GameSpace.GAMESPACE_WIDTH;
	      if (x > 0 && digitalisData[index] > 0 && !visited[index])
	      {
	        visited[index] = true;
	        list.Add(index);
	        queue.Enqueue(index);
	      }
 	      
 	      index = x+1 + y * GameSpace.GAMESPACE_WIDTH;
	      if (x < GameSpace.GAMESPACE_WIDTH - 1 && digitalisData[index] > 0 && !visited[index])
	      {
	        visited[index] = true;
	        list.Add(index);
	        queue.Enqueue(index);
	      }
 	      
 	      index = x + (y-1) * GameSpace.GAMESPACE_WIDTH; 
	      if (y > 0 && digitalisData[index] > 0 && !visited[index])
	      {
	        visited[index] = true;
	        list.Add(index);
	        queue.Enqueue(index);
	      }
	      
	      index = x + (y+1) * GameSpace.GAMESPACE_WIDTH;
	      if (y < GameSpace.GAMESPACE_HEIGHT - 1 && digitalisData[index] > 0 && !visited[index])
	      {
	        visited[index] = true;
	        list.Add(index);
	        queue.Enqueue(index);
	      }      
 	    }
	    
	  }
	  while (queue.Count > 0 && count < 3000);
	  
    return visited;
	}
	
  /// <summary>
  /// These sets are static and cleared at the start of each PathFind call, so two PathFind calls
  /// must not overlap.
  /// </summary>
  static HashSet<int> openHashSet = new HashSet<int>();
  static HashSet<int> closedHashSet = new HashSet<int>();
    
	/// <summary>
	/// A* over eight-connected digitalis cells. Every step, diagonals included, costs 1, and Hfunc
	/// gives the estimate. Each round scans the open set for the lowest fScore. It returns the
	/// predecessor map once the goal leaves the open set, or null when reachable cells run out.
	/// Only the start may lack digitalis, so a goal without digitalis yields null unless it is the
	/// start.
	/// </summary>
	public static Dictionary<int, int> PathFind(int start, int goal)
	{	  
    int[] digitalisData = GameSpace.instance.digitalis.digitalisData;

    closedHashSet.Clear();
    
    openHashSet.Clear();
	  openHashSet.Add(start);
	  
	  Dictionary<int, int> cameFrom = new Dictionary<int, int>();
	  Dictionary<int, float> gScore = new Dictionary<int, float>();
    Dictionary<int, float> hScore = new Dictionary<int, float>();
    Dictionary<int, float> fScore = new Dictionary<int, float>();
    
	  float tG;
	  
	  float h = Hfunc(start, goal);
	  
	  gScore[start] = 0.0f;
    hScore[start] = h;
    fScore[start] = h;
    
    int current;
    int currentX;
    int currentY;

    int next = -1;
    
	  while (openHashSet.Count > 0)
	  {
	    float min = float.MaxValue;
	    current = -1;

      foreach (int tile in openHashSet)
      {
	      // Strict < keeps the first of equal scores, in HashSet enumeration order.
	      if (fScore[tile] < min)
	      {
	        min = fScore[tile];
	        current = tile;
	      }
	    }
	    
	    openHashSet.Remove(current);
	    closedHashSet.Add(current);

	    if (current == goal)
	    {
	      return cameFrom;
	    }
	    
	    currentX = current % GameSpace.GAMESPACE_WIDTH;
	    currentY = current / GameSpace.GAMESPACE_WIDTH;
	    
      // Neighbour order is +x, -y, -x, +y, then the four diagonals; directions that would leave
      // the map are skipped.
      for (int i = 0; i < 8; i++)
      {
        if (i == 0)
        {
          if (currentX < GameSpace.GAMESPACE_WIDTH - 1)
          {
            next = (currentX + 1) + currentY * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 1)
        {
          if (currentY > 0)
          {
            next = currentX + (currentY-1) * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 2)
        {
          if (currentX > 0)
          {
            next = (currentX - 1) + currentY * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 3)
        {
          if (currentY < GameSpace.GAMESPACE_HEIGHT - 1)
          {
            next = currentX + (currentY+1) * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 4)
        {
          if (currentX < GameSpace.GAMESPACE_WIDTH - 1 && currentY > 0)
          {
            next = (currentX + 1) + (currentY-1)* GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 5)
        {
          if (currentX > 0 && currentY > 0)
          {
            next = (currentX - 1) + (currentY-1) * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 6)
        {
          if (currentX > 0 && currentY < GameSpace.GAMESPACE_HEIGHT - 1)
          {
            next = (currentX - 1) + (currentY+1) * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
        else if (i == 7)
        {
          if (currentX < GameSpace.GAMESPACE_WIDTH - 1 && currentY < GameSpace.GAMESPACE_HEIGHT - 1)
          {
            next = (currentX + 1) + (currentY+1) * GameSpace.GAMESPACE_WIDTH;
          }
          else continue;
        }
                	      
  	    // Skips cells with no digitalis; the start is the only exception.
  	    if (next != start && digitalisData[next] <= 0) continue;
  	    
	      if (closedHashSet.Contains(next)) continue;

  	    tG = gScore[current] + 1.0f;
  	    
        // New tiles get a parent and scores; tiles already open are rerouted only when this path
        // is strictly shorter.
        if (!openHashSet.Contains(next))
        {
          openHashSet.Add(next);
          
          cameFrom[next] = current;
          
          hScore[next] = Hfunc(next, goal);
          
          gScore[next] = tG;
          fScore[next] = tG + hScore[next];
        }
        else if (tG < gScore[next])
        {
          cameFrom[next] = current;
          
          gScore[next] = tG;
          fScore[next] = tG + hScore[next];
        }         
      }
	  }
	  
    return null;
	}
	
	/// <summary>
	/// Straight-line distance in cells between two grid indices: from (3, 4) to (0, 0) it is 5.
	/// </summary>
	static float Hfunc(int start, int goal)
	{
	  float sX = start % GameSpace.GAMESPACE_WIDTH - goal % GameSpace.GAMESPACE_WIDTH;
	  float sY = start / GameSpace.GAMESPACE_WIDTH - goal / GameSpace.GAMESPACE_WIDTH;	
	  
	  float d = Mathf.Sqrt(sX * sX + sY * sY);
	  	  
    return d;
	}
  
  public override XmlElement GetXMLRoot(XmlNode doc) 
  { 
    return XMLHelper.WriteNode(doc, "Runner");
  }  
  
  public override XmlNode WriteXML(XmlNode doc)
  {
    XmlNode node = base.WriteXML(doc);
    
    // Nest and owner are saved by unitUID and only when set; ReadXML resolves them back through
    // GetUnitByUID.
    if (nest != null) XMLHelper.WriteNode(node, "r_n", nest.unitUID);
    if (ownerUnit != null) XMLHelper.WriteNode(node, "r_ou", ownerUnit.unitUID);
    XMLHelper.WriteNode(node, "r_DS", (int)driveState);
    XMLHelper.WriteNode(node, "r_MH", MAX_HEALTH);
    XMLHelper.WriteNode(node, "r_ms", MOVE_SPEED);
    XMLHelper.WriteNode(node, "r_CP", CREEPER_PAYLOAD);    
    XMLHelper.WriteNode(node, "r_lGSX", lastGameSpaceX);
    XMLHelper.WriteNode(node, "r_lGSY", lastGameSpaceY);
    // The course is written only when one exists, and a missing course node restores null on load.
    if (currentCourse != null) XMLHelper.WriteNode(node, "r_cc", currentCourse.ToArray());
    XMLHelper.WriteNode(node, "r_tl", targetLocation);
    XMLHelper.WriteNode(node, "r_cci", currentCourseIndex);
    XMLHelper.WriteNode(node, "r_cd", coolDown);
    
    return node;
  }
  
  public override void ReadXML(XmlNode node)
  {
    // Base state is read first, then the runner fields. r_MH, r_ms and r_CP are optional and keep
    // their defaults when missing.
    base.ReadXML(node);
    
    // The as cast leaves nest null if the UID resolves to a unit that is not a RunnerNestManager.
    if (XMLHelper.NodeExists(node, "r_n")) nest = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "r_n")) as RunnerNestManager;
    if (XMLHelper.NodeExists(node, "r_ou")) ownerUnit = XMLHelper.GetUnitByUID(XMLHelper.ReadIntNode(node, "r_ou"));
    driveState = (DRIVE_STATE)System.Enum.ToObject(typeof(DRIVE_STATE), XMLHelper.ReadIntNode(node, "r_DS"));       
    
    if (XMLHelper.NodeExists(node, "r_MH")) MAX_HEALTH = XMLHelper.ReadFloatNode(node, "r_MH");
    if (XMLHelper.NodeExists(node, "r_ms")) MOVE_SPEED = XMLHelper.ReadFloatNode(node, "r_ms");
    if (XMLHelper.NodeExists(node, "r_CP")) CREEPER_PAYLOAD = XMLHelper.ReadIntNode(node, "r_CP");
    
    lastGameSpaceX = XMLHelper.ReadIntNode(node, "r_lGSX"); 
    lastGameSpaceY = XMLHelper.ReadIntNode(node, "r_lGSY"); 

    currentCourseIndex = XMLHelper.ReadIntNode(node, "r_cci");
    coolDown = XMLHelper.ReadIntNode(node, "r_cd");
    
    if (XMLHelper.NodeExists(node, "r_cc")) currentCourse = new List<int>(XMLHelper.ReadIntArrayNode(node, "r_cc"));
    else currentCourse = null;
    
    targetLocation = XMLHelper.ReadIntNode(node, "r_tl");
  }
}
