/*
 * A movable unit that shows a ghost preview of a tentative destination while it is selected, then
 * flies to a committed destination through a four-state cycle advanced once per game update. The
 * tempTargetGameSpaceCoords setter drives the preview. It places the ghost and tints it green or
 * red by IsLegalPosition. It also reserves a temporary footprint in GameSpace's occupiedMap, which
 * UndeployTmpFootprint releases. MoveToTempTargetCoords commits either the preview cell or the
 * clicked cell through MoveTo, which moves the real footprint to the target at once, so the
 * destination stays reserved for the whole flight. State, last cell and target are saved to and
 * restored from XML.
 */
using UnityEngine;
using System.Xml;

using Vectrosity;

public class MoveManager : UnitManager, IManager
{
    [System.NonSerialized]
    public GameObject movingIndicator;
    /// <summary>
    /// Ghost for the tentative target. It is created on the first selection and reused afterwards,
    /// being only hidden between uses.
    /// </summary>
    private GameObject tempTargetIndicator;

    /// <summary>
    /// Highlight parented to this unit during a move, so it follows the unit's transform.
    /// </summary>
    private GameObject moveHighlight;

    /// <summary>
    /// Faint line from the unit to the tentative ghost; it is rebuilt on each selection and its
    /// endpoints are refreshed every frame in Update.
    /// </summary>
    private VectorLine tempTargetLine;

    [System.NonSerialized]
    public bool disallowMove;

    /// <summary>
    /// Centre cell of the temporary footprint currently counted in occupiedMap; -1 means none is
    /// deployed, which lets UndeployTmpFootprint return early instead of decrementing twice.
    /// </summary>
    private int tmpFootprintDeployedX = -1;
    private int tmpFootprintDeployedY = -1;

    /// <summary>
    /// Committed destination cell, read by the Flying state every game update.
    /// </summary>
    public int targetGameSpaceX;
    public int targetGameSpaceY;

    public float SMOKE_RING_SIZE = 10.0f;
    [System.NonSerialized]
    public float TAKEOFF_SPEED = 0.6f;
    /// <summary>
    /// World distance covered per game update; with techMoveSpeedCount at 2 this is 0.6 + 0.4 =
    /// 1.0.
    /// </summary>
    public float MOVE_SPEED { get { return 0.6f + (0.2f * UnitSettings.techMoveSpeedCount); } }

    [System.NonSerialized]
    public MoveManager.State currentState;



    // used by clients etc to control movement as needed
    private Vector2 _tempTargetGameSpaceCoords;

    /// <summary>
    /// Writing a value with a negative x clears the preview, and any other value moves the preview
    /// to that cell; callers use (-1, -1) to clear.
    /// </summary>
    public Vector2 tempTargetGameSpaceCoords
    {
        get { return _tempTargetGameSpaceCoords; }
        set
        {
            _tempTargetGameSpaceCoords = value;

            if (_tempTargetGameSpaceCoords.x < 0)
            {
                if (tempTargetIndicator != null)
                {
                    tempTargetIndicator.SetActiveRecursively(false);

                    // The line can be null here because selection changes destroy it.
                    if(tempTargetLine != null)
                        tempTargetLine.active = false;

                    tempTargetIndicator.GetComponent<TempPaths>().DestroyAllPaths();
                }
                // Releases the temporary reservation even when no ghost exists; this does nothing
                // if none was deployed.
                UndeployTmpFootprint();
            }
            else
            {
                if (tempTargetIndicator != null)
                {
                    if (!tempTargetIndicator.active)
                    {
                        tempTargetIndicator.SetActiveRecursively(true);
                        tempTargetLine.active = true;
                    }



                    // Cell coordinates are truncated to int and converted to world coordinates
                    // through GameSpace.
                    tempTargetIndicator.transform.localPosition = new Vector3(GameSpace.instance.GetWorldX((int)_tempTargetGameSpaceCoords.x), GameSpace.instance.GetWorldY((int)_tempTargetGameSpaceCoords.y), 0.01f);

                    GhostManager ghostInfo;

                    ghostInfo = tempTargetIndicator.GetComponent<GhostManager>();

                    if ( ghostInfo != null)
                    {
                        // The range ring is drawn only when this is the sole selected unit.
                        if (GameSpace.instance.commandCenter.selectedUnitCount > 1)
                            ghostInfo.showRangeIndicator = false;
                        else
                        {
                            ghostInfo.showRangeIndicator = true;
                            ghostInfo.Refresh();
                        }
                    }

                    MetaData meta = tempTargetIndicator.GetComponent<MetaData>();
                    // The owner's name stored in the ghost's metadata keys the path indicators.
                    UnitManager owner = (UnitManager)meta.Get("owner");

                    TempPaths path = tempTargetIndicator.GetComponent<TempPaths>();
                    // Legal cells get a green ghost with path indicators, and illegal cells get a
                    // red ghost with its paths removed.
                    if (GameSpace.instance.IsLegalPosition(this, (int)_tempTargetGameSpaceCoords.x, (int)_tempTargetGameSpaceCoords.y))
                    {
                        GameSpace.instance.commandCenter.SetUnitColor(new Color(0,1,0,1), tempTargetIndicator);
                        path.RefreshPathIndicators(owner.name);
                    }
                    else
                    {
                        GameSpace.instance.commandCenter.SetUnitColor(new Color(1, 0, 0,1), tempTargetIndicator);

                        path.DestroyAllPaths();
                    }

                    // The footprint is reserved even on an illegal cell. DeployTmpFootprint first
                    // releases the previous one, so dragging the preview across cells leaves at
                    // most one temporary reservation.
                    DeployTmpFootprint((int)_tempTargetGameSpaceCoords.x, (int)_tempTargetGameSpaceCoords.y);
                }
            }
        }
    }

    
    /// <summary>
    /// Selecting rebuilds the target line, keeps the ghost hidden until a target is set, and hides
    /// the in-flight indicator. Deselecting clears the preview and shows the in-flight indicator
    /// again.
    /// </summary>
    public override bool selected
    {
        get { return base.selected; }
        set
        {

            base.selected = value;

            if (base.selected == true)
            {
                if (tempTargetIndicator != null)
                {
                    VectorLine.Destroy(ref tempTargetLine);
                    tempTargetLine = null;

                    tempTargetIndicator.SetActiveRecursively(false);
                    tempTargetIndicator.GetComponent<TempPaths>().DestroyAllPaths();
                }

                Vector3 clickLoc = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), 0.01f);

                if (tempTargetIndicator == null)
                {
                    // The ghost is built with its range ring off; the setter turns the ring on
                    // later when a single unit is selected.
                    tempTargetIndicator = GameSpace.instance.commandCenter.CreateGhost(name, this, false);
                    tempTargetIndicator.SetActiveRecursively(false);

                    tempTargetIndicator.GetComponent<TempPaths>().DestroyAllPaths();
                    GhostManager ghostInfo = tempTargetIndicator.GetComponent<GhostManager>();

                    if (ghostInfo != null)
                    {
                        ghostInfo.showRangeIndicator = false;
                    }

                }



                Vector3[] linePoints;
                // Both endpoints start at the unit's own cell, so the line has zero length until
                // Update moves its second point to the ghost.
                linePoints = new Vector3[] {clickLoc, clickLoc};

                tempTargetLine = new VectorLine("tempTargetLine", linePoints, new Color(1f, 1f, 1f, 0.3f), null, 1f);

                if (movingIndicator != null)
                    movingIndicator.SetActiveRecursively(false);
            }
            else
            {              
                if (tempTargetIndicator != null)
                {

                    // This goes through the setter so the temporary footprint is released and the
                    // ghost's paths are cleared.
                    tempTargetGameSpaceCoords = new Vector2(-1, -1);

                    VectorLine.Destroy(ref tempTargetLine);
                    tempTargetLine = null;

                    tempTargetIndicator.SetActiveRecursively(false);
                    tempTargetIndicator.GetComponent<TempPaths>().DestroyAllPaths();
                }

                if (movingIndicator != null)
                    movingIndicator.SetActiveRecursively(true);
            }
        }
    }


    public override void Start()
    {
        base.Start();
    }

    bool movingIndicatorYellow;

    int lastGameSpaceX = -1;
    int lastGameSpaceY = -1;

    /// <summary>
    /// Every frame, the preview line is redrawn, and the in-flight indicator turns yellow while the
    /// mouse is over the unit's current cell and green otherwise.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (tempTargetIndicator != null && tempTargetLine != null && tempTargetIndicator.active && tempTargetLine.active)
        {
            // Both endpoints receive the same z offset of -10 from their local positions.
            tempTargetLine.points3[0] = transform.localPosition + new Vector3(0, 0, -10);
            tempTargetLine.points3[1] = tempTargetIndicator.transform.localPosition + new Vector3(0, 0, -10);

            tempTargetLine.Draw3D();
        }

        // hilight move target...
        if (movingIndicator != null && movingIndicator.active == true)
        {
            bool mouseHit = false;

            if (UnitManager.IsMouseOver(gameSpaceX, gameSpaceY, 3) == true)
            {
                mouseHit = true;

                // The movingIndicatorYellow flag makes SetUnitColor run only when the hover state
                // changes, not on every frame.
                if (movingIndicatorYellow == false)
                {
                    GameSpace.instance.commandCenter.SetUnitColor(new Color(1, 1, 0), movingIndicator);
                    movingIndicatorYellow = true;
                }

            }

            if (mouseHit == false && movingIndicatorYellow == true)
            {
                GameSpace.instance.commandCenter.SetUnitColor(new Color(0, 1, 0), movingIndicator);
                movingIndicatorYellow = false;
            }
        }
        
    }

    /// <summary>
    /// Per-game-update state machine. Altitude is stored as negative coordZ, so climbing decreases
    /// coordZ and descending increases it back to 0.
    /// </summary>
    public override void GameUpdate()
    {
        base.GameUpdate();

        switch (currentState)
        {
            case State.Landed:

                if (movingIndicator != null)
                {
                    Destroy(movingIndicator);
                    movingIndicator = null;
                }

                if (moveHighlight != null)
                {
                    Destroy(moveHighlight);
                    moveHighlight = null;
                }

                break;
               
            case State.TakingOff:

                // With TAKEOFF_SPEED 0.6, coordZ reaches -3.0 after five updates; it is clamped to
                // exactly -MAX_ALTITUDE once it reaches or passes that height.
                coordZ -= TAKEOFF_SPEED;

                if (-coordZ >= MAX_ALTITUDE)
                {
                    coordZ = -MAX_ALTITUDE;
                    currentState = State.Flying;
                }

                createTrail();
                break;

            case State.Flying:

                // Moves a fixed MOVE_SPEED along the unit vector to the target centre. For
                // example, DX 3 and DY 4 give dist 5, and at speed 1 the step is (0.6, 0.8).
                float DX = GameSpace.instance.GetWorldX(targetGameSpaceX) - coordX;
                float DY = GameSpace.instance.GetWorldY(targetGameSpaceY) - coordY;

                float dist = Mathf.Sqrt(DX * DX + DY * DY);

                // Within one step of the target, the unit snaps exactly onto the cell centre
                // instead of overshooting. This also means the division below never sees a dist of
                // zero.
                if (dist < MOVE_SPEED) // time to stop
                {
                    currentState = State.Landing;
                    coords = new Vector3(GameSpace.instance.GetWorldX(targetGameSpaceX), GameSpace.instance.GetWorldY(targetGameSpaceY), coordZ);

                    HookUp();

                }
                else
                {
                    coords = new Vector3(coordX + (DX / dist) * MOVE_SPEED, coordY + (DY / dist) * MOVE_SPEED, coordZ);

                    createTrail();
                }

                // HookUp and the shadow check run only when the unit's grid cell differs from the
                // one last recorded, not on every step.
                if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY)
                {
                    lastGameSpaceX = gameSpaceX;
                    lastGameSpaceY = gameSpaceY;

                    HookUp();
                    CheckShadowVisibility();
                }


                break;

            case State.Landing:

                coordZ += TAKEOFF_SPEED;

                // Touchdown happens when coordZ climbs back to 0. If the terrain under the unit's
                // width and height is not flat, the unit is destroyed instead of being placed.
                if (coordZ >= 0)
                {
                    coordZ = 0;
                    currentState = State.Landed;

                    if (GameSpace.instance.IsTerrainFlat(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY) == false)
                    {
                        DestroyUnit(false);
                    }
                    else
                    {
                        HookUp();

                        DeployFootprint();

                        // This re-adds the unit to the friendly map that MoveTo removed it from at
                        // takeoff.
                        if (friendly == true && createFootprint == true)
                            GameSpace.instance.friendlyUnitMap.AddUnit(gameSpaceX, gameSpaceY, this);

                        AudioController.Play("UnitLand");

                        EffectManager.GetEffect("SmokeRingEffect", gameObject.transform.localPosition + new Vector3(0, 0, 0.01f), new Vector3(1, 1, 1), 0.011111111f);

                    }
                }
                break;

        }
    }


    /// <summary>
    /// Increments the occupancy counter of each cell in a rectangle centred on (gsx, gsy) and
    /// clipped to the board. The half-size uses integer division, so width 3 covers offsets -1..1
    /// and width 4 covers -2..2, which is five cells. Because the map holds counters, overlapping
    /// reservations stack.
    /// </summary>
    protected void DeployTmpFootprint(int gsx, int gsy)
    {
        if (tmpFootprintDeployedX != -1)
            UndeployTmpFootprint();

        int xFootFromCtr = unitGameSpaceWidth / 2;
        int yFootFromCtr = unitGameSpaceHeight / 2;

        for (int y = gsy - yFootFromCtr; y <= gsy + yFootFromCtr; y++)
        {
            for (int x = gsx - xFootFromCtr; x <= gsx + xFootFromCtr; x++)
            {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                {
                    GameSpace.instance.occupiedMap[x + (y * GameSpace.GAMESPACE_WIDTH)]++;
                }

            }
        }

        tmpFootprintDeployedX = gsx;
        tmpFootprintDeployedY = gsy;
    }

    /// <summary>
    /// Decrements the same rectangle DeployTmpFootprint incremented, so the unit's width and height
    /// must not change while a temporary footprint is deployed, or the counters drift.
    /// </summary>
    protected void UndeployTmpFootprint()
    {
        if (tmpFootprintDeployedX == -1)
            return;

        int xFootFromCtr = unitGameSpaceWidth / 2;
        int yFootFromCtr = unitGameSpaceHeight / 2;

        for (int y = tmpFootprintDeployedY - yFootFromCtr; y <= tmpFootprintDeployedY + yFootFromCtr; y++)
        {
            for (int x = tmpFootprintDeployedX - xFootFromCtr; x <= tmpFootprintDeployedX + xFootFromCtr; x++)
            {
                if (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
                {
                    GameSpace.instance.occupiedMap[x + (y * GameSpace.GAMESPACE_WIDTH)]--;
                }

            }
        }

        tmpFootprintDeployedX = -1;
        tmpFootprintDeployedY = -1;
    }


    void createTrail()
    {
    }



    /// <summary>
    /// Replaces any previous move indicators and retargets the unit. Takeoff starts only when the
    /// unit is not already flying, so a redirect in mid-flight keeps its altitude and heading
    /// logic. The real footprint moves to the target immediately rather than on landing.
    /// </summary>
    public void MoveTo(int gameSpaceX, int gameSpaceY)
    {
        if (movingIndicator != null)
        {
            Destroy(movingIndicator);
            movingIndicator = null;
        }

        if (moveHighlight != null)
        {
            Destroy(moveHighlight);
            moveHighlight = null;
        }



        targetGameSpaceX = gameSpaceX;
        targetGameSpaceY = gameSpaceY;

        CreateMoveIndicator(targetGameSpaceX, targetGameSpaceY);
        if (currentState != State.Flying)
        {
            currentState = State.TakingOff;
            // Only friendly units are tracked in the friendly map, and they leave it as they lift
            // off.
            if (friendly == true)
                GameSpace.instance.friendlyUnitMap.RemoveUnit(this.gameSpaceX, this.gameSpaceY, this);

            AudioController.Play("UnitTakeOff");
        }
        UndeployFootprint();
        DeployFootprint(targetGameSpaceX, targetGameSpaceY);

    }

    /// <summary>
    /// Puts a green ghost at the target cell and a highlight just beneath the unit, parented to it
    /// so the highlight travels with the unit.
    /// </summary>
    void CreateMoveIndicator(int gameSpaceX, int gameSpaceY)
    {
        Vector3 clickLoc = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), 0.01f);

        movingIndicator = GameSpace.instance.commandCenter.CreateGhost(name, this, true);

        if (movingIndicator != null)
        {
            GameSpace.instance.commandCenter.SetUnitColor(new Color(0, 1, 0, 1), movingIndicator);
            movingIndicator.transform.localPosition = clickLoc;
        }

        moveHighlight = (GameObject)Instantiate(Resources.Load("MoveHighlight"), Vector3.zero, Quaternion.identity);
        moveHighlight.transform.parent = transform;
        moveHighlight.name = "MoveHighlight";

        moveHighlight.transform.localPosition = new Vector3(0, 0, -0.01f);
    }


    /// <summary>
    /// Releases the temporary reservation in occupiedMap before destroying the ghosts and handing
    /// off to the base class.
    /// </summary>
    public override void DestroyUnit(bool explosionEffect, float scale, bool manual)
    {
        UndeployTmpFootprint();

        if (tempTargetIndicator != null)
            Destroy(tempTargetIndicator);

        if (movingIndicator != null)
            Destroy(movingIndicator);

        if (moveHighlight != null)
            Destroy(moveHighlight);


        base.DestroyUnit(explosionEffect, scale, manual);
    }

    public override void DestroyUnit(bool manual)
    {

        if (tempTargetIndicator != null)
            Destroy(tempTargetIndicator);

        if (movingIndicator != null)
            Destroy(movingIndicator);

        if (moveHighlight != null)
            Destroy(moveHighlight);


        base.DestroyUnit(manual);
    }


    /// <summary>
    /// Returns true only when a move was actually issued. An active preview takes priority over the
    /// clicked cell.
    /// </summary>
    public bool MoveToTempTargetCoords(int clickedGameSpaceX, int clickedGameSpaceY)
    {
        if (isBuilding == true || disallowMove == true)
            return false;

        int moveToX = -1;
        int moveToY = -1;

        Vector2 oldTempPos = new Vector2(-1, -1);

        // if we have a temp target, move the ship to it...
        if (tempTargetIndicator != null && tempTargetGameSpaceCoords.x > -1 && tempTargetGameSpaceCoords.y > -1 && tempTargetIndicator.active == true)
        {
            moveToX = (int)tempTargetGameSpaceCoords.x;
            moveToY = (int)tempTargetGameSpaceCoords.y;

            oldTempPos = tempTargetGameSpaceCoords;

            // Clearing the preview here releases this unit's own temporary reservation on the
            // destination before IsLegalPosition runs; every failing path below restores the
            // preview.
            tempTargetGameSpaceCoords = new Vector2(-1, -1); // reset position

        }
        else
        {
            // nothing to move to temp target, move to clicked position
            moveToX = clickedGameSpaceX;
            moveToY = clickedGameSpaceY;
        }

        // if we're on the ground and it's the same as our current position, do nothing
        if (currentState == State.Landed && moveToX == gameSpaceX && moveToY == gameSpaceY)
        {
            tempTargetGameSpaceCoords = oldTempPos;
            return false;
        }

        if (GameSpace.instance.IsLegalPosition(this, moveToX, moveToY))
        {
            MoveTo(moveToX, moveToY);
            return true;
        }
        else
        {
            tempTargetGameSpaceCoords = oldTempPos;
            return false;
        }
    }

    

    public override XmlElement GetXMLRoot(XmlNode doc)
    {
        // Element name under which a moving unit is written.
        return XMLHelper.WriteNode(doc, "MovingUnit");
    }

    public override XmlNode WriteXML(XmlNode doc)
    {
        XmlNode node = base.WriteXML(doc);

        // The state is stored as its integer value, so it depends on the declaration order of
        // State.
        XMLHelper.WriteNode(node, "s", (int)currentState);

        XMLHelper.WriteNode(node, "lGSX", lastGameSpaceX);

        XMLHelper.WriteNode(node, "lGSY", lastGameSpaceY);

        XMLHelper.WriteNode(node, "tGSX", targetGameSpaceX);

        XMLHelper.WriteNode(node, "tGSY", targetGameSpaceY);

        // The flag is written only when set; ReadXML leaves the field unchanged when the node is
        // absent.
        if(disallowMove)
            XMLHelper.WriteNode(node, "dalm", disallowMove);

        return node;
    }

    public override void ReadXML(XmlNode node)
    {
        base.ReadXML(node);

        // The integers map to State in declaration order: 0 Landed, 1 TakingOff, 2 Flying, 3
        // Landing.
        currentState = (State)System.Enum.ToObject(typeof(State), XMLHelper.ReadIntNode(node, "s"));

        if (XMLHelper.NodeExists(node, "dalm"))
            disallowMove = XMLHelper.ReadBoolNode(node, "dalm");

        lastGameSpaceX = XMLHelper.ReadIntNode(node, "lGSX");

        lastGameSpaceY = XMLHelper.ReadIntNode(node, "lGSY");

        targetGameSpaceX = XMLHelper.ReadIntNode(node, "tGSX");

        targetGameSpaceY = XMLHelper.ReadIntNode(node, "tGSY");

        // The footprint is re-reserved at the saved target, mirroring MoveTo, except while the
        // unit is dropping from or ascending to orbit.
        if (droppingFromOrbit == false && ascendingToOrbit == false)
        {
            UndeployFootprint();
            DeployFootprint(targetGameSpaceX, targetGameSpaceY);
        }


        // Indicators are not saved, so a unit loaded mid-move gets them rebuilt at its target.
        if (currentState != State.Landed)
        {
            CreateMoveIndicator(targetGameSpaceX, targetGameSpaceY);
        }
    }


    /// <summary>
    /// Saved games store these values as integers, so reordering the members changes how existing
    /// saves load.
    /// </summary>
    public enum State
    {
        Landed, TakingOff, Flying, Landing
    }

}
