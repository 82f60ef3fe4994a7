using UnityEngine;

/// <summary>
/// A simple helper class that does ask the GameEventManager to remove a widget when it is clicked.
/// </summary>
public class GameEventClickHandler : MonoBehaviour
{
	public void OnClick()
	{
		// The close button clears every visible tag. Any other hit dismisses only its own tag.
		if( UICamera.lastHit.transform.name == "GameEventMessageCloseButton" ) // clear all
			GameSpace.instance.GetComponent<GameEventManager>().RemoveAllVisibleTags();
		else
			UICamera.lastHit.transform.GetComponent<GameEventWidgetManager>().Dismiss();
	}
}
