/*
 * Shows one message at a time in the shared "InfoPanel" object. A request made while the panel is
 * active is queued and replayed after a button closes it. A message with an ID other than -1 is
 * skipped if GameSettings lists that ID as don't-show-again, and ticking the checkbox on close
 * adds the ID and writes the settings. The same component sits on the buttons. Each message sets
 * the buttons' callback, and a press hides the panel, reports the button and then drains the
 * queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfoPanel : MonoBehaviour {

	public delegate void			InfoPanelButtonCallback (int button);

	public InfoPanelButtonCallback	callback;


	public const int	ID_TIME_FROZEN						= 1;
	public const int	ID_GALAXY_NAVIGATION				= 2;
	public const int	ID_SCRIPT_EDITING_ASSOC_MESSAGE		= 3;
	public const int	ID_APPLICATION_QUIT					= 4;
	public const int	ID_JUMP								= 5;


	/// <summary>
	/// Static, so every InfoPanel instance shares it. ClearQueuedMessages drops pending messages
	/// without calling their callbacks.
	/// </summary>
	private static Queue<Message>	queuedMessages = new Queue<Message>();

	public static void ClearQueuedMessages() {
		queuedMessages.Clear ();
	}

	public static void ShowInfoMessage (string message) {
		// -1 means the message has no checkbox and is never suppressed.
		ShowInfoMessage (message, -1);
	}

	public static void ShowInfoMessage (string message, int dontShowAgainCheckboxID) {
		ShowInfoMessage (message, dontShowAgainCheckboxID, null, null, null);
	}
	
	public static bool WillShowInfoMessage (int dontShowAgainCheckboxID) {
		// Uses the list as it is already loaded in memory, without calling GameSettings.Read.
		return !GameSettings.dontShowAgainDialogIDs.Contains (dontShowAgainCheckboxID);
	}
	
	public static void ShowInfoMessage (string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback) {
		if (dontShowAgainCheckboxID != -1) {
			// Re-reading picks up IDs written when an earlier message was closed with the box
			// ticked.
			GameSettings.Read ();
			if (GameSettings.dontShowAgainDialogIDs.Contains (dontShowAgainCheckboxID))
				return;
		}
		
		GameObject panel = UberFind.Find ("UI Root (2D)", "InfoPanel");
		
		// An active panel means another message is showing. All arguments are saved so
		// OnPressButton can replay this call later.
		if (panel.active) {
			queuedMessages.Enqueue (new Message (message, dontShowAgainCheckboxID, okButtonText, cancelButtonText, callback));
			return;
		}
		
		panel.SetActiveRecursively (true);
		
		panel.transform.Find ("InfoMessage").GetComponent<UILabel>().text = message;

		GameObject okButton = panel.transform.Find ("InfoOKButton").gameObject;
		GameObject cancelButton = panel.transform.Find ("InfoCancelButton").gameObject;
		
		if (okButtonText != null) {
			NGUITools.SetActive (okButton, true);
			okButton.transform.Find ("Label").GetComponent<UILabel>().text = okButtonText;
		} else {
			NGUITools.SetActive (okButton, false);
		}
		
		if (cancelButtonText != null) {
			cancelButton.transform.Find ("Label").GetComponent<UILabel>().text = cancelButtonText;
			NGUITools.SetActive (cancelButton, true);
		} else {
			NGUITools.SetActive (cancelButton, false);
		}
		
		// A single button is centred at x 0, and two buttons sit at x -105 and 105. With no button
		// text, the positions are left unchanged.
		if (okButtonText != null && cancelButtonText == null) {
			okButton.transform.localPosition = new Vector3 (0, -20, 0);
		} else if (okButtonText != null && cancelButtonText != null) {
			okButton.transform.localPosition = new Vector3 (-105, -20, 0);
			cancelButton.transform.localPosition = new Vector3 (105, -20, 0);
		} else if (okButtonText == null && cancelButtonText != null) {
			cancelButton.transform.localPosition = new Vector3 (0, -20, 0);
		}
		
		// The callback goes on both buttons because OnPressButton runs on the pressed button's own
		// component and reads its own field.
		okButton.GetComponent<InfoPanel>().callback = callback;
		cancelButton.GetComponent<InfoPanel>().callback = callback;

		MetaData dontShowAgainCheckboxInfo = panel.transform.Find ("DontShowAgainCheckbox").GetComponent<MetaData>();
		
		// The ID is stored in the checkbox's MetaData so OnPressButton can read it back. Clear
		// removes the ID of the previous message.
		if (dontShowAgainCheckboxID != -1) {
			dontShowAgainCheckboxInfo.Clear ();
			dontShowAgainCheckboxInfo.Add ("id", dontShowAgainCheckboxID);
			NGUITools.SetActive (dontShowAgainCheckboxInfo.gameObject, true);
		} else {
			NGUITools.SetActive (dontShowAgainCheckboxInfo.gameObject, false);
		}
	}

	
	/// <summary>
	/// Holds the arguments of a deferred ShowInfoMessage call.
	/// </summary>
	public class Message {
		public string 						message;
		public int 							dontShowAgainCheckboxID;
		public string						okButtonText;
		public string						cancelButtonText;
		public InfoPanelButtonCallback		callback;
		
		public Message (string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback) {
			this.message = message;
			this.dontShowAgainCheckboxID = dontShowAgainCheckboxID;
			this.okButtonText = okButtonText;
			this.cancelButtonText = cancelButtonText;
			this.callback = callback;
		}
	}

	void OnPress (bool isDown) {

		if (isDown) {
			if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCloseButton") {
				OnPressButton ("InfoCloseButton");
			} else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoOKButton") {
				OnPressButton ("InfoOKButton");
			} else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCancelButton") {
				OnPressButton ("InfoCancelButton");
			}
		}
	}

	public void OnPressButton (string buttonName) {
		
		bool destroy = false;
		// An unknown button name stays -1, so nothing is hidden or reported, but the queue loop
		// below still runs.
		int callbackButton = -1;

		if (buttonName == "InfoCloseButton") {
			// Close and Cancel both report 1, and OK reports 0.
			callbackButton = 1;
			destroy = true;
		} else if (buttonName == "InfoOKButton") {
			callbackButton = 0;
			destroy = true;
		} else if (buttonName == "InfoCancelButton") {
			callbackButton = 1;
			destroy = true;
		}
		
		if (destroy) {
			GameObject panel = UberFind.Find ("UI Root (2D)", "InfoPanel");

			UICheckbox checkbox = panel.transform.Find ("DontShowAgainCheckbox").GetComponent<UICheckbox>();
			
			if (checkbox.isChecked) {
				MetaData checkboxInfo = checkbox.GetComponent<MetaData>();
				
				// The ID is saved only when one was stored for the message on show.
				if (checkboxInfo.Get ("id") != null) {
					GameSettings.Read ();
					GameSettings.dontShowAgainDialogIDs.Add ((int)checkboxInfo.Get ("id"));
					GameSettings.Write ();
				}
			}
			
			// The panel is hidden before the callback runs, so a message shown from inside the
			// callback appears at once and is not queued.
			panel.SetActiveRecursively (false);
		}


		if (callbackButton != -1 && callback != null) {
			callback (callbackButton);
		}
		
		// A queued message whose ID is now suppressed returns without activating the panel. The
		// loop then moves on to the next one and stops once a message is showing.
		while (queuedMessages.Count > 0 && !UberFind.Find ("UI Root (2D)", "InfoPanel").active) {
			Message msg = queuedMessages.Dequeue();
			
			ShowInfoMessage (msg.message, msg.dontShowAgainCheckboxID, msg.okButtonText, msg.cancelButtonText, msg.callback);
		}
	}
}
