/*
 * Keeps eight slots, each an optional texture and an optional name, and writes or reads them as
 * elements of an XML document. Both lists are pre-filled with null, so indices 0 to 7 are valid
 * from construction. ReadXML decodes stored images through SetCharacterImage, which destroys any
 * texture already in the slot first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CustomCharacters {
	
	private List<Texture2D> customCharacterImages;
	
	private List<string> customCharacterNames;
	
	public CustomCharacters () {
		customCharacterImages = new List<Texture2D>(8);
		customCharacterNames = new List<string>(8);
		for (int i = 0; i < 8; i++) {
			customCharacterImages.Add(null);
			customCharacterNames.Add(null);
		}
	}
	
	public bool LoadCharacterImage (int imageNumber, string fileName) {
		return false;
	}
	
	public Texture2D GetCharacterImage(int imageNumber) {
		return customCharacterImages[imageNumber];
	}
	
	public List<Texture2D> GetCharacterImages () {
		return customCharacterImages;
	}
	
	public void RemoveCharacterImage(int imageNumber) {
		SetCharacterImage(imageNumber, null);
	}
	
	/// <summary>
	/// Null data empties the slot. Otherwise LoadImage resizes the 2 by 2 placeholder to the
	/// decoded image, with mipmaps.
	/// </summary>
	private void SetCharacterImage(int imageNumber, byte[] data) {

		if (customCharacterImages[imageNumber] != null) {
			GameObject.Destroy(customCharacterImages[imageNumber]);
			Resources.UnloadUnusedAssets();
		}

		Texture2D texture = null;
		if (data != null) {
			texture = new Texture2D(2,2, TextureFormat.ARGB32, true);
			if (texture.LoadImage(data)) {
				customCharacterImages[imageNumber] = texture;
			}		
		} else {
			customCharacterImages[imageNumber] = null;
		}

	}
	
	/// <summary>
	/// Returns a list of strings representing the character names
	/// </summary>
	/// <returns>
	/// The character names.
	/// </returns>
	public List<string> GetCharacterNames () {
		return customCharacterNames;
	}
	
	public string GetCharacterName (int num) {
		return customCharacterNames [num];
	}
	
	public void SetCharacterName (int num, string name) {
		customCharacterNames [num] = name;
	}
	
	public void RemoveCharacterName (int num) {
		SetCharacterName(num, null);
	}
	
	/// <summary>
	/// Writes a cc element holding the PNG bytes passed through XMLHelper.EncodeByteArrayTo64 and a
	/// ccn element holding the name, each suffixed by slot index; empty entries write nothing.
	/// </summary>
	public void WriteXML(XmlNode doc) {
		XmlElement node = XMLHelper.WriteNode(doc, "CustomCharacters");
		for (int i = 0; i < customCharacterImages.Count; i++) {
			if (customCharacterImages[i] != null) {
				XMLHelper.WriteNode(node, "cc" + i, XMLHelper.EncodeByteArrayTo64(customCharacterImages[i].EncodeToPNG()));
			}
			if (customCharacterNames[i] != null) {
				XMLHelper.WriteNode(node, "ccn" + i, customCharacterNames[i]);
			}
		}
	}
	
	public void ReadXML(XmlNode node) {
		// The absolute XPath searches from the document root whatever node is passed; slots
		// without stored elements keep their current values.
		XmlNode n = node.SelectSingleNode("/Game/CustomCharacters");

		if (n != null) {
			for (int i = 0; i < customCharacterImages.Count; i++) {
				if (XMLHelper.NodeExists(n, "cc" + i)) {
					byte[] data = XMLHelper.DecodeByteArrayFrom64(XMLHelper.ReadStringNode(n, "cc" + i));
					SetCharacterImage(i, data);
				}
				if (XMLHelper.NodeExists(n, "ccn" + i)) {
					string name = XMLHelper.ReadStringNode(n, "ccn" + i);
					SetCharacterName(i, name);
				}
			}
		}
	}
}
