/*
 * Stores a set of units for each cell of a grid, in a flat array indexed by x + y * width. For
 * example, with width 10, cell (3,2) is index 23. AddUnit and RemoveUnit return false for
 * coordinates outside the range they check. Otherwise they return the HashSet result, which is
 * false for a duplicate add or for removing a unit that is not there. GetUnits returns the cell's
 * own set, not a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitMap {
	private HashSet<UnitManager>[] data;
	private int width, height;
	
	public UnitMap(int w, int h) {
		width = w;
		height = h;
		data = new HashSet<UnitManager>[w*h];
		for(int i = 0; i < w*h; i++) {
			data[i] = new HashSet<UnitManager>();
		}
	}
	
	public bool AddUnit(int x, int y, UnitManager m) {
		if(x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT) {
			return false;
		}
		return data[x + y * width].Add(m);
	}
	
	public bool RemoveUnit(int x, int y, UnitManager m) {
		if(x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT) {
			return false;
		}
		return data[x + y * width].Remove(m);
	}
	
	public bool ContainsUnit(int x, int y, UnitManager m) {
		return data[x + y * width].Contains(m);
	}
	
	public int Count(int x, int y) {
		return data[x + y * width].Count;
	}
	
	public HashSet<UnitManager> GetUnits(int x, int y) {
		return data[x + y * width];
	}
	
}
