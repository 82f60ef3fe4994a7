/*
 * Holds display labels for game statistics next to the Stats enum whose values index them, and
 * creates a "GameStats" element in an XML tree. Labels and enum members line up one to one, 62 of
 * each, numbered 0 to 61.
 */
using System;
using System.Xml;
using UnityEngine;

public class GameStats
{			
	/// <summary>
	/// The label at index i belongs to the Stats value i, so a new stat must go into this array and
	/// into the enum at the same position.
	/// </summary>
	public string[] statNames = {"Missions Won",
"Highest Mission Score", 
"Lowest Mission Score",
"Lowest Mission Time",
"Highest Mission Time",
"Total Score",
"Total Time",
"Build Packets",
"Ammo Packets",
"Ore Packets",
"AC Packets",
"Totem Packets",
"Aether Packets",
"Peak Energy Production",
"Aether Spent",
"Pulse Cannon Shots",
"Mortars",
"Strafer Shots",
"Bombs",
"Sprayer Blobs",
"Sniper Shots",
"Thor Shots",
"Thor Super Shots",
"Orbital Freeze Fired",
"Orbital Mass Fired",
"Orbital Convert Fired",
"Collectors Built",
"Relays Built",
"Reactors Built",
"Shields Built",
"OreMines Built",
"Siphons Built",
"Terps Built",
"Guppys Built",
"Pulse Cannons Built",
"Mortars Built",
"Strafers Built",
"Bombers Built",
"Nullifiers Built",
"Sprayers Built",
"Beams Built",
"Snipers Built",
"Forges Built",
"Berthas Built",
"Thors Built",
"Command Nodes Built",
"Orbital Freeze Collected",
"Orbital Mass Collected",
"Orbital Convert Collected",
"Message Artifacts Collected",
"Shield Keys Collected",
"Tech Artifacts Collected",
"Creeper Destroyed",
"Digitalis Destroyed",
"Runners Destroyed",
"Spores Destroyed",
"Inhibitors Destroyed",
"Emitters Destroyed",
"Spore Towers Destroyed",
"Runner Nests Destroyed",
"Air Exclusion Towers Destroyed",
"CRPL Towers Destroyed"};
	
	/// <summary>
	/// The values are explicit so that an int cast indexes statNames; for example, (int)Stats.Bombs
	/// is 18, which gives "Bombs".
	/// </summary>
	public enum Stats
	{
		MissionsWon=0,
		HighestMissionScore=1, 
		LowestMissionScore=2,
		LowestMissionTime=3,
		HighestMissionTime=4,
		TotalScore=5,
		TotalTime=6,
		BuildPackets=7,
		AmmoPackets=8,
		OrePackets=9,
		ACPackets=10,
		TotemPackets=11,
		AetherPackets=12,
		PeakEnergyProduction=13,
		AetherSpent=14,
		PulseCannonShots=15,
		Mortars=16,
		StraferShots=17,
		Bombs=18,
		SprayerBlobs=19,
		SniperShots=20,
		ThorShots=21,
		ThorSuperShots=22,
		OrbitalFreezeFired=23,
		OrbitalMassFired=24,
		OrbitalConvertFired=25,
		CollectorsBuilt=26,
		RelaysBuilt=27,
		ReactorsBuilt=28,
		ShieldsBuilt=29,
		OreMinesBuilt=30,
		SiphonsBuilt=31,
		TerpsBuilt=32,
		GuppysBuilt=33,
		PulseCannonsBuilt=34,
		MortarsBuilt=35,
		StrafersBuilt=36,
		BombersBuilt=37,
		NullifiersBuilt=38,
		SprayersBuilt=39,
		BeamsBuilt=40,
		SnipersBuilt=41,
		ForgesBuilt=42,
		BerthasBuilt=43,
		ThorsBuilt=44,
		CommandNodesBuilt=45,
		OrbitalFreezeCollected=46,
		OrbitalMassCollected=47,
		OrbitalConvertCollected=48,
		MessageArtifactsCollected=49,
		ShieldKeysCollected=50,
		TechArtifactsCollected=51,
		CreeperDestroyed=52,
		DigitalisDestroyed=53,
		RunnersDestroyed=54,
		SporesDestroyed=55,
		InhibitorsDestroyed=56,
		EmittersDestroyed=57,
		SporeTowersDestroyed=58,
		RunnerNestsDestroyed=59,
		AirExclusionTowersDestroyed=60,
		CRPLTowersDestroyed=61
	}
	
	public XmlElement GetXMLRoot( XmlNode doc )
	{
		// Returns the element that XMLHelper.WriteNode produces under the given node with the name
		// "GameStats".
		return XMLHelper.WriteNode(doc, "GameStats");		
	}

    /// <summary>
    /// Returns that element so the caller can attach it or add to it.
    /// </summary>
    public XmlNode WriteXML(XmlNode doc)
    {
        XmlElement gamestatsNode = GetXMLRoot(doc);        

        return gamestatsNode;
    }
    
    public void ReadXML(XmlNode node)
    {                
    }		

	public override string ToString() 
	{
		return "GameStats[]";
	}
}
