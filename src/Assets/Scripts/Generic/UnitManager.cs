/*
 * Base component for placed units on the map grid. It holds health, ammo and AC ammo, build state,
 * coordinates with an altitude, and power-line Path links to neighbouring units. Awake takes a
 * unique id and puts the unit into the build state. Start claims grid cells, wires paths and
 * creates resource bars. GameUpdate, called once per game update, then runs the damage flash, stun
 * countdown, orbital flight, creeper damage and healing, sub-managers, script cores and packet
 * requests. Packets arrive through AssignPacket and ApplyPacket, DestroyUnit tears everything
 * down, and WriteXML and ReadXML save and restore the state.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements IManager through its GameUpdate, the same call it makes on each entry in its managers
/// list.
/// </summary>
public class UnitManager : MonoBehaviour, IManager
{
	/// <summary>
	/// World-unit height above the landing point where a drop starts, and the height an ascent must
	/// pass before the unit is removed. HandleOrbitalMechanics also divides by it to turn the
	/// remaining distance into scale and depth.
	/// </summary>
	const float DROP_DISPLACEMENT_Y = 2000;
   
    /// <summary>
    /// Shared by every instance: each Awake copies the current value into unitUID and then advances
    /// it, so ids follow creation order. ReadXML later replaces a unit's id with the saved one
    /// without moving this counter.
    /// </summary>
    [NonSerialized]
    public static int currentUID = 0;
    [NonSerialized]
   	public int unitUID;

   	/// <summary>
   	/// Friendly units are added to the friendly unit map at their cell in Start and removed from
   	/// the current cell in DestroyUnit.
   	/// </summary>
   	public bool friendly = true;     
    [NonSerialized]
    public int group = 0;
    [NonSerialized]
    public bool doNotPersist = false;

    // Commonly used info
    [NonSerialized]
   	public CommandNodeManager primaryCommandNode;
    /// <summary>
    /// SetColorOfPaths reads these two links. A path gets powered colours only when this unit has a
    /// command node and the far end has one or is one. Otherwise it is yellow if both ends have a
    /// supply drone, and grey if not.
    /// </summary>
    [NonSerialized]
   	public SupplyDroneManager primarySupplyDrone;
    /// <summary>
    /// Helper components that GameUpdate runs each update, before the script cores and the packet
    /// requests.
    /// </summary>
    [NonSerialized]
   	public List<IManager> managers;
    /// <summary>
    /// Power lines touching this unit. ConnectToUnit adds the same Path object to both ends' lists,
    /// so each link appears once in each endpoint's list.
    /// </summary>
    [NonSerialized]
    public List<Path> paths;

   	/// <summary>
   	/// InCreeper tests creeper first. When creeperDamages is true the anti-creeper branch is never
   	/// reached, so antiCreeperDamages only matters for units that ignore creeper.
   	/// </summary>
   	public bool creeperDamages = true;   
   	public bool antiCreeperDamages = false;   
   	public bool showHealthBar = true; 
   	public bool showAmmoBar = false;
    public bool showAmmoACBar = false;	
    public float baseHeight = 0;
    public bool multipleRotationImages = false;
    /// <summary>
    /// When set, Damage sends the unit back up with AscendToOrbit at zero health instead of calling
    /// DestroyUnit.
    /// </summary>
    protected bool returnToOrbitRatherThanDestroy = false;
	
    [NonSerialized]
    public bool initialized = false;
    /// <summary>
    /// Length in updates of the red damage flash. Damage starts alarmQuell at this value only once
    /// the previous flash has ended, and GameUpdate counts it down while fading the tint from red
    /// to white. At alarmQuell 59 the green and blue channels are (60 - 59) / 60 ≈ 0.02, and they
    /// reach 1 when it hits 0.
    /// </summary>
    protected int ALARMDELAY = 60;
    protected int alarmQuell = 0;
    public float MAX_AMMO;
    public float MAX_AMMOAC;
    /// <summary>
    /// Headroom kept below MAX_AMMOAC. RequestPacketAC stops asking once ammoAC plus packets
    /// already assigned reaches MAX_AMMOAC minus this value; a maximum of 20 and a hedge of 2 stop
    /// requests at 18.
    /// </summary>
    public float MAX_AMMOAC_HEDGE;
    /// <summary>
    /// Stun sets stunnedCount to this many updates; a new stun restarts the count rather than
    /// adding to it.
    /// </summary>
    public int STUN_TIME = 120;
    public float MAX_HEALTH = 10;
    [NonSerialized]
    public float CREEPER_DAMAGE_RATE = 0.0041666667f;
    [NonSerialized]
    public float HEAL_RATE = 0.001f;

    public const int BLOCK_UPDATE_RATE = 30; // game frames a second
    [NonSerialized]
    public float AMMO_REQUEST_THRESHOLD = 1f;
    [NonSerialized]
    public bool SLOW_DAMAGE = true;
    
    [NonSerialized]
    public float health;
    [NonSerialized]
    public float ammo;
    [NonSerialized]
    public float ammoAC = 0.0f;
    [NonSerialized]
    public int stunnedCount;
    /// <summary>
    /// Seeded with -999 so the first GameUpdate always sees a change and fills the bar. After that
    /// the bars are refreshed only when their value moves.
    /// </summary>
    [NonSerialized]
    public float lastHealth = -999;  // A dirty-flag style variable            
    [NonSerialized]
    public float lastAmmo = -999;
    [NonSerialized]
    public float lastAmmoAC = -999;

    /// <summary>
    /// Awake starts the unit in the building state only when this is true, so units that never
    /// request packets begin finished. RequestPacket also returns false for them.
    /// </summary>
    public bool REQUEST_PACKETS = true;
    public bool REQUEST_PACKETACS = false;
    public bool CAN_REQUEST_AMMO = true;
    /// <summary>
    /// When false, HookUp tears down every path and CheckPath rejects this unit as a target.
    /// AscendToOrbit clears it and DroppedFromOrbit sets it again.
    /// </summary>
    public bool CONNECTABLE = true;             // Whether plants can connect through it
    [NonSerialized]
    public bool destroyed = false;
    [NonSerialized]
    public bool DESTROY_ON_FULL_DAMAGE = true;            // Whether we get destroyed upon heavy damage
    [NonSerialized]
    public float MAX_ALTITUDE = 20;
    [NonSerialized]
    public float SHADOW_DIST = 20;        // Higher numbers = wider shadow spread
    [NonSerialized]
    public float SHADOW_SCALE = 0.6f;      // Higher numbers = thinner shadow closer to unit
    [NonSerialized]
    public float SHADOW_ALPHA = 0.4f;      // Higher numbers = lighter shadow closer to unit
    /// <summary>
    /// The child named UnitShadow, looked up in Awake. The isBuilding setter hides it while the
    /// unit is under construction.
    /// </summary>
    protected Transform shadowTransform = null;
    [NonSerialized]
    public bool applyAlphaToShadow = true;

    [NonSerialized]
    public bool droppingFromOrbit = false;
    [NonSerialized]
    public bool ascendingToOrbit = false;
    [NonSerialized] 
    public float DROP_SCALE = 10;
    /// <summary>
    /// Orbital flight state. The target is the landing or lift-off point and current is where the
    /// sprite is drawn, and only the vertical current value changes during flight. The scale
    /// snapshot lets an ascent grow from the unit's size at lift-off.
    /// </summary>
    private float orbitalDropTargetX;
    private float orbitalDropTargetY;
    private float orbitalDropCurrentX;
    private float orbitalDropCurrentY;
    private float orbitalDropCurrentScale;
    /// <summary>
    /// Translucent marker left at the landing cell during a drop; it is destroyed on landing or in
    /// DestroyUnit.
    /// </summary>
    [NonSerialized]
    public GameObject droppingGhost;
    /// <summary>
    /// Set by DropFromOrbit after its first step and cleared at the start of the next in-flight
    /// GameUpdate. WriteXML saves it only while it is set.
    /// </summary>
    [NonSerialized]
    public bool droppingFromOrbitJustBegan = false;
    private float orbitalDropScaleSnapshot = 1.0f;
    /// <summary>
    /// By default a drop moves 1/16 of the remaining height per update. The ascent branch uses a
    /// fixed 16 and does not read this field.
    /// </summary>
    protected float ORBITAL_DROP_DIVISOR = 16f;
    [NonSerialized]
    public bool audioOnDestroy = true;

    // Pathfinding
    [NonSerialized]
    public float g_score;
    [NonSerialized]
    public float h_score;
    [NonSerialized]
    public float f_score;
    [NonSerialized]
    public UnitManager came_from;

    [NonSerialized]
   	public int updateCount = 0;
   	
   	[NonSerialized]
   	public List<CrplCore> crplCores = null;
   	
   	[NonSerialized]
   	public int runnerCount = 0;

   	[NonSerialized]
   	public bool showTraceWindow = false;
   	
    /// <summary>
    /// Construction packets needed to finish building: each construction packet adds 1 health until
    /// health reaches this value. A cost of 0 completes the unit at the end of its first
    /// GameUpdate, and Start then creates no health bar.
    /// </summary>
    public int BUILD_COST = 5;
    [NonSerialized]
   	public int PACKET_REQUEST_RATE = 15;
    [NonSerialized]
   	public int PACKETAC_REQUEST_RATE = 15;
   	/// <summary>
   	/// Outstanding unserved requests. RequestPacket raises it only from 0 to 1, AssignPacket lowers
   	/// it when a packet is dispatched, and disabling the unit resets it to 0.
   	/// </summary>
   	protected int packetRequestSize = 0;
    [NonSerialized]
   	public PacketManager.PACKET_TYPE packetRequestType = PacketManager.PACKET_TYPE.AMMO;
    /// <summary>
    /// Global update count at the moment the current request was raised.
    /// </summary>
    [NonSerialized]
   	public int packetRequestTime = 0;
   	/// <summary>
   	/// Packets dispatched but not yet applied. RequestPacket counts them as already received, so a
   	/// unit doesn't over-order while packets are in transit.
   	/// </summary>
   	int assignedPackets = 0;
   	/// <summary>
   	/// Counts down in GameUpdate only while no request is outstanding, so the wait after a request
   	/// starts once that request has been served.
   	/// </summary>
   	int packetRequestDelay = 0;
   	public int PACKET_REQUEST_QUELL = 5;
   	/// <summary>
   	/// While above zero, NeedsPacket reports no need even with a request outstanding. GameUpdate
   	/// counts it down each update.
   	/// </summary>
   	int packetRequestQuell = 0;
   	
   	int packetACRequestSize = 0;
    [NonSerialized]
   	public PacketManager.PACKET_TYPE packetACRequestType = PacketManager.PACKET_TYPE.AC;
    [NonSerialized]
   	public int packetACRequestTime = 0;
   	int assignedPacketACs = 0;
   	int packetACRequestDelay = 0;
    
   	/// <summary>
   	/// Cell of the shadow at the last visibility check; -1 forces the first check.
   	/// CheckShadowVisibility re-tests the terrain only when the shadow moves to a new cell.
   	/// </summary>
   	private int lastShadowGameSpaceX = -1;
   	private int lastShadowGameSpaceY = -1;

    /// <summary>
    /// Shadow offset from the unit, computed by UpdateShadowPosition. zAlt is the coordZ recorded
    /// the last time UpdateTransform saw the altitude change.
    /// </summary>
    private float xAlt;
    private float yAlt;
    private float zAlt;
    GameObject selectionIndicator;
    GameObject editSelectionIndicator;

	protected ResourceBar healthBar = null;
	protected ResourceBar ammoBar = null;
    protected Color ammoBarColor = Color.red;
    protected ResourceBar ammoACBar = null;
    /// <summary>
    /// Bar offsets and widths in local units relative to the unit. By default the health bar sits
    /// 11 units below centre and the ammo bars 11 above, each 20 wide and starting 10 left of
    /// centre.
    /// </summary>
    protected float healthBarX = -10f;
    protected float healthBarY = -11f;
    protected float healthBarWidth = 20;
    protected float ammoBarX = -10f;
    protected float ammoBarY = 11f;
    protected float ammoBarWidth = 20;
    protected float ammoBarACX = -10f;
    protected float ammoBarACY = 11f;
    protected float ammoBarACWidth = 20;
   	
    /// <summary>
    /// Sprite frames driven by state: TakeOff follows altitude in UpdateTransform and Rotations
    /// follows heading in the rotation setter. Both are looked up in Start and may be null.
    /// </summary>
    private PackedSprite packedSprite;
	private UVAnimation takeOffAnimation;
	private UVAnimation rotationAnimation;
	
    [NonSerialized]
    public float nullifierDamageAmt = 0;
    
    [NonSerialized]
    public bool overrideNoSelect = false;

    /// <summary>
    /// Footprint size in grid cells. For selectable units Awake derives it from the BoxCollider
    /// size divided by 8. The footprint loops use only half of it, rounded down, on each side of
    /// the centre cell.
    /// </summary>
    public int unitGameSpaceWidth = 0;
    public int unitGameSpaceHeight = 0;
    public bool createFootprint = true;
    /// <summary>
    /// Centre cell of the footprint currently claimed; -1 means no cells are claimed.
    /// </summary>
    private int footprintDeployedX = -1;
    private int footprintDeployedY = -1;
    
    /// <summary>
    /// Saved only when nonzero; ReadXML resets it to 0 when the value is absent.
    /// </summary>
    [NonSerialized]
    public float targetCoordOffsetX = 0;
    [NonSerialized]
    public float targetCoordOffsetY = 0;

    public bool selectable = true;
    private bool _enabled = true;
    private bool _armed = true;
    private bool _resupplied = true;
    private bool _isBuilding;
    private bool _selected;
    private bool _editSelected;
    private float _coordX;
    private float _coordY;
    /// <summary>
    /// Starts at 99 so that the first coords assignment with any ordinary z counts as a change and
    /// runs the scale and shadow update.
    /// </summary>
    private float _coordZ = 99;
    private float _rotation;
    
    GameObject indicatorDeactivated;
    GameObject indicatorDisarmed;
    GameObject indicatorStopResupplied;

    EffectManager stunnedEffect;

    public float baseScale = 1;
    public float topScaleAddition = 0.3f;
    public float zCoordScale = 1;
    /// <summary>
    /// Smoothed brightness for this unit's power lines, eased between 0.2 and 1 by SetColorOfPaths.
    /// </summary>
    float slidingV = 1;

    /// <summary>
    /// Sprite cached for the red damage flash. aqq is set when the unit has no PackedSprite, so the
    /// lookup is not repeated every update.
    /// </summary>
    private PackedSprite aqps;
    private bool aqq;
    /// <summary>
    /// Guards DestroyUnit so that script cores get their final update and go back to the pool only
    /// once.
    /// </summary>
    private bool beenThroughCores;

    [NonSerialized]
    public static int CONNECT_RANGE = 10;

    // Selection
    public virtual bool enabled
    {
        // This property hides the inherited Behaviour.enabled, so through a UnitManager reference
        // it toggles game state and the red deactivated overlay, not Unity's component updates.
        // The overlay is created only when missing, so repeated writes of false add no extra
        // copies.
        set
        {
            if (value)
            {
                if (indicatorDeactivated != null)
                {
                    // The reference is not cleared here. Once destruction completes, Unity's
                    // overloaded == makes the object compare equal to null, so a later disable
                    // builds a fresh overlay.
                    Destroy(indicatorDeactivated);
                }
            }
            else
            {
                if (indicatorDeactivated == null)
                {
                    indicatorDeactivated = (GameObject)Instantiate(Resources.Load("IndicatorDeactivated"));
                    indicatorDeactivated.name = "IndicatorDeactivated";
                    indicatorDeactivated.transform.parent = transform;
                    indicatorDeactivated.transform.localPosition = new Vector3(0, 0, -0.1f);
                    PackedSprite ps = indicatorDeactivated.GetComponent<PackedSprite>();
                    ps.SetColor(new Color(1, 0, 0));
                    ps.width = GetComponent<PackedSprite>().width;
                    ps.height = GetComponent<PackedSprite>().height;
                }
            }
            _enabled = value;
			// Dropping the outstanding request means a disabled unit is not served. RequestPacket
			// also refuses to raise new requests while the unit is disabled.
			if (!value)
				packetRequestSize = 0;
        }
        get
        {
            return _enabled;
        }
    }

    public virtual bool armed
    {
        // Stores the flag and shows a translucent red overlay while the unit is disarmed. The
        // overlay is sized from the unit's own sprite.
        set
        {
            if (value)
            {
                if (indicatorDisarmed != null)
                {
                    Destroy(indicatorDisarmed);
                }
            }
            else
            {
                if (indicatorDisarmed == null)
                {
                    indicatorDisarmed = (GameObject)Instantiate(Resources.Load("IndicatorDisarmed"));
                    indicatorDisarmed.name = "IndicatorDisarmed";
                    indicatorDisarmed.transform.parent = transform;
                    indicatorDisarmed.transform.localPosition = new Vector3(0, 0, -0.11f);
                    PackedSprite ps = indicatorDisarmed.GetComponent<PackedSprite>();
                    ps.SetColor(new Color(1, 0, 0, 0.3f));
                    ps.width = GetComponent<PackedSprite>().width;
                    ps.height = GetComponent<PackedSprite>().height;
                }
            }
            _armed = value;
        }
        get
        {
            return _armed;
        }
    }

    public virtual bool resupplied
    {
        set
        {
            if (value)
            {
                if (indicatorStopResupplied != null)
                {
                    Destroy(indicatorStopResupplied);
                }
            }
            else
            {
                if (indicatorStopResupplied == null)
                {
                    // Reuses the disarmed prefab with a faint white tint, renamed so that
                    // SetColorRecursive can skip it. RequestPacket and RequestPacketAC raise
                    // requests only while this flag is true.
                    indicatorStopResupplied = (GameObject)Instantiate(Resources.Load("IndicatorDisarmed"));
                    indicatorStopResupplied.name = "IndicatorStopResupplied";
                    indicatorStopResupplied.transform.parent = transform;
                    indicatorStopResupplied.transform.localPosition = new Vector3(0, 0, -0.11f);
                    PackedSprite ps = indicatorStopResupplied.GetComponent<PackedSprite>();
                    ps.SetColor(new Color(1, 1, 1, 0.25f));
                    ps.width = GetComponent<PackedSprite>().width;
                    ps.height = GetComponent<PackedSprite>().height;
                }
            }
            _resupplied = value;
        }
        get
        {
            return _resupplied;
        }
    }

    public virtual bool isBuilding
    {
        set
        {
            // The old value is kept so BuildComplete runs only on a true-to-false transition, not
            // on every write of false.
            bool wasBuilding = _isBuilding;
            _isBuilding = value;
            if (shadowTransform != null)
            {
                shadowTransform.gameObject.active = !_isBuilding;
            }
            // Command nodes keep their full colour while building; every other unit is drawn at
            // 60% alpha until finished.
            if (!(this is CommandNodeManager))
            {
                if (_isBuilding)
                {
                    SetColorRecursive(new Color(1f, 1f, 1f, 0.6f));
                }
                else
                {
                    SetColorRecursive(new Color(1f, 1f, 1f, 1f));
                }
            }
            if (!value && wasBuilding)
            {
                BuildComplete();
            }
        }
        get
        {
            return _isBuilding;
        }
    }

    public virtual bool selected
    {
        set
        {
            bool oldSelected = _selected;

            // Selection is refused when overrideNoSelect is set or, in survival missions, once the
            // global update count reaches the survival spawn time. In those cases a write of true
            // reads back false.
            if (overrideNoSelect || ((GameSpace.missionMode == (int)MainMenu.MissionMode.SURVIVAL) && (GameSpace.instance.updateCount >= GameSpace.instance.SURVIVAL_SPAWN_TIME)))
                _selected = false;
            else
                _selected = value;

            if (!oldSelected && _selected)
            {
                // If we don't destroy, you see the old selection area :P
                if (selectionIndicator != null)
                {
                    Destroy(selectionIndicator);
                }
                // A new indicator is cloned from the game space's template and parented to the
                // unit, so it follows moves and rotation.
                selectionIndicator = (GameObject)Instantiate(GameSpace.instance.selectionIndicator);
                selectionIndicator.transform.parent = transform;
                selectionIndicator.transform.localPosition = new Vector3(0, 0, -0.1f);
            }
            else if (oldSelected && !_selected)
            {
                if (selectionIndicator != null)
                {
                    Destroy(selectionIndicator);
                }
                selectionIndicator = null;
            }
            // The command centre's selected count changes only on real transitions, so repeated
            // writes of the same value keep it accurate.
            if (oldSelected != _selected)
            {
                if (_selected)
                {
                    GameSpace.instance.commandCenter.selectedUnitCount++;
                }
                else
                {
                    GameSpace.instance.commandCenter.selectedUnitCount--;
                }
            }
        }
        get
        {
            return _selected;
        }
    }

    public virtual bool editSelected
    {
        // Editor selection keeps its own indicator, loaded from resources, and never touches the
        // selected-unit count.
        set
        {
            bool oldSelected = _editSelected;
    
            _editSelected = value;
            if (!oldSelected && value)
            {
                // If we don't destroy, you see the old selection area :P
                if (editSelectionIndicator != null)
                {
                    Destroy(editSelectionIndicator);
                }
                editSelectionIndicator = (GameObject)Instantiate(Resources.Load("SelectionIndicator"));
                editSelectionIndicator.transform.parent = transform;
                editSelectionIndicator.transform.localPosition = new Vector3(0, 0, -0.1f);
            }
            else if (oldSelected && !value)
            {
                if (editSelectionIndicator != null)
                {
                    Destroy(editSelectionIndicator);
                }
                editSelectionIndicator = null;
            }
        }
        get
        {
            return _editSelected;
        }
    }

    // Coordinates
    public float coordX
    {
        set
        {
            _coordX = value;
            // Changing x or y only moves the sprite and bars; the altitude-dependent scale and
            // shadow are left as they are.
            UpdateTransform(false);
        }
        get
        {
            return _coordX;
        }
    }
    public float coordY
    {
        set
        {
            _coordY = value;
            UpdateTransform(false);
        }
        get
        {
            return _coordY;
        }
    }
    public float coordZ
    {
        set
        {
            _coordZ = value;
            // Any write of z reruns the altitude work in UpdateTransform, even when the value is
            // unchanged.
            UpdateTransform(true);
        }
        get
        {
            return _coordZ;
        }
    }
    public Vector3 coords
    {
        set
        {
            bool zChanged = false;
            _coordX = value.x;
            _coordY = value.y;
            // Scale and shadow are recomputed only when z actually differs, which is why _coordZ
            // starts at 99.
            if (value.z != _coordZ)
            {
                zChanged = true;
            }
            _coordZ = value.z;
            UpdateTransform(zChanged);
        }
        get
        {
            return new Vector3(_coordX, _coordY, _coordZ);
        }
    }
    protected void SetCoordsFromScreenTransform()
    {
        // Reads back the drawn position. UpdateTransform draws y at coordY - coordZ / 2, so for a
        // grounded unit (z = 0) this gives back the exact coordinates; z is left untouched.
        _coordX = transform.localPosition.x;
        _coordY = transform.localPosition.y;
    }

    // Rotation
    public float rotation
    {
        set
        {
        	_rotation = value;
        	// Normalises into [0, 360] for inputs from -360 upward: -30 becomes 330, and 725
        	// becomes 365 and then 5. A value of exactly 360 is kept.
        	if (_rotation < 0)
        	{
        		_rotation = 360 + _rotation;
        	}
        	while (_rotation > 360)
        	{
        		_rotation -= 360;
        	}
			transform.eulerAngles = new Vector3(0, 0, _rotation);
			if (multipleRotationImages && packedSprite != null)
			{
				if (rotationAnimation != null)
				{
					// The heading picks a rotation frame in 12-degree steps. 100 degrees gives
					// (int)(100 / 12) = 8 and position 8 / 30 ≈ 0.27, while 360 gives position 1.
					float f = ((int)(_rotation / 12f)) / 30f;
					rotationAnimation.SetPosition(f);
					packedSprite.SetFrameInfo(rotationAnimation.GetCurrentFrame());
				}
				else
				{
					Debug.Log("Multiple Rotation Images specified but rotationAnimation is Null" + name);
				}
			}
			if (shadowTransform != null)
			{
				UpdateShadowPosition();
			}
			if (healthBar != null)
			{
				// Bars and the stun effect are children of the rotated unit, so each one is set
				// back to no rotation and repositioned in world space to stay level beside the
				// unit.
				healthBar.transform.rotation = Quaternion.identity;
				healthBar.transform.position = new Vector3(transform.position.x + healthBarX, transform.position.y + healthBarY, transform.position.z - 1.05f);
			}
			if (ammoBar != null)
			{
				ammoBar.transform.rotation = Quaternion.identity;
				ammoBar.transform.position = new Vector3(transform.position.x + ammoBarX, transform.position.y + ammoBarY, transform.position.z - 1.05f);
			}
			if (ammoACBar != null)
			{
				ammoACBar.transform.rotation = Quaternion.identity;
				ammoACBar.transform.position = new Vector3(transform.position.x + ammoBarACX, transform.position.y + ammoBarACY, transform.position.z - 1.05f);
			}
            if (stunnedEffect != null)
            {
                stunnedEffect.transform.position = transform.position + new Vector3(0, 0, -0.05f);
            }
        }
        get
        {
            return _rotation;
        }
    }

    public virtual void BuildComplete()
    {
        // A bar created only to show build progress is removed once building ends if the unit is
        // not meant to show health.
        if ((!showHealthBar) &&(healthBar != null))
        {
            healthBar.DestroyResourceBar();
            healthBar = null;
        }
    }

    // Ready-made
    //////////////////////////////////////////
    public int gameSpaceX
    {
        get
        {
            return GameSpace.instance.GetGameSpaceX(coordX);
        }
    }
    public int gameSpaceY
    {
        get
        {
            return GameSpace.instance.GetGameSpaceY(coordY);
        }
    }
    public int gameSpaceCombined
    {
        get
        {
            // Row-major cell index: with GAMESPACE_WIDTH W, cell (3, 2) becomes 3 + 2W.
            // occupiedMap and the terrain arrays use the same layout.
            return gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH;
        }
    }

    public void SetColorRecursive(Color c)
    {
        PackedSprite ps = GetComponent<PackedSprite>();
        if (ps != null)
        {
            ps.SetColor(c);
        }
        // Iterating a Transform visits its immediate children only, so grandchildren keep their
        // colour. The shadow and status overlays are skipped so their own tints survive the build
        // fade.
        foreach (Transform t in transform)
        {
            if ((t.name == "UnitShadow") ||
		        (t.name == "IndicatorDeactivated") ||
		        (t.name == "IndicatorDisarmed") ||
		        (t.name == "IndicatorStopResupplied"))
            {
                continue;
            }
            ps = (PackedSprite)t.GetComponent<PackedSprite>();
            if (ps != null)
            {
                ps.SetColor(c);
            }
        }
    }

    public void ResetGraphData()
    {
        g_score = 0;
        h_score = 0;
        // MaxValue marks an unvisited node, so any computed score compares lower.
        f_score = float.MaxValue;
    }
    /////////////////////////////////////////

    public virtual void Awake()
    {
        ammoBarColor = Color.red;

        // Ids come from the shared counter. The table keeps the first unit registered under an id
        // and is never overwritten here.
        unitUID = currentUID;
        currentUID++;
        if (!GameSpace.instance.unitUIDTable.ContainsKey(unitUID))
        {
            GameSpace.instance.unitUIDTable[unitUID] = this;
        }

        managers = new List<IManager>();
        paths = new List<Path>();
        if (selectable)
        {
            BoxCollider bc = (BoxCollider)GetComponent(typeof(BoxCollider));
            // Collider size in world units divided by 8 gives cells: a 24 by 24 collider is 3 by 3
            // cells, and 20 truncates to 2. Selectable units need a BoxCollider.
            unitGameSpaceWidth = (int)(bc.size.x / 8f);
            unitGameSpaceHeight = (int)(bc.size.y / 8f);
        }
        else
        {
    
        }

        shadowTransform = transform.Find("UnitShadow");
        if (REQUEST_PACKETS)
            isBuilding = true;
        else
            isBuilding = false;
    }

    public virtual void Reset()
    {
        if ((shadowTransform != null) && (shadowTransform.gameObject != null))
        {
        }
        // Passing true forces the full altitude update, so scale, shadow and animation match the
        // current coordinates.
        UpdateTransform(true);
    }

    // CPRL Methods
    ////////////////////////////////////////////
    public CrplCore AddCrplCore(string scriptName)
    {
        // A null or empty name adds nothing and does not create the list.
        if (scriptName == null || scriptName == "")
            return null;
        if (crplCores == null)
            crplCores = new List<CrplCore>();
        CrplCore c = CrplCore.GetCoreFromPool(this, scriptName);
        crplCores.Add(c);
        return c;
    }
    public void RemoveCrplCore(string scriptName)
    {
        if (crplCores != null)
        {
            // Matches are gathered first because removing from a List while enumerating it with
            // foreach throws. Every core with that script name is removed.
            var remList = new List<CrplCore>();
            foreach (CrplCore c in crplCores)
            {
                if (c.scriptName == scriptName)
                    remList.Add(c);
            }
            foreach (CrplCore c in remList)
            {
                crplCores.Remove(c);
            }
        }
    }
    
    public bool RemoveCrplCore(int index)
    {
        if (crplCores == null)
            return false;

        if (index < 0 || index >= crplCores.Count)
            return false;
        crplCores.RemoveAt(index);
        return true;
    }

    public CrplCore GetCrplCore(string scriptName)
    {
        if (crplCores == null)
            return null;
        foreach (CrplCore c in crplCores)
        {
            if (c.scriptName == scriptName)
                return c;
        }
        return null;
    }
    
    public CrplCore GetCrplCore(int index)
    {
        if (crplCores == null)
            return null;

        if (index < 0 || index >= crplCores.Count)
            return null;
            
        return crplCores[index];
    }

    public List<CrplCore> GetCrplCores()
    {
        return crplCores;
    }
    
    /// <summary>
    /// Cores run in list order each update, so moving one changes when it acts relative to the
    /// others. Index 0 cannot move up, and out-of-range indexes return false.
    /// </summary>
    public bool MoveCrplCoreUp(int index)
    {
        if (index < 1 || index >= crplCores.Count)
            return false;
        CrplCore c = crplCores[index];
        crplCores.RemoveAt(index);
        crplCores.Insert(index - 1, c);
        return true;
    }

    /// <summary>
    /// The last index cannot move down; any other core swaps places with its successor.
    /// </summary>
    public bool MoveCrplCoreDown(int index)
    {
        if (index < 0 || index >= crplCores.Count - 1)
            return false;
        CrplCore c = crplCores[index];
        crplCores.RemoveAt(index);
        crplCores.Insert(index + 1, c);
        return true;
    }

    public void CompileAllCores()
    {
        if (crplCores == null || crplCores.Count == 0)
            return;
        foreach (CrplCore c in crplCores)
        {
            c.Compile();
        }
    }

    public void RunnerDestroyed(RunnerManager runner)
    {
        runnerCount--; 
    }
    ////////////////////////////////////////////

    public void DeployFootprint()
    {
        DeployFootprint(gameSpaceX, gameSpaceY);
    }
    public void DeployFootprint(int gsx, int gsy)
    {
        // Re-deploying first releases the previous claim, so moving a footprint never leaves stale
        // counts behind.
        if (footprintDeployedX != -1)
            UndeployFootprint();
        // Claims a square of 2 * (size / 2) + 1 cells per side around the centre. Widths 3 and 2
        // both give 3 cells, width 4 gives 5, and width 0 or 1 gives a single cell.
        int halfGameSpaceWidth = unitGameSpaceWidth / 2;
        int halfGameSpaceHeight = unitGameSpaceHeight / 2;
        for (int y = gsy - halfGameSpaceHeight; y <= gsy + halfGameSpaceHeight; y++)
        {
            for (int x = gsx - halfGameSpaceWidth; x <= gsx + halfGameSpaceWidth; x++)
            {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                {
                    // Cells hold counts, not flags, so overlapping footprints stack and each
                    // UndeployFootprint subtracts exactly what its deploy added. Cells off the map
                    // are skipped in both directions.
                    GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH]++;
                }
            }
        }
        footprintDeployedX = gsx;
        footprintDeployedY = gsy;
    }

    public void UndeployFootprint()
    {
        if (footprintDeployedX == -1)
            return;
        int halfGameSpaceWidth = unitGameSpaceWidth / 2;
        int halfGameSpaceHeight = unitGameSpaceHeight / 2;
        for (int y = footprintDeployedY - halfGameSpaceHeight; y <= footprintDeployedY + halfGameSpaceHeight; y++)
        {
            for (int x = footprintDeployedX - halfGameSpaceWidth; x <= footprintDeployedX + halfGameSpaceWidth; x++)
            {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                {
                    GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH]--;
                }
            }
        }
        footprintDeployedX = -1;
        footprintDeployedY = -1;
    }

    public bool WithinFootprint(int cell)
    {
        if (footprintDeployedX == -1)
            return false;
        // Splits a row-major index back into x and y and tests it against the same rectangle that
        // DeployFootprint claimed.
        int x = cell % GameSpace.GAMESPACE_WIDTH;
        int y = cell / GameSpace.GAMESPACE_WIDTH;
        int halfGameSpaceWidth = unitGameSpaceWidth / 2;
        int halfGameSpaceHeight = unitGameSpaceHeight / 2;
        return x >= footprintDeployedX - halfGameSpaceWidth && 
               x <= footprintDeployedX + halfGameSpaceWidth &&
               y >= footprintDeployedY - halfGameSpaceHeight &&
               y <= footprintDeployedY + halfGameSpaceHeight;
    }

    public virtual void Start()
    {
        initialized = true;
        // Mobile units that are not landed, and units still dropping, claim no cells here. A
        // drop's cells are claimed by its ghost at the landing point, when a ghost is made.
        if (((this is MoveManager) && (((MoveManager)this).currentState != MoveManager.State.Landed)))
        {
        }
        else
        {
            if (createFootprint && !droppingFromOrbit)
            {
                DeployFootprint();
                if (friendly)
                {
                    GameSpace.instance.friendlyUnitMap.AddUnit(gameSpaceX, gameSpaceY, this);
                }
            }
        }

        packedSprite = GetComponent<PackedSprite>();
        if (packedSprite != null)
        {
            takeOffAnimation = packedSprite.GetAnim("TakeOff");
            if (takeOffAnimation != null)
            {
                // Position 1 selects each animation's end frame: the grounded take-off frame and
                // the 360-degree rotation frame.
                takeOffAnimation.SetPosition(1f);
                packedSprite.SetFrameInfo(takeOffAnimation.GetCurrentFrame());
            }
            rotationAnimation = packedSprite.GetAnim("Rotations");
            if (rotationAnimation != null)
            {
                rotationAnimation.SetPosition(1f);
                packedSprite.SetFrameInfo(rotationAnimation.GetCurrentFrame());
            }
            else
            {
            }
        }

        Reset();

        // Units in orbital flight stay unlinked until they land, when DroppedFromOrbit calls
        // HookUp.
        if (CONNECTABLE && !droppingFromOrbit && !ascendingToOrbit)
        {
            HookUp();
        }

        if (crplCores != null)
        {
            foreach (CrplCore c in crplCores)
            {
                c.PreGameUpdate();
            }
        }

        // Resource bars
        if ((((BUILD_COST > 0) && isBuilding) || (showHealthBar && BUILD_COST > 0)))
        {
            // The bar is made only when BUILD_COST is above zero and the unit is either building
            // or always shows health. A unit with no build cost never gets one here.
            CreateHealthBar();
        }
        if (showAmmoBar)
        {
            CreateAmmoBar();
        }
        if (showAmmoACBar)
        {
            CreateAmmoACBar();
        }
    }

    public void CreateHealthBar()
    {
        if (healthBar == null)
        {
            healthBar = (Instantiate(Resources.Load("ResourceBar")) as GameObject).GetComponent<ResourceBar>();
            healthBar.transform.parent = transform;
            healthBar.WIDTH = healthBarWidth;
            // SetPosition places the bar by local offset; the -1.05 depth matches the offset used
            // when the bar is repositioned later.
            healthBar.SetPosition(new Vector3(healthBarX, healthBarY, -1.05f));
            healthBar.transform.localScale = new Vector3(1, 1, 1);
            healthBar.barColor = Color.green;
            healthBar.RefreshColors();
        }
    }

    public void CreateAmmoBar()
    {
        if (ammoBar == null)
        {
            ammoBar = (Instantiate(Resources.Load("ResourceBar")) as GameObject).GetComponent<ResourceBar>();
            ammoBar.transform.parent = transform;
            ammoBar.WIDTH = ammoBarWidth;
            ammoBar.SetPosition(new Vector3(ammoBarX, ammoBarY, -1.05f));
            ammoBar.transform.localScale = new Vector3(1, 1, 1);
            ammoBar.barColor = ammoBarColor;
            ammoBar.RefreshColors();
        }
    }

    public void CreateAmmoACBar()
    {
        if (ammoACBar == null)
        {
            ammoACBar = (Instantiate(Resources.Load("ResourceBar")) as GameObject).GetComponent<ResourceBar>();
            ammoACBar.transform.parent = transform;
            ammoACBar.WIDTH = ammoBarACWidth;
            ammoACBar.SetPosition(new Vector3(ammoBarACX, ammoBarACY, -1.05f));
            ammoACBar.transform.localScale = new Vector3(1, 1, 1);
            ammoACBar.barColor = Color.white;
            ammoACBar.RefreshColors();
        }
    }

    public void DestroyHealthBar()
    {
        if (healthBar != null)
        {
            healthBar.DestroyResourceBar();
            healthBar = null;
        }
    }

    public void DestroyAmmoBar()
    {
        if (ammoBar != null)
        {
            ammoBar.DestroyResourceBar();
            ammoBar = null;
        }
    }

    public void DestroyAmmoACBar()
    {
        if (ammoACBar != null)
        {
            ammoACBar.DestroyResourceBar();
            ammoACBar = null;
        }
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Colours every path from this end each update. Links without a command node on this side, or
    /// without one on a far end that is not itself a command node, are grey, or yellow when both
    /// ends have a supply drone. Powered links dim as the command node's energy falls.
    /// </summary>
    private void SetColorOfPaths()
    {
        Color C;
        foreach (Path p in paths)
        {
            UnitManager unitB = p.GetOtherEnd(this);
            if (primaryCommandNode == null || (!(unitB is CommandNodeManager) && unitB.primaryCommandNode == null))
            {
                if (primarySupplyDrone == null || unitB.primarySupplyDrone == null)
                {
                    C = new Color(0.3f, 0.3f, 0.3f);
                }
                else
                {
                    C = Color.yellow;
                }
            }
            else
            {
                // Easing runs while energy is under 10 or the brightness has not yet recovered, so
                // a refill fades back up instead of snapping.
                float e = primaryCommandNode.stats_energyTotalVal;
                if ((e < 10f) || (slidingV < 0.99f))
                {
                    // Target brightness rises linearly from 0.2 at no energy to 1 at 10. Energy 5
                    // gives 0.6, which slidingV reaches from 1 in 80 steps of 0.005.
                    float desiredSlidingV = 0.2f + ((e / 10f) * 0.8f);

                    if (desiredSlidingV < slidingV)
                    {
                        slidingV -= 0.005f;
                        if (slidingV < 0.2f)
                        {
                            slidingV = 0.2f;
                        }
                    }
                    else if (desiredSlidingV > slidingV)
                    {
                        slidingV += 0.005f;
                        if (slidingV > 1f)
                        {
                            slidingV = 1.0f;
                        }
                    }

                    // Relay-to-relay and relay-to-command links shift from blue (0.2, 0.5, 1) at
                    // full brightness to (0.6, 0, 0.36) at the 0.2 floor. Other links fade from
                    // white towards (1, 0.2, 0.2).
                    if ((this is RelayManager) && ((unitB is RelayManager) || (unitB is CommandNodeManager)))
                    {
                        C = new Color(0.2f + (0.5f * (1.0f - slidingV)), 0.5f - (0.625f * (1.0f - slidingV)), 1.0f - (0.8f * (1.0f - slidingV)));
                    }
                    else
                    {
                        C = new Color(1.0f, slidingV, slidingV);
                    }
                }
                else
                {
                    if ((this is RelayManager) && ((unitB is RelayManager) || (unitB is CommandNodeManager)))
                    {
                        C = new Color(0.2f, 0.5f, 1.0f);
                    }
                    else
                    {
                        C = Color.white;
                    }
                }
            }
            p.startColor = C;
            p.endColor = C;
        }
    }

    //////////////////////////////////////

    public string GetUnitGameName()
    {
        // Maps the object's name to its display label. Destroyed units give an empty string and
        // unknown names give UNKNOWN. Tech artifacts append their tech type, so a unit named
        // TechArtifact must be a TechArtifactManager.
        if (destroyed)
            return "";
        else if (name == "Collector")
            return "Collector";
        else if (name == "Relay")
            return "Relay";
        else if (name == "Reactor")
            return "Reactor";
        else if (name == "OreMine")
            return "Ore Mine";
        else if (name == "Siphon")
            return "Siphon";
        else if (name == "TerraPod")
            return "Terp";
        else if (name == "SupplyDroneLandingPad")
            return "Guppy";
        else if (name == "PulseCannon")
            return "Pulse Cannon";
        else if (name == "Mortar")
            return "Mortar";
        else if (name == "StrafeDroneLandingPad")
            return "Strafer";
        else if (name == "BomberDroneLandingPad")
            return "Bomber";
        else if (name == "Sprayer")
            return "Sprayer";
        else if (name == "Nullifier")
            return "Nullifier";
        else if (name == "ShieldGenerator")
            return "Shield";
        else if (name == "ParticleBeam")
            return "Beam";
        else if (name == "Sniper")
            return "Sniper";
        else if (name == "Numen")
            return "Forge";
        else if (name == "Bertha")
            return "Bertha";
        else if (name == "Thor")
            return "Thor";
        else if (name == "CommandNode")
            return "Command";
        else if (name == "Totem")
            return "Totem";
        else if (name == "TechPodPacketSpeed")
            return "TechPod Packet Speed";
        else if (name == "TechPodEnergyStorage")
            return "TechPod Energy Storage";
        else if (name == "TechPodACStorage")
            return "TechPod AC Storage";
        else if (name == "TechPodFireRange")
            return "TechPod Fire Range";
        else if (name == "TechPodFireRate")
            return "TechPod Fire Rate";
        else if (name == "TechPodMoveSpeed")
            return "TechPod Move Speed";
        else if (name == "ShieldKey")
            return "Shield Key";
        else if (name == "ProspectorArtifact")
            return "Artifact of Odin";
        else if (name == "MessagerArtifact")
            return "Message Artifact";
        else if (name == "TechArtifact")
            return "Tech: " + ((TechArtifactManager)this).techType.ToString();
        else
            return "UNKNOWN";
    }

   /// <summary>
   /// Per-update driver whose steps run in a fixed order, with several early returns. Orbital
   /// flight skips everything after its branch, and fatal creeper damage ends the update before
   /// healing, bars, managers and packets.
   /// </summary>
   public virtual void GameUpdate()
    {
        //////////////////////////////
        // Red flash
        if (alarmQuell > 0)
        {
            alarmQuell--;
            if (!aqq)
            {
                float v = ((float)ALARMDELAY - (float)alarmQuell) / 60f;
                if (aqps == null)
                {
                    aqps = GetComponent<PackedSprite>();
                }
                if (aqps != null)
                {
                    aqps.SetColor(new Color(1f, v, v));
                }
                else
                {
                    aqq = true;
                }
            }
        }
        //////
        updateCount++;
        // The stun countdown runs before the flight check, so it also advances while the unit is
        // in orbital transit.
        if (stunnedCount > 0)
        {
            stunnedCount--;
            if (stunnedCount <= 0)
            {
                stunnedCount = 0;
                // The stun removed every path, so links are rebuilt once the count runs out.
                HookUp();
            }
        }
        if ((stunnedCount == 0) && (stunnedEffect != null))
        {
            stunnedEffect.Finish();
            stunnedEffect = null;
        }

        // During flight only the movement and the script cores run. Damage, healing, bars,
        // sub-managers and packet requests all wait until the unit lands.
        if (droppingFromOrbit || ascendingToOrbit)
        {
            droppingFromOrbitJustBegan = false;
            HandleOrbitalMechanics();
            if (crplCores != null)
            {
                foreach (CrplCore c in crplCores)
                {
                    c.GameUpdate(false, false);
                }
            }
            return;
        }

        SetColorOfPaths();

        // Creep damage
        bool healed = false;
        if (creeperDamages || antiCreeperDamages)
        {
            if (InCreeper())
            {
                // A true result means health hit zero and the unit may already be destroyed, so
                // nothing else runs this update.
                if (Damage(CREEPER_DAMAGE_RATE))
                    return;
                // healed is set here when creeper damage was applied, and a set flag skips the
                // heal step below for this update.
                healed = true;
            }
        }
        // Heal
        if ((!isBuilding) && (health < MAX_HEALTH) && !healed)
        {
            health += HEAL_RATE;
            if (health > MAX_HEALTH)
            {
                health = MAX_HEALTH;
            }
        }

        // Enable ammo AC bar if we've got stuff
        if (ammoACBar != null && !ammoACBar.active && ammoAC > 0)
        {
            // The AC bar stays hidden until the unit first holds AC ammo; nothing here hides it
            // again.
            ammoACBar.active = true;
        }

        // Health bar status
        if (healthBar != null)
        {
            // Bars are redrawn only when their value changes. While building, health is shown
            // against BUILD_COST instead of MAX_HEALTH.
            if (health != lastHealth)
            {
                lastHealth = health;
                if (isBuilding)
                {
                    healthBar.SetValue(health, BUILD_COST);
                }
                else
                {
                    healthBar.SetValue(health, MAX_HEALTH);
                }
            }
        }
        if (ammoBar != null)
        {
            if (ammo != lastAmmo)
            {
                lastAmmo = ammo;
                ammoBar.SetValue(ammo, MAX_AMMO);
            }
        }
        if (ammoACBar != null)
        {
            if (ammoAC != lastAmmoAC)
            {
                lastAmmoAC = ammoAC;
                ammoACBar.SetValue(ammoAC, MAX_AMMOAC);
            }
        }

        // We update the managers here
        // NOTE: We don't update managers at the bottom because we want it BEFORE our packet is
        // applied from the supply drone.  Otherwise, we get 1-2 frames of missed pulses due
        // to our updateCount collation.  Eeek!
        foreach (IManager m in managers)
        {
            m.GameUpdate();
        }

        // CRPL MicroCores
        if (crplCores != null)
        {
            foreach (CrplCore c in crplCores)
            {
                // Cores run in list order. If one destroys the unit the loop stops, because
                // DestroyUnit has already returned the cores to the pool and cleared the list.
                c.GameUpdate(false, false);
                if (destroyed)
                    break;
            }
        }

        ///////////////////////////////////////////////////////
        // Packet request
        RequestPacket();

        // Packet AC request
        RequestPacketAC();


        // Delays tick only while no request is outstanding, and RequestPacket reads them before
        // this decrement. A delay of 15 therefore runs out about 15 updates after the request is
        // served.
        if (packetRequestSize == 0 && packetRequestDelay > 0)
        {
            packetRequestDelay--; 
        }
        if (packetRequestQuell > 0)
        {
            packetRequestQuell--;
        }

        if (packetACRequestSize == 0 && packetACRequestDelay > 0)
        {
            packetACRequestDelay--;
        }
        
        //////////////////////////
        // Health bar visibility
        if (healthBar != null)
        {
            // The health bar shows only while the unit is building or damaged, and hides again at
            // full health.
            if (isBuilding || health < MAX_HEALTH)
            {
                if (!healthBar.active)
                    healthBar.active = true;
            }
            else
            {
                if (healthBar.active)
                    healthBar.active = false;
            }
        }
        
        // SPECIAL CASE:
        if (BUILD_COST == 0 && isBuilding)
        {
            // Units with no build cost skip construction: they jump to full health, and the setter
            // runs BuildComplete.
            health = MAX_HEALTH;
            isBuilding = false;
        }
    }

    public void RefreshAmmoBar()
    {
        // Expects the ammo bar to exist. It forces a redraw without the change check used in
        // GameUpdate.
        ammoBar.SetValue(ammo, MAX_AMMO);
    }

    private void UpdateShadowPosition()
    {
        // The offset grows with altitude. With SHADOW_DIST 20 and MAX_ALTITUDE 20, a grounded unit
        // (z 0) casts its shadow 1 unit right and 1.2 down; at z = -20 it is 11 right and 13.2
        // down.
        if (MAX_ALTITUDE != 0f)
            xAlt = ((((SHADOW_DIST * (((-this._coordZ) / 2f)))) / (MAX_ALTITUDE)) + 1);
        else
            xAlt = 1f;
        yAlt = -xAlt * 1.2f;
        // A grounded unit (coordZ at or above baseHeight) keeps its shadow just behind it. An
        // airborne one subtracts zAlt, which with zCoordScale 1 cancels the unit's own depth and
        // keeps the shadow at ground depth.
        if (_coordZ >= baseHeight)
        {
            if (shadowTransform != null)
            {
                shadowTransform.position = transform.position + new Vector3(xAlt, yAlt, 0.01f);
            }
        }
        else
        {
            if (shadowTransform != null)
            {
                shadowTransform.position = transform.position + new Vector3(xAlt, yAlt, -zAlt - 0.01f);
            }
        }
    }

    protected void UpdateTransform(bool zChanged)
    {
        // HandleOrbitalMechanics owns the transform during flight, so coordinate writes then only
        // store the values.
        if (droppingFromOrbit || ascendingToOrbit)
            return;

        // Altitude lifts the sprite on screen by half its value and sets depth: with zCoordScale
        // 1, z = -20 draws the unit 10 units higher at depth -20.
        transform.localPosition = new Vector3(_coordX, _coordY - (_coordZ / 2), _coordZ * zCoordScale);

        if (zChanged)
        {
            // Units grow as they rise. Base scale 1, topScaleAddition 0.3 and MAX_ALTITUDE 20 give
            // a scale of 1 on the ground and 1.3 at z = -20.
            float scale = baseScale + (float)((-this._coordZ * topScaleAddition) / MAX_ALTITUDE);
            transform.localScale = new Vector3(scale, scale, 1f);
            zAlt = _coordZ;
            if (shadowTransform != null)
            {
                UpdateShadowPosition();
                // The shadow shrinks and fades with altitude. With SHADOW_SCALE 0.6 it is full
                // size on the ground and 0.6 at the top, and alpha runs the same way from 1 down
                // to SHADOW_ALPHA.
                float shadowScale = SHADOW_SCALE + (((1f - ((-this._coordZ) / MAX_ALTITUDE)) * (1f - SHADOW_SCALE)));
                shadowTransform.localScale = new Vector3(shadowScale, shadowScale, 1);
                if (applyAlphaToShadow)
                {
                    float alpha = SHADOW_ALPHA + (((1f - ((-this._coordZ) / MAX_ALTITUDE)) * (1f - SHADOW_ALPHA)));
                    SpriteRoot sr = (SpriteRoot)shadowTransform.GetComponent(typeof(SpriteRoot));
                    sr.SetColor(new Color(1, 1, 1, alpha));
                }
            }
            if (takeOffAnimation != null)
            {
                // The take-off frame follows altitude: position 1 on the ground, 0 at z =
                // -MAX_ALTITUDE, and 0.5 halfway.
                takeOffAnimation.SetPosition(1f + (_coordZ / MAX_ALTITUDE));
                packedSprite.SetFrameInfo(takeOffAnimation.GetCurrentFrame());
            }
        }

        if (healthBar != null)
        {
            // The health bar is moved only while visible; the ammo bars and the stun effect always
            // follow the unit.
            if (healthBar.active)
                healthBar.transform.position = new Vector3(transform.position.x + healthBarX, transform.position.y + healthBarY, transform.position.z - 1.05f);
        }
        if (ammoBar != null)
        {
            ammoBar.transform.position = new Vector3(transform.position.x + ammoBarX, transform.position.y + ammoBarY, transform.position.z - 1.05f);
        }
        if (ammoACBar != null)
        {
            ammoACBar.transform.position = new Vector3(transform.position.x + ammoBarACX, transform.position.y + ammoBarACY, transform.position.z - 1.05f);
        }
        if (stunnedEffect != null)
        {
            stunnedEffect.transform.position = transform.position + new Vector3(0, 0, -0.05f);
        }
    }
    
    /// <summary>
    /// Empty hook; units that react to map clicks override it.
    /// </summary>
    public virtual void TerrainClicked(int gameSpaceX, int gameSpaceY)
    {
    }

    // ORBITAL DROP and ASCCENSION
    ////////////////////////////////////////////////
    public virtual void AscendToOrbit()
    {
        // Deselects the unit and releases its footprint cells before flight. The collider is
        // turned off so physics queries stop hitting the unit.
        selected = false;
        UndeployFootprint();
        ascendingToOrbit = true;
        if (collider != null)
            collider.enabled = false;
        
        orbitalDropTargetX = transform.localPosition.x;
        orbitalDropTargetY = transform.localPosition.y;
        orbitalDropCurrentX = orbitalDropTargetX;
        orbitalDropCurrentY = orbitalDropTargetY;
        // The ascent starts where the sprite is drawn and at its current size; the scale snapshot
        // keeps growth continuous from that size.
        orbitalDropScaleSnapshot = transform.localScale.x;
        
        // Clearing CONNECTABLE before HookUp makes HookUp destroy every path. CheckPath then
        // refuses links to the unit while it is in flight.
        CONNECTABLE = false;
        HookUp();
    }

    public virtual void DropFromOrbit(float targetX, float targetY, bool createOrbitalGhost = true)
    {
        droppingFromOrbit = true;
        if (collider != null)
            collider.enabled = false;
        
        // Converting to a cell and back snaps the landing point to the world coordinates of the
        // cell containing the target.
        targetX = GameSpace.instance.GetWorldX(GameSpace.instance.GetGameSpaceX(targetX));
        targetY = GameSpace.instance.GetWorldY(GameSpace.instance.GetGameSpaceY(targetY));
        
        orbitalDropTargetX = targetX;
        orbitalDropTargetY = targetY;
        orbitalDropCurrentX = targetX;
        // Flight starts 2000 units above the landing point, at DROP_SCALE times normal size.
        orbitalDropCurrentY = targetY + DROP_DISPLACEMENT_Y;

        orbitalDropCurrentScale = DROP_SCALE;
        
        // Without a ghost, no footprint is claimed at the landing cell during the drop.
        if (createOrbitalGhost)
            CreateOrbitalGhost(targetX, targetY);

        HandleOrbitalMechanics();  // Required in order to have it immediately visible when updating over the net *and* to not interpolate (due to the uses of destinationCoords in NetGameSpace is_updating=false sections

        droppingFromOrbitJustBegan = true;
    }

    private void CreateOrbitalGhost(float targetX, float targetY)
    {
        // The ghost always uses the CommandNode template, whatever the unit's type, and is shown
        // at half alpha at the landing point. The footprint is moved there so those cells are held
        // during the fall.
        droppingGhost = GameSpace.instance.commandCenter.CreateGhost("CommandNode", this, false);

        droppingGhost.transform.localPosition = new Vector3(targetX, targetY, 0.01f);
        GameSpace.instance.commandCenter.SetUnitColor(new Color(1f, 1f, 1f, 0.5f), droppingGhost);

        // Deploy the change
        UndeployFootprint();
        DeployFootprint(GameSpace.instance.GetGameSpaceX(targetX), GameSpace.instance.GetGameSpaceY(targetY));
    }

    private void HandleOrbitalMechanics()
    {
        if (droppingFromOrbit)
        {
            // Each update closes 1/ORBITAL_DROP_DIVISOR of the remaining height, at least 1 unit.
            // From 2000 the first step is 125, leaving 1875; below 16 units the unit moves 1 per
            // update and lands once less than 1 unit remains.
            float diff = (orbitalDropCurrentY - orbitalDropTargetY);
            float movAmt = diff / ORBITAL_DROP_DIVISOR;
            if (movAmt < 1f)
                movAmt = 1f;

            if (movAmt > diff)  // Land
            {
                if (droppingGhost != null)
                {
                    Destroy(droppingGhost);
                }
                // droppingFromOrbit is cleared before the coords write because UpdateTransform
                // ignores writes during flight. The write then places the unit at the landing
                // point at its base height.
                droppingFromOrbit = false;
                coords = new Vector3(orbitalDropTargetX, orbitalDropTargetY, baseHeight);

                DroppedFromOrbit();
            }
            else // Move it
            {
                orbitalDropCurrentY -= movAmt;

                float totalDist = orbitalDropCurrentY - orbitalDropTargetY;
                // Scale falls linearly with the remaining height. After the first step 1875 units
                // remain, giving 1 + 0.9375 * 10 = 10.375 with DROP_SCALE 10, and the scale
                // approaches 1 at touchdown.
                orbitalDropCurrentScale = 1f + (totalDist / DROP_DISPLACEMENT_Y) * DROP_SCALE;
    
                // Depth uses the height before this step, so a drop starting 2000 up is drawn at
                // depth -baseHeight - 500 and comes forward as it falls.
                transform.localPosition = new Vector3(orbitalDropCurrentX, orbitalDropCurrentY, -baseHeight - ((diff / DROP_DISPLACEMENT_Y) * 500f));
                transform.localScale = new Vector3(orbitalDropCurrentScale, orbitalDropCurrentScale, 1f);
            }
        }
        else if (ascendingToOrbit)
        {
            float diff = (orbitalDropCurrentY - orbitalDropTargetY);
            // The ascent speeds up as it climbs. The first steps move 1 unit, and above 16 units
            // each step adds 1/16 of the height gained so far.
            float movAmt = diff / 16f;
            if (movAmt < 1f)
                movAmt = 1f;

            // The flight ends when the next step would carry the unit past 2000 units above its
            // start. It is then removed without an explosion and, being flagged manual, without a
            // loss notice.
            if (orbitalDropCurrentY + movAmt > orbitalDropTargetY + DROP_DISPLACEMENT_Y)  // Boost
            {
                ascendingToOrbit = false;
                ArrivedInOrbit();
                DestroyUnit(false, 1f, true);
            }
            else // Move it
            {
                orbitalDropCurrentY += movAmt;

                float totalDist = orbitalDropCurrentY - orbitalDropTargetY;
                // Growth starts from the scale at lift-off and adds DROP_SCALE over the full 2000
                // units.
                orbitalDropCurrentScale = orbitalDropScaleSnapshot + (totalDist / DROP_DISPLACEMENT_Y) * DROP_SCALE;

                transform.localPosition = new Vector3(orbitalDropCurrentX, orbitalDropCurrentY, -baseHeight - ((diff / DROP_DISPLACEMENT_Y) * 500f));
                transform.localScale = new Vector3(orbitalDropCurrentScale, orbitalDropCurrentScale, 1f);
            }
        }
    }

    protected virtual void DroppedFromOrbit()
    {
        // Restores what DropFromOrbit and AscendToOrbit turned off, links the unit, and plays the
        // landing smoke and sound. Subclasses can extend it.
        if (collider != null)
            collider.enabled = true;

        CONNECTABLE = true;
        HookUp();
        EffectManager.GetEffect("SmokeRingEffect", 
           gameObject.transform.localPosition + new Vector3(0, 0, 0.01f),
           new Vector3(4, 4, 1), 1f/90f);

        AudioController.Play("UnitLand");
    }

    protected virtual void ArrivedInOrbit()
    {
    }
    ///////////////////////////////////////////////////

    public virtual void Stun(int amt)
    {
        // Stuns are reflected in the commands by removing ammo/acammo
        if (ammo > 0)
        {
            // Ammo and AC ammo each lose the stun amount, floored at zero.
            ammo -= amt;
            if (ammo < 0)
                ammo = 0;
        }
        if (ammoAC > 0)
        {
            ammoAC -= amt;
            if (ammoAC < 0)
                ammoAC = 0;
        }

        // Only the first stun of a run creates the effect and sound; further stuns just reset the
        // timer.
        if (stunnedEffect == null)
        {
            stunnedEffect = EffectManager.GetEffect("StunnedEffect",
            new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -0.04f),
            new Vector3(1, 1, 1), 0.02f);

            AudioController.Play("Stunned");
        }

        // The timer restarts at STUN_TIME rather than being added to. HookUp while stunned
        // destroys every path, and GetPossiblePaths skips stunned targets.
        stunnedCount = STUN_TIME;
        HookUp();
    }

    // SPECIAL CASE:  We may be damaging because of higher plant stats (like Sprayer)
    public virtual bool Damage(float amt)
    {
        // A negative amount heals, and only then is health capped at MAX_HEALTH.
        health -= amt;
        if (amt < 0f && health > MAX_HEALTH)
        {
            health = MAX_HEALTH;
        }
        // The flash restarts only after the previous one has finished, so steady damage pulses
        // rather than staying red.
        if (alarmQuell <= 0)
            alarmQuell = ALARMDELAY;
        // Any hit on a unit that is still building counts as fatal, as does health reaching zero.
        // True is returned in both cases, even when DESTROY_ON_FULL_DAMAGE keeps the unit alive.
        if (isBuilding || health <= 0)
        {
            health = 0;
            if (returnToOrbitRatherThanDestroy)
            {
                AscendToOrbit();
            }
            else
            {
                if (DESTROY_ON_FULL_DAMAGE)
                {
                    DestroyUnit(false);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shorthand that destroys the unit with the standard explosion at scale 1.
    /// </summary>
    public virtual void DestroyUnit(bool manual)
    {
        DestroyUnit(true, 1, manual);
    }
    /// <summary>
    /// Set on entry so that a call made while teardown is still running returns immediately.
    /// </summary>
    bool destroying = false;
    public virtual void DestroyUnit(bool explosionEffect, float scale, bool manual)
    {
        if (destroyed)
        {
            return;
        }
        if (destroying)
        {
            return;
        }
        destroying = true;
		// Notices are skipped for manual removals. Player buildings report LOST and enemy
		// structures report DESTROYED, at the unit's position.
		if (!manual)
		{
			// Events
			if (this is CollectorManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_COLLECTOR, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is RelayManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_RELAY, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is ReactorManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_REACTOR, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
            else if (this is ShieldGeneratorManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_SHIELD, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
			else if (this is OreMineManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_OREMINE, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is SiphonManager)
			{
                // A siphon that ran dry reports DEPLETED rather than LOST.
                if (!((SiphonManager)this).emptied)
                {
                    GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                    gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_SIPHON, new Vector2(transform.localPosition.x, transform.localPosition.y));
                }
                else
                {
                    GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                    gem.ShowEvent(GameEventManager.GAME_EVENT.DEPLETED, UnitSettings.UNIT_SIPHON, new Vector2(transform.localPosition.x, transform.localPosition.y));
                }
			}
			else if (this is TerraPodManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_TERP, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is SupplyDroneLandingPadManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_GUPPYPAD, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is PulseCannonManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_PULSECANNON, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is MortarManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_MORTAR, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is StrafeDroneLandingPadManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_STRAFERPAD, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is BomberDroneLandingPadManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_BOMBERPAD, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is NullifierManager)
			{
                // A nullifier removed while detonating posts no notice.
                if (!((NullifierManager)this).detonating)
                {
                    GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                    gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_NULLIFIER, new Vector2(transform.localPosition.x, transform.localPosition.y));
                }
			}
			else if (this is SprayerManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_SPRAYER, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is ParticleBeamManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_BEAM, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is SniperManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_SNIPER, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is NumenManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_NUMEN, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is BerthaManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_BERTHA, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
			else if (this is ThorManager)
			{
				GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
				gem.ShowEvent(GameEventManager.GAME_EVENT.LOST, UnitSettings.UNIT_THOR, new Vector2(transform.localPosition.x, transform.localPosition.y));
			}
            else if (this is EmitterManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.DESTROYED, UnitSettings.UNIT_EMITTER, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
            else if (this is SporeTowerManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.DESTROYED, UnitSettings.UNIT_SPORETOWER, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
            else if (this is AETowerManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.DESTROYED, UnitSettings.UNIT_AIREXCLUSION, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
            else if (this is RunnerNestManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.DESTROYED, UnitSettings.UNIT_RUNNERNEST, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
            else if (this is InhibitorManager)
            {
                GameEventManager gem = GameSpace.instance.GetComponent<GameEventManager>();
                gem.ShowEvent(GameEventManager.GAME_EVENT.DESTROYED, UnitSettings.UNIT_INHIBITOR, new Vector2(transform.localPosition.x, transform.localPosition.y));
            }
		}
        // Kill statistics are kept only outside the world editor, and unlike the notices they are
        // counted for manual removals too.
        if (GameSpace.GetWorldEditorDir() == null || GameSpace.GetWorldEditorDir() == "")
        {
		    // Count the kills
		    if (this is EmitterManager)
		    {
			    UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_EMITTER);
		    }
		    else if (this is SporeTowerManager)
		    {
			    UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_SPORETOWER);
		    }
		    else if (this is RunnerManager)
		    {
			    UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_RUNNER);
		    }
		    else if (this is RunnerNestManager)
		    {
			    UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_RUNNERNEST);
		    }
		    else if (this is AETowerManager)
		    {
			    UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_AIREXCLUSION);
		    }
            else if (this is InhibitorManager)
            {
                UnitSettings.IncrementEnemyKilledCount(UnitSettings.UNIT_INHIBITOR);
            }
        }
		
		// Each core gets one last update flagged as the destroy pass and then goes back to the
		// pool. The list is cleared so nothing runs those cores again.
		if (crplCores != null && !beenThroughCores)
		{
			foreach (CrplCore c in crplCores)
			{
				c.GameUpdate(true, false);
				CrplCore.ReturnCoreToPool(c);
			}
			beenThroughCores = true;
		}
		crplCores = null;
		
        // Unit counts are kept per object name.
        UnitSettings.DecrementUnitCount(name);
        if (stunnedEffect != null)
        {
            stunnedEffect.Finish();
            stunnedEffect = null;
        }
        if (droppingGhost != null)
        {
            Destroy(droppingGhost);
        }
        
        // Explosion
        if (explosionEffect && !GameSpace.instance.resizingMap)
        {
            // Explosion effects are skipped while the map is being resized. A manual removal shows
            // a small trail effect; otherwise an explosion plays if explosions are enabled, with
            // scales below 1 using the faster 0.1 rate.
            if (manual)
            {
		        EffectManager.GetEffect("MoveTrail",
		            gameObject.transform.localPosition + new Vector3(0, 0, -0.01f),
                    new Vector3(2, 2, 1), 1f/30f);
            }
            else
            {
                if (GameSpace.instance.showExplosions)
                {
                    EffectManager.GetEffect("UnitExplosion",
                        gameObject.transform.localPosition + new Vector3(0, 0, -0.02f),
                        new Vector3(scale, scale, 1), scale < 1f ? 0.1f : 1f/30f);
                }
            
                if (audioOnDestroy)
                    AudioController.Play("UnitExplosion");
            }
        }
                    
        // Deselecting through the setter keeps the command centre's selected count correct.
        if (selected)
        {
            selected = false;
        }
        // Destroy the paths
        Path[] pc = new Path[paths.Count];
        // DestroyPath can change this list, so a copy is iterated instead.
        paths.CopyTo(pc);
        foreach (Path p in pc)
        {
            p.DestroyPath();
        }
                
        // Destroy our occupied square
        UndeployFootprint();

        // Removed at the current cell, mirroring the add in Start.
        if (friendly)
        {
            GameSpace.instance.friendlyUnitMap.RemoveUnit(gameSpaceX, gameSpaceY, this);
        }

        // Bars Peace out
        if (healthBar != null)
        {
            healthBar.DestroyResourceBar();
            healthBar = null;
        }
        if (ammoBar != null)
        {
            ammoBar.DestroyResourceBar();
            ammoBar = null;
        }
        if (ammoACBar != null)
        {
            ammoACBar.DestroyResourceBar();
            ammoACBar = null;
        }

        // We outta here
        Destroy(gameObject);

        // Unity's Destroy takes effect at the end of the frame, so the object stays reachable
        // until then. This flag marks the unit dead for the rest of the frame.
        destroyed = true;
    }

    // Misc.
    public static bool IsMouseOver(int gsx, int gsy, int d)
    {
        // True when the mouse's cell lies within d - 1 cells of (gsx, gsy) on both axes; d = 1
        // means the same cell only.
        Vector3 mousePos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
        int mgsx = GameSpace.instance.GetGameSpaceX(mousePos.x);
        int mgsy = GameSpace.instance.GetGameSpaceY(mousePos.y);
        return Mathf.Abs(gsx - mgsx) < d && Mathf.Abs(gsy - mgsy) < d;
    }

    public static bool OverPowerZone(int gsx, int gsy)
    {
        if (GameSpace.instance.powerZones.Count == 0)
            return false;

        foreach (PowerZoneManager pzm in GameSpace.instance.powerZones)
        {
            // A power zone counts only when its cell is exactly the given cell.
            if (pzm.gameSpaceX == gsx && pzm.gameSpaceY == gsy)
                return true;
        }
        return false;
    }

    public bool OverPowerZone()
    {
        return OverPowerZone(gameSpaceX, gameSpaceY);
    }

    protected void CheckShadowVisibility()
    {
        int sgsx = GameSpace.instance.GetGameSpaceX(shadowTransform.position.x);
        int sgsy = GameSpace.instance.GetGameSpaceY(shadowTransform.position.y);
            // Terrain is rechecked only when the shadow enters a new cell. The shadow is hidden
            // over void and shown again once it leaves.
            if (sgsx != lastShadowGameSpaceX || sgsy != lastShadowGameSpaceY)
            {
                lastShadowGameSpaceX = sgsx;
                lastShadowGameSpaceY = sgsy;
                if (((Component)shadowTransform).renderer.enabled)
                {
                    if (OverVoid(sgsx, sgsy))
                    {
                        ((Component)shadowTransform).renderer.enabled = false;
                    }
                }
                else
                {
                    if (!OverVoid(sgsx, sgsy))
                    {
                        ((Component)shadowTransform).renderer.enabled = true;
                    }
                }
            }
    }

    protected bool OverVoid(int gsx, int gsy)
    {
        // Cells off the map count as void, and so do cells whose terrain value is 500.
        if (gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT)
        {
            return true;
        }
        return GameSpace.instance.terrain.terrain[gsx + gsy * GameSpace.GAMESPACE_WIDTH] == 500;
    }

    protected bool InCreeper()
    {
        // Mobile and flying units are affected only while landed; every other unit counts as
        // landed.
        bool landed = true;
		if (this is MoveManager)
		{
			landed = ((MoveManager)this).currentState == MoveManager.State.Landed;
		}
		else if (this is FlyManager)
		{
			landed = ((FlyManager)this).currentState == FlyManager.State.Landed;
		}
		if (landed)
		{
            CreeperSimulation cs = GameSpace.instance.creeperSimulation;
            Digitalis d = GameSpace.instance.digitalis;
            // The damage area uses (size - 1) / 2 cells per side, which can be smaller than the
            // footprint. Width 3 checks 3 columns, but width 2 checks only the centre column while
            // its footprint covers 3.
            int halfGameSpaceWidth = (unitGameSpaceWidth - 1) / 2;
            int halfGameSpaceHeight = (unitGameSpaceHeight - 1) / 2;
            for (int y = gameSpaceY - halfGameSpaceHeight; y <= gameSpaceY + halfGameSpaceHeight; y++)
            {
                for (int x = gameSpaceX - halfGameSpaceWidth; x <= gameSpaceX + halfGameSpaceWidth; x++)
                {
			        if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
			        {
                        int creep = cs.GetCreeper(x, y, false);
                        int dig = d.GetDigitalis(x, y);
                        if (creeperDamages)
                        {
                            // Units hurt by creeper are also hurt by any digitalis on a covered
                            // cell.
                            if (dig > 0)
                            {
                                return true;
                            }
                            // Creeper is stored scaled by 1,000,000, so 500000 adds 0.5 to the
                            // terrain height. The cell counts when that surface tops the faux
                            // height by more than a tiny tolerance.
                            if ((creep > 0) && ((creep / 1000000f + GameSpace.instance.terrain.mapData[x + y * GameSpace.GAMESPACE_WIDTH].height > GameSpace.instance.terrain.mapData[x + y * GameSpace.GAMESPACE_WIDTH].GetFauxHeight() + 0.0000009f)))
				            {
					            return true;
				            }
                        }
                        else if (antiCreeperDamages)
                        {
                            // Anti-creeper is held as negative creeper, so it is negated and
                            // tested the same way.
                            if ((-creep > 0) && ((-creep / 1000000f + GameSpace.instance.terrain.mapData[x + y * GameSpace.GAMESPACE_WIDTH].height > GameSpace.instance.terrain.mapData[x + y * GameSpace.GAMESPACE_WIDTH].GetFauxHeight() + 0.0000009f)))
				            {
					            return true;
				            }
                        }
			        }
                }
            }
		}
        return false;
    }

    // Unlike Creeper, can damage a building
    protected bool InDigitalis()
    {
        // Covers the same cell area as InCreeper, but with no landed check and testing digitalis
        // only.
        Digitalis d = GameSpace.instance.digitalis;
        int halfGameSpaceWidth = (unitGameSpaceWidth - 1) / 2;
        int halfGameSpaceHeight = (unitGameSpaceHeight - 1) / 2;
        for (int y = gameSpaceY - halfGameSpaceHeight; y <= gameSpaceY + halfGameSpaceHeight; y++)
        {
            for (int x = gameSpaceX - halfGameSpaceWidth; x <= gameSpaceX + halfGameSpaceWidth; x++)
            {
			    if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
			    {
                    int dig = d.GetDigitalis(x, y);
                    if (dig > 0)
                    {
                        return true;
                    }
			    }
            }
        }
        return false;
    }

    // Path connecting stuff
    public static bool CheckPath(UnitManager targetUnit, string sourceUnit, float sourceX, float sourceY)
    {
        // Decides whether a unit named sourceUnit at (sourceX, sourceY) may link to targetUnit.
        // The source is known only by its name, while the target is tested by type and name. Cheap
        // rejections run first, then the pairing rules, then a range that depends on the pair.
        if (targetUnit.destroyed)
            return false;

        if (!targetUnit.CONNECTABLE)
        {
            return false;
        }

        if (targetUnit.droppingFromOrbit || targetUnit.ascendingToOrbit)
        {
            return false;
        }

        float tdx = targetUnit.coordX - sourceX;
        float tdy = targetUnit.coordY - sourceY;
        float dist = tdx * tdx + tdy * tdy;
        // Coarse limit in squared world units. CONNECT_RANGE 10 gives 160 units, and relay and
        // command-node targets get twice that (4x squared), 320.
        float maxDist = CONNECT_RANGE * 2 * 8 + 0.00001f;
        maxDist *= maxDist;
		if (targetUnit is RelayManager || targetUnit is CommandNodeManager)
		{
            if (dist > maxDist * 4)
			    return false;
		}
		else
		{
            if (dist > maxDist)
			    return false;
		}
        // Basic rules
        if (targetUnit is EmitterManager || sourceUnit == "Emitter")
        {
            // Emitters, flying units and movers never link, whichever end they are on.
            return false;
        }
        if (targetUnit is FlyManager || sourceUnit == "BomberDrone" || sourceUnit == "StrafeDrone")
        {
            return false;
        }
        if (targetUnit is MoverManager || sourceUnit == "Mover")
        {
            return false;
        }
		string unitName = targetUnit.name;
		bool drone = sourceUnit == "SupplyDrone";
		bool commandNode = sourceUnit == "CommandNode";
		// Suppliers are command-node and supply-drone sources. Most buildings link only to a
		// supplier, while any pair with a collector or relay on either end passes the pairing
		// rules.
		bool supplier = commandNode || drone;
        if ((sourceUnit == "Collector" || targetUnit is CollectorManager || (sourceUnit == "Relay") || targetUnit is RelayManager || (unitName == "CommandNode" && sourceUnit != "ProspectorArtifact" && sourceUnit != "ShieldKey" && sourceUnit != "TechArtifact") || (unitName == "SupplyDrone") || (supplier && targetUnit is ReactorManager) ||
            (unitName == "PulseCannon" && supplier) || (unitName == "Mortar" && supplier) || (unitName == "StrafeDroneLandingPad" && supplier) || (unitName == "BomberDroneLandingPad" && supplier) ||
			(unitName == "Sprayer" && supplier) || (unitName == "Nullifier" && supplier) || (unitName == "ShieldGenerator" && supplier) || (unitName == "ParticleBeam" && supplier) || (unitName == "Sniper" && supplier) || (unitName == "Bertha" && supplier) ||
            (unitName == "OreMine" && supplier) || (unitName == "Siphon" && supplier) || (unitName == "ACRefinery" && supplier) || (unitName == "ACMaker" && supplier) || (unitName == "TerraPod" && supplier) || (unitName == "CarryAllLandingPad" && supplier) ||
			(unitName == "SupplyDroneLandingPad" && supplier) || (supplier && (targetUnit is CRPLTowerManager)) || (unitName == "Totem" && supplier) || (unitName == "Numen" && supplier) || (unitName == "Thor" && supplier)  || 
            (drone && unitName == "ProspectorArtifact")
            ))
        {
            // Final range in cells: 10 by default, doubled when a collector end is on a power
            // zone. Relay to relay gets 19, or 40 on a power zone, and a command-node end gets 15,
            // or 30 on a power zone. Squared distance is compared with (cells * 8) squared, so the
            // default is 80 world units.
            float mrf = CONNECT_RANGE;
            if ((targetUnit is CollectorManager && targetUnit.OverPowerZone()) || (sourceUnit == "Collector" && OverPowerZone(GameSpace.instance.GetGameSpaceX(sourceX), GameSpace.instance.GetGameSpaceY(sourceY))))
            {
                mrf *= 2;
            }
            else if (sourceUnit == "Relay" && unitName == "Relay")
            {
                // Relay relay connection, normal is double, 2x more 4x total
                if (targetUnit.OverPowerZone() || OverPowerZone(GameSpace.instance.GetGameSpaceX(sourceX), GameSpace.instance.GetGameSpaceY(sourceY)))
                {
                    mrf *= 4;
                }
                else
                {
                    mrf = mrf * 2 - 1;
                }
            }
            else if (sourceUnit == "CommandNode" || (targetUnit is CommandNodeManager))
            {
                if ((targetUnit is CommandNodeManager && targetUnit.OverPowerZone()) || (sourceUnit == "CommandNode" && OverPowerZone(GameSpace.instance.GetGameSpaceX(sourceX), GameSpace.instance.GetGameSpaceY(sourceY))))
                {
                    mrf *= 3;
                }
                else
                {
                    mrf *= 1.5f;
                }
            }

            if (dist < mrf * 8f * (mrf * 8f))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    public static List<UnitManager> GetPossiblePaths(string sourceUnit, float sourceX, float sourceY)
    {
        List<UnitManager> units = new List<UnitManager>();
        // Searches every object tagged UnitTag on each call. The caller itself may appear in the
        // result, which HookUp filters out.
        GameObject[] ma = GameObject.FindGameObjectsWithTag("UnitTag");
        foreach(GameObject go in ma)
        {
            UnitManager targetUnit = go.GetComponent<UnitManager>();
            bool pathAble = false;
            // Stunned or destroyed targets are skipped, so a stunned unit drops out of its
            // neighbours' next HookUp.
            if ((targetUnit != null) && !targetUnit.destroyed && (targetUnit.stunnedCount == 0))
            {
                pathAble = CheckPath(targetUnit, sourceUnit, sourceX, sourceY);
            }
            if (pathAble)
            {
                units.Add(targetUnit);
            }
        }

        return units;
    }

    public Path GetPathTo(UnitManager um)
    {
        foreach (Path p in paths)
        {
            if (p.GetOtherEnd(this) == um)
            {
                return p;
            }
        }
        return null;
    }

    private void ConnectToUnit(UnitManager um)
    {
        if (um == null)
        {
            Debug.Log("Trying to connect to a null unit");
            return;
        }
        // The new unit is the path's start. Both ends' lists hold the same Path, which is what
        // lets GetPathTo find it from either side.
        GameObject plg = (GameObject)Instantiate(Resources.Load("PowerLine"), new Vector3(0, 0, 0), Quaternion.identity);
        plg.name = "PowerLine";
        Path p = plg.GetComponent<Path>();
        p.startUnit = this;
        p.endUnit = um;
        paths.Add(p);
        um.paths.Add(p);
    }

    public void RemovePath(Path path)
    {
        // Removes the path from this unit's list only; the other end keeps its reference.
        paths.Remove(path);
    }

    public void HookUp()
    {
        // While the unit is unlinkable or stunned, every path is destroyed and no new ones are
        // made.
        if(!CONNECTABLE || stunnedCount > 0)
        {
            if (paths.Count > 0)
            {
                Path[] pc = new Path[paths.Count];
                paths.CopyTo(pc);
                foreach (Path p in pc)
                {
                    p.DestroyPath();
                }
            }
            return;
        }

        List<UnitManager> sam = GetPossiblePaths(name, coordX, coordY);
        Path[] npc = new Path[paths.Count];
        paths.CopyTo(npc);   // So we can iterate and remove while iterating
        foreach (Path p in npc)
        {
            // Paths whose far end no longer qualifies are dropped first, then a path is made to
            // each qualifying unit not already linked. GetPathTo sees links made from either end,
            // so no duplicates form.
            if (!sam.Contains(p.GetOtherEnd(this)))
            {
                p.DestroyPath();
            }
        }

        // Update or create new paths
        foreach (UnitManager um in sam)
        {
            if ((GetPathTo(um) == null) && (um != this))
            {
                ConnectToUnit(um);
            }
        }
    }
    
    
    ///////////////////////////////////////////////////////
    // PACKET MANIPULATION ///////////////////////////////
    public void AssignPacket()
    {
        // Moves one request into transit: the outstanding count falls, never below zero, and the
        // assigned count rises, which RequestPacket then counts as already received.
        if (packetRequestSize > 0)
            packetRequestSize--;
        assignedPackets++;
    }

    public void UnassignPacket()
    {
        // Lowers the in-transit count, never below zero; no new request is raised here.
        if (assignedPackets > 0)
            assignedPackets--;
    }

    public void AssignPacketAC()
    {
        if (packetACRequestSize > 0)
            packetACRequestSize--;
        assignedPacketACs++;
    }

    public void UnassignPacketAC()
    {
        if (assignedPacketACs > 0)
            assignedPacketACs--;
    }

    public bool RequestPacket()
    {
        // A request is refused while the unit is disabled, for units that don't request packets,
        // while one is already outstanding, during the delay, and while a building unit sits in
        // creeper.
        if (!enabled)
            return false;

        if (!REQUEST_PACKETS)
        {
            return false;
        }

        bool wantsNewPacket = false;

        if (packetRequestSize > 0)
        {
            return false;
        }
        if (packetRequestDelay > 0)
        {
            return false;
        }
        if (isBuilding && InCreeper())  // SPECIAL CASE:  We may be damaging because of higher plant stats (like Sprayer)
        {
            return false;
        }

        // Construction orders count packets in transit: with BUILD_COST 5, health 3 and 2
        // assigned, no new packet is wanted.
        if (isBuilding && (health + assignedPackets) < BUILD_COST)
        {
            wantsNewPacket = true;
            packetRequestType = PacketManager.PACKET_TYPE.CONSTRUCTION;
        }
        else if (!isBuilding && CAN_REQUEST_AMMO)
        {
            if (
                (AMMO_REQUEST_THRESHOLD == 0 && (ammo + assignedPackets) < MAX_AMMO) ||
                (AMMO_REQUEST_THRESHOLD != 0 && ((MAX_AMMO - (ammo + assignedPackets)) >= AMMO_REQUEST_THRESHOLD))
               )
            {
                if (resupplied)
                {
                    wantsNewPacket = true;

                    // These three types receive OPERATE packets instead of AMMO; ApplyPacket
                    // treats both the same.
                    if (this is ProspectorArtifactManager || this is TotemManager || this is NumenManager)
                        packetRequestType = PacketManager.PACKET_TYPE.OPERATE;
                    else
                        packetRequestType = PacketManager.PACKET_TYPE.AMMO;
                }
            }
        }

        if (wantsNewPacket)
        {
            packetRequestSize++;
            packetRequestTime = GameSpace.instance.updateCount;
            if (isBuilding)
            {
                // Build-speed tech shortens the delay while building: levels 1, 2 and 3 subtract
                // 3, 5 and 7, and level 4 or more subtracts 4 + level. With rate 15, level 3 gives
                // 8 and level 12 hits the floor of 1.
                int tb = 0;
                if (UnitSettings.techBuildSpeedCount == 1)
                    tb = 3;
                else if (UnitSettings.techBuildSpeedCount == 2)
                    tb = 5;
                else if (UnitSettings.techBuildSpeedCount == 3)
                    tb = 7;
                else if (UnitSettings.techBuildSpeedCount > 0)
                    tb = 4 + UnitSettings.techBuildSpeedCount;
                
                int ps = PACKET_REQUEST_RATE - tb;
                if (ps < 1)
                {
                    ps = 1;
                }
                packetRequestDelay = ps;
            }
            else
                packetRequestDelay = PACKET_REQUEST_RATE;
        }
        return wantsNewPacket;
    }

    public bool RequestPacketAC()
    {
        if (!REQUEST_PACKETACS)
            return false;
            
        bool wantsNewPacket = false;

        if (packetACRequestSize > 0)
        {
            return false;
        }
        if (packetACRequestDelay > 0)
        {
            return false;
        }

        // AC packets stop once AC ammo plus in-transit packets reaches MAX_AMMOAC minus the hedge.
        // The unit must also be built, enabled and resupplied.
        if (!isBuilding && enabled && REQUEST_PACKETACS && ((ammoAC + assignedPacketACs) < (MAX_AMMOAC - MAX_AMMOAC_HEDGE)) && resupplied)
        {
            wantsNewPacket = true;
            packetACRequestType = PacketManager.PACKET_TYPE.AC;
        }

        if (wantsNewPacket)
        {
            packetACRequestSize++;
            packetACRequestTime = GameSpace.instance.updateCount;
            packetACRequestDelay = PACKETAC_REQUEST_RATE;
        }
        return wantsNewPacket;
    }

    public bool NeedsPacket()
    {
        // A quell hides an outstanding request without cancelling it.
        return (packetRequestSize > 0 && !(packetRequestQuell > 0));
    }

    public bool NeedsPacketAC()
    {
        return packetACRequestSize > 0;
    }

    public virtual void ApplyPacket(PacketManager pm)
    {
        // Packets arriving during a stun are discarded, not stored.
        if (stunnedCount > 0)
        {
            return;
        }
        if (pm.type == PacketManager.PACKET_TYPE.CONSTRUCTION)
        {
            // A unit being built with zero health while in creeper gains nothing from the packet.
            if (isBuilding && health == 0 && InCreeper())  // SPECIAL CASE:  We may be damaging because of higher plant stats (like Sprayer)
            {
            }
            else
            {
                health += 1;
                if (health >= BUILD_COST)
                {
                    // Reaching BUILD_COST jumps health straight to MAX_HEALTH and finishes
                    // building through the setter, which runs BuildComplete.
                    health = MAX_HEALTH;
                    if (isBuilding)
                    {
                        isBuilding = false;
                    }
                    // Build statistics are recorded only outside the world editor.
                    if (GameSpace.GetWorldEditorDir() == null || GameSpace.GetWorldEditorDir() == "")
                    {
                        if (this is CollectorManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_COLLECTOR);
                        }
                        if (this is RelayManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_RELAY);
                        }
                        if (this is ReactorManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_REACTOR);
                        }
                        if (this is ShieldGeneratorManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_SHIELD);
                        }
                        if (this is OreMineManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_OREMINE);
                        }
                        if (this is SiphonManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_SIPHON);
                        }
                        if (this is TerraPodManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_TERP);
                        }
                        if (this is SupplyDroneLandingPadManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_GUPPYPAD);
                        }
                        if (this is PulseCannonManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_PULSECANNON);
                        }
                        if (this is MortarManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_MORTAR);
                        }
                        if (this is StrafeDroneLandingPadManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_STRAFERPAD);
                        }
                        if (this is BomberDroneLandingPadManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_BOMBERPAD);
                        }
                        if (this is NullifierManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_NULLIFIER);
                        }
                        if (this is SprayerManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_SPRAYER);
                        }
                        if (this is ParticleBeamManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_BEAM);
                        }
                        if (this is SniperManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_SNIPER);
                        }
                        if (this is NumenManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_NUMEN);
                        }
                        if (this is BerthaManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_BERTHA);
                        }
                        if (this is ThorManager)
                        {
                            UnitSettings.IncrementPlayerUnitBuildCount(UnitSettings.UNIT_THOR);
                        }
                    }
                }
            }
			
        }
        else if (pm.type == PacketManager.PACKET_TYPE.AMMO || pm.type == PacketManager.PACKET_TYPE.OPERATE)
        {
            // AMMO and OPERATE packets each add one unit, capped at MAX_AMMO; AC packets do the
            // same for ammoAC.
            ammo += 1;
            if (ammo >= MAX_AMMO)
            {
                ammo = MAX_AMMO;
            }
        }
        else if (pm.type == PacketManager.PACKET_TYPE.AC)
        {
            ammoAC += 1;
            if (ammoAC >= MAX_AMMOAC)
            {
                ammoAC = MAX_AMMOAC;
            }
        }
    }

    // Generic XML read/write
    public virtual XmlElement GetXMLRoot(XmlNode doc)
    {
        // Subclasses can override this to name their own root element; WriteXML writes every field
        // under it.
        return XMLHelper.WriteNode(doc, "Unit");
    }

    public virtual XmlNode WriteXML(XmlNode doc)
    {
        XmlElement ok = GetXMLRoot(doc);

        // During flight the stored coordinates are stale, so the drawn position, including depth,
        // is saved instead.
        if (droppingFromOrbit || ascendingToOrbit)
        {
            _coordX = transform.localPosition.x;
            _coordY = transform.localPosition.y;
            _coordZ = transform.localPosition.z;
        }

        XMLHelper.WriteNode(ok, "uid", unitUID);
        XMLHelper.WriteNode(ok, "uc", updateCount);
        // Optional values are written only when they differ from their defaults, and ReadXML
        // checks for most of them before reading.
        if (nullifierDamageAmt != 0)
            XMLHelper.WriteNode(ok, "nda", nullifierDamageAmt);
        XMLHelper.WriteNode(ok, "cX", coordX);
        XMLHelper.WriteNode(ok, "cY", coordY);
        XMLHelper.WriteNode(ok, "cZ", coordZ);
        XMLHelper.WriteNode(ok, "r", rotation);
        XMLHelper.WriteNode(ok, "b", isBuilding);
        XMLHelper.WriteNode(ok, "en", enabled);
        XMLHelper.WriteNode(ok, "ar", armed);
        XMLHelper.WriteNode(ok, "re", resupplied);
        XMLHelper.WriteNode(ok, "a", ammo);
        XMLHelper.WriteNode(ok, "aa", ammoAC);
        XMLHelper.WriteNode(ok, "h", health);
        XMLHelper.WriteNode(ok, "mh", MAX_HEALTH);
        if (HEAL_RATE != 0.001)
            XMLHelper.WriteNode(ok, "HER", HEAL_RATE);
        if (overrideNoSelect)
            XMLHelper.WriteNode(ok, "ons", overrideNoSelect);
        if (runnerCount > 0)
            XMLHelper.WriteNode(ok, "ruc", runnerCount);

        if (targetCoordOffsetX != 0)
            XMLHelper.WriteNode(ok, "tcox", targetCoordOffsetX);
        
        if (targetCoordOffsetY != 0)
            XMLHelper.WriteNode(ok, "tcoy", targetCoordOffsetY);

        if (!DESTROY_ON_FULL_DAMAGE)
            XMLHelper.WriteNode(ok, "dofd", DESTROY_ON_FULL_DAMAGE);
      
        // Request bookkeeping is saved so a loaded unit resumes the same wait and outstanding
        // request.
        XMLHelper.WriteNode(ok, "pRS", packetRequestSize);
        XMLHelper.WriteNode(ok, "pRTy", (int)packetRequestType);
        XMLHelper.WriteNode(ok, "pRTi", packetRequestTime);
        XMLHelper.WriteNode(ok, "pRD", packetRequestDelay);
        XMLHelper.WriteNode(ok, "pRQ", packetRequestQuell);
        
        if (droppingFromOrbitJustBegan)
            XMLHelper.WriteNode(ok, "dfojb", droppingFromOrbitJustBegan);
        
        if (ascendingToOrbit)
            XMLHelper.WriteNode(ok, "oato", ascendingToOrbit);
        if (droppingFromOrbit)
            XMLHelper.WriteNode(ok, "odfo", droppingFromOrbit);

        // Flight positions are saved only while the unit is in flight, and the scale values only
        // during drops.
        if (droppingFromOrbit || ascendingToOrbit)
            XMLHelper.WriteNode(ok, "odtx", orbitalDropTargetX);
        if (droppingFromOrbit || ascendingToOrbit)
            XMLHelper.WriteNode(ok, "odty", orbitalDropTargetY);
        if (droppingFromOrbit || ascendingToOrbit)
            XMLHelper.WriteNode(ok, "odcx", orbitalDropCurrentX);
        if (droppingFromOrbit || ascendingToOrbit)
            XMLHelper.WriteNode(ok, "odcy", orbitalDropCurrentY);
        if (droppingFromOrbit)
            XMLHelper.WriteNode(ok, "odcs", orbitalDropCurrentScale);
        if (droppingFromOrbit)
            XMLHelper.WriteNode(ok, "odss", orbitalDropScaleSnapshot);

        // AC request state is written only for units that use it, and ReadXML reads it under the
        // same condition, so the flag must match between save and load.
        if (REQUEST_PACKETACS)
        {
            XMLHelper.WriteNode(ok, "paRS", packetACRequestSize);
            XMLHelper.WriteNode(ok, "paRTy", (int)packetACRequestType);
            XMLHelper.WriteNode(ok, "paRTi", packetACRequestTime);
            XMLHelper.WriteNode(ok, "paRD", packetACRequestDelay);
        }
        
        // Cores write themselves as children of a CrplCores element, in run order.
        if ((crplCores != null) && (crplCores.Count > 0))
        {
            XmlElement crplNode = XMLHelper.WriteNode(ok, "CrplCores");
            foreach (CrplCore c in crplCores)
            {
                c.WriteXML(crplNode);
            }
        }
        
        return ok;
    }

    public virtual void ReadXML(XmlNode node)
    {
    	// The old id's table entry is dropped, and the saved id is registered only if it is free,
    	// so a unit already holding that id keeps it.
    	if (GameSpace.instance.unitUIDTable.ContainsKey(unitUID))
    	{
            GameSpace.instance.unitUIDTable.Remove(unitUID);
    	}
        unitUID = XMLHelper.ReadIntNode(node, "uid");
        if (!GameSpace.instance.unitUIDTable.ContainsKey(unitUID))
        {
            GameSpace.instance.unitUIDTable[unitUID] = this;
        }
        updateCount = XMLHelper.ReadIntNode(node, "uc");
        if (XMLHelper.NodeExists(node, "nda"))
            nullifierDamageAmt = XMLHelper.ReadFloatNode(node, "nda");
        // Values go through the property setters, so the transform, overlays and build fade update
        // as they load.
        coordX = XMLHelper.ReadFloatNode(node, "cX");
        coordY = XMLHelper.ReadFloatNode(node, "cY");
        coordZ = XMLHelper.ReadFloatNode(node, "cZ");
        rotation = XMLHelper.ReadFloatNode(node, "r");
        isBuilding = XMLHelper.ReadBoolNode(node, "b");
        enabled = XMLHelper.ReadBoolNode(node, "en");
        // When these flags are absent, they default to true.
        if (XMLHelper.NodeExists(node, "ar"))
        {
            armed = XMLHelper.ReadBoolNode(node, "ar");
        }
        else
        {
            armed = true;
        }
        if (XMLHelper.NodeExists(node, "re"))
        {
            resupplied = XMLHelper.ReadBoolNode(node, "re");
        }
        else
        {
            resupplied = true;
        }
        if (XMLHelper.NodeExists(node, "ons"))
        {
            overrideNoSelect = XMLHelper.ReadBoolNode(node, "ons");
        }

        ammo = XMLHelper.ReadFloatNode(node, "a");
        ammoAC = XMLHelper.ReadFloatNode(node, "aa");
        health = XMLHelper.ReadFloatNode(node, "h");
        if (XMLHelper.NodeExists(node, "mh"))
        {
            MAX_HEALTH = XMLHelper.ReadFloatNode(node, "mh");
        }
        if (XMLHelper.NodeExists(node, "HER"))
        {
            HEAL_RATE = XMLHelper.ReadFloatNode(node, "HER");
        }
        runnerCount = XMLHelper.ReadIntNode(node, "ruc");

        if (XMLHelper.NodeExists(node, "tcox"))
        {
            targetCoordOffsetX = XMLHelper.ReadFloatNode(node, "tcox");
        }
        else
        {
            targetCoordOffsetX = 0;
        }

        if (XMLHelper.NodeExists(node, "tcoy"))
        {
            targetCoordOffsetY = XMLHelper.ReadFloatNode(node, "tcoy");
        }
        else
        {
            targetCoordOffsetY = 0;
        }

        if (XMLHelper.NodeExists(node, "dofd"))
            DESTROY_ON_FULL_DAMAGE = XMLHelper.ReadBoolNode(node, "dofd");
 
        // The request type is rebuilt from its stored integer.
        packetRequestSize = XMLHelper.ReadIntNode(node, "pRS");
        packetRequestType = (PacketManager.PACKET_TYPE)System.Enum.ToObject(typeof(PacketManager.PACKET_TYPE), XMLHelper.ReadIntNode(node, "pRTy"));
        packetRequestTime = XMLHelper.ReadIntNode(node, "pRTi");
        packetRequestDelay = XMLHelper.ReadIntNode(node, "pRD");
        packetRequestQuell = XMLHelper.ReadIntNode(node, "pRQ");
        
        droppingFromOrbitJustBegan = XMLHelper.ReadBoolNode(node, "dfojb");
        ascendingToOrbit = XMLHelper.ReadBoolNode(node, "oato");
        droppingFromOrbit = XMLHelper.ReadBoolNode(node, "odfo");
        
        if (droppingFromOrbit)
        {
            orbitalDropCurrentScale = XMLHelper.ReadFloatNode(node, "odcs");
            orbitalDropScaleSnapshot = XMLHelper.ReadFloatNode(node, "odss");
        }
        
        // A unit in flight must not be clickable, matching DropFromOrbit and AscendToOrbit.
        if (droppingFromOrbit || ascendingToOrbit)
        {
            if (collider != null)
                collider.enabled = false;
            orbitalDropTargetX = XMLHelper.ReadFloatNode(node, "odtx");
            orbitalDropTargetY = XMLHelper.ReadFloatNode(node, "odty");
            orbitalDropCurrentX = XMLHelper.ReadFloatNode(node, "odcx");
            orbitalDropCurrentY = XMLHelper.ReadFloatNode(node, "odcy");
        }

        if (REQUEST_PACKETACS)
        {
            packetACRequestSize = XMLHelper.ReadIntNode(node, "paRS");
            packetACRequestType = (PacketManager.PACKET_TYPE)System.Enum.ToObject(typeof(PacketManager.PACKET_TYPE), XMLHelper.ReadIntNode(node, "paRTy"));
            packetACRequestTime = XMLHelper.ReadIntNode(node, "paRTi");
            packetACRequestDelay = XMLHelper.ReadIntNode(node, "paRD");
        }

        // The footprint is released before being claimed again, so a claim made in Start is not
        // counted twice.
        if (createFootprint && !droppingFromOrbit && !ascendingToOrbit)
        {
            UndeployFootprint();
            DeployFootprint();
        }
        
        // Flight state is known by this point, so units in flight stay unlinked until they land.
        if (CONNECTABLE && !droppingFromOrbit && !ascendingToOrbit)
        {
            HookUp();
        }
        
        // Only command nodes get their landing ghost back on load.
        if (droppingFromOrbit && this is CommandNodeManager)
        {
            CreateOrbitalGhost(orbitalDropTargetX, orbitalDropTargetY);
        }
		
		// Saved cores replace any existing ones. Each is taken from the pool and filled from its
		// saved element, keeping the saved order.
		if (XMLHelper.NodeExists(node, "CrplCores"))
		{
			XmlNode crplList = node.SelectSingleNode("CrplCores");
            if (crplCores == null)
		        crplCores = new List<CrplCore>();
            else
    	        crplCores.Clear();
			foreach (XmlNode c in crplList.ChildNodes)
			{
				CrplCore core = CrplCore.GetCoreFromPool(this, null);
				core.ReadXML(c);
				crplCores.Add(core);
			}
		}
		
    }
}
