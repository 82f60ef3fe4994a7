/*
 * Places a timed unit that adds a swirling vector field to the creeper simulation around its grid
 * cell and removes it again when it expires. Start deploys the field and creates a countdown
 * label. Each GameUpdate spins the sprite, updates the label, and destroys the unit once
 * updateCount reaches duration. DestroyUnit withdraws the field by applying the same vectors
 * negated. HandleSound keeps the looping effect sound in step with pause state and remaining time.
 */
using UnityEngine;
using System;
using System.Xml;
/// <summary>
/// This Class is for the BlackHole.  It deploys a vortex field to surrounding grid spaces that spins Creeper around it.
/// The field stays until the duration runs out and the unit is destroyed.
///  default RANGE is 25
///  default STRENGTH is 10000000
///  DeployField(true) and DeployField(false) deploy and remove the vortex.
/// </summary>
public class BlackHoleManager : UnitManager {
	
	[NonSerialized]
	public int RANGE = 25;
	[NonSerialized]
	public int STRENGTH = 10000000;
	
	[NonSerialized] //unserialized for unit count
	public int duration;
	
	private bool deployed = false;
	private AudioObject fireSound;
	
	private UILabel onUnitLabel;
	
	public override void Awake()
	{
		base.Awake();  //must be called first
	}
	
	public override void Start()
	{
		base.Start();
		
		DeployField(true);
        onUnitLabel = LabelManager.GetLabel(this.transform, string.Empty, new Vector3(0, 15, -0.01f), false, UIWidget.Pivot.Center);
	}
	
	/// <summary>
	/// Sound state is checked every frame, so pausing stops the sound even when no game updates
	/// run.
	/// </summary>
	public void Update()
	{
		base.Update();
		HandleSound();
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
	{
		// This must run before base.DestroyUnit. DeployField does nothing once destroyed is set,
		// so calling it later would leave the field in the simulation.
		DeployField(false);
		HandleSound();
		
		base.DestroyUnit(explosionEffect, scale, manual);
	}
	
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if(destroyed)
			return;
		
		this.transform.Rotate(new Vector3(0,0,10));
		
		// The remaining updates are divided by 30 and rounded to the nearest whole number. For
		// example, with duration 900 at updateCount 0 the label shows 30, and at updateCount 885
		// it shows 1.
		int countDown = (int) ((duration - updateCount) / 30f + 0.5f);
        onUnitLabel.text = countDown.ToString();
		
		if(updateCount >= duration)
		{
			DestroyUnit(false, 1, false);
			AudioController.Play("blackHoleDone");
			if(GameSpace.instance.showExplosions)
			{
				EffectManager.GetEffect("TotemExplosion", new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -1), 
					new Vector3(1, 1, 1), 0.02f);
				
			}
			
			HandleSound();
		}
	}
	
	
	private void HandleSound()
	{
		// Plays the sound only while active and unpaused and not on the first update. In every
		// other case any playing sound is stopped and its reference cleared, so it can restart
		// later.
		if(!GameSpace.instance.paused && updateCount < duration && !GameSpace.instance.firstUpdate)
		{

			if(fireSound == null)
			{
				fireSound = AudioController.Play("blackhole");
			}
		}
		else
		{
			if(fireSound != null)
			{
				fireSound.Stop();
				fireSound = null;
			}
		}
	}
	
	private void DeployField(bool deploy)
	{

		int maxRange = RANGE;

		if (destroyed) return;
		// The deployed flag makes deploying and removing one-shot each, so the field is never
		// added twice or subtracted when absent.
		if(deploy && deployed) return;
		if(!deploy && !deployed) return;

		deployed = deploy;
		
		for(int j=gameSpaceY - maxRange ; j<= gameSpaceY + maxRange; j++)
            for (int i = gameSpaceX - maxRange; i <= gameSpaceX + maxRange; i++)
            {
                if (i >= 0 && j >= 0 && i < GameSpace.GAMESPACE_WIDTH && j < GameSpace.GAMESPACE_HEIGHT )
                {
                    int distSq = (gameSpaceX - i) * (gameSpaceX - i) + (gameSpaceY - j) * (gameSpaceY - j);

                    // The test covers a strict disc of radius RANGE. The centre cell is skipped
                    // because it has no direction.
                    if (distSq < maxRange*maxRange && distSq != 0)
                    {
						
						float distance = Mathf.Sqrt(distSq);
						
						float deltaX = i - gameSpaceX;
						float deltaY = j - gameSpaceY;
						
						float rotation = Mathf.Atan2(deltaY, deltaX);
						
						// Each vector points away from the centre, turned by up to 45° in
						// proportion to distance. At 12.5 cells of a 25 range the turn is π/8,
						// which gives the swirl.
						rotation = rotation + Mathf.PI/4 * (distance/maxRange); 
						
						float strength = STRENGTH;
						
						deltaX = Mathf.Cos(rotation) * strength;
						deltaY = Mathf.Sin(rotation) * strength;
						
						// On removal the identical vectors are negated and go through the same
						// integer casts, so subtracting them exactly cancels the earlier change.
						if(!deploy)
						{
							deltaX = -deltaX;
							deltaY = -deltaY;
						}
						
						// The same vector is applied to both the evil and the good field arrays.
						GameSpace.instance.creeperSimulation.fieldsEvilDownUp[i + j * GameSpace.GAMESPACE_WIDTH] -= (int)deltaY; 
						GameSpace.instance.creeperSimulation.fieldsEvilRightLeft[i + j * GameSpace.GAMESPACE_WIDTH] -= (int)deltaX;
						
						GameSpace.instance.creeperSimulation.fieldsGoodDownUp[i + j * GameSpace.GAMESPACE_WIDTH] -= (int)deltaY;
						GameSpace.instance.creeperSimulation.fieldsGoodRightLeft[i + j * GameSpace.GAMESPACE_WIDTH] -= (int)deltaX;
                    }
                }
            }
	}
	
	
	public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "BlackHole");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode railgunNode = base.WriteXML(doc);

        XMLHelper.WriteNode(railgunNode, "du", duration);
        XMLHelper.WriteNode(railgunNode, "ra", RANGE);
        XMLHelper.WriteNode(railgunNode, "st", STRENGTH);

        return railgunNode;
    }


    public override void ReadXML(XmlNode node)
    {
        base.ReadXML(node);

        duration = XMLHelper.ReadIntNode(node, "du");
        RANGE = XMLHelper.ReadIntNode(node, "ra");
        STRENGTH = XMLHelper.ReadIntNode(node, "st");
    }
}
