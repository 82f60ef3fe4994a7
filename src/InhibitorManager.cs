/*
 * Keeps a square field of counts on GameSpace.aeMap around the unit: deploying adds one to each
 * in-bounds cell and withdrawing subtracts one from the same cells. The field is laid at Start and
 * laid again by GameUpdate whenever it is down. ReadXML takes it down before changing RANGE, so
 * the next update lays it with the new range. Destruction withdraws it and, unless the map is
 * being resized, leaves a PowerZone and a pad on the cell.
 */
using System.Xml;
using UnityEngine;

public class InhibitorManager : UnitManager
{
	public int RANGE = 20;

	private bool deployed;
	private int deployedRange;
	private int deployedX;
	private int deployedY;
	private Transform field;

	public override void Awake()
	{
		GameSpace.instance.inhibitors.Add(this);
		base.Awake();
		isBuilding = false;
		field = transform.Find("InhibitorField");
	}

	public override void Start()
	{
		base.Start();
		DeployField(true);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		// Hold the field (again after its range was changed)
		if (!destroyed && !deployed)
		{
			DeployField(true);
		}
	}

	public void DeployField(bool deploy)
	{
		if (destroyed || deploy == deployed)
		{
			return;
		}
		deployed = deploy;
		if (deploy)
		{
			// The square is remembered so that withdrawing subtracts exactly the cells once added,
			// even if RANGE changed since.
			deployedRange = RANGE;
			deployedX = gameSpaceX;
			deployedY = gameSpaceY;
		}
		// The square spans 2*range+1 cells a side: RANGE 20 gives 41 by 41, minus cells off the
		// map.
		for (int y = deployedY - deployedRange; y <= deployedY + deployedRange; y++)
		{
			for (int x = deployedX - deployedRange; x <= deployedX + deployedRange; x++)
			{
				if (x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
				{
					continue;
				}
				GameSpace.instance.aeMap[x + y * GameSpace.GAMESPACE_WIDTH] += deploy ? 1 : -1;
			}
		}
		if (field != null)
		{
			// At 8 world units a cell, range 20 gives a 320 by 320 sprite.
			field.GetComponent<PackedSprite>().SetSize(deployedRange * 2 * 8, deployedRange * 2 * 8);
			field.renderer.enabled = deploy;
		}
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		if (destroyed)
		{
			return;
		}
		GameSpace.instance.inhibitors.Remove(this);
		DeployField(false);
		int x = gameSpaceX;
		int y = gameSpaceY;
		base.DestroyUnit(explosionEffect, scale, manual);
		if (!GameSpace.instance.resizingMap)
		{
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", x, y, false);
			GameSpace.instance.terrain.CreatePad(x, y);
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Inhibitor");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "inR", RANGE);
		return node;
	}

	public override void ReadXML(XmlNode node)
	{
		// Withdraw with the old range before RANGE is overwritten, or the old cells would keep
		// their count.
		DeployField(false);
		RANGE = XMLHelper.ReadIntNode(node, "inR");
		base.ReadXML(node);
	}
}
