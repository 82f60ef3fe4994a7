/*
 * Fills two bars and four labels from a command node's resource statistics. The same widgets show
 * either the energy figures or, when the ac flag is set, the ac figures. Nothing is kept between
 * calls, so each Refresh rewrites every bar fill and label from the manager passed in.
 */
using UnityEngine;

public class CNBarManager : MonoBehaviour
{
	public UIFilledSprite storedBar;
	public UILabel storedLabel;

	public UIFilledSprite lossBar;
	public UILabel lossLabel;

	public UILabel productionLabel;
	public UILabel useLabel;
	
	public void Refresh(CommandNodeManager cnm, bool ac)
	{
		// The tiny offset keeps a maximum held as just under a whole number, such as 99.99999,
		// from truncating to 99 in the int cast.
		int max = (int)(cnm.energyManager.energyStashMax + 0.000001f);
		int stored = cnm.stats_energyTotalVal;
		float production = cnm.stats_energyProductionVal;
		float use = cnm.stats_energyUseVal;
		float diff = production - use;
		float bottleneck = cnm.stats_energyDeficit;

		int acMax = cnm.refineryManager.TANK_SIZE;
		int acStored = cnm.stats_acTotalVal;
		float acProduction = cnm.stats_acProductionVal;
		float acUse = cnm.stats_acUseVal;
		float acDiff = acProduction - acUse;
		float acBottleneck = cnm.stats_acDeficit;
		
		if(!ac)
		{
			// The stored bar shows when any stock is held with no deficit, or when more than one
			// unit is held whatever the deficit. So a stock of 1 with a deficit falls through to
			// the bottleneck branch.
			if( (stored > 0 && bottleneck == 0) || (stored > 1))
			{
				// in surplus
				lossBar.fillAmount = 0;
				storedBar.fillAmount = stored / (float)max;
				storedLabel.text = stored.ToString();
				lossLabel.text = "0";
			} 
			else if(bottleneck > 0)
			{
				// in bottleneck
				storedBar.fillAmount = 0;
				// The loss bar is full at a deficit of 20; for example, a deficit of 5 gives a
				// fill of 0.25, and deficits over 20 give a fill above 1.
				lossBar.fillAmount = (bottleneck)/20;
				lossLabel.text = bottleneck.ToString();
				storedLabel.text = "0";
			}
			else
			{
				// standing still
				lossBar.fillAmount = 0;
				storedBar.fillAmount = 0;		
				lossLabel.text = "0";
				storedLabel.text = "0";
			}
		
			// The small addition lifts a value held just under a rounding midpoint before F1
			// rounds it to one decimal.
			productionLabel.text = "+"+string.Format("{0:F1}", production + 0.000001f);
			useLabel.text = "-"+string.Format("{0:F1}", use + 0.000001f);
		}
		else
		{
			if( (acStored > 0 && acBottleneck == 0) || (acStored > 1))
			{
				// in surplus
				lossBar.fillAmount = 0;
				storedBar.fillAmount = acStored / (float)acMax;
				storedLabel.text = acStored.ToString();
				lossLabel.text = "0";
			} 
			else if(acBottleneck > 0)
			{
				// in bottleneck
				storedBar.fillAmount = 0;
				lossBar.fillAmount = (acBottleneck)/20;
				lossLabel.text = acBottleneck.ToString();
				storedLabel.text = "0";
			}
			else
			{
				// standing still
				lossBar.fillAmount = 0;
				storedBar.fillAmount = 0;		
				lossLabel.text = "0";
				storedLabel.text = "0";
			}
		
			productionLabel.text = "+"+string.Format("{0:F1}", acProduction + 0.000001f);
			useLabel.text = "-"+string.Format("{0:F1}", acUse + 0.000001f);
		}
	}
}
