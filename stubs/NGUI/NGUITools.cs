// Stand-in for NGUI 2.x: NGUITools, the static helpers (Destroy, FindCameraForLayer, SetActive, soundVolume).
using UnityEngine;

public static class NGUITools
{
	// The volume of NGUI's own UI sounds; nothing is heard here, the value is kept.
	public static float soundVolume = 1f;

	// Taken out of its parent at once (so a grid repositioned in the same frame no longer counts it), destroyed at the end of the frame.
	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject go = obj as GameObject;
		if (go != null)
		{
			go.transform.parent = null;
		}
		Object.Destroy(obj);
	}

	// The camera that draws this layer. The engine's cameras have no culling mask, so: the camera of a UICamera
	// on that layer, else an active camera on that layer, else the main camera.
	public static Camera FindCameraForLayer(int layer)
	{
		Camera found = null;
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (go.destroyed || go.layer != layer || !go.activeInHierarchy)
			{
				continue;
			}
			Camera cam = go.GetComponent<Camera>();
			if (cam != null && cam.enabled)
			{
				if (go.GetComponent<UICamera>() != null)
				{
					return cam;
				}
				if (found == null)
				{
					found = cam;
				}
			}
		}
		return found != null ? found : Camera.main;
	}

	// Deactivating deactivates the object. Activating activates it and, when all its children are inactive
	// (as SetActiveRecursively(false) leaves them), its children too, down the tree.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null)
		{
			return;
		}
		if (state)
		{
			Activate(go.transform);
		}
		else
		{
			go.SetActive(false);
		}
	}

	private static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf)
			{
				return;
			}
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Activate(t.GetChild(i));
		}
	}
}
