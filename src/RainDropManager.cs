/*
 * A falling drop that Setup places and loads with a creeper payload. Each tick it moves DROP_SPEED
 * along Z, and when the next step would reach Z 0 or above it returns to the pool and adds its
 * payload to its grid cell as creeper. The payload is saved alongside the base ammo state under
 * the "pld" tag.
 */
using System.Xml;

using UnityEngine;

public class RainDropManager : AmmoManager {
    const float DROP_HEIGHT = 4000;
    const float DROP_SPEED = 20;

    PackedSprite sprite;
    int payload;

    public RainDropManager() {
    }

    public void Awake() {
        base.Awake();
        sprite = GetComponent<PackedSprite>();
        MAX_ALTITUDE = DROP_HEIGHT;

        baseScale = 0.1f;
        topScaleAddition = 5;
        zCoordScale = 0.1f;
    }

    public override void Start() {
        showHealthBar = false;
        base.Start();
    }

    public void Setup(Vector3 startPos, int payload) {
        coords = startPos;
        this.payload = payload;
    }

    public override void GameUpdate() {
        base.GameUpdate();

        // If Setup starts the drop at Z -4000, it makes 199 moves to reach -20 and lands on the
        // following tick.
        if (coordZ + DROP_SPEED >= 0) {
            Pool();

            GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, payload, true, false);
        } else {
            coords = new Vector3(coordX, coordY, coordZ + DROP_SPEED);
        }
    }

    public override XmlElement GetXMLRoot(XmlNode doc) {
        return XMLHelper.WriteNode(doc, "RainDrop");
    }

    public override XmlNode WriteXML(XmlNode doc) {
        XmlNode node = base.WriteXML(doc);
        XMLHelper.WriteNode(node, "pld", payload);
        return node;
    }

    public override void ReadXML(XmlNode node) {
        base.ReadXML(node);
        payload = XMLHelper.ReadIntNode(node, "pld");
    }
}
