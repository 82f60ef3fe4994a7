/*
 * Links the system clipboard to the static copyPasteInfo string through a TextEditor that is never
 * shown. Ctrl+C copies the string out; Ctrl+V pastes into it and, if the named input object
 * exists, copies the text into its UIInput.
 */
using UnityEngine;

public class CopyPasteHandler : MonoBehaviour
{
	TextEditor mTe = null;
	public static string copyPasteInfo=string.Empty;
	
	void Awake()
	{		
		mTe = new TextEditor();
	}
	
	void OnGUI()
	{
		//Get the current event
		Event e = Event.current;
		
		if (e.type == EventType.KeyDown && e.control)
		{
			if( e.keyCode  == KeyCode.C )
			{
                mTe.content = new GUIContent(copyPasteInfo);
                mTe.SelectAll();
                mTe.Copy();
            }

			if( e.keyCode == KeyCode.V )
			{
                // Clearing the text first means an empty clipboard leaves copyPasteInfo empty
                // instead of keeping stale text.
                mTe.content.text = string.Empty;
                mTe.Paste();
                copyPasteInfo = mTe.content.text;


                GameObject obj = UberFind.Find("UI Root (2D)", "CW3KeyInput");
                if (obj != null)
                {
                    obj.GetComponent<UIInput>().text = copyPasteInfo;
                }
			}
		}
	}
}
