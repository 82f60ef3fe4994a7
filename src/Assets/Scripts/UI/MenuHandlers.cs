/*
 * Handles clicks in the main menu by branching on the name of the last UI object hit. The branches
 * toggle full screen, open and close panels, switch settings tabs, pick which mission's scores to
 * show, and start missions. Starting a mission prepares GameSpace with a mission file and title,
 * copies the selected mission mode, and then runs LoadLevel. LoadLevel fades the audio and loads
 * the "Game" scene. The mode toggles write MainMenu.instance.mode and refresh the mission buttons,
 * so the mode chosen there applies to later mission starts. The remaining private methods work on
 * named scene objects for file loading, data paths and the world editor list.
 */
using UnityEngine;

public class MenuHandlers : MonoBehaviour {
    void Awake()
    {
    }

    // Use this for initialization
    void Start () {
    }

    /// <summary>
    /// One handler serves every button this component is attached to. A button whose name matches
    /// no branch only reaches the log at the end.
    /// </summary>
    public void OnClick()
    {
        if (UICamera.lastHit.transform.name == "FSButton")
        {
            if (Screen.fullScreen)
            {
                // Leaving full screen always falls back to 800x600. Entering full screen reuses
                // the current Screen width and height.
                MainMenu.SetFullScreen(false, 800, 600);
            }
            else
            {
                MainMenu.SetFullScreen(true, Screen.width, Screen.height);
            }
        }
        else if (UICamera.lastHit.transform.name == "CW3MainMenuButton")
        {
            // Both external buttons open the same web page in the browser.
            Application.OpenURL("http://gamestudio.example/creeperworld3/cw3.php");
        }
        else if (UICamera.lastHit.transform.name == "CW3MissionsButton")
        {
            Application.OpenURL("http://gamestudio.example/creeperworld3/cw3.php");
        }
        else if (UICamera.lastHit.transform.name == "SettingsButton")
        {
            // The settings panel is toggled with SetActiveRecursively and the credits panel with
            // SetActive. Their close branches below use the same calls.
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(true);
        }
        else if (UICamera.lastHit.transform.name == "CreditsButton")
        {
            UberFind.Find("UI Root (2D)", "CreditsPanel").SetActive(true);
        }
        else if (UICamera.lastHit.transform.name == "MissionsButton")
        {
            ShowMissions();
        }
        else if (UICamera.lastHit.transform.name == "ReturnButton")
        {
            // Reverses ShowMissions: the menu panel and main-menu button come back, and the
            // missions panel and its button are hidden.
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActive(true);
            UberFind.Find("UI Root (2D)", "CW3MainMenuButton").SetActive(true);
            UberFind.Find("UI Root (2D)", "CW3MissionsButton").SetActive(false);
            UberFind.Find("UI Root (2D)", "MissionsPanel").SetActive(false);
        }
        else if (UICamera.lastHit.transform.name == "LoadButton")
        {
            // Loading is handled by enabling the LoadSaveGUI component on the MainMenu object.
            MainMenu.instance.GetComponent<LoadSaveGUI>().enabled = true;
        }
        else if (UICamera.lastHit.transform.name == "TutorialButton")
        {
            // The tutorial uses the fixed title "Tutorial" rather than an entry from missionNames.
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMissionTutorial", null, null, null, "WebMissionTutorial", "Tutorial");
            // The mode enum is stored as an int after ProceduralPrep and before the scene load
            // starts.
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission0Button")
        {
            // Button N loads file "WebMissionN" with title missionNames[N]. Buttons 0 to 11 need
            // missionNames to hold at least 12 entries.
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission0", null, null, null, "WebMission0", MainMenu.missionNames[0]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission1Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission1", null, null, null, "WebMission1", MainMenu.missionNames[1]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission2Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission2", null, null, null, "WebMission2", MainMenu.missionNames[2]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission3Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission3", null, null, null, "WebMission3", MainMenu.missionNames[3]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission4Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission4", null, null, null, "WebMission4", MainMenu.missionNames[4]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission5Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission5", null, null, null, "WebMission5", MainMenu.missionNames[5]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission6Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission6", null, null, null, "WebMission6", MainMenu.missionNames[6]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission7Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission7", null, null, null, "WebMission7", MainMenu.missionNames[7]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission8Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission8", null, null, null, "WebMission8", MainMenu.missionNames[8]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission9Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission9", null, null, null, "WebMission9", MainMenu.missionNames[9]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission10Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission10", null, null, null, "WebMission10", MainMenu.missionNames[10]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission11Button")
        {
            GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, "WebMission11", null, null, null, "WebMission11", MainMenu.missionNames[11]);
            GameSpace.missionMode = (int)MainMenu.instance.mode;
            StartCoroutine(LoadLevel("Game"));
        }
        else if (UICamera.lastHit.transform.name == "Mission0ScoreButton")
        {
            // Score buttons only set the index 0 to 11 in showScores. They do not load anything.
            MainMenu.instance.showScores = 0;
        }
        else if (UICamera.lastHit.transform.name == "Mission1ScoreButton")
        {
            MainMenu.instance.showScores = 1;
        }
        else if (UICamera.lastHit.transform.name == "Mission2ScoreButton")
        {
            MainMenu.instance.showScores = 2;
        }
        else if (UICamera.lastHit.transform.name == "Mission3ScoreButton")
        {
            MainMenu.instance.showScores = 3;
        }
        else if (UICamera.lastHit.transform.name == "Mission4ScoreButton")
        {
            MainMenu.instance.showScores = 4;
        }
        else if (UICamera.lastHit.transform.name == "Mission5ScoreButton")
        {
            MainMenu.instance.showScores = 5;
        }
        else if (UICamera.lastHit.transform.name == "Mission6ScoreButton")
        {
            MainMenu.instance.showScores = 6;
        }
        else if (UICamera.lastHit.transform.name == "Mission7ScoreButton")
        {
            MainMenu.instance.showScores = 7;
        }
        else if (UICamera.lastHit.transform.name == "Mission8ScoreButton")
        {
            MainMenu.instance.showScores = 8;
        }
        else if (UICamera.lastHit.transform.name == "Mission9ScoreButton")
        {
            MainMenu.instance.showScores = 9;
        }
        else if (UICamera.lastHit.transform.name == "Mission10ScoreButton")
        {
            MainMenu.instance.showScores = 10;
        }
        else if (UICamera.lastHit.transform.name == "Mission11ScoreButton")
        {
            MainMenu.instance.showScores = 11;
        }
        else if (UICamera.lastHit.transform.name == "SettingsCloseButton" || UICamera.lastHit.transform.name == "MenuApplyVideoButton")
        {
            // The close branches check for null before hiding, unlike the branches that open
            // panels.
            GameObject go = UberFind.Find("UI Root (2D)", "SettingsPanel");
            if (go != null)
            {
                go.SetActiveRecursively(false);
            }
        }
        else if (UICamera.lastHit.transform.name == "CreditsCloseButton")
        {
            GameObject go = UberFind.Find("UI Root (2D)", "CreditsPanel");
            if (go != null)
            {
                go.SetActive(false);
            }
        }
        else if (UICamera.lastHit.transform.name == "SettingsVideoButton")
        {
            // Tabs are switched by position, not by activation. The chosen tab moves on screen (x
            // -170, or x 0 for Keys) and the others go to x -17000. Every branch sets all four
            // tabs, so a new tab must be added to each branch with its own y value.
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-170, -135, 0);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000, -30, 0);
        }
        else if (UICamera.lastHit.transform.name == "SettingsSoundButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-170, -135, 0);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000, -30, 0);
        }
        else if (UICamera.lastHit.transform.name == "SettingsMiscButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-170, -135, 0);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000, -30, 0);
        }
        else if (UICamera.lastHit.transform.name == "SettingsKeysButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000, -135, 0);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(0, -30, 0);
        }
        else
        {
            // Unmatched names are only logged and change nothing.
            Debug.Log("Unknown: " + UICamera.lastHit.transform.name);
        }
    }

    /// <summary>
    /// Static, so it can be called without a MenuHandlers instance.
    /// </summary>
    public static void ShowMissions()
    {
        UberFind.Find("UI Root (2D)", "MenuPanel").SetActive(false);
        UberFind.Find("UI Root (2D)", "CW3MainMenuButton").SetActive(false);
        UberFind.Find("UI Root (2D)", "CW3MissionsButton").SetActive(true);
        UberFind.Find("UI Root (2D)", "MissionsPanel").SetActive(true);
    }

    System.Collections.IEnumerator LoadLevel(string level)
    {
        // The audio fades over 0.3 seconds and the wait is 0.35 seconds, so the fade finishes
        // before the scene changes.
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    /// <summary>
    /// Writes both size fields and the resolution label. The label uses the same formula as
    /// PixelSizeScript: 8 pixels per unit plus 96 in height. Example: 100x60 gives 800x576.
    /// </summary>
    void SetDimensions(int width, int height)
    {
        UIInput widthInput = GameObject.Find("InputWidth").GetComponent<UIInput>();
        UIInput heightInput = GameObject.Find("InputHeight").GetComponent<UIInput>();
        UILabel label = GameObject.Find("PixelSizeLabel").GetComponent<UILabel>();
        widthInput.text = width.ToString();
        heightInput.text = height.ToString();
        int w = width * 8;
        int h = height * 8 + 96;
        label.text = "Screen Res: (" + w.ToString() + "x" + h.ToString() + ")";
    }

    void OpenFile(string fileName)
    {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;

        // The sector ID is reset to -1, and the system GUID is cleared if a SystemManager exists,
        // before the file game is prepared.
        SectorManager.ID = -1;

        if (SystemManager.instance != null)
        {
            SystemManager.instance.GUID = null;
        }

        GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, fileName, null, null, null, null);
        StartCoroutine(LoadLevel("Game"));
    }

    void OpenFolder(string folderName)
    {
        string s = folderName;

        UIInput ipt = UberFind.Find("UI Root (2D)", "CustomDataPathInput").GetComponent<UIInput>();

        // The input is filled only for an existing directory. Otherwise it keeps its old text and
        // the path is logged.
        if (System.IO.Directory.Exists(s))
        {
            ipt.text = s;
        }
        else
        {
            Debug.Log("Directory does not exist: " + s);
        }
    }

    void FileWindowClosed()
    {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
    }

    void RefreshWorldEditorPanel()
    {
        UIInput ipt = UberFind.Find("UI Root (2D)", "WorldEditorNameInput").GetComponent<UIInput>();

        if (ipt.text == null || ipt.text == string.Empty)
        {
            System.Random r = new System.Random();
            // An empty name becomes "NewWorld" followed by 0 to 9999, for example "NewWorld4821".
            string s = "NewWorld" + r.Next(10000);
            ipt.text = s;
        }

        string[] worldDirectories = FileManager.GetWorldEditorDirectories();

        GameObject grid = UberFind.Find("UI Root (2D)", "WorldEditorUIGrid");

        // The scroll position is reset before the list is rebuilt.
        grid.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();

        int l = grid.transform.childCount;

        //Destroy the existing items
        for (int i = l - 1; i >= 0; i--)
        {
            // Children are destroyed from the last index down to the first.
            NGUITools.Destroy(grid.transform.GetChild(i).gameObject);
        }

        foreach (string s in worldDirectories)
        {
            string name = System.IO.Path.GetFileName(s);
            // One prefab is instantiated from Resources for each world directory. Its local
            // transform is reset under the grid, and it takes the grid's layer.
            GameObject go2 = (GameObject)GameObject.Instantiate(Resources.Load("WorldEditorProjectItem"), Vector3.zero, Quaternion.identity);
            Transform t = go2.transform;
            t.parent = grid.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go2.layer = grid.layer;
            // Only the last path segment is shown, via Path.GetFileName.
            go2.transform.Find("Label").GetComponent<UILabel>().text = name;
        }

        // Lays out the new rows. The old ones are removed first, so rows do not accumulate across
        // refreshes.
        grid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// These instance methods only forward to the static versions below.
    /// </summary>
    public void OnNormalClick(bool b)
    {
        OnNormalClickS(b);
    }
    public void OnDoubleDownClick(bool b)
    {
        OnDoubleDownClickS(b);
    }
    public void OnSurvivalClick(bool b)
    {
        OnSurvivalClickS(b);
    }

    #region Static
    public static void OnNormalClickS(bool b)
    {
        // Acts only when a toggle turns on, so the "off" notification from the previously selected
        // toggle does not change the mode.
        if (b)
        {
            MainMenu.instance.mode = MainMenu.MissionMode.NORMAL;
            MainMenu.instance.UpdateMissionButtons();
        }
    }
    public static void OnDoubleDownClickS(bool b)
    {
        if (b)
        {
            MainMenu.instance.mode = MainMenu.MissionMode.DOUBLEDOWN;
            MainMenu.instance.UpdateMissionButtons();
        }
    }
    public static void OnSurvivalClickS(bool b)
    {
        if (b)
        {
            MainMenu.instance.mode = MainMenu.MissionMode.SURVIVAL;
            MainMenu.instance.UpdateMissionButtons();
        }
    }
    #endregion
}
