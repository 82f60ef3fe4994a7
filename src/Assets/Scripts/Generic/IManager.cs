/*
 * Contract for per-update logic, resetting, and saving and loading through XML.
 */
using System.Xml;

public interface IManager
{
	void GameUpdate();

	void ReadXML(XmlNode node);

	void Reset();

	XmlNode WriteXML(XmlNode doc);
}
