// Stand-in for iTween: Hash, MoveTo and ValueTo. A tween is an iTween component on its object that runs over "time"
// seconds of game time (linear: the end value is what matters here) and ends at the exact end value:
// MoveTo moves the object to "position"; ValueTo sends "onupdate" with the value going from "from" to "to", then
// "oncomplete" when given. A new tween of the same kind on an object replaces the running one.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear
	}

	// The tween's "name".
	public string _name;

	private bool move;

	private float time;

	private float elapsed;

	private Vector3 startPosition;

	private Vector3 endPosition;

	private float from;

	private float to;

	private string onupdate;

	private string oncomplete;

	private bool done;

	// A Hashtable of name, value, name, value, ...
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
		{
			throw new ArgumentException("iTween.Hash: an odd number of arguments");
		}
		Hashtable table = new Hashtable();
		for (int i = 0; i < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, args, true);
		tween.startPosition = target.transform.position;
		tween.endPosition = (Vector3)args["position"];
		if (tween.time <= 0f)
		{
			tween.Step(0f);
		}
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, args, false);
		tween.from = Convert.ToSingle(args["from"]);
		tween.to = Convert.ToSingle(args["to"]);
		if (tween.time <= 0f)
		{
			tween.Step(0f);
		}
	}

	private static iTween Launch(GameObject target, Hashtable args, bool move)
	{
		foreach (Component c in target.GetComponents(typeof(iTween)))
		{
			if (((iTween)c).move == move)
			{
				DestroyImmediate(c);
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.move = move;
		tween._name = args["name"] as string;
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.onupdate = args["onupdate"] as string;
		tween.oncomplete = args["oncomplete"] as string;
		return tween;
	}

	private void Update()
	{
		Step(Time.deltaTime);
	}

	private void Step(float delta)
	{
		if (done)
		{
			return;
		}
		elapsed += delta;
		float t = time > 0f ? Mathf.Clamp(elapsed / time, 0f, 1f) : 1f;
		if (move)
		{
			transform.position = t >= 1f ? endPosition : startPosition + (endPosition - startPosition) * t;
		}
		else if (!string.IsNullOrEmpty(onupdate))
		{
			gameObject.SendMessage(onupdate, t >= 1f ? to : from + (to - from) * t);
		}
		if (t >= 1f)
		{
			done = true;
			if (!string.IsNullOrEmpty(oncomplete))
			{
				gameObject.SendMessage(oncomplete);
			}
			Destroy(this);
		}
	}
}
