/*
 * Runs the galaxy scene. Awake caps the frame rate, publishes the static instance, makes sure an
 * AudioController exists and builds the EditSystemGUI. Start then picks the opening view from
 * SectorManager.ID. ShowSystem and ShowSector flip the active flags of SystemManager and
 * SectorManager and show or hide the matching NGUI widgets under "UI Root (2D)", filling in
 * sector-specific totals. In edit mode, Update sends keys and mouse drags to SystemManager and
 * SectorManager, and OnGUI hands the edit-selection lists to EditSystemGUI.
 * GalObjectManager.editSelected fills those lists through the Add and Remove methods, so instance
 * must be set before any object changes its selection.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This object-level object controls planets, and more?? It's a catch-all for now.
/// </summary>
public class GalManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake and never cleared, so the most recently awakened GalManager is the one
	/// other scripts reach.
	/// </summary>
	public static GalManager instance;

	/// <summary>
	/// These mirror SectorManager's sector IDs under GalManager names, and each value is taken
	/// straight from SectorManager.
	/// </summary>
	public const int ID_ARC_ETERNAL = SectorManager.STORY_SECTOR;
	public const int ID_CREDITS = SectorManager.CREDITS_SECTOR;
	public const int ID_PROSPECTOR_ZONE = SectorManager.PROSPECTOR_SECTOR;
	public const int ID_TORMENTED_SPACE = SectorManager.TORMENTED_SECTOR;
	public const int ID_ALPHA_SECTOR = SectorManager.ALPHA_SECTOR;
	public const int ID_MY_SECTOR = SectorManager.MY_SECTOR;

	// The systems of the story sector (Arc Eternal), as its sector data names them.
	public const string STORY_0_GUID = "story_0";
	public const string STORY_1_GUID = "story_1";
	public const string STORY_2_GUID = "story_2";
	public const string STORY_3_GUID = "story_3";
	public const string STORY_4_GUID = "story_4";
	public const string STORY_5_GUID = "story_5";
	public const string STORY_6_GUID = "story_6";
	public const string STORY_7_GUID = "story_7";
	public const string STORY_8_GUID = "story_8";
    public static bool editMode
    {
        get
        {
            return false;
        }
    }

	/// <summary>
	/// Prefab that Awake instantiates only when the scene has no object named AudioController.
	/// </summary>
	public GameObject audioControllerRef;
	
	public GUISkin skin;
	public Texture2D brightColorTexture;
	
	Vector3 savedCameraPosition;
	float savedCameraZoom = 99f;
	
    public EditSystemGUI editSystemGUI;

    /// <summary>
    /// Drag targets held while the m key is down; starToDrag is cleared on release, which also
    /// saves the system.
    /// </summary>
    GalObjectManager planetToDrag;
    StarManager starToDrag;
    /// <summary>
    /// Edit selections handed to EditSystemGUI in OnGUI; they change only through the Add and
    /// Remove methods below, and Add skips duplicates.
    /// </summary>
    List<GalObjectManager> selectedGalObjects = new List<GalObjectManager>();
	List<StarManager> selectedStars = new List<StarManager>();
    float doubleClickStart = -1f;
    /// <summary>
    /// Set by SetMessageDialogManagerReference and nulled by ClearMessageDialogManagerReference;
    /// passed to EditSystemGUI as it stands, null included.
    /// </summary>
    MessageDialogManager mdm;

    /// <summary>
    /// Makes IsEditGUIVisible report an open edit panel even when nothing is selected.
    /// </summary>
    public bool showWorldEditorDialog;

    public StartHereManager startHereIndicator;

    #region mono
    void Awake()
    {
        //----------------------
        // try to create a synched max 30fps setting
        if( GameSettings.vsyncWhenPossible && Screen.currentResolution.refreshRate == 60 )
        {
            // 60 Hz
            QualitySettings.vSyncCount = 2; // 30fps
        }
        else
        {
            QualitySettings.vSyncCount = 0;//dont rely on sync
        }
        // On a 60 Hz display with vsync allowed, vSyncCount 2 presents every second refresh, which
        // gives 30 fps. Unity ignores targetFrameRate while vSyncCount is nonzero, so this cap
        // only takes effect on the vsync-off path.
        Application.targetFrameRate = 30;
        //----------------------

        instance = this;

        InfoPanel.ClearQueuedMessages();

        // add AudioController if there is none to use
        if( GameObject.Find( "AudioController" ) == null )
        {
            // The clone gets the exact name the Find above looks for, so a later check by that
            // name matches it instead of spawning a second controller.
            GameObject audioController = (GameObject)Instantiate( audioControllerRef );
            audioController.name = "AudioController";
        }

        editSystemGUI = new EditSystemGUI();
	}

	void Start()
	{
		AudioController.PlayMusic( "Space-Music" );
		
		EffectManager.CleanUp();
		
		// Load the GAL first time we show sector 0
		if( SectorManager.ID == 0 ) 
		{
			// Sector 0 opens on the sector map, zoomed to 8 and scrolled to the current star.
			// ShowSector runs first, so SectorManager is active before its zoom, slider and scroll
			// are set.
			ShowSector();
			SectorManager.instance.SetZoom(8.0f);
			SectorManager.instance.SetSlider();
            SectorManager.instance.ScrollToCurrentStar(0f);
		}
		else 
		{
			// Any other sector ID opens directly on the system view.
			ShowSystem();
		}
		
		// don't want the orbit circle to show up from the start
		if( SystemManager.instance.sun != null ) 
		{
            (SystemManager.instance.sun as GalSunManager).ShowOrbitCircle(false, 0);
		}
	}

    void Update()
    {
        // Runs every frame, whether or not edit mode is on.
        EffectManager.EffectsUpdate();

        if (editMode)
        {
            HandleInteraction();

            if (!IsEditGUIVisible())
            {
                // DEBUG
                Vector3 dirvec;
                // The slot under the mouse picks which orbit circle the sun shows as a placement
                // preview while no edit panel is open.
                int slot = SystemManager.instance.GetOrbitalSlot(Camera.main.ScreenToWorldPoint(Input.mousePosition), out dirvec, false);
                
                // show placement orbital 
                (SystemManager.instance.sun as GalSunManager).ShowOrbitCircle(true, slot);
            }
            else
            {
                (SystemManager.instance.sun as GalSunManager).ShowOrbitCircle(false, 0);
            }
        }
        else
        {
        }
    }

    void OnGUI()
    {
        if (editMode)
        {
            // Passes the lists themselves rather than copies, so EditSystemGUI sees selection
            // changes made earlier in the frame.
            editSystemGUI.OnGUI(selectedGalObjects, selectedStars, mdm, showWorldEditorDialog);
        }
    }
    #endregion//mono

    #region public/shared
    /// <summary>
    /// True when any object or star is edit-selected or the world editor dialog flag is set; Update
    /// uses it to hide the placement orbit circle.
    /// </summary>
    public bool IsEditGUIVisible()
    {
        return (this.selectedGalObjects!=null && this.selectedGalObjects.Count>0)
               || (this.selectedStars!=null && this.selectedStars.Count>0)
               || this.showWorldEditorDialog;
    }
    #endregion//public/shared
    #region private/protected

    // for systems
    Vector3 GetPos( int num, int maxNum ) 
	{
		// Places slot num on concentric rings around the centre. Ring i holds ringMaxNum[i] slots,
		// starts at angle ringStart[i] and has radius 120 + 80·i. maxNum, the total count, spreads
		// a partly filled ring evenly.
		float[] ringStart = new float[] {
			0f, 			// 0 to 1
			Mathf.PI / 2,  	// 2 or 3
			Mathf.PI * 4 / 3,  	// 4
			Mathf.PI * 3 / 4,  	// 5 to 8
			Mathf.PI / 2  	// 9 to 16
		};
		
		int[] ringMaxNum = new int[] {
			2, 	// 0 or 1
			3, 	// 2 or 3
			4, 	// 4
			8, 	// 5 to 12
			16 	// 9 to 24
		};
		
		// Running totals of ring capacity, {2, 5, 9, 17, 33}; ultraMaxMax[i] is the first slot
		// number past ring i.
		int[] ultraMaxMax = new int[ringMaxNum.Length];
		for( int i = 0; i < ringMaxNum.Length; i++ )
		{
			if( i > 0 )
			{
				ultraMaxMax[i] = ultraMaxMax[i - 1] + ringMaxNum[i];
			}
			else
			{
				ultraMaxMax[i] = ringMaxNum[i];
			}
		}
		
		// figure out which ring we're in
		int ring = 0;
		// Picks the first ring whose running total exceeds num. A num of 33 or more matches no
		// ring, so ring stays 0.
		for( int i = 0; i < ultraMaxMax.Length; i++ )
		{
			if( num < ultraMaxMax[i] )
			{
				ring = i;
				break;
			}
		}
		
		// what is the max number for this ring?
		int thisMaxNum = maxNum - (ring > 0 ? ultraMaxMax[ring - 1] : 0);
		
		// do this to keep planets from moving around when getting "positioned"
		if( thisMaxNum > ringMaxNum[ring] ) 
		{
			thisMaxNum = ringMaxNum[ring];
		}
		
		// Position within the ring, counted from the ring's first slot.
		int whichNum = num - (ring > 0 ? ultraMaxMax[ring - 1] : 0);
		
		// Example: num 3 and maxNum 6 give ring 1 (3 < 5) and thisMaxNum 6 − 2 = 4, capped to 3.
		// whichNum is 1, the angle is π/2 + 2π/3 = 7π/6 and the distance is 200, so the result is
		// about (−173.2, −100, 0).
		float angle = ringStart[ring] + whichNum * ( Mathf.PI * 2 / thisMaxNum );
		
		float distance = 120 + ring * 80;
		
		return new Vector3( Mathf.Cos( angle ) * distance, Mathf.Sin( angle ) * distance, 0f );
	}
	
	
    // ==============    
	void HandleInteraction() 
	{
        // stuff in update is editor-specific

        // quit game
        if (InputManager.GetKeyDown("ExitGame"))
        {
            // Returns at once, so no other key or drag is handled in the frame the game quits.
            Application.Quit();
            return;
        }

        if( Input.GetKeyDown( ";" ) )
        {
        }
        else if( Input.GetKeyDown( "s" ) )
        {
            // hack way to get back to the sun
            SystemManager.instance.ship.SetTarget( SystemManager.instance.sun, true );
        }
        else if (Input.GetKeyDown("c"))
        {
            // The c key creates a planet at the mouse in the system view and a star in the sector
            // view; w creates a star only in the sector view, passing true instead of false.
            if (!SectorManager.instance.active)
            {
                // create planet
                SystemManager.instance.CreatePlanetAtMouse();
            }
            else
            {
                // create star
                SectorManager.instance.CreateStarAtMouse(false);
            }
        }
        else if (Input.GetKeyDown("w"))
        {
            if (SectorManager.instance.active)
            {
                // create star
                SectorManager.instance.CreateStarAtMouse(true);
            }
        }
        else if (Input.GetKeyDown("x"))
        {
            if (!SectorManager.instance.active)
            {
                // delete planet
                SystemManager.instance.DeletePlanetAtMouse();
            }
            else
            {
                // delete star
                SectorManager.instance.DeleteStarAtMouse();
            }
        }
        else if( Input.GetKeyDown( "e" ) )
        {
            StarManager sm = SectorManager.instance.GetStarUnderMouse();
            
            // Clears the flag on every star before flagging the one under the mouse, so this key
            // leaves at most one star flagged; the clear runs even when no star is under the
            // mouse.
            if( selectedStars.Count > 0 ) 
            {
                ClearSelectedStars();
            }
            
            // let the user know the star has been selected
            if( sm != null )
            {
                sm.editSelected = true;
            }
        }

        if (Input.GetKey("m"))
        {
            StarManager sm = SectorManager.instance.GetStarUnderMouse();
            if (sm != null)
            {
                starToDrag = sm;
            }
        }
        else
        {
            // starToDrag is still set only on the first frame after m is released, so the system
            // is saved once per drag rather than every frame.
            if (starToDrag != null) SaveGameManager.SaveSystem();
            starToDrag = null;
        }

        // move planet with mouse
        if (!SectorManager.instance.active)
        {
            // get mouse position
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // if we haven't got a planet to drag, see if there is one under the mouse
            if (Input.GetKey("m"))
            {
                // Only a PlanetManager can be dragged; any other object under the mouse is
                // ignored.
                GalObjectManager gom = SystemManager.instance.GetGalObjectUnderMouse();
                if (gom != null)
                {
                    if (gom is PlanetManager)
                    {
                        planetToDrag = gom;
                    }
                }
            }


            if (planetToDrag != null)
            {
                // default orbital slot if no other matched
                Vector3 slotDir;
                SystemManager.instance.GetOrbitalSlot(mousePos, out slotDir, false);

                // A zero x and y from GetOrbitalSlot means no slot matched, so the planet stays
                // put; otherwise the slot vector becomes its local position.
                if (slotDir.x != 0 || slotDir.y != 0)
                {
                    (planetToDrag as PlanetManager).orbitalDistance = 0f;
                    planetToDrag.transform.localPosition = slotDir;
                }
            }

            if (!Input.GetKey("m"))
            {
                // Cleared after the move, so the frame in which m is released still snaps the
                // planet once more.
                planetToDrag = null;
            }
        }
        else
        {
            // Converts through the sector camera so the mouse maps into the sector's coordinates.
            Vector3 mousePos = SectorManager.instance.sectorCamera.ScreenToWorldPoint(Input.mousePosition);
            if (starToDrag != null)
            {
                // The star keeps its own z and follows the mouse in x and y; its links are dropped
                // and rebuilt each frame so they track the new position.
                starToDrag.transform.localPosition = new Vector3(mousePos.x, mousePos.y, starToDrag.transform.localPosition.z);
                starToDrag.DisconnectFromNeighbors();
                starToDrag.ConnectToNeighbors();
            }
        }
    }
    #endregion//private/protected
    #region public
    // clear selected Objects
    public void ClearSelectedGalObjects()
    {
        // Only clears each object's flag; the editSelected setter then calls
        // RemoveEditSelectedUnit, and that is how selectedGalObjects empties.
        foreach( GalObjectManager gom in SystemManager.instance.galObjects )
        {
            gom.editSelected = false;
        }
    }

	// clear selected Stars
    public void ClearSelectedStars()
    {
        // Clears the flag on every sector star; selectedStars itself changes only through
        // AddEditSelectedStar and RemoveEditSelectedStar.
        foreach( StarManager sm in SectorManager.instance.stars )
        {
            sm.editSelected = false;
        }
	}

    public void SetMessageDialogManagerReference()
    {
        // Cached here so that OnGUI can pass the dialog to EditSystemGUI.
        this.mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
    }

    public void ClearMessageDialogManagerReference()
    {
        this.mdm = null;
    }

   // Called by EditSystemGUI when editing with galObject with edit cursor
    public void AddEditSelectedUnit( GalObjectManager gom )
    {
        // The Contains guard keeps each object listed once, even when its setter runs with true
        // repeatedly.
        if( !selectedGalObjects.Contains( gom ) )
        {
            selectedGalObjects.Add( gom );
        }
    }
    
    public void RemoveEditSelectedUnit( GalObjectManager gom )
    {
        // Removing an object that is not listed leaves the list unchanged.
        selectedGalObjects.Remove( gom );
    }
    
    public void AddEditSelectedStar( StarManager sm )
    {
        // DEBUG
        Debug.Log("AddEditSelectedStar : " + sm );
        
        if( !selectedStars.Contains( sm ) )
        {
        // DEBUG
        Debug.Log("AddEditSelectedStar. actually added" );
        
            selectedStars.Add( sm );
        }
    }
    
    public void RemoveEditSelectedStar( StarManager sm )
    {
        selectedStars.Remove( sm );
    }

    public void ShowSystem()
    {
        // Deactivates the sector view before activating the system view; ShowSector does the
        // reverse.
        SectorManager.instance.active = false;
        SystemManager.instance.active = true;
        SystemManager.instance.currentGalObject = SystemManager.instance.currentGalObject;

		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "CloseSectorButton"), false );
		// Sector 999 hides the system zoom controls and the orbiting-planets checkbox.
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "ZoomLabels"), SectorManager.ID != 999 );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "ZoomSlider"), SectorManager.ID != 999 );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "SectorZoomLabels"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "SectorZoomSlider"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "ScrollCurrentStarButton"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "SectorInstructionsLabel"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "Sector0InstructionsLabel"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "SectorGrayBar"), false );

		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "MainMenuButton"), true );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "InfoBarSystemLabel"), true );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "InfoBarSystemBackground"), true );

		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "OrbitingPlanetsCheckbox"), SectorManager.ID != 999 );
		// Resyncs the checkbox with GameSettings.orbitingPlanets each time the view opens.
		UberFind.Find("UI Root (2D)", "OrbitingPlanetsCheckbox").GetComponent<UICheckbox>().isChecked = GameSettings.orbitingPlanets;

        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "EditControls"), editMode);

        // Sector 100 shows artifact totals and sector 200 shows the inhibitor total; every other
        // sector hides both panels.
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArtifactTotals"), SectorManager.ID == 100);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SystemTotals"), SectorManager.ID == 200);

        // update totals
        if (SectorManager.ID == 100)
        {
            // Each count covers sector 100 and one prospector artifact type, and each goes to its
            // own label.
            int type0Total = ArtifactStats.GetArtifactCount( 100, ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0 );
			int type1Total = ArtifactStats.GetArtifactCount( 100, ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1 );
			int type2Total = ArtifactStats.GetArtifactCount( 100, ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE2 );

            UberFind.Find("UI Root (2D)", "ArtifactType0Total").GetComponent<UILabel>().text = type0Total.ToString();
            UberFind.Find("UI Root (2D)", "ArtifactType1Total").GetComponent<UILabel>().text = type1Total.ToString();
            UberFind.Find("UI Root (2D)", "ArtifactType2Total").GetComponent<UILabel>().text = type2Total.ToString();
        }
        else if (SectorManager.ID == 200)
        {

            // InhibitedManager takes the sector as the string "200".
            int inhibitorCount = InhibitedManager.GetInhibitedCount("200");
            UberFind.Find("UI Root (2D)", "InhibitorTotal").GetComponent<UILabel>().text = inhibitorCount.ToString();
        }

        SystemManager.instance.HandleArchivedTransmissionsButton();
    }

    public void ShowSector()
    {
        SystemManager.instance.active = false;
        SectorManager.instance.active = true;

		// The close button is hidden only on sector 0.
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "CloseSectorButton"), SectorManager.ID != 0 );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "ZoomLabels"), false );
		NGUITools.SetActive( UberFind.Find("UI Root (2D)", "ZoomSlider"), false );
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SectorZoomLabels"), true);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SectorZoomSlider"), true);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ScrollCurrentStarButton"), true);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SectorInstructionsLabel"), true);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "Sector0InstructionsLabel"), true);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SectorGrayBar"), true);

        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "MainMenuButton"), false);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "InfoBarSystemLabel"), false);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "InfoBarSystemBackground"), false);
        // The checkbox value is set before the widget is hidden, just as ShowSystem sets it after
        // showing it.
        UberFind.Find("UI Root (2D)", "OrbitingPlanetsCheckbox").GetComponent<UICheckbox>().isChecked = GameSettings.orbitingPlanets;
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "OrbitingPlanetsCheckbox"), false);
        bool showSector0Instructions = SectorManager.ID == 0;
        // The label's GameObject is activated above for every sector, but its UILabel renders only
        // on sector 0.
        UberFind.Find("UI Root (2D)", "Sector0InstructionsLabel").GetComponent<UILabel>().enabled = showSector0Instructions;
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "EditControls"), false);

        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArtifactTotals"), false);
        NGUITools.SetActive(UberFind.Find("UI Root (2D)", "SystemTotals"), false);
	    NGUITools.SetActive(UberFind.Find("UI Root (2D)", "ArchivedTransmissions"), false);

        // The start-here marker shows only in sector 1, when the current system GUID is "story_0"
        // (the value of STORY_0_GUID) and mission "Telos" is not complete.
        this.startHereIndicator.gameObject.SetActiveRecursively(
            SectorManager.ID == 1 && SystemManager.instance.GUID == "story_0" && !MissionStats.IsMissionComplete("Telos"));
    }
    #endregion//public
}
