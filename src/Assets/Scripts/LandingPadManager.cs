/*
 * A landing pad that owns one drone (a FlyManager object) and sends it to targets the player picks
 * in two steps. SetStart/SetTempStart set a pending start, SetTempFinish previews a finish, and
 * SetFinish turns the pending pair into deployed targets and calls Relaunch. ShowIndicators
 * redraws the marker objects and the line between the deployed targets after every change. The
 * selected, enabled and armed properties pass their values on to the drone. Only the deployed
 * targets and autoLaunch are written to XML.
 */
using System;
using System.Xml;
using UnityEngine;

public class LandingPadManager : UnitManager
{
	[NonSerialized]
	public GameObject flyingUnit;

	public bool autoLaunch;

	[NonSerialized]
	public bool overPZ;

	// How strongly the deployed targets show; set to 1 when the drone flies, fading after.
	[NonSerialized]
	public float alpha;

	/// <summary>
	/// A value of -1 in an X field means that target is unset. The start/finish fields hold a pick
	/// in progress; the deployed fields hold what the drone flies to.
	/// </summary>
	private int startGameSpaceX = -1;
	private int startGameSpaceY = -1;
	private int finishGameSpaceX = -1;
	private int finishGameSpaceY = -1;
	private int deployedStartGameSpaceX = -1;
	private int deployedStartGameSpaceY = -1;
	private int deployedFinishGameSpaceX = -1;
	private int deployedFinishGameSpaceY = -1;

	private GameObject startIndicator;
	private GameObject finishIndicator;
	private GameObject deployedStartIndicator;
	private GameObject deployedFinishIndicator;
	private VectorLine targetLine;

	public override bool selected
	{
		get { return base.selected; }
		set
		{
			base.selected = value;
			if (flyingUnit != null)
			{
				flyingUnit.GetComponent<FlyManager>().indicated = base.selected;
			}
			// Deselecting drops only the pending pick; the deployed targets stay.
			if (!base.selected)
			{
				startGameSpaceX = -1;
				startGameSpaceY = -1;
				finishGameSpaceX = -1;
				finishGameSpaceY = -1;
			}
			ShowIndicators();
		}
	}

	public override bool enabled
	{
		get { return base.enabled; }
		set
		{
			base.enabled = value;
			if (flyingUnit != null)
			{
				flyingUnit.GetComponent<FlyManager>().enabled = value;
			}
		}
	}

	public override bool armed
	{
		get { return base.armed; }
		set
		{
			base.armed = value;
			if (flyingUnit != null)
			{
				flyingUnit.GetComponent<FlyManager>().armed = value;
			}
		}
	}

	// The prefab of the pad's drone.
	public virtual string GetUnitName()
	{
		return null;
	}

	public override void Start()
	{
		base.Start();
		// Cached once here, so MAX_AMMO is doubled a single time for a pad over a power zone.
		overPZ = OverPowerZone();
		if (overPZ)
		{
			MAX_AMMO *= 2;
		}
		CreateAircraft();
	}

	// The pad's drone, parked on the pad, hidden until the pad is built.
	public void CreateAircraft()
	{
		// Guards against a second drone and against pads whose GetUnitName gives null (the base
		// returns null).
		if (flyingUnit != null || GetUnitName() == null)
		{
			return;
		}
		flyingUnit = GameSpace.instance.commandCenter.CreateUnit(GetUnitName(), gameSpaceX, gameSpaceY, true);
		if (flyingUnit == null)
		{
			return;
		}
		FlyManager fm = flyingUnit.GetComponent<FlyManager>();
		fm.health = fm.MAX_HEALTH;
		fm.isBuilding = false;
		fm.landingPadManager = this;
		// A drone made while the pad is still being built stays hidden until BuildComplete
		// reactivates it.
		if (isBuilding)
		{
			flyingUnit.SetActiveRecursively(false);
		}
	}

	public override void BuildComplete()
	{
		base.BuildComplete();
		if (flyingUnit != null)
		{
			flyingUnit.SetActiveRecursively(true);
		}
		// The request rates are 2 over a power zone and 5 elsewhere; OverPowerZone is checked
		// again here rather than read from overPZ.
		PACKET_REQUEST_RATE = OverPowerZone() ? 2 : 5;
		PACKETAC_REQUEST_RATE = OverPowerZone() ? 2 : 5;
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		if (alpha > 0f)
		{
			// At 0.005 per update, alpha falls from 1 to 0 in 200 updates.
			alpha -= 0.005f;
		}
	}

	public override void Update()
	{
		base.Update();
		// Deployed markers are fully opaque while the pad is selected or IsMouseOver is true at
		// radius 3; otherwise their opacity never drops below 0.3.
		float a = selected || IsMouseOver(gameSpaceX, gameSpaceY, 3) ? 1f : Mathf.Max(alpha, 0.3f);
		SetAlpha(deployedStartIndicator, a);
		SetAlpha(deployedFinishIndicator, a);
	}

	private static void SetAlpha(GameObject indicator, float a)
	{
		if (indicator == null)
		{
			return;
		}
		PackedSprite ps = indicator.GetComponent<PackedSprite>();
		// SetColor is skipped when the alpha already matches, so unchanged markers are not
		// recoloured every frame.
		if (ps != null && ps.color.a != a)
		{
			ps.SetColor(new Color(ps.color.r, ps.color.g, ps.color.b, a));
		}
	}

	// Send the drone (again) to the deployed targets.
	public void Relaunch(bool playSound)
	{
		// A deployed start X of -1 means no targets were deployed, so there is nowhere to fly.
		if (deployedStartGameSpaceX == -1 || flyingUnit == null || isBuilding || !enabled)
		{
			return;
		}
		FlyManager fm = flyingUnit.GetComponent<FlyManager>();
		if (fm == null || fm.destroyed)
		{
			return;
		}
		fm.playTakeoffSound = playSound;
		// Two targets count only when the finish is set and differs from the start. With start
		// (10,10) and finish (10,10), Fly receives -1,-1 as its finish and the drone goes to a
		// single target.
		bool dual = deployedFinishGameSpaceX != -1 && (deployedFinishGameSpaceX != deployedStartGameSpaceX || deployedFinishGameSpaceY != deployedStartGameSpaceY);
		fm.Fly(deployedStartGameSpaceX, deployedStartGameSpaceY, dual ? deployedFinishGameSpaceX : -1, dual ? deployedFinishGameSpaceY : -1);
		ShowIndicators();
	}

	public void ClearTargets()
	{
		startGameSpaceX = -1;
		startGameSpaceY = -1;
		finishGameSpaceX = -1;
		finishGameSpaceY = -1;
		deployedStartGameSpaceX = -1;
		deployedStartGameSpaceY = -1;
		deployedFinishGameSpaceX = -1;
		deployedFinishGameSpaceY = -1;
		ShowIndicators();
	}

	public void SetStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		finishGameSpaceX = -1;
		finishGameSpaceY = -1;
		ShowIndicators();
	}

	// The second click: the targets are deployed and the drone goes.
	public void SetFinish(int gameSpaceX, int gameSpaceY)
	{
		// A finish click without a pending start changes no targets; it only redraws.
		if (startGameSpaceX != -1)
		{
			deployedStartGameSpaceX = startGameSpaceX;
			deployedStartGameSpaceY = startGameSpaceY;
			deployedFinishGameSpaceX = gameSpaceX;
			deployedFinishGameSpaceY = gameSpaceY;
			startGameSpaceX = -1;
			startGameSpaceY = -1;
			finishGameSpaceX = -1;
			finishGameSpaceY = -1;
			Relaunch(true);
			// Deselecting through the property also tells the drone and redraws.
			if (selected)
			{
				selected = false;
			}
		}
		ShowIndicators();
	}

	public void SetTempStart(int gameSpaceX, int gameSpaceY)
	{
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		ShowIndicators();
	}

	public void SetTempFinish(int gameSpaceX, int gameSpaceY)
	{
		// The preview finish is taken only while a start is pending.
		if (startGameSpaceX != -1)
		{
			finishGameSpaceX = gameSpaceX;
			finishGameSpaceY = gameSpaceY;
			ShowIndicators();
		}
	}

	/// <summary>
	/// Places one marker. With gsx -1 an existing marker is hidden but kept for reuse. A missing
	/// marker is created lazily: ghost markers through CreateGhost("Drone"), others from the
	/// DroneTargetIndicator resource. The z of -0.01 sets it slightly in front of the map plane.
	/// </summary>
	private void Place(ref GameObject indicator, bool ghost, int gsx, int gsy, Color color)
	{
		if (gsx == -1)
		{
			if (indicator != null)
			{
				indicator.renderer.enabled = false;
			}
			return;
		}
		if (indicator == null)
		{
			indicator = ghost ? GameSpace.instance.commandCenter.CreateGhost("Drone", this, true) : (GameObject)Instantiate(Resources.Load("DroneTargetIndicator"), new Vector3(0, 0, -0.01f), Quaternion.identity);
		}
		indicator.renderer.enabled = true;
		indicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(gsx), GameSpace.instance.GetWorldY(gsy), -0.01f);
		indicator.GetComponent<PackedSprite>().SetColor(color);
	}

	private void ShowIndicators()
	{
		// After DestroyUnit has freed the markers and line, this stops them from being created
		// again.
		if (destroyed)
		{
			return;
		}
		Place(ref startIndicator, false, startGameSpaceX, startGameSpaceY, new Color(0, 1, 0));
		// The pending finish marker shows only while a pending start exists.
		Place(ref finishIndicator, false, startGameSpaceX != -1 ? finishGameSpaceX : -1, finishGameSpaceY, new Color(0, 1, 0));
		Place(ref deployedStartIndicator, true, deployedStartGameSpaceX, deployedStartGameSpaceY, new Color(1, 1, 1));
		bool dual = deployedFinishGameSpaceX != -1 && (deployedFinishGameSpaceX != deployedStartGameSpaceX || deployedFinishGameSpaceY != deployedStartGameSpaceY);
		Place(ref deployedFinishIndicator, true, dual ? deployedFinishGameSpaceX : -1, deployedFinishGameSpaceY, new Color(1, 1, 1));
		if (targetLine == null)
		{
			// The line is made once with placeholder points and left inactive; later calls only
			// move it and toggle it.
			targetLine = new VectorLine("targetLine", new Vector3[] { Vector3.one, Vector3.one }, new Color(1, 1, 1, 0.3f), null, 1.0f);
			targetLine.active = false;
		}
		if (dual)
		{
			targetLine.active = true;
			targetLine.points3[0] = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX), GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			targetLine.points3[1] = new Vector3(GameSpace.instance.GetWorldX(deployedFinishGameSpaceX), GameSpace.instance.GetWorldY(deployedFinishGameSpaceY), -0.01f);
			targetLine.Draw3D();
		}
		else
		{
			targetLine.active = false;
		}
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// This guard stops a second teardown and a second pad respawn.
		if (destroyed)
		{
			return;
		}
		// Read before the base teardown, so the respawn check below sees the pad as it was before
		// destruction.
		bool building = isBuilding;
		bool inCreeper = InCreeper();
		base.DestroyUnit(explosionEffect, scale, manual);
		if (targetLine != null)
		{
			VectorLine.Destroy(ref targetLine);
			targetLine = null;
		}
		foreach (GameObject go in new GameObject[] { startIndicator, finishIndicator, deployedStartIndicator, deployedFinishIndicator })
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
		if (flyingUnit != null)
		{
			flyingUnit.GetComponent<FlyManager>().DestroyUnit(manual);
		}
		// A pad that lost its drone (not to creeper on the pad, not by the player) is rebuilt for a new one
		if (!manual && !building && !inCreeper)
		{
			// The replacement pad is created at the same cell under this object's name.
			GameSpace.instance.commandCenter.CreateUnit(name, gameSpaceX, gameSpaceY);
		}
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		// Pending targets are not saved; only the deployed pair and autoLaunch are.
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "al", autoLaunch);
		XMLHelper.WriteNode(node, "dSGSX", deployedStartGameSpaceX);
		XMLHelper.WriteNode(node, "dSGSY", deployedStartGameSpaceY);
		XMLHelper.WriteNode(node, "dFGSX", deployedFinishGameSpaceX);
		XMLHelper.WriteNode(node, "dFGSY", deployedFinishGameSpaceY);
		return node;
	}

	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		autoLaunch = XMLHelper.ReadBoolNode(node, "al");
		deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "dSGSX");
		deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "dSGSY");
		deployedFinishGameSpaceX = XMLHelper.ReadIntNode(node, "dFGSX");
		deployedFinishGameSpaceY = XMLHelper.ReadIntNode(node, "dFGSY");
		// Draws the markers and line for the restored deployed targets.
		ShowIndicators();
	}
}
