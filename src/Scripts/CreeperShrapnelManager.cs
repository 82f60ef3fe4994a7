/*
 * Flies a creeper shrapnel piece horizontally toward its target along a sine arc, with peak height
 * set to half of startingDistance. On arrival it removes itself from GameSpace.creeperShrapnel,
 * pools itself, and either damages the first deployed shield covering its cell or drops its
 * creeper payload there. startingDistance should be set through its property, here or in ReadXML,
 * so MAX_ALTITUDE stays tied to it.
 */
using UnityEngine;
using System.Xml;

public class CreeperShrapnelManager : AmmoManager {
	[System.NonSerialized]
	public float targetX;
	
	[System.NonSerialized]
	public float targetY;
	
	[System.NonSerialized]
	public bool realInstance;
	
	public float MOVE_SPEED	= 1.0f;
	
	[System.NonSerialized]
	public int CREEPER_PAYLOAD = 10000000;
	
	/// <summary>
	/// Starts at 1 so the arc formula never divides by zero before it is set.
	/// </summary>
	private float _startingDistance = 1;
	
	private int rotationRate;
	
	public bool changeAltitude = true;
	
	public CreeperShrapnelManager() : base() {}
	
	public float startingDistance {
		get {
			return _startingDistance;
		}
		set {
			_startingDistance = value;
			// Peak height is half the launch distance. A 100-unit throw peaks at 50.
			MAX_ALTITUDE = _startingDistance * 0.5f;
		}
	}
	
	public override void Awake() {
		base.Awake();
	}
	
	public override void Start() {
		showHealthBar = false;
		
		base.Start();
		
		PackedSprite ps = GetComponent<PackedSprite>();
		ps.SetColor( CreeperTexture.GetColorFromLevel(7) );
		
		// Spin rate is derived from the target coordinates, so pieces aimed at the same point spin
		// alike.
		rotationRate = ((int)targetX + (int)targetY * GameSpace.GAMESPACE_WIDTH * 8) % 100 - 50;
	}
	
	public override void GameUpdate() {
		float xDiff = targetX - coordX;
		float yDiff = targetY - coordY;
		float totalDiff = Mathf.Sqrt( xDiff*xDiff + yDiff*yDiff );
		if( totalDiff < MOVE_SPEED ) {
			coords = new Vector3( targetX, targetY, coordZ );
			Kaboom();
		} else {
			// interpolate altitude from 0 to maxAltitude then to 0
			// path is ease-in-and-out
			if(changeAltitude)
				coordZ = -Mathf.Sin( totalDiff / startingDistance * Mathf.PI ) * MAX_ALTITUDE;
			
			coords = new Vector3( coordX + xDiff / totalDiff * MOVE_SPEED,
								  coordY + yDiff / totalDiff * MOVE_SPEED,
								  coordZ );
		}
		
		rotation = rotation + rotationRate;
		
		base.GameUpdate();
	}
	
	private void CreateTrail() {
		if( updateCount % 2 == 0 ) {
			Vector3 loc = transform.localPosition;
			loc.z += 0.01f;
			EffectManager.GetEffect( "ShortTrail", loc, new Vector3(1.0f, 1.0f, 1.0f), 1.0f / 200 );
		}
	}
	
	private void Kaboom() {
		// Removes itself from the tracking list before pooling.
		GameSpace.instance.creeperShrapnel.Remove( this );
		
		if( GameSpace.instance.showExplosions ) {
			EffectManager.GetEffect( "MortarShellExplosion", 
				gameObject.transform.localPosition, new Vector3(0.4f, 0.4f, 1), 1.0f/30 );
		}
		
		Pool();
		
		// A covering shield takes 0.4 damage instead, and no creeper is placed.
		ShieldGeneratorManager shield = GetShield();
		if( shield != null ) {
			shield.Damage( 0.4f );
		} else {
			GameSpace.instance.creeperSimulation.SetCreeper(CREEPER_PAYLOAD, gameSpaceX, gameSpaceY, true);
		}
	}
	
	/// <summary>
	/// Returns the first deployed shield, in list order, whose range circle covers this grid cell,
	/// or null if none does.
	/// </summary>
	private ShieldGeneratorManager GetShield() {
		foreach( ShieldGeneratorManager sgm in GameSpace.instance.shieldGenerators ) {
			if( !sgm.deployed )
				continue;
			
			int xDiff = sgm.gameSpaceX - gameSpaceX;
			int yDiff = sgm.gameSpaceY - gameSpaceY;
			int distSqr = xDiff*xDiff + yDiff*yDiff;
			
			if( distSqr <= sgm.RANGE*sgm.RANGE ) {
				return sgm;
			}
		}
		return null;
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc) {
		return XMLHelper.WriteNode(doc, "CreeperShrapnel");
	}
	
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
		XMLHelper.WriteNode(node, "tX", targetX);
		XMLHelper.WriteNode(node, "tY", targetY);
		XMLHelper.WriteNode(node, "sD", startingDistance);
		XMLHelper.WriteNode(node, "C_P", CREEPER_PAYLOAD);
		return node;
	}
	
	public override void ReadXML(XmlNode node) {
		targetX = XMLHelper.ReadFloatNode(node, "tX");
		targetY = XMLHelper.ReadFloatNode(node, "tY");
		
		// Assigned through the property so the saved distance also restores MAX_ALTITUDE.
		startingDistance = XMLHelper.ReadFloatNode(node, "sD");
		
		CREEPER_PAYLOAD = XMLHelper.ReadIntNode(node, "C_P");
		
		base.ReadXML(node);
	}
}
