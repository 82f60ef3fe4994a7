/*
 * Moves the arrow up and down along a sine wave each frame, and tints the title light green once
 * at start.
 */
using UnityEngine;

public class StartHereManager : MonoBehaviour
{
	public PackedSprite arrrow;
	public Transform title;
	public float AMPLITUDE = 3;
	public float SPEED = 0.15f;
	public float YOFFSET;

	private int updateCount = 0;

	private void Start()
	{	
		title.GetComponent<Renderer>().material.color = new Color(0.5f, 1, 0.5f);
	}

	private void Update () {
		Vector3 pos = arrrow.transform.localPosition;
		// The sine is mapped from -1..1 onto 0..1, so the arrow moves between YOFFSET and YOFFSET
		// + AMPLITUDE, advancing SPEED radians per frame.
		pos.y = YOFFSET + (((Mathf.Sin(updateCount*SPEED)+1.0f)/2.0f)*AMPLITUDE);
		arrrow.transform.localPosition = pos;
		updateCount = updateCount + 1;
	}
}
