/*
 * Searches an object and all its descendants, inactive ones included, for a name. It returns the
 * first Transform whose name matches, or null.
 */
using UnityEngine;

public class UberFind
{
	public static GameObject Find(string startObject, string name)
	{
		// The starting object is first looked up by name with GameObject.Find.
		return Find(GameObject.Find(startObject), name);
	}

	public static GameObject Find(GameObject startObject, string name)
	{
		Transform[] arr = startObject.GetComponentsInChildren<Transform>(true);
		if(arr == null)
		{
			return null;
		}
		
		foreach(Transform t in arr)
		{
			if(t.name == name)
			{
				return t.gameObject;
			}
		}
		
		return null;
	}
}
