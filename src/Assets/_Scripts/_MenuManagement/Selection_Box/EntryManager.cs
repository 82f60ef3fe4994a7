/*
 * Controls how a menu entry looks. locked shows or hides the "Lock" child object. alpha sets the
 * background sprite's transparency and tints the entry's own sprite with per-channel blend
 * factors.
 */
using UnityEngine;

public class EntryManager : MonoBehaviour
{
	private bool _locked;
    public float redDiff;
    public float greenDiff;
    public float blueDiff;

	public bool locked
	{
		set 
		{
			_locked=value;			
			NGUITools.SetActive(this.transform.Find("Lock").gameObject, _locked);
		}
		
		get 
		{
			return _locked;
		}
	}
	
	void Start()
	{
		PackedSprite ez = this.GetComponent<PackedSprite>();
	}
	
	float _alpha=0.0f;
    public float alphaDiff = 0.2f;
	float alpha
	{	
		get
		{
			return _alpha;
		}
		set
		{
			_alpha=value;
			this.transform.Find("Background").GetComponent<PackedSprite>().SetColor (new Color(1, 1, 1, _alpha));
			
            // Each channel is _alpha*diff + (1-diff), so alpha 0 gives 1-diff and alpha 1 gives 1.
            // With alphaDiff 0.2 and _alpha 0 the result is 0.8, and a diff of 0 keeps that
            // channel at 1.
            float alpha = (_alpha * alphaDiff) + (1.0f - alphaDiff);
            float red = (_alpha * redDiff) + (1.0f - redDiff);
            float green = (_alpha * greenDiff) + (1.0f - greenDiff);
            float blue = (_alpha * blueDiff) + (1.0f - blueDiff);

            this.GetComponent<PackedSprite>().SetColor(new Color(red,green,blue,alpha));
		}
	}
	
	/// <summary>
	/// Assigns through the property so that both sprites are recoloured.
	/// </summary>
	void updateAlpha(float a)
	{
		alpha=a;
	}
	
	void OnMouseEnter()
	{
	}
	
	void OnMouseExit()
	{
	}
}
