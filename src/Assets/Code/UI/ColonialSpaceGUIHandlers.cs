/*
 * Handles NGUI clicks by comparing the name of the object UICamera last hit against button names.
 * The exit button hides the LoadHUD panel under the 2D UI root.
 */
using UnityEngine;

public class ColonialSpaceGUIHandlers : MonoBehaviour {
	
	public void OnClick()
    {
		if(UICamera.lastHit.transform.name == "LoadHUDExitButton"){
			
			NGUITools.SetActive(UberFind.Find("UI Root (2D)","LoadHUD"), false);
			
		}else if(UICamera.lastHit.transform.name == "LoadSlotAutoButton"){
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot0Button"){
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot1Button"){
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot2Button"){
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot3Button"){
			
			
		}else if(UICamera.lastHit.transform.name == "LoadHUDRestartButton"){
			
		}else if(UICamera.lastHit.transform.name == "LoadHUDRestartButton"){
			
		
			
		}
		
    }
	
}
