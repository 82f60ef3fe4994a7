/*
 * Pulses a sprite's colour between half and full brightness while enabled is set. Start picks a
 * random starting brightness, and each GameUpdate steps it by rate and reverses direction at
 * either bound.
 */
using UnityEngine;

public class BlinkingLightManager : MonoBehaviour
{
	public Color color = new Color(1f, 0f, 0f);
	public float rate = 0.03f;
	private float cm = 0.5f;
	
	private bool _enabled = false;
	
	public bool enabled
	{
		set
		{
			_enabled = value;
		}
		get
		{
			return _enabled;
		}
	}
	
	private PackedSprite sprite;
	
	void Awake()
	{
        sprite = GetComponent<PackedSprite>();
	}

	// Use this for initialization
	void Start ()
	{
		enabled = false;
		
		sprite.SetColor(GetModifiedColor(0.5f));
		// The starting brightness is random in [0.5, 1), so several lights do not pulse in step.
		cm = 0.5f + (float)GameSpace.instance.masterRandom.NextDouble()*0.5f;
	}
	
	public void GameUpdate()
	{
		if(enabled)
		{
			if(sprite != null)
			{
				cm += rate;
				// This bounces at the bounds. For example, cm 0.99 with rate 0.03 becomes 1.02, is
				// clamped to 1, and rate flips to -0.03.
				if(cm > 1)
				{
					cm = 1;
					rate = -rate;
				}
				else if (cm < .5f)
				{
					cm = .5f;
					rate = -rate;
				}
			
				sprite.SetColor(GetModifiedColor(cm));
			}
		}
	}
	
	private Color GetModifiedColor(float m)
	{
		// Alpha is left unchanged, so only the RGB channels are dimmed.
		return new Color(color.r * m, color.g * m, color.b * m, color.a);
	}
}
