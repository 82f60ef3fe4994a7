/*
 * A unit whose saved XML goes under a MessageArtifact root element.
 */
using System.Xml;
using UnityEngine;

public class MessageArtifactManager : UnitManager
{
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "MessageArtifact");
	}
}
