/*
 * Pins a UI panel over a world in the galaxy view. Each LateUpdate projects the target world's
 * position plus offset through the game camera into viewport space. It turns child widgets on or
 * off when that point enters or leaves the screen, and while visible it places the panel at the
 * same spot through the UI camera. Start looks up the game camera using GalaxySpace.instance.
 */
using UnityEngine;
using System;

public class InfoPanelManager : MonoBehaviour {
	
	private WorldManager _targetWorld;
    public WorldManager targetWorld {
		get { return _targetWorld; }
		set {
			_targetWorld=value;
		}
	}
	
	[NonSerialized]
	public Vector3 offset=new Vector3(0,0,0);
	
    private Camera gameCam;
	
    private Camera uiCam;

    private bool mIsWindows;
    
    bool mVisible = true;
    
    
	void Awake()
	{
        mIsWindows = Application.platform == RuntimePlatform.WindowsPlayer ||
        	Application.platform == RuntimePlatform.WindowsWebPlayer ||
        	Application.platform == RuntimePlatform.WindowsEditor;
	}
    
    void Start()
    {
        gameCam = NGUITools.FindCameraForLayer(GalaxySpace.instance.gameObject.layer);
        uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
    }


	void LateUpdate ()
	{
        if (targetWorld==null) return;
		Vector3 pos = targetWorld.transform.position+offset;
        pos = gameCam.WorldToViewportPoint(pos);
		// The point counts as visible only if it is in front of the camera and strictly inside the
		// 0..1 viewport; widgets are toggled only when this changes.
		bool visible = gameObject.active && ((pos.z > 0f) && (pos.x > 0f && pos.x < 1f) && (pos.y > 0f && pos.y < 1f));
      
        if (mVisible != visible)
        {
            mVisible = visible;

            UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();

            foreach (UIWidget w in widgets)
            {
                w.enabled = mVisible;
            }
        }

        if (mVisible)
        {
			pos = uiCam.ViewportToWorldPoint(pos);
            pos.z = 1f;
            transform.position = pos;
			HalfPixelOffset();
        }
	}
    
    /// <summary>
    /// On Windows the position is snapped to whole screen pixels and then shifted by half a pixel.
    /// For example, (100.3,50.7) becomes (100,51) and then (99.5,51.5).
    /// </summary>
    void HalfPixelOffset()
    {
        if (mIsWindows)
        {
            Vector3 v = uiCam.WorldToScreenPoint(transform.position);
            v.x = Mathf.RoundToInt(v.x);
            v.y = Mathf.RoundToInt(v.y);

            v.x -= 0.5f;
            v.y += 0.5f;

            v = uiCam.ScreenToWorldPoint(v);

            transform.position = v;
        }
    }

}
