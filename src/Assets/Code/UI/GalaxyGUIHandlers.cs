/*
 * A MonoBehaviour whose coroutine stops all audio over 0.3 seconds, waits 0.35 seconds, then loads
 * the named level.
 */
using UnityEngine;
using System.Collections;

public class GalaxyGUIHandlers : MonoBehaviour
{
	static bool appQuit;
	
	void Update()
	{
	
	}

	public void OnClick()
	{
	
	}

	private IEnumerator LoadLevel(string level)
	{
		AudioController.StopAll(0.3f);
		
		yield return new WaitForSeconds(0.35f);

		Application.LoadLevel(level);
	}

	void OnApplicationQuit()
	{
	
	}

}
