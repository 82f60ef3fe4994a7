/*
 * Keeps a registry of named indicator arrows in the shared GameSpace.instance.indicatorArrows
 * dictionary. Create instantiates the arrow prefab under the UI camera, and Destroy removes an
 * arrow from the dictionary and destroys it. Each arrow bobs its child transform sideways once per
 * frame. It then snaps its own position to whole screen pixels in LateUpdate.
 */
using UnityEngine;

public class IndicatorArrowManager : MonoBehaviour {
	public float		AMPLITUDE = 5;
	public float		SPEED = 0.15f;
	public Transform	arrrow;

	public float		OFFSET = 0;
	
	private int			updateCount;
	private bool		mIsWindows;
		
	public static GameObject Create(string name) {
		if (!GameSpace.instance.indicatorArrows.ContainsKey(name)) {
			GameObject arrow = (GameObject)Instantiate (GameSpace.instance.indicatorArrow) ;
			arrow.transform.parent = UberFind.Find ("UI Root (2D)", "Camera").transform ;
			arrow.transform.localScale = new Vector3 (1,1,1) ;
			arrow.name = name;
			GameSpace.instance.indicatorArrows[name] = arrow;

			return arrow;
		}
		
		// A name already in the registry gives null, not the existing arrow, so callers must check
		// the result.
		return null;
	}
	
	public static void Destroy(string name) {
		GameObject arrow = null;
		
		if (GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow)) {

			GameSpace.instance.indicatorArrows.Remove(name);
			Destroy (arrow);
		}
	}
	
	void Awake () {
		mIsWindows = (
			Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.WindowsWebPlayer);
	}
	
		
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 pos = arrrow.transform.localPosition;
		// (Sin+1)/2 runs from 0 to 1, so with the defaults x swings between OFFSET and OFFSET+5.
		// At SPEED 0.15 one cycle takes about 42 frames, which ties the speed to the frame rate.
		pos.x = OFFSET + (Mathf.Sin (updateCount * SPEED) + 1)/2 * AMPLITUDE;
		arrrow.transform.localPosition = pos;
		updateCount++ ;
	}
	
	void LateUpdate () { HalfPixelOffset(); }
	
	void HalfPixelOffset ()
	{
		// On Windows the rounded pixel position also moves half a pixel left and up; elsewhere it
		// is only rounded.
		if (mIsWindows)
		{
			Vector3 screenPos = UICamera.currentCamera.WorldToScreenPoint(transform.position);
			screenPos.x = Mathf.RoundToInt(screenPos.x);
			screenPos.y = Mathf.RoundToInt(screenPos.y);
			screenPos.x -= 0.5f;
			screenPos.y += 0.5f;
			screenPos = UICamera.currentCamera.ScreenToWorldPoint(screenPos);
			transform.position = screenPos;
		}
		else
		{
			
			Vector3 screenPos = UICamera.currentCamera.WorldToScreenPoint(transform.position);
			screenPos.x = Mathf.RoundToInt(screenPos.x);
			screenPos.y = Mathf.RoundToInt(screenPos.y);
			screenPos = UICamera.currentCamera.ScreenToWorldPoint(screenPos);
			transform.position = screenPos;
		}
	}
}
