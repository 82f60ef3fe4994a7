/*
 * Keeps a most-recent-first list of DMDData records, one per code, loaded lazily through
 * SaveGameManager and saved after every SetData. Each record converts to and from XML as a DMDData
 * element with c, t, w and h children, and the list order is kept in both directions.
 */
using System.Collections.Generic;
using System.Xml;

public class DMDStats {
    
	public class DMDData {
        public string code;
		public long playTime;
        public int mapWidth;
        public int mapHeight;

		/// <summary>
		/// The parameterless constructor lets ReadXML create an empty record and then fill it from
		/// XML.
		/// </summary>
		public DMDData() { }
        
		public DMDData(string code, long playTime, int mapWidth, int mapHeight) {
			this.code = code;
			this.playTime = playTime;
			this.mapWidth = mapWidth;
			this.mapHeight = mapHeight;
		}
        
		public XmlElement GetXMLRoot(XmlNode doc) {
			return XMLHelper.WriteNode(doc, "DMDData");
		}
        
		public XmlNode WriteXML(XmlNode doc) {
			XmlElement node = GetXMLRoot(doc);
            XMLHelper.WriteNode(node, "c", code);
            XMLHelper.WriteNode(node, "t", playTime);
            XMLHelper.WriteNode(node, "w", mapWidth);
            XMLHelper.WriteNode(node, "h", mapHeight);
			return node;
		}

		public void ReadXML(XmlNode node) {
            code = XMLHelper.ReadStringNode(node, "c");
            playTime = XMLHelper.ReadLongNode(node, "t");
            mapWidth = XMLHelper.ReadIntNode(node, "w");
            mapHeight = XMLHelper.ReadIntNode(node, "h");
		}
	}

	static bool initialized = false;
    static List<DMDData> data = new List<DMDData>();

    /// <summary>
    /// Moves the record for dd.code to the front: with the list A, B, C, calling SetData(B2) gives
    /// B2, A, C, and a record with a new code is simply added first. Only the first matching record
    /// is removed, and the list is saved at once.
    /// </summary>
    public static void SetData(DMDData dd)
    {
        if (!initialized)
		{
			SaveGameManager.LoadDMDStats();
			initialized = true;
		}
        if (data == null)
        {
            data = new List<DMDData>();
        }

        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].code == dd.code)
            {
                data.RemoveAt(i);
                break;
            }
        }

        data.Insert(0, dd);

        SaveGameManager.SaveDMDStats();
    }

	/// <summary>
	/// Returns the list itself, so callers see later changes and their own changes affect what is
	/// saved.
	/// </summary>
	public static List<DMDData> GetData()
    {
		if (!initialized)
		{
			SaveGameManager.LoadDMDStats();
			initialized = true;
		}
		if (data == null)
		{
			data = new List<DMDData>();
		}
		return data;
	}
	
	public static XmlNode WriteXML(XmlDocument doc) {
		XmlElement node = doc.CreateElement("DMDStats");
		doc.AppendChild(node);
		// The loop variable shadows the static field, which is why the field is written as
		// DMDStats.data.
		foreach (DMDData data in DMDStats.data) {
			data.WriteXML(node);
		}
		return node;
	}
	
	/// <summary>
	/// Every child of the DMDStats root is read as a DMDData, in document order, which keeps the
	/// most-recent-first order.
	/// </summary>
	public static void ReadXML(XmlDocument doc) {
		DMDStats.data = new List<DMDData>();
		XmlNode node = doc.SelectSingleNode("/DMDStats");
		foreach (XmlNode node2 in node.ChildNodes) {
			DMDData data = new DMDData();
			data.ReadXML(node2);
			DMDStats.data.Add(data);
		}
	}
}
