/*
 * Runs a spore tower. During a build phase that ends at game update initialDelay, the fins grow
 * and a percentage label counts up. After that, on each GameUpdate while its cell is not frozen,
 * ammo charges toward MAX_AMMO over waveInterval updates. When ammo is full, the tower launches up
 * to waveCount spores at randomly picked friendly structures, within a shared cap of 100 live
 * spores, and backs off for a position-based delay if none could launch. A warning event and an
 * indicator ring appear once the remaining launch time drops under 1800 updates. Towers register
 * in GameSpace.sporeTowers on Awake and leave a PowerZone and terrain pad behind when destroyed.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class SporeTowerManager : UnitManager
{
	/// <summary>
	/// Shared cap checked against GameSpace.instance.spores.Count before each launch, so all towers
	/// together stop launching while 100 spores are alive.
	/// </summary>
	private const int MAX_GLOBAL_SPORECOUNT = 100;

	[System.NonSerialized]
	public int initialDelay = 3600;
	[System.NonSerialized]
	public int waveInterval = 2250;
	[System.NonSerialized]
	public int waveCount = 1;

	/// <summary>
	/// Updates left before a blocked wave is retried; while it is above zero the tower does not
	/// launch, even with full ammo.
	/// </summary>
	private int suppressCount = 0;
	private int SUPPRESS_TIME = 90;
	private Transform finsTransform;
	/// <summary>
	/// Update count at this tower's first GameUpdate, or -1 until then; the build bar measures
	/// progress from here to initialDelay.
	/// </summary>
	private int startUpdateCount = -1;
	private int _sporePayload = 50000000;
	private UILabel infoLabel;
	private UILabel sporeInfoLabel;
	[System.NonSerialized]
	public int remainingLaunchTime;
	private IndicatorRingEffectManager indicatorRing = null;
	/// <summary>
	/// The waveCount last written to sporeInfoLabel, so Update only rebuilds the text when
	/// waveCount changes.
	/// </summary>
	private int setWaveCount = 0;
	/// <summary>
	/// Set when the pre-launch event is shown so it appears once per wave, and cleared after a
	/// successful launch.
	/// </summary>
	private bool gameEventShown = false;

	public int sporePayload
	{
		get
		{
			return _sporePayload;
		}
		// Setting the payload also recolors the fins, including when ReadXML restores it.
		set
		{
			_sporePayload = value;
			SetFinColor();
		}
	}

	public override void Awake()
	{
		// Registration happens before base.Awake; RemoveFromDatastructures, called from
		// DestroyUnit, undoes it.
		GameSpace.instance.sporeTowers.Add(this);
		base.Awake();
		isBuilding = false;
		finsTransform = transform.Find("Fins");
	}

	public override void Start()
	{
		base.Start();
		infoLabel = LabelManager.GetLabel(transform, "", new Vector3(0f, 15f, 0f), false, UIWidget.Pivot.Center);
		sporeInfoLabel = LabelManager.GetLabel(transform, "", new Vector3(0f, 5f, 0f), false, UIWidget.Pivot.Center);
		sporeInfoLabel.text = waveCount.ToString() + " spores";
		setWaveCount = waveCount;
		SetFinColor();
	}

	/// <summary>
	/// Fins are tinted blue for a payload of zero or more and white for a negative payload; does
	/// nothing if the Fins child was not found.
	/// </summary>
	private void SetFinColor()
	{
		if (finsTransform != null)
		{
			if (sporePayload >= 0)
			{
				finsTransform.GetComponent<PackedSprite>().SetColor(new Color(0.5f, 0.5f, 1f));
			} else
			{
				finsTransform.GetComponent<PackedSprite>().SetColor(Color.white);
			}
		}
	}

	public override void Update()
	{
		base.Update();

		if (waveCount != setWaveCount)
		{
			sporeInfoLabel.text = waveCount.ToString() + " spores";
			setWaveCount = waveCount;
		}

		// Returns early while the pointer is over a UI element, leaving the spore count label
		// shown or hidden as it was.
		if (UICamera.hoveredObject != null) return;

		Vector3 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int gsx = GameSpace.instance.GetGameSpaceX(wp.x);
		int gsy = GameSpace.instance.GetGameSpaceY(wp.y);

		// Shows the count only while the pointer is within one cell of the tower on both axes, a 3
		// by 3 block.
		if (Mathf.Abs(gsx - gameSpaceX) < 2 && Mathf.Abs(gsy - gameSpaceY) < 2)
		{
			sporeInfoLabel.enabled = true;
		} else
		{
			sporeInfoLabel.enabled = false;
		}
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		if (indicatorRing != null) indicatorRing.Abort();

		RemoveFromDatastructures();

		// The tower's cell is read before base.DestroyUnit runs and used afterwards to place a
		// PowerZone and a terrain pad; this is skipped while the map is being resized.
		int gsx = gameSpaceX;
		int gsy = gameSpaceY;

		base.DestroyUnit(explosionEffect, scale, manual);

		if (!GameSpace.instance.resizingMap)
		{
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", gsx, gsy, false);
			GameSpace.instance.terrain.CreatePad(gsx, gsy);
		}

		if (infoLabel != null) Destroy(infoLabel);
		if (sporeInfoLabel != null) Destroy(sporeInfoLabel);
	}

	public void RemoveFromDatastructures()
	{
		GameSpace.instance.sporeTowers.Remove(this);
	}

	public override void GameUpdate()
	{
		// Latched once, so the build bar starts at zero for a tower that first updates mid-game.
		if (startUpdateCount == -1)
		{
			startUpdateCount = GameSpace.instance.updateCount;
		}

		base.GameUpdate();
		
		if (GameSpace.instance.updateCount <= initialDelay)
		{
			float buildPercentage = 1;
			if (initialDelay > 0)
			{
				// Example: startUpdateCount 600, initialDelay 3600 and updateCount 2100 give 1500
				// / 3000 = 0.5, shown as Build: 50%.
				buildPercentage = (float)(GameSpace.instance.updateCount - startUpdateCount) / (initialDelay - startUpdateCount);
			}
			
			finsTransform.localScale = new Vector3(buildPercentage, buildPercentage, 1);
			if (infoLabel != null)
				infoLabel.text = "Build: " + ((int)(buildPercentage * 100)).ToString() + "%";

			// Ammo is held at zero for the whole build phase, so charging starts from empty.
			ammo = 0;
		} else
		{
			int freezeState = GameSpace.instance.freezeMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
			// A frozen cell pauses the fin pulse, ammo charging and the suppress countdown, but
			// not the indicator ring logic further down.
			if (freezeState <= 0)
			{
				float updateCountScaler = (GameSpace.instance.updateCount - 1) / 30f;
				// The sine pulse keeps the fin scale between 1 and about 1.29.
				float finsScale = 1 + (1 + Mathf.Sin(updateCountScaler)) / 7f;
				finsTransform.localScale = new Vector3(finsScale, finsScale, 1);

				// A waveInterval of zero or less fills the ammo in one update.
				if (waveInterval > 0)
				{
					ammo += MAX_AMMO / waveInterval;
				}
				else
				{
					ammo += MAX_AMMO; // Fire next update
				}

				if (ammo > MAX_AMMO) ammo = MAX_AMMO;

				remainingLaunchTime = (int)((MAX_AMMO - ammo) / MAX_AMMO * waveInterval);

				if (infoLabel != null)
					infoLabel.text = GameSpace.GetTimeString(remainingLaunchTime / 30f, true);

				if (remainingLaunchTime < 1800 && !gameEventShown)
				{
					gameEventShown = true;
					// Truncates to two decimals: 12345678 gives 12.345678 * 100 = 1234, shown as
					// 12.34, and the default 50000000 shows as 50.
					float displayPayload = ((int)(sporePayload / 1000000f * 100)) / (float)100;
					GameSpace.instance.GetComponent<GameEventManager>().ShowEvent(GameEventWidgetManager.GRAY, Color.white, "SporeTower", "Spores: " + waveCount.ToString(), "Payload: " + displayPayload, new Vector2(transform.localPosition.x, transform.localPosition.y));
				}

				if (ammo >= MAX_AMMO && suppressCount == 0)
				{
					// Fire bullet
					bool fired = false;
					// Once one spore has launched, fired stays true, so the break only ends the
					// loop when the first attempt fails; later attempts each still check the
					// global cap.
					for (int i = 0; i < waveCount; i++)
					{
						if (GameSpace.instance.spores.Count < MAX_GLOBAL_SPORECOUNT)
						{
							if (Fire())
							{
								fired = true;
							}
						}
						if (!fired) break;
					}

					if (fired)
					{
						if (GameSettings.sporeAlarm)
						{
							AudioController.Play ("sporeAlarm");
						}
						ammo = 0;
						gameEventShown = false;
					}
					else
					{
						// The retry delay is the cell index modulo 90 plus 90, giving 90 to 179
						// updates; for example, index 200 gives 20 + 90 = 110, so towers at
						// different cells retry at different times.
						suppressCount = (gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH) % SUPPRESS_TIME + SUPPRESS_TIME;
					}
				}

				// Wait for some pseudo-random amount of time before trying again
				if (suppressCount > 0)
				{
					suppressCount--;
				}
			}

			// Uses the last computed remainingLaunchTime, so while the cell is frozen the ring
			// follows the value from before the freeze.
			if (remainingLaunchTime < 1800)
			{
				if (indicatorRing == null)
				{
					indicatorRing = (IndicatorRingEffectManager)EffectManager.GetEffect("IndicatorRing", transform.localPosition + new Vector3(0, 0, -0.01f), new Vector3(2, 2, 1), 1, 30);
				}
			} else if (indicatorRing != null)
			{
				indicatorRing.Abort();
				indicatorRing = null;
			}
		}
	}

	public bool Fire()
	{
		// Returns false if no target exists or the pool hands back no Spore; GameUpdate counts
		// that as a failed launch.
		UnitManager t = GetTarget();
		if (t != null)
		{
			SporeManager ammo = AmmoManager.GetAmmo ("Spore") as SporeManager;
			if (ammo != null)
			{
				ammo.coords = coords + new Vector3(0, 0, 0.01f);
				ammo.health = 1f;
				ammo.targetX = t.coordX;
				ammo.targetY = t.coordY;
				float dsx = t.coordX - coordX;
				float dsy = t.coordY - coordY;
				float startingDistance = Mathf.Sqrt(dsx * dsx + dsy * dsy);
				ammo.startingDistance = startingDistance;
				ammo.CREEPER_PAYLOAD = sporePayload;
				PackedSprite ps = ammo.GetComponent<PackedSprite>();
				// Spores with zero or negative payload are white; positive ones take a modified
				// level-2 creeper color.
				if (ammo.CREEPER_PAYLOAD <= 0)
				{
					ps.SetColor(Color.white);
				}
				else
				{
					ps.SetColor(SporeManager.ModifiedColor(CreeperTexture.GetColorFromLevel(2), 1.3f));
				}

				AudioController.Play ("sporeFire");

				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Scans every object tagged UnitTag and keeps friendly, finished, undestroyed units of the
	/// listed structure types. It then picks one by GameSpace.instance.Rand() modulo the count, and
	/// returns null when none qualify.
	/// </summary>
	public UnitManager GetTarget()
	{
		List<UnitManager> potentialTargets = new List<UnitManager>();
		
		GameObject[] us = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach (GameObject u in us)
		{
			UnitManager mm = u.GetComponent<UnitManager>();
			if (mm != null && mm.friendly && !mm.isBuilding && !mm.destroyed)
			{
				if ((mm is CollectorManager || mm is RelayManager || mm is ReactorManager || mm is StorageManager || mm is LandingPadManager || mm is PulseCannonManager || mm is MortarManager
					|| mm is TerraPodManager || mm is SupplyDroneLandingPadManager || mm is BerthaManager))
				{
					potentialTargets.Add(mm);
				}
			}
		}
		
		if (potentialTargets.Count > 0)
		{
			int randomVar = GameSpace.instance.Rand();
			int index = randomVar % potentialTargets.Count;
			return potentialTargets[index];
		}
		else return null;
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "SporeTower");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode stNode = base.WriteXML(doc);
		// Tags written here must match the ones read in ReadXML.
		XMLHelper.WriteNode(stNode, "stid", initialDelay);
		XMLHelper.WriteNode(stNode, "stwi", waveInterval);
		XMLHelper.WriteNode(stNode, "stwc", waveCount);
		XMLHelper.WriteNode(stNode, "stsp", sporePayload);
		XMLHelper.WriteNode(stNode, "sts", suppressCount);
		// startUpdateCount is saved so a loaded tower continues its build bar instead of
		// restarting it.
		XMLHelper.WriteNode(stNode, "suc", startUpdateCount);
		return stNode;
	}

	public override void ReadXML(XmlNode node)
	{
		initialDelay = XMLHelper.ReadIntNode(node, "stid");
		waveInterval = XMLHelper.ReadIntNode(node, "stwi");
		waveCount = XMLHelper.ReadIntNode(node, "stwc");
		sporePayload = XMLHelper.ReadIntNode(node, "stsp");
		suppressCount = XMLHelper.ReadIntNode(node, "sts");
		startUpdateCount = XMLHelper.ReadIntNode(node, "suc");
		// Tower fields are read before base.ReadXML runs.
		base.ReadXML(node);
	}
}
