/*
 * Once at start, scales X and Y by the larger screen side divided by size; for example, 1920 by
 * 1080 with size 960 gives 2.
 */
using UnityEngine;

public class ScreenStretch2 : MonoBehaviour {

	public float size;

	void Start () {

		if(Screen.width > Screen.height){
			float f = Screen.width / size;
			transform.localScale = new Vector3(f, f, 1);
		} else {
			float f = Screen.height / size;
			transform.localScale = new Vector3(f, f, 1);
		}

	}

}
