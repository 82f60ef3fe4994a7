/*
 * Runs a landing pad that owns one carry-all. It creates the carry-all on its own cell, lets the
 * player pick a target cell for it, and draws the target markers and a line from the pad to the
 * target. Picking takes two steps: SetTempStart only moves a marker, while SetStart commits a
 * legal target, reserves a 3×3 block of occupiedMap around it and sends the carry-all off.
 * CarryAllManager reads deployedStartGameSpaceX/Y to know where to go once it is empty. The pad
 * and its carry-all destroy each other.
 */
using UnityEngine;
using System.Xml;

public class CarryAllLandingPadManager : UnitManager {
	/// <summary>
	/// The carry-all this pad serves. Start sets it, or CarryAllManager.ReadXML sets it on load,
	/// which stops Start from making a second one.
	/// </summary>
	public GameObject carryAll = null;
	/// <summary>
	/// Two markers: one for the cell being picked (the temp start) and one for the committed
	/// target. ShowIndicators creates both on first use.
	/// </summary>
	private GameObject startIndicator = null;
	private GameObject deployedStartIndicator = null;
	/// <summary>
	/// Centre of the 3×3 block currently counted into occupiedMap, or -1 when none. This lets
	/// UndeployTargetFootprint remove exactly what was added.
	/// </summary>
	private int targetFootprintDeployedX = -1;
	private int targetFootprintDeployedY = -1;
	
	private VectorLine targetLine = null;

	/// <summary>
	/// Uncommitted target shown while picking; -1 means no marker is drawn.
	/// </summary>
	private int startGameSpaceX = -1;
	private int startGameSpaceY = -1;
	
	/// <summary>
	/// Committed target the carry-all flies to when its load is spent; -1 means it stays home.
	/// </summary>
	[System.NonSerialized]  public int deployedStartGameSpaceX = -1;
	[System.NonSerialized]  public int deployedStartGameSpaceY = -1;


	public override bool selected {
		get {
			return base.selected;	
		}
		// Deselecting drops any uncommitted target, and the carry-all's highlight follows the
		// pad's selection.
		set {
			base.selected = value;
			if (carryAll != null) {
				carryAll.GetComponent<CarryAllManager>().indicated = base.selected;
			}
			if (!base.selected) {
				startGameSpaceX = -1;
				startGameSpaceY = -1;
			}
			ShowIndicators();
		}
	}
	
	public override bool enabled {
		get {
			return base.enabled;	
		}
		set {
			base.enabled = value;
			if (carryAll != null) {
				carryAll.GetComponent<CarryAllManager>().enabled = value;
			}
		}
	}
	
	public override void Start() {
		base.Start();
		if (OverPowerZone()) {
			MAX_AMMO = MAX_AMMO * 2f;
		}
        if (carryAll == null) { // Reinitializing
            // The carry-all is created on the pad's own cell with full health and not under
            // construction, then hidden until BuildComplete shows it. Linking landingPadManager is
            // required because the carry-all's speed properties read it.
            this.carryAll = GameSpace.instance.commandCenter.CreateUnit("CarryAll",gameSpaceX,gameSpaceY,false);
			CarryAllManager carryAllManager = carryAll.GetComponent<CarryAllManager>();
			carryAllManager.health = carryAllManager.MAX_HEALTH; // No repair cost
			carryAllManager.isBuilding = false;
			carryAll.SetActiveRecursively(false);
			carryAllManager.landingPadManager = this;
		}
	}
	
	public override void GameUpdate() {
		base.GameUpdate();
	}
	
	public override void BuildComplete() {
		base.BuildComplete();
		if (carryAll != null) {
        	carryAll.SetActiveRecursively(true);
		}
		if (OverPowerZone()) {
			PACKET_REQUEST_RATE = 2;	
		} else {
			PACKET_REQUEST_RATE = 5;	
		}
	}
	
	public override void DestroyUnit(bool explosionEffect, float scale, bool manual) {
		// The carry-all's DestroyUnit calls back into this method, so this early return is what
		// stops the two from calling each other again once destroyed is set.
		if (destroyed) { return;}

		base.DestroyUnit(explosionEffect, scale, manual);
		
		if (targetLine != null) {
			VectorLine.Destroy(ref targetLine);
			targetLine = null;
		}
		if (startIndicator != null) {
			Destroy(startIndicator);
			startIndicator = null;
		}
		if (deployedStartIndicator != null) {
			Destroy(deployedStartIndicator);
			deployedStartIndicator = null;
		}
		// Releases the reserved 3×3 block so the target cell is free again.
		UndeployTargetFootprint();
		if (carryAll != null) {
			CarryAllManager carryAllManager = carryAll.GetComponent<CarryAllManager>();
			carryAllManager.DestroyUnit(manual);
		}
		
		
		// respawn one - provided that we didn't kill it :-/
		if (!manual && !isBuilding && !InCreeper()) {
			// A pad lost to a non-manual cause is replaced on the same cell, unless it was still
			// being built or sits in creeper. The new pad's Start then makes a fresh carry-all.
			GameSpace.instance.commandCenter.CreateUnit("CarryAllLandingPad",gameSpaceX,gameSpaceY,false);
		}
	}
	
	/// <summary>
	/// Resets both targets and releases the footprint; the carry-all itself is not redirected here.
	/// </summary>
	public void ClearTargets() {
		startGameSpaceX = -1;
		startGameSpaceY = -1;
		deployedStartGameSpaceX = -1;
		deployedStartGameSpaceY = -1;
		UndeployTargetFootprint();
		ShowIndicators();
	}
	
	/// <summary>
	/// Commits a target picked by the player. Picking the pad's own cell cancels the route and
	/// calls the carry-all home. A legal cell is stored as the deployed target and its footprint is
	/// reserved. An illegal cell keeps the temp marker, which ShowIndicators then draws red. Both
	/// accepted cases deselect the pad.
	/// </summary>
	public void SetStart(int gameSpaceX, int gameSpaceY) {
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		if (carryAll != null) {
			CarryAllManager carryAllManager = carryAll.GetComponent<CarryAllManager>();
			if (gameSpaceX == this.gameSpaceX && gameSpaceY == this.gameSpaceY) {
				ClearTargets();
				if (carryAllManager.gameSpaceX != this.gameSpaceX || carryAllManager.gameSpaceY != this.gameSpaceY) {
					carryAllManager.FlyTo(this.gameSpaceX,this.gameSpaceY);
				} 				
				if (selected) {
					selected = false;
				}
			} else if (GameSpace.instance.IsLegalPosition(this,gameSpaceX,gameSpaceY)) {
				// A carry-all already landed on the pad is left alone, since its GameUpdate
				// launches it toward the deployed target once its load is empty. Anywhere else it
				// is redirected now.
				if (carryAllManager.currentState != CarryAllManager.State.Landed || carryAllManager.gameSpaceX != this.gameSpaceX || carryAllManager.gameSpaceY != this.gameSpaceY) {
					carryAllManager.FlyTo(startGameSpaceX,startGameSpaceY);
				}
				deployedStartGameSpaceX = startGameSpaceX;	
				deployedStartGameSpaceY = startGameSpaceY;	
				DeployTargetFootprint(deployedStartGameSpaceX, deployedStartGameSpaceY);
				startGameSpaceX = -1;
				startGameSpaceY = -1;

				if (selected) {
					selected = false;
				}
			}
		}
		ShowIndicators();
	}
	
	public void SetTempStart(int gameSpaceX, int gameSpaceY) {
		startGameSpaceX = gameSpaceX;
		startGameSpaceY = gameSpaceY;
		ShowIndicators();
	}
	
	protected void DeployTargetFootprint(int gsx, int gsy) {
		// Removing the old block first keeps occupiedMap counts balanced when the target moves.
		if (targetFootprintDeployedX != -1) { // already deployed
			UndeployTargetFootprint();
		}
		int sizex = 1;
		int sizey = 1;
		// Covers the target cell and its 8 neighbours. For a target at (0,5) the loop touches x =
		// -1..1, and the bounds check skips the x = -1 column.
		for (int y = gsy - sizey; y <= gsy + sizey;y++) {
			for (int x = gsx - sizex; x <= gsx + sizex;x++) {
				// don't overdraw
				if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
					GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH] ++;
				}
			}
		}
		targetFootprintDeployedX = gsx;
		targetFootprintDeployedY = gsy;		
	}
	
	/// <summary>
	/// Must use the same size and bounds as DeployTargetFootprint, so that each increment there is
	/// matched by exactly one decrement here.
	/// </summary>
	protected void UndeployTargetFootprint() {
		if (targetFootprintDeployedX == -1) { // not deployed
			return;
		}
		int sizex = 1;
		int sizey = 1;
		for (int y = targetFootprintDeployedY - sizey; y <= targetFootprintDeployedY + sizey;y++) {
			for (int x = targetFootprintDeployedX - sizex; x <= targetFootprintDeployedX + sizex;x++) {
				// don't overdraw
				if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
					GameSpace.instance.occupiedMap[x + y * GameSpace.GAMESPACE_WIDTH] --;
				}
			}
		}
		targetFootprintDeployedX = -1;
		targetFootprintDeployedY = -1;		
	}
	
	private void ShowIndicators() {
		if (destroyed) {
			return;
		}
		// The indicators and the line are created on first use; after that they are only shown,
		// hidden, moved or recoloured.
		if (deployedStartIndicator == null) {
			deployedStartIndicator = GameSpace.instance.commandCenter.CreateGhost("CarryAll", this, true);
		}
		if (startIndicator == null) {
			startIndicator = (GameObject) Instantiate(Resources.Load("CarryAllTargetIndicator"),new Vector3(0,0,-0.01f),Quaternion.identity);
		}
		if (startGameSpaceX != -1) {
			startIndicator.renderer.enabled = true;
			startIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(startGameSpaceX),GameSpace.instance.GetWorldY(startGameSpaceY), -0.01f);
			// Legality is tested with this pad as the unit being placed, the same test SetStart
			// uses to accept a cell.
			if (GameSpace.instance.IsLegalPosition(this,startGameSpaceX,startGameSpaceY)) {
				startIndicator.GetComponent<PackedSprite>().SetColor(new Color(0,1,0));	
			} else {
				startIndicator.GetComponent<PackedSprite>().SetColor(new Color(1,0,0));	
			}
		} else {
			startIndicator.renderer.enabled = false;
		}
		if (deployedStartGameSpaceX != -1) {
			deployedStartIndicator.renderer.enabled = true;
			deployedStartIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX),GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			// While a new target is being picked, the old committed one turns white; otherwise it
			// shows green.
			if (startIndicator.renderer.enabled) {
				deployedStartIndicator.GetComponent<PackedSprite>().SetColor(new Color(1,1,1));	
			} else {
				deployedStartIndicator.GetComponent<PackedSprite>().SetColor(new Color(0,1,0));	
			}
		} else {
			deployedStartIndicator.renderer.enabled = false;
		}
		if (targetLine == null) {
			Vector3[] pts = new Vector3[2]{Vector3.one,Vector3.one};
			// Made once with placeholder points and hidden; both points are overwritten on each
			// call while a target is deployed.
			targetLine = new VectorLine("targetLine", pts, new Color(1,1,1,3/10f), (Material)null, 1.0f);
			targetLine.active = false;
		}
		if (deployedStartGameSpaceX != -1) {
			targetLine.active = true;
			targetLine.points3[0] = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX),GameSpace.instance.GetWorldY(gameSpaceY), -0.01f);
			targetLine.points3[1] = new Vector3(GameSpace.instance.GetWorldX(deployedStartGameSpaceX),GameSpace.instance.GetWorldY(deployedStartGameSpaceY), -0.01f);
			targetLine.Draw3D();			
		} else {
			targetLine.active = false;
		}
	}
	
	public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc,"CarryAllLandingPad");
	}
	
	public override XmlNode WriteXML(XmlNode doc) {
		XmlNode node = base.WriteXML(doc);
        XMLHelper.WriteNode(node, "sGSX", startGameSpaceX);
        XMLHelper.WriteNode(node, "sGSY", startGameSpaceY);
        XMLHelper.WriteNode(node, "dSGSX", deployedStartGameSpaceX);
        XMLHelper.WriteNode(node, "dSGSY", deployedStartGameSpaceY);
        return node;
	}

	public override void ReadXML(XmlNode node) {
		base.ReadXML(node);
        startGameSpaceX = XMLHelper.ReadIntNode(node, "sGSX");
        startGameSpaceY = XMLHelper.ReadIntNode(node, "sGSY");
        deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "dSGSX");
        deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "dSGSY");
		// The occupiedMap reservation is redone from the saved committed target. The temp start is
		// restored too and shows its marker if it is not -1.
		if (deployedStartGameSpaceX != -1) {
			DeployTargetFootprint(deployedStartGameSpaceX, deployedStartGameSpaceY);
		}
		ShowIndicators();
	}


}
