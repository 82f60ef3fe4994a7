/*
 * Draws window-like GUILayout areas for immediate-mode OnGUI code: a styled area, an optional
 * centred title, then the caller's content function. The title style is built on first use and
 * cached in a static field shared by all three methods. The close-button variant also caches a
 * button style.
 */
using UnityEngine;

public class GUIUtils
{
	static GUIStyle windowTitleFont;
	static GUIStyle closeButtonStyle;
	
    public static void MyWindowWithClose(Rect rect, GUI.WindowFunction func, GUI.WindowFunction closedFunc, string title, GUIStyle style)
    {
		if(windowTitleFont == null)
		{	
			windowTitleFont = new GUIStyle();
			windowTitleFont.fontSize = 18;
			windowTitleFont.normal.textColor = Color.white;
			windowTitleFont.alignment = TextAnchor.MiddleCenter;
		}
		
		if(closeButtonStyle == null)
		{
			
			// GUI.skin can only be read inside OnGUI, so this style is built lazily here rather
			// than in a static initialiser.
			closeButtonStyle = new GUIStyle(GUI.skin.button);
			closeButtonStyle.padding = new RectOffset(0, 0, 0, 0);
			closeButtonStyle.margin = new RectOffset(0, 0, 0, 0);
			closeButtonStyle.fontStyle = FontStyle.Bold;
		}
		
        GUILayout.BeginArea(rect, string.Empty, style);
        
		if (title != null)
        {
            GUILayout.BeginHorizontal();
			// The title width leaves 30 units for the 20-wide close button and spacing.
			GUILayout.Label(title,windowTitleFont,GUILayout.Width(rect.width-30));
            GUI.contentColor = Color.red;

			if (GUILayout.Button("X",closeButtonStyle,GUILayout.Width(20)))
			{
                // The close callback runs during the same GUI pass as the click, and the content
                // function still runs afterwards; both callbacks receive 0 as their window id.
                closedFunc(0);
			}
            GUI.contentColor = Color.white;
            GUILayout.EndHorizontal();
        }
        
		func(0);
        GUILayout.EndArea();
    }
    
	public static void MyWindow(Rect rect, GUI.WindowFunction func, string title, GUIStyle style)
    {
		if(windowTitleFont == null)
		{	
			windowTitleFont = new GUIStyle();
			windowTitleFont.fontSize = 18;
			windowTitleFont.normal.textColor = Color.white;
			windowTitleFont.alignment = TextAnchor.MiddleCenter;
		}
		
        GUILayout.BeginArea(rect, string.Empty, style);
        
		if (title != null)
        {
			GUILayout.Label(title,windowTitleFont,GUILayout.Width(rect.width));
        }
        
		func(0);
        GUILayout.EndArea();
    }
	
	
	public static void MyWindowWithImage(Rect rect, GUI.WindowFunction func, string title, Texture image, GUIStyle style)
    {
		if(windowTitleFont == null)
		{	
			windowTitleFont = new GUIStyle();
			windowTitleFont.fontSize = 18;
			windowTitleFont.normal.textColor = Color.white;
			windowTitleFont.alignment = TextAnchor.MiddleCenter;
		}
        GUILayout.BeginArea(rect, string.Empty, style);
		
		// The image is stretched over the whole area before the title and content are drawn, so
		// they appear on top of it.
		GUI.DrawTexture(new Rect(0, 0, rect.width, rect.height), image, ScaleMode.StretchToFill);
		
        if (title != null)
        {
			GUILayout.Label(title,windowTitleFont,GUILayout.Width(rect.width));
        }
        
		func(0);
        GUILayout.EndArea();
    }
}
