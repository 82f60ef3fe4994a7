/*
 * Fetches and shows an online score table for one mission. RetrieveScores clears the list, stores
 * the mission id and starts a coroutine. The coroutine posts the id with the current sort, time,
 * user and group filters, then parses the XML reply into ScoreEntry rows. OnGUI draws a standalone
 * window unless embedded is set; otherwise a host calls DoEmbeddedScoreWindow. Both paths share
 * DoScoreWindow, where each filter or sort button changes a field and fetches again.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
public class ScoreViewerManager : MonoBehaviour {
	
	public const int WINDOW_WIDTH = 420;
	/// <summary>
	/// In standalone mode OnGUI recomputes this every frame so the window reaches 20 pixels above
	/// the screen bottom; e.g. screen height 768 and windowY 100 give 648.
	/// </summary>
	public int WINDOW_HEIGHT = 350;
	
	/// <summary>
	/// These four values go out as form fields on every query; timefilter "0", "1" and "2" match
	/// the All Time, 3 days and 1 week buttons.
	/// </summary>
	string sort = "time";
	string timefilter = "0";
	string userfilter = string.Empty;
	string groupfilter = string.Empty;
	
	
	
	public delegate void ScoresClosed();
	
	[System.NonSerialized]
	public ScoresClosed scoresClosed;
	
	[System.NonSerialized]
	public string missionTitle;
	
	public bool embedded;
	
	/// <summary>
	/// Null while a fetch is pending, shown as "Retrieving scores....".
	/// </summary>
	List<ScoreEntry> scoreList; 
	string missionGUID;
	public GUISkin skin;
	
	Rect windowRect;
	
	Vector2 scrollPos = new Vector2(0,0);
	public int lastScore;
	public int lastTime;
	
	public float windowX;
	public float windowY;
	
	// Use this for initialization
	void Start () {
		
		
		
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void RetrieveScores(string missionGUID)
	{
		// Clearing first makes the table show the retrieving label until the coroutine replaces
		// the list.
		scoreList = null;
		this.missionGUID = missionGUID;
		StartCoroutine(RetrieveScoresCo());
	}
	
	IEnumerator RetrieveScoresCo()
	{
		string url = "http://game-server.example/creeperworld3/scoreQuery.php";
		
		WWWForm form = new WWWForm();
		form.AddField("gameUID", missionGUID);
		
		form.AddField("sort", sort);
		form.AddField("timefilter", timefilter);
		form.AddField("userfilter", userfilter);
		form.AddField("groupfilter", groupfilter);
		
		WWW www = new WWW(url, form);
		// Suspends the coroutine until the server reply has arrived.
		yield return www;
		
		// The list exists before parsing, so bad XML leaves an empty or partly filled table
		// instead of the pending label; the exception is only logged.
		scoreList = new List<ScoreEntry>();
		
		try
		{
			string result = www.text;
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(result);
			
			ParseScores(doc);
			
		}catch (System.Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
			
		}
		
	}
	
	
	private void ParseScores(XmlDocument doc)
	{
		// Expects a records root whose child elements each hold rank, user, time, score and plays;
		// a missing root makes the loop throw, which the caller catches.
		XmlNode recordsNode = doc.SelectSingleNode("/records");
		
		foreach (XmlNode recordNode in recordsNode.ChildNodes)
        {
			int rank = XMLHelper.ReadIntNode(recordNode, "rank");
			string user = XMLHelper.ReadStringNode(recordNode, "user");
			int time = XMLHelper.ReadIntNode(recordNode, "time");
			int score = XMLHelper.ReadIntNode(recordNode, "score");
			int plays = XMLHelper.ReadIntNode(recordNode, "plays");
			
			ScoreEntry se = new ScoreEntry(rank, user, time, score, plays);
			
			this.scoreList.Add(se);
			
        }
	}
	
	
	public class ScoreEntry
	{
		public int rank;
		public string user;
		public int time;
		public int score;
		public int plays;
		
		public ScoreEntry(int rank, string user, int time, int score, int plays)
		{
			this.rank = rank;
			this.user = user;
			this.time = time;
			this.score = score;
			this.plays = plays;
		}
	}
	
	void OnGUI()
	{
		
		
		
		if (!embedded)
		{
			
			WINDOW_HEIGHT = (int)(Screen.height - (windowY) - 20);
			
			
			
			windowRect = new Rect(windowX, windowY, WINDOW_WIDTH, WINDOW_HEIGHT);
			
			// DoWinScoreWindow ignores the window id it receives.
			GUIUtils.MyWindow(windowRect, this.DoWinScoreWindow, "Online Scores", skin.GetStyle("MyWindow"));
		}
	}
	
	/// <summary>
	/// The argument is used as the layout width, not as a window id.
	/// </summary>
	public void DoEmbeddedScoreWindow(int wi)
	{
		DoScoreWindow(wi);
	}
	
	private void DoWinScoreWindow(int windowID)
	{
		// Gives the window width less 13 as the layout width: 420 becomes 407.
		DoScoreWindow(WINDOW_WIDTH - 13);
	}
	
	private void DoScoreWindow(int WW)
	{
		
		GUILayout.BeginVertical(skin.GetStyle("BoxSemiTransparent"), GUILayout.Width(WW));
		
		if (this.missionTitle != null)
		{
			GUIStyle titleStyle = new GUIStyle();
			titleStyle.fontSize = 20;
			titleStyle.normal.textColor = Color.white;
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			GUILayout.Label(this.missionTitle, titleStyle);
			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
		}	
		
		bool isDifficulty = this.missionGUID.EndsWith("-d");
		bool isSpeed = this.missionGUID.EndsWith("-s");
		
				
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Time Range:");
		
		GUI.contentColor = timefilter == "1" ? Color.green : Color.white;
		if(GUILayout.Button("3 days"))
		{
			timefilter = "1";
			RetrieveScores(this.missionGUID);
		}
		GUI.contentColor = timefilter == "2" ? Color.green : Color.white;
		if(GUILayout.Button("1 week"))
		{
			timefilter = "2";
			RetrieveScores(this.missionGUID);
		}
		GUI.contentColor = timefilter == "0" ? Color.green : Color.white;
		if(GUILayout.Button("All Time"))
		{
			timefilter = "0";
			RetrieveScores(this.missionGUID);
		}
		GUI.contentColor = Color.white;
		
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("User Filter:", GUILayout.Width(65));
		// Typed filters take effect only when Apply or another fetch button runs, since the query
		// reads these fields.
		userfilter = GUILayout.TextField(userfilter);
		
		GUILayout.Space(20);
		GUILayout.Label("Group Filter:", GUILayout.Width(75));
		
		groupfilter = GUILayout.TextField(groupfilter);
		
		if(GUILayout.Button("Apply"))
		{
			RetrieveScores(this.missionGUID);
		}
		
		GUILayout.EndHorizontal();
		
		GUIStyle lStyle = new GUIStyle(GUI.skin.label);
		lStyle.fontStyle = FontStyle.Bold;
		
		GUIStyle bStyle = new GUIStyle(GUI.skin.button);
		bStyle.fontStyle = FontStyle.Bold;
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("#", lStyle, GUILayout.Width(50));
		GUILayout.Label("Player", lStyle, GUILayout.ExpandWidth(true));
		// The Score and Time column headers double as sort buttons that fetch again.
		if(GUILayout.Button("Score", bStyle, GUILayout.Width(50)))
		{
			sort = "score";
			RetrieveScores(this.missionGUID);
		}
		if(GUILayout.Button("Time", bStyle, GUILayout.Width(60)))
		{
			sort = "time";
			RetrieveScores(this.missionGUID);
		}
		GUILayout.Space(20);
		GUILayout.EndHorizontal();
		
		scrollPos = GUILayout.BeginScrollView(scrollPos);
		
		if (scoreList == null)
		{
			GUILayout.Label("Retrieving scores....");
		}else{
			
			foreach (ScoreEntry se in scoreList)
			{
				GUILayout.BeginHorizontal("box");
				GUILayout.Label(se.rank.ToString(), GUILayout.Width(50));
				
				GUILayout.Label(se.user, GUILayout.ExpandWidth(true));
				GUILayout.Label(se.score.ToString(), GUILayout.Width(50));
				// The stored time is divided by 30 before formatting; e.g. 1800 is passed as 60.
				GUILayout.Label(GameSpace.GetTimeString(se.time / 30f, false), GUILayout.Width(60));
				
				GUILayout.EndHorizontal();
			}
		}
		
		
		GUILayout.EndScrollView();
		
		if (this.scoresClosed != null)
		{
			if (GUILayout.Button("Close"))
			{
				// Hides this object and its children before the callback runs.
				this.gameObject.SetActiveRecursively(false);
				this.scoresClosed();
			}
		}
		
		GUILayout.EndVertical();
	}
	
	private string GetBaseMissionGUID()
	{
		if (this.missionGUID.EndsWith("-d") || this.missionGUID.EndsWith("-s"))
			return this.missionGUID.Substring(0, this.missionGUID.Length - 2);
		else
			return this.missionGUID;
	}
	
	
	
}
