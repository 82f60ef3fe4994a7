/*
 * Holds the running mission and its map. A static Prep call records what to load before the "Game"
 * level starts. Awake then makes the empty unit lists and pools, and Start loads the map, sizes
 * every per-cell array to it and reads or builds its units. Each frame, Update handles keys and
 * runs as many fixed steps as pause, launch and speed allow. Each step advances creeper,
 * digitalis, networks, units, ammo, packets and effects, then checks for a win or loss. The static
 * instance gives other code the terrain, per-cell maps and unit lists, along with cell/world
 * conversions, placement checks, seeded random numbers and saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameSpace : MonoBehaviour
{
	public enum DISPLAY_MODE
	{
		NONE,
		BUILD,
		UNIT,
		TERRAMOD,
		EDITMAP
	}

	public enum LOAD_TYPE
	{
		LOADFILEGAME,
		LOADSLOT
	}

	public static GameSpace instance;

	/// <summary>
	/// Static, so a load overwrites it with the map's width, and the next mission keeps it until
	/// its own load. Per-cell arrays are indexed x + y * GAMESPACE_WIDTH.
	/// </summary>
	public static int GAMESPACE_WIDTH = 128;

	public static int GAMESPACE_HEIGHT = 128;

	public static float BOTTOM_MENU_HEIGHT = 100f;

	/// <summary>
	/// Compared with MainMenu.MissionMode values: survival skips CheckMissionEnd, and double-down
	/// and survival add a suffix to the stats GUID.
	/// </summary>
	public static int missionMode;

	/// <summary>
	/// Cleared at every load and handed to ResultsManager on a win.
	/// </summary>
	public static string dmdCode;

	/// <summary>
	/// Static, so it is set only the first time a GameSpace wakes in the process, not on each
	/// reload of the level.
	/// </summary>
	public static long appStartTime;

	/// <summary>
	/// Becomes missionTitle, which the MapInfo key and the results screen show.
	/// </summary>
	public static string mapTitleToApply;

	/// <summary>
	/// Non-null means winning uninhibits that GUID. Its presence is also passed as a flag to
	/// ProceduralMap's settings.
	/// </summary>
	public static string systemGUIDToUninhibit;

	// The load request, kept across LoadLevel("Game").
	private static LOAD_TYPE prepType;

	private static string prepFile;

	private static string prepSlot;

	private static string prepWorldEditorDir;

	private static string prepGUID;

	/// <summary>
	/// The level that was loaded when Prep was called; LeaveWorld returns there unless it was empty
	/// or "Game" itself.
	/// </summary>
	private static string prepReturnLevel;

	/// <summary>
	/// World units the camera pans per frame at zoom level 1, scaled by zoomLevel: at notch 16
	/// (level 2) it moves 24 a frame.
	/// </summary>
	private const float MOVE_MAP_AMOUNT = 12f;

	// Inspector
	public Camera mainCamera;

	public CommandCenter commandCenter;

	public UnitToBuildManager unitToBuildManager;

	public GameObject menuPanel;

	public GameObject infoPanel;

	public GameObject texturePickerPanel;

	public GameObject infrastructureTab;

	public GameObject weaponsTab;

	public GameObject titansTab;

	public GameObject orbitalTab;

	public UnityEngine.Object selectionIndicator;

	public UnityEngine.Object indicatorArrow;

	public Material rangeIndicatorMaterial;

	public Texture2D customImageAtlas;

	public Texture2D customImagePPAtlas;

	// The map and what lives on it
	[NonSerialized] public string GUID;
	[NonSerialized] public Terrain terrain;
	[NonSerialized] public CreeperSimulation creeperSimulation;
	[NonSerialized] public Digitalis digitalis;
	[NonSerialized] public NumenManager numen;
	[NonSerialized] public CustomImages customImages;
	[NonSerialized] public CustomCharacters customCharacters;
	[NonSerialized] public ScriptManager scriptManager;
	[NonSerialized] public EditingOverlay editingOverlay;
	[NonSerialized] public MessageDialogManager crplMdm;
	[NonSerialized] public AmmoPool ammoPool;
	[NonSerialized] public PacketPool packetPool;
	[NonSerialized] public PacketPool packetOrePool;
	[NonSerialized] public PacketPool packetACPool;
	[NonSerialized] public Stack<CrplCore> corePool;
	[NonSerialized] public Dictionary<int, UnitManager> unitUIDTable;
	[NonSerialized] public Dictionary<string, GameObject> indicatorArrows;

	/// <summary>
	/// A cell with a value above zero lies under some unit's footprint; IsLegalPosition refuses to
	/// place another unit there.
	/// </summary>
	[NonSerialized] public int[] occupiedMap;
	[NonSerialized] public int[] energyGrid;
	/// <summary>
	/// A value above zero marks the cell as in AE, as IsSpaceInAE tests.
	/// </summary>
	[NonSerialized] public int[] aeMap;
	[NonSerialized] public int[] freezeMap;
	[NonSerialized] public UnitMap friendlyUnitMap;
	/// <summary>
	/// One set per cell, all allocated when the map loads.
	/// </summary>
	[NonSerialized] public HashSet<UnitManager>[] runnerMap;
	[NonSerialized] public HashSet<UnitManager>[] crplTowerMap;

	[NonSerialized] public List<ACMakerManager> acmakers;
	[NonSerialized] public List<AETowerManager> aeTowers;
	[NonSerialized] public List<EmitterManager> antiEmitters;
	[NonSerialized] public List<ArtifactStats.ArtifactData> artifactsToApplyOnVictory;
	[NonSerialized] public List<UnitManager> beamTargets;
	[NonSerialized] public List<CarryAllManager> carryAlls;
	[NonSerialized] public List<CollectorManager> collectors;
	[NonSerialized] public List<CommandNodeManager> commandNodes;
	[NonSerialized] public List<CreeperShrapnelManager> creeperShrapnel;
	[NonSerialized] public List<CRPLTowerManager> crplTowers;
	[NonSerialized] public List<EmitterManager> emitters;
	[NonSerialized] public List<EnergyManager> energyManagers;
	[NonSerialized] public List<InhibitorManager> inhibitors;
	[NonSerialized] public List<OreDepositManager> oreDeposits;
	[NonSerialized] public List<OreMineManager> oreMines;
	[NonSerialized] public List<PowerZoneManager> powerZones;
	[NonSerialized] public List<ACRefineryManager> refineries;
	[NonSerialized] public List<ResourcePackManager> resourcePacks;
	[NonSerialized] public List<RunnerNestManager> runnerNests;
	[NonSerialized] public List<RunnerManager> runners;
	[NonSerialized] public List<ShieldGeneratorManager> shieldGenerators;
	[NonSerialized] public List<ShieldKeyManager> shieldKeys;
	[NonSerialized] public List<SiphonManager> siphons;
	[NonSerialized] public List<SporeManager> spores;
	[NonSerialized] public List<SporeTowerManager> sporeTowers;
	[NonSerialized] public List<SprayerManager> sprayers;
	[NonSerialized] public List<SupplyDroneLandingPadManager> supplyDroneLandingPads;
	[NonSerialized] public List<SupplyDroneManager> supplyDrones;
	[NonSerialized] public List<TechArtifactManager> techArtifacts;
	[NonSerialized] public List<TerraPodManager> terps;
	[NonSerialized] public List<int> terraModFireTargets;
	[NonSerialized] public List<UnitManager> thorTargets;
	[NonSerialized] public List<TotemManager> totems;

	// Mission state (saved by SaveGameManager)
	[NonSerialized] public int updateCount;
	[NonSerialized] public int additionalScore;
	/// <summary>
	/// Stays -1 until a win fixes it to the score of that step.
	/// </summary>
	[NonSerialized] public int securedScore = -1;
	[NonSerialized] public int securedUpdateCount = -1;
	[NonSerialized] public int SURVIVAL_SPAWN_TIME = 9000;
	/// <summary>
	/// One timer per Command Node number 0-2, each counted down by one per step until zero. While
	/// it runs, DeployCommandNode refuses that number.
	/// </summary>
	[NonSerialized] public int cnTimer0;
	[NonSerialized] public int cnTimer1;
	[NonSerialized] public int cnTimer2;
	[NonSerialized] public int totemEnergy;
	/// <summary>
	/// Player shots left for orbital weapon types 1, 2 and 3 respectively.
	/// </summary>
	[NonSerialized] public int prospectorArtifactType0Count;
	[NonSerialized] public int prospectorArtifactType1Count;
	[NonSerialized] public int prospectorArtifactType2Count;
	/// <summary>
	/// The state of RandDouble. The load resets a value of zero or below to 1, since a seed of 0
	/// would stay 0 forever.
	/// </summary>
	[NonSerialized] public double randSeed = 1;
	[NonSerialized] public System.Random masterRandom;
	[NonSerialized] public bool completed;
	[NonSerialized] public bool failed;
	[NonSerialized] public bool borderVisible = true;
	[NonSerialized] public string loadedGameVersion;
	/// <summary>
	/// Until it is true, Update runs no steps; a loaded save counts as launched when it has run at
	/// least one step.
	/// </summary>
	[NonSerialized] public bool launched;

	// Per step
	[NonSerialized] public float energyProduction;
	[NonSerialized] public double creeperCoverage;
	/// <summary>
	/// Reset at the start of each step and read by CheckMissionEnd after all units have updated, so
	/// it holds only what this step added.
	/// </summary>
	[NonSerialized] public int crplTowerCountsForVictoryCount;
	[NonSerialized] public bool dirtySoylent;
	/// <summary>
	/// True until the end of the first step after the map loads.
	/// </summary>
	[NonSerialized] public bool firstUpdate = true;
	/// <summary>
	/// False for the first step of a frame and true for the extra steps run at 2X-4X.
	/// </summary>
	[NonSerialized] public bool speedFrame;
	/// <summary>
	/// Set by its key and cleared at the end of every frame. It allows one step while the world
	/// would otherwise not run.
	/// </summary>
	[NonSerialized] public bool singleStep;
	/// <summary>
	/// Nested pause requests: the world is paused while this is above zero.
	/// </summary>
	[NonSerialized] public int pauseCount;
	[NonSerialized] public bool resizingMap;
	[NonSerialized] public int DEBUGCOUNT;

	// Controls and display
	[NonSerialized] public bool keyboardInput = true;
	[NonSerialized] public bool zoomControl = true;
	[NonSerialized] public bool alternateControlMode;
	[NonSerialized] public bool userCancelAction;
	[NonSerialized] public bool coverPanelVisible;
	[NonSerialized] public bool opaqueAirUnits;
	[NonSerialized] public bool showExplosions = true;
	[NonSerialized] public bool showCommandNodeInfoPanels = true;
	[NonSerialized] public bool showDroneTrails = true;
	[NonSerialized] public Vector3 lastMousePosition;
	/// <summary>
	/// zoomNotch / 8, so notch 8 is level 1; notches are clamped to 4-16, giving levels 0.5-2.
	/// </summary>
	[NonSerialized] public float zoomLevel = 1f;
	private float zoomNotch = 8f;

	// CRPL's on-screen message
	[NonSerialized] public string message;
	[NonSerialized] public float messageX;
	[NonSerialized] public float messageY;
	[NonSerialized] public bool messageDismissible;
	[NonSerialized] public bool messageDismissed;

	private DISPLAY_MODE _displayMode = DISPLAY_MODE.NONE;

	private int _speedMultiplier = 1;

	private string missionBase;

	private string missionTitle;

	/// <summary>
	/// Update and LateUpdate do nothing until a map has loaded without error.
	/// </summary>
	private bool loaded;

	// The frame the map loads in runs no step: its units start in the next frame.
	private bool stepsWait;

	public DISPLAY_MODE displayMode
	{
		get { return _displayMode; }
		// Setting the mode shows the unit panel only in UNIT mode and the terra-mod panel only in
		// TERRAMOD. The launch button stays shown until launched.
		set
		{
			_displayMode = value;
			ShowPanel("UnitPanel", value == DISPLAY_MODE.UNIT);
			ShowPanel("TerraModPanel", value == DISPLAY_MODE.TERRAMOD);
			ShowPanel("LaunchButton", !launched);
		}
	}

	// Steps a frame; the 1X-4X buttons show it.
	public int speedMultiplier
	{
		get { return _speedMultiplier; }
		set
		{
			_speedMultiplier = value;
			GeneralHandlers.SetPauseButton();
		}
	}

	public bool paused
	{
		get { return pauseCount > 0; }
		// true adds one request and false removes one, never going below zero, so two pauses need
		// two unpauses before the world runs again.
		set
		{
			if (value)
			{
				pauseCount++;
			}
			else if (pauseCount > 0)
			{
				pauseCount--;
			}
			GeneralHandlers.SetPauseButton();
		}
	}

	// Score of a won mission: quicker wins score higher, plus what the map's scripts added.
	public int score
	{
		// At 30 steps a second, a win after 18000 steps (10 minutes) gives 100000 * 600 / 1200 =
		// 50000; at step 0 it would be 100000.
		get { return (int)(100000f * 600f / (600f + updateCount / 30f)) + additionalScore; }
	}

	/// <summary>
	/// Must be called before "Game" is loaded. It clears prepGUID, which only ProceduralPrep sets
	/// afterward.
	/// </summary>
	public static void Prep(LOAD_TYPE type, string file, string slot, string instaAvailable, string worldEditorDir, string title)
	{
		prepType = type;
		prepFile = file;
		prepSlot = slot;
		prepWorldEditorDir = worldEditorDir;
		prepGUID = null;
		prepReturnLevel = Application.loadedLevelName;
		systemGUIDToUninhibit = instaAvailable;
		mapTitleToApply = title;
	}

	public static void ProceduralPrep(LOAD_TYPE type, string file, string slot, string instaAvailable, string worldEditorDir, string guid, string title)
	{
		Prep(type, file, slot, instaAvailable, worldEditorDir, title);
		prepGUID = guid;
	}

	// The same mission again, from a save slot of it (null: from its start).
	public static void ReprepLoadSlot(string slot)
	{
		prepSlot = slot;
	}

	public static string GetWorldEditorDir()
	{
		return prepWorldEditorDir;
	}

	/// <summary>
	/// Any non-null world-editor folder puts the mission into editing mode.
	/// </summary>
	public static bool GetEditMode()
	{
		return prepWorldEditorDir != null;
	}

	/// <summary>
	/// For example, 3725 seconds gives "1:02:05", or "62:05" in short form. Under an hour, the time
	/// is always minutes:seconds.
	/// </summary>
	public static string GetTimeString(float seconds, bool shortForm)
	{
		int total = (int)seconds;
		if (shortForm || total < 3600)
		{
			return (total / 60) + ":" + (total % 60).ToString("00");
		}
		return (total / 3600) + ":" + (total / 60 % 60).ToString("00") + ":" + (total % 60).ToString("00");
	}

	private void Awake()
	{
		instance = this;
		// 30 frames a second, matching the 30 steps a second that score and
		// GetCurrentGameTimeString assume at 1X.
		Application.targetFrameRate = 30;
		unitUIDTable = new Dictionary<int, UnitManager>();
		indicatorArrows = new Dictionary<string, GameObject>();
		corePool = new Stack<CrplCore>();
		acmakers = new List<ACMakerManager>();
		aeTowers = new List<AETowerManager>();
		antiEmitters = new List<EmitterManager>();
		artifactsToApplyOnVictory = new List<ArtifactStats.ArtifactData>();
		beamTargets = new List<UnitManager>();
		carryAlls = new List<CarryAllManager>();
		collectors = new List<CollectorManager>();
		commandNodes = new List<CommandNodeManager>();
		creeperShrapnel = new List<CreeperShrapnelManager>();
		crplTowers = new List<CRPLTowerManager>();
		emitters = new List<EmitterManager>();
		energyManagers = new List<EnergyManager>();
		inhibitors = new List<InhibitorManager>();
		oreDeposits = new List<OreDepositManager>();
		oreMines = new List<OreMineManager>();
		powerZones = new List<PowerZoneManager>();
		refineries = new List<ACRefineryManager>();
		resourcePacks = new List<ResourcePackManager>();
		runnerNests = new List<RunnerNestManager>();
		runners = new List<RunnerManager>();
		shieldGenerators = new List<ShieldGeneratorManager>();
		shieldKeys = new List<ShieldKeyManager>();
		siphons = new List<SiphonManager>();
		spores = new List<SporeManager>();
		sporeTowers = new List<SporeTowerManager>();
		sprayers = new List<SprayerManager>();
		supplyDroneLandingPads = new List<SupplyDroneLandingPadManager>();
		supplyDrones = new List<SupplyDroneManager>();
		techArtifacts = new List<TechArtifactManager>();
		terps = new List<TerraPodManager>();
		terraModFireTargets = new List<int>();
		thorTargets = new List<UnitManager>();
		totems = new List<TotemManager>();
		customImages = new CustomImages();
		customCharacters = new CustomCharacters();
		scriptManager = new ScriptManager();
		editingOverlay = new EditingOverlay();
		ammoPool = new AmmoPool();
		packetPool = new PacketPool();
		packetOrePool = new PacketPool();
		packetACPool = new PacketPool();
		// A placeholder seed; LoadRequestedMission reseeds it from randSeed once the map is read.
		masterRandom = new System.Random(1);
		if (appStartTime == 0)
		{
			appStartTime = DateTime.Now.Ticks;
		}
		GameSettings.Read();
		InputManager.Read();
		showExplosions = GameSettings.showExplosions;
		showCommandNodeInfoPanels = GameSettings.showCNInfoPanels;
		UnitSettings.Init();
		// Unit UIDs start again from 0 for each mission.
		UnitManager.currentUID = 0;
	}

	private void Start()
	{
		// Any exception while loading leaves for the return level with done set, so nothing is
		// auto-saved, and loaded stays false so Update idles.
		try
		{
			LoadRequestedMission();
		}
		catch (Exception e)
		{
			Debug.Log("The mission could not be loaded: " + e.Message);
			loaded = false;
			LeaveWorld(true);
		}
	}

	// The map: a save slot or map file (PlayerPrefs data, or a file on disk), a map that ships as a text asset, or,
	// where none exists, the map ProceduralMap makes from the mission's GUID.
	private void LoadRequestedMission()
	{
		if (prepType == LOAD_TYPE.LOADSLOT)
		{
			// A slot load becomes a file load of "SaveSlotData" + slot. prepSlot is cleared, so
			// the slot lookup below is skipped and that key is read as prepFile.
			prepType = LOAD_TYPE.LOADFILEGAME;
			prepFile = "SaveSlotData" + prepSlot;
			prepSlot = null;
		}
		// The file name without ".cw3", e.g. "maps/x.cw3" becomes "maps/x", used to build slot
		// names such as "maps/x-auto.cw3"; with no file it is "Mission".
		missionBase = prepFile == null ? "Mission" : (prepFile.EndsWith(".cw3") ? prepFile.Substring(0, prepFile.Length - 4) : prepFile);
		missionTitle = mapTitleToApply;
		byte[] data = null;
		// Sources in order: the mission's named slot, then prepFile from SaveGameManager's store,
		// then prepFile on disk, then a text asset named by the GUID.
		if (prepSlot != null)
		{
			data = SaveGameManager.ReadData(SlotName(prepSlot), false);
		}
		if (data == null && prepFile != null)
		{
			data = SaveGameManager.ReadData(prepFile, false);
			if (data == null && File.Exists(prepFile))
			{
				data = File.ReadAllBytes(prepFile);
			}
		}
		if (data == null && prepGUID != null)
		{
			TextAsset asset = Resources.Load(prepGUID) as TextAsset;
			if (asset != null)
			{
				data = asset.bytes;
			}
		}
		ProceduralMap map = null;
		if (data != null)
		{
			int w;
			int h;
			// The size comes out of the data first, so the per-cell arrays below can be allocated
			// before the full load.
			SaveGameManager.PreLoadMission(out w, out h, data);
			GAMESPACE_WIDTH = w;
			GAMESPACE_HEIGHT = h;
		}
		else if (prepGUID != null)
		{
			map = new ProceduralMap(ProceduralMap.GetSettingsForGUID(prepGUID, systemGUIDToUninhibit != null));
			map.CreateMap();
			GAMESPACE_WIDTH = map.GAMESPACE_WIDTH;
			GAMESPACE_HEIGHT = map.GAMESPACE_HEIGHT;
		}
		else if (!GetEditMode())
		{
			Debug.Log("No map to load: " + prepFile);
			LeaveWorld(true);
			return;
		}
		// For example, 128 x 128 gives 16384 cells in each array.
		int cells = GAMESPACE_WIDTH * GAMESPACE_HEIGHT;
		occupiedMap = new int[cells];
		energyGrid = new int[cells];
		aeMap = new int[cells];
		freezeMap = new int[cells];
		runnerMap = new HashSet<UnitManager>[cells];
		crplTowerMap = new HashSet<UnitManager>[cells];
		for (int i = 0; i < cells; i++)
		{
			runnerMap[i] = new HashSet<UnitManager>();
			crplTowerMap[i] = new HashSet<UnitManager>();
		}
		friendlyUnitMap = new UnitMap(GAMESPACE_WIDTH, GAMESPACE_HEIGHT);
		digitalis = new Digitalis();
		terrain = new Terrain();
		if (map != null)
		{
			map.BuildTerrain(terrain);
		}
		else if (data != null)
		{
			// The terrain is read before it is first drawn (LoadMission reads it again with the rest).
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(new MemoryStream(SevenZip.Compression.LZMA.SevenZipHelper.Decompress(data)));
			terrain.ReadXML(doc);
		}
		terrain.Start();
		// The terrain's first drawing is finished as the map loads, so the map is ready to paint on when it is first shown.
		StopAllCoroutines();
		IEnumerator drawing = terrain.terrainImageMaker.GenerateImage(terrain, -1, -1, 1, false);
		// Driving the enumerator by hand runs every one of its yields within this call, rather
		// than across frames.
		while (drawing.MoveNext())
		{
		}
		terrain.GameUpdate();
		creeperSimulation = new CreeperSimulation();
		creeperSimulation.Start();
		dmdCode = null;
		// A procedural map builds its units, an editor project without data takes its folder's
		// name as GUID, and otherwise the loaded data supplies the units.
		if (map != null)
		{
			GUID = prepGUID;
			map.BuildUnits();
		}
		else if (data == null)
		{
			GUID = System.IO.Path.GetFileName(prepWorldEditorDir);
		}
		else
		{
			SaveGameManager.LoadMission(data, true);
			foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
			{
				UnitManager um = go.GetComponent<UnitManager>();
				if (um != null && um.crplCores != null)
				{
					// Each CRPL core on every loaded unit gets its after-load call; the cores are
					// copied to an array first, so the loop is unaffected if that call changes the
					// list.
					foreach (CrplCore core in um.crplCores.ToArray())
					{
						core.GameLoadedGameUpdate();
					}
				}
			}
			// A GUID given by the prep wins over whatever the data held.
			if (prepGUID != null)
			{
				GUID = prepGUID;
			}
		}
		launched = updateCount > 0;
		stepsWait = true;
		randSeed = randSeed <= 0 ? 1 : randSeed;
		// The load-frame skip and the reseed happen after the data is read, so a save's randSeed
		// carries on and a non-positive one becomes 1.
		masterRandom = new System.Random((int)randSeed);
		loaded = true;
		displayMode = launched ? DISPLAY_MODE.BUILD : DISPLAY_MODE.NONE;
		ShowPanel("EditControls", GetEditMode());
		if (menuPanel != null)
		{
			menuPanel.SetActiveRecursively(false);
		}
		MessageDialogManager conversation = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		// A map's conversation opens at its first message; a map without one keeps the dialog
		// hidden.
		if (conversation.messages.Count > 0)
		{
			conversation.currentMessage = 0;
			conversation.Show();
		}
		else
		{
			conversation.Hide();
		}
		SetZoom(8f);
		if (map != null)
		{
			MoveMap(new Vector3(GetWorldX(map.startX), GetWorldY(map.startY), mainCamera.transform.position.z));
		}
		else
		{
			// With no procedural start cell, the camera goes to the map's centre: width * 8 / 2
			// world units.
			MoveMap(new Vector3(GAMESPACE_WIDTH * 4f, GAMESPACE_HEIGHT * 4f, mainCamera.transform.position.z));
		}
		VisibilityHandlers.ReadPersistedSettings();
		GeneralHandlers.SetMuteButton();
		Debug.Log("Mission " + GUID + " loaded (" + GAMESPACE_WIDTH + "x" + GAMESPACE_HEIGHT + ")");
	}

	// A world-editor project has one save: its project file.
	private string SlotName(string slot)
	{
		// Outside the editor, missionBase "maps/x" with slot "auto" gives "maps/x-auto.cw3".
		return GetEditMode() ? prepFile : missionBase + "-" + slot + ".cw3";
	}

	private void Update()
	{
		if (!loaded)
		{
			return;
		}
		HandleKeys();
		// The terrain's freshly drawn sections are shown whether or not the world runs (painting before the launch, editing).
		terrain.GameUpdate();
		commandCenter.HandleInteraction();
		// Steps this frame: none on the load frame; speedMultiplier while launched and running;
		// otherwise one when a single step was asked for after launch. At 3X, GameStep runs three
		// times, with speedFrame true on the last two.
		int steps = 0;
		if (stepsWait)
		{
			stepsWait = false;
		}
		else if (!paused && launched && !completed && !failed)
		{
			steps = speedMultiplier;
		}
		else if (singleStep && launched)
		{
			steps = 1;
		}
		for (int i = 0; i < steps; i++)
		{
			speedFrame = i > 0;
			GameStep();
		}
		speedFrame = false;
		singleStep = false;
		if (displayMode == DISPLAY_MODE.UNIT)
		{
			UpdateUnitPanel();
		}
		// Lasts only for the frame it was set in.
		userCancelAction = false;
		if (paused)
		{
			// While paused, CRPL towers still get their paused update each frame.
			foreach (CRPLTowerManager tower in crplTowers.ToArray())
			{
				tower.PausedGameUpdate();
			}
		}
		// Kept at the end of the frame so the next frame can compare against it.
		lastMousePosition = Input.mousePosition;
	}

	private void LateUpdate()
	{
		if (loaded)
		{
			terrain.LateGameUpdate();
		}
	}

	// One fixed step of the world.
	private void GameStep()
	{
		// Counted before anything updates, so the first step of a mission is step 1.
		updateCount++;
		energyProduction = 0f;
		crplTowerCountsForVictoryCount = 0;
		if (cnTimer0 > 0)
		{
			cnTimer0--;
		}
		if (cnTimer1 > 0)
		{
			cnTimer1--;
		}
		if (cnTimer2 > 0)
		{
			cnTimer2--;
		}
		// Order within a step: creeper, digitalis, packet networks, units (each followed by its
		// producer), ammo, the three packet pools, effects, then the end check.
		creeperSimulation.GameUpdate();
		digitalis.GameUpdate();
		PacketManager.NetworkUpdate();
		// The tag search returns the units that exist at this moment, so a unit created during the
		// loop first updates next step. Units destroyed earlier in the loop are skipped.
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (um != null && !um.destroyed)
			{
				um.GameUpdate();
				ProducerManager producer = go.GetComponent<ProducerManager>();
				// The producer runs only if its unit survived its own update this step.
				if (producer != null && !um.destroyed)
				{
					producer.GameUpdate();
				}
			}
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("AmmoTag"))
		{
			AmmoManager am = go.GetComponent<AmmoManager>();
			if (am != null && !am.destroyed)
			{
				am.GameUpdate();
			}
		}
		foreach (PacketPool pool in new PacketPool[] { packetPool, packetOrePool, packetACPool })
		{
			foreach (PacketManager p in pool.GetActiveManagers())
			{
				if (!p.destroyed)
				{
					p.GameUpdate();
				}
			}
		}
		EffectManager.EffectsUpdate();
		firstUpdate = false;
		CheckMissionEnd();
	}

	// Won when every enemy that counts is gone (emitters, spore towers, runner nests, inhibitors, CRPL towers that count);
	// lost when no Command Node is left. Survival missions end as CommandNodeManager decides.
	private void CheckMissionEnd()
	{
		if (completed || failed || missionMode == (int)MainMenu.MissionMode.SURVIVAL)
		{
			return;
		}
		// Loss is checked before a win, so losing the last node on the step the last enemy goes
		// counts as a failure.
		if (commandNodes.Count == 0)
		{
			FailMission();
		}
		else if (emitters.Count == 0 && sporeTowers.Count == 0 && runnerNests.Count == 0 && inhibitors.Count == 0 && crplTowerCountsForVictoryCount == 0)
		{
			WinMission();
		}
	}

	private void HandleKeys()
	{
		if (InputManager.GetKeyDown("Pause"))
		{
			// Adds a request when none is pending, otherwise removes one; with two pending
			// requests, one press leaves the world paused.
			paused = pauseCount == 0;
		}
		if (InputManager.GetKeyDown("SingleStep"))
		{
			singleStep = true;
		}
		// Speed stays within 1X-4X.
		if (InputManager.GetKeyDown("IncreaseSpeed") && speedMultiplier < 4)
		{
			speedMultiplier++;
		}
		if (InputManager.GetKeyDown("DecreaseSpeed") && speedMultiplier > 1)
		{
			speedMultiplier--;
		}
		if (InputManager.GetKeyDown("Mute"))
		{
			GameSettings.mute = !GameSettings.mute;
			GameSettings.Write();
			GeneralHandlers.SetMuteButton();
		}
		if (InputManager.GetKeyDown("MapInfo"))
		{
			InfoPanel.ShowInfoMessage(missionTitle + "\n" + GUID + "\n" + GAMESPACE_WIDTH + " x " + GAMESPACE_HEIGHT);
		}
		if (zoomControl)
		{
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if (InputManager.GetKeyDown("ZoomMapIn") || scroll > 0f)
			{
				// A lower notch means a smaller view: scrolling in from notch 8 to 7 gives zoom
				// level 0.875.
				SetZoom(zoomNotch - 1f);
				SetZoomSliderBasedOnNotch();
			}
			else if (InputManager.GetKeyDown("ZoomMapOut") || scroll < 0f)
			{
				SetZoom(zoomNotch + 1f);
				SetZoomSliderBasedOnNotch();
			}
		}
		float amount = MOVE_MAP_AMOUNT * zoomLevel;
		Vector3 p = mainCamera.transform.localPosition;
		Vector3 start = p;
		if (InputManager.GetKey("MoveMapLeft"))
		{
			p.x -= amount;
		}
		if (InputManager.GetKey("MoveMapRight"))
		{
			p.x += amount;
		}
		if (InputManager.GetKey("MoveMapUp"))
		{
			p.y += amount;
		}
		if (InputManager.GetKey("MoveMapDown"))
		{
			p.y -= amount;
		}
		if (p != start)
		{
			MoveMap(p);
		}
	}

	public void MoveMap(Vector3 position)
	{
		float w = GAMESPACE_WIDTH * 8f;
		float h = GAMESPACE_HEIGHT * 8f;
		// On a 128-wide map, x stays within 0-1024, the map's edges in world units.
		position.x = Mathf.Clamp(position.x, 0f, w);
		position.y = Mathf.Clamp(position.y, 0f, h);
		mainCamera.transform.localPosition = position;
	}

	public void SetZoom(float notch)
	{
		zoomNotch = Mathf.Clamp(notch, 4f, 16f);
		zoomLevel = zoomNotch / 8f;
		// Half the screen height (integer-halved) times the zoom level. At notch 8, one world unit
		// is one pixel; with a 768-pixel screen, notch 16 gives size 768.
		mainCamera.orthographicSize = (Screen.height / 2) * zoomLevel;
	}

	public float GetZoomNotch()
	{
		return zoomNotch;
	}

	public void SetZoomSliderBasedOnNotch()
	{
		GameObject go = UberFind.Find("UI Root (2D)", "ZoomSlider");
		if (go != null)
		{
			UISlider zs = go.GetComponent<UISlider>();
			string oldFunctionName = zs.functionName;
			// The slider's function name is emptied while the value is set and then put back, so
			// this update does not call back into the slider's handler. Notch 4 gives 1 and notch
			// 16 gives 0.
			zs.functionName = null;
			zs.sliderValue = (16f - zoomNotch) / 12f;
			zs.functionName = oldFunctionName;
		}
	}

	private void ShowPanel(string name, bool show)
	{
		GameObject go = UberFind.Find("UI Root (2D)", name);
		// A panel is toggled only when its state differs, and a missing panel is ignored.
		if (go != null && go.activeSelf != show)
		{
			go.SetActiveRecursively(show);
		}
	}

	public void ShowMenu(bool show)
	{
		menuPanel.SetActiveRecursively(show);
		if (show)
		{
			// Opening the menu refreshes its controls from the current settings.
			InGameMenuHandlers.ReadFromSettings();
		}
	}

	// The unit panel's toggles say what a press does to the selection: DEACTIVATE while any selected unit is on, else
	// ACTIVATE (DISARM/ARM, STOP RESUPPLY/RESUPPLY the same way).
	public void UpdateUnitPanel()
	{
		bool on = false;
		bool armed = false;
		bool resupplied = false;
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (um != null && um.selected)
			{
				// The flags are ORed over the selection, so one enabled, armed or resupplied unit
				// is enough for the "off" wording.
				on |= um.enabled;
				armed |= um.armed;
				resupplied |= um.resupplied;
			}
		}
		SetLabel("UnitDeactivateButtonLabel", on ? "DEACTIVATE" : "ACTIVATE");
		SetLabel("UnitDisarmButtonLabel", armed ? "DISARM" : "ARM");
		SetLabel("UnitStopResupplyButtonLabel", resupplied ? "STOP RESUPPLY" : "RESUPPLY");
	}

	private void SetLabel(string name, string text)
	{
		GameObject go = UberFind.Find("UI Root (2D)", name);
		if (go != null)
		{
			go.GetComponent<UILabel>().text = text;
		}
	}

	public void MessageDialogClosed()
	{
		// Removes one pause request after a conversation closes, unless the settings say to stay
		// paused.
		if (!GameSettings.noUnpauseAfterConversation && paused)
		{
			paused = false;
		}
	}

	// Cell <-> world: a cell is 8 world units, units stand on cell centres; row 0 is the top row, as the terrain and
	// creeper are drawn.
	public float GetWorldX(int gameSpaceX)
	{
		// Cell 0 is at world x 4; on a 128-tall map, row 0 is at world y 127 * 8 + 4 = 1020.
		return gameSpaceX * 8 + 4;
	}

	public float GetWorldY(int gameSpaceY)
	{
		return (GAMESPACE_HEIGHT - 1 - gameSpaceY) * 8 + 4;
	}

	public int GetGameSpaceX(float worldX)
	{
		// Floor keeps world x -1 at cell -1, off the map, rather than rounding toward 0.
		return (int)Mathf.Floor(worldX / 8f);
	}

	public int GetGameSpaceY(float worldY)
	{
		// The inverse of GetWorldY: world y 1020 on a 128-tall map gives 127 - 127 = 0.
		return GAMESPACE_HEIGHT - 1 - (int)Mathf.Floor(worldY / 8f);
	}

	public bool IsLegalPosition(UnitManager unit, int gsx, int gsy)
	{
		return IsLegalPosition(unit, unit.unitGameSpaceWidth, unit.unitGameSpaceHeight, gsx, gsy);
	}

	// The footprint lies on the map, on flat ground, on no other unit's footprint (a moving unit's own aside).
	public bool IsLegalPosition(UnitManager unit, int width, int height, int gsx, int gsy)
	{
		if (!IsTerrainFlat(width, height, gsx, gsy))
		{
			return false;
		}
		// The footprint spans the centre ± half the size: width 3 at gsx 10 covers cells 9-11.
		for (int y = gsy - height / 2; y <= gsy + height / 2; y++)
		{
			for (int x = gsx - width / 2; x <= gsx + width / 2; x++)
			{
				int cell = x + y * GAMESPACE_WIDTH;
				// With no unit (a new placement), any occupied cell refuses the spot.
				if (occupiedMap[cell] > 0 && (unit == null || !unit.WithinFootprint(cell)))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool IsTerrainFlat(int width, int height, int gsx, int gsy)
	{
		int x0 = gsx - width / 2;
		int y0 = gsy - height / 2;
		// A footprint reaching off the map fails: width 3 at gsx 0 starts at x -1.
		if (x0 < 0 || y0 < 0 || x0 + width > GAMESPACE_WIDTH || y0 + height > GAMESPACE_HEIGHT)
		{
			return false;
		}
		// The centre cell's height is the level every footprint cell must match; void and wall
		// cells fail even at that level.
		int level = terrain.terrain[gsx + gsy * GAMESPACE_WIDTH];
		for (int y = y0; y < y0 + height; y++)
		{
			for (int x = x0; x < x0 + width; x++)
			{
				int cell = x + y * GAMESPACE_WIDTH;
				if (terrain.terrain[cell] != level || terrain.terrain[cell] == Terrain.VOID_VALUE || terrain.walls[cell] > 0)
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool IsSpaceInAE(int width, int height, int gsx, int gsy)
	{
		// Clipped to the map, so a footprint partly off the map is tested only on its on-map
		// cells.
		for (int y = Math.Max(0, gsy - height / 2); y <= Math.Min(GAMESPACE_HEIGHT - 1, gsy + height / 2); y++)
		{
			for (int x = Math.Max(0, gsx - width / 2); x <= Math.Min(GAMESPACE_WIDTH - 1, gsx + width / 2); x++)
			{
				if (aeMap[x + y * GAMESPACE_WIDTH] > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool BoxesOverlap(int w1, int h1, int x1, int y1, int w2, int h2, int x2, int y2)
	{
		// Edges are inclusive: width-3 boxes at x 0 and x 2 span 1 and 1, so they count as
		// overlapping.
		return x1 - w1 / 2 <= x2 + w2 / 2 && x2 - w2 / 2 <= x1 + w1 / 2 && y1 - h1 / 2 <= y2 + h2 / 2 && y2 - h2 / 2 <= y1 + h1 / 2;
	}

	public bool IsPlayerUnit(UnitManager unit)
	{
		return unit != null && unit.friendly;
	}

	// The mission's random numbers (Park-Miller), kept in the save as RandSeed.
	public double RandDouble()
	{
		// From seed 1 the next seed is 16807, giving about 0.0000078; every result lies between 0
		// and 1.
		randSeed = randSeed * 16807.0 % 2147483647.0;
		return randSeed / 2147483647.0;
	}

	public int Rand()
	{
		return (int)(RandDouble() * int.MaxValue);
	}

	public string GetCurrentGameTimeString()
	{
		// 30 steps a second: 5400 steps give "3:00".
		return GetTimeString(updateCount / 30f, false);
	}

	public CommandNodeManager GetCommandNode(int number)
	{
		foreach (CommandNodeManager cn in commandNodes)
		{
			// Destroyed nodes are skipped, so a number is free again while a destroyed node still
			// sits in the list.
			if (cn.commandNodeNumber == number && !cn.destroyed)
			{
				return cn;
			}
		}
		return null;
	}

	private int CommandNodeTimer(int number)
	{
		// Any number other than 0 or 1 reads timer 2.
		return number == 0 ? cnTimer0 : (number == 1 ? cnTimer1 : cnTimer2);
	}

	// Before the launch a Command Node stands where it is put; after it, it drops from orbit (not while its timer runs).
	public void DeployCommandNode(int number, float worldX, float worldY)
	{
		// The error beep sounds when that number's timer runs or a live node already has that
		// number.
		if (CommandNodeTimer(number) > 0 || GetCommandNode(number) != null)
		{
			AudioController.Play("errorBeep");
			return;
		}
		GameObject go = commandCenter.CreateUnit("CommandNode", GetGameSpaceX(worldX), GetGameSpaceY(worldY), false);
		if (go == null)
		{
			return;
		}
		CommandNodeManager cn = go.GetComponent<CommandNodeManager>();
		cn.commandNodeNumber = number;
		if (launched)
		{
			cn.DropFromOrbit(worldX, worldY);
		}
	}

	public void Launch()
	{
		// A launch needs at least one placed node, and happens only once.
		if (launched || commandNodes.Count == 0)
		{
			AudioController.Play("errorBeep");
			return;
		}
		// Each placed node is replaced by a new one with the same number, dropping from orbit at
		// its position; the loop walks a copy, so the nodes it creates are not visited.
		foreach (CommandNodeManager cn in commandNodes.ToArray())
		{
			int number = cn.commandNodeNumber;
			float x = cn.transform.position.x;
			float y = cn.transform.position.y;
			cn.DestroyUnitDuringLaunch();
			GameObject go = commandCenter.CreateUnit("CommandNode", GetGameSpaceX(x), GetGameSpaceY(y), false);
			CommandNodeManager dropping = go.GetComponent<CommandNodeManager>();
			dropping.commandNodeNumber = number;
			dropping.DropFromOrbit(x, y);
		}
		launched = true;
		displayMode = DISPLAY_MODE.BUILD;
		AudioController.Play("unitPlaced");
	}

	public void RecallSelectedCommandNodes()
	{
		foreach (CommandNodeManager cn in commandNodes.ToArray())
		{
			if (cn.selected && !cn.ascendingToOrbit && !cn.droppingFromOrbit)
			{
				cn.AscendToOrbit();
			}
		}
	}

	// Orbital weapons (1 freeze, 2 mass, 3 convert) drop on a cell; the player's shot uses one of the weapon's Prospector
	// artifacts and ends the firing mode.
	public void FireOrbitalWeapon(int type, int gsx, int gsy, bool fromScript)
	{
		if (!fromScript)
		{
			// Type 1 spends count 0 and type 2 count 1; any other type spends count 2 and drops
			// "OrbitalConvert". With no shots left, the firing mode ends without a drop.
			int shots = type == 1 ? prospectorArtifactType0Count : (type == 2 ? prospectorArtifactType1Count : prospectorArtifactType2Count);
			if (shots <= 0)
			{
				AudioController.Play("errorBeep");
				commandCenter.orbitalFireMode = 0;
				return;
			}
			if (type == 1)
			{
				prospectorArtifactType0Count--;
			}
			else if (type == 2)
			{
				prospectorArtifactType1Count--;
			}
			else
			{
				prospectorArtifactType2Count--;
			}
			BuildHandlers.UpdateOrbitalGUI();
		}
		string unit = type == 1 ? "OrbitalFreeze" : (type == 2 ? "OrbitalMass" : "OrbitalConvert");
		GameObject go = commandCenter.CreateUnit(unit, gsx, gsy, true);
		if (go != null)
		{
			go.GetComponent<UnitManager>().DropFromOrbit(GetWorldX(gsx), GetWorldY(gsy), false);
		}
		// Script shots leave the player's firing mode as it is.
		if (!fromScript)
		{
			commandCenter.orbitalFireMode = 0;
		}
	}

	public void AddArtifactToApplyOnVictory(ArtifactStats.ArtifactData artifact)
	{
		artifactsToApplyOnVictory.Add(artifact);
	}

	// Records under the mission's GUID, with the mode's suffix as the main menu reads them ("", "-d", "-s").
	private string StatsGUID()
	{
		return GUID + (missionMode == (int)MainMenu.MissionMode.DOUBLEDOWN ? "-d" : (missionMode == (int)MainMenu.MissionMode.SURVIVAL ? "-s" : string.Empty));
	}

	public void WinMission()
	{
		if (completed)
		{
			return;
		}
		// Set first, so a second call in the same step returns at once; the score is fixed at this
		// step.
		completed = true;
		securedScore = score;
		securedUpdateCount = updateCount;
		string statsGUID = StatsGUID();
		// Editor test runs record no stats or artifacts and uninhibit nothing.
		if (!GetEditMode())
		{
			MissionStats.SetData(statsGUID, MissionStats.MissionStatus.COMPLETED, securedScore, updateCount);
			foreach (ArtifactStats.ArtifactData artifact in artifactsToApplyOnVictory)
			{
				ArtifactStats.SetData(artifact);
			}
			if (systemGUIDToUninhibit != null)
			{
				InhibitedManager.SetInhibited(systemGUIDToUninhibit, false);
			}
		}
		// The auto slot is deleted on a win, so a won mission cannot be resumed.
		if (SaveGameManager.DataExists(SlotName("auto")))
		{
			PlayerPrefs.DeleteKey(SlotName("auto"));
		}
		ResultsManager.missionGUID = statsGUID;
		ResultsManager.missionTitle = missionTitle;
		ResultsManager.dmdCode = dmdCode;
		AudioController.Play("MissionComplete");
		Application.LoadLevel("Results");
	}

	public void FailMission()
	{
		// A mission already won or failed cannot fail again.
		if (failed || completed)
		{
			return;
		}
		failed = true;
		AudioController.Play("MissionFailed");
		InfoPanel.ShowInfoMessage("MISSION FAILED\nAll Command Nodes have been destroyed.", -1, "Restart", "Exit Mission", FailedCallback);
	}

	private void FailedCallback(int button)
	{
		// Restart clears the slot and reloads "Game". The prep statics from this load stay in
		// place, so the same map loads again from its start, or from the same save when the
		// mission began from one.
		if (button == 0)
		{
			ReprepLoadSlot(null);
			Application.LoadLevel("Game");
		}
		else
		{
			LeaveWorld(true);
		}
	}

	// Back to where the mission was started from; a mission left unfinished is kept in its "auto" slot.
	public void LeaveWorld(bool done)
	{
		// Only a voluntary exit from a loaded, launched, unfinished mission saves to the "auto"
		// slot.
		if (!done && loaded && !completed && !failed && launched)
		{
			SaveMission("auto");
		}
		// With no return level, or when it was "Game" itself, this goes to "MainMenu".
		Application.LoadLevel(string.IsNullOrEmpty(prepReturnLevel) || prepReturnLevel == "Game" ? "MainMenu" : prepReturnLevel);
	}

	public void SaveMission(string slot)
	{
		string name = SlotName(slot);
		SaveGameManager.SaveMission(name, true);
		// The save time is stored beside the data as "<name>-time" in round-trip format.
		PlayerPrefs.SetString(name + "-time", DateTime.Now.ToString("o"));
		PlayerPrefs.Save();
		// In the editor, SlotName is the project file, so the saved data is also copied to that
		// file on disk.
		if (GetEditMode())
		{
			File.WriteAllBytes(name, SaveGameManager.ReadData(name, false));
		}
	}

	public string SlotWriteTime(string slot)
	{
		// Looks up the stored write time of the slot's data by its slot name.
		return SaveGameManager.DataLastWriteTime(SlotName(slot));
	}
}
