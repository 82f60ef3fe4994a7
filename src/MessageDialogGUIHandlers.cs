/*
 * Routes NGUI clicks from the dialog's Next, Prev and Skip buttons to the MessageDialogManager on
 * the clicked object's parent, so those buttons must sit directly under the dialog object.
 */
using UnityEngine;

public class MessageDialogGUIHandlers : MonoBehaviour {
	
	public void OnClick() {
		if (UICamera.lastHit.transform.name == "NextButton") {
			MessageDialogManager manager = GetManager(UICamera.lastHit.transform);
			// Stepping past the last message makes the manager close the dialog.
			manager.currentMessage++;
		} else if (UICamera.lastHit.transform.name == "PrevButton") {
			MessageDialogManager manager = GetManager(UICamera.lastHit.transform);
			manager.currentMessage--;
		} else if (UICamera.lastHit.transform.name == "SkipButton") {
			MessageDialogManager manager = GetManager(UICamera.lastHit.transform);
			manager.Hide();
		} else {
		}
	}

	private MessageDialogManager GetManager(Transform t) {
		return t.parent.GetComponent<MessageDialogManager>();
	}
}
