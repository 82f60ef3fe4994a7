/*
 * Base component for objects in a system view. Awake registers it in SystemManager.galObjects, and
 * DestroyGal unregisters it before destroying its GameObject, so SystemManager.instance must exist
 * first. The editSelected setter adds or removes a SelectionIndicator child when the value changes
 * and keeps GalManager's selection list in step. WriteXML and ReadXML store the local position as
 * cX, cY and cZ, under an element that subclasses can rename by overriding GetXMLRoot.
 */
using UnityEngine;
using System.Xml;

public class GalObjectManager : MonoBehaviour 
{
    public float DISTANCE_TO_ORBIT = 30.0f;

    GameObject editSelectionIndicator;

	#region properties

	protected string _GUID;
	public virtual string GUID
	{
		get { return _GUID; }
		set { _GUID = value; }
	}

    bool _editSelected;
    public virtual bool editSelected
    {
        get { return _editSelected; }
        set 
        {
            // Comparing with the old value makes the indicator appear only on a false-to-true
            // change and go only on true-to-false, so repeated sets don't stack indicators.
            bool previousValue = _editSelected;
            _editSelected = value;

            // check to see if we're going from unselected to selected
            if( previousValue == false && value == true )
            {
                // if we have an existing selection indicator, get rid of it
                if( editSelectionIndicator != null )
                {
                    Destroy( editSelectionIndicator );
                }

                // add selection indicator
                editSelectionIndicator = (GameObject)Instantiate( Resources.Load( "SelectionIndicator" ) );
                editSelectionIndicator.transform.parent = this.transform;
                
                editSelectionIndicator.transform.localPosition = new Vector3( 0, 0, -0.1f );
            }
            else if( previousValue == true && value == false )
            {
                // destroying of the selectionIndicator might cause lag
                if( editSelectionIndicator != null )
                {
                    Destroy( editSelectionIndicator );
                }
				editSelectionIndicator = null;
            }


            // Runs on every set, even with no change; GalManager's Add skips duplicates and Remove
            // ignores objects not listed.
            if( _editSelected == true )
            {
                GalManager.instance.AddEditSelectedUnit( this );
            }
            else
            {
                GalManager.instance.RemoveEditSelectedUnit( this );
            }
        }
    }
    
    protected bool _hovered;
    public virtual bool hovered
    {
        get { return _hovered; }
        set 
        {
            _hovered = value;
        }
    }
    #endregion//properties

    #region MonoBehaviour

	public virtual void Awake()
	{
        SystemManager.instance.galObjects.Add( this );
	}
	
	
	public virtual void Start()
	{
	}
	
	
	public virtual void Update () {
	}
	
	public virtual void DestroyGal()
	{
        // Unregisters before Destroy, so galObjects drops the object before its GameObject goes.
        SystemManager.instance.galObjects.Remove(this);

        Destroy(this.gameObject);
	}
    #endregion

    #region Public Methods

    public virtual XmlElement GetXMLRoot( XmlNode doc )
    {
        XmlElement node = XMLHelper.WriteNode( doc, "GalObject" );
        return node;
    }

    public virtual XmlNode WriteXML( XmlNode doc )
    {
        // GetXMLRoot is virtual, so a subclass chooses the element these coordinates are written
        // into.
        XmlElement node = GetXMLRoot( doc );

        XMLHelper.WriteNode( node, "cX", this.transform.localPosition.x );
        XMLHelper.WriteNode( node, "cY", this.transform.localPosition.y );
        XMLHelper.WriteNode( node, "cZ", this.transform.localPosition.z );

        return node;
    }

    public virtual void ReadXML( XmlNode node )
    {
        float x = XMLHelper.ReadFloatNode( node, "cX" );
        float y = XMLHelper.ReadFloatNode( node, "cY" );
        float z = XMLHelper.ReadFloatNode( node, "cZ" );

        this.transform.localPosition = new Vector3( x, y, z );
    }
    #endregion//public methods
}//class GalObjectManager
