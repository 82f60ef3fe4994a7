// Stand-in for NGUI 2.x: UITweener and TweenColor. A tween runs over `duration` seconds of real time (NGUI's tweens
// ignore the time scale; a frame is 1/30 s here), then disables itself and sends callWhenFinished to its object.
using UnityEngine;

public class UITweener : MonoBehaviour
{
	internal float duration = 1f;

	// Sent to this tween's object when it ends (there is no eventReceiver member here: nothing in the game sets one).
	public string callWhenFinished;

	private float factor;

	public void Reset()
	{
		factor = 0f;
		Sample(0f, false);
	}

	private void Update()
	{
		float delta = Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : 1f / Application.targetFrameRate;
		factor = duration > 0f ? Mathf.Clamp(factor + delta / duration, 0f, 1f) : 1f;
		Sample(factor, factor >= 1f);
		if (factor >= 1f)
		{
			enabled = false;
			if (!string.IsNullOrEmpty(callWhenFinished))
			{
				gameObject.SendMessage(callWhenFinished, this);
			}
		}
	}

	internal void Restart()
	{
		factor = 0f;
		enabled = true;
	}

	protected virtual void Sample(float f, bool isFinished)
	{
	}
}

public class TweenColor : UITweener
{
	internal Color from = Color.white;

	internal Color to = Color.white;

	private UIWidget Widget
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w : GetComponentInChildren<UIWidget>();
		}
	}

	// The colour of the tweened widget.
	public Color color
	{
		get
		{
			UIWidget w = Widget;
			return w != null ? w.color : to;
		}
		set
		{
			UIWidget w = Widget;
			if (w != null)
			{
				w.color = value;
			}
		}
	}

	protected override void Sample(float f, bool isFinished)
	{
		color = new Color(from.r + (to.r - from.r) * f, from.g + (to.g - from.g) * f, from.b + (to.b - from.b) * f, from.a + (to.a - from.a) * f);
	}

	// Starts a tween from the widget's current colour to `color` over `duration` seconds.
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tc = go.GetComponent<TweenColor>();
		if (tc == null)
		{
			tc = go.AddComponent<TweenColor>();
		}
		tc.from = tc.color;
		tc.to = color;
		tc.duration = duration;
		tc.Restart();
		if (duration <= 0f)
		{
			tc.Sample(1f, true);
			tc.enabled = false;
		}
		return tc;
	}
}
