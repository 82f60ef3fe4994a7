/*
 * Builds and runs the galaxy map scene. Start seeds a System.Random with the static sectorUID,
 * scatters worlds on a 100x100 grid, connects them and moves any world that cannot be reached from
 * the first one, then parks the ship beside that first world. Each frame, Update turns wheel, WASD
 * and right-drag input into zoom and pan of the orthographic main camera, and every camera move
 * goes through ensurePan to keep the 2000x2000 background framed. Hovering a world shows its info
 * panel, minimap and path-indicator chain, and a left click sends the ship to a reachable world.
 * Awake sets the static instance, and Finish, called from OnDestroy, clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GalaxySpace : MonoBehaviour {
	/// <summary>
	/// ensurePan treats these as the map's width and height in world units.
	/// </summary>
	public const int GALAXY_BACKGROUND_WIDTH=2000;
	public const int GALAXY_BACKGROUND_HEIGHT=2000;
	/// <summary>
	/// World centres sit at cell*20+10, so the grid cells 2..97 used for placement map to 50..1950,
	/// inside the 2000-unit background.
	/// </summary>
	public const int WORLDS_WIDTH=100;
	public const int WORLDS_HEIGHT=100;
	public const int WORLD_CELL_SIZE=20;
	/// <summary>
	/// Set in Awake and nulled in Finish; InfoPanelManager reads it in its Start to find the game
	/// camera.
	/// </summary>
	public static GalaxySpace instance;
	public GameObject audioControllerRef;
	[NonSerialized]
	public SectorProgress sectorProgress;
	/// <summary>
	/// ensurePan sets all four menu margins to 50 on every call, so any other value is replaced.
	/// </summary>
	public int BOTTOM_MENU_HEIGHT;
	public int TOP_MENU_HEIGHT;
	public int LEFT_MENU_HEIGHT;
	public int RIGHT_MENU_HEIGHT;
    /// <summary>
    /// Indexed by sectorUID when the info bar label is written, so that label needs sectorUID in
    /// 0..10 for these 11 names.
    /// </summary>
    public static string[] sectorNames = new string[] {
		"Parnos",
		"Navire",
		"Jamais",
		"Capas",
		"Dentro",
		"Juntos",
		"Quai",
		"Gagner",
		"Luchar",
		"Quo",
		"Colonial Space"
	};


	private float _zoomLevel=1.0f;
    /// <summary>
    /// The setter resizes the camera straight away from the current Screen.height, so changing zoom
    /// and resizing cannot get out of step.
    /// </summary>
    public float zoomLevel
    {
        get { return _zoomLevel; }
        set {
			_zoomLevel=value;
			SetCameraSize();
		}
    }
	
	/// <summary>
	/// Seeds the layout generator, so the same sectorUID always rebuilds the same world positions.
	/// </summary>
	public static int sectorUID;
	/// <summary>
	/// Read once in Start and reset there, so the wormhole entry effect plays only for the first
	/// load after it is set.
	/// </summary>
	public static bool wormHoleEntry=false;
	
	
	
	[NonSerialized]
	public WorldManager[] worldArray;
	[NonSerialized]
	public List<WorldManager> worlds;
	
	[NonSerialized]
	public GalaxyShipManager ship;
	[NonSerialized]
	public GameObject worldsGO;
	
	/// <summary>
	/// Hovered world whose path chain is currently set in pathIndicatorNextWorld links; null means
	/// no chain is set.
	/// </summary>
	private WorldManager pathIndicatorWorld;
	private WorldManager hoveredWorld;
	
	private GameObject worldInfoPanel;
	private GameObject miniMap;
	private GameObject worldCoordinatesLabel;
	private GameObject infoBarWorldLabel;
	
	private WorldManager _currentWorld;
	/// <summary>
	/// Setting this also switches the Launch, Wormhole and LoadSnapshot buttons and the sector info
	/// label to match the new world, or hides them all for null.
	/// </summary>
	public WorldManager currentWorld {
        get { return _currentWorld; }
        set {
			_currentWorld=value;
			GameObject GO = UberFind.Find("UI Root (2D)", "LaunchButton");
        	GameObject LGO = UberFind.Find("UI Root (2D)", "LoadSnapshotButton");
			GameObject WGO = UberFind.Find("UI Root (2D)", "WormholeButton");
			if (_currentWorld==null) {
				NGUITools.SetActive(GO,false);
				NGUITools.SetActive(WGO,false);
				NGUITools.SetActive(LGO,false);
				NGUITools.SetActive(infoBarWorldLabel,false);
			} else {
				if (_currentWorld.wormholeMode) {
					NGUITools.SetActive(GO,false);
					NGUITools.SetActive(WGO,true);
				} else {
					NGUITools.SetActive(GO,true);
					NGUITools.SetActive(WGO,false);
					NGUITools.SetActive(LGO,false);
				}
				NGUITools.SetActive(infoBarWorldLabel,true);
				infoBarWorldLabel.GetComponent<UILabel>().text="Sector: "+GalaxySpace.sectorNames[GalaxySpace.sectorUID];
			}
		}
    }
    
    public void OnDestroy() {
    	Finish();
    }
    
    public void Finish() {
		GameMap.Finish();
		EffectManager.CleanUp();
    	Resources.UnloadUnusedAssets();
    	instance=null;
    }
	
	void Awake() {
		instance=this;
		Application.targetFrameRate=30;
		if (!GameObject.Find("AudioController")) {
			GameObject temp = (GameObject)Instantiate(audioControllerRef);
			temp.name="AudioController";
			Debug.Log("Create AudioController");
		}
		// Start reads the settings again before applying the volumes.
		GameSettings.Read();
		worldsGO = GameObject.Find("Worlds");
		zoomLevel = 1;
		Camera.main.gameObject.transform.position=ensurePan(Camera.main.transform.position,zoomLevel);
		worldInfoPanel = UberFind.Find("UI Root (2D)", "WorldInfoPanel");
		miniMap = UberFind.Find("UI Root (2D)", "MiniMap");
		worldCoordinatesLabel = UberFind.Find("UI Root (2D)", "WorldCoordinatesLabel");
		infoBarWorldLabel=UberFind.Find("UI Root (2D)", "InfoBarWorldLabel");
		sectorProgress = new SectorProgress();
	}
	
	void Start() {
		GameSettings.Read();
		SoundManager.SetMusicVolume(GameSettings.musicVolume);
		SoundManager.SetEffectsVolume(GameSettings.soundEffectsVolume);
		AudioController.PlayMusic("Alien-Atmosphere");
		// The grid and list are created here, so CreateNewSector and any input that walks worlds
		// depend on Start having run.
		worldArray = new WorldManager[WORLDS_WIDTH*WORLDS_HEIGHT];
		worlds = new List<WorldManager>();
		ship = ((GameObject)Instantiate(Resources.Load("GalaxyShip"),Vector3.zero,Quaternion.identity)).GetComponent<GalaxyShipManager>();
		CreateNewSector();
		InfoPanel.ShowInfoMessage("Navigate to reachable worlds by clicking on them.\nTo expand your network, 'Launch' missions and complete objectives.",2);
		if (GalaxySpace.wormHoleEntry) {
			GalaxySpace.wormHoleEntry=false;
			ship.EnterSector();
			AudioController.Play("GalaxyWormholeOpen");
		}
	}
	
	
	void Update() {
		HandleKeyMouseInput();
		EffectManager.EffectsUpdate();
	}
	
	
	/// <summary>
	/// Uses one seeded generator for both the first placement and the later moves, so the whole
	/// layout is reproducible per sector. The first world created is passed true and becomes the
	/// anchor that reachability is measured from.
	/// </summary>
	private void CreateNewSector() {
		System.Random rand = new System.Random(GalaxySpace.sectorUID);
		int worldGridX=0;
		int worldGridY=0;
			
		for(int i=0; i < 100; i++) {
			do	{
				worldGridX=2+rand.Next(WORLDS_WIDTH-4);
				worldGridY=5+rand.Next(WORLDS_HEIGHT-7);
			} while (WorldTooClose(worldGridX,worldGridY));
			
			Vector3 worldPos=new Vector3(worldGridX*WORLD_CELL_SIZE + WORLD_CELL_SIZE/2,worldGridY*WORLD_CELL_SIZE + WORLD_CELL_SIZE/2,100);
			WorldManager world = WorldManager.Create(worldPos,(i==0));
			world.AddToDS();
		}
		
		foreach(WorldManager cur_world in worlds) {
			cur_world.ConnectToNeighbors();
		}
		
		// Each round moves every marooned world to a fresh random cell and asks the path finder
		// again. The loop stops when none are marooned or after about 1000 rounds.
		List<WorldManager> maroonedWorlds;
		int loops=0;
		int j=0;
		maroonedWorlds=GalaxyPathFinder.GetMaroonedWorlds(worlds[0],worlds);
		while (maroonedWorlds.Count>0) {
			foreach(WorldManager maroonedWorld in maroonedWorlds) {
				j=0;
				do	{
					worldGridX=2+rand.Next(WORLDS_WIDTH-4);
					worldGridY=5+rand.Next(WORLDS_HEIGHT-7);
					// After about 1000 rejected tries the last candidate is used even though it is
					// too close to another world.
					if (j>1000) {
						break;
					}
					j++;
				} while (WorldTooClose(worldGridX,worldGridY));
				
				Vector3 worldPos=new Vector3(worldGridX*WORLD_CELL_SIZE + WORLD_CELL_SIZE/2,worldGridY*WORLD_CELL_SIZE + WORLD_CELL_SIZE/2,0);
				maroonedWorld.SetLocation(worldPos);
			}
			loops++;
			if (loops>1000) {
				break;
			}
			maroonedWorlds=GalaxyPathFinder.GetMaroonedWorlds(worlds[0],worlds);
		}
		
		// The ship is drawn 30 units to the right of the first world's centre.
		ship.currentWorld=worlds[0];
		ship.SetCoords(worlds[0].transform.localPosition.x+30,worlds[0].transform.localPosition.y);
		currentWorld=ship.currentWorld;
		worlds[0].selected=true;
		Camera.main.transform.position=new Vector3(currentWorld.transform.localPosition.x,currentWorld.transform.localPosition.y,-500);
		Camera.main.transform.position=ensurePan(Camera.main.transform.position,1f);
		sectorProgress.ClearSecured();
	}
	
	public void FlyToSector (int sector) {
		AudioController.Play("GalaxyNavMapSelected");
		GameObject UIO = UberFind.Find("UI Root (2D)", "GalaxyNavPanel");
		NGUITools.SetActive(UIO,false);
		AudioController.Play("GalaxyWormholeOpen");
		ship.ExitToSector(sector);
	}
	
	
	/// <summary>
	/// Scans the 9x9 block of cells centred on (wx,wy) and skips cells off the grid. For example,
	/// wx=2 checks columns -2..6 but only 0..6 are read. This keeps any two worlds at least 5 cells
	/// apart on one axis or the other.
	/// </summary>
	private bool WorldTooClose(int wx, int wy) {
		int x,y;
		
		for(x=wx-4; x<=wx+4;x++) {
			for(y=wy-4; y<=wy+4;y++) {
				if ((x<0) || (y<0) || (x>=WORLDS_WIDTH) || (y>=WORLDS_HEIGHT)) {
					continue;
				}
				if (worldArray[x+(y*WORLDS_WIDTH)]!=null) {
					return true;
				}
			}
		}
		return false;
	}
	
	
	
	/// <summary>
	/// Returns null whenever NGUI reports the pointer over a UI widget, so clicks and hovers on
	/// menus never reach the map. Otherwise it returns the first raycast hit on an object named
	/// GalaxyWorld or GalaxyWormhole, in the order RaycastAll lists them.
	/// </summary>
	private WorldManager GetWorldUnderMouse() {
		if (UICamera.hoveredObject!=null) {
			return null;
		}
		
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(ray);

		if (hits.Length == 0) {
			return null;
		}
			
		for (int i=0;i<hits.Length;i++) {
			RaycastHit hit = hits[i];
			if (hit.collider!=null) {
				if ((hit.collider.gameObject.name=="GalaxyWorld") || (hit.collider.gameObject.name=="GalaxyWormhole")) {
					return hit.collider.gameObject.GetComponent<WorldManager>();
				}
			}
		}	
		return null;
	}
	
	void OnSliderChange(float value) {
		// Slider value 0..1 maps to notch 16..4, truncated to an integer. For example, 0.3 gives
		// 16-3.6=12.4, which becomes 12.
		SetZoom((int)(16-value*(16.0f-4.0f)));
	}
	
	void HandleKeyMouseInput() {
		float amt = Input.GetAxis ("Mouse ScrollWheel");
		if (amt>0.0f) {
			ZoomIn();
		} else if (amt<0.0f) {
			ZoomOut();
		}
		// Translate moves in the camera's own axes, 16 units per frame while a key is held, then
		// the result is clamped.
		int step = 16;
		if (Input.GetKey("a")) {
			Camera.main.transform.Translate(-step,0,0);
			Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
		}
		if (Input.GetKey("d")) {
			Camera.main.transform.Translate(step,0,0);
			Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
		}
		if (Input.GetKey("w")) {
			Camera.main.transform.Translate(0,step,0);
			Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
		}
		if (Input.GetKey("s")) {
			Camera.main.transform.Translate(0,-step,0);
			Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
		}
		if (Input.GetKeyDown(KeyCode.F12)) {
			TakeScreenShot(false);
		} else if (Input.GetKeyDown(KeyCode.F11)) {
			TakeScreenShot(true);
		}
		
		WorldManager world=GetWorldUnderMouse();
		
		
		if (world!=null) {
			// The panel and minimap targets are only rewritten when the panel is hidden or the
			// pointer moved to a different world.
			if ((worldInfoPanel.active==false) || (hoveredWorld!=world)) {
				NGUITools.SetActive(worldInfoPanel,true);
		        worldInfoPanel.GetComponent<InfoPanelManager>().targetWorld=world;
				worldInfoPanel.GetComponent<InfoPanelManager>().offset=new Vector3(0,15,-1);
		        miniMap.GetComponent<MiniMapManager>().targetWorld=world;
			}
			worldCoordinatesLabel.GetComponent<UILabel>().text="["+world.galaxySpaceX+","+world.galaxySpaceY+"]";
			// At this point hoveredWorld still holds last frame's world, so the old chain is
			// cleared only when the hover target changes.
			if (pathIndicatorWorld!=null) {
				if (pathIndicatorWorld!=hoveredWorld) {
					foreach(WorldManager  basicWorld in worlds) {
						basicWorld.pathIndicatorNextWorld=null;
					}
					pathIndicatorWorld=null;
				}
			}
			
			// Builds two chains of pathIndicatorNextWorld links: first from the hovered world to
			// its nearest reachable world (or, failing that, the nearest ship-type world), then
			// from the current world to that end point. Each path[i] links to path[i+1].
			if ((pathIndicatorWorld==null) && (currentWorld!=null)) {
				WorldManager reachableEndWorld=world;
				List<WorldManager>path=GalaxyPathFinder.FindNearestWorld(world,GalaxyPathFinder.WorldType.REACHABLE);
				if ((path==null) || (path.Count==0)) {
					path=GalaxyPathFinder.FindNearestWorld(world,GalaxyPathFinder.WorldType.SHIP);  // i.e. you never touched - but all of its connected worlds are touched, get closest
				}
				if ((path!=null) && (path.Count>0)) {
					pathIndicatorWorld=world;
					for(int i=0;i<path.Count-1;i++) {
						WorldManager ww = path[i];
						ww.pathIndicatorNextWorld=path[i+1];
					}
					reachableEndWorld=path[path.Count-1];
				}
				path=GalaxyPathFinder.FindPathToWorld(currentWorld,reachableEndWorld);
				if ((path!=null) && (path.Count>0)) {
					pathIndicatorWorld=world;
					for(int i=0;i<path.Count-1;i++) {
						WorldManager ww = path[i];
						ww.pathIndicatorNextWorld=path[i+1];
					}
				}
			}
			
			hoveredWorld=world;
		} else {
			if (pathIndicatorWorld!=null) {
				foreach(WorldManager basicWorld in worlds) {
					basicWorld.pathIndicatorNextWorld=null;
				}
				pathIndicatorWorld=null;
			}
			
			if (worldInfoPanel.active==true) {
				worldInfoPanel.GetComponent<InfoPanelManager>().targetWorld=null;
				NGUITools.SetActive(worldInfoPanel,false);
				miniMap.GetComponent<MiniMapManager>().targetWorld=null;
			}
		}
		

		// Right-drag starts only when the pointer is off the UI. Left clicks are filtered later by
		// GetWorldUnderMouse.
		if ((Input.GetMouseButtonDown(1)) && (UICamera.hoveredObject==null)) {
			OnMyRightMouseDown();
		}
		if ((Input.GetMouseButtonUp(1)) && (UICamera.hoveredObject==null)) {
			OnMyRightMouseUp();
		}
		if (Input.GetMouseButtonDown(0)) {
			OnMyMouseDown();
		}
		// An x of float.MaxValue means no drag is active. Otherwise the camera shifts by minus the
		// mouse's world-space movement since the drag began, keeping the grabbed point under the
		// cursor.
		if (moveMapStart.x!=float.MaxValue) {
			Vector3 diff = Camera.main.ScreenToWorldPoint (Input.mousePosition)-moveMapStart;
			MoveMap(Camera.main.transform.localPosition-diff);
		}
	}

	private Vector3 moveMapStart=new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
	
	private void OnMyRightMouseDown() {
		moveMapStart = Camera.main.ScreenToWorldPoint (Input.mousePosition);
	}
		
	private void OnMyRightMouseUp() {
		moveMapStart = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
	}

	/// <summary>
	/// A world that is already selected is ignored. Otherwise it is selected only if it is the
	/// ship's world or reachable, clearing every other selection first, and other clicks play an
	/// error beep.
	/// </summary>
	private void OnMyMouseDown () {
		WorldManager world=GetWorldUnderMouse();
		if (world!=null) {
			if (!world.selected) {
				if ((ship.currentWorld==world) || (world.IsWorldReachable())) {
					foreach(WorldManager basicWorld in worlds) {
						basicWorld.selected=false;
					}
					world.selected=true;
					ship.SetTargetWorld(world);
					AudioController.Play("GalaxyWorldSelected");
				} else {
					AudioController.Play("errorBeep");
				}
			}
		}
	}
	
	public void MoveMap (Vector3 position) {
		Camera.main.transform.localPosition = position;
		Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
	}

	/// <summary>
	/// Resolution changes only when the size or fullscreen mode differs from the request. The
	/// camera size and pan are applied again a frame later through coroutines, after the screen has
	/// taken the new size.
	/// </summary>
	public void SetFullScreen(bool fullScreen,int windowWidth,int windowHeight) {
		if (fullScreen) {
			if ((Screen.width!=windowWidth)||(Screen.height!=windowHeight) || (!Screen.fullScreen)) { 
				Screen.SetResolution(Screen.currentResolution.width,Screen.currentResolution.height,true);
				SetCameraSize(Screen.currentResolution.height);
				StartCoroutine (DelayedCameraSize());
			}
		} else {
			Debug.Log ("Setting Res");
			if ((Screen.width!=windowWidth)||(Screen.height!=windowHeight) || (Screen.fullScreen)) {
				Debug.Log ("Current Width: "+Screen.currentResolution.width+"  Current Height: "+Screen.currentResolution.height+" w,h: "+windowWidth+","+windowHeight);
				Screen.SetResolution(windowWidth,windowHeight,false);
				StartCoroutine (DelayedCameraSize());
			}	
		}
		StartCoroutine(DelayedEnsurePan());
	}
	
	/// <summary>
	/// yield return 0 waits one frame before reading Screen.height.
	/// </summary>
	public IEnumerator DelayedCameraSize () {
		yield return 0; 
		SetCameraSize(Screen.height);
 	}
	
	public IEnumerator DelayedEnsurePan () {
		yield return 0; 
		Camera.main.transform.position = ensurePan(Camera.main.transform.position,zoomLevel);
 	}
	
	/// <summary>
	/// Half the pixel height (integer division) times zoom gives one world unit per pixel at zoom
	/// 1. For example, height 768 at zoom 1.5 gives size 384*1.5=576.
	/// </summary>
	private void SetCameraSize(int screenHeight) {
		float targetZoom = zoomLevel;
		Camera.main.orthographicSize=((screenHeight/2)*targetZoom);		
	}
	
	private void SetCameraSize() {
		SetCameraSize(Screen.height);
	}
	
	
	[NonSerialized]
	public float zoomNotch=8.0f;

	private void SetZoom(float z) {
		zoomNotch=z;
		if (zoomNotch<4.0f) {
			zoomNotch=4.0f;
		} else if (zoomNotch>16.0f) {
			zoomNotch=16.0f;
		}
		zoomLevel=(zoomNotch*1.0f)/8.0f;
		Vector3 dest = ensurePan(Camera.main.transform.position,zoomLevel);
		Camera.main.gameObject.transform.position = dest;
	}
	
	/// <summary>
	/// functionName is blanked while sliderValue is set and then restored, so the slider moves
	/// without calling back into its handler. Notch 4 gives slider 1, 16 gives 0 and 10 gives 0.5.
	/// </summary>
	public void SetZoomAndPositionFromLoad(float z, Vector3 pos) {
		Camera.main.gameObject.transform.position = new Vector3(pos.x,pos.y,-500);
        
		SetZoom(z);
		UISlider slider=UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>();
		string functionName=slider.functionName;
		slider.functionName=null;
		slider.sliderValue=(16.0f-zoomNotch)/(16.0f-4.0f);
		slider.functionName=functionName;
	}
	
	/// <summary>
	/// Zooming in moves the camera three quarters of the way toward the point under the cursor. For
	/// example, with the camera at x=0 and the mouse at x=100, the new x is 100-25=75 before
	/// clamping. The slider is resynced even at the minimum notch.
	/// </summary>
	private void ZoomIn() {
		
		if (zoomNotch>4.0f) {
			zoomNotch--;
			zoomLevel=(zoomNotch*1.0f)/8.0f;
			
			Vector3 mousePos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			Vector3 dist = mousePos - Camera.main.transform.position;
			dist = dist / 4.0f;
			Vector3 dest = mousePos - dist;
			dest = ensurePan(dest,zoomLevel);
			Camera.main.gameObject.transform.position = dest;
		}
		UISlider slider=UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>();
		string functionName=slider.functionName;
		slider.functionName=null;
		slider.sliderValue=(16.0f-zoomNotch)/(16.0f-4.0f);
		slider.functionName=functionName;
	}

	/// <summary>
	/// Zooming out keeps the camera centre and only re-clamps it for the wider view.
	/// </summary>
	private void ZoomOut() {
		if (zoomNotch<16.0f) {
			zoomNotch++;
			zoomLevel=(zoomNotch*1.0f)/8.0f;
			Vector3 dest = ensurePan(Camera.main.transform.position,zoomLevel);
			Camera.main.gameObject.transform.position = dest;
		}
		UISlider slider=UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>();
		string functionName=slider.functionName;
		slider.functionName=null;
		slider.sliderValue=(16.0f-zoomNotch)/(16.0f-4.0f);
		slider.functionName=functionName;
	}
	
	/// <summary>
	/// Same target as ZoomIn, but it is reached by a 0.2 s linear iTween instead of a jump.
	/// </summary>
	private void panCameraIn(float targetZoom) {
		Vector3 mousePos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		Vector3 dist = mousePos - Camera.main.transform.position;
		dist = dist / 4.0f;
		Vector3 dest = mousePos - dist;
		dest = ensurePan(dest,targetZoom);
		
		iTween.MoveTo (Camera.main.gameObject, 
			iTween.Hash (
				"position", dest,
				"time",.2,
				"easetype", iTween.EaseType.linear));
	}
		
	private void panCameraOut(float targetZoom) {
		Vector3 dest = ensurePan(Camera.main.transform.position,targetZoom);
		iTween.MoveTo (Camera.main.gameObject, 
			iTween.Hash (
				"position", dest,
				"time",.2,
				"easetype", iTween.EaseType.linear));
	}
		

	//	here we are limiting the left/right up/down motion to keep things
	//	on the screen-  :
    //		If the target lefts is smaller than the screen then:  push back in from whichever edge.
    //		If the target is larger than the screen, then:  keep the screen inside the edges as much as possible
    private Vector3 ensurePan (Vector3 target, float targetZoom) {		
		// Screen extents in world units are pixels times zoom. Example: a 1024x768 screen at zoom
		// 1 gives padding 30, so y is kept within 304.1..1696.1, letting the view overrun each map
		// edge by the 50-unit menu plus the padding.
		float screenXSpace = Screen.width*targetZoom;
		float screenYSpace = Screen.height*targetZoom;
		float padding = 30*targetZoom;
		float mapXDim=GALAXY_BACKGROUND_WIDTH;
		float mapYDim=GALAXY_BACKGROUND_HEIGHT;
		
		
		float xMin = target.x -(screenXSpace/2);
		float xMax = target.x +(screenXSpace/2);
		float yMax = target.y +(screenYSpace/2);
		float yMin = target.y -(screenYSpace/2);
		
		BOTTOM_MENU_HEIGHT=50;
		TOP_MENU_HEIGHT=50;
		LEFT_MENU_HEIGHT=50;
		RIGHT_MENU_HEIGHT=50;
		
		// screenYSpace/targetZoom is just Screen.height, so this centring branch depends only on
		// pixel height (at least 2100). Because both menus are 50, their terms cancel and give
		// y=1000.1.
		if (mapYDim/targetZoom<=screenYSpace/targetZoom-BOTTOM_MENU_HEIGHT-TOP_MENU_HEIGHT) {
			target.y=(int)(mapYDim/2)+0.1f-((((float)BOTTOM_MENU_HEIGHT*(float)targetZoom)/2))+(((float)TOP_MENU_HEIGHT*(float)targetZoom)/2);
		} else if (yMin<-padding-((float)BOTTOM_MENU_HEIGHT*targetZoom)) {
			target.y=(int)(-padding-((float)BOTTOM_MENU_HEIGHT*(float)targetZoom) + screenYSpace/2)+ 0.1f;
		} else if (yMax>=(mapYDim+((float)TOP_MENU_HEIGHT*targetZoom))+padding) {
			target.y=(int)(mapYDim+((float)TOP_MENU_HEIGHT*(float)targetZoom)+padding-screenYSpace/2)+ 0.1f;
		}
		
		// Same rule horizontally; it centres at x=1000.1 once Screen.width is at least 2100.
		if (mapXDim/targetZoom<=screenXSpace/targetZoom-LEFT_MENU_HEIGHT-RIGHT_MENU_HEIGHT) {
			target.x=(int)(mapXDim/2)+0.1f-((((float)LEFT_MENU_HEIGHT*(float)targetZoom)/2))+(((float)RIGHT_MENU_HEIGHT*(float)targetZoom)/2);
		} else if (xMin<-padding-((float)LEFT_MENU_HEIGHT*targetZoom)) {
			target.x=(int)(-padding-(((float)LEFT_MENU_HEIGHT)*((float)targetZoom))+ screenXSpace/2)+ 0.1f;
		} else if (xMax>=(mapXDim+((float)RIGHT_MENU_HEIGHT*targetZoom))+padding) {
			target.x=(int)(mapXDim+((float)RIGHT_MENU_HEIGHT*(float)targetZoom)+padding-screenXSpace/2)+ 0.1f;
		}		
		return target;
	}
	
	
	
	/// <summary>
	/// Reports whether any iTween component on this object has the given _name.
	/// </summary>
	private bool IsTweenPlaying (string name) {
		Component[] tweens = GetComponents(typeof(iTween));
		foreach(iTween tween in tweens) {
			if (tween._name==name) {
                return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Assigning zoomLevel here also resizes the camera through the property setter.
	/// </summary>
	private void updateZoomCallback(float zoom) {
		zoomLevel=zoom;
	}
	
	private void TakeScreenShot(bool fullMap) {
	}
}
