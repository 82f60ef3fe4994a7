/*
 * Shows the end-of-mission results window and sends the player's best score to an online
 * leaderboard. Start reads the stored MissionStats data for missionGUID, places the window, asks
 * ScoreViewerManager for the score table and reports score stats through KongHandler. When dmdCode
 * is set, Start also looks up the mission's online name. OnGUI draws the window only when a best
 * score and time exist, and its Submit button runs SubmitScore. SubmitScore builds a
 * newline-separated payload, appends an MD5 hash, RC4-ciphers and hex-encodes it, and posts it
 * from SubmitScoreCo, whose reply moves scoreSubmittedState between 0, 1 and 2.
 */
using UnityEngine;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;

public class ResultsManager : MonoBehaviour {
	public GUISkin skin;
	
	
	ResultsGUI resultsGUI;
	
	/// <summary>
	/// Set in Awake so static code and DoScoreWindow can reach the live component through
	/// ResultsManager.instance.
	/// </summary>
	[NonSerialized]
	static public ResultsManager instance = null;
	
	/// <summary>
	/// Static, so the values outlive scene loads; Start, the submit payload and
	/// ResultsMenuHandler.ResultsClose all read missionGUID.
	/// </summary>
	static public string missionGUID = "f34c9a44783ab18d999f0505362f79c6";
	static public string missionTitle = "TEST";
	
	/// <summary>
	/// A non-null value turns on the name box, adds 75 pixels to the window height, and puts the
	/// code and proposed name into the submitted payload.
	/// </summary>
	public static string dmdCode = null;
	const int WINDOW_WIDTH = 350;
	public MissionStats.MissionData md;
	
	[NonSerialized]
	public string sort="score";
	
	public ScoreViewerManager scoreViewerManager;
	
	[NonSerialized]
	public int scoreSubmittedState = 0;  // 0:Awaiting Entry, 1:Submitting, 2:Submitted
	[NonSerialized]
	public string scoreSubmitError = null;
	
	/// <summary>
	/// Overwritten in Start, which recomputes the height before building windowRect.
	/// </summary>
	int WINDOW_HEIGHT = 285;
	
	string playerNameText = string.Empty;
	string groupText = string.Empty;
	string missionNewName = string.Empty;
	
	string submitErrorText = null;
	
	/// <summary>
	/// Raised by SubmitScoreCallback so that the score table refresh runs from Update instead of
	/// inside the callback.
	/// </summary>
	bool callRetrieveScores = false;
	
	GUIStyle windowStyle;
	Rect windowRect;
	GUIStyle rateBarStyle;
	
	private GUIStyle butStyle;
	
	public string missionName = null;
	
	void Awake () {
		instance = this;
		
		// The GUIStyle copy constructor is used so later changes to these styles leave the shared
		// skin untouched.
		windowStyle = new GUIStyle(skin.GetStyle("PropertyWindow"));
		
		rateBarStyle = new GUIStyle(skin.GetStyle("RateBar"));
	}
	void Start () {
		
		// Every HTTPS request made through ServicePointManager in this process goes through
		// DummyPolicy: the SslPolicyErrors value is cast to int, and only 0, meaning no policy
		// errors, is accepted.
		ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => new DummyPolicy().CheckValidationResult(null, c, null, (int)e);

		// Makes POST requests send their body at once instead of waiting for an HTTP 100 Continue
		// reply.
		ServicePointManager.Expect100Continue = false;
		
		WINDOW_HEIGHT = 270;		
		if (ResultsManager.dmdCode != null) { WINDOW_HEIGHT += 75; }
		
		// Centred horizontally and lifted 155 pixels above centre; on a 1280x720 screen with
		// dmdCode set (height 345), x is 640-175=465 and y is 360-172-155=33, so the score viewer
		// below starts at y 33+345+3=381.
		windowRect = 	new Rect(Screen.width/2 - WINDOW_WIDTH/2,Screen.height/2 - WINDOW_HEIGHT/2 - 155, WINDOW_WIDTH, WINDOW_HEIGHT);
		
		scoreViewerManager.windowX = Screen.width/2 - 100 - 110;
		scoreViewerManager.windowY = windowRect.y + windowRect.height + 3;
		
		md  = MissionStats.GetData (missionGUID);
		
		// Without a run that has both a positive score and a positive time, the viewer gets 0 and
		// int.MaxValue as its last score and time.
		if (scoreViewerManager != null) {
			if (md != null && md.score > 0 && md.completionTime > 0) {
				scoreViewerManager.lastScore = md.score;
				scoreViewerManager.lastTime = md.completionTime;
			}
			else {
				scoreViewerManager.lastScore = 0;
				scoreViewerManager.lastTime = int.MaxValue;
			}	
		}

		
		scoreViewerManager.RetrieveScores(missionGUID);
		
		if (dmdCode != null) {
			RetrieveName();
		}
		
		// Pre-fills the name and group fields with what the last submission saved through
		// GameSettings.Write.
		GameSettings.Read();
		playerNameText = GameSettings.userName;
		groupText = GameSettings.groupName;
		
		// Maps WebMission0..WebMission11 to Mission1..Mission12, so WebMission2 reports
		// "Mission3Score" and sets "Mission3Complete" to 1; any other GUID leaves the tag empty,
		// giving "Score" and "Complete".
		if (md != null && md.score > 0) {			
			
			string tag = string.Empty;
			if (missionGUID == "WebMission0") {
				tag = "Mission1"; 
			}
			else if (missionGUID == "WebMission1") {
				tag = "Mission2"; 
			}
			else if (missionGUID == "WebMission2") {
				tag = "Mission3"; 
			}
			else if (missionGUID == "WebMission3") {
				tag = "Mission4"; 
			}
			else if (missionGUID == "WebMission4") {
				tag = "Mission5"; 
			}
			else if (missionGUID == "WebMission5") {
				tag = "Mission6"; 
			}
			else if (missionGUID == "WebMission6") {
				tag = "Mission7"; 
			}
			else if (missionGUID == "WebMission7") {
				tag = "Mission8"; 
			}
			else if (missionGUID == "WebMission8") {
				tag = "Mission9"; 
			}
			else if (missionGUID == "WebMission9") {
				tag = "Mission10"; 
			}
			else if (missionGUID == "WebMission10") {
				tag = "Mission11"; 
			}
			else if (missionGUID == "WebMission11") {
				tag = "Mission12"; 
			}
			
			string scoreTag = tag + "Score";
			string ach = tag + "Complete";
			
			KongHandler.instance.SubmitScore(scoreTag, md.score);
			KongHandler.instance.SetStat(ach, 1);
			
			KongHandler.instance.SubmitScore("TotalScore", MainMenu.GetTotalScore() );
		}
		
		
	}
	
	void Update () {
		// The flag is cleared before the call so the refresh runs once per request.
		if (callRetrieveScores) {
			callRetrieveScores = false;
			scoreViewerManager.RetrieveScores(missionGUID);
		}
	}
	
	void OnGUI () {
		
		// Built lazily because GUI.skin can only be read inside OnGUI.
		if (butStyle == null) {
			butStyle = new GUIStyle(GUI.skin.button);
			butStyle.fontStyle = FontStyle.Bold;
		}
		
		// Same test as in Start: without a recorded best score and time, only a Continue button is
		// drawn.
		if (md != null && md.score > 0 && md.completionTime > 0) {
			
			GUIUtils.MyWindow (windowRect,DoScoreWindow,null,skin.GetStyle("MyWindow"));
			
	
		}
		else {
			GUILayout.BeginHorizontal(GUILayout.Width(Screen.width));
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("Continue", butStyle)) {
				ResultsMenuHandler.ResultsClose();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
	}
	
	/// <summary>
	/// Window body; styles are rebuilt on every GUI pass, and the outer
	/// BeginHorizontal/BeginVertical opened under Stats are closed at the end of the method, after
	/// all three submit states.
	/// </summary>
	void DoScoreWindow(int windowID) {
		
		GUIStyle SCtextStyle		= new GUIStyle();
		SCtextStyle.fontSize 		= 16;
		SCtextStyle.normal.textColor= Color.white;	
		
		GUIStyle SCnumberStyle		= new GUIStyle();
		SCnumberStyle.fontSize 		= 18;
		SCnumberStyle.normal.textColor= Color.white;	
		
		GUIStyle hdrStyle		= new GUIStyle();
		hdrStyle.fontSize 		= 16;
		hdrStyle.normal.textColor= Color.white;	
		
		GUIStyle dmdIDStyle 		= new GUIStyle();
		dmdIDStyle.fontSize 		= 8;
		dmdIDStyle.margin = new RectOffset(0,0,0,0);
		dmdIDStyle.padding = new RectOffset(0,0,0,0);
		dmdIDStyle.normal.textColor= Color.white;	
		dmdIDStyle.alignment = TextAnchor.LowerLeft;	
		
		GUIStyle RetryStyle = new GUIStyle(GUI.skin.GetStyle("Toggle"));
		RetryStyle.margin = new RectOffset(0,0,0,0);
		RetryStyle.padding = new RectOffset(0,0,0,0);
		RetryStyle.alignment = TextAnchor.UpperLeft;
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Mission Results",hdrStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(missionTitle,hdrStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();		

		// Stats
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(skin.GetStyle("BoxSemiTransparent"),GUILayout.Width(320));
		GUILayout.BeginHorizontal();
		
		GUI.contentColor = new Color(0.9f,0.9f,0.9f);
		GUILayout.Label("Current Time:", hdrStyle, GUILayout.Width(120));
		// Current rows show the last run (lastCompletionTime, lastScore) and best rows the stored
		// best (completionTime, score); times are divided by 30 before GameSpace.GetTimeString
		// formats them.
		GUILayout.Label(GameSpace.GetTimeString(instance.md.lastCompletionTime/30f,false), hdrStyle);
		GUI.contentColor = Color.white;
		GUILayout.EndHorizontal();
		
		
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Best Time:", hdrStyle, GUILayout.Width(120));
		GUILayout.Label(GameSpace.GetTimeString(instance.md.completionTime/30f,false), SCnumberStyle);
		GUILayout.EndHorizontal();
	
		GUILayout.BeginHorizontal();
		GUI.contentColor = new Color(0.9f,0.9f,0.9f);
		GUILayout.Label("Current Score:", hdrStyle, GUILayout.Width(120));
		GUILayout.Label(instance.md.lastScore.ToString(), hdrStyle);
		GUI.contentColor = Color.white;
		GUILayout.EndHorizontal();
		
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Best Score:", hdrStyle, GUILayout.Width(120));
		GUILayout.Label(instance.md.score.ToString(), SCnumberStyle);
		GUILayout.EndHorizontal();
		
		// States 0 and 1 show the name and group fields; state 2 shows only the confirmation and
		// Continue.
		int scoreStatus = instance.scoreSubmittedState;
		if (scoreStatus <= 1) {
			
			
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Name:", GUILayout.Width(100));
			// In state 0 the field is editable; in state 1 the TextField return value is
			// discarded, so typing has no effect while a submission is in flight.
			if (scoreStatus == 0) {
				if (playerNameText == null) { playerNameText = string.Empty; }
				playerNameText = GUILayout.TextField(playerNameText);
				// Caps input each frame, so pasting 30 characters leaves the first 28.
				if (playerNameText.Length > 28) { playerNameText = playerNameText.Substring(0,28); }
			}
			else {
				GUILayout.TextField(playerNameText);
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Group(optional):", GUILayout.Width(100));
			if (scoreStatus == 0) {
				if (groupText == null) { groupText = string.Empty; }
				groupText = GUILayout.TextField(groupText);
				if (groupText.Length > 28) { groupText = groupText.Substring(0,28); }
			}
			else {
				GUILayout.TextField(groupText);
			}
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
			
			if (submitErrorText != null) {
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUI.contentColor = Color.red;
				GUILayout.Label(submitErrorText);
				GUI.contentColor = Color.white;
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
			}
			
			
			if (dmdCode != null) { DoNameBox(); }
			
			// With a DMD code, the submit buttons stay hidden until the name lookup has set
			// missionName to a value other than null.
			if ((dmdCode == null) || (missionName != null)) {
				if (scoreStatus == 0)  {
					
					// The prompt appears while MissionStats reports this mission's score as not
					// yet submitted.
					if (!MissionStats.GetSubmittedScore(missionGUID)) {
						GUILayout.BeginHorizontal();
						GUILayout.FlexibleSpace();
						GUI.contentColor = Color.yellow;
						GUILayout.Label("New or improved score/time. Submit it!");
						GUI.contentColor = Color.white;
						GUILayout.FlexibleSpace();
						GUILayout.EndHorizontal();
					}
					
					GUI.contentColor = Color.green;
					if (GUILayout.Button("Submit Score to DaltaDor.example",butStyle)) {
						// An empty name makes SubmitScore return at once, leaving the state at 0
						// and the button available.
						SubmitScore(playerNameText, groupText);
					}
					GUI.contentColor = Color.white;
					
					if (GUILayout.Button("Continue Without Submitting",butStyle)) { 
						ResultsMenuHandler.ResultsClose();
					}
				}
				else {
					GUILayout.Label("Submitting Score...");
				}
			}
		}
		else if (instance.scoreSubmittedState == 2) {
			GUILayout.Label("SCORE SUBMITTED!");
			
			GUI.contentColor = 	Color.green;
			if (GUILayout.Button("Continue",butStyle)) {
				ResultsMenuHandler.ResultsClose();
			}
			
			GUI.contentColor = Color.white;
		}
		
		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}

	
	/// <summary>
	/// Shows one of three states from missionName: null means the lookup is still running, empty
	/// means unnamed (a name entry field is shown), and any other text is shown as the name.
	/// </summary>
	public void DoNameBox() {
		
		GUIStyle labelStyle = new GUIStyle();
		labelStyle.fontSize = 14;
		labelStyle.normal.textColor = Color.white;
		
		GUIStyle nameStyle 		= new GUIStyle();
		nameStyle.fontSize 		= 13;
		nameStyle.normal.textColor= Color.white;	
		
		GUIStyle explanationStyle = new GUIStyle();
		explanationStyle.fontSize = 9;
		explanationStyle.normal.textColor= Color.white;	
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical("box",GUILayout.Width(305));
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Online DMD Name",labelStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		if (missionName == null) {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Retrieving....",nameStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		else if (missionName == string.Empty) {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Not Named.  You can name it!",nameStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("(Only Letters, Numbers, _ -  allowed.)",explanationStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			missionNewName = GUILayout.TextField(missionNewName, GUILayout.Width(220));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			// The typed name is filtered through this pattern and cut to 28 characters on every
			// frame, so missionNewName sent with the score is already limited.
			Regex rgx = new Regex(@"[^ 'a-zA-Z0-9_-]+$");
			missionNewName = rgx.Replace(missionNewName,string.Empty);
			if (missionNewName.Length > 28) { missionNewName = missionNewName.Substring(0,28); }
			
		}
		else {
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(missionName,nameStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}
	
	
	/// <summary>
	/// Saves name and group to GameSettings before sending, so they pre-fill the next results
	/// screen even if the submission fails.
	/// </summary>
	public void SubmitScore(string user, string grp) {
		
		if (user == null) { return; }
		if (user == string.Empty) { return; }
		GameSettings.userName = user;
		GameSettings.groupName = grp;
		GameSettings.Write();
		
		// Set before any network work so the next GUI pass locks the fields and shows "Submitting
		// Score...".
		scoreSubmittedState = 1;
		
		string key = FileManager.GetKey();
		
		
		// These locals shadow the static dmdCode; name and code stay null, and later become empty
		// lines, when no DMD is involved.
		string dmdCode = null;
		string newName = null;
		if (ResultsManager.dmdCode != null) {
			dmdCode = ResultsManager.dmdCode; // record the DMD code so that its name can be updated if submit is successful
			newName = missionNewName;
		}
		
		// Sends the stored best score, time, play count and last-played value from md, not the
		// current run's values.
		SubmitScore(missionGUID, missionTitle, "2.05", key, user, grp, md.score, md.completionTime, md.playCount, md.lastPlayed, newName, dmdCode);
	}
	
	void SubmitScore(string missionGUID, string title, string version, string key, string user, string grp, int score, int time, int playCount, long lastPlayed, string name, string code)
	{
		Debug.Log("SubmitScore "+missionGUID);
		// Nulls become empty strings so every field still takes exactly one line in the payload.
		if (name == null) { name = string.Empty; }
		if (code == null) { code = string.Empty; }
		// Thirteen fields, each followed by a newline, start with this format number; a score of
		// 1200 contributes the line "1200\n".
		string data = "1";//version number of data submitted
		data += "\n";
		data += missionGUID;
		data += "\n";
		data += title;
		data += "\n";
		data += version;
		data += "\n";
		data += key;
		data += "\n";
		data += user;
		data += "\n";
		data += grp;
		data += "\n";
		data += score;
		data += "\n";
		data += time;
		data += "\n";
		data += playCount;
		data += "\n";
		data += lastPlayed;
		data += "\n";
		data += name;
		data += "\n";
		data += code;
		data += "\n";
		// The hash covers everything up to and including the last newline and is appended with no
		// newline after it.
		string hash = MD5.Hash(Encoding.UTF8.GetBytes(data));
		data += hash;
		// The ciphered bytes are sent as hex text in the form field scoredata.
		byte[] request = RC4.Cipher("RC4_KEY_PLACEHOLDER",data);
		string hex = RC4.GetHexFromBytes(request);
		
		StartCoroutine(SubmitScoreCo(hex));
	}
	
	/// <summary>
	/// Reply handler for an upload event; like SubmitScoreCo it reads the reply's leading digit,
	/// and it also marks the mission as submitted and requests a score refresh.
	/// </summary>
	void SubmitScoreCallback(object sender, UploadValuesCompletedEventArgs e) {
		
		submitErrorText = null;
		if (e.Error != null) {
			
			Debug.Log("WWW Error: "+ e.Error.Message);
			scoreSubmittedState = 0;
		}
		else {
			
			string result = System.Text.Encoding.ASCII.GetString(e.Result);
			result.Trim();
			
			if (result.StartsWith("1")) {
				scoreSubmittedState = 2;
				if (dmdCode != null && missionNewName != null && missionNewName != string.Empty) {
					missionTitle = missionNewName;
				}
				try {
					string rank = "-1";
					string allTimeRankMissionScore = "-1";
					if (result.Length > 2) {
						string confirmation = result.Substring(2);
						string[] subStr = confirmation.Split(' ');
						rank = subStr[0];
						if (subStr.Length > 1) { allTimeRankMissionScore = subStr[1]; }
					}
				}
				catch (Exception) {
					Debug.Log(e.ToString());
					
				}
				
			}
			else if (result.StartsWith("2")) { // name taken error
				scoreSubmittedState = 0;
				submitErrorText = "DMD name NOT submitted. Name already taken!";
			}
			else if (result.StartsWith("3")) {// name format invalid error
				scoreSubmittedState = 0;
				string resultMsg = "Error";
				if (result.Length > 1) { resultMsg = result.Substring(2); }
				submitErrorText = resultMsg;
			}
			else {
				scoreSubmittedState = 0;
			}
			
			
			
			callRetrieveScores = true;
			MissionStats.SetSubmittedScore(missionGUID , true);
		}
		
	}
	
	
	
	/// <summary>
	/// Posts the hex payload and waits for the reply; a transport error returns the state to 0 so
	/// the player can try again.
	/// </summary>
	IEnumerator SubmitScoreCo(string scoredata) {
		string url = "https://daltador.example/creeperworld3/submitScore.php";
		
		WWWForm form = new WWWForm();
		form.AddField("scoredata", scoredata);
		WWW www = new WWW(url,form);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)) {
			
			Debug.Log("WWW Error: "+ www.error);
			scoreSubmittedState = 0;
			scoreSubmitError = www.error;
		}
		else {
			// Refreshes the score table whenever the server answered, whatever the reply says.
			scoreViewerManager.RetrieveScores(missionGUID);
			string result = www.text.Trim();
			submitErrorText = null;
			// The leading digit selects the outcome: "1" means stored, "2" means the DMD name is
			// taken, and "3 Invalid name" shows "Invalid name", the text after the first two
			// characters; any other reply goes back to state 0 with no message.
			if (result.StartsWith("1")) {
				scoreSubmittedState = 2;
			}
			else if (result.StartsWith("2")) { // name taken error
				scoreSubmittedState = 0;
				submitErrorText = "DMD name NOT submitted. Name already taken!";
			}
			else if (result.StartsWith("3")) { // name format invalid error
				scoreSubmittedState = 0;
				submitErrorText = result.Length > 2 ? result.Substring(2) : "Error";
			}
			else {
				scoreSubmittedState = 0;
			}
		}
		
	}
	
	/// <summary>
	/// A cached name is used directly; only a cache miss starts the server lookup, and until it
	/// finishes missionName stays null.
	/// </summary>
	void RetrieveName() {
		missionName = DMDNameCache.GetName(dmdCode);
		if (missionName == null) {
			StartCoroutine(RetrieveNameCo());
		}
	}
	
	IEnumerator RetrieveNameCo() {
		
		string url = "http://daltador.example/creeperworld3/dmdNameQuery.php";
		
		WWWForm form = new WWWForm();
		// The query is keyed by missionGUID, not by dmdCode.
		form.AddField("gameUID", ResultsManager.missionGUID);
		WWW www = new WWW(url,form);
		yield return www;
		try {
			string result = www.text;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(result);
			ParseName(doc);
		} 
		catch (Exception e) {
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
			// A failed request or unparsable XML stores this message, which DoNameBox then shows
			// as the name and which also shows the submit buttons.
			missionName = "Name could not be retrieved.";			
		}
		
	}
	
	void ParseName(XmlDocument doc) {
	
	//<missionName>...</missionName>

		XmlNode xmlMissionName = doc.SelectSingleNode("/record");
		// Reads missionName under the /record root; a missing value becomes empty, which DoNameBox
		// treats as unnamed.
		missionName = XMLHelper.ReadStringNode(xmlMissionName,"missionName");
		if (missionName == null) { missionName = string.Empty; }
	}

	
	
	
	/// <summary>
	/// Certificate check used by the callback in Start: a certificate passes only when the problem
	/// code is 0.
	/// </summary>
	public class DummyPolicy : ICertificatePolicy
	{
		public bool CheckValidationResult (
			ServicePoint srvPoint, X509Certificate certificate,
			WebRequest request, int certificateProblem )
		{
			return certificateProblem == 0;
		}
	}
	

}
