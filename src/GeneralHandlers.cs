/*
 * Turns presses on the in-game HUD buttons into changes to game state, choosing the action by the
 * name of the object the UI camera last hit. OnPress acts only on the press-down with touch ID -1,
 * then toggles full screen, cancel, menu, edit-map, terraform, forge, pause, mute or speed. The
 * static SetMuteButton and SetPauseButton copy GameSettings and GameSpace state back onto the HUD
 * sprites and labels, so they must run after the state they show has changed. Both swallow any
 * exception, so a missing HUD object leaves the display stale without raising an error.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;


public class GeneralHandlers : MonoBehaviour {
	
	public void OnPress(bool isDown) {
		if (isDown) {
            if (UICamera.currentTouchID == -1){
			    if (UICamera.lastHit.transform.name == "FSButton"){
				    if (Screen.fullScreen){
					    // Leaving full screen always drops to an 800x600 window; entering it keeps
					    // the current screen size.
					    MainMenu.SetFullScreen(false, 800, 600);
				    }
				    else{
					    MainMenu.SetFullScreen(true, Screen.width, Screen.height);
				    }
			    }
			    else if (UICamera.lastHit.transform.name == "CancelButton"){
				    GameSpace.instance.commandCenter.OnCancelButtonDown();
				    // The command center is told first, then the cancel flag is raised for
				    // whatever code polls it.
				    GameSpace.instance.userCancelAction = true;
			    }
			    else if (UICamera.lastHit.transform.name == "MenuButton"){
				    // Pause is read from the panel's state before ShowMenu flips it, so opening
				    // the menu pauses the game and closing it unpauses it; swapping these two
				    // lines would invert that.
				    GameSpace.instance.paused = !GameSpace.instance.menuPanel.active;
				    GameSpace.instance.ShowMenu(!GameSpace.instance.menuPanel.active);

			    }else if(UICamera.lastHit.transform.name == "EditMapButton" ){
                    GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.EDITMAP;
                }else if(UICamera.lastHit.transform.name == "TerraModButton" ){
                    GameSpace.instance.commandCenter.OnTerraformButtonDown();
			    }else if(UICamera.lastHit.transform.name == "ForgeButton" ){
                    GameSpace.instance.commandCenter.OnForgeButtonDown();
			    }else if(UICamera.lastHit.transform.name == "PauseButton" || UICamera.lastHit.transform.name == "PauseIndicatorButton" ){
				    // Only pauseCount values 0 and 1 change the flag; for any other value paused
				    // is left as it is, but the button is still redrawn.
				    if (GameSpace.instance.pauseCount == 0) {
					    GameSpace.instance.paused = true;
				    }
				    else if (GameSpace.instance.pauseCount == 1) {
					    GameSpace.instance.paused = false;
				    }
                    SetPauseButton();


			    }else if(UICamera.lastHit.transform.name == "MuteButton" ){
                    // The toggle is written to settings before it is applied, so the new mute
                    // state persists even if the HUD update below fails.
                    GameSettings.mute = !GameSettings.mute;
                    GameSettings.Write();
				    SetMuteButton();

			    }else if(UICamera.lastHit.transform.name == "1XButton"  ){
                    // Changing the speed here does not redraw the speed labels; their highlight
                    // changes only the next time SetPauseButton runs.
                    GameSpace.instance.speedMultiplier = 1;
			    }else if(UICamera.lastHit.transform.name == "2XButton"  ){
                    GameSpace.instance.speedMultiplier = 2;
			    }else if(UICamera.lastHit.transform.name == "3XButton"  ){
                    GameSpace.instance.speedMultiplier = 3;
			    }else if(UICamera.lastHit.transform.name == "4XButton"  ){
                    GameSpace.instance.speedMultiplier = 4;
			    }else{
                    Debug.Log("Unknown: " + UICamera.lastHit.transform.name);
			    }
            }
		}
	}
	private void LeaveMissionCallback ( int button ) {
		if ( button == 0 ){

            GameSpace.instance.LeaveWorld(false);
		}

	}
    private void OnSliderChange(float value) {
        if (GameSpace.instance.zoomControl) {
            // Maps the slider value onto zoom levels 16 down to 4: value 0 gives (int)16.00012 =
            // 16, 0.5 gives (int)10.00012 = 10, and 1 gives (int)4.00012 = 4. Subtracting the tiny
            // offset keeps each product just above a whole number, so truncation does not drop a
            // level. Nothing happens unless zoomControl is set.
            GameSpace.instance.SetZoom((int)(16 - (value-.00001d) * 12));
        }
    }



    public static void SetMuteButton() {
        try{
            if (GameSettings.mute) {
                SoundManager.MuteAll();
            }
            else {
                SoundManager.UnmuteAll();
            }
            
            // Both lookups go through the MuteButton's Icon and Label children; if any of them is
            // missing, the exception is swallowed below and the sound state above has already been
            // applied.
            UISprite s = UberFind.Find("UI Root (2D)", "MuteButton").transform.Find("Icon").GetComponent<UISlicedSprite>();
            UILabel l = UberFind.Find("UI Root (2D)", "MuteButton").transform.Find("Label").GetComponent<UILabel>();
            s.spriteName = GameSettings.mute ? "soundOffIcon" : "soundOnIcon";
            l.text = GameSettings.mute ? "[ff0000]Sound Off" : "[00e000]Sound On";
        
        
        
        }catch(Exception){
            
        }
    }

    public static void SetPauseButton() {
        try{
            UISprite s = UberFind.Find("UI Root (2D)", "PauseButton").transform.Find("Icon").GetComponent<UISlicedSprite>();
            UILabel l = UberFind.Find("UI Root (2D)", "PauseButton").transform.Find("Label").GetComponent<UILabel>();
            // The bracketed hex prefixes are NGUI colour codes: red text marks the paused state
            // and green marks the running one.
            s.spriteName = GameSpace.instance.paused ? "pauseIcon" : "playIcon";
            l.text = GameSpace.instance.paused ? "[ff0000]PAUSED" : "[00e000]FLOWING";
            GameObject go = UberFind.Find("UI Root (2D)", "PauseIndicatorButton");
            // The indicator button is visible only while paused, and the noPauseButton setting
            // hides it in every case.
            if (!GameSettings.noPauseButton) {
                go.SetActiveRecursively(GameSpace.instance.paused);
            }
            else {
                go.SetActiveRecursively(false);
            }
            InputManager.KeyMapping km = InputManager.GetKeyMapping("Pause");
            string t;
            if (km != null) {
                // The key hint is added only when the "Pause" mapping exists and has a modifier or
                // a key; otherwise the label just says "Click".
                if (km.primaryModifier != KeyCode.None || km.primaryKey != KeyCode.None) {
                    t = "Click or '" + InputManager.GetKeyText(km.primaryModifier, km.primaryKey)+"'";
                }
                else {
                    t = "Click";
                }
            }
            else {
                t = "Click";
            }
            UILabel l2 = go.transform.Find("PauseIndicatorButtonLabel2").GetComponent<UILabel>();
            l2.text = t;

            // One colour variable is reused for all four speed labels, so each block must set it
            // again; only the label matching speedMultiplier gets the green prefix.
            string color = "";
            if (GameSpace.instance.speedMultiplier == 1) {
                color = "[00e000]";
            }
            else {
                color = "";
            }
            UILabel l1XText = UberFind.Find("UI Root (2D)", "1XButton").transform.Find("Label").GetComponent<UILabel>();
            l1XText.text = color + "1X";



            if (GameSpace.instance.speedMultiplier == 2) {
                color = "[00e000]";
            }
            else {
                color = "";
            }
            UILabel l2XText = UberFind.Find("UI Root (2D)", "2XButton").transform.Find("Label").GetComponent<UILabel>();
            l2XText.text = color + "2X";


            if (GameSpace.instance.speedMultiplier == 3) {
                color = "[00e000]";
            }
            else {
                color = "";
            }
            UILabel l3XText = UberFind.Find("UI Root (2D)", "3XButton").transform.Find("Label").GetComponent<UILabel>();
            l3XText.text = color + "3X";

            if (GameSpace.instance.speedMultiplier == 4) {
                color = "[00e000]";
            }
            else {
                color = "";
            }
            UILabel l4XText = UberFind.Find("UI Root (2D)", "4XButton").transform.Find("Label").GetComponent<UILabel>();
            l4XText.text = color + "4X";

        }catch(Exception){
            
        }
    }
}
