/*
 * Extends NGUI's UIButtonColor with an enabled state stored in the object's collider. With the
 * collider off, the button ignores hover and press and shows disabledColor, and changing the state
 * recolours it at once.
 */
using UnityEngine;

public class MyUIButton : UIButtonColor
{
	public Color disabledColor = Color.grey;
	protected override void OnEnable ()
	{
		
		if (this.isEnabled)
		{
			base.OnEnable();
		}
		else
		{
			// A disabled button skips the base OnEnable and snaps straight to disabledColor.
			this.UpdateColor(false, true);
		}
	}
	
	public override void OnHover(bool isOver)
	{
		if (this.isEnabled) base.OnHover(isOver);
	}

	public override void OnPress (bool isPressed)
	{
		if (this.isEnabled) base.OnPress(isPressed);
	}
	
	public bool isEnabled
	{
		get
		{
			Collider col = collider;
			return col && col.enabled;
		}
		set
		{
			Collider col = collider;
			
			// With no collider, isEnabled reads false and this setter does nothing.
			if (!col) return;
			
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, true);
			}
		}
	}

	public void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget)
		{
			Color c = shouldBeEnabled ? defaultColor : disabledColor;
			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
			if (immediate)
			{
				tc.color = c;
				tc.enabled = false;
			}
		}
	}
}
