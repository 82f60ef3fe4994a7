using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// CRPL towers as a map maker runs them: a world project made in My Sector with its scripts folder, opened in the Game
// scene by My Sector's "Edit", a tower placed with its script (the editor's placing panel is not in the files, so the test
// makes the calls it makes: CreateUnit "CRPLTower", AddCrplCore), launched, and saved/loaded through the in-game menu.
public class CrplTests
{
	/// <summary>
	/// One pour per 30 frames: pour 1 on frame 1, pour 2 on frame 31, pour 3 on frame 61.
	/// </summary>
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

	// A Command Node in the middle of the map, then LAUNCH (the game runs from the next frame).
	private static void Launch()
	{
		Play.Run("press CN1Button", "frames 2", Play.Click(GameSpace.instance, GameSpace.GAMESPACE_WIDTH / 2, GameSpace.GAMESPACE_HEIGHT / 2), "frames 3", "press LaunchButton");
	}

	private static void RunTo(GameSpace gs, int updateCount)
	{
		// Runs only the frames still missing, e.g. 14 from 31 to 45; the check fails if updates
		// did not keep one per frame.
		Play.Run("frames " + (updateCount - gs.updateCount));
		Assert.Equal(updateCount, gs.updateCount);
	}

	private static float Creeper(GameSpace gs, int x, int y)
	{
		// The simulation holds creeper in millionths: 5000000 reads as 5.
		return gs.creeperSimulation.GetCreeper(x, y) / 1000000f;
	}

	private static string Trace(CRPLTowerManager tower)
	{
		// Each tower here carries one script, on core 0.
		return tower.GetCrplCore(0).GetTraceLog();
	}

	[Fact]
	public void ATowerPoursCreeperEvery30FramesTracesItAndGoesOnAfterSaveAndLoad()
	{
		GameSpace gs = Play.Project(true, "Pour.crpl", POUR);
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Pour.crpl");
		Launch();
		Play.Run("frames 1");
		Assert.Equal(1, gs.updateCount);
		// One frame after LAUNCH the first pour has run: 0 + 5 on cell (10,10).
		Assert.Equal(5f, Creeper(gs, 10, 10), 3);
		RunTo(gs, 30);
		// GetTimer0 read in the frame of SetTimer0 still gives 900; its Trace2 comes only after
		// the delay.
		Assert.Equal("started\npour 1 creeper 5\ntimer 900\n", Trace(tower));
		RunTo(gs, 31);
		float level = tower.GetCrplCore(0).GetVar("level").GetFloat();
		// Pour 2 adds 5 to what stayed on the cell, so the level lies between 5.1 and 10.
		Assert.InRange(level, 5.1f, 10f);
		Assert.Equal(level, Creeper(gs, 10, 10), 3);
		Assert.EndsWith("pour 2 creeper " + level + "\n", Trace(tower));
		// The trace window is drawn as a GUI box, its newlines shown as \n.
		Assert.Contains("gui box: started\\npour 1 creeper 5\\ntimer 900\\npour 2", Play.Screen());

		// saved halfway through the delay: the pours so far, "timer 870" on the stack, the timer, the place after the delay
		RunTo(gs, 45);
		Assert.Empty(Engine.exceptions);
		Play.SaveAndLoad();
		Assert.NotSame(gs, GameSpace.instance);
		gs = GameSpace.instance;
		tower = Assert.Single(gs.crplTowers);
		// Loading may spend frames, but must land before pour 3 at frame 61 (31 + 30).
		Assert.InRange(gs.updateCount, 45, 59);
		RunTo(gs, 61);
		// The trace log starts empty after loading; 870 is the timer read at frame 31, 30 frames
		// after 900 was set, kept on the saved stack.
		Assert.Equal("timer 870\npour 3 creeper " + tower.GetCrplCore(0).GetVar("level").GetString() + "\n", Trace(tower));
		Assert.Empty(Engine.exceptions);
	}

	private const string LANGUAGE = @"# The language, traced once: functions, loops, lists, strings, variables.
once
	ShowTraceLog
	""squares"" @Squares(4) Trace2             # warp: 4 @Squares, a function defined further down
	->i(0)                                   # 0 ->i
	while <-i 10 lt repeat                   # break leaves at 3
		if(eq(<-i, 3)) break endif
		<-i 1 add ->i
	endwhile
	Trace2(""i"" <-i)
	2 0 do 2 0 do I J concat Trace loop loop  # I the inner index, J the outer
	2 0 do 5 0 do I 1 eq if break endif loop I Trace loop
	2 0 do @firstover(5) I CONCAT Trace loop  # a return from inside a loop leaves the caller's I
	""a b,c"" "" ,"" Split ->parts
	<-parts GetListCount <-parts 2 GetListElement Concat Trace
	""x"" -?x Trace2
	7 ->x -?x --x -?x Concat Trace
	42 ""name"" ->! ""name"" <-! ""name"" -?! Trace2
	( -1.5 2 mul ) 0.25 add Trace            # a parenthesis after a space only groups
	1 if ""yes"" else ""no"" endif 0 if ""yes"" else ""no"" endif Trace2
	7 0 div 7 0 mod Trace2                   # an integer divided by 0 gives the float result
endonce

:Squares    # n -- the list of the squares of 0..n-1
	->n
	CreateList ->list
	<-n 0 do
		<-list I I mul AppendToList
	loop
	<-list

:FirstOver  # limit -- the first square over limit
	->limit
	10 0 do
		I I mul <-limit gt if
			I I mul return
		endif
	loop
	-1
";

	[Fact]
	public void ScriptsRunAsTheirBlocksFunctionsAndVariablesSay()
	{
		// The counter runs on its own tower so its 600 lines stay out of the language trace.
		GameSpace gs = Play.Project(true, "Language.crpl", LANGUAGE, "Count.crpl", "once 600 0 do I Trace loop endonce");
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Language.crpl");
		CRPLTowerManager counter = Play.PlaceTower(20, 10, "Count.crpl");
		Launch();
		Play.Run("frames 3");
		Assert.Equal("squares [0,1,4,9]\ni 3\n00\n10\n01\n11\n0\n1\n90\n91\n3c\nx 0\n10\n42 1\n-2.75\nyes no\nInfinity NaN\n", Trace(tower));
		string[] lines = Trace(counter).TrimEnd('\n').Split('\n');
		// The trace keeps only its last 512 lines: of 0..599 those are 88 (600 - 512) to 599.
		Assert.Equal(512, lines.Length);
		Assert.Equal("88", lines[0]);
		Assert.Equal("599", lines[511]);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void InputVariablesHaveTheirDefaultsUnlessATowerSetsThemAndTheMapKeepsBoth()
	{
		GameSpace gs = Play.Project(true, "Amount.crpl", "$amount:5\n$label:\"pour size\"\nonce ShowTraceLog <-label <-amount Trace2 endonce\n");
		CRPLTowerManager first = Play.PlaceTower(10, 10, "Amount.crpl");
		CRPLTowerManager second = Play.PlaceTower(20, 10, "Amount.crpl");
		CrplCore core = second.GetCrplCore(0);
		// Input variables are listed in the order the script declares them.
		Assert.Equal(new[] { "amount", "label" }, core.inputVars.Keys);
		Assert.Equal(5, core.inputVars["amount"].GetInt());
		Assert.Equal("pour size", core.inputVars["label"].GetString());
		// Only the second tower gets 9; the first keeps the default 5.
		core.setInputVars["amount"] = new CrplCore.Data(9);
		core.Compile();
		Launch();
		Play.Run("frames 2");
		Assert.Equal("pour size 5\n", Trace(first));
		Assert.Equal("pour size 9\n", Trace(second));

		// the map, saved in the project and put among the finalized worlds, played from My Sector: the scripts and the
		// tower's value come from the map
		Play.Save();
		string project = GameSpace.GetWorldEditorDir();
		Directory.CreateDirectory(FileManager.GetFinalizedDir() + "CrplMap");
		File.Copy(FileManager.GetWorldEditorSaveFile(project), FileManager.GetFinalizedDir() + "CrplMap/CrplMap.cw3");
		// With the project's scripts folder gone, the played map can only take the scripts from
		// its own file.
		Directory.Delete(project + "/scripts", true);
		Play.Start("Gal:999", false);
		Play.Run("frames 3", "gui Play", "frames 3");
		gs = GameSpace.instance;
		// The map plays as a finalized world, not as a project being edited.
		Assert.Null(GameSpace.GetWorldEditorDir());
		Assert.Equal(2, gs.crplTowers.Count);
		Play.Run("frames 2");
		Assert.Equal(new[] { 5, 9 }, gs.crplTowers.Select(t => t.GetCrplCore(0).GetVar("amount").GetInt()).OrderBy(a => a));
		// The once blocks do not run again in the played map, so no tower traces anything.
		Assert.All(gs.crplTowers, t => Assert.Equal("", Trace(t)));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AScriptThatDoesNotCompileShowsTheLineInItsTraceAndTheGameGoesOn()
	{
		string[][] cases = new string[][]
		{
			new[] { "Unclosed.crpl", "once\n\t\"a\" Trace\nendonce\nif\n\t\"b\" Trace\n", "line 4: 'if' is not closed" },
			new[] { "Unknown.crpl", "1 2 add\n\tfoo Trace\n", "line 2: unknown word 'foo'" },
			new[] { "Number.crpl", "# a number\n1.2.3 Trace", "line 2: bad number '1.2.3'" },
			new[] { "Repeat.crpl", "while 1\nendwhile", "line 2: 'endwhile' without 'repeat': 'while' of line 1 is still open" },
			new[] { "Break.crpl", "\"x\" Trace\nbreak", "line 2: 'break' outside a loop" },
			new[] { "Call.crpl", "@nowhere", "line 1: function 'nowhere' is not defined" },
			new[] { "Func.crpl", "1 if\n:f\nendif", "line 1: 'if' is not closed before function 'f'" },
			new[] { "Twice.crpl", ":f\n:F", "line 2: function 'F' is defined twice" },
			new[] { "String.crpl", "\"abc\n", "line 1: string is not closed" },
			new[] { "Input.crpl", "$amount:", "line 1: input variable 'amount' needs a number or a \"string\" as its default" },
			new[] { "Warp.crpl", "Trace(\"a\"\n", "line 1: '(' is not closed" },
		};
		List<string> scripts = new List<string> { "Good.crpl", "<-n 1 add ->n" };
		foreach (string[] c in cases)
		{
			scripts.Add(c[0]);
			scripts.Add(c[1]);
		}
		GameSpace gs = Play.Project(true, scripts.ToArray());
		CRPLTowerManager good = Play.PlaceTower(4, 4, "Good.crpl");
		List<CRPLTowerManager> bad = new List<CRPLTowerManager>();
		for (int i = 0; i < cases.Length; i++)
		{
			// Five towers to a row, 4 cells apart: case 10 stands at (4,18).
			bad.Add(Play.PlaceTower(4 + 4 * (i % 5), 10 + 4 * (i / 5), cases[i][0]));
		}
		// No script of this name is in the project.
		CRPLTowerManager missing = Play.PlaceTower(4, 20, "Missing.crpl");
		Launch();
		Play.Run("frames 5");
		for (int i = 0; i < cases.Length; i++)
		{
			Assert.True(bad[i].showTraceWindow);
			Assert.Equal("ERROR: " + cases[i][0] + " " + cases[i][2] + "\n", Trace(bad[i]));
		}
		Assert.Equal("ERROR: Missing.crpl: script not found\n", Trace(missing));
		Assert.Contains("gui box: ERROR: Unknown.crpl line 2: unknown word 'foo'\\n", Play.Screen());
		// The broken scripts stop neither the frames nor Good, which added 1 to an unset n on each
		// of 5 frames.
		Assert.Equal(5, gs.updateCount);
		Assert.Equal(5, good.GetCrplCore(0).GetVar("n").GetInt());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AwakeRunsWhenATowerIsPlacedOrCreatedAndDestroyedWhenItGoes()
	{
		GameSpace gs = Play.Project(true, "Moments.crpl", @"<-frames 1 add ->frames
<-frames 3 eq if Self 0 Destroy endif
:awake
	ShowTraceLog ""awake"" Trace
:destroyed
	CurrentCoords 7 SetCreeper
	AddScriptToUnit(CreateUnit(""CRPLCORE"" 20 10) ""Child.crpl"")
", "Child.crpl", ":awake ShowTraceLog \"child awake\" Trace");
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Moments.crpl");
		Play.Run("frames 1");
		Assert.Equal("awake\n", Trace(tower));
		// awake ran when the tower was placed, before LAUNCH, while the main body had not run:
		// frames is still 0.
		Assert.Equal(0, tower.GetCrplCore(0).GetVar("frames").GetInt());
		Launch();
		Play.Run("frames 2");
		// Two frames in, frames is 2 and the tower still stands.
		Assert.Equal(0f, Creeper(gs, 10, 10));
		Play.Run("frames 1");
		Assert.True(tower.destroyed);
		Assert.Equal(7f, Creeper(gs, 10, 10), 3);
		// The destroyed tower is off the list; the one left is the child made by :destroyed at
		// (20,10).
		CRPLTowerManager child = Assert.Single(gs.crplTowers);
		Assert.Equal(20, child.gameSpaceX);
		Assert.Equal("child awake\n", Trace(child));
		Play.Run("frames 2");
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ATowerShowsItsImageTextAndMessageDialogAndTheyStayAfterSaveAndLoad()
	{
		GameSpace gs = Play.Project(true, "Looks.crpl", @"once
	SetImage(Self ""main"" ""Custom0"")
	SetImageColor(Self ""main"" 255 0 0 51)
	SetText(""Ready?"")
	ShowMessageDialog(""Start the pour?"" ""Yes"" ""No"")
endonce
:ShowMessageDialogCallback
	->answer
	SetText(Concat(""answer "" <-answer))
");
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Looks.crpl");
		Launch();
		Play.Run("frames 2");
		CustomImageManager image = tower.GetImageData("main").go.GetComponent<CustomImageManager>();
		// SetImageColor takes 0-255 channels: 51 / 255 = 0.2 alpha.
		Assert.Equal(new Color(1f, 0f, 0f, 0.2f), image.color);
		// The image is keyed upper-cased, "Custom0" as "CUSTOM0"; the mesh's uv[1] is that rect's
		// corner.
		Rect uvs = gs.customImages.uvsDict["CUSTOM0"];
		Assert.Equal(new Vector2(uvs.x, uvs.y), image.GetComponent<MeshFilter>().mesh.uv[1]);
		Assert.Equal("Ready?", tower.text);
		GameObject panel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
		Assert.True(panel.activeSelf);
		Assert.Equal("Start the pour?", panel.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		Assert.Equal("Yes", panel.transform.Find("InfoOKButton/Label").GetComponent<UILabel>().text);
		Play.Run("press CRPLInfoPanel/InfoOKButton", "frames 2");
		Assert.False(panel.activeSelf);
		// The OK button passes 0 to the callback.
		Assert.Equal("answer 0", tower.text);

		Play.SaveAndLoad();
		tower = Assert.Single(GameSpace.instance.crplTowers);
		Assert.Equal("answer 0", tower.text);
		Assert.Equal(new Color(1f, 0f, 0f, 0.2f), tower.GetImageData("main").go.GetComponent<CustomImageManager>().color);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void GameLoadedRunsOnceWhenASavedGameIsLoaded()
	{
		GameSpace gs = Play.Project(true, "Loaded.crpl", ":gameloaded ShowTraceLog \"gameloaded\" Trace");
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Loaded.crpl");
		Launch();
		Play.Run("frames 5");
		// No :gameloaded before any load; it runs once after one.
		Assert.Equal("", Trace(tower));
		Play.SaveAndLoad();
		tower = Assert.Single(GameSpace.instance.crplTowers);
		Play.Run("frames 5");
		Assert.Equal("gameloaded\n", Trace(tower));
		Assert.Empty(Engine.exceptions);
	}
}
