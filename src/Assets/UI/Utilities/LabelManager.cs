using System;
using UnityEngine;

// A text label that stays beside a unit (numbers on Command Nodes, emitter and spore tower timers, notes on the map):
// GetLabel makes it as a child of the unit's transform; it keeps its place (labelPos from the unit) upright
// however the unit turns, and with a fadeTime it fades out over that many frames and goes.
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
		transform.position = p != null ? p.position + labelPos : labelPos;
	}

	private void LateUpdate()
	{
		Place();
		if (fadeTime > 0)
		{
			if (fadeStart == 0)
			{
				fadeStart = fadeTime;
			}
			fadeTime--;
			if (label != null)
			{
				label.alpha = Mathf.Min(1f, fadeTime / (fadeStart / 3f));
			}
			if (fadeTime == 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
