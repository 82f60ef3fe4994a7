/*
 * Holds a resource pack of one type (energy, ore or aether) with a current and a maximum amount.
 * It tints its sprite by type and shows a hover label with the amount. The pack joins
 * GameSpace.instance.resourcePacks on Awake and leaves it in DestroyUnit. Start creates the label
 * and caches the main camera, and Update needs both every frame. Type and amounts are saved and
 * restored through the XML methods, and restoring the type re-tints the sprite.
 */
using UnityEngine;
using System.Xml;

public class ResourcePackManager : UnitManager 
{  
  public RESOURCE_TYPE resourceType
  {
    get { return _resourceType; }
    // Setting the type re-tints at once, so code that assigns it, ReadXML included, needs no
    // separate SetColor call.
    set { _resourceType = value; SetColor(); }
  }
  
  public enum RESOURCE_TYPE
  {
    ENERGY = 0,
    ORE = 1,
    AETHER = 2
  }; 
  
  [System.NonSerialized]
  public float max_amt = 250.0f;
  [System.NonSerialized]
  public float amt = 250.0f;
  
  RESOURCE_TYPE _resourceType;
  UILabel infoLabel;
  Camera mainCamera;
  
  public override void Awake()
  {
    GameSpace.instance.resourcePacks.Add(this);
    
    base.Awake();
  }
  
	public override void Start () 
	{
	  base.Start();
	  
	  SetColor();

	  infoLabel = LabelManager.GetLabel(transform, string.Empty, new Vector3(0.0f, 15.0f, 0.0f), false, UIWidget.Pivot.Center);
	  
	  mainCamera = Camera.main;
	}
	
	public override void Update()
	{
	  base.Update();
	  
	  // While the pointer is over a UI widget, the label keeps whatever visibility it already had.
	  if (UICamera.hoveredObject != null) return;
	  
	  Vector3 mPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
	  
	  int mX = GameSpace.instance.GetGameSpaceX(mPos.x);
	  int mY = GameSpace.instance.GetGameSpaceY(mPos.y);
	  
	  
	  // The label shows when the pointer's cell is within one cell of the pack on both axes, a 3×3
	  // block around it.
	  if (Mathf.Abs(mX - gameSpaceX) < 2 &&
	      Mathf.Abs(mY - gameSpaceY) < 2)
	  {
  	  if (!infoLabel.enabled)
  	  {
  	    infoLabel.enabled = true;
  	  }
	  }
	  else
	  {
	    if (infoLabel.enabled)
	    {
	      infoLabel.enabled = false;
	    }
	  }
	  
	  if (infoLabel.enabled)
	  {    
	    if (resourceType == RESOURCE_TYPE.ENERGY)
	    {
  	    infoLabel.text = "Energy: ";
  	  }
  	  else if (resourceType == RESOURCE_TYPE.ORE)
  	  {
  	    infoLabel.text = "Ore: ";
  	  }
  	  else if (resourceType == RESOURCE_TYPE.AETHER)
	    {
  	    infoLabel.text = "Aether: ";
  	  }
  	  
  	  // Truncates to one decimal: amt 123.47 becomes 1234.7, then 1234, then 123.4.
  	  infoLabel.text += ((int)(amt * 10.0f)/10.0f).ToString();
	  }
	}
	
	void SetColor()
	{
	  PackedSprite sprite = GetComponent<PackedSprite>();
	  
	  // With no PackedSprite on the object the tint is skipped.
	  if (sprite != null)
	  {
  	  if (resourceType == RESOURCE_TYPE.ENERGY)
  	  {
  	    sprite.SetColor(new Color(0.1f, 1.0f, 0.1f));
  	  }
  	  else if (resourceType == RESOURCE_TYPE.ORE)
  	  {
  	    sprite.SetColor(new Color(0.86f, 0.58f, 0.0f));
  	  }
  	  else if (resourceType == RESOURCE_TYPE.AETHER)
	    {
  	    sprite.SetColor(new Color(1.0f, 1.0f, 1.0f));
  	  }
	  }
	}
	
  public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
  {    
    GameSpace.instance.resourcePacks.Remove(this);
    
    // Always passes false for explosionEffect, whatever the caller asked for.
    base.DestroyUnit(false, scale, manual);
  }
  
  public override XmlElement GetXMLRoot(XmlNode doc) 
  { 
    return XMLHelper.WriteNode(doc, "ResourcePack");
  }  
  
  public override XmlNode WriteXML(XmlNode doc)
  {
    XmlNode node = base.WriteXML(doc);
    
    XMLHelper.WriteNode(node, "rprt", (int)resourceType);
    XMLHelper.WriteNode(node, "mamt", max_amt);
    XMLHelper.WriteNode(node, "amt", amt);
    
    return node;
  }
  
  public override void ReadXML(XmlNode node)
  {  
    // Assigning through the property re-tints the sprite before base.ReadXML runs.
    resourceType = (RESOURCE_TYPE)System.Enum.ToObject(typeof(RESOURCE_TYPE), XMLHelper.ReadIntNode(node, "rprt"));
    max_amt = XMLHelper.ReadFloatNode(node, "mamt"); 
    amt = XMLHelper.ReadFloatNode(node, "amt");

    base.ReadXML(node);
  }
}
