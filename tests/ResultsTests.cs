using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Results, score submission, the leaderboards and the DMD naming against the game-server stand-in,
// run here on a free loopback port with CW3_SERVER pointing at it.
public class ResultsTests : IDisposable
{
	const string SUBMIT = "Submit Score to DaltaDor.example";

	GameServer server;

	/// <summary>
	/// xUnit makes one instance per test and disposes it afterwards, so each test stops its server
	/// and clears CW3_SERVER.
	/// </summary>
	public void Dispose()
	{
		if (server != null)
		{
			server.Stop();
		}
		Environment.SetEnvironmentVariable("CW3_SERVER", null);
	}

	static int FreePort()
	{
		// Port 0 lets the system pick a free port; it is released at once for the server to bind.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// The server up (or, with up false, a port where none listens), and the game pointed at it.
	void Server(bool up = true)
	{
		int port = FreePort();
		if (up)
		{
			server = new GameServer(port, null, null);
			server.Start();
		}
		// With up false nothing listens here, so every request fails and the client shows its own
		// offline text.
		Environment.SetEnvironmentVariable("CW3_SERVER", "http://127.0.0.1:" + port);
	}

	// A won mission as GameSpace.WinMission leaves it: the mission's record, ResultsManager's fields, then the Results
	// scene, on a fresh data folder from the game's start.
	static void Win(string guid, string title, int score, int frames, string dmdCode = null)
	{
		Play.Start("Splash");
		MissionStats.SetData(guid, MissionStats.MissionStatus.COMPLETED, score);
		MissionStats.MissionData md = MissionStats.GetData(guid);
		// SetData only records status and score; current and last values are set alike, as a win
		// leaves them.
		md.score = md.lastScore = score;
		md.completionTime = md.lastCompletionTime = frames;
		ResultsManager.missionGUID = guid;
		ResultsManager.missionTitle = title;
		ResultsManager.dmdCode = dmdCode;
		Application.LoadLevel("Results");
		Play.Run("frames 5");
	}

	static void Submit(string user, string group)
	{
		Play.Run("type 0 \"" + user + "\"", "frames 1", "type 1 \"" + group + "\"", "frames 1", "gui \"" + SUBMIT + "\"", "frames 10");
	}

	// The leaderboard's rows as "rank user score time".
	static List<string> Board()
	{
		// Rows follow the "button: Time" header in groups of four labels (rank, user, score,
		// time).
		List<string> lines = GUIRecorder.lastPass;
		List<string> rows = new List<string>();
		int i = lines.IndexOf("button: Time") + 1;
		// With no header IndexOf gives -1, so i is 0 and the board is empty.
		while (i > 0 && i + 3 < lines.Count && lines[i].StartsWith("label: ") && lines[i + 3].StartsWith("label: "))
		{
			// Substring(7) drops the 7 characters of "label: ".
			rows.Add(string.Join(" ", lines.GetRange(i, 4).ConvertAll(s => s.Substring(7))));
			i += 4;
		}
		return rows;
	}

	static string Time(int frames)
	{
		// 30 frames a second: 9000 frames is 300 seconds.
		return GameSpace.GetTimeString(frames / 30f, false);
	}

	[Fact]
	public void WonMissionsSubmittedScoreIsOnTheResultsAndMainMenuLeaderboards()
	{
		Server();
		Win("WebMission0", "Mission One", 4321, 9000);
		string screen = Play.Screen();
		Assert.Contains("gui label: Mission One", screen);
		Assert.Contains("gui label: Current Time:\ngui label: " + Time(9000), screen);
		Assert.Contains("gui label: Current Score:\ngui label: 4321", screen);
		Assert.Contains("gui label: Online Scores", screen);
		Assert.Empty(Board());

		Submit("Alice", "Team A");
		Assert.Contains("gui label: SCORE SUBMITTED!", Play.Screen());
		Assert.Equal(new[] { "1 Alice 4321 " + Time(9000) }, Board());

		// Continue: the main menu with its missions; the mission's score button shows the same board over the menu.
		Play.Run("gui Continue", "frames 2");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Assert.NotNull(GameObject.Find("MissionsPanel"));
		Play.Run("press Mission0ScoreButton", "frames 5");
		Assert.NotNull(GameObject.Find("CoverPanel"));
		Assert.Equal(new[] { "1 Alice 4321 " + Time(9000) }, Board());
		Play.Run("gui Close", "frames 2");
		Assert.Null(GameObject.Find("CoverPanel"));
		Assert.DoesNotContain("Online Scores", Play.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EmptyNameSubmitsNothing()
	{
		Server();
		Win("WebMission1", "Mission Two", 3000, 6000);
		Submit("", "Team");
		// An empty name leaves the submit button showing.
		Assert.Contains("gui button: " + SUBMIT, Play.Screen());
		Play.Run("gui Score", "frames 3");
		Assert.Empty(Board());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void WithoutTheServerTheWindowsShowTheClientsOwnTextAndGoOn()
	{
		Server(false);
		Win("WebMission2", "DMD Map", 3000, 6000, "code-offline");
		string screen = Play.Screen();
		Assert.Contains("gui label: Name could not be retrieved.", screen);
		Assert.DoesNotContain("Retrieving", screen);
		Assert.Empty(Board());
		Submit("Alice", "");
		// With the server down the submit button stays, so the score can be tried again.
		Assert.Contains("gui button: " + SUBMIT, Play.Screen());
		Play.Run("gui \"Continue Without Submitting\"", "frames 1");
		Assert.Equal("MainMenu", Engine.loadedLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void DmdMapNameSubmittedWithTheScoreIsShownNextTime()
	{
		Server();
		string code = "dmd-code-1";
		// A DMD mission's GUID is the MD5 hash of its code.
		Win(MD5.Hash(code), "DMD Map", 3000, 6000, code);
		Assert.Contains("gui label: Not Named.  You can name it!", Play.Screen());
		Play.Run("type 2 \"Crater Lake\"", "frames 1");
		Submit("Alice", "");
		// Winning the same map again shows the name submitted the first time.
		Win(MD5.Hash(code), "DMD Map", 3500, 5000, code);
		Assert.Contains("gui label: Online DMD Name\ngui label: Crater Lake", Play.Screen());
		// Another map's name is refused: the window says so and the score may be submitted again.
		Win(MD5.Hash("dmd-code-2"), "DMD Map 2", 2000, 6000, "dmd-code-2");
		Play.Run("type 2 \"Crater Lake\"", "frames 1");
		Submit("Alice", "");
		Assert.Contains("gui label: DMD name NOT submitted. Name already taken!\n", Play.Screen());
		Assert.Contains("gui button: " + SUBMIT, Play.Screen());
		Assert.Empty(Engine.exceptions);
	}
}
