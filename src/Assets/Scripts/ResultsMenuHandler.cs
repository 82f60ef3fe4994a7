/*
 * Closes the results screen, either through the object named ResultsCloseButton or a direct
 * ResultsClose call, loading the epilogue or main menu.
 */
using UnityEngine;

public class ResultsMenuHandler : MonoBehaviour {

	
	public void OnClick () {
		 if (UICamera.lastHit.transform.name == "ResultsCloseButton") {
			ResultsClose();
		}
	}
	
	public static void ResultsClose() {
		MainMenu.jumpIntoMissions = true;
		if (ResultsManager.missionGUID == "WebMission11") {
			Application.LoadLevel("Epilogue");
		}
		else {
			Application.LoadLevel("MainMenu");
		}
	}
	
}
