/*
 * Handles presses in the in-game options menu: switching its tabs, opening the load/save window,
 * and asking for confirmation before leaving, restarting, loading or saving a slot. On a
 * press-down, OnPress picks the action by the hit object's name and passes a callback to
 * InfoPanel.ShowInfoMessage. Each callback acts only when it receives button 0. Load and restart
 * callbacks prepare GameSpace with a slot name and then reload the "Game" scene through the
 * LoadLevel coroutine, which first stops the audio. Save callbacks write the slot and then call
 * ReadFromSettings, which rebuilds the slot labels from each slot's write time. The release branch
 * closes the menu or the info panel.
 */
using UnityEngine;
using System;
using System.Collections;

public class InGameMenuHandlers : MonoBehaviour {
    /// <summary>
    /// Holds the name of the object hit on the last press-down; the release branch reads UICamera
    /// directly instead.
    /// </summary>
    String lastHit;

	public void OnPress(bool isDown) {
        // The five tab objects are looked up on every press, including releases. GameObject.Find
        // only finds active objects, so a tab that is inactive at that moment comes back null and
        // the tab branches would throw.
        GameObject guiGeneral = GameObject.Find("GeneralTab");
        GameObject guiVideo = GameObject.Find("VideoTab");
        GameObject guiSound = GameObject.Find("SoundTab");
        GameObject guiMisc = GameObject.Find("MiscTab");
        GameObject guiKeys = GameObject.Find("KeysTab");
		if (isDown) {
            lastHit = UICamera.lastHit.transform.name;
            if (lastHit == "LoadButton") {
				// load must be set before enabling, because LoadSaveGUI reads it while drawing to
				// choose the window title and whether each slot shows Load or Save.
				LoadSaveGUI g = GameSpace.instance.GetComponent<LoadSaveGUI>();
				g.load = true;
				g.enabled = true;
            } else if (lastHit == "SaveButton") {
				LoadSaveGUI g = GameSpace.instance.GetComponent<LoadSaveGUI>();
				g.load = false;
				g.enabled = true;
            }else if (lastHit == "MenuFullScreenButton") {
            } else if (lastHit == "MenuLeaveWorldButton") {
                // With confirmations turned off, the callback is called directly with 0, the same
                // value it gets when the dialog's first button is chosen.
                if (GameSettings.noCloseConfirmation) {
                    this.LeaveMissionCallback(0);
                }
                else {
                    InfoPanel.ShowInfoMessage("EXITING MISSION\nAre you sure want want to exit the mission?", -1, "Exit Mission", "Cancel", this.LeaveMissionCallback);
                }            }
            else if( lastHit=="GeneralSettingsTabButton"){
                // Tabs are switched by moving them rather than deactivating them: the chosen tab
                // goes to x -165 (the keys tab to 0) and the rest are pushed out of view at
                // -16500. y and z stay as they were.
                guiGeneral.transform.localPosition = new Vector3(-165, guiGeneral.transform.localPosition.y, guiGeneral.transform.localPosition.z);
                guiVideo.transform.localPosition = new Vector3(-16500, guiVideo.transform.localPosition.y, guiVideo.transform.localPosition.z);
                guiSound.transform.localPosition = new Vector3(-16500, guiSound.transform.localPosition.y, guiSound.transform.localPosition.z);
                guiMisc.transform.localPosition = new Vector3(-16500, guiMisc.transform.localPosition.y, guiMisc.transform.localPosition.z);
                guiKeys.transform.localPosition = new Vector3(-16500, guiKeys.transform.localPosition.y, guiKeys.transform.localPosition.z);
            }
            else if (lastHit == "VideoSettingsTabButton") {
                guiGeneral.transform.localPosition = new Vector3(-16500, guiGeneral.transform.localPosition.y, guiGeneral.transform.localPosition.z);
                guiVideo.transform.localPosition = new Vector3(-165, guiVideo.transform.localPosition.y, guiVideo.transform.localPosition.z);
                guiSound.transform.localPosition = new Vector3(-16500, guiSound.transform.localPosition.y, guiSound.transform.localPosition.z);
                guiMisc.transform.localPosition = new Vector3(-16500, guiMisc.transform.localPosition.y, guiMisc.transform.localPosition.z);
                guiKeys.transform.localPosition = new Vector3(-16500, guiKeys.transform.localPosition.y, guiKeys.transform.localPosition.z);
            }
            else if (lastHit == "SoundSettingsTabButton") {
                guiGeneral.transform.localPosition = new Vector3(-16500, guiGeneral.transform.localPosition.y, guiGeneral.transform.localPosition.z);
                guiVideo.transform.localPosition = new Vector3(-16500, guiVideo.transform.localPosition.y, guiVideo.transform.localPosition.z);
                guiSound.transform.localPosition = new Vector3(-165, guiSound.transform.localPosition.y, guiSound.transform.localPosition.z);
                guiMisc.transform.localPosition = new Vector3(-16500, guiMisc.transform.localPosition.y, guiMisc.transform.localPosition.z);
                guiKeys.transform.localPosition = new Vector3(-16500, guiKeys.transform.localPosition.y, guiKeys.transform.localPosition.z);
            }
            else if (lastHit == "MiscSettingsTabButton") {
                guiGeneral.transform.localPosition = new Vector3(-16500, guiGeneral.transform.localPosition.y, guiGeneral.transform.localPosition.z);
                guiVideo.transform.localPosition = new Vector3(-16500, guiVideo.transform.localPosition.y, guiVideo.transform.localPosition.z);
                guiSound.transform.localPosition = new Vector3(-16500, guiSound.transform.localPosition.y, guiSound.transform.localPosition.z);
                guiMisc.transform.localPosition = new Vector3(-165, guiMisc.transform.localPosition.y, guiMisc.transform.localPosition.z);
                guiKeys.transform.localPosition = new Vector3(-16500, guiKeys.transform.localPosition.y, guiKeys.transform.localPosition.z);
            }
            else if (lastHit == "KeyMappingsTabButton") {
                guiGeneral.transform.localPosition = new Vector3(-16500, guiGeneral.transform.localPosition.y, guiGeneral.transform.localPosition.z);
                guiVideo.transform.localPosition = new Vector3(-16500, guiVideo.transform.localPosition.y, guiVideo.transform.localPosition.z);
                guiSound.transform.localPosition = new Vector3(-16500, guiSound.transform.localPosition.y, guiSound.transform.localPosition.z);
                guiMisc.transform.localPosition = new Vector3(-16500, guiMisc.transform.localPosition.y, guiMisc.transform.localPosition.z);
                guiKeys.transform.localPosition = new Vector3(0, guiKeys.transform.localPosition.y, guiKeys.transform.localPosition.z);
            }

            else if (lastHit == "MenuApplyVideoButton") {
            }
            else if (lastHit == "LoadSnapshotButton") {
            }
            else if (lastHit == "SaveSnapshotButton") {
            }
            else if (lastHit == "MenuRestartWorldButton") {
                // Same pattern as leaving: skip the dialog when confirmations are off, otherwise
                // ask and let the callback decide.
                if (GameSettings.noCloseConfirmation) {
                    this.RestartMissionCallback(0);
                }
                else {
                    InfoPanel.ShowInfoMessage("Restart Mission?", -1, "Restart", "Cancel", this.RestartMissionCallback);
                }
            }
            else if (lastHit == "RandomGameButton") {
            }
            else if (lastHit == "LoadSlotAutoButton") {
                // Slot loads and saves always ask for confirmation; unlike leave and restart, the
                // noCloseConfirmation setting does not apply to them.
                InfoPanel.ShowInfoMessage("Load slot 'Auto'?", -1, "Load", "Cancel", this.LoadSlotAutoCallback);
            }
            else if (lastHit == "LoadSlot0Button") {
                InfoPanel.ShowInfoMessage("Load slot 0?", -1, "Load", "Cancel", this.LoadSlot0Callback);
            }
            else if (lastHit == "SaveSlot0Button") {
                InfoPanel.ShowInfoMessage("Save to slot 0?", -1, "Save", "Cancel", this.SaveSlot0Callback);
            }
            else if (lastHit == "LoadSlot1Button") {
                InfoPanel.ShowInfoMessage("Load slot 1?", -1, "Load", "Cancel", this.LoadSlot1Callback);
            }
            else if (lastHit == "SaveSlot1Button") {
                InfoPanel.ShowInfoMessage("Save to slot 1?", -1, "Save", "Cancel", this.SaveSlot1Callback);
            }
            else if (lastHit == "LoadSlot2Button") {
                InfoPanel.ShowInfoMessage("Load slot 2?", -1, "Load", "Cancel", this.LoadSlot2Callback);
            }
            else if (lastHit == "SaveSlot2Button") {
                InfoPanel.ShowInfoMessage("Save to slot 2?", -1, "Save", "Cancel", this.SaveSlot2Callback);
            }
            else if (lastHit == "LoadSlot3Button") {
                InfoPanel.ShowInfoMessage("Load slot 3?", -1, "Load", "Cancel", this.LoadSlot3Callback);
            }
            else if (lastHit == "SaveSlot3Button") {
                InfoPanel.ShowInfoMessage("Save to slot 3?", -1, "Save", "Cancel", this.SaveSlot3Callback);
            }

        }
		else {
			// On release the hit may have no transform, so it is checked before its name is read.
			// Closing the menu deactivates the panel and always clears the pause, even if the game
			// was paused before the menu opened.
			if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "MenuCloseButton"){
				GameSpace.instance.menuPanel.SetActiveRecursively(false);
				GameSpace.instance.paused = false;
			}
			else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCloseButton"){
				// If "don't show again" is ticked, the dialog id stored in the checkbox's MetaData
				// is added to the saved list. Settings are read before the add and written after
				// it, so the id joins the stored list. Get's result is unboxed straight to int, so
				// the stored id must be an int. The panel is hidden whether or not the box is
				// ticked.
				UICheckbox check = GameSpace.instance.infoPanel.transform.Find("DontShowAgainCheckbox").GetComponent<UICheckbox>();
				if (check.isChecked) {
					MetaData data = check.GetComponent<MetaData>();
					if (data.Get("id") != null) {
						GameSettings.Read();
						GameSettings.dontShowAgainDialogIDs.Add((int)data.Get("id"));
						GameSettings.Write();
					}
				}
				GameSpace.instance.infoPanel.SetActiveRecursively(false);
			}
		}
	}
	private void LeaveMissionCallback ( int button ) {
		if ( button == 0 ){
			GameSpace.instance.LeaveWorld(false);
		}
	}

	/// <summary>
	/// A null slot is passed to ReprepLoadSlot before the scene reloads, unlike the load callbacks,
	/// which pass a slot name.
	/// </summary>
	private void RestartMissionCallback ( int button ) {
		if ( button == 0 ){
            GameSpace.ReprepLoadSlot(null);
            StartCoroutine(LoadLevel("Game"));
		}

	}

	/// <summary>
	/// Slot names are the strings "auto" and "0" to "3"; they match the names ReadFromSettings
	/// queries with SlotWriteTime.
	/// </summary>
	private void LoadSlotAutoCallback ( int button ) {
		if ( button == 0 ){
			GameSpace.ReprepLoadSlot("auto");
			StartCoroutine(LoadLevel("Game"));
		}
	}

	private void LoadSlot0Callback ( int button ) {
		if ( button == 0 ){
			GameSpace.ReprepLoadSlot("0");
            StartCoroutine(LoadLevel("Game"));
		}
	
    }

	private void LoadSlot1Callback ( int button ) {
		if ( button == 0 ){
			GameSpace.ReprepLoadSlot("1");
			StartCoroutine(LoadLevel("Game"));
		}
	
    }

	private void LoadSlot2Callback ( int button ) {
		if ( button == 0 ){
			GameSpace.ReprepLoadSlot("2");
            StartCoroutine(LoadLevel("Game"));
		}
	
    }

	private void LoadSlot3Callback ( int button ) {
		if ( button == 0 ){
			GameSpace.ReprepLoadSlot("3");
			StartCoroutine(LoadLevel("Game"));
		}
	
    }

	private void SaveSlot0Callback ( int button ) {
		if ( button == 0 ){
            // Saving happens first, then the confirmation message, then ReadFromSettings, so the
            // refreshed slot label shows the new write time and the slot's Load button becomes
            // enabled.
            GameSpace.instance.SaveMission("0");
            InfoPanel.ShowInfoMessage("Saved to Slot 0.");
		    ReadFromSettings();
		}
	}

	private void SaveSlot1Callback ( int button ) {
		if ( button == 0 ){
            GameSpace.instance.SaveMission("1");
			InfoPanel.ShowInfoMessage("Saved to Slot 1.");
		    ReadFromSettings();
		}
	}

	private void SaveSlot2Callback ( int button ) {
		if ( button == 0 ){
            GameSpace.instance.SaveMission("2");
			InfoPanel.ShowInfoMessage("Saved to Slot 2.");
		    ReadFromSettings();
		}
	}

	private void SaveSlot3Callback ( int button ) {
		if ( button == 0 ){
            GameSpace.instance.SaveMission("3");
			InfoPanel.ShowInfoMessage("Saved to Slot 3.");
		    ReadFromSettings();
		}
	}

    /// <summary>
    /// Stops all audio with 0.3 passed to StopAll and waits 0.35 s before replacing the scene, so
    /// the stop has time to finish before the level changes.
    /// </summary>
    IEnumerator LoadLevel(string level) {
        AudioController.StopAll(.3f);
        yield return new WaitForSeconds(.35f);
        Application.LoadLevel(level);
    }

    public void OnDrop(GameObject dropObject) {

    }
    
    
   
   /// <summary>
   /// Rebuilds the menu from stored state: applies the mist setting, then for each slot a null
   /// write time disables its Load button and shows "---", while any other value is shown as the
   /// label. Slots are handled in the order auto, 0, 1, 2, 3, and InputManager refreshes its
   /// key-mapping GUI last.
   /// </summary>
   public static void ReadFromSettings() {
        GameSpace.instance.creeperSimulation.showMist = GameSettings.showMist;
        string time = GameSpace.instance.SlotWriteTime("auto");
        UberFind.Find("UI Root (2D)", "LoadSlotAutoButton").GetComponent<UIButton>().isEnabled = time != null;
        UberFind.Find("UI Root (2D)", "SlotAutoLabel").GetComponent<UILabel>().text = time==null?"---":time;
	   
	   
	   
        time = GameSpace.instance.SlotWriteTime("0");
        UberFind.Find("UI Root (2D)", "LoadSlot0Button").GetComponent<UIButton>().isEnabled = time != null;
        UberFind.Find("UI Root (2D)", "Slot0Label").GetComponent<UILabel>().text = time==null?"---":time;
	   
        time = GameSpace.instance.SlotWriteTime("1");
        UberFind.Find("UI Root (2D)", "LoadSlot1Button").GetComponent<UIButton>().isEnabled = time != null;
        UberFind.Find("UI Root (2D)", "Slot1Label").GetComponent<UILabel>().text = time == null ? "---" : time;
	   
        time = GameSpace.instance.SlotWriteTime("2");
        UberFind.Find("UI Root (2D)", "LoadSlot2Button").GetComponent<UIButton>().isEnabled = time != null;
        UberFind.Find("UI Root (2D)", "Slot2Label").GetComponent<UILabel>().text = time == null ? "---" : time;
	   
        time = GameSpace.instance.SlotWriteTime("3");
        UberFind.Find("UI Root (2D)", "LoadSlot3Button").GetComponent<UIButton>().isEnabled = time != null;
        UberFind.Find("UI Root (2D)", "Slot3Label").GetComponent<UILabel>().text = time == null ? "---" : time;
	   
	   
	   
        InputManager.SetGUI();
    }
    /// <summary>
    /// Hides the cover panel sprite and clears coverPanelVisible before saving, so the sprite and
    /// the flag stay in step, then saves under the given name and reports success.
    /// </summary>
    private void SaveFile(string fileName ) {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
		GameSpace.instance.coverPanelVisible = false;
        SaveGameManager.SaveMission(fileName, true);
        InfoPanel.ShowInfoMessage("Game Saved.");
    }

    /// <summary>
    /// Hides the cover panel in the same way as SaveFile, but without saving.
    /// </summary>
    private void FileWindowClosed() {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
		GameSpace.instance.coverPanelVisible = false;
    }
    
    
    
    
}
