/*
 * Writes simple values as the text of new child elements and reads them back, using the invariant
 * culture so numbers look the same on every locale. Floats use the "R" format to round-trip, int
 * arrays become comma lists, and string arrays become repeated "s" children. Readers treat a
 * missing or empty element as 0, false, an empty array or a null string. Base64 conversion and a
 * unit lookup by uid sit beside the XML helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class XMLHelper
{
	private static CultureInfo inv = CultureInfo.InvariantCulture;

	public static XmlElement WriteNode(XmlNode parent, string name)
	{
		// The parent may be the document itself, as for a root, or any node inside it.
		XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
		XmlElement e = doc.CreateElement(name);
		parent.AppendChild(e);
		return e;
	}

	public static XmlElement WriteNode(XmlNode parent, string name, string value)
	{
		XmlElement e = WriteNode(parent, name);
		// A null string is stored as empty text, so it reads back as "" rather than null.
		e.InnerText = value ?? "";
		return e;
	}

	public static XmlElement WriteNode(XmlNode parent, string name, int value)
	{
		return WriteNode(parent, name, value.ToString(inv));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, long value)
	{
		return WriteNode(parent, name, value.ToString(inv));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, float value)
	{
		// "R" keeps enough digits for float.Parse in ReadFloatNode to give back the same value.
		return WriteNode(parent, name, value.ToString("R", inv));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, double value)
	{
		return WriteNode(parent, name, value.ToString("R", inv));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, bool value)
	{
		// bool.ToString gives "True" or "False", and ReadBoolNode compares exactly against "True".
		return WriteNode(parent, name, value.ToString());
	}

	public static XmlElement WriteNode(XmlNode parent, string name, int[] value)
	{
		// A null array writes an empty element, which reads back as an empty array, not null.
		string[] s = new string[value == null ? 0 : value.Length];
		for (int i = 0; i < s.Length; i++)
		{
			s[i] = value[i].ToString(inv);
		}
		return WriteNode(parent, name, string.Join(",", s));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, string[] value)
	{
		XmlElement e = WriteNode(parent, name);
		if (value != null)
		{
			foreach (string s in value)
			{
				// Each string gets its own "s" child, so commas inside a string do no harm.
				WriteNode(e, "s", s);
			}
		}
		return e;
	}

	public static XmlElement WriteNode(XmlNode parent, string name, Color value)
	{
		return WriteNode(parent, name, value.r.ToString("R", inv) + "," + value.g.ToString("R", inv) + "," + value.b.ToString("R", inv) + "," + value.a.ToString("R", inv));
	}

	public static XmlElement WriteNode(XmlNode parent, string name, Vector3 value)
	{
		return WriteNode(parent, name, value.x.ToString("R", inv) + "," + value.y.ToString("R", inv) + "," + value.z.ToString("R", inv));
	}

	// A child by name, or any XPath ("/Game/UnitSettings").
	public static bool NodeExists(XmlNode node, string name)
	{
		// A null node counts as not found.
		return node != null && node.SelectSingleNode(name) != null;
	}

	private static string Text(XmlNode node, string name)
	{
		// The indexer finds only the first direct child element with that name, not an XPath as in
		// NodeExists.
		XmlElement e = node == null ? null : node[name];
		return e == null ? null : e.InnerText;
	}

	public static string ReadStringNode(XmlNode node, string name)
	{
		return Text(node, name);
	}

	public static int ReadIntNode(XmlNode node, string name)
	{
		string s = Text(node, name);
		// Empty or missing text gives 0, while text that is not a number makes int.Parse throw.
		return string.IsNullOrEmpty(s) ? 0 : int.Parse(s, inv);
	}

	public static long ReadLongNode(XmlNode node, string name)
	{
		string s = Text(node, name);
		return string.IsNullOrEmpty(s) ? 0L : long.Parse(s, inv);
	}

	public static float ReadFloatNode(XmlNode node, string name)
	{
		string s = Text(node, name);
		return string.IsNullOrEmpty(s) ? 0f : float.Parse(s, inv);
	}

	public static double ReadDoubleNode(XmlNode node, string name)
	{
		string s = Text(node, name);
		return string.IsNullOrEmpty(s) ? 0.0 : double.Parse(s, inv);
	}

	public static bool ReadBoolNode(XmlNode node, string name)
	{
		// Anything other than exactly "True", including "true" or a missing element, reads as
		// false.
		return Text(node, name) == "True";
	}

	public static int[] ReadIntArrayNode(XmlNode node, string name)
	{
		return GetIntArrayFromCSV(Text(node, name));
	}

	public static string[] ReadStringArrayNode(XmlNode node, string name)
	{
		List<string> list = new List<string>();
		XmlElement e = node == null ? null : node[name];
		if (e != null)
		{
			foreach (XmlNode c in e.ChildNodes)
			{
				if (c is XmlElement)
				{
					// Only element children count, so comments or whitespace between them are
					// skipped.
					list.Add(c.InnerText);
				}
			}
		}
		return list.ToArray();
	}

	private static float[] Floats(XmlNode node, string name)
	{
		string s = Text(node, name);
		if (string.IsNullOrEmpty(s))
		{
			return new float[4];
		}
		string[] p = s.Split(',');
		// The array is padded to four so missing components read as 0: "1,0.5" gives [1, 0.5, 0,
		// 0]. ReadVector3Node ignores the fourth value.
		float[] f = new float[Math.Max(4, p.Length)];
		for (int i = 0; i < p.Length; i++)
		{
			f[i] = float.Parse(p[i], inv);
		}
		return f;
	}

	public static Color ReadColorNode(XmlNode node, string name)
	{
		float[] f = Floats(node, name);
		return new Color(f[0], f[1], f[2], f[3]);
	}

	public static Vector3 ReadVector3Node(XmlNode node, string name)
	{
		float[] f = Floats(node, name);
		return new Vector3(f[0], f[1], f[2]);
	}

	public static int[] GetIntArrayFromCSV(string csv)
	{
		if (string.IsNullOrEmpty(csv))
		{
			return new int[0];
		}
		// Each comma-separated piece must parse: "3,5" gives [3, 5], while an empty piece such as
		// in "3,,5" throws.
		string[] p = csv.Split(',');
		int[] r = new int[p.Length];
		for (int i = 0; i < p.Length; i++)
		{
			r[i] = int.Parse(p[i], inv);
		}
		return r;
	}

	public static string EncodeByteArrayTo64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	public static byte[] DecodeByteArrayFrom64(string s)
	{
		return Convert.FromBase64String(s);
	}

	public static UnitManager GetUnitByUID(int uid)
	{
		UnitManager um;
		// Null when there is no GameSpace instance or UID table, or the uid is not in it.
		if (GameSpace.instance != null && GameSpace.instance.unitUIDTable != null && GameSpace.instance.unitUIDTable.TryGetValue(uid, out um))
		{
			return um;
		}
		return null;
	}
}
