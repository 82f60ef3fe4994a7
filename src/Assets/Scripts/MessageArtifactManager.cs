using System.Xml;
using UnityEngine;

// A message artifact placed on a map (its message comes from the CRPL scripts on it).
public class MessageArtifactManager : UnitManager
{
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "MessageArtifact");
	}
}
