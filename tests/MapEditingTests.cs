using System;
using System.IO;
using UnityEngine;
using Xunit;

// Terraform marking in a mission, a map maker's custom images, sounds and characters, editing a My Sector project, and
// the file browser's answers: a .cw3 file opened from the main menu, the custom data folder, a game saved to a file.
public class MapEditingTests
{
	private static readonly Color Orange = new Color(1f, 0.5019608f, 0f, 1f);

	// An orange 64x64 PNG in the data folder, as a map maker's image file.
	private static string Png()
	{
		Texture2D img = new Texture2D(64, 64);
		for (int y = 0; y < 64; y++)
		{
			for (int x = 0; x < 64; x++)
			{
				img.SetPixel(x, y, Orange);
			}
		}
		string file = Environment.GetEnvironmentVariable("CW3_DATA") + "/unit.png";
		File.WriteAllBytes(file, img.EncodeToPNG());
		return file;
	}

	// From the open in-game menu.
	private static void LeaveWorld()
	{
		Play.Run("press MenuLeaveWorldButton", "frames 1", "press InfoPanel/InfoOKButton", "frames 15");
	}

	// The mouse over a cell of the map.
	private static string Mouse(GameSpace gs, int x, int y)
	{
		return Play.Click(gs, x, y).Replace("click", "mouse");
	}

	private static int Mark(GameSpace gs, int x, int y)
	{
		return gs.terrain.terraformLevels[x + y * GameSpace.GAMESPACE_WIDTH];
	}

	private static int Height(GameSpace gs, int x, int y)
	{
		return gs.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
	}

	// Mission0 around the Command Node (12,12), marked before the launch: the brush of size 2 (3x3) at height 5 marks the
	// plateau's cells 5-7 x 16-18 (height 4) and, lower down, 5-7 x 22-24; the right button erases the second marks;
	// "SetBrushToTerrain" takes the height under the mouse. After the launch a Terp on the network raises the marked cells
	// a level at a time and clears their marks.
	[Fact]
	public void MarkedCellsAreRaisedByATerpAndErasedMarksAreNot()
	{
		GameSpace gs = Play.Mission0();
		int[] before = (int[])gs.terrain.terrain.Clone();
		Assert.False(UberFind.Find("UI Root (2D)", "EditControls").activeSelf);
		// The map's first drawing is on screen before the player paints on it.
		Play.Run("press CN1Button", "frames 2", Play.Click(gs, 12, 12), "frames 30");
		Play.Run("press TerraModButton", "frames 1", "set BrushSizeSlider 0.25", "set TMTerrainHeightSlider 0.5556");
		Assert.Equal(GameSpace.DISPLAY_MODE.TERRAMOD, gs.displayMode);
		Assert.True(UberFind.Find("UI Root (2D)", "TerraModPanel").activeSelf);
		Play.Run(Play.Click(gs, 6, 17), "frames 2", Play.Click(gs, 6, 23), "frames 2");
		for (int y = 15; y <= 25; y++)
		{
			for (int x = 4; x <= 8; x++)
			{
				Assert.Equal(x >= 5 && x <= 7 && (y >= 16 && y <= 18 || y >= 22 && y <= 24) ? 5 : -1, Mark(gs, x, y));
			}
		}
		Play.Run(Mouse(gs, 6, 23), "frames 1", Play.Click(gs, 6, 23) + " 1", "frames 2");
		Assert.Equal(-1, Mark(gs, 5, 22));
		Assert.Equal(-1, Mark(gs, 7, 24));
		Assert.Equal(5, Mark(gs, 7, 18));
		Play.Run(Mouse(gs, 2, 12), "frames 1", "hold LeftShift", "key T", "frames 1", "release LeftShift", "frames 1");
		Assert.Equal(6, gs.commandCenter.terraModCommandCenter.brushTerrainHeight);
		Play.Run("press CancelButton", "frames 1", "press LaunchButton", "frames 100");
		Assert.True(gs.launched);

		Play.Run("press BuildButtonTerp", "frames 1", Play.Click(gs, 12, 18), "frames 3", "press CancelButton");
		Assert.Equal(GameSpace.DISPLAY_MODE.BUILD, gs.displayMode);
		TerraPodManager terp = Assert.Single(gs.terps);
		// Built (its build by packets is the network's): its ammo comes by packets.
		terp.health = terp.MAX_HEALTH;
		terp.isBuilding = false;
		Play.Run("press 4XButton", "frames 120");
		for (int y = 16; y <= 18; y++)
		{
			for (int x = 5; x <= 7; x++)
			{
				Assert.Equal(5, Height(gs, x, y));
				Assert.Equal(-1, Mark(gs, x, y));
				Assert.Equal(before[x + (y + 6) * GameSpace.GAMESPACE_WIDTH], Height(gs, x, y + 6));
			}
		}
		Assert.Empty(Engine.exceptions);
	}

	// A CRPL tower of the project shows the image the file browser gave (slot 0, "Custom0", drawn from the custom image
	// atlas), plays a custom and a built-in sound, and talks as a custom character; the map keeps the image and the character's name.
	[Fact]
	public void CustomImagesSoundsAndCharactersGoInTheMapAndComeBackWithIt()
	{
		GameSpace gs = Play.Project(true, "Looks.crpl", @"once
	SetImage(Self ""main"" ""Custom0"")
	PlaySound(""Misc3"")
	PlaySound(""ErrorBeep"")
	AddConversationMessage(1 ""Mind the creeper."")
	ShowConversation
endonce
");
		Play.Run("send EditingOverlay OpenFile " + Png(), "frames 1");
		// The character editor is not in the files: its call.
		gs.customCharacters.SetCharacterName(1, "Mara");
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Looks.crpl");
		Play.Run("press CN1Button", "frames 2", Play.Click(gs, 20, 15), "frames 3", "press LaunchButton", "frames 2");

		Assert.Equal(Orange, gs.customImageAtlas.GetPixel(3, 70));
		Assert.Equal(Orange, gs.customImageAtlas.GetPixel(66, 133));
		Assert.Equal(new Color(0f, 0f, 0f, 0f), gs.customImageAtlas.GetPixel(67, 70));
		Assert.Same(gs.customImageAtlas, tower.GetImageData("main").go.GetComponent<Renderer>().material.mainTexture);
		Assert.Equal(new Vector2(3f / gs.customImageAtlas.width, 70f / gs.customImageAtlas.height), tower.GetImageData("main").go.GetComponent<MeshFilter>().mesh.uv[1]);
		Assert.NotNull(GameObject.Find("AudioObject CustomMisc3"));
		Assert.NotNull(GameObject.Find("AudioObject errorBeep"));
		Assert.Equal("Mind the creeper.", gs.crplMdm.messageText.text);
		Assert.Equal("Mara", gs.crplMdm.characterName.text);

		Play.SaveAndLoad();
		gs = GameSpace.instance;
		Assert.Equal(Orange, gs.customImages.GetUnitImage(0).GetPixel(10, 10));
		Assert.Null(gs.customImages.GetUnitImage(1));
		Assert.Equal(Orange, gs.customImageAtlas.GetPixel(30, 100));
		Assert.Equal("Mara", gs.customCharacters.GetCharacterName(1));
		Assert.Empty(Engine.exceptions);
	}

	// Terrain marked as soon as the project is open; EDITMAP shows the CRPL towers' edit handles (gone again in another
	// mode); the texture picker sets the texture of a height level. The project's save keeps the mark and the texture.
	// Kills are not counted while editing.
	[Fact]
	public void EditModeSetsALevelsTextureAndTheProjectKeepsIt()
	{
		GameSpace gs = Play.Project(true, "Idle.crpl", "0 ->idle");
		Play.Run("press TerraModButton", "frames 1", Play.Click(gs, 32, 24), "frames 2");
		int mark = Mark(gs, 32, 24);
		Assert.NotEqual(-1, mark);
		CRPLTowerManager tower = Play.PlaceTower(10, 10, "Idle.crpl");
		Assert.True(UberFind.Find("UI Root (2D)", "EditControls").activeSelf);
		Play.Run("press EditMapButton", "frames 1");
		Assert.Equal(GameSpace.DISPLAY_MODE.EDITMAP, gs.displayMode);
		Assert.NotNull(tower.transform.Find("EditHandle(Clone)"));

		Play.Run("press TextureSelectionBox", "frames 1");
		Assert.True(gs.texturePickerPanel.activeSelf);
		Play.Run("press ChosenTexture3", "frames 1");
		Assert.Equal(3 * 74 - 3, GameObject.Find("CurrentTextureSelectionBox").transform.localPosition.x);
		Play.Run("press ChosenTexture0", "frames 1");
		CurrentTextureSelectionBoxScript level = GameObject.Find("CurrentTextureSelectionBox").GetComponent<CurrentTextureSelectionBoxScript>();
		Assert.Equal(0, level.GetLevel());
		// The shown page's textures are 50 px squares, 8 a row from the bottom left: the 14th is in row 1, column 5.
		Vector3 p = UICamera.mainCamera.WorldToScreenPoint(GameObject.Find("TerrainTextureAtlas1").transform.position + new Vector3(275f, 75f, 0f));
		Play.Run("press TerrainTextureAtlas1 " + (int)p.x + " " + (int)p.y, "frames 1");
		Assert.Equal(13, level.GetChosenTexture().selectedTexture);
		Assert.Equal(13, gs.terrain.terrainTextures[0]);
		Assert.Equal(0, gs.terrain.terrainTextures[3]);
		Terrain.PixelData pixel;
		gs.terrain.GetPixelData(100, 100, out pixel);
		Assert.Equal(13, pixel.cellTexture);

		UnitManager emitter = Play.Make("Emitter", 30, 20);
		int kills = UnitSettings.GetEnemyKilledCount(UnitSettings.UNIT_EMITTER);
		emitter.DestroyUnit(true, 1f, false);
		Assert.Equal(kills, UnitSettings.GetEnemyKilledCount(UnitSettings.UNIT_EMITTER));

		Play.Run("press TerraModButton", "frames 1");
		Assert.Equal(GameSpace.DISPLAY_MODE.TERRAMOD, gs.displayMode);
		Assert.Null(tower.transform.Find("EditHandle(Clone)"));
		Play.Save();
		LeaveWorld();
		Assert.Equal("Gal", Engine.loadedLevel);
		gs = Play.Project(false);
		Assert.Equal(13, gs.terrain.terrainTextures[0]);
		Assert.Equal(mark, Mark(gs, 32, 24));
		Assert.Single(gs.crplTowers);
		Assert.Empty(Engine.exceptions);
	}

	// The file browser answers the main menu with a file: a game the in-game menu saved to a file loads in the Game
	// scene; a path with no map goes back to the menu. With a folder: the custom data path, if the folder exists.
	[Fact]
	public void AFileSavedInAGameOpensFromTheMainMenuAndAFolderMustExist()
	{
		GameSpace gs = Play.Launched();
		string data = Environment.GetEnvironmentVariable("CW3_DATA");
		string file = data + "/maps/relay.cw3";
		Play.Make("Relay", 20, 12);
		Play.Run("press MenuButton", "frames 1", "send MenuCloseButton SaveFile " + file, "frames 1");
		Assert.Equal("Game Saved.", UberFind.Find("UI Root (2D)", "InfoPanel").transform.Find("InfoMessage").GetComponent<UILabel>().text);
		Assert.True(SaveGameManager.DataExists(file));
		Play.Run("press InfoPanel/InfoCloseButton", "frames 1");
		LeaveWorld();
		Assert.Equal("MainMenu", Engine.loadedLevel);

		Play.Run("send LoadButton OpenFile " + file, "frames 20");
		Assert.Equal("Game", Engine.loadedLevel);
		gs = GameSpace.instance;
		Assert.Equal(-1, SectorManager.ID);
		Assert.Equal("WebMission0", gs.GUID);
		Assert.NotNull(gs.GetCommandNode(0));
		Assert.True(gs.occupiedMap[20 + 12 * GameSpace.GAMESPACE_WIDTH] > 0);
		Play.Run("press MenuButton", "frames 1");
		LeaveWorld();
		Play.Run("send LoadButton OpenFile " + data + "/maps/none.cw3", "frames 20");
		Assert.Equal("MainMenu", Engine.loadedLevel);

		Play.Run("press SettingsButton", "frames 1", "send LoadButton OpenFolder " + data + "/none");
		Assert.Contains("input CustomDataPathInput: \n", Play.Screen());
		Play.Run("send LoadButton OpenFolder " + data);
		Assert.Contains("input CustomDataPathInput: " + data + "\n", Play.Screen());
		Assert.Empty(Engine.exceptions);
	}
}
