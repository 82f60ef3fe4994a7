using UnityEngine;

public class TextSnapManager : MonoBehaviour
{
	private Transform mTrans;
	private Camera mUICam;
	private Vector3 mPos;
	[System.NonSerialized]
	public Vector3 labelPos;

	private void OnDragFinished()
	{
		print("ONDRAGFINISHED");
	}

	private void Start()
	{
		print("START");
		mTrans = transform;
		// Camera that renders this object's layer, looked up once.
		mUICam = NGUITools.FindCameraForLayer( gameObject.layer );
	}

	private bool mVisible = true;

	private void LateUpdate()
	{
		HalfPixelOffset();
	}

	private bool mIsWindows;

	/// <summary>
	/// Windows only: computes the screen point rounded to a whole pixel and then shifted half a
	/// pixel, e.g. x 100.3 becomes 99.5.
	/// </summary>
	private void HalfPixelOffset(){
		if(mIsWindows){
			// Using world coords
			Vector3 v = UICamera.currentCamera.WorldToScreenPoint(transform.position);
			
			// Rounding the position works to reduce gaps in boarders. But the line is not as bright as we would want it to be.
			v.x = Mathf.RoundToInt( v.x );
			v.y = Mathf.RoundToInt( v.y );
			
			// Offset half a pixel.
			v.x -= 0.5f;
			v.y += 0.5f;
			
			v = UICamera.currentCamera.ScreenToWorldPoint( v );
		}
	}

	private void Awake () {
		print("AWAKE");

		// Set in Awake so the value is in place before the first LateUpdate reads it.
		mIsWindows =( Application.platform == RuntimePlatform.WindowsEditor || 
				      Application.platform == RuntimePlatform.WindowsPlayer ||
				      Application.platform == RuntimePlatform.WindowsWebPlayer);
	}
}
