//
// StrafeDrone - Armed flying unit that fires bullets at enemies under its crosshairs.
//
public class StrafeDroneManager : FlyManager, IManager
{
	/// <summary>
	/// Found in Start. EnableWeapons and AreWeaponsEnabled check it for null.
	/// </summary>
	[System.NonSerialized]
	public StrafeGunManager		strafeGunManager;

	//-------------------------------------------------------------------------
	
	public override void Start()
	{	
		// Adjust unique settings for StrafeDrone. Would probably be better set in respective prefabs.
		ATTACK_RADIUS	= 100;
		ROT_SPEED		= 4.0f;
		MOVE_SPEED		= 2.0f;
		MAX_ALTITUDE	= 60.0f;
		SHADOW_DIST		= 60.0f;
		SHADOW_SCALE	= 0.5f;
		SHADOW_ALPHA	= 0.3f;
		
		trailDisplacementAngle		= 30;
		trailDisplacementDistance	= 15;

        base.Start();
		
		// Fetched only after base.Start(), so it is still unset while the base Start runs.
		strafeGunManager = (StrafeGunManager) gameObject.GetComponent(typeof(StrafeGunManager));

		// The glow follows the pad's cached overPZ flag.
		if (landingPadManager.overPZ)
		{
			transform.Find("UnitGlow").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("UnitGlow").gameObject.SetActive(false);
		}
	}

	//-------------------------------------------------------------------------

	protected override bool CanFireWeapons()
	{
		// Firing needs enough ammo for one shot, whose cost is 0.5 normally or 0.125 when the pad
		// is over a power zone.
		return (ammo >= strafeGunManager.FIRE_COST);
	}
	
	//-------------------------------------------------------------------------

	protected override void EnableWeapons(bool enabled)
	{
		if (strafeGunManager != null)
		{
			// Forwards the flag to the gun, whose GameUpdate requires it before firing.
			strafeGunManager.unitEnabled	= enabled;
		}
	}

	//-------------------------------------------------------------------------

	protected override bool AreWeaponsEnabled()
	{
		if (strafeGunManager != null)
		{
			return strafeGunManager.unitEnabled;
		}
		// A drone without a gun reports its weapons as disabled.
		return false;
	}

	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	// SAVE / LOAD FUNCTIONS
	//

	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "StrafeDrone");
	}
}
