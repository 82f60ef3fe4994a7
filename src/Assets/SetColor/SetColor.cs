using UnityEngine;

public class SetColor : MonoBehaviour
{
	public Color color;
	/// <summary>
	/// A negative delay pauses this script until something sets it to zero or more.
	/// </summary>
	public int fadeDelay = -1;
	public float fadeInRate = 0.06f;
	public float fadeRate = 0.03f;
	public bool destroyWhenFaded = true;

	private int updateCount = 0;
	private int startUC = 0;
	private Material material;
	private float alpha;

	private void Awake () {
		material = transform.GetComponent<MeshRenderer>().material;
		material.SetColor("_Color", color);
		alpha = color.a;
	}

	private void Start () {

	}

	private void FixedUpdate () {
		// if there is no delay assigned, it waits for SetColors.LateUpdate to enable it. This way, the life of the node will directly correspond with the beam.
		if(fadeDelay < 0)
			return;
		
		// Fades in until alpha reaches 1 (17 steps from 0 at 0.06), then startUC marks the start
		// of the hold.
		if(alpha < 1 && startUC == 0)
		{
			alpha += fadeInRate;
			material.SetColor("_Color", new Color(color.r,color.g,color.b,alpha));
			if(alpha >= 1)
			{
				startUC = updateCount;
			}
		}

		// Fade-out starts fadeDelay fixed steps after the hold begins; once alpha drops below
		// zero, the delay goes back to -1 so the script stops.
		if(updateCount - startUC >= fadeDelay)
		{
			alpha -= fadeRate;
			if(alpha < 0)
			{
				fadeDelay = -1;
				if(destroyWhenFaded)
					Destroy(gameObject);
				return;
			}
			else
			{
				material.SetColor("_Color", new Color(color.r,color.g,color.b,alpha));
			}
		}

		updateCount = updateCount + 1;
	}
}
