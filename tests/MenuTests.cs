/*
 * Drives the Splash, MainMenu and KeyEntry scenes with Play's player commands and checks the
 * screen text, PlayerPrefs and the stats stores afterwards. Anything that must survive a run is
 * written through the menus or the stores. A later read must then come from disk, so the test
 * either uses Restart, which copies the data folder into a new one and starts without fresh data,
 * or calls Play.ForgetStores. Mission records written with MissionStats.SetData before a start
 * decide which mission buttons are enabled. Each test that starts a scene ends by asserting that
 * Engine.exceptions is empty.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The start, the main menu (mode, unlocks), settings, key bindings, the key screen, and the stats stores they read.
public class MenuTests
{
	// Quits, and starts a new run on what the old one left in its data folder.
	private static void Restart(string scene)
	{
		Engine.Quit();
		string from = Environment.GetEnvironmentVariable("CW3_DATA");
		// NewDataDir points CW3_DATA at the new folder, so `from` has to be read before this call.
		string to = Play.NewDataDir();
		// Directory.GetFiles lists only top-level files, so subfolders of the old data folder are
		// not carried over.
		foreach (string f in Directory.GetFiles(from))
		{
			File.Copy(f, System.IO.Path.Combine(to, System.IO.Path.GetFileName(f)));
		}
		// freshData false keeps the copied folder; Start still calls ForgetStores, so each store
		// reads its data again.
		Play.Start(scene, false);
	}

	/// <summary>
	/// Records WebMission0 to WebMission3 with the mode suffix as completed, with times 3000 to
	/// 3003; for example, ext "-s" and i 2 give "WebMission2-s" with time 3002.
	/// </summary>
	private static void MissionsWon(string ext, int score)
	{
		for (int i = 0; i < 4; i++)
		{
			MissionStats.SetData("WebMission" + i + ext, MissionStats.MissionStatus.COMPLETED, score, 3000 + i);
		}
	}

	[Fact]
	public void SplashGoesToTheMainMenuAfter120FramesOnEscapeOrWhenSkipped()
	{
		Play.Start("Splash");
		// Output captures what the commands print to the console, which is where the external call
		// shows up; after 119 frames the scene is still Splash.
		string log = Play.Output("frames 119", "send KongObject OnKongregateAPILoaded 7|bob|tok");
		Assert.Equal("Splash", Engine.loadedLevel);
		Assert.Contains("ExternalCall kongregate.stats.submit(Initialized, 1)", log);
		Assert.Equal("bob", GameObject.Find("KongObject").GetComponent<KongHandler>().username);
		// The 120th frame leaves Splash: the screen now shows the main menu's labels, with a total
		// score of 0 on fresh data.
		Play.Run("frames 1");
		string screen = Play.Screen();
		Assert.Contains("label GameVersion: 2.05 Web 1.03", screen);
		Assert.Contains("label TotalScoreLabel: 0", screen);

		Play.Start("Splash");
		// Escape does not wait for the 120 frames: six frames in, the main menu is loaded.
		Play.Run("frames 5", "key Escape", "frames 1");
		Assert.Equal("MainMenu", Engine.loadedLevel);

		// The no-splash checkbox counts once MenuApplyMiscButton applies it; after the restart one
		// frame reaches MainMenu.
		Play.Run("press SettingsButton", "press SettingsMiscButton", "set NoSplashScreenCheckbox true", "press MenuApplyMiscButton");
		Restart("Splash");
		Play.Run("frames 1");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ModeChoiceRefreshesTheButtonsFromThatModesRecords()
	{
		Play.NewDataDir();
		// Only survival records exist: in survival, four wins open Mission4 to Mission7 and
		// Mission8 stays disabled, while normal mode still has Mission4 disabled.
		MissionsWon("-s", 0);
		Play.ForgetStores();
		Play.Start("Splash", false);
		// 130 frames get past the splash's 120-frame wait.
		Play.Run("frames 130", "press MissionsButton");
		Assert.Contains("button Mission4Button (disabled)", Play.Screen());

		// The mode checkboxes work as a pair: setting survival clears normal, and the buttons are
		// rebuilt from the "-s" records.
		Play.Run("set SurvivalCheckbox true");
		Assert.Equal(MainMenu.MissionMode.SURVIVAL, MainMenu.instance.mode);
		string screen = Play.Screen();
		Assert.Contains("checkbox NormalCheckbox: [ ]", screen);
		Assert.Contains("button Mission7Button:", screen);
		Assert.Contains("button Mission8Button (disabled)", screen);

		Play.Run("set NormalCheckbox true");
		Assert.Equal(MainMenu.MissionMode.NORMAL, MainMenu.instance.mode);
		Assert.Contains("button Mission4Button (disabled)", Play.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void WonMissionsOpenTheNextFourAndShowTheirScoreAndTime()
	{
		Play.NewDataDir();
		MissionsWon("", 250);
		Play.ForgetStores();
		Play.Start("Splash", false);
		Play.Run("frames 130", "press MissionsButton");
		string screen = Play.Screen();
		// Four wins of 250 each add up to the total of 1000.
		Assert.Contains("label TotalScoreLabel: 1000", screen);
		Assert.Contains("button Mission7Button:", screen);
		Assert.Contains("button Mission8Button (disabled)", screen);
		// The button shows the score and the time, as 3002 frames divided by 30 and formatted by
		// GetTimeString.
		Assert.Contains("button Mission2Button: 250 / " + GameSpace.GetTimeString(3002 / 30f, false), screen);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AppliedSettingsAreReadBackAfterARestart()
	{
		Play.Start("Splash");
		// Each setting is committed by its own control: the slider by a press after its value is
		// set, the misc checkbox by MenuApplyMiscButton.
		Play.Run("frames 130", "press SettingsButton", "press SettingsSoundButton",
			"set MusicVolumeSlider 0.3", "press MusicVolumeSlider",
			"press SettingsMiscButton", "set NoTagsCheckbox true", "press MenuApplyMiscButton");

		Restart("Splash");
		Play.Run("frames 130", "press SettingsButton");
		string screen = Play.Screen();
		Assert.Contains("slider MusicVolumeSlider: 0.3", screen);
		Assert.Contains("checkbox NoTagsCheckbox: [x]", screen);
		// A checkbox that was never touched reads back unchecked.
		Assert.Contains("checkbox NoPauseButtonCheckbox: [ ]", screen);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ARebindingIsKeptAndTakesTheKeyFromTheActionThatHadIt()
	{
		Play.Start("Splash");
		// a_KeyEntry is the MoveMapUp row; S belongs to MoveMapDown, so the key catcher names that
		// action before Apply.
		Play.Run("frames 130", "press SettingsButton", "press SettingsKeysButton",
			"press a_KeyEntry/PrimaryButton", "key S", "frames 1");
		Assert.Contains("label KeyCatcherDuplicateLabel: KEY ALREADY USED BY: MoveMapDown", Play.Screen());
		Play.Run("press KeyCatcherApplyButton");

		Restart("Splash");
		Play.Run("frames 130");
		Assert.Equal(KeyCode.S, InputManager.GetKeyMapping("MoveMapUp").primaryKey);
		// Applying moves S away: MoveMapDown is left with KeyCode.None.
		Assert.Equal(KeyCode.None, InputManager.GetKeyMapping("MoveMapDown").primaryKey);
		Assert.Equal("S", UberFind.Find("UI Root (2D)", "a_KeyEntry").transform.Find("PrimaryButton").Find("Label").GetComponent<UILabel>().text);

		// Actions of one context may share a key: binding the Forge to 1 leaves it to the Collector and Pulse Cannon.
		Play.Run("press SettingsButton", "press zt_KeyEntry/PrimaryButton", "key Alpha1", "frames 1");
		// An empty duplicate label means Alpha1 raises no conflict for BuildForge.
		Assert.Equal("", UberFind.Find("UI Root (2D)", "KeyCatcherDuplicateLabel").GetComponent<UILabel>().text);
		Play.Run("press KeyCatcherApplyButton");
		Assert.Equal(KeyCode.Alpha1, InputManager.GetKeyMapping("BuildForge").primaryKey);
		Assert.Equal(KeyCode.Alpha1, InputManager.GetKeyMapping("BuildCollector").primaryKey);
		Assert.Equal(KeyCode.Alpha1, InputManager.GetKeyMapping("BuildPulseCannon").primaryKey);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void KeyScreenTakesTheLicenceThenRefusesEveryKey()
	{
		Play.Start("KeyEntry");
		Play.Run("frames 1");
		// With no accepted licence in the settings, the licence screen comes first.
		Assert.Contains("gui field #0: LICENCE AGREEMENT", Play.Screen());
		Play.Run("gui \"I AGREE\"", "frames 2");
		// Agreeing writes LicenseAccepted into the "GameSettings" PlayerPrefs string as XML.
		Assert.Contains("<LicenseAccepted>True</LicenseAccepted>", PlayerPrefs.GetString("GameSettings"));
		Assert.Contains("gui box: Product Key", Play.Screen());
		Assert.DoesNotContain("Invalid Key.", Play.Screen());

		// The whole dashed key is typed into field set0 and spreads over the five fields, so set4
		// holds the last group.
		Play.Run("type set0 ABCD-EFGH-IJKL-MNOP-QRST", "frames 1", "gui \"Enter Key\"", "frames 2");
		string screen = Play.Screen();
		Assert.Contains("gui field set4: QRST", screen);
		Assert.Contains("gui label: Invalid Key.  Double check the key and try again.", screen);

		// A new run: the key screen reads the accepted licence from the settings.
		GameSettings.licenseAccepted = false;
		Play.Start("KeyEntry", false);
		Play.Run("frames 1");
		Assert.Contains("gui box: Product Key", Play.Screen());
		Assert.DoesNotContain("Invalid Key.", Play.Screen());
		// An empty key is refused as well: the scene stays KeyEntry and FileManager.GetKey stays
		// empty.
		Play.Run("gui \"Enter Key\"", "frames 2");
		Assert.Contains("gui label: Invalid Key.  Double check the key and try again.", Play.Screen());
		Assert.Equal("KeyEntry", Engine.loadedLevel);
		Assert.Equal(string.Empty, FileManager.GetKey());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MissionStatsKeepTheBestAndTheLastWinAcrossARestart()
	{
		Play.NewDataDir();
		// First win 500 in 900, then 300 in 600: the best score stays 500, the best time drops to
		// 600, the last fields hold 300 and 600, and playCount is 2.
		MissionStats.SetData("M", MissionStats.MissionStatus.COMPLETED, 500, 900);
		MissionStats.SetSubmittedScore("M", true);
		MissionStats.SetData("M", MissionStats.MissionStatus.COMPLETED, 300, 600);
		// With no time given, the record still counts as complete, and its completionTime is 0.
		MissionStats.SetData("Cheat", MissionStats.MissionStatus.COMPLETED, 200000000);
		// The assertions below read what the stores wrote, not their kept copies.
		Play.ForgetStores();

		MissionStats.MissionData m = MissionStats.GetData("M");
		Assert.Equal(new int[] { 500, 600, 300, 600, 2 }, new int[] { m.score, m.completionTime, m.lastScore, m.lastCompletionTime, m.playCount });
		Assert.True(m.lastPlayed > 0);
		// The 300/600 win, which had a better time, cleared the submitted flag set after the first
		// win.
		Assert.False(MissionStats.GetSubmittedScore("M"));
		Assert.True(MissionStats.IsMissionComplete("Cheat"));
		Assert.Equal(0, MissionStats.GetData("Cheat").completionTime);
		Assert.False(MissionStats.IsMissionComplete("Other"));
		// An unknown GUID is neither complete nor found.
		Assert.Null(MissionStats.GetData("Other"));

		MissionStats.SetSubmittedScore("M", true);
		// 400 and 700 beat neither the best score 500 nor the best time 600, and the flag set just
		// before survives.
		MissionStats.SetData("M", MissionStats.MissionStatus.COMPLETED, 400, 700);
		Assert.True(MissionStats.GetSubmittedScore("M"));
	}

	[Fact]
	public void ArtifactsAreCountedBySectorAndTypeAcrossARestart()
	{
		Play.NewDataDir();
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1, "a1", "Mass", 1, "g1", 100));
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1, "a2", "Mass", 2, "g2", 100));
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1, "a3", "Mass", 3, "g3", 200));
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY, "k1", "Key", 4, "g4", 100));
		// A second record with the id "k1" does not raise the count, which stays at 1 for sector
		// 100.
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY, "k1", "Key", 5, "g4", 100));
		Play.ForgetStores();

		// a3 is in sector 200, so only a1 and a2 count here.
		Assert.Equal(2, ArtifactStats.GetArtifactCount(100, ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1));
		Assert.Equal(0, ArtifactStats.GetArtifactCount(100, ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0));
		Assert.Equal(1, ArtifactStats.GetArtifactCount(100, ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY));
		Assert.Equal("g4", ArtifactStats.GetData("k1").gameGUID);
		Assert.Null(ArtifactStats.GetData("k2"));
	}
}
