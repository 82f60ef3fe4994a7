/// <summary>
/// Strafe bullet shot that sets aeBlocks after the base Awake and saves under its own XML root.
/// </summary>
public class StrafeBulletManager : ShotManager
{
	//-------------------------------------------------------------------------
	
	public override void Awake()
	{
		base.Awake();
		
		aeBlocks		= true;
	}
	
	public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "StrafeBullet");
	}
}
