using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

// Saving a running mission to a slot and loading it again: the in-game menu's slots, quick save/load, restart, a new run of
// the program, the main menu's Load window, and a damaged save.
public class SaveLoadTests
{
	// Mission 0 launched, a Collector and a Relay placed on flat ground by the Command Node and built for a while.
	private static GameSpace Playing(bool freshData = true, int frames = 200)
	{
		GameSpace gs = Play.Launched(null, freshData);
		// Collector at 18,12 and Relay at 15,6, both near the node at 12,12.
		Play.Run("press BuildButtonCollector", "frames 1", Play.Click(gs, 18, 12), "frames 2", "press BuildButtonRelay", "frames 1", Play.Click(gs, 15, 6), "frames 2", "frames " + frames);
		return gs;
	}

	// Frames until the load the last command asked for has happened and the map is read (no step runs in that frame),
	// then paused, one more frame for its units to start.
	private static GameSpace Reloaded(GameSpace before)
	{
		// Waits at most 60 frames for the instance to change; the assert below fails if it never
		// does.
		for (int i = 0; i < 60 && GameSpace.instance == before; i++)
		{
			Play.Run("frames 1");
		}
		// Paused so that comparing updateCount is not moved by further steps.
		Play.Run("frames 1", "press PauseButton", "frames 1");
		Assert.NotSame(before, GameSpace.instance);
		return GameSpace.instance;
	}

	// A saved mission, its units in a fixed order (a save lists them in scene order, a load creates them in passes).
	private static string Saved(string name)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Encoding.UTF8.GetString(SaveGameManager.ReadData(name)));
		XmlNode units = doc.SelectSingleNode("/Game/Units");
		// Sorted by node text, both saves list their units in the same order, so whole documents
		// can be compared.
		List<XmlNode> list = units.ChildNodes.Cast<XmlNode>().OrderBy(n => n.OuterXml.Replace("<uid>", "")).ToList();
		foreach (XmlNode n in list)
		{
			units.RemoveChild(n);
		}
		foreach (XmlNode n in list)
		{
			units.AppendChild(n);
		}
		return doc.OuterXml;
	}

	[Fact]
	public void ASlotKeepsTheMissionAcrossALoadAndANewRun()
	{
		// Saved while the Relay being built asks for a packet and one is on its way to it.
		GameSpace gs = Playing(true, 102);
		Play.Run("press MenuButton", "frames 1", "press SaveSlot1Button", "frames 1", "press InfoOKButton", "frames 1", "press InfoCloseButton", "frames 1");
		int saved = gs.updateCount;
		Assert.Equal(gs.SlotWriteTime("1"), UberFind.Find("UI Root (2D)", "Slot1Label").GetComponent<UILabel>().text);
		Assert.Contains("label Slot2Label: ---", Play.Screen());
		// Slot 2 is empty, so pressing its load button asks nothing.
		Play.Run("press LoadSlot2Button");
		Assert.DoesNotContain("Load slot 2?", Play.Screen());
		Play.Run("press LoadSlot1Button", "frames 1", "press InfoOKButton");
		GameSpace loaded = Reloaded(gs);
		Assert.Equal(saved, loaded.updateCount);
		Assert.True(loaded.launched);
		loaded.SaveMission("2");
		Assert.Contains("<pRS>1</pRS>", Saved("WebMission0-1.cw3"));
		// Loading and saving again yields the same document.
		Assert.Equal(Saved("WebMission0-1.cw3"), Saved("WebMission0-2.cw3"));

		// The same data folder is kept, as a new run of the program on the same saves.
		Engine.Quit();
		gs = Playing(false);
		Play.Run("press MenuButton", "frames 1", "press LoadSlot1Button", "frames 1", "press InfoOKButton");
		Assert.Equal(saved, Reloaded(gs).updateCount);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void QuickSaveAndQuickLoadUseSlotZeroAndRestartBeginsAgain()
	{
		GameSpace gs = Playing();
		Play.Run("press PauseButton", "hold LeftControl", "key C", "frames 2", "release LeftControl", "frames 1");
		Assert.NotNull(gs.SlotWriteTime("0"));
		int saved = gs.updateCount;
		// 30 more frames carry the game past the save, so an equal count after the quick load
		// shows it came from slot 0.
		Play.Run("press PauseButton", "frames 30");
		Play.Run("hold LeftControl", "key V", "frames 1", "release LeftControl");
		Assert.Equal(saved, Reloaded(gs).updateCount);
		gs = GameSpace.instance;
		Play.Run("frames 5", "press MenuButton", "frames 1", "press MenuRestartWorldButton", "frames 1", "press InfoOKButton");
		gs = Reloaded(gs);
		Assert.Equal(0, gs.updateCount);
		Assert.False(gs.launched);
	}

	[Fact]
	public void TheMainMenusLoadWindowLoadsWhatTheGamesSaveWindowStored()
	{
		GameSpace gs = Playing();
		Play.Run("press MenuButton", "frames 1", "press SaveButton", "frames 1");
		Assert.Contains("gui label: Save Mission", Play.Screen());
		Play.Run("gui Save", "frames 1", "press MenuLeaveWorldButton", "frames 1", "press InfoOKButton", "frames 3");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Play.Run("press LoadButton", "frames 1");
		string screen = Play.Screen();
		Assert.Contains("gui label: Load Mission", screen);
		Assert.Contains("gui label: " + MainMenu.missionNames[0], screen);
		Play.Run("gui Load", "frames 20");
		Assert.Equal("Game", Engine.loadedLevel);
		Assert.Equal("WebMission0", GameSpace.instance.GUID);
		Assert.True(GameSpace.instance.launched);
	}

	[Fact]
	public void ADamagedSaveLeavesForTheMenuInsteadOfLoading()
	{
		GameSpace gs = Playing();
		gs.SaveMission("3");
		// Overwrites the slot's entry under its file name with other bytes, so the load cannot
		// read it.
		PlayerPrefs.SetString("WebMission0-3.cw3", Convert.ToBase64String(new byte[] { 93, 0, 0, 1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
		GameSpace.ReprepLoadSlot("3");
		Play.Run("frames 1");
		Application.LoadLevel("Game");
		Play.Run("frames 3");
		Assert.Equal("MainMenu", Engine.loadedLevel);
	}
}
