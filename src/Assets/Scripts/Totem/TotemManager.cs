/*
 * A unit that, while the numen is present and holds ammo, requests packets, spends its own ammo at
 * a fixed rate and turns it into AetherBall ammo objects, producing faster as it gains experience.
 * GameUpdate gates packet requests on the numen's state unless forceLoad is set, spins the top and
 * toggles the beacon light. ProducePoints fills pointCounter and emits one AetherBall each time it
 * reaches POINT_COST. Experience counts producing ticks, and GetExperienceMod scales both output
 * and spin speed. Update shows a level label while the mouse is near, and FireAt aims or hides the
 * line.
 */
using System.Xml;
using UnityEngine;

public class TotemManager : UnitManager
{
	float CONSUMPTION_RATE;
	float POINT_COST = 3;
	float pointCounter;
	Transform top;
	float SPIN_RATE = -3;
	Transform beaconLight;
	TotemLineManager tlm;
	UILabel onUnitLabel;
	int labelCount;
	bool numenIndicator;
	[System.NonSerialized]
	public int experienceTime = 54000;
	[System.NonSerialized]
	public bool forceLoad;
	[System.NonSerialized]
	public int experience;
	[System.NonSerialized]
	public int startingExperience;
	UILabel infoLabel;
	Camera mainCamera;

	public override bool enabled
	{
		get {
			return base.enabled;
		}
		set {
			base.enabled = value;
			if (!value) {
				packetRequestSize = 0;
			}
		}
	}

	public override void Awake ()
	{
		base.Awake ();
		mainCamera = Camera.main;
		isBuilding = false;
		health = MAX_HEALTH;
		top = transform.Find ("Top");
		// Ammo spent per tick is 3 / 90 ≈ 0.0333, so with no experience one AetherBall takes about
		// 90 ticks.
		CONSUMPTION_RATE = POINT_COST / (30f * 3f);
		beaconLight = transform.Find ("BeaconLight");
		beaconLight.gameObject.active = false;
		tlm = transform.Find ("TotemLine").GetComponent<TotemLineManager> ();
		tlm.enabled = false;
	}

	public override void Update ()
	{
		base.Update ();

		// No label handling while the pointer is over a UI object.
		if (UICamera.hoveredObject != null) {
			return;
		}
		Vector3 mousePos = mainCamera.ScreenToWorldPoint (Input.mousePosition);
		int gsx = GameSpace.instance.GetGameSpaceX (mousePos.x);
		int gsy = GameSpace.instance.GetGameSpaceY (mousePos.y);
		// The label shows when the mouse cell is within one cell of the totem's cell on both axes,
		// a 3x3 block.
		if (Mathf.Abs (gsx - gameSpaceX) < 2 && Mathf.Abs (gsy - gameSpaceY) < 2) {
			infoLabel.enabled = true;
		} else {
			if (infoLabel.enabled) {
				infoLabel.enabled = false;
			}
		}

		if (infoLabel.enabled) {
			// For example, experience plus startingExperience of 27000 with experienceTime 54000
			// shows "Level: 1.50X".
			float experienceMod = 1 + GetExperienceMod ();
			infoLabel.text = "Level: " + experienceMod.ToString ("F2") + "X";
		}
	}

	public override void Start ()
	{
		GameSpace.instance.totems.Add (this);
		onUnitLabel = LabelManager.GetLabel (transform, string.Empty, new Vector3 (0, -5f, -0.01f), false, UIWidget.Pivot.Center);
		base.Start ();
		infoLabel = LabelManager.GetLabel (transform, string.Empty, new Vector3 (0, 15f, 0), false, UIWidget.Pivot.Center);
	}

	public override void DestroyUnit (bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.totems.Remove (this);
		base.DestroyUnit (explosionEffect, scale, manual);
	}

	public override void GameUpdate ()
	{
		base.GameUpdate ();
		// With no numen ready, packet requests stop and the pending size is cleared, unless
		// forceLoad keeps the totem requesting.
		if ((GameSpace.instance.numen == null || GameSpace.instance.numen.isBuilding || GameSpace.instance.numen.ammo <= 0) && !forceLoad) {
			REQUEST_PACKETS = false;
			packetRequestSize = 0;
		} else {
			REQUEST_PACKETS = true;
		}
		if (enabled && armed && ammo > 0) {
			if (GameSpace.instance.numen == null && !numenIndicator) {
				onUnitLabel.text = string.Empty;
				numenIndicator = true;
			} else if (GameSpace.instance.numen != null && numenIndicator) {
				onUnitLabel.text = string.Empty;
				numenIndicator = false;
			}
			// The spin multiplier is 1 + 4 × mod, capped at 13 (reached at mod 3); at mod 0.5 the
			// top turns -3 × 3 = -9 degrees per tick.
			float expMod = 1 + 4 * GetExperienceMod ();
			if (expMod > 13) {
				expMod = 13;
			}
			top.Rotate (new Vector3 (0, 0, SPIN_RATE * expMod));
			// Production and experience gain need the numen present, built, enabled and holding
			// ammo; otherwise the beacon light is switched off.
			if (GameSpace.instance.numen != null && !GameSpace.instance.numen.isBuilding && GameSpace.instance.numen.enabled && GameSpace.instance.numen.ammo > 0) {
				ProducePoints ();
				experience++;
				if (!beaconLight.gameObject.active)
					beaconLight.gameObject.active = true;
			} else {
				if (beaconLight.gameObject.active)
					beaconLight.gameObject.active = false;
			}
		} else {
			if (numenIndicator) {
				onUnitLabel.text = string.Empty;
				numenIndicator = false;
			}
			if (beaconLight.gameObject.active)
				beaconLight.gameObject.active = false;
		}
	}

	float GetExperienceMod ()
	{
		// A zero experienceTime returns 0 instead of dividing, and the result is capped at 99.
		if (experienceTime == 0) {
			return 0;
		}
		float experienceMod = (float)(experience + startingExperience) / experienceTime;
		if (experienceMod > 99) {
			experienceMod = 99;
		}
		return experienceMod;
	}

	void ProducePoints ()
	{
		// The emit check runs before this tick's output is added, so a ball appears on the call
		// after the counter reaches POINT_COST, and any overshoot is lost when the counter resets
		// to zero.
		if (pointCounter >= POINT_COST) {
			pointCounter = 0;
			AetherBallManager point = AmmoManager.GetAmmo ("AetherBall") as AetherBallManager;
			if (point != null) {
				point.Setup (transform.localPosition);
			}
		}
		if (ammo > 0) {
			// Takes at most CONSUMPTION_RATE or whatever ammo is left; the points gained are
			// scaled by 1 + mod, so at mod 1 each unit of ammo gives two points.
			float toProduce = ammo > CONSUMPTION_RATE ? CONSUMPTION_RATE : ammo;
			float experienceMod = GetExperienceMod ();
			pointCounter += toProduce * (1 + experienceMod);
			ammo -= toProduce;
			if (ammo < 0.00001) {
				ammo = 0;
			}
		}
	}

	public void FireAt (int gsx, int gsy)
	{
		// A gsx of -1 hides the line. Otherwise the end point is given relative to the totem's
		// local position, because the line starts at the local origin.
		if (gsx == -1) {
			tlm.enabled = false;
		} else {
			tlm.enabled = true;
			tlm.SetPositions (new Vector3 (0, 0, -0.03f), new Vector3 (GameSpace.instance.GetWorldX (gsx), GameSpace.instance.GetWorldY (gsy), -0.03f) - transform.localPosition, 4);
		}
	}

	public override XmlElement GetXMLRoot (XmlNode doc)
	{
		return XMLHelper.WriteNode (doc, "Totem");
	}

	public override XmlNode WriteXML (XmlNode doc)
	{
		XmlNode node = base.WriteXML (doc);
		XMLHelper.WriteNode (node, "pco", pointCounter);
		XMLHelper.WriteNode (node, "fl", forceLoad);
		XMLHelper.WriteNode (node, "exp", experience);
		XMLHelper.WriteNode (node, "sexp", startingExperience);
		XMLHelper.WriteNode (node, "expt", experienceTime);
		return node;
	}

	public override void ReadXML (XmlNode node)
	{
		base.ReadXML (node);
		pointCounter = XMLHelper.ReadFloatNode (node, "pco");
		forceLoad = XMLHelper.ReadBoolNode (node, "fl");
		experience = XMLHelper.ReadIntNode (node, "exp");
		// sexp and expt are optional; when they are absent, the fields keep their current values.
		if (XMLHelper.NodeExists (node, "sexp")) {
			startingExperience = XMLHelper.ReadIntNode (node, "sexp");
		}
		if (XMLHelper.NodeExists (node, "expt")) {
			experienceTime = XMLHelper.ReadIntNode (node, "expt");
		}
	}
}
