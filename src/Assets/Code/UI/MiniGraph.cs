/*
 * Scales the y of each child bar to its value divided by the largest value, so 2, 4, -1 give 0.5,
 * 1, 0; extra bars or values are left alone.
 */
using UnityEngine;

public class MiniGraph : MonoBehaviour
{
	private float[] heights = new float[0];

	public void SetData(float[] data)
	{
		float max = 0f;
		foreach (float v in data)
		{
			max = Mathf.Max(max, v);
		}
		heights = new float[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			heights[i] = max > 0f ? Mathf.Max(0f, data[i]) / max : 0f;
		}
		for (int i = 0; i < transform.childCount && i < heights.Length; i++)
		{
			Transform bar = transform.GetChild(i);
			bar.localScale = new Vector3(bar.localScale.x, heights[i], bar.localScale.z);
		}
	}
}
