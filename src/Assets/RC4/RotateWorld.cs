using UnityEngine;

public class RotateWorld : MonoBehaviour {

	public float rate;

	// Update is called once per frame
	void Update () {
	
		// rate is degrees per frame about Y, not per second.
		transform.Rotate(0, rate, 0);

	}
}
