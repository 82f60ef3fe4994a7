/*
 * Implements the script interpreter's value type and instruction record, plus the world-side
 * helpers that scripts call: unit queries, spawning runners, spores and rain, enemy search,
 * terrain flood fill and pathfinding, and saving and restoring interpreter state as XML. Data is a
 * tagged value whose getters convert between int, float, string and list, so any caller can read
 * any value as any type. PathFindTerrain resets the instance sets openHashSet and closedHashSet on
 * each call, and GetCourseTerrain turns its cameFrom map into an ordered cell list. WriteXML and
 * ReadXML use the same node names and stack orders, so a change to one must be mirrored in the
 * other.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public partial class CrplCore
{
	public partial class Data
	{
		/// <summary>
		/// Builds a NULL value with every payload field zeroed or null.
		/// </summary>
		public Data()
		{
			int_val = 0;
			float_val = 0;
			string_val = null;
			list_val = null;
			type = TYPE.NULL;
		}

		/// <summary>
		/// Each typed constructor fills only its own field and clears the others, so the getters
		/// can branch on the tag alone.
		/// </summary>
		public Data(int val)
		{
			int_val = val;
			float_val = 0;
			string_val = null;
			list_val = null;
			type = TYPE.INT;
		}

		public Data(float val)
		{
			float_val = val;
			int_val = 0;
			string_val = null;
			list_val = null;
			type = TYPE.FLOAT;
		}

		public Data(string val)
		{
			string_val = val;
			float_val = 0;
			int_val = 0;
			list_val = null;
			type =  TYPE.STRING;
		}

		/// <summary>
		/// Stores the passed list reference itself, so later changes to that list show up in this
		/// value.
		/// </summary>
		public Data(List<Data> val)
		{
			int_val = 0;
			float_val = 0;
			string_val = null;
			list_val = val;
			type = TYPE.LIST;
		}
		
		/// <summary>
		/// The comparison follows this value's tag and reads d through its converting getters, so
		/// the order matters: Data(5).Equals(Data(5.7f)) truncates 5.7 to 5 and is true, while
		/// Data(5.7f).Equals(Data(5)) compares 5.7 with 5.0 and is false. Data(5) also equals
		/// Data("5"), because "5" parses to 5.
		/// </summary>
		public bool Equals(Data d)
		{
			if(type == TYPE.INT){
				return d.GetInt () == this.GetInt ();
			}
			else if(type == TYPE.FLOAT){
				return d.GetFloat () == this.GetFloat ();
			}
			else if(type == TYPE.STRING){
				return d.GetString () == this.GetString ();
			}
			else if(type == TYPE.LIST){
				// Lists compare element by element with this same rule, recursively; a non-list d
				// yields an empty list, so a non-empty list never equals a scalar.
				List<Data> l1 = GetList ();
				List<Data> l2 = d.GetList ();
				if(l1.Count != l2.Count){
					return false;
				}
				for(int i = 0; i < l1.Count; i++){
					if(!l1[i].Equals (l2[i])){
						return false;
					}
				}
				return true;
			}
			else if(d.GetType () == CrplCore.Data.TYPE.NULL){
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the script tag rather than the runtime class; this member hides object.GetType
		/// for calls made on a Data reference.
		/// </summary>
		public TYPE GetType()
		{
			return type;
		}

		/// <summary>
		/// Floats truncate toward zero (3.9 gives 3, -3.9 gives -3). Strings go through
		/// int.TryParse, so "abc" and "3.5" both give 0. A list gives its element count, a null
		/// list 0, and NULL 0.
		/// </summary>
		public int GetInt()
		{
			if(type == CrplCore.Data.TYPE.INT){
				return int_val;
			}
			else if(type == CrplCore.Data.TYPE.FLOAT){
				return (int)float_val;
			}
			else if(type == CrplCore.Data.TYPE.STRING){
				int i;
				int.TryParse(string_val, out i);
				return i;
			}
			else if(type == CrplCore.Data.TYPE.LIST){
				if(list_val == null){
					return 0;
				}
				return list_val.Count;
			}

			return 0;
		}

		/// <summary>
		/// An int widens, a string is parsed with float.TryParse ("3.5" gives 3.5, "x" gives 0), a
		/// list gives its count, and NULL gives 0.
		/// </summary>
		public float GetFloat()
		{
			if(type == CrplCore.Data.TYPE.INT){
				return int_val;
			}
			else if(type == CrplCore.Data.TYPE.FLOAT){
				return float_val;
			}
			else if(type == CrplCore.Data.TYPE.STRING){
				float f;
				float.TryParse(string_val, out f);
				return f;
			}
			else if(type == CrplCore.Data.TYPE.LIST){
				if(list_val == null){
					return 0f;
				}
				return list_val.Count;
			}

			return 0f;
		}

		/// <summary>
		/// A list renders recursively as a bracketed, comma-separated text with no spaces, e.g. a
		/// list of 1, 2.5 and "a" gives "[1,2.5,a]". A null string, a null list and NULL all give
		/// the empty string.
		/// </summary>
		public string GetString()
		{
			if(type == CrplCore.Data.TYPE.INT){
				return int_val.ToString();
			}
			else if(type == CrplCore.Data.TYPE.FLOAT){
				return float_val.ToString();
			}
			else if(type == CrplCore.Data.TYPE.STRING){
				if(string_val == null){
					return string.Empty;
				}
				return string_val;
			}
			else if(type == CrplCore.Data.TYPE.LIST){
				if(list_val == null){
					return string.Empty;
				}
				string result = "[";
				for(int i = 0; i < list_val.Count; i++){
					result += list_val[i].GetString();
					if(i < list_val.Count - 1){
						result += ",";
					}
				}
				result += "]";
				return result;
			}
			
			return string.Empty;
		}

		/// <summary>
		/// Scalars get a fresh empty list on each call, so adding to it changes nothing; a LIST
		/// returns its stored list, so edits go into this value.
		/// </summary>
		public List<Data> GetList()
		{
			if(type == CrplCore.Data.TYPE.INT){
				return new List<Data>();
			}
			else if(type == CrplCore.Data.TYPE.FLOAT){
				return new List<Data>();
			}
			else if(type == CrplCore.Data.TYPE.STRING){
				return new List<Data>();
			}
			else if(type == CrplCore.Data.TYPE.LIST){
				return list_val;
			}
			return new List<Data>();
		}

		/// <summary>
		/// The tag is private, but the payload fields are public, so code writing them directly can
		/// leave them out of step with the tag.
		/// </summary>
		TYPE type;
		
		public int int_val;
		public float float_val;
		public string string_val;
		public List<Data> list_val;
	}
	
	/// <summary>
	/// One compiled instruction: a statement, its single argument (NULL when it has none) and the
	/// script line it came from. Command is a struct, but Data is a class, so copies of a command
	/// share one argument object.
	/// </summary>
	public struct Command
	{
		public Command(STATEMENT statement, int lineNumber)
		{
			this.statement = statement;
			this.data = new Data();
			this.lineNumber = lineNumber;
		}
		
		public Command(STATEMENT statement, int arg, int lineNumber)
		{
			this.statement = statement;
			this.data = new Data(arg);
			this.lineNumber = lineNumber;
		}
		
		public Command(STATEMENT statement, float arg, int lineNumber)
		{
			this.statement = statement;
			this.data = new Data(arg);
			this.lineNumber = lineNumber;
		}
		
		public Command(STATEMENT statement, string arg, int lineNumber)
		{
			this.statement = statement;
			this.data = new Data(arg);
			this.lineNumber = lineNumber;
		}
		
		public STATEMENT statement;
		public Data data;
		public int lineNumber;
	}

	/// <summary>
	/// Scans every core of every tower, compares each core's variable to d, and adds the tower on a
	/// match. The comparison runs on the core's value, so coercion follows that variable's type. A
	/// tower with several matching cores appears once, because the result is a set.
	/// </summary>
	HashSet<CRPLTowerManager> GetCrplCoresWithVar(string varname, CrplCore.Data d)
	{
		HashSet<CRPLTowerManager> result = new HashSet<CRPLTowerManager>();
		foreach(CRPLTowerManager towerManager in GameSpace.instance.crplTowers){
			List<CrplCore> curCores = towerManager.GetCrplCores();
			if(curCores != null){
				foreach(CrplCore core in curCores){
					Data curData = core.GetVar(varname);
					if(curData.Equals(d)){
						result.Add (towerManager);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Counts player units within a Euclidean range in game-space cells. Buildings, destroyed units
	/// and power zones are skipped, and movers count only while Landed. Example: a unit at (3,4)
	/// seen from (0,0) is 5 away and counts when range is 5.
	/// </summary>
	int GetUnitCount(int gsx, int gsy, float range)
	{
		int count = 0;
		
		// The tag lookup runs on every call, so the cost grows with the number of tagged objects.
		GameObject[] objs = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject curObj in objs){
			UnitManager unit = curObj.GetComponent<UnitManager>();
			if(unit != null && !unit.isBuilding && !unit.destroyed && GameSpace.instance.IsPlayerUnit(unit) && !(unit is PowerZoneManager)){
				if(!(unit is MoveManager) || (unit is MoveManager && (unit as MoveManager).currentState == MoveManager.State.Landed)){
					if(Mathf.Sqrt ((gsx - unit.gameSpaceX) * (gsx - unit.gameSpaceX) + (gsy - unit.gameSpaceY) * (gsy - unit.gameSpaceY)) <= range){
						count++;
					}
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Refuses a move when 10000 moves are already queued, when speed is zero or negative, or when
	/// the target cell is off the map; returns true only after the move is appended.
	/// </summary>
	bool QueueMove(int gsx, int gsy, float speed)
	{
		int movementQueueLimit = 10000;

		if(movementQueue.Count >= movementQueueLimit){
			return false;
		}

		if(speed <= 0){
			return false;
		}

		if(gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH ||  gsy >= GameSpace.GAMESPACE_HEIGHT || speed <= 0){
			return false;
		}

		movementQueue.AddLast(new Movement(gsx, gsy, speed));
		return true;
	}

	/// <summary>
	/// Unlike GetUnitCount, this also skips tech artifacts and shield keys, and it ignores whether
	/// a mover has landed. It picks one candidate with Rand() modulo the count; with no candidates
	/// it returns false and outputs (-1,-1).
	/// </summary>
	bool GetRandomUnit(out int gsx, out int gsy)
	{
		List<UnitManager> unitList = new List<UnitManager>();

		GameObject[] objs = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject curObj in objs){
			UnitManager unit = curObj.GetComponent<UnitManager>();
			if(unit != null && !unit.isBuilding && !unit.destroyed && GameSpace.instance.IsPlayerUnit(unit) && !(unit is PowerZoneManager) && !(unit is TechArtifactManager) && !(unit is ShieldKeyManager)){
				unitList.Add(unit);
			}
		}

		if(unitList.Count > 0){
			int index = GameSpace.instance.Rand()%unitList.Count;
			gsx = unitList[index].gameSpaceX;
			gsy = unitList[index].gameSpaceY;
			return true;
		}
		
		gsx = -1;
		gsy = -1;
		
		return false;
	}

	/// <summary>
	/// Undeploys and then redeploys the energy grid of each deployed collector whose squared
	/// distance is strictly below RANGE squared. Example: with RANGE 5, a collector 3 and 4 cells
	/// away has 25, which is not below 25, so its grid is left alone.
	/// </summary>
	void UpdateCollectors(int gsx, int gsy)
	{
		foreach(CollectorManager collector in GameSpace.instance.collectors){
			int dx = collector.gameSpaceX - gsx;
			int dy = collector.gameSpaceY - gsy;

			int dits = dx * dx + dy * dy;
			if(dits < collector.RANGE * collector.RANGE && collector.deployed){
				collector.UndeployEnergyGrid();
				collector.DeployEnergyGrid();
			}
		}
	}

	/// <summary>
	/// Only negative coordinates are rejected here. The stats are set first and health is then
	/// copied from MAX_HEALTH, so the runner starts at full health. It belongs to baseUnit and adds
	/// one to that unit's runnerCount.
	/// </summary>
	bool CreateRunner(int gsx, int gsy, float moveSpeed, float maxHealth, int creeperPayload)
	{
		if(gsx < 0 || gsy < 0){
			return false;
		}

		GameObject obj = GameSpace.instance.commandCenter.CreateUnit("Runner", gsx, gsy, false);
		RunnerManager runner = obj.GetComponent<RunnerManager>();
		runner.MOVE_SPEED = moveSpeed;
		runner.MAX_HEALTH = maxHealth;
		runner.CREEPER_PAYLOAD = creeperPayload;
		
		runner.health = runner.MAX_HEALTH;
		runner.nest = null;
		
		runner.ownerUnit = baseUnit;
		baseUnit.runnerCount++;

		return true;
	}

	/// <summary>
	/// Both the spawn cell and the target cell must lie on the map. The pool may return no spore,
	/// which gives false. The spore sits 0.01 in front of the base unit in z, and startingDistance
	/// is the straight world-space distance to the target.
	/// </summary>
	bool CreateSpore(int gsx, int gsy, int targetGsx, int targetGsy, float health, int creeperPayload)
	{
		if(gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT){
			return false;
		}
		
		if(targetGsx < 0 || targetGsy < 0 || targetGsx >= GameSpace.GAMESPACE_WIDTH || targetGsy >= GameSpace.GAMESPACE_HEIGHT){
			return false;
		}

		SporeManager spore = AmmoManager.GetAmmo("Spore") as SporeManager;
		if (spore != null) {
			float x = GameSpace.instance.GetWorldX (gsx);
			float y = GameSpace.instance.GetWorldY (gsy);

			spore.coords = new Vector3 (x, y, baseUnit.coordZ + 0.01f);

			spore.health = health;
			spore.targetX = GameSpace.instance.GetWorldX(targetGsx);
			spore.targetY = GameSpace.instance.GetWorldY(targetGsy);

			float dx = spore.targetX - x;
			float dy = spore.targetY - y;
			float d = Mathf.Sqrt (dx * dx + dy * dy);
			spore.startingDistance = d;
			spore.CREEPER_PAYLOAD = creeperPayload;

			AudioController.Play ("sporeFire");

			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Scans the square of side 2R+1 around the cell and keeps only cells within radius R; R=2
	/// scans 25 cells, 13 of them in range. C matches positive creeper, D matches positive
	/// digitalis, and AC matches negative creeper. Outputs stay (-1,-1) when nothing matches.
	/// </summary>
	void GetNearestGroundEnemy(int gameSpaceX, int gameSpaceY, int R, bool LOS, bool C, bool D, bool AC, out int enemyX, out int enemyY)
	{
		enemyX = -1;
		enemyY = -1;

		int x, y;
		long la;
		float min = float.MaxValue;
		int RSqr = R * R;

		// rows holds the width and serves as the row stride for both grids, so a cell's index is x
		// + y * width.
		int rows = GameSpace.GAMESPACE_WIDTH;
		int cols = GameSpace.GAMESPACE_HEIGHT;
		int[] cs = GameSpace.instance.creeperSimulation.data;
		int[] ds = GameSpace.instance.digitalis.digitalisData;
		for(x = gameSpaceX - R; x <= gameSpaceX + R; x++){
			if(x < 0 || x >= rows){
				continue;
			}

			for(y = gameSpaceY - R; y <= gameSpaceY + R; y++){
				if(y < 0 || y >= cols){
					continue;
				}

				la = (x - gameSpaceX) * (x - gameSpaceX) + (y - gameSpaceY) * (y - gameSpaceY);
				if(la > RSqr){
					continue;
				}

				// Only strictly closer cells replace the best, so on a tie the cell with the
				// lowest x, then the lowest y, is kept. The skip also means the line-of-sight test
				// runs only for cells that would improve the result.
				if(la >= min){
					continue;
				}

				int cdata = cs[x + y * rows];
				int ddata = ds[x + y * rows];
				if(( C && cdata > 0) || (D && ddata > 0) || (AC && cdata < 0)){
					if(LOS){
						if(!Util.hasLOS(gameSpaceX, gameSpaceY, x, y, false, false)){
							continue;
						}
					}

					enemyX = x;
					enemyY = y;
					min = la;

				}
			}
		}
	}

	/// <summary>
	/// Spawns dropCount drops on uniformly random cells, starting at z between -8000 and -4000.
	/// Each drop carries dropAmount truncated to an int.
	/// </summary>
	void MakeItRain(float dropAmount, int dropCount)
	{
		for(int i = 0; i < dropCount; i++){
			RainDropManager drop = AmmoManager.GetAmmo("RainDrop") as RainDropManager;

			int x = (int)(GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_WIDTH);
			int y = (int)(GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_HEIGHT);
			Vector3 coords = new Vector3(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), (float)(-4000.0 - GameSpace.instance.RandDouble() * 4000.0));

			drop.Setup(coords, (int)dropAmount);
		}
	}

	/// <summary>
	/// Maps the base unit's world position to its game-space column (and, below, its row).
	/// </summary>
	int GetGameSpaceX()
	{
		return GameSpace.instance.GetGameSpaceX(baseUnit.transform.position.x);
	}

	int GetGameSpaceY()
	{
		return GameSpace.instance.GetGameSpaceY(baseUnit.transform.position.y);
	}

	/// <summary>
	/// Does nothing while the info panel is already active, so a second request is dropped rather
	/// than queued. The original titles are recorded for saving before empty titles are turned into
	/// null for the panel.
	/// </summary>
	void ShowMessageDialog(string message, string okTitle, string cancelTitle)
	{
		GameObject infoPanel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
		if(infoPanel.active){
			return;
		}

		messageDialogIsShowing = true;
		messageDialogMessage = message;
		messageDialogOkTitle = okTitle;
		messageDialogCancelTitle = cancelTitle;

		if(okTitle == string.Empty){
			okTitle = null;
		}
		if(cancelTitle == string.Empty){
			cancelTitle = null;
		}
		CRPLInfoPanel.ShowInfoMessage(message, -1, okTitle, cancelTitle, InfoMessageCallback);
	}

	/// <summary>
	/// Clears the pending dialog state and stores 0 for button 0 and 1 for any other button;
	/// WriteXML saves this result only while it differs from -1.
	/// </summary>
	void InfoMessageCallback(int button)
	{
		messageDialogIsShowing = false;
		messageDialogMessage = null;
		messageDialogOkTitle = null;
		messageDialogCancelTitle = null;

		if(button == 0){
			infoMessageResult = 0;
		}
		else{
			infoMessageResult = 1;
		}
	}

	/// <summary>
	/// Breadth-first fill over the four orthogonal neighbours, starting at startCell and accepting
	/// cells that pass CheckTerrainCell. Cells are marked visited and listed when they are queued,
	/// so each appears once, in discovery order. fillLimit counts dequeued cells, not listed ones:
	/// with a limit of 1 the list holds the start plus up to four neighbours. Because the loop is
	/// do-while, a limit of 0 still expands the start.
	/// </summary>
	bool[] FloodFillTerrain(int startCell, int minTerrainHeight, int maxTerrainHeight, bool avoidOccupied, bool fullCellsOnly, int fillLimit, out List<Data> list)
	{
		Queue<int> queue = new Queue<int>();
		int startPos, pos, x, y;
		int terrainFillCount = 0;
		
		Terrain.MapData[] dd = GameSpace.instance.terrain.mapData;

		list = new List<Data>();
		
		bool[] visited = new bool[GameSpace.instance.terrain.mapData.Length];
		
		startPos = startCell;
		x = startPos % GameSpace.GAMESPACE_WIDTH;
		y = startPos / GameSpace.GAMESPACE_WIDTH;
		// A negative startCell gives a negative x under C# modulo, and one past the grid gives y
		// at or above the height; both fail here and return an all-false mask with an empty list.
		if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && CheckTerrainCell(dd, startPos, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly)){
			visited[startPos] = true;
			list.Add(new Data(startPos));
			queue.Enqueue(startPos);
		}
		else{
			return visited;
		}
		
		do{
			pos = queue.Dequeue();
			terrainFillCount++;
			
			x = pos % GameSpace.GAMESPACE_WIDTH;
			y = pos / GameSpace.GAMESPACE_WIDTH;
			
			startPos = (x - 1) + y * GameSpace.GAMESPACE_WIDTH;
			// The edge check comes before the neighbour index is used, so a cell on column 0 does
			// not reach back to the end of the previous row.
			if(x > 0 && CheckTerrainCell(dd, startPos, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly) && !visited[startPos]){
				visited[startPos] = true;
				list.Add(new Data(startPos));
				queue.Enqueue(startPos);
			}
			
			startPos = (x + 1) + y * GameSpace.GAMESPACE_WIDTH;
			if(x < GameSpace.GAMESPACE_WIDTH - 1 && CheckTerrainCell(dd, startPos, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly) && !visited[startPos]){
				visited[startPos] = true;
				list.Add(new Data(startPos));
				queue.Enqueue(startPos);
			}
			
			startPos = x + (y - 1) * GameSpace.GAMESPACE_WIDTH;
			if(y > 0 && CheckTerrainCell(dd, startPos, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly) && !visited[startPos]){
				visited[startPos] = true;
				list.Add(new Data(startPos));
				queue.Enqueue(startPos);
			}
			
			startPos = x + (y + 1) * GameSpace.GAMESPACE_WIDTH;
			if(y < GameSpace.GAMESPACE_HEIGHT - 1 && CheckTerrainCell(dd, startPos, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly) && !visited[startPos]){
				visited[startPos] = true;
				list.Add(new Data(startPos));
				queue.Enqueue(startPos);
			}
		} while(queue.Count > 0 && terrainFillCount < fillLimit);
		
		return visited;
	}
	
	/// <summary>
	/// Height must fall within the range, both ends included. With avoidOccupied, an occupied cell
	/// still passes when it lies in the base unit's own footprint. With fullCellsOnly, height2 must
	/// be -1.
	/// </summary>
	bool CheckTerrainCell(Terrain.MapData[] dd, int cell, int minTerrainHeight, int maxTerrainHeight, bool avoidOccupied, bool fullCellsOnly)
	{
		Terrain.MapData mapData = dd[cell];
		int fauxHeight = mapData.GetFauxHeight();
		if(fauxHeight >= minTerrainHeight && fauxHeight <= maxTerrainHeight){
			if(!avoidOccupied || (baseUnit.WithinFootprint(cell) || GameSpace.instance.occupiedMap[cell] <= 0)){
				if(!fullCellsOnly || mapData.height2 == -1){
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns an empty list for a negative goal or when no path exists. Otherwise it walks
	/// cameFrom back from the goal until it reaches a cell with no entry, which is the start, and
	/// then reverses the list so it runs from start to goal, including both. Example on one row:
	/// cameFrom {1:0, 2:1} with goal 2 gives [2,1,0], reversed to [0,1,2]. If start equals goal,
	/// the list is just [goal].
	/// </summary>
	List<Data> GetCourseTerrain(int start, int goal, int minTerrainHeight, int maxTerrainHeight, bool avoidOccupied, bool fullCellsOnly)
	{
		if(goal < 0){
			return new List<Data>();
		}

		Dictionary<int, int> path = PathFindTerrain(start, goal, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly);
		if(path == null){
			return new List<Data>();
		}
		
		List<Data> nodes = new List<Data>();
		int currentNode = goal;
		
		while (true)
		{
			nodes.Add(new Data(currentNode));
			
			if (path.ContainsKey(currentNode))
				currentNode = path[currentNode];
			else
			{
				nodes.Reverse();
				return nodes;
			}
		}
	}
	
	/// <summary>
	/// A* search over the eight neighbours, with a cost of 1 per step and the Euclidean distance as
	/// the heuristic. Each iteration scans the whole open set for the lowest f, so every pick costs
	/// time linear in that set. It returns cameFrom once the goal is taken from the open set, or
	/// null if the set empties. The goal must itself pass CheckTerrainCell to be reached.
	/// </summary>
	public Dictionary<int, int> PathFindTerrain(int start, int goal, int minTerrainHeight, int maxTerrainHeight, bool avoidOccupied, bool fullCellsOnly)
	{
		Terrain.MapData[] dd = GameSpace.instance.terrain.mapData;
		
		// These sets are instance fields reused across calls, so they must be cleared before each
		// search.
		closedHashSet.Clear ();
		openHashSet.Clear();
		
		openHashSet.Add (start);
		
		Dictionary<int, int> cameFrom = new Dictionary<int, int>();
		
		Dictionary<int, float> gScore = new Dictionary<int, float>();
		Dictionary<int, float> hScore = new Dictionary<int, float>();
		Dictionary<int, float> fScore = new Dictionary<int, float>();
		
		float h = Hfunc(start, goal);
		gScore[start] = 0;
		hScore[start] = h;
		fScore[start] = h;
		
		int currentNode = -1;
		int ngn = -1;
		float ngs;
		
		while(openHashSet.Count > 0)
		{
			float lowestf = float.MaxValue;
			currentNode = -1;
			foreach(int item in openHashSet){
				// On equal f the first cell in the set's iteration order wins.
				if (fScore[item] < lowestf){
					lowestf = fScore[item];
					currentNode = item;	
				}
			}
			
			openHashSet.Remove (currentNode);
			closedHashSet.Add (currentNode);
			
			if(currentNode == goal) {
				return cameFrom;
			}
			
			int cx = currentNode % GameSpace.GAMESPACE_WIDTH;
			int cy = currentNode / GameSpace.GAMESPACE_WIDTH;
			for (int nx = 0; nx < 8; nx++) {
				// Get each neighbour
				if(nx == 0){
					if(cx < GameSpace.GAMESPACE_WIDTH - 1){
						ngn = (cx + 1) + cy * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 1){
					if(cy > 0){
						ngn = cx + (cy - 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 2){
					if(cx > 0){
						ngn = (cx - 1) + cy * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 3){
					if(cy < GameSpace.GAMESPACE_HEIGHT - 1){
						ngn = cx + (cy + 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 4){
					if(cx < GameSpace.GAMESPACE_WIDTH - 1 && cy > 0){
						ngn = (cx + 1) + (cy - 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 5){
					if(cx > 0 && cy > 0){
						ngn = (cx - 1) + (cy - 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 6){
					if(cx > 0 && cy < GameSpace.GAMESPACE_HEIGHT - 1){
						ngn = (cx - 1) + (cy + 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				else if(nx == 7){
					if(cx < GameSpace.GAMESPACE_WIDTH - 1 && cy < GameSpace.GAMESPACE_HEIGHT - 1){
						ngn = (cx + 1) + (cy + 1) * GameSpace.GAMESPACE_WIDTH; 
					}else{
						continue;
					}
				}
				
				if(ngn != start){
					if(!CheckTerrainCell(dd, ngn, minTerrainHeight, maxTerrainHeight, avoidOccupied, fullCellsOnly)){
						continue;
					}
				}
				
				if(closedHashSet.Contains(ngn)){
					continue;
				}
				
				// Diagonal steps cost 1 like straight ones, so g counts cells stepped: (0,0) to
				// (3,3) costs 3.
				ngs = gScore[currentNode] + 1;
				
				// A new cell gets its parent and scores; a known open cell is re-parented only
				// when this route is strictly cheaper.
				if(!openHashSet.Contains(ngn)) {
					openHashSet.Add (ngn);
					cameFrom[ngn] = currentNode;
					hScore[ngn] = Hfunc(ngn, goal);
					gScore[ngn] = ngs;
					fScore[ngn] = ngs + hScore[ngn];
				}
				else if(ngs < gScore[ngn]) {
					cameFrom[ngn] = currentNode;
					gScore[ngn] = ngs;
					fScore[ngn] = ngs + hScore[ngn];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Straight-line distance in cells between two indices; (0,0) to (3,4) gives 5.
	/// </summary>
	private static float Hfunc(int start, int goal)
	{
		float dx = start%GameSpace.GAMESPACE_WIDTH - goal%GameSpace.GAMESPACE_WIDTH;
		float dy = start/GameSpace.GAMESPACE_WIDTH - goal/GameSpace.GAMESPACE_WIDTH;
		
		float h = Mathf.Sqrt(dx * dx + dy * dy);
		
		return h;
	}

    /// <summary>
    /// Sets version to 2 before writing, so the ver node and every Serialize call use that format.
    /// Optional nodes are written only when they carry data: oa when non-empty, infomr when not -1,
    /// and the mdis group only while a dialog is showing.
    /// </summary>
    public XmlNode WriteXML(XmlNode doc)
	{
       var node = XMLHelper.WriteNode(doc, "CrplCore");
		
		version = 2;
		
		XMLHelper.WriteNode(node, "ver", version);
		XMLHelper.WriteNode(node, "s", scriptName);
		XMLHelper.WriteNode(node, "cci", currentCommandIndex);
		XMLHelper.WriteNode(node, "d", delay);
		XMLHelper.WriteNode(node, "cd", currentDelayCount);
		XMLHelper.WriteNode(node, "uc", updateCount);
		XMLHelper.WriteNode(node, "t", timers);
		if(onceArray != null && onceArray.Length > 0){
			XMLHelper.WriteNode(node, "oa", onceArray);
		}

		if(infoMessageResult != -1){
			XMLHelper.WriteNode(node, "infomr", infoMessageResult);
		}

		if(messageDialogIsShowing){
			XMLHelper.WriteNode(node, "mdis", messageDialogIsShowing);
			if(messageDialogMessage != null && messageDialogMessage != string.Empty){
				XMLHelper.WriteNode(node, "mdis_m", messageDialogMessage);
			}
			if(messageDialogOkTitle != null && messageDialogOkTitle != string.Empty){
				XMLHelper.WriteNode(node, "mdis_ok", messageDialogOkTitle);
			}
			if(messageDialogCancelTitle != null && messageDialogCancelTitle != string.Empty){
				XMLHelper.WriteNode(node, "mdis_ca", messageDialogCancelTitle);
			}
			
		}

		// Writes one np child per excluded name; the same names are skipped in the heap and input
		// variable output below.
		XmlElement nodes = node.OwnerDocument.CreateElement("notp");
		foreach (string s in notPersist)
		{
			var snode = XMLHelper.WriteNode(nodes, "np", s);
		}
		node.AppendChild(nodes);

		// The array is sized to the full heap, so when keys are skipped the trailing slots stay
		// null. Each entry is key;serialized value.
		string[] heapKeyValueArray = new string[heap.Count];
		int heapIndex = 0;
		foreach(KeyValuePair<string, Data> keyValuePair in heap){
			if(!notPersist.Contains(keyValuePair.Key)){
				heapKeyValueArray[heapIndex] = keyValuePair.Key + ";" + keyValuePair.Value.Serialize(version);
				heapIndex++;
			}
		}
		XMLHelper.WriteNode(node, "hd", heapKeyValueArray);

		string[] setInputVarKeyValueArray = new string[setInputVars.Count];
		heapIndex = 0;
		foreach(KeyValuePair<string, Data> keyValuePair in setInputVars){
			if(!notPersist.Contains(keyValuePair.Key)){
				setInputVarKeyValueArray[heapIndex] = keyValuePair.Key + ";" + keyValuePair.Value.Serialize(version);
				heapIndex++;
			}
		}
		XMLHelper.WriteNode(node, "siv", setInputVarKeyValueArray);

		// Stack.ToArray lists the top item first; ReadXML pushes the items from last to first to
		// rebuild the same order.
		Data[] da = stack.ToArray();
		string[] dataArray = new string[da.Length];
		for(int i = 0; i < da.Length; i++){
			dataArray[i] = da[i].Serialize(version);
		}
		XMLHelper.WriteNode(node, "sd", dataArray);

		Data[] lda = loopStack.ToArray();
		string[] dataLoopArray = new string[lda.Length];
		for(int i = 0; i < lda.Length; i++){
			dataLoopArray[i] = lda[i].Serialize(version);
		}
		XMLHelper.WriteNode(node, "lsd", dataLoopArray);

		Data[] whilestack = whileStack.ToArray();
		string[] whileStackArray = new string[whilestack.Length];
		for(int i = 0; i < whilestack.Length; i++){
			whileStackArray[i] = whilestack[i].Serialize(version);
		}
		XMLHelper.WriteNode(node, "wsd", whileStackArray);
		
		int[] callInt = callStack.ToArray();
		XMLHelper.WriteNode(node, "cas", callInt);

		// Moves are written front to back, and ReadXML appends them in the same order.
		string[] movements = new string[movementQueue.Count];
		int mindex = 0;
		foreach(Movement m in movementQueue){
			movements[mindex] = m.Serialize();
			mindex++;
		}
		XMLHelper.WriteNode(node, "md", movements);
		
		return node;
	}
	
	/// <summary>
	/// A missing ver reads as format 0 and is passed to every Deserialize. Set input variables are
	/// restored before Compile, and the runtime counters and stacks after it.
	/// </summary>
	public void ReadXML(XmlNode node)
	{
		if(XMLHelper.NodeExists(node, "ver")){
			version = XMLHelper.ReadIntNode(node, "ver");
		}
		else{
			version = 0;
		}

		scriptName = XMLHelper.ReadStringNode(node, "s");

		if(XMLHelper.NodeExists(node, "siv")){
			string[] keyValueStringArray = XMLHelper.ReadStringArrayNode(node, "siv");
			foreach(string keyValue in keyValueStringArray){
				// Entries that do not split into exactly two parts on ';' are skipped, so a key or
				// value containing ';' is dropped on load.
				string[] keyValuePair = keyValue.Split(';');
				if(keyValuePair.Length == 2){
					Data data = new Data();
					data.Deserialize(keyValuePair[1], version);

					setInputVars[keyValuePair[0]] = data;
				}
			}
		}
		Compile();

		currentCommandIndex = XMLHelper.ReadIntNode(node, "cci");
		delay = XMLHelper.ReadIntNode(node, "d");
		currentDelayCount = XMLHelper.ReadIntNode(node, "cd");
		updateCount = XMLHelper.ReadIntNode(node, "uc");
		timers = XMLHelper.ReadIntArrayNode(node, "t");
		if(XMLHelper.NodeExists(node, "oa")){
			onceArray = XMLHelper.ReadIntArrayNode(node, "oa");
		}

		if(XMLHelper.NodeExists(node, "infomr")){
			infoMessageResult = XMLHelper.ReadIntNode(node, "infomr");
		}
		else{
			infoMessageResult = -1;
		}

		if(XMLHelper.NodeExists(node, "mdis")){
			messageDialogIsShowing = XMLHelper.ReadBoolNode(node, "mdis");
			if(XMLHelper.NodeExists(node, "mdis_m")){
				messageDialogMessage = XMLHelper.ReadStringNode(node, "mdis_m");
			}
			else{
				messageDialogMessage = null;
			}
			if(XMLHelper.NodeExists(node, "mdis_ok")){
				messageDialogOkTitle = XMLHelper.ReadStringNode(node, "mdis_ok");
			}
			else{
				messageDialogOkTitle = null;
			}
			if(XMLHelper.NodeExists(node, "mdis_ca")){
				messageDialogCancelTitle = XMLHelper.ReadStringNode(node, "mdis_ca");
			}
			else{
				messageDialogCancelTitle = null;
			}
		}
		else{
			messageDialogIsShowing = false;
		}

		// notPersist is replaced only when the node exists; otherwise the current set is kept.
		if(XMLHelper.NodeExists(node, "notp")) 
		{
			notPersist = new HashSet<string>();
			var nodes = node.SelectSingleNode("notp");
			foreach (XmlNode n in nodes.ChildNodes)
			{
				string s = n.InnerText;
				notPersist.Add(s);
			}
		}

		// The heap is not cleared first, so saved keys overwrite existing ones and keys absent
		// from the save stay.
		string[] keyValueArray = XMLHelper.ReadStringArrayNode(node, "hd");
		foreach(string keyValue in keyValueArray){
			string[] keyValuePair = keyValue.Split(';');
			if(keyValuePair.Length == 2){
				Data data = new Data();
				data.Deserialize(keyValuePair[1], version);

				heap[keyValuePair[0]] = data;
			}
		}

		stack.Clear();
		string[] dataArray = XMLHelper.ReadStringArrayNode(node, "sd");
		// Pushing from the last element to the first puts element 0 back on top, matching the
		// ToArray order.
		for(int i = dataArray.Length - 1; i >= 0; i--){
			Data d = new Data();
			d.Deserialize(dataArray[i], version);
			stack.Push (d);
		}	

		loopStack.Clear();
		string[] loopStackArray = XMLHelper.ReadStringArrayNode(node, "lsd");
		for(int i = loopStackArray.Length - 1; i >= 0; i--){
			Data d = new Data();
			d.Deserialize(loopStackArray[i], version);
			loopStack.Push (d);
		}

		whileStack.Clear();
		string[] whileStackArray = XMLHelper.ReadStringArrayNode(node, "wsd");
		for(int i = whileStackArray.Length - 1; i >= 0; i--){
			Data d = new Data();
			d.Deserialize(whileStackArray[i], version);
			whileStack.Push (d);
		}
		
		callStack.Clear();
		// An older save without cas leaves the call stack empty.
		if(XMLHelper.NodeExists(node, "cas")){
			int[] callInt = XMLHelper.ReadIntArrayNode(node, "cas");
			for(int i = callInt.Length - 1; i >= 0; i--) {
				callStack.Push(callInt[i]);
			}
		}

		movementQueue.Clear();
		string[] movements= XMLHelper.ReadStringArrayNode(node, "md");
		for(int i = 0; i < movements.Length; i++){
			Movement m;
			m = new Movement();
			m.Deserialize(movements[i]);
			movementQueue.AddLast(m);
		}
	}
}
