/*
 * Holds static settings shared through class members: creeper amounts and multipliers, flow and
 * update rates, toggles, and one-of-N height, texture and brush flags. It also draws an on-screen
 * "Clear" button on every GUI pass.
 */
using UnityEngine;

public class Menu : MonoBehaviour {

    public static bool clearCreeper;

    public static float creeperAmt = 1;

    public static bool times10 = true;

    public static bool crazyBlasters;

    public static float creeperFlow = 0.08f;

    public static float updateMod = 1;
    public static float updateCount = 1;

    public static bool createParticles = true;
    public static bool fireBlasters = true;

    public static bool removeUnits;

    public static bool times100;

    public static bool gridMode;

    public static bool editMode;

    public static bool height0Bool;
    public static bool height1Bool;
    /// <summary>
    /// The defaults select height option 2, texture 0 and brush 0.
    /// </summary>
    public static bool height2Bool = true;
    public static bool height3Bool;
    public static bool height4Bool;
    public static bool height5Bool;

    public static bool texture0Bool = true;
    public static bool texture1Bool;
    public static bool texture2Bool;
    public static bool texture3Bool;
    public static bool texture4Bool;
    public static bool texture5Bool;
    public static bool texture6Bool;
    public static bool texture7Bool;

    public static bool brush0Bool = true;
    public static bool brush1Bool;
    public static bool brush2Bool;
    public static bool brush3Bool;

    void Awake()
    {
    }

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
    }

    void OnGUI()
    {
        GUI.contentColor = Color.black;

        GUI.contentColor = Color.white;

        // A 60 by 20 button at x 590, one pixel above the bottom edge of the screen.
        if (GUI.Button(new Rect(
            590
           , Screen.height - 20 - 1
           , 60, 20), "Clear"))
        {
            // GUI.Button returns true only on the GUI event that handles the click. The next OnGUI
            // pass resets clearCreeper to false, so it acts as a one-shot signal.
            clearCreeper = true;
        }
        else
        {
            clearCreeper = false;
        }

        double tmpd = Menu.creeperAmt;

        // times10 takes precedence when both multipliers are set. Example: creeperAmt 1 gives tmpd
        // 10, or 100 with only times100 set.
        if (times10)
        {
            tmpd *= 10;
        }
        else if (times100)
        {
            tmpd *= 100;
        }
    }
}
