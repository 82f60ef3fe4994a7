// Stand-in for NGUI 2.x: the widgets that take input (UISlider, UICheckbox, UIInput) and the layout helpers
// (UIGrid, UIDraggablePanel, UITooltip). As in NGUI, a slider, checkbox or input sends its functionName with the
// new value to its eventReceiver when its value changes (a functionName of null sends nothing).
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;

	public string functionName = "OnSliderChange";

	[SerializeField]
	private float rawValue = 1f;

	// 0 to 1.
	public float sliderValue
	{
		get { return rawValue; }
		set
		{
			float v = Mathf.Clamp(value, 0f, 1f);
			if (v == rawValue)
			{
				return;
			}
			rawValue = v;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, v);
			}
		}
	}
}

public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;

	public string functionName = "OnActivate";

	// Checkboxes with the same radioButtonRoot are one group of radio buttons: checking one unchecks the others first.
	public Transform radioButtonRoot;

	[SerializeField]
	private bool mChecked = true;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (value == mChecked)
			{
				return;
			}
			if (value && radioButtonRoot != null)
			{
				foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				{
					if (cb != this && cb.radioButtonRoot == radioButtonRoot)
					{
						cb.isChecked = false;
					}
				}
			}
			mChecked = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, value);
			}
		}
	}
}

public class UIInput : MonoBehaviour
{
	public GameObject eventReceiver;

	public string functionName = "OnSubmit";

	[SerializeField]
	private string mText = "";

	// Set by the game: no message. Typed by the player: see Submit.
	public string text
	{
		get { return mText; }
		set { mText = value; }
	}

	// The player typed this text and pressed Return.
	internal void Submit(string value)
	{
		mText = value;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
		{
			eventReceiver.SendMessage(functionName, value);
		}
	}
}

// Lays out its active children one a line (the game's one grid, NGUI's maxPerLine 1), cellHeight down.
public class UIGrid : MonoBehaviour
{
	public float cellHeight = 200f;

	public void Reposition()
	{
		int i = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			child.localPosition = new Vector3(0f, -cellHeight * i, child.localPosition.z);
			i++;
		}
	}
}

// A scrolled panel: ResetPosition scrolls back to where the panel started.
public class UIDraggablePanel : MonoBehaviour
{
	private Vector3 start;

	private bool started;

	private void Awake()
	{
		start = transform.localPosition;
		started = true;
	}

	public void ResetPosition()
	{
		if (started)
		{
			transform.localPosition = start;
		}
	}
}

// Shows a tooltip text in the label of the scene's UITooltip.
public class UITooltip : MonoBehaviour
{
	private static UITooltip instance;

	public UILabel text;

	private void Awake()
	{
		instance = this;
	}

	public static void ShowText(string tooltipText)
	{
		if (instance != null && instance.text != null)
		{
			instance.text.text = tooltipText;
		}
	}
}
