/*
 * Holds a static map from code to name, loaded lazily through SaveGameManager on the first call to
 * GetName or SetName. WriteXML and ReadXML convert the map to and from a DMDNameCache document of
 * kvp elements with k and v children.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class DMDNameCache {

    static bool initialized = false;
    static Dictionary<string, string> data = new Dictionary<string, string>();

    public static string GetName(string code) {
        // The flag is set only after the load call returns, so a load that throws is attempted
        // again on the next call.
        if (!initialized)
        {
            SaveGameManager.LoadDMDNameCache();
            initialized = true;
        }
        if (data == null)
        {
            data = new Dictionary<string, string>();
        }
        if (data.ContainsKey(code))
        {
            return data[code];
        }
        // An unknown code returns null rather than throwing.
        return null;
    }

    /// <summary>
    /// Adds or overwrites the entry; unlike DMDStats.SetData, nothing is saved here.
    /// </summary>
    public static void SetName(string code, string name) {
        if (!initialized)
        {
            SaveGameManager.LoadDMDNameCache();
            initialized = true;
        }
        if (data == null) {
            data = new Dictionary<string, string>();
        }

        data[code] = name;
    }
        	
    /// <summary>
    /// doc must not have a root element yet, since an XmlDocument can hold only one.
    /// </summary>
    public static XmlNode WriteXML(XmlDocument doc) {
        XmlElement node = doc.CreateElement("DMDNameCache");
        doc.AppendChild(node);
        foreach (KeyValuePair<string, string> kvp in data)
        {
            XmlElement node2 = XMLHelper.WriteNode(node, "kvp");
            XMLHelper.WriteNode(node2, "k", kvp.Key);
            XMLHelper.WriteNode(node2, "v", kvp.Value);
        }
        return node;
    }

    /// <summary>
    /// Replaces the whole map; if a key repeats, the last value read wins.
    /// </summary>
    public static void ReadXML(XmlDocument doc) {
        data = new Dictionary<string, string>();
        XmlNode node = doc.SelectSingleNode("/DMDNameCache");
        foreach (XmlNode node2 in node.ChildNodes)
        {
            string key = XMLHelper.ReadStringNode(node2, "k");
            string val = XMLHelper.ReadStringNode(node2, "v");
            data[key] = val;
        }
    }
}
