/*
 * A UI tag for a game event that draws a line to the event's place on the map and keeps that line
 * pinned while the camera moves. It removes itself after ten seconds or when dismissed. SetLine
 * creates the line and SetTag colors both tag and line, so SetLine must run first for the line to
 * take the tag's color. Dismissal tells GameEventManager to drop the tag and destroys both
 * objects, once.
 */
using UnityEngine;

public class GameEventWidgetManager : MonoBehaviour
{
	public static Color BLACK = new Color(0.1f, 0.1f, 0.1f);
	public static Color BLUE = new Color(0.1f, 0.2f, 0.7f);
	public static Color CYAN = new Color(0f, 0.5f, 0.6f);
	public static Color GRAY = new Color(0.35f, 0.35f, 0.35f);
	public static Color GREEN = new Color(0.1f, 0.5f, 0.1f);
	public static Color PURPLE = new Color(0.45f, 0.1f, 0.6f);
	public static Color RED = new Color(0.7f, 0.1f, 0.1f);
	public static Color YELLOW = new Color(0.6f, 0.55f, 0f);

	private const float LIFE_TIME = 10f;

	[System.NonSerialized]
	public int tagID;

	private GameEventWidgetLine line;
	private Vector2 targetLocation;
	private float age;
	private bool dismissed;

	public void SetTag(Color backgroundColor, Color textColor, string icon, string line1, string line2)
	{
		// Each child part is optional; a missing one is skipped without error.
		Transform t = transform.Find("Background");
		if (t != null)
		{
			t.GetComponent<UISprite>().color = backgroundColor;
		}
		t = transform.Find("Icon");
		if (t != null)
		{
			t.GetComponent<UISprite>().spriteName = icon;
		}
		t = transform.Find("Line1");
		if (t != null)
		{
			UILabel l = t.GetComponent<UILabel>();
			l.text = line1;
			l.color = textColor;
		}
		t = transform.Find("Line2");
		if (t != null)
		{
			UILabel l = t.GetComponent<UILabel>();
			l.text = line2;
			l.color = textColor;
		}
		if (line != null)
		{
			// The line's far end takes the tag's background color.
			line.endColor = backgroundColor;
			line.RefreshColors();
		}
	}

	// The line from the tag to the map place (world x, y) where the event happened.
	public void SetLine(GameObject linePrefab, Vector2 target)
	{
		targetLocation = target;
		if (linePrefab == null)
		{
			return;
		}
		GameObject go = (GameObject)Instantiate(linePrefab);
		go.layer = gameObject.layer;
		line = go.GetComponent<GameEventWidgetLine>();
		line.enabled = true;
		PlaceLine();
	}

	private void PlaceLine()
	{
		if (line == null || GameSpace.instance == null || GameSpace.instance.mainCamera == null)
		{
			return;
		}
		Camera uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
		// The tag's end goes through the UI camera and the target through the main camera, so both
		// ends meet in screen space. With no UI camera, the tag's position is used as it is.
		Vector3 s = uiCam != null ? uiCam.WorldToScreenPoint(transform.position) : transform.position;
		Vector3 e = GameSpace.instance.mainCamera.WorldToScreenPoint(new Vector3(targetLocation.x, targetLocation.y, 0f));
		line.SetPositions(new Vector3(s.x, s.y, 0f), new Vector3(e.x, e.y, 0f), 2f);
	}

	private void Update()
	{
		age += Time.deltaTime;
		// Age sums Time.deltaTime, so the tag lasts ten seconds of game time whatever the frame
		// rate.
		if (age >= LIFE_TIME)
		{
			Dismiss();
			return;
		}
		PlaceLine();
	}

	public void Dismiss()
	{
		// This guard makes sure the manager is told and the objects are destroyed only once, even
		// when Update and an outside call both dismiss the tag.
		if (dismissed)
		{
			return;
		}
		dismissed = true;
		if (GameSpace.instance != null)
		{
			GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
			if (gem != null)
			{
				gem.RemoveTag(this);
			}
		}
		if (line != null)
		{
			Destroy(line.gameObject);
		}
		Destroy(gameObject);
	}
}
