/*
 * Represents one star or wormhole node on the galaxy map. Awake registers it in
 * SectorManager.instance.stars, and ConnectToNeighbors links it to every other star within RANGE
 * through one StarPathManager stored in both stars' path lists. Whether a star is secured decides
 * its tint and which links are shown. Property setters drive visuals directly, creating or
 * destroying the hover halo tint, lock sprite, current-location marker and edit-selection marker
 * as state changes. The g, h, f and came_from fields are scratch values for a graph search and are
 * cleared by ResetGraphData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class StarManager : MonoBehaviour
{
	/// <summary>
	/// Largest planar distance at which ConnectToNeighbors links two stars. For example, stars at
	/// (0,0) and (60,80) are exactly 100 apart and still connect, because the test is &lt;=.
	/// </summary>
	public const int RANGE = 100;

	[System.NonSerialized]
	public float g_score = 0;		// The cost of getting from the start star to this star
	[System.NonSerialized]
	public float h_score = 0;		// The estimated cost of reaching the goal from here
	[System.NonSerialized]
	public float f_score = float.MaxValue;	// g + h
	[System.NonSerialized]
	public StarManager came_from = null;	// The map of parent stars - for tracing the path
	
	/// <summary>
	/// Shared with the star at the other end: ConnectToStar adds the same StarPathManager to both
	/// lists, and DestroyPath removes it from both.
	/// </summary>
	[System.NonSerialized]
	public List<StarPathManager> paths = new List<StarPathManager>();

	[System.NonSerialized]
	public bool touchedByFlood = false;
	private PackedSprite sprite;
	private GameObject currentLocationIndicator;
	[System.NonSerialized]
	public PackedSprite haloSprite;
	private TextMesh starTitle;
	[System.NonSerialized]
	public TextMesh starInfo;
	public PackedSprite lockedSprite;

	/// <summary>
	/// Stays "unset" until ReadXML fills it, and secured treats that value and an empty GUID as
	/// secured.
	/// </summary>
	[System.NonSerialized]
	public string GUID = "unset";
	private string _starName;
	/// <summary>
	/// The setter writes to starTitle, which Awake assigns, so it needs Awake to have run first; a
	/// null name shows as empty text.
	/// </summary>
	public string starName {
		get {
			return _starName;
		}
		set {
			_starName = value;

			if(_starName == null) {
				starTitle.text = string.Empty;
			} else {
				starTitle.text = _starName;
			}
		}
	}

	/// <summary>
	/// A star counts as secured when it has no real GUID, or when the current sector ID is one of
	/// three listed values. Otherwise it is secured only if InhibitedManager does not report its
	/// GUID as inhibited.
	/// </summary>
	public bool secured {
		get {
			if(GUID == string.Empty || GUID == "unset") return true;
			if(SectorManager.ID == 0 || SectorManager.ID == 500 || SectorManager.ID == 999) return true;
			return !InhibitedManager.GetInhibited(GUID);
		}
	}
	
	private bool _locked;
	public bool locked {
		get {
			return _locked;
		}
		set {
			_locked = value;
			if(lockedSprite != null) {
				lockedSprite.renderer.enabled = _locked;
			}
		}
	}
	private bool _currentLocation = false;
	/// <summary>
	/// Acts only on changes of value. False to true creates a fresh indicator, destroying any
	/// leftover first, unless SectorManager.ID is 0; true to false destroys it. Repeating the same
	/// value does nothing visible.
	/// </summary>
	public bool currentLocation {
		get {
			return _currentLocation;
		}
		set {
			bool oldVal = _currentLocation;
			_currentLocation = value;
			if(!oldVal && value) {
				if(currentLocationIndicator != null) {
					Destroy(currentLocationIndicator);
				}
				if(SectorManager.ID != 0) {
					currentLocationIndicator = (GameObject)Instantiate(Resources.Load("CurrentStarIndicator"));
					currentLocationIndicator.gameObject.layer = 10;
					currentLocationIndicator.transform.parent = transform;
					currentLocationIndicator.transform.localPosition = new Vector3(0,0,0.01f);
					currentLocationIndicator.transform.localScale = new Vector3(1,1,1);
				}
			} else if(oldVal && !value) {
				if(currentLocationIndicator != null) {
					Destroy(currentLocationIndicator);
				}
				currentLocationIndicator = null;
			}
		}
	}

	private StarManager _pathIndicatorNextStar;
	/// <summary>
	/// Write-only highlight of the path to a neighbour. Null, or a star different from the current
	/// one, restores the old path's visibility rule and default color. The first star, or the same
	/// star again, shows its path in blue if either end is secured and red otherwise. The value is
	/// stored in every case.
	/// </summary>
	public StarManager pathIndicatorNextStar {
		set {
			if(value == null) {
				// Reset the currently selected path
				if(_pathIndicatorNextStar != null) {
					StarPathManager currentPath = GetPathTo(_pathIndicatorNextStar);
					if(currentPath != null) {
						currentPath.enabled = secured || _pathIndicatorNextStar.secured;
						currentPath.ResetColor();
					}
				}
			} else if(_pathIndicatorNextStar != null && _pathIndicatorNextStar != value) {
				// Reset the currently selected path and clicked on a secondary star
				StarPathManager currentPath = GetPathTo(_pathIndicatorNextStar);
				if(currentPath != null) {
					currentPath.enabled = secured || _pathIndicatorNextStar.secured;
					currentPath.ResetColor();
				}
			} else {
				// Select the path
				StarPathManager newPath = GetPathTo(value);
				if(newPath != null) {
					newPath.enabled = true;
					if(secured || value.secured) {
						newPath.SetColor(new Color(0.2f,0.25f,1));
					} else {
						newPath.SetColor(new Color(1,0,0));
					}
				}
			}
			
			_pathIndicatorNextStar = value;
		}
	}
	
	private bool _hovered = false;

	/// <summary>
	/// The halo changes only when the hover state changes: entering tints it green if
	/// IsStarReachable and red otherwise, and leaving makes it fully transparent.
	/// </summary>
	public bool hovered {
		get {
			return _hovered;
		}
		set {
			if(haloSprite != null) {
				if(!_hovered && value) {
					haloSprite.SetColor(IsStarReachable() ? new Color(0,1,0) : new Color(1,0,0));
				} else if(_hovered && !value) {
					haloSprite.SetColor(new Color(0,0,0,0));
				}
			}
			_hovered = value;
		}
	}

	public StarManager()
	{

	}

	GameObject editSelectionIndicator = null;
	private bool _editSelected;
	/// <summary>
	/// Besides creating or destroying the marker on a change of value, every assignment reports the
	/// state to GalManager, so assigning true twice calls AddEditSelectedStar twice.
	/// </summary>
	public virtual bool editSelected {
		get {
			return _editSelected;
		}
		set {
			bool old = _editSelected;
			_editSelected = value;
			if(!old && value) {
				if(editSelectionIndicator != null) {
					Destroy(editSelectionIndicator);
				}
				editSelectionIndicator = (GameObject)Instantiate(Resources.Load("SelectionIndicator"));
				editSelectionIndicator.transform.parent = transform;
				editSelectionIndicator.transform.localPosition = new Vector3(0,0,-0.1f);
			} else if(old && !value) {
				if(editSelectionIndicator != null) {
					Destroy(editSelectionIndicator);
				}
				editSelectionIndicator = null;
			}
			
			if(_editSelected) {
				GalManager.instance.AddEditSelectedStar(this);
			} else {
				GalManager.instance.RemoveEditSelectedStar(this);
			}
		}
	}

	/// <summary>
	/// The game object name set here is what Start, IsStarReachable and GetXMLRoot compare against
	/// later. pos is applied again as the local position after parenting under Galaxy/Stars, so it
	/// ends up relative to that parent.
	/// </summary>
	public static StarManager CreateStar(Vector3 pos, bool wormhole)
	{
		StarManager starScript;
		if(wormhole) {
			starScript = ((GameObject)Instantiate(Resources.Load("Wormhole"), pos, Quaternion.identity)).GetComponent<StarManager>();
			starScript.gameObject.name = "Wormhole";
			starScript.lockedSprite.renderer.enabled = false;
		} else {
			starScript = ((GameObject)Instantiate(Resources.Load("Star"), pos, Quaternion.identity)).GetComponent<StarManager>();
			starScript.gameObject.name = "Star";
			starScript.lockedSprite.renderer.enabled = false;
		}

		starScript.gameObject.layer = 10;
		starScript.transform.parent = UberFind.Find("Galaxy", "Stars").transform;
		starScript.transform.localPosition = pos;
		return starScript;
	}

	/// <summary>
	/// A missing Halo or StarInfo child makes Find return null, and the GetComponent call then
	/// throws; the exception is caught and the field left null. StarTitle has no such guard, so it
	/// must exist.
	/// </summary>
	public void Awake()
	{
		SectorManager.instance.stars.Add(this);
		sprite = GetComponent<PackedSprite>();
		try {
			haloSprite = transform.Find("Halo").GetComponent<PackedSprite>();
		} catch(System.Exception) {
			haloSprite = null;
		}
		starTitle = transform.Find("StarTitle").GetComponent<TextMesh>();
		try {
			starInfo = transform.Find("StarInfo").GetComponent<TextMesh>();
		} catch(System.Exception) {
			starInfo = null;
		}
	}

	/// <summary>
	/// Wormholes keep their prefab color. Secured stars turn white once completedCount reaches
	/// missionCount and pale green otherwise, while unsecured stars are pale red.
	/// </summary>
	private void Start()
	{
		if(name != "Wormhole") {
			if(secured) {
				SystemStats.SystemData systemData = SystemStats.GetData(GUID);
				if(systemData != null && systemData.completedCount >= systemData.missionCount) {
					sprite.SetColor(Color.white);
				} else {
					sprite.SetColor(new Color(0.5f,1,0.5f));
				}
			} else {
				sprite.SetColor(new Color(1,0.5f,0.5f));
			}
		}
	}
	
	/// <summary>
	/// Resetting f_score to float.MaxValue makes any computed score compare lower.
	/// </summary>
	public void ResetGraphData()
	{
		g_score = 0;
		h_score = 0;
		f_score = float.MaxValue;
		came_from = null;
	}
	
	/// <summary>
	/// Reapplies the rule that a link shows when either end is secured, then updates the info
	/// label. For example, 3 completed of 5 reads "3/5", and missing stats read "?". The star can
	/// turn white here only when starInfo exists, and this method never restores green or red.
	/// </summary>
	public void Refresh()
	{
		foreach(StarPathManager path in paths) {
			path.enabled = secured || path.GetOtherEnd(this).secured;
		}
		
		if(starInfo != null) {
			SystemStats.SystemData systemData = SystemStats.GetData(GUID);
			if(systemData == null) {
				starInfo.text = "?";
			} else {
				starInfo.text = systemData.completedCount+"/"+systemData.missionCount;
			}
			if(systemData != null && systemData.completedCount >= systemData.missionCount) {
				sprite.SetColor(Color.white);
			}
		}
	}

	/// <summary>
	/// A wormhole is reachable only through a secured neighbour, even if it is secured itself; a
	/// star is reachable if it is secured or any neighbour is.
	/// </summary>
	public bool IsStarReachable()
	{
		if(name == "Wormhole") {
			foreach(StarPathManager path in paths) {
				if(path.GetOtherEnd(this).secured) {
					return true;
				}
			}
			return false;
		} else {
			if(secured) {
				return true;
			}
			
			foreach(StarPathManager path in paths) {
				if(path.GetOtherEnd(this).secured) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Stars already linked are skipped, so repeated calls add no duplicate paths.
	/// </summary>
	public void ConnectToNeighbors()
	{
		foreach(StarManager star in SectorManager.instance.stars) {
			if(star != this && DistanceToStar(star) <= RANGE) {
				// Star in range - connect
				if(!HasPathToStar(star)) {
					ConnectToStar(star);
				}
			}
		}
	}

	public void DisconnectFromNeighbors()
	{
		// The list is copied first because DestroyPath removes each path from this list while the
		// loop runs.
		StarPathManager[] deletePaths = paths.ToArray();;
		foreach(StarPathManager path in deletePaths) {
			path.DestroyPath();
		}
	}
	
	public void RemovePath(StarPathManager path)
	{
		paths.Remove(path);
	}

	/// <summary>
	/// Drops every link before moving and rebuilds the links from the new position, so the paths
	/// match the neighbours within RANGE of where the star now sits.
	/// </summary>
	public void SetLocation(Vector3 pos)
	{
		DisconnectFromNeighbors();
		transform.localPosition = pos;
		ConnectToNeighbors();
	}

	/// <summary>
	/// Uses only x and y; depth is ignored.
	/// </summary>
	private float DistanceToStar(StarManager sm)
	{
		float dx = sm.transform.localPosition.x - transform.localPosition.x;
		float dy = sm.transform.localPosition.y - transform.localPosition.y;
		return Mathf.Sqrt(dx*dx + dy*dy);
	}

	public bool HasPathToStar(StarManager sm)
	{
		foreach(StarPathManager path in paths) {
			if(path.GetOtherEnd(this) == sm) {
				return true;
			}
		}
		return false;
	}

	private void ConnectToStar(StarManager sm)
	{
		GameObject starPath = (GameObject)Instantiate(Resources.Load("StarPath"), new Vector3(0,0,0), Quaternion.identity);
		starPath.name = "StarPath";
		starPath.layer = 10;
		starPath.transform.parent = UberFind.Find("Galaxy", "StarPaths").transform;
		starPath.transform.localPosition = new Vector3(0,0,0);
		
		StarPathManager pathScript = starPath.GetComponent<StarPathManager>();
		pathScript.startStar = this;
		pathScript.endStar = sm;
		// A hidden path stays in the lists but is pushed far back in z by StarPathManager.enabled.
		pathScript.enabled = secured || sm.secured;

		paths.Add(pathScript);
		sm.paths.Add(pathScript);
	}

	public virtual void DestroyStar()
	{
		SectorManager.instance.stars.Remove(this);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Returns null when the two stars are not linked.
	/// </summary>
	public StarPathManager GetPathTo(StarManager sm)
	{
		// Find the connecting path
		foreach(StarPathManager path in paths) {
			if(path.GetOtherEnd(this) == sm) {
				return path;
			}
		}
		return null;
	}

	/// <summary>
	/// Any object not named exactly "Star" is written as a Wormhole element.
	/// </summary>
	public XmlElement GetXMLRoot(XmlNode doc)
	{
		if(name == "Star") {
			return XMLHelper.WriteNode(doc, "Star");
		} else {
			return XMLHelper.WriteNode(doc, "Wormhole");
		}
	}

	public XmlNode WriteXML(XmlNode doc)
	{
		XmlElement node = GetXMLRoot(doc);
		
		XMLHelper.WriteNode(node, "g", GUID);
		
		XMLHelper.WriteNode(node, "n", starName);
		
		XMLHelper.WriteNode(node, "cX", transform.localPosition.x);
		XMLHelper.WriteNode(node, "cY", transform.localPosition.y);
		XMLHelper.WriteNode(node, "cZ", transform.localPosition.z);
		
		return node;
	}

	/// <summary>
	/// Sets the position directly without reconnecting paths, and, through starName, needs Awake to
	/// have run.
	/// </summary>
	public void ReadXML(XmlNode node)
	{
		GUID = XMLHelper.ReadStringNode(node, "g");

		starName = XMLHelper.ReadStringNode(node, "n");

		float x = XMLHelper.ReadFloatNode(node, "cX");
		float y = XMLHelper.ReadFloatNode(node, "cY");
		float z = XMLHelper.ReadFloatNode(node, "cZ");
		transform.localPosition = new Vector3(x,y,z);
	}
}
