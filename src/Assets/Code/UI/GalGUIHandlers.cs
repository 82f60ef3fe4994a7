/*
 * Handles galaxy-scene clicks by matching the name of the object UICamera last hit. Each click is
 * forwarded to SystemManager, GalManager, SectorManager, the message dialog or a scene load. The
 * orbit toggle writes settings at once. On quit, the first request is cancelled so sector and
 * system can be saved, and the game quits one frame later.
 */
using UnityEngine;
using System.Collections;

public class GalGUIHandlers : MonoBehaviour
{
	/// <summary>
	/// This static guard is set on the first quit, so the second Application.Quit goes through
	/// instead of saving and cancelling again.
	/// </summary>
	static bool appQuit;
	
	public void OnClick()
    {
		if(UICamera.lastHit.transform.name == "StartMissionButton"){
			SystemManager.instance.StartMission();
			
		}else if(UICamera.lastHit.transform.name == "ReplayPreludeButton"){
			Application.LoadLevel("Prelude");
			
		}else if(UICamera.lastHit.transform.name == "ShowScoresButton"){
			SystemManager.instance.showScores = true;
		}else if(UICamera.lastHit.transform.name == "LoadHUDExitButton"){
			
			NGUITools.SetActive(UberFind.Find("UI Root (2D)", "LoadHUD"), false);
			
		}else if(UICamera.lastHit.transform.name == "LoadSlotAutoButton"){
			// Each load slot passes its slot name to LaunchMission; restart passes an empty
			// string.
			SystemManager.instance.LaunchMission("auto");
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot0Button"){
			SystemManager.instance.LaunchMission("0");
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot1Button"){
			SystemManager.instance.LaunchMission("1");
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot2Button"){
			SystemManager.instance.LaunchMission("2");
			
			
		}else if(UICamera.lastHit.transform.name == "LoadSlot3Button"){
			SystemManager.instance.LaunchMission("3");
			
			
		}else if(UICamera.lastHit.transform.name == "LoadHUDRestartButton"){
			SystemManager.instance.LaunchMission("");
			
		}else if(UICamera.lastHit.transform.name == "SectorButton"){
			
			GalManager.instance.ShowSector();

			AudioController.Play("GalaxyNavMapOpen");
			SectorManager.instance.ScrollToCurrentStar(1f);
			
		}else if(UICamera.lastHit.transform.name == "CloseSectorButton"){
			GalManager.instance.ShowSystem();
			AudioController.Play("GalaxyNavMapClose");
			
		}else if(UICamera.lastHit.transform.name == "ScrollCurrentStarButton"){
			SectorManager.instance.ScrollToCurrentStar(1f);
			
		}else if(UICamera.lastHit.transform.name == "LoadSnapshotButton"){
			
		}else if(UICamera.lastHit.transform.name == "MainMenuButton"){
			
			// The sector is saved only when its ID is 999, while the system is saved on every
			// return to the main menu.
			if(SectorManager.ID == 999){
			
				SaveGameManager.SaveSector();
			}
			
			SaveGameManager.SaveSystem();
			
			Application.LoadLevel("MainMenu");
			
		}else if(UICamera.lastHit.transform.name == "ArchivedTransmissions"){
			MessageDialogManager mm = UberFind.Find("UI Root (2D)","MessageDialog").GetComponent<MessageDialogManager>();
			// With no archived messages the dialog stays hidden; otherwise it opens at the first
			// message.
			if(mm.messages.Count>0){
				mm.Show();
				mm.currentMessage = 0;
			}
			
		}else if(UICamera.lastHit.transform.name == "ExitGameButton"){
			
		}else if(UICamera.lastHit.transform.name == "ConversationButton"){
			GalManager.instance.SetMessageDialogManagerReference();;
			
		}else if(UICamera.lastHit.transform.name == "WorldEditorButton"){		
			GalManager.instance.showWorldEditorDialog = true;
		}else if(UICamera.lastHit.transform.name == "EditPlanetButton"){
			// Planet editing happens only while the sector view is inactive. Other selections are
			// cleared first, so only the current object is edit-selected.
			if(!SectorManager.instance.active)
			{
				GalManager.instance.ClearSelectedGalObjects();
				SystemManager.instance.currentGalObject.editSelected = true;
			}
		}else if(UICamera.lastHit.transform.name == "CloseSystemMessageButton"){
			UberFind.Find("UI Root (2D)","SystemMessage").GetComponent<SystemMessage>().SetInactive();
		}else{
			
		}
		
    }
	public void OnOrbitingPlanetsChecked(bool c)
	{
		// Settings are written at once, so the toggle persists without a separate save step.
		GameSettings.orbitingPlanets = c;
		GameSettings.Write();
	}
	
	private IEnumerator LoadLevel(string level)
    {
		// All audio fades over 0.3 seconds, and the wait is slightly longer so the fade finishes
		// before the level loads.
		AudioController.StopAll(0.3f);
		
        yield return new WaitForSeconds(0.35f);

        Application.LoadLevel(level);
    }

	void OnApplicationQuit()
    {	
		if (appQuit)
            return;
        appQuit = true;
		
		SaveGameManager.SaveSector();
		SaveGameManager.SaveSystem();
		
		Application.CancelQuit();
		StartCoroutine(QuitAfterSave());
    }
	
	private IEnumerator QuitAfterSave()
	{
		yield return null;
		Application.Quit();
	}
	
	
	
}
