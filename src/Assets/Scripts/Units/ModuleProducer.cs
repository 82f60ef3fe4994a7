using UnityEngine;
using System.Xml;

public class ProducerManager : MonoBehaviour, IManager {
	public int productionInterval=36;
	public int productionBaseAmt=1000000;
	private int updateCount=0;
	public int gameSpaceX=0;
	public int gameSpaceY=0;
	public int startTime=0;
	public int finishTime=int.MaxValue;
	public bool unitEnabled=true;
	// Use this for initialization
	void Start () {
		GetComponent<UnitManager>().managers.Add(this);
	}
	
	// Called each game step by its unit
	public void GameUpdate () {
		if(unitEnabled && updateCount>=startTime && updateCount<=finishTime && (updateCount%productionInterval)==0) {
			GameSpace.instance.creeperSimulation.SetCreeper(productionBaseAmt,GameSpace.instance.GetGameSpaceX(transform.position.x),GameSpace.instance.GetGameSpaceY(transform.position.y),true);
		}
		updateCount++;
	}

	public void Reset () {
	}

	public XmlNode WriteXML (XmlNode doc) {
		XmlElement node = XMLHelper.WriteNode(doc, "ProducerManager");
		XMLHelper.WriteNode(node, "uc", updateCount);
		return node;
	}

	public void ReadXML (XmlNode node) {
		updateCount = XMLHelper.ReadIntNode(node, "uc");
	}
}
