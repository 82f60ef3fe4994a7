/*
 * Each frame, if a PackedSprite is present, advances a phase by SPEED, a fixed step per frame
 * rather than per second. It then derives four values from sines of that phase offset in 45-degree
 * steps.
 */
using UnityEngine;
using System;

public class RotateVertexColors : MonoBehaviour {

	float rotation;
	public float SPEED = 0.2f;

	PackedSprite s;

	// Use this for initialization
	void Start () {

		s = GetComponent<PackedSprite>();

	}
	
	// Update is called once per frame
	void Update () {

		if(s != null){

			rotation += SPEED;

			// Clamping at 0 and then subtracting from 1 keeps each value in 0..1: it is 1 while
			// its sine is negative and reaches 0 at the sine's peak.
			float c = Mathf.Sin(rotation);
			if(c < 0){ c = 0; }
			c = 1 - c;

			float m = Mathf.Sin(rotation + (float)Math.PI / 4);
			if(m < 0){ m = 0; }
			m = 1 - m;

			float y = Mathf.Sin(rotation + (float)Math.PI / 2);
			if(y < 0){ y = 0; }
			y = 1 - y;

			float b = Mathf.Sin(rotation - (float)Math.PI / 4);
			if(b < 0){ b = 0; }
			b = 1 - b;
		}
	}
}
