/*
 * Moves a pooled shot in a straight line toward a target point at MOVE_SPEED per game update,
 * optionally lowering its height as it nears. On arrival it plays an effect, returns itself to the
 * pool and calls Stun(0) on every friendly unit in its cell. targetX, targetY and startingDistance
 * are set by the code that fires it, and the XML methods save and restore them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class RunnerBulletManager : AmmoManager 
{  
  public float MOVE_SPEED;

  [System.NonSerialized]
  public float targetX;
  [System.NonSerialized]
  public float targetY;
  
  [System.NonSerialized]
  public float startingDistance;
  
  public bool changeAltitude;
  
  public override void Start () 
	{
	  showHealthBar = false;
	  
	  base.Start();
	}
	
  public override void GameUpdate()
  {
	  float deltaX = targetX - coordX;
	  float deltaY = targetY - coordY;
	  
	  float deltaZ = targetY - transform.localPosition.y;
	  
    float distance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
    float angle = Mathf.Atan2(deltaZ, deltaX) * 180.0f / Mathf.PI;

    // Arrival is when less than one step remains, so the shot snaps onto the target rather than
    // overshooting it.
    if (distance < MOVE_SPEED)
    {
      if (changeAltitude)
      {
        coords = new Vector3(targetX, targetY, -0.01f);
      }
      else
      {
        coords = new Vector3(targetX, targetY, coordZ);
      }
      
      Kaboom();
    }
    else
    {
      // Height scales with the fraction of the trip still left. With startingDistance 20 and 10
      // remaining, coordZ is half of -MAX_ALTITUDE, and it nears zero on arrival.
      if (changeAltitude) coordZ = -distance / startingDistance * MAX_ALTITUDE;
      
    	coords = new Vector3(coordX + deltaX / distance * MOVE_SPEED, coordY + deltaY / distance * MOVE_SPEED, coordZ);
    }

    rotation = angle;
    
    base.GameUpdate();
  }
    
  void Kaboom()
  {
    if (GameSpace.instance.showExplosions) EffectManager.GetEffect("ShotExplosion", gameObject.transform.localPosition + new Vector3(0.0f, 0.0f, -1.01f), new Vector3(0.4f, 0.4f, 1.0f), 0.10f);
    
    Pool();

    int huX = GameSpace.instance.GetGameSpaceX(coordX);
    int huY = GameSpace.instance.GetGameSpaceY(coordY);  
    
    // Looks up the friendly units in the bullet's current grid cell.
    HashSet<UnitManager> units = GameSpace.instance.friendlyUnitMap.GetUnits(gameSpaceX, gameSpaceY);

    foreach (UnitManager unit in units)
    {   
      unit.Stun(0);
    }
    
    AudioController.Play("PulseExplosion");
  }
  
  public override XmlElement GetXMLRoot(XmlNode doc) 
  { 
    return XMLHelper.WriteNode(doc, "RunnerBullet");
  }  
  
  public override XmlNode WriteXML(XmlNode doc)
  {
    XmlNode node = base.WriteXML(doc);

    XMLHelper.WriteNode(node, "tX", targetX);
    XMLHelper.WriteNode(node, "tY", targetY);
    XMLHelper.WriteNode(node, "sD", startingDistance);
    
    return node;
  }
  
  public override void ReadXML(XmlNode node)
  {  
    targetX = XMLHelper.ReadFloatNode(node, "tX"); 
    targetY = XMLHelper.ReadFloatNode(node, "tY"); 
    startingDistance = XMLHelper.ReadFloatNode(node, "sD");
    
    base.ReadXML(node);
  }
}
