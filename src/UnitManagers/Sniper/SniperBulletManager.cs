/*
 * A ShotManager whose save-file root element is named SniperBullet.
 */
using System.Xml;

public class SniperBulletManager : ShotManager {

    public override XmlElement GetXMLRoot(XmlNode doc){
        return XMLHelper.WriteNode(doc, "SniperBullet");
    }
}
