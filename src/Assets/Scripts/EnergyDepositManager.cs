/*
 * Models an energy deposit whose capacity (storageSize) and remaining energy (energyStorage) are
 * tracked separately; setting the capacity refills the remaining energy to that capacity and
 * recolors the sprite, and both values round-trip through XML.
 */
using UnityEngine;
using System.Xml;

public class EnergyDepositManager : UnitManager {

	public const float SIZE_SMALL = 100f;
	public const float SIZE_MEDIUM = 250f;
	public const float SIZE_LARGE = 500f;
	public const float SIZE_GIGANTIC = 1000f;

	private float _storageSize;
	[System.NonSerialized] public float energyStorage = EnergyDepositManager.SIZE_MEDIUM;

	/// <summary>
	/// Setting a size, e.g. 500, also sets energyStorage to 500 and tints the sprite blue.
	/// </summary>
	public float storageSize {
		get {
			return _storageSize;
		}
		set {
			_storageSize = value;
			energyStorage = value;
			this.SetColor();
		}
	}

	// Awake
	public override void Awake () {
		base.Awake();

		storageSize = EnergyDepositManager.SIZE_MEDIUM;
	}

	// Start
	public override void Start () {
		base.Start();

		this.SetColor();
	}

	/// <summary>
	/// The size is matched by exact float equality against the four constants; any other size
	/// leaves the sprite's color as it was.
	/// </summary>
	private void SetColor() {
		PackedSprite ps = this.GetComponent<PackedSprite>();
		if (ps != null) {
			if (_storageSize == SIZE_SMALL) { 		// red
				ps.SetColor(new Color(1f, 0.3f, 0.3f));
			}
			else if (_storageSize == SIZE_MEDIUM) { // green
				ps.SetColor(new Color(0.1f, 1f, 0.1f));
			}
			else if (_storageSize == SIZE_LARGE) { // blue
				ps.SetColor(new Color(0.3f, 0.4f, 1f));
			}
			else if (_storageSize == SIZE_GIGANTIC) { // white
				ps.SetColor(new Color(1f, 1f, 1f));
			}
		}
	}

	// DestroyUnit
	public override void DestroyUnit (bool explosionEffect, float scale, bool manual) {
		
		base.DestroyUnit(false, scale, manual);
	}

	// XML Write
	public override XmlElement GetXMLRoot (XmlNode doc) {
		return XMLHelper.WriteNode(doc, "EnergyDeposit");
	}
	public override XmlNode WriteXML (XmlNode doc) {
		XmlNode node = base.WriteXML (doc);
		XMLHelper.WriteNode(node, "edss", storageSize);
		XMLHelper.WriteNode(node, "edes", energyStorage);
		
		return node;
	}

	// XML Read
	public override void ReadXML (XmlNode node) {
		// Capacity is read first because its setter overwrites energyStorage; reading the
		// remaining energy afterwards keeps the saved, partly drained amount.
		storageSize = XMLHelper.ReadFloatNode(node, "edss");
		energyStorage = XMLHelper.ReadFloatNode(node, "edes");
		base.ReadXML (node);
	}
}
