// Stand-in for UnityEngine (Unity 4): the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event, TextEditor).
// Nothing is drawn and no layout is computed. Each OnGUI pass is recorded by GUIRecorder for the player's
// `screen` command; Button/Toggle/TextField answer the `gui TEXT` / `type FIELD TEXT` requests.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum EventType
	{
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1
	}

	// All nine, in Unity's order: CRPL scripts name an anchor by name or by number.
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		LowerLeft, LowerCenter, LowerRight
	}

	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleToFit = 2
	}

	// The recorder of what the OnGUI calls show, and the player's requests to them (not Unity API).
	public static class GUIRecorder
	{
		public static List<string> lastPass = new List<string>();
		public static string pendingClick;
		public static string pendingTypeField;
		static string pendingTypeText;
		static List<string> pass;
		static int fieldCount;
		static string nextName;

		public static void BeginPass()
		{
			pass = new List<string>();
			fieldCount = 0;
			nextName = null;
		}

		public static void EndPass()
		{
			if (pass != null)
			{
				lastPass = pass;
			}
			pass = null;
		}

		public static void Click(string text)
		{
			pendingClick = text;
		}

		public static void Type(string field, string text)
		{
			pendingTypeField = field;
			pendingTypeText = text;
		}

		internal static void SetNextName(string name)
		{
			nextName = name;
		}

		static string TakeName()
		{
			string name = nextName;
			nextName = null;
			return name;
		}

		internal static void Add(string kind, string text)
		{
			if (pass != null)
			{
				pass.Add(kind + ": " + OneLine(text));
			}
		}

		static string OneLine(string text)
		{
			return (text ?? string.Empty).Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
		}

		internal static bool Button(string text)
		{
			TakeName();
			bool clicked = pass != null && pendingClick != null && pendingClick == text;
			if (clicked)
			{
				pendingClick = null;
			}
			Add("button", text);
			return clicked;
		}

		internal static bool Toggle(bool value, string text)
		{
			TakeName();
			if (pass != null && pendingClick != null && pendingClick == text)
			{
				pendingClick = null;
				value = !value;
			}
			if (pass != null)
			{
				pass.Add("toggle [" + (value ? "x" : " ") + "] " + OneLine(text));
			}
			return value;
		}

		internal static string Field(string text, int maxLength)
		{
			string name = TakeName();
			if (pass == null)
			{
				return text;
			}
			int index = fieldCount++;
			int n;
			if (pendingTypeField != null && (pendingTypeField == name
				|| (int.TryParse(pendingTypeField, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n == index)))
			{
				text = pendingTypeText;
				pendingTypeField = null;
				pendingTypeText = null;
			}
			if (text == null)
			{
				text = string.Empty;
			}
			if (maxLength >= 0 && text.Length > maxLength)
			{
				text = text.Substring(0, maxLength);
			}
			Add("field " + (name ?? "#" + index), text);
			return text;
		}
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		static GUISkin defaultSkin = new GUISkin();
		static GUISkin currentSkin = defaultSkin;
		static string focusedControl;

		public static GUISkin skin
		{
			get { return currentSkin; }
			set { currentSkin = value ?? defaultSkin; }
		}

		// Groups and window dragging only move things on a screen that is not drawn.
		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}

		public static void DragWindow(Rect position)
		{
		}

		public static void SetNextControlName(string name)
		{
			GUIRecorder.SetNextName(name);
		}

		/// <summary>
		/// Only the name is stored here, and nothing in this stub reads it; Unity moves keyboard
		/// focus to the control with that name.
		/// </summary>
		public static void FocusControl(string name)
		{
			focusedControl = name;
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			GUIRecorder.Add("label", text);
		}

		public static void Box(Rect position, string text)
		{
			GUIRecorder.Add("box", text);
		}

		public static bool Button(Rect position, string text)
		{
			return GUIRecorder.Button(text);
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			return GUIRecorder.Field(text, maxLength);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			GUIRecorder.Add("image", "(image)");
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			GUIRecorder.Add("image", "(image)");
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption("Width", width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption("ExpandWidth", expand ? 1f : 0f);
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void BeginArea(Rect screenRect, string text, GUIStyle style)
		{
			if (!string.IsNullOrEmpty(text))
			{
				GUIRecorder.Add("area", text);
			}
		}

		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }

		/// <summary>
		/// Returns the position it was given. Unity returns the position after the user scrolls.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("label", text);
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("label", text);
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("box", text);
		}

		public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("box", "(image)");
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUIRecorder.Button(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUIRecorder.Button(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUIRecorder.Toggle(value, text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUIRecorder.Field(text, -1);
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return GUIRecorder.Field(text, -1);
		}

		/// <summary>
		/// Records the value and returns it unchanged. Unity returns the value the user drags the
		/// slider to.
		/// </summary>
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("slider", value.ToString(CultureInfo.InvariantCulture));
			return value;
		}

		/// <summary>
		/// Runs the window function at once and returns the rect it was given. Unity returns the
		/// rect where the window ends up, which dragging or layout can change.
		/// </summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUIRecorder.Add("window", text);
			func(id);
			return screenRect;
		}
	}

	public class GUILayoutUtility
	{
		// No layout is computed, so a layout control has no area: nothing contains the mouse.
		public static Rect GetLastRect()
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;

		internal GUIStyleState Copy()
		{
			GUIStyleState s = new GUIStyleState();
			s.background = background;
			s.textColor = textColor;
			return s;
		}
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public Vector2 contentOffset;
		public int fontSize;
		public FontStyle fontStyle;
		public bool wordWrap;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public RectOffset margin = new RectOffset(0, 0, 0, 0);
		public RectOffset padding = new RectOffset(0, 0, 0, 0);

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			contentOffset = other.contentOffset;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			wordWrap = other.wordWrap;
			normal = other.normal.Copy();
			hover = other.hover.Copy();
			onHover = other.onHover.Copy();
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
		}

		public static implicit operator GUIStyle(string name)
		{
			return GUI.skin.GetStyle(name);
		}
	}

	public class GUISkin : Object
	{
		// Styles by name, as Unity finds them (case does not matter); the built-in ones included.
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(System.StringComparer.OrdinalIgnoreCase);

		public GUIStyle box { get { return GetStyle("box"); } }
		public GUIStyle button { get { return GetStyle("button"); } }
		public GUIStyle label { get { return GetStyle("label"); } }

		/// <summary>
		/// A name that is not found gives a new empty style, which is then kept under that name.
		/// Unity instead logs a warning and returns GUIStyle.none.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style;
			if (!styles.TryGetValue(styleName, out style))
			{
				style = new GUIStyle();
				styles[styleName] = style;
			}
			return style;
		}
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public sealed class Event
	{
		static Event currentEvent;
		static readonly Event repaint = new Event(EventType.Repaint, KeyCode.None);

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public bool control { get; set; }
		public Vector2 mousePosition { get; set; }

		public Event(EventType type, KeyCode key)
		{
			this.type = type;
			keyCode = key;
		}

		// Set by the engine while it delivers an event; a Repaint event when nothing was set.
		public static Event current
		{
			// When no event is being delivered, this stub hands out the shared Repaint event.
			// Unity gives null in that case.
			get { return currentEvent ?? repaint; }
			set { currentEvent = value; }
		}

		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}

		// "^c" is Ctrl+C; other modifier marks (# shift, & alt, % command) are skipped. The rest names a KeyCode.
		public static Event KeyboardEvent(string key)
		{
			Event e = new Event(EventType.KeyDown, KeyCode.None);
			int i = 0;
			while (i < key.Length && "^#&%".IndexOf(key[i]) >= 0)
			{
				if (key[i] == '^')
				{
					e.control = true;
				}
				i++;
			}
			string name = key.Substring(i);
			if (name.Length == 1 && char.IsDigit(name[0]))
			{
				name = "Alpha" + name;
			}
			KeyCode code;
			if (name.Length > 0 && char.IsLetter(name[0]) && System.Enum.TryParse<KeyCode>(name, true, out code))
			{
				e.keyCode = code;
			}
			return e;
		}

		public override bool Equals(object obj)
		{
			Event other = obj as Event;
			if (other == null || other.type != type || other.control != control)
			{
				return false;
			}
			return !isKey || other.keyCode == keyCode;
		}

		public override int GetHashCode()
		{
			return ((int)type * 397) ^ (isKey ? (int)keyCode : 0) ^ (control ? 1 << 20 : 0);
		}
	}

	public class TextEditor
	{
		static string clipboard = string.Empty;

		public GUIContent content = new GUIContent(string.Empty);
		int cursor;
		int select;

		public void SelectAll()
		{
			select = 0;
			cursor = Text().Length;
		}

		/// <summary>
		/// Copies into a clipboard kept inside this class, which Paste reads back. Unity's
		/// TextEditor uses the system clipboard.
		/// </summary>
		public void Copy()
		{
			int from = System.Math.Min(cursor, select), to = System.Math.Max(cursor, select);
			string text = Text();
			to = System.Math.Min(to, text.Length);
			if (from < to)
			{
				clipboard = text.Substring(from, to - from);
			}
		}

		public void Paste()
		{
			string text = Text();
			int from = System.Math.Min(System.Math.Min(cursor, select), text.Length);
			int to = System.Math.Min(System.Math.Max(cursor, select), text.Length);
			content.text = text.Substring(0, from) + clipboard + text.Substring(to);
			cursor = select = from + clipboard.Length;
		}

		string Text()
		{
			return content.text ?? string.Empty;
		}
	}
}
