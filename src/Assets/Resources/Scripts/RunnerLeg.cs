/*
 * Swings a leg back and forth between angleA and angleB by speed degrees per GameUpdate, reversing
 * at each limit; RunnerManager sets speed and calls it only while driving.
 */
using UnityEngine;

public class RunnerLeg : MonoBehaviour 
{
  public float startingAngle;
  public float angleA;
  float currentAngle;
  public float angleB = 45.0f;
  
  bool forward = true;
  
  [System.NonSerialized]
  public float speed = 1.0f;

	// Use this for initialization
	void Start () 
	{
    currentAngle = startingAngle;
    transform.localEulerAngles = new Vector3(0.0f, 0.0f, currentAngle);
	}
	
	public void GameUpdate () 
	{
	  if (forward)
	  {
	    currentAngle += speed;
	  }
	  else
	  {
	    currentAngle -= speed;
	  }
	  
	  if (currentAngle >= angleB)
	  {
	    // Overshoot reflects off the limit: with angleB 45, speed 10 and the angle at 40, 50
	    // becomes 40 and the leg turns back. The clamp covers a speed wider than the whole range.
	    currentAngle = angleB - (currentAngle - angleB);
	    if (currentAngle < angleA) currentAngle = angleA;
	    forward = !forward;
	  }
	  else if (currentAngle <= angleA)
	  {
	    currentAngle = angleA + (angleA - currentAngle);
	    if (currentAngle > angleB) currentAngle = angleB;
	    forward = !forward;
	  }
	  transform.localEulerAngles = new Vector3(0.0f, 0.0f, currentAngle);
	}
}
