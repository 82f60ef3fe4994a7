/*
 * Draws an immediate-mode GUI window listing save slots 1 to 7 from PlayerPrefs, in load or save
 * mode depending on the load flag its caller sets before turning it on. In save mode a slot stores
 * its time, title and mode in PlayerPrefs and writes the mission data. In load mode a slot
 * prepares GameSpace and reloads the "Game" scene after stopping the audio.
 */
using UnityEngine;
using System;
using System.Collections;


public class LoadSaveGUI : MonoBehaviour {
    private const int WINDOW_WIDTH = 500;

    GUIStyle lStyle;
    GUIStyle bStyle;
    int WINDOW_HEIGHT = 210;
	public GUISkin skin;
	public int windowOffsetX;
	public int windowOffsetY;
	public int windowX = -1;
	public int windowY = -1;

    public bool load;
    Rect windowRect;
    private bool _enabled = false;
    /// <summary>
    /// This property hides Behaviour.enabled, so setting it only flips a flag: the component keeps
    /// receiving OnGUI calls and draws the window only while the flag is true.
    /// </summary>
    public bool enabled {
        get { return _enabled; }
        set {
            _enabled = value;
        }
    }

    /// <summary>
    /// -1 means center. On a 1024x768 screen x = 512-250 = 262 and y = 384-105-100 = 179, before
    /// the offsets are added.
    /// </summary>
    void Start() {
		int x = 0;
		int y = 0;
		if (windowX == -1) {
			x = Screen.width / 2 - WINDOW_WIDTH / 2;
		}
		else {
			x = windowX;
		}
		if (windowY == -1) {
			y = Screen.height / 2 - WINDOW_HEIGHT / 2 - 100;
		}
		else {
			y = windowY;
		}
		x += windowOffsetX;
		y += windowOffsetY;
		
        windowRect = new Rect(x, y, WINDOW_WIDTH, WINDOW_HEIGHT);
    }

    void OnGUI() {
        if (this.enabled) {
            // The rect is recomputed as centered on every frame it is shown, so the position
            // worked out in Start, including the offsets, is replaced while the window is open.
            windowRect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2, Screen.height / 2 - WINDOW_HEIGHT / 2 - 100, WINDOW_WIDTH, WINDOW_HEIGHT);
            GUIUtils.MyWindowWithClose(windowRect, new GUI.WindowFunction(DoLoadSaveWindow), new GUI.WindowFunction(DoCloseWindow), load ? "Load Mission" : "Save Mission", skin.GetStyle("MyWindow"));
        }
    }

    void DoCloseWindow(int windowID) {
        enabled = false;
    }
    void DoLoadSaveWindow(int windowID) {
        DrawPlayButtons();
    }



    void DrawSlot(int slot) {
        GUILayout.BeginHorizontal();

        GUILayout.Label("Slot " + slot.ToString() + ":", lStyle, GUILayout.Width(40));
        // Times are stored in round-trip "o" format and shown converted to local time. A missing
        // key comes back empty and shows "---".
        string time = PlayerPrefs.GetString("SaveSlotTime" + slot.ToString());
        if (time != null && time != string.Empty) {
            System.DateTime t = DateTime.Parse(time);
            GUILayout.Label("" + t.ToLocalTime() + ":", lStyle, GUILayout.Width(160));

        }
        else {
            GUILayout.Label("---" + ":", lStyle, GUILayout.Width(160));
        }
        string title = PlayerPrefs.GetString("SaveSlotTitle" + slot.ToString());
        if (title == String.Empty) {
            GUILayout.Label("NONE", lStyle, GUILayout.Width(185));

        }
        else {
            GUILayout.Label(title, lStyle, GUILayout.Width(185));
        }
        if (load) {
            // A slot with no stored title shows NONE and gets no Load button, so only slots that
            // have been saved can be loaded.
            if (title != String.Empty) {
                if (GUILayout.Button("Load", bStyle, GUILayout.Width(80))) {
                    GameSpace.Prep(GameSpace.LOAD_TYPE.LOADSLOT, null, slot.ToString(), null, null, title);
                    StartCoroutine(LoadLevel("Game"));
                }
            }
        }
        else {
            if (GUILayout.Button("Save", bStyle, GUILayout.Width(80))) {
                // The time, title and mode go into PlayerPrefs and the mission data is written
                // under "SaveSlotData" plus the slot number; PlayerPrefs.Save then writes them to
                // storage.
                PlayerPrefs.SetString("SaveSlotTime" + slot.ToString(), DateTime.Now.ToString("o"));
                PlayerPrefs.SetString("SaveSlotTitle" + slot.ToString(), GameSpace.mapTitleToApply);
                PlayerPrefs.SetInt("SaveSlotMode" + slot.ToString(), GameSpace.missionMode);
                SaveGameManager.SaveMission("SaveSlotData" + slot.ToString(), true);
                PlayerPrefs.Save();
            }
        }
        GUILayout.EndHorizontal();
    }



    void DrawPlayButtons() {
        // The styles are built lazily here because GUI.skin can only be used inside OnGUI, and
        // they are reused on later frames.
        if (lStyle == null) {
            lStyle = new GUIStyle(GUI.skin.label);
            lStyle.fontSize = 12;
            lStyle.fontStyle = FontStyle.Bold;
            lStyle.alignment = TextAnchor.MiddleLeft;
            lStyle.padding = new RectOffset(3, 0, 4, 0);
            lStyle.wordWrap = false;
        }
        if (bStyle == null) {
            bStyle = new GUIStyle(GUI.skin.button);
            bStyle.padding = new RectOffset(2, 2, 1, 1);
        }

        GUILayout.BeginVertical(bStyle, GUILayout.Width(WINDOW_WIDTH - 10));

        for (int i = 1; i < 8; i++) {
            DrawSlot(i);
        }

        GUILayout.EndVertical();

    }


    IEnumerator LoadLevel(string level) {
        AudioController.StopAll(.3f);
        yield return new WaitForSeconds(.35f);
        Application.LoadLevel(level);
    }


}
