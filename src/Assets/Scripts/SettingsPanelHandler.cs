/*
 * Declares an empty OnBecameVisible, the Unity callback sent when a renderer becomes visible.
 */
using UnityEngine;

public class SettingsPanelHandler : MonoBehaviour
{	
	void OnBecameVisible()
	{
	}
}
