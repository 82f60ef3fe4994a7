/*
 * Animates an indicator ring that grows from zero to twice its size while fading out. It repeats
 * every zoomInTime ticks, but only while its renderer is enabled.
 */
using UnityEngine;
public class IndicatorRingEffectManager : EffectManager {

    public IndicatorRingEffectManager() {
        
    } 
    
    // Use this for initialization
    void Start () {
        sprite = GetComponent<PackedSprite>();
		zoomInTime = 30;
		transform.localScale = new Vector3(0, 0, 1);
		targetScale = new Vector3(2,2,1);
	}

  
    public override void GameUpdate () {
        if(!transform.renderer.enabled) {
            return;
        }
		if(zoomInTime > 0 && sprite != null) {
			if(updateCount < zoomInTime) {
				// With zoomInTime 30, at tick 15 the scale is 0.5, which gives a size of 1 and an
				// alpha of 0.5.
				float scale = (float)updateCount / (float)zoomInTime;
				transform.localScale = new Vector3(scale * (targetScale.x), scale * (targetScale.y), 1);
				float alpha = (1.0f - scale);
				sprite.SetColor(new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha));
			}
			else if(updateCount == zoomInTime) {
				transform.localScale = targetScale;
				// The counter is zeroed and then incremented, so the next cycle starts at tick 1.
				updateCount = 0;
			}
		}
		updateCount++;
	}

    public override void Reset () {
        updateCount = 0;
    }

    public void Abort () {
        Finish();
    }
}
