using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	private static Dictionary<string, Stack<EffectManager>> free = new Dictionary<string, Stack<EffectManager>>();
	private static List<EffectManager> active = new List<EffectManager>();

	[NonSerialized]
	public int abortTime;
	[NonSerialized]
	public float SPEED = 1f / 30f;
	[NonSerialized]
	public PackedSprite sprite;
	[NonSerialized]
	public Vector3 targetScale = Vector3.one;
	[NonSerialized]
	public int updateCount;
	[NonSerialized]
	public int zoomInTime;

	// Runs until finished by its owner (a stun, a terp's cell, a forge's target) instead of ending with its animation
	public bool loop;

	private string effectName;
	private float progress;
	private bool finished = true;
	private UVAnimation anim;

	private void Awake()
	{
		sprite = GetComponent<PackedSprite>();
		if (sprite != null && sprite.animations.Length > 0)
		{
			anim = sprite.GetAnim(sprite.animations[0].Split(':')[0].Trim());
		}
	}

	// An effect of the named prefab at a place and scale, running SPEED of its animation a step.
	public static EffectManager GetEffect(string name, Vector3 position, Vector3 scale, float speed, int zoomInTime = 0)
	{
		EffectManager e = Take(name, false);
		if (e == null)
		{
			return null;
		}
		e.transform.localPosition = position;
		e.transform.localScale = scale;
		e.targetScale = scale;
		e.SPEED = speed;
		e.zoomInTime = zoomInTime;
		e.Reset();
		return e;
	}

	// A pooled effect of the name put back in play (or, unless onlyPooled, a new one from its prefab).
	internal static EffectManager Take(string name, bool onlyPooled)
	{
		EffectManager e = null;
		Stack<EffectManager> stack;
		if (free.TryGetValue(name, out stack))
		{
			while (e == null && stack.Count > 0)
			{
				e = stack.Pop();
			}
		}
		if (e == null)
		{
			if (onlyPooled)
			{
				return null;
			}
			UnityEngine.Object prefab = Resources.Load(name);
			if (prefab == null)
			{
				Debug.Log("No effect " + name);
				return null;
			}
			GameObject go = (GameObject)Instantiate(prefab);
			go.name = name;
			e = go.GetComponent<EffectManager>();
			if (e == null)
			{
				return null;
			}
		}
		e.effectName = name;
		e.finished = false;
		e.abortTime = 0;
		e.transform.parent = null;
		foreach (Renderer r in e.GetComponentsInChildren<Renderer>())
		{
			r.enabled = true;
		}
		active.Add(e);
		return e;
	}

	public static void EffectsUpdate()
	{
		foreach (EffectManager e in active.ToArray())
		{
			if (e == null)
			{
				active.Remove(e);
			}
			else if (!e.finished)
			{
				e.GameUpdate();
			}
		}
	}

	// Forget every effect (the scene they live in is going).
	public static void CleanUp()
	{
		active.Clear();
		free.Clear();
	}

	public virtual void GameUpdate()
	{
		updateCount++;
		progress += SPEED;
		if (loop && progress >= 1f)
		{
			progress -= 1f;
		}
		if (anim != null)
		{
			anim.SetPosition(Mathf.Min(progress, 1f));
			sprite.SetFrameInfo(anim.GetCurrentFrame());
		}
		if (zoomInTime > 0 && updateCount <= zoomInTime)
		{
			float s = (float)updateCount / zoomInTime;
			transform.localScale = new Vector3(targetScale.x * s, targetScale.y * s, targetScale.z);
		}
		if (progress >= 1f || (abortTime > 0 && updateCount >= abortTime))
		{
			Finish();
		}
	}

	public virtual void Reset()
	{
		updateCount = 0;
		progress = 0f;
		if (anim != null)
		{
			anim.SetPosition(0f);
			sprite.SetFrameInfo(anim.GetCurrentFrame());
		}
	}

	// Out of play, back to the pool of its name.
	public void Finish()
	{
		if (finished)
		{
			return;
		}
		finished = true;
		active.Remove(this);
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.enabled = false;
		}
		transform.parent = null;
		transform.localPosition = new Vector3(-10000f, 0f, 0f);
		if (effectName != null)
		{
			Stack<EffectManager> stack;
			if (!free.TryGetValue(effectName, out stack))
			{
				stack = new Stack<EffectManager>();
				free[effectName] = stack;
			}
			stack.Push(this);
		}
	}
}
