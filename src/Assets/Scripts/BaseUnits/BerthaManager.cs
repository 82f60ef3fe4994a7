/*
 * Controls a Bertha unit's target and hands it to its BerthaBarrelManager, which does the aiming
 * and firing. A target comes from the player through SetStart, from auto-targeting in GameUpdate,
 * which picks the deepest creeper cell once ammo is nearly enough for a shot, or is cleared when a
 * shell explodes so a new one is chosen. manualOverride lets one player-set shot be fired before
 * auto-targeting takes over again. ShowIndicators keeps the target marker, a hover marker and a
 * fading line in step with the current and temporary targets, and the target state is saved and
 * loaded with the unit.
 */
using UnityEngine;
using System;
using System.Xml;

public class BerthaManager : UnitManager
{
	
	public override bool isBuilding
	{
		get
		{
			return base.isBuilding;
		}
		set
		{
			base.isBuilding = value;
			// Assigning autoTarget to itself reruns its setter, which clears autoTargetSet, resets
			// the sprite colour and may clear the target when ammo is short.
			this.autoTarget = autoTarget;
		}
	}

	public override bool selected
	{
		get
		{
			return base.selected;
		}
		set
		{
			base.selected = value;
			// Leaving selection drops the hover target so its marker is hidden.
			if (!base.selected)
			{
				this.tmpGameSpaceTargetX = -1;
				this.tmpGameSpaceTargetY = -1;
			}
			this.ShowIndicators();
		}
	}

	public override bool enabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
		}
	}

	private BerthaBarrelManager bm;

	private GameObject targetIndicator;
	private GameObject tmpTargetIndicator;
	private VectorLine targetLine;
	private float targetLineAlpha = 0.5f;
	private int gameSpaceTargetX = -1;
	private int gameSpaceTargetY = -1;
	private int tmpGameSpaceTargetX = -1;
	private int tmpGameSpaceTargetY = -1;
	private bool autoTargetSet = false;
	/// <summary>
	/// Set when the player picks a target while auto-targeting is on; it blocks automatic
	/// retargeting until the barrel fires once.
	/// </summary>
	private bool manualOverride = false;

	/// <summary>
	/// Ticks to wait before searching for a creeper target again after a search found nothing.
	/// </summary>
	private int quell;

	public bool autoTarget
	{
		get
		{
			return this._autoTarget;
		}
		set
		{
			// Turning auto-targeting on from off, or setting it false at any time, forces a new
			// search; setting it true while already true keeps the current auto target.
			if ((value && !this._autoTarget) || !value)
				this.autoTargetSet = false;
			this._autoTarget = value;
			if (value)
			{
				// A target is cleared when ammo is 20 or more short of a shot. bm is checked
				// because it is only found in Start.
				if (bm != null && bm.FIRE_COST - ammo >= 20)
				{
					this.SetStart(-1, -1);
				}
				this.GetComponent<PackedSprite>().SetColor(new Color(1, 0.25f, 1));

			}
			else
				this.GetComponent<PackedSprite>().SetColor(Color.white);
		}
	}

	private bool _autoTarget;

	public override void Awake()
	{
		// Cost and ammo threshold are set before base.Awake runs.
		this.BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_BERTHA, 0);
		this.AMMO_REQUEST_THRESHOLD = 0;

		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		bm = this.transform.Find("BerthaBarrel").GetComponent<BerthaBarrelManager>();
		this.bm.SetTarget(this.gameSpaceTargetX, this.gameSpaceTargetY);
		this.ShowIndicators();

		
	}
	
	public override void Update()
	{
		base.Update();
		if (targetLine != null)
		{
			// Selection or hovering near the unit or its target marker brings the line back to
			// full alpha, and GameUpdate fades it again.
			if (this.selected ||
				UnitManager.IsMouseOver(this.gameSpaceX, this.gameSpaceY, 3) ||
				UnitManager.IsMouseOver(GameSpace.instance.GetGameSpaceX(this.targetIndicator.transform.localPosition.x),
					GameSpace.instance.GetGameSpaceY(this.targetIndicator.transform.position.y), 3))
			{
				targetLineAlpha = 0.5f;
			}
			if (targetLine.color.a != targetLineAlpha)
			{
				targetLine.SetColor(new Color(targetLine.color.r, targetLine.color.g, targetLine.color.b, targetLineAlpha));
			}
		}
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		// Auto targetting
		if (this.quell > 0) quell--;
		if (targetLineAlpha > 0)
		{
			// Fades from 0.5 to 0 in 50 ticks.
			targetLineAlpha -= 0.01f;
			if (targetLineAlpha < 0)
				targetLineAlpha = 0;
		}
		if (autoTarget && !isBuilding)
		{
			// An auto target whose cell no longer has creeper is dropped, but only once there is
			// ammo for a shot, so the unit keeps its aim while reloading.
			if (this.gameSpaceTargetX != -1 && autoTargetSet && this.ammo >= bm.FIRE_COST && GameSpace.instance.creeperSimulation.GetCreeper(this.gameSpaceTargetX, this.gameSpaceTargetY, false) <= 0)
			{
				autoTargetSet = false;
			}
			// The search starts once ammo is less than 20 short of a shot: with a cost of 150,
			// ammo 131 qualifies and ammo 130 does not.
			if (!this.autoTargetSet && !this.manualOverride && quell == 0 && bm.FIRE_COST - ammo < 20)
			{
				// The result is a grid index, decoded below as x = index % width and y = index /
				// width; a negative result means nothing was found and the search waits 30 ticks.
				int speed = GameSpace.instance.creeperSimulation.GetDeepestCreeperLocation(true);
				if (speed >= 0)
				{
					this.autoTargetSet = true;
					int gsx = speed % GameSpace.GAMESPACE_WIDTH;
					int gsy = speed / GameSpace.GAMESPACE_WIDTH;
					this.gameSpaceTargetX = gsx;
					this.gameSpaceTargetY = gsy;
					this.bm.SetTarget(gsx, gsy);
					this.ShowIndicators();
					targetLineAlpha = 0.5f;
				}
				else
					this.quell = 30;
			}
		}
		
	}

	public void BarrelFired()
	{
		// Any shot ends a manual override, so auto-targeting can pick the next target.
		this.manualOverride = false;
	}

	public void ShellExploded(BerthaShellManager sm)
	{
		// With auto-targeting on and no manual override, each explosion clears the target, so
		// GameUpdate searches again.
		if (!this.manualOverride && this.autoTarget)
		{
			this.autoTargetSet = false;
			this.SetStart(-1, -1);
		}
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		base.DestroyUnit(explosionEffect, scale, manual);
		if (this.targetLine != null)
		{
			VectorLine.Destroy(ref targetLine);
			targetLine = null;
		}
		if (this.tmpTargetIndicator != null)
		{
			UnityEngine.Object.Destroy(this.tmpTargetIndicator);
			this.tmpTargetIndicator = null;
		}
		if (this.targetIndicator != null)
		{
			UnityEngine.Object.Destroy(this.targetIndicator);
			this.targetIndicator = null;
		}
	}

	public override void BuildComplete() {
		base.BuildComplete();
		this.PACKET_REQUEST_RATE = 8;
    }

	public void ClearTarget()
	{
		this.manualOverride = false;
		SetStart(-1, -1);
	}

	public void SetStart(int gameSpaceX, int gameSpaceY)
	{
		int xd = 0;
		int yd = 0;
		if (gameSpaceX != -1)
		{
			xd = this.gameSpaceX - gameSpaceX;
			if (xd < 0) xd = -xd;
			yd = this.gameSpaceY - gameSpaceY;
			if (yd < 0) yd = -yd;
		}

		// A target within 6 cells on both axes, or -1, is treated as no target, matching the
		// barrel's MIN_DIST range rule.
		if (xd < 6 && yd < 6)
		{
			gameSpaceTargetX = -1;
			gameSpaceTargetY = -1;
			this.autoTargetSet = false;
		}
		else
		{
			gameSpaceTargetX = gameSpaceX;
			gameSpaceTargetY = gameSpaceY;
			if (autoTarget)
				this.manualOverride = true;
            targetLineAlpha = 0.5f;
        }
		this.bm.SetTarget(gameSpaceTargetX, gameSpaceTargetY);
		this.ShowIndicators();
	}

	/// <summary>
	/// Sets the hover target shown while the player chooses a cell; it does not change the barrel's
	/// aim.
	/// </summary>
	public void SetTempStart(int gameSpaceX, int gameSpaceY)
	{
		tmpGameSpaceTargetX = gameSpaceX;
		tmpGameSpaceTargetY = gameSpaceY;
		this.ShowIndicators();
	}

	/// <summary>
	/// Creates the markers and line on first use, then shows or hides each one from the current and
	/// temporary targets. While a hover target is shown, the current target's marker and line turn
	/// red.
	/// </summary>
	private void ShowIndicators()
	{
		if (this.destroyed)
			return;
		if (this.targetIndicator == null)
		{
			targetIndicator = GameSpace.instance.commandCenter.CreateGhost("Bertha", this, true);
		}
		if (this.tmpTargetIndicator == null)
		{
			tmpTargetIndicator = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("TargetIndicator"), new Vector3(0, 0, -0.01f), Quaternion.identity);
			tmpTargetIndicator.GetComponent<PackedSprite>().SetColor(new Color(1, 1, 0));
		}

		if (tmpGameSpaceTargetX != -1)
		{
			tmpTargetIndicator.renderer.enabled = true;
			tmpTargetIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(tmpGameSpaceTargetX), GameSpace.instance.GetWorldY(tmpGameSpaceTargetY), -0.01f);
		}
		else
		{
			tmpTargetIndicator.renderer.enabled = false;
		}

		if (gameSpaceTargetX != -1)
		{
			targetIndicator.renderer.enabled = true;
			targetIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(gameSpaceTargetX), GameSpace.instance.GetWorldY(gameSpaceTargetY), -0.01f);
			if (tmpTargetIndicator.renderer.enabled)
			{
				targetIndicator.GetComponent<PackedSprite>().SetColor(new Color(1, 0, 0));
			}
			else
			{
				targetIndicator.GetComponent<PackedSprite>().SetColor(new Color(1, 1, 1));
			}
		}
		else
		{
			targetIndicator.renderer.enabled = false;
		}

		if (targetLine == null)
		{
			// The line is created inactive with placeholder points; real endpoints are set below
			// whenever a target exists.
			Vector3[] points = new Vector3[2] { Vector3.one, Vector3.one };
			targetLine = new VectorLine("targetLine", points, new Color(1, 1, 1, targetLineAlpha), null, 1);
			targetLine.active = false;
		}

		if (gameSpaceTargetX != -1)
		{
			targetLine.active = true;
			targetLine.points3[0] = new Vector3(GameSpace.instance.GetWorldX(this.gameSpaceX), GameSpace.instance.GetWorldY(this.gameSpaceY), -0.01f);
			targetLine.points3[1] = new Vector3(GameSpace.instance.GetWorldX(gameSpaceTargetX), GameSpace.instance.GetWorldY(gameSpaceTargetY), -0.01f);
			if (tmpTargetIndicator.renderer.enabled)
			{
				targetLine.SetColor(new Color(1, 0, 0, targetLineAlpha));
			}
			else
			{
				targetLine.SetColor(new Color(1, 1, 1, targetLineAlpha));
			}
			targetLine.Draw3D();
		}
		else
		{
			targetLine.active = false;
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Bertha");
	}
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);

		XMLHelper.WriteNode(node, "gSTX", gameSpaceTargetX);
		XMLHelper.WriteNode(node, "gSTY", gameSpaceTargetY);
		XMLHelper.WriteNode(node, "ats", autoTargetSet);
		XMLHelper.WriteNode(node, "at", this.autoTarget);
		XMLHelper.WriteNode(node, "mo", manualOverride);
		return node;
	}
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		gameSpaceTargetX = XMLHelper.ReadIntNode(node, "gSTX");
		gameSpaceTargetY = XMLHelper.ReadIntNode(node, "gSTY");
		// autoTarget is set before reading ats, because its setter clears autoTargetSet and would
		// otherwise overwrite the saved value.
		this.autoTarget = XMLHelper.ReadBoolNode(node, "at");
		this.autoTargetSet = XMLHelper.ReadBoolNode(node, "ats");
		this.manualOverride = XMLHelper.ReadBoolNode(node, "mo");
		this.ShowIndicators();
	}

}
