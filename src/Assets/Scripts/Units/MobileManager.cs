/*
 * Places a unit's sprite from game coordinates, where a negative coordZ is height above ground.
 * The sprite is raised on screen by that height and enlarged. An optional child named "UnitShadow"
 * is offset, shrunk and faded in proportion to height divided by MAX_ALTITUDE. Setting any
 * coordinate moves the sprite at once, but scale and shadow are recomputed only when Z changes.
 * GameUpdate keeps the shadow following the unit using the offsets cached at that time.
 */
using UnityEngine;

public class MobileManager : MonoBehaviour {
	protected Transform shadowTransform;
	protected float xAlt=0;
	protected float yAlt=0;
	protected float zAlt=0;
	private float _coordX=0;
	private float _coordY=0;
	private float _coordZ=0;

	[System.NonSerialized]
	public float MAX_ALTITUDE=20f;
	[System.NonSerialized]
	public float SHADOW_DIST=20f;
	[System.NonSerialized]
	public float SHADOW_SCALE=0.6f;
	[System.NonSerialized]
	public float SHADOW_ALPHA=0.4f;

	public float coordX {
		get { return _coordX; }
		set { 
			_coordX=value;
			updateTransform(false);
		}
	}

	public float coordY {
		get { return _coordY; }
		set { 
			_coordY=value;
			updateTransform(false);
		}
	}

	public float coordZ {
		get { return _coordZ; }
		set {
			_coordZ=value; 
			updateTransform(true);
		}
	}

	/// <summary>
	/// Tracks whether Z differs, so that a pure X/Y move skips the scale and shadow recomputation.
	/// </summary>
	public Vector3 coords {
		get { return new Vector3(_coordX,_coordY,_coordZ); }
		set {
			bool zChanged=false;
			_coordX=value.x;
			_coordY=value.y;
			if(value.z!=_coordZ) {
				zChanged=true;
			}
			_coordZ=value.z; 
			updateTransform(zChanged);
		}
	}

	private void updateTransform(bool zChanged) {
		transform.localPosition=new Vector3(_coordX,_coordY-_coordZ,_coordZ);
		if(zChanged) {
			// Example with MAX_ALTITUDE 20: coordZ -20 gives scale 1.3, and coordZ 0 gives 1.0.
			float scale=1.0f+(-0.30f*_coordZ/MAX_ALTITUDE);
			transform.localScale=new Vector3(scale,scale,1.0f);
			zAlt=_coordZ;
			if(shadowTransform!=null) { 
				if(_coordZ==0.0f && shadowTransform.gameObject.active) {
					shadowTransform.gameObject.active=false;
				}
				else if((-_coordZ)>0.0f && !shadowTransform.gameObject.active) {
					shadowTransform.gameObject.active=true;
				}
				// At coordZ -20 the shadow sits 20 right and 24 down, at scale 0.6 and alpha 0.4;
				// at ground level it sits under the unit at full size and opacity.
				xAlt=SHADOW_DIST*(-_coordZ)/MAX_ALTITUDE;
				yAlt=-xAlt*1.2f;
				shadowTransform.position=transform.position+new Vector3(xAlt,yAlt,-zAlt-0.01f);
				scale=SHADOW_SCALE+(1.0f-(-_coordZ)/MAX_ALTITUDE)*(1.0f-SHADOW_SCALE);
				shadowTransform.localScale=new Vector3(scale,scale,1.0f);
				float alpha=SHADOW_ALPHA+(1.0f-(-_coordZ)/MAX_ALTITUDE)*(1.0f-SHADOW_ALPHA);
				SpriteRoot sprite=(SpriteRoot)shadowTransform.GetComponent(typeof(SpriteRoot));
				sprite.SetColor(new Color(1.0f,1.0f,1.0f,alpha));
			}
		}
	}

	public virtual void Reset() {
		if(shadowTransform!=null && shadowTransform.gameObject!=null) {
			shadowTransform.gameObject.active=false;
		}
	}
	
	public virtual void Start () {
		shadowTransform=transform.Find("UnitShadow");
		Reset();
	}

	/// <summary>
	/// Reapplies the cached shadow offset, because the unit's transform can move after Z last
	/// changed.
	/// </summary>
	public virtual void GameUpdate () {
		if(shadowTransform!=null) { 
			shadowTransform.position=transform.position+new Vector3(xAlt,yAlt,-zAlt);
		}
	}
}
