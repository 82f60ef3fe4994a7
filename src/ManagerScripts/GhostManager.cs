/*
 * Shows and updates a range indicator for a ghost object, building the indicator lazily the first
 * time it is turned on. The unit type comes from the GameObject's name. On each Refresh the
 * current grid cell is compared with the last one seen, and the indicator's over-power flag is
 * flipped when the ghost enters or leaves an over-power zone. The last-cell fields are the only
 * state that persists between refreshes.
 */
using UnityEngine;

public class GhostManager : MonoBehaviour
{
    private string unit;

    private RangeIndicator rangeIndicator;

    private bool _showRangeIndicator;
    /// <summary>
    /// Starting at -1 makes the first Refresh count as a cell change unless the position itself
    /// maps to cell (-1, -1).
    /// </summary>
    private int lastRangeIndicatorGameSpaceX = -1;
    private int lastRangeIndicatorGameSpaceY = -1;

    public bool showRangeIndicator
    {
        get
        {
            return _showRangeIndicator;
        }
        set
        {
            _showRangeIndicator = value;
            // The indicator is created only when first shown; hiding never destroys it, so later
            // toggles just enable or disable its renderer.
            if (_showRangeIndicator && rangeIndicator == null)
            {
                CreateRangeIndicator();
            }
            if (rangeIndicator != null)
            {
                // Writes renderer.enabled only when it differs from the requested visibility.
                if (rangeIndicator.renderer.enabled && !_showRangeIndicator || !rangeIndicator.renderer.enabled && _showRangeIndicator)
                {
                    rangeIndicator.renderer.enabled = _showRangeIndicator;
                }

                if (showRangeIndicator)
                {
                    Refresh();
                }
            }
        }
    }

    // Use this for initialization
    void Awake()
    {

    }

    void Start()
    {

    }

    private void CreateRangeIndicator()
    {
        // The unit name is everything before the first "Ghost" in the object name, e.g. "FooGhost"
        // gives "Foo"; a name without "Ghost" is used whole.
        string[] splits = gameObject.name.Split(new string[] { "Ghost" }, System.StringSplitOptions.None);
        unit = splits[0];

        rangeIndicator = RangeIndicator.GetRangeIndicator(transform, unit);
        // GetRangeIndicator may return null, in which case no range is set and Refresh stays a
        // no-op.
        if (rangeIndicator != null)
        {
            RangeIndicator.SetRangeIndicatorRange(rangeIndicator, unit);
        }
    }

    public void Refresh()
    {
        if (rangeIndicator != null && showRangeIndicator)
        {
            if (rangeIndicator != null)
            {
                RangeIndicator.SetRangeIndicatorRange(rangeIndicator, unit);

                // Grid cells are computed from the local position, so the zone check follows the
                // ghost as it moves.
                int newGameSpaceX = GameSpace.instance.GetGameSpaceX(transform.localPosition.x);
                int newGameSpaceY = GameSpace.instance.GetGameSpaceY(transform.localPosition.y);

                // Check changing between Overpower/Normal Power zones
                if (lastRangeIndicatorGameSpaceX != newGameSpaceX || lastRangeIndicatorGameSpaceY != newGameSpaceY)
                {
                    // The zone is re-tested only on a cell change, and the range is reset only
                    // when the over-power flag actually flips.
                    if (!rangeIndicator.overPowerZone && UnitManager.OverPowerZone(newGameSpaceX, newGameSpaceY))
                    {
                        rangeIndicator.overPowerZone = true;
                        RangeIndicator.SetRangeIndicatorRange(rangeIndicator, unit);
                    }
                    else if (rangeIndicator.overPowerZone && !UnitManager.OverPowerZone(newGameSpaceX, newGameSpaceY))
                    {
                        rangeIndicator.overPowerZone = false;
                        RangeIndicator.SetRangeIndicatorRange(rangeIndicator, unit);
                    }
                }

                lastRangeIndicatorGameSpaceX = newGameSpaceX;
                lastRangeIndicatorGameSpaceY = newGameSpaceY;
            }

            // Runs after the range and zone flag are final, so the indicator redraws with the
            // current values.
            rangeIndicator.Refresh();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
