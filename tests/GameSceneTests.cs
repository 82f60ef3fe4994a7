using UnityEngine;
using Xunit;

// The Game scene as the main menu opens it: the map, the bottom panels the in-game scripts find, and what a click on them is.
public class GameSceneTests
{
	// The scene refers to the unit prefabs (SelectionIndicator, TargetIndicator, GameEventWidget...) of branch "units".

	[Fact]
	public void Mission0LoadsItsMapAndShowsTheBuildPanel()
	{
		// Mission0 is opened from the main menu, so the loaded scene is Game and the map is the
		// one made from the GUID WebMission0.
		GameSpace gs = Play.Mission0();
		Assert.Equal("Game", Engine.loadedLevel);
		Assert.Equal("WebMission0", gs.GUID);
		Assert.NotEmpty(gs.emitters);
		string screen = Play.Screen();
		Assert.Contains("button LaunchButton: LAUNCH", screen);
		Assert.Contains("button CN1Button: CN 1", screen);
		Assert.Contains("button BuildButtonCollector: Collector", screen);
		Assert.Contains("button BuildButtonCannon: Blaster", screen);
		// No unit is selected yet, so the unit panel's destroy button is not on screen.
		Assert.DoesNotContain("button UnitDestroyButton", screen);
		Assert.Empty(Engine.exceptions);
	}

	// The bottom 100 pixels are the panels (GameSpace.BOTTOM_MENU_HEIGHT) from edge to edge; above them is the map.
	[Fact]
	public void ClicksOnTheBottomPanelsAreNotOnTheMap()
	{
		CommandCenter cc = Play.Mission0().commandCenter;
		Assert.True(cc.IsOverMenu(0, 0));
		Assert.True(cc.IsOverMenu(150, 50));
		Assert.True(cc.IsOverMenu(700, 100));
		Assert.True(cc.IsOverMenu(Screen.width - 1, 1));
		// Row 100 still belongs to the panels and row 101 is the map, so the bound is inclusive.
		Assert.False(cc.IsOverMenu(700, 101));
		Assert.False(cc.IsOverMenu(Screen.width / 2, Screen.height / 2));
	}

	// Launched, a selected Command Node shows its unit panel; Cancel hides it again.
	[Fact]
	public void ASelectedUnitShowsItsPanelAndCancelHidesIt()
	{
		GameSpace gs = Play.Launched();
		// Cell 12,12 is the Command Node of Mission0.
		Play.Run(Play.Click(gs, 12, 12), "frames 3");
		Assert.Equal(GameSpace.DISPLAY_MODE.UNIT, gs.displayMode);
		string screen = Play.Screen();
		Assert.Contains("label UnitTitle: Command", screen);
		Assert.Contains("checkbox CNAmmoPacketCheckbox: [x]", screen);
		Assert.Equal(110f, UberFind.Find("UnitPanelAnchor", "CommandNodePanel").transform.localPosition.x);
		// The unchecked box reaches the node itself, so dispatchAmmoPackets stays false after
		// Cancel.
		Play.Run("set CNAmmoPacketCheckbox false", "press CancelButton", "frames 2");
		Assert.False(gs.commandNodes[0].dispatchAmmoPackets);
		screen = Play.Screen();
		Assert.Contains("button BuildButtonCollector: Collector", screen);
		Assert.DoesNotContain("button LaunchButton", screen);
		Assert.DoesNotContain("label UnitTitle", screen);
	}
}
