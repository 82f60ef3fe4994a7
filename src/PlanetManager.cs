/*
 * Unity component for one planet on the system map. It finds its child sprites in Awake and tracks
 * whether its mission is secured or in progress, spawning indicator prefabs to match. It shows a
 * map preview and score labels on hover, orbits and spins in FixedUpdate, and reads and writes
 * itself as XML. Setting GUID is the hub: it recomputes secured, inProgress and the inhibitor
 * icon. For that reason Awake finds the children before assigning a GUID, and ReadXML sets radius
 * before GUID.
 */
using System;
using System.Xml;
using UnityEngine;

public class PlanetManager : GalObjectManager
{
	private PackedSprite surfaceSprite;

	private PackedSprite haloSprite;

	private PackedSprite shadowSprite;

	private PackedSprite iconInhibitor;

	private PackedSprite shieldSprite;

	private GameObject securedIndicator;

	private GameObject inProgressIndicator;

	private TextMesh planetTitle;

	private MapPreviewManager mapPreview;

	public GameObject scores;

	public bool orbit = true;

	[NonSerialized]
	public float orbitalDistance;

	private float orbitalAngle;
	private Vector3 lastPosition;

	private string _planetName;

	private int _planetImage;

	private float _radius = 32f;

	private bool _secured;

	private bool _inProgress;

	private bool _shielded;

	/// <summary>
	/// In sectors 100, 200, 500, 1 and 5 the GUID is used directly as the mission key. In any other
	/// sector it names a Resources text asset, and the hash of that asset's bytes is the key; if
	/// loading or hashing throws, the planet counts as not secured.
	/// </summary>
	public override string GUID
	{
		get
		{
			return base.GUID;
		}
		set
		{
			base.GUID = value;
			if (SectorManager.ID == 100 || SectorManager.ID == 200)
			{
				this.secured = MissionStats.IsMissionComplete(this.GUID);
			}
			else if (SectorManager.ID == 500 || SectorManager.ID == 1 || SectorManager.ID == 5)
			{
				this.secured = MissionStats.IsMissionComplete(this.GUID);
			}
			else
			{
				try
				{
					this.secured = MissionStats.IsMissionComplete(SaveGameManager.CalculateMissionGUID(((TextAsset)(Resources.Load(this._GUID))).bytes));
				}
				catch (Exception)
				{
					this.secured = false;
				}
			}
		    
			// In-progress and inhibitor-icon state are checked only for unsecured planets; a
			// secured planet always has inProgress cleared.
			if (!this.secured)
		    {
		        this.inProgress = this.IsMissionInProgress();
		        this.iconInhibitor.transform.renderer.enabled = (this._GUID == SystemManager.instance.inhibitorPlanetGUID);
		    }
            else
            {
                this.inProgress = false;
            }
		}
	}

	/// <summary>
	/// A null name shows an empty title while the field keeps the null.
	/// </summary>
	public string planetName
	{
		get
		{
			return _planetName;
		}
		set
		{
			this._planetName = value;
			if (this._planetName == null)
			{
				this.planetTitle.text = string.Empty;
			}
			else
			{
				this.planetTitle.text = this._planetName;
			}
		}
	}

	public int planetImage
	{
		get
		{
			return this._planetImage;
		}
		// Clamps the index to 0..31 (40 becomes 31) before passing it to the surface's Default
		// animation.
		set
		{
			this._planetImage = value;
			if (this._planetImage < 0)
			{
				this._planetImage = 0;
			}
			else if (this._planetImage > 31)
			{
				this._planetImage = 31;
			}
			this.surfaceSprite.PlayAnim("Default", this._planetImage);
		}
	}

	public float radius
	{
		get
		{
			return this._radius;
		}
		// Scales every sprite relative to a base radius of 32 and moves the title below the disc.
		// For example, radius 48 gives scale 1.5 and a title y of -17.5 * 1.5 - 8 = -34.25.
		set
		{
			this._radius = value;
			float scale = this._radius / 32f;
			this.surfaceSprite.transform.localScale = new Vector3(scale, scale, 1f);
			this.haloSprite.transform.localScale = new Vector3(scale, scale, 1f);
			this.shadowSprite.transform.localScale = new Vector3(scale, scale, 1f);
			this.shieldSprite.transform.localScale = new Vector3(scale, scale, 1f);
			if (this.planetTitle != null)
			{
				this.planetTitle.transform.localPosition = new Vector3(0f, -17.5f * scale - 8f, -0.1f);
			}
		}
	}

	/// <summary>
	/// The indicator is created or destroyed only on a false-to-true or true-to-false change, so
	/// repeated assignments do nothing. Its scale is (radius + 21) / 32, e.g. 53/32 = 1.65625 for
	/// radius 32, and it is fixed at creation time.
	/// </summary>
	public bool secured
	{
		get
		{
			return this._secured;
		}
		set
		{
			bool wasSecured = this._secured;
			this._secured = value;
			if (!wasSecured && value)
			{
				if (this.securedIndicator != null)
				{
					UnityEngine.Object.Destroy(this.securedIndicator);
				}
				this.securedIndicator = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("PlanetSecuredIndicator"));
				this.securedIndicator.transform.parent = base.transform;
				this.securedIndicator.transform.localPosition = new Vector3(0f, 0f, -0.1f);
				float scale = (this.radius + 21f) / 32f;
				this.securedIndicator.transform.localScale = new Vector3(scale, scale, 1f);
			}
			else if (wasSecured && !value)
			{
				if (this.securedIndicator != null)
				{
					UnityEngine.Object.Destroy(this.securedIndicator);
				}
				this.securedIndicator = null;
			}
		}
	}

	/// <summary>
	/// Mirrors secured: a transition to true spawns the in-progress prefab at the same scale, and a
	/// transition to false destroys it.
	/// </summary>
	public bool inProgress
	{
		get
		{
			return this._inProgress;
		}
		set
		{
			bool wasInProgress = this._inProgress;
			this._inProgress = value;
			if (!wasInProgress && value)
			{
				if (this.inProgressIndicator != null)
				{
					UnityEngine.Object.Destroy(this.inProgressIndicator);
				}
				this.inProgressIndicator = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("PlanetInProgressIndicator"));
				this.inProgressIndicator.transform.parent = base.transform;
				this.inProgressIndicator.transform.localPosition = new Vector3(0f, 0f, -0.1f);
				float scale = (this.radius + 21f) / 32f;
				this.inProgressIndicator.transform.localScale = new Vector3(scale, scale, 1f);
			}
			else if (wasInProgress && !value)
			{
				if (this.inProgressIndicator != null)
				{
					UnityEngine.Object.Destroy(this.inProgressIndicator);
				}
				this.inProgressIndicator = null;
			}
		}
	}

	/// <summary>
	/// Transitions are detected against _hovered before base.hovered is updated. Entering turns the
	/// halo black, shows the preview above the planet and fills the score and time labels, with
	/// "---" when there is no mission data. Leaving restores the halo and detaches the score HUD.
	/// </summary>
	public override bool hovered
	{
		get
		{
			return base.hovered;
		}
		set
		{
			if (!this._hovered && value)
			{
				this.haloSprite.SetColor(new Color(0f, 0f, 0f));
				bool vis = SystemManager.instance.inhibitorPlanetGUID == this.GUID;
                this.mapPreview.SetGUID(this.GUID, vis);
				if (this.mapPreview.renderer != null)
				{
					this.mapPreview.renderer.enabled = true;
				}
				this.mapPreview.transform.localPosition = new Vector3(0f, 30f, -2f);
				UberFind.Find("UI Root (2D)", "HUDScores").GetComponent<NGUIFollower>().target = this.transform;
				MissionStats.MissionData data = MissionStats.GetData(this.GetMapGUID());
				UberFind.Find("UI Root (2D)", "MissionScoreLabel").GetComponent<UILabel>().text = "Score: " + ((data == null) ? "---" : data.score.ToString());
				UberFind.Find("UI Root (2D)", "MissionTimeLabel").GetComponent<UILabel>().text = "Time: " + ((data == null) ? "---" : GameSpace.GetTimeString(data.completionTime / 30f, false));
			}
			else if (this._hovered && !value)
			{
				this.haloSprite.SetColor(Color.white);
				if (this.mapPreview.renderer != null)
				{
					this.mapPreview.renderer.enabled = false;
				}
				UberFind.Find("UI Root (2D)", "HUDScores").GetComponent<NGUIFollower>().target = null;
			}
			base.hovered = value;
			// The main HUD follows only a hovered planet that is also the system's current object.
			bool vis2 = this.hovered && SystemManager.instance.currentGalObject == this;
			if (vis2)
			{
				UberFind.Find("UI Root (2D)", "HUD").GetComponent<NGUIFollower>().target = base.transform;
			}
			else
			{
				UberFind.Find("UI Root (2D)", "HUD").GetComponent<NGUIFollower>().target = null;
			}
		}
	}

	public bool shielded
	{
		get
		{
			return this._shielded;
		}
		set
		{
			this._shielded = value;
			if (this.shieldSprite != null)
			{
				this.shieldSprite.transform.renderer.enabled = this._shielded;
			}
		}
	}

	/// <summary>
	/// Uses the same sector split as the GUID setter, but for other sectors it hashes the .cw3 file
	/// in the data directory rather than a Resources asset.
	/// </summary>
	public string GetMapGUID()
	{
		string result;
		if (SectorManager.ID == 100 || SectorManager.ID == 200)
		{
			result = this.GUID;
		}
		else if (SectorManager.ID == 1 || SectorManager.ID == 500 || SectorManager.ID == 5)
		{
			result = this.GUID;
		}
		else
		{
			result = SaveGameManager.CalculateMissionGUID(FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + this.GUID + ".cw3");
		}
		return result;
	}

	/// <summary>
	/// Radius is half of area raised to about 0.4545, e.g. area 1024 gives 2^4.545 ≈ 23.3, halved
	/// to about 11.7.
	/// </summary>
	public static float GetRadiusFromArea(int area)
	{
		return Mathf.Pow((float)area, 0.45454544f) * 0.5f;
	}

	/// <summary>
	/// Parenting keeps the world position, so localPosition is set again afterwards to make pos
	/// relative to Galaxy/Planets.
	/// </summary>
	public static PlanetManager CreatePlanet(Vector3 pos)
	{
		PlanetManager component = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Planet"), pos, Quaternion.identity)).GetComponent<PlanetManager>();
		component.gameObject.name = "Planet";
		component.transform.parent = UberFind.Find("Galaxy", "Planets").transform;
		component.transform.localPosition = pos;
		return component;
	}

	/// <summary>
	/// The child lookups must come before the GUID assignment because the GUID setter uses
	/// iconInhibitor. The new GUID is 32 hex digits with no dashes.
	/// </summary>
	public new void Awake()
	{
		base.Awake();
		this.surfaceSprite = this.transform.Find("Surface").GetComponent<PackedSprite>();
		this.haloSprite = this.transform.Find("Halo").GetComponent<PackedSprite>();
		this.shadowSprite = this.transform.Find("Shadow").GetComponent<PackedSprite>();
		this.iconInhibitor = this.transform.Find("IconInhibitor").GetComponent<PackedSprite>();
		this.planetTitle = this.transform.Find("PlanetTitle").GetComponent<TextMesh>();
		this.shieldSprite = this.transform.Find("Shield").GetComponent<PackedSprite>();
		this.mapPreview = this.transform.Find("MapPreview").GetComponent<MapPreviewManager>();
		this.scores.SetActiveRecursively(false);
		this.iconInhibitor.transform.renderer.enabled = false;
		this.shieldSprite.transform.renderer.enabled = false;
		this.GUID = Guid.NewGuid().ToString("N");
	}

	new public void Start()
	{
		base.Start();
	}

	/// <summary>
	/// An orbitalDistance of 0 means the polar coordinates have not been derived yet, so they are
	/// computed once from the offset to the sun.
	/// </summary>
	public new void FixedUpdate()
	{
		if (this.orbitalDistance == 0f)
		{
			float dx = this.transform.localPosition.x - SystemManager.instance.sun.transform.localPosition.x;
			float dy = this.transform.localPosition.y - SystemManager.instance.sun.transform.localPosition.y;
			this.orbitalDistance = Mathf.Sqrt(dx * dx + dy * dy);
			this.orbitalAngle = Mathf.Atan2(dy, dx);
		}
        if (this.orbit && GameSettings.orbitingPlanets && SectorManager.ID != 999)
        {
            this.transform.localPosition = new Vector3(Mathf.Cos(this.orbitalAngle) * this.orbitalDistance, Mathf.Sin(this.orbitalAngle) * this.orbitalDistance, 0f);
            // The angle step is 20 / sqrt(d³) per fixed step, so farther planets move slower: d =
            // 100 gives 20 / 1000 = 0.02 rad.
            this.orbitalAngle += 20f / Mathf.Sqrt(this.orbitalDistance * this.orbitalDistance * this.orbitalDistance);
        }
		// Shadow and shield are re-aimed only when the planet has moved. 57.29578 converts radians
		// to degrees, and the shield uses the opposite direction (+π).
		if (this.transform.localPosition != this.lastPosition) {
			this.lastPosition = this.transform.localPosition;
			float dx = this.transform.localPosition.x - SystemManager.instance.sun.transform.localPosition.x;
			float dy = this.transform.localPosition.y - SystemManager.instance.sun.transform.localPosition.y;
			float sunAngle = Mathf.Atan2(dy, dx);
			this.shadowSprite.transform.eulerAngles = new Vector3(0f, 0f, 57.29578f * sunAngle);
			this.shieldSprite.transform.eulerAngles = new Vector3(0f, 0f, 57.29578f * (sunAngle + 3.1415927f));
		}
		if (this.orbit)
		{
			// Spin speed is 30 / radius degrees per step, e.g. about 0.94 for radius 32, so larger
			// planets turn slower.
			this.surfaceSprite.transform.Rotate(0f, 0f, 30f / this.radius);
		}
	}

	private bool IsMissionInProgress()
	{
		// An autosave named GUID + "-auto.cw3" in the system directory marks the mission as in
		// progress.
		return SaveGameManager.DataExists(FileManager.GetDataDir() + SaveGameManager.GetSystemDirectory() + this.GUID + "-auto.cw3");
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Planet");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		// Adds the planet fields under short tags: g, n, pi and pr.
		XmlNode xmlNode = base.WriteXML(doc);
		XMLHelper.WriteNode(xmlNode, "g", this.GUID);
		XMLHelper.WriteNode(xmlNode, "n", this.planetName);
		XMLHelper.WriteNode(xmlNode, "pi", this.planetImage);
		XMLHelper.WriteNode(xmlNode, "pr", this.radius);
		return xmlNode;
	}

	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		// Radius is read before GUID so any indicator spawned by the GUID setter is scaled with
		// the loaded radius.
		this.radius = XMLHelper.ReadFloatNode(node, "pr");
		this.GUID = XMLHelper.ReadStringNode(node, "g");
		this.planetName = XMLHelper.ReadStringNode(node, "n");
		this.planetImage = XMLHelper.ReadIntNode(node, "pi");
	}
}
