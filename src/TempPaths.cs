/*
 * Shows temporary green power-line previews from this object's grid-snapped position to each unit
 * that UnitManager.GetPossiblePaths returns for the given unit. RefreshPathIndicators removes
 * previews whose end is no longer a candidate, adds previews for new candidates, and moves the
 * start of every remaining preview to the current position. A null or empty unit clears all
 * previews. The list is created in Start, and until then refreshes do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TempPaths : MonoBehaviour
{
	private List<Path> paths;

	private void Start()
	{
		paths = new List<Path>();
	}

	public void RefreshPathIndicators(string unit)
	{
		// The position is snapped to a game-space cell and converted back to world coordinates, so
		// every preview starts on the grid.
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(base.transform.localPosition.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(base.transform.localPosition.y);
		if (unit != null && unit != string.Empty && paths != null)
		{
			List<UnitManager> possiblePaths = UnitManager.GetPossiblePaths(unit, GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY));
			// Iterates a copy because removing items from paths inside a foreach over the same
			// list would throw.
			Path[] array = new Path[paths.Count];
			paths.CopyTo(array);
			Path[] array2 = array;
			foreach (Path path in array2)
			{
				if (!possiblePaths.Contains(path.GetOtherEnd(null)))
				{
					path.DestroyPath();
					paths.Remove(path);
				}
			}
			foreach (UnitManager item in possiblePaths)
			{
				// GetPathTo keeps a candidate that already has a preview from getting a second
				// one.
				if (GetPathTo(item) == null && item != this)
				{
					GameObject gameObject = (GameObject)Object.Instantiate(Resources.Load("PowerLine"), new Vector3(0f, 0f, 0f), Quaternion.identity);
					gameObject.name = "TmpPowerLine";
					Path component = gameObject.GetComponent<Path>();
					component.zBias = -1f;
					component.startColor = new Color(0.2f, 1f, 0.2f);
					component.endColor = new Color(0.2f, 1f, 0.2f);
					component.mode = Path.MODE.HALF;
					// With no start unit, the line's start comes from the startX and startY
					// coordinates.
					component.startUnit = null;
					component.endUnit = item;
					component.startX = GameSpace.instance.GetWorldX(gameSpaceX);
					component.startY = GameSpace.instance.GetWorldY(gameSpaceY);
					paths.Add(component);
				}
			}
		}
		else
		{
			DestroyAllPaths();
		}
		// Kept previews are also moved, so all lines follow this object as it moves.
		if (paths != null)
		{
			foreach (Path path2 in paths)
			{
				path2.startX = GameSpace.instance.GetWorldX(gameSpaceX);
				path2.startY = GameSpace.instance.GetWorldY(gameSpaceY);
			}
		}
	}

	public void DestroyAllPaths()
	{
		if (paths != null && paths.Count > 0)
		{
			// Works on a copy for the same reason: paths is changed inside the loop.
			Path[] array = new Path[paths.Count];
			paths.CopyTo(array);
			Path[] array2 = array;
			foreach (Path path in array2)
			{
				path.DestroyPath();
				paths.Remove(path);
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first preview ending at um, or null if there is none.
	/// </summary>
	private Path GetPathTo(UnitManager um)
	{
		foreach (Path path in paths)
		{
			if (path.GetOtherEnd(null) == um)
			{
				return path;
			}
		}
		return null;
	}
}
