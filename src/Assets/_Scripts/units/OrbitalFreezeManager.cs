/*
 * Handles a unit that drops from orbit and holds a circular freeze field for a fixed number of
 * updates. DeployField adds to or subtracts one from the pin-field and freeze-map counters of
 * every cell in range, and the deployed flag keeps additions and removals paired. GameUpdate shows
 * the remaining seconds on a label and raises the field if it is not already up. When count
 * reaches duration, GameUpdate destroys the unit, and DestroyUnit removes the field first. Saved
 * state includes whether the field was deployed, so loading raises it again.
 */
using System;
using System.Xml;
using UnityEngine;

public class OrbitalFreezeManager : UnitManager
{
	[NonSerialized] public int RANGE = 11;
	[NonSerialized] public int duration = 1350;
	private int count;
	private bool deployed = false;
	private AudioObject fireSound;
	private UILabel onUnitLabel;
	private Transform shieldBubble;

	public OrbitalFreezeManager() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ORBITAL_DROP_DIVISOR = 6f;
		
		shieldBubble = transform.Find("ShieldBubble");
		// The bubble side is RANGE*16, so the default 11 gives 176. The bubble stays hidden until
		// the field deploys.
		shieldBubble.gameObject.GetComponent<PackedSprite>().SetSize(RANGE * 2 * 8, RANGE * 2 * 8);
		shieldBubble.gameObject.GetComponent<PackedSprite>().SetColor(Color.yellow);
		shieldBubble.renderer.enabled = false;
	}
	
	public override void Start() 
	{
		base.Start();
		
		// Applies the size again from the current RANGE, which may differ from the value Awake
		// saw.
		shieldBubble.gameObject.GetComponent<PackedSprite>().SetSize(RANGE * 2 * 8, RANGE * 2 * 8);
		shieldBubble.gameObject.GetComponent<PackedSprite>().SetColor(Color.yellow);
		
		onUnitLabel = LabelManager.GetLabel(transform, string.Empty, new Vector3(0f, 15f, -0.01f), false, UIWidget.Pivot.Center);
	}
	
	public void Update() {
		base.Update();
	}
	
	public override void DestroyUnit(bool explosionEffect = true, float scale = 1f, bool manual = false)
	{
		// Removes the field before the base call, because DeployField does nothing once destroyed
		// is true.
		DeployField(false);
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if (destroyed) {
			return;
		}
		
		if (droppingFromOrbit) {
			EffectManager.GetEffect("MoveTrail", transform.localPosition + new Vector3(0f, 0f, 0.01f), transform.localScale, 0.025f);
		}
		else {
			// Adding 0.5 before truncating rounds the remaining updates, converted to seconds, to
			// the nearest whole number.
			int seconds = (int)((float)(duration - count) / BLOCK_UPDATE_RATE + 0.5f);
			onUnitLabel.text = seconds.ToString();
			
			if (count >= duration) {
				DestroyUnit(false);
				AudioController.Play("blackHoleDone");
				EffectManager.GetEffect("TotemExplosion", new Vector3(transform.localPosition.x, transform.localPosition.y, -1f), new Vector3(1f, 1f, 1f), 0.02f);
			}
			else {
				count++;
				// Raises the field on any update where it is not up, so it is present even if the
				// landing hook did not raise it.
				if (!deployed && !destroyed) {
					DeployField(true);
					shieldBubble.renderer.enabled = true;
				}
			}
		}
		
	}
	
	protected override void DroppedFromOrbit()
	{
		DeployField(true);
		shieldBubble.renderer.enabled = true;

		AudioController.Play("OrbitalFreezeDeploy");
	} 
	
	private void DeployField(bool deploy)
	{
		int r = RANGE;
		
		if (destroyed) {
			return;
		}
		
		// These guards make the counter changes happen only on a real state change. Repeated
		// deploys or removals therefore never add or subtract twice, and overlapping fields from
		// several units stack correctly.
		if (deploy && deployed) {
			return;
		}
		
		if (!deploy && !deployed) {
			return;
		}
		
		deployed = deploy;
		
		for (int y = gameSpaceY - r; y <= gameSpaceY + r; ++y) {
			for (int x = gameSpaceX - r; x <= gameSpaceX + r; ++x) {
				if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT) {
					continue;
				}
				
				int dist = ((gameSpaceX - x) * (gameSpaceX - x)) + ((gameSpaceY - y) * (gameSpaceY - y));
				if (dist >= r * r) {
					continue;
				}
				
				if (deploy) {
					// Counts are used instead of flags, so a cell stays frozen while any field
					// still covers it.
					GameSpace.instance.creeperSimulation.pinFieldsEvil[x + y * GameSpace.GAMESPACE_WIDTH] += 1;
					GameSpace.instance.creeperSimulation.pinFieldsGood[x + y * GameSpace.GAMESPACE_WIDTH] += 1;
					
					GameSpace.instance.freezeMap[x + y * GameSpace.GAMESPACE_WIDTH] += 1;
				}
				else {
					GameSpace.instance.creeperSimulation.pinFieldsEvil[x + y * GameSpace.GAMESPACE_WIDTH] -= 1;
					GameSpace.instance.creeperSimulation.pinFieldsGood[x + y * GameSpace.GAMESPACE_WIDTH] -= 1;
					
					GameSpace.instance.freezeMap[x + y * GameSpace.GAMESPACE_WIDTH] -= 1;
				}
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "OrbitalFreeze");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		// required buffered save variables
		XMLHelper.WriteNode(node, "du", duration);
		XMLHelper.WriteNode(node, "co", count);
		XMLHelper.WriteNode(node, "ra", RANGE);
		XMLHelper.WriteNode(node, "de", deployed);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		duration = XMLHelper.ReadIntNode(node, "du");
		count = XMLHelper.ReadIntNode(node, "co");
		RANGE = XMLHelper.ReadIntNode(node, "ra");
		// deployed starts false on a fresh object, so DeployField(true) here applies the counters
		// again and sets the flag.
		bool dep = XMLHelper.ReadBoolNode(node, "de");
		if (dep) {
			DeployField(true);
			shieldBubble.renderer.enabled = true;
		}
	}
}
