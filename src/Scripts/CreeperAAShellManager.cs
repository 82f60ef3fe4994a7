/*
 * Moves an anti-air shell in a straight 3D line at MOVE_SPEED per update toward a point
 * MAX_ALTITUDE above the target. Altitude is stored as negative z. When it arrives it explodes,
 * returns to the pool, plays a sound and damages airborne fly units near it. SetTarget must be
 * called before it flies, and the target is saved and loaded with the shell.
 */
using UnityEngine;
using System.Xml;

public class CreeperAAShellManager : AmmoManager {
	private float targetX;
	private float targetY;
	
	public float MOVE_SPEED	= 10.0f;
	
	private float DAMAGE_DISTANCE = 40.0f;
	
	public bool changeAltitude = true;
	
	public CreeperAAShellManager() : base() {}
	
	public override void Start() {
		showHealthBar = false;
		
		MAX_ALTITUDE = 80;
		
		base.Start();
	}

	public override void GameUpdate() {
		float xDiff = targetX - coordX;
		float yDiff = targetY - coordY;
		// Adding coordZ works because altitude is negative z. At altitude 30 of 80 the gap is 50.
		float zDiff = MAX_ALTITUDE + coordZ;
		float totalDiff = Mathf.Sqrt( xDiff * xDiff + yDiff * yDiff + zDiff * zDiff );
		// Within one step of the goal it snaps to the exact point instead of overshooting.
		if( totalDiff < MOVE_SPEED ) {
			coords = new Vector3( targetX, targetY, -MAX_ALTITUDE );
			Kaboom();
		} else {
			coords = new Vector3( coordX + xDiff / totalDiff * MOVE_SPEED,
								  coordY + yDiff / totalDiff * MOVE_SPEED,
								  coordZ - zDiff / totalDiff * MOVE_SPEED );
			CreateTrail();
		}
		
		base.GameUpdate();
	}
	
	public void SetTarget( float targetX, float targetY ) {
		this.targetX = targetX;
		this.targetY = targetY;
	}
	
	private void CreateTrail() {
		if( updateCount % 2 == 0 ) {
			Vector3 loc = transform.localPosition;
			loc.z += 0.01f;
			EffectManager.GetEffect( "ShortTrail", loc, new Vector3(0.5f, 0.5f, 1.0f), 1.0f / 200 );
		}
	}
	
	private void Kaboom() {
		if( GameSpace.instance.showExplosions ) {
			EffectManager.GetEffect( "CreeperAAShellExplosion",
				gameObject.transform.localPosition, new Vector3(0.55f, 0.55f, 1), 1.0f/15 );
		}
		
		Pool();
		AudioController.Play("creeperAA");
		
		DamageDrones();
	}

	private void DamageDrones()
	{
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager manager;
		
		float xDist;
		float yDist;
		
		foreach (GameObject e in enemies)
		{
			manager = e.GetComponent<UnitManager>();
			
			// Only FlyManager units that are not landed can be hit.
			if (manager is FlyManager && (manager as FlyManager).currentState != FlyManager.State.Landed)
			{
				xDist = coordX - manager.coordX;
				yDist = coordY - manager.coordY;
				
				if (xDist < DAMAGE_DISTANCE && yDist < DAMAGE_DISTANCE
					&& DAMAGE_DISTANCE * DAMAGE_DISTANCE >= xDist * xDist + yDist * yDist)
				{
					manager.Damage(0.2f);
				}
			}
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc) {
		return XMLHelper.WriteNode(doc, "CreeperAAShell");
	}
	
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "tX", targetX);
		XMLHelper.WriteNode(node, "tY", targetY);
		return node;
	}
	
	/// <summary>
	/// The target is read before base.ReadXML, so it is set before any base-class state that may
	/// depend on it.
	/// </summary>
	public override void ReadXML(XmlNode node) {
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		
		base.ReadXML(node);
	}
}
