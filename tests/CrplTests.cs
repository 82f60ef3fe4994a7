using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// CRPL towers as a map maker runs them: a world-editor project with its scripts folder, opened in the Game scene as
// My Sector's "Edit" opens it, a tower placed with its script (the editor's placing panel is not in the files, so the test
// makes the calls it makes: CreateUnit "CRPLTower", AddCrplCore), launched, and saved/loaded through the in-game menu.
public class CrplTests
{
	private const string POUR = @"# Pour: every 30 frames, <-amount more creeper on the tower's cell.
$amount:5
once
	ShowTraceLog
	""started"" Trace
	900 SetTimer0
endonce
<-pours 1 add ->pours
CurrentCoords GetCreeper <-amount add ->level
CurrentCoords <-level SetCreeper
""pour"" <-pours ""creeper"" <-level Trace4
""timer"" GetTimer0      # kept on the stack over the delay
28 Delay                # with the frame the script wraps in: 30 frames a pour
Trace2
";

	// A project with these scripts (name, text, ...), opened in the Game scene; returns the running GameSpace.
	private static GameSpace OpenProject(params string[] scripts)
	{
		Play.Start("MainMenu");
		string dir = FileManager.CreateWorldEditorDirectory("CrplMap");
		GameSpace.GAMESPACE_WIDTH = 64;
		GameSpace.GAMESPACE_HEIGHT = 48;
		Directory.CreateDirectory(dir + "/scripts");
		for (int i = 0; i < scripts.Length; i += 2)
		{
			File.WriteAllText(dir + "/scripts/" + scripts[i], scripts[i + 1]);
		}
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(dir), null, null, dir, null);
		Application.LoadLevel("Game");
		Play.Run("frames 3");
		return GameSpace.instance;
	}

	private static CRPLTowerManager PlaceTower(int x, int y, string script)
	{
		CRPLTowerManager tower = GameSpace.instance.commandCenter.CreateUnit("CRPLTower", x, y, false).GetComponent<CRPLTowerManager>();
		tower.AddCrplCore(script);
		return tower;
	}

	// A Command Node in the middle of the map, then LAUNCH (the game runs from the next frame).
	private static void Launch()
	{
		Play.Run("press CN1Button", "frames 2", "click 512 384", "frames 3", "press LaunchButton");
	}

	private static void RunTo(GameSpace gs, int updateCount)
	{
		Play.Run("frames " + (updateCount - gs.updateCount));
		Assert.Equal(updateCount, gs.updateCount);
	}

	private static float Creeper(GameSpace gs, int x, int y)
	{
		return gs.creeperSimulation.GetCreeper(x, y) / 1000000f;
	}

	private static string Trace(CRPLTowerManager tower)
	{
		return tower.GetCrplCore(0).GetTraceLog();
	}

	[Fact]
	public void ATowerPoursCreeperEvery30FramesTracesItAndGoesOnAfterSaveAndLoad()
	{
		GameSpace gs = OpenProject("Pour.crpl", POUR);
		CRPLTowerManager tower = PlaceTower(10, 10, "Pour.crpl");
		Launch();
		Play.Run("frames 1");
		Assert.Equal(1, gs.updateCount);
		Assert.Equal(5f, Creeper(gs, 10, 10), 3);
		RunTo(gs, 30);
		Assert.Equal("started\npour 1 creeper 5\ntimer 900\n", Trace(tower));
		RunTo(gs, 31);
		float level = tower.GetCrplCore(0).GetVar("level").GetFloat();
		Assert.InRange(level, 5.1f, 10f);
		Assert.Equal(level, Creeper(gs, 10, 10), 3);
		Assert.EndsWith("pour 2 creeper " + level + "\n", Trace(tower));
		Assert.Contains("gui box: started\\npour 1 creeper 5\\ntimer 900\\npour 2", Play.Screen());

		// saved halfway through the delay: the pours so far, "timer 870" on the stack, the timer, the place after the delay
		RunTo(gs, 45);
		Assert.Empty(Engine.exceptions);
		Play.Run("press MenuButton", "frames 1", "press SaveSlot0Button", "frames 1", "press InfoPanel/InfoOKButton", "frames 1", "press InfoPanel/InfoCloseButton", "frames 1");
		Play.Run("press LoadSlot0Button", "frames 1", "press InfoPanel/InfoOKButton", "frames 12");
		Assert.NotSame(gs, GameSpace.instance);
		gs = GameSpace.instance;
		tower = Assert.Single(gs.crplTowers);
		Assert.InRange(gs.updateCount, 45, 59);
		RunTo(gs, 61);
		Assert.Equal("timer 870\npour 3 creeper " + tower.GetCrplCore(0).GetVar("level").GetString() + "\n", Trace(tower));
		Assert.DoesNotContain(Engine.exceptions, e => e.ToString().Contains("Crpl"));
	}
}
