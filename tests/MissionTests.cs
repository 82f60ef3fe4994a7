/*
 * Plays Mission 0 through Play.Launched, which covers the main menu, Command Node 1 at 12,12, the
 * launch and 120 frames. Each test then checks the game state, the loaded scene and MissionStats
 * after a win, a loss, survival, placement checks or the camera and time controls. Units are
 * destroyed with DestroyUnit, and counters such as updateCount are set directly to reach an ending
 * quickly. The mode checkbox picks the suffix of the record's GUID: "-d" for DoubleDownCheckbox,
 * "-s" for SurvivalCheckbox, none for normal.
 */
using UnityEngine;
using Xunit;

// Playing a mission from the main menu: command nodes and launch, winning, losing, survival,
// placement rules, and the in-game controls.
public class MissionTests
{
	/// <summary>
	/// Returns the first UnitTag object with this name whose cell is within one cell of (gsx, gsy)
	/// on both axes, or null; for example, a unit at 13,12 is near 12,11.
	/// </summary>
	private static UnitManager UnitNear(string name, int gsx, int gsy)
	{
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (go.name == name && Mathf.Abs(um.gameSpaceX - gsx) <= 1 && Mathf.Abs(um.gameSpaceY - gsy) <= 1)
			{
				return um;
			}
		}
		return null;
	}

	[Fact]
	public void WithEveryEmitterGoneTheMissionIsWonAndRecorded()
	{
		GameSpace gs = Play.Launched("DoubleDownCheckbox");
		// ToArray walks a copy, since DestroyUnit may change gs.emitters during the loop.
		foreach (EmitterManager e in gs.emitters.ToArray())
		{
			e.DestroyUnit(true, 1f, false);
		}
		Play.Run("frames 3");
		Assert.Equal("Results", Engine.loadedLevel);
		MissionStats.MissionData md = MissionStats.GetData("WebMission0-d");
		Assert.NotNull(md);
		Assert.True(md.score > 0);
		Assert.Equal(md.completionTime, md.lastCompletionTime);
		// Launched has already run 120 frames, so the recorded time is above 90.
		Assert.True(md.completionTime > 90);
		Assert.Null(MissionStats.GetData("WebMission0"));
	}

	[Fact]
	public void LosingTheLastCommandNodeFailsAndRestartBeginsAgain()
	{
		GameSpace gs = Play.Launched();
		gs.GetCommandNode(0).DestroyUnit(true, 1f, false);
		Play.Run("frames 3");
		Assert.True(gs.failed);
		Assert.Contains("MISSION FAILED", Play.Screen());
		// Once the mission has failed, the game stops stepping: updateCount does not move over 10
		// frames.
		int stepsThen = gs.updateCount;
		Play.Run("frames 10");
		Assert.Equal(stepsThen, gs.updateCount);
		// OK starts the mission again as a new GameSpace that is not launched and has an
		// updateCount of 0.
		Play.Run("press InfoOKButton", "frames 3");
		Assert.NotSame(gs, GameSpace.instance);
		Assert.False(GameSpace.instance.launched);
		Assert.Equal(0, GameSpace.instance.updateCount);
		Assert.Contains("button LaunchButton: LAUNCH", Play.Screen());
	}

	[Fact]
	public void SurvivalStopsBuildingAtTheSpawnTime()
	{
		GameSpace gs = Play.Launched("SurvivalCheckbox");
		Assert.Equal(2, GameSpace.missionMode);
		Play.Run("press BuildButtonCollector", "frames 1");
		Assert.True(gs.unitToBuildManager.visible);
		Play.Run("press CancelButton", "frames 1");
		// From SURVIVAL_SPAWN_TIME on, the build button no longer shows the unit to place.
		gs.updateCount = gs.SURVIVAL_SPAWN_TIME;
		Play.Run("press BuildButtonCollector", "frames 1");
		Assert.False(gs.unitToBuildManager.visible);
		// In survival, losing the node still ends in Results, with "WebMission0-s" recorded as
		// complete.
		gs.GetCommandNode(0).DestroyUnit(true, 1f, false);
		Play.Run("frames 3");
		Assert.Equal("Results", Engine.loadedLevel);
		Assert.True(MissionStats.IsMissionComplete("WebMission0-s"));
	}

	// A footprint must be on the map, on one level of flat ground, and on no other unit.
	[Fact]
	public void PlacementNeedsFlatFreeGroundOnTheMap()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.GetCommandNode(0);
		int x = cn.gameSpaceX;
		int y = cn.gameSpaceY;
		// A 3x3 at x+6 is clear of the node; at x+1 it overlaps; the node itself may take x+1,
		// because its own footprint does not block it; at column 0 or the last column part of the
		// 3x3 is off the map.
		Assert.True(gs.IsLegalPosition(null, 3, 3, x + 6, y));
		Assert.False(gs.IsLegalPosition(null, 3, 3, x + 1, y));
		Assert.True(gs.IsLegalPosition(cn, x + 1, y));
		Assert.False(gs.IsLegalPosition(null, 3, 3, 0, y));
		Assert.False(gs.IsLegalPosition(null, 3, 3, GameSpace.GAMESPACE_WIDTH - 1, y));
		// Finds the first column in row 40 whose height differs from the next, so a 3x3 there
		// spans two levels.
		int step = -1;
		for (int i = 0; i < GameSpace.GAMESPACE_WIDTH - 1 && step < 0; i++)
		{
			if (gs.terrain.terrain[i + 40 * GameSpace.GAMESPACE_WIDTH] != gs.terrain.terrain[i + 1 + 40 * GameSpace.GAMESPACE_WIDTH])
			{
				step = i;
			}
		}
		Assert.False(gs.IsTerrainFlat(3, 3, step, 40));
		// A relay clicked at 13,12, next to the node, is not built.
		Play.Run("press BuildButtonRelay", "frames 1", Play.Click(gs, 13, 12), "frames 3");
		Assert.Null(UnitNear("Relay", x + 1, y));
	}

	[Fact]
	public void PauseSpeedZoomMenuAndLeavingWork()
	{
		GameSpace gs = Play.Launched();
		int t = gs.updateCount;
		Play.Run("press PauseButton", "frames 5");
		Assert.True(gs.paused);
		Assert.Equal(t, gs.updateCount);
		Play.Run("key N", "frames 2");
		// While paused, N advances exactly one step.
		Assert.Equal(t + 1, gs.updateCount);
		Play.Run("press PauseButton", "press 3XButton", "frames 10");
		// Unpaused at 3X, 10 frames add 30 steps: t + 1 + 30.
		Assert.Equal(t + 31, gs.updateCount);
		Assert.Contains("button 3XButton: [00e000]3X", Play.Screen());
		float size = gs.mainCamera.orthographicSize;
		Play.Run("key Q", "frames 2");
		Assert.True(gs.mainCamera.orthographicSize < size);
		Play.Run("set ZoomSlider 0", "frames 1");
		// The zoom slider at 0 gives notch 16.
		Assert.Equal(16f, gs.GetZoomNotch());
		Vector3 at = gs.mainCamera.transform.position;
		Play.Run("hold D", "frames 5", "release D", "frames 1");
		Assert.True(gs.mainCamera.transform.position.x > at.x);
		Play.Run("press MuteButton", "set MistCheckbox false", "press MenuButton", "frames 1");
		Assert.True(gs.menuPanel.activeSelf);
		// Opening the menu pauses the game.
		Assert.True(gs.paused);
		Play.Run("press MenuLeaveWorldButton", "frames 1", "press InfoOKButton", "frames 3");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		// Leaving the world writes the mission's autosave file.
		Assert.True(SaveGameManager.DataExists("WebMission0-auto.cw3"));
		// The next mission starts with the sound muted and the mist hidden, as they were left.
		Play.Run("press MissionsButton", "frames 2", "press Mission1Button", "frames 20", "press VisibilityTitleBar");
		Assert.Contains("button MuteButton: [ff0000]Sound Off", Play.Screen());
		Assert.Contains("checkbox MistCheckbox: [ ]", Play.Screen());
	}
}
