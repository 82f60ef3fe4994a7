using System.Xml;

// What the fixed-step loop updates and the save writes and reads: every unit (UnitManager) and the parts its managers list holds.
public interface IManager
{
	void GameUpdate();

	void ReadXML(XmlNode node);

	void Reset();

	XmlNode WriteXML(XmlNode doc);
}
