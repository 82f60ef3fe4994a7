/*
 * Drives the placement preview for a unit being built. Each frame while visible, the primary
 * preview snaps to the game-space cell under the mouse and tints itself green or red from
 * IsLegalPosition. It also shows an X and a label once the remaining count is used up, and toggles
 * its range indicator and temporary paths. When multiModeStartPoint is set, RefreshSecondaries
 * destroys and recreates a chain of secondary previews from that point toward the cursor, and
 * links them with temporary power lines for Collector and Relay. Secondaries stay where they were
 * created. Their legality is checked against the primary's secondaryUTBMs.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitToBuildManager : MonoBehaviour
{
	/// <summary>
	/// Backing field for visible; it goes through the property so that children, the label and the
	/// temporary paths follow it.
	/// </summary>
	private bool _visible = false;
	
	/// <summary>
	/// Only the primary preview creates one (see the unitToBuild setter), so it stays null on
	/// secondaries.
	/// </summary>
	RangeIndicator rangeIndicator;
	/// <summary>
	/// Looked up in Start; the null checks elsewhere cover calls that come before Start or objects
	/// without the component.
	/// </summary>
	TempPaths tempPaths;
	
	/// <summary>
	/// Footprint in game-space cells, filled by CreateUnitImage through out parameters and zeroed
	/// when the image is replaced; used by every overlap and legality test.
	/// </summary>
	[System.NonSerialized]
	public int unitGameSpaceWidth = 0;
	[System.NonSerialized]
	public int unitGameSpaceHeight = 0;

	/// <summary>
	/// Set by CreateSecondary on chain copies, which then skip mouse tracking in UpdatePosition and
	/// never get a range indicator.
	/// </summary>
	[System.NonSerialized]
	public bool secondary = false;
	[System.NonSerialized]
	public int secondaryCount = 0;
	/// <summary>
	/// Owned by the primary: RefreshSecondaries destroys and rebuilds every entry, and
	/// IsLegalPosition rejects spots whose box overlaps any of them.
	/// </summary>
	[System.NonSerialized]
	public List<UnitToBuildManager> secondaryUTBMs = new List<UnitToBuildManager>();
	/// <summary>
	/// Temporary power line from this secondary to the next one or to the primary; created and
	/// destroyed only by the owning primary's RefreshSecondaries.
	/// </summary>
	[System.NonSerialized]
	public Path specialPath = null;
	
	[System.NonSerialized]
	public UILabel infoLabel;

	public bool visible
	{
		get
		{
			return _visible;
		}

		set
		{
			// Recursive activation also re-enables the X child, so it is forced off right after;
			// UpdatePosition turns it back on when the remaining count is 0 or less.
			_visible = value;
			transform.gameObject.SetActiveRecursively(_visible);
			transform.Find("X").gameObject.SetActiveRecursively(false);

			if (infoLabel != null)
			{
				infoLabel.gameObject.SetActiveRecursively(_visible);
			}

			// Hiding drops the preview paths; showing snaps to the cursor at once instead of
			// waiting for the next Update.
			if (!_visible)
			{
				if (tempPaths != null)
				{
					tempPaths.DestroyAllPaths();
				}
			}
			else
			{
				UpdatePosition();
			}
		}
	}

	GameObject unitToBuildGameObject;
	private string _unitToBuild = null;

	public string unitToBuild
	{
		get
		{
			return _unitToBuild;
		}

		set
		{
			_unitToBuild = value;

			// The old image is destroyed and the footprint zeroed before CreateUnitImage fills
			// both again, so a null unit leaves a 0x0 footprint.
			if (unitToBuildGameObject != null)
			{
				Destroy(unitToBuildGameObject);
				unitGameSpaceWidth = 0;
				unitGameSpaceHeight = 0;
			}

			if (_unitToBuild != null)
			{
                
				unitToBuildGameObject = GameSpace.instance.commandCenter.CreateUnitImage(_unitToBuild, out unitGameSpaceWidth, out unitGameSpaceHeight);
                
				if (unitToBuildGameObject != null)
				{
					unitToBuildGameObject.transform.parent = transform;
					unitToBuildGameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
				}

				// The previous indicator is finished and destroyed first, so switching units never
				// leaves two indicators alive.
				if (rangeIndicator != null)
				{
					rangeIndicator.Finish();
					Destroy(rangeIndicator.gameObject);
				}

				// CreateSecondary sets secondary before unitToBuild, which is what keeps chain
				// copies from getting an indicator here.
				if (!secondary)
				{
					rangeIndicator = RangeIndicator.GetRangeIndicator(transform, _unitToBuild);
				}

				if (rangeIndicator != null)
				{
					RangeIndicator.SetRangeIndicatorRange(rangeIndicator, _unitToBuild);
				}

				// The root is scaled up and the image down by the inverse, so the image keeps a
				// net scale of 1 while the root's sprite and other children grow; for CommandNode,
				// 2.71 × (1/2.71) = 1.
				if (_unitToBuild == "CommandNode")
				{
					transform.localScale = new Vector3(2.71f, 2.71f, 1.0f);
					unitToBuildGameObject.transform.localScale = new Vector3(1.0f / 2.71f, 1.0f / 2.71f, 1.0f);
				}
				else if (_unitToBuild == "ACRefinery")
				{
					transform.localScale = new Vector3(2.34f, 2.34f, 1.0f);
					unitToBuildGameObject.transform.localScale = new Vector3(1.0f / 2.34f, 1.0f / 2.34f, 1.0f);
				}
				else if (_unitToBuild == "Bertha")
				{
					transform.localScale = new Vector3(1.67f, 1.67f, 1.0f);
					unitToBuildGameObject.transform.localScale = new Vector3(1.0f / 1.67f, 1.0f / 1.67f, 1.0f);
				}
				else
				{
					transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					unitToBuildGameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				}
				
				// -1 means no target count, so the label shows only the limit text or is cleared.
				SetInfoLabel(-1);
			}
			else
			{
				if (rangeIndicator != null)
				{
					rangeIndicator.Finish();
					Destroy(rangeIndicator.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Last cell the primary snapped to; the chain is rebuilt only when this changes, and -1 makes
	/// the first valid cell trigger a rebuild.
	/// </summary>
	private int lastGameSpaceX = -1;
	private int lastGameSpaceY = -1;

	/// <summary>
	/// Last cell for which the power-zone state of the indicator was checked; -1 forces the first
	/// check.
	/// </summary>
	private int lastRangeIndicatorGameSpaceX = -1;
	private int lastRangeIndicatorGameSpaceY = -1;

	/// <summary>
	/// (-1, -1) means chain placement is off; RefreshSecondaries tests only x against -1.
	/// </summary>
	private Vector2 _multiModeStartPoint = new Vector2(-1, -1);

	public Vector2 multiModeStartPoint
	{
		get
		{
			return _multiModeStartPoint;
		}

		set
		{
			// The chain is rebuilt toward the start point itself, where the distance is 0, so this
			// clears old secondaries without creating any.
			_multiModeStartPoint = value;
			RefreshSecondaries((int)_multiModeStartPoint.x, (int)_multiModeStartPoint.y);
		}
	}

	/// <summary>
	/// Tears down only the range indicator; secondaries and paths are removed by RefreshSecondaries
	/// and the visible setter.
	/// </summary>
	public void Finish()
	{
		if (rangeIndicator != null)
		{
			rangeIndicator.Finish();
			Destroy(rangeIndicator.gameObject);
		}
	}

	void Awake()
	{
		// Created in Awake so the label exists before any setter calls SetInfoLabel; it sits 20
		// units above the preview.
		infoLabel = LabelManager.GetLabel(transform, string.Empty, new Vector3(0.0f, 20.0f, 0.0f), false, UIWidget.Pivot.Center);
	}

	// Use this for initialization
	void Start () {
		tempPaths = GetComponent<TempPaths>();
	}
	
	// Update is called once per frame
	void Update () {
		if (visible)
		{
			UpdatePosition();
		}
	}

	/// <summary>
	/// Primary previews follow the mouse; secondaries skip that and keep their creation position.
	/// Both then run the legality, path, indicator and label updates for their current cell.
	/// nullifierTargets stays -1 unless a Nullifier sits on a legal spot.
	/// </summary>
	public void UpdatePosition()
	{
		int nullifierTargets = -1;

		if (!secondary)
		{
			Vector3 temp = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			int gameSpaceX = GameSpace.instance.GetGameSpaceX(temp.x);
			int gameSpaceY = GameSpace.instance.GetGameSpaceY(temp.y);

			// Outside the grid, the preview is parked far off-screen at x = -10000 instead of
			// being hidden.
			if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT)
			{
				transform.localPosition = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -10.0f);

				if (lastGameSpaceX != gameSpaceX || lastGameSpaceY != gameSpaceY)
				{
					RefreshSecondaries(gameSpaceX, gameSpaceY);
				}

				SetLegalityColors();

				transform.Find("X").gameObject.SetActiveRecursively(UnitSettings.GetRemainingCount(unitToBuild) <= 0);

				lastGameSpaceX = gameSpaceX;
				lastGameSpaceY = gameSpaceY;
			}
			else
			{
				transform.localPosition = new Vector3(-10000, 0.0f, -10.0f);
			}
		}

		// Reads the cell back from the snapped (or parked) position, so secondaries and primaries
		// share the code below.
		int gsx = GameSpace.instance.GetGameSpaceX(transform.localPosition.x);
		int gsy = GameSpace.instance.GetGameSpaceY(transform.localPosition.y);
		List<UnitManager> nullifierTargetsList = null;
		
		if (tempPaths != null)
		{
			bool legalResult = IsLegalPosition(gsx, gsy, out nullifierTargetsList);

			// A Nullifier keeps its range shown even on illegal spots, so its reach stays visible
			// while looking for targets.
			if (legalResult || unitToBuild == "Nullifier") 
            {
				
                if (rangeIndicator != null && !rangeIndicator.renderer.enabled)
				{
					rangeIndicator.renderer.enabled = true;
				}
			}
			else if (rangeIndicator != null && rangeIndicator.renderer.enabled) 
            {
				rangeIndicator.renderer.enabled = false;
			}

			if (legalResult)
			{
				tempPaths.RefreshPathIndicators(unitToBuild);

				if (unitToBuild == "Nullifier")
				{
					nullifierTargets = 0;

					if (nullifierTargetsList != null)
					{
						// Counts distinct gameSpaceCombined values; for example, three targets
						// where two share a value give a count of 2.
						HashSet<int> s = new HashSet<int>();

						foreach (UnitManager um in nullifierTargetsList)
						{
							if (!s.Contains(um.gameSpaceCombined))
							{
								s.Add(um.gameSpaceCombined);
								++nullifierTargets;
							}
						}
					}
				}
			}
			else
			{
				tempPaths.DestroyAllPaths();
			}
		}

		if (rangeIndicator != null)
		{
			rangeIndicator.nullifierMode = (unitToBuild == "Nullifier");
			
			// The range is recomputed only when the cell changes and the power-zone state flips,
			// not every frame.
			if (lastRangeIndicatorGameSpaceX != gsx || lastRangeIndicatorGameSpaceY != gsy)
			{
				if (!rangeIndicator.overPowerZone && UnitManager.OverPowerZone(gsx, gsy))
				{
					rangeIndicator.overPowerZone = true;
					RangeIndicator.SetRangeIndicatorRange(rangeIndicator, _unitToBuild);
				}
				else if (rangeIndicator.overPowerZone && !UnitManager.OverPowerZone(gsx, gsy))
				{
					rangeIndicator.overPowerZone = false;
					RangeIndicator.SetRangeIndicatorRange(rangeIndicator, _unitToBuild);
				}
			}
			
			lastRangeIndicatorGameSpaceX = gsx;
			lastRangeIndicatorGameSpaceY = gsy;
		}

		SetInfoLabel(nullifierTargets);
	}

	/// <summary>
	/// The limit text has priority over the target count; a negative count clears the text. The
	/// emptiness check avoids rewriting an already empty label every frame.
	/// </summary>
	void SetInfoLabel(int ntcount)
	{
		if (infoLabel == null)
		{
			return;
		}

		if (UnitSettings.GetRemainingCount(unitToBuild) <= 0)
		{
			infoLabel.text = "LIMIT REACHED";
		}
		else if (ntcount >= 0)
		{
			infoLabel.text = "Targets: " + ntcount;
		}
		else
		{
			if(infoLabel.text != string.Empty)
				infoLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Colors by the cell at the current snapped position, so it must run after the position has
	/// been set.
	/// </summary>
	public void SetLegalityColors()
	{
		int gsx = GameSpace.instance.GetGameSpaceX(transform.localPosition.x);
		int gsy = GameSpace.instance.GetGameSpaceY(transform.localPosition.y);
		List<UnitManager> temp;
		bool legalResult = IsLegalPosition(gsx, gsy, out temp);

		SpriteRoot sr = GetComponent<SpriteRoot>();

		if (legalResult)
		{
			sr.SetColor(Color.green);
		}
		else
		{
			sr.SetColor(Color.red);
		}
	}

	/// <summary>
	/// Destroys every secondary with its power line, paths and indicator, then rebuilds the chain
	/// from multiModeStartPoint toward (gsx, gsy). Spacing is CONNECT_RANGE - 1 for Collector, 18
	/// for Relay and 3 otherwise.
	/// </summary>
	public void RefreshSecondaries(int gsx, int gsy)
	{
		foreach (UnitToBuildManager utbm in secondaryUTBMs)
		{
			if (utbm.tempPaths != null)
            {
				if (utbm.specialPath != null)
				{
					utbm.specialPath.DestroyPath();
					utbm.specialPath = null;
				}

				utbm.tempPaths.DestroyAllPaths();
            }	

			utbm.Finish();
			GameObject.Destroy(utbm.gameObject);
		}

		secondaryUTBMs.Clear();

		float distance;
		float maxDistance;

		if (unitToBuild == "Collector") 
		{
            maxDistance = UnitManager.CONNECT_RANGE - 1;
		}
		else if (unitToBuild == "Relay")
        {
            maxDistance = 18;
        }
		else
        {
			maxDistance = 3;
        }

		if (multiModeStartPoint.x != -1)
		{
			distance = GetDistance((int)multiModeStartPoint.x, (int)multiModeStartPoint.y, gsx, gsy);

			// Example for a Relay from (0,0) to a cursor at (40,0): a secondary goes at (0,0),
			// then (18,0), then (36,0). The remaining distance of 4 is under 18, so the loop
			// stops. The loop is capped at 100 steps.
			if (distance >= 1)
			{
				Vector2 lastCreatedPosition = CreateSecondary((int)multiModeStartPoint.x, (int)multiModeStartPoint.y, false);

				if (lastCreatedPosition.x != -1)
				{
					distance = GetDistance((int)lastCreatedPosition.x, (int)lastCreatedPosition.y, gsx, gsy);
                    
					for (int i = 0; distance >= maxDistance && i < 100; ++i)
					{
						Vector2 nextPosition = GetSecondarySpot((int)lastCreatedPosition.x, (int)lastCreatedPosition.y, gsx, gsy, maxDistance, lastCreatedPosition);

						if (nextPosition.x == -1)
						{
							break;
						}

						lastCreatedPosition = CreateSecondary((int)nextPosition.x, (int)nextPosition.y, false);

						if (lastCreatedPosition.x == -1)
						{
							break;
						}

						distance = GetDistance((int)lastCreatedPosition.x, (int)lastCreatedPosition.y, gsx, gsy);
					}
				}
			}
		}

		if (secondaryUTBMs.Count > 0)
		{
			if (unitToBuild == "Collector" || unitToBuild == "Relay")
            {
                for (int i = 0; i < secondaryUTBMs.Count; ++i)
				{
					UnitToBuildManager temp = secondaryUTBMs[i];
					GameObject pgo = (GameObject)Object.Instantiate(Resources.Load("PowerLine"), new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
					pgo.name = "TmpPowerLine";
					temp.specialPath = pgo.GetComponent<Path>();
					temp.specialPath.mode = Path.MODE.FULL;
					temp.specialPath.startUnit = null;
					temp.specialPath.endUnit = null;
					temp.specialPath.startX = temp.transform.localPosition.x;
					temp.specialPath.startY = temp.transform.localPosition.y;
                    
					// The last secondary connects to the primary only within maxDistance + 1
					// cells, with a small epsilon for float rounding; in the Relay example, (36,0)
					// to (40,0) is 4, so it connects.
					if (i >= (secondaryUTBMs.Count - 1))
                    {
                        float dist = GetDistance(GameSpace.instance.GetGameSpaceX(temp.transform.localPosition.x), GameSpace.instance.GetGameSpaceY(temp.transform.localPosition.y),
								GameSpace.instance.GetGameSpaceX(transform.localPosition.x), GameSpace.instance.GetGameSpaceY(transform.localPosition.y));

						if (dist + 0.0001 <= (maxDistance + 1))
						{
							temp.specialPath.endX = transform.localPosition.x;
							temp.specialPath.endY = transform.localPosition.y;
						}
						else
						{
							GameObject.Destroy(pgo);
							temp.specialPath = null;
						}

						continue;
                    }

                    {
						temp.specialPath.endX = secondaryUTBMs[i + 1].transform.localPosition.x;
						temp.specialPath.endY = secondaryUTBMs[i + 1].transform.localPosition.y;
					}
				}
				
			}
		}
	}

	/// <summary>
	/// Walks the straight line toward the target, starting range cells out and stepping one cell at
	/// a time with each point rounded to the nearest cell. It returns the first point whose box
	/// does not overlap the box at lastPos, or (-1, -1) if none is found before the target. A
	/// distance of 0 returns the start itself.
	/// </summary>
	private Vector2 GetSecondarySpot(int startX, int startY, int targetX, int targetY, float range, Vector2 lastPos)
	{
		float distance = GetDistance(startX, startY, targetX, targetY);

		if (distance == 0)
		{
			return new Vector2(startX, startY);
		}

		int newX = startX;
		int newY = startY;

		for (float i = range; i < distance; ++i)
		{
			newX = (int)(startX + (targetX - startX) / distance * i + 0.5f);
			newY = (int)(startY + (targetY - startY) / distance * i + 0.5f);

			if (!GameSpace.instance.BoxesOverlap(unitGameSpaceWidth, unitGameSpaceHeight, (int)lastPos.x, (int)lastPos.y, unitGameSpaceWidth, unitGameSpaceHeight, newX, newY))
			{
				return new Vector2(newX, newY);
			}
		}

		return new Vector2(-1.0f, -1.0f);
	}
    
	private Vector2 CreateSecondary(int gsx, int gsy, bool park)
	{
		int remainingCount = UnitSettings.GetRemainingCount(unitToBuild);

		// One unit is reserved for the primary. With a remaining count of 3, creation succeeds at
		// 0 and 1 existing secondaries and is refused at 2. int.MaxValue counts as unlimited.
		if (remainingCount < int.MaxValue && (secondaryUTBMs.Count + 1 >= remainingCount))
		{
            return new Vector2(-1, -1);
		}

        GameObject secondary =
			(GameObject)Object.Instantiate(Resources.Load("UnitToBuild"), new Vector3(GameSpace.instance.GetWorldX(gsx), GameSpace.instance.GetWorldY(gsy), -5), Quaternion.identity);

		UnitToBuildManager utbm = secondary.GetComponent<UnitToBuildManager>();
		// Must be set before unitToBuild so the setter skips creating a range indicator for this
		// copy.
		utbm.secondary = true;
		utbm.secondaryCount = secondaryUTBMs.Count;
		utbm.unitToBuild = unitToBuild;
		utbm.visible = true;
		utbm.SetLegalityColors();
		secondaryUTBMs.Add(utbm);

		return new Vector2(gsx, gsy);
	}
    
	/// <summary>
	/// Plain Euclidean distance in cells.
	/// </summary>
	private float GetDistance(int gsx1, int gsy1, int gsx2, int gsy2)
	{
		float dx = gsx1 - gsx2;
		float dy = gsy1 - gsy2;

		return Mathf.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>
	/// Any overlap with a secondary fails first, then unit-specific rules apply. Most cases end
	/// with the grid check; Siphon returns without it.
	/// </summary>
	public bool IsLegalPosition(int gsx, int gsy, out List<UnitManager> nullifierTargets)
	{
		nullifierTargets = null;
		
		foreach (UnitToBuildManager utbm in secondaryUTBMs)
		{
			if (GameSpace.instance.BoxesOverlap(unitGameSpaceWidth, unitGameSpaceHeight, gsx, gsy, utbm.unitGameSpaceWidth, utbm.unitGameSpaceHeight, GameSpace.instance.GetGameSpaceX(utbm.transform.localPosition.x), GameSpace.instance.GetGameSpaceY(utbm.transform.localPosition.y)))
			{
				return false;
			}
		}

		if (unitToBuild == "Nullifier")
		{
			// Reach is 10 cells, doubled to 20 over a power zone. Without freeBuildNullifier, a
			// spot with no targets is illegal.
			int effectiveRange = 10;
			
			if (UnitManager.OverPowerZone(gsx, gsy))
			{
				effectiveRange = (int)(effectiveRange * 2.0f);
			}

			var l = NullifierManager.GetNullifierTargets(gsx, gsy, effectiveRange);

			if (!UnitSettings.freeBuildNullifier)
			{
				if (l == null || l.Count == 0)
				{
					return false;
				}
			}

			nullifierTargets = l;
		}
		else if(unitToBuild == "OreMine")
		{
			// Legal only exactly on a deposit's cell and only if the grid check also passes.
			bool hasOreField = false;
			foreach (OreDepositManager dp in GameSpace.instance.oreDeposits)
			{
				if (gsx == dp.gameSpaceX && gsy == dp.gameSpaceY)
				{
					hasOreField = true;
					break;
				}
			}

			if (hasOreField)
			{
				return GameSpace.instance.IsLegalPosition(null, unitGameSpaceWidth, unitGameSpaceHeight, gsx, gsy);
			}
			
			return false;
		}
		else if (unitToBuild == "Siphon")
		{
			// Needs a resource pack on this exact cell and no siphon already there.
			bool hasResourcePack = false;
			
			foreach (ResourcePackManager rpm in GameSpace.instance.resourcePacks)
			{
				if (rpm.gameSpaceX == gsx && rpm.gameSpaceY == gsy)
				{
					hasResourcePack = true;
					break;
				}
			}

			if (hasResourcePack)
			{
				foreach (SiphonManager sm in GameSpace.instance.siphons)
				{
					if (sm.gameSpaceX == gsx && sm.gameSpaceY == gsy)
					{
						return false;
					}
				}

				return true;
			}
			
			return false;
		}
		else if (unitToBuild == "SupplyDroneLandingPad" || unitToBuild == "StrafeDroneLandingPad" || unitToBuild == "BomberDroneLandingPad")
		{
			if (GameSpace.instance.IsSpaceInAE(unitGameSpaceWidth, unitGameSpaceHeight, gsx, gsy))
			{
				return false;
			}
		}

		return GameSpace.instance.IsLegalPosition(null, unitGameSpaceWidth, unitGameSpaceHeight, gsx, gsy);
	}
}
