/*
 * Keeps the build, tech pod and orbital weapon panels in step with game state, and turns UI clicks
 * into game commands. UpdateBuildLabels reads prices, limits and remaining counts from
 * UnitSettings into each build button, then calls UpdateTechLabels. UpdateOrbitalGUI does the same
 * for the three artifact weapon counts held on GameSpace.instance. The instance methods OnHover,
 * OnPress and OnDischargeSliderChange receive UI events and route them by object name, mostly to
 * GameSpace.instance.commandCenter. Buttons are hidden by moving them to a far-off y position, not
 * by deactivating them, so they stay in the hierarchy and can still be looked up by name.
 */
using UnityEngine;

/// <summary>
/// The refresh methods are static, so any code can call them without a reference to a component;
/// the event methods are instance methods because the UI delivers them to the component on the
/// object being hovered, pressed or slid.
/// </summary>
public class BuildHandlers : MonoBehaviour {

    /// <summary>
    /// Empty; Unity creates MonoBehaviour instances itself, so any per-instance setup belongs in
    /// Unity's own callbacks rather than here.
    /// </summary>
    public BuildHandlers () {

    }

	// Use this for initialization
	public void Awake () {

	}

    /// <summary>
    /// Changes only the local y of the object and keeps x and z. Vector3 is a struct, so the
    /// position is read, rebuilt and assigned back as a whole. For example, (120, 25, 0) with y =
    /// -10000 becomes (120, -10000, 0). With -10000 this moves a button far off screen while
    /// leaving it active.
    /// </summary>
    private static void SetY ( GameObject go, float y ) {
        Vector3 temp = go.transform.localPosition;
        go.transform.localPosition = new Vector3 ( temp.x, y, temp.z );
    }
    /// <summary>
    /// Refreshes every build button in a fixed sequence: forge visibility, then one block per unit
    /// type, then the three command node buttons, then the tech pod labels. Each unit block follows
    /// the same rules: look up the button, write its price, hide it when its limit is 0, enable it
    /// when the limit is negative or units remain, and show the remaining count only when the limit
    /// is positive.
    /// </summary>
    public static void UpdateBuildLabels () {

        // Reused for every button in turn, so each block must assign it before use.
        GameObject obj;
        // Also reused; it always holds the LimitLabel of the button currently being updated.
        UILabel limit;

        // Count the numen units
        int numenCount = 0;
        // Collects every object carrying the "UnitTag" tag, whatever kind of unit it is; the loop
        // below filters them.
        GameObject[] buildings = GameObject.FindGameObjectsWithTag ( "UnitTag" );
        foreach ( GameObject building in buildings ) {
            // Objects with no UnitManager give null here, and a null reference never matches the
            // type test on the next line, so they are skipped.
            UnitManager unit = building.GetComponent<UnitManager> ();
            // The is test also matches any subclass of TotemManager, so derived totem types are
            // counted too.
            if ( unit is TotemManager ) numenCount += 1;
        }

        // Update the forge button visibility
        obj = UberFind.Find ( "GeneralPanelAnchor", "ForgeButton" );
        // The forge button's visibility uses the current count of UNIT_NUMEN units, not a limit:
        // zero hides it, and any other value places it at y 25.
        int level = UnitSettings.GetUnitCount ( UnitSettings.UNIT_NUMEN );
        if ( level == 0 ) {
            // -10000 is the off-screen hiding position used throughout this method.
            SetY ( obj, -10000 );
        } else {
            // 25 is the row height the forge button shares with several build buttons below.
            SetY ( obj, 25 );
        }

        // Update the collector panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonCollector" );
        // Each build button has its own PriceLabel and LimitLabel children, and both are found by
        // name beneath that button.
        UILabel priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        // Every price in this file is read with the same second argument, 0, and shown as a bare
        // number.
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_COLLECTOR, 0 ).ToString ();
        // Found now and written at the end of the block, once the limit is known.
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The limit works in three ways. 0 hides the button. A negative value means no cap: the
        // button stays enabled and its limit label stays blank. A positive value enables the
        // button only while GetRemainingCount is above 0, and shows that count. For example, a
        // limit of 3 with 0 remaining gives a disabled button labelled "0", while a limit of -1
        // gives an enabled button with no number.
        int level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_COLLECTOR );
        // level is only a copy of the limit, so the hide test and the enable test both read the
        // same value.
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, -10000 );
        } else {
            // 20 + 49 places this button at y 69, the row shared by the relay, reactor, shield,
            // cannon, mortar, strafer and bomber buttons.
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_COLLECTOR ) > 0 );

        // Both an unlimited and a zero limit leave the label empty. A hidden button therefore
        // never keeps a stale number, and an unlimited one shows no count.
        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_COLLECTOR ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the relay panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonRelay" );
        // The relay block repeats the collector block step for step, changing only the button name
        // and the unit constant.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_RELAY, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The relay limit drives hiding, enabling and the label by the same three rules traced for
        // the collector.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_RELAY );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            // Placed on the y 69 row, the same as the collector.
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_RELAY ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_RELAY ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the reactor panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonReactor" );
        // The reactor price label, like every price label here, is filled even when the button is
        // then hidden.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_REACTOR, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A reactor limit of 0 moves the button away, but its enabled state is still set below
        // from the remaining count.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_REACTOR );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_REACTOR ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_REACTOR ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the shield panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonShield" );
        // The shield block follows the same pattern; its visible row is y 69.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_SHIELD, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A shield limit such as 2 with 1 remaining leaves the button enabled and shows "1".
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_SHIELD );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SHIELD ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SHIELD ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the oreMine panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonOreMine" );
        // The ore mine button is the first of the buttons placed on the y 25 row rather than y 69.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_OREMINE, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The ore mine limit rules are the same as the collector's; only the visible height
        // differs.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_OREMINE );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            // 25 matches the height of the forge button and of the siphon, terp, guppy, nullifier,
            // sprayer, beam and sniper buttons.
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_OREMINE ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_OREMINE ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the siphon panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonSiphon" );
        // The siphon block repeats the same price, hide, enable and label steps.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_SIPHON, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A negative siphon limit keeps the button enabled, whatever GetRemainingCount returns.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_SIPHON );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SIPHON ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SIPHON ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the terp panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonTerp" );
        // The terp block uses UNIT_TERP for the price, the limit and the remaining count alike.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_TERP, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_TERP );
        level = level0Limit;
        // A terp limit of 0 sends the button to y -10000; any non-zero limit places it at 25.
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_TERP ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_TERP ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the guppy panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonGuppy" );
        // The button is named BuildButtonGuppy, but its unit constant is UNIT_GUPPYPAD. A button
        // name and its unit constant in this file do not always match.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_GUPPYPAD, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // Every UnitSettings call in this block uses UNIT_GUPPYPAD, so its limit and count belong
        // to that constant.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_GUPPYPAD );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_GUPPYPAD ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_GUPPYPAD ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the cannon panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonCannon" );
        // BuildButtonCannon reads the UNIT_PULSECANNON settings.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_PULSECANNON, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The cannon limit decides visibility and enabling by the same rules as the collector;
        // when shown, the button sits on the y 69 row.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_PULSECANNON );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_PULSECANNON ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_PULSECANNON ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the mortar panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonMortar" );
        // The mortar block follows the same pattern and uses UNIT_MORTAR throughout.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_MORTAR, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A mortar limit of 1 with 1 remaining gives an enabled button labelled "1"; once none
        // remain, it becomes disabled and shows "0".
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_MORTAR );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_MORTAR ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_MORTAR ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the strafer panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonStrafer" );
        // BuildButtonStrafer reads the UNIT_STRAFERPAD settings.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_STRAFERPAD, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The strafer's limit, enabled state and label all come from UNIT_STRAFERPAD.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_STRAFERPAD );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_STRAFERPAD ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_STRAFERPAD ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the bomber panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonBomber" );
        // BuildButtonBomber reads the UNIT_BOMBERPAD settings.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_BOMBERPAD, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The bomber block ends the run of buttons placed on the y 69 row.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_BOMBERPAD );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 20 + 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BOMBERPAD ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BOMBERPAD ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the nullifier panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonNullifier" );
        // The nullifier block returns to the y 25 row.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_NULLIFIER, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The nullifier limit uses the same hide, enable and label rules as every other build
        // button.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_NULLIFIER );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_NULLIFIER ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_NULLIFIER ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the sprayer panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonSprayer" );
        // The sprayer block follows the same pattern on the y 25 row.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_SPRAYER, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A negative sprayer limit leaves its LimitLabel empty and the button enabled.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_SPRAYER );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SPRAYER ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SPRAYER ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the beam panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonBeam" );
        // The beam block follows the same pattern on the y 25 row.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_BEAM, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The beam limit is read once and copied into level, as in every other block.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_BEAM );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BEAM ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BEAM ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the sniper panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonSniper" );
        // The sniper block is the last one on the y 25 row.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_SNIPER, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // A sniper limit of 0 hides the button; a positive limit shows how many remain.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_SNIPER );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 25 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SNIPER ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_SNIPER ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the numen panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonNumen" );
        // The numen build button uses UNIT_NUMEN. Unlike the forge check above, which reads the
        // count, this block reads the limit.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_NUMEN, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The numen, Bertha and Thor buttons share a third row, at y 49.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_NUMEN );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            // 49 is the visible height shared by the numen, Bertha and Thor buttons.
            SetY ( obj, 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_NUMEN ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_NUMEN ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the Bertha panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonBertha" );
        // The Bertha block repeats the same steps on the y 49 row.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_BERTHA, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The Bertha limit follows the same rules: 0 hides, negative means unlimited, positive
        // shows the number remaining.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_BERTHA );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BERTHA ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_BERTHA ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the thor panel
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonThor" );
        // The Thor block is the last per-unit block; after it come the command node buttons, which
        // have no price or limit labels.
        priceLabel = obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ();
        priceLabel.text = UnitSettings.GetUnitCost ( UnitSettings.UNIT_THOR, 0 ).ToString ();
        limit = obj.transform.Find ( "LimitLabel" ).GetComponent<UILabel> ();

        // The Thor limit is read the same way as the numen and Bertha limits.
        level0Limit = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_THOR );
        level = level0Limit;
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 49 );
        }

        // Set the button enabled
        obj.GetComponent<UIButton> ().isEnabled = ( level < 0 || UnitSettings.GetRemainingCount ( UnitSettings.UNIT_THOR ) > 0 );

        if ( level0Limit > 0 ) {
            limit.text = UnitSettings.GetRemainingCount ( UnitSettings.UNIT_THOR ).ToString ();
        } else {
            limit.text = string.Empty;
        }

        // Update the command node buttons
        level = UnitSettings.GetUnitLimit ( UnitSettings.UNIT_COMMANDNODE );
        // The three command node buttons share one limit, L. A button is shown at y 56 when L is
        // negative or greater than its index. With L = 2, buttons 0 and 1 are shown and button 2
        // is hidden; with L = 1, only button 0 is shown; with L = -1, all three are shown.
        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonCommandNode0" );
        // Button 0 is hidden only by a limit of exactly 0.
        if ( level == 0 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 56 );
        }

        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonCommandNode1" );
        // Button 1 needs a limit of at least 2, or a negative limit, to be shown.
        if ( level >= 0 && level <= 1 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 56 );
        }

        obj = UberFind.Find ( "BuildPanelAnchor", "BuildButtonCommandNode2" );
        // Button 2 needs a limit of at least 3, or a negative limit, to be shown.
        if ( level >= 0 && level <= 2 ) {
            SetY ( obj, - 10000 );
        } else {
            SetY ( obj, 56 );
        }

        // The tech pod labels are refreshed at the end of every build label refresh, so callers do
        // not need to call UpdateTechLabels separately.
        UpdateTechLabels ();
    }
    /// <summary>
    /// Shows the three artifact weapon counts and enables each fire button only while its count is
    /// positive.
    /// </summary>
    public static void UpdateOrbitalGUI () {
        // The weapon panel is moved into view further down; this method never moves it back out.
        GameObject weaponPanel = UberFind.Find ( "UI Root (2D)", "ArtifactWeapons" );

        // All six labels and buttons are looked up by name under "UI Root (2D)" on every call.
        UILabel freezerLabel = UberFind.Find ( "UI Root (2D)", "WeaponFreezeCount" ).GetComponent<UILabel> ();
        UILabel gatingLabel = UberFind.Find ( "UI Root (2D)", "WeaponMassCount" ).GetComponent<UILabel> ();
        UILabel convertLabel = UberFind.Find ( "UI Root (2D)", "WeaponConvertCount" ).GetComponent<UILabel> ();

        // These fire buttons use the MyUIButton component type, not the UIButton used by the build
        // panels.
        MyUIButton freezerButton = UberFind.Find ( "UI Root (2D)", "WeaponFreezeFireButton" ).GetComponent<MyUIButton> ();
        MyUIButton gatingButton = UberFind.Find ( "UI Root (2D)", "WeaponMassFireButton" ).GetComponent<MyUIButton> ();
        MyUIButton convertButton = UberFind.Find ( "UI Root (2D)", "WeaponConvertFireButton" ).GetComponent<MyUIButton> ();

        // Show the weapons if any are available
        if ( GameSpace.instance.prospectorArtifactType0Count > 0
            || GameSpace.instance.prospectorArtifactType1Count > 0
            || GameSpace.instance.prospectorArtifactType2Count > 0 )
            weaponPanel.transform.localPosition = new Vector3 ( 0.0f, 0.0f, 0.0f );

        // Update the counts
        freezerLabel.text = GameSpace.instance.prospectorArtifactType0Count.ToString ();
        // Counts are shown as plain integers, with no prefix.
        gatingLabel.text = GameSpace.instance.prospectorArtifactType1Count.ToString ();
        convertLabel.text = GameSpace.instance.prospectorArtifactType2Count.ToString ();

        // Each fire button's enabled state follows its own count. A count of 2 shows "2" and
        // leaves the button enabled; a count of 0 shows "0" and disables it.
        freezerButton.isEnabled = GameSpace.instance.prospectorArtifactType0Count > 0;
        gatingButton.isEnabled = GameSpace.instance.prospectorArtifactType1Count > 0;
        convertButton.isEnabled = GameSpace.instance.prospectorArtifactType2Count > 0;
    }
    /// <summary>
    /// Updates six tech pod buttons: a purchased upgrade shows "PURCHASED" and its button is
    /// disabled; otherwise the label shows "Price: " followed by the cost. Purchase state is read
    /// by string name through GetUnitCount, while prices are read through UNIT_TECHPOD constants.
    /// </summary>
    public static void UpdateTechLabels () {
        // Update the tech pod panel
        // Packet Speed upgrade
        GameObject obj = UberFind.Find ( "TechPodPanelAnchor", "TechPacketSpeedButton" );
        // Any non-zero count counts as purchased; only exactly 0 shows the price.
        if ( UnitSettings.GetUnitCount ( "TechPodPacketSpeed" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            // Unlike the build buttons, the price here carries a "Price: " prefix.
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODPACKETSPEED, 0 ).ToString ();
        }

        // Energy Storage upgrade
        obj = UberFind.Find ( "TechPodPanelAnchor", "TechEnergyStorageButton" );
        // The energy storage upgrade uses the same purchased-or-price rule.
        if ( UnitSettings.GetUnitCount ( "TechPodEnergyStorage" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODENERGYSTORAGE, 0 ).ToString ();
        }

        // AC Storage upgrade
        obj = UberFind.Find ( "TechPodPanelAnchor", "TechACStorageButton" );
        // The AC storage upgrade uses the same rule, keyed by the "TechPodACStorage" name.
        if ( UnitSettings.GetUnitCount ( "TechPodACStorage" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODACSTORAGE, 0 ).ToString ();
        }
        
        // Fire Range upgrade
        obj = UberFind.Find ( "TechPodPanelAnchor", "TechFireRangeButton" );
        // The fire range upgrade uses the same rule.
        if ( UnitSettings.GetUnitCount ( "TechPodFireRange" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODFIRERANGE, 0 ).ToString ();
        }

        // Fire Rate upgrade
        obj = UberFind.Find ( "TechPodPanelAnchor", "TechFireRateButton" );
        // The fire rate upgrade uses the same rule.
        if ( UnitSettings.GetUnitCount ( "TechPodFireRate" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODFIRERATE, 0 ).ToString ();
        }

        // Move Speed upgrade
        obj = UberFind.Find ( "TechPodPanelAnchor", "TechMoveSpeedButton" );
        // The move speed upgrade uses the same rule.
        if ( UnitSettings.GetUnitCount ( "TechPodMoveSpeed" ) != 0 ) {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "PURCHASED";
        } else {
            obj.transform.Find ( "PriceLabel" ).GetComponent<UILabel> ().text = "Price: " + UnitSettings.GetUnitCost ( UnitSettings.UNIT_TECHPODMOVESPEED, 0 ).ToString ();
        }

        // Turn off the buttons that are bought.
        UberFind.Find ( "TechPodPanelAnchor", "TechPacketSpeedButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodPacketSpeed" ) == 0 );
        // Each button is re-found by name and enabled only when its count is exactly 0. This is
        // the exact inverse of the label test above, so the label and the enabled state agree for
        // every count.
        UberFind.Find ( "TechPodPanelAnchor", "TechEnergyStorageButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodEnergyStorage" ) == 0 );
        UberFind.Find ( "TechPodPanelAnchor", "TechACStorageButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodACStorage" ) == 0 );
        UberFind.Find ( "TechPodPanelAnchor", "TechFireRangeButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodFireRange" ) == 0 );
        UberFind.Find ( "TechPodPanelAnchor", "TechFireRateButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodFireRate" ) == 0 );
        UberFind.Find ( "TechPodPanelAnchor", "TechMoveSpeedButton" ).GetComponent<UIButton> ().isEnabled = ( UnitSettings.GetUnitCount ( "TechPodMoveSpeed" ) == 0 );
    }
    /// <summary>
    /// Handles hover events. It tests UICamera.hoveredObject, the object currently under the
    /// pointer, rather than this component's own object, so one handler can serve many buttons.
    /// </summary>
    public void OnHover ( bool isOver ) {
        // hoveredObject can be null when nothing is under the pointer; the test below then takes
        // the hide branch.
        GameObject go = UICamera.hoveredObject;
        GameObject infoPanel = UberFind.Find ( "UnitPanelAnchor", "InfoContainer" );

        // Only objects whose names start with "Tech" open the info panel. Hovering
        // "TechFireRateButton" shows the panel, sets hoveredTech to that name and refreshes the
        // numen panel. Hovering "BuildButtonCollector", or leaving any object, hides the panel and
        // clears hoveredTech.
        if ( go != null && isOver && go.name.StartsWith ( "Tech" ) ) {
            infoPanel.transform.localPosition = new Vector3 ( 0.0f, 0.0f, 0.0f );
            // Without a numen, the info panel is still moved, but there is nothing to refresh.
            if ( GameSpace.instance.numen != null ) {
                GameSpace.instance.numen.hoveredTech = go.name;
                GameSpace.instance.numen.RefreshPanel ();
            }
        } else {
            // The panel is hidden by moving it to y -50000, not by deactivating it. This branch
            // clears hoveredTech but does not call RefreshPanel.
            infoPanel.transform.localPosition = new Vector3 ( 0.0f, -50000.0f, 0.0f );
            if ( GameSpace.instance.numen != null ) {
                GameSpace.instance.numen.hoveredTech = null;
            }
        }
    }
    /// <summary>
    /// Shows the slider value as a whole percentage and refreshes the numen panel when one exists.
    /// </summary>
    public void OnDischargeSliderChange ( float val ) {
        // The value is scaled to a percentage and 0.499999 is added before the int cast, which
        // truncates. 0.257 gives 25.7 + 0.499999 and shows 26%. An exact half such as 0.125 gives
        // 12.5 + 0.499999, which is just under 13, and shows 12%.
        UberFind.Find ( "UnitPanel", "DischargePercentLabel" ).GetComponent<UILabel> ().text = ( (int)( ( val * 100 ) + 0.499999f ) ).ToString () + "%";
        // Lets the panel recompute anything that depends on the new slider value.
        if ( GameSpace.instance.numen != null ) {
            GameSpace.instance.numen.RefreshPanel ();
        }
    }
    /// <summary>
    /// Acts only on press down; releases are ignored. The object hit last is matched by exact name
    /// against a chain of strings, and the first match wins. A name not in the chain does nothing,
    /// so renaming a button in the scene silently stops its dispatch.
    /// </summary>
    public void OnPress ( bool isDown ) {
        if ( isDown ) {
            // If we have a valid Launch button, then fly
            if ( UICamera.lastHit.transform.name == "LaunchButton" ) {
                // The launch button calls GameSpace.instance directly rather than the command
                // center.
                GameSpace.instance.Launch ();
            
            } else if ( UICamera.lastHit.transform.name == "CN1Button" ) {
                // CN1Button to CN3Button are separate names from the BuildButtonCommandNode
                // objects positioned in UpdateBuildLabels.
                GameSpace.instance.commandCenter.OnBuildCN1ButtonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "CN2Button" ) {
                GameSpace.instance.commandCenter.OnBuildCN2ButtonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "CN3Button" ) {
                GameSpace.instance.commandCenter.OnBuildCN3ButtonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonCollector" ) {
                // Each BuildButton name maps to its own command center handler; the button names
                // match the ones UpdateBuildLabels positions and enables.
                GameSpace.instance.commandCenter.OnBuildButtonCollectorDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonRelay" ) {
                GameSpace.instance.commandCenter.OnBuildButtonRelayDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonReactor" ) {
                GameSpace.instance.commandCenter.OnBuildButtonReactorDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonNumen" ) {
                GameSpace.instance.commandCenter.OnBuildButtonNumenDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonOreMine" ) {
                GameSpace.instance.commandCenter.OnBuildButtonOreMineDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonSiphon" ) {
                GameSpace.instance.commandCenter.OnBuildButtonSiphonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonTerp" ) {
                GameSpace.instance.commandCenter.OnBuildButtonTerpDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonShield" ) {
                GameSpace.instance.commandCenter.OnBuildButtonShieldDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonGuppy" ) {
                GameSpace.instance.commandCenter.OnBuildButtonGuppyDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonTechPod" ) {
                // The tech pod button activates the panel and its children, then fills in the
                // labels at once, so the panel opens showing current prices and purchased states.
                // It does not go through the command center.
                UberFind.Find ( "TechPodPanelAnchor", "TechPodPanel" ).SetActiveRecursively ( true );
                UpdateTechLabels ();
                
            } else if ( UICamera.lastHit.transform.name == "BuildButtonCannon" ) {
                GameSpace.instance.commandCenter.OnBuildButtonCannonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonMortar" ) {
                GameSpace.instance.commandCenter.OnBuildButtonMortarDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonBeam" ) {
                GameSpace.instance.commandCenter.OnBuildButtonBeamDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonStrafer" ) {
                GameSpace.instance.commandCenter.OnBuildButtonStraferDown ();     
                       
            } else if ( UICamera.lastHit.transform.name == "BuildButtonBomber" ) {
                GameSpace.instance.commandCenter.OnBuildButtonBomberDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonNullifier" ) {
                GameSpace.instance.commandCenter.OnBuildButtonNullifierDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonSniper" ) {
                GameSpace.instance.commandCenter.OnBuildButtonSniperDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonSprayer" ) {
                GameSpace.instance.commandCenter.OnBuildButtonSprayerDown ();
            
            } else if ( UICamera.lastHit.transform.name == "BuildButtonBertha" ) {
                GameSpace.instance.commandCenter.OnBuildButtonBerthaDown ();

            } else if ( UICamera.lastHit.transform.name == "BuildButtonThor" ) {
                GameSpace.instance.commandCenter.OnBuildButtonThorDown ();

            } else if ( UICamera.lastHit.transform.name == "InfrastructureTabButton" ) {
                GameSpace.instance.commandCenter.OnInfrastructureButton ();

            } else if ( UICamera.lastHit.transform.name == "WeaponsTabButton" ) {
                GameSpace.instance.commandCenter.OnWeaponsButton ();
            
            } else if ( UICamera.lastHit.transform.name == "SpecialTabButton" ) {
                // The tab named SpecialTabButton calls OnTitansButton.
                GameSpace.instance.commandCenter.OnTitansButton ();

            } else if ( UICamera.lastHit.transform.name == "OrbitalTabButton" ) {
                GameSpace.instance.commandCenter.OnOrbitalButton ();

            } else if ( UICamera.lastHit.transform.name == "NumenCloseButton" ) {
                // Close the panel
                UberFind.Find ( "NumenPanelAnchor", "NumenPanel" ).SetActiveRecursively ( false );
                // The numen panel is deactivated first, and then the command center's cancel
                // handler runs.
                GameSpace.instance.commandCenter.OnCancelButtonDown();

            } else if ( UICamera.lastHit.transform.name == "TechPacketSpeedButton" ) {
                GameSpace.instance.commandCenter.OnTechPacketSpeedButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechEnergyStorageButton" ) {
                GameSpace.instance.commandCenter.OnTechEnergyStorageButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechACStorageButton" ) {
                GameSpace.instance.commandCenter.OnTechACStorageButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechEnergyEfficiencyButton" ) {
                // Energy efficiency, ore efficiency and build speed are dispatched here but are
                // not among the six buttons that UpdateTechLabels relabels and enables.
                GameSpace.instance.commandCenter.OnTechEnergyEfficiencyButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechOreEfficiencyButton" ) {
                GameSpace.instance.commandCenter.OnTechOreEfficiencyButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechBuildSpeedButton" ) {
                GameSpace.instance.commandCenter.OnTechBuildSpeedButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechFireRateButton" ) {
                // The fire rate, fire range and move speed buttons are among the six that
                // UpdateTechLabels manages.
                GameSpace.instance.commandCenter.OnTechFireRateButtonDown ();
            
            } else if ( UICamera.lastHit.transform.name == "TechFireRangeButton" ) {
                GameSpace.instance.commandCenter.OnTechFireRangeButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "TechMoveSpeedButton" ) {
                GameSpace.instance.commandCenter.OnTechMoveSpeedButtonDown ();

            } else if ( UICamera.lastHit.transform.name == "DischargeButton" ) {
                // The discharge button sends its press to the command center; the slider's
                // percentage is handled separately, in OnDischargeSliderChange.
                GameSpace.instance.commandCenter.OnDischargeButtonDown ();

            }
        }
    }
}
