/*
 * Dispatches NGUI press-down events in the orbital view by the name of the object UICamera last
 * hit. The leave button loads the Galaxy scene, build buttons forward to the command center, the
 * archive button reopens the message dialog, and weapon buttons pick a fire mode. Releases do
 * nothing, and unknown names are only logged.
 */
using UnityEngine;

public class OrbitalHandlers : MonoBehaviour
{
	public void OnPress(bool isDown)
	{
		if (isDown)
		{
			if (UICamera.lastHit.transform.name == "LeaveWorldButton") Application.LoadLevel("Galaxy");
			else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode0") GameSpace.instance.commandCenter.OnBuildCN1ButtonDown();
			else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode1") GameSpace.instance.commandCenter.OnBuildCN2ButtonDown();
			else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode2") GameSpace.instance.commandCenter.OnBuildCN3ButtonDown();
			else if (UICamera.lastHit.transform.name == "ArchivedTransmissions")
			{
				MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
				// An empty archive leaves the dialog closed; otherwise it opens at message 0.
				if (mdm.messages.Count > 0)
				{
					mdm.currentMessage = 0;
					mdm.Show();
				}
			}
			else if(UICamera.lastHit.transform.name == "WeaponFreezeFireButton"){
				// Each weapon button first cancels the command center's current action, then sets
				// fire mode 1, 2 or 3.
				GameSpace.instance.commandCenter.OnCancelButtonDown();
				GameSpace.instance.commandCenter.orbitalFireMode = 1;
			}
			else if(UICamera.lastHit.transform.name == "WeaponMassFireButton"){
				GameSpace.instance.commandCenter.OnCancelButtonDown();
				GameSpace.instance.commandCenter.orbitalFireMode = 2;
			}
			else if(UICamera.lastHit.transform.name == "WeaponConvertFireButton"){
				GameSpace.instance.commandCenter.OnCancelButtonDown();
				GameSpace.instance.commandCenter.orbitalFireMode = 3;
			}
			else Debug.Log("Unknown: " + UICamera.lastHit.transform.name);
		}
	}
}
