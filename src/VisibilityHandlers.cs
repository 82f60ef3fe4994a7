/*
 * Handles the visibility panel. A title-bar press opens or closes its pane, and each checkbox
 * forwards its new state to a matching command center setter. ReadPersistedSettings loads stored
 * settings into GameSpace state, and UpdateVisibilityPane mirrors that state into the pane's
 * checkboxes each time the pane opens.
 */
using UnityEngine;

public class VisibilityHandlers:MonoBehaviour
{

	/// <summary>
	/// Only a press-down whose UICamera.currentTouchID equals -1 continues. Releases pass the guard
	/// but then do nothing below.
	/// </summary>
	public void OnPress (bool isDown)
	{
		// Don't process touch events when currently analyzing another touch
		if (isDown && UICamera.currentTouchID != -1)
			return;
		
		if (isDown) {
			if (UICamera.lastHit.transform.name == "VisibilityTitleBar") {
				GameObject vp = UberFind.Find ("VisibilityPanel", "VisibilityPane");
				// vp.active is read after SetActive, so it gives the new state. The checkboxes are
				// refreshed only when the pane has just opened, picking up changes made while it
				// was closed.
				NGUITools.SetActive (vp, !vp.active);
				if (vp.active) {
					UpdateVisibilityPane ();
				}
			} else {
				// Presses on any other object using this handler are only logged.
				Debug.Log ("Unknown: " + UICamera.lastHit.transform.name);
			}
		}
	}

	/// <summary>
	/// Writes eight GameSpace settings into checkboxes looked up by name under VisibilityPanel.
	/// OpaqueAC is shown inverted, so transparentAC true leaves that box unchecked.
	/// </summary>
	public static void UpdateVisibilityPane ()
	{
		UberFind.Find ("VisibilityPanel", "AirUnitsCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.opaqueAirUnits;
		UberFind.Find ("VisibilityPanel", "CNInfoCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.showCommandNodeInfoPanels;
		UberFind.Find ("VisibilityPanel", "CreeperAndACCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.creeperSimulation.showCreeperSections;
		UberFind.Find ("VisibilityPanel", "DigitalisGrowthCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.digitalis.showGrowth;
		UberFind.Find ("VisibilityPanel", "ExplosionsCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.showExplosions;
		UberFind.Find ("VisibilityPanel", "MistCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.creeperSimulation.showMist;
		UberFind.Find ("VisibilityPanel", "OpaqueACCheckbox").GetComponent<UICheckbox> ().isChecked =
			!GameSpace.instance.creeperSimulation.transparentAC;
		UberFind.Find ("VisibilityPanel", "SoylentCheckbox").GetComponent<UICheckbox> ().isChecked =
			GameSpace.instance.creeperSimulation.showPowerSections;
	}

	/// <summary>
	/// Each checkbox handler passes c to one command center setter and keeps no state of its own.
	/// </summary>
	public void OnDigitalisGrowthCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowDigitalisGrowth (c);
	}

	public void OnOpaqueACCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowOpaqueAC (c);
	}

	public void OnCNInfoCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowCNInfoPanels (c);
	}

	public void OnSoylentCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowSoylent (c);
	}

	public void OnExplosionsCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowExplosions (c);
	}

	public void OnMistCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowMist (c);
	}

	public void OnAirUnitsCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowAirUnits (c);
	}

	public void OnCreeperAndACCheckbox (bool c)
	{
		GameSpace.instance.commandCenter.SetShowCreeper (c);
	}

	/// <summary>
	/// GameSettings.Read runs first so the static fields below hold stored values. Six settings are
	/// copied, and opaque AC is inverted into transparentAC, so showOpaqueAC true gives
	/// transparentAC false. Air-unit opacity and creeper sections are not set here and keep their
	/// current values.
	/// </summary>
	public static void ReadPersistedSettings ()
	{
		GameSettings.Read ();
		GameSpace.instance.digitalis.showGrowth = GameSettings.showDGrowth;
		GameSpace.instance.creeperSimulation.transparentAC = !GameSettings.showOpaqueAC;
		GameSpace.instance.showCommandNodeInfoPanels = GameSettings.showCNInfoPanels;
		GameSpace.instance.creeperSimulation.showPowerSections = GameSettings.showSoylent;
		GameSpace.instance.showExplosions = GameSettings.showExplosions;
		GameSpace.instance.creeperSimulation.showMist = GameSettings.showMist;
	}
}
