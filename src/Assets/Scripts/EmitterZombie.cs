using UnityEngine;
using System.Xml;

/// <summary>
/// Placeholder spawned when an Emitter dies in mission mode 2. amt and interval hold the values to
/// restore.
/// </summary>
public class EmitterZombie : UnitManager {

	[System.NonSerialized] public int amt;
	[System.NonSerialized] public int interval;

	// Use this for initialization
	public override void Awake () {
		base.Awake();
		
		// we don't want this to get drained by supply drones.
		isBuilding = false;
	}
	
	// Use this for initialization
	public override void Start () {
		
		base.Start();
		
	}

	public override void Update () {

		base.Update();
	}
	
	public override void DestroyUnit (bool explosionEffect, float scale, bool manual)
	{
		// Arguments are ignored; this unit never shows an explosion.
		base.DestroyUnit(false, 1f, false);
	}
	
	public override void GameUpdate ()
	{
		base.GameUpdate();

		// if timer is up, do a double transformation.
		if (GameSpace.instance.updateCount >= GameSpace.instance.SURVIVAL_SPAWN_TIME) {
			// Clears every unit on this tile before spawning the Emitter here.
			DestroyUnits();

			// turn back into Emitter.
			GameObject newEmitter = GameSpace.instance.commandCenter.CreateUnit("Emitter", gameSpaceX, gameSpaceY, true);
			EmitterManager eM = newEmitter.GetComponent<EmitterManager>();
			eM.nullifierDamageAmt = 1f/1000f;
			ProducerManager pM = newEmitter.GetComponent<ProducerManager>();
			pM.productionInterval = interval;
			pM.productionBaseAmt = amt;

			// Destroy self.
			DestroyUnit(false);
		}
	}

	// destroys all units on this tile.
	private void DestroyUnits() {
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		
		foreach (GameObject testObject in units) {
			
			// get testUnit's manager
			UnitManager testUnit = testObject.GetComponent<UnitManager>();
			if (testUnit != null && !testUnit.destroyed && testUnit.gameSpaceX == gameSpaceX && testUnit.gameSpaceY == gameSpaceY) {
				testUnit.DestroyUnit(false);
			}
		}
	}
	
	public override XmlElement GetXMLRoot (XmlNode doc) {
		return XMLHelper.WriteNode(doc, "EmitterZombie");
	}
}
