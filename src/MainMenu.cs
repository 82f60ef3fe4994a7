/*
 * Runs the main menu scene. Awake sets up process-wide state (start time, audio controller,
 * settings, screen mode, HTTPS validation) and fills the total score label; Start then sets
 * volumes, unlocks mission buttons and plays music. Static flags make the resolution setup and the
 * leaderboard resubmission happen only on the first menu load, and `instance` is cleared again in
 * OnDestroy. Mission records are looked up by the key "WebMission" plus a zero-based index plus a
 * mode suffix, and that key drives button unlocking, score labels and the score viewer. Each
 * frame, Update tracks window size and full-screen changes and saves the window size to settings.
 */
using System;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Specialized;
using UnityEngine;

public class MainMenu : MonoBehaviour {
	/// <summary>
	/// Chooses which stored records are used: DOUBLEDOWN appends "-d" to the mission key, SURVIVAL
	/// appends "-s", and NORMAL appends nothing.
	/// </summary>
	public enum MissionMode {
		NORMAL,
		DOUBLEDOWN,
		SURVIVAL
	}
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null while no menu is loaded.
	/// </summary>
	public static MainMenu instance;
	/// <summary>
	/// Start reads this once, opens the missions panel and resets the flag to false.
	/// </summary>
	public static bool jumpIntoMissions = false;
	public GameObject audioControllerRef;
	public GameObject planet0;
	public MainMenuSpriteManager KCSprite;
	public GameObject popupHelp;
	/// <summary>
	/// Static, so it survives scene reloads; only the first Awake applies the saved window
	/// settings, and later loads only resize the camera.
	/// </summary>
	public static bool resolutionSet = false;
	private static bool phoned = false;
	private static bool updateChecked = false;
	private static bool newVersionAvailable = false;
	public static bool focused = true;
	public GUISkin skin;
	public GameObject updatePanel;
	
	/// <summary>
	/// Indexed by mission number 0 to 11, the same index used in the "WebMission" keys and in the
	/// MissionNButton object names.
	/// </summary>
	public static string[] missionNames = new string[] {
		"Land Here",
		"Anxious",
		"Interrupt",
		"Initiating",
		"Listen",
		"No Briefing",
		"Query",
		"Experiment",
		"Suspend",
		"Override",
		"Understand",
		"Farewell"
	};
		
	/// <summary>
	/// Static guard so leaderboard stats are pushed once per run of the app, not on every return to
	/// the menu.
	/// </summary>
	private static bool resubmittedAllStats = false;
		
	public MissionMode _mode = MissionMode.NORMAL;
	/// <summary>
	/// Setting the mode does not refresh the buttons; UpdateMissionButtons must be called
	/// afterwards to show the new mode's records.
	/// </summary>
	public MissionMode mode {
		get {
			return _mode;
		}
		set {
			_mode = value;
			Debug.Log("mode = " + _mode);
		}
	}
	
	private string _news = null;
	private string news {
		get {
			return _news;
		}
		set {
			_news = value;
		}
	}
	
	public static WindowUtil windowUtil = new WindowUtil();
	/// <summary>
	/// -1 means the score viewer is closed; 0 to 11 selects the mission whose scores are shown.
	/// </summary>
	private int _showScores = -1;
	public ScoreViewerManager scoreViewer;
		
	/// <summary>
	/// A value of 0 or more opens the viewer for that mission and must be below
	/// missionNames.Length. Any negative value closes the viewer and removes the cover panel.
	/// </summary>
	public int showScores {
		get {
			return _showScores;
		}
		set {
			_showScores = value;
			if (_showScores >= 0) {
				// Cover up the UI
				NGUITools.SetActive(UberFind.Find("UI Root (2D)", "CoverPanel"), true);

				// Show window
				scoreViewer.windowX = (Screen.width/2)-210;
				scoreViewer.windowY = 50;
				scoreViewer.gameObject.SetActiveRecursively(true);
				// When the viewer closes it calls ScoresClosed, which sets showScores to -1 and so
				// runs the closing branch below.
				scoreViewer.scoresClosed = ScoresClosed;
				scoreViewer.missionTitle = missionNames[_showScores];
				
				string ext = string.Empty;
				if (mode == MissionMode.DOUBLEDOWN) {
					ext = "-d";
				} else if (mode == MissionMode.SURVIVAL) {
					ext = "-s";
				}
				
				// The leaderboard name follows the record key; for example, mission 3 in SURVIVAL
				// mode requests "WebMission3-s".
				scoreViewer.RetrieveScores("WebMission" + _showScores + ext);
			}
			else {
				// Uncover UI
				NGUITools.SetActive(UberFind.Find("UI Root (2D)", "CoverPanel"), false);
				
				scoreViewer.gameObject.SetActiveRecursively(false);
			}
		}
	}

	private void ScoresClosed() {
		showScores = -1;
	}
	
	/// <summary>
	/// Accepts a certificate only when the problem code is zero. In the Awake callback that code is
	/// the SslPolicyErrors value cast to int, so any reported policy error rejects the certificate.
	/// </summary>
	public class DummyPolicy : ICertificatePolicy {
       public bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem) {
          return certificateProblem == 0;
       } 
	}
	
	void Awake() {
		instance = this;
		
		Debug.Log("Using base settings dir: " + FileManager.GetAppDataDir());
		Debug.Log("Using base game data dir: " + FileManager.GetBaseDataDir());

		Debug.Log("Shader Quality: " + SystemInfo.graphicsShaderLevel);
		Debug.Log("Quality: " + QualitySettings.GetQualityLevel());

		// Installs a process-wide ServicePointManager callback, which also covers the WebClient in
		// NewsCheck; the arguments DummyPolicy does not read are passed as null.
		System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => new DummyPolicy().CheckValidationResult(null, c, null, (int)e);
		// Requests skip the Expect: 100-continue handshake, so the POST body is sent together with
		// the headers.
		System.Net.ServicePointManager.Expect100Continue = false;
		
		// Zero means not yet set, so only the first Awake in the process records the start time,
		// and it is kept across menu reloads.
		if (GameSpace.appStartTime == 0) {
			GameSpace.appStartTime = DateTime.Now.Ticks;
		}
		
		UILabel gameVersionLabel = UberFind.Find("UI Root (2D)", "GameVersion").GetComponent<UILabel>();
		gameVersionLabel.text = "2.05 Web 1.03";
		Debug.Log("Game Version: " + "2.05");

		// A missing UnityEngine.Object converts to false, so a controller is created only when
		// none exists; naming it lets later loads find it instead of creating another.
		if (GameObject.Find("AudioController") == false) {
			GameObject go = (GameObject)Instantiate(audioControllerRef);
			go.name = "AudioController";
		}
			
		// Get game settings
		GameSettings.Read();
		// Settings must be read before the resolution and vsync steps below, which use their
		// values.
		InputManager.Read();
		InputManager.SetGUI();
		
		// Set screen res
		if (resolutionSet == false) {
			// On the first load the saved mode and window size are applied; SetFullScreen skips
			// the change when the screen already matches.
			SetFullScreen(GameSettings.fullScreen, GameSettings.windowWidth, GameSettings.windowHeight);
			resolutionSet = true;
		}
		else {
			SetCameraSize(Screen.currentResolution.height);
		}

		if (GameSettings.checkForUpdate) {
			// The request is asynchronous: Awake continues at once, and news is filled in later by
			// NewsCallback.
			NewsCheck();
		}
		
		// Vsync if able
		if (GameSettings.vsyncWhenPossible) {
			// With vSyncCount 2 each frame waits for every second vertical blank, giving 30 frames
			// per second on a 60 Hz display to match the target below. Any other refresh rate
			// turns vsync off.
			if (Screen.currentResolution.refreshRate == 60) {
				QualitySettings.vSyncCount = 2;
			}
			else {
				QualitySettings.vSyncCount = 0;
			}
		}
		else {
			QualitySettings.vSyncCount = 0;
		}
		Application.targetFrameRate = 30;

		int totalScore = GetTotalScore();
		
		// Set total score display
		UILabel totalScoreLabel = UberFind.Find("UI Root (2D)", "TotalScoreLabel").GetComponent<UILabel>();
		totalScoreLabel.text = totalScore.ToString();
		
		// Resubmit normal mission scores to the leaderboard
		if (!resubmittedAllStats) {
			resubmittedAllStats = true;
			
			// Covers the twelve normal-mode keys only. Index i maps to stat "Mission" + (i+1), so
			// WebMission0 sets Mission1Complete.
			for (int i = 0; i < 12; i++) {
				ResubmitStat("WebMission" + i.ToString(), ("Mission" + (i+1)));
			}
			
			// A total of zero is never submitted.
			if (totalScore > 0) {
				KongHandler.instance.SubmitScore("TotalScore", totalScore);
			}
		}
	}

	/// <summary>
	/// Sums normal-mode scores for missions 0 to 11. A mission with no record adds zero, and
	/// DOUBLEDOWN and SURVIVAL records are not counted.
	/// </summary>
	public static int GetTotalScore() {
		int totalScore = 0;
		
		for (int i = 0; i < 12; i++) {
			MissionStats.MissionData data = MissionStats.GetData("WebMission" + i.ToString());
			if (data != null) {
				totalScore += data.score;
			}		
		}
		
		return totalScore;
	}

	/// <summary>
	/// Sets the stat basestat + "Complete" to 1 when a positive score is stored under guid. A
	/// missing record or a zero score sends nothing.
	/// </summary>
	private void ResubmitStat(string guid, string basestat) {
		MissionStats.MissionData data = MissionStats.GetData(guid);
		if (data != null) {
			int score = data.score;
			if (score > 0) {
				string completestat = basestat + "Complete";

				KongHandler.instance.SetStat(completestat, 1);
			}
		}
	}
	
	void OnDestroy() {
		instance = null;
	}

	void Start() {
		Application.targetFrameRate = 30;
		SoundManager.SetMusicVolume(GameSettings.musicVolume);
		SoundManager.SetEffectsVolume(GameSettings.soundEffectsVolume);
		UpdateMissionButtons();	
		AudioController.PlayMusic("Main-Screen-Theme");
		
		if (jumpIntoMissions) {
			MenuHandlers.ShowMissions();
			jumpIntoMissions = false;
		}
	}
	
	void OnGUI() {
	}
	
	/// <summary>
	/// Recomputes the lock state and score text of all twelve buttons for the current mode. Call it
	/// again after the mode or the records change.
	/// </summary>
	public void UpdateMissionButtons() {
		string ext = string.Empty;
		
		if (mode == MissionMode.DOUBLEDOWN) {
			ext = "-d";
		} else if (mode == MissionMode.SURVIVAL) {
			ext = "-s";
		}
		
		MainMenuLaunchButton b0 = UberFind.Find("UI Root (2D)", "Mission0Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b1 = UberFind.Find("UI Root (2D)", "Mission1Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b2 = UberFind.Find("UI Root (2D)", "Mission2Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b3 = UberFind.Find("UI Root (2D)", "Mission3Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b4 = UberFind.Find("UI Root (2D)", "Mission4Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b5 = UberFind.Find("UI Root (2D)", "Mission5Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b6 = UberFind.Find("UI Root (2D)", "Mission6Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b7 = UberFind.Find("UI Root (2D)", "Mission7Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b8 = UberFind.Find("UI Root (2D)", "Mission8Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b9 = UberFind.Find("UI Root (2D)", "Mission9Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b10 = UberFind.Find("UI Root (2D)", "Mission10Button").GetComponent<MainMenuLaunchButton>();
		MainMenuLaunchButton b11 = UberFind.Find("UI Root (2D)", "Mission11Button").GetComponent<MainMenuLaunchButton>();

		// The first four missions are always open.
		b0.enabled = true;
		b1.enabled = true;
		b2.enabled = true;
		b3.enabled = true;
		
		// Missions 4 to 7 unlock together only when all of 0 to 3 are complete in the same mode;
		// finishing 0 to 3 in NORMAL does not unlock them in DOUBLEDOWN.
		bool mission4to7Enabled = MissionStats.IsMissionComplete("WebMission0" + ext) &&
			MissionStats.IsMissionComplete("WebMission1" + ext) &&
			MissionStats.IsMissionComplete("WebMission2" + ext) &&
			MissionStats.IsMissionComplete("WebMission3" + ext);
		b4.enabled = mission4to7Enabled;
		b5.enabled = mission4to7Enabled;
		b6.enabled = mission4to7Enabled;
		b7.enabled = mission4to7Enabled;

		// Missions 8 to 11 likewise need all of 4 to 7 complete in this mode.
		bool mission8to11Enabled = MissionStats.IsMissionComplete("WebMission4" + ext) &&
			MissionStats.IsMissionComplete("WebMission5" + ext) &&
			MissionStats.IsMissionComplete("WebMission6" + ext) &&
			MissionStats.IsMissionComplete("WebMission7" + ext);
		b8.enabled = mission8to11Enabled;
		b9.enabled = mission8to11Enabled;
		b10.enabled = mission8to11Enabled;
		b11.enabled = mission8to11Enabled;

		MissionStats.MissionData m;
		
		m = MissionStats.GetData("WebMission" + "0" + ext);
		// A missing record or a zero score gives null, which the button shows as empty text on
		// red. Otherwise the text is the score and a time, with completionTime divided by 30
		// before GetTimeString formats it; for example, 1800 becomes 60.0.
		b0.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));

		m = MissionStats.GetData("WebMission" + "1" + ext);
		b1.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "2" + ext);
		b2.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "3" + ext);
		b3.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "4" + ext);
		b4.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "5" + ext);
		b5.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "6" + ext);
		b6.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "7" + ext);
		b7.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "8" + ext);
		b8.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "9" + ext);
		b9.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "10" + ext);
		b10.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
		
		m = MissionStats.GetData("WebMission" + "11" + ext);
		b11.score = (m == null || m.score == 0) ? null : (m.score.ToString() + " / " + GameSpace.GetTimeString(m.completionTime/30.0f, false));
	}
	
	/// <summary>
	/// Posts the key from FileManager as field "k" and returns without waiting. updateChecked is
	/// set as soon as the request starts, not when it finishes.
	/// </summary>
	private void NewsCheck() {
		WebClient client = new WebClient();
		client.UploadValuesCompleted += NewsCallback;
		NameValueCollection nvc = new NameValueCollection();
		nvc.Add("k", FileManager.GetKey());
		client.UploadValuesAsync(new Uri("https://news.example/game/webnews.php"), "POST", nvc);
		updateChecked = true;
	}
	
	/// <summary>
	/// On any error news is reset to null. Otherwise the response bytes are decoded as ASCII, where
	/// bytes above 127 become '?'.
	/// </summary>
	private void NewsCallback(object sender, UploadValuesCompletedEventArgs e) {
		if (e.Error != null) {
			news = null;
		}
		else {
			news = ASCIIEncoding.ASCII.GetString(e.Result);
		}
	}
	
	/// <summary>
	/// -1 never equals a real size, so the first windowed Update always counts as a change and
	/// saves the current size.
	/// </summary>
	private int lastScreenWidth = -1;
	private int lastScreenHeight = -1;
	private void CheckForResolutionChange() {
		if (!Screen.fullScreen) {
			if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight) {
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
				// Reloading first means only the window size differs from the stored settings when
				// they are written back.
				GameSettings.Read();
				GameSettings.windowWidth = lastScreenWidth;
				GameSettings.windowHeight = lastScreenHeight;
				GameSettings.Write();
				SetCameraSize(Screen.height);			
			}
		}
	}
	
	private bool lastFullScreen = false;
	/// <summary>
	/// Updates the full-screen button text only when the mode changes. lastFullScreen starts false,
	/// so a windowed start leaves the label as authored until the first switch.
	/// </summary>
	void Update() {

		CheckForResolutionChange();
		
		if (Screen.fullScreen != lastFullScreen) {
			UberFind.Find("UI Root (2D)", "FSButton").GetComponentInChildren<UILabel>().text = Screen.fullScreen ? "Window" : "Full Screen";
			lastFullScreen = Screen.fullScreen;
		}
	}
	
	/// <summary>
	/// In full-screen mode the display's current resolution is used, so windowWidth and
	/// windowHeight only decide whether a change is needed; in windowed mode they set the size. The
	/// call is skipped when size and mode already match.
	/// </summary>
	public static void SetFullScreen(bool fullScreen, int windowWidth, int windowHeight) {
		if (fullScreen) {
			if ((Screen.width != windowWidth) ||
				(Screen.height != windowHeight) ||
				(!Screen.fullScreen)) {
				Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
			}
		}
		else {
			if ((Screen.width != windowWidth) ||
				(Screen.height != windowHeight) ||
				(Screen.fullScreen)) {
				Screen.SetResolution(windowWidth, windowHeight, false);
			}
		}
	}
	
	public static void SetCameraSize(int screenHeight) {
		// Orthographic size is half the visible height in world units, so half the pixel height
		// gives one unit per pixel. The halving is integer division; for example, 721 gives 360.
		Camera.main.orthographicSize = (float)(screenHeight / 2 * 1);
	}
	
	/// <summary>
	/// Fades all audio over 0.3 seconds and waits 0.35 seconds so the fade finishes before the
	/// scene is replaced.
	/// </summary>
	IEnumerator LoadLevel(string level) {
		AudioController.StopAll(.3f);
		yield return new WaitForSeconds(.35f);
		Application.LoadLevel(level);
	}
	
	IEnumerator DelayedCoverDismiss() {
		// Waits one frame before hiding the cover panel.
		yield return 1;
		NGUITools.SetActive(UberFind.Find("UI Root (2D)", "CoverPanel"), false);
	}

	/// <summary>
	/// On regaining focus, input axes are reset so keys held while away do not keep acting.
	/// </summary>
	public void OnApplicationFocus(bool focus) {
		focused = focus;
		if (focus) {
			Input.ResetInputAxes();
		}
	}
}
