/*
 * Base for pooled projectiles. GetAmmo takes an instance from the shared pool, registers shrapnel
 * and spores in their game lists, and re-enables it through Reset. Pool hides it, parks it far
 * off-screen and returns it. Altitude and shadow settings are saved with the unit.
 */
using System.Xml;
using UnityEngine;

public class AmmoManager : UnitManager
{
	public static AmmoManager GetAmmo(string gameObjectName)
	{
		AmmoManager ammoManager = GameSpace.instance.ammoPool.Get(gameObjectName);
		if (gameObjectName == "CreeperShrapnel")
		{
			GameSpace.instance.creeperShrapnel.Add(ammoManager as CreeperShrapnelManager);
		}
		else if (gameObjectName == "Spore")
		{
			GameSpace.instance.spores.Add(ammoManager as SporeManager);
			GameSpace.instance.beamTargets.Add(ammoManager as SporeManager);
		}
		// Reset runs after registration, so every instance leaves GetAmmo visible, with destroyed
		// cleared and updateCount at zero.
		ammoManager.Reset();
		return ammoManager;
	}

	public virtual void Pool()
	{
		base.transform.position = new Vector3(-10000f, 0f, 0f);
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			renderer.enabled = false;
		}
		GameSpace.instance.ammoPool.Pool(this);
		// Setting destroyed and zeroing updateCount here, and undoing both in Reset, lets a reused
		// instance start its tick count from zero.
		destroyed = true;
		updateCount = 0;
	}

	public virtual void Reset()
	{
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			renderer.enabled = true;
		}
		destroyed = false;
		updateCount = 0;
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Ammo");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode xmlNode = base.WriteXML(doc);
		XMLHelper.WriteNode(xmlNode, "M_A", MAX_ALTITUDE);
		XMLHelper.WriteNode(xmlNode, "S_S", SHADOW_SCALE);
		XMLHelper.WriteNode(xmlNode, "S_A", SHADOW_ALPHA);
		XMLHelper.WriteNode(xmlNode, "S_D", SHADOW_DIST);
		return xmlNode;
	}

	public override void ReadXML(XmlNode node)
	{
		MAX_ALTITUDE = XMLHelper.ReadFloatNode(node, "M_A");
		SHADOW_SCALE = XMLHelper.ReadFloatNode(node, "S_S");
		SHADOW_ALPHA = XMLHelper.ReadFloatNode(node, "S_A");
		SHADOW_DIST = XMLHelper.ReadFloatNode(node, "S_D");
		base.ReadXML(node);
	}
}
