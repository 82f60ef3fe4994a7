/*
 * Wraps a UIButton's enabled state and tints a child Cover widget: clear when the button is
 * enabled, a translucent white overlay when it is disabled.
 */
using UnityEngine;

public class CoveredUIButton : MonoBehaviour
{
	public bool isEnabled
	{
		get
		{
			return GetComponent<UIButton>().isEnabled;
		}
		set
		{
			GetComponent<UIButton>().isEnabled = value;
			transform.Find("Cover").GetComponent<UIWidget>().color = value ? new Color(0.00f,0.00f,0.00f,0.00f) : new Color(1.00f,1.00f,1.00f,0.6862745f);
		}
	}
}
