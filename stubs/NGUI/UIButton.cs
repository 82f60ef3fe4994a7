// Stand-in for NGUI 2.x: UIButtonColor (a button's colour follows hover and press) and UIButton (adds isEnabled).
// Nothing is hovered or pressed visibly here, so the colour stays the button's default colour.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	// The object whose widget takes the colour; this object when not set.
	public GameObject tweenTarget;

	private Color mColor = Color.white;

	private bool mInit;

	// The widget's colour when the button is neither hovered nor pressed (read from the widget the first time).
	public Color defaultColor
	{
		get
		{
			Init();
			return mColor;
		}
		set
		{
			Init();
			mColor = value;
		}
	}

	private void Init()
	{
		if (mInit)
		{
			return;
		}
		mInit = true;
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w != null)
		{
			mColor = w.color;
		}
	}

	protected virtual void OnEnable()
	{
		Init();
		Restore();
	}

	public virtual void OnHover(bool isOver)
	{
		Restore();
	}

	public virtual void OnPress(bool isPressed)
	{
		Restore();
	}

	// Back to the default colour (a short tween) when the widget shows another one.
	private void Restore()
	{
		UIWidget w = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
		if (w != null && w.color != mColor)
		{
			TweenColor.Begin(tweenTarget, 0.2f, mColor);
		}
	}
}

public class UIButton : UIButtonColor
{
	[SerializeField]
	private bool mEnabled = true;

	// A disabled button takes no clicks: its collider, when it has one, is switched off with it.
	public bool isEnabled
	{
		get
		{
			Collider col = collider;
			return col != null ? col.enabled : mEnabled;
		}
		set
		{
			mEnabled = value;
			Collider col = collider;
			if (col != null)
			{
				col.enabled = value;
			}
		}
	}
}
