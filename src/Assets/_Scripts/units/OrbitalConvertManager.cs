/*
 * Handles a unit that falls from orbit and, when it lands, turns nearby creeper into its opposite
 * sign. While falling it spins 20 degrees per update and leaves a trail. ORBITAL_DROP_DIVISOR
 * shrinks as updateCount grows. On landing, the sound, the conversion, the unit's destruction and
 * a smoke ring run in that order.
 */
using System;
using System.Xml;
using UnityEngine;

public class OrbitalConvertManager : UnitManager
{
	[NonSerialized] public int RANGE = 11;

	public OrbitalConvertManager() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ORBITAL_DROP_DIVISOR = 6f;

	}
	
	public override void Start() 
	{
		base.Start();
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if (destroyed) {
			return;
		}
		
		transform.Rotate(new Vector3(0f, 0f, 20f));
		
		if (droppingFromOrbit) {
			EffectManager.GetEffect("MoveTrail", transform.localPosition + new Vector3(0f, 0f, 0.01f), transform.localScale, 0.025f);
		}
		
		// Integer division steps the divisor down by one every 5 updates, for example 6 at updates
		// 0–4, 4 at update 12, and 1 from update 25 onward because of the clamp.
		ORBITAL_DROP_DIVISOR = 6 - updateCount / 5;
		
		if (ORBITAL_DROP_DIVISOR < 1) {
			ORBITAL_DROP_DIVISOR = 1;
		}
	}
	
	protected override void DroppedFromOrbit()
	{
		AudioController.Play("OrbitalConvertExplode");
		// Kaboom must run before DestroyUnit, because Kaboom returns at once if destroyed is
		// already set.
		Kaboom();
		DestroyUnit(false);
		EffectManager.GetEffect("SmokeRingEffect", gameObject.transform.localPosition + new Vector3(0f, 0f, 0.01f), new Vector3(4f, 4f, 1f), 0.011111111f);
	} 
	
	private void Kaboom()
	{
		int r = RANGE;
		
		if (destroyed) {
			return;
		}
		
		// Scans the bounding square and keeps cells strictly inside the circle (dist² < r²). With
		// r=11, a cell 11 cells straight out is skipped. Only positive creeper is negated, so
		// empty or already negative cells stay unchanged.
		for (int y = gameSpaceY - r; y <= gameSpaceY + r; ++y) {
			for (int x = gameSpaceX - r; x <= gameSpaceX + r; ++x) {
				if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT) {
					continue;
				}
				
				int dist = ((gameSpaceX - x) * (gameSpaceX - x)) + ((gameSpaceY - y) * (gameSpaceY - y));
				if (dist >= r * r) {
					continue;
				}
				
				int amt = GameSpace.instance.creeperSimulation.data[x + y * GameSpace.GAMESPACE_WIDTH];
				if (amt > 0) {
					GameSpace.instance.creeperSimulation.data[x + y * GameSpace.GAMESPACE_WIDTH] = -amt;
				}
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "OrbitalConvert");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		// required buffered save variables
		XMLHelper.WriteNode(node, "ra", RANGE);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		RANGE = XMLHelper.ReadIntNode(node, "ra");
	}
}
