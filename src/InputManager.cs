using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Manages the mapping of game-level key actions to actual keyboard input.
/// </summary>
public class InputManager : MonoBehaviour
{
	//
	// An Enum of actions that certain mouse buttons can take.
	//
	public enum MouseAction
	{
		/// <summary>
		/// Write saves these values as integers, so renumbering them changes what stored settings
		/// mean.
		/// </summary>
		None = 0,
		Cancels = 1,
		MovesMap = 2,
	}
	
	private static String fp = FileManager.GetAppDataDir();
	
	
	//
	// A Class used to map a keyName to a real primary/secondary key combination.
	// Holds two keys, with their key modifiers (shift, ctrl, etc).
	//
	public class KeyMapping
	{
		public KeyCode primaryKey;
		public KeyCode primaryModifier;
		public KeyCode secondaryKey;
		public KeyCode secondaryModifier;
	}


    //
    // Static data
    //
	
    // The Mapping of keyNames to actual keys.
    public static Dictionary<String, KeyMapping> keyMappings = new Dictionary<String, KeyMapping>();

    // What the right and middle mouse buttons do.
    public static MouseAction rightClick = MouseAction.MovesMap;
    public static MouseAction middleClick = MouseAction.None;

    // If true, the middle mouse button can be used for scrolling.
    public static bool middleScroll = true;

    // If true, keybindings can be determined based on the current context (for example: "q"
    // might mean "detonate" while a formation is selected while it might mean "build pulse" while
    // a CN is selected).  If false, a key binding can mean only one game level action, regardless
    // of where the cursor is.
    public static bool contextSensitive = true;
	

    //
    // A conveient mapping of gui names to keyNames.  The gui in the options menu displays the names
    // of the actual mouse button, but not the mapping of the key to the game action.  In order to
    // capture the desired keycode, the key needs to be the key name recorded in the keyMappings
    // above.  This Dictionary handles that.
    //
    private static readonly Dictionary<String, String> guiToKeyNameMapping = new Dictionary<String, String>
    {
        { "a_KeyEntry", "MoveMapUp" },
        { "b_KeyEntry", "MoveMapDown" },
        { "c_KeyEntry", "MoveMapRight" },
        { "d_KeyEntry", "MoveMapLeft" },
        { "e_KeyEntry", "ZoomMapIn" },
        { "f_KeyEntry", "ZoomMapOut" },
        { "g_KeyEntry", "Pause" },
        { "h_KeyEntry", "OK" },
        { "i_KeyEntry", "Cancel" },
        { "j_KeyEntry", "SingleStep" },
        { "k_KeyEntry", "IncreaseSpeed" },
        { "l_KeyEntry", "DecreaseSpeed" },
        { "m_KeyEntry", "TerraformButton" },
        { "n_KeyEntry", "ForgeButton" },
        { "o_KeyEntry", "MapInfo" },
        { "oa1_KeyEntry", "Mute" },
        { "p_KeyEntry", "FormationMove" },
        { "pa_KeyEntry", "MultiSelect" },
        { "q_KeyEntry", "SelectSimilar" },
        { "r_KeyEntry", "Destroy" },
        { "s_KeyEntry", "Deactivate" },
        { "t_KeyEntry", "Disarm" },
        { "ta_KeyEntry", "StopResupply" },
        { "u_KeyEntry", "SetBrushToTerrain" },
        { "v_KeyEntry", "Screenshot" },
        { "w_KeyEntry", "MapScreenshot" },
        { "x_KeyEntry", "QuickSave" },
        { "y_KeyEntry", "QuickLoad" },
        { "ya0_KeyEntry", "ExitGame" },
        { "yb_KeyEntry", "ShowDGrowth" },
        { "yba_KeyEntry", "ShowOpaqueCreeper" },
        { "yc_KeyEntry", "ShowCNInfoPanels" },
        { "yd_KeyEntry", "ShowSoylent" },
        { "ye_KeyEntry", "ShowExplosions" },
        { "yf_KeyEntry", "ShowMist" },
        { "yg_KeyEntry", "ShowAirUnits" },
        { "yh_KeyEntry", "ShowCreeper" },
        { "z_KeyEntry", "StructureButton" },
        { "za_KeyEntry", "WeaponsButton" },
        { "zb_KeyEntry", "TitansButton" },
        { "zc_KeyEntry", "OrbitalButton" },
        { "zd_KeyEntry", "BuildCollector" },
        { "ze_KeyEntry", "BuildRelay" },
        { "zf_KeyEntry", "BuildReactor" },
        { "zg_KeyEntry", "BuildShield" },
        { "zh_KeyEntry", "BuildOreMine" },
        { "zi_KeyEntry", "BuildSiphon" },
        { "zj_KeyEntry", "BuildTerp" },
        { "zk_KeyEntry", "BuildGuppy" },
        { "zl_KeyEntry", "BuildPulseCannon" },
        { "zm_KeyEntry", "BuildMortar" },
        { "zn_KeyEntry", "BuildStrafer" },
        { "zo_KeyEntry", "BuildBomber" },
        { "zp_KeyEntry", "BuildNullifier" },
        { "zq_KeyEntry", "BuildSprayer" },
        { "zr_KeyEntry", "BuildBeam" },
        { "zs_KeyEntry", "BuildSniper" },
        { "zt_KeyEntry", "BuildForge" },
        { "zu_KeyEntry", "BuildBertha" },
        { "zv_KeyEntry", "BuildThor" },
        { "zw_KeyEntry", "CreateGroup1" },
        { "zx_KeyEntry", "CreateGroup2" },
        { "zy_KeyEntry", "CreateGroup3" },
        { "zz_KeyEntry", "CreateGroup4" },
        { "zza_KeyEntry", "CreateGroup5" },
        { "zzb_KeyEntry", "CreateGroup6" },
        { "zzc_KeyEntry", "CreateGroup7" },
        { "zzd_KeyEntry", "CreateGroup8" },
        { "zze_KeyEntry", "CreateGroup9" },
        { "zzf_KeyEntry", "SelectGroup1" },
        { "zzg_KeyEntry", "SelectGroup2" },
        { "zzh_KeyEntry", "SelectGroup3" },
        { "zzi_KeyEntry", "SelectGroup4" },
        { "zzj_KeyEntry", "SelectGroup5" },
        { "zzk_KeyEntry", "SelectGroup6" },
        { "zzl_KeyEntry", "SelectGroup7" },
        { "zzm_KeyEntry", "SelectGroup8" },
        { "zzn_KeyEntry", "SelectGroup9" }
    };
	
	
	//
	// The following are instance variables used to control when a keypress captures the
	// new keybinding.
	//
	
	//
	// When a "...Set" button is pressed, the keyName that the button refers to is
	// stored in catchKey.  The keycode that was previously mapped to catchKey is displayed.
	// The next keypress captured is stored in two variables: caughtKey and caughtModifier.
    // This keypress is then displayed.  If the user cancels, catchKey and its 
	// siblings are set back to null and catching is stopped.  If the user applies,
	// the combination in caughtKey and caughtModifier is mapped to the keyName in catchKey.
	//
	private static KeyCode caughtKey = 0;
	private static KeyCode caughtModifier = 0;

	// The actual key we're changing the mapping of (NULL if none).
	private static String _catchKey = null;  
	
	// If true, we're changing the secondary binding of the catchKey.  If false, the primary binding.
	private static bool catchKeySecondary = false;  
	
	
	//
	// Simple method to determine if a keycode represents a modifier key, or a normal mappable key.
	//
	private static bool IsModifierKey(KeyCode key)
	{
		// Keeps modifier presses out of caughtKey in OnGUI.
		return (key == KeyCode.LeftShift ||
				key == KeyCode.RightShift ||
				key == KeyCode.LeftControl ||
				key == KeyCode.RightControl ||
				key == KeyCode.LeftAlt ||
				key == KeyCode.RightAlt ||
				key == KeyCode.LeftApple ||
				key == KeyCode.RightApple);		
	}
	
	
	//
	// Shortcut method to determine if any modifier key is down.
	//
	private static bool GetModifierKey()
	{
		return (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ||
		        Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
		        Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
			Input.GetKey(KeyCode.LeftApple) || Input.GetKey(KeyCode.RightApple));
	}
	
	
	//
	// Shortcut method to determine if any modifier key is down this frame.	
	//
	private static bool GetModifierKeyDown()
	{
		return (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) ||
		        Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl) ||
		        Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt) ||
				Input.GetKeyDown(KeyCode.LeftApple) || Input.GetKeyDown(KeyCode.RightApple));
	}
	
	
	//
	// Shortcut method to determine if a modifier key has been let go this frame.
	//
	private static bool GetModifierKeyUp()
	{
		return (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift) ||
		        Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl) ||
		        Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt) ||
				Input.GetKeyUp(KeyCode.LeftApple) || Input.GetKeyUp(KeyCode.RightApple));
	}
	
	
	//
	// Returns true/false depending on whether the modifier key is pressed.
	// An ambidextrous key is one that only has an effect if the left OR
	// the right modifier is pressed.
	//
	private static bool GetAmbidextrousModifierKey(KeyCode key)
	{
		// Either side satisfies a stored side, so a LeftShift+X binding also fires on
		// RightShift+X. A non-modifier passed as the modifier never matches.
		if (key == KeyCode.LeftShift || key == KeyCode.RightShift)
		{
			return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}
		else if (key == KeyCode.LeftControl || key == KeyCode.RightControl)
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}
		else if (key == KeyCode.LeftAlt || key == KeyCode.RightAlt)
		{
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}
		else if (key == KeyCode.LeftApple || key == KeyCode.RightApple)
		{
			return Input.GetKey(KeyCode.LeftApple) || Input.GetKey(KeyCode.RightApple);
		}
		
		return false;
	}

	
	//
	// Returns true/false depending on whether the modifier key was pressed
	// this frame.  An ambidextrous key is one that only has an effect if the left OR
	// the right modifier is pressed.	
	//
	private static bool GetAmbidextrousModifierKeyDown(KeyCode key)
	{
		if (key == KeyCode.LeftShift || key == KeyCode.RightShift)
		{
			return Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift);
		}
		else if (key == KeyCode.LeftControl || key == KeyCode.RightControl)
		{
			return Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl);
		}
		else if (key == KeyCode.LeftAlt || key == KeyCode.RightAlt)
		{
			return Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt);
		}
		else if (key == KeyCode.LeftApple || key == KeyCode.RightApple)
		{
			return Input.GetKeyDown(KeyCode.LeftApple) || Input.GetKeyDown(KeyCode.RightApple);
		}
		
		return false;
	}
	

	//
	// Returns true/false depending on whether the modifier key was released
	// this frame.  An ambidextrous key is one that only has an effect if the left OR
	// the right modifier is pressed.	
	//
	private static bool GetAmbidextrousModifierKeyUp(KeyCode key)
	{
		if (key == KeyCode.LeftShift || key == KeyCode.RightShift)
		{
			return Input.
					GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift);
		}
		else if (key == KeyCode.LeftControl || key == KeyCode.RightControl)
		{
			return Input.
					GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl);
		}
		else if (key == KeyCode.LeftAlt || key == KeyCode.RightAlt)
		{
			return Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt);
		}
		else if (key == KeyCode.LeftApple || key == KeyCode.RightApple)
		{
			return Input.GetKeyUp(KeyCode.LeftApple) || Input.GetKeyUp(KeyCode.RightApple);
		}
		
		return false;
	}
	
	
	//
	// Uses the Input.GetKey() method of Unity to query key/modifier pairs for active presses.
	// If the key is zero, but not the modifier, it is checked if the modifier was pressed.
	//
	private static bool CheckKey(KeyCode key, KeyCode modifier)
	{
		// Other modifiers may be held as well: Ctrl+Shift+X still matches a Shift+X binding.
		if (key != 0 && modifier != 0) 
		{
			return Input.GetKey(key) && GetAmbidextrousModifierKey(modifier);
		}
		else if (key == 0 && modifier != 0)
		{
			// Covers modifier-only bindings such as MultiSelect.
			return GetAmbidextrousModifierKey(modifier);
		}
		else
		{
			// Here we do not allow the modifier to be down, because we don't want the user
			// to move the map if they have CTRL-a mapped to something else.
			return Input.GetKey(key) && !GetModifierKey();
		}
	}

	
	//
	// Uses the Input.GetKeyDown() method of Unity to query key/modifier pairs for active presses.
	// If the key is zero, but not the modifier, it is checked if the modifier was pressed.
	//
	private static bool CheckKeyDown(KeyCode key, KeyCode modifier)
	{			
		// The key must go down this frame while the modifier is already held. Pressing the
		// modifier after the key does not fire.
		if (key != 0 && modifier != 0) 
		{
			return Input.GetKeyDown(key) && GetAmbidextrousModifierKey(modifier);
		}
		else if (key == 0 && modifier != 0) 
		{
			// Fires on the frame when either side of the modifier goes down.
			return GetAmbidextrousModifierKeyDown(modifier);
		}
		else
		{
			// Here we do not allow the modifier to be down, because we don't want the user
			// to move the map if they have CTRL-a mapped to something else.   
			return Input.GetKeyDown(key) && !GetModifierKey();
		}
	}


	//
	// Uses the Input.GetKeyUp() method of Unity to query key/modifier pairs for active presses.
	// If the key is zero, but not the modifier, it is checked if the modifier was pressed.
	//
	private static bool CheckKeyUp(KeyCode key, KeyCode modifier)
	{
		if (key != 0 && modifier != 0) 
		{
			// If the modifier is released before the key, the combination never reports up.
			return Input.GetKeyUp(key) && GetAmbidextrousModifierKey(modifier);
		}
		else if (key == 0 && modifier != 0) 
		{
			return GetAmbidextrousModifierKeyUp(modifier);
		}
		else
		{
			// Here we do not allow the modifier to be down, because we don't want the user
			// to move the map if they have CTRL-a mapped to something else.
			return Input.GetKeyUp(key) && !GetModifierKey();
		}
	}


	//
	// Public/Static Method:
	// Returns whether the specified key was down "this" frame.
	//
	public static bool GetKey(string keyName)
	{
        // Check for GameSpace first...don't want the MainMenu to check for this
        if (GameSpace.instance != null)
        {
		    // Without a GameSpace, as in the main menu, the keyboardInput gate is skipped.
		    if (!GameSpace.instance.keyboardInput) 
			    return false;
        }
			
		// Not if we're remapping the keys (special case)
		if (catchKey != null) 
			return false;
		
		KeyMapping km;
		bool retval = false;
		// Unknown names return false. The primary is checked first, and the secondary only when
		// the primary does not fire. A slot with both key and modifier zero is skipped.
		if (keyMappings.TryGetValue(keyName, out km))
		{
			// Screen the primary
			if ((km.primaryKey != 0) || (km.primaryModifier != 0))
				retval = CheckKey(km.primaryKey, km.primaryModifier);
			
			// Screen the secondary
			if (!retval)
			{
				if ((km.secondaryKey != 0) || (km.secondaryModifier != 0))
					retval = CheckKey(km.secondaryKey, km.secondaryModifier);
			}
			
			return retval;
		}
		return false;
	}
	
	
	//
	// Public/Static Method:
	// Returns whether the specified key was down "this" frame.
	//
	public static bool GetKeyDown(string keyName)
	{
        // Check for GameSpace first...don't want the MainMenu to check for this
        if (GameSpace.instance != null)
        {
		    if (!GameSpace.instance.keyboardInput) 
			    return false;
        }
			
		// Not if we're remapping the keys (special case)
		if (catchKey != null) 
			return false;
		
		KeyMapping km;
		bool retval = false;
		if (keyMappings.TryGetValue(keyName, out km))
		{
			// Screen the primary
			if ((km.primaryKey != 0) || (km.primaryModifier != 0))
				retval = CheckKeyDown(km.primaryKey, km.primaryModifier);
			
			// Screen the secondary
			if (!retval)
			{
				if ((km.secondaryKey != 0) || (km.secondaryModifier != 0))
					retval = CheckKeyDown(km.secondaryKey, km.secondaryModifier);
			}
			
			return retval;
		}
		return false;
	}

	
	//
	// Public/Static Method:
	// Returns whether the specified key was down "this" frame.
	// This checks only the primary key bound, not the secondary.
	//
	public static bool GetKeyDownPrimary(string keyName)
	{
        // Check for GameSpace first...don't want the MainMenu to check for this
        if (GameSpace.instance != null)
        {
		    if (!GameSpace.instance.keyboardInput) 
			    return false;
        }
			
		// Not if we're remapping the keys (special case)
		if (catchKey != null) 
			return false;
		
		KeyMapping km;
		bool retval = false;
		if (keyMappings.TryGetValue(keyName, out km))
		{
			// Screen the primary
			if ((km.primaryKey != 0) || (km.primaryModifier != 0))
				retval = CheckKeyDown(km.primaryKey, km.primaryModifier);
			
			return retval;
		}
		return false;
	}
	
	
	//
	// Public/Static Method:
	// Returns whether the specified key was down "this" frame.
	// This checks only the secondary key bound, not the primary key.
	//
	public static bool GetKeyDownSecondary(string keyName)
	{
        // Check for GameSpace first...don't want the MainMenu to check for this
        if (GameSpace.instance != null)
        {
		    if (!GameSpace.instance.keyboardInput) 
			    return false;
        }
			
		// Not if we're remapping the keys (special case)
		if (catchKey != null) 
			return false;
		
		KeyMapping km;
		bool retval = false;
		if (keyMappings.TryGetValue(keyName, out km))
		{
			// Screen the secondary
			if ((km.secondaryKey != 0) || (km.secondaryModifier != 0))
				retval = CheckKeyDown(km.secondaryKey, km.secondaryModifier);
			
			return retval;
		}
		return false;
	}
	
	
	//
	// Public/Static Method:
	// Returns true if the key was pressed and released.
	//
	public static bool GetKeyUp(string keyName)
	{
        // Check for GameSpace first...don't want the MainMenu to check for this
        if (GameSpace.instance != null)
        {
		    if (!GameSpace.instance.keyboardInput) 
			    return false;
        }
			
		// Not if we're remapping the keys (special case)
		if (catchKey != null) 
			return false;
		
		KeyMapping km;
		bool retval = false;
		if (keyMappings.TryGetValue(keyName, out km))
		{
			// Screen the primary
			if ((km.primaryKey != 0) || (km.primaryModifier != 0))
				retval = CheckKeyUp(km.primaryKey, km.primaryModifier);
			
			// Screen the secondary
			if (!retval)
			{
				if ((km.secondaryKey != 0) || (km.secondaryModifier != 0))
					retval = CheckKeyUp(km.secondaryKey, km.secondaryModifier);
			}
			
			return retval;
		}
		return false;
	}
	
	
	//
	// Public/Static Method:
	// Sets the primary keymapping for the specified input key.
	// If the keyMapping doesn't exist, it's created.
	//
	public static void SetKeyMappingPrimary(string keyName, KeyCode primaryKey, KeyCode primaryModifier)
	{
		KeyMapping km;
		// An existing mapping is changed in place and keeps its secondary slot. Anything holding
		// the same KeyMapping object sees the change.
		if (!keyMappings.TryGetValue(keyName, out km))
			km = new KeyMapping();
		
		km.primaryKey = primaryKey;
		km.primaryModifier = primaryModifier;
		
		keyMappings[keyName] = km;
	}

	
	//
	// Public/Static Method:
	// Sets the secondary keymapping for the specified input key.
	// If the keyMapping doesn't exist, it's created.
	//
	public static void SetKeyMappingSecondary(string keyName, KeyCode secondaryKey, KeyCode secondaryModifier)
	{
		KeyMapping km;
		if (!keyMappings.TryGetValue(keyName, out km))
			km = new KeyMapping();
		
		km.secondaryKey = secondaryKey;
		km.secondaryModifier = secondaryModifier;
		
		keyMappings[keyName] = km;
	}

	
	//
	// Public/Static Method:
	// Convenience that maps a keySequence to a specific key/modifier for primary and secondary.
	//
	public static void SetKeyMapping(string keyName, KeyCode primaryKey, KeyCode primaryModifier,
    		KeyCode secondaryKey, KeyCode secondaryModifier)
	{
		SetKeyMappingPrimary(keyName, primaryKey, primaryModifier);
		SetKeyMappingSecondary(keyName, secondaryKey, secondaryModifier);
	}

	
	//
	// Public/Static Method:
	// Returns the key mapping.
	//
	public static KeyMapping GetKeyMapping(string keyName)
	{
		KeyMapping km;
		if (keyMappings.TryGetValue(keyName, out km))
		{
			return km;
		}
		return null;
	}
	
	
	//
	// Public/Static Method:
	// Removes a specific key/modifier combination from the primary.
	// Resets the mapping.
	//
	public static void RemovePrimaryKeyMappingByKey(string keyName, KeyCode key, KeyCode modifier)
	{
		// Clears this binding from every primary slot that has it, including keyName's own, so
		// callers set the new binding afterwards. With contextSensitive on, context-related
		// actions keep the binding. For example, binding Pause to Alpha1 clears the Alpha1
		// primaries of BuildCollector, BuildPulseCannon and BuildForge. Binding BuildCollector to
		// Alpha1 clears neither of the other two. Passing 0/0 only matches slots that are already
		// unbound.
		foreach(KeyValuePair<String, KeyMapping> kvp in keyMappings)
		{
			if (kvp.Value.primaryKey == key && kvp.Value.primaryModifier == modifier)
			{
				if (!contextSensitive || !AreContextRelated(keyName, kvp.Key))
				{
					// Only the mapping objects change, not the dictionary, so writing inside the
					// foreach is allowed.
					kvp.Value.primaryKey = 0;
					kvp.Value.primaryModifier = 0;
				}
			}
		}
	}
	
	
	//
	// Public/Static Method:
	// Removes a specific key/modifier combination from the secondary.
	// Resets the mapping.
	//	
	public static void RemoveSecondaryKeyMappingByKey(String keyName, KeyCode key, KeyCode modifier)
	{
		// Secondary bindings are cleared from every action, whatever contextSensitive is set to.
		foreach(KeyValuePair<String, KeyMapping> kvp in keyMappings)
		{
			if (kvp.Value.secondaryKey == key && kvp.Value.secondaryModifier == modifier)
			{
				kvp.Value.secondaryKey = 0;
				kvp.Value.secondaryModifier = 0;
			}
		}
	}
	
	
	//
	// Public/Static Method:
	// Gets the keyName whose primary or secondary binding matches key/modifier.
	//
	public static string GetKeyNameFromKey(KeyCode key, KeyCode modifier, bool secondaryOnly = false)
	{
		// Returns the first match in dictionary enumeration order, so when several actions hold
		// the binding, which one comes back is not fixed. 0/0 matches any unbound slot.
		foreach(KeyValuePair<String, KeyMapping> kvp in keyMappings)
		{
			if (secondaryOnly) 
			{
				if (kvp.Value.secondaryKey == key && kvp.Value.secondaryModifier == modifier)
				{
					return kvp.Key;
				}
			}
			else
			{
				if ((kvp.Value.primaryKey == key && kvp.Value.primaryModifier == modifier) ||
					(kvp.Value.secondaryKey == key && kvp.Value.secondaryModifier == modifier))
				{
					return kvp.Key;
				}
			}
		}
		
		return null;
	}
	
	
	//
	// Public/Static Method:
	// A helper function to determine if two given keyNames are context related (ie: they
	// can use the same primary keyboard binding, possibly dependent on where the cursor is
	// at the time.
	//
	public static bool AreContextRelated(String key1, String key2)
	{
		// Each pair is listed in both orders so the result does not depend on argument order, and
		// a new pair needs both lines. These are the groups that share digit keys in DefaultData,
		// such as Collector, PulseCannon and Forge on Alpha1. Null arguments give false.
		if (key1 == "BuildCollector" && (key2 == "BuildPulseCannon" || key2 == "BuildForge")) return true;
		if (key1 == "BuildRelay" && (key2 == "BuildMortar" || key2 == "BuildBertha")) return true;
		if (key1 == "BuildReactor" && (key2 == "BuildStrafer" || key2 == "BuildThor")) return true;
		if (key1 == "BuildShield" && key2 == "BuildBomber") return true;
		if (key1 == "BuildOreMine" && key2 == "BuildNullifier") return true;
		if (key1 == "BuildSiphon" && key2 == "BuildSprayer") return true;
		if (key1 == "BuildTerp" && key2 == "BuildBeam") return true;
		if (key1 == "BuildGuppy" && key2 == "BuildSniper") return true;
		if (key1 == "BuildPulseCannon" && (key2 == "BuildCollector" || key2 == "BuildForge")) return true;
		if (key1 == "BuildMortar" && (key2 == "BuildRelay" || key2 == "BuildBertha")) return true;
		if (key1 == "BuildStrafer" && (key2 == "BuildReactor" || key2 == "BuildThor")) return true;
		if (key1 == "BuildBomber" && key2 == "BuildShield") return true;
		if (key1 == "BuildNullifier" && key2 == "BuildOreMine") return true;
		if (key1 == "BuildSprayer" && key2 == "BuildSiphon") return true;
		if (key1 == "BuildBeam" && key2 == "BuildTerp") return true;
		if (key1 == "BuildSniper" && key2 == "BuildGuppy") return true;
		if (key1 == "BuildForge" && (key2 == "BuildCollector" || key2 == "BuildPulseCannon")) return true;
		if (key1 == "BuildBertha" && (key2 == "BuildRelay" || key2 == "BuildMortar")) return true;
		if (key1 == "BuildThor" && (key2 == "BuildReactor" || key2 == "BuildStrafer")) return true;
		
		return false;
	}
	
	
	//
	// A Helper function to get the text that should be displayed for a modifier key.	
	//
	private static string GetModifierText(KeyCode kc)
	{
		if (kc == KeyCode.LeftShift || kc == KeyCode.RightShift) return "SHIFT";
		if (kc == KeyCode.LeftControl || kc == KeyCode.RightControl) return "CTRL";
		if (kc == KeyCode.LeftAlt || kc == KeyCode.RightAlt) return "ALT";
		if (kc == KeyCode.LeftApple || kc == KeyCode.RightApple) return "APPLE";
		// Reached when a non-modifier is stored as a modifier, for example through saved settings.
		return "INVALID";
	}
	
	
	//
	// A static method that returns the formatted text (modifier-key) that represents the
	// given keyCode and modifier pair.
	//
	public static string GetKeyText(KeyCode modifier, KeyCode key)
	{
		// The modifier comes first: (LeftShift, X) gives "SHIFT-X", (LeftShift, 0) gives "SHIFT",
		// and 0/0 gives an empty string.
		string ret = string.Empty;
		if (modifier != 0)
		{
			ret += GetModifierText(modifier);
			if (key != 0)
				ret += "-";
		}
		if (key != 0)
		{
			ret += key.ToString();
		}
		return ret;
	}
	
	
	//
	// This is the Monobehavior method - every game tick - that
	// detects what key is being held down the very instant that
	// we are in an active "press" of a key.
	//
	private void OnGUI()
	{		
		// Only the instance on the object named KeyCatcherPanel captures keys. OnGUI runs several
		// times a frame, once per GUI event, so everything in here must tolerate being repeated.
		if (catchKey != null && transform.name == "KeyCatcherPanel")
		{
			// Modifiers are polled directly, since a key event does not report
			// a modifier that is already held down on its own.
			if (Input.GetKey(KeyCode.LeftShift) && caughtModifier != KeyCode.LeftShift)
			{	
				// The inequality guard is needed because Shift is polled while held: without it,
				// every later call would reset a key just caught with Shift. Control and Alt use
				// GetKeyDown, which is true only in the frame they are pressed.
				caughtModifier = KeyCode.LeftShift;
				caughtKey = 0;
			}
			else if (Input.GetKey(KeyCode.RightShift) && caughtModifier != KeyCode.RightShift)
			{	
				caughtModifier = KeyCode.RightShift;
				caughtKey = 0;
			}
			else if (Input.GetKeyDown(KeyCode.LeftControl))
			{	
				caughtModifier = KeyCode.LeftControl;
				caughtKey = 0;
			}
			else if (Input.GetKeyDown(KeyCode.RightControl))
			{	
				caughtModifier = KeyCode.RightControl;
				caughtKey = 0;
			}
			else if (Input.GetKeyDown(KeyCode.LeftAlt))
			{	
				caughtModifier = KeyCode.LeftAlt;
				caughtKey = 0;
			}
			else if (Input.GetKeyDown(KeyCode.RightAlt))
			{	
				caughtModifier = KeyCode.RightAlt;
				caughtKey = 0;
			}
		
        	Event e = Event.current;
			
			// Character events arrive as KeyDown with keyCode None and are ignored here. Modifier
			// keys are handled above and never stored as caughtKey.
			if (e.isKey 
				&& e.type == EventType.KeyDown 
				&& e.keyCode != KeyCode.None
				&& !IsModifierKey(e.keyCode))
			{
                caughtKey = e.keyCode;
				
				// The modifier is read at the moment the key is pressed. Only Shift, Control and
				// Alt are checked, in that order, so Ctrl+Shift+X records Shift.
				if (Input.GetKey(KeyCode.LeftShift))
				{
					caughtModifier = KeyCode.LeftShift;
				}
				else if (Input.GetKey(KeyCode.RightShift))
				{
					caughtModifier = KeyCode.RightShift;
				}
				else if (Input.GetKey(KeyCode.LeftControl))
				{
					caughtModifier = KeyCode.LeftControl;
				}
				else if (Input.GetKey(KeyCode.RightControl))
				{
					caughtModifier = KeyCode.RightControl;
				}
				else if (Input.GetKey(KeyCode.LeftAlt))
				{
					caughtModifier = KeyCode.LeftAlt;
				}
				else if (Input.GetKey(KeyCode.RightAlt))
				{
					caughtModifier = KeyCode.RightAlt;
				}
				else
				{
					caughtModifier = KeyCode.None;
				}
			}
			
			// The labels change only once something has been caught; until then the
			// current-binding text set in OnPress stays.
			if (caughtKey != 0 || caughtModifier != 0)
			{
                UberFind.Find("UI Root (2D)", "KeyCatcherNewLabel").GetComponent<UILabel>().text =
						"New Key Binding: " + GetKeyText(caughtModifier, caughtKey);
				
				String alreadyBoundKeyName = null;
				if (contextSensitive)
				{
					alreadyBoundKeyName = GetKeyNameFromKey(caughtKey, caughtModifier, true);
					// LOGIC: We want to allow already bound secondary key binds to be allowed, 
					// because they will be overriden anyway (unless this secondary key is already
					// bound explicitly as a primary key, which would be an error unless they were
					// context sensitive).
					if (alreadyBoundKeyName == null)
					{
						// LOGIC: We want to allow already bound primary key bindings to pass, too, so
						// that we don't end up in a situation where the caught key can't be reassigned
						// in order to resolve the conflict.
						alreadyBoundKeyName = GetKeyNameFromKey(caughtKey, caughtModifier, false);
						// AreContextRelated gives false for a null name, so when nothing matched
						// this stays null.
						if (AreContextRelated(catchKey, alreadyBoundKeyName))
						{
							alreadyBoundKeyName = null;
						}
					}
				}
				else
				{
					// Non-context sensitive primary and secondary key bindings MUST be unique, amongst
					// themselves.
					alreadyBoundKeyName = GetKeyNameFromKey(caughtKey, caughtModifier, false);
				}
				
				// LOGIC: A key may overwrite itself.
				if (alreadyBoundKeyName == catchKey)
				{
					alreadyBoundKeyName = null;
				}
				
				// The warning does not block Apply.
				UberFind.Find("UI Root (2D)", "KeyCatcherDuplicateLabel").GetComponent<UILabel>().text =
						alreadyBoundKeyName == null ? String.Empty : "KEY ALREADY USED BY: " + alreadyBoundKeyName;
			}
		}
	}
	
	
	//
	// Setting this property shows the key catcher panel (when a keyName is given)
	// or hides it (when null), and resets the caught key.
	//
	private static String catchKey
	{
		get
		{
			return _catchKey;
		}
		set
		{
			_catchKey = value;
			
			GameObject go = UberFind.Find("UI Root (2D)", "KeyCatcherPanel");
			
			Vector3 localPos = go.transform.localPosition;
			if (_catchKey != null)
			{
				localPos.x = 0.0f;
			}
			else
			{
				// Moves the panel out of view; the object itself stays active.
				localPos.x = -10000.0f;
			}
			
			go.transform.localPosition = localPos;
			
			// Also reset the catching information regardless
			caughtKey = 0;
			caughtModifier = 0;
		}
	}
	
	
	//
	// Monobehavior and EventDelegate method to capture GUI button pushes.
	//
	public void OnPress(bool isDown)
    {
        // Buttons are told apart by the name of the last object hit.
        String name = UICamera.lastHit.transform.name;
        if (isDown)
        {
			if (name == "PrimaryButton" || name == "SecondaryButton")
			{
				// The row is identified by the button's parent name, which must be a key of
				// guiToKeyNameMapping.
				String key = UICamera.lastHit.transform.parent.name;
				if (key != null)
				{
					String s;
					// Every value of guiToKeyNameMapping must exist in keyMappings, which
					// DefaultData ensures; the indexer below throws otherwise.
					if (guiToKeyNameMapping.TryGetValue(key, out s))
					{
                        // Assign static fields to screen opening
						catchKey = s;
                        catchKeySecondary = (name == "SecondaryButton");

						// Get the current binding
						KeyMapping km = keyMappings[s];
						KeyCode m = km.primaryModifier;
						KeyCode k = km.primaryKey;
						if (catchKeySecondary)
						{
							m = km.secondaryModifier;
							k = km.secondaryKey;
						}

						// Set the text displayed
						UberFind.Find("UI Root (2D)", "KeyCatcherNewLabel").GetComponent<UILabel>().text =
								"Key Binding: " + GetKeyText(m, k);

                        // Clear out the duplicate text
                        UberFind.Find("UI Root (2D)", "KeyCatcherDuplicateLabel").GetComponent<UILabel>().text =
								String.Empty;
					}
				}
				
			}
			else if (name == "KeyCatcherApplyButton")
			{
				// Remove runs before Set because catchKey is never context-related to itself, so
				// removing after setting would clear the binding just made. If nothing was caught,
				// 0/0 is applied and the slot becomes unbound.
				if (catchKey != null)
				{
					// Remove it from any actions that share it
					if (!catchKeySecondary)
					{
						RemovePrimaryKeyMappingByKey(catchKey, caughtKey, caughtModifier);
						SetKeyMappingPrimary(catchKey, caughtKey, caughtModifier);
					}
					else
					{
						RemoveSecondaryKeyMappingByKey(catchKey, caughtKey, caughtModifier);
						SetKeyMappingSecondary(catchKey, caughtKey, caughtModifier);
					}
				}
				
				// Hides the panel and resets caughtKey and caughtModifier; catchKeySecondary must
				// be reset separately.
				catchKey = null;
				catchKeySecondary = false;
				
				// Redraws and then saves; Write persists every setting, not only this binding.
				SetGUI();
				
				// Write the new key mappings
		        Write();
			}
			else if (name == "KeyCatcherCancelButton")
			{
				catchKey = null;
				catchKeySecondary = false;
				SetGUI();
			}
			else if (name == "KeyCatcherClearButton")
			{
				// Leaves the panel open, and applying now unbinds the slot.
				caughtKey = 0;
				caughtModifier = 0;
				
                UberFind.Find("UI Root (2D)", "KeyCatcherNewLabel").GetComponent<UILabel>().text =
						"New Key Binding: " + GetKeyText(caughtModifier, caughtKey);				
			}
			else if (name == "KeyMappingsSaveToFile")
			{
				
			}
			else if (name == "KeyMappingsResetButton")
			{
				// DefaultData overwrites only the actions it lists, so entries for other names
				// loaded earlier remain.
				DefaultData();
				SetGUI();
		        Write();
			}
		}
    }


    private String PadString(String s, int len)
    {
        if (s.Length < len)
        {
            String s2 = s;
            for(int i = 0; i < len - s.Length; i++)
                s2 += " ";
            return s2;
        }
        return s;
    }
	
	
	//
	// Called by the Unity GUI when the mouse buttons checkboxes are checked.
	//
	public void OnRightNoneCheck(bool c)
	{
		// A checkbox group also reports the box being cleared, with false. Only the true call
		// acts, and SetGUI then re-syncs all three boxes.
		if (c)
		{
            rightClick = MouseAction.None;
            SetGUI();
			Write();
		}
	}

	public void OnRightCancelsCheck(bool c)
	{
		if (c)
		{
			rightClick = MouseAction.Cancels;
            SetGUI();
			Write();
		}
	}
	
	public void OnRightMovesCheck(bool c)
	{
		if (c)
		{
            rightClick = MouseAction.MovesMap;
            SetGUI();
			Write();
		}
	}
	

	public void OnMiddleNoneCheck(bool c)
	{
		if (c)
		{
            middleClick = MouseAction.None;
            SetGUI();
			Write();
		}
	}

	public void OnMiddleCancelsCheck(bool c)
	{
		if (c)
		{
			middleClick = MouseAction.Cancels;
            SetGUI();
			Write();
		}
	}
	
	public void OnMiddleMovesCheck(bool c)
	{
		if (c)
		{
            middleClick = MouseAction.MovesMap;
            SetGUI();
			Write();
		}
	}

	
	public void OnMiddleScrollCheck(bool c)
	{
		middleScroll = c;
        SetGUI();
		Write();
	}
	
	public void OnContextSensitiveCheck(bool c)
	{
		contextSensitive = c;
        SetGUI();
		Write();		
	}

    private static float keyboardScroll = 0.5f;
    private static float bumpScroll = 0.5f;

	/// <summary>
	/// The slider value 0..1 is multiplied by 32 and truncated: 0.5 gives 16, 1 gives 32, and 0.99
	/// gives 31.
	/// </summary>
	public static int keyboardScrollValue { get { return (int)((keyboardScroll * 32.0f)); } }
	public static int bumpScrollValue { get { return(int)((bumpScroll * 32.0f)); } }

    public void OnKeyboardSliderChange(float v)
    {
        keyboardScroll = v;
        SetGUI();
        Write();
    }

    public void OnBumpSliderChange(float v)
    {
        bumpScroll = v;
        SetGUI();
        Write();
    }


	//
	// Reads the default data, then loads up the data saved in PlayerPrefs.
	//
	public static void Read()
	{
		// Defaults are set first, so actions missing from the stored XML keep their default
		// bindings while stored entries overwrite theirs. An empty or missing entry leaves the
		// defaults, and unparsable XML is logged with the defaults left standing.
		DefaultData();
		
		String all;
		try
		{
			all = PlayerPrefs.GetString("InputManager.xml");
		}
		catch(Exception)
		{
	        all = null;
		}
		
		if (all != null && all != String.Empty)
		{
			XmlDocument doc;
			try
			{
				doc = new XmlDocument();
				// With no resolver, no external entity or DTD is fetched while parsing.
				doc.XmlResolver = null;
				doc.LoadXml(all);
			}
			catch (Exception e) { Debug.Log(e.StackTrace); return; }

			XmlNode managerNode = doc.SelectSingleNode("/InputManager");
			XmlNode keysNode = doc.SelectSingleNode("/InputManager/Keys");

			rightClick = (MouseAction)(MouseAction)Enum.ToObject(typeof(MouseAction), XMLHelper.ReadIntNode(managerNode, "rightClick"));
			middleClick = (MouseAction)(MouseAction)Enum.ToObject(typeof(MouseAction), XMLHelper.ReadIntNode(managerNode, "middleClick"));
			middleScroll = XMLHelper.ReadBoolNode(managerNode, "middleScroll");
			contextSensitive = XMLHelper.ReadBoolNode(managerNode, "contextSensitive");
			keyboardScroll = XMLHelper.ReadFloatNode(managerNode, "keyboardScroll");
			bumpScroll = XMLHelper.ReadFloatNode(managerNode, "bumpScroll");
			
			// Many Nodes
			foreach(XmlNode node in keysNode.ChildNodes)
			{
				String key = node.Name;
                
				// Enum.ToObject accepts any integer, so an unknown stored code passes through
				// unchanged.
				KeyCode primaryKey = (KeyCode)(KeyCode)Enum.ToObject(typeof(KeyCode), XMLHelper.ReadIntNode(node, "primaryKey"));
				KeyCode primaryModifier = (KeyCode)(KeyCode)Enum.ToObject(typeof(KeyCode), XMLHelper.ReadIntNode(node, "primaryModifier"));
    			KeyCode secondaryKey = (KeyCode)(KeyCode)Enum.ToObject(typeof(KeyCode), XMLHelper.ReadIntNode(node, "secondaryKey"));
				KeyCode secondaryModifier = (KeyCode)(KeyCode)Enum.ToObject(typeof(KeyCode), XMLHelper.ReadIntNode(node, "secondaryModifier"));
				
				SetKeyMappingPrimary(key, primaryKey, primaryModifier);
				SetKeyMappingSecondary(key, secondaryKey, secondaryModifier);
			}
		}

	}
	

	//
	// Writes the data to the PlayerPrefs.
	//
	public static void Write()
	{
        // Everything goes into one PlayerPrefs string under the key "InputManager.xml"; no file is
        // written.
        XmlDocument doc = new XmlDocument();
		XmlElement managerNode = doc.CreateElement("InputManager");
		doc.AppendChild(managerNode);

		XMLHelper.WriteNode(managerNode, "rightClick", (int)rightClick);
		XMLHelper.WriteNode(managerNode, "middleClick", (int)middleClick);
		XMLHelper.WriteNode(managerNode, "middleScroll", middleScroll);
		XMLHelper.WriteNode(managerNode, "contextSensitive", contextSensitive);
		XMLHelper.WriteNode(managerNode, "keyboardScroll", keyboardScroll);
		XMLHelper.WriteNode(managerNode, "bumpScroll", bumpScroll);
		
		XmlElement keysNode = XMLHelper.WriteNode(managerNode, "Keys");
		foreach(KeyValuePair<String, KeyMapping> kvp in keyMappings)
		{
			// The action name becomes the element name, so action names must be valid XML names.
			XmlElement node = XMLHelper.WriteNode(keysNode, kvp.Key);
			XMLHelper.WriteNode(node, "primaryKey", (int)kvp.Value.primaryKey);
			XMLHelper.WriteNode(node, "primaryModifier", (int)kvp.Value.primaryModifier);
			XMLHelper.WriteNode(node, "secondaryKey", (int)kvp.Value.secondaryKey);
			XMLHelper.WriteNode(node, "secondaryModifier", (int)kvp.Value.secondaryModifier);
		}

		StringWriter sw = new StringWriter();
        doc.Save(sw);
		String all = sw.ToString();

		try
		{
			PlayerPrefs.SetString("InputManager.xml", all);
		}
		catch (Exception e) { Debug.Log(e.StackTrace); }
	}

	
	//
	// Sets the defaults for the data.
	//
	private static void DefaultData()
	{
		// Mouse data
		rightClick = MouseAction.MovesMap;
		middleClick = MouseAction.None;
		middleScroll = true;
		contextSensitive = true;

        // Bump/Key Scrolling
        keyboardScroll = 0.5f;
        bumpScroll = 0.5f;

		// Keyboard data
		SetKeyMapping("MoveMapUp", KeyCode.W, KeyCode.None, KeyCode.UpArrow, KeyCode.None);
		SetKeyMapping("MoveMapDown", KeyCode.S, KeyCode.None, KeyCode.DownArrow, KeyCode.None);
		SetKeyMapping("MoveMapRight", KeyCode.D, KeyCode.None, KeyCode.RightArrow, KeyCode.None);
		SetKeyMapping("MoveMapLeft", KeyCode.A, KeyCode.None, KeyCode.LeftArrow, KeyCode.None);
		SetKeyMapping("ZoomMapIn", KeyCode.Q, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("ZoomMapOut", KeyCode.Z, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("Pause", KeyCode.P, KeyCode.None, KeyCode.Tab, KeyCode.None);
		SetKeyMapping("OK", KeyCode.Return, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("Cancel", KeyCode.Escape, KeyCode.None, KeyCode.Space, KeyCode.None);
		SetKeyMapping("SingleStep", KeyCode.N, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("IncreaseSpeed", KeyCode.Equals, KeyCode.None, KeyCode.Equals, KeyCode.LeftShift);
		SetKeyMapping("DecreaseSpeed", KeyCode.Minus, KeyCode.None, KeyCode.Minus, KeyCode.LeftShift);
		SetKeyMapping("TerraformButton", KeyCode.G, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("ForgeButton", KeyCode.F, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("MapInfo", KeyCode.Backslash, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("Mute", KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("FormationMove", KeyCode.M, KeyCode.None, KeyCode.None, KeyCode.None);
		// This is a modifier-only binding.
		SetKeyMapping("MultiSelect", KeyCode.None, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectSimilar", KeyCode.O, KeyCode.None, KeyCode.A, KeyCode.LeftShift);
		SetKeyMapping("Destroy", KeyCode.X, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("Deactivate", KeyCode.C, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("Disarm", KeyCode.V, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("StopResupply", KeyCode.B, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("SetBrushToTerrain", KeyCode.T, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("Screenshot", KeyCode.F12, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("MapScreenshot", KeyCode.F11, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("QuickSave", KeyCode.C, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("QuickLoad", KeyCode.V, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("ExitGame", KeyCode.End, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowDGrowth", KeyCode.D, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowOpaqueCreeper", KeyCode.O, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowCNInfoPanels", KeyCode.I, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowSoylent", KeyCode.G, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowExplosions", KeyCode.E, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowMist", KeyCode.M, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowAirUnits", KeyCode.F, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("ShowCreeper", KeyCode.C, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("StructureButton", KeyCode.E, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("WeaponsButton", KeyCode.R, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("TitansButton", KeyCode.T, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("OrbitalButton", KeyCode.Y, KeyCode.None, KeyCode.None, KeyCode.None);
		// Build keys share digits in three context-related groups (see AreContextRelated).
		// CreateGroup uses Control and SelectGroup uses Shift on the same digits. The plain-key
		// check refuses to fire while any modifier is held, so those combinations do not also
		// trigger a build.
		SetKeyMapping("BuildCollector", KeyCode.Alpha1, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildRelay", KeyCode.Alpha2, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildReactor", KeyCode.Alpha3, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildShield", KeyCode.Alpha4, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildOreMine", KeyCode.Alpha5, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildSiphon", KeyCode.Alpha6, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildTerp", KeyCode.Alpha7, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildGuppy", KeyCode.Alpha8, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildPulseCannon", KeyCode.Alpha1, KeyCode.None, KeyCode.F1, KeyCode.None);
		SetKeyMapping("BuildMortar", KeyCode.Alpha2, KeyCode.None, KeyCode.F2, KeyCode.None);
		SetKeyMapping("BuildStrafer", KeyCode.Alpha3, KeyCode.None, KeyCode.F3, KeyCode.None);
		SetKeyMapping("BuildBomber", KeyCode.Alpha4, KeyCode.None, KeyCode.F4, KeyCode.None);
		SetKeyMapping("BuildNullifier", KeyCode.Alpha5, KeyCode.None, KeyCode.F5, KeyCode.None);
		SetKeyMapping("BuildSprayer", KeyCode.Alpha6, KeyCode.None, KeyCode.F6, KeyCode.None);
		SetKeyMapping("BuildBeam", KeyCode.Alpha7, KeyCode.None, KeyCode.F7, KeyCode.None);
		SetKeyMapping("BuildSniper", KeyCode.Alpha8, KeyCode.None, KeyCode.F8, KeyCode.None);
		SetKeyMapping("BuildForge", KeyCode.Alpha1, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildBertha", KeyCode.Alpha2, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("BuildThor", KeyCode.Alpha3, KeyCode.None, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup1", KeyCode.Alpha1, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup2", KeyCode.Alpha2, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup3", KeyCode.Alpha3, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup4", KeyCode.Alpha4, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup5", KeyCode.Alpha5, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup6", KeyCode.Alpha6, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup7", KeyCode.Alpha7, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup8", KeyCode.Alpha8, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("CreateGroup9", KeyCode.Alpha9, KeyCode.LeftControl, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup1", KeyCode.Alpha1, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup2", KeyCode.Alpha2, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup3", KeyCode.Alpha3, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup4", KeyCode.Alpha4, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup5", KeyCode.Alpha5, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup6", KeyCode.Alpha6, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup7", KeyCode.Alpha7, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup8", KeyCode.Alpha8, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
		SetKeyMapping("SelectGroup9", KeyCode.Alpha9, KeyCode.LeftShift, KeyCode.None, KeyCode.None);
	}
	
	
	//
	// Method to set the GUI to the static attributes.
	//
	public static void SetGUI()
	{
        UberFind.Find("UI Root (2D)", "RightNoneCheckbox").GetComponent<UICheckbox>().isChecked = (rightClick == InputManager.MouseAction.None);
        UberFind.Find("UI Root (2D)", "RightCancelsCheckbox").GetComponent<UICheckbox>().isChecked = (rightClick == InputManager.MouseAction.Cancels);
        UberFind.Find("UI Root (2D)", "RightMovesCheckbox").GetComponent<UICheckbox>().isChecked = (rightClick == InputManager.MouseAction.MovesMap);

        UberFind.Find("UI Root (2D)", "MiddleNoneCheckbox").GetComponent<UICheckbox>().isChecked = (middleClick == InputManager.MouseAction.None);
        UberFind.Find("UI Root (2D)", "MiddleCancelsCheckbox").GetComponent<UICheckbox>().isChecked = (middleClick == InputManager.MouseAction.Cancels);
        UberFind.Find("UI Root (2D)", "MiddleMovesCheckbox").GetComponent<UICheckbox>().isChecked = (middleClick == InputManager.MouseAction.MovesMap);

        UberFind.Find("UI Root (2D)", "2a_MiddleScrollCheckbox").GetComponent<UICheckbox>().isChecked = middleScroll;
        UberFind.Find("UI Root (2D)", "zcb_ContextSensitiveCheckbox").GetComponent<UICheckbox>().isChecked = contextSensitive;
        
        UberFind.Find("UI Root (2D)", "KeyboardScrollSlider").GetComponent<UISlider>().sliderValue = keyboardScroll;
        UberFind.Find("UI Root (2D)", "BumpScrollSlider").GetComponent<UISlider>().sliderValue = bumpScroll;
        UberFind.Find("UI Root (2D)", "KeyboardScrollLabel").GetComponent<UILabel>().text = keyboardScrollValue.ToString();
        UberFind.Find("UI Root (2D)", "BumpScrollLabel").GetComponent<UILabel>().text = bumpScrollValue.ToString();
		
		foreach(KeyValuePair<String, String> kvp in guiToKeyNameMapping)
		{
			// A mapping row missing from the current UI is skipped, but a name missing from
			// keyMappings throws.
			GameObject page = UberFind.Find("UI Root (2D)", kvp.Key);
			if (page != null) 
			{
				// Get the current binding
				KeyMapping km = keyMappings[kvp.Value];
				KeyCode m = km.primaryModifier;
				KeyCode k = km.primaryKey;
				KeyCode m2 = km.secondaryModifier;
				KeyCode k2 = km.secondaryKey;
				
                page.transform.Find("PrimaryButton").Find("Label").GetComponent<UILabel>().text = GetKeyText(m, k);
                page.transform.Find("SecondaryButton").Find("Label").GetComponent<UILabel>().text = GetKeyText(m2, k2);
			}
		}
	}
}
