/*
 * Runs a tower unit whose behaviour comes from its CrplCore scripts. It registers itself in shared
 * GameSpace.instance collections on Awake and unregisters on DestroyUnit. Each GameUpdate it
 * checks whether the tower has changed game-space cell, and if so it re-hooks the tower, redeploys
 * its footprint, moves its sniper-map entry and moves the force field it adds into the creeper
 * simulation arrays. It also owns an optional hover popup label, a lazily created text mesh and
 * named image slots. WriteXML and ReadXML save and restore all of this. The message dialog it
 * drives is a single crplMdm instance shared on GameSpace.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;

/// <summary>
/// The CrplCore list this tower runs (crplCores, held by UnitManager) is stepped by
/// PausedGameUpdate and printed by the trace window in OnGUI.
/// </summary>
public class CRPLTowerManager : UnitManager
{
	/// <summary>
	/// Instantiated by CreateMessageDialog, and only when GameSpace has no shared dialog yet.
	/// </summary>
	public GameObject messageDialogPrefab;
	
	/// <summary>
	/// Stays null until the popupText setter first gets a non-null value; Update and WriteXML skip
	/// popup handling while it is null.
	/// </summary>
	private UILabel popupTextLabel;
	[System.NonSerialized]
	public bool popupTextAlwaysVisible;
	/// <summary>
	/// The defaults of 0 and 5 are the values WriteXML leaves out and ReadXML restores when the
	/// keys are missing.
	/// </summary>
	private float _popupTextX;
	private float _popupTextY = 5.0f;
	
	/// <summary>
	/// Created on demand by any text setter through CreateTextMesh; until then the getters return
	/// fixed defaults.
	/// </summary>
	private TextMesh textMesh;
	
	[System.NonSerialized]
	public bool createPowerZone = true;
	[System.NonSerialized]
	public bool supportsDigitalis = true;
	[System.NonSerialized]
	public bool countsForVictory = true;
	[System.NonSerialized]
	public bool nullifierDamages = true;
	[System.NonSerialized]
	public bool sniperIgnoreLOS;
	/// <summary>
	/// Each setter compares against the stored flag so that registration happens only on a real
	/// false/true transition and the tower is never added to a shared list twice.
	/// </summary>
	private bool _sniperTarget;
	private bool _beamTarget;
	private bool _thorTarget;
	/// <summary>
	/// Field parameters: ReadXML loads them as a group, and the public DeployField stores them
	/// after removing the old field; the private DeployField uses them to draw the field.
	/// </summary>
	private bool createField;
	private int fieldRadius;
	private int evilFieldStrength;
	private int goodFieldStrength;
	private float fieldAngle;
	private bool fieldLinearDecay;
	/// <summary>
	/// Records where the field was last added, so it can later be subtracted from exactly those
	/// cells even after the tower has moved.
	/// </summary>
	private bool fieldDeployed;
	private int fieldDeployedX;
	private int fieldDeployedY;
	/// <summary>
	/// -1 means DestroyUnit passes on the caller's arguments; values 0 to 3 override them.
	/// </summary>
	[System.NonSerialized]
	public int destroyMode = -1;
	
	private PackedSprite sprite;
	
	private GameObject editHandle;
	
	/// <summary>
	/// When set, Update pins the tower to viewport coordinates screenX/screenY every frame.
	/// </summary>
	[System.NonSerialized]
	public bool screenMode;
	[System.NonSerialized]
	public float screenX;
	[System.NonSerialized]
	public float screenY;
	
	private Vector2 scrollPosition = new Vector2(0, 0);
	
	/// <summary>
	/// Position seen at the previous GameUpdate; -1 means none yet, so the first GameUpdate always
	/// takes the moved branch.
	/// </summary>
	private int lastGameSpaceX = -1;
	private int lastGameSpaceY = -1;
	
	/// <summary>
	/// Maps an upper-case slot name to its image; stays null until the first SetImage call.
	/// </summary>
	private Dictionary<string, ImageData> subImages;
	
	/// <summary>
	/// go is null for a slot set to "NONE", so the slot name and image still get saved but no
	/// object exists.
	/// </summary>
	public class ImageData {
		public string slot;
		public string image;
		public GameObject go;
		
		public ImageData() {}
		
		public ImageData(string slot, string image, GameObject go)
		{
			this.slot = slot;
			this.image = image;
			this.go = go;
		}
	}
	
	
	
	/// <summary>
	/// If the label does not exist yet, the offset is only stored and then used when popupText
	/// creates the label.
	/// </summary>
	public float popupTextX
	{
		get { return _popupTextX; }
		set {
			_popupTextX = value;
			if (popupTextLabel != null) {
				popupTextLabel.GetComponent<LabelManager>().labelPos = new Vector3(_popupTextX, _popupTextY, 0);
			}
		}
	}
	public float popupTextY
	{
		get { return _popupTextY; }
		set {
			_popupTextY = value;
			if (popupTextLabel != null) {
				popupTextLabel.GetComponent<LabelManager>().labelPos = new Vector3(_popupTextX, _popupTextY, 0);
			}
		}
	}
	
	/// <summary>
	/// A null value is ignored; the first non-null value creates the label at the current popup
	/// offsets.
	/// </summary>
	public string popupText
	{
		get { return popupTextLabel == null ? string.Empty : popupTextLabel.text; }
		set {
			if (value == null) return;
			if (popupTextLabel == null) {
				popupTextLabel = LabelManager.GetLabel(transform, string.Empty, new Vector3(_popupTextX, _popupTextY, 0), false, UIWidget.Pivot.Center);
			}
			popupTextLabel.text = value;
		}
	}
	public string text
	{
		get { return textMesh == null ? string.Empty : textMesh.text; }
		set {
			if (value == null) return;
			
			if (textMesh == null) CreateTextMesh();
			textMesh.text = value;
		}
	}
	/// <summary>
	/// Stored as a truncated integer fontSize of value*100: 1.25 becomes 125 and reads back as
	/// 1.25, while 0.333 becomes 33 and reads back as 0.33.
	/// </summary>
	public float textSize
	{
		get { return textMesh == null ? 1 : (textMesh.fontSize/100f); }
		set {
			if (textMesh == null) CreateTextMesh();
			textMesh.fontSize = (int)(value * 100);
		}
	}
	public Color textColor
	{
		get { return textMesh == null ? Color.white : textMesh.color; }
		set {
			if (textMesh == null) CreateTextMesh();
			textMesh.color = value;
		}
	}
	public float textX
	{
		get { return textMesh == null ? 0 : textMesh.transform.localPosition.x; }
		set {
			if (textMesh == null) CreateTextMesh();
			textMesh.transform.localPosition = new Vector3(value, textMesh.transform.localPosition.y, textMesh.transform.localPosition.z);
		}
	}
	public float textY
	{
		get { return textMesh == null ? 0 : textMesh.transform.localPosition.y; }
		set {
			if (textMesh == null) CreateTextMesh();
			textMesh.transform.localPosition = new Vector3(textMesh.transform.localPosition.x, value, textMesh.transform.localPosition.z);
		}
	}
	public float textZ
	{
		get { return textMesh == null ? 0 : textMesh.transform.localPosition.z; }
		set {
			if (textMesh == null) CreateTextMesh();
			textMesh.transform.localPosition = new Vector3(textMesh.transform.localPosition.x, textMesh.transform.localPosition.y, value);
		}
	}
	/// <summary>
	/// Parses TextAnchor names case-insensitively, so "upperleft" works; any name that fails to
	/// parse resets the anchor to MiddleCenter. The getter returns the name in upper case.
	/// </summary>
	public string textAnchor
	{
		get { return textMesh == null ? "MIDDLECENTER" : textMesh.anchor.ToString().ToUpper(); }
		set {
			if (textMesh == null) CreateTextMesh();
			try {
				textMesh.anchor = (TextAnchor)System.Enum.Parse(typeof(TextAnchor), value, true);
			} catch(System.Exception ex) {
				textMesh.anchor = TextAnchor.MiddleCenter;
			}
		}
	}
	/// <summary>
	/// Same scheme as textAnchor, with Center as the fallback when the name does not parse.
	/// </summary>
	public string textAlignment
	{
		get { return textMesh == null ? "CENTER" : textMesh.alignment.ToString().ToUpper(); }
		set {
			if (textMesh == null) CreateTextMesh();
			try {
				textMesh.alignment = (TextAlignment)System.Enum.Parse(typeof(TextAlignment), value, true);
			} catch(System.Exception ex) {
				textMesh.alignment = TextAlignment.Center;
			}
		}
	}
	/// <summary>
	/// Radians outside, degrees on the transform: π/2 sets z to 90°. Unity reports eulerAngles in 0
	/// to 360, so a set value of -π/2 reads back as about 3π/2.
	/// </summary>
	public float textRotation {
		get { return textMesh == null ? 0 : textMesh.transform.eulerAngles.z * Mathf.Deg2Rad; }
		set {
			if (textMesh == null) CreateTextMesh();
			try {
				textMesh.transform.eulerAngles = new Vector3(0, 0, value * Mathf.Rad2Deg);
			} catch (System.Exception ex) {
				textMesh.transform.eulerAngles = new Vector3(0, 0, 0);
			}
		}
	}
	/// <summary>
	/// z = -100 is the default depth; WriteXML saves tem_z only when it differs from that.
	/// </summary>
	private void CreateTextMesh()
	{
		textMesh = ((GameObject)Instantiate(Resources.Load("CRPLTextMesh"))).GetComponent<TextMesh>();
		textMesh.gameObject.transform.parent = transform;
		textMesh.gameObject.transform.localScale = Vector3.one;
		textMesh.gameObject.transform.localPosition = new Vector3(0, 0, -100);
	}
	
	/// <summary>
	/// crplTowerMap is a flat per-cell array indexed x + y*GAMESPACE_WIDTH, so cell (3,2) is entry
	/// 3 + 2*WIDTH. Off the map the list is left alone but the flag still changes, and GameUpdate
	/// adds the entry once the tower moves onto the map.
	/// </summary>
	public bool sniperTarget
	{
		get { return _sniperTarget; }
		set {
			if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
				if (!_sniperTarget && value) {
					GameSpace.instance.crplTowerMap[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH].Add(this);
				} else if (_sniperTarget && !value) {
					GameSpace.instance.crplTowerMap[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH].Remove(this);
				}
			}
			_sniperTarget = value;
		}
	}
	/// <summary>
	/// Works on transitions only, so setting true twice adds the tower to beamTargets just once.
	/// </summary>
	public bool beamTarget
	{
		get { return _beamTarget; }
		set {
			if (!_beamTarget && value) {
				GameSpace.instance.beamTargets.Add(this);
			} else if (_beamTarget && !value) {
				GameSpace.instance.beamTargets.Remove(this);
			}
			_beamTarget = value;
		}
	}
	
	public bool thorTarget
	{
		get { return _thorTarget; }
		set {
			if (!_thorTarget && value) {
				GameSpace.instance.thorTargets.Add(this);
			} else if (_thorTarget && !value) {
				GameSpace.instance.thorTargets.Remove(this);
			}
			_thorTarget = value;
		}
	}
	
	/// <summary>
	/// Registers in crplTowers here; DestroyUnit removes it first thing.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		GameSpace.instance.crplTowers.Add(this);
		sprite = GetComponent<PackedSprite>();
		health = MAX_HEALTH;
	}

	/// <summary>
	/// The edit handle is created only when the map is in edit mode at start.
	/// </summary>
	public override void Start()
	{
		base.Start();
		if (showHealthBar) {
			CreateHealthBar();
		}
		if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
			ShowEditHandle();
		}
	}
	
	/// <summary>
	/// GUI coordinates start at the top-left and screen points at the bottom-left, so y is flipped
	/// to place the box at the tower. While the game runs, the scroll position is forced to a huge
	/// y to follow the newest trace output; it can be scrolled by hand only while paused.
	/// </summary>
	public void OnGUI()
	{
		if (showTraceWindow) {
			float w = 250;
			float h = 150;
			Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
			GUILayout.BeginArea(new Rect(pos.x, Screen.height - pos.y, w, h));
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(w), GUILayout.Height(h));
			if (!GameSpace.instance.paused) scrollPosition = new Vector2(0, 9999999f);
			GUI.skin.box.wordWrap = true;
			GUI.skin.box.alignment = TextAnchor.MiddleLeft;
			
			StringBuilder traceLog = new StringBuilder();
			List<CrplCore> crplCores = GetCrplCores();
			foreach (CrplCore crplCore in crplCores) {
				traceLog.Append(crplCore.GetTraceLog());
			}
			GUILayout.Box(traceLog.ToString());
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
	}
	
	/// <summary>
	/// Does nothing if a handle already exists.
	/// </summary>
	public void ShowEditHandle()
	{
		if (editHandle == null) {
			editHandle = (GameObject)Instantiate(Resources.Load("EditHandle"), new Vector3(0, 0, 0f), Quaternion.identity);
			editHandle.transform.parent = transform;
			editHandle.transform.localPosition = new Vector3(0, 0, 0.1f);
			SetEditHandleScale();
		}
	}
	
	public void HideEditHandle()
	{
		if (editHandle != null) {
			// Deactivated first because Destroy only takes effect later in the frame.
			editHandle.active = false;
			Destroy(editHandle);
			editHandle = null;
		}
	}
	
	/// <summary>
	/// Reapplies the footprint and moves the field to the current cell after settings change. The
	/// field is removed at its recorded cell before it is added, because the private DeployField
	/// refuses to deploy twice.
	/// </summary>
	public void Redeploy()
	{
		if (createFootprint) {
			DeployFootprint();
		} else {
			UndeployFootprint();
		}
		if (createField) {
			DeployField(fieldDeployedX, fieldDeployedY, false);
			DeployField(gameSpaceX, gameSpaceY, true);
		}
		SetEditHandleScale();
	}
	
	/// <summary>
	/// Each side is clamped to at least 1 and divided by 3: a 3x3 unit gets scale 1, and a 0-size
	/// unit gets 1/3.
	/// </summary>
	public void SetEditHandleScale()
	{
		if (editHandle != null) {
			float w = unitGameSpaceWidth;
			if (w < 1) w = 1;
			float h = unitGameSpaceHeight;
			if (h < 1) h = 1;
			editHandle.transform.localScale = new Vector3(w/3f, h/3f, 1);
		}
	}
	
	protected override void DroppedFromOrbit()
	{
		// prevent gravity from affecting tower
	}
	
	/// <summary>
	/// The field is subtracted before base.DestroyUnit runs, while DeployField can still act; it
	/// returns early once destroyed is set. No power zone is spawned while the map is being
	/// resized.
	/// </summary>
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual) {
		GameSpace.instance.crplTowers.Remove(this);
		
		RemoveAllImages();
		
		if (createPowerZone && !GameSpace.instance.resizingMap) {
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", gameSpaceX, gameSpaceY, false);
			GameSpace.instance.terrain.CreatePad(gameSpaceX, gameSpaceY);
		}
		// Removes the entry at both the current and the previous cell, because the tower may have
		// moved since the last GameUpdate moved its entry.
		if (sniperTarget) {
			// remove from sniperMap in last and current gamespace positions, if on gamespace
			if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
				GameSpace.instance.crplTowerMap[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH].Remove(this);
			}
			if (lastGameSpaceX >= 0 && lastGameSpaceY >= 0 && lastGameSpaceX < GameSpace.GAMESPACE_WIDTH && lastGameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
				GameSpace.instance.crplTowerMap[lastGameSpaceX + lastGameSpaceY*GameSpace.GAMESPACE_WIDTH].Remove(this);
			}
		}
		if (beamTarget) {
			GameSpace.instance.beamTargets.Remove(this);
		}
		if (thorTarget) {
			GameSpace.instance.thorTargets.Remove(this);
		}
		if (fieldDeployed) {
			DeployField(fieldDeployedX, fieldDeployedY, false);
		}
		
		// 0 means no explosion; 1 means explosion with manual true; 2 means explosion with manual
		// false; 3 is like 2 but without destroy audio. In these modes scale is always 1, and any
		// other value uses the caller's arguments.
		if (destroyMode == 0) {
			base.DestroyUnit(false, 1, false);
		} else if (destroyMode == 1) {
			base.DestroyUnit(true, 1, true);
		} else if (destroyMode == 2) {
			base.DestroyUnit(true, 1, false);
		} else if (destroyMode == 3) {
			audioOnDestroy = false;
			base.DestroyUnit(true, 1, false);
		} else {
			base.DestroyUnit(explosionEffect, scale, manual);
		}
	}
	
	/// <summary>
	/// The order matters: the old field must be subtracted using the old radius and strengths
	/// before the new parameters overwrite them, then the new field is added at the current cell.
	/// </summary>
	public void DeployField(int fieldRadius, int evilFieldStrength, int goodFieldStrength, float fieldAngle, bool linearDecay)
	{
		DeployField(fieldDeployedX, fieldDeployedY, false);
		this.fieldRadius         = fieldRadius;
		this.evilFieldStrength   = evilFieldStrength;
		this.goodFieldStrength   = goodFieldStrength;
		this.fieldAngle          = fieldAngle;
		this.fieldLinearDecay    = linearDecay;
		DeployField(gameSpaceX, gameSpaceY, true);
		createField = true;
	}
	
	/// <summary>
	/// The stored parameters stay as they are; only createField is cleared.
	/// </summary>
	public void UndeployField()
	{
		DeployField(fieldDeployedX, fieldDeployedY, false);
		createField = false;
	}
	
	// if deploy is false, the field will be removed, don't need to specify strength and radius
	private void DeployField(int gsx, int gsy, bool deploy)
	{
		// Both guards below make the call idempotent: deploying an already deployed field, or
		// removing one that is not deployed, changes nothing.
		int r = fieldRadius;
		if (destroyed) return;
		if (deploy && fieldDeployed) return;
		if (!deploy && !fieldDeployed) return;
		// The position is recorded even on removal, which is harmless because fieldDeployed is now
		// false.
		fieldDeployed = deploy;
		fieldDeployedX = gsx;
		fieldDeployedY = gsy;
		// The bounding box is clamped to the map, so a tower near an edge only touches cells on
		// the map.
		int minx = gsx - r; if (minx < 0) minx = 0;
		int maxx = gsx + r; if (maxx >= GameSpace.GAMESPACE_WIDTH) maxx = GameSpace.GAMESPACE_WIDTH-1;
		int miny = gsy - r; if (miny < 0) miny = 0;
		int maxy = gsy + r; if (maxy >= GameSpace.GAMESPACE_HEIGHT) maxy = GameSpace.GAMESPACE_HEIGHT-1;
		for (int gcy = miny; gcy <= maxy; gcy++) {
			for (int gcx = minx; gcx <= maxx; gcx++) {
				// Only cells strictly inside the radius count. With r = 3, offset (2,2) gives rsq
				// 8 and is included, and offset (3,0) gives 9 and is excluded. The centre cell is
				// skipped because it has no direction.
				int rsq = (gsx-gcx)*(gsx-gcx)+(gsy-gcy)*(gsy-gcy);
				if (r >= 0 && rsq >= r*r) continue;
				if (rsq == 0) continue;
				
				float x = (gcx - gsx);
				float y = (gcy - gsy);
				float dist = Mathf.Sqrt(rsq);
				// With angle 0 the unit vector points straight away from the tower. Otherwise the
				// outward angle is rotated by fieldAngle radians, so π/2 gives a counter-clockwise
				// swirl. Either way the vector has length 1.
				if (fieldAngle == 0) {
					x /= dist;
					y /= dist;
				} else {
					float ang = Mathf.Atan2(y, x);
					ang += fieldAngle;
					x = Mathf.Cos(ang);
					y = Mathf.Sin(ang);
				}
				// Casting to int truncates toward zero, which is symmetric, so the negated pass
				// subtracts exactly what the deploy pass added, as long as the parameters have not
				// changed in between.
				if (!deploy) {
					x = -x;
					y = -y;
				}
				float ex = x * evilFieldStrength;
				float ey = y * evilFieldStrength;
				float gx = x * goodFieldStrength;
				float gy = y * goodFieldStrength;
				// Strength falls off linearly to zero at the edge: with r = 4 and dist 2, mult is
				// 0.5, so an evil strength of 100 pointing along +x adds 50 to the right/left
				// array.
				if (fieldLinearDecay) {
					float mult = (1.0f - dist/r);
					ex *= mult;
					ey *= mult;
					gx *= mult;
					gy *= mult;
				}
				
				// All four arrays use the same flat x + y*GAMESPACE_WIDTH index as crplTowerMap,
				// and they accumulate contributions from every tower whose field covers the cell.
				GameSpace.instance.creeperSimulation.fieldsEvilDownUp[gcx + gcy*GameSpace.GAMESPACE_WIDTH]    += (int)ey;
				GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[gcx + gcy*GameSpace.GAMESPACE_WIDTH] += (int)ex;
				GameSpace.instance.creeperSimulation.fieldsGoodDownUp[gcx + gcy*GameSpace.GAMESPACE_WIDTH]    += (int)gy;
				GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[gcx + gcy*GameSpace.GAMESPACE_WIDTH] += (int)gx;
			}
		}
	}
	
	/// <summary>
	/// The dialog is shared by all towers through GameSpace.instance.crplMdm; it is parented under
	/// MessageDialogPanel and its messages are cleared whether it is new or reused.
	/// </summary>
	private void CreateMessageDialog()
	{
		if (GameSpace.instance.crplMdm == null) {
			GameObject go = (GameObject)GameObject.Instantiate(messageDialogPrefab);
			go.transform.parent = UberFind.Find("UI Root (2D)", "MessageDialogPanel").transform;
			go.transform.localScale = new Vector3(1, 1, 1);
			go.transform.localPosition = new Vector3(0, 0, -1);
			GameSpace.instance.crplMdm = go.GetComponent<MessageDialogManager>();
			GameSpace.instance.crplMdm.ClearMessages();
		} else {
				GameSpace.instance.crplMdm.ClearMessages();
		}
	}
	
	public void ClearMessageDialog()
	{
		if (GameSpace.instance.crplMdm != null) {
			GameSpace.instance.crplMdm.ClearMessages();
		}
	}
	
	/// <summary>
	/// Creates the shared dialog on first use, so messages can be queued before ShowMessageDialog
	/// is called.
	/// </summary>
	public void AddMessageDialogMessage(int character, string message)
	{
		if (GameSpace.instance.crplMdm == null) {
			CreateMessageDialog();
		}

		GameSpace.instance.crplMdm.AddMessage(character, message);		
	}
	
	public void ShowMessageDialog()
	{
		if (GameSpace.instance.crplMdm != null) {
			GameSpace.instance.crplMdm.Show();
		}		
	}
	
	public void DestroyMessageDialog()
	{
		if (GameSpace.instance.crplMdm != null) {
			GameSpace.instance.crplMdm.Hide();
			Destroy(GameSpace.instance.crplMdm);
		}
	}
	
	public override void Update()
	{
		base.Update();
		if (screenMode) {
			// Depth 400 from the camera, with scale following the zoom level, keeps the tower's
			// apparent size fixed on screen; SetCoordsFromScreenTransform runs after the move.
			Vector3 vpt = GameSpace.instance.mainCamera.ViewportToWorldPoint(new Vector3(screenX, screenY, 400f));
			transform.position = vpt;
			transform.localScale = new Vector3(GameSpace.instance.zoomLevel, GameSpace.instance.zoomLevel, 1);
			SetCoordsFromScreenTransform();
		}
		
		// Popup visibility: an always-visible popup has alpha forced to 1. Otherwise it shows only
		// while the mouse cell is within one cell of the tower on both axes, a 3x3 block, and
		// alpha is left unchanged while the pointer is over UI.
		if (popupTextLabel == null) return;
		if (popupTextAlwaysVisible) {
			if (popupTextLabel.alpha != 1) popupTextLabel.alpha = 1;
		} else {
			if (UICamera.hoveredObject != null) return;
			Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			int mx = GameSpace.instance.GetGameSpaceX(mousePos.x);
			int my = GameSpace.instance.GetGameSpaceY(mousePos.y);
			if (Mathf.Abs(mx - gameSpaceX) < 2 && Mathf.Abs(my - gameSpaceY) < 2) {
				popupTextLabel.alpha = 1;
			} else {
				popupTextLabel.alpha = 0;
			}
		}
	}
	
	/// <summary>
	/// The second argument marks the call as a paused update; in edit mode cores are not run at
	/// all.
	/// </summary>
	public void PausedGameUpdate()
	{
		if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.EDITMAP && crplCores != null) {
			foreach (CrplCore core in crplCores) {
				core.GameUpdate(false, true);	// paused update
			}
		}
	}
	
	/// <summary>
	/// countsForVictory adds 1 to the shared counter on every tick in which the tower is not
	/// destroyed.
	/// </summary>
	public override void GameUpdate()
	{
		base.GameUpdate();
		if (destroyed) return;
		if (countsForVictory) {
			GameSpace.instance.crplTowerCountsForVictoryCount++;
		}
		
		// Movement handling: on the first tick lastGameSpaceX is -1, so hookup, footprint and
		// field run at once. The sniper move is skipped then, because the sniperTarget setter has
		// already added the entry at the current cell.
		if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY) {
			if (CONNECTABLE) {
				HookUp();
				
			}
			if (createFootprint) {
				DeployFootprint();
			}
			if (sniperTarget && lastGameSpaceX != -1) {
				// remove old position sniper mark
				if (lastGameSpaceX >= 0 && lastGameSpaceY >= 0 && lastGameSpaceX < GameSpace.GAMESPACE_WIDTH && lastGameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
					GameSpace.instance.crplTowerMap[lastGameSpaceX + lastGameSpaceY*GameSpace.GAMESPACE_WIDTH].Remove(this);
				}
				// add new position sniper mark
				if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
					GameSpace.instance.crplTowerMap[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH].Add(this);
				}
			}
			// If the field is not deployed, the removal call returns early and only the deploy
			// takes effect.
			if (createField) {
				// move field with tower
				DeployField(fieldDeployedX, fieldDeployedY, false);
				DeployField(gameSpaceX, gameSpaceY, true);
			}
		}
		lastGameSpaceX = gameSpaceX;
		lastGameSpaceY = gameSpaceY;
	}
	
	/// <summary>
	/// An empty slot defaults to "MAIN"; a slot containing anything other than letters, digits or
	/// underscore returns null. Once 1024 slots exist, every call returns null, even for an
	/// existing slot. Slots are stored in upper case, so "top" and "TOP" are the same slot.
	/// </summary>
	public ImageData SetImage(string image, string slot = null)
	{
		if (slot == null || slot == string.Empty) {
			slot = "MAIN";
		} else if (!IsAlphaNum(slot)) {
			return null;
		}
		if (subImages != null && subImages.Count > 1023) return null;
		slot = slot.ToUpper();
		
		GameObject imageGO = null;
		
		if (subImages == null) {
			subImages = new Dictionary<string, ImageData>();
		}
		// "NONE" in any case destroys the slot's object but keeps an entry with go null, which
		// GetImageData treats as absent.
		if (image.ToUpper() == "NONE") {
			// remove image if it exists
			if (subImages.ContainsKey(slot) && subImages[slot].go != null) {
				Destroy(subImages[slot].go);
			}
			ImageData sid = new ImageData(slot, image, null);
			subImages[slot] = sid;
			return sid;
		}
		// Reuses the slot's existing object when there is one, so its position, scale and colour
		// survive an image change.
		if (!subImages.ContainsKey(slot) || (subImages.ContainsKey(slot) && subImages[slot].go == null) ) {
			imageGO = (GameObject)Instantiate(Resources.Load("CustomImage"), new Vector3(0, 0, 0), Quaternion.identity);
			imageGO.transform.parent = transform;
			imageGO.transform.localPosition = new Vector3(0, 0, 0);
		} else {
			imageGO = subImages[slot].go;
		}
		ImageData sid2 = new ImageData(slot, image, imageGO);
		subImages[slot] = sid2;
		
		CustomImageManager e = sid2.go.GetComponent<CustomImageManager>();
		// Image lookup in uvsDict is case-insensitive; a name that is not found gets no UVs or
		// material applied. The material flag checks a case-sensitive "pp" suffix.
		if (GameSpace.instance.customImages.uvsDict.ContainsKey(image.ToUpper())) {
			e.SetUVs(GameSpace.instance.customImages.uvsDict[image.ToUpper()]);
			e.SetMaterial(image.EndsWith("pp"));
		}
		return sid2;
	}
	
	/// <summary>
	/// Keeps only a MAIN entry that still has an object; a MAIN entry set to "NONE" is dropped
	/// along with the rest.
	/// </summary>
	public void RemoveImages()
	{
		if (subImages == null) return;
		ImageData mainImage = GetImageData("MAIN");
		foreach (KeyValuePair<string, ImageData> kvp in subImages) {
			if (kvp.Value != mainImage) {
				if (kvp.Value.go != null) Destroy(kvp.Value.go);
			}
		}
		subImages.Clear();
		if (mainImage != null) {
			subImages.Add("MAIN", mainImage);
		}
	}
	
	public void RemoveAllImages()
	{
		if (subImages == null) return;
		foreach (KeyValuePair<string, ImageData> kvp in subImages) {
			if (kvp.Value.go != null) Destroy(kvp.Value.go);
		}
		subImages.Clear();
	}
	
	/// <summary>
	/// Case-insensitive lookup; returns null when there are no images, when the slot is missing, or
	/// when the slot has no object.
	/// </summary>
	public ImageData GetImageData(string slot)
	{
		string slotUpper = slot.ToUpper();
		if (subImages == null) return null;
		if (!subImages.ContainsKey(slotUpper)) return null;
		ImageData sid = subImages[slotUpper];
		if (sid.go == null) return null;
		return sid;
	}
	
	/// <summary>
	/// Returns the live dictionary rather than a copy, and it may be null.
	/// </summary>
	public Dictionary<string, ImageData> GetImages()
	{
		return subImages;
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "CRPLTower");
	}
	
	/// <summary>
	/// Many keys are written only when they differ from their default, and ReadXML falls back to
	/// those same defaults when a key is missing.
	/// </summary>
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		if (CONNECTABLE) XMLHelper.WriteNode(node, "tm_c", CONNECTABLE);
		if (REQUEST_PACKETS) XMLHelper.WriteNode(node, "tm_rp", REQUEST_PACKETS);
		if (REQUEST_PACKETACS) XMLHelper.WriteNode(node, "tm_rpa", REQUEST_PACKETACS);
		if (CAN_REQUEST_AMMO) XMLHelper.WriteNode(node, "tm_ra", CAN_REQUEST_AMMO);
		if (MAX_AMMO > 0) XMLHelper.WriteNode(node, "tm_ma", MAX_AMMO);
		if (MAX_AMMOAC > 0) XMLHelper.WriteNode(node, "tm_mac", MAX_AMMOAC);
		if (PACKET_REQUEST_RATE != 15) XMLHelper.WriteNode(node, "tm_prr", PACKET_REQUEST_RATE);
		if (PACKETAC_REQUEST_RATE != 15) XMLHelper.WriteNode(node, "tm_parr", PACKETAC_REQUEST_RATE);
		XMLHelper.WriteNode(node, "tm_bc", BUILD_COST);
		XMLHelper.WriteNode(node, "cf", createFootprint);
		XMLHelper.WriteNode(node, "ugsw", unitGameSpaceWidth);
		XMLHelper.WriteNode(node, "ugsh", unitGameSpaceHeight);
		XMLHelper.WriteNode(node, "cpz", createPowerZone);
		XMLHelper.WriteNode(node, "sdi", supportsDigitalis);
		XMLHelper.WriteNode(node, "cfv", countsForVictory);
		XMLHelper.WriteNode(node, "nud", nullifierDamages);
		XMLHelper.WriteNode(node, "snt", sniperTarget);
		XMLHelper.WriteNode(node, "siL", sniperIgnoreLOS);
		XMLHelper.WriteNode(node, "bet", beamTarget);
		XMLHelper.WriteNode(node, "tht", thorTarget);
		XMLHelper.WriteNode(node, "dem", destroyMode);
		if (createField) {
			XMLHelper.WriteNode(node, "tf_c", createField);
			XMLHelper.WriteNode(node, "tf_r", fieldRadius);
			XMLHelper.WriteNode(node, "tf_es", evilFieldStrength);
			XMLHelper.WriteNode(node, "tf_gs", goodFieldStrength);
			XMLHelper.WriteNode(node, "tf_a", fieldAngle);
			XMLHelper.WriteNode(node, "tf_ld", fieldLinearDecay);
		}
		if (popupTextLabel != null) XMLHelper.WriteNode(node, "put_t", popupTextLabel.text);
		if (popupTextX != 0) XMLHelper.WriteNode(node, "put_x", popupTextX);
		if (popupTextY != 5) XMLHelper.WriteNode(node, "put_y", popupTextY);
		if (popupTextAlwaysVisible) XMLHelper.WriteNode(node, "put_v", popupTextAlwaysVisible);
		
		if (textMesh != null) {
			XMLHelper.WriteNode(node, "tem_t", textMesh.text);
			XMLHelper.WriteNode(node, "tem_s", textMesh.fontSize);
			XMLHelper.WriteNode(node, "tem_c", textMesh.color);
			XMLHelper.WriteNode(node, "tem_x", textMesh.transform.localPosition.x);
			XMLHelper.WriteNode(node, "tem_y", textMesh.transform.localPosition.y);
			if (textMesh.transform.localPosition.z != -100) {
				XMLHelper.WriteNode(node, "tem_z", textMesh.transform.localPosition.z);
			}
			XMLHelper.WriteNode(node, "tem_a", (int)textMesh.anchor);
			if (textMesh.alignment != TextAlignment.Center) {
				XMLHelper.WriteNode(node, "tem_al", (int)textMesh.alignment);
			}
			if (textRotation != 0) {
				XMLHelper.WriteNode(node, "tem_r", textRotation);
			}
		}
		
		// Each entry is "SLOT;image". ReadXML splits at the last ';', which works because slot
		// names can hold only letters, digits and underscore.
		if (subImages != null) {
			string[] siArr = new string[subImages.Count];
			int i = 0;
			foreach (KeyValuePair<string, ImageData> kvp in subImages) {
				siArr[i] = kvp.Key + ";" + kvp.Value.image;
				i++;
			}
			XMLHelper.WriteNode(node, "si", siArr);
		}
		
		// Stores transform and colour per slot under element names made from the slot name plus a
		// suffix. A slot such as "2ND" is not a valid XML name, so it is encoded, and ReadXML
		// applies the same encoding to find it again.
		if (subImages != null) {
			XmlNode id = XMLHelper.WriteNode(node, "OD");
			foreach (KeyValuePair<string, ImageData> kvp in subImages) {
				GameObject imageGO = kvp.Value.go;
				if (imageGO != null) {
					string kvpKey = kvp.Key;
					try {
						XmlConvert.VerifyName(kvpKey);
					}
					catch (XmlException) {
						kvpKey = XmlConvert.EncodeName(kvpKey);
					}
					XMLHelper.WriteNode(id, kvpKey + "-l", imageGO.transform.localPosition);
					XMLHelper.WriteNode(id, kvpKey + "-s", imageGO.transform.localScale);
					XMLHelper.WriteNode(id, kvpKey + "-r", imageGO.transform.eulerAngles);
					XMLHelper.WriteNode(id, kvpKey + "-c", imageGO.GetComponent<CustomImageManager>().color);
				}
			}
		}
		
		return node;
	}
	
	/// <summary>
	/// After base.ReadXML, flags go through their property setters so target lists and the sniper
	/// map are updated at the loaded position, and a saved field is deployed straight away.
	/// </summary>
	public override void ReadXML(XmlNode node)
	{
		// reading is done before the rest of them get read so we can redeploy to correct positions
		if (XMLHelper.NodeExists(node, "tm_c")) CONNECTABLE = XMLHelper.ReadBoolNode(node, "tm_c");
		if (XMLHelper.NodeExists(node, "tm_rp")) REQUEST_PACKETS = XMLHelper.ReadBoolNode(node, "tm_rp");
		if (XMLHelper.NodeExists(node, "tm_rpa")) REQUEST_PACKETACS = XMLHelper.ReadBoolNode(node, "tm_rpa");
		if (XMLHelper.NodeExists(node, "tm_ra")) CAN_REQUEST_AMMO = XMLHelper.ReadBoolNode(node, "tm_ra");
		if (XMLHelper.NodeExists(node, "tm_ma")) MAX_AMMO = XMLHelper.ReadFloatNode(node, "tm_ma");
		if (XMLHelper.NodeExists(node, "tm_mac")) MAX_AMMOAC = XMLHelper.ReadFloatNode(node, "tm_mac");
		if (XMLHelper.NodeExists(node, "tm_prr")) PACKET_REQUEST_RATE = XMLHelper.ReadIntNode(node, "tm_prr");
		if (XMLHelper.NodeExists(node, "tm_parr")) PACKETAC_REQUEST_RATE = XMLHelper.ReadIntNode(node, "tm_parr");
		if (XMLHelper.NodeExists(node, "tm_bc")) BUILD_COST = XMLHelper.ReadIntNode(node, "tm_bc");
		if (XMLHelper.NodeExists(node, "cf")) createFootprint = XMLHelper.ReadBoolNode(node, "cf");
		if (XMLHelper.NodeExists(node, "ugsw")) unitGameSpaceWidth = XMLHelper.ReadIntNode(node, "ugsw");
		if (XMLHelper.NodeExists(node, "ugsh")) unitGameSpaceHeight = XMLHelper.ReadIntNode(node, "ugsh");
		
		base.ReadXML(node);
		
		if (XMLHelper.NodeExists(node, "cpz")) createPowerZone = XMLHelper.ReadBoolNode(node, "cpz");
		if (XMLHelper.NodeExists(node, "sdi")) supportsDigitalis = XMLHelper.ReadBoolNode(node, "sdi");
		if (XMLHelper.NodeExists(node, "cfv")) countsForVictory = XMLHelper.ReadBoolNode(node, "cfv");
		if (XMLHelper.NodeExists(node, "nud")) nullifierDamages = XMLHelper.ReadBoolNode(node, "nud");
		if (XMLHelper.NodeExists(node, "snt")) sniperTarget = XMLHelper.ReadBoolNode(node, "snt");
		if (XMLHelper.NodeExists(node, "siL")) sniperIgnoreLOS = XMLHelper.ReadBoolNode(node, "siL");
		if (XMLHelper.NodeExists(node, "bet")) beamTarget = XMLHelper.ReadBoolNode(node, "bet");
		if (XMLHelper.NodeExists(node, "tht")) thorTarget = XMLHelper.ReadBoolNode(node, "tht");
		if (XMLHelper.NodeExists(node, "dem")) destroyMode = XMLHelper.ReadIntNode(node, "dem");
		if (XMLHelper.NodeExists(node, "tf_c")) {
			createField = XMLHelper.ReadBoolNode(node, "tf_c");
			fieldRadius = XMLHelper.ReadIntNode(node, "tf_r");
			evilFieldStrength = XMLHelper.ReadIntNode(node, "tf_es");
			goodFieldStrength = XMLHelper.ReadIntNode(node, "tf_gs");
			fieldAngle = XMLHelper.ReadFloatNode(node, "tf_a");
			fieldLinearDecay = XMLHelper.ReadBoolNode(node, "tf_ld");
			if (createField) DeployField(gameSpaceX, gameSpaceY, true);
		}
		// Offsets are set before the text, so the popup label is created at the saved offset
		// rather than the default.
		if (XMLHelper.NodeExists(node, "put_x")) popupTextX = XMLHelper.ReadFloatNode(node, "put_x");
		else popupTextX = 0;
		if (XMLHelper.NodeExists(node, "put_y")) popupTextY = XMLHelper.ReadFloatNode(node, "put_y");
		else popupTextY = 5;
		if (XMLHelper.NodeExists(node, "put_v")) popupTextAlwaysVisible = XMLHelper.ReadBoolNode(node, "put_v");
		else popupTextAlwaysVisible = false;
		if (XMLHelper.NodeExists(node, "put_t")) popupText = XMLHelper.ReadStringNode(node, "put_t");
		
		if (XMLHelper.NodeExists(node, "tem_t")) {
			// The text setter creates the text mesh, which the direct textMesh.fontSize and anchor
			// assignments below depend on.
			text = XMLHelper.ReadStringNode(node, "tem_t");
			textMesh.fontSize = XMLHelper.ReadIntNode(node, "tem_s");
			textColor = XMLHelper.ReadColorNode(node, "tem_c");
			textX = XMLHelper.ReadFloatNode(node, "tem_x");
			textY = XMLHelper.ReadFloatNode(node, "tem_y");
			if (XMLHelper.NodeExists(node, "tem_z")) {
				textZ = XMLHelper.ReadFloatNode(node, "tem_z");
			}
			textMesh.anchor = (TextAnchor)System.Enum.ToObject(typeof(TextAnchor), XMLHelper.ReadIntNode(node, "tem_a"));
			if (XMLHelper.NodeExists(node, "tem_al")) {
				textMesh.alignment = (TextAlignment)System.Enum.ToObject(typeof(TextAlignment), XMLHelper.ReadIntNode(node, "tem_al"));
			}
			if (XMLHelper.NodeExists(node, "tem_r")) {
				textRotation = XMLHelper.ReadFloatNode(node, "tem_r");
			}
		}
		
		// Images are rebuilt through SetImage first, so the objects exist before the OD transforms
		// and colours are applied to them.
		if (XMLHelper.NodeExists(node, "si")) {
			string[] siArr = XMLHelper.ReadStringArrayNode(node, "si");
			if (siArr != null) {
				for (int i = 0; i < siArr.Length; i++) {
					string sie = siArr[i];
					int ind = sie.LastIndexOf(';');
					string slot = sie.Substring(0, ind);
					string image = sie.Substring(ind+1);
					SetImage(image, slot);
				}
			}
		}
		
		if (subImages != null && XMLHelper.NodeExists(node, "OD")) {
			XmlNode id = node.SelectSingleNode("OD");
			if (id != null) {
				foreach (KeyValuePair<string, ImageData> kvp in subImages) {
					GameObject imageGO = kvp.Value.go;
					if (imageGO != null) {
						string kvpKey = kvp.Key;
						try {
							XmlConvert.VerifyName(kvpKey);
						}
						catch (XmlException) {
							kvpKey = XmlConvert.EncodeName(kvpKey);
						}
						if (XMLHelper.NodeExists(id, kvpKey + "-l")) {
							imageGO.transform.localPosition = XMLHelper.ReadVector3Node(id, kvpKey + "-l");
						}
						if (XMLHelper.NodeExists(id, kvpKey + "-s")) {
							imageGO.transform.localScale = XMLHelper.ReadVector3Node(id, kvpKey + "-s");
						}
						if (XMLHelper.NodeExists(id, kvpKey + "-r")) {
							imageGO.transform.eulerAngles = XMLHelper.ReadVector3Node(id, kvpKey + "-r");
						}
						if (XMLHelper.NodeExists(id, kvpKey + "-c")) {
							imageGO.GetComponent<CustomImageManager>().SetColor(XMLHelper.ReadColorNode(id, kvpKey + "-c"));
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Requires at least one character, and only ASCII letters, digits or underscore; an empty
	/// string fails.
	/// </summary>
	public bool IsAlphaNum(string s)
	{
		return Regex.IsMatch(s, "^[a-zA-Z0-9_]+$");
	}
}
