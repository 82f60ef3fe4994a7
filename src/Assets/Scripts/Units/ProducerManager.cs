/*
 * Creeper emitter: while enabled and between startTime and finishTime, it sets productionBaseAmt
 * of creeper at its cell every productionInterval updates. With interval 36 and startTime 0, that
 * is updates 0, 36 and 72.
 */
using UnityEngine;

public class ProducerManager : MonoBehaviour {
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
	
	}
	
	// Update is called once per frame
	public void GameUpdate () {
		if(unitEnabled && updateCount>=startTime && updateCount<=finishTime && (updateCount%productionInterval)==0) {
			GameSpace.instance.creeperSimulation.SetCreeper(productionBaseAmt,GameSpace.instance.GetGameSpaceX(transform.position.x),GameSpace.instance.GetGameSpaceY(transform.position.y),true);
		}
		updateCount++;
	}
}
