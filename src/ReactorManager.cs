/*
 * Reactor unit that, while enabled, armed and built, splits its energy output evenly among the
 * enabled energy managers whose connected units include it. It adds each share to that manager's
 * stash, to a command node's network production when the manager's base unit is a command node,
 * and to the game-wide total. Its blinking light runs only in that state.
 */
using System.Xml;

using UnityEngine;

public class ReactorManager : UnitManager {

    BlinkingLightManager blm;

    float ENERGY_PRODUCTION = 0.0133333333333333f;
    float PZ_ENERGY_PRODUCTION_MOD = 10;

    public ReactorManager() {
    }

    public override void Awake() {
        BUILD_COST = UnitSettings.GetUnitCost(UnitSettings.UNIT_REACTOR, 0);
        base.Awake();

        blm = (BlinkingLightManager) transform.Find("BlinkingLight").GetComponent(typeof(BlinkingLightManager));
        blm.enabled = false;
    }

    public override void Start() {
        base.Start();

        // The power-zone boost is applied once at Start, raising the output about 0.0133 to about
        // 0.133 per tick.
        if (this.OverPowerZone()) {
            ENERGY_PRODUCTION *= PZ_ENERGY_PRODUCTION_MOD;
        }
    }

    public override void GameUpdate() {
        base.GameUpdate();

        if (enabled && armed && isBuilding == false) {
            blm.enabled = true;

            // A first counting pass is needed so that each share is known before any energy is
            // handed out.
            int numConnections = 0;
            foreach (EnergyManager em in GameSpace.instance.energyManagers) {
                if (em.enabled && em.connectedUnits.Contains(this)) {
                    numConnections++;
                }
            }

            if (numConnections > 0) {
                foreach (EnergyManager em in GameSpace.instance.energyManagers) {
                    if (em.enabled && em.connectedUnits.Contains(this)) {
                        // With two connections and an efficiency tech count of 1, each share is
                        // 0.01333 / 2 × 1.2 = 0.008. The network total comes to 0.016 per tick.
                        float addedEnergy = ENERGY_PRODUCTION / numConnections * (1 + UnitSettings.techEnergyEfficiencyCount * 0.20f);
                        em.energyStash += addedEnergy;
                        if (em.baseUnit is CommandNodeManager) {
                            (em.baseUnit as CommandNodeManager).networkEnergyProduction += addedEnergy;
                        }
                        GameSpace.instance.energyProduction += addedEnergy;
                    }
                }
            }
        } else {
            blm.enabled = false;
        }

        // The light is updated every tick, whether it was just enabled or disabled.
        blm.GameUpdate();
    }

    public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "Reactor");
    }
}
