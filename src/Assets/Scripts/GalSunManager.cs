/*
 * A galaxy-view sun: a GalObjectManager whose GUID is always "sun", with a tinted, scalable
 * surface sprite that spins every frame, a title shown on mouse hover, and a LineRenderer circle
 * that callers toggle through ShowOrbitCircle. WriteXML and ReadXML add color and radius to the
 * base class's save data.
 */
using System;
using UnityEngine;
using System.Xml;

public class GalSunManager : GalObjectManager {
	//Variables
	//constant defs
		
	private const float theta_inc = 0.1f;
	//local vars
	
	[System.NonSerialized]
	public LineRenderer lineRenderer;
	public GameObject sunSurface;
	public GameObject sunTitle;
	
	private float lastOrbitCircleRadius;
	
	private float _radius = 64;
	
	public override string GUID
	{
		get{ return "sun";}
	}
	
	public Color sunColor
	{
		get
            { return sunSurface.GetComponent<PackedSprite>().color; }
        set
            { sunSurface.GetComponent<PackedSprite>().SetColor(value); }
    }
	
	public float radius
	{
		get{return _radius;}
		set
		{
			// The surface scale is radius/32, e.g. a radius of 64 gives scale 2.
			_radius = value;
			float scaleFactor = _radius/32f;
			sunSurface.transform.localScale = new Vector3(scaleFactor,scaleFactor,1);
		}
	}
	
	public static GalSunManager CreateSun(Vector3 pos)
	{
		GalSunManager sm = ((GameObject)Instantiate(Resources.Load("Sun"), pos, Quaternion.identity)).GetComponent<GalSunManager>();
		sm.gameObject.name = "Sun";
		sm.transform.parent = UberFind.Find("Galaxy", "System").transform;
		return sm;
	}
	
	// Use this for initialization

	// the whole shebang after things have been created
	void Awake ()
	{
		base.Awake();
		
		// Add line circle renderer
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.material = new Material(Shader.Find("Sprite/Vertex Colored, Fast"));
		Color c = new Color( 0.5f, 0.55f, 0.6f );
		lineRenderer.SetColors(c,c);
		lineRenderer.SetWidth(3f, 3f);
		lineRenderer.SetVertexCount(64);
		lineRenderer.enabled = false;
		
		sunTitle.SetActiveRecursively(false);
	}
    
    public void ShowOrbitCircle(bool show, float r)
    {
		if (show)
        {
			lineRenderer.enabled = true;
			// Change radius if changed
			if (r != lastOrbitCircleRadius)
			{
				lastOrbitCircleRadius = r;
				int verts = 64;
				float theta = 0f;
				for(int i = 0; i < verts; i++)
				{
					theta = i * theta_inc;
					float x = r * Mathf.Cos(theta);
					float y = r * Mathf.Sin(theta);
					Vector3 pos = new Vector3(x,y,0);
					lineRenderer.SetPosition(i,pos);
				} 
			}
        } 
		else
		{
			lineRenderer.enabled = false;
		}
		
	}
	
	public void Start()
	{
		base.Start();
	}	
	
	// Update is called once per frame
	private void Update()
	{	
		// Rotates by theta_inc degrees each frame.
		sunSurface.transform.Rotate(0,0,theta_inc);
	}
	
	private void OnMouseEnter()
	{
		// No title when SectorManager.ID is 5, while a UI element is hovered, or while scores are
		// shown.
		if (SectorManager.ID == 5)
			return;
		if (UICamera.hoveredObject == null && !SystemManager.instance.showScores)
			sunTitle.SetActiveRecursively(true);
	}
	private void OnMouseExit()
	{
		sunTitle.SetActiveRecursively(false);
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Sun");
	}
	
	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode prop = base.WriteXML(doc);
		
		XMLHelper.WriteNode(prop, "c", sunColor);
		XMLHelper.WriteNode(prop, "r", radius);
		
		return prop;
	}
	
	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		
		// radius goes through its setter, so the surface scale is reapplied on load.
		sunColor = XMLHelper.ReadColorNode(node, "c");
		radius = XMLHelper.ReadFloatNode(node, "r");
	}
}
