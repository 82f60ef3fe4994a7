/*
 * Each test drives the game through Play: Start opens a scene by name, with an optional number
 * after a colon, and Run, Output and Screen send input (frames, click, press, gui, type, set) and
 * read back the log and the screen's text. Then it checks the game's static state through
 * SectorManager.instance, SystemManager.instance, GalaxySpace.instance and GameSpace. The helpers
 * turn a world object into a screen click through the camera that shows it, find stars by name,
 * and list a system's planets in a fixed order. Stores are cleared around every test, so results
 * don't depend on test order. Play.Start(name, false) reopens a scene after a test has written
 * data, and the data is expected to show there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The campaign map (Gal: the hub, generated sectors, the story sector, My Sector), the older Galaxy map and the story
// screens, each started by name as the player starts them.
public class GalTests : IDisposable
{
	// Each test starts as a new run of the program (the hub, empty stores), and leaves no stores behind.
	public GalTests()
	{
		// xUnit makes a new instance of this class for every test, so this runs before each one.
		ClearStores();
	}

	public void Dispose()
	{
		// Runs after each test, so stores written here, such as a won mission or a freed
		// inhibitor, never reach the next test.
		ClearStores();
	}

	private static void ClearStores()
	{
		Play.ForgetStores();
		// GalaxySpace keeps its sector in static fields, and the Galaxy map test leaves sectorUID
		// at 5. Without this reset, a later "Galaxy" start would open in that sector.
		GalaxySpace.sectorUID = 0;
		GalaxySpace.wormHoleEntry = false;
	}

	private static bool OnScreen(Transform t, Camera cam = null)
	{
		// WorldToScreenPoint gives pixels from the bottom-left corner, and both edges count as on
		// screen. Without a camera, Camera.main is used.
		Vector3 p = (cam ?? Camera.main).WorldToScreenPoint(t.position);
		return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
	}

	// The player's click on a world object on screen, through the camera that shows it.
	private static string Click(Camera cam, Transform t)
	{
		Vector3 p = cam.WorldToScreenPoint(t.position);
		// Asserting the point is on screen makes a test fail at the click itself, not later with a
		// click that hit nothing.
		Assert.InRange(p.x, 0f, Screen.width);
		Assert.InRange(p.y, 0f, Screen.height);
		// Rounds to the nearest pixel, so a star at (319.6, 200.2) becomes "click 320 200".
		return "click " + (int)Math.Round(p.x) + " " + (int)Math.Round(p.y);
	}

	private static StarManager Star(string name)
	{
		// Gives null when no star has that name, and the first match if two share it.
		return SectorManager.instance.stars.Find(s => s.starName == name);
	}

	private static Camera SectorCamera
	{
		// The sector map is drawn by its own camera, so stars on it must be clicked through this
		// one and not through Camera.main.
		get { return SectorManager.instance.sectorCamera; }
	}

	private static List<PlanetManager> Planets()
	{
		List<PlanetManager> list = new List<PlanetManager>();
		foreach (GalObjectManager gom in SystemManager.instance.galObjects)
		{
			if (gom is PlanetManager)
			{
				list.Add((PlanetManager)gom);
			}
		}
		// An ordinal sort by GUID makes Planets()[0] the same planet on every run. It also puts
		// "Carcere" before "Tempus", which the story test relies on. Note that ordinal order puts
		// "100_0_10" before "100_0_2".
		list.Sort((a, b) => string.CompareOrdinal(a.GUID, b.GUID));
		return list;
	}

	// Clicks a planet and runs frames until the ship orbits it.
	private static void FlyTo(PlanetManager planet)
	{
		Play.Run(Click(Camera.main, planet.transform));
		// Gives up after 300 frames; the Assert.Same after it then fails with the planet not
		// reached.
		for (int i = 0; i < 300 && SystemManager.instance.currentGalObject != planet; i++)
		{
			Play.Run("frames 1");
		}
		Assert.Same(planet, SystemManager.instance.currentGalObject);
	}

	[Fact]
	public void HubShowsItsSectorsAndJumpsThroughAReachableWormholeButNotALockedOne()
	{
		Play.Start("Gal");
		Play.Run("frames 2");
		List<string> names = SectorManager.instance.stars.ConvertAll(s => s.starName);
		// "Gal" with no number opens the hub, and its stars come in this order.
		Assert.Equal(new[] { "Origin", "Arc Eternal", "Alpha Sector", "Prospector Zone", "Tormented Space", "Colonial Space", "My Sector" }, names);
		Assert.True(SectorManager.instance.active);
		Assert.Same(Star("Origin"), SectorManager.instance.currentStar);
		Assert.Contains("text StarTitle: Prospector Zone\n", Play.Screen());

		// Colonial Space is locked: the click still picks it as the star under the mouse, but only
		// an error beep follows and no info panel opens.
		string log = Play.Output(Click(SectorCamera, Star("Colonial Space").transform), "frames 2");
		Assert.Same(Star("Colonial Space"), SectorManager.instance.GetStarUnderMouse());
		Assert.Contains("Audio: play errorBeep", log);
		Assert.Null(GameObject.Find("InfoPanel"));

		// A reachable star asks for confirmation in the info panel. Pressing OK and running 15
		// frames completes the jump.
		Play.Run(Click(SectorCamera, Star("Prospector Zone").transform), "frames 2");
		Assert.StartsWith("Jump to the 'Prospector Zone'", GameObject.Find("UI Root (2D)/InfoPanel/InfoMessage").GetComponent<UILabel>().text);
		Play.Run("press InfoOKButton", "frames 15");
		Assert.Equal(SectorManager.PROSPECTOR_SECTOR, SectorManager.ID);
		Assert.Equal(200, SectorManager.instance.stars.Count);
		// The jumped-to sector's first star has the GUID "100_0", the same number the next test
		// passes as "Gal:100".
		Assert.Equal("100_0", SectorManager.instance.currentStar.GUID);
		Assert.Equal("100_0", SystemManager.instance.GUID);
		Assert.NotEmpty(Planets());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void GeneratedSectorLaunchesAPlanetsMissionAndShowsItSecuredAfterAWin()
	{
		Play.Start("Gal:100");
		Play.Run("frames 60");
		// A numbered sector opens on its system view, not on the sector map, and without the first
		// sector's instructions.
		Assert.False(SectorManager.instance.active);
		Assert.DoesNotContain("Sector0InstructionsLabel", Play.Screen());
		// The system's warp inhibitor: winning there frees the system (its GUID goes with the launch).
		PlanetManager planet = (PlanetManager)SystemManager.instance.GetGalObjectByGUID(SystemManager.instance.inhibitorPlanetGUID);
		Assert.StartsWith("100_0_", planet.GUID);
		Assert.True(planet.transform.Find("IconInhibitor").renderer.enabled);
		FlyTo(planet);

		Play.Run("press StartMissionButton");
		// The title has the form sector name, "S" plus the star GUID, then the planet name.
		Assert.Equal("Prospector Zone : S100_0 : " + planet.planetName, GameSpace.mapTitleToApply);
		Assert.Equal("100_0", GameSpace.systemGUIDToUninhibit);

		// Launched and left, the mission keeps an auto save: the planet shows it in progress, and Start offers its slots
		// with the time each was saved.
		Play.Run("frames 20", "press CN1Button", "frames 2", "click " + Screen.width / 2 + " " + Screen.height / 2, "frames 3", "press LaunchButton", "frames 30");
		// Leaving through the menu needs the confirmation; 20 frames later Gal is loaded again.
		Play.Run("press MenuButton", "frames 1", "press MenuLeaveWorldButton", "frames 1", "press InfoOKButton", "frames 20");
		// Gal was loaded again, so the planet is found anew by its GUID instead of using the
		// object from before.
		planet = (PlanetManager)SystemManager.instance.GetGalObjectByGUID(planet.GUID);
		Assert.True(planet.inProgress);
		Assert.Same(planet, SystemManager.instance.currentGalObject);
		Play.Run("press StartMissionButton");
		Assert.True(UberFind.Find("UI Root (2D)", "LoadHUD").activeSelf);
		// The auto slot's label carries its save time as year-month-day hours:minutes:seconds.
		Assert.Matches(@"button LoadSlotAutoButton: \d{4}-\d\d-\d\d \d\d:\d\d:\d\d\n", Play.Screen());
		// Slot 0 stays disabled because the stores were cleared and nothing was saved there.
		Assert.False(UberFind.Find("UI Root (2D)", "LoadSlot0Button").GetComponent<UIButton>().isEnabled);

		// The mission, loaded from its auto save, is won; back in Gal the planet shows secured, its star counts it, and the
		// system is no longer inhibited: the next star can be warped to.
		Play.Run("press LoadSlotAutoButton", "frames 20");
		Assert.Equal("Game", Engine.loadedLevel);
		// Loops over a copy of the emitter list, so destroying units while iterating does not
		// depend on that list staying unchanged.
		foreach (EmitterManager e in GameSpace.instance.emitters.ToArray())
		{
			e.DestroyUnit(true, 1f, false);
		}
		// With every emitter and the first inhibitor destroyed, the mission is won, and two frames
		// later the Results scene is loaded.
		GameSpace.instance.inhibitors[0].DestroyUnit(true, 1f, false);
		Play.Run("frames 2");
		Assert.Equal("Results", Engine.loadedLevel);
		Play.Run("frames 1");
		Assert.Empty(Engine.exceptions);
		// The false keeps the stores that the win wrote.
		Play.Start("Gal:100", false);
		Play.Run("frames 2");
		planet = (PlanetManager)SystemManager.instance.GetGalObjectByGUID(planet.GUID);
		Assert.True(planet.secured);
		Assert.False(planet.inProgress);
		Assert.NotNull(planet.transform.Find("PlanetSecuredIndicator(Clone)"));
		Assert.Equal(1, SystemStats.GetData("100_0").completedCount);
		// After 35 frames the sector map is open and has scrolled to the current star.
		Play.Run("press SectorButton", "frames 35");
		StarManager home = SectorManager.instance.currentStar;
		// Takes the first path from home that leads to a different star. Winning at the inhibitor
		// is what makes that star reachable.
		Assert.True(home.paths.Find(p => p.GetOtherEnd(home) != home).GetOtherEnd(home).IsStarReachable());
		Assert.Empty(Engine.exceptions);
	}

	private static string Label(string parent)
	{
		// Reads the text of the child named "Label" under the named object in the 2D UI.
		return UberFind.Find("UI Root (2D)", parent).transform.Find("Label").GetComponent<UILabel>().text;
	}

	[Fact]
	public void StorySectorOpensFromItsDataWithShieldedPlanetsLockedUntilTheirKeysAreFound()
	{
		Play.Start("Gal:1");
		Play.Run("frames 30");
		// "Gal:1" opens the story sector from its data, with 9 stars and the player at "story_0".
		Assert.Equal(9, SectorManager.instance.stars.Count);
		Assert.Equal("story_0", SectorManager.instance.currentStar.GUID);
		List<PlanetManager> planets = Planets();
		Assert.Equal(new[] { "Carcere", "Tempus" }, planets.ConvertAll(p => p.planetName));
		PlanetManager carcere = planets[0];
		PlanetManager tempus = planets[1];
		Assert.True(carcere.shielded);
		Assert.False(tempus.shielded);
		Assert.Equal("Carcere", SystemManager.instance.inhibitorPlanetGUID);
		Assert.True(UberFind.Find("UI Root (2D)", "ReplayPreludeButton").activeSelf);

		// Clicking the sun is a warp attempt, and it stays locked while the inhibitor planet
		// Carcere is not won.
		string log = Play.Output(Click(Camera.main, SystemManager.instance.sun.transform), "frames 1");
		Assert.Equal("Warping currently locked!", Label("SystemMessageLine"));
		Assert.Contains("Audio: play EntryPointLocked", log);

		FlyTo(carcere);
		Assert.Equal("Planet is shielded. Keys needed from planet(s):\n[ff7f7f]Tempus", Label("SystemMessage"));
		// Cleared first, so the null after the press shows the shielded planet launched nothing.
		GameSpace.mapTitleToApply = null;
		log = Play.Output("press StartMissionButton", "frames 15");
		Assert.Contains("Audio: play EntryPointLocked", log);
		Assert.Null(GameSpace.mapTitleToApply);
		// The press left the player in Gal instead of loading a mission.
		Assert.Equal("Gal", Engine.loadedLevel);

		FlyTo(tempus);
		Play.Run("press StartMissionButton");
		Assert.Equal("Arc Eternal : Tempus : Tempus", GameSpace.mapTitleToApply);
		// Tempus is not the inhibitor planet, so no system is queued to be uninhibited.
		Assert.Null(GameSpace.systemGUIDToUninhibit);

		// Tempus won, its shield key found: Carcere's shield is down.
		ArtifactStats.SetData(new ArtifactStats.ArtifactData(ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY, SystemManager.Tempus_ShieldKey, "Tempus", 0, "Tempus", 1));
		Play.Start("Gal:1", false);
		Play.Run("frames 2");
		Assert.False(Planets()[0].shielded);

		Play.Run("press ReplayPreludeButton", "frames 1");
		Assert.Equal("Prelude", Engine.loadedLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AlphaSectorOpensFromItsDataWithEveryStarsSystem()
	{
		Play.Start("Gal:500");
		Play.Run("frames 30");
		// "Gal:500" opens Alpha Sector, whose 28 stars are all secured and each has a resource
		// named GUID + "_system".
		Assert.Equal(28, SectorManager.instance.stars.Count);
		foreach (StarManager star in SectorManager.instance.stars)
		{
			Assert.True(star.secured);
			Assert.NotNull(Resources.Load(star.GUID + "_system"));
		}
		StarManager current = SectorManager.instance.currentStar;
		Assert.Equal("alpha_pilotone", current.GUID);
		PlanetManager planet = Planets()[0];
		// Planet GUIDs there are the star's GUID followed by "_0" and so on.
		Assert.Equal(current.GUID + "_0", planet.GUID);
		FlyTo(planet);
		Play.Run("press StartMissionButton");
		Assert.Equal("Alpha Sector : pilotone : " + planet.planetName, GameSpace.mapTitleToApply);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ShipWarpsOnlyToReachableStarsAndTheMainMenuButtonKeepsWhereItIs()
	{
		Play.Start("Gal:200");
		Play.Run("frames 2");
		// InhibitorTotal counts freed inhibitors, which is 0 in a fresh run.
		Assert.Equal("0", UberFind.Find("UI Root (2D)", "InhibitorTotal").GetComponent<UILabel>().text);
		// The system's inhibitor is beaten (CRPL SETSYSTEMINHIBITED): its star is secured, its neighbours reachable.
		InhibitedManager.SetInhibited("200_0", false);
		Play.Start("Gal:200", false);
		// The restart alone, with no frames run, already shows the freed system in the total.
		Assert.Equal("1", UberFind.Find("UI Root (2D)", "InhibitorTotal").GetComponent<UILabel>().text);
		// The sector map opens and scrolls to the current star in a second.
		Play.Run("frames 30", "press SectorButton", "frames 35");
		Assert.True(SectorManager.instance.active);
		StarManager home = SectorManager.instance.currentStar;
		StarManager next = home.paths.Find(p => p.GetOtherEnd(home) != home).GetOtherEnd(home);
		// The star picked here is on screen, has no direct path to home and is not reachable, so
		// warping there must be refused.
		StarManager far = SectorManager.instance.stars.Find(s => s != home && !s.HasPathToStar(home) && !s.IsStarReachable() && OnScreen(s.transform, SectorCamera));
		Assert.True(next.IsStarReachable());

		string log = Play.Output(Click(SectorCamera, far.transform), "frames 2");
		Assert.Same(far, SectorManager.instance.GetStarUnderMouse());
		Assert.Contains("Audio: play errorBeep", log);
		Assert.True(SectorManager.instance.active);
		// No warp target was set, so the ship never started a warp.
		Assert.Null(SystemManager.instance.ship.warpGUID);

		// 90 frames are enough for the warp to finish and the system view to come back.
		log = Play.Output(Click(SectorCamera, next.transform), "frames 90");
		Assert.Contains("Audio: play GalShipWarp", log);
		Assert.False(SectorManager.instance.active);
		Assert.Same(next, SectorManager.instance.currentStar);
		Assert.Equal(next.GUID, SystemManager.instance.GUID);
		Assert.Equal(next.starName, UberFind.Find("UI Root (2D)", "InfoBarSystemLabel").GetComponent<UILabel>().text);

		PlanetManager planet = Planets()[0];
		FlyTo(planet);

		// The main menu button leaves Gal. The restart after it checks that star, system and ship
		// target were all kept.
		Play.Run("press MainMenuButton", "frames 1");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Play.Start("Gal:200", false);
		Play.Run("frames 2");
		Assert.Equal(next.GUID, SectorManager.instance.currentStar.GUID);
		Assert.Equal(next.GUID, SystemManager.instance.GUID);
		Assert.Equal(planet.GUID, SystemManager.instance.ship.targetGalObj.GUID);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MySectorCreatesWorldProjectsToEditAndPlaysFinalizedWorlds()
	{
		Play.Start("Gal:999");
		Play.Run("frames 2");
		string screen = Play.Screen();
		Assert.Contains("gui label: World Projects", screen);
		Assert.Contains("gui label: Finalized Worlds", screen);

		// Sizes are kept within 20-256.
		Play.Run("type 0 Moon", "frames 1", "type 1 300", "frames 1", "type 2 7", "frames 1", "gui CREATE", "frames 2");
		Assert.True(Directory.Exists(FileManager.GetWorldEditorBaseDir() + "Moon"));
		Assert.Equal(256, GameSpace.GAMESPACE_WIDTH);
		Assert.Equal(20, GameSpace.GAMESPACE_HEIGHT);
		screen = Play.Screen();
		Assert.Contains("gui label: Moon", screen);
		Assert.Contains("gui field #1: 256", screen);

		Assert.Empty(Engine.exceptions);

		// The Game scene takes it from here.
		Play.Run("gui Edit", "frames 1");
		// Edit hands the project's folder to the Game scene through GameSpace.
		Assert.Equal(FileManager.GetWorldEditorBaseDir() + "Moon", GameSpace.GetWorldEditorDir());

		// A three-byte file named Crater.cw3 in its own folder under the finalized directory is
		// enough for the list to show it.
		string world = FileManager.GetFinalizedDir() + "Crater/Crater.cw3";
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(world));
		File.WriteAllBytes(world, new byte[] { 1, 2, 3 });
		Play.Start("Gal:999", false);
		Play.Run("frames 2");
		screen = Play.Screen();
		Assert.Contains("gui label: Crater.cw3", screen);
		Assert.Contains("gui label: Post Score", screen);
		// Won, it may be uploaded: the form shows the upload licence to accept.
		MissionStats.SetData(SaveGameManager.CalculateMissionGUID(world), MissionStats.MissionStatus.COMPLETED, 5000);
		Play.Run("frames 1", "gui Upload", "frames 2");
		screen = Play.Screen();
		Assert.Contains("UPLOAD LICENCE", screen);
		Assert.Contains("gui toggle [ ] Accept License Agreement", screen);
		Play.Run("gui Cancel", "frames 1");
		Assert.Empty(Engine.exceptions);
		// A project goes once its deletion is confirmed, and the lists show again.
		Play.Run("gui Delete", "frames 2", "gui Yes", "frames 2");
		Assert.False(Directory.Exists(FileManager.GetWorldEditorBaseDir() + "Moon"));
		Assert.Contains("gui label: Crater.cw3", Play.Screen());
		Play.Run("gui Play", "frames 1");
		// Playing a finalized world clears the world-editor folder, so the Game scene does not
		// open it as a project.
		Assert.Null(GameSpace.GetWorldEditorDir());
	}

	// The 3D texts (the story lines) on the player's screen.
	private static string Text(string line)
	{
		// Builds the screen line of a story text object, in the form Play.Screen lists it.
		return "text PreludeText(Clone): " + line + "\n";
	}

	[Fact]
	public void PreludeTellsTheStoryThenAwakensInTheCampaignMap()
	{
		Play.Start("Prelude:1");
		Play.Run("frames 45");
		Assert.Contains(Text("The arc of the moral universe is long,"), Play.Screen());
		// After 1995 frames in all, the Awaken button is still hidden; it appears within the next
		// 60 frames along with the last line.
		Play.Run("frames 1950");
		Assert.False(UberFind.Find("UI Root (2D)", "AwakenButton").activeSelf);
		Play.Run("frames 60");
		Assert.Contains(Text("The sleeper awakens."), Play.Screen());
		Play.Run("press AwakenButton", "frames 2");
		Assert.Equal("Gal", Engine.loadedLevel);
		// Awakening opens Gal at the story sector's first star.
		Assert.Equal("story_0", SectorManager.instance.currentStar.GUID);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EpilogueShowsTheLogThenTheUpsellPanelWhoseButtonsGoToTheMenuOrTheSite()
	{
		Play.Start("Epilogue");
		Play.Run("frames 40");
		Assert.Contains(Text("Simulant Activity Log:  Dump 10/14"), Play.Screen());
		// The continue button stays hidden until the log has been shown; it is there about 370
		// frames in.
		Assert.False(UberFind.Find("UI Root (2D)", "ContinueButton").activeSelf);
		Play.Run("frames 330");
		Assert.Contains(Text("-- Log Ends --"), Play.Screen());
		Play.Run("press ContinueButton", "frames 1");
		Assert.True(UberFind.Find("UI Root (2D)", "UpsellPanel").activeSelf);
		// Continue swaps the epilogue panel for the upsell panel, and the skip button goes with
		// it.
		Assert.Null(GameObject.Find("EpiloguePanel"));
		Assert.False(UberFind.Find("UI Root (2D)", "SkipButton").activeSelf);
		Assert.Contains("OpenURL http://game-studio.example", Play.Output("press VisitKCButton"));
		Play.Run("press ReturnToGameButton", "frames 1");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void DemoScreenShowsItsTextThenContinuesToTheCampaignMapOrTheStudiosSite()
	{
		Play.Start("DemoScreen");
		// 260 frames are enough for both lines of the demo text to show.
		Play.Run("frames 260");
		string screen = Play.Screen();
		Assert.Contains(Text("The demo is complete..."), screen);
		Assert.Contains(Text("is in your capable hands!"), screen);
		Assert.Contains("OpenURL http://game-studio.example", Play.Output("press BuyButton"));
		Play.Run("press DemoButton", "frames 1");
		Assert.Equal("DemoScreen", Engine.loadedLevel);
		// The demo button stays in DemoScreen but removes every text from the screen.
		Assert.DoesNotContain("text ", Play.Screen());
		Play.Run("press ContinueButton", "frames 1");
		Assert.Equal("Gal", Engine.loadedLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void GalaxyMapFliesTheShipToAReachableWorldAndThroughTheWormholeToAnotherSector()
	{
		Play.Start("Galaxy");
		Play.Run("frames 2");
		GalaxySpace galaxy = GalaxySpace.instance;
		Assert.Equal(100, galaxy.worlds.Count);
		// The galaxy has 100 worlds, and none of them is cut off from the first.
		Assert.Empty(GalaxyPathFinder.GetMaroonedWorlds(galaxy.worlds[0], galaxy.worlds));
		WorldManager home = galaxy.currentWorld;
		Assert.True(home.wormholeMode);
		Play.Run("press InfoCloseButton");

		// Worlds next to a secured one (the wormhole) are reachable; the nearest other world on screen is not.
		Vector3 cam = Camera.main.transform.position;
		WorldManager next = galaxy.worlds.Find(w => w != home && home.HasPathToWorld(w) && OnScreen(w.transform));
		List<WorldManager> far = galaxy.worlds.FindAll(w => !w.IsWorldReachable());
		// Unreachable worlds are sorted by distance from the camera, so far[0] is the nearest one,
		// likely on screen; Click asserts it is.
		far.Sort((a, b) => (a.transform.position - cam).magnitude.CompareTo((b.transform.position - cam).magnitude));
		string log = Play.Output(Click(Camera.main, far[0].transform), "frames 2");
		Assert.Contains("Audio: play errorBeep", log);

		log = Play.Output(Click(Camera.main, next.transform), "frames 90");
		Assert.Contains("Audio: play GalaxyWorldSelected", log);
		Assert.Same(next, galaxy.ship.currentWorld);
		Assert.Same(next, galaxy.currentWorld);
		Assert.Equal("Sector: Parnos", UberFind.Find("UI Root (2D)", "InfoBarWorldLabel").GetComponent<UILabel>().text);

		// The navigation map's sector 5 (Juntos), clicked at its point (470,320) of the 640x480 map: the ship warps out
		// through the wormhole and the map loads that sector.
		Vector3 map = UICamera.mainCamera.WorldToScreenPoint(UberFind.Find("UI Root (2D)", "SectorHighlight").transform.position);
		// Screen y grows upward while the map's y grows downward, so y is map.y + 480 - 320. With
		// the map corner at (100, 50), this presses at (570, 210).
		log = Play.Output("press SectorHighlight " + (map.x + 470) + " " + (map.y + 480 - 320), "frames 60");
		Assert.Contains("Audio: play GalaxyShipExit", log);
		Assert.Equal(5, GalaxySpace.sectorUID);
		// Loading the new sector makes a new GalaxySpace instance.
		Assert.NotSame(galaxy, GalaxySpace.instance);
		Assert.Equal("Sector: Juntos", UberFind.Find("UI Root (2D)", "InfoBarWorldLabel").GetComponent<UILabel>().text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void GalaxyShipTravelsOnlyThroughSecuredWorlds()
	{
		Play.Start("Galaxy");
		Play.Run("frames 2", "press InfoCloseButton");
		GalaxySpace galaxy = GalaxySpace.instance;
		WorldManager home = galaxy.currentWorld;
		WorldManager a = null;
		WorldManager b = null;
		foreach (WorldManager w in galaxy.worlds)
		{
			foreach (WorldManager v in galaxy.worlds)
			{
				// Looks for a neighbour a of home and a world b next to a but not to home,
				// unreachable and on screen. The b == null check keeps the first pair found.
				if (b == null && v != home && home.HasPathToWorld(v) && w != v && v.HasPathToWorld(w) && !home.HasPathToWorld(w) && !w.IsWorldReachable() && OnScreen(w.transform))
				{
					a = v;
					b = w;
				}
			}
		}
		Assert.Null(GalaxyPathFinder.GetTravelPath(home, b));
		// b can't be reached, yet the search by ship links b back to home through a.
		Assert.Equal(new[] { b, a, home }, GalaxyPathFinder.FindNearestWorld(b, GalaxyPathFinder.WorldType.SHIP));

		// A mission won on a secures it: b beyond it is reachable, and the ship goes there by way of a.
		a.secured = true;
		Assert.Equal(new[] { b }, GalaxyPathFinder.FindNearestWorld(b, GalaxyPathFinder.WorldType.REACHABLE));
		Assert.Equal(new[] { home, a, b }, GalaxyPathFinder.GetTravelPath(home, b));
		Play.Run(Click(Camera.main, b.transform));
		List<WorldManager> visited = new List<WorldManager>();
		for (int i = 0; i < 150 && galaxy.currentWorld != b; i++)
		{
			Play.Run("frames 1");
			// Records each world the ship passes through, once and in order, until it arrives at b
			// or 150 frames pass.
			if (!visited.Contains(galaxy.ship.currentWorld))
			{
				visited.Add(galaxy.ship.currentWorld);
			}
		}
		Assert.Equal(new[] { home, a, b }, visited);
		Assert.Empty(Engine.exceptions);
	}
}
