/*
 * Immediate-mode results window that shows the last mission's time and score and lets the player
 * submit them through ResultsManager. The class has no Unity base, so an owner must call OnGUI;
 * its first call runs Start, which sizes the window, builds styles and preloads name and group
 * from GameSettings. DoScoreWindow then branches on ResultsManager's scoreSubmittedState, and when
 * a dmdCode is present it adds DoNameBox, whose display depends on whether missionName is null,
 * empty or set.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class ResultsGUI {
	private const int WINDOW_WIDTH = 360;
	private const int WINDOW_HEIGHT = 240;

	public Rect windowRect;
	GUIStyle windowStyle;
	GUIStyle listStyle = new GUIStyle();
	bool started = false;

	string playerNameText = string.Empty;
	string groupText = string.Empty;
	string missionNewName = string.Empty;
	public string missionName;
	string missionGUID;

	void Start() {
		// Centres the window horizontally with its top 310 px above the screen's middle; on a
		// 1280x720 screen that gives (460, 50).
		windowRect = new Rect(Screen.width/2-WINDOW_WIDTH/2,Screen.height/2-120-190,WINDOW_WIDTH,WINDOW_HEIGHT);	
		listStyle.normal.textColor = Color.white;
		listStyle.onHover.background = 
			listStyle.hover.background = new Texture2D (2, 2);
		listStyle.padding.left =
			listStyle.padding.right = 
				listStyle.padding.top = 
				listStyle.padding.bottom = 4;
		
		windowStyle = new GUIStyle(ResultsManager.instance.skin.GetStyle("PropertyWindow"));


		GameSettings.Read();
		playerNameText = GameSettings.userName;
		groupText = GameSettings.groupName;
		started = true;
	}

	public void OnGUI() {
		// Lazy one-time setup; Start reads ResultsManager.instance, so that must exist before the
		// first OnGUI call.
		if (!started) {
			 Start();
		}

		GUIUtils.MyWindow(windowRect, DoScoreWindow, string.Empty, windowStyle);
	}

	private void DoScoreWindow(int windowID) {
		GUIStyle headerStyle = new GUIStyle();
		headerStyle.fontSize = 24;
		headerStyle.normal.textColor = Color.white;
		GUIStyle timeAndScoreStyle = new GUIStyle();
		timeAndScoreStyle.fontSize = 20;
		timeAndScoreStyle.normal.textColor = Color.white;

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Missions Results", headerStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label (ResultsManager.missionTitle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical("box", GUILayout.Width(270));
		GUILayout.BeginHorizontal();
		GUILayout.Label("Time:", timeAndScoreStyle, GUILayout.Width(100));
		// lastCompletionTime is divided by 30 before GetTimeString formats it.
		GUILayout.Label(GameSpace.GetTimeString(ResultsManager.instance.md.lastCompletionTime / 30f, false), timeAndScoreStyle); 
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Score:", timeAndScoreStyle, GUILayout.Width(100));
		GUILayout.Label(ResultsManager.instance.md.lastScore.ToString(), timeAndScoreStyle);
		GUILayout.EndHorizontal();

		int state = ResultsManager.instance.scoreSubmittedState;

		// State 0 shows editable fields and a Submit button, 1 shows the fields read-only with a
		// progress label, 2 shows a confirmation, and any other value shows only time and score.
		if (state < 2) {

			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Name:",GUILayout.Width(100));
			if (state == 0) {
				playerNameText = GUILayout.TextField(playerNameText);
			} else {
				// The return value is dropped, so typing while a submission is pending does not
				// change the name.
				GUILayout.TextField(playerNameText);
			}
			GUILayout.EndHorizontal ();

			GUILayout.BeginHorizontal();
			GUILayout.Label ("Group(optional):",GUILayout.Width(100));
			if (state == 0) {
				groupText = GUILayout.TextField(groupText);
			} else {
				GUILayout.TextField(groupText);
			}
			GUILayout.EndHorizontal ();
			GUILayout.EndVertical();

			if (ResultsManager.dmdCode != null) {
				DoNameBox ();
			}

			if (state == 0) {
				if (GUILayout.Button ("Submit Score")) {
					ResultsManager.instance.SubmitScore (playerNameText, groupText);
				}
			} else {
				GUILayout.Label ("Submitting Score...");
			}
			
		} else if (ResultsManager.instance.scoreSubmittedState == 2) {
			GUILayout.Label ("SCORE SUBMITTED!");
		}

		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}


	public void DoNameBox() {
		GUIStyle headerStyle = new GUIStyle();
		headerStyle.fontSize = 18;
		headerStyle.normal.textColor = Color.white;
		GUIStyle statusStyle = new GUIStyle();
		statusStyle.fontSize = 16;
		statusStyle.normal.textColor = Color.white;
		GUIStyle instructionStyle = new GUIStyle();
		instructionStyle.fontSize = 10;
		instructionStyle.normal.textColor = Color.white;

		GUILayout.BeginVertical("box", GUILayout.Width(335));
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Online DMD Mission Name", headerStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		// Null means the name is still being fetched, empty means the mission is unnamed and can
		// be named here, and any other value is shown as the name.
		if (missionName == null) {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Retrieving....", statusStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		} else if (missionName == string.Empty) {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Not Named.  You can name it!", statusStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("(Only Letters, Numbers, _ -  allowed.)", instructionStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			missionNewName = GUILayout.TextField(missionNewName, GUILayout.Width(170));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			// The $ anchor removes only a run of characters outside space, apostrophe, letters,
			// digits, underscore and hyphen at the end of the text; since this runs every frame,
			// such a character typed last is stripped, so "ab#" becomes "ab" while "a#b" is kept.
			missionNewName = Regex.Replace(missionNewName, @"[^ 'a-zA-Z0-9_-]+$", string.Empty);
			// Caps the name at 22 characters after filtering.
			if (missionNewName.Length > 22) {
				missionNewName = missionNewName.Substring(0,22);
			}
		} else {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(missionName, statusStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
	}

}
