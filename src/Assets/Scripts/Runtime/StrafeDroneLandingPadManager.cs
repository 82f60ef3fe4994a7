/// <summary>
/// Landing pad for strafe drones. It sets its build cost and a zero ammo request threshold before
/// the base Awake, then turns on autoLaunch after it. It supplies the name StrafeDrone and its own
/// XML root.
/// </summary>
public class StrafeDroneLandingPadManager : LandingPadManager
{
	//-------------------------------------------------------------------------
	
	public override void Awake()
	{
		BUILD_COST					= UnitSettings.GetUnitCost(UnitSettings.UNIT_STRAFERPAD, 0);
		
		AMMO_REQUEST_THRESHOLD		= 0.0f;
        
        base.Awake();

		// Set after base.Awake() returns, so whatever the base Awake did to autoLaunch is
		// overridden.
		autoLaunch					= true;
	}

	//-------------------------------------------------------------------------

	public override string GetUnitName()
	{
		return "StrafeDrone";
	}

	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	// SAVE / LOAD FUNCTIONS
	//
	
	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "StrafeDroneLandingPad");
	}	
}
