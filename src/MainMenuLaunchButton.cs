/*
 * Shows one mission button's lock state and result: each property setter pushes its value straight
 * into the NGUI button, the lock image, the score label or the background colour.
 */
using UnityEngine;

public class MainMenuLaunchButton : MonoBehaviour {
	private bool _enabled = true;
	/// <summary>
	/// Hides the inherited Behaviour.enabled, so assigning it here changes only the button and lock
	/// image, not whether Unity runs the component.
	/// </summary>
	public bool enabled {
		get {
			return _enabled;
		}
		set {
			_enabled = value;
			
			// Set the button's enabled flag
			GetComponent<UIButton>().isEnabled = _enabled;
			
			// Enable/disable the lock image
			transform.FindChild("LockImage").gameObject.SetActive(!_enabled);
		}
	}
	
	private string _score = null;
	public string score {
		get {
			return _score;
		}
		set {
			_score = value;
			
			transform.FindChild("ScoreLabel").GetComponent<UILabel>().text = (_score == null) ? string.Empty : _score;
			transform.FindChild("Background").GetComponent<UISprite>().color = (_score == null) ? Color.red : Color.green;
		}
	}
}
