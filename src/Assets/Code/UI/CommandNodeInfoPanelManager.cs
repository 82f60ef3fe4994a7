/*
 * Runs a panel that shows a command node's energy and ac totals, production and use as labels and
 * mini graphs, over backgrounds that can be highlighted. Awake finds every child widget by name,
 * so the hierarchy must contain all of them. Callers show or hide the panel with SetActive, set
 * the highlight flag with Highlight, and call Refresh repeatedly. Refresh applies a highlight
 * change at once, but redraws the figures only every 15th call or right after the panel is shown.
 */
using UnityEngine;

public class CommandNodeInfoPanelManager : MonoBehaviour
{
	Camera gameCam;
	Camera uiCam;
	
	bool mIsWindows;
	
	[System.NonSerialized]
	public CommandNodeManager commandNodeManager;
	
	UISprite energyBackground;
	UISprite acBackground;
	
	UILabel energyTotal;
	UILabel energyProduction;
	UILabel energyUse;
	
	MiniGraph energyTotalGraph;
	MiniGraph energyProductionGraph;
	MiniGraph energyUseGraph;
	
	UILabel acTotal;
	UILabel acProduction;
	UILabel acUse;
	
	MiniGraph acTotalGraph;
	MiniGraph acProductionGraph;
	MiniGraph acUseGraph;
	
	bool immediateRefresh = false;
	
	int updateCount = 0;
	
	/// <summary>
	/// Grey levels for the normal and highlighted backgrounds; the highlight is twice as bright.
	/// </summary>
	float bc = 0.15686275f;
	float hc = 0.3137255f;
	
	bool highlight = false;
	Color backgroundColor;
	Color highlightColor;
	
	/// <summary>
	/// Holds the colour currently applied, so Refresh writes background colours only when the
	/// highlight flag has changed.
	/// </summary>
	bool highlighted = false;
	
	void Awake ()
	{
		backgroundColor = new Color(bc,bc,bc);
		highlightColor = new Color(hc,hc,hc);
		mIsWindows = Application.platform == RuntimePlatform.WindowsEditor
				|| Application.platform == RuntimePlatform.WindowsPlayer
				|| Application.platform == RuntimePlatform.WindowsWebPlayer;
		
		energyBackground = transform.Find("EnergyBackground").GetComponent<UISprite>();
		acBackground = transform.Find("ACBackground").GetComponent<UISprite>();
		
		energyTotal = transform.Find("EnergyTotal").GetComponent<UILabel>();
		energyProduction = transform.Find("EnergyProduction").GetComponent<UILabel>();
		energyUse = transform.Find("EnergyUse").GetComponent<UILabel>();
		
		energyTotalGraph = transform.Find("EnergyTotalGraph").GetComponent<MiniGraph>();
		energyProductionGraph = transform.Find("EnergyProductionGraph").GetComponent<MiniGraph>();
		energyUseGraph = transform.Find("EnergyUseGraph").GetComponent<MiniGraph>();
		
		acTotal = transform.Find("ACTotal").GetComponent<UILabel>();
		acProduction = transform.Find("ACProduction").GetComponent<UILabel>();
		acUse = transform.Find("ACUse").GetComponent<UILabel>();
		
		acTotalGraph = transform.Find("ACTotalGraph").GetComponent<MiniGraph>();
		acProductionGraph = transform.Find("ACProductionGraph").GetComponent<MiniGraph>();
		acUseGraph = transform.Find("ACUseGraph").GetComponent<MiniGraph>();
		
		energyBackground.color = backgroundColor;
		acBackground.color = backgroundColor;
	}
	
	void Start ()
	{
		gameCam = NGUITools.FindCameraForLayer(GameSpace.instance.gameObject.layer);
		uiCam = NGUITools.FindCameraForLayer(this.gameObject.layer);
	}
	
	public void SetActive(bool active)
	{
		if(gameObject.active != active)
		{
			NGUITools.SetActive(gameObject, active);
			// Makes the next Refresh redraw even if the 15-call interval hasn't come round.
			// Without it, a newly shown panel could show stale figures for up to 14 calls.
			immediateRefresh = true;
		}
	}
	
	public void Highlight(bool val)
	{
		highlight = val;
	}
		
	public void Refresh(CommandNodeManager commandNodeManager)
	{
		// A hidden panel does no work and does not advance updateCount.
		if(!gameObject.active)
			return;
		
		if(highlight && !highlighted)
		{
			highlighted = true;
			energyBackground.color = highlightColor;
			acBackground.color = highlightColor;
		}
		else if(!highlight && highlighted)
		{
			highlighted = false;
			energyBackground.color = backgroundColor;
			acBackground.color = backgroundColor;
		}
		
		// Throttles the redraw: updateCount starts at 0, so calls 0, 15, 30 and so on update the
		// labels and graphs. The immediate flag is cleared even when the manager is null.
		if(updateCount%15 == 0 || immediateRefresh)
		{	
			immediateRefresh = false;
			// The parameter, not the field of the same name, supplies the data.
			if(commandNodeManager != null)
			{
				int energyTotalVal = commandNodeManager.stats_energyTotalVal;
				float energyProductionVal = commandNodeManager.stats_energyProductionVal;
				float energyUseVal = commandNodeManager.stats_energyUseVal;
				
				int acTotalVal = commandNodeManager.stats_acTotalVal;
				float acProductionVal = commandNodeManager.stats_acProductionVal;
				float acUseVal = commandNodeManager.stats_acUseVal;
								
				energyTotal.text = energyTotalVal.ToString();
				energyProduction.text = string.Format("{0:F1}",energyProductionVal);
				energyUse.text = string.Format("{0:F1}",energyUseVal);
				
				energyTotalGraph.SetData(commandNodeManager.miniGraph_energyTotalData);
				energyProductionGraph.SetData(commandNodeManager.miniGraph_energyProductionData);
				energyUseGraph.SetData(commandNodeManager.miniGraph_energyUseData);
				
				acTotal.text = acTotalVal.ToString();
				acProduction.text = string.Format("{0:F1}",acProductionVal);
				acUse.text = string.Format("{0:F1}",acUseVal);
				
				acTotalGraph.SetData(commandNodeManager.miniGraph_acTotalData);
				acProductionGraph.SetData(commandNodeManager.miniGraph_acProductionData);
				acUseGraph.SetData(commandNodeManager.miniGraph_acUseData);
			}
		}
		
		++updateCount;
	}
}
