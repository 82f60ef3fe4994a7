/*
 * Shows one message line at full opacity, then after 3 seconds fades its alpha to zero over 3
 * seconds with a TweenColor and deactivates the object when the tween finishes.
 */
using UnityEngine;

public class SystemMessageLine : MonoBehaviour
{
    public UILabel  label;
    private TweenColor tc;
	// Use this for initialization
	void Awake()
    {
	
	}

	public void ShowMessageLine( string message ) {
        // Stops a fade that is still running, so the new message starts fully opaque.
        if( tc != null ) {
            tc.Reset();
            tc.enabled = false;
            tc = null;
        }
        NGUITools.SetActive( this.gameObject, true );
        label.color = new Color( label.color.r, label.color.g, label.color.b, 1 );
        label.text = message;

        // Fade keeps the label's current RGB and tweens only the alpha to 0.
        Invoke("Fade", 3);
	}

    public void Fade() {
        tc = TweenColor.Begin( this.gameObject, 3, new Color( label.color.r, label.color.g, label.color.b, 0 ) );
        // TweenColor calls this method by name when the tween ends, which hides the line.
        tc.callWhenFinished = "SetInactive";
    }

    private void SetInactive() {
        NGUITools.SetActive( this.gameObject, false );
    }
    
}
