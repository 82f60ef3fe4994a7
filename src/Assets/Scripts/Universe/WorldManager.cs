/*
 * Represents one world or wormhole node on the galaxy map. Its 20-unit grid cell gives it a UID,
 * and it links to each registered world within RANGE through GalaxyPathManager objects that both
 * ends share; it also carries score fields for pathfinding. Create instantiates the prefab under
 * GalaxySpace, AddToDS registers it in GalaxySpace.worlds and worldArray, and ConnectToNeighbors
 * or SetLocation then build paths against the registered set. The secured, inProgress and selected
 * setters create or destroy a child indicator object only when the value actually changes.
 * WriteXML and ReadXML save and restore the wormhole flag, position and selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class WorldManager : MonoBehaviour
{
	/// <summary>
	/// Maximum straight-line distance, in local units, at which ConnectToNeighbors links two
	/// worlds; at 20 units per cell that is 15 cells.
	/// </summary>
	public const int RANGE = 300;
	
	/// <summary>
	/// Scratch state for pathfinding, reset by ResetGraphData; NonSerialized keeps Unity from
	/// saving it with the object.
	/// </summary>
	[System.NonSerialized]
	public float g_score;
	[System.NonSerialized]
	public float h_score;
	[System.NonSerialized]
	public float f_score;
	[System.NonSerialized]
	public WorldManager came_from;
	
	/// <summary>
	/// Set by Create or ReadXML; a wormhole reads as secured through the secured getter and skips
	/// the sphere setup in Start.
	/// </summary>
	[System.NonSerialized]
	public bool wormholeMode = false;
	[System.NonSerialized]
	public bool touchedByFlood = false;
	
	/// <summary>
	/// Paths touching this world; ConnectToWorld puts each GalaxyPathManager into both end worlds'
	/// lists.
	/// </summary>
	[System.NonSerialized]
	public List<GalaxyPathManager> paths;
	
	private GameObject selectionIndicator;
	private GameObject securedIndicator;
	private GameObject inProgressIndicator;
	
	/// <summary>
	/// Guards AddToDS against registering twice and tells SetLocation whether to move the
	/// worldArray entry.
	/// </summary>
	private bool addedToDS = false;
	
	private Transform sparkle;
	private System.Random rand;
	private int updateCount;
	

	
	private bool _secured = false;
	public bool secured
	{
		get
		{
			// A wormhole always reads as secured, whatever _secured holds.
			return _secured || wormholeMode;
		}
		set
		{
			bool preSecured = _secured;
			_secured = value;
			// Indicator work happens only on a false-to-true or true-to-false change; assigning
			// the same value again leaves the indicator untouched.
			if( !preSecured && value )
			{
				// Any leftover indicator is destroyed first so a fresh one does not end up beside
				// an old one.
				if( securedIndicator != null )
					Destroy( securedIndicator );
				securedIndicator = (GameObject)GameObject.Instantiate( Resources.Load( "SecuredIndicator" ) );
				securedIndicator.transform.parent = this.transform;
				securedIndicator.transform.localPosition = new Vector3( 0f, 0f, 0.1f );
				securedIndicator.GetComponent< PackedSprite >().SetColor( new Color( 0f, 1f, 0f ) );
				securedIndicator.transform.localScale = new Vector3( 1.3f,1.3f,1f );
			}
			else if( preSecured && !value )
			{
				if( securedIndicator != null )
					Destroy( securedIndicator );
				securedIndicator = null;
			}
		}
	}
	
	private bool _inProgress = false;
	public bool inProgress
	{
		get
		{
			return _inProgress;
		}
		set
		{
			bool preProgress = _inProgress;
			_inProgress = value;
			
			// Same change-only pattern as secured, with a yellow indicator raised 3 units on local
			// y.
			if( !preProgress && value )
			{
				if( inProgressIndicator != null )
					Destroy( inProgressIndicator );
				inProgressIndicator = (GameObject)GameObject.Instantiate( Resources.Load( "InProgressIndicator" ) );
				inProgressIndicator.transform.parent = this.transform;
				inProgressIndicator.transform.localPosition = new Vector3( 0f, 3f, 0.1f );
				inProgressIndicator.GetComponent< PackedSprite >().SetColor( new Color( 1f, 1f, 0f ) );
				inProgressIndicator.transform.localScale = new Vector3( 1.3f,1.3f,1f );
			}
			else if( preProgress && !value )
			{
				if( inProgressIndicator != null )
					Destroy( inProgressIndicator );
				inProgressIndicator = null;
			}
		}
	}
	
	private bool _selected;
	public virtual bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			bool preSelected = _selected;
			_selected = value;
			// Same change-only pattern; this indicator sits at z -0.1, the opposite side from the
			// secured and in-progress ones at +0.1.
			if( !preSelected && value )
			{
				if( selectionIndicator != null )
					Destroy( selectionIndicator );
				selectionIndicator = (GameObject)GameObject.Instantiate( Resources.Load( "SelectionIndicator" ) );
				selectionIndicator.transform.parent = this.transform;
				selectionIndicator.transform.localPosition = new Vector3( 0f, 0f, -0.1f );
				selectionIndicator.transform.localScale = new Vector3( 1f,1f,1f );
			}
			else if( preSelected && !value )
			{
				if( selectionIndicator != null )
					Destroy( selectionIndicator );
				selectionIndicator = null;
			}
		}
	}
	
	/// <summary>
	/// Returns the cell X for this world.
	/// </summary>
	public int galaxySpaceX
	{
		get
		{
			// Cells are 20 units wide and the cast truncates toward zero, so x = 59 gives 2 and x
			// = -5 gives 0.
			return (int)(this.transform.localPosition.x / 20f);
		}
	}
	
	/// <summary>
	/// Returns the cell Y for this world.
	/// </summary>
	public int galaxySpaceY
	{
		get
		{
			return (int)(this.transform.localPosition.y / 20f);
		}
	}
	
	/// <summary>
	/// Returns the UID (location index) for this world.
	/// </summary>
	public int worldUID
	{
		get
		{
			// Row-major index into a 100-column grid: cell (3, 7) gives 3 + 700 = 703. Both cell
			// coordinates must lie in 0..99, or the UID aliases another cell or leaves 0..9999.
			return galaxySpaceX + (galaxySpaceY * 100);
		}
	}
	
	/// <summary>
	/// Returns the cell X for this coordinate.
	/// </summary>
	public static int GetGalaxySpaceX( float coordX )
	{
		// Same 20-unit truncation as galaxySpaceX, applied to a raw coordinate.
		return (int)(coordX / 20f);
	}
	
	/// <summary>
	/// Returns the cell Y for this coordinate.
	/// </summary>
	public static int GetGalaxySpaceY( float coordY )
	{
		return (int)(coordY / 20f);
	}
	
	private WorldManager _pathIndicatorNextWorld;
	/// <summary>
	/// Highlights the path from this world to the given neighbour. The previously highlighted path
	/// goes back to showing only when either end is secured, with its normal color; the new one is
	/// forced visible, blue if either end is secured and red otherwise. GetPathTo returns null for
	/// a world with no path here, so the value must be a connected neighbour.
	/// </summary>
	public WorldManager pathIndicatorNextWorld
	{
		set
		{
			if( value == null )
			{
				if( _pathIndicatorNextWorld != null )
				{
					GalaxyPathManager prevPath = GetPathTo( _pathIndicatorNextWorld );
					prevPath.gameObject.SetActiveRecursively( this.secured || _pathIndicatorNextWorld.secured );
					prevPath.ResetColor();
				}
			}
			else if( _pathIndicatorNextWorld != null && _pathIndicatorNextWorld != value )
			{
				// Assigning the same world again skips this restore and just re-highlights it
				// below.
				GalaxyPathManager prevPath = GetPathTo( _pathIndicatorNextWorld );
				prevPath.gameObject.SetActiveRecursively( this.secured || _pathIndicatorNextWorld.secured );
				prevPath.ResetColor();
			}
			if( value != null )
			{
				// turn the new one on
				GalaxyPathManager path = GetPathTo( value );
				path.gameObject.SetActiveRecursively( true );
				if( this.secured || value.secured )
					path.SetColor( new Color( 0.2f,0.25f,1f ) );
				else
					path.SetColor( new Color( 1f,0f,0f ) );
			}
			
			_pathIndicatorNextWorld = value;
		}
	}
	
	/// <summary>
	/// Creates a new WorldManager at the given position.
	/// </summary>
	public static WorldManager Create( Vector3 pos, bool wormhole )
	{
		// Wormholes get the wormhole prefab and wormholeMode; ordinary worlds get the world prefab
		// turned 15 degrees about z. Either way the object is only parented under
		// GalaxySpace.worldsGO, and AddToDS must still register it.
		WorldManager wm;
		if( wormhole )
		{
			wm = ((GameObject)GameObject.Instantiate( Resources.Load( "GalaxyWormhole" ), pos, Quaternion.identity )).GetComponent<WorldManager>();
			wm.gameObject.name = "GalaxyWormhole";
			wm.wormholeMode = true;
		}
		else
		{
			wm = ((GameObject)GameObject.Instantiate( Resources.Load( "GalaxyWorld" ), pos, Quaternion.identity )).GetComponent<WorldManager>();
			wm.gameObject.name = "GalaxyWorld";
			wm.transform.Rotate( 0f, 0f, 15f );
		}
		wm.gameObject.transform.parent = GalaxySpace.instance.worldsGO.transform;
		return wm;
	}
	
	/// <summary>
	/// Returns the world with the given world UID.
	/// </summary>
	public static WorldManager GetWorldByUID( int worldUID )
	{
		// UIDs outside the 10000-entry array return null instead of throwing.
		if( worldUID < 0 || worldUID >= 10000 )
			return null;
		return GalaxySpace.instance.worldArray[ worldUID ];
	}
	
	void Awake ()
	{
		// Awake runs on Instantiate, so paths exists before another world's ConnectToWorld can
		// append to it.
		paths = new List<GalaxyPathManager>();
		sparkle = this.transform.Find( "Sparkle" );
	}
	
	public void AddToDS()
	{
		if( !addedToDS )
		{
			GalaxySpace.instance.worlds.Add( this );
			// The slot is computed from the current position, so the world has to be placed before
			// it is registered.
			GalaxySpace.instance.worldArray[ galaxySpaceX + galaxySpaceY * 100 ] = this;
			addedToDS = true;
		}
	}
	
	void Start ()
	{
		if( !wormholeMode )
		{
			rand = new System.Random();

			int numSectors = 10;
			int numPlanets = 10;
			
			// scale the world icon down by a factor based on the number of systems in the sector
			float scale = Mathf.Sqrt( numSectors * numPlanets ) / 78.1f;
			
			float speedMod = 0.5f + (((float)rand.NextDouble()) * 0.5f);
			
			this.transform.localScale = new Vector3( scale, scale, scale );
			// For a non-negative UID, worldUID % 16 picks one of 16 types, so a world's look
			// follows its cell.
			this.transform.Find( "Sphere" ).GetComponent<GalaxyWorldSphere>().worldType = worldUID % 16;
			// Smaller worlds spin faster; at scale 0.128 the rate is about -3.9.
			this.transform.Find( "Sphere" ).GetComponent<GalaxyWorldSphere>().rotationRate = -1/scale * 0.5f;
			this.transform.Find( "Sphere" ).GetComponent<GalaxyWorldSphere>().Init();
			
			this.transform.Find( "Atmosphere" ).GetComponent<GalaxyWorldSphere>().Init();
		}
	}
	
	void Update ()
	{
		updateCount++;
		// An active Sparkle is switched off when seen, while its scale is still jittered every
		// fifth frame to between 0.95 and 1.05.
		if( sparkle != null && sparkle.gameObject.active )
			sparkle.gameObject.active = false;
		if( sparkle != null && updateCount % 5 == 0 )
		{
			float scale = 0.95f + ((float)rand.NextDouble() * 0.1f );
			sparkle.localScale = new Vector3( scale, scale, 1 );
		}
	}
	
	/// <summary>
	/// Always called when starting pathfinding.
	/// </summary>
	public void ResetGraphData()
	{
		g_score = 0f;
		h_score = 0f;
		// f_score starts at float.MaxValue so any real estimate compares lower.
		f_score = float.MaxValue;
		came_from = null;
	}
	
	public bool IsWorldReachable()
	{
		// Reachable means secured itself or one path away from a secured world; only direct
		// neighbours are checked.
		if( secured ) // we're secured
			return true;
		foreach( GalaxyPathManager pm in paths )
		{
			WorldManager w = pm.GetOtherEnd( this );
			if( w.secured )
				return true;
		}
		return false;
	}
	
	public void ConnectToNeighbors()
	{
		foreach( WorldManager wm in GalaxySpace.instance.worlds )
		{
			// The HasPathToWorld check stops a second path when the neighbour already made one to
			// this world, since both worlds list the shared path.
			if( wm != this && DistanceToWorld( wm ) <= RANGE && !HasPathToWorld( wm ) )
				ConnectToWorld( wm );
		}
	}
	
	public void DisconnectFromNeighbors()
	{
		// Iterates over a copy so paths can change, for example through RemovePath, while paths
		// are destroyed.
		GalaxyPathManager[] ps = paths.ToArray();
		foreach( GalaxyPathManager pm in ps )
		{
			pm.DestroyPath();
		}
	}
	
	public void RemovePath( GalaxyPathManager path )
	{
		paths.Remove( path );
	}
	
	public void SetLocation( Vector3 pos )
	{
		// Order matters: paths are dropped, the old worldArray slot is cleared only if it still
		// holds this world, the position changes, the new slot is claimed, then paths are rebuilt
		// from the new spot. Claiming overwrites whatever world held that slot.
		DisconnectFromNeighbors();
		if( addedToDS && GetWorldByUID( worldUID ) == this )
			GalaxySpace.instance.worldArray[ worldUID ] = null;
		this.transform.localPosition = pos;
		if( addedToDS )
			GalaxySpace.instance.worldArray[ worldUID ] = this;
		ConnectToNeighbors();
	}
	
	private float DistanceToWorld( WorldManager wm )
	{
		// Uses x and y only; z is ignored. From (0, 0) to (180, 240) the distance is exactly 300,
		// equal to RANGE, so the two worlds link.
		Vector3 pos = wm.transform.localPosition;
		float dx = pos.x - this.transform.localPosition.x;
		float dy = pos.y - this.transform.localPosition.y;
		return Mathf.Sqrt( dx*dx + dy*dy );
	}
	
	public bool HasPathToWorld( WorldManager wm )
	{
		foreach( GalaxyPathManager pm in paths )
			if( pm.GetOtherEnd( this ) == wm )
				return true;
		return false;
	}
	
	private void ConnectToWorld( WorldManager wm )
	{
		GameObject path = (GameObject)GameObject.Instantiate( Resources.Load( "GalaxyPath" ), new Vector3( 0f, 0f, 0f), Quaternion.identity );
		path.name = "GalaxyPath";
		// The new path starts hidden unless either end is secured, the same rule used when a
		// highlighted path is restored.
		path.SetActiveRecursively( this.secured || wm.secured );
		GalaxyPathManager pm = path.GetComponent<GalaxyPathManager>();
		pm.startWorld = this;
		pm.endWorld = wm;
		// The same GalaxyPathManager goes into both worlds' lists, so either end can find it.
		paths.Add( pm );
		wm.paths.Add( pm );
	}
	
	public GalaxyPathManager GetPathTo( WorldManager um )
	{
		foreach( GalaxyPathManager pm in paths )
			if( pm.GetOtherEnd( this ) == um )
				return pm;
		// No path links the two worlds, so callers get null.
		return null;
	}
	
	public XmlElement GetXMLRoot( XmlNode doc )
	{
		return XMLHelper.WriteNode( doc, "World" );
	}
	
	public XmlNode WriteXML( XmlNode doc )
	{
		// secured and inProgress are not written; only the wormhole flag, local position and
		// selection are saved.
		XmlElement worldRoot = GetXMLRoot( doc );
		
		XMLHelper.WriteNode( worldRoot, "wh", wormholeMode );
		
		XMLHelper.WriteNode( worldRoot, "cX", this.transform.localPosition.x );
		XMLHelper.WriteNode( worldRoot, "cY", this.transform.localPosition.y );
		XMLHelper.WriteNode( worldRoot, "cZ", this.transform.localPosition.z );
		
		XMLHelper.WriteNode( worldRoot, "se", selected );
		
		return worldRoot;
	}
	
	public void ReadXML( XmlNode node )
	{
		wormholeMode = XMLHelper.ReadBoolNode( node, "wh" );
		
		float pX = XMLHelper.ReadFloatNode( node, "cX" );
		float pY = XMLHelper.ReadFloatNode( node, "cY" );
		float pZ = XMLHelper.ReadFloatNode( node, "cZ" );
		// Position is set directly, not through SetLocation, so worldArray and paths are not
		// updated here.
		this.transform.localPosition = new Vector3( pX, pY, pZ );
		
		// Assigning through the selected setter recreates the selection indicator when the saved
		// value is true.
		selected = XMLHelper.ReadBoolNode( node, "se" );
	}
}
