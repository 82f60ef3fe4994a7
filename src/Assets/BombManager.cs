/*
 * Moves a dropped bomb by fixed per-update deltas until its depth reaches zero, then detonates it.
 * On detonation it releases anti-creeper at the landing cell unless that cell's aeMap value is
 * positive. The falling sound's pitch follows altitude and is stopped on detonation, destruction
 * or pause. The deltas, damage fields and payload are set by the launcher and saved and restored
 * through XML.
 */
using UnityEngine;
using System;
using System.Xml;

public class BombManager : AmmoManager
{
	public int AC_PAYLOAD;
	
	//x,y target
	[NonSerialized]
	public float deltaX;
	[NonSerialized]
	public float deltaY;
	[NonSerialized]
	public float deltaZ;
	
	private AudioObject droppingSound;
	
	[NonSerialized]
	public int DAMAGE_COUNT = 1;
	[NonSerialized]
	public int DAMAGE_MAXDIST = 1;
	[NonSerialized]
	public int DAMAGE_AMT = -1;
	
	public override void Start()
	{
		showHealthBar = false;  //need to kill the health bar that is defined in unit manager
		base.Start();
	}
	
	public override void Update()
	{
		base.Update();
		
		HandleSound();
	}
	
	public override void GameUpdate()
	{
		float rotation = Mathf.Atan2(deltaY, deltaX) * 180f / Mathf.PI;
		
		// The sway is a sine of the update count that adds up to ±13° to the heading on the line
		// below.
		float wiggle = Mathf.Sin(updateCount/5);
		
		// Bombs start at negative z and deltaZ brings them toward 0. Reaching or passing 0 counts
		// as landing.
		if(coordZ >= 0)
		{
			Kaboom();
		}
		else
		{		
			
			coords = new Vector3(coordX + deltaX, coordY + deltaY, coordZ + deltaZ);
		}

		this.rotation = rotation + wiggle * 13;
		
		base.GameUpdate();
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		if(droppingSound != null)
		{
			droppingSound.Stop();
			droppingSound = null;
		}
		
		base.DestroyUnit(explosionEffect, scale, manual); 
	}
	
	
	private void HandleSound()
	{
		if(!GameSpace.instance.paused && !destroyed && !GameSpace.instance.firstUpdate)
		{
			if(droppingSound == null)
			{
				droppingSound = AudioController.Play("bombDrop");
			}
			
			if(droppingSound != null)
			{
				// Pitch changes with altitude. At coordZ = -MAX_ALTITUDE it is 0.7 + 1.1 = 1.8,
				// and it falls to 0.7 at ground level.
				droppingSound.audio.pitch = 0.7f - 1.1f * coordZ / MAX_ALTITUDE;
			}
		}
		else
		{
			if(droppingSound != null)
			{
				droppingSound.Stop();
				droppingSound = null;
			}
		}
	}
	
	private void Kaboom()
	{
		if(droppingSound != null)
		{
			droppingSound.Stop();
			droppingSound = null;
		}
		
		if(GameSpace.instance.showExplosions)
		{
			EffectManager.GetEffect("MortarShellExplosion", this.gameObject.transform.localPosition, new Vector3(1, 1, 1), 0.05f);
		}
		
		// The grid cell is taken before Pool() so that it is computed from the landing position.
		int x = GameSpace.instance.GetGameSpaceX(coordX), y = GameSpace.instance.GetGameSpaceY(coordY);
		
		Pool();
		
		// The payload is scaled by 5,000,000 and negated, so AC_PAYLOAD 3 adds -15,000,000
		// creeper. Cells with a positive aeMap value get nothing.
		if (GameSpace.instance.aeMap[x + y * GameSpace.GAMESPACE_WIDTH] <= 0)
			GameSpace.instance.creeperSimulation.AddCreeper(x, y, -AC_PAYLOAD * 5000000, true, false);
		
		AudioController.Play("bombExplode");
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "Bomb");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode shellNode = base.WriteXML(doc);

        XMLHelper.WriteNode(shellNode, "dX", deltaX);
        XMLHelper.WriteNode(shellNode, "dY", deltaY);
        XMLHelper.WriteNode(shellNode, "dZ", deltaZ);

        XMLHelper.WriteNode(shellNode, "D_C", DAMAGE_COUNT);
        XMLHelper.WriteNode(shellNode, "D_M", DAMAGE_MAXDIST);
        XMLHelper.WriteNode(shellNode, "D_A", DAMAGE_AMT);

        XMLHelper.WriteNode(shellNode, "AC_P", AC_PAYLOAD);

        return shellNode;
    }

    public override void ReadXML(XmlNode node)
    {
        deltaX = XMLHelper.ReadFloatNode(node, "dX");
        deltaY = XMLHelper.ReadFloatNode(node, "dY");
        deltaZ = XMLHelper.ReadFloatNode(node, "dZ");

        DAMAGE_COUNT = XMLHelper.ReadIntNode(node, "D_C");
        DAMAGE_MAXDIST = XMLHelper.ReadIntNode(node, "D_M");
        DAMAGE_AMT = XMLHelper.ReadIntNode(node, "D_A");

        AC_PAYLOAD = XMLHelper.ReadIntNode(node, "AC_P");

        // The subclass fields are read first and the base state last, which is the reverse of the
        // order WriteXML writes them in.
        base.ReadXML(node);
    }
	
}
