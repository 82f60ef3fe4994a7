/*
 * Maps the terrain-mod menu sliders onto the brush size and brush height of the command center's
 * terraModCommandCenter.
 */
using UnityEngine;
using System;

public class TerraModMenuHandlers : MonoBehaviour
{
	public void OnPress(bool isDown)
	{
		if(isDown) 
		{
			if(UICamera.lastHit.transform.name == String.Empty)
			{}
		}
	}	
	public void OnBrushSizeSliderChange(float val)
	{
		int brushSize = 5;
		// Only 0 and values near 0.25, 0.5 and 0.75 give sizes 1 to 4; any other value, such as
		// 1.0 or 0.3, gives 5.
		if(val == 0.0f) brushSize = 1;
		else if(val > 0.24 && val < 0.26) brushSize = 2;
		else if(val > 0.49 && val < 0.51) brushSize = 3;
		else if(val > 0.74 && val < 0.76) brushSize = 4;
		GameSpace.instance.commandCenter.terraModCommandCenter.brushSize = brushSize;
	}
	
	public void OnTerrainHeightSliderChange(float val)
	{
		// Truncates toward zero: for slider values in 0..1, 0.5 gives 4 and 1.0 gives 9.
		int height = (int)(val * 9f);
		GameSpace.instance.commandCenter.terraModCommandCenter.brushTerrainHeight = height;
	}
}
