using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public static ObjectPool instance;

	private void Awake()
	{
		instance = this;
	}

	// An object of the named prefab; with onlyPooled, only one that was put by earlier (else null).
	public GameObject GetObjectForType(string objectType, bool onlyPooled)
	{
		GameObject prefab = Resources.Load(objectType) as GameObject;
		if (prefab == null)
		{
			return null;
		}
		if (prefab.GetComponent<EffectManager>() != null)
		{
			EffectManager e = EffectManager.Take(objectType, onlyPooled);
			return e != null ? e.gameObject : null;
		}
		if (onlyPooled)
		{
			return null;
		}
		GameObject go = (GameObject)Instantiate(prefab);
		go.name = objectType;
		return go;
	}
}
