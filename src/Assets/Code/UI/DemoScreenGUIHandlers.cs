/*
 * Routes NGUI clicks by the name of the last object hit. The continue and demo buttons load
 * scenes, and the two buy buttons open a web page in the browser.
 */
using UnityEngine;

public class DemoScreenGUIHandlers : MonoBehaviour
{
	public void OnClick()
    {
		if(UICamera.lastHit.transform.name == "ContinueButton"){
			
			Application.LoadLevel("Gal");
			
		}else if(UICamera.lastHit.transform.name == "BuyButton"){
		
			Application.OpenURL("http://game-studio.example");
			
		}else if(UICamera.lastHit.transform.name == "DemoButton"){
		
			Application.LoadLevel("DemoScreen");
			
		}else if(UICamera.lastHit.transform.name == "DemoBuyButton"){
		
			Application.OpenURL("http://game-studio.example");
		}else{
			
		}
		
    }
}
