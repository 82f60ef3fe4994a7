/*
 * Shows a single system message: Awake caches the child objects named "Label", "Background" and
 * "Background2", ShowMessage activates the object and sets the label text, and SetInactive hides
 * it again.
 */
using UnityEngine;

public class SystemMessage : MonoBehaviour
{
    UILabel messageSprite;
    UISlicedSprite backgroundSprite;
    UISlicedSprite background2Sprite;
	// Use this for initialization
	void Awake()
    {
        messageSprite = transform.Find("Label").GetComponent<UILabel>();
        backgroundSprite = transform.Find("Background").GetComponent<UISlicedSprite>();
        background2Sprite = transform.Find("Background2").GetComponent<UISlicedSprite>();
	}

	public void ShowMessage( string message ) {
        NGUITools.SetActive( this.gameObject, true );
        messageSprite.text = message;
	}

    public void SetInactive() {
        NGUITools.SetActive( this.gameObject, false );
    }
		
}
