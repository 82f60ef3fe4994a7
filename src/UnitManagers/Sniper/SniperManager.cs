/// <summary>
/// Sniper unit body that takes its build cost from UnitSettings, sets its packet request rate, and
/// has its child barrel destroy the shot line before the unit is destroyed.
/// </summary>
public class SniperManager : MoveManager {
    public override void Awake(){
        base.BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_SNIPER,0);
        base.Awake();
    }

    public override void GameUpdate(){
        base.GameUpdate();
        if(!this.isBuilding){
            // Once built, each tick sets the rate to 15 minus 2 per fire-rate tech, for example 13
            // with one tech, replacing the 10 set by BuildComplete.
            this.PACKET_REQUEST_RATE = 15 - 2 * UnitSettings.techFireRateCount;
        }
    }

    public override void DestroyUnit(bool explosionEffect, float scale, bool manual){
        //destroy turret
        SniperBarrelManager s = this.GetComponentInChildren<SniperBarrelManager>();
        // Needed because the barrel's line object is not a child of the unit.
        s.Reset();
        base.DestroyUnit(explosionEffect, scale, manual);
    }

    public override void Start(){
        base.Start();
    }

    public override void BuildComplete(){
        base.BuildComplete();
        this.PACKET_REQUEST_RATE = 10;
    }

    public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc){
        return XMLHelper.WriteNode(doc, "Sniper");
    }

}
