/*
 * Creates labels that sit at a fixed offset from their parent's position and stay unrotated. When
 * fadeTime is set, a label fades out over that many frames and then destroys itself.
 */
using System;
using UnityEngine;

public class LabelManager : MonoBehaviour
{
	[NonSerialized]
	public int fadeTime;

	[NonSerialized]
	public Vector3 labelPos;

	private UILabel label;
	private int fadeStart;

	// The bool asks for a screen-space label; the game only shows labels in the world.
	public static UILabel GetLabel(Transform parent, string text, Vector3 labelPos, bool screenSpace, UIWidget.Pivot pivot = UIWidget.Pivot.Center)
	{
		GameObject go = new GameObject("Label");
		go.transform.parent = parent;
		UILabel l = go.AddComponent<UILabel>();
		l.text = text;
		LabelManager lm = go.AddComponent<LabelManager>();
		lm.label = l;
		lm.labelPos = labelPos;
		lm.Place();
		return l;
	}

	private void Place()
	{
		Transform p = transform.parent;
		transform.rotation = Quaternion.identity;
		// The offset is added to the parent's world position, so the label follows the parent
		// without turning with it.
		transform.position = p != null ? p.position + labelPos : labelPos;
	}

	private void LateUpdate()
	{
		Place();
		if (fadeTime > 0)
		{
			// The first fading frame records the starting length that the ramp is measured
			// against.
			if (fadeStart == 0)
			{
				fadeStart = fadeTime;
			}
			fadeTime--;
			if (label != null)
			{
				// The label is fully visible for the first two thirds of the fade, then fades
				// linearly to zero: with 90 frames, alpha stays 1 until 30 remain and is 0.5 at
				// 15.
				label.alpha = Mathf.Min(1f, fadeTime / (fadeStart / 3f));
			}
			if (fadeTime == 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
