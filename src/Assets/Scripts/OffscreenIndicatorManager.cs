/*
 * Keeps a map from each tracked GameObject to its own inactive copy of the arrow prefab. Adding an
 * object twice is ignored, and removing one destroys its arrow.
 */
using UnityEngine;
using System.Collections.Generic;

public class OffscreenIndicatorManager : MonoBehaviour
{
	public GameObject arrow;
	private Dictionary<GameObject, GameObject> objsToTrack = new Dictionary<GameObject, GameObject>();
	
	public void AddObj(GameObject t)
	{
		if (!objsToTrack.ContainsKey(t))
		{
			GameObject arr = (GameObject)Instantiate(arrow);
			NGUITools.SetActive(arr, false);
			objsToTrack[t] = arr;
		}
	}
	
	public void RemoveObj(GameObject t)
	{
		if (objsToTrack.ContainsKey(t))
		{
			Destroy(objsToTrack[t]);
			objsToTrack.Remove(t);
		}
	}
	
	void Update()
	{
		foreach (KeyValuePair<GameObject, GameObject> e in objsToTrack)
		{}
	}
}
