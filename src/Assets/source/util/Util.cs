using System;
using UnityEngine;

public class Util
{
	// Signed shortest turn in degrees from angle "from" to angle "to", in (-180, 180].
	public static float AngleSpan(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f)
		{
			d -= 360f;
		}
		else if (d <= -180f)
		{
			d += 360f;
		}
		return d;
	}

	// Height of a cell for sight: void counts as the lowest ground.
	private static int Height(int x, int y)
	{
		int h = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
		return h == Terrain.VOID_VALUE ? -1 : h;
	}

	// Whether a line from (x0, y0) to (x1, y1) is clear, walking the cells of the line after the start.
	// ignoreElevation: terrain height never blocks (only walls do). strictElevation: every cell of the line must
	// be at the start's height (collector fields). onlySuperWalls: only full walls block (shells and beams fly over
	// partial ones). voidBlocks: void cells block. targetNotHigher: the end cell may not be higher than the start.
	public static bool hasLOS(int x0, int y0, int x1, int y1, bool ignoreElevation, bool strictElevation, bool onlySuperWalls = false, bool voidBlocks = false, bool targetNotHigher = false)
	{
		int w = GameSpace.GAMESPACE_WIDTH;
		int h = GameSpace.GAMESPACE_HEIGHT;
		if (x0 < 0 || y0 < 0 || x0 >= w || y0 >= h || x1 < 0 || y1 < 0 || x1 >= w || y1 >= h)
		{
			return false;
		}
		int[] walls = GameSpace.instance.terrain.walls;
		int baseHeight = Height(x0, y0);
		int dx = Math.Abs(x1 - x0);
		int dy = Math.Abs(y1 - y0);
		int sx = x0 < x1 ? 1 : -1;
		int sy = y0 < y1 ? 1 : -1;
		int err = dx - dy;
		int x = x0;
		int y = y0;
		while (x != x1 || y != y1)
		{
			int e2 = 2 * err;
			if (e2 > -dy)
			{
				err -= dy;
				x += sx;
			}
			if (e2 < dx)
			{
				err += dx;
				y += sy;
			}
			int c = x + y * w;
			int wall = walls != null ? walls[c] : 0;
			if (wall > 0 && (!onlySuperWalls || wall >= 1000000))
			{
				return false;
			}
			int ch = Height(x, y);
			if (voidBlocks && ch < 0)
			{
				return false;
			}
			if (ignoreElevation)
			{
				continue;
			}
			bool last = x == x1 && y == y1;
			if (strictElevation)
			{
				if (ch != baseHeight)
				{
					return false;
				}
			}
			else if (!last && ch > baseHeight)
			{
				return false;
			}
			else if (last && targetNotHigher && ch > baseHeight)
			{
				return false;
			}
		}
		return true;
	}

	// Whether a cell reached while tracing a line (step u, v) from ground of height baseHeight is not above it.
	public static bool heightOK(int x, int y, int u, int v, double baseHeight, bool ignoreElevation, bool strictElevation)
	{
		if (ignoreElevation)
		{
			return true;
		}
		int h = Height(x, y);
		if (strictElevation)
		{
			return h == baseHeight;
		}
		return h <= baseHeight;
	}
}
