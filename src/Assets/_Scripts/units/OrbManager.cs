/*
 * Moves an orb around a fixed local offset in a pulsing oscillating path. Each game update turns
 * the update count into a time value, derives x/y/z from nested sines, can drop a trail effect,
 * and then calls the AmmoManager update. RandomizeValues varies the path for each orb, and the
 * color property keeps the sprite tint and a cached value together.
 */
using UnityEngine;
using System;
using System.Xml;

public class OrbManager : AmmoManager
{
	
	[NonSerialized] public float amplitudeScaleX = 5f;
	[NonSerialized] public float amplitudeScaleY = 5f;
	[NonSerialized] public float amplitudeScaleZ;
	
	[NonSerialized] public float amplitudeSpeedX = 1f;
	[NonSerialized] public float amplitudeSpeedY = 0.8f;
	[NonSerialized] public float amplitudeSpeedZ;
	
	[NonSerialized] public float deltaSpeedX = 5f;
	[NonSerialized] public float deltaSpeedY = 3f;
	[NonSerialized] public float deltaSpeedZ;
	
	[NonSerialized] public float offsetX;
	[NonSerialized] public float offsetY;
	[NonSerialized] public float offsetZ = -0.01f;

	[NonSerialized] public bool createTrail;
	
	private Color _color;
	
	/// <summary>
	/// The setter tints the PackedSprite first and then caches the value, so reads return the last
	/// tint applied. The component is fetched again on every set.
	/// </summary>
	public Color color {
		get {
			return _color;
		}
		set {
			PackedSprite packedSprite = GetComponent<PackedSprite>();
			packedSprite.SetColor(value);
			_color = value;
		}
	}
	
	public OrbManager() : base() {}
	
	public override void Awake()
	{
		base.Awake();
	}
	
	public override void Start()
	{
		base.Start();

	}
	
	/// <summary>
	/// Draws from GameSpace's shared master random, so the values depend on everything else that
	/// consumes it. Scales fall in [5,8), amplitude speeds in [2,5) and delta speeds in [1,3). All
	/// Z terms are zeroed, so dz reduces to offsetZ.
	/// </summary>
	public void RandomizeValues()
	{
		System.Random random = GameSpace.instance.masterRandom;
		
		amplitudeScaleX = 5f + (float)random.NextDouble() * 3f;
		amplitudeScaleY = 5f + (float)random.NextDouble() * 3f;
		amplitudeScaleZ = 0;
	
		amplitudeSpeedX = 2f + (float)random.NextDouble() * 3f;
		amplitudeSpeedY = 2f + (float)random.NextDouble() * 3f;
		amplitudeSpeedZ = 0;
	
		deltaSpeedX = 1f + (float)random.NextDouble() * 2f;
		deltaSpeedY = 1f + (float)random.NextDouble() * 2f;
		deltaSpeedZ = 0;
	}
	
	public override void GameUpdate()
	{
		float time = ((float)updateCount / BLOCK_UPDATE_RATE) * Mathf.PI;
		
		// The factor (sin+1)/2+1 swings between 1 and 2, so the radius pulses between one and two
		// times amplitudeScale. For example, amplitudeScaleX 5 with a sine of 0 gives 7.5, and dx
		// then stays within ±7.5 of offsetX.
		float ampScaleX = ((Mathf.Sin(time * amplitudeSpeedX) + 1f) / 2f + 1f) * amplitudeScaleX;
		float ampScaleY = ((Mathf.Sin(time * amplitudeSpeedY) + 1f) / 2f + 1f) * amplitudeScaleY;
		float ampScaleZ = ((Mathf.Sin(time * amplitudeSpeedZ) + 1f) / 2f + 1f) * amplitudeScaleZ;
		
		float dx = Mathf.Sin(time * deltaSpeedX) * ampScaleX + offsetX;
		float dy = Mathf.Sin(time * deltaSpeedY) * ampScaleY + offsetY;
		float dz = Mathf.Sin(time * deltaSpeedZ) * ampScaleZ + offsetZ;
		
		coords = new Vector3(dx, dy, dz);

		if (createTrail) {
			CreateTrail();
		}
		
		base.GameUpdate();
	}
	
	private void CreateTrail()
	{
		// Spawns a trail only on even update counts, which halves the effect rate. The trail's
		// position is the parent's local position plus this orb's, pushed 0.01 further along z.
		if (updateCount % 2 == 0) {
			Vector3 trailPos = transform.parent.transform.localPosition + transform.localPosition;
			
			trailPos.z += 0.01f;
			
			EffectManager.GetEffect("MoveTrail", trailPos, new Vector3(1f, 1f, 1f), 0.01f);
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Orb");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode node = base.WriteXML(doc);
		
		return node;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
	}
}
