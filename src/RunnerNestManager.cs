/*
 * A nest that first builds itself and then spawns Runner units on a countdown, but only while its
 * cell has a positive digitalisData value and is not frozen. GameUpdate runs once per game tick
 * and raises health while building. Once built, it calls CreateRunner when spawnCount has reached
 * zero and both the per-nest cap and the global cap leave room. An unbuilt nest off the digitalis
 * decays instead. Runners report their loss through RunnerDestroyed, which keeps runnerPopulation
 * in step. Update only drives the hover label. DestroyUnit leaves a PowerZone and a pad behind
 * unless the map is being resized.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class RunnerNestManager : UnitManager
{
	[NonSerialized]
	public int MAX_RUNNER_POPULATION = 10;
	[NonSerialized]
	public int RUNNER_SPAWN_INTERVAL = 90;			// assumes 30 ticks per second
	[NonSerialized]
	public float RUNNER_MOVE_SPEED = 2.0f;
	[NonSerialized]
	public int RUNNER_MAX_HEALTH = 10;
	[NonSerialized]
	public int RUNNER_CREEPER_PAYLOAD = 5000000;

	/// <summary>
	/// Compared with GameSpace.instance.runners.Count, so it limits runners from all nests
	/// together, not just this one.
	/// </summary>
	public const int MAX_GLOBAL_RUNNER_POPULATION = 200;
	
	private bool deployed = false;
	[NonSerialized]
	public int spawnCount = 0;
	[NonSerialized]
	public int runnerPopulation = 0;
	
	private UILabel infoLabel;
	/// <summary>
	/// Last interval written to the label; Update rebuilds the text only when RUNNER_SPAWN_INTERVAL
	/// differs from this, for example after ReadXML changed it.
	/// </summary>
	private int setInterval;
	
	public override bool isBuilding
	{
		get
		{
			return base.isBuilding;
		}
		set
		{
			base.isBuilding = value;
			// Exactly one of the two child bodies is shown; both children must exist, since
			// Transform.Find returns null for a missing name.
			if(value == true)
			{
				transform.Find("BuiltBody").renderer.enabled = false;
				transform.Find("UnbuiltBody").renderer.enabled = true;
			}
			else
			{
				transform.Find("BuiltBody").renderer.enabled = true;
				transform.Find("UnbuiltBody").renderer.enabled = false;
			}
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		
		// Starting unbuilt shows UnbuiltBody until GameUpdate finishes the build.
		isBuilding = true;
	}
	
	public override void Start()
	{
		GameSpace.instance.runnerNests.Add(this);
		
		base.Start();
		
		infoLabel = LabelManager.GetLabel(transform, "", new Vector3(0, 15, 0), false, UIWidget.Pivot.Center);
		
		// Ticks become seconds truncated to one decimal: 90 ticks gives 3.0, and 100 ticks gives
		// 3.333, which becomes 33 and then 3.3.
		float seconds = ((float)RUNNER_SPAWN_INTERVAL / 30.0f);
		float trunc = (float)(int)(seconds * 10.0f) / 10.0f;
		infoLabel.text = "Spawn Interval: " + trunc.ToString() + " sec";
		
		setInterval = RUNNER_SPAWN_INTERVAL;
	}
	
	public override void Update()
	{
		base.Update();
		
		// While the pointer is over a UI widget the hover test is skipped, and the label keeps its
		// last visibility.
		if(UICamera.hoveredObject != null)
		{
			return;
		}
		
		Vector3 newCoords = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int mouseOverGameSpaceX = GameSpace.instance.GetGameSpaceX(newCoords.x);
		int mouseOverGameSpaceY = GameSpace.instance.GetGameSpaceY(newCoords.y);
		
		// The label shows only when the cursor's cell lies within one cell of the nest on both
		// axes, a 3x3 block.
		if((Mathf.Abs(mouseOverGameSpaceX - gameSpaceX) < 2) && (Mathf.Abs(mouseOverGameSpaceY - gameSpaceY) < 2))
		{
			infoLabel.enabled = true;
		}
		else
		{
			infoLabel.enabled = false;
		}
		
		if(setInterval != RUNNER_SPAWN_INTERVAL)
		{
			setInterval = RUNNER_SPAWN_INTERVAL;
			float seconds = ((float)RUNNER_SPAWN_INTERVAL / 30.0f);
			float trunc = (float)(int)(seconds * 10.0f) / 10.0f;
			infoLabel.text = "Spawn Interval: " + trunc.ToString() + " sec";
		}
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.runnerNests.Remove(this);
		// The nest's cell is copied before base.DestroyUnit runs and is used to place the
		// replacement PowerZone and pad.
		int oldGameSpaceX = gameSpaceX;
		int oldGameSpaceY = gameSpaceY;
		
		base.DestroyUnit(explosionEffect, scale, manual);
		
		if(GameSpace.instance.resizingMap == false)
		{
			GameSpace.instance.commandCenter.CreateUnit("PowerZone", oldGameSpaceX, oldGameSpaceY);
			GameSpace.instance.terrain.CreatePad(oldGameSpaceX, oldGameSpaceY);
		}
		
		if(infoLabel != null)
		{
			Destroy(infoLabel);
		}
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		// Row-major index into the map; a value above zero pauses building, spawning and the
		// countdown.
		int isFrozenNow = GameSpace.instance.freezeMap[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
		
		// put the Nest down
		if(GameSpace.instance.digitalis.digitalisData[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH] > 0)		// over CSA
		{
			if(isFrozenNow <= 0)
			{
				if(isBuilding)
				{
		            // Health rises by 1/90 per tick, so a BUILD_COST of 1 takes 90 ticks. When
		            // health reaches the cost it jumps to MAX_HEALTH and the nest counts as built.
		            health += 1.0f / 90.0f;
		            if(health >= BUILD_COST)
		            {
		                health = MAX_HEALTH;
		                if(isBuilding)
		                {
		                    isBuilding = false;
		                }
		            }
				}
				// check if we need to create another Runner
				else if((spawnCount <= 0) && (runnerPopulation < MAX_RUNNER_POPULATION) && (GameSpace.instance.runners.Count < MAX_GLOBAL_RUNNER_POPULATION))
				{
					// The countdown restarts at the interval right after a spawn. The decrement
					// below then runs in the same tick, so 90 becomes 89 at once.
					CreateRunner();
					spawnCount = RUNNER_SPAWN_INTERVAL;
				}
			}
		}
		else if(isBuilding)   // if not over CSA, rebuilding doesn't happen
		{
			// Off the digitalis, an unbuilt nest loses health at the build rate, clamped at zero.
			// A built nest only stops spawning.
			health -= 1.0f / 90.0f;
			if(health < 0)
			{
				health = 0;
			}
		}
		
		// The countdown keeps running off the digitalis and pauses only while the cell is frozen.
		if((spawnCount > 0) && (isFrozenNow <= 0))
		{
			spawnCount--;
		}
	}
	
	public void RunnerDestroyed(RunnerManager runner)
	{
		// Each runner made by CreateRunner holds this nest in its nest field; this decrement frees
		// one spawn slot.
		runnerPopulation--;
	}
	
	private void CreateRunner()
	{
		// The new runner takes this nest's speed, health and payload settings, starts at full
		// health, and counts toward runnerPopulation.
		GameObject packetObj = (GameObject)GameSpace.instance.commandCenter.CreateUnit("Runner", gameSpaceX, gameSpaceY);
		RunnerManager runnerManager = packetObj.GetComponent<RunnerManager>();
		runnerManager.MOVE_SPEED = RUNNER_MOVE_SPEED;
		runnerManager.MAX_HEALTH = RUNNER_MAX_HEALTH;
		runnerManager.CREEPER_PAYLOAD = RUNNER_CREEPER_PAYLOAD;
		runnerManager.health = runnerManager.MAX_HEALTH;
		runnerManager.nest = this;
		runnerPopulation++;
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "RunnerNest");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "rn_MRP", MAX_RUNNER_POPULATION);
		XMLHelper.WriteNode(node, "rn_RSI", RUNNER_SPAWN_INTERVAL);
		XMLHelper.WriteNode(node, "rn_RMS", RUNNER_MOVE_SPEED);
		XMLHelper.WriteNode(node, "rn_RMH", RUNNER_MAX_HEALTH);
		XMLHelper.WriteNode(node, "rn_RCP", RUNNER_CREEPER_PAYLOAD);
		XMLHelper.WriteNode(node, "rn_sc", spawnCount);
		XMLHelper.WriteNode(node, "rn_rp", runnerPopulation);
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		// Each setting is overwritten only if its node is present, otherwise it keeps its current
		// value; the two counters are read unconditionally.
		if(XMLHelper.NodeExists(node, "rn_MRP"))
		{
			MAX_RUNNER_POPULATION = XMLHelper.ReadIntNode(node, "rn_MRP");
		}
		if(XMLHelper.NodeExists(node, "rn_RSI"))
		{
			RUNNER_SPAWN_INTERVAL = XMLHelper.ReadIntNode(node, "rn_RSI");
		}
		if(XMLHelper.NodeExists(node, "rn_RMS"))
		{
			RUNNER_MOVE_SPEED = XMLHelper.ReadFloatNode(node, "rn_RMS");
		}
		if(XMLHelper.NodeExists(node, "rn_RMH"))
		{
			RUNNER_MAX_HEALTH = XMLHelper.ReadIntNode(node, "rn_RMH");
		}
		if(XMLHelper.NodeExists(node, "rn_RCP"))
		{
			RUNNER_CREEPER_PAYLOAD = XMLHelper.ReadIntNode(node, "rn_RCP");
		}		
		spawnCount = XMLHelper.ReadIntNode(node, "rn_sc");
		runnerPopulation = XMLHelper.ReadIntNode(node, "rn_rp");
	}
}
