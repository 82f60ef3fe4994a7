/*
 * Shows the online name of a DMD mission and lets the player give it a name. RetrieveName checks
 * DMDNameCache by code and, only on a miss, posts the mission id to a name query and parses the
 * XML reply. DoNameWindow renders missionName as one of three states: null means pending, empty
 * means unnamed, and any other value is the name. When unnamed and nameOnly is false, the player
 * can type a name, which SubmitName posts with the code before fetching the name again. OnGUI
 * hosts the window unless embedded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

public class SubmitDMDNameManager: MonoBehaviour {
	
	
	
	
	
	public delegate void ScoresClosed();
	
	[System.NonSerialized]
	public ScoresClosed scoresClosed;
	
	[System.NonSerialized]
	public string missionGUID;
	[System.NonSerialized]
	public string dmdCode;
	
	/// <summary>
	/// When true, an unnamed mission only shows a message, with no entry box.
	/// </summary>
	public bool nameOnly = false;
	
	[System.NonSerialized]
	public string missionName;
	
	
	public bool embedded;
	
	
	/// <summary>
	/// Player input, filtered and trimmed every frame in DoNameWindow.
	/// </summary>
	string missionNewName = string.Empty;
	
	
	
	public const int WINDOW_WIDTH = 360;
	
	
	public const int WINDOW_HEIGHT = 145;
	
	public GUISkin skin;
	
	Rect windowRect;
	
	Vector2 scrollPos = new Vector2(0,0);
	
	
	public float windowX;
	public float windowY;
	
	// Use this for initialization
	void Start () {
		
		
		
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	public void RetrieveName(string missionGUID, string dmdCode)
	{
		this.missionGUID = missionGUID;
		this.dmdCode = dmdCode;
		
		
		// The cache is keyed by dmdCode, while the server query sends missionGUID.
		missionName = DMDNameCache.GetName(dmdCode);
		
		// On a cache hit no request is made and the name shows at once.
		if (missionName == null)
		StartCoroutine(RetrieveNameCo());
		
	}
	
	IEnumerator RetrieveNameCo()
	{
		string url = "http://game-server.example/creeperworld3/dmdNameQuery.php";
		
		WWWForm form = new WWWForm();
		form.AddField("gameUID", missionGUID);
		
		
		
		WWW www = new WWW(url, form);
		yield return www;
		
		
		try
		{
			string result = www.text;
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(result);
			
			ParseName(doc);
			
		}catch (System.Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
			
			// A visible message ends the pending state; being non-empty, it also hides the naming
			// controls.
			missionName = "Name could not be retrieved.";
			
		}
		
	}
	
	
	private void ParseName(XmlDocument doc)
	{
		// Expects a record root with a missionName child; a null read becomes empty, so the reply
		// counts as unnamed.
		XmlNode recordNode = doc.SelectSingleNode("/record");
		
		missionName = XMLHelper.ReadStringNode(recordNode, "missionName");
		if (missionName == null)
			missionName = string.Empty;
		
	}
	
	public void SubmitName()
	{
		// Only names of 1 to 32 characters are sent.
		if (missionNewName != null && missionNewName != string.Empty && missionNewName.Length <= 32  && missionNewName.Length > 0)
		{
			
			StartCoroutine(SubmitNameCo());
		}
		
		
	}
	
	IEnumerator SubmitNameCo()
	{
		string url = "http://game-server.example/creeperworld3/dmdNameSubmit.php";
		
		WWWForm form = new WWWForm();
		form.AddField("missionName", missionNewName);
		// The submitted name is tied to the DMD code, not to the mission id.
		form.AddField("code", dmdCode);
		
		
		WWW www = new WWW(url, form);
		yield return www;
		
		
		try
		{
			string result = www.text;
			
		}catch (System.Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
			
		}
		
		// Runs whether or not the submit failed, refreshing the shown name through the cache
		// lookup first.
		RetrieveName(missionGUID, dmdCode);
		
	}
	
	 
	
	void OnGUI()
	{
		
		
		if (!embedded)
		{
		windowRect = new Rect(windowX, windowY, WINDOW_WIDTH, WINDOW_HEIGHT);
		
		GUIUtils.MyWindow(windowRect, this.DoNameWindow, string.Empty, skin.GetStyle("MyWindow"));
		}
	
		
	
	}
	
	
	
	public void DoNameWindow(int windowID)
	{
		
		GUIStyle titleStyle = new GUIStyle();
		titleStyle.fontSize = 18;
		titleStyle.normal.textColor = Color.white;
		
		GUIStyle nameStyle = new GUIStyle();
		nameStyle.fontSize = 16;
		nameStyle.normal.textColor = Color.white;
		
		GUIStyle itaLeftComment = new GUIStyle();
		itaLeftComment.fontSize = 10;
		itaLeftComment.normal.textColor = Color.white;
		
		
		
		// The box width is 360 less 25, which is 335.
		GUILayout.BeginVertical("box", GUILayout.Width(WINDOW_WIDTH - (14 + 11)));
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Online DMD Mission Name", titleStyle);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		// Null means a fetch is pending, empty means unnamed, and anything else is shown as the
		// name.
		if (this.missionName == null)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Retrieving....", nameStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}else if (this.missionName == string.Empty)
		{
			if (!nameOnly)
			{
			
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.Label("Not Named.  You can name it!", nameStyle);
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.Label("(Only Letters, Numbers, _ -  allowed.)", itaLeftComment);
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				this.missionNewName = GUILayout.TextField(this.missionNewName, GUILayout.Width(170));
				
				
				if (this.missionNewName.Length > 32)
				{
					this.missionNewName.Substring(0, 32);
				}
				
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				
				// Strips a trailing run of characters other than space, apostrophe, ASCII letters,
				// digits, underscore and hyphen; e.g. "Map#!" becomes "Map".
				Regex r = new Regex("[^\\ 'a-zA-Z0-9_-]+$");
				this.missionNewName = r.Replace(this.missionNewName, string.Empty);
				
				// Trims to 22 characters every frame, so a 25-character entry is cut down before
				// submit.
				if (this.missionNewName.Length > 22)
				{
					this.missionNewName = this.missionNewName.Substring(0, 22);
				}
				
				if(GUILayout.Button("Submit Name"))
				{
					SubmitName();
				}
				
			}else
			{
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.Label("Not Named.  Play and you can name it!", nameStyle);
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				
			}
			
			
			
		}else
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(this.missionName, nameStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		GUILayout.EndVertical();
	}
	
	
	
}
