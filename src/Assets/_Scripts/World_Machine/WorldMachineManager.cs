using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class WorldMachineManager : MonoBehaviour
{
	// Takes the settings of a world picked by its code (a row of DMDNameViewer's table); a code that holds no settings
	// leaves the machine's settings as they are.
	public void ApplySettngsCode(string code)
	{
		ProceduralMap.Settings settings = ProceduralMap.Settings.FromCode(code);
		if (settings == null)
		{
			return;
		}
		GameSettings.worldMachineSettings = settings.GetCode();
		GameSettings.Write();
	}
}
