/*
 * Once at start, sets a uniform X and Y scale of 600 times scaleFactor; for example, 0.5 gives
 * 300.
 */
using UnityEngine;

public class ScreenStretch : MonoBehaviour {

	public float scaleFactor = 1f;

	void Start () {
	
		float size = 600;

		float f = size * scaleFactor;

		transform.localScale = new Vector3(f, f, 1);

	}

}
