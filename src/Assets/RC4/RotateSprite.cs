using UnityEngine;

public class RotateSprite : MonoBehaviour {

	public float rate = 1;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Rotates by rate degrees each frame, so speed depends on frame rate.
		transform.Rotate(0, 0, rate);

	}
}
