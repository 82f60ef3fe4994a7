using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GameSpace : MonoBehaviour
{
	public void AddArtifactToApplyOnVictory(ArtifactStats.ArtifactData a0)
	{
		throw new System.NotImplementedException();
	}

	public bool BoxesOverlap(int a0, int a1, int a2, int a3, int a4, int a5, int a6, int a7)
	{
		throw new System.NotImplementedException();
	}

	public void DeployCommandNode(int a0, float a1, float a2)
	{
		throw new System.NotImplementedException();
	}

	public void FailMission()
	{
		throw new System.NotImplementedException();
	}

	public void FireOrbitalWeapon(int a0, int a1, int a2, bool a3)
	{
		throw new System.NotImplementedException();
	}

	public CommandNodeManager GetCommandNode(int a0)
	{
		throw new System.NotImplementedException();
	}

	public string GetCurrentGameTimeString()
	{
		throw new System.NotImplementedException();
	}

	public static bool GetEditMode()
	{
		throw new System.NotImplementedException();
	}

	public int GetGameSpaceX(float a0)
	{
		throw new System.NotImplementedException();
	}

	public int GetGameSpaceY(float a0)
	{
		throw new System.NotImplementedException();
	}

	public static string GetTimeString(float a0, bool a1)
	{
		throw new System.NotImplementedException();
	}

	public static string GetWorldEditorDir()
	{
		throw new System.NotImplementedException();
	}

	public float GetWorldX(int a0)
	{
		throw new System.NotImplementedException();
	}

	public float GetWorldY(int a0)
	{
		throw new System.NotImplementedException();
	}

	public float GetZoomNotch()
	{
		throw new System.NotImplementedException();
	}

	public bool IsLegalPosition(UnitManager a0, int a1, int a2, int a3 = 0, int a4 = 0)
	{
		throw new System.NotImplementedException();
	}

	public bool IsPlayerUnit(UnitManager a0)
	{
		throw new System.NotImplementedException();
	}

	public bool IsSpaceInAE(int a0, int a1, int a2, int a3)
	{
		throw new System.NotImplementedException();
	}

	public bool IsTerrainFlat(int a0, int a1, int a2, int a3)
	{
		throw new System.NotImplementedException();
	}

	public void Launch()
	{
		throw new System.NotImplementedException();
	}

	public void LeaveWorld(bool a0)
	{
		throw new System.NotImplementedException();
	}

	public void MessageDialogClosed()
	{
		throw new System.NotImplementedException();
	}

	public void MoveMap(Vector3 a0)
	{
		throw new System.NotImplementedException();
	}

	public static void Prep(GameSpace.LOAD_TYPE a0, string a1, string a2, string a3, string a4, string a5)
	{
		throw new System.NotImplementedException();
	}

	public static void ProceduralPrep(GameSpace.LOAD_TYPE a0, string a1, string a2, string a3, object a4, string a5, string a6)
	{
		throw new System.NotImplementedException();
	}

	public int Rand()
	{
		throw new System.NotImplementedException();
	}

	public double RandDouble()
	{
		throw new System.NotImplementedException();
	}

	public void RecallSelectedCommandNodes()
	{
		throw new System.NotImplementedException();
	}

	public static void ReprepLoadSlot(string a0)
	{
		throw new System.NotImplementedException();
	}

	public void SaveMission(string a0)
	{
		throw new System.NotImplementedException();
	}

	public void SetZoom(float a0)
	{
		throw new System.NotImplementedException();
	}

	public void SetZoomSliderBasedOnNotch()
	{
		throw new System.NotImplementedException();
	}

	public void ShowMenu(bool a0)
	{
		throw new System.NotImplementedException();
	}

	public string SlotWriteTime(string a0)
	{
		throw new System.NotImplementedException();
	}

	public void UpdateUnitPanel()
	{
		throw new System.NotImplementedException();
	}

	public void WinMission()
	{
		throw new System.NotImplementedException();
	}

	public List<ACMakerManager> acmakers;

	public int additionalScore;

	public int[] aeMap;

	public List<AETowerManager> aeTowers;

	public bool alternateControlMode;

	public AmmoPool ammoPool;

	public List<EmitterManager> antiEmitters;

	public static long appStartTime;

	public List<ArtifactStats.ArtifactData> artifactsToApplyOnVictory;

	public List<UnitManager> beamTargets;

	public bool borderVisible;

	public static float BOTTOM_MENU_HEIGHT;

	public List<CarryAllManager> carryAlls;

	public int cnTimer0;

	public int cnTimer1;

	public int cnTimer2;

	public List<CollectorManager> collectors;

	public CommandCenter commandCenter;

	public List<CommandNodeManager> commandNodes;

	public bool completed;

	public Stack<CrplCore> corePool;

	public bool coverPanelVisible;

	public double creeperCoverage;

	public List<CreeperShrapnelManager> creeperShrapnel;

	public CreeperSimulation creeperSimulation;

	public MessageDialogManager crplMdm;

	public int crplTowerCountsForVictoryCount;

	public HashSet<UnitManager>[] crplTowerMap;

	public List<CRPLTowerManager> crplTowers;

	public CustomCharacters customCharacters;

	public Texture2D customImageAtlas;

	public Texture2D customImagePPAtlas;

	public CustomImages customImages;

	public int DEBUGCOUNT;

	public Digitalis digitalis;

	public bool dirtySoylent;

	public GameSpace.DISPLAY_MODE displayMode;

	public static string dmdCode;

	public EditingOverlay editingOverlay;

	public List<EmitterManager> emitters;

	public int[] energyGrid;

	public List<EnergyManager> energyManagers;

	public float energyProduction;

	public bool failed;

	public bool firstUpdate;

	public int[] freezeMap;

	public UnitMap friendlyUnitMap;

	public static int GAMESPACE_HEIGHT;

	public static int GAMESPACE_WIDTH;

	public string GUID;

	public UnityEngine.Object indicatorArrow;

	public Dictionary<string, GameObject> indicatorArrows;

	public GameObject infoPanel;

	public GameObject infrastructureTab;

	public List<InhibitorManager> inhibitors;

	public static GameSpace instance;

	public bool keyboardInput;

	public Vector3 lastMousePosition;

	public bool launched;

	public string loadedGameVersion;

	public Camera mainCamera;

	public static string mapTitleToApply;

	public System.Random masterRandom;

	public GameObject menuPanel;

	public string message;

	public bool messageDismissed;

	public bool messageDismissible;

	public float messageX;

	public float messageY;

	public static int missionMode;

	public NumenManager numen;

	public int[] occupiedMap;

	public bool opaqueAirUnits;

	public GameObject orbitalTab;

	public List<OreDepositManager> oreDeposits;

	public List<OreMineManager> oreMines;

	public PacketPool packetACPool;

	public PacketPool packetOrePool;

	public PacketPool packetPool;

	public int pauseCount;

	public bool paused;

	public List<PowerZoneManager> powerZones;

	public int prospectorArtifactType0Count;

	public int prospectorArtifactType1Count;

	public int prospectorArtifactType2Count;

	public double randSeed;

	public Material rangeIndicatorMaterial;

	public List<ACRefineryManager> refineries;

	public bool resizingMap;

	public List<ResourcePackManager> resourcePacks;

	public HashSet<UnitManager>[] runnerMap;

	public List<RunnerNestManager> runnerNests;

	public List<RunnerManager> runners;

	public int score;

	public ScriptManager scriptManager;

	public int securedScore;

	public int securedUpdateCount;

	public UnityEngine.Object selectionIndicator;

	public List<ShieldGeneratorManager> shieldGenerators;

	public List<ShieldKeyManager> shieldKeys;

	public bool showCommandNodeInfoPanels;

	public bool showDroneTrails;

	public bool showExplosions;

	public bool singleStep;

	public List<SiphonManager> siphons;

	public bool speedFrame;

	public int speedMultiplier;

	public List<SporeManager> spores;

	public List<SporeTowerManager> sporeTowers;

	public List<SprayerManager> sprayers;

	public List<SupplyDroneLandingPadManager> supplyDroneLandingPads;

	public List<SupplyDroneManager> supplyDrones;

	public int SURVIVAL_SPAWN_TIME;

	public static string systemGUIDToUninhibit;

	public List<TechArtifactManager> techArtifacts;

	public List<TerraPodManager> terps;

	public Terrain terrain;

	public List<int> terraModFireTargets;

	public GameObject texturePickerPanel;

	public List<UnitManager> thorTargets;

	public GameObject titansTab;

	public int totemEnergy;

	public List<TotemManager> totems;

	public UnitToBuildManager unitToBuildManager;

	public Dictionary<int, UnitManager> unitUIDTable;

	public int updateCount;

	public bool userCancelAction;

	public GameObject weaponsTab;

	public bool zoomControl;

	public float zoomLevel;

	public enum DISPLAY_MODE
	{
		BUILD,
		EDITMAP,
		NONE,
		TERRAMOD,
		UNIT
	}

	public enum LOAD_TYPE
	{
		LOADFILEGAME,
		LOADSLOT
	}
}
