/*
 * Pad building that creates and owns one mover and turns pairs of terrain clicks into jobs for it.
 * Start spawns the mover at the pad's cell, inactive and at full health, and links it back to this
 * pad; BuildComplete activates it. Clicks alternate: a first legal click picks and marks a source,
 * and a second legal click picks a destination and hands both to the mover as a MoverSite together
 * with their markers. srcGameSpaceX of -1 means no source is pending.
 */
using UnityEngine;

public class MoverPadManager : UnitManager {
    GameObject mover;

    GameObject srcGO;
    int srcGameSpaceX = -1, srcGameSpaceY = -1;

    /// <summary>
    /// Deselecting cancels a half-entered job by clearing the pending source and removing its
    /// marker.
    /// </summary>
    public override bool selected {
        set {
            base.selected = value;
            if (!selected) {
                srcGameSpaceX = -1;
                srcGameSpaceY = -1;
                if (srcGO != null) {
                    Destroy(srcGO);
                }
            }
        }
    }

    public override void Start() {
        base.Start();

        if (mover == null) {
            mover = GameSpace.instance.commandCenter.CreateUnit("Mover", gameSpaceX, gameSpaceY, false);
            MoverManager mm = mover.GetComponent<MoverManager>();
            mm.health = mm.MAX_HEALTH;
            mm.isBuilding = false;
            mover.SetActiveRecursively(false);
            mm.moverPadManager = this;
        }
    }

    public override void GameUpdate() {
        base.GameUpdate();
        
    }

    public override void BuildComplete() {
        base.BuildComplete();
        mover.SetActiveRecursively(true);
    }

    /// <summary>
    /// Tearing down the pad also destroys its mover.
    /// </summary>
    public override void DestroyUnit(bool explosionEffect = true, float scale = 1.0f, bool manual = false) {
        if (srcGO != null) {
            Destroy(srcGO);
        }
        base.DestroyUnit(explosionEffect, scale, manual);
        if (mover != null) {
            MoverManager mm = mover.GetComponent<MoverManager>();
            mm.DestroyUnit(manual);
        }
    }

    /// <summary>
    /// Legality depends on which click is expected: a source needs terrain above 0 to dig, and a
    /// destination needs terrain below 9 to build on.
    /// </summary>
    public bool IsLegalSite(int gameSpaceX, int gameSpaceY) {
        int terrainVal = GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
        if (srcGameSpaceX == -1) {
            return terrainVal > 0;
        } else {
            return terrainVal < 9;
        }
    }

    public override void TerrainClicked(int gameSpaceX, int gameSpaceY) {
        base.TerrainClicked(gameSpaceX, gameSpaceY);
        if (srcGameSpaceX == -1) {
            if (IsLegalSite(gameSpaceX, gameSpaceY)) {
                srcGameSpaceX = gameSpaceX;
                srcGameSpaceY = gameSpaceY;
                srcGO = (GameObject)Instantiate(Resources.Load("MoverSiteDigIndicator"), new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -0.01f), Quaternion.identity);
            } else {
                AudioController.Play("errorBeep");
            }
        } else {
            if (IsLegalSite(gameSpaceX, gameSpaceY)) {
                MoverManager.MoverSite ms = new MoverManager.MoverSite(srcGameSpaceX, srcGameSpaceY, gameSpaceX, gameSpaceY);
                mover.GetComponent<MoverManager>().AddMoverSite(ms);
                srcGameSpaceX = -1;
                srcGameSpaceY = -1;
                GameObject dstGO = (GameObject)Instantiate(Resources.Load("MoverSiteDropIndicator"), new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -0.01f), Quaternion.identity);
                // Ownership of the markers passes to the site, so srcGO is cleared and the next
                // job starts with a fresh marker.
                ms.srcGO = srcGO;
                ms.dstGO = dstGO;
                srcGO = null;
            } else {
                AudioController.Play("errorBeep");
            }
        }
    }
}
