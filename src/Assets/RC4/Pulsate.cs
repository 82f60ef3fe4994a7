using UnityEngine;

public class Pulsate : MonoBehaviour {

	public float SPEED;
	public float PULSE_SCALE;
	float p;

	// Update is called once per frame
	void Update () {

		// Maps the sine into 0..1, so scale moves between 1 and 1+PULSE_SCALE.
		float ns = (Mathf.Sin(p) + 1) / 2f;
		transform.localScale = new Vector3(1 + (ns * PULSE_SCALE), 1 + (ns * PULSE_SCALE), 1);

		// Phase advances per frame, not per second.
		p += SPEED;

	}
}
