/*
 * Turns keyboard and mouse input into game actions: selecting units, issuing move and two-stage
 * flight orders, placing buildings, panning the map and firing orbital weapons. It also keeps the
 * HUD readouts and the unit panel in step with the selection. HandleInteraction is the public
 * entry point. It runs the global handling (cancel key, cursor readout) first and then hands input
 * to the handler for the current GameSpace display mode. Selection is not stored here: each
 * UnitManager carries a selected flag, and most methods find units by scanning every object tagged
 * "UnitTag". Build placement goes through GameSpace.instance.unitToBuildManager: a build button
 * arms it, and the left-button release places the unit, which CreateUnit instantiates from
 * Resources.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Vectrosity;
using System;

public partial class CommandCenter : MonoBehaviour
{
    /// <summary>
    /// Counts HandleInteraction calls. HandleGlobalInteraction refreshes the cursor readout only
    /// when this count is a multiple of 6, so the labels and height bars update on every sixth
    /// call.
    /// </summary>
    private int updateCount;
	/// <summary>
	/// Both helpers are created in Awake. TERRAMOD input goes to terraModCommandCenter, and
	/// OnCancelButtonDown calls its OnCancel on every cancel.
	/// </summary>
	public TerraformCommandCenter terraformCommandCenter;
    public TerraModCommandCenter terraModCommandCenter;
    /// <summary>
    /// These readout widgets are looked up once in Start and filled from the map cell under the
    /// cursor in HandleGlobalInteraction.
    /// </summary>
    private UILabel creeperHeightDisplay;
    private UIFilledSprite terrainHeightBar;
    private UIFilledSprite terrainHeightBar2;
    private UIFilledSprite creeperHeightBar;
    private UILabel gameTimeDisplay;
    /// <summary>
    /// When true, the left, right and middle mouse-down handlers return at once. A left release
    /// still reaches OnMyMouseUp, but that method does nothing unless an accepted press set
    /// mouseWasDown first.
    /// </summary>
    public bool mouseDisabled;

    /// <summary>
    /// These are the five panels whose colliders IsOverMenu raycasts against to decide whether the
    /// pointer is on the bottom UI.
    /// </summary>
    private GameObject buildPanel;
    private GameObject generalPanel;
    private GameObject unitPanel;
    private GameObject menuPanel;
    private GameObject terraModPanel;

    /// <summary>
    /// The rectangle drawn while dragMode is on. Its fifth point repeats the first, so the outline
    /// closes.
    /// </summary>
    private VectorLine selectionBox;
    /// <summary>
    /// Held, pressed-this-call and released-this-call states of the MultiSelect binding.
    /// HandleGameInteraction samples them only when alternateControlMode is off, so while that mode
    /// is on they keep their last values.
    /// </summary>
    private bool multiSelectKey;
    private bool multiSelectKeyDown;
    private bool multiSelectKeyUp;

    /// <summary>
    /// cancelButtonDown is set by OnCancelButtonDown and cleared at the end of
    /// HandleGameInteraction. Mouse handlers that run later in the same call therefore know a
    /// cancel has just happened and skip issuing move orders.
    /// </summary>
    private bool cancelKeyDown;
    private bool cancelButtonDown;

    private bool buildCN1ButtonDown;

    private bool buildCN2ButtonDown;

    private bool buildCN3ButtonDown;

    /// <summary>
    /// State of the FormationMove binding. keyGPressed decides whether the hover preview keeps each
    /// mover's offset from the group centre. Pressing or releasing the key re-runs the preview at
    /// once.
    /// </summary>
    private bool keyGPressed;
    private bool keyGDown;
    private bool keyGUp;

    /// <summary>
    /// Command node slot (0 to 2) chosen by HandleCNButton. OnMyMouseUp passes it to
    /// DeployCommandNode when a CommandNode placement lands.
    /// </summary>
    private int commandNodeNumber;

    /// <summary>
    /// Set by every left press that passes the mouseDisabled and alternateControlMode checks, and
    /// cleared on release. OnMyMouseUp ignores a release with no such press behind it, for example
    /// one that began over the menu.
    /// </summary>
    private bool mouseWasDown;

    private UILabel unitTitle;

    /// <summary>
    /// Marker created hidden in Awake. OnMouseMoveGameSpaceCell shows it and moves it to the
    /// hovered cell while orbitalFireMode is non-zero.
    /// </summary>
    private GameObject orbitalWeaponTargetIndicator;
    private int _orbitalFireMode;
    /// <summary>
    /// A non-zero value arms an orbital weapon: the hover preview follows the cursor, and a left
    /// press passes this value to FireOrbitalWeapon. Setting 0 hides the marker. Non-zero values
    /// leave its visibility to the next hover update.
    /// </summary>
    public int orbitalFireMode {
        get { return _orbitalFireMode; }
        set { _orbitalFireMode = value;
            if (_orbitalFireMode == 0) {
                if (orbitalWeaponTargetIndicator.renderer.enabled) {
                    orbitalWeaponTargetIndicator.renderer.enabled = false;
                }
            }
        }
    }

    private int _selectedUnitCount;
    /// <summary>
    /// A positive count switches the display mode to UNIT and rebuilds the unit panel through
    /// UnitsSelected. Zero switches back to BUILD. Neither switch happens while the mode is NONE,
    /// but zero clears the unit title in every mode. The setter runs on each assignment, even one
    /// that repeats the value, so every positive assignment rescans all units.
    /// </summary>
    public int selectedUnitCount
    {
        get { return _selectedUnitCount; }
        set { _selectedUnitCount = value;
            if (_selectedUnitCount > 0) {
                if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.NONE) {
                    GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.UNIT;
                    UnitsSelected();
                }
            } else {
                if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.NONE) {
                    GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
                }
                UberFind.Find("UnitPanelAnchor", "UnitTitle").GetComponent<UILabel>().text = string.Empty;
            }
        }
    }

    private Vector3 dragStart;

    private bool _dragMode;
    /// <summary>
    /// Turning drag mode on shows the selection rectangle. OnMyMouseDown sets it when a press hits
    /// no unit or ghost, HandleGameInteraction redraws the box while it is on, and OnMyMouseUp
    /// turns it off after selecting.
    /// </summary>
    public bool dragMode
    {
        get { return _dragMode; }
        set { _dragMode = value;
            selectionBox.active = _dragMode;
        }
    }

    /// <summary>
    /// True between the two steps of a two-stage order. When a selection containing landing pads or
    /// Thor units gets its first click, their start is set and MoveSelectedUnits returns true; the
    /// next click or release then sets the finish. While true, hover previews call SetTempFinish
    /// instead of SetTempStart.
    /// </summary>
    private bool flyingUnitsMode;
    
    private Camera mainCamera;

	/// <summary>
	/// UnitsSelected sets this when any selected unit is a LandingPadManager or
	/// SupplyDroneLandingPadManager. OnCancelButtonDown clears it, and so does MoveSelectedUnits
	/// when an order deselects such a unit. NonSerialized keeps this public field out of Unity
	/// serialization.
	/// </summary>
	[NonSerialized] public bool aeTowerAffectUnitsAreSelected;
    /// <summary>
    /// Rebuilt from scratch by each UnitsSelected call and null until the first one.
    /// HandleUnitTitle reads it on every game-interaction call, so the title reflects the list as
    /// of the last rebuild.
    /// </summary>
    private List<UnitManager> selectedUnits;

    /// <summary>
    /// Camera that renders the build panel's layer. It is found on the first IsOverMenu call that
    /// gets as far as raycasting.
    /// </summary>
    private Camera uiCam;
    /// <summary>
    /// The display mode at the end of the previous HandleInteraction. Comparing it with the current
    /// mode detects entering and leaving EDITMAP exactly once each.
    /// </summary>
    private GameSpace.DISPLAY_MODE lastDisplayMode;
    private GameObject infoPanel;

    /// <summary>
    /// Tab transforms cached on first use by name. A tab counts as showing when its local x is
    /// above -1: the tab buttons place the chosen tab at x=95 and park the others at x=-10000.
    /// </summary>
    private Transform infrastructureTabTransform;
    private Transform weaponsTabTransform;
    private Transform titansTabTransform;
    private Transform orbitalTabTransform;

    /// <summary>
    /// World point where a map pan started. An x of float.MaxValue means no pan is in progress. A
    /// right or middle press bound to MovesMap sets it, and the matching release resets it.
    /// </summary>
    private Vector3 moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    public void OnGUI() {
    }

    /// <summary>
    /// Unity runs Awake before Start, so the helpers and the hidden target marker exist before
    /// Start or any HandleInteraction call can use them. The marker is created at z -0.01.
    /// </summary>
    private void Awake () {
        terraformCommandCenter = new TerraformCommandCenter();
        terraModCommandCenter = new TerraModCommandCenter();

        orbitalWeaponTargetIndicator = (GameObject)Instantiate(Resources.Load("TargetIndicator"), new Vector3(0, 0, -0.01f), Quaternion.identity);
        orbitalWeaponTargetIndicator.renderer.enabled = false;
    }
	
    /// <summary>
    /// Caches every UI widget this component reads or writes, looking each up by root and name
    /// through UberFind.Find. Later methods use these fields without null checks, so the named
    /// objects must exist when Start runs.
    /// </summary>
    private void Start () {
        mainCamera = Camera.main;

        creeperHeightDisplay = UberFind.Find("UI Root (2D)", "CreeperHeightDisplay").GetComponent<UILabel>();
        terrainHeightBar = UberFind.Find("UI Root (2D)", "TerrainHeightBar").GetComponent<UIFilledSprite>();
        terrainHeightBar2 = UberFind.Find("UI Root (2D)", "TerrainHeightBar2").GetComponent<UIFilledSprite>();
        creeperHeightBar = UberFind.Find("UI Root (2D)", "CreeperHeightBar").GetComponent<UIFilledSprite>();
        gameTimeDisplay = UberFind.Find("UI Root (2D)", "GameTimeDisplay").GetComponent<UILabel>();
        buildPanel = UberFind.Find("UI Root (2D)", "BuildPanel");
        generalPanel = UberFind.Find("UI Root (2D)", "GeneralPanel");
        unitPanel = UberFind.Find("UI Root (2D)", "UnitPanel");
        menuPanel = UberFind.Find("UI Root (2D)", "MenuPanel");
        terraModPanel = UberFind.Find("UI Root (2D)", "TerraModPanel");
        unitTitle = UberFind.Find("UnitPanelAnchor", "UnitTitle").GetComponent<UILabel>();

        // Five points, so the drawn rectangle returns to its first corner. The line starts
        // inactive until dragMode turns it on.
        Vector3[] line_points = new Vector3[5];
        selectionBox = new VectorLine("SelectionBox", line_points, Color.white, null, 2f, LineType.Continuous, Joins.Weld);
        selectionBox.active = false;
    }

    /// <summary>
    /// Rebuilds selectedUnits by scanning every UnitTag object, then lays out the unit panel.
    /// "type" is the runtime type of the first selected unit found. differentTypesSelected becomes
    /// true as soon as another selected unit has a different runtime type. Panels are hidden by
    /// parking them at x=-10000 and shown by moving them to x=110. Buttons use x=40 or x=55.
    /// </summary>
    public void UnitsSelected() {
	    aeTowerAffectUnitsAreSelected = false;
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        Type type = null;
        // Decided by the first selected unit only: true if it can request ammo or is a bomber pad
        // or a sprayer. Later units never change it. It controls whether the stop-resupply button
        // is shown.
        bool onlyStockUnitTypesSelected = false;
        bool differentTypesSelected = false;
        selectedUnits = new List<UnitManager>();
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                selectedUnits.Add(um);
                if (type == null) {
                    type = um.GetType();
                    if (um.CAN_REQUEST_AMMO || um is BomberDroneLandingPadManager || um is SprayerManager) {
                        onlyStockUnitTypesSelected = true;
                    }
                }
                if (um.GetType() != type) {
                    differentTypesSelected = true;
                }

			    // Any single pad of either kind raises the flag, and nothing in this loop lowers
			    // it.
			    if (um is LandingPadManager || um is SupplyDroneLandingPadManager) {
				    aeTowerAffectUnitsAreSelected = true;
			    }
            }
        }
        // The title is refreshed from the list just built, before the panel layout changes.
        HandleUnitTitle();

        // hides most unit panel buttons
        UberFind.Find("UnitPanelAnchor", "BerthaPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "SupplyDroneLandingPadPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "CommandNodePanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "LandingPadPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "PulseCannonPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "MortarPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "SprayerPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "TechPodPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "NumenPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "TotemPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "SiphonPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "ThorPanel").transform.localPosition = new Vector3(-10000, 0, 0);
        UberFind.Find("UnitPanelAnchor", "TerraPodPanel").transform.localPosition = new Vector3(-10000, 0, 0);

        GameObject unitDestroyButton = UberFind.Find("UnitPanelAnchor", "UnitDestroyButton");
        GameObject unitDeactivateButton = UberFind.Find("UnitPanelAnchor", "UnitDeactivateButton");
        GameObject unitDisarmButton = UberFind.Find("UnitPanelAnchor", "UnitDisarmButton");
        GameObject unitStopResupplyButton = UberFind.Find("UnitPanelAnchor", "UnitStopResupplyButton");
        // Stop-resupply is placed at (55,36) only for the stock types decided above. The command
        // node branch below parks it again regardless.
        if (onlyStockUnitTypesSelected) {
            unitStopResupplyButton.transform.localPosition = new Vector3(55, 36, 0);
        } else {
            unitStopResupplyButton.transform.localPosition = new Vector3(-10000, 36, 0);
        }

        // type.IsAssignableFrom(typeof(X)) is true when X is the same type as "type" or derives
        // from it. With a CommandNodeManager selection the first test is true; with an unrelated
        // unit type it is false. A command node selection hides deactivate, disarm and
        // stop-resupply. Every other selection shows deactivate and disarm at x=55.
        if (type != null) {
            if (type.IsAssignableFrom(typeof(CommandNodeManager))) {
                unitDeactivateButton.transform.localPosition = new Vector3(-10000, 80, 0);
                unitDisarmButton.transform.localPosition = new Vector3(-10000, 58, 0);
                unitStopResupplyButton.transform.localPosition = new Vector3(-10000, 36, 0);
            } else {
                unitDeactivateButton.transform.localPosition = new Vector3(55, 80, 0);
                unitDisarmButton.transform.localPosition = new Vector3(55, 58, 0);
            }

            // The destroy button is parked for the listed kinds and shown at (40,10) otherwise.
            // The Destroy hotkey still reaches DestroySelectedUnits, which keeps its own list of
            // kinds it skips.
            if (type.IsAssignableFrom(typeof(CommandNodeManager)) || type.IsAssignableFrom(typeof(TotemManager)) || type.IsAssignableFrom(typeof(ShieldKeyManager)) || type.IsAssignableFrom(typeof(TechArtifactManager)) || type.IsAssignableFrom(typeof(TechArtifactManager)) || type.IsAssignableFrom(typeof(MessageArtifactManager))) {
                unitDestroyButton.transform.localPosition = new Vector3(-10000, 10, 0);
            } else {
                unitDestroyButton.transform.localPosition = new Vector3(40, 10, 0);
            }
        }

        // Per-type panels appear only when every selected unit shares one runtime type. A mixed
        // selection leaves them all parked. Only the first matching branch runs, so the branch
        // order decides which panel a type gets.
        if (differentTypesSelected == false && type != null) {
            // supply drone landing pad
            if (type.IsAssignableFrom(typeof (SupplyDroneLandingPadManager))) {
                UberFind.Find("UnitPanelAnchor", "SupplyDroneLandingPadPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                // PacketsCheckbox and OreCheckbox are cleared, then the box for the shared
                // resource type is ticked, but only if all selected pads agree. For example, two
                // pads on ORE tick OreCheckbox, while one on ORE and one on PACKET tick nothing.
                // The foreach casts every element to the pad type, which works because all
                // selected units share one runtime type here.
                SupplyDroneLandingPadManager.RESOURCE_TYPE resourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;
                bool first = false;
                bool different = false;
                foreach (SupplyDroneLandingPadManager pad in selectedUnits) {
                    if (!first) {
                        resourceType = pad.currentResourceType;
                        first = true;
                    }
                    if (resourceType != pad.currentResourceType) {
                        different = true;
                    }
                }
                UberFind.Find("UnitPanelAnchor", "PacketsCheckbox").GetComponent<UICheckbox>().isChecked = false;
                UberFind.Find("UnitPanelAnchor", "OreCheckbox").GetComponent<UICheckbox>().isChecked = false;
                if (!different) {
                    if (resourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET) {
                        UberFind.Find("UnitPanelAnchor", "PacketsCheckbox").GetComponent<UICheckbox>().isChecked = true;
                    } else if (resourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC) {
                        UberFind.Find("UnitPanelAnchor", "ACCheckbox").GetComponent<UICheckbox>().isChecked = true;
                    } else if (resourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE) {
                        UberFind.Find("UnitPanelAnchor", "OreCheckbox").GetComponent<UICheckbox>().isChecked = true;
                    } else if (resourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY) {
                        UberFind.Find("UnitPanelAnchor", "EnergyCheckbox").GetComponent<UICheckbox>().isChecked = true;
                    }
                }
            }

            else if (type.IsAssignableFrom(typeof(TechPodManager)) && selectedUnits.Count == 1) {
                // The tech pod panel opens only for exactly one selected pod. The upgrade button
                // is checked for building, upgrading, fully upgraded and upgradeable, in that
                // order. The label shows level upgradeLevel + 2 and the price for upgradeLevel +
                // 1: at upgradeLevel 0 it reads "Upgrade to Lvl: 2" priced by GetUpgradeCost(name,
                // 1).
                GameObject.Find("TechPodPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "TechPodPanel").transform.localPosition
                    = new Vector3(110, 0, 0);

                GameObject unitUpgradeTechPodButton = UberFind.Find("UnitPanelAnchor", "UpgradeTechPodButton");
                var tpm = selectedUnits[0] as TechPodManager;
                if (tpm.isBuilding) {
                    unitUpgradeTechPodButton.GetComponent<UIButton>().isEnabled = false;
                    unitUpgradeTechPodButton.transform.Find("Label").GetComponent<UILabel>().text = "Building...";
                } else if (tpm.isUpgrading) {
                    unitUpgradeTechPodButton.GetComponent<UIButton>().isEnabled = false;
                    unitUpgradeTechPodButton.transform.Find("Label").GetComponent<UILabel>().text
                        = "Upgrading to Lvl: " + (tpm.upgradeLevel + 2) + "...";
                } else if (!tpm.CanUpgrade()) {
                    unitUpgradeTechPodButton.GetComponent<UIButton>().isEnabled = false;
                    unitUpgradeTechPodButton.transform.Find("Label").GetComponent<UILabel>().text = "Fully Upgraded!";
                } else {
                    unitUpgradeTechPodButton.GetComponent<UIButton>().isEnabled = true;
                    unitUpgradeTechPodButton.transform.Find("Label").GetComponent<UILabel>().text = "Upgrade to Lvl: "
                        + (tpm.upgradeLevel + 2) + " for " + TechPodManager.GetUpgradeCost(tpm.name, tpm.upgradeLevel + 1);
                }
            } else if (type.IsAssignableFrom(typeof(NumenManager)) == true && (selectedUnits[0] as NumenManager).isBuilding == false) {
                // The numen panel is shown only when the first selected numen has finished
                // building. Otherwise no branch below runs for it.
                UberFind.Find("UnitPanelAnchor", "NumenPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
            } else if (type.IsAssignableFrom(typeof(CommandNodeManager))) {
                // The four checkboxes copy the flags of the first selected unit's
                // CommandNodeManager, found with GetComponentInChildren. Other selected nodes are
                // not compared.
                UberFind.Find("UnitPanelAnchor", "CommandNodePanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "CNACPacketCheckbox").GetComponent<UICheckbox>().isChecked 
                    = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchACPackets;
                UberFind.Find("UnitPanelAnchor", "CNAmmoPacketCheckbox").GetComponent<UICheckbox>().isChecked 
                    = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchAmmoPackets;
                UberFind.Find("UnitPanelAnchor", "CNConstructionPacketCheckbox").GetComponent<UICheckbox>().isChecked 
                    = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchConstructionPackets;
                UberFind.Find("UnitPanelAnchor", "CNOrePacketCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().receiveOrePackets;
            } else if (type.IsAssignableFrom(typeof(StrafeDroneLandingPadManager))) {
                // Pattern shared by the pad, terra pod, sprayer, totem and bertha branches: take
                // the first unit's flag, scan for any unit that differs (onOffSwitch), and set the
                // checkbox only when all agree. A mixed selection leaves the checkbox as it was.
                // The try/catch drops the update if the lookup or component access throws.
                UberFind.Find("UnitPanelAnchor", "LandingPadPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                bool onOffSwitch = false;
                bool autoLaunch = selectedUnits[0].GetComponentInChildren<StrafeDroneLandingPadManager>().autoLaunch;
                foreach (StrafeDroneLandingPadManager pad in selectedUnits) {
                    if (autoLaunch != pad.GetComponentInChildren<StrafeDroneLandingPadManager>().autoLaunch) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("LandingPadPanel", "AutoLaunchCheckbox").GetComponent<UICheckbox>().isChecked
                            = autoLaunch;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                }
            } else if (type.IsAssignableFrom(typeof(TerraPodManager))) {
                UberFind.Find("UnitPanelAnchor", "TerraPodPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                bool onOffSwitch = false;
                bool closestFirst = selectedUnits[0].GetComponentInChildren<TerraPodManager>().closestFirst;
                foreach (TerraPodManager pod in selectedUnits) {
                    if (closestFirst != pod.GetComponentInChildren<TerraPodManager>().closestFirst) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("TerraPodPanel", "ClosestFirstCheckbox").GetComponent<UICheckbox>().isChecked
                            = closestFirst;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                }
            } else if (type.IsAssignableFrom(typeof(SprayerManager))) {
                UberFind.Find("UnitPanelAnchor", "SprayerPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                
                // The sprayer branch runs the pattern three times, reusing onOffSwitch and
                // collectionFieldEnabled for the collectionFieldEnabled, dispatchOre and alwaysOn
                // flags in turn. Both are reset before each scan.
                bool onOffSwitch = false;
                bool collectionFieldEnabled = selectedUnits[0].GetComponentInChildren<SprayerManager>().collectionFieldEnabled;
                foreach (SprayerManager sm in selectedUnits) {
                    if (collectionFieldEnabled != sm.GetComponentInChildren<SprayerManager>().collectionFieldEnabled) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("SprayerPanel", "ACCollectionFieldCheckbox").GetComponent<UICheckbox>().isChecked
                            = collectionFieldEnabled;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                } 
                
                onOffSwitch = false;
                collectionFieldEnabled = selectedUnits[0].GetComponentInChildren<SprayerManager>().dispatchOre;
                foreach (SprayerManager sm in selectedUnits) {
                    if (collectionFieldEnabled != sm.GetComponentInChildren<SprayerManager>().dispatchOre) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("SprayerPanel", "SprayerDispatchOreCheckbox").GetComponent<UICheckbox>().isChecked
                            = collectionFieldEnabled;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                } 
                
                onOffSwitch = false;
                collectionFieldEnabled = selectedUnits[0].GetComponentInChildren<SprayerManager>().alwaysOn;
                foreach (SprayerManager sm in selectedUnits) {
                    if (collectionFieldEnabled != sm.GetComponentInChildren<SprayerManager>().alwaysOn) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("SprayerPanel", "SprayerAlwaysOnCheckbox").GetComponent<UICheckbox>().isChecked
                            = collectionFieldEnabled;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                } 
            } else if (type.IsAssignableFrom(typeof(TotemManager))) {
                UberFind.Find("UnitPanelAnchor", "TotemPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                bool onOffSwitch = false;
                bool forceLoad = selectedUnits[0].GetComponentInChildren<TotemManager>().forceLoad;
                foreach (TotemManager totem in selectedUnits) {
                    if (forceLoad != totem.GetComponentInChildren<TotemManager>().forceLoad) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("TotemPanel", "TotemForceLoadCheckbox").GetComponent<UICheckbox>().isChecked
                            = forceLoad;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                }
            } else if (type.IsAssignableFrom(typeof(BomberDroneLandingPadManager))) {
                UberFind.Find("UnitPanelAnchor", "LandingPadPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                bool onOffSwitch = false;
                bool autoLaunch = selectedUnits[0].GetComponentInChildren<BomberDroneLandingPadManager>().autoLaunch;
                foreach (BomberDroneLandingPadManager pad in selectedUnits) {
                    if (autoLaunch != pad.GetComponentInChildren<BomberDroneLandingPadManager>().autoLaunch) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("LandingPadPanel", "AutoLaunchCheckbox").GetComponent<UICheckbox>().isChecked
                            = autoLaunch;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                }
            } else if (type.IsAssignableFrom(typeof(BerthaManager))) {
                UberFind.Find("UnitPanelAnchor", "BerthaPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                bool onOffSwitch = false;
                bool autoTarget = selectedUnits[0].GetComponentInChildren<BerthaManager>().autoTarget;
                foreach (BerthaManager bertha in selectedUnits) {
                    if (autoTarget != bertha.GetComponentInChildren<BerthaManager>().autoTarget) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    try {
                        UberFind.Find("BerthaPanel", "BerthaAutoTargetCheckbox").GetComponent<UICheckbox>().isChecked = autoTarget;
                    } catch (Exception) {
                        // panel isn't ready; do nothing
                    }
                }
            } else if (type.IsAssignableFrom(typeof(PulseCannonManager))) {
                // The three target checkboxes work as one group. All are cleared first, and the
                // matching one is ticked only when every selected cannon's
                // PulseCannonBarrelManager child has the same firePriority. The priority is read
                // from the barrel component, not from the cannon.
                UberFind.Find("UnitPanelAnchor", "PulseCannonPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "PulseCannonTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                UberFind.Find("UnitPanelAnchor", "PulseCannonTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                UberFind.Find("UnitPanelAnchor", "PulseCannonTargetRunnersCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                bool onOffSwitch = false;
                PulseCannonBarrelManager.FIRE_PRIORITY firePriority = selectedUnits[0].GetComponentInChildren<PulseCannonBarrelManager>().firePriority;
                foreach (PulseCannonManager cannon in selectedUnits) {
                    if (firePriority != cannon.GetComponentInChildren<PulseCannonBarrelManager>().firePriority) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    if (firePriority == PulseCannonBarrelManager.FIRE_PRIORITY.CREEPER) {
                        UberFind.Find("UnitPanelAnchor", "PulseCannonTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    } else if (firePriority == PulseCannonBarrelManager.FIRE_PRIORITY.DIGITALIS) {
                        UberFind.Find("UnitPanelAnchor", "PulseCannonTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    } else if (firePriority == PulseCannonBarrelManager.FIRE_PRIORITY.RUNNERS) {
                        UberFind.Find("UnitPanelAnchor", "PulseCannonTargetRunnersCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    }
                }
            } else if (type.IsAssignableFrom(typeof(MortarManager))) {
                // The same cleared-then-ticked group as the cannon, keyed on each mortar barrel's
                // fireMode across BOTH, CREEPER and DIGITALIS.
                UberFind.Find("UnitPanelAnchor", "MortarPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "MortarTargetBothCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                UberFind.Find("UnitPanelAnchor", "MortarTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                UberFind.Find("UnitPanelAnchor", "MortarTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked
                    = false;
                bool onOffSwitch = false;
                MortarBarrelManager.FIRE_MODE fireMode = selectedUnits[0].GetComponentInChildren<MortarBarrelManager>().fireMode;
                foreach (MortarManager mortar in selectedUnits) {
                    if (fireMode != mortar.GetComponentInChildren<MortarBarrelManager>().fireMode) {
                        onOffSwitch = true;
                        break;
                    }
                }
                if (!onOffSwitch) {
                    if (fireMode == MortarBarrelManager.FIRE_MODE.BOTH) {
                        UberFind.Find("UnitPanelAnchor", "MortarTargetBothCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    } else if (fireMode == MortarBarrelManager.FIRE_MODE.CREEPER) {
                        UberFind.Find("UnitPanelAnchor", "MortarTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    } else if (fireMode == MortarBarrelManager.FIRE_MODE.DIGITALIS) {
                        UberFind.Find("UnitPanelAnchor", "MortarTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked
                            = true;
                    }
                }
            } else if (type.IsAssignableFrom(typeof(ThorManager))) {
                // The five Thor checkboxes copy the first selected Thor's flags directly, without
                // comparing other Thor units.
                UberFind.Find("UnitPanelAnchor", "ThorPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "ThorBeamCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<ThorManager>().beamEnabled;
                UberFind.Find("UnitPanelAnchor", "ThorSniperCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<ThorManager>().sniperEnabled;
                UberFind.Find("UnitPanelAnchor", "ThorLeftCannonCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<ThorManager>().leftCannonEnabled;
                UberFind.Find("UnitPanelAnchor", "ThorRightCannonCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<ThorManager>().rightCannonEnabled;
                UberFind.Find("UnitPanelAnchor", "ThorTransparentCheckbox").GetComponent<UICheckbox>().isChecked
                    = selectedUnits[0].GetComponentInChildren<ThorManager>().transparent;
            } else if (type.IsAssignableFrom(typeof(SiphonManager))) {
                // The destroy-resource button is enabled only when the first selected siphon is
                // not building.
                UberFind.Find("UnitPanelAnchor", "SiphonPanel").transform.localPosition
                    = new Vector3(110, 0, 0);
                UberFind.Find("UnitPanelAnchor", "DestroyResourceButton").GetComponent<UIButton>().isEnabled
                    = !selectedUnits[0].GetComponent<SiphonManager>().isBuilding;
            }
        }
    }

    /// <summary>
    /// Any y above BOTTOM_MENU_HEIGHT returns false without raycasting, and a negative y (below the
    /// window) returns true. In between, a ray from the UI camera is tested against each of the
    /// five panel colliders up to 1000 units, and any hit counts as over the menu. A point just
    /// above the height limit is therefore never over the menu, even if a panel reaches higher.
    /// </summary>
    public bool IsOverMenu(float screenX, float screenY) {
        if (screenY <= GameSpace.BOTTOM_MENU_HEIGHT) {
            if (screenY < 0) {
                return true;
            }

            if (uiCam == null) {
                uiCam = NGUITools.FindCameraForLayer(buildPanel.layer);
            }

            Ray ray = uiCam.ScreenPointToRay(new Vector2(screenX, screenY));
            RaycastHit hit;
            if (buildPanel.collider.Raycast(ray, out hit, 1000)) {
            	return true;
            }
            if (generalPanel.collider.Raycast(ray, out hit, 1000)) {
            	return true;
            }
            if (unitPanel.collider.Raycast(ray, out hit, 1000)) {
            	return true;
            }
            if (menuPanel.collider.Raycast(ray, out hit, 1000)) {
            	return true;
            }
            if (terraModPanel.collider.Raycast(ray, out hit, 1000)) {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Per call: global handling runs first in every mode, then the info panel's OK and Cancel
    /// keys. Mode dispatch and the numen refresh run only while the in-game menu panel is inactive:
    /// EDITMAP does nothing here, TERRAMOD goes to terraModCommandCenter, and any other mode goes
    /// to HandleGameInteraction. The EDITMAP transition check at the end runs even while the menu
    /// is open.
    /// </summary>
    public void HandleInteraction() {
        if (GameSpace.instance == null) {
            return;
        }
        updateCount++;

        HandleGlobalInteraction();

        // infoPanel will be null during first frame
        if (infoPanel == null)
        {
            infoPanel = UberFind.Find("UI Root (2D)", "InfoPanel");
        }
        // While the info panel is shown, OK and Cancel press its buttons. The Cancel key has
        // already run OnCancelButtonDown in HandleGlobalInteraction during this same call.
        if (infoPanel.active == true)
        {
            if (InputManager.GetKeyDown("OK"))
            {
                infoPanel.transform.Find("InfoOKButton").GetComponent<InfoPanel>().OnPressButton("InfoOKButton");
            }
            else if (InputManager.GetKeyDown("Cancel"))
            {
                infoPanel.transform.Find("InfoCancelButton").GetComponent<InfoPanel>().OnPressButton("InfoCancelButton");
            }
        }

        if (GameSpace.instance.menuPanel.active == false)
        {
            if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP)
            {
            }
            else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD)
            {
                terraModCommandCenter.HandleInteraction();
            }
            else
            {
                HandleGameInteraction();
            }

            RefreshNumenPanel();
        }

	    // On entering EDITMAP every CRPL tower shows its edit handle, and on leaving every one
	    // hides it. Unused assets are unloaded after either switch. lastDisplayMode is updated
	    // afterwards, so each transition is handled exactly once.
	    if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP && lastDisplayMode != GameSpace.DISPLAY_MODE.EDITMAP) {
		    GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
		    UnitManager um;
		    foreach (GameObject go in goArray) {
			    um = go.GetComponent<UnitManager>();
			    if (um is CRPLTowerManager) {
				    ((CRPLTowerManager) um).ShowEditHandle();
			    }
		    }
		    Resources.UnloadUnusedAssets();
	    } else if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.EDITMAP && lastDisplayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
            GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
            UnitManager um;
            foreach (GameObject go in goArray) {
                um = go.GetComponent<UnitManager>();
                if (um is CRPLTowerManager) {
                    ((CRPLTowerManager)um).HideEditHandle();
                }
            }
            Resources.UnloadUnusedAssets();
	    }
	    lastDisplayMode = GameSpace.instance.displayMode;
    }

    /// <summary>
    /// Runs in every display mode, including while the menu panel is open, so the cancel key and
    /// the cursor readout keep working there.
    /// </summary>
    private void HandleGlobalInteraction() {
        if (GameSpace.instance == null) {
            return;
        }

        // The Cancel key both runs OnCancelButtonDown and raises userCancelAction on
        // GameSpace.instance. The resulting cancelButtonDown stays set until the end of
        // HandleGameInteraction.
        cancelKeyDown = InputManager.GetKeyDown("Cancel");
        if (cancelKeyDown) {
            OnCancelButtonDown();
            GameSpace.instance.userCancelAction = true;
        }

        // The cursor is mapped to a map cell on every call, but the cell is only read inside the
        // throttled block below.
        Vector3 mouseWorldPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        int mouseGameSpaceX = GameSpace.instance.GetGameSpaceX(mouseWorldPosition.x);
        int mouseGameSpaceY = GameSpace.instance.GetGameSpaceY(mouseWorldPosition.y);
        // The readout runs on every sixth call and only once map data has loaded. An off-map
        // cursor shows "0" for creeper, but the game time still refreshes.
        if (updateCount % 6 == 0 && GameSpace.instance.terrain.mapData != null && GameSpace.instance.terrain.mapData.Length > 0) {
            if (mouseGameSpaceX >= 0 && mouseGameSpaceY >= 0 && mouseGameSpaceX < GameSpace.GAMESPACE_WIDTH && mouseGameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
                // Cells are stored row by row: the index is x + y * GAMESPACE_WIDTH, so cell (3,2)
                // sits two full rows plus three cells into mapData.
                int index = mouseGameSpaceX + mouseGameSpaceY * GameSpace.GAMESPACE_WIDTH;
                int fauxHeight = GameSpace.instance.terrain.mapData[index].GetFauxHeight();
                int terrainHeight = GameSpace.instance.terrain.mapData[index].height;
                // The raw creeper value is divided by 1,000,000, so 2,500,000 displays as "2.50".
                // Positive amounts below 0.01 show as 0.01, and negative amounts above -0.01 show
                // as -0.01 with an "AC " prefix, so a non-zero amount never prints as 0.00.
                // Exactly zero shows "0".
                float creeper = GameSpace.instance.creeperSimulation.GetCreeper(mouseGameSpaceX, mouseGameSpaceY, false) / 1000000f;
                if (creeper > 0) {
                    if (creeper < 0.01f) {
                        creeper = 0.01f;
                    }
                    creeperHeightDisplay.text = string.Format("{0:F2}", creeper == -1f ? 0f : creeper);
                } else if (creeper < 0) {
                    if (creeper > -0.01f) {
                        creeper = -0.01f;
                    }
                    creeperHeightDisplay.text = "AC " + string.Format("{0:F2}", creeper == -1f ? 0f : creeper);
                } else {
                    creeperHeightDisplay.text = "0";
                }

                // Normalises the height for the bar. When both heights are 500 the result is 0.
                // When only fauxHeight is 500 it becomes terrainHeight + 1. Otherwise it is
                // fauxHeight + 1. For example, faux 4 and terrain 4 give 5, and faux 500 with
                // terrain 2 gives 3.
                if (fauxHeight == 500 && terrainHeight == 500) {
                    fauxHeight = 0;
                } else if (fauxHeight == 500 && terrainHeight != 500) {
                    fauxHeight = terrainHeight + 1;
                } else {
                    fauxHeight++;
                }

                // From here on creeper holds its magnitude only. Negative amounts colour the bar
                // grey and positive ones blue.
                if (creeper < 0) {
                    creeper = -creeper;
                    creeperHeightBar.color = new Color(0.7f, 0.7f, 0.7f);
                } else {
                    creeperHeightBar.color = new Color(0.5f, 0.55f, 1f);
                }

                // Bars fill by dividing a level by 11: a level of 5 gives 5/11, about 0.45. The
                // first bar uses the normalised faux height. The second uses the real height plus
                // one, or 0 when the height is 500.
                float terrainFill = fauxHeight / 11f;
                terrainHeightBar.fillAmount = terrainFill;

                int displayedTerrainHeight = terrainHeight;
                if (terrainHeight == 500) {
                    displayedTerrainHeight = 0;
                } else {
                    displayedTerrainHeight++;
                }
                terrainHeightBar2.fillAmount = displayedTerrainHeight / 11f;

                // The creeper bar sits on a base of 0 when the normalised height is 0, and of
                // terrainHeight + 1 otherwise. With terrain 3 and creeper 2.00 the base is 4, so
                // the fill is 4/11 + 2/11 = 6/11, about 0.55.
                float creeperBase = terrainHeight;
                if (fauxHeight == 0) {
                    creeperBase = 0f;
                } else if (fauxHeight == 500 && terrainHeight != 500) {
                    creeperBase = terrainHeight + 1;
                } else {
                    creeperBase++;
                }
                float creeperFill = creeperBase / 11f + creeper / 11f;
                creeperHeightBar.fillAmount = creeperFill;
            } else {
                creeperHeightDisplay.text = "0";
            }
            gameTimeDisplay.text = GameSpace.instance.GetCurrentGameTimeString();
        }
    }

    /// <summary>
    /// Cell of the previous left press, used for double-click detection. Because doubleClickStart
    /// starts at -1, Time.time minus it is at least 1 second, so the first press can never count as
    /// a double click.
    /// </summary>
    private int lastGameSpaceX = -1;
    private int lastGameSpaceY = -1;
    /// <summary>
    /// Last cell sent to the hover preview. A new preview is sent only when the cell changes.
    /// Releasing MultiSelect resets this to (-1,-1) so the next hover re-sends even over the same
    /// cell.
    /// </summary>
    private Vector2 lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);

    private float doubleClickStart = -1;

    /// <summary>
    /// Builds the unit title using NGUI label colour markup, where a bracketed hex colour opens a
    /// colour run and [-] closes it. The checks run in this order: a unit still building shows
    /// build progress; otherwise a tech pod shows its upgrade state; any other unit gets health
    /// plus a kind-specific resource readout.
    /// </summary>
    private string GetUnitTitleDisplay(UnitManager um) {
        string ret = um.GetUnitGameName();
        if (um.isBuilding == true) {
            // Build progress is health out of BUILD_COST, for example "Building: 12/40".
            ret += "  [ffffff]" + "Building:[-][00ff00] " + um.health + "/" + um.BUILD_COST + "[-]";
        } else if (um is TechPodManager) {
            TechPodManager tpm = um as TechPodManager;
            if (tpm.isBuilding) {
                ret += "  [ffffff]Building...[-]";
            } else if (tpm.isUpgrading) {
                ret += "  [ffffff]Upgrading to Lvl: " + (tpm.upgradeLevel + 2) + "[-] [00ff00]" + um.ammo + "/" + um.MAX_AMMO + "[-]";
            } else if (!tpm.CanUpgrade()) {
                ret += "  [ffffff]Fully Upgraded![-]";
            } else {
            }
        } else {
			// Health is shown only for units with a non-zero MAX_HEALTH. The ratio times 1000 is
			// truncated to an int and then integer-divided by 10, so a ratio of 0.925 gives 925
			// and then 92%. Supply drone pads show their drone's health instead of the pad's own.
			if (um.MAX_HEALTH != 0) {
				if (um is SupplyDroneLandingPadManager) {
					var supplyDrone = (um as SupplyDroneLandingPadManager).supplyDrone.GetComponent<SupplyDroneManager>();
					ret += "  [ffffff]Health:[-][00ff00] " + (int) (supplyDrone.health / supplyDrone.MAX_HEALTH * 1000f) / 10 + "%[-]";
				} else {
					ret += "  [ffffff]Health:[-][00ff00] " + (int) (um.health / um.MAX_HEALTH * 1000f) / 10 + "%[-]";
				}
			}
            // A numen gets an empty title, which also discards the health text added just above.
            if (um is NumenManager) {
                ret = string.Empty;
            } else if (um is StrafeDroneLandingPadManager) {
                FlyManager fm = (um as LandingPadManager).flyingUnit.GetComponent<FlyManager>();
                ret += "  [ffffff]" + "Ammo:[-][ff0000] " + fm.ammo.ToString("F1") + "/" + fm.MAX_AMMO
                    + "[-][ffffff]  Pad:[-][ff7f7f] " + um.ammo + "/" + um.MAX_AMMO + "[-]";
            } else if (um is BomberDroneLandingPadManager) {
                FlyManager fm = (um as LandingPadManager).flyingUnit.GetComponent<FlyManager>();
                // (int)(x * 10) / 10f truncates to one decimal: a pad holding 3.47 AC shows 3.4.
                ret += "  [ffffff]" + "Ammo:[-][00ffff] " + fm.ammoAC + "/" + fm.MAX_AMMOAC 
                    + "[-][ffffff]  Pad:[-][a0ffff] " + (int)(um.ammoAC * 10) / 10f + "/" + um.MAX_AMMOAC + "[-]";
            } else if (um is SupplyDroneLandingPadManager) {
                UnitManager fm = (um as SupplyDroneLandingPadManager).supplyDrone.GetComponent<UnitManager>();
                // For supply pads, Cargo is the drone's ammo. The Pad figure uses the pad's ammoAC
                // when its resource type is AC, and its ammo otherwise.
                if ((um as SupplyDroneLandingPadManager).currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC) {
                    ret += "  [ffffff]" + "Cargo:[-][ff0000] " + (int)(fm.ammo * 10) / 10f + "/" + fm.MAX_AMMO
                        + "[-][ffffff]  Pad:[-][ff7f7f] " + (int)(um.ammoAC * 10) / 10f + "/" + um.MAX_AMMOAC + "[-]";
                } else {
                    ret += "  [ffffff]" + "Cargo:[-][ff0000] " + (int)(fm.ammo * 10) / 10f + "/" + fm.MAX_AMMO
                        + "[-][ffffff]  Pad:[-][ff7f7f] " + (int)(um.ammo * 10) / 10f + "/" + um.MAX_AMMO + "[-]";
                }
            } else if (um is CommandNodeManager) {
                ret += "  [ffffff]Energy:[-][00ff00] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
                ret += "  [ffffff]AC:[-][00ffff] " +  (int)(um.ammoAC * 10) / 10f + "/" 
                    + (um as CommandNodeManager).refineryManager.TANK_SIZE + "[-]";
			} else if (um is OreMineManager) {
            } else if (um is SiphonManager) {
                // A siphon's label follows its resource pack type: Energy with one decimal, Ore
                // and Aether as whole numbers. A siphon with no pack gets no resource text.
                if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY) {
                    ret += "  [ffffff]Energy:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
                } else if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE) {
                    ret += "  [ffffff]Ore:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
                } else if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.AETHER) {
                    ret += "  [ffffff]Aether:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
                }
            } else if (um is TotemManager 
                || um is ShieldGeneratorManager) {
                ret += "  [ffffff]Energy:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
            } else if (um is ProspectorArtifactManager) {
                ret += "  [ffffff]Armed:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
            } else {
                // The fallback shows ammo and AC only when the matching maximum is non-zero, so a
                // unit with neither gets just its name and health.
                if (um.MAX_AMMO != 0) {
                    ret += "  [ffffff]" + "Ammo:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
                }
                if (um.MAX_AMMOAC != 0) {
                    ret += "  [ffffff]" + "AC:[-][00ffff] " + (int)(um.ammoAC * 10) / 10f + "/" + um.MAX_AMMOAC + "[-]";
                }
            }
        }
        return ret;
    }
    
    /// <summary>
    /// Does nothing until Start has cached the label. For a single destroyed unit the previous text
    /// is left in place.
    /// </summary>
    private void HandleUnitTitle() {
	    if (unitTitle == null) {
		    return;
	    }
		
        int count = selectedUnits != null ? selectedUnits.Count : 0;
        if (count == 0) {
            unitTitle.text = string.Empty;
        } else if (count == 1) {
			if (selectedUnits[0].destroyed) {
				return;
			}
            unitTitle.text = GetUnitTitleDisplay(selectedUnits[0]);
        } else {
            unitTitle.text = "Multiple Units Selected";
        }
    }

    private int lastTotemEnergy = -1;
    /// <summary>
    /// The numen panel is refreshed only when totemEnergy changes. lastTotemEnergy is updated even
    /// when no numen exists, so a change that happened while there was no numen is not replayed
    /// when one appears later.
    /// </summary>
    private void RefreshNumenPanel() {
        if (GameSpace.instance.totemEnergy != lastTotemEnergy && GameSpace.instance.numen != null) {
            GameSpace.instance.numen.RefreshPanel();
        }
        lastTotemEnergy = GameSpace.instance.totemEnergy;
    }

    /// <summary>
    /// ExitGame quits and returns at once, so nothing else runs in that call. Visibility toggles
    /// and quick save/load work in either control mode. Group keys, command keys and build hotkeys
    /// need alternateControlMode off. The mouse dispatch at the bottom always runs, but its down
    /// handlers return while that mode is on.
    /// </summary>
    private void HandleGameInteraction() {
        if (InputManager.GetKeyDown("ExitGame"))
        {
            Application.Quit();
            return;
        }
        
        HandleUnitTitle();

        if (InputManager.GetKeyDown("QuickSave"))
        {
            QuickSave();
        }

        if (InputManager.GetKeyDown("QuickLoad"))
        {
            QuickLoad();
        }

        if (InputManager.GetKeyDown("ShowDGrowth"))
        {
            ToggleShowDigitalisGrowth();
        }
        if (InputManager.GetKeyDown("ShowOpaqueCreeper"))
        {
            ToggleShowOpaqueAC();
        }
        if (InputManager.GetKeyDown("ShowCNInfoPanels"))
        {
            ToggleShowCNInfoPanels();
        }
        if (InputManager.GetKeyDown("ShowSoylent"))
        {
            ToggleShowSoylent();
        }
        if (InputManager.GetKeyDown("ShowExplosions"))
        {
            ToggleShowExplosions();
        }
        if (InputManager.GetKeyDown("ShowMist"))
        {
            ToggleShowMist();
        }
        if (InputManager.GetKeyDown("ShowAirUnits"))
        {
            ToggleShowAirUnits();
        }
        if (InputManager.GetKeyDown("ShowCreeper"))
        {
            ToggleShowCreeper();
        }

        if (!GameSpace.instance.alternateControlMode) {
            //
            // Key check-ins
            //
            if (InputManager.GetKeyDown("CreateGroup1"))
            {
                // CreateGroupN makes group N exactly the current selection, taking it away from
                // any unselected unit that had it. SelectGroupN adds group N to the selection
                // without clearing it.
                SetGroupOnUnits(1);
            }
            if (InputManager.GetKeyDown("CreateGroup2"))
            {
                SetGroupOnUnits(2);
            }
            if (InputManager.GetKeyDown("CreateGroup3"))
            {
                SetGroupOnUnits(3);
            }
            if (InputManager.GetKeyDown("CreateGroup4"))
            {
                SetGroupOnUnits(4);
            }
            if (InputManager.GetKeyDown("CreateGroup5"))
            {
                SetGroupOnUnits(5);
            }
            if (InputManager.GetKeyDown("CreateGroup6"))
            {
                SetGroupOnUnits(6);
            }
            if (InputManager.GetKeyDown("CreateGroup7"))
            {
                SetGroupOnUnits(7);
            }
            if (InputManager.GetKeyDown("CreateGroup8"))
            {
                SetGroupOnUnits(8);
            }
            if (InputManager.GetKeyDown("CreateGroup9"))
            {
                SetGroupOnUnits(9);
            }

            if (InputManager.GetKeyDown("SelectGroup1"))
            {
                SelectGroup(1);
            }
            if (InputManager.GetKeyDown("SelectGroup2"))
            {
                SelectGroup(2);
            }
            if (InputManager.GetKeyDown("SelectGroup3"))
            {
                SelectGroup(3);
            }
            if (InputManager.GetKeyDown("SelectGroup4"))
            {
                SelectGroup(4);
            }
            if (InputManager.GetKeyDown("SelectGroup5"))
            {
                SelectGroup(5);
            }
            if (InputManager.GetKeyDown("SelectGroup6"))
            {
                SelectGroup(6);
            }
            if (InputManager.GetKeyDown("SelectGroup7"))
            {
                SelectGroup(7);
            }
            if (InputManager.GetKeyDown("SelectGroup8"))
            {
                SelectGroup(8);
            }
            if (InputManager.GetKeyDown("SelectGroup9"))
            {
                SelectGroup(9);
            }

            // Sampled before the mouse handling below, which reads these values in the same call.
            multiSelectKey = InputManager.GetKey("MultiSelect");
            multiSelectKeyDown = InputManager.GetKeyDown("MultiSelect");
            multiSelectKeyUp = InputManager.GetKeyUp("MultiSelect");

            keyGDown = InputManager.GetKeyDown("FormationMove");
            keyGUp = InputManager.GetKeyUp("FormationMove");
            keyGPressed = InputManager.GetKey("FormationMove");
            // A press or release of FormationMove re-runs the preview at the last hovered cell, so
            // the ghost targets switch between formation and stacking without the mouse moving.
            if (keyGDown || keyGUp) {
                OnMouseMoveGameSpaceCell(lastMouseMoveGameSpaceCoords);
            }

            // These command keys act on all selected units, just like the panel buttons, whether
            // or not the panel currently shows the button.
            if (InputManager.GetKeyDown("Destroy")) {
                OnDestroyButtonDown();
            }
            if (InputManager.GetKeyDown("Deactivate")) {
                DeactivateSelectedUnits();
            }
            if (InputManager.GetKeyDown("Disarm")) {
                DisarmSelectedUnits();
            }
            if (InputManager.GetKeyDown("StopResupply")) {
                StopResupplySelectedUnits();
            }

            if (InputManager.GetKeyDown("TerraformButton")) {
                OnTerraformButtonDown();
            }
            if (InputManager.GetKeyDown("ForgeButton")) {
                OnForgeButtonDown();
            }

            if (InputManager.GetKeyDown("StructureButton")) {
                OnInfrastructureButton();
            }
            if (InputManager.GetKeyDown("WeaponsButton")) {
                OnWeaponsButton();
            }
            if (InputManager.GetKeyDown("TitansButton")) {
                OnTitansButton();
            }
            if (InputManager.GetKeyDown("OrbitalButton")) {
                OnOrbitalButton();
            }
            
            // If build mode, then check-in for build button presses
            if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.BUILD) {
                // With context-sensitive keys, a primary binding only works for units on the tab
                // that is showing. The orbital tab has no primary build keys. Secondary bindings
                // are checked next and work on any tab.
                if (InputManager.contextSensitive) {
                    if (infrastructureTabTransform == null) {
                        infrastructureTabTransform = GameObject.Find("InfrastructureTab").transform;
                    }
                    if (weaponsTabTransform == null) {
                        weaponsTabTransform = GameObject.Find("WeaponsTab").transform;
                    }
                    if (titansTabTransform == null) {
                        titansTabTransform = GameObject.Find("SpecialTab").transform;
                    }
                    if (orbitalTabTransform == null) {
                        orbitalTabTransform = GameObject.Find("OrbitalTab").transform;
                    }

                    // Tabs are tested in order and the first visible one wins. Only one tab is
                    // expected on screen, since each tab button moves the other three to -10000.
                    if (infrastructureTabTransform.localPosition.x > -1) {
                        if (InputManager.GetKeyDownPrimary("BuildCollector")) {
                            OnBuildButtonCollectorDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildRelay")) {
                            OnBuildButtonRelayDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildReactor")) {
                            OnBuildButtonReactorDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildShield")) {
                            OnBuildButtonShieldDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildOreMine")) {
                            OnBuildButtonOreMineDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildSiphon")) {
                            OnBuildButtonSiphonDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildTerp")) {
                            OnBuildButtonTerpDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildGuppy")) {
                            OnBuildButtonGuppyDown();
                        }
                    } else if (weaponsTabTransform.localPosition.x > -1) {
                        if (InputManager.GetKeyDownPrimary("BuildPulseCannon")) {
                            OnBuildButtonCannonDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildMortar")) {
                            OnBuildButtonMortarDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildStrafer")) {
                            OnBuildButtonStraferDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildBomber")) {
                            OnBuildButtonBomberDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildNullifier")) {
                            OnBuildButtonNullifierDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildSprayer")) {
                            OnBuildButtonSprayerDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildBeam")) {
                            OnBuildButtonBeamDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildSniper")) {
                            OnBuildButtonSniperDown();
                        }
                    } else if (titansTabTransform.localPosition.x > -1) {
                        if (InputManager.GetKeyDownPrimary("BuildForge")) {
                        	OnBuildButtonNumenDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildBertha")) {
                        	OnBuildButtonBerthaDown();
                        } else if (InputManager.GetKeyDownPrimary("BuildThor")) {
                        	OnBuildButtonThorDown();
                        }
                    } else if (orbitalTabTransform.localPosition.x > -1) {
                    }

                    // secondary keys. fall all the way through. overwrite primary behaviors if they trigger
                    if (InputManager.GetKeyDownSecondary("BuildCollector")) {
                        // The later call wins because each build handler starts with
                        // OnCancelButtonDown before arming its own unit.
                        OnBuildButtonCollectorDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildRelay")) {
                        OnBuildButtonRelayDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildReactor")) {
                        OnBuildButtonReactorDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildShield")) {
                        OnBuildButtonShieldDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildOreMine")) {
                        OnBuildButtonOreMineDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildSiphon")) {
                        OnBuildButtonSiphonDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildTerp")) {
                        OnBuildButtonTerpDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildGuppy")) {
                        OnBuildButtonGuppyDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildPulseCannon")) {
                        OnBuildButtonCannonDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildMortar")) {
                        OnBuildButtonMortarDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildStrafer")) {
                        OnBuildButtonStraferDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildBomber")) {
                        OnBuildButtonBomberDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildNullifier")) {
                        OnBuildButtonNullifierDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildSprayer")) {
                        OnBuildButtonSprayerDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildBeam")) {
                        OnBuildButtonBeamDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildSniper")) {
                        OnBuildButtonSniperDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildForge")) {
                        OnBuildButtonNumenDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildBertha")) {
                        OnBuildButtonBerthaDown();
                    } else if (InputManager.GetKeyDownSecondary("BuildThor")) {
                        OnBuildButtonThorDown();
                    }
                } else {
                    // Without context sensitivity, each unit has one binding. The first match in
                    // this chain wins, so at most one build starts per call.
                    if (InputManager.GetKeyDown("BuildCollector")) {
                        OnBuildButtonCollectorDown();
                    } else if (InputManager.GetKeyDown("BuildRelay")) {
                        OnBuildButtonRelayDown();
                    } else if (InputManager.GetKeyDown("BuildReactor")) {
                        OnBuildButtonReactorDown();
                    } else if (InputManager.GetKeyDown("BuildShield")) {
                        OnBuildButtonShieldDown();
                    } else if (InputManager.GetKeyDown("BuildOreMine")) {
                        OnBuildButtonOreMineDown();
                    } else if (InputManager.GetKeyDown("BuildSiphon")) {
                        OnBuildButtonSiphonDown();
                    } else if (InputManager.GetKeyDown("BuildTerp")) {
                        OnBuildButtonTerpDown();
                    } else if (InputManager.GetKeyDown("BuildGuppy")) {
                        OnBuildButtonGuppyDown();
                    } else if (InputManager.GetKeyDown("BuildPulseCannon")) {
                        OnBuildButtonCannonDown();
                    } else if (InputManager.GetKeyDown("BuildMortar")) {
                        OnBuildButtonMortarDown();
                    } else if (InputManager.GetKeyDown("BuildStrafer")) {
                        OnBuildButtonStraferDown();
                    } else if (InputManager.GetKeyDown("BuildBomber")) {
                        OnBuildButtonBomberDown();
                    } else if (InputManager.GetKeyDown("BuildNullifier")) {
                        OnBuildButtonNullifierDown();
                    } else if (InputManager.GetKeyDown("BuildSprayer")) {
                        OnBuildButtonSprayerDown();
                    } else if (InputManager.GetKeyDown("BuildBeam")) {
                        OnBuildButtonBeamDown();
                    } else if (InputManager.GetKeyDown("BuildSniper")) {
                        OnBuildButtonSniperDown();
                    } else if (InputManager.GetKeyDown("BuildForge")) {
                        OnBuildButtonNumenDown();
                    } else if (InputManager.GetKeyDown("BuildBertha")) {
                        OnBuildButtonBerthaDown();
                    } else if (InputManager.GetKeyDown("BuildThor")) {
                        OnBuildButtonThorDown();
                    }
                }
            }
        }

        // A left press reaches OnMyMouseDown only when the pointer is off the menu and no NGUI
        // object is hovered. A release always reaches OnMyMouseUp, which filters through
        // mouseWasDown.
        if (Input.GetMouseButtonDown(0)) {
            if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y) && UICamera.hoveredObject == null) {
                OnMyMouseDown();
            }
        }
        if (Input.GetMouseButtonUp(0)) {
            OnMyMouseUp();
        }

        // Right and middle presses follow the same menu and hover checks. Their releases always go
        // through so a pan can end anywhere.
        if (Input.GetMouseButtonDown(1) && UICamera.hoveredObject == null) {
            if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
                OnMyRightMouseDown();
            }
        }

        if (Input.GetMouseButtonUp(1)) {
            OnMyRightMouseUp();
		}

		if (Input.GetMouseButtonDown(2) && UICamera.hoveredObject == null) {
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
				OnMyMiddleMouseDown();
			}
		}

		if (Input.GetMouseButtonUp(2)) {
			OnMyMiddleMouseUp();
		}

        Vector3 eventPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);

        // Pressing MultiSelect previews with (-1,-1), which clears every mover's temporary target.
        // While the key is held, the hover block below is skipped.
        if (multiSelectKeyDown) {
            OnMouseMoveGameSpaceCell(new Vector2(-1, -1));
        }

        if (multiSelectKeyUp) {
            lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);
        }

        // The hover preview fires only for on-map cells that differ from the last one sent.
        if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y) && !multiSelectKey) {
            Vector2 gameSpaceCoords = new Vector2(GameSpace.instance.GetGameSpaceX(eventPosition.x)
                , GameSpace.instance.GetGameSpaceY(eventPosition.y));

            if (gameSpaceCoords.x >= 0 && gameSpaceCoords.y >= 0 && gameSpaceCoords.x < GameSpace.GAMESPACE_WIDTH && gameSpaceCoords.y < GameSpace.GAMESPACE_HEIGHT
                && gameSpaceCoords != lastMouseMoveGameSpaceCoords) {
                OnMouseMoveGameSpaceCell(gameSpaceCoords);
                lastMouseMoveGameSpaceCoords =
                    new Vector2(GameSpace.instance.GetGameSpaceX(eventPosition.x), GameSpace.instance.GetGameSpaceY(eventPosition.y));
            }
        }

        // The box is rebuilt every call from dragStart to the current cursor, at z -10 so it draws
        // in front of the map.
        if (dragMode) {
            Vector3 dragEnd = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            selectionBox.points3[0] = new Vector3(dragStart.x, dragStart.y, -10);
            selectionBox.points3[1] = new Vector3(dragEnd.x, dragStart.y, -10);
            selectionBox.points3[2] = new Vector3(dragEnd.x, dragEnd.y, -10);
            selectionBox.points3[3] = new Vector3(dragStart.x, dragEnd.y, -10);
            selectionBox.points3[4] = new Vector3(dragStart.x, dragStart.y, -10);
            selectionBox.Draw3D();
        }

        // d is the current cursor world point minus the pan start, and MoveMap is given the camera
        // position shifted by -d. Dragging right by 4 world units therefore asks for the camera 4
        // units to the left.
        if (moveMapStart.x != float.MaxValue) {
            Vector3 d = mainCamera.ScreenToWorldPoint(Input.mousePosition) - moveMapStart;
            GameSpace.instance.MoveMap(mainCamera.transform.localPosition - d);
        }

        // Cleared here so the flag covers only the call in which the cancel happened.
        cancelButtonDown = false;
    }

    /// <summary>
    /// Resets input modes and then the display mode by its current value. NONE goes to BUILD once
    /// launched; before launch it clears the build ghost and the selection. TERRAMOD returns to
    /// BUILD. EDITMAP is left alone. BUILD and UNIT go to BUILD and clear the build ghost and
    /// selection. Build button highlights and the pad flag are reset in every case.
    /// </summary>
    public void OnCancelButtonDown() {
        cancelButtonDown = true;
        flyingUnitsMode = false;

        orbitalFireMode = 0;
        terraModCommandCenter.OnCancel();

        if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.NONE) {
            if (GameSpace.instance.launched) {
                GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
            } else {
                GameSpace.instance.unitToBuildManager.unitToBuild = null;
                GameSpace.instance.unitToBuildManager.visible = false;
                UnselectAllUnits();
            }
		} else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD) {
            GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
        } else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
        } else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.BUILD || GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.UNIT) {
            GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
            GameSpace.instance.unitToBuildManager.unitToBuild = null;
            GameSpace.instance.unitToBuildManager.visible = false;
            UnselectAllUnits();
        }
        ResetButtonSelectionIndicators();

		aeTowerAffectUnitsAreSelected = false;
    }

    /// <summary>
    /// Each toggle passes the negation of the current state. ToggleShowOpaqueAC passes
    /// transparentAC itself because SetShowOpaqueAC stores the inverse: with transparentAC true it
    /// calls SetShowOpaqueAC(true), which sets transparentAC to false.
    /// </summary>
    public void ToggleShowDigitalisGrowth() {
        SetShowDigitalisGrowth(!GameSpace.instance.digitalis.showGrowth);
    }

    public void ToggleShowOpaqueAC() {
        SetShowOpaqueAC(GameSpace.instance.creeperSimulation.transparentAC);
    }

    public void ToggleShowCNInfoPanels() {
        SetShowCNInfoPanels(!GameSpace.instance.showCommandNodeInfoPanels);
    }

    public void ToggleShowSoylent() {
        SetShowSoylent(!GameSpace.instance.creeperSimulation.showPowerSections);
    }

    public void ToggleShowExplosions() {
        SetShowExplosions(!GameSpace.instance.showExplosions);
    }

    public void ToggleShowMist() {
        SetShowMist(!GameSpace.instance.creeperSimulation.showMist);
    }

    public void ToggleShowAirUnits() {
        SetShowAirUnits(!GameSpace.instance.opaqueAirUnits);
    }

    public void ToggleShowCreeper() {
        SetShowCreeper(!GameSpace.instance.creeperSimulation.showCreeperSections);
    }

    /// <summary>
    /// These setters change the live state, save the choice to GameSettings, write the settings
    /// out, and refresh the visibility pane. SetShowAirUnits and SetShowCreeper below change only
    /// the live state and the pane.
    /// </summary>
    public void SetShowDigitalisGrowth(bool c) {
        GameSpace.instance.digitalis.showGrowth = c;
        GameSettings.showDGrowth = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowOpaqueAC(bool c) {
        GameSpace.instance.creeperSimulation.transparentAC = !c;
        GameSettings.showOpaqueAC = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowCNInfoPanels(bool c) {
        GameSpace.instance.showCommandNodeInfoPanels = c;
        GameSettings.showCNInfoPanels = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowSoylent(bool c) {
        GameSpace.instance.creeperSimulation.showPowerSections = c;
        GameSettings.showSoylent = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowExplosions(bool c) {
        GameSpace.instance.showExplosions = c;
        GameSettings.showExplosions = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowMist(bool c) {
        GameSpace.instance.creeperSimulation.showMist = c;
        GameSettings.showMist = c;
        GameSettings.Write();
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowAirUnits(bool c) {
        GameSpace.instance.opaqueAirUnits = c;
        VisibilityHandlers.UpdateVisibilityPane();
    }
    public void SetShowCreeper(bool c) {
        GameSpace.instance.creeperSimulation.showCreeperSections = c;
        VisibilityHandlers.UpdateVisibilityPane();
    }

    /// <summary>
    /// If the slot has no command node, CommandNode placement is armed. If it has one, that node is
    /// destroyed instead. The slot number is kept for DeployCommandNode on release.
    /// </summary>
    private void HandleCNButton(int commandNodeNumber) {
        this.commandNodeNumber = commandNodeNumber;
        
        var cn = GameSpace.instance.GetCommandNode(commandNodeNumber);
        if (cn == null) {
            GameSpace.instance.unitToBuildManager.visible = true;
            GameSpace.instance.unitToBuildManager.unitToBuild = "CommandNode";
        } else {
            cn.DestroyUnit(false, 1f, true);
        }
    }

    /// <summary>
    /// Cancel runs first because it clears unitToBuild and every highlight. Running it after
    /// HandleCNButton would undo the placement just armed. Buttons 1 to 3 map to slots 0 to 2.
    /// </summary>
    public void OnBuildCN1ButtonDown() {
        OnCancelButtonDown();
        HandleCNButton(0);
        SetButtonSelectionIndicator("BuildButtonCommandNode0", true);
    }
    public void OnBuildCN2ButtonDown() {
        OnCancelButtonDown();
        HandleCNButton(1);
        SetButtonSelectionIndicator("BuildButtonCommandNode1", true);
    }
    public void OnBuildCN3ButtonDown() {
        OnCancelButtonDown();
        HandleCNButton(2);
        SetButtonSelectionIndicator("BuildButtonCommandNode2", true);
    }

    /// <summary>
    /// In mission mode 2, building stops once the game's updateCount reaches SURVIVAL_SPAWN_TIME. A
    /// limit of 0 forbids the unit, any negative limit means unlimited, and a positive limit needs
    /// a remaining count above 0. For example, a limit of 3 with 0 remaining returns false.
    /// </summary>
    private bool CanBuildUnit(string unit) {
        if (GameSpace.missionMode == 2
            && GameSpace.instance.updateCount >= GameSpace.instance.SURVIVAL_SPAWN_TIME) {
            return false;
        }
        int unitLimit = UnitSettings.GetUnitLimit(unit);
        if (unitLimit == 0) {
            return false;
        }
        return unitLimit < 0
            || UnitSettings.GetRemainingCount(unit) > 0;
    }
    
    /// <summary>
    /// Every build button follows this pattern. The limit check comes first, so a refused key
    /// leaves the current placement and selection untouched. Then cancel, name the prefab, show the
    /// ghost and highlight the button.
    /// </summary>
    public void OnBuildButtonCollectorDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_COLLECTOR)) {
            return;
        }
        OnCancelButtonDown();
        GameSpace.instance.unitToBuildManager.unitToBuild = "Collector";
        GameSpace.instance.unitToBuildManager.visible = true;
        SetButtonSelectionIndicator("BuildButtonCollector", true);
    }
    public void OnBuildButtonRelayDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_RELAY)) {
            return;
        }
        OnCancelButtonDown();
        GameSpace.instance.unitToBuildManager.unitToBuild = "Relay";
        GameSpace.instance.unitToBuildManager.visible = true;
        SetButtonSelectionIndicator("BuildButtonRelay", true);
    }
    public void OnBuildButtonReactorDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_REACTOR)) {
            return;
        }
        OnCancelButtonDown();
        GameSpace.instance.unitToBuildManager.unitToBuild = "Reactor";
        GameSpace.instance.unitToBuildManager.visible = true;
        SetButtonSelectionIndicator("BuildButtonReactor", true);
    }
    public void OnBuildButtonShieldDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_SHIELD)) {
            return;
        }
        OnCancelButtonDown();
        GameSpace.instance.unitToBuildManager.unitToBuild = "ShieldGenerator";
        GameSpace.instance.unitToBuildManager.visible = true;
        SetButtonSelectionIndicator("BuildButtonShield", true);
    }
    public void OnBuildButtonOreMineDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_OREMINE)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "OreMine";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonOreMine", true);
	}
    public void OnBuildButtonSiphonDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_SIPHON)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Siphon";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSiphon", true);
	}
    public void OnBuildButtonTerpDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_TERP)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "TerraPod";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonTerp", true);
    }
    public void OnBuildButtonGuppyDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_GUPPYPAD)) {
            return;
        }
        OnCancelButtonDown();
        GameSpace.instance.unitToBuildManager.unitToBuild = "SupplyDroneLandingPad";
        GameSpace.instance.unitToBuildManager.visible = true;
        SetButtonSelectionIndicator("BuildButtonGuppy", true);
    }

    /// <summary>
    /// Each tech button forwards its upgrade name to the numen and does nothing when there is none.
    /// </summary>
    public void OnTechPacketSpeedButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechPacketSpeed");
        }
    }
    public void OnTechEnergyStorageButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechEnergyStorage");
        }
    }
    public void OnTechACStorageButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechACStorage");
        }
    }
    public void OnTechEnergyEfficiencyButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechEnergyEfficiency");
        }
    }
    public void OnTechOreEfficiencyButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechOreEfficiency");
        }
    }
    public void OnTechBuildSpeedButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechBuildSpeed");
        }
    }
    public void OnTechFireRateButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechFireRate");
        }
    }
    public void OnTechFireRangeButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechFireRange");
        }
    }
    public void OnTechMoveSpeedButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.UpgradeTech("TechMoveSpeed");
        }
    }
    /// <summary>
    /// The discharge target is chosen from the slider's current value on the numen panel.
    /// </summary>
    public void OnDischargeButtonDown() {
        if (GameSpace.instance.numen != null) {
            GameSpace.instance.numen.ChooseTarget(UberFind.Find("NumenPanel", "DischargeSlider").GetComponent<UISlider>().sliderValue);
        }
    }
    public void OnBuildButtonCannonDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_PULSECANNON)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "PulseCannon";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonCannon", true);
	}
    public void OnBuildButtonMortarDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_MORTAR)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Mortar";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonMortar", true);
	}
    public void OnBuildButtonStraferDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_STRAFERPAD)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "StrafeDroneLandingPad";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonStrafer", true);
	}
    public void OnBuildButtonBomberDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_BOMBERPAD)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "BomberDroneLandingPad";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBomber", true);
	}
    public void OnBuildButtonNullifierDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_NULLIFIER)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Nullifier";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonNullifier", true);
	}
    public void OnBuildButtonSprayerDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_SPRAYER)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Sprayer";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSprayer", true);
	}
    public void OnBuildButtonBeamDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_BEAM)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "ParticleBeam";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBeam", true);
	}
    public void OnBuildButtonSniperDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_SNIPER)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Sniper";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSniper", true);
	}
    public void OnBuildButtonNumenDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_NUMEN)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Numen";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonNumen", true);
	}
    public void OnBuildButtonBerthaDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_BERTHA)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Bertha";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBertha", true);
	}
	public void OnBuildButtonThorDown() {
        if (!CanBuildUnit(UnitSettings.UNIT_THOR)) {
            return;
        }
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Thor";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonThor", true);
	}

    /// <summary>
    /// Clears the highlight on each listed build button by setting its alpha to 0.
    /// </summary>
    private void ResetButtonSelectionIndicators() {
        SetButtonSelectionIndicator("BuildButtonCollector", false);
        SetButtonSelectionIndicator("BuildButtonRelay", false);
        SetButtonSelectionIndicator("BuildButtonReactor", false);
        SetButtonSelectionIndicator("BuildButtonShield", false);
        SetButtonSelectionIndicator("BuildButtonOreMine", false);
        SetButtonSelectionIndicator("BuildButtonSiphon", false);
        SetButtonSelectionIndicator("BuildButtonTerp", false);
        SetButtonSelectionIndicator("BuildButtonGuppy", false);
        SetButtonSelectionIndicator("BuildButtonCannon", false);
        SetButtonSelectionIndicator("BuildButtonMortar", false);
        SetButtonSelectionIndicator("BuildButtonStrafer", false);
        SetButtonSelectionIndicator("BuildButtonBomber", false);
        SetButtonSelectionIndicator("BuildButtonNullifier", false);
        SetButtonSelectionIndicator("BuildButtonSprayer", false);
        SetButtonSelectionIndicator("BuildButtonBeam", false);
        SetButtonSelectionIndicator("BuildButtonSniper", false);
        SetButtonSelectionIndicator("BuildButtonCommandNode0", false);
        SetButtonSelectionIndicator("BuildButtonCommandNode1", false);
        SetButtonSelectionIndicator("BuildButtonCommandNode2", false);
        SetButtonSelectionIndicator("BuildButtonNumen", false);
        SetButtonSelectionIndicator("BuildButtonBertha", false);
    }

    /// <summary>
    /// Maps each button name to its "Selection" child. A missing child is cached as null, so it is
    /// not searched again, and SetUIComponentColor skips it.
    /// </summary>
    private Dictionary<string, Transform> buttonCache = new Dictionary<string, Transform>();
    /// <summary>
    /// Highlighting is done purely through alpha: 1 shows the selection sprite and 0 hides it, with
    /// white colour in both cases.
    /// </summary>
    public void SetButtonSelectionIndicator(string buttonName, bool selected) {
        if (!buttonCache.ContainsKey(buttonName)) {
            buttonCache[buttonName] = UberFind.Find("BuildPanelAnchor", buttonName).transform.Find("Selection");
        }

        Transform tweenTarget = buttonCache[buttonName];
        if (selected == true) {
            SetUIComponentColor(tweenTarget, new Color(1.0f, 1.0f, 1.0f, 1.0f));
        } else {
            SetUIComponentColor(tweenTarget, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        }
    }

    /// <summary>
    /// Expects the target to carry a UISlicedSprite, and does nothing for a null transform.
    /// </summary>
    private void SetUIComponentColor(Transform tweenTarget, Color c) {
        if (tweenTarget != null) {
            tweenTarget.GetComponent<UISlicedSprite>().color = c;
        }
    }
    
    /// <summary>
    /// Units are destroyed before the cancel because cancelling deselects everything; the other
    /// order would leave nothing selected to destroy.
    /// </summary>
    public void OnDestroyButtonDown() {
        DestroySelectedUnits();
        OnCancelButtonDown();
    }
    
    /// <summary>
    /// Acts as a toggle. The mode is read before the cancel because cancel turns TERRAMOD into
    /// BUILD. If already in TERRAMOD, the cancel alone exits. Otherwise it enters TERRAMOD and
    /// fills PickLabel with the text for the SetBrushToTerrain primary key.
    /// </summary>
    public void OnTerraformButtonDown() {
        bool clearNone = GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD;
        OnCancelButtonDown();
        if (!clearNone) {
            GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.TERRAMOD;
            InputManager.KeyMapping setBrush = InputManager.GetKeyMapping("SetBrushToTerrain");
            UberFind.Find("UI Root (2D)", "PickLabel").GetComponent<UILabel>().text
                = "[ffffa0]\"" + InputManager.GetKeyText(setBrush.primaryModifier, setBrush.primaryKey) + "\"  to select terrain height under mouse.";
        }
    }
	
    /// <summary>
    /// Selects the numen after a cancel, and does nothing when no numen exists.
    /// </summary>
    public void OnForgeButtonDown() {
        if (GameSpace.instance.numen != null) {
            OnCancelButtonDown();
            GameSpace.instance.numen.selected = true;
        }
	}
    
    /// <summary>
    /// Drives the hover preview with a fixed priority: nothing while a build ghost is showing, the
    /// orbital marker while an orbital weapon is armed, and otherwise temporary targets for the
    /// selected units. A cell with x below 0 clears mover targets.
    /// </summary>
    private void OnMouseMoveGameSpaceCell(Vector2 gameSpaceCoords) {
        if (GameSpace.instance.unitToBuildManager.visible) {
        } else if (orbitalFireMode != 0) {
            if (orbitalWeaponTargetIndicator.renderer.enabled == false) {
                orbitalWeaponTargetIndicator.renderer.enabled = true;
            }
            orbitalWeaponTargetIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX((int)gameSpaceCoords.x), GameSpace.instance.GetWorldY((int)gameSpaceCoords.y), -0.01f);
        } else if (selectedUnitCount > 0) {

            Vector2 gameSpaceEventPoint;
            MoveManager[] moveManagers;
            LandingPadManager[] landingPadManagers;
            SupplyDroneLandingPadManager[] supplyDroneLandingPadManagers;
            CarryAllLandingPadManager[] carryAllLandingPadManagers;
            BerthaManager[] berthaManagers;
            NumenManager[] numenManagers;
            ThorManager[] thorManagers;
            GetSelectedUnits(out gameSpaceEventPoint
                , out moveManagers, out landingPadManagers
                , out supplyDroneLandingPadManagers, out carryAllLandingPadManagers
                , out berthaManagers, out numenManagers, out thorManagers);
            if (moveManagers.Length > 0) {
                // All mover targets are cleared first, so a mover that is skipped below shows no
                // stale target.
                foreach (MoveManager moveManager in moveManagers) {
                    moveManager.tempTargetGameSpaceCoords = new Vector2(-1, -1);
                }

                // placements is shared across every mover in this call, so parked units never
                // overlap each other's footprints.
                int range = 1;
                Dictionary<int, int> placements = new Dictionary<int, int>();
                foreach (MoveManager moveManager in moveManagers) {
                    if (moveManager.isBuilding || moveManager.disallowMove) {
                        continue;
                    }
                    // The offset is the group centre minus the unit's cell. With formation on, the
                    // target is the cursor minus that offset. For example, centre (10,10), unit at
                    // (12,9) and cursor (30,30) give offset (-2,1) and target (32,29). Without
                    // formation every mover targets the cursor cell.
                    int offsetX = (int)gameSpaceEventPoint.x - moveManager.gameSpaceX;
                    int offsetY = (int)gameSpaceEventPoint.y - moveManager.gameSpaceY;
                    int newX;
                    int newY;
                    if (!keyGPressed) {
                        newX = (int)gameSpaceCoords.x;
                        newY = (int)gameSpaceCoords.y;
                    } else {
                        newX = (int)gameSpaceCoords.x - offsetX;
                        newY = (int)gameSpaceCoords.y - offsetY;
                    }
                    if (gameSpaceCoords.x < 0) {
                        moveManager.tempTargetGameSpaceCoords = new Vector2(-1, -1);
                    } else if (GameSpace.instance.IsLegalPosition(moveManager, newX, newY)) {
                        moveManager.tempTargetGameSpaceCoords = new Vector2(newX, newY);
                    } else {
                        // An illegal target is parked by searching outward from ring 1 when
                        // several movers are selected. A lone mover keeps the illegal cell as its
                        // preview. ParkUnit returns (-1,-1) when nothing is free within its range.
                        if (moveManagers.Length > 1) {
                            range = 1;
                            Vector2 parkTarget = ParkUnit(moveManager, newX, newY, ref range, ref placements);
                            moveManager.tempTargetGameSpaceCoords = parkTarget;
                        } else {
                            moveManager.tempTargetGameSpaceCoords = new Vector2(newX, newY);
                        }
                    }
                }
            }

            // Pads and Thor units preview their finish during the second stage of a two-stage
            // order, and their start otherwise. Numen units preview only in target mode.
            if (landingPadManagers.Length > 0) {
                if (flyingUnitsMode) {
                    foreach (LandingPadManager landingPadManager in landingPadManagers) {
                        landingPadManager.SetTempFinish((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                    }
                } else {
                    foreach (LandingPadManager landingPadManager in landingPadManagers) {
                        landingPadManager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                    }
                }
            }

            if (supplyDroneLandingPadManagers.Length > 0) {
                foreach (SupplyDroneLandingPadManager manager in supplyDroneLandingPadManagers) {
                    manager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                }
            }
            if (carryAllLandingPadManagers.Length > 0) {
                foreach (CarryAllLandingPadManager manager in carryAllLandingPadManagers) {
                    manager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                }
            }
            
            if (berthaManagers.Length > 0) {
                foreach (BerthaManager berthaManager in berthaManagers) {
                    berthaManager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                }
            }
            if (numenManagers.Length > 0) {
                foreach (NumenManager numenManager in numenManagers) {
                    if (numenManager.targetMode) {
                        numenManager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                    }
                }
            }
            if (thorManagers.Length > 0) {
                if (flyingUnitsMode) {
                    foreach (ThorManager thorManager in thorManagers)
                    {
                        thorManager.SetTempFinish((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                    }
                } else {
                    foreach (ThorManager thorManager in thorManagers)
                    {
                        thorManager.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The right button either starts a pan or cancels, depending on the InputManager binding. Any
    /// other binding does nothing here.
    /// </summary>
    private void OnMyRightMouseDown() {
        if (mouseDisabled || GameSpace.instance.alternateControlMode) {
            return;
        }

        if (InputManager.rightClick == InputManager.MouseAction.MovesMap) {
            moveMapStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        } else if (InputManager.rightClick == InputManager.MouseAction.Cancels) {
            OnCancelButtonDown();
        }
    }

    /// <summary>
    /// Ends the pan only when the button is bound to MovesMap, restoring the float.MaxValue
    /// sentinel.
    /// </summary>
    private void OnMyRightMouseUp() {
        if (mouseDisabled || GameSpace.instance.alternateControlMode) {
            return;
        }

        if (InputManager.rightClick == InputManager.MouseAction.MovesMap) {
            moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }

	/// <summary>
	/// The middle button uses the same pan-or-cancel rules as the right button, through its own
	/// binding.
	/// </summary>
	private void OnMyMiddleMouseDown() {
		if (mouseDisabled || GameSpace.instance.alternateControlMode) {
			return;
		}
		
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		} else if (InputManager.middleClick == InputManager.MouseAction.Cancels) {
			OnCancelButtonDown();
		}
	}
	
	private void OnMyMiddleMouseUp() {
		if (mouseDisabled || GameSpace.instance.alternateControlMode) {
			return;
		}
		
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		}
	}
	
    /// <summary>
    /// Handles a left press in priority order: double click, build placement, orbital fire, move
    /// order for selected movers, then click selection or the start of a drag box. Holding
    /// MultiSelect skips the move order and keeps the existing selection.
    /// </summary>
    private void OnMyMouseDown() {
        if (mouseDisabled || GameSpace.instance.alternateControlMode) {
            return;
        }

        Vector3 eventPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        int gameSpaceX = GameSpace.instance.GetGameSpaceX(eventPosition.x);
        int gameSpaceY = GameSpace.instance.GetGameSpaceY(eventPosition.y);
        
        bool doubleClick = false;
        mouseWasDown = true;
        // A press counts as a double click when it lands within 0.3 seconds of the last single
        // press, on the same cell.
        if (Time.time - doubleClickStart < 0.3f && gameSpaceX == lastGameSpaceX && gameSpaceY == lastGameSpaceY) {
            doubleClick = true;
            DoubleClickSelect();
        } else if (GameSpace.instance.unitToBuildManager.visible) {
            // The press point is kept as the start of a multi-unit placement for every unit except
            // CommandNode.
            if (GameSpace.instance.unitToBuildManager.unitToBuild != "CommandNode") {
                GameSpace.instance.unitToBuildManager.multiModeStartPoint = new Vector2(gameSpaceX, gameSpaceY);
            }
        } else if (orbitalFireMode != 0) {
            GameSpace.instance.FireOrbitalWeapon(orbitalFireMode, gameSpaceX, gameSpaceY, false);
        } else if (selectedUnitCount > 0 && !multiSelectKey && MovingUnitsSelected()) {
            if (!cancelButtonDown) {
                flyingUnitsMode = MoveSelectedUnits(gameSpaceX, gameSpaceY);
            }
        } else {
            // A plain click without MultiSelect clears the current selection before picking a new
            // unit.
            if (!multiSelectKey && selectedUnitCount > 0) {
                OnCancelButtonDown();
            }
            
            UnitManager clickedGhostOwner;
            UnitManager clickedUnit = GetClickedUnit(out clickedGhostOwner);

            if (clickedUnit != null) {
                // A click toggles the unit's selection, so clicking a selected unit deselects it.
                // A ghost toggles its owner instead.
                clickedUnit.selected = !clickedUnit.selected;
                if (!multiSelectKey) {
                    OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));
                }
            } else if (clickedGhostOwner != null) {
                clickedGhostOwner.selected = !clickedGhostOwner.selected;
                if (!multiSelectKey) {
                    OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));
                }
            } else {
                // Drag select
                dragMode = true;
                dragStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        // The start time moves only on single presses, so quick repeats keep counting from the
        // first press. Presses at t=0, 0.2 and 0.25 on one cell make the last two double clicks.
        if (!doubleClick) {
            doubleClickStart = Time.time;    
        }
        
        lastGameSpaceX = gameSpaceX;
        lastGameSpaceY = gameSpaceY;
    }
    
    /// <summary>
    /// Works from GameSpace.instance.lastMousePosition rather than the live mouse position for the
    /// release cell. Only one of flight finish, drag select or build placement runs. The
    /// multi-placement start point and mouseWasDown are always reset.
    /// </summary>
    private void OnMyMouseUp() {
        if (!mouseWasDown) {
            return;
        }

        Vector3 eventPosition = mainCamera.ScreenToWorldPoint(GameSpace.instance.lastMousePosition);
        int gameSpaceX = GameSpace.instance.GetGameSpaceX(eventPosition.x);
        int gameSpaceY = GameSpace.instance.GetGameSpaceY(eventPosition.y);

        // The second stage of a two-stage order completes on release when the pointer is off the
        // menu. A cancel in this call skips the order but still ends the stage.
        if (flyingUnitsMode && !multiSelectKey) {
            if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
                if (!cancelButtonDown) {
                    MoveSelectedUnits(gameSpaceX, gameSpaceY);
                }
                flyingUnitsMode = false;
            }
        } else if (dragMode) {
            // The bounds are centred on the midpoint of the drag, sized by its absolute extents,
            // and 200 deep. A drag from (10,20) to (4,30) gives centre (7,25) and size (6,10,200).
            Vector3 dragEnd = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            Bounds bounds = new Bounds(new Vector3(dragStart.x + (dragEnd.x - dragStart.x) / 2f, dragStart.y + (dragEnd.y - dragStart.y) / 2f, 0), new Vector3(Mathf.Abs(dragEnd.x - dragStart.x), Mathf.Abs(dragEnd.y - dragStart.y), 200));
            DragSelect(bounds);
            dragMode = false;
        } else if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y) && GameSpace.instance.unitToBuildManager.visible) {
                List<UnitManager> collisions;
                // Secondary placements are built first, each only where it is legal, with unit
                // limits enforced. They don't depend on whether the main placement succeeds.
                foreach (UnitToBuildManager utb in GameSpace.instance.unitToBuildManager.secondaryUTBMs) {
                    int secGameSpaceX = GameSpace.instance.GetGameSpaceX(utb.transform.localPosition.x);
                    int secGameSpaceY = GameSpace.instance.GetGameSpaceY(utb.transform.localPosition.y);
                    if (utb.IsLegalPosition(secGameSpaceX, secGameSpaceY, out collisions)) {
                        CreateUnit(utb.unitToBuild, secGameSpaceX, secGameSpaceY, false);
                    }
                }
                // Only a legal main position builds and plays the placement sound. An illegal one
                // is ignored and placement stays armed.
                if (GameSpace.instance.unitToBuildManager.IsLegalPosition(gameSpaceX, gameSpaceY, out collisions)) {
                    AudioController.Play("unitPlaced");
                    string unitToBuild = GameSpace.instance.unitToBuildManager.unitToBuild;
                    if (unitToBuild == "CommandNode") {
                        GameSpace.instance.DeployCommandNode(commandNodeNumber, eventPosition.x, eventPosition.y);
                        OnCancelButtonDown();
                    } else {
                        CreateUnit(unitToBuild, gameSpaceX, gameSpaceY);

                        // Numen and tech pod placements end placement mode after one unit, and
                        // tech pods also refresh the tech labels. Other units stay armed for
                        // repeated placement.
                        if (unitToBuild == "Numen") {
                            OnCancelButtonDown();
                        }
                        if (unitToBuild == "TechPodPacketSpeed" || unitToBuild == "TechPodEnergyStorage" || unitToBuild == "TechPodACStorage" || unitToBuild == "TechPodFireRange" || unitToBuild == "TechPodFireRate"
                            || unitToBuild == "TechPodMoveSpeed" || unitToBuild == "TechPodCollectorEfficiency" || unitToBuild == "TechPodReactorEfficiency" || unitToBuild == "TechPodOreMineEfficiency") {
                            BuildHandlers.UpdateTechLabels();
                            OnCancelButtonDown();
                        }
                    }
                }
        }
        GameSpace.instance.unitToBuildManager.multiModeStartPoint = new Vector2(-1, -1);
        mouseWasDown = false;
    }

    /// <summary>
    /// Gives every unit with the same GameObject name within 15 cells of the clicked unit that
    /// unit's current selection state; the first click has already toggled it. Distances are
    /// compared squared against 225 and must be strictly less. Offsets (10,10) give 200 and are
    /// included; (12,9) gives exactly 225 and is not.
    /// </summary>
    private void DoubleClickSelect() {
        int distanceThreshold = 15 * 15;

        UnitManager clickedGhostOwner;
        UnitManager clickedUnit = GetClickedUnit(out clickedGhostOwner);
        // If hovering over an owned unit
        if (clickedUnit != null) {
            string name = clickedUnit.gameObject.name;
            bool selected = clickedUnit.selected;
            GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
            UnitManager um;
            foreach (GameObject unit in goArray) {
                um = unit.GetComponent<UnitManager>();
                if (um != null && unit.name == name) {
                    int offsetX = um.gameSpaceX - clickedUnit.gameSpaceX;
                    int offsetY = um.gameSpaceY - clickedUnit.gameSpaceY;
                    
                    int distance = offsetX * offsetX + offsetY * offsetY;
                    if (distance < distanceThreshold) {
                        um.selected = selected;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true on the first selected unit that can take a move or target order. Numen units
    /// count only while in target mode.
    /// </summary>
    public bool MovingUnitsSelected() {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        bool hasLandingPad = false;
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um.selected) {
                if (um is MoveManager || um is LandingPadManager || um is SupplyDroneLandingPadManager
                    || um is BerthaManager || (um is NumenManager && (um as NumenManager).targetMode) || um is ThorManager) {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Matches exact runtime types with Type.Equals, so selecting a base type never pulls in
    /// subclasses. It adds to the selection and never removes from it.
    /// </summary>
    public void SelectSimilar() {
        HashSet<Type> types = new HashSet<Type>();
        
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                    types.Add(um.GetType());
            }
        }

        foreach (Type type in types) {
            foreach (GameObject go in goArray) {
                um = go.GetComponent<UnitManager>();
                if (um != null && !um.selected && type.Equals(um.GetType())) {
                    um.selected = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Searches square rings of growing radius around the wanted cell, from rangeHint up to 49. The
    /// top and bottom rows are tried first, left to right, then the side columns without their
    /// corners. The first cell that is legal and not overlapping an earlier placement is reserved
    /// and returned. Around (10,10) at ring 1, row 9 tries x 9 to 11, then row 11, then (9,10) and
    /// (11,10). rangeHint ends at the ring where the search stopped.
    /// </summary>
    private Vector2 ParkUnit(UnitManager um, int gameSpaceX, int gameSpaceY, ref int rangeHint, ref Dictionary<int, int> placements) {
        int maxRange = 50;
        int range;
        for (range = rangeHint; range < maxRange; range++) {
            int x;
            int y;
            for (x = gameSpaceX - range; x <= gameSpaceX + range; x++) {
                if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                    y = gameSpaceY - range;
                    if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.IsLegalPosition(um, x, y)) {
                        if (!PlacementTaken(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
                            rangeHint = range;
                            AddPlacement(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
                            return new Vector2(x, y);
                        }
                    }
                    y = gameSpaceY + range;
                    if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.IsLegalPosition(um, x, y)) {
                        if (!PlacementTaken(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
                            rangeHint = range;
                            AddPlacement(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
                            return new Vector2(x, y);
                        }
                    }
                }
            }

            for (y = gameSpaceY - range + 1; y <= gameSpaceY + range - 1; y++) {
                if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                    x = gameSpaceX - range;
                    if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH && GameSpace.instance.IsLegalPosition(um, x, y)) {
                        if (!PlacementTaken(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
                            rangeHint = range;
                            AddPlacement(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
                            return new Vector2(x, y);
                        }
                    }
                    x = gameSpaceX + range;
                    if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH && GameSpace.instance.IsLegalPosition(um, x, y)) {
                        if (!PlacementTaken(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
                            rangeHint = range;
                            AddPlacement(ref placements, x, y, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
                            return new Vector2(x, y);
                        }
                    }
                }
            }
        }
        rangeHint = range;
        return new Vector2(-1, -1);
    }

    /// <summary>
    /// The footprint extends by half the size, using integer division, on each side: width 3 gives
    /// offX 1 and covers x-1 to x+1. Width 2 also gives 1, so even sizes cover one extra cell.
    /// Off-map cells are ignored.
    /// </summary>
    private bool PlacementTaken(ref Dictionary<int, int> placements, int locX, int locY, int width, int height) {
        int offX = width / 2;
        int offY = height / 2;
        for (int y = locY - offY; y <= locY + offY; y++) {
            for (int x = locX - offX; x <= locX + offX; x++) {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
                    if (placements.ContainsKey(x + y * GameSpace.GAMESPACE_WIDTH)) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key. ParkUnit calls this only after PlacementTaken has
    /// found the same footprint free, so no cell is added twice.
    /// </summary>
    private void AddPlacement(ref Dictionary<int, int> placements, int locX, int locY, int width, int height) {
        int offX = width / 2;
        int offY = height / 2;
        for (int y = locY - offY; y <= locY + offY; y++) {
            for (int x = locX - offX; x <= locX + offX; x++) {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
                    placements.Add(x + y * GameSpace.GAMESPACE_WIDTH, 1);
                }
            }
        }
    }

    /// <summary>
    /// Only movers and landing pads whose collider bounds intersect the box are selected, and
    /// command nodes are always excluded. Units already selected stay selected. Afterwards the
    /// preview is refreshed at the cursor unless MultiSelect is held.
    /// </summary>
    private void DragSelect(Bounds bounds) {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray)
        {
            um = (UnitManager)go.GetComponent(typeof(UnitManager));
            if (um != null && um is CommandNodeManager == false) {
                if (um is MoveManager || um is LandingPadManager) {
                    if (um.collider.bounds.Intersects(bounds)) {
                        um.selected = true;
                    }
                }
            }
        }

        Vector3 eventPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        int gameSpaceX = GameSpace.instance.GetGameSpaceX(eventPosition.x);
        int gameSpaceY = GameSpace.instance.GetGameSpaceY(eventPosition.y);
        if (!multiSelectKey) {
            OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));
        }
    }

    /// <summary>
    /// Loads the prefab named unit + "Ghost" and returns null if there is none. The owner is stored
    /// in MetaData under "owner", which GetClickedUnit reads to map ghost clicks back to the unit.
    /// A non-interactive ghost loses its collider so raycasts pass through it; Destroy takes effect
    /// at the end of the frame.
    /// </summary>
    public GameObject CreateGhost(string unit, UnitManager owner, bool interactive) {
        string ghostName = unit + "Ghost";
        UnityEngine.Object o = Resources.Load(ghostName);
        if (o == null) {
            return null;
        }
        GameObject ghostUM = (GameObject)Instantiate(o, new Vector3(0, 0, 0), Quaternion.identity);
        if (ghostUM != null) {
            ghostUM.name = ghostName;
            MetaData md = ghostUM.GetComponent<MetaData>();
            md.Add("owner", owner);
            if (!interactive) {
                Component collider = ghostUM.GetComponent<Collider>();
                if (collider != null) {
                    Destroy(collider);
                }
            }
        }
        return ghostUM;
	}

    /// <summary>
    /// Applies the colour to the SpriteRoot on this object and on every descendant, depth first.
    /// </summary>
    public void SetUnitColor(Color c, GameObject go) {
        if (go == null) {
            return;
        }
        SpriteRoot um = go.GetComponent<SpriteRoot>();
        if (um != null) {
            um.SetColor(c);
        }

        foreach (Transform child in go.transform) {
            SetUnitColor(c, child.gameObject);
        }
    }

    /// <summary>
    /// Collects every unit hit along the mouse ray. Flying units map to their landing pad, and the
    /// small flier kind only while air units are opaque. If several ghosts are hit, the owner of
    /// the last one processed is returned through the out parameter. The unit with the lowest local
    /// z wins.
    /// </summary>
    private UnitManager GetClickedUnit(out UnitManager clickedGhostOwner) {
        clickedGhostOwner = null;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        if (hits.Length == 0) {
            return null;
        }

        List<UnitManager> units = new List<UnitManager>();
        for (int i = 0; i < hits.Length; i++) {
            RaycastHit h = hits[i];
            if (h.collider != null) {
                if (h.collider.gameObject.tag == "UnitTag") {
                    UnitManager um = (UnitManager)h.collider.gameObject.GetComponent(typeof(UnitManager));
                    if (um is FlyManager) {
                        if (GameSpace.instance.opaqueAirUnits) {
                            units.Add((UnitManager)(um as FlyManager).landingPadManager);
                        }
                    } else if (um is SupplyDroneManager) {
                        units.Add((UnitManager)(um as SupplyDroneManager).landingPadManager);
                    
                    } else if (um is CarryAllManager) {
                        units.Add((UnitManager)(um as CarryAllManager).landingPadManager);
                    } else {
                        units.Add(um);
                    }
                } else if (h.collider.gameObject.tag == "GhostTag" && h.collider.gameObject.renderer.enabled) {
                    MetaData md = (MetaData)h.collider.gameObject.GetComponent(typeof(MetaData));
                    if (md != null) {
                        clickedGhostOwner = (UnitManager)md.Get("owner");
                    }
                }
            }
        }
        // RaycastAll returns hits in no guaranteed order, so the sort by local z is what picks the
        // front unit.
        UnitManager[] unitsArray = units.ToArray();
        Array.Sort(unitsArray, (um1, um2) => um1.transform.localPosition.z < um2.transform.localPosition.z ? -1 : 1);
        if (unitsArray.Length > 0) {
            return unitsArray[0];
        }
        return null;
		
    }

    /// <summary>
    /// Counts every selected unit and returns those of type T, including subclasses of T, along
    /// with both counts.
    /// </summary>
    public List<T> GetSelectedUnitsOfType<T>(out int numUnitsOfType, out int numUnitsTotal) where T : UnitManager {
        List<T> unitsOfType = new List<T>();
        numUnitsOfType = 0;
        numUnitsTotal = 0;
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                numUnitsTotal++;
                if (um is T) {
                    numUnitsOfType++;
                    unitsOfType.Add((T)um);
                }
            }
        }
        
        return unitsOfType;
    }

    /// <summary>
    /// The listed kinds are skipped, so the Destroy key cannot remove them even when other units
    /// are selected with them.
    /// </summary>
    private void DestroySelectedUnits() {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                //	do not destroy un-destructible units
				if (um is TotemManager 
                    || um is CommandNodeManager 
                    || um is ShieldKeyManager 
                    || um is ProspectorArtifactManager
                    || um is TechArtifactManager
                    || um is MessageArtifactManager
					) {
                        continue;
                }
                um.DestroyUnit(true);
            }
        }
    }

    /// <summary>
    /// The direction is read from the button label: exactly "ACTIVATE" enables the selected units,
    /// and any other text disables them. The unit panel is refreshed afterwards so the label can
    /// change.
    /// </summary>
    public void DeactivateSelectedUnits() {
        bool activate = false;
        if (UberFind.Find("UI Root (2D)", "UnitDeactivateButtonLabel").GetComponent<UILabel>().text == "ACTIVATE") {
            activate = true;
        }

        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        foreach (GameObject go in goArray) {
            UnitManager um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                um.enabled = activate;
            }
        }
        GameSpace.instance.UpdateUnitPanel();
    }

    /// <summary>
    /// Exactly "ARM" arms the selected units, and any other label text disarms them.
    /// </summary>
    public void DisarmSelectedUnits() {
        bool arm = false;
        if (UberFind.Find("UI Root (2D)", "UnitDisarmButtonLabel").GetComponent<UILabel>().text == "ARM") {
            arm = true;
        }

        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        foreach (GameObject go in goArray) {
            UnitManager um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                um.armed = arm;
            }
        }
        GameSpace.instance.UpdateUnitPanel();
    }

    /// <summary>
    /// Exactly "RESUPPLY" turns resupply on for the selected units, and any other label text turns
    /// it off.
    /// </summary>
    public void StopResupplySelectedUnits() {
        bool arm = false;
        if (UberFind.Find("UI Root (2D)", "UnitStopResupplyButtonLabel").GetComponent<UILabel>().text == "RESUPPLY") {
            arm = true;
        }

        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        foreach (GameObject go in goArray) {
            UnitManager um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                um.resupplied = arm;
            }
        }
        GameSpace.instance.UpdateUnitPanel();
    }

    /// <summary>
    /// Issues the click to each selected unit by kind and returns true when a pad or Thor had its
    /// start set in the first stage. An off-map cell changes nothing and returns false. Supply
    /// drone and carry-all pads are tested before LandingPadManager, so they never take the
    /// two-stage path.
    /// </summary>
    private bool MoveSelectedUnits(int gameSpaceX, int gameSpaceY) {
        if (gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT) {
            return false;
        }

        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        bool flyingUnits = false;
        foreach (GameObject go in goArray) {
            um = go.GetComponent<UnitManager>();
            if (um != null && um.selected) {
                if (um is SupplyDroneLandingPadManager) {
                    (um as SupplyDroneLandingPadManager).SetStart(gameSpaceX, gameSpaceY);
                    // If the pad is no longer selected after SetStart, the pad flag is dropped.
                    if (!um.selected) {
						aeTowerAffectUnitsAreSelected = false;
					}
                } else if (um is CarryAllLandingPadManager) {
                    (um as CarryAllLandingPadManager).SetStart(gameSpaceX, gameSpaceY);
                } else if (um is LandingPadManager) {
                    if (flyingUnitsMode == false) {
                        (um as LandingPadManager).SetStart(gameSpaceX, gameSpaceY);
                        flyingUnits = true;
                    } else {
                        (um as LandingPadManager).SetFinish(gameSpaceX, gameSpaceY);
                        um.selected = false;
						aeTowerAffectUnitsAreSelected = false;
					}
                } else if (um is BerthaManager) {
                    (um as BerthaManager).SetStart(gameSpaceX, gameSpaceY);
                    um.selected = false;
                } else if (um is NumenManager) {
                    if ((um as NumenManager).targetMode) {
                        (um as NumenManager).SetStart(gameSpaceX, gameSpaceY);
                    }
                    um.selected = false;
                } else if (um is ThorManager) {
                    if (flyingUnitsMode == false) {
                        (um as ThorManager).SetStart(gameSpaceX, gameSpaceY);
                        flyingUnits = true;
                    } else {
                        (um as ThorManager).SetFinish(gameSpaceX, gameSpaceY);
                        um.selected = false;
                    }
                } else if (um is MoveManager) {
                    if (um.isBuilding || (um as MoveManager).disallowMove) {
                        um.selected = false;
                        continue;
                    }
                    // On success the unit is deselected. On failure the error sound plays and the
                    // unit stays selected so the player can try again.
                    if ((um as MoveManager).MoveToTempTargetCoords(gameSpaceX, gameSpaceY)) {
                        um.selected = false;
                    } else {
                        AudioController.Play("errorBeep");
                    }
                } else {
                    um.TerrainClicked(gameSpaceX, gameSpaceY);
                    //	should be deselected already, but if it isn't then deselect here
                    um.selected = false;
                }
            }
        }
        return flyingUnits;
    }

    /// <summary>
    /// Afterwards group N holds exactly the current selection, and units that lose it go to group
    /// 0.
    /// </summary>
    private void SetGroupOnUnits(int group) {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = ((UnitManager)go.GetComponent(typeof(UnitManager)));
            if (um != null) {
                if (um.selected) {
                    um.group = group;
                } else if (um.group == group) {
                    um.group = 0;
                }
            }
        }
    }

    /// <summary>
    /// Adds group members to the selection without clearing units already selected.
    /// </summary>
    private void SelectGroup(int group) {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = ((UnitManager)go.GetComponent(typeof(UnitManager)));
            if (um != null && um.selected == false && um.group == group) {
                um.selected = true;
            }
        }
    }
    
    private void UnselectAllUnits() {
        GameObject[] goArray = GameObject.FindGameObjectsWithTag("UnitTag");
        UnitManager um;
        foreach (GameObject go in goArray) {
            um = (UnitManager)go.GetComponent(typeof(UnitManager));
            if (um != null && um.selected) {
                um.selected = false;
            }
        }
    }

    /// <summary>
    /// Places a real unit with its collider kept. Limits apply unless the caller passes
    /// ignoreLimits.
    /// </summary>
    public GameObject CreateUnit(string unit, int gameSpaceX, int gameSpaceY, bool ignoreLimits = false) {
        int ignore1;
        int ignore2;
        return CreateUnit(unit, gameSpaceX, gameSpaceY, false, out ignore1, out ignore2, true, ignoreLimits);
    }

    /// <summary>
    /// Creates a non-interactive image at cell (0,0) with no limit check, returning its footprint
    /// in cells.
    /// </summary>
    public GameObject CreateUnitImage(string unit, out int unitGameSpaceWidth, out int unitGameSpaceHeight) {
        return CreateUnit(unit, 0, 0, true, out unitGameSpaceWidth, out unitGameSpaceHeight, false, true);
    }

    public GameObject CreateUnit(string unit, int gameSpaceX, int gameSpaceY, bool imageOnly, out int unitGameSpaceWidth, out int unitGameSpaceHeight, bool keepCollider, bool ignoreLimits = true) {
        unitGameSpaceWidth = 0;
        unitGameSpaceHeight = 0;

        if (gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT) {
            return null;
        }
        // Real units are refused once the count reaches a limit other than -1: a limit of 2 with 2
        // built returns null.
        if (!imageOnly && !ignoreLimits
			&& UnitSettings.GetUnitLimit(unit) != -1
			&& UnitSettings.GetUnitLimit(unit) <= UnitSettings.GetUnitCount(unit)) {
			return null;
		}

		Vector3 coords = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), 0);
        
        GameObject um = null;
        // Instantiate throws for a name with no prefab, so an unknown unit name returns null here.
        try {
            um = (GameObject)Instantiate(Resources.Load(unit), coords, Quaternion.identity);
        } catch (Exception) {
            return null;
        }
        
        um.name = unit;
        // The image path marks the CommandNode image semi-transparent and takes emitter and spore
        // tower images out of the game's data structures. It then strips the remaining components
        // and clears the tag so scans by "UnitTag" skip the image.
        if (imageOnly == true) {
            if (unit == "CommandNode") {
                um.GetComponent<UnitManager>().SetColorRecursive(new Color(1.0f, 1.0f, 1.0f, 0.6f));
            }
            if (unit == "Emitter") {
                um.GetComponent<EmitterManager>().RemoveFromDatastructures();
            } else if (unit == "SporeTower") {
                um.GetComponent<SporeTowerManager>().RemoveFromDatastructures();
            }

            RemoveUnessentialComponents(um, out unitGameSpaceWidth, out unitGameSpaceHeight, keepCollider);
            um.tag = null;
        } else {
            // Real units take their z from baseHeight, reset every manager and increment the built
            // count. An object without a UnitManager is returned uncounted.
            UnitManager umown = um.GetComponent<UnitManager>();
            if (umown != null) {
                coords.z = umown.baseHeight;
                umown.coords = coords;
                if (umown != null) {
                    foreach (IManager manager in umown.managers) {
                        manager.Reset();
                    }
                }
                UnitSettings.IncrementUnitCount(unit);
            }
        }
        return um;
    }

    /// <summary>
    /// Footprint is the BoxCollider size divided by 8, truncated: a size of 24 by 16 gives 3 by 2
    /// cells. The last BoxCollider found wins. DestroyImmediate removes components at once, before
    /// the caller uses the image. The shadow child goes at the end of the frame.
    /// </summary>
    private void RemoveUnessentialComponents(GameObject go, out int unitGameSpaceWidth, out int unitGameSpaceHeight, bool keepCollider) {
        unitGameSpaceWidth = 0;
        unitGameSpaceHeight = 0;
        Component[] components = go.GetComponentsInChildren(typeof(Component));
        foreach (Component component in components) {
            if (component is BoxCollider) {
                BoxCollider bc = (BoxCollider) component;
                unitGameSpaceWidth = (int) (bc.size.x / 8f);
                unitGameSpaceHeight = (int) (bc.size.y / 8f);
            }
            if (component is Transform 
                || component is SpriteRoot 
                || component is MeshRenderer 
                || component is MeshFilter 
                || component is MetaData
                || (keepCollider && component is Collider)) {
                continue;
            }
            DestroyImmediate(component);
        }
		Transform shadowTransform = go.transform.Find("UnitShadow");
		if (shadowTransform != null) {
			Destroy(shadowTransform.gameObject);
		}
    }

	/// <summary>
	/// Each tab button shows one tab at x=95 and parks the other three at x=-10000. The hotkey code
	/// reads these positions to find the visible tab.
	/// </summary>
	public void OnInfrastructureButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000, 0, 0);
	}

	public void OnWeaponsButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000, 0, 0);
	}

	public void OnTitansButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000, 0, 0);
	}

	public void OnOrbitalButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(95, 0, 0);
	}

	/// <summary>
	/// Loads quick slot "0" only when that slot has a write time. Otherwise nothing happens.
	/// </summary>
	public void QuickLoad () {
        if (GameSpace.instance.SlotWriteTime("0") != null) {
            GameSpace.ReprepLoadSlot("0");
            StartCoroutine(LoadLevel("Game"));
        }
    }
	
    /// <summary>
    /// Saves to slot "0" and then re-reads settings into the in-game menu.
    /// </summary>
    public void QuickSave () {
        GameSpace.instance.SaveMission("0");
        InGameMenuHandlers.ReadFromSettings();
    }
    
    /// <summary>
    /// Stops all audio with 0.3 and waits 0.35 seconds, slightly longer, before loading the scene.
    /// </summary>
    private IEnumerator LoadLevel(string level) {
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    // The selected units by kind, as MoveSelectedUnits sorts them, and the centre of the selected movers (a formation keeps its offsets from it).
    private void GetSelectedUnits(out Vector2 gameSpaceEventPoint, out MoveManager[] moveManagers, out LandingPadManager[] landingPadManagers,
        out SupplyDroneLandingPadManager[] supplyDroneLandingPadManagers, out CarryAllLandingPadManager[] carryAllLandingPadManagers,
        out BerthaManager[] berthaManagers, out NumenManager[] numenManagers, out ThorManager[] thorManagers) {
        List<MoveManager> movers = new List<MoveManager>();
        List<LandingPadManager> pads = new List<LandingPadManager>();
        List<SupplyDroneLandingPadManager> supplyPads = new List<SupplyDroneLandingPadManager>();
        List<CarryAllLandingPadManager> carryAllPads = new List<CarryAllLandingPadManager>();
        List<BerthaManager> berthas = new List<BerthaManager>();
        List<NumenManager> numens = new List<NumenManager>();
        List<ThorManager> thors = new List<ThorManager>();
        // Only movers add to these sums, so the centre ignores every other selected kind.
        float sumX = 0;
        float sumY = 0;
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag")) {
            UnitManager um = go.GetComponent<UnitManager>();
            if (um == null || !um.selected) {
                continue;
            }
            // Supply drone and carry-all pads are tested before LandingPadManager, so a unit that
            // matches both goes only into the more specific list.
            if (um is SupplyDroneLandingPadManager) {
                supplyPads.Add(um as SupplyDroneLandingPadManager);
            } else if (um is CarryAllLandingPadManager) {
                carryAllPads.Add(um as CarryAllLandingPadManager);
            } else if (um is LandingPadManager) {
                pads.Add(um as LandingPadManager);
            } else if (um is BerthaManager) {
                berthas.Add(um as BerthaManager);
            } else if (um is NumenManager) {
                numens.Add(um as NumenManager);
            } else if (um is ThorManager) {
                thors.Add(um as ThorManager);
            } else if (um is MoveManager) {
                movers.Add(um as MoveManager);
                sumX += um.gameSpaceX;
                sumY += um.gameSpaceY;
            }
        }
        // Mathf.Round sends .5 to the even number: movers at (2,3) and (4,6) average (3,4.5) and
        // give a centre of (3,4). With no movers the centre is (0,0).
        gameSpaceEventPoint = movers.Count > 0 ? new Vector2(Mathf.Round(sumX / movers.Count), Mathf.Round(sumY / movers.Count)) : Vector2.zero;
        moveManagers = movers.ToArray();
        landingPadManagers = pads.ToArray();
        supplyDroneLandingPadManagers = supplyPads.ToArray();
        carryAllLandingPadManagers = carryAllPads.ToArray();
        berthaManagers = berthas.ToArray();
        numenManagers = numens.ToArray();
        thorManagers = thors.ToArray();
    }
}
