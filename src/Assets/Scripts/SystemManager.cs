/*
 * Drives one star system's map view: it builds, loads and saves the system's sun and planets, and
 * steers the player's ship between them. It also runs the camera's zoom and pan and gates missions
 * behind story shields. FlyToSystem is the entry point. It clears the previous objects, creates
 * the ship, fills galObjects from save data or a seeded generator, and then sets up story shields.
 * Update feeds each frame's input into hover, targeting, zoom and panning. Setting
 * currentGalObject recomputes shields and shows arrival messages, and StartMission or
 * LaunchMission then hands the selected planet to GameSpace and loads the Game scene. The camera
 * state is shared: zoomNotch sets zoomLevel, zoomLevel sets the orthographic size, and ensurePan
 * clamps every camera move against the background bounds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public partial class SystemManager : MonoBehaviour
{
    /// <summary>
    /// Spacing unit in world units. Orbits are multiples of it (see GetOrbitalSlot), GetFreeSpot
    /// searches outward in rings one R apart starting at 3R, and NearPlanet treats anything closer
    /// than one R as occupied.
    /// </summary>
    private const float R = 40f;

    /// <summary>
    /// World-space size of the galaxy backdrop. ensurePan centres the camera on it, or keeps the
    /// view's edges within it plus a margin.
    /// </summary>
    public const int GALAXY_BACKGROUND_WIDTH = 2000;
    public const int GALAXY_BACKGROUND_HEIGHT = 2000;

    /// <summary>
    /// Screen-pixel margins that ensurePan adds around the backdrop for the menus. ensurePan
    /// overwrites all four with 50 on every call, so values assigned elsewhere don't last.
    /// </summary>
    [System.NonSerialized]
    public int BOTTOM_MENU_HEIGHT;
    [System.NonSerialized]
    public int TOP_MENU_HEIGHT;
    [System.NonSerialized]
    public int LEFT_MENU_HEIGHT;
    [System.NonSerialized]
    public int RIGHT_MENU_HEIGHT;

    /// <summary>
    /// Last instance to run Awake. StartMission and LaunchMission read the current object and
    /// inhibitor through it instead of through this.
    /// </summary>
    public static SystemManager instance;

    public ScoreViewerManager scoreViewer;

    /// <summary>
    /// Seed for CreateSystem's generator. FlyToSystem sets it from the system GUID's hash, so a
    /// given GUID regenerates the same sun and planets.
    /// </summary>
    public static int proceduralSeed;

    /// <summary>
    /// GUID of the system being shown. FlyToSystem treats "unset" and the empty string as "no
    /// system" and then shows only a small black sun.
    /// </summary>
    [System.NonSerialized]
    public string GUID = "unset";

    /// <summary>
    /// Zoom step, clamped to 4..16. zoomLevel is always set to zoomNotch / 8, giving 0.5..2.0; the
    /// default 10 matches the default zoomLevel of 1.25.
    /// </summary>
    [System.NonSerialized]
    public float zoomNotch = 10f;
    /// <summary>
    /// Mouse world position where a right- or middle-button drag began. All components at
    /// float.MaxValue mean no drag is in progress, and HandleKeyMouseInput tests only x for that.
    /// </summary>
    private Vector3 moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    [System.NonSerialized]
    public GalShipManager ship;
    [System.NonSerialized]
    public GalObjectManager sun;

    /// <summary>
    /// Every sun and planet currently in the system. Hover, hit tests, placement checks, lookups by
    /// GUID and saving all iterate this set.
    /// </summary>
    [System.NonSerialized]
    public HashSet<GalObjectManager> galObjects = new HashSet<GalObjectManager>();

    /// <summary>
    /// GUID of the planet whose mission gets the system GUID as its instaAvailable argument in
    /// LaunchMission. It is saved as the "ip" node, and story sectors assign planet names here
    /// instead of generated GUIDs.
    /// </summary>
    [System.NonSerialized]
    public string inhibitorPlanetGUID;

    /// <summary>
    /// Generator created by CreateSystem from proceduralSeed and also consumed by
    /// GetRandomSpotForPlanet. Its draw order is what makes generation repeatable.
    /// </summary>
    private System.Random rand;

    private bool currentGalObjectPreviouslySet = false;
    private GalObjectManager _currentGalObject;

    private GalObjectManager _hoveredGalObject;

    /// <summary>
    /// Multiplier from screen pixels to world units. 1.25 shows a 1000-pixel-tall window as 1250
    /// world units.
    /// </summary>
    private float _zoomLevel = 1.25f;

    /// <summary>
    /// Last windowed size seen. Starting at -1 makes the first windowed Update always count as a
    /// change, which saves the size and sizes the camera.
    /// </summary>
    private int lastScreenWidth = -1;
    private int lastScreenHeight = -1;
    private MySectorGUI mySectorGUI;

    private bool _active;

    // SECTOR : STORY
    public static String Tempus_ShieldKey = "64f63028c67443b4bec260dfca29aead";
    /// <summary>
    /// These keys and Tempus_ShieldKey are looked up with ArtifactStats.GetData. A null result
    /// means the player lacks that artifact, and SetupStorySector keeps the matching planet's
    /// shield up for as long as that is the case.
    /// </summary>
    public static String Telos_ShieldKey = "31bd7f2b39f7479ebd3c6aef987dfdc1";
    public static String FarYork_ShieldKey = "58a0e68a5c6244b38ed4258582f10e13";
    public static String Jojo_ShieldKey = "ae77e9661cd249cba8a5505e6c435247";
    public static String Ormos_ShieldKey = "a966d2d0759348f593e597b4e16640cc";
    public static String Seedet1_ShieldKey = "5e5b95310ac34036a6135fa45116e640";
    public static String Seedet2_ShieldKey = "220ee22713d0443a907be7692ae8c179";
    public static String Flick_ShieldKey = "21458256d4614ba281fa0607f803722d";
    public static String Lemal1_ShieldKey = "a061224cff7e488d9c723f939db40729";
    public static String Lemal2_ShieldKey = "22df419e59cb4a6bb8af61dcd9c8a5db";
    public static String Lemal3_ShieldKey = "984ce061947d43fc88be978e46e86c95";
    public static String Choix_ShieldKey = "16e2183c2c6c4066b912e724c42cf76e";
    public static String Ruine_ShieldKey = "b9838a158ece47439148b63dfff53058";
    public static String Defi_ShieldKey = "4dd2bb2adf1a4d54bbf836aa29e2c80d";
    public static String Mistet_ShieldKey = "a63317d553b94c73b8e8936952a72ec7";
    public static String Crosslaw_ShieldKey = "a70cdc2945c0443095c4680d2b5d1b11";
    public static String Otrav_ShieldKey = "7774c1dbb88743c59a76d0e75b841818";
    public static String Meso_ShieldKey = "da1c81b94742467dbe2e3d338521a2f3";
    public static String Krig_ShieldKey = "f643b185afa34833bb66296b8cf305df";

    /// <summary>
    /// Reading this reports whether the score viewer's GameObject is active. HandleKeyMouseInput
    /// uses it to suppress zoom, panning, clicks and hover while scores are on screen.
    /// </summary>
    public bool showScores
    {
        get
        {
            return scoreViewer.gameObject.active;
        }
        set
        {
            // An assignment only does something when the current object is a planet. It then
            // places the window 210 pixels left of screen centre and 50 down, hooks the close
            // callback, titles it with the planet name and requests scores for the planet's map
            // GUID.
            if (currentGalObject != null && currentGalObject is PlanetManager)
            {
                scoreViewer.windowX = Screen.width / 2 - 210;
                scoreViewer.windowY = 50;

                scoreViewer.gameObject.SetActiveRecursively(true);
                scoreViewer.scoresClosed = ScoresClosed;
                scoreViewer.missionTitle = (currentGalObject as PlanetManager).planetName;
                scoreViewer.RetrieveScores((currentGalObject as PlanetManager).GetMapGUID());
            }
        }
    }

    /// <summary>
    /// Selecting an object here refreshes the UI. The edit and conversation buttons are shown only
    /// in edit mode, and a planet triggers the arrival and shield messages.
    /// </summary>
    public GalObjectManager currentGalObject
    {
        get
        {
            return _currentGalObject;
        }
        set
        {
            _currentGalObject = value;

            GameObject launchButton = UberFind.Find("UI Root (2D)", "LaunchButton");
            GameObject editPlanetButton = UberFind.Find("UI Root (2D)", "EditPlanetButton");
            GameObject conversationsButton = UberFind.Find("UI Root (2D)", "ConversationButton");

            // Clearing the selection hides the edit button and recomputes every story shield.
            // After a mission the shields then reflect any artifact keys collected in the
            // meantime.
            if (_currentGalObject == null)
            {
                NGUITools.SetActive(editPlanetButton, false);
                SetupStorySector();
            }
            else
            {
                // Arriving at a shielded planet plays the locked sound and message first, and then
                // lists which planets' keys are still missing.
                if (_currentGalObject is PlanetManager)
                {
                    ArrivedAtPlanetStorySector(_currentGalObject as PlanetManager);
                    if ((_currentGalObject as PlanetManager).shielded)
                    {
                        ShowStorySystemMessageForPlanet(_currentGalObject as PlanetManager);
                    }
                }

                NGUITools.SetActive(editPlanetButton, GalManager.editMode);
                NGUITools.SetActive(conversationsButton, GalManager.editMode);
            }

            if (!currentGalObjectPreviouslySet && _currentGalObject != null)
            {
                currentGalObjectPreviouslySet = true;
            }
        }
    }

    /// <summary>
    /// Private hover tracker. It keeps exactly one object flagged hovered, and it pauses planet
    /// orbits while the pointer rests on any object.
    /// </summary>
    private GalObjectManager hoveredGalObject
    {
        get
        {
            return _hoveredGalObject;
        }
        set
        {
            // Planets orbit only when nothing is hovered. The flag is rewritten on all of them
            // only when the hovered object changes, not on every frame.
            if (_hoveredGalObject != value)
            {
                foreach (GalObjectManager gal in galObjects)
                {
                    if (gal is PlanetManager)
                    {
                        (gal as PlanetManager).orbit = (value == null);
                    }
                }
            }

            // The previous object is unflagged before the new one is flagged. Re-assigning the
            // same object keeps its flag set.
            if (_hoveredGalObject != null && _hoveredGalObject != value)
            {
                _hoveredGalObject.hovered = false;
            }
            _hoveredGalObject = value;
            if (_hoveredGalObject != null)
            {
                _hoveredGalObject.hovered = true;
            }
        }
    }

    /// <summary>
    /// Every assignment resizes the camera at once through SetCameraSize, so callers need not do it
    /// themselves.
    /// </summary>
    public float zoomLevel
    {
        get { return _zoomLevel; }
        set
        {
            _zoomLevel = value;
            SetCameraSize();
        }
    }

    public bool active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
        }
    }

    /// <summary>
    /// Registers the singleton before any Start runs and caps the frame rate at 30 for the whole
    /// application.
    /// </summary>
    private void Awake()
    {
        instance = this;
        Application.targetFrameRate = 30;

        active = true;
    }

    // Use this for initialization
    void Start()
    {
        // The My Sector immediate-mode GUI is created only when the sector is entered as My
        // Sector; in any other sector OnGUI finds it null and draws nothing.
        if (SectorManager.ID == GalManager.ID_MY_SECTOR)
        {
            mySectorGUI = new MySectorGUI();
        }
    }

    /// <summary>
    /// Draws the My Sector GUI only outside edit mode, so editing planets hides it.
    /// </summary>
    private void OnGUI()
    {
        if (!GalManager.editMode && SectorManager.ID == GalManager.ID_MY_SECTOR && mySectorGUI != null)
        {
            mySectorGUI.OnGUI();
        }
    }

    /// <summary>
    /// Runs only in windowed mode, where the window can be resized. A full-screen resolution is
    /// never written into the window-size settings.
    /// </summary>
    void CheckForResolutionChange()
    {
        if (!Screen.fullScreen)
        {
            if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                lastScreenWidth = Screen.width;
                lastScreenHeight = Screen.height;

                // Settings are read first so that writing back the new window size keeps the other
                // settings already stored.
                GameSettings.Read();
                GameSettings.windowWidth = lastScreenWidth;
                GameSettings.windowHeight = lastScreenHeight;
                GameSettings.Write();

                SetCameraSize();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The resolution check runs even while inactive; only the input handling is switched off
        // by active.
        CheckForResolutionChange();

        if (active)
        {
            HandleKeyMouseInput();
        }
    }

    private void ScoresClosed()
    {
    }

    /// <summary>
    /// Story sectors identify planets by fixed name GUIDs. For the current story system this method
    /// sets the warp-inhibitor planet and raises each gated planet's shield for as long as its
    /// required artifact key is missing. For example, in story 1 Far York stays shielded until the
    /// Telos key exists, and Starsync until the Far York key exists.
    /// </summary>
    private void SetupStorySector()
    {
        // Story 0 gates only Carcere, which waits for the Tempus key.
        if (GUID == GalManager.STORY_0_GUID)
        {
            inhibitorPlanetGUID = "Carcere";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Carcere")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Tempus_ShieldKey) == null);

                }
            }
        }
        else if (GUID == GalManager.STORY_1_GUID)
        {
            inhibitorPlanetGUID = "Starsync";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Far York")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Telos_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Starsync")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(FarYork_ShieldKey) == null);

                }

            }
        }
        else if (GUID == GalManager.STORY_2_GUID)
        {
            // Story 2 gates Tiplex on four keys. The shield stays up if any one of the Jojo,
            // Ormos, Seedet2 or Flick keys is missing.
            inhibitorPlanetGUID = "Tiplex";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Flick")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Seedet1_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Tiplex")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Jojo_ShieldKey) == null || ArtifactStats.GetData(Ormos_ShieldKey) == null || ArtifactStats.GetData(Seedet2_ShieldKey) == null || ArtifactStats.GetData(Flick_ShieldKey) == null);

                }
            }
        }
        else if (GUID == GalManager.STORY_3_GUID)
        {
            // Story 3 gates Choix, Ruine and Defi on three separate Lemal keys, and Chanson needs
            // all three of their keys.
            inhibitorPlanetGUID = "Chanson";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Choix")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Lemal1_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Ruine")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Lemal2_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Defi")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Lemal3_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Chanson")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Choix_ShieldKey) == null || ArtifactStats.GetData(Ruine_ShieldKey) == null || ArtifactStats.GetData(Defi_ShieldKey) == null);

                }
            }
        }
        else if (GUID == GalManager.STORY_4_GUID)
        {
            // Story 4 is a chain: Mistet's key opens Crosslaw, and Crosslaw's key opens Vapen.
            inhibitorPlanetGUID = "Vapen";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Crosslaw")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Mistet_ShieldKey) == null);

                }
                else if (tempGO.GUID == "Vapen")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Crosslaw_ShieldKey) == null);

                }
            }
        }
        else if (GUID == GalManager.STORY_5_GUID)
        {
            // Story 5 gates Farbor on the Otrav, Meso and Krig keys together.
            inhibitorPlanetGUID = "Farbor";
            foreach (GalObjectManager tempGO in galObjects)

            {
                string currentGUID = tempGO.GUID;
                tempGO.GUID = currentGUID;

                if (tempGO.GUID == "Farbor")
                {
                    (tempGO as PlanetManager).shielded = (ArtifactStats.GetData(Otrav_ShieldKey) == null || ArtifactStats.GetData(Meso_ShieldKey) == null || ArtifactStats.GetData(Krig_ShieldKey) == null);

                }
            }
        }
        else if (GUID == GalManager.STORY_6_GUID)
        {
            // Stories 6 to 8 only name the inhibitor planet and raise no shields.
            inhibitorPlanetGUID = "Arca";
        }
        else if (GUID == GalManager.STORY_7_GUID)
        {
            inhibitorPlanetGUID = "Meso";
        }
        else if (GUID == GalManager.STORY_8_GUID)
        {
            inhibitorPlanetGUID = "Krig";
        }
    }

    /// <summary>
    /// Shows story progress hints on reaching a planet, and then the generic lock warning if the
    /// planet is shielded. The hints fire only in the Arc Eternal sector, and only for story
    /// systems 0 and 1.
    /// </summary>
    private void ArrivedAtPlanetStorySector(PlanetManager pm)
    {
        if (GUID == GalManager.STORY_0_GUID)
        {
            if (SectorManager.ID == GalManager.ID_ARC_ETERNAL)
            {
                // for the Tempus -> Carcere handoff. Show a message that Tempus is cleared, removing Tempus' shield
                // around Carcere, and that they can head to Carcere.
                bool tempusMissionComplete = MissionStats.IsMissionComplete("Tempus");
                bool carcereMissionComplete = MissionStats.IsMissionComplete("Carcere");
                // This fires only on Tempus, after its mission is done, before Carcere's, and only
                // once the Tempus key is actually held, so the message appears only when Carcere's
                // shield is really down.
                if (pm.GUID == "Tempus" && tempusMissionComplete && !carcereMissionComplete && ArtifactStats.GetData(Tempus_ShieldKey) != null)
                {
                    UberFind.Find("UI Root (2D)", "SystemMessageLine").GetComponent<SystemMessageLine>().ShowMessageLine("Shield around Carcere lowered!\nFly there and engage ground operations.");
                }

                // Once both story-0 missions are done, every planet arrival points the player at
                // the star, which OnMyMouseDown unlocks under the same condition.
                if (tempusMissionComplete && carcereMissionComplete)
                {
                    UberFind.Find("UI Root (2D)", "SystemMessageLine").GetComponent<SystemMessageLine>().ShowMessageLine("Click the Star to access the sector map\nand leave this sector!");
                }
            }
        }
        else if (GUID == GalManager.STORY_1_GUID)
        {
            if (SectorManager.ID == GalManager.ID_ARC_ETERNAL)
            {
                bool starsyncMissionComplete = MissionStats.IsMissionComplete("Starsync");

                if (starsyncMissionComplete)
                {
                    UberFind.Find("UI Root (2D)", "SystemMessageLine").GetComponent<SystemMessageLine>().ShowMessageLine("Click the Star to access the sector map\nand leave this sector!");
                }
            }
        }

        // This runs after the story hints, so a shielded arrival always ends with the lock sound
        // and line whatever hint came before.
        if (pm.shielded)
        {
            AudioController.Play("planetShieldLocked");
            UberFind.Find("UI Root (2D)", "SystemMessageLine").GetComponent<SystemMessageLine>().ShowMessageLine("Planetary Shield [ff7f7f]LOCKED!");
        }
    }

    /// <summary>
    /// Builds the key list for a shielded planet, matched by display name. A source with one key is
    /// always shown in red. A source with several keys colours each one with an NGUI tag: red while
    /// the key is missing, green once it is held. For example, Chanson with only Ruine's key shows
    /// Choix and Defi red and Ruine green.
    /// </summary>
    private void ShowStorySystemMessageForPlanet(PlanetManager planet)
    {
        String message = "Planet is shielded. Keys needed from planet(s):\n";
        // Planets not in this chain get no list, though the generic lock line from
        // ArrivedAtPlanetStorySector still appears.
        if (planet.planetName == "Carcere")
        {
            ShowMessage(message + "[ff7f7f]Tempus");
        }
        else if (planet.planetName == "Far York")
        {
            ShowMessage(message + "[ff7f7f]Telos");
        }
        else if (planet.planetName == "Starsync")
        {
            ShowMessage(message + "[ff7f7f]Far York");
        }
        else if (planet.planetName == "Flick")
        {
            ShowMessage(message + "[ff7f7f]Seedet");
        }
        else if (planet.planetName == "Tiplex")
        {
            // Colours are computed from the same keys SetupStorySector checks for Tiplex, so the
            // list and the shield always agree.
            String part1 = ArtifactStats.GetData(Jojo_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part2 = ArtifactStats.GetData(Ormos_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part3 = ArtifactStats.GetData(Seedet2_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part4 = ArtifactStats.GetData(Flick_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            ShowMessage(message + "" + part1 + " Jojo," + part2 + " Ormos," + part3 + " Seedet," + part4 + " Flick");
        }
        else if (planet.planetName == "Choix")
        {
            ShowMessage(message + "[ff7f7f]Lemal");
        }
        else if (planet.planetName == "Ruine")
        {
            ShowMessage(message + "[ff7f7f]Lemal");
        }
        else if (planet.planetName == "Defi")
        {
            ShowMessage(message + "[ff7f7f]Lemal");
        }
        else if (planet.planetName == "Chanson")
        {
            String part1 = ArtifactStats.GetData(Choix_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part2 = ArtifactStats.GetData(Ruine_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part3 = ArtifactStats.GetData(Defi_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            ShowMessage(message + "" + part1 + " Choix," + part2 + " Ruine," + part3 + " Defi");
        }
        else if (planet.planetName == "Crosslaw")
        {
            ShowMessage(message + "[ff7f7f]Mistet");
        }
        else if (planet.planetName == "Vapen")
        {
            ShowMessage(message + "[ff7f7f]Crosslaw");
        }
        else if (planet.planetName == "Farbor")
        {
            String part1 = ArtifactStats.GetData(Otrav_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part2 = ArtifactStats.GetData(Meso_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            String part3 = ArtifactStats.GetData(Krig_ShieldKey) == null ? "[ff7f7f]" : "[7fff7f]";
            ShowMessage(message + "" + part1 + " Otrav," + part2 + " Meso," + part3 + " Krig");
        }
    }

    /// <summary>
    /// Replaces the shown system with the one named by guid. resetToSun puts the ship back at its
    /// start even if a target was restored. suppressWarpEntry skips the warp-in speed-up on
    /// arrival.
    /// </summary>
    public void FlyToSystem(string guid, bool resetToSun, bool suppressWarpEntry = false)
    {
        // The old objects and ship are destroyed first, so lookups and loading below see only the
        // new system's objects.
        ClearSystem();

        MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
        mdm.Hide();
        mdm.ClearMessages();

        UberFind.Find("UI Root (2D)", "HUDScores").GetComponent<NGUIFollower>().target = null;

        // Outside edit mode, My Sector shows only a system view with no ship and no objects, and
        // returns before the archived-transmissions button is updated.
        if (!GalManager.editMode && SectorManager.ID == GalManager.ID_MY_SECTOR)
        {
            GalManager.instance.ShowSystem();
            GUID = guid;

            SystemStats.SetSystemData(this);

            UberFind.Find("UI Root (2D)", "InfoBarSystemLabel").GetComponent<UILabel>().text = SectorManager.instance.currentStar.starName;

            Resources.UnloadUnusedAssets();
            return;
        }
        else
        {
            // The ship must exist before loading: the load restores its saved state, and the code
            // below reads ship.targetGalObj.
            GalShipManager.CreateShip(new Vector3(100, 0, 0));

            GalManager.instance.ShowSystem();
            GUID = guid;

            if (guid != "unset" && guid != string.Empty)
            {
                // The seed comes from the GUID alone, so revisiting a procedural system with no
                // save rebuilds the same layout.
                proceduralSeed = MD5.GetHashInt(guid);

                // story sector, alpha sector, or credits
                if (SectorManager.ID == GalManager.ID_ARC_ETERNAL || SectorManager.ID == GalManager.ID_ALPHA_SECTOR || SectorManager.ID == GalManager.ID_CREDITS)
                {
                    // The saved target GUID is read before the system file is loaded. It is looked
                    // up only afterwards, so the search runs over whatever objects the load has
                    // added to galObjects.
                    string currentShipGalGUID = null;
                    if (SaveGameManager.SystemDataExists())
                    {
                        // load the ship's target
                        currentShipGalGUID = SaveGameManager.GetSystemShipCurrentGalaxyObject();
                    }

                    SaveGameManager.LoadSystemInternal(GUID + "_system");
                    if (currentShipGalGUID != null)
                    {
                        ship.targetGalObj = GetGalObjectByGUID(currentShipGalGUID);
                    }
                }
                else
                {
                    // Other sectors prefer the player's saved copy of the system. Only when none
                    // exists is it generated, and in edit-mode My Sector it gets just a sun.
                    if (SaveGameManager.SystemDataExists())
                    {
                        SaveGameManager.LoadSystem();
                    }
                    // Create random system
                    else
                    {
                        CreateSystem(SectorManager.ID == GalManager.ID_MY_SECTOR);
                    }
                }

                // Shields are recomputed after loading because loading only reads them back from
                // the save; this brings them up to date with the artifacts collected since.
                if (SectorManager.ID == GalManager.ID_ARC_ETERNAL)
                {
                    SetupStorySector();
                }
            }
            else
            {
                // With no usable GUID the system is a radius-5 black sun with nothing orbiting it.
                sun = GalSunManager.CreateSun(new Vector3(0, 0, 0));
                (sun as GalSunManager).sunColor = Color.black;
                (sun as GalSunManager).radius = 5f;
            }

            // This repeats the same black-sun fallback in case the load or the generator left no
            // sun, so code that expects a sun always has one.
            if (sun == null)
            {
                Debug.Log("Null sun. Making a black hole");
                sun = GalSunManager.CreateSun(new Vector3(0, 0, 0));
                (sun as GalSunManager).sunColor = Color.black;
                (sun as GalSunManager).radius = 5f;
            }

            // A ship with no restored target, or a caller asking for a reset, is re-initialised
            // from scratch.
            if (resetToSun || ship.targetGalObj == null)
            {
                ship.BasicInit();
            }

            // A warp multiple of 100 makes the ship arrive at warp speed unless the caller
            // suppresses it.
            if (!suppressWarpEntry)
            {
                ship.warpMultiple = 100;
            }

            SystemStats.SetSystemData(this);

            UberFind.Find("UI Root (2D)", "InfoBarSystemLabel").GetComponent<UILabel>().text = SectorManager.instance.currentStar.starName;
            // The prelude replay button is offered only in the first story system of Arc Eternal.
            UberFind.Find("UI Root (2D)", "ReplayPreludeButton").SetActive(SectorManager.ID == GalManager.ID_ARC_ETERNAL && GUID == GalManager.STORY_0_GUID);

            Resources.UnloadUnusedAssets();
        }

        // Only the non-My-Sector path reaches here; the My Sector path returned early.
        HandleArchivedTransmissionsButton();
    }

    /// <summary>
    /// Plays the system's messages once per system. On the first visit the dialog opens and the
    /// archive button stays hidden; on later visits the dialog stays shut and the archive button
    /// appears. A system with no messages never shows the button.
    /// </summary>
    public void HandleArchivedTransmissionsButton()
    {
        MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
        if (mdm.messages.Count > 0)
        {
            // The shown flag is stored by system GUID, so each system plays its transmissions
            // automatically exactly once.
            if (!SystemStats.GetConversationShown(GUID))
            {
                mdm.currentMessage = 0;
                mdm.Show();
                SystemStats.SetConversationShown(GUID, true);
                NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArchivedTransmissions"), false);
            }
            else
            {
                NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArchivedTransmissions"), true);
            }
        }
        else
        {
            NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArchivedTransmissions"), false);
        }
    }

    /// <summary>
    /// Adds a planet for each world-editor folder that contains a save.cw3. Each planet is placed
    /// at the next free orbital spot, takes the folder name as both GUID and name, gets a random
    /// image index 0..31, and gets a radius derived from the map's tile area.
    /// </summary>
    private void SyncPlanetsInMySector()
    {
        string[] localMapGUIDs = FileManager.GetWorldEditorDirectories();

        foreach (string mapDir in localMapGUIDs)
        {
            string dirName = System.IO.Path.GetFileName(mapDir);

            // Folders without a saved map are skipped, so half-made editor entries produce no
            // planet.
            if (!File.Exists(FileManager.GetWorldEditorBaseDir() + dirName + "/save.cw3"))
            {
                continue;
            }

            float x = 0;
            float y = 0;
            // Each new planet is placed before the next search, because GetFreeSpot's check sees
            // planets already added to galObjects.
            Vector3 pos = GetFreeSpot();
            x = pos.x;
            y = pos.y;

            int planetImage;
            System.Random rand = new System.Random();
            planetImage = rand.Next(32);

            // read the width & height
            int worldTilesWide;
            int worldTilesHigh;
            SaveGameManager.PreLoadMission(out worldTilesWide, out worldTilesHigh, FileManager.GetWorldEditorBaseDir() + dirName + "/save.cw3");

            float radius;
            int totalArea = worldTilesWide * worldTilesHigh;
            float rad = PlanetManager.GetRadiusFromArea(totalArea);

            // The radius is clamped to 5..100, so a tiny map stays clickable and a huge one stays
            // on screen. For example, a computed radius of 3 becomes 5, and one of 140 becomes
            // 100.
            if (rad < 5)
            {
                rad = 5;
            }
            else if (rad > 100)
            {
                rad = 100;
            }

            radius = rad;

            PlanetManager planet = PlanetManager.CreatePlanet(new Vector3(x, y, 0));
            planet.GUID = dirName;
            planet.planetImage = planetImage;
            planet.planetName = dirName;
            planet.radius = radius;
        }
    }

    /// <summary>
    /// Splits at the last dot, keeping the dot in the extension. "map.cw3" gives "map" and ".cw3",
    /// "a.b.c" gives "a.b" and ".c", "map." gives "map" and an empty extension, and a name with no
    /// dot is returned unchanged with an empty extension.
    /// </summary>
    private string StripExtension(string s, out string extension)
    {
        if (s.Contains("."))
        {
            int i = s.LastIndexOf(".");

            string s1 = s.Substring(0, i);

            if (i < s.Length - 1)
            {
                extension = s.Substring((i));
            }
            else
            {
                extension = string.Empty;
            }

            return s1;
        }

        extension = string.Empty;
        return s;
    }

    /// <summary>
    /// Searches outward for a point no object is within R of. It starts at angle 0 on a ring of
    /// radius 120 and steps π/8 at a time, so each ring has 16 candidate points. After a full turn
    /// it moves out one R, to 160, 200 and so on. The hit is then snapped onto its orbit.
    /// </summary>
    private Vector3 GetFreeSpot()
    {
        float ang = 0;
        float dist = R * 3;
        float x = Mathf.Cos(ang) * dist;
        float y = Mathf.Sin(ang) * dist;

        while (NearPlanet(x, y))
        {
            ang += Mathf.PI / 8;

            // Because the angle resets to 0 after a full turn, every ring is tried from the same
            // bearing, on the positive x axis.
            if (ang >= Mathf.PI * 2)
            {
                ang = 0;
                dist += R;
            }

            x = Mathf.Cos(ang) * dist;
            y = Mathf.Sin(ang) * dist;
        }

        Vector3 toClicked = new Vector3(x, y, 0);
        Vector3 orbitalPos;
        // The search radii are already multiples of R, so snapping keeps the point on its ring.
        GetOrbitalSlot(toClicked, out orbitalPos, false);
        return orbitalPos;
    }

    /// <summary>
    /// Plain distance test against every object, the sun included. Points exactly R away count as
    /// free.
    /// </summary>
    private bool NearPlanet(float x, float y)
    {
        foreach (GalObjectManager gom in galObjects)
        {
            float dx = x - gom.transform.localPosition.x;
            float dy = y - gom.transform.localPosition.y;

            float dist = Mathf.Sqrt(dx * dx + dy * dy);

            if (dist < R)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only planets can be deleted this way; the sun under the mouse is ignored.
    /// </summary>
    public void DeletePlanetAtMouse()
    {
        GalObjectManager gom = GetGalObjectUnderMouse();
        if (gom != null && gom is PlanetManager)
        {
            gom.DestroyGal();
        }
    }

    public void DeletePlanet(PlanetManager ptd)
    {
        // The ship is sent to the sun first so that it is not left targeting the destroyed planet.
        if (currentGalObject == ptd)
        {
            ship.SetTarget(sun, true);
        }
        ptd.DestroyGal();
    }

    /// <summary>
    /// Adds a planet where the user clicked, snapped to the nearest orbit. The planet gets an empty
    /// GUID, the name "New Planet", a random image index 0..31 and a radius of 20..49.
    /// </summary>
    public PlanetManager CreatePlanetAtMouse()
    {
        Vector3 toClicked = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        float x = toClicked.x;
        float y = toClicked.y;

        float distToClicked = Mathf.Sqrt(x * x + y * y);

        // Clicks closer than 100 or farther than 940 from the sun make no planet and return null.
        // For example, a click at (600, 800) is 1000 away and is refused.
        if (distToClicked < 100 || distToClicked > 940)
        {
            return null;
        }

        Vector3 orbitalPos;
        // The planet is placed on the snapped orbital position, not the raw click. A click at
        // (300, 410), about 508 from the sun, lands on the 520 orbit.
        GetOrbitalSlot(toClicked, out orbitalPos, false);

        PlanetManager planet = PlanetManager.CreatePlanet(orbitalPos);
        planet.GUID = string.Empty;

        int planetImage;
        System.Random rand = new System.Random();
        planetImage = rand.Next(32);
        planet.planetImage = planetImage;

        planet.planetName = "New Planet";
        planet.radius = 20 + rand.Next(30);

        return planet;
    }

    public void ShowMessage(string message)
    {
        UberFind.Find("UI Root (2D)", "SystemMessage").GetComponent<SystemMessage>().ShowMessage(message);
    }

    /// <summary>
    /// Generates a system deterministically from proceduralSeed and saves it. The sun gets a colour
    /// and a radius of 20..44. Then 1..10 planets go on rings of radius 160, 200, 240 and so on,
    /// one of them chosen as the warp inhibitor. Any change to the order or number of rand draws
    /// here or in GetRandomSpotForPlanet changes every generated system.
    /// </summary>
    public void CreateSystem(bool onlySun = false)
    {
        // The generator is re-created from the seed on every call, so generating the same GUID
        // again repeats the same sequence.
        rand = new System.Random(SystemManager.proceduralSeed);

        sun = GalSunManager.CreateSun(new Vector3(0, 0, 0));
        (sun as GalSunManager).sunColor = BrightColor.GetRandomColor(rand);
        (sun as GalSunManager).radius = 20 + rand.Next(25);

        if (!onlySun)
        {
            // n is 1..10 planets, and the inhibitor index is 0..n-1, so exactly one planet is
            // always the inhibitor.
            int n = 1 + rand.Next(10);
            int warpInhibitorNum = rand.Next(n);

            for (int i = 0; i < n; ++i)
            {
                // Planet i sits on ring 160 + 40·i. With 10 planets the outermost ring is 520.
                Vector3 planetPos = GetRandomSpotForPlanet(160 + i * 40);
                PlanetManager planet = PlanetManager.CreatePlanet(planetPos);

                string guid = GUID + "_" + i;

                if (i == warpInhibitorNum)
                {
                    inhibitorPlanetGUID = guid;
                }

                planet.GUID = guid;

                planet.planetImage = rand.Next(32);
                planet.planetName = RandomPlanetName.GetName(guid);

                bool iip = i == warpInhibitorNum;
                // The radius comes from the size of the procedural map the planet will launch. The
                // inhibitor flag is passed too, since it can change that map's settings.
                ProceduralMap.Settings settings = ProceduralMap.GetSettingsForGUID(planet.GUID, iip);
                planet.radius = PlanetManager.GetRadiusFromArea(settings.mapWidth * settings.mapHeight);
            }
        }

        // The generated system is saved at once, so later visits load it through SaveGameManager
        // instead of regenerating it.
        SaveGameManager.SaveSystem();
    }

    /// <summary>
    /// Destroys all objects and the ship and drops the references, leaving an empty system for
    /// FlyToSystem to fill.
    /// </summary>
    private void ClearSystem()
    {
        // The set is copied to an array first, so DestroyGal can change galObjects without
        // breaking the enumeration.
        GalObjectManager[] gals = new GalObjectManager[galObjects.Count];

        int j = 0;
        foreach (GalObjectManager gom in galObjects)
        {
            gals[j] = gom;
            j++;
        }

        foreach (GalObjectManager gom in gals)
        {
            gom.DestroyGal();
        }

        if (ship != null)
        {
            ship.DestroyShip();
        }

        // sun and ship are cleared explicitly so that FlyToSystem's null checks see a fresh state.
        sun = null;
        ship = null;
    }

    /// <summary>
    /// Picks random angles on a fixed ring until a point is at least 100 from every existing
    /// object. It tries up to 10000 times and then returns the last point drawn, whether legal or
    /// not.
    /// </summary>
    private Vector3 GetRandomSpotForPlanet(int radius)
    {
        int tries = 0;
        Vector3 pos;

        float ang;
        do
        {
            ang = (float)rand.NextDouble() * 2 * Mathf.PI;
            pos = new Vector3(Mathf.Cos(ang) * radius, Mathf.Sin(ang) * radius, 0);
            ++tries;
        } while (!IsPlanetSpotLegal(pos) && tries < 10000);

        
        // Each attempt consumes one draw from the seeded generator, so the number of retries also
        // shapes the rest of the generated system.
        return pos;
    }

    /// <summary>
    /// Rejects points within 100 of any object. The sun at the origin never blocks CreateSystem's
    /// rings, because they start at 160.
    /// </summary>
    private bool IsPlanetSpotLegal(Vector3 pos)
    {
        foreach (GalObjectManager gom in galObjects)
        {
            float dx = gom.transform.localPosition.x - pos.x;
            float dy = gom.transform.localPosition.y - pos.y;

            float dist = Mathf.Sqrt(dx * dx + dy * dy);

            if (dist < 100)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs each active frame. Nothing is handled while the edit GUI is open. Otherwise it applies
    /// wheel and key zoom, key or edge panning, drag start and stop, the left-click action, hover
    /// tracking and drag movement, each suppressed while scores are shown.
    /// </summary>
    private void HandleKeyMouseInput()
    {
        float mouseWheelValue = Input.GetAxis("Mouse ScrollWheel");

        if (GalManager.instance.IsEditGUIVisible())
        {
            return;
        }

        // Wheel zoom works only when the input settings enable middle-button scrolling. Scrolling
        // up zooms in.
        if (InputManager.middleScroll && mouseWheelValue > 0 && !showScores)
        {
            ZoomIn();
        }
        else if (InputManager.middleScroll && mouseWheelValue < 0 && !showScores)
        {
            ZoomOut();
        }

        if (InputManager.GetKeyDown("ZoomMapOut") && !showScores)
        {
            ZoomOut();
        }
        else if (InputManager.GetKeyDown("ZoomMapIn") && !showScores)
        {
            ZoomIn();
        }

        // The pan step shrinks as the view zooms in and is truncated to an integer. For example, a
        // scroll value of 10 gives 10 units at zoom 1.25 but only (int)2.5 = 2 at zoom 0.5.
        int moveMapAmount = (int)(InputManager.keyboardScrollValue * (zoomLevel - 0.25f));
        int bumpMapAmount = (int)(InputManager.bumpScrollValue * (zoomLevel - 0.25f));

        if (!showScores)
        {
            if (InputManager.GetKey("MoveMapLeft") || BumpLeft())
            {
                // An edge bump takes priority over the key step when both apply. Each axis move is
                // clamped immediately, so the camera can't leave the background bounds.
                Camera.main.transform.Translate(BumpLeft() ? -bumpMapAmount : -moveMapAmount, 0, 0);
                Camera.main.transform.position = ensurePan(Camera.main.transform.position, zoomLevel);
            }

            if (InputManager.GetKey("MoveMapRight") || BumpRight())
            {
                Camera.main.transform.Translate(BumpRight() ? bumpMapAmount : moveMapAmount, 0, 0);
                Camera.main.transform.position = ensurePan(Camera.main.transform.position, zoomLevel);
            }

            if (InputManager.GetKey("MoveMapUp") || BumpUp())
            {
                Camera.main.transform.Translate(0, BumpUp() ? bumpMapAmount : moveMapAmount, 0);
                Camera.main.transform.position = ensurePan(Camera.main.transform.position, zoomLevel);
            }

            if (InputManager.GetKey("MoveMapDown") || BumpDown())
            {
                Camera.main.transform.Translate(0, BumpDown() ? -bumpMapAmount : -moveMapAmount, 0);
                Camera.main.transform.position = ensurePan(Camera.main.transform.position, zoomLevel);
            }
        }

        // Drag start and stop are ignored over NGUI widgets. A release over a widget therefore
        // leaves the drag running until the button is released elsewhere.
        if (Input.GetMouseButtonDown(1) && UICamera.hoveredObject == null)
        {
            OnMyRightMouseDown();
        }
        if (Input.GetMouseButtonUp(1) && UICamera.hoveredObject == null)
        {
            OnMyRightMouseUp();
        }

        if (Input.GetMouseButtonDown(2) && UICamera.hoveredObject == null)
        {
            OnMyMiddleMouseDown();
        }
        if (Input.GetMouseButtonUp(2) && UICamera.hoveredObject == null)
        {
            OnMyMiddleMouseUp();
        }

        // Left-click is not checked against UI here; GetGalObjectUnderMouse returns null over UI
        // instead, so clicks on widgets select nothing.
        if (Input.GetMouseButtonDown(0) && !showScores)
        {
            OnMyMouseDown();
        }

        // While scores are visible hover is cleared, which also lets planets resume orbiting.
        // Otherwise hover is re-picked unless the pointer is over UI while an object is already
        // hovered; in that case the old object stays hovered.
        if (showScores)
        {
            hoveredGalObject = null;
        }
        else if (hoveredGalObject == null || UICamera.hoveredObject == null)
        {
            hoveredGalObject = GetGalObjectUnderMouse();
        }

        // move the map around
        if (moveMapStart.x != float.MaxValue)
        {
            // The camera is moved by the offset between the current world point under the mouse
            // and the drag start, which keeps the grabbed point under the cursor as the mouse
            // moves.
            Vector3 mouseMovement = Camera.main.ScreenToWorldPoint(Input.mousePosition) - moveMapStart;
            MoveMap(Camera.main.transform.localPosition - mouseMovement);
        }
    }

    /// <summary>
    /// Edge scrolling works only in full screen, and only when the cursor sits on the outermost
    /// pixel column or row.
    /// </summary>
    private bool BumpLeft()
    {
        return Screen.fullScreen && Input.mousePosition.x == 0;
    }

    private bool BumpRight()
    {
        return Screen.fullScreen && Input.mousePosition.x == Screen.width - 1;
    }

    private bool BumpUp()
    {
        return Screen.fullScreen && Input.mousePosition.y == Screen.height - 1;
    }

    private bool BumpDown()
    {
        return Screen.fullScreen && Input.mousePosition.y == 0;
    }

    /// <summary>
    /// The right button starts a drag only when the input settings map it to map movement; the
    /// middle-button handlers follow the same rule for their own setting.
    /// </summary>
    private void OnMyRightMouseDown()
    {
        if (InputManager.rightClick == InputManager.MouseAction.MovesMap)
        {
            moveMapStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    private void OnMyRightMouseUp()
    {
        if (InputManager.rightClick == InputManager.MouseAction.MovesMap)
        {
            moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }

    private void OnMyMiddleMouseDown()
    {
        if (InputManager.middleClick == InputManager.MouseAction.MovesMap)
        {
            moveMapStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    private void OnMyMiddleMouseUp()
    {
        if (InputManager.middleClick == InputManager.MouseAction.MovesMap)
        {
            moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }

    /// <summary>
    /// Left-click on an object. A planet becomes the ship's target. The sun either becomes the
    /// target (My Sector) or opens the sector map, which is refused in the credits and, in the
    /// first story system, until both the Tempus and Carcere missions are done. Clicks on empty
    /// space do nothing.
    /// </summary>
    private void OnMyMouseDown()
    {
        Vector3 toClicked = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        GalObjectManager gom = GetGalObjectUnderMouse();

        if (gom != null)
        {
            // In My Sector the sun is an ordinary destination; elsewhere it is the exit to the
            // sector map.
            if (gom == sun)
            {
                if (SectorManager.ID == GalManager.ID_MY_SECTOR)
                {
                    ship.SetTarget(gom, false);
                    AudioController.Play("GalaxyWorldSelected");
                }
                else
                {
                    // must be in story or alpha
                    if (ship.warpGUID == null)
                    {
                        // This is reached only while the ship isn't warping (warpGUID is null);
                        // during a warp, sun clicks are ignored.
                        bool allowed = true;
                        if (SectorManager.ID == GalManager.ID_CREDITS)
                        {
                            AudioController.Play("EntryPointLocked");
                        }
                        else
                        {
                            // Only story system 0 of Arc Eternal locks warping, until both its
                            // missions are complete.
                            if (SectorManager.ID == GalManager.ID_ARC_ETERNAL && GUID == GalManager.STORY_0_GUID)
                            {
                                bool tempusMissionComplete = MissionStats.IsMissionComplete("Tempus");
                                bool carcereMissionComplete = MissionStats.IsMissionComplete("Carcere");
                                if (!tempusMissionComplete || !carcereMissionComplete)
                                {
                                    allowed = false;
                                }
                            }

                            if (allowed)
                            {
                                GalManager.instance.ShowSector();
                                AudioController.Play("GalaxyNavMapOpen");
                                SectorManager.instance.ScrollToCurrentStar(1.0f);
                            }
                            else
                            {
                                UberFind.Find("UI Root (2D)", "SystemMessageLine").GetComponent<SystemMessageLine>().ShowMessageLine("Warping currently locked!");
                                AudioController.Play("EntryPointLocked");
                            }
                        }
                    }
                }
            }
            else if (currentGalObject != gom)
            {
                // Clicking the object already selected as current does nothing, so the selection
                // sound isn't replayed.
                ship.SetTarget(gom, false);
                AudioController.Play("GalaxyWorldSelected");
            }
        }
    }

    /// <summary>
    /// Returns the planet or sun under the pointer, or null if the pointer is over an NGUI widget
    /// or over nothing. Objects are recognised by their GameObject name, "Planet" or "Sun".
    /// </summary>
    public GalObjectManager GetGalObjectUnderMouse()
    {
        if (UICamera.hoveredObject != null)
        {
            return null;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // collect ALL potential hits
        RaycastHit[] hits = Physics.RaycastAll(ray);

        // if nothing found, punt
        if (hits.Length == 0)
        {
            return null;
        }

        // return the first hit that is a planet or the sun
        foreach (RaycastHit hit in hits)
        {
            // RaycastAll returns hits in no guaranteed order, so when objects overlap the first
            // matching entry is returned, not necessarily the nearest one.
            if (hit.collider != null)
            {
                if (hit.collider.gameObject.name == "Planet" || hit.collider.gameObject.name == "Sun")
                {
                    return hit.collider.gameObject.GetComponent<GalObjectManager>();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Slider value 0 gives notch 16 (zoomed out), 1 gives notch 4 (zoomed in), and 0.5 gives notch
    /// 10, which is zoom 1.25.
    /// </summary>
    private void OnSliderChange(float value)
    {
        SetZoom((int)(16 - (value * 12)));
    }

    /// <summary>
    /// Places the camera and then clamps its world position, so every programmatic move respects
    /// the pan bounds.
    /// </summary>
    public void MoveMap(Vector3 position)
    {
        Camera.main.transform.localPosition = position;
        Camera.main.transform.position = ensurePan(Camera.main.transform.position, zoomLevel);
    }

    /// <summary>
    /// The visible world height is screenHeight * zoomLevel. For example, 800 pixels at zoom 1.25
    /// gives an orthographic size of 500, i.e. 1000 units. The integer halving drops half a pixel
    /// on odd heights.
    /// </summary>
    private void SetCameraSize(int screenHeight)
    {
        Camera.main.orthographicSize = (screenHeight / 2) * zoomLevel;
    }

    private void SetCameraSize()
    {
        SetCameraSize(Screen.height);
    }

    /// <summary>
    /// Clamps the notch to 4..16, derives zoomLevel as notch / 8 and re-clamps the camera position
    /// for the new view size.
    /// </summary>
    private void SetZoom(float z)
    {
        zoomNotch = z;
        if (zoomNotch < 4)
        {
            zoomNotch = 4;
        }
        if (zoomNotch > 16)
        {
            zoomNotch = 16;
        }

        zoomLevel = zoomNotch/8;
        Vector3 pos = ensurePan(Camera.main.transform.position, zoomLevel);

        Camera.main.gameObject.transform.position = pos;
    }

    /// <summary>
    /// Steps one notch in (not past 4) and moves the slider to match. For example, notch 10 becomes
    /// 9, giving zoom 1.125 and slider (16 - 9) / 12 ≈ 0.58.
    /// </summary>
    private void ZoomIn()
    {
        if (zoomNotch > 4)
        {
            zoomNotch--;
            zoomLevel = zoomNotch/8;
        }
        UISlider zs = UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>();
        string oldFunctionName = zs.functionName;
        // NGUI's UISlider sends its change message by function name. Clearing the name while the
        // value is set stops the slider from calling OnSliderChange back into SetZoom. The name is
        // restored afterwards.
        zs.functionName = null;
        zs.sliderValue = (16 - zoomNotch)/12f;
        zs.functionName = oldFunctionName;
    }

    /// <summary>
    /// Steps one notch out (not past 16), re-clamps the camera for the larger view, and updates the
    /// slider the same way ZoomIn does.
    /// </summary>
    private void ZoomOut()
    {
        if (zoomNotch < 16)
        {
            zoomNotch++;
            zoomLevel = zoomNotch / 8;
            Vector3 pos = ensurePan(Camera.main.transform.position, zoomLevel);

            Camera.main.gameObject.transform.position = pos;
        }

        UISlider zs = UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>();
        string oldFunctionName = zs.functionName;
        zs.functionName = null;
        zs.sliderValue = (16 - zoomNotch) / 12f;
        zs.functionName = oldFunctionName;
    }

    /// <summary>
    /// Clamps a camera position for a given zoom. On each axis, the camera is centred when the
    /// whole background fits in the view minus the menu margins. Otherwise the view may reach past
    /// the background only by a margin u plus the menu band. For a 1280×800 screen at zoom 1.25 the
    /// view is 1600×1000 and u is 37.5. The bottom edge then may not go below -1100, so target.y is
    /// clamped to (int)(-600) + 0.1 = -599.9.
    /// </summary>
    private Vector3 ensurePan(Vector3 target, float targetZoom)
    {
        float w = Screen.width * targetZoom;
        float h = Screen.height * targetZoom;

        float mw = GALAXY_BACKGROUND_WIDTH;
        float mh = GALAXY_BACKGROUND_HEIGHT;

        float left = target.x - w / 2;
        float right = target.x + w / 2;
        float top = target.y + h / 2;
        float bottom = target.y - h / 2;

        // The extra slack grows with zoom: 30 pixels' worth of world units.
        float u = 30 * targetZoom;

        BOTTOM_MENU_HEIGHT = 50;
        TOP_MENU_HEIGHT = 50;
        LEFT_MENU_HEIGHT = 50;
        RIGHT_MENU_HEIGHT = 50;

        // Both sides are divided by zoom, so the test compares in screen pixels. Centring happens
        // when 2000 / zoom ≤ screen height - 100. At zoom 2 a screen 1200 pixels high centres, and
        // one 1080 high does not.
        if (mh / targetZoom <= h / targetZoom - BOTTOM_MENU_HEIGHT - TOP_MENU_HEIGHT)
        {
             target.y = 0;
        }
        else if (bottom < -mh / 2 - u - BOTTOM_MENU_HEIGHT * targetZoom)
        {
            // Clamped coordinates are truncated to an integer and then shifted by 0.1 toward
            // positive values.
            target.y = (int)(-mh / 2 - u - BOTTOM_MENU_HEIGHT * targetZoom + h / 2) + 0.1f;
        }
        else if (top >= mh / 2 + TOP_MENU_HEIGHT * targetZoom + u)
        {
            target.y = (int)(mh / 2 + TOP_MENU_HEIGHT * targetZoom + u - h / 2) + 0.1f;
        }

        // The horizontal axis follows the same rules as the vertical one, using the screen width
        // and the left and right margins.
        if (mw / targetZoom <= w / targetZoom - LEFT_MENU_HEIGHT - RIGHT_MENU_HEIGHT)
        {
            target.x = 0;
        }
        else if (left < -mw / 2 - u - LEFT_MENU_HEIGHT * targetZoom)
        {
            target.x = (int)(-mw / 2 - u - LEFT_MENU_HEIGHT * targetZoom + w / 2) + 0.1f;
        }
        else if (right >= mw / 2 + RIGHT_MENU_HEIGHT * targetZoom + u)
        {
            target.x = (int)(mw / 2 + RIGHT_MENU_HEIGHT * targetZoom + u - w / 2) + 0.1f;
        }

        return target;
    }

    /// <summary>
    /// Sets zoomLevel directly without touching zoomNotch, so the notch and the slider can fall out
    /// of step with the camera.
    /// </summary>
    private void updateZoomCallback(float zoom)
    {
        zoomLevel = zoom;
    }

    /// <summary>
    /// Linear search of galObjects. It returns the first match in the set's order, or null when no
    /// object has that GUID.
    /// </summary>
    public GalObjectManager GetGalObjectByGUID(string guid)
    {
        foreach (GalObjectManager gom in galObjects)
        {
            if (gom.GUID == guid)
            {
                return gom;
            }
        }

        return null;
    }

    /// <summary>
    /// Starts the selected planet's mission. A shielded planet plays the locked sound and nothing
    /// more. If the planet has saved games, the load panel opens with its slots filled in;
    /// otherwise a fresh mission launches with no slot.
    /// </summary>
    public void StartMission()
    {
        GalObjectManager currGalObj = instance.currentGalObject;
        if (currGalObj is PlanetManager)
        {
            if ((currGalObj as PlanetManager).shielded)
            {
                AudioController.Play("EntryPointLocked");
                return;
            }

            string filename = string.Empty;
            // My Sector maps live in their world-editor folder. Other sectors keep saves in the
            // system directory, named after the planet GUID with no extension.
            if (SectorManager.ID == GalManager.ID_MY_SECTOR)
            {
                filename = FileManager.GetWorldEditorBaseDir() + (currGalObj as PlanetManager).GUID + "/save.cw3";
            }
            else
            {
                filename = FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + (currGalObj as PlanetManager).GUID;
            }

            // The base name is checked here, and SetSlotLabels appends the slot suffixes to the
            // same base.
            if (SaveGameManager.SaveGameExists(filename))
            {
                NGUITools.SetActive(UberFind.Find("UI Root (2D)", "LoadHUD"), true);
                SetSlotLabels(filename);
            }
            else
            {
                LaunchMission(string.Empty);
            }
        }
    }

    /// <summary>
    /// Fills the five load slots (auto and 0..3) from files named base + "-auto.cw3", "-0.cw3" and
    /// so on. A slot whose file has no write time gets a disabled button and the label "---";
    /// otherwise its button is enabled and the label shows the write time.
    /// </summary>
    public static void SetSlotLabels(string baseName)
    {
        string date = SaveGameManager.DataLastWriteTime(baseName + "-auto.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlotAutoButton").GetComponent<UIButton>().isEnabled = (date != null);
        UberFind.Find("UI Root (2D)", "SlotAutoLabel").GetComponent<UILabel>().text = (date == null) ? "---" : date;

        date = SaveGameManager.DataLastWriteTime(baseName + "-0.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot0Button").GetComponent<UIButton>().isEnabled = (date != null);
        UberFind.Find("UI Root (2D)", "Slot0Label").GetComponent<UILabel>().text = (date == null) ? "---" : date;

        date = SaveGameManager.DataLastWriteTime(baseName + "-1.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot1Button").GetComponent<UIButton>().isEnabled = (date != null);
        UberFind.Find("UI Root (2D)", "Slot1Label").GetComponent<UILabel>().text = (date == null) ? "---" : date;

        date = SaveGameManager.DataLastWriteTime(baseName + "-2.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot2Button").GetComponent<UIButton>().isEnabled = (date != null);
        UberFind.Find("UI Root (2D)", "Slot2Label").GetComponent<UILabel>().text = (date == null) ? "---" : date;

        date = SaveGameManager.DataLastWriteTime(baseName + "-3.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot3Button").GetComponent<UIButton>().isEnabled = (date != null);
        UberFind.Find("UI Root (2D)", "Slot3Label").GetComponent<UILabel>().text = (date == null) ? "---" : date;
    }

    /// <summary>
    /// Prepares the selected planet's mission for the Game scene and loads that scene. slot names
    /// the save to resume; empty means a fresh start. Credits and Alpha Sector always use
    /// procedural prep. Prospector Zone and Tormented Space do too, but also pass the inhibitor
    /// value. My Sector always uses Prep on its world-editor save. Any other sector uses Prep when
    /// a slot is given and ProceduralPrep otherwise.
    /// </summary>
    public void LaunchMission(string slot)
    {
        GalObjectManager currGalObj = instance.currentGalObject;
        if (currGalObj is PlanetManager)
        {
            if ((currGalObj as PlanetManager).shielded)
            {
                AudioController.Play("EntryPointLocked");
                return;
            }

            // The system, including the ship, is saved before leaving, so returning reloads the
            // same state.
            SaveGameManager.SaveSystem();

            if (SectorManager.ID == GalManager.ID_CREDITS)
            {
                string title = "Credits";
                GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + "credits.cw3", slot, null, null, "credits", title);

                StartCoroutine(LoadLevel("Game"));
            }
            else if (SectorManager.ID == GalManager.ID_ALPHA_SECTOR)
            {
                string title = "Alpha Sector : " + SectorManager.instance.currentStar.starName + " : " + (currGalObj as PlanetManager).planetName;
                GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + (currGalObj as PlanetManager).GUID + ".cw3", slot, null, null, (currGalObj as PlanetManager).GUID, title);

                StartCoroutine(LoadLevel("Game"));
            }
            else
            {
                string instaAvailable;
                // Only the inhibitor planet receives the system GUID as instaAvailable; every
                // other planet gets null.
                if (instance.inhibitorPlanetGUID == (currGalObj as PlanetManager).GUID)
                {
                    instaAvailable = instance.GUID;
                }
                else
                {
                    instaAvailable = null;
                }

                if (SectorManager.ID == GalManager.ID_PROSPECTOR_ZONE || SectorManager.ID == GalManager.ID_TORMENTED_SPACE)
                {
                    string titlePrefix = string.Empty;
                    if (SectorManager.ID == GalManager.ID_PROSPECTOR_ZONE)
                    {
                        titlePrefix = "Prospector Zone : ";
                    }
                    if (SectorManager.ID == GalManager.ID_TORMENTED_SPACE)
                    {
                        titlePrefix = "Tormented Space : ";
                    }
                    string title = titlePrefix + SectorManager.instance.currentStar.starName + " : " + (currGalObj as PlanetManager).planetName;
                    GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + (currGalObj as PlanetManager).GUID + ".cw3", slot, instaAvailable, null, (currGalObj as PlanetManager).GUID, title);
                }
                else if (SectorManager.ID == GalManager.ID_MY_SECTOR)
                {
                    string title = "My Sector : " + (currGalObj as PlanetManager).planetName;
                    GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorBaseDir() + (currGalObj as PlanetManager).GUID + "/save.cw3", slot, instaAvailable, null, title);
                }
                else
                {
                    string titlePrefix = string.Empty;
                    if (SectorManager.ID == GalManager.ID_ARC_ETERNAL)
                    {
                        titlePrefix = "Arc Eternal : ";
                    }
                    string title = titlePrefix + SectorManager.instance.currentStar.starName + " : " + (currGalObj as PlanetManager).planetName;
                    // Non-empty slots resume a saved file; an empty or null slot builds the map
                    // procedurally from the planet GUID.
                    if (slot != null && slot != string.Empty)
                    {
                        GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + (currGalObj as PlanetManager).GUID + ".cw3", slot, instaAvailable, null, title);
                    }
                    else
                    {
                        GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + (currGalObj as PlanetManager).GUID + ".cw3", slot, instaAvailable, null, (currGalObj as PlanetManager).GUID, title);
                    }
                }

                // The scene change is deferred through the coroutine so that the audio fade can
                // run first.
                StartCoroutine(LoadLevel("Game"));
            }
        }
    }

    /// <summary>
    /// Fades all audio over 0.3 s and waits 0.35 s, slightly longer, so the fade finishes before
    /// the level loads.
    /// </summary>
    IEnumerator LoadLevel(string level)
    {
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    /// <summary>
    /// Writes a System element as the document root containing the optional inhibitor "ip", a
    /// GalObjects list with one child per object, the ship, and the message dialog's messages when
    /// there are any. ReadXML reads the same layout.
    /// </summary>
    public XmlNode WriteXML(XmlDocument doc)
    {
        XmlElement system = doc.CreateElement("System");
        // Appending to the document itself makes System the root, so the document passed in must
        // be empty.
        doc.AppendChild(system);

        if (inhibitorPlanetGUID != null)
        {
            XMLHelper.WriteNode(system, "ip", inhibitorPlanetGUID);
        }

        XmlElement galobjs = XMLHelper.WriteNode(system, "GalObjects");
        foreach (GalObjectManager gom in galObjects)
        {
            gom.WriteXML(galobjs);
        }
        ship.WriteXML(system);

        MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
        // Messages are written only when there are some, which is why ReadXML treats a missing
        // Messages node as valid.
        if (mdm.messages.Count > 0)
        {
            mdm.WriteXML(system);
        }

        return system;
    }

    /// <summary>
    /// Rebuilds a system from the layout WriteXML produces. It expects the ship to exist and the
    /// old objects to be cleared, as FlyToSystem arranges before loading. A missing "ip" clears the
    /// inhibitor, and a missing Messages node leaves the dialog untouched.
    /// </summary>
    public void ReadXML(XmlDocument doc)
    {
        if (XMLHelper.NodeExists(doc.SelectSingleNode("/System"), "ip"))
        {
            inhibitorPlanetGUID = XMLHelper.ReadStringNode(doc.SelectSingleNode("/System"), "ip");
        }
        else
        {
            inhibitorPlanetGUID = null;
        }

        XmlNode galObjs = doc.SelectSingleNode("/System/GalObjects");

        // Each object is created at the origin and then positions itself from its node. Children
        // named anything other than Planet or Sun are skipped.
        foreach (XmlNode node in galObjs.ChildNodes)
        {
            if (node.Name == "Planet")
            {
                PlanetManager planet = PlanetManager.CreatePlanet(Vector3.zero);
                planet.ReadXML(node);
            }
            else if (node.Name == "Sun")
            {
                sun = GalSunManager.CreateSun(Vector3.zero);
                sun.ReadXML(node);
            }
        }

        // The ship is not created here; the existing ship reads its state from the GalShip node.
        ship.ReadXML(doc.SelectSingleNode("/System/GalShip"));

        XmlNode messages = doc.SelectSingleNode("/System/Messages");
        if (messages != null) // backwards compatibility
        {
            MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
            mdm.ReadXML(messages);
        }
    }

    public enum SystemType
    {
        PROCEDURAL, INTERNAL_LOAD, LOCAL_LOAD, REMOTE_LOAD
    }

    // The orbit (a multiple of R around the sun) nearest to a point: its radius, and the point moved onto it.
    public int GetOrbitalSlot(Vector3 pos, out Vector3 slotPos, bool unused)
    {
        // The nearest multiple of R is found by rounding. A point at (100, 75) is 125 away, 125 /
        // 40 = 3.125 rounds to 3, so it gets orbit 120 and is moved to (96, 72).
        float dist = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y);
        int radius = (int)(Mathf.Round(dist / R) * R);
        // A point exactly at the sun has no direction and maps to the origin, with radius 0.
        slotPos = dist > 0f ? new Vector3(pos.x / dist * radius, pos.y / dist * radius, 0f) : Vector3.zero;
        return radius;
    }
}
