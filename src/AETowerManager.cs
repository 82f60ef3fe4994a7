/*
 * Tower that marks a square of radius RANGE cells on the shared aeMap, adding one per covered cell
 * when deployed and subtracting it when removed, so overlapping towers stack. Its field sprite
 * shows only near the cursor or in certain modes. Destruction puts a power zone back on its cell.
 */
using System.Xml;
using UnityEngine;

public class AETowerManager : UnitManager
{
	private Camera mainCamera;

	public bool deployed;

	private Transform aeField;

	private int _RANGE = 20;

	public int RANGE
	{
		get
		{
			return _RANGE;
		}
		set
		{
			_RANGE = value;
			// Only the sprite is resized and aeMap is not touched. RANGE must still match the
			// value used at deployment for the later undeploy to cancel out exactly.
			SetField();
		}
	}

	public override void Awake()
	{
		GameSpace.instance.aeTowers.Add(this);
		base.Awake();
		isBuilding = false;
		aeField = base.transform.Find("AEField");
		SetField();
		mainCamera = Camera.main;
	}

	public override void Update()
	{
		base.Update();
		Vector3 vector = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(vector.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(vector.y);
		if ((Mathf.Abs(gameSpaceX - base.gameSpaceX) < 2 && Mathf.Abs(gameSpaceY - base.gameSpaceY) < 2) || GameSpace.instance.commandCenter.aeTowerAffectUnitsAreSelected || GameSpace.instance.commandCenter.orbitalFireMode != 0 || (GameSpace.instance.unitToBuildManager.unitToBuild != null && (GameSpace.instance.unitToBuildManager.unitToBuild == "SupplyDroneLandingPad" || GameSpace.instance.unitToBuildManager.unitToBuild == "StrafeDroneLandingPad" || GameSpace.instance.unitToBuildManager.unitToBuild == "BomberDroneLandingPad")))
		{
			if (!aeField.gameObject.active)
			{
				aeField.gameObject.active = true;
			}
		}
		else if (aeField.gameObject.active)
		{
			aeField.gameObject.active = false;
		}
	}

	private void SetField()
	{
		// Both sides are RANGE×2×8, so the default range of 20 gives 320 by 320.
		aeField.GetComponent<PackedSprite>().SetSize(RANGE * 2 * 8, RANGE * 2 * 8);
		aeField.GetComponent<PackedSprite>().SetColor(new Color(0.85f, 0.8f, 1f, 0.4f));
	}

	public override void Start()
	{
		base.Start();
		SetField();
		DeployField(true);
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.aeTowers.Remove(this);
		DeployField(false);
		// The cell is captured before the base teardown so the power zone and pad can be placed
		// there afterwards.
		int x = gameSpaceX;
		int y = gameSpaceY;
		base.DestroyUnit(explosionEffect, scale, manual);
		if (!GameSpace.instance.resizingMap)
		{
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", x, y, false);
			GameSpace.instance.terrain.CreatePad(x, y);
		}
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
	}

	public void DeployField(bool deploy)
	{
		if (destroyed)
		{
			return;
		}
		// These early returns make repeated calls with the same flag do nothing, so each tower
		// adds or removes its counts once.
		if (deploy && deployed)
		{
			return;
		}
		if (!deploy && !deployed)
		{
			return;
		}
		deployed = deploy;
		for (int i = gameSpaceY - RANGE; i <= gameSpaceY + RANGE; i++)
		{
			for (int j = gameSpaceX - RANGE; j <= gameSpaceX + RANGE; j++)
			{
				// Cells off the map are skipped. At range 20 an unclipped square covers 41×41 =
				// 1681 cells.
				if (j < 0 || i < 0 || j >= GameSpace.GAMESPACE_WIDTH || i >= GameSpace.GAMESPACE_HEIGHT)
				{
					continue;
				}
				if (deployed)
				{
					GameSpace.instance.aeMap[j + i * GameSpace.GAMESPACE_WIDTH]++;
				}
				else
				{
					GameSpace.instance.aeMap[j + i * GameSpace.GAMESPACE_WIDTH]--;
				}
			}
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "AETower");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode xmlNode = base.WriteXML(doc);
		XMLHelper.WriteNode(xmlNode, "aetR", RANGE);
		return xmlNode;
	}

	public override void ReadXML(XmlNode node)
	{
		RANGE = XMLHelper.ReadIntNode(node, "aetR");
		base.ReadXML(node);
	}
}
