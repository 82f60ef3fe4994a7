/*
 * Fetches a filtered list of shared maps from a web service, turns the XML reply into table rows,
 * and draws them as a clickable table with Unity's immediate-mode GUI. DoNameTable runs on every
 * GUI pass. Changing a sort toggle, pressing Filter or pressing Return calls RetrieveTable, which
 * clears nameList and starts a coroutine that posts the filters and fills nameList through
 * ParseNames. While nameList is null the table shows "Retrieving...". Clicking a row hands its map
 * code to WorldMachineManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class DMDNameViewer : MonoBehaviour
{
    /// <summary>
    /// One table row, built only by ParseNames. size holds "WxH" text, started is true when local
    /// DMD stats already hold the same code, and score stays 0 when no mission record matches.
    /// </summary>
    public class NameEntry
    {
        public int id;
        public string name;
        public string size;
        public string owner;
        public int plays;
        public float rating;
        public string code;
        public bool started;
        public int score;

        public NameEntry(int id, string name, string size, string owner, int plays, float rating, string code, bool started, int score)
        {
            this.id= id;
            this.name = name;
            this.size = size;
            this.owner = owner;
            this.plays = plays;
            this.rating = rating;
            this.code = code;
            this.started = started;
            this.score = score;
        }
    }

    private List<NameEntry> nameList;
    private GUIStyle entryStyle;
    private Vector2 nameTableScrollPos = new Vector2(0.0f, 0.0f);
    
    /// <summary>
    /// A string code for the server's sort mode: the toggles use "0", "1", "2", "3" and "5", and
    /// "4" means start-at mode. Each assignment is stored in GameSettings and written out at once,
    /// so the choice persists between sessions.
    /// </summary>
    private string playedfilter
    {
        set
        {
            GameSettings.dmd_playedfilter = value;
            GameSettings.Write();
        }
        get
        {
            return GameSettings.dmd_playedfilter;
        }
    }

    private string namefilter
    {
        set
        {
            GameSettings.dmd_namefilter = value;
            GameSettings.Write();
        }

        get
        {
            return GameSettings.dmd_namefilter;
        }
    }

    private string numfilter
    {
        set
        {
            GameSettings.dmd_numfilter = value;
            GameSettings.Write();
        }
        get
        {
            return GameSettings.dmd_numfilter;
        }
    }

    /// <summary>
    /// Sent as raw text from a text field, with no number parsing on this side.
    /// </summary>
    private string startAt
    {
        set
        {
            GameSettings.dmd_startAt = value;
            GameSettings.Write();
        }
        get
        {
            return GameSettings.dmd_startAt;
        }
    }

    /// <summary>
    /// Nulling the list first makes DoNameTable show "Retrieving..." until a reply arrives. A
    /// second call made before the first reply starts another coroutine, and whichever one finishes
    /// last leaves its list.
    /// </summary>
    public void RetrieveTable()
    {
        nameList = null;
        StartCoroutine(RetrieveTableCo());
    }

    private IEnumerator RetrieveTableCo()
    {
        string url = "http://daltador.com/creeperworld3/dmdNameTable.php";
        
        WWWForm form = new WWWForm();
        form.AddField("playedfilter", playedfilter);
        form.AddField("namefilter", namefilter);
        form.AddField("startAt", startAt);

        WWW www = new WWW(url, form);
        yield return www;
        
        // The list is made empty before parsing. A failed or malformed reply therefore shows "No
        // results" rather than staying on "Retrieving...", and rows added before an exception stay
        // in the list.
        nameList = new List<NameEntry>();
        try
        {
            string result = www.text;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);            
            ParseNames(doc);
        }
        catch (Exception err)
        {
            Debug.Log(err.Message);
            Debug.Log(err.StackTrace);
        }
    }

    void ParseNames( XmlDocument doc )
    {
        //Parse out all the map codes to determine if we've played them.
        List<DMDStats.DMDData> statList = DMDStats.GetData();
        // Uses the indexer rather than Add, so duplicate codes don't throw and the last entry for
        // a code wins.
        Dictionary<string, DMDStats.DMDData> codeDict = new Dictionary<string,DMDStats.DMDData>();
        foreach (DMDStats.DMDData dmdData in statList)
        {
            codeDict[dmdData.code] = dmdData;
        }

        // Each child of the root "records" element is one map. If that root is missing,
        // recordsNode is null, the loop throws, and RetrieveTableCo catches and logs it.
        XmlNode recordsNode = doc.SelectSingleNode("/records");
        foreach (XmlNode recordNode in recordsNode.ChildNodes)
        {
            int id = XMLHelper.ReadIntNode(recordNode, "id");
            string name = XMLHelper.ReadStringNode(recordNode, "name");
            int plays = XMLHelper.ReadIntNode(recordNode, "plays");
            float rating = XMLHelper.ReadFloatNode(recordNode, "r");
            string owner = XMLHelper.ReadStringNode(recordNode, "owner");
            string mapCode = XMLHelper.ReadStringNode(recordNode, "code");

            short width, height;
            ProceduralMap.Settings.ReadMapSize(mapCode, out width, out height);
            // For example, a width of 128 and a height of 96 give "128x96".
            string size = width.ToString()+ "x" + height.ToString();

            bool started = codeDict.ContainsKey(mapCode);

            int score = 0;
            // Mission stats are looked up by the MD5 hash of the map code, not by the code itself.
            MissionStats.MissionData missionData = MissionStats.GetData(MD5.Hash(mapCode));
            if (missionData != null)
            {
                score = missionData.score;
            }

            NameEntry entry = new NameEntry(id,name, size,owner, plays,rating, mapCode, started, score);
            nameList.Add(entry);
            DMDNameCache.SetName(mapCode, name);
        }

        // The name cache is saved once after all records are read, not once per record.
        SaveGameManager.SaveDMDNameCache();
    }

    public void DoNameTable(GUISkin skin, int wi, string mapCode)
    {   
        // The row style is cloned lazily because it needs the skin passed in at draw time.
        if (entryStyle == null)
        {
            entryStyle = new GUIStyle(skin.GetStyle("BoxHover"));
        }
                
        GUILayout.BeginVertical(skin.GetStyle("BoxSemiTransparent"), GUILayout.Width(wi));
        
        GUILayout.BeginHorizontal();        
        // Toggle returns true for as long as it shows on. The extra check against the current
        // value refetches only when the mode actually changes. Clicking a toggle that is already
        // on leaves playedfilter unchanged, so the toggles behave like radio buttons.
        if( GUILayout.Toggle(playedfilter=="3", "Last Posted", GUILayout.Width(95))&& playedfilter!="3")        
        {
            playedfilter="3";
            RetrieveTable();
        }
        
        if( GUILayout.Toggle(playedfilter=="0", "Last Played", GUILayout.Width(95))&& playedfilter!="0")        
        {
            playedfilter="0";
            RetrieveTable();
        }
        
        if( GUILayout.Toggle(playedfilter=="1", "Most Played Recently", GUILayout.Width(150))&& playedfilter!="1")        
        {
            playedfilter="1";
            RetrieveTable();
        }
        if( GUILayout.Toggle(playedfilter=="2", "Most Played Ever", GUILayout.Width(135)) && playedfilter!="2")
        {
            playedfilter="2";
            RetrieveTable();
        }
        if( GUILayout.Toggle(playedfilter=="5", "Highest Rated", GUILayout.Width(118))&& playedfilter!="5")        
        {
            playedfilter="5";
            RetrieveTable();
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();        
        // Assigned on every GUI pass, so every pass stores and writes the settings.
        namefilter = GUILayout.TextField(namefilter, GUILayout.Width(200));
        if (GUILayout.Button("Filter", GUILayout.Width(60)))
        {
            RetrieveTable();
        }
        
        if (GUILayout.Toggle(playedfilter == "4", "Start At", GUILayout.Width(65)) && playedfilter !="4")        
        {
            playedfilter="4";
            RetrieveTable();
        }
        
        // Pressing Return switches to start-at mode and refetches.
        if(Event.current.Equals(Event.KeyboardEvent("Return")))
        {
            playedfilter="4";
            RetrieveTable();            
        }

        startAt = GUILayout.TextField(startAt, GUILayout.Width(40));
        if (Event.current.Equals(Event.KeyboardEvent("Return")))
        {
            playedfilter="4";
            RetrieveTable();
        }

        GUILayout.EndHorizontal();
         
        nameTableScrollPos = GUILayout.BeginScrollView(nameTableScrollPos);

        GUIStyle s = new GUIStyle(GUI.skin.label);
        s.fontStyle = FontStyle.Bold;

         GUILayout.BeginHorizontal("box");
         GUILayout.Label("Map", s, GUILayout.Width(55));
         // The Name column gets wi-380. With the fixed columns of 55, 100, 50, 50 and 45 plus 20
         // of space, the header totals wi-60; for example, wi=800 gives a Name width of 420.
         GUILayout.Label("Name", s, GUILayout.Width(20+wi-400));
         GUILayout.Label("Owner", s, GUILayout.Width(100));
         GUILayout.Label("Plays", s, GUILayout.Width(50));
         GUILayout.Label("Rating", s, GUILayout.Width(50));
         GUILayout.Label("Played", s, GUILayout.Width(45));
         GUILayout.Space(20);
         GUILayout.EndHorizontal();
        
        string selectedCode = null;

        if (nameList == null)
        {
            GUILayout.Label("Retrieving...");
        }
        else if (nameList.Count == 0)
        {
            GUILayout.Label("No results");
        }
        else
        {            
            foreach (NameEntry entry in nameList)
            {
                GUILayout.BeginHorizontal(entryStyle);
                // The row whose code equals the current mapCode is drawn green. contentColor is
                // reset to white after each row so that later controls are not tinted.
                GUI.contentColor = (mapCode == entry.code) ? Color.green : Color.white;
                                
                GUILayout.Label(entry.id.ToString(), GUILayout.Width(55));
                GUILayout.Label(entry.name, GUILayout.Width(20+wi-400));
                GUILayout.Label(entry.owner, GUILayout.Width(100));
                GUILayout.Label(entry.plays.ToString(), GUILayout.Width(50));
                // A rating of 0 or less shows as blank.
                GUILayout.Label((entry.rating > 0.0f) ? entry.rating.ToString() : string.Empty, GUILayout.Width(50));
                
                string scoreString;
                // A nonzero score takes precedence over "Started". A map that was started but has
                // no score shows "Started", and an unplayed map shows nothing.
                if (entry.score != 0)
                {
                    scoreString = entry.score.ToString();
                }
                else if (entry.started)
                {
                    scoreString = "Started";
                }
                else
                {
                    scoreString = string.Empty;
                }

                GUILayout.Label(scoreString, GUILayout.Width(45));
                GUI.contentColor = Color.white;
                GUILayout.EndHorizontal();

                // After EndHorizontal, GetLastRect is the row's rectangle.
                // Input.GetMouseButtonDown stays true for the whole frame, so the test can match
                // in any GUI pass of that frame.
                if( GUILayoutUtility.GetLastRect().Contains( Event.current.mousePosition) && Input.GetMouseButtonDown(0))
                {
                    selectedCode = entry.code;
                }
            }
        }
        
        GUILayout.EndScrollView();

        if( selectedCode != null)
        {
            // At this point GetLastRect is the scroll view itself, so a selection is applied only
            // when the pointer also lies inside the visible table area.
            if( GUILayoutUtility.GetLastRect().Contains( Event.current.mousePosition))
            {
                GetComponent<WorldMachineManager>().ApplySettngsCode(selectedCode);
            }

            selectedCode = null;
        }

        GUILayout.EndVertical();
    }
}
