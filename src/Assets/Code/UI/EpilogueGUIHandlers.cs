/*
 * Routes NGUI clicks by the name of the last object hit. Continue and skip act the same way: they
 * show the upsell panel and hide the epilogue panel and both of those buttons. The other buttons
 * load the main menu or open a web page.
 */
using UnityEngine;

public class EpilogueGUIHandlers : MonoBehaviour
{
	
	public void OnClick()
    {
		if(UICamera.lastHit.transform.name == "ContinueButton"){
			
			UberFind.Find("UI Root (2D)","UpsellPanel").SetActive(true);
			// GameObject.Find returns only active objects, so the epilogue panel must still be
			// showing when this runs.
			GameObject.Find("EpiloguePanel").SetActive(false);
			
			UberFind.Find("UI Root (2D)","ContinueButton").SetActive(false);
			UberFind.Find("UI Root (2D)","SkipButton").SetActive(false);
			
		}else if(UICamera.lastHit.transform.name == "SkipButton"){
			UberFind.Find("UI Root (2D)","UpsellPanel").SetActive(true);
			GameObject.Find("EpiloguePanel").SetActive(false);
			
			UberFind.Find("UI Root (2D)","ContinueButton").SetActive(false);
			UberFind.Find("UI Root (2D)","SkipButton").SetActive(false);
			
		}else if(UICamera.lastHit.transform.name == "ReturnToGameButton"){
				
			Application.LoadLevel("MainMenu");
			
		}else if(UICamera.lastHit.transform.name == "VisitKCButton"){
			
			Application.OpenURL ("http://game-studio.example");			
			
		}else{
			
		}

    }
}
