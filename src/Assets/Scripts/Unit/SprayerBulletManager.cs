/*
 * Moves a pooled sprayer bullet in a straight line toward targetX, targetY at MOVE_SPEED per
 * GameUpdate with a wobbling scale. On arrival it adds negative creeper of 5000000 per AC_PAYLOAD
 * at its cell, then returns itself to the pool. Target, starting distance and payload are saved
 * and restored through XML. Further private helpers track a pin field on one cell and move a
 * negative creeper amount between cells.
 */
using UnityEngine;
using System.Xml;

public class SprayerBulletManager : AmmoManager
{
    public float MOVE_SPEED;
    [System.NonSerialized]
    public float targetX;
    [System.NonSerialized]
    public float targetY;
    [System.NonSerialized]
    public float startingDistance;
    [System.NonSerialized]
    public int AC_PAYLOAD;

    public override void Start()
    {
        showHealthBar = false;
        base.Start();
        rotation = 0;
    }

    public override void GameUpdate()
    {
        float dsx = targetX - coordX;
        float dsy = targetY - coordY;
        float dsy2 = targetY - transform.localPosition.y;

        float dist = Mathf.Sqrt(dsx * dsx + dsy * dsy);

        Vector3 lastCoords = coords;

        bool kabooom = false;

        // When closer than one step, the bullet lands exactly on the target and explodes this
        // update instead of overshooting.
        if (dist < MOVE_SPEED)
        {
            coords = new Vector3(targetX, targetY, coordZ);
            kabooom = true;
        }
        else
        {
            coords = new Vector3(coordX + dsx/dist * MOVE_SPEED, coordY + dsy/dist * MOVE_SPEED, coordZ);
        }

        // Width wobbles with a 15-update period and height, using updateCount * 2, twice as fast,
        // each by up to 0.2.
        float scaleX = Mathf.Cos(((updateCount % 15)/15f) * 2 * Mathf.PI) * 0.2f;
        float scaleY = Mathf.Sin(((updateCount*2 % 15)/15f) * 2 * Mathf.PI) * 0.2f;
        transform.localScale = new Vector3(1 + scaleX, 1 + scaleY, 1);

        // The explosion runs before base.GameUpdate.
        if (kabooom)
        {
            Kaboom();
        }

        base.GameUpdate();
    }

    #region XML

    public override XmlElement GetXMLRoot(XmlNode doc)
    {
        return XMLHelper.WriteNode(doc, "SprayerBullet");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode sbNode = base.WriteXML(doc);
        XMLHelper.WriteNode(sbNode, "tX", targetX);
        XMLHelper.WriteNode(sbNode, "tY", targetY);
        XMLHelper.WriteNode(sbNode, "sD", startingDistance);
        XMLHelper.WriteNode(sbNode, "AC_P", AC_PAYLOAD);
        return sbNode;
    }

    public override void ReadXML(XmlNode node)
    {
        targetX = XMLHelper.ReadFloatNode(node, "tX");
        targetY = XMLHelper.ReadFloatNode(node, "tY");
        startingDistance = XMLHelper.ReadFloatNode(node, "sD");
        AC_PAYLOAD = XMLHelper.ReadIntNode(node, "AC_P");
        base.ReadXML(node);
    }

    #endregion

    #region Info

    /// <summary>
    /// Cell index x + y * GAMESPACE_WIDTH of the pin field this bullet added, or -1 if none.
    /// </summary>
    private int deployedPinField = -1;

    /// <summary>
    /// Deploying while one is active first removes the old one, decoded by index % width and index
    /// / width, so each bullet holds at most one. Removing with none deployed does nothing, and
    /// off-map cells are ignored.
    /// </summary>
    private void DeployPinField(int gsx, int gsy, bool deploy)
    {
        if (!deploy && deployedPinField < 0) return;
        else if (deploy && deployedPinField >= 0)
        {
            DeployPinField(deployedPinField % GameSpace.GAMESPACE_WIDTH, deployedPinField / GameSpace.GAMESPACE_WIDTH, false);
        }

        if (gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT) return;

        deployedPinField = gsx + gsy * GameSpace.GAMESPACE_WIDTH;

        if (deploy)
        {
            GameSpace.instance.creeperSimulation.pinFieldsGood[deployedPinField] += 1;
        } else
        {
            GameSpace.instance.creeperSimulation.pinFieldsGood[deployedPinField] -= 1;
            deployedPinField = -1;
        }
    }

    /// <summary>
    /// Reads the source cell's value, and if it is negative, zeroes the source and adds that amount
    /// at the target cell with a pin field there. If the target is off-map, it puts the amount back
    /// and pins the source instead. An off-map source counts as 0 and nothing moves.
    /// </summary>
    private void MoveAC(Vector3 s, Vector3 t)
    {
        int sx = GameSpace.instance.GetGameSpaceX(s.x);
        int sy = GameSpace.instance.GetGameSpaceY(s.y);
        int tx = GameSpace.instance.GetGameSpaceX(t.x);
        int ty = GameSpace.instance.GetGameSpaceY(t.y);
        int sa;
        if (sx < 0 || sy < 0 || sx >= GameSpace.GAMESPACE_WIDTH || sy >= GameSpace.GAMESPACE_HEIGHT)
        {
            sa = 0;
        } else
        {
            sa = GameSpace.instance.creeperSimulation.data[sx + sy * GameSpace.GAMESPACE_WIDTH];
            if (sa < 0) GameSpace.instance.creeperSimulation.data[sx + sy * GameSpace.GAMESPACE_WIDTH] = 0;
        }

        if (sa < 0)
        {
            if (tx < 0 || ty < 0 || tx >= GameSpace.GAMESPACE_WIDTH || ty >= GameSpace.GAMESPACE_HEIGHT)
            {
                GameSpace.instance.creeperSimulation.data[sx + sy * GameSpace.GAMESPACE_WIDTH] = sa;
                DeployPinField(sx, sy, true);
            } else
            {
                GameSpace.instance.creeperSimulation.AddCreeper(tx, ty, sa, true, false);
                DeployPinField(tx, ty, true);
            }
        } 
    }

    private void Kaboom()
    {
        // An AC_PAYLOAD of 1, as the barrel sets it, adds -5000000.
        GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, -5000000 * AC_PAYLOAD, true, false);
        Pool();
    }

    #endregion

};
