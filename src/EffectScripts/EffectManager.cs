using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	public static void CleanUp()
	{
		throw new System.NotImplementedException();
	}

	public static void EffectsUpdate()
	{
		throw new System.NotImplementedException();
	}

	public void Finish()
	{
		throw new System.NotImplementedException();
	}

	public virtual void GameUpdate()
	{
		throw new System.NotImplementedException();
	}

	public static EffectManager GetEffect(string a0, Vector3 a1, Vector3 a2, float a3, int a4 = 0)
	{
		throw new System.NotImplementedException();
	}

	public virtual void Reset()
	{
		throw new System.NotImplementedException();
	}

	public int abortTime;

	public float SPEED;

	public PackedSprite sprite;

	public Vector3 targetScale;

	public int updateCount;

	public int zoomInTime;
}
