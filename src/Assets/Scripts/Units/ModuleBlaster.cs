/*
 * While the global blaster flag is set, each update counts down a short delay and then zaps the
 * nearest creeper cell within RANGE. The cell must hold at least the simulation's minimum heat and
 * be in line of sight. It is damaged through the creeper simulation, and a beam is drawn from the
 * module to it. The search walks square rings outward from the module's cell and stops at the
 * first ring with a hit. When the flag is off or nothing qualifies, the beam is hidden.
 */
using UnityEngine;

public class ModuleBlaster : MonoBehaviour {

	public int RANGE=6;
	private int updateCount=0;
	private int fireCounter=0;
	private VectorLine blasterLine;
	public Material blasterLineMaterial;

	void Start() {
		// The two-point line starts inactive. fire sets both points relative to the module, which
		// is why the line's object is moved to the module's position every update.
		blasterLine=new VectorLine("BlasterLine",new Vector3[2],blasterLineMaterial,10.0f);
		blasterLine.vectorObject.transform.position=transform.position;
		blasterLine.active=false;
	}

	void OnDestroy() {
		VectorLine.Destroy(ref blasterLine);
	}

	void Update () {
		blasterLine.vectorObject.transform.position=transform.position;
		if(Menu.fireBlasters) {
			fire();
		} 
		else {
			blasterLine.active=false;
		}
		updateCount++;
	}

	private void fire() {
		// After a hit the counter restarts, so six calls pass before the next shot; with no target
		// it stays at 6 and retries on every call.
		if(fireCounter<6) {
			fireCounter++;
		}
		else {
			Vector2 loc=findNearestCreeper(GameSpace.instance.GetGameSpaceX(transform.position.x),GameSpace.instance.GetGameSpaceY(transform.position.y));
			if(loc.x!=-1) {
				GameSpace.instance.creeperSimulation.DamageCreeper((int)loc.x,(int)loc.y,8,8,-1);
				fireCounter=0;
				blasterLine.active=true;
				blasterLine.points3[0]=new Vector3(0,0,0.05f);
				blasterLine.points3[1]=new Vector3(GameSpace.instance.GetWorldX((int)loc.x)-transform.position.x,GameSpace.instance.GetWorldY((int)loc.y)-transform.position.y,-2.1f);

				float x=GameSpace.instance.GetWorldX((int)loc.x)-transform.position.x;
				float y=GameSpace.instance.GetWorldY((int)loc.y)-transform.position.y;
				// Turns the module to face the target; the beam's far end is set to that same
				// offset.
				float angle=Mathf.Atan2(y,x)*Mathf.Rad2Deg;
				transform.rotation=Quaternion.Euler(new Vector3(0,0,angle));
				blasterLine.points3[1]=new Vector3(x,y,0.05f);
				blasterLine.Draw3D();
			}
			else {
				blasterLine.active=false;
			}
		}
	}
	private Vector2 findNearestCreeper(int gameSpaceX,int gameSpaceY) { return findNearestCreeper(gameSpaceX,gameSpaceY,false); }
	private Vector2 findNearestCreeper(int gameSpaceX,int gameSpaceY,bool ignoreElevation) {
		int j,x,y;
		int nearestX=-1;
		int nearestY=-1;
		int nearestDistance=int.MaxValue;
		// Squared radius, compared with squared cell distances. With RANGE 6, an offset of (5,0)
		// gives 25 and passes, while a corner at (5,5) gives 50 and is skipped.
		int MAX_RANGE=RANGE*RANGE;
		int GAMESPACE_WIDTH=GameSpace.GAMESPACE_WIDTH;
		int GAMESPACE_HEIGHT=GameSpace.GAMESPACE_HEIGHT;

		//minimum heat to shoot creeper
		int minHeat=GameSpace.instance.creeperSimulation.MIN_HEAT;

		int[] data=GameSpace.instance.creeperSimulation.data;

		// Ring j holds the cells whose larger axis offset is exactly j, for j from 1 to RANGE-1;
		// the module's own cell is never examined.
		for(j=1;j<RANGE;j++) {
			for(x=gameSpaceX-j;x<=gameSpaceX+j;x++) {
				if(x<0 || x>=GAMESPACE_WIDTH) {
					continue;
				}
				y=gameSpaceY-j;
				int distance=(x-gameSpaceX)*(x-gameSpaceX)+(y-gameSpaceY)*(y-gameSpaceY);
				if(distance>MAX_RANGE) {
					continue;
				}
				if(y>=0 && y<GAMESPACE_HEIGHT && data[x+(y*GAMESPACE_WIDTH)]>=minHeat && distance<=nearestDistance) {
					// An equally distant candidate replaces the current pick only when
					// updateCount%4 matches this side (0 top, 1 bottom, 2 left, 3 right), so the
					// pick among ties rotates across updates.
					if(distance<nearestDistance || updateCount%4==0) { 
						if(Util.hasLOS(gameSpaceX,gameSpaceY,x,y,ignoreElevation,false)) {
							nearestDistance=distance;
							nearestX=x;
							nearestY=y;
						}
					}
				}
				y=gameSpaceY+j;
				if(y>=0 && y<GAMESPACE_HEIGHT && data[x+(y*GAMESPACE_WIDTH)]>=minHeat && distance<=nearestDistance) {
					if(distance<nearestDistance || updateCount%4==1) { 
						if(Util.hasLOS(gameSpaceX,gameSpaceY,x,y,ignoreElevation,false)) {
							nearestDistance=distance;
							nearestX=x;
							nearestY=y;
						}
					}
				}
			}
			// The column pass leaves out the ring's top and bottom rows, which the row loop above
			// already covered.
			for(y=gameSpaceY-j+1;y<=gameSpaceY+j-1;y++) {
				if(y<0 || y>=GAMESPACE_HEIGHT) {
					continue;
				}
				x=gameSpaceX-j;
				int distance=(x-gameSpaceX)*(x-gameSpaceX)+(y-gameSpaceY)*(y-gameSpaceY);
				if(distance<=MAX_RANGE) {
					if(x>=0 && x<GAMESPACE_WIDTH && data[x+(y*GAMESPACE_WIDTH)]>=minHeat && distance<=nearestDistance) {
						if(distance<nearestDistance || updateCount%4==2) { 
							if(Util.hasLOS(gameSpaceX,gameSpaceY,x,y,ignoreElevation,false)) {
								nearestDistance=distance;
								nearestX=x;
								nearestY=y;
							}
						}
					}
					x=gameSpaceX+j;
					if(x>=0 && x<GAMESPACE_WIDTH && data[x+(y*GAMESPACE_WIDTH)]>=minHeat && distance<=nearestDistance) {
						if(distance<nearestDistance || updateCount%4==3) { 
							if(Util.hasLOS(gameSpaceX,gameSpaceY,x,y,ignoreElevation,false)) {
								nearestDistance=distance;
								nearestX=x;
								nearestY=y;
							}
						}
					}
				}
			}
			// Stops at the first ring that produced a target; outer rings are not scanned.
			if(nearestX>-1) {
				break;
			}
		}
		// (-1,-1) means no target, which fire detects through loc.x.
		if(nearestX>-1) {
			return new Vector2(nearestX,nearestY);
		}
		return new Vector2(-1,-1);
	}
}
