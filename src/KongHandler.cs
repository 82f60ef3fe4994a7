/*
 * A singleton that survives scene loads and talks to the JavaScript API of the hosting web page.
 * On Awake it asks the page, if the page's support script exists, to load the API and call
 * OnKongregateAPILoaded back on the object named in the request. The callback records the user id,
 * name and auth token, then reports an "Initialized" stat. SetStat and SubmitScore both forward to
 * the same stats submit function on the page.
 */
using System;
using UnityEngine;

public class KongHandler : MonoBehaviour
{
	public static KongHandler instance;

    private bool initialized = false;
    public bool isKongregate = false;
    
    public int userId = 0;
    public string username="Guest";
    public string gameAuthToken = string.Empty;

    private void Awake() 
	{
		instance = this;		
		// The callback finds this component by its GameObject's name, so the object must carry the
		// name passed to the page.
		DontDestroyOnLoad(transform.gameObject);
		InitKong();
	}
	
	private void InitKong()
	{
		// The guard keeps repeated calls from sending the load request again.
		if (!initialized)
        {
            initialized = true;
			Application.ExternalEval(
                "if(typeof(kongregateUnitySupport) != 'undefined'){ " +
                "kongregateUnitySupport.initAPI('KongObject', 'OnKongregateAPILoaded');" +
                "};"
            );
        }
	}

    public void OnKongregateAPILoaded(string userInfoString)
    {
        isKongregate = true;

		try {
			// "|"[0] is the '|' character, so "42|name|token" gives id 42. If int.Parse throws,
			// username stays "Guest"; if only two parts arrive, id and name are set and the token
			// stays empty.
			string[] split=userInfoString.Split("|"[0]);
			userId=int.Parse(split[0]);
			username=split[1];
			gameAuthToken=split[2];
			Debug.Log ("User ID/name: "+userId+" "+username);
		} catch( System.Exception ) {
		}
		
		//Set some value or otherwise handle the load complete here
		SetStat("Initialized", 1);
    }
    
    public void SetStat(string stat, int value)
	{
		Debug.Log ("KongHandler.SetStat: "+stat+" = "+value);
		Application.ExternalCall("kongregate.stats.submit", stat, value);
    }
    
    public void SubmitScore(string stat, int score)
	{
		Debug.Log ("KongHandler.SubmitScore: "+stat+" = "+score);
		Application.ExternalCall("kongregate.stats.submit", stat, score);		
	}
}
