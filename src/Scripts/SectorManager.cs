/*
 * Runs the galaxy sector map as a single live instance. On wake it picks a sector by the static
 * ID: it either loads saved or built-in data or generates stars, then asks SystemManager to fly to
 * the current star. While active, each frame reads keyboard, wheel, screen-edge and drag input to
 * pan and zoom an orthographic camera. It also draws crosshairs, marks a route toward the hovered
 * star and handles clicks that warp, open the system view or jump sectors through a "Gal" scene
 * reload. Stars and the current star are written to and read from a "Sector" XML document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class SectorManager : MonoBehaviour
{
	public const int STORY_SECTOR = 1;
	public const int CREDITS_SECTOR = 5;
	public const int PROSPECTOR_SECTOR = 100;
	public const int TORMENTED_SECTOR = 200;
	public const int ALPHA_SECTOR = 500;
	public const int MY_SECTOR = 999;
	public const int COLONIAL_SECTOR = 1000;
	/// <summary>
	/// SPACE_WIDTH and SPACE_HEIGHT bound generated coordinates: rng.Next(1000) - 500 yields -500
	/// to 499 on each axis.
	/// </summary>
	public const int SPACE_WIDTH = 1000;
	public const int SPACE_HEIGHT = 1000;
	/// <summary>
	/// Smallest allowed center-to-center distance between stars in generated layouts; StarTooClose
	/// rejects any point nearer than this.
	/// </summary>
	public const int MIN_STAR_DISTANCE = 35;

	/// <summary>
	/// Set in Awake to the most recently woken SectorManager; nothing here clears it.
	/// </summary>
	public static SectorManager instance;
	/// <summary>
	/// Read once in Awake to skip the warp when flying to the current star, then reset to false, so
	/// setting it affects only the next sector load.
	/// </summary>
	public static bool suppressWarp;

	/* Public Members */
	public Camera sectorCamera;
	/// <summary>
	/// Static, so the value set before loading the "Gal" scene is what Awake reads in the new
	/// instance. 0 builds the fixed hub sector; 1, 5 and 500 load built-in sector data; any other
	/// value loads saved data or generates a seeded random sector.
	/// </summary>
	[NonSerialized]
	public static int ID;
	/// <summary>
	/// Nothing here adds to this list directly; the generators and ReadXML read it right after
	/// StarManager.CreateStar calls, and generated sectors treat stars[0] as the starting star.
	/// </summary>
	[NonSerialized]
	public List<StarManager> stars = new List<StarManager>();
	/// <summary>
	/// Zoom step kept between 4 and 16; each zoom method sets zoomLevel to zoomNotch / 8, so the
	/// default 10 gives 1.25, the same as _zoomLevel's starting value.
	/// </summary>
	public float zoomNotch = 10;

	/* Private Members */
	public VectorLine crossHairs;
	/// <summary>
	/// The hovered star for which path indicators are currently drawn; null means no route is
	/// marked, which makes the next hover rebuild one.
	/// </summary>
	private StarManager pathIndicatorStar;
	private System.Random rand;
	/// <summary>
	/// float.MaxValue in x means no drag is in progress; a right or middle press set to move the
	/// map stores the world point under the cursor here, and the matching release restores the
	/// marker.
	/// </summary>
	private Vector3 moveMapStart =  new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
	private StarManager _currentStar;
	private float _zoomLevel = 1.25f;
	private bool _active;
	private StarManager _hoveredStar;
	
	/// <summary>
	/// Setting clears currentLocation on every listed star before flagging the new one, so at most
	/// one listed star carries the flag; assigning null leaves none flagged.
	/// </summary>
	public StarManager currentStar
	{
		get
		{
			return _currentStar;
		}
		set
		{
			_currentStar = value;
			foreach( StarManager s in stars )
			{
				s.currentLocation = false;
			}
			
			if (_currentStar != null)
			{
				_currentStar.currentLocation = true;
			}
		}
	}
	
	/// <summary>
	/// Toggles the camera and the whole GameObject tree. Crosshairs are hidden here only when
	/// turning off; Update shows them again when the cursor is over the map. Each star is refreshed
	/// on activation.
	/// </summary>
	public bool active
	{
		get
		{
			return _active;
		}
		set
		{
			_active = value;
			
			sectorCamera.enabled = _active;
			
			if (crossHairs != null && !_active)
			{
				crossHairs.active = false;
			}
			
			gameObject.SetActiveRecursively(_active);
			
			if (_active)
			{
				foreach( StarManager s in stars )
				{
					s.Refresh();
				}
			}
		}
	}
	
	/// <summary>
	/// Clears hovered on the old star only when a different star or null replaces it, so hovering
	/// the same star every frame does not toggle its flag.
	/// </summary>
	private StarManager hoveredStar
	{
		get
		{
			return _hoveredStar;
		}
		set
		{
			if (_hoveredStar != null && _hoveredStar != value)
			{
				_hoveredStar.hovered = false;
			}

			_hoveredStar = value;

			if (_hoveredStar != null)
			{
				_hoveredStar.hovered = true;
			}
		}
	}
	
	/// <summary>
	/// Every assignment recomputes the camera's orthographic size.
	/// </summary>
	public float zoomLevel
	{
		get
		{
			return _zoomLevel;
		}
		set
		{
			_zoomLevel = value;
			SetCameraSize();
		}
	}
	
	private void Awake()
	{
		instance = this;
		// True only when the sector was just generated rather than loaded; it is passed to
		// FlyToSystem.
		bool warpAfterLoad = false;
		
		// For the three built-in sectors, the saved current-star GUID is read before
		// LoadSectorInternal replaces the stars, then matched against the loaded ones. When a GUID
		// was saved, the lookup result, possibly null, overwrites whatever current star the load
		// set.
		if (ID == STORY_SECTOR)
		{
			string xstar = null;
			if (SaveGameManager.SectorDataExists())
			{
				xstar = SaveGameManager.GetSectorCurrentStar();
			}
			
			SaveGameManager.LoadSectorInternal("story_sector");
			
			if (xstar != null)
			{
				currentStar = GetStarByGUID(xstar);
			}
		}
		else if (ID == ALPHA_SECTOR)
		{
			string xstar = null;
			if (SaveGameManager.SectorDataExists())
			{
				xstar = SaveGameManager.GetSectorCurrentStar();
			}
			
			SaveGameManager.LoadSectorInternal("alpha_sector");
			
			if (xstar != null)
			{
				currentStar = GetStarByGUID(xstar);
			}
		}
		else if (ID == CREDITS_SECTOR)
		{
			string xstar = null;
			if (SaveGameManager.SectorDataExists())
			{
				xstar = SaveGameManager.GetSectorCurrentStar();
			}
			
			SaveGameManager.LoadSectorInternal("credits_sector");
			
			if (xstar != null)
			{
				currentStar = GetStarByGUID(xstar);
			}
		}
		else if (ID != 0 && SaveGameManager.SectorDataExists())
		{
			// Any other nonzero ID with saved data restores it. ID 0 never reaches here, so the
			// hub sector is rebuilt on every load.
			SaveGameManager.LoadSector();
		}
		else
		{
			if (ID == ALPHA_SECTOR)
			{
				CreateAlphaSector();
			}
			else if (ID == MY_SECTOR)
			{
				CreateMySector();
			}
			else if (ID != 0)
			{
				// Any remaining nonzero ID without saved data gets a layout seeded by that ID.
				CreateRandomSector();
			}
			else
			{
				CreateSector0();
			}
			
			warpAfterLoad = true;
		}
	
		if (currentStar != null)
		{
			// The warp is skipped when suppressWarp was set or in the hub sector 0.
			SystemManager.instance.FlyToSystem( currentStar.GUID, warpAfterLoad, suppressWarp || ID == 0 );
		}
		
		suppressWarp = false;

		Vector3[] points = new Vector3[4];
		// Four points with LineType.Discrete form two separate segments, one vertical and one
		// horizontal, which Update repositions each frame.
		crossHairs = new VectorLine("SectorManager_Crosshairs", points, new Color(0.8f,0.8f,0.8f, 0.2f), null, 1, LineType.Discrete, Joins.Weld);
		crossHairs.active = active;
		// Layer 11 matches the layer Update assigns to the crosshair object.
		VectorLine.vectorLayer = 11;
	}
	
	private void Start()
	{
	}

	private void Update()
	{
		if (active)
		{
			HandleKeyMouseInput();
			
			// Crosshairs show only while the cursor's world point lies within the background's
			// width and height centered on the origin. Each line reaches ±10000 at z -100, so it
			// spans the view at any zoom.
			Vector3 mouseLoc = sectorCamera.ScreenToWorldPoint(Input.mousePosition);
			float galwidth = SectorBackgroundManager.width;
			float galheight = SectorBackgroundManager.height;
			
			// Don't display the cross hairs if mouse is out of bounds
			if( mouseLoc.x >= -galwidth/2f 
				&& mouseLoc.x <= galwidth/2 
				&& mouseLoc.y >= -galheight/2 
				&& mouseLoc.y <= galheight/2 )
			{
				crossHairs.active = true;
				crossHairs.points3[0] = new Vector3( mouseLoc.x, -10000, -100 );
				crossHairs.points3[1] = new Vector3( mouseLoc.x, 10000, -100 );
				crossHairs.points3[2] = new Vector3( -10000, mouseLoc.y, -100 );
				crossHairs.points3[3] = new Vector3( 10000, mouseLoc.y, -100 );
				crossHairs.vectorObject.layer = 11;
				
				crossHairs.Draw3D();
			}	
			else
			{
				crossHairs.active = false;
			}
		}
	}
	
	private void LateUpdate()
	{
	}
	
	private void PositionCamera()
	{
		sectorCamera.transform.position = new Vector3( 0, 0, sectorCamera.gameObject.transform.position.z );
	}
	
	private void HandleKeyMouseInput()
	{
		// The wheel is read before the edit-GUI check. While that GUI is visible nothing below
		// runs, so there is no pan, zoom, click, hover or drag.
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		
		if (GalManager.instance.IsEditGUIVisible())
		{
			return;
		}
		
		if (InputManager.middleScroll && wheel > 0)
		{
			ZoomIn();
		}
		else if (InputManager.middleScroll && wheel < 0)
		{
			ZoomOut();
		}
		
		if (InputManager.GetKeyDown("ZoomMapOut"))
		{
			ZoomOut();
		}
		else if (InputManager.GetKeyDown("ZoomMapIn"))
		{
			ZoomIn();
		}
			
		// The pan step scales with zoom and is truncated to int. With a scroll value of 10,
		// zoomLevel 0.5 gives (int)2.5 = 2 units and zoomLevel 2 gives 17. Small values at close
		// zoom can truncate to 0.
		int changeByKey = (int)(InputManager.keyboardScrollValue * (zoomLevel - 0.25f));
		int changeByBump = (int)(InputManager.bumpScrollValue * (zoomLevel - 0.25f));
		
		// A held key or a fullscreen edge bump triggers the move. Whenever the cursor sits on the
		// edge, the bump step is used even if the key is also held.
		if (InputManager.GetKey("MoveMapLeft") || BumpLeft())
		{
			sectorCamera.transform.Translate( BumpLeft() ? -changeByBump : -changeByKey, 0, 0 );
		}
		
		if (InputManager.GetKey("MoveMapRight") || BumpRight())
		{
			sectorCamera.transform.Translate( BumpRight() ? changeByBump : changeByKey, 0, 0 );
		}
		
		if (InputManager.GetKey("MoveMapUp") || BumpUp())
		{
			sectorCamera.transform.Translate( 0, BumpUp() ? changeByBump : changeByKey, 0 );
		}
		
		if (InputManager.GetKey("MoveMapDown") || BumpDown())
		{
			sectorCamera.transform.Translate( 0, BumpDown() ? -changeByBump : -changeByKey, 0 );
		}
		
		if (InputManager.GetKey("Cancel"))
		{
			OnCancel();
		}

		// Right and middle buttons start or end map actions only when the cursor is not over a UI
		// element.
		if (Input.GetMouseButtonDown(1) && UICamera.hoveredObject == null)
		{
			OnMyRightMouseDown();
		}
		
		if ( Input.GetMouseButtonUp(1) && UICamera.hoveredObject == null)
		{
			OnMyRightMouseUp();
		}
		
		if (Input.GetMouseButtonDown(2) && UICamera.hoveredObject == null)
		{
			OnMyMiddleMouseDown();
		}
		
		if ( Input.GetMouseButtonUp(2) && UICamera.hoveredObject == null)
		{
			OnMyMiddleMouseUp();
		}
		
		if ( Input.GetMouseButtonDown(0) )
		{
			OnMyMouseDown();
		}
		
		// The route is rebuilt only when the hovered star differs from pathIndicatorStar. It first
		// finds the nearest reachable star from the hovered one, falling back to StarType.SHIP,
		// and chains pathIndicatorNextStar along that path. It then chains the path from the
		// current star to that path's end. For path [A, B, C] the loop sets A→B and B→C and leaves
		// C untouched. pathIndicatorStar is set only when a path is found, so failed lookups run
		// again next frame.
		hoveredStar = GetStarUnderMouse();
		if( hoveredStar != null )
		{
			if( pathIndicatorStar != null && pathIndicatorStar != hoveredStar )
			{
				foreach( StarManager s in stars )
				{
					s.pathIndicatorNextStar = null;
				}
				
				pathIndicatorStar = null;
			}
			
			if( pathIndicatorStar == null && currentStar != null )
			{
				StarManager destination = hoveredStar;
				List<StarManager> path = StarPathFinder.FindNearestStar( hoveredStar, StarPathFinder.StarType.REACHABLE );
				
				if( path == null || path.Count == 0 )
				{
					path = StarPathFinder.FindNearestStar( hoveredStar, StarPathFinder.StarType.SHIP );
				}

				if( path != null && path.Count > 0 )
				{
					pathIndicatorStar = hoveredStar;
					
					for( int i = 0; i < path.Count - 1; i++ )
					{
						StarManager s = path[i];
						s.pathIndicatorNextStar = path[i + 1];
					}
					
					destination = path[ path.Count - 1];
				}
				
				path = StarPathFinder.FindPathToStar( currentStar, destination );
				if( path != null && path.Count > 0 )
				{
					pathIndicatorStar = hoveredStar;
					
					for( int i = 0; i < path.Count - 1; i++ )
					{
						StarManager s = path[i];
						s.pathIndicatorNextStar = path[i + 1];
					}
				}
			}
		}
		else if( pathIndicatorStar != null )
		{
			foreach( StarManager s in stars )
			{
				s.pathIndicatorNextStar = null;
			}
			
			pathIndicatorStar = null;
		}
		
		// The camera is moved back by how far the grabbed world point has shifted under the
		// cursor, which keeps that point under the cursor. Example: grabbed at x 10, cursor now
		// maps to x 14, so the camera moves 4 units left.
		if( moveMapStart.x != float.MaxValue )
		{
			Vector3 deltaPosition = sectorCamera.ScreenToWorldPoint( Input.mousePosition ) - moveMapStart;
			
			MoveMap( sectorCamera.transform.localPosition - deltaPosition );
		}
	}

	/// <summary>
	/// Edge bumps count only in fullscreen and only on the outermost pixel row or column; screen y
	/// 0 is the bottom, so BumpUp tests height - 1.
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

	private void OnCancel()
	{
		GalManager.instance.ShowSystem();
		AudioController.Play("GalaxyNavMapClose");
	}
	
	private void OnMyRightMouseDown()
	{
		if (InputManager.rightClick == InputManager.MouseAction.MovesMap)
		{
			moveMapStart = sectorCamera.ScreenToWorldPoint( Input.mousePosition );
		}
		else if (InputManager.rightClick == InputManager.MouseAction.Cancels)
		{
			OnCancel();
		}
	}
	
	private void OnMyRightMouseUp()
	{
		if (InputManager.rightClick == InputManager.MouseAction.MovesMap)
		{
			// Done with gestures for map moving
			moveMapStart = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
		}
	}
	
	private void OnMyMiddleMouseDown()
	{
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap)
		{
			moveMapStart = sectorCamera.ScreenToWorldPoint( Input.mousePosition );
		}
		else if (InputManager.middleClick == InputManager.MouseAction.Cancels)
		{
			OnCancel();
		}
	}
	
	private void OnMyMiddleMouseUp()
	{
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap)
		{
			// Done with gestures for map moving
			moveMapStart = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
		}
	}
	
	/// <summary>
	/// A click acts only on a reachable, unlocked star; any other click not over UI plays the error
	/// beep. Clicking the current star opens the system view except in hub sector 0. Wormholes are
	/// told apart by starName, and one matching none of the three names does nothing here. Clicking
	/// any other star saves the system, starts the ship's warp and opens the system view.
	/// </summary>
	private void OnMyMouseDown()
	{
		if (UICamera.hoveredObject != null)
		{
			return;
		}
		
		Vector3 mouseLoc = sectorCamera.ScreenToWorldPoint(Input.mousePosition);
		
		StarManager star = GetStarUnderMouse();
		if( star != null && star.IsStarReachable() && !star.locked )
		{
			if( star == currentStar )
			{
				if( ID != 0 )
				{
					GalManager.instance.ShowSystem();
				}
			}
			else if( star.name == "Wormhole" )
			{
				if (star.starName == "Prospector Zone")
				{
					// Message 5 is shown only if InfoPanel allows it; otherwise the jump runs at
					// once with button 0, the value the Jump methods treat as confirm.
					if (InfoPanel.WillShowInfoMessage(5))
					{
						InfoPanel.ShowInfoMessage("Jump to the 'Prospector Zone' and leave this Sector? Note you may directly access the Prospector Zone from the main menu as well.", 5, "OK", "Cancel", JumpToProspectorZone);
					}
					else
					{
						JumpToProspectorZone(0);
					}
				}
				else if (star.starName == "Tormented Space")
				{
					if (InfoPanel.WillShowInfoMessage(5))
					{
						InfoPanel.ShowInfoMessage("Jump to 'Tormented Space' and leave this Sector? Note you may directly access Tormented Space from the main menu as well.", 5, "OK", "Cancel", JumpToTormentedSpace);
					}
					else
					{
						JumpToTormentedSpace(0);
					}
				}
				else if (star.starName == "Alpha Sector")
				{
					if (InfoPanel.WillShowInfoMessage(5))
					{
						InfoPanel.ShowInfoMessage("Jump to 'Alpha Sector' and leave this Sector? Note you may directly access the Alpha Sector from the main menu as well.", 5, "OK", "Cancel", JumpToAlphaSector);
					}
					else
					{
						JumpToAlphaSector(0);
					}
				}
			}
			else
			{
				SaveGameManager.SaveSystem();
				SystemManager.instance.ship.WarpToSystem( star.GUID );
				GalManager.instance.ShowSystem();
			}
		}
		else
		{
			AudioController.Play("errorBeep");
		}
	}
	
	/// <summary>
	/// Only button 0 proceeds. The system is always saved, but the sector only outside hub 0. ID is
	/// set before the scene reload, so the new instance's Awake builds the target sector.
	/// </summary>
	private void JumpToProspectorZone(int button)
	{
		if (button == 0)
		{
			SaveGameManager.SaveSystem();
			if(SectorManager.ID != 0)
			{
				SaveGameManager.SaveSector();
			}
			SectorManager.ID = SectorManager.PROSPECTOR_SECTOR;
			StartCoroutine( LoadLevel("Gal") );
		}
	}
	
	/// <summary>
	/// Same sequence as JumpToProspectorZone, with TORMENTED_SECTOR as the target.
	/// </summary>
	private void JumpToTormentedSpace(int button)
	{
		if (button == 0)
		{
			SaveGameManager.SaveSystem();
			if(SectorManager.ID != 0)
			{
				SaveGameManager.SaveSector();
			}
			SectorManager.ID = SectorManager.TORMENTED_SECTOR;
			StartCoroutine( LoadLevel("Gal") );
		}
	}
	
	/// <summary>
	/// Same sequence as JumpToProspectorZone, with ALPHA_SECTOR as the target.
	/// </summary>
	private void JumpToAlphaSector(int button)
	{
		if (button == 0)
		{
			SaveGameManager.SaveSystem();
			if(SectorManager.ID != 0)
			{
				SaveGameManager.SaveSector();
			}
			SectorManager.ID = SectorManager.ALPHA_SECTOR;
			StartCoroutine( LoadLevel("Gal") );
		}
	}
	
	public void DeleteStarAtMouse()
	{
		StarManager star = GetStarUnderMouse();
		if( star != null )
		{
			star.DestroyStar();
		}
	}
	
	/// <summary>
	/// Places a star at the cursor's world x and y with z 0 and blanks its GUID. It is named "R"
	/// plus a number from 0 to 99999 drawn from a new, time-seeded Random.
	/// </summary>
	public StarManager CreateStarAtMouse( bool wormhole = false )
	{
		Vector3 mouseLoc = sectorCamera.ScreenToWorldPoint(Input.mousePosition);
		
		StarManager star = StarManager.CreateStar( new Vector3( mouseLoc.x, mouseLoc.y, 0 ), wormhole );
		star.GUID = string.Empty;
		System.Random rng = new System.Random();
		star.starName = "R" + rng.Next(100000);
		
		return star;
	}
	
	/// <summary>
	/// Returns null while the cursor is over UI. Otherwise it casts through every collider on the
	/// ray and takes the first hit, in the order RaycastAll returns them, whose object is named
	/// "Star" or "Wormhole".
	/// </summary>
	public StarManager GetStarUnderMouse()
	{
		if (UICamera.hoveredObject != null)
		{
			return null;
		}
		
		Ray r = sectorCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(r);
		if (hits.Length == 0)
		{
			return null;
		}
		else
		{
			for(int i = 0; i < hits.Length; i++)
			{
				RaycastHit h = hits[i];
				if (h.collider != null)
				{
					if ( h.collider.gameObject.name == "Star" || h.collider.gameObject.name == "Wormhole" )
					{
						return h.collider.gameObject.GetComponent<StarManager>();
					}
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Builds hub sector 0: a plain origin star, made current with no halo or star info, and six
	/// wormholes around it. Neighbors are connected only after all seven exist. Colonial Space is
	/// locked, so clicking it beeps, and nothing here saves the layout.
	/// </summary>
	private void CreateSector0()
	{
		Vector3 starLocation;

		// Origin
		starLocation = new Vector3(0, 0, 0);
		StarManager origin = StarManager.CreateStar(starLocation, false);
		currentStar = origin;
		origin.starName = "Origin";
		origin.haloSprite = null;
		origin.starInfo = null;


		// Arc Eternal
		starLocation = new Vector3(75, 0, 0);
		StarManager arcEternal = StarManager.CreateStar(starLocation, true);
		arcEternal.starName = "Arc Eternal";

		// Alpha Sector
		starLocation = new Vector3(75, 75, 0);
		StarManager grandUnion = StarManager.CreateStar(starLocation, true);
		grandUnion.starName = "Alpha Sector";

		// Prospector Zone
		starLocation = new Vector3(150, 0, 0);
		StarManager perseus = StarManager.CreateStar(starLocation, true);
		perseus.starName = "Prospector Zone";
		
		// Tormented Sector
		starLocation = new Vector3(75, -75, 0);
		StarManager tormented = StarManager.CreateStar(starLocation, true);
		tormented.starName = "Tormented Space";
		
		// Colonial Space
		starLocation = new Vector3(-53, -53, 0);
		StarManager colonial = StarManager.CreateStar(starLocation, true);
		colonial.starName = "Colonial Space";
		colonial.locked = true;
		
		// My Sector
		starLocation = new Vector3(-53, 53, 0);
		StarManager mySector = StarManager.CreateStar(starLocation, true);
		mySector.starName = "My Sector";

		origin.ConnectToNeighbors();
		arcEternal.ConnectToNeighbors();
		perseus.ConnectToNeighbors();
		tormented.ConnectToNeighbors();
		colonial.ConnectToNeighbors();
		grandUnion.ConnectToNeighbors();
		mySector.ConnectToNeighbors();
	}

	/// <summary>
	/// Creates one star with a fixed GUID and saves it at once, so later loads of this ID take the
	/// saved-data branch in Awake.
	/// </summary>
	private void CreateMySector()
	{
		Vector3 starLocation;

		// Origin
		starLocation = new Vector3(0, 0, 0);
		StarManager origin = StarManager.CreateStar(starLocation, false);
		currentStar = origin;
		origin.GUID = "MySector_0";
		origin.starName = "My Sector";
		
		origin.ConnectToNeighbors();
		
		SaveGameManager.SaveSector();
	}
	
	private void CreateAlphaSector()
	{
		Debug.Log("CreateAlphaSector");
		
		// The fixed seed 3 makes this layout the same on every run.
		System.Random rng = new System.Random(3);
		
		float wx = 0;
		float wy = 0;
	
		string[] starnames = new string[] { 		
			"pilotone",
			"quasar77",
			"Orbspinner",
			"Comet",
			"Driftwood",
			"Lumen",
			"Halcyon",
			"Zephyr",
			"vantage",
			"Night Rover",
			"K",
			"tessel42",
			"Ember12",
			"Rook88",
			"quietly",
			"Solstice",
			"Meridian",
			"Tarn",
			"Kestrel",
			"Nova256",
			"Parallax",
			"bluepear",
			"IronLark3021",
			"frostline (KL)",
			"Quillon",
			"thebadger",
			"RalphQ4000",
			"NimbleHeron"		
		};
		
		// Each named star's position is redrawn until it is at least MIN_STAR_DISTANCE from all
		// existing stars; its GUID is "alpha_" plus the name.
		for(int i = 0; i < starnames.Length; i++)
		{
			do
			{
				wx = rng.Next(SPACE_WIDTH) - SPACE_HEIGHT/2;
				wy = rng.Next(SPACE_HEIGHT) - SPACE_HEIGHT/2;
			}
			while( StarTooClose(wx, wy) );
							
			// Create a star
			Vector3 starLocation = new Vector3(wx, wy, 0);
			
			StarManager star = StarManager.CreateStar(starLocation, false);
			star.GUID = "alpha_" + starnames[i];
			star.starName = starnames[i];
			
		}

		foreach( StarManager s in stars )
		{
			s.ConnectToNeighbors();
		}
		
		List<StarManager> marooned;
		
		int startAttempt = 0;
		int starAttempt = 0;
		// Stars not reachable from stars[0] are moved to new spots, pass after pass, until none
		// remain. Each star gets about a thousand draws, after which the last point is used even
		// if too close. After 1001 passes the loop stops, even with stars still marooned.
		marooned = StarPathFinder.GetMaroonedStars( stars[0], stars );
		
		while( marooned.Count > 0 )
		{
			foreach( StarManager s in marooned )
			{
				starAttempt = 0;
				
				do
				{
					wx = rng.Next(SPACE_WIDTH) - SPACE_HEIGHT/2;
					wy = rng.Next(SPACE_HEIGHT) - SPACE_HEIGHT/2;
					
					if( starAttempt > 1000 )
					{
						Debug.Log( "Could not find location for star 2" );
						break;
					}
					
					starAttempt++;
				}
				while( StarTooClose(wx, wy, s) );
				
				Vector3 starLocation = new Vector3( wx, wy, 0 );
				s.SetLocation( starLocation );
			}
			
			startAttempt++;
			if( startAttempt > 1000 )
			{
				Debug.Log( "Could not find location for star 1" );
				break;
			}
			
			marooned = StarPathFinder.GetMaroonedStars( stars[0], stars );
		}

		currentStar = stars[0];
		
		SaveGameManager.SaveSector();
	}
	
	private void CreateRandomSector()
	{
		Debug.Log("CreateRandomSector");
		
		// Seeding with ID makes each sector number produce the same layout on every generation.
		System.Random rng = new System.Random(SectorManager.ID);
		
		float wx = 0;
		float wy = 0;
		
		// The loop bound is TORMENTED_SECTOR, so 200 stars are made, each with GUID ID_i and name
		// "S" plus that GUID; ID 42 gives "42_0" and "S42_0".
		for(int i = 0; i < TORMENTED_SECTOR; i++)
		{
			do
			{
				wx = rng.Next(SPACE_WIDTH) - SPACE_HEIGHT/2;
				wy = rng.Next(SPACE_HEIGHT) - SPACE_HEIGHT/2;
			}
			while( StarTooClose(wx, wy) );
			
			Vector3 starLocation = new Vector3(wx, wy, 0);
			
			StarManager star = StarManager.CreateStar( starLocation, false );
			star.GUID = SectorManager.ID + "_" + i;
			star.starName = "S" + star.GUID;
		}

		foreach( StarManager s in stars )
		{
			s.ConnectToNeighbors();
		}
		
		List<StarManager> marooned;
		
		int startAttempt = 0;
		int starAttempt = 0;
		// Same relocation as in CreateAlphaSector: marooned stars are moved until all connect to
		// stars[0] or the pass limit is hit, then stars[0] becomes current and the sector is
		// saved.
		marooned = StarPathFinder.GetMaroonedStars( stars[0], stars );
		
		while( marooned.Count > 0 )
		{
			foreach( StarManager s in marooned )
			{
				starAttempt = 0;
				
				do
				{
					wx = rng.Next(SPACE_WIDTH) - SPACE_HEIGHT/2;
					wy = rng.Next(SPACE_HEIGHT) - SPACE_HEIGHT/2;
					
					if( starAttempt > 1000 )
					{
						Debug.Log( "Could not find location for star 2" );
						break;
					}
					
					starAttempt++;
				}
				while( StarTooClose(wx, wy, s) );
				
				Vector3 starLocation = new Vector3( wx, wy, 0 );
				s.SetLocation( starLocation );
			}
			
			startAttempt++;
			if( startAttempt > 1000 )
			{
				Debug.Log( "Could not find location for star 1" );
				break;
			}
			
			marooned = StarPathFinder.GetMaroonedStars( stars[0], stars );
		}

		currentStar = stars[0];
		
		SaveGameManager.SaveSector();
	}
	
	/// <summary>
	/// Euclidean check against every star except sourceStar, so a star being moved is not compared
	/// with its own old position. Example: dx 20 and dy 25 give about 32.0, under 35, so the point
	/// is too close.
	/// </summary>
	private bool StarTooClose( float wx, float wy, StarManager sourceStar = null )
	{
		float dx, dy, d;
		
		foreach( StarManager star in stars )
		{
			if( sourceStar == star )
				continue;
			
			dx = wx - star.transform.localPosition.x;
			dy = wy - star.transform.localPosition.y;
			d = Mathf.Sqrt( dx * dx + dy * dy );
			
			if( d < MIN_STAR_DISTANCE )
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Linear scan where the first match wins; returns null if no star matches.
	/// </summary>
	public StarManager GetStarByGUID(string guid)
	{
		foreach (StarManager star in stars)
		{
			if (star.GUID == guid){ return star; }
		}
		
		return null;
	}

	/// <summary>
	/// Maps slider 0..1 onto notch 16..4: value 0.5 gives 16 - 6 = 10.
	/// </summary>
	private void OnSliderChange(float value)
	{	
		SetZoom((int)(16 - (value * 12 )));
	}

	/// <summary>
	/// In hub 0 the camera goes to x 35, and a time of 0 jumps there instantly. Elsewhere it tweens
	/// to the current star, even with time 0, and does nothing when there is none. The camera's z
	/// is kept in both cases.
	/// </summary>
	public void ScrollToCurrentStar( float time = 1 )
	{
		if (ID == 0)
		{
			Vector3 pos = new Vector3(35, 0, sectorCamera.transform.position.z);
			
			if( time == 0 )
			{
				sectorCamera.gameObject.transform.position = pos;
			}
			else
			{
				iTween.MoveTo(sectorCamera.gameObject, iTween.Hash("position", pos, "time", time));
			}
		}
		else if (currentStar != null)
		{
			Vector3 pos = new Vector3(currentStar.transform.localPosition.x, currentStar.transform.localPosition.y, sectorCamera.transform.position.z);
			iTween.MoveTo(sectorCamera.gameObject, iTween.Hash("position", pos, "time", time));
		}
	}

	/// <summary>
	/// Height in world units grows with zoomLevel: if the background height were 700, the size
	/// would be 200 × zoomLevel, so 250 at the default 1.25.
	/// </summary>
	private void SetCameraSize(int screenHeight)
	{
		sectorCamera.orthographicSize = (SectorBackgroundManager.height / 3.5f) * zoomLevel;
	}

	private void SetCameraSize()
	{
		SetCameraSize(Screen.height);
	}
	
	public void MoveMap( Vector3 position )
	{
		sectorCamera.transform.localPosition = position;
	}
	
	/// <summary>
	/// Clamps to 4..16, then derives zoomLevel; 20 becomes notch 16 and zoomLevel 2. The slider is
	/// not updated here.
	/// </summary>
	public void SetZoom( float z )
	{
		zoomNotch = z;
		if (zoomNotch < 4) { zoomNotch = 4; }
		if (zoomNotch > 16) { zoomNotch = 16; }
		zoomLevel = zoomNotch / 8;
	}
	
	public void SetSlider()
	{
		// functionName is blanked while sliderValue is written and restored after, so the slider
		// has no method to notify while the value comes from code. Notch 10 gives (16 - 10) / 12 =
		// 0.5.
		UISlider zoomslider = UberFind.Find("UI Root (2D)", "SectorZoomSlider").GetComponent<UISlider>();
		if( zoomslider != null )
		{
			string afterSlide = zoomslider.functionName;
			zoomslider.functionName = null;
			zoomslider.sliderValue = ( 16 - zoomNotch ) / 12f;
			zoomslider.functionName = afterSlide;
		}
	}
	
	/// <summary>
	/// Moves one notch closer, stopping at 4 (zoomLevel 0.5), then syncs the slider the same way as
	/// SetSlider; ZoomOut mirrors this up to 16 (zoomLevel 2).
	/// </summary>
	private void ZoomIn()
	{
		if (zoomNotch > 4)
		{
			zoomNotch--;
			zoomLevel = zoomNotch / 8;
		}
		
		UISlider zoomslider = UberFind.Find("UI Root (2D)", "SectorZoomSlider").GetComponent<UISlider>();
		if( zoomslider != null )
		{
			string afterSlide = zoomslider.functionName;
			zoomslider.functionName = null;
			zoomslider.sliderValue = ( 16 - zoomNotch ) / 12f;
			zoomslider.functionName = afterSlide;
		}
	}
	
	private void ZoomOut()
	{
		if (zoomNotch < 16)
		{
			zoomNotch++;
			zoomLevel = zoomNotch / 8;
		}
		
		UISlider zoomslider = UberFind.Find("UI Root (2D)", "SectorZoomSlider").GetComponent<UISlider>();
		if( zoomslider != null )
		{
			string afterSlide = zoomslider.functionName;
			zoomslider.functionName = null;
			zoomslider.sliderValue = ( 16 - zoomNotch ) / 12f;
			zoomslider.functionName = afterSlide;
		}
	}
	
	/// <summary>
	/// Fades all audio over 0.3 s and waits 0.35 s, so the fade ends before the scene loads.
	/// </summary>
	private IEnumerator LoadLevel(string level)
	{
		AudioController.StopAll( 0.3f );
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
	
	/// <summary>
	/// Appends a "Sector" element to the document, holding a "Stars" list that each star writes
	/// into, plus "cs" with the current star's GUID when there is one.
	/// </summary>
	public XmlNode WriteXML(XmlDocument doc)
	{
		XmlElement node = doc.CreateElement("Sector");
		doc.AppendChild(node);
		
		// Write stars
		XmlElement starList = XMLHelper.WriteNode(node, "Stars");
		foreach( StarManager s in stars )
		{
			s.WriteXML(starList);
		}
		
		if( currentStar != null )
		{
			XMLHelper.WriteNode(node, "cs", currentStar.GUID);
		}
		else
		{
			Debug.Log ("Null currentStar");
		}
		
		return node;
	}
	
	/// <summary>
	/// Creates one star per child of /Sector/Stars, marking it a wormhole when the element is named
	/// "Wormhole". Neighbors are connected only after all stars exist, so each sees the full set.
	/// The current star comes from "cs" by GUID, otherwise stars[0] when any star exists.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		XmlNode starList = doc.SelectSingleNode("/Sector/Stars");
		foreach( XmlNode node in starList.ChildNodes )
		{
			StarManager star = StarManager.CreateStar(Vector3.zero, node.Name == "Wormhole");
			star.ReadXML(node);
		}
		
		foreach( StarManager s in stars )
		{
			s.ConnectToNeighbors();
		}
		
		currentStar = null;
		if( XMLHelper.NodeExists( doc.SelectSingleNode("/Sector"), "cs") )
		{
			string currentGUID = XMLHelper.ReadStringNode( doc.SelectSingleNode("/Sector"), "cs" );
			foreach( StarManager star in stars )
			{
				if( star.GUID == currentGUID )
				{
					currentStar = star;
					break;
				}
			}
		}

		if (currentStar == null && stars.Count > 0)
		{
			currentStar = stars[0];
		}
	}
}
