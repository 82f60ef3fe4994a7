/*
 * On an NGUI tooltip request with show true, displays this object's text; show false does nothing
 * here.
 */
using UnityEngine;

public class TooltipHandler : MonoBehaviour
{
	public string text;
	
	void OnTooltip(bool show)
	{
		if(show) 
		{
			UITooltip.ShowText(text);
		}
	}
}
