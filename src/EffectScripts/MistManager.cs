using UnityEngine;

public class MistManager
{
	private const float DEFAULT_SPREAD = 6f;
	private const int DEFAULT_LIFE = 30;

	// spread: how far from the place (world units); life: steps until gone; minScale/maxScale: its size.
	public static void GetMist(float x, float y, float z, Color color, int spread = 0, int life = 0, float minScale = 0, float maxScale = 0)
	{
		float r = (spread > 0 ? spread : DEFAULT_SPREAD) * Random.value;
		float a = Random.value * Mathf.PI * 2f;
		float s = maxScale > 0f ? Random.Range(minScale, maxScale) : 0.5f;
		EffectManager e = EffectManager.GetEffect("Mist", new Vector3(x + Mathf.Cos(a) * r, y + Mathf.Sin(a) * r, z - 0.01f), new Vector3(s, s, 1f), 1f / (life > 0 ? life : DEFAULT_LIFE));
		if (e != null && e.sprite != null)
		{
			e.sprite.SetColor(color);
		}
	}
}
