/*
 * Drives one main-menu sprite. The locked flag shows or hides an optional "Lock" child. The
 * highlight flag fades the "Background" sprite's tint alpha toward 1 or 0 over 0.3 seconds. iTween
 * calls updateAlpha by name on every step of the fade, and that call goes through the alpha
 * setter, which applies a white tint with the new alpha.
 */
using UnityEngine;

public class MainMenuSpriteManager : MonoBehaviour
{
    private bool _locked = false;

    public bool locked
    {
        get
        {
            return _locked;
        }
        set
        {
            _locked = value;
            Transform ls = transform.Find("Lock");
            // The Lock child may be absent, and then only the flag changes.
            if (ls != null)
            {
                ls.gameObject.SetActiveRecursively(_locked);
            }
        }
    }

    private bool _highlight = false;

    public bool highlight
    {
        get
        {
            return _highlight;
        }
        set
        {
            // A tween starts only when the value actually changes, so setting the same value
            // repeatedly does not restart the fade.
            if (value != _highlight)
            {
                _highlight = value;
                if (_highlight)
                {
                    // The tween starts from the current alpha, so reversing the highlight mid-fade
                    // continues from the visible value.
                    iTween.ValueTo(gameObject, iTween.Hash("name", "alpha", "from", alpha, "to", 1, "time", 0.3f, "onupdate", "updateAlpha"));
                }
                else
                {
                    iTween.ValueTo(gameObject, iTween.Hash("name", "alpha", "from", alpha, "to", 0, "time", 0.3f, "onupdate", "updateAlpha"));
                }
            }
        }
    }

    private float _alpha = 0.0f;

    private float alpha
    {
        get
        {
            return _alpha;
        }
        set
        {
            _alpha = value;
            transform.Find("Background").GetComponent<PackedSprite>().SetColor(new Color(1.0f, 1.0f, 1.0f, _alpha));
        }
    }

    /// <summary>
    /// Named in the tween's "onupdate" parameter, so renaming it breaks the fade.
    /// </summary>
    void updateAlpha(float a)
    {
        alpha = a;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
