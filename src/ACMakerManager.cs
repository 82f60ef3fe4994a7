/*
 * Maker unit that sits in a shared list for its lifetime. Each tick it looks up an emitter when it
 * has none or the cached one is on another cell. It then copies that emitter's production into its
 * producer's base amount. If no emitter is found, it destroys itself with an explosion.
 */
using System.Xml;
using UnityEngine;

public class ACMakerManager : UnitManager
{
	private ProducerManager pm;

	private ACEmitterManager acEmitter;

	public override void Awake()
	{
		GameSpace.instance.acmakers.Add(this);
		base.Awake();
		pm = GetComponent<ProducerManager>();
	}

	public override void Start()
	{
		base.Start();
	}

	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		GameSpace.instance.acmakers.Remove(this);
		base.DestroyUnit(explosionEffect, scale, manual);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		if (acEmitter == null || gameSpaceX != acEmitter.gameSpaceX || gameSpaceY != acEmitter.gameSpaceY)
		{
			acEmitter = GetACEmitterManager();
			if (acEmitter == null)
			{
				DestroyUnit(true, 1f, false);
			}
			else
			{
				pm.productionBaseAmt = acEmitter.production;
			}
		}
	}

	private ACEmitterManager GetACEmitterManager()
	{
		return null;
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "ACMaker");
	}
}
