/*
 * Tests for maps built from a GUID or a settings code, and for the previews that draw them. Create
 * turns a GUID into settings and runs CreateMap, and the tests compare the resulting terrain
 * arrays to show that one GUID always gives the same map. The settings code is checked by storing
 * it through WorldMachineManager in GameSettings, reading it back and rebuilding the map from it.
 * MapPreviewManager is tested twice: on a generated map, and on an LZMA-packed XML map file
 * written under Resources. Preview sets the global SectorManager.ID, and NewDataDir plus
 * GameSettings.Read reset settings before the tests that use them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Maps without a map file (ProceduralMap from a GUID or a settings code) and the previews of maps (GameMap).
public class MapTests
{
	/// <summary>
	/// CreateMap fills terrain, walls, units and the start cell, so callers read these only after
	/// it returns. The inhibitor flag defaults to false.
	/// </summary>
	private static ProceduralMap Create(string guid, bool inhibitor = false)
	{
		ProceduralMap map = new ProceduralMap(ProceduralMap.GetSettingsForGUID(guid, inhibitor));
		map.CreateMap();
		return map;
	}

	// From the main menu, Mission 0 and the tutorial load their GUID's maps, and Mission 0 again the same one.
	[Fact]
	public void MissionsFromTheMainMenuLoadTheirGuidsMaps()
	{
		Play.Mission0();
		// A copy of the levels, so the last assertion compares against the first load even if the
		// game reuses the array.
		int[] first = (int[])GameSpace.instance.terrain.terrain.Clone();
		Assert.Equal(Create("WebMission0").terrain, first);
		// The game space takes its width from the settings of the GUID it loaded.
		Assert.Equal(ProceduralMap.GetSettingsForGUID("WebMission0", false).mapWidth, GameSpace.GAMESPACE_WIDTH);
		Assert.NotEmpty(GameSpace.instance.emitters);
		// Leaving the world needs the info panel's OK, then a few frames for the main menu to
		// load.
		Play.Run("press MenuButton", "frames 1", "press MenuLeaveWorldButton", "frames 1", "press InfoOKButton", "frames 3");
		Play.Run("press MissionsButton", "frames 2", "press TutorialButton", "frames 20");
		Assert.Equal("WebMissionTutorial", GameSpace.instance.GUID);
		Assert.NotEqual(first, GameSpace.instance.terrain.terrain);
		Play.Run("press MenuButton", "frames 1", "press MenuLeaveWorldButton", "frames 1", "press InfoOKButton", "frames 3");
		Play.Run("press MissionsButton", "frames 2", "press Mission0Button", "frames 20");
		Assert.Equal(first, GameSpace.instance.terrain.terrain);
	}

	[Fact]
	public void OneGuidGivesOneMapAndTwoGuidsTwo()
	{
		ProceduralMap a = Create("WebMission0");
		ProceduralMap b = Create("WebMission0");
		ProceduralMap tutorial = Create("WebMissionTutorial");

		Assert.Equal(a.settings.mapWidth, a.GAMESPACE_WIDTH);
		Assert.Equal(a.settings.mapHeight, a.GAMESPACE_HEIGHT);
		Assert.Equal(a.terrain, b.terrain);
		// Units are compared as "name x,y:amt" strings, so both runs must place the same units in
		// the same order with the same amounts.
		Assert.Equal(a.units.Select(u => u.name + u.x + "," + u.y + ":" + u.amt), b.units.Select(u => u.name + u.x + "," + u.y + ":" + u.amt));
		Assert.NotEqual(a.settings.GetCode(), tutorial.settings.GetCode());
		Assert.NotEqual(a.terrain, tutorial.terrain);

		// the game's Terrain gets the levels (0 to 9, one texture each) and a theme of Terrain's
		Terrain terrain = new Terrain();
		// BuildTerrain copies the levels into the game's Terrain. The next lines check that all
		// ten levels 0 to 9 occur, and that the textures are one of Terrain's themes.
		a.BuildTerrain(terrain);
		Assert.Equal(a.terrain, terrain.terrain);
		Assert.All(terrain.terrain, level => Assert.InRange(level, 0, 9));
		Assert.Equal(10, terrain.terrain.Distinct().Count());
		Assert.Contains(Terrain.themeTextures, theme => theme.SequenceEqual(terrain.terrainTextures));
		Assert.Equal(a.terrain.Length, terrain.walls.Length);
	}

	[Fact]
	public void StartAreaIsFlatFreeAndFarFromTheEmitters()
	{
		foreach (string guid in new string[] { "WebMission0", "WebMissionTutorial", "100_7_2", "200_3_0" })
		{
			ProceduralMap map = Create(guid, true);
			int half = 8; // the start area: 17 cells a side
			// The start cell's level. Every cell within 8 of it must share this level and have no
			// wall; for startX 50 that is x 42 to 58.
			int level = map.terrain[map.startX + map.startY * map.GAMESPACE_WIDTH];
			for (int y = map.startY - half; y <= map.startY + half; y++)
			{
				for (int x = map.startX - half; x <= map.startX + half; x++)
				{
					Assert.Equal(level, map.terrain[x + y * map.GAMESPACE_WIDTH]);
					Assert.Equal(0, map.walls[x + y * map.GAMESPACE_WIDTH]);
				}
			}
			// Units are kept out of a 2-cell margin around that square, so |dx| and |dy| must not
			// both be 10 or less.
			Assert.DoesNotContain(map.units, u => Math.Abs(u.x - map.startX) <= half + 2 && Math.Abs(u.y - map.startY) <= half + 2);

			float diagonal = Mathf.Sqrt(map.GAMESPACE_WIDTH * map.GAMESPACE_WIDTH + map.GAMESPACE_HEIGHT * map.GAMESPACE_HEIGHT);
			Assert.NotEmpty(map.units.Where(u => u.name == "Emitter"));
			foreach (GameMap.MapUnit e in map.units.Where(u => u.name == "Emitter" || u.name == "Inhibitor"))
			{
				// Emitters and inhibitors sit at least half the diagonal from the start: on a
				// 100x100 map the diagonal is about 141.4, so the minimum distance is about 70.7.
				Assert.True(Mathf.Sqrt((e.x - map.startX) * (e.x - map.startX) + (e.y - map.startY) * (e.y - map.startY)) >= diagonal / 2);
			}
			Assert.All(map.units.Where(u => u.name == "Emitter"), e => Assert.True(e.amt > 0 && e.interval > 0));
		}
	}

	[Fact]
	public void InhibitedPlanetsHaveAnInhibitorAndProspectorPlanetsArtifacts()
	{
		// Only the inhibitor flag adds the single inhibitor. The 200_3_0 planet gets no prospector
		// artifacts, while 100_3_1 does.
		Assert.Single(Create("200_3_0", true).units, u => u.name == "Inhibitor");
		Assert.DoesNotContain(Create("200_3_0", false).units, u => u.name == "Inhibitor");
		Assert.DoesNotContain(Create("200_3_0").units, u => u.name == "ProspectorArtifact");

		GameMap.MapUnit[] artifacts = Create("100_3_1").units.Where(u => u.name == "ProspectorArtifact").ToArray();
		Assert.NotEmpty(artifacts);
		Assert.All(artifacts, a => Assert.InRange(a.type, (int)ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0, (int)ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE2));
	}

	[Fact]
	public void WorldMachineKeepsASettingsCodeThatGivesTheSameMap()
	{
		// A fresh data folder, so GameSettings.Read starts with no stored world machine code.
		Play.NewDataDir();
		GameSettings.Read();
		ProceduralMap.Settings settings = ProceduralMap.GetSettingsForGUID("100_7_2", true);
		string code = settings.GetCode();
		WorldMachineManager machine = new GameObject("WorldMachine").AddComponent<WorldMachineManager>();

		machine.ApplySettngsCode(code);
		// Clearing the field and reading again shows that the code was stored in the settings, and
		// not just kept in memory.
		GameSettings.worldMachineSettings = null;
		GameSettings.Read();
		Assert.Equal(code, GameSettings.worldMachineSettings);
		ProceduralMap map = new ProceduralMap(ProceduralMap.Settings.FromCode(GameSettings.worldMachineSettings));
		map.CreateMap();
		Assert.Equal(Create("100_7_2", true).terrain, map.terrain);
		short w, h;
		ProceduralMap.Settings.ReadMapSize(code, out w, out h);
		Assert.Equal(settings.mapWidth, w);
		Assert.Equal(settings.mapHeight, h);

		// a mistyped code is no world: the machine keeps its settings and the table shows no size
		string typo = code.Substring(0, 10) + (code[10] == '0' ? '1' : '0') + code.Substring(11);
		// The typo flips character 10 between '0' and '1'. The machine rejects the result and
		// keeps the earlier code.
		machine.ApplySettngsCode(typo);
		Assert.Equal(code, GameSettings.worldMachineSettings);
		ProceduralMap.Settings.ReadMapSize(typo, out w, out h);
		// An unreadable code gives width and height 0.
		Assert.Equal(0, w + h);
	}

	private static Texture2D Preview(string guid, int sector, out MapPreviewManager preview)
	{
		// SectorManager.ID is global and stays set after this helper. The texture is read straight
		// after SetGUID.
		SectorManager.ID = sector;
		preview = new GameObject("Planet").AddComponent<MapPreviewManager>();
		preview.SetGUID(guid, false);
		return (Texture2D)preview.GetComponent<MeshRenderer>().material.mainTexture;
	}

	[Fact]
	public void PlanetPreviewOfAGeneratedPlanetShowsItsMap()
	{
		Play.NewDataDir();
		GameSettings.Read();
		ProceduralMap map = Create("100_3_1");
		MapPreviewManager preview;
		Texture2D texture = Preview("100_3_1", SectorManager.PROSPECTOR_SECTOR, out preview);

		Assert.Equal(map.GAMESPACE_WIDTH, preview.width);
		Assert.Equal(map.GAMESPACE_HEIGHT, texture.height);
		Assert.Equal(map.GAMESPACE_WIDTH, texture.width);
		// terrain levels in their own colours, the map's top row at the picture's top
		int high = Array.IndexOf(map.terrain, 9);
		int low = Array.IndexOf(map.terrain, 0);
		// Map row r is picture row height-1-r. With width 64, cell index 130 is x 2, row 2, which
		// is picture row height-3.
		Color highColor = texture.GetPixel(high % map.GAMESPACE_WIDTH, map.GAMESPACE_HEIGHT - 1 - high / map.GAMESPACE_WIDTH);
		Color lowColor = texture.GetPixel(low % map.GAMESPACE_WIDTH, map.GAMESPACE_HEIGHT - 1 - low / map.GAMESPACE_WIDTH);
		Assert.Equal(1f, highColor.a);
		Assert.True(highColor.r + highColor.g + highColor.b > lowColor.r + lowColor.g + lowColor.b);
		GameMap.MapUnit emitter = map.units.First(u => u.name == "Emitter");
		// Emitters are drawn as a single pixel in a fixed red.
		Assert.Equal(new Color(1f, 0.2f, 0.2f), texture.GetPixel(emitter.x, map.GAMESPACE_HEIGHT - 1 - emitter.y));

		// a story or Alpha Sector planet whose map file is not there is drawn from its GUID too
		Preview("alpha_Nowhere_0", SectorManager.ALPHA_SECTOR, out preview);
		Assert.Equal(ProceduralMap.GetSettingsForGUID("alpha_Nowhere_0", false).mapHeight, preview.height);

		// the world preview draws the world at the X, Y and Z typed: another X, another map
		UIInput inputX = new GameObject("InputWorldX").AddComponent<UIInput>();
		new GameObject("InputWorldY").AddComponent<UIInput>();
		new GameObject("InputWorldZ").AddComponent<UIInput>();
		new GameObject("SampleWorld").AddComponent<MeshRenderer>();
		GameObject world = new GameObject("WorldPreview");
		world.AddComponent<UITexture>();
		world.AddComponent<PreviewManager>();
		// The inputs and SampleWorld are created under the names PreviewManager's frame uses. One
		// frame draws the world; after X becomes 7, the next frame draws another one.
		Engine.Frame();
		Color[] first = ((Texture2D)world.GetComponent<UITexture>().material.mainTexture).GetPixels();
		inputX.text = "7";
		Engine.Frame();
		Assert.NotEqual(first, ((Texture2D)world.GetComponent<UITexture>().material.mainTexture).GetPixels());

		// the galaxy screen's Finish lets go of its previews
		GameMap.Finish();
		// Unity's == treats a destroyed texture as null.
		Assert.True(texture == null);
	}

	[Fact]
	public void PlanetPreviewOfAMapFileShowsItsTerrainCreeperAndUnits()
	{
		Play.NewDataDir();
		GameSettings.Read();
		// a map file as SaveGameManager.SaveMission writes it: 40 x 30, level 3 with a void column and a creeper pool
		int w = 40, h = 30;
		XmlDocument doc = new XmlDocument();
		XmlElement game = doc.CreateElement("Game");
		doc.AppendChild(game);
		XmlElement info = XMLHelper.WriteNode(game, "Info");
		XMLHelper.WriteNode(info, "Width", w);
		XMLHelper.WriteNode(info, "Height", h);
		XmlElement emitter = XMLHelper.WriteNode(XMLHelper.WriteNode(game, "Units"), "Emitter");
		// Positions are stored in pixels, 8 a cell, at the cell's centre: cell 10 gives 84.
		XMLHelper.WriteNode(emitter, "cX", 10 * 8 + 4f);
		// A Y of 5 would be row 24 from the bottom: (30-1-5)*8+4 = 196.
		XMLHelper.WriteNode(emitter, "cY", (h - 1 - 5) * 8 + 4f); // cell 10,5: row 5 from the top
		Terrain terrain = new Terrain();
		terrain.terrain = Enumerable.Repeat(3, w * h).ToArray();
		terrain.walls = new int[w * h];
		terrain.terraformLevels = new int[w * h];
		terrain.partialTerraform = new int[w * h];
		terrain.terrainBrightness = Terrain.themeBrightness[0];
		terrain.terrainTextures = Terrain.themeTextures[0];
		for (int y = 0; y < h; y++)
		{
			// Column 30 is void on every row and must come out transparent.
			terrain.terrain[30 + y * w] = Terrain.VOID_VALUE;
		}
		terrain.WriteXML(game);
		CreeperSimulation creeper = new CreeperSimulation();
		creeper.data = new int[w * h];
		creeper.fieldsEvilDownUp = new int[w * h];
		creeper.terrainOverride = Enumerable.Repeat(-1, w * h).ToArray();
		// One cell, at 20,20, holds creeper: the pool whose colour must differ from bare land.
		creeper.data[20 + 20 * w] = 5000000;
		creeper.WriteXML(game);
		MemoryStream xml = new MemoryStream();
		doc.Save(xml);
		// A fresh GUID per run, so the resource file cannot clash with an earlier one.
		string guid = "MapFile" + Guid.NewGuid().ToString("N");
		string file = System.IO.Path.Combine(Engine.BaseDir, "Resources", guid + ".bytes");
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
		// The map is stored the way the preview reads a map file: XML packed with LZMA, saved as a
		// .bytes file under Resources.
		File.WriteAllBytes(file, SevenZip.Compression.LZMA.SevenZipHelper.Compress(xml.ToArray()));
		try
		{
			MapPreviewManager preview;
			Texture2D texture = Preview(guid, SectorManager.ALPHA_SECTOR, out preview);

			Assert.Equal(w, preview.width);
			Assert.Equal(h, preview.height);
			Assert.Equal(w, texture.width);
			Assert.Equal(h, texture.height);
			Color land = texture.GetPixel(2, 2);
			Assert.Equal(1f, land.a);
			Assert.Equal(0f, texture.GetPixel(30, 7).a);
			// Map row 20 is picture row 30-1-20 = 9.
			Color pool = texture.GetPixel(20, h - 1 - 20);
			Assert.NotEqual(land, pool);
			Assert.True(pool.b > land.b);
			Assert.Equal(new Color(1f, 0.2f, 0.2f), texture.GetPixel(10, h - 1 - 5));
			// Picture row 5 is plain land, which confirms the emitter was placed with the row
			// flip.
			Assert.Equal(land, texture.GetPixel(10, 5));
		}
		finally
		{
			// The resource file is removed even if an assertion fails.
			File.Delete(file);
		}
	}
}
