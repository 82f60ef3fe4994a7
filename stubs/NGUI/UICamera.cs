// Stand-in for NGUI 2.x: UICamera, the component on a UI camera, and its statics that tell the game's handlers what
// the player pointed at (lastHit, hoveredObject, currentTouchID) and which camera draws the UI.
// Nothing is raycast against the UI here: the player's `press` and `set` commands (Press, Set) stand for the clicks.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	private static List<UICamera> list = new List<UICamera>();

	private static GameObject hovered;

	private static Vector3 hoveredAt;

	// The frames in which the left button is down for a press at a point (PressAt), over the widget it pressed.
	private static int pressClickFrom = -1;

	// What the last press hit (its transform is the pressed widget).
	public static RaycastHit lastHit;

	// -1 for the left mouse button, as in a click.
	public static int currentTouchID = -1;

	// The camera of the first active UICamera, else the main camera.
	public static Camera mainCamera
	{
		get
		{
			list.RemoveAll(c => c == null);
			foreach (UICamera c in list)
			{
				Camera cam = c.GetComponent<Camera>();
				if (cam != null && c.enabled && c.gameObject.activeInHierarchy)
				{
					return cam;
				}
			}
			return Camera.main;
		}
	}

	// The camera that handles the current event: the UI camera.
	public static Camera currentCamera { get { return mainCamera; } }

	// The widget under the mouse: the one the player pressed, until the mouse moves or a mouse button goes down
	// (the player's `mouse`/`click` commands point at the game's world, where no widget is).
	public static GameObject hoveredObject
	{
		get
		{
			bool ownClick = Engine.frameCount >= pressClickFrom && Engine.frameCount <= pressClickFrom + 1;
			if (hovered != null && (Input.mousePosition != hoveredAt || (Input.GetMouseButton(0) && !ownClick) || Input.GetMouseButton(1) || Input.GetMouseButton(2)))
			{
				hovered = null;
			}
			return hovered;
		}
	}

	private void Awake()
	{
		// Unlike NGUI, which sorts its list by camera depth, this keeps the order the cameras woke
		// in, so mainCamera gives the first woken.
		if (!list.Contains(this))
		{
			list.Add(this);
		}
	}

	private void OnDestroy()
	{
		list.Remove(this);
	}

	// Not NGUI API: the player's `press NAME`. Does what NGUI's UICamera does for a left click on that widget:
	// lastHit and hoveredObject set to it, then OnPress(true), OnPress(false) and OnClick sent to it.
	// An inactive widget, or one whose collider or button is disabled, takes no click, as in NGUI.
	public static void Press(GameObject go)
	{
		Press(go, go.transform.position);
	}

	// Not NGUI API: the player's `press NAME X Y`, a left click on the widget at screen pixel X,Y, for widgets that
	// read where they were clicked (the Galaxy map's sector highlight): the mouse goes there, lastHit.point is that
	// point seen through the UI camera, and with the widget still hovered the left button is down in the next frame.
	public static void PressAt(GameObject go, Vector3 screenPoint)
	{
		Input.mousePosition = screenPoint;
		if (Press(go, mainCamera.ScreenToWorldPoint(screenPoint)))
		{
			Input.Click(0);
			pressClickFrom = Engine.frameCount + 1;
		}
	}

	private static bool Press(GameObject go, Vector3 point)
	{
		UIButton button = go.GetComponent<UIButton>();
		if (!go.activeInHierarchy || (go.collider != null && !go.collider.enabled) || (button != null && !button.isEnabled))
		{
			Debug.Log("UICamera: " + go.name + " is inactive or disabled, not pressed");
			return false;
		}
		RaycastHit hit = new RaycastHit();
		hit.hitTransform = go.transform;
		hit.point = point;
		lastHit = hit;
		hovered = go;
		hoveredAt = Input.mousePosition;
		currentTouchID = -1;
		go.SendMessage("OnPress", true);
		go.SendMessage("OnPress", false);
		go.SendMessage("OnClick");
		return true;
	}

	// Not NGUI API: the player's `set NAME VALUE` on a UISlider (a number), UICheckbox (true/false) or UIInput (text),
	// which then calls its receiver as when the player drags, ticks or submits it.
	public static void Set(GameObject go, string value)
	{
		UISlider slider = go.GetComponent<UISlider>();
		UICheckbox checkbox = go.GetComponent<UICheckbox>();
		UIInput input = go.GetComponent<UIInput>();
		if (slider != null)
		{
			slider.sliderValue = float.Parse(value, CultureInfo.InvariantCulture);
		}
		else if (checkbox != null)
		{
			bool on = value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
			if (!on && value != "0" && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("a checkbox takes true or false, not " + value);
			}
			checkbox.isChecked = on;
		}
		else if (input != null)
		{
			input.Submit(value);
		}
		else
		{
			throw new ArgumentException(go.name + " has no UISlider, UICheckbox or UIInput");
		}
	}
}
