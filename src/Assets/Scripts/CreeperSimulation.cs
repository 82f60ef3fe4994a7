/*
 * Runs a grid simulation where positive cell values are creeper and negative values are
 * anti-creeper, and draws the grid as tiled meshes that sample a texture atlas. Start must run
 * first: it allocates every grid and builds the 64×64-cell section meshes. After that, GameUpdate
 * advances the simulation through UpdateCreeper, which snapshots data into shadow and exchanges
 * amounts between each cell and its right and lower neighbours. GameUpdate then decides whether to
 * call updateUVS, which asks GetShape and GetPowerShape for a shape code per cell and writes the
 * matching atlas UVs. The add, set, damage and query methods edit or read data directly between
 * steps, and WriteXML/ReadXML save and restore the parameters and grids.
 */
using UnityEngine;
using System;
using System.Xml;

public class CreeperSimulation {
    /// <summary>
    /// Each render section covers SECTION_WIDTH × SECTION_HEIGHT grid cells, and each cell is an
    /// 8×8 world-unit quad, so one section spans 512×512 world units. updateUVS writes the literal
    /// 64 in its index arithmetic, so that code has to change too if these values change.
    /// </summary>
    public const int SECTION_WIDTH = 64;
	public const int SECTION_HEIGHT = 64;
	
	/// <summary>
	/// Strength removed from a wall by each DamageWall call. UpdateCreeper also compares digitalis
	/// terrain heights against this value before lowering them by one.
	/// </summary>
	private const int WALL_DECAY = 500;
	
	/// <summary>
	/// Share of the difference between a cell and its right (RL) or lower (UD) neighbour that moves
	/// in one step on ordinary cells. The DIG pair replaces them on cells whose digitalisData is
	/// positive. Example: v = 2,000,000 with 0.04 caps the rightward outflow at 80,000. WriteXML
	/// saves all four, and ReadXML restores each one only if its node is present.
	/// </summary>
	public float TRANSFER_MUL_RL = 0.04f;
	public float TRANSFER_MUL_UD = 0.04f;
	public float TRANSFER_MUL_DIG_RL = 0.2f;
	public float TRANSFER_MUL_DIG_UD = 0.2f;
	
	/// <summary>
	/// When true, DamageCreeper hits and contact between opposite types in UpdateCreeper spawn mist
	/// through MistManager.
	/// </summary>
	public bool showMist = true;
	
    /// <summary>
    /// Section counts across and up, set in Start by ceiling division of the game-space size.
    /// </summary>
    private int horizontalSections;
    private int verticalSections;
    private Material creeperMaterial;
    /// <summary>
    /// Parallel arrays indexed by section number i + j*horizontalSections, where row j counts
    /// upward in world space. Each UV or colour array holds four entries per cell, one for each
    /// quad corner.
    /// </summary>
    private GameObject[] sections;
    private GameObject[] powerSections;
    private Vector3[] sectionPositions;
    private Mesh[] sectionMeshes;    
    private Vector2[][] sectionUVs;
    private Color[][] sectionColors;
    
    /// <summary>
    /// Energy overlay meshes, one per creeper section at the same x/y. Start places each of them
    /// 0.1 further along z.
    /// </summary>
    private Mesh[] powerSectionMeshes;   
    private Vector2[][] powerSectionUVs;
    
    private bool _transparentAC = false;

    /// <summary>
    /// updateCount counts GameUpdate calls, skippedUV counts UV refreshes skipped in a row because
    /// steps were slow, and lastTime holds the real time of the previous simulated step.
    /// </summary>
    private int updateCount;
    private int skippedUV;
    private float lastTime;
    
    private bool _showPowerSections = true;
    private bool _showCreeperSections = true;

    /// <summary>
    /// Rebuilt on each UpdateCreeper pass from start-of-step values of open cells. goodCreep sums
    /// the negative values, so it is zero or below, and badCreep sums the rest.
    /// </summary>
    public double goodCreep;
    public double badCreep;

	/// <summary>
	/// Type that GetLevel derives from a cell's sign: positive is Creeper, negative is AntiCreeper,
	/// zero is None.
	/// </summary>
	private enum CreeperType {
        Creeper,
        AntiCreeper,
        NeutralCreeper,
        None
    };
    
    /// <summary>
    /// The setter rebuilds the UVs at once, because turning this on moves anti-creeper cells 32
    /// atlas columns to the right.
    /// </summary>
    public bool transparentAC {
        get {
            return _transparentAC;
        }
        set {
            _transparentAC = value;
            updateUVS();
        }
    }
    
    /// <summary>
    /// Turns the renderer of each power section on or off. The loop is bounded by sections.Length,
    /// which equals powerSections.Length because Start allocates both arrays with the same size.
    /// </summary>
    public bool showPowerSections {
        get {
            return _showPowerSections;
        } set {
            _showPowerSections = value;
            for (int i = 0;i < sections.Length;i++) {
                GameObject go = powerSections[i];
                go.renderer.enabled = value;
            }
        }
    }
    
    /// <summary>
    /// updateUVS rewrites creeper UVs only while this flag is true. Turning it back on therefore
    /// forces a rebuild so the UVs that went stale while hidden are replaced.
    /// </summary>
    public bool showCreeperSections {
        get {
            return _showCreeperSections;
        } set {
            _showCreeperSections = value;
            for (int i = 0;i < sections.Length;i++) {
                GameObject go = sections[i];
                go.renderer.enabled = value;
            }
            if(value)
                updateUVS();
        }
    }
    
    // Called to complete cleanup.
    public void Finish() {
        // The material and its texture were created in code by Start and RefreshCreeperTexture, so
        // they are destroyed explicitly, along with each creeper and power section object.
        GameObject.Destroy(creeperMaterial.mainTexture);
        GameObject.Destroy(creeperMaterial);
        for (int i = 0;i < sections.Length;i++) {
            GameObject go = sections[i];
            GameObject.Destroy(go);
             go= powerSections[i];
            GameObject.Destroy(go);
        }
    }
    
    /// <summary>
    /// Builds a new atlas texture from the creeper and anti-creeper RGB components. The previous
    /// texture is destroyed first so repeated colour changes do not leave old textures alive, and
    /// the components are stored in the last* fields.
    /// </summary>
    public void RefreshCreeperTexture(float cr,float cg,float cb,float acr,float acg,float acb) {
        if (creeperMaterial.mainTexture != null)
            GameObject.Destroy(creeperMaterial.mainTexture);
        creeperMaterial.mainTexture = CreeperTexture.CreateTextures(cr,cg,cb,acr,acg,acb);
        lastCreeperRed = cr;
        lastCreeperGreen = cg;
        lastCreeperBlue = cb;
        lastACRed = acr;
        lastACGreen = acg;
        lastACBlue = acb;
    }
    
    /// <summary>
    /// Offset added on top of the nudge passed to SetNudge, for both layers.
    /// </summary>
    public float manualNudgeX = 0;
    public float manualNudgeY = 0;
    
    /// <summary>
    /// Positions are recomputed from the stored base positions instead of being added to the
    /// current transforms, so repeated calls do not pile up offsets. Example: base (512,0,1) with
    /// nudge (3,-2) and manual nudge (1,0) gives x 516 and y -2.
    /// </summary>
    public void SetNudge(float nudgeX,float nudgeY) {
        for (int i = 0;i < sections.Length;i++) {
            GameObject go = sections[i];
            go.transform.position = sectionPositions[i] + new Vector3(nudgeX + manualNudgeX, nudgeY + manualNudgeY,0);
            go = powerSections[i];
            go.transform.position = sectionPositions[i] + new Vector3(nudgeX + manualNudgeX, nudgeY + manualNudgeY,0);
        }
    }
    
    /// <summary>
    /// Colour components last passed to RefreshCreeperTexture.
    /// </summary>
    public float lastCreeperRed;
    public float lastCreeperGreen;
    public float lastCreeperBlue;
    public float lastACRed;
    public float lastACGreen;
    public float lastACBlue;
    
    /// <summary>
    /// Must run before any other member that touches sections or grids. It sizes the section
    /// arrays, builds or clones each section, and allocates every grid with
    /// GAMESPACE_WIDTH*GAMESPACE_HEIGHT cells indexed x + y*GAMESPACE_WIDTH.
    /// </summary>
    public void Start() {
        // Ceiling division, so a partial strip still gets its own section. Example: width 100
        // gives 100/64 = 1 with remainder 36, so 2 sections.
        horizontalSections = GameSpace.GAMESPACE_WIDTH / SECTION_WIDTH;
        if (GameSpace.GAMESPACE_WIDTH % SECTION_WIDTH != 0)
            horizontalSections += 1;
        verticalSections = GameSpace.GAMESPACE_HEIGHT / SECTION_HEIGHT;
        if (GameSpace.GAMESPACE_HEIGHT % SECTION_HEIGHT != 0)
            verticalSections += 1;
        sections = new GameObject[horizontalSections * verticalSections];
        sectionPositions = new Vector3[horizontalSections * verticalSections];
        sectionMeshes = new Mesh[horizontalSections * verticalSections];
        sectionUVs = new Vector2[horizontalSections * verticalSections][];
        sectionColors = new Color[horizontalSections * verticalSections][];
        powerSections = new GameObject[horizontalSections * verticalSections];
        powerSectionMeshes = new Mesh[horizontalSections * verticalSections];
        powerSectionUVs = new Vector2[horizontalSections*verticalSections][];
        // The shader is found by name, and this one material is shared by every section of both
        // layers.
        creeperMaterial = new Material (Shader.Find("SpriteManNoVertexLight")); 
        RefreshCreeperTexture(GameSettings.creeperRed,GameSettings.creeperGreen,GameSettings.creeperBlue,GameSettings.acRed,GameSettings.acGreen,GameSettings.acBlue);      
        GameObject parentGo = new GameObject();
        parentGo.name = "CreeperSections";
        GameObject bestSectionGo;
        GameObject baseSectionGo = null;
        GameObject bestPowerSectionGo;
        GameObject basePowerSectionGo = null;
        for (int j = 0;j < verticalSections;j++) {
            for (int i = 0;i < horizontalSections;i++) {
                // Only the first creeper section and the first power section are built vertex by
                // vertex. Every later section is an Instantiate copy of one of them, so the
                // 16,384-vertex mesh is not rebuilt for each.
                if (i == 0 && j == 0) {
                    sectionPositions[i+j*horizontalSections] = new Vector3(i * SECTION_WIDTH * 8,j * SECTION_HEIGHT * 8, 1);
                    bestSectionGo = CreateSection("CreeperSection",i,j,parentGo);
                    baseSectionGo = bestSectionGo;
                    bestPowerSectionGo = CreateSection("PowerSection",i,j,parentGo);
                    // Lifts the power layer 0.1 along z from the creeper layer at the same spot.
                    bestPowerSectionGo.transform.position += new Vector3(0,0,0.1f);
                    basePowerSectionGo = bestPowerSectionGo;
                } else {
                    sectionPositions[i+j*horizontalSections] = new Vector3(i * SECTION_WIDTH * 8,j * SECTION_HEIGHT * 8, 1);
                    bestSectionGo = CloneSection("CreeperSection",i,j,baseSectionGo,parentGo);
                    bestPowerSectionGo = CloneSection("PowerSection",i,j,basePowerSectionGo,parentGo);
                    bestPowerSectionGo.transform.position += new Vector3(0,0,0.1f);
                }
                sections[i+j*horizontalSections] = bestSectionGo;
                // Reading MeshFilter.mesh rather than sharedMesh gives each copy its own mesh
                // instance, so the per-section UV uploads in updateUVS do not leak into other
                // sections.
                sectionMeshes[i+j*horizontalSections] = ((MeshFilter)bestSectionGo.GetComponent(typeof(MeshFilter))).mesh;
                sectionUVs[i+j*horizontalSections] = new Vector2[SECTION_WIDTH*SECTION_HEIGHT*4];
                sectionColors[i+j*horizontalSections] = new Color[SECTION_WIDTH*SECTION_HEIGHT*4];
                powerSections[i+j*horizontalSections] = bestPowerSectionGo;
                powerSectionMeshes[i+j*horizontalSections] = ((MeshFilter)bestPowerSectionGo.GetComponent(typeof(MeshFilter))).mesh;
                powerSectionUVs[i+j*horizontalSections] = new Vector2[SECTION_WIDTH*SECTION_HEIGHT*4];
                // UVs start at (1,1), matching CreateSection, until the first updateUVS pass
                // overwrites them.
                for (int l = 0;l < SECTION_WIDTH*SECTION_HEIGHT*4;l++) {
                    sectionUVs[i+j*horizontalSections][l] = new Vector2(1,1);
                    sectionColors[i+j*horizontalSections][l] = new Color(1,1,1);
                    powerSectionUVs[i+j*horizontalSections][l] = new Vector2(1,1);
                }
            }
        }
        // Every grid starts at zero except terrainOverride, where -1 tells UpdateCreeper to use
        // the real terrain height. shadow is left unfilled because UpdateCreeper overwrites it
        // before reading it.
        data = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        shadow = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        damageMap = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        berthaDamageMap = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        
        terrainOverride  = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        
        fieldsEvilDownUp = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        fieldsEvilRightLeft = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        fieldsGoodDownUp = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        fieldsGoodRightLeft = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        pinFieldsEvil = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        pinFieldsGood = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        
        for (int i = 0;i < GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;i++) {
            data[i] = 0;
            damageMap[i] = 0;
            berthaDamageMap[i] = 0;
            fieldsEvilDownUp[i] = 0;
            fieldsEvilRightLeft[i] = 0;
            fieldsGoodDownUp[i] = 0;
            fieldsGoodRightLeft[i] = 0;
            pinFieldsEvil[i] = 0;
            pinFieldsGood[i] = 0;
            terrainOverride[i] = -1;
        }

        // First UV pass, so the new meshes show the zeroed grid.
        updateUVS();
    }
    
    /// <summary>
    /// Copies the template section, including its mesh, renderer and material, then renames it and
    /// moves it to section (i,j). The same position is stored in sectionPositions.
    /// </summary>
    GameObject CloneSection(string sectionBaseName, int i,int j,GameObject baseGo,GameObject parentGo) {
        GameObject go = (GameObject)GameObject.Instantiate(baseGo);
        go.transform.parent = parentGo.transform;
        go.name = sectionBaseName+i+"-"+j;
        go.transform.position = new Vector3(i * 8 * SECTION_WIDTH,j * 8 * SECTION_HEIGHT, 1);
        return go;
    }
    
    /// <summary>
    /// Builds one section mesh with a separate quad for each of its 64×64 cells, each cell 8×8
    /// world units. Quads share no vertices, so every cell can carry its own UVs. Corners are
    /// ordered bottom-left, bottom-right, top-right, top-left, which is the order setUVs writes.
    /// </summary>
    GameObject CreateSection(string sectionBaseName, int i,int j,GameObject parentGo) {
        GameObject sectionGo = new GameObject();
        sectionGo.transform.parent = parentGo.transform;
        sectionGo.name = sectionBaseName+i+"-"+j;
        sectionGo.transform.position = new Vector3(i * 8 * SECTION_WIDTH,j * 8 * SECTION_HEIGHT, 1);
        MeshFilter meshFilter = (MeshFilter)sectionGo.AddComponent(typeof(MeshFilter));
        sectionGo.AddComponent(typeof(MeshRenderer));
        Mesh mesh = new Mesh();
        mesh.name = sectionGo.name+"Mesh";
        // We need vertices for each spot on the sections grid.
        var vertices = new Vector3[SECTION_WIDTH*SECTION_HEIGHT*4];
        var uv = new Vector2[SECTION_WIDTH*SECTION_HEIGHT*4];
        // Six indices per quad form the triangles (0,3,1) and (3,2,1), counted from the quad's
        // first vertex.
        var tri = new int[SECTION_WIDTH*SECTION_HEIGHT*6];
        int vi = 0;
        int ti = 0;

        // Local cell (x,y) uses the vertices starting at (x + y*64)*4, the same index updateUVS
        // computes as vi.
        for (float y = 0; y < SECTION_HEIGHT; y+=1.0f) {
            for (float x = 0; x < SECTION_WIDTH; x+=1.0f) {
                vertices[vi] = new Vector3(x*8, y*8, 0);
                uv[vi] = new Vector2(1, 1);
                vertices[vi + 1] = new Vector3((x + 1)*8, y*8, 0);
                uv[vi + 1] = new Vector2(1, 1);
                vertices[vi + 2] = new Vector3((x + 1)*8, (y + 1)*8, 0);
                uv[vi + 2] = new Vector2(1, 1);
                vertices[vi + 3] = new Vector3(x*8, (y + 1)*8, 0);
                uv[vi + 3] = new Vector2(1, 1);
                tri[ti] = vi;
                tri[ti + 1] = vi + 3;
                tri[ti + 2] = vi + 1;
                tri[ti + 3] = vi + 3;
                tri[ti + 4] = vi + 2;
                tri[ti + 5] = vi + 1;
                vi += 4;
                ti += 6;
            }
        }
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = tri;
        mesh.RecalculateNormals();
        meshFilter.sharedMesh = mesh;
        mesh.RecalculateBounds();
        sectionGo.transform.renderer.material = creeperMaterial;
        return sectionGo;
    }
	
	/// <summary>
	/// Called once per game tick. A clear request from Menu wipes data on every call, even when the
	/// step is skipped. Only every Menu.updateMod-th call runs UpdateCreeper and considers a UV
	/// refresh, and updatedCreeperUV reports whether the meshes were refreshed on this call.
	/// </summary>
	public void GameUpdate() {
        updateCount++;
        if (Menu.clearCreeper) {
            for (int i = 0;i < GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;i++) {
                data[i] = 0;
            }
        }
        if (updateCount % Menu.updateMod != 0) {
            return;
        }
        UpdateCreeper();
        float currentTime = Time.realtimeSinceStartup;
        int skipUVCount = 1;
        updatedCreeperUV = false;
        // UV refresh rules: single-step mode refreshes on every step. A speedMultiplier above 1
        // refreshes when updateCount is a multiple of it, since skipUVCount is 1; example: with
        // speedMultiplier 4, refreshes happen at counts 4, 8, 12. Otherwise a step is skipped if
        // the gap since the previous step passed a fixed threshold or forceSlowUpdateUVS is set,
        // and the step after three skips in a row refreshes regardless.
        if (GameSpace.instance.singleStep) {
            updateUVS();
            updatedCreeperUV = true;
        } else if (GameSpace.instance.speedMultiplier > 1) {
            if (updateCount % (GameSpace.instance.speedMultiplier*skipUVCount) == 0) {
                updateUVS();
                updatedCreeperUV = true;
            }
        } else if (skippedUV > 2) {
            skippedUV = 0;
            updateUVS();
            updatedCreeperUV = true;
        }else  if (updateCount % skipUVCount == 0) {
            if (forceSlowUpdateUVS || currentTime - lastTime > 0.0334448179f) {
                skippedUV++;
            } else {
                skippedUV = 0;
                updateUVS();
                updatedCreeperUV = true;
            }
        }
        // Recorded on every simulated step, skipped or not, so the threshold measures the gap
        // between consecutive steps.
        lastTime = currentTime;
    }
    
    /// <summary>
    /// Set by GameUpdate on each simulated step to report whether updateUVS ran.
    /// </summary>
    public bool updatedCreeperUV = false;
    
    /// <summary>
    /// When true, each normal-speed step counts as slow. skippedUV then rises 1, 2, 3 and the
    /// fourth step refreshes, so the UVs update once every four steps.
    /// </summary>
    public bool forceSlowUpdateUVS = false;
    
    void OnMouseDown() {
    }
    
    private float colorRotation;
    
	/// <summary>
	/// Scans every cell for the largest positive value, adding berthaDamageMap when bertha is set.
	/// Returns that cell's index, x + y*GAMESPACE_WIDTH, or -1 when no cell holds positive creeper.
	/// Only cells whose own data is positive qualify, and the strict comparison keeps the lowest
	/// index among ties.
	/// </summary>
	public int GetDeepestCreeperLocation(bool bertha) {
        int max = Int32.MinValue;
        int loc = -1;
        for (int i = 0;i < GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;i++) {
            int val = data[i];
            if (bertha) {
                int berthaVal = berthaDamageMap[i];
                if(val > 0 && val+berthaVal > max)  {
                    loc = i;
                    max = val+berthaVal;
                }
            } else {
                if(val > 0 && val > max)  {
                    loc = i;
                    max = val;
                }
            }
        }
        return loc;
	}
	
	/// <summary>
	/// Sums a (2d+1)×(2d+1) square centred on loc, clipped to the map; example: d = 1 at a corner
	/// cell covers only 4 cells. Without bertha the signed values are summed, so anti-creeper
	/// lowers the total. With bertha, each cell first gets its berthaDamageMap value added and only
	/// positive results count.
	/// </summary>
	public double GetCreeperTotal(int loc,int d,bool bertha) {
        int x = loc % GameSpace.GAMESPACE_WIDTH;
        int y = loc / GameSpace.GAMESPACE_WIDTH;
        double sum = 0;
        int offset;
        for (int i = y - d; i <= y + d; i++) {
            if (i > -1 && i < GameSpace.GAMESPACE_HEIGHT) {
                for (int j = x - d; j <= x + d; j++) {
                    if (j > -1 && j < GameSpace.GAMESPACE_WIDTH) {
                        offset = j + i * GameSpace.GAMESPACE_WIDTH;
                        int val = data[offset];
                        if (bertha) {
                            val += berthaDamageMap[offset];
                            if (val > 0) {
                                sum += val;
                            }
                        } else {
                            sum += val;
                        }
                    }
                }
            }
        }
        return sum;
	}
	
	/// <summary>
	/// Writes one cell without a bounds check, so the coordinates must be in range. With dontLower,
	/// a positive amt only raises the cell: amt 5 replaces 3 but leaves 8. A zero or negative amt
	/// only lowers it, so amt 0 clears creeper but keeps anti-creeper.
	/// </summary>
	public void SetCreeper(int amt,int gameSpaceX,int gameSpaceY,bool dontLower) {
        if (dontLower) {
            if (amt > 0) {
                if (amt > data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH]) {
                    data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH] = amt;
                }
            } else {
                if (amt < data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH]) {
                    data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH] = amt;
                }
            }
        } else {
            data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH] = amt;
        }
	}
	
	/// <summary>
	/// Coordinates outside the map read as 0. With bertha set, the damage-map value is added only
	/// to positive cells; anti-creeper and empty cells come back unchanged.
	/// </summary>
	public int GetCreeper(int gameSpaceX,int gameSpaceY,bool bertha = false) {
        if (gameSpaceX > -1 && gameSpaceY > -1 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
            if (bertha) {
                int val = data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH];
                int berthaVal = berthaDamageMap[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH];
                if (val > 0) {
                    return val + berthaVal;
                }                
                return val;
            } else {
                return data[gameSpaceX + gameSpaceY*GameSpace.GAMESPACE_WIDTH];
            }
        } else {
            return 0;
        }
	}
	
	/// <summary>
	/// Adds amt to one cell and ignores coordinates outside the map. With zeroExisting, a value of
	/// the opposite sign is dropped first. Without allowCrossOver a cell can reach zero but cannot
	/// change sign: val 500 with amt -800 gives -300, which is clamped to 0.
	/// </summary>
	public void AddCreeper(int x,int y,int amt,bool allowCrossOver,bool zeroExisting = false) {
        if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH && y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
            int val = data[x + y*GameSpace.GAMESPACE_WIDTH];
            if (zeroExisting) {
                if ((val < 0 && amt > 0) || (val > 0 && amt < 0)) {
                    val = 0;
                }
            }
            // The sum is kept as a float so that it can pass the int range and be clamped below
            // instead of wrapping.
            float newVal = val + amt;
            // This code stops us from converting a given space from one type
            // to the other
            if (!allowCrossOver) {
                if (amt < 0 && val > 0 && newVal < 0) {
                       newVal = 0;
                }
                if (amt > 0 && val < 0 && newVal > 0) {
                       newVal = 0;
                }
            }
            if (newVal > Int32.MaxValue) {
                newVal = Int32.MaxValue;
            }
            if (newVal < Int32.MinValue) {
                newVal = Int32.MinValue;
            }
            data[x + y*GameSpace.GAMESPACE_WIDTH] = (int)newVal;
        }
	}
	
	/// <summary>
	/// Clears creeper (positive cells) and leaves anti-creeper untouched; ClearAllAntiCreeper does
	/// the reverse.
	/// </summary>
	public void ClearAllCreeper() {
        for (int i = 0;i < GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;i++) {
            if (data[i] > 0) {
                data[i] = 0;
            }
        }
	}
	
	public void ClearAllAntiCreeper() {
        for (int i = 0;i < GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;i++) {
            if (data[i] < 0) {
                data[i] = 0;
            }
        }
	}
	
	public void ShowDamageMap() {
        int count = 0;
        for (int y = 0;y < GameSpace.GAMESPACE_HEIGHT;y++) {
            for (int x =0;x < GameSpace.GAMESPACE_WIDTH;x++) {
                if (damageMap[x + y*GameSpace.GAMESPACE_WIDTH] != 0) {
                    count++;
                } else {
                }
            }
        }
	}
	
	/// <summary>
	/// Adds amt to damageMap or berthaDamageMap over a disc of radius maxDist around (gX,gY). It
	/// walks square rings of radius i from 0 to maxDist-1: first the ring's top and bottom rows,
	/// then its side columns without the corners. A cell is kept only if its squared distance is
	/// below maxDist². Example: with maxDist 4, offset (3,2) gives 13 &lt; 16 and is kept, while
	/// (3,3) gives 18 and is dropped. Values add up, so a negative amt can undo an earlier call.
	/// </summary>
	public void ApplyDamageMap(int gX,int gY,int maxDist,int amt,bool bertha) {
	    int maxDistSquared = maxDist*maxDist;
        for (int i = 0;i < maxDist;i++) {
            for (int x = gX - i;x <= gX + i;x++) {
                if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                    int y = gY - i;
                    int distSquared = (x-gX)*(x-gX) + (y-gY)*(y-gY);
                    if (distSquared < maxDistSquared) {
                        if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                            if (bertha) {
                                berthaDamageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            } else {
                                damageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            }
                        }
                        y = gY + i;
                        if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                            if (bertha) {
                                berthaDamageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            } else {
                                damageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            }
                        }
                    }
                }
            }            
            // The side columns start one row inside the ring, so the corners the row pass already
            // handled are not counted again.
            for (int y = gY - i + 1;y <= gY + i - 1;y++) {
                if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                    int x = gX - i;                    
                    int distSquared = (x-gX)*(x-gX) + (y-gY)*(y-gY);
                    if (distSquared < maxDistSquared) {
                        if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                            if (bertha) {
                                berthaDamageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            } else {
                                damageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            }
                        }
                        x = gX + i;
                        if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                            if (bertha) {
                                berthaDamageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            } else {
                                damageMap[x + y*GameSpace.GAMESPACE_WIDTH] += amt;
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Shorter overloads: terrain following defaults to on, and damage goes straight into data
    /// instead of into a result map.
    /// </summary>
    public void DamageCreeper(int gX,int gY,int count,int maxDist,int amt) {
        DamageCreeper(gX,gY,count,maxDist,amt,true,null);
    }
    
    public void DamageCreeper(int gX,int gY,int count,int maxDist,int amt,bool followTerrain) {
        DamageCreeper(gX,gY,count,maxDist,amt,followTerrain,null);
    }
    
    
    /// <summary>
    /// Walks the same rings as ApplyDamageMap, outward from the epicenter, so nearer cells are hit
    /// first. It touches only cells holding positive creeper, and with followTerrain only cells
    /// whose terrain is no higher than the epicenter's. It stops after count hits. Without
    /// damageResultMap each hit calls AddCreeper with crossover off, so creeper can fall to zero
    /// but not turn into anti-creeper. With a result map, data is left alone and amt is recorded in
    /// the map instead.
    /// </summary>
    public void DamageCreeper(int gX,int gY,int count,int maxDist,int amt,bool followTerrain,int[] damageResultMap) {
	    int maxDistSquared = maxDist*maxDist;
	    int num = 0;
	    int[] t = GameSpace.instance.terrain.terrain;
	    // An epicenter outside the map does nothing; the check is needed because the epicenter's
	    // terrain height is read next.
	    if (gX < 0 || gY < 0 || gX >= GameSpace.GAMESPACE_WIDTH || gY >= GameSpace.GAMESPACE_HEIGHT)
	        return;
	    double levelAtEpicenter = t[gX + gY*GameSpace.GAMESPACE_WIDTH];
        int[] dd = data;
        // The result map is a square of side 2*maxDist-1 centred on the epicenter, and cell (x,y)
        // goes to index (x-gX+maxDist-1) + (y-gY+maxDist-1)*width. Example: maxDist 3 gives width
        // 5, with the epicenter at 2 + 2*5 = 12. The caller sizes the array, and indices outside
        // it are skipped.
        int damageArrayWidth = (maxDist-1)*2+1;
	    for (int i = 0;i < maxDist;i++) {
            for (int x = gX - i;x <= gX + i;x++) {
                if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                    int y = gY - i;
                    int distSquared = (x-gX)*(x-gX) + (y-gY)*(y-gY);
                    if (distSquared < maxDistSquared) {
                        if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                            if (!followTerrain || t[x + y*GameSpace.GAMESPACE_WIDTH] <= levelAtEpicenter) {
                                if (dd[x + y*GameSpace.GAMESPACE_WIDTH] > 0) {
                                    if (damageResultMap != null) {
                                        int resVal = (x-(gX-maxDist+1)) + (y-(gY-maxDist+1)) * damageArrayWidth;
                                        if (resVal>=0 && resVal < damageResultMap.Length)
                                            damageResultMap[resVal] = amt;
                                    } else {
                                        AddCreeper(x,y,amt,false);
                                        if (showMist) {
                                           MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.6f,0.6f,1)); 
                                        }
                                    }
                                    // num counts hits in both modes, so count limits recorded
                                    // cells the same way it limits applied damage.
                                    num++;
                                    if (num >= count)
                                        return;
                                }
                            }
                        }
                        y = gY + i;
                        if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                            if (!followTerrain || t[x + y*GameSpace.GAMESPACE_WIDTH] <= levelAtEpicenter) {
                                if (dd[x + y*GameSpace.GAMESPACE_WIDTH] > 0) {
                                    if (damageResultMap != null) {
                                        int resVal = (x-gX)+(maxDist-1) + (y-gY+(maxDist-1)) * damageArrayWidth;
                                        if (resVal>=0 && resVal < damageResultMap.Length)
                                            damageResultMap[resVal] = amt;
                                    } else {
                                        AddCreeper(x,y,amt,false);
                                        if (showMist) {
                                            MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.6f,0.6f,1)); 
                                        }
                                    }
                                    num++;
                                    if (num >= count)
                                        return;
                                }
                            }
                        }
                    }
                }
            }            
            for (int y = gY - i + 1;y <= gY + i - 1;y++) {
                if (y >= 0 && y < GameSpace.GAMESPACE_HEIGHT) {
                    int x = gX - i;                    
                    int distSquared = (x-gX)*(x-gX) + (y-gY)*(y-gY);
                    if (distSquared < maxDistSquared) {
                        if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                            if (!followTerrain || t[x + y*GameSpace.GAMESPACE_WIDTH] <= levelAtEpicenter) {
                                if (dd[x + y*GameSpace.GAMESPACE_WIDTH] > 0) {
                                    if (damageResultMap != null) {
                                        int resVal = (x-gX)+(maxDist-1) + (y-gY+(maxDist-1)) * damageArrayWidth;
                                        if (resVal>=0 && resVal < damageResultMap.Length)
                                            damageResultMap[resVal] = amt;
                                    } else {
                                        AddCreeper(x,y,amt,false);
                                        if (showMist) {
                                            MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.6f,0.6f,1)); 
                                        }
                                    }
                                    num++;
                                    if (num >= count)
                                        return;
                                }
                            }
                        }
                        x = gX + i;
                        if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH) {
                            if (!followTerrain || t[x + y*GameSpace.GAMESPACE_WIDTH] <= levelAtEpicenter) {
                                if (dd[x + y*GameSpace.GAMESPACE_WIDTH] > 0) {
                                    if (damageResultMap != null) {
                                        int resVal = (x-gX)+(maxDist-1) + (y-gY+(maxDist-1)) * damageArrayWidth;
                                        if (resVal>=0 && resVal < damageResultMap.Length)
                                            damageResultMap[resVal] = amt;
                                    } else {
                                        AddCreeper(x,y,amt,false);
                                        if (showMist) {
                                            MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.6f,0.6f,1)); 
                                        }
                                    }
                                    num++;
                                    if (num >= count)
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Writes one quad's UVs in CreateSection's vertex order: (x,y), (x+xv,y), (x+xv,y+yv),
    /// (x,y+yv). Here i is the quad's first vertex index, and xv and yv are the atlas cell size.
    /// </summary>
    private static void setUVs(int i,Vector2[] uvs,float x,float y,float xv,float yv) {
        uvs[i] = new Vector2(x,y);
        uvs[i+1] = new Vector2(x+xv,y);
        uvs[i+2] = new Vector2(x+xv,y+yv);
        uvs[i+3] = new Vector2(x,y+yv);
    }
    
    /// <summary>
    /// Gives all four corners of quad i the same colour, using the same layout as setUVs.
    /// </summary>
    private static void setColors(int i,Color[] colors,Color c) {
        colors[i] = c;
        colors[i+1] = c;
        colors[i+2] = c;
        colors[i+3] = c;
    }
    
    
    /// <summary>
    /// Public entry point for rebuilding every section's UVs outside the normal GameUpdate
    /// schedule.
    /// </summary>
    public void Refresh() {
        updateUVS();
    }
    
    /// <summary>
    /// colorShift bounces between 0.7 and 1, moving by colorDelta on each updateUVS call.
    /// </summary>
    float colorShift = 1;
    float colorDelta = -0.01f;
    
	/// <summary>
	/// Rebuilds the UVs for every cell and uploads them to the meshes. For each grid cell it finds
	/// the section and quad, classifies the cell with GetShape, and chooses an atlas cell: the
	/// column comes from level and type, the row from the shape. The power layer gets the same
	/// treatment through GetPowerShape, but only when it is shown and GameSpace marks it dirty. One
	/// atlas cell measures CELL_SIZE/1024 in UV units.
	/// </summary>
	void updateUVS() {
        float u0 = 0;
        float u1 = 0;
	    float cellU0 = CreeperTexture.CELL_SIZE/1024f;
	    float cellV0 = CreeperTexture.CELL_SIZE/1024f;
	    float cellU1 = CreeperTexture.CELL_SIZE/1024f;
	    float cellV1 = CreeperTexture.CELL_SIZE/1024f;
        // Example: starting at 1.0 the value falls by 0.01 per call until it hits 0.7, then the
        // step flips sign and it climbs back to 1.
        colorShift += colorDelta;
        if (colorShift < 0.7f) {
            colorShift = 0.7f;
            colorDelta = -colorDelta;
        } else if (colorShift > 1) {
            colorShift = 1;
            colorDelta = -colorDelta;
        }
        int x,y,vi,sectionRow,i,offset,sectionIdx,level,shape,otherCornerLevel;
        CreeperType creeperType;
        CreeperType otherCornerCreeperType;
        int aol;
        for (y = 0;y < GameSpace.GAMESPACE_HEIGHT;y++) {
            // Game y grows downward while section rows grow upward in world space, so the row is
            // flipped. With GAMESPACE_HEIGHT 128, y = 0 maps to section row 127/64 = 1 and local
            // row 127 - 64 = 63, the top row of the upper section.
            sectionRow = (GameSpace.GAMESPACE_HEIGHT - y - 1) / 64;
            offset = (GameSpace.GAMESPACE_HEIGHT - y - 1 - (sectionRow*64));
            for (x = 0;x < GameSpace.GAMESPACE_WIDTH;x++) {
                // i is the section column and aol the column inside that section, so vi = (aol +
                // offset*64)*4 matches the quad order from CreateSection. Example: x = 70 gives
                // section column 1 and aol 6.
                i = x / 64;
                sectionIdx = i + sectionRow * horizontalSections;
                aol = x - i * 64;
                vi = (aol + offset * 64) * 4;
                if (showCreeperSections) {
                    GetShape(x,y, out creeperType, out level,out shape, out otherCornerLevel, out otherCornerCreeperType);
                    
            // Levels above 7 reuse the level-7 column, and otherCornerLevel is capped at 7 for its
            // row offset.
            if (level > 7)
                level = 7;
            if (otherCornerLevel > 7)
                otherCornerLevel = 7;
            
            float au0 = 0;
            float au1 = 0;
            
            // Column offsets in the atlas: anti-creeper starts 16 cells in, transparentAC adds 32
            // more, and anti-creeper whose other-corner type is creeper adds 8. Example:
            // anti-creeper at level 3, transparent, next to creeper gives 16 + 32 + 8 + 3 = 59
            // cells.
            if (creeperType == CreeperType.AntiCreeper) {
                au0 = 16 * cellU0;
            }
            if (transparentAC) {
                au0 += (32) * cellU0;
            }
            
            if (creeperType == CreeperType.AntiCreeper && otherCornerCreeperType == CreeperType.Creeper) {
                au1 = 1.0f * 8 * cellU0;
            } else {
                au1 = 0;
            }
            
            // Row chosen by shape: -1 uses the last atlas cell, 0 uses row 0, and 1 to 4 use row
            // shape. Shapes 5 to 8 start at 6 + 9*(shape-5) and shapes 9 to 12 at 42 +
            // 9*(shape-9), both plus otherCornerLevel, and 13 uses row 78 plus otherCornerLevel.
            // Example: shape 6 with otherCornerLevel 2 gives row 6 + 9 + 2 = 17.
            if (shape == -1) {
                setUVs(vi,sectionUVs[sectionIdx],1.0f - cellU0,1.0f - cellV0,cellU1,cellV1);
            } else if (shape == 0) {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,0 + u1,cellU1,cellV1);
            } else if (shape > 0 && shape < 5) {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,shape * cellV0 + u1,cellU1,cellV1);
            } else if (shape > 4 && shape < 9) {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,((5 + (9 * (shape - 5))) + 1) * cellV0 + (otherCornerLevel*cellV0) + u1,cellU1,cellV1);
            } else if (shape > 8 && shape < 13) {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,((41 + (9 * (shape - 9))) + 1) * cellV0 + (otherCornerLevel*cellV0)+ u1,cellU1,cellV1);
            } else if (shape == 13) {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,78.0f* cellV0 + (otherCornerLevel*cellV0)+ u1,cellU1,cellV1);
            } else {
                setUVs(vi,sectionUVs[sectionIdx],au0+au1+((level) * cellU0)+u0,0 + u1,cellU1,cellV1);
            }
                }
                
                // Power cells use atlas columns from 64 on, with level 0 and otherCornerLevel -1.
                // Corner shapes therefore land one row before the matching creeper rows: shape 5
                // uses row 5.
                if (showPowerSections) {
                    if (GameSpace.instance.dirtySoylent) {
                    GetPowerShape(x,y, out shape);
                    level = 0;
                    otherCornerLevel = -1;
            if (shape == -1) {
                setUVs(vi,powerSectionUVs[sectionIdx],1.0f - cellU0,1.0f - cellV0,cellU1,cellV1);
            } else if (shape == 0) {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,0,cellU1,cellV1);
            } else if (shape > 0 && shape < 5) {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,shape * cellV0,cellU1,cellV1);
            } else if (shape > 4 && shape < 9) {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,((5 + (9 * (shape - 5))) + 1) * cellV0 + (otherCornerLevel*cellV0),cellU1,cellV1);
            } else if (shape > 8 && shape < 13) {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,((41 + (9 * (shape - 9))) + 1) * cellV0 + (otherCornerLevel*cellV0),cellU1,cellV1);
            } else if (shape == 13) {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,78.0f* cellV0 + (otherCornerLevel*cellV0),cellU1,cellV1);
            } else {
                setUVs(vi,powerSectionUVs[sectionIdx],64*cellU0+(level) * cellU0,0,cellU1,cellV1);
            }
                } // if(dirtySoylent)
                } // if(showPowerSections)
            }
        }

        // Creeper UV arrays are uploaded on every call, even while they were not recomputed. Power
        // arrays are uploaded only when dirtySoylent caused them to be rebuilt above, and the flag
        // is cleared afterwards.
        for (i = 0;i < sectionMeshes.Length;i++) {
            sectionMeshes[i].uv = sectionUVs[i];
            if (showPowerSections) {
                if (GameSpace.instance.dirtySoylent) {
                    powerSectionMeshes[i].uv = powerSectionUVs[i];
                }
            }
        }
        if (GameSpace.instance.dirtySoylent) {
            GameSpace.instance.dirtySoylent = false;
        }
	}
    
    /// <summary>
    /// Looks up the cell's value in data and classifies it with the overload below.
    /// </summary>
    int GetLevel(int gameSpaceX,int gameSpaceY, out CreeperType creeperType) {
        return GetLevel(data[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH], out creeperType);
    }
    
    /// <summary>
    /// Level is the magnitude divided by 1,000,000 with integer division, and the type comes from
    /// the sign; zero returns -1 with None. Example: -2,500,000 gives level 2 AntiCreeper. 999,999
    /// gives level 0, which is drawn at the lowest level rather than as empty.
    /// </summary>
    int GetLevel(int val, out CreeperType creeperType) {
        if (val == 0) {
            creeperType = CreeperType.None;
            return -1;
        } else if (val < 0) {
            creeperType = CreeperType.AntiCreeper;
            val = -val;
        } else {
            creeperType = CreeperType.Creeper;
        }
        return val / 1000000;
    }
    
	//Only consider the initial power shape
	void GetPowerShape(int x,int y, out int shape) {
		// Works in the shared thisLevel/leftLevel/... fields that GetShape also uses. A cell with
		// no energy is transparent (-1). A side counts as joined when the cell lies on that map
		// edge, when the neighbour carries energy, or when this cell's terrain is higher than the
		// neighbour's faux height; neighbours off the map read as 0.
		thisLevel = GameSpace.instance.energyGrid[x + y*GameSpace.GAMESPACE_WIDTH];
		if (thisLevel == 0) {
			shape = -1; //transparent
			return;
		}
		
		leftLevel = x <= 0 ? 0 : GameSpace.instance.energyGrid[x - 1 + y*GameSpace.GAMESPACE_WIDTH];
		rightLevel = x >= GameSpace.GAMESPACE_WIDTH - 1 ? 0 : GameSpace.instance.energyGrid[x + 1 + y*GameSpace.GAMESPACE_WIDTH];
		topLevel = y <= 0 ? 0 : GameSpace.instance.energyGrid[x + (y - 1)*GameSpace.GAMESPACE_WIDTH];
		bottomLevel = y >= GameSpace.GAMESPACE_HEIGHT - 1 ? 0 : GameSpace.instance.energyGrid[x + (y + 1)*GameSpace.GAMESPACE_WIDTH];
		
		thisTerrain = GameSpace.instance.terrain.terrain[x + y*GameSpace.GAMESPACE_WIDTH];
		leftTerrain = x <= 0 ? 0 : GameSpace.instance.terrain.mapData[x - 1 + y*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		rightTerrain = x >= GameSpace.GAMESPACE_WIDTH - 1 ? 0 : GameSpace.instance.terrain.mapData[x + 1 + y*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		topTerrain = y <= 0 ? 0 : GameSpace.instance.terrain.mapData[x + (y - 1)*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		bottomTerrain = y >= GameSpace.GAMESPACE_HEIGHT - 1 ? 0 : GameSpace.instance.terrain.mapData[x + (y + 1)*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		
		bool  left  = false;
		bool  bottom = false;
		bool  right = false;
		bool  top   = false;
		
		if (x == 0 || leftLevel != 0 || thisTerrain > leftTerrain) {
			left = true;
		}
		if (y == 0 || topLevel != 0 || thisTerrain > topTerrain) {
			top = true;
		}
		if (x >= GameSpace.GAMESPACE_WIDTH - 1 || rightLevel != 0 || thisTerrain > rightTerrain) {
			right = true;
		}
		if (y >= GameSpace.GAMESPACE_HEIGHT - 1 || bottomLevel != 0 || thisTerrain > bottomTerrain) {
			bottom = true;
		}
		
	    // Shape codes from the joined sides: all four sides, or one opposite pair, give 0. Three
	    // sides give 1 (bottom open), 2 (right open), 3 (top open) or 4 (left open). Adjacent
	    // pairs give 5 (left+bottom), 6 (bottom+right), 7 (right+top) or 8 (left+top). A single
	    // side gives 9 (bottom), 10 (right), 11 (top) or 12 (left), and no side gives 14. The
	    // three-side tests run before the pair tests, so their order matters.
	    if (left && bottom && right && top) {
	        shape = 0;
	    } else if (left && right && top) {
	        shape = 1;
	    } else if (left && bottom && top) {
	        shape = 2;
	    } else if (left && bottom && right) {
	        shape = 3;
	    } else if (bottom && right && top) {
	        shape = 4;
        } else if (left && right) {
	        shape = 0;
        } else if (top && bottom) {
	        shape = 0;
        } else if (left && bottom) {
	        shape = 5;
        } else if (bottom && right) {
	        shape = 6;
        } else if (right && top) {
	        shape = 7;
        } else if (left && top) {
	        shape = 8;
        } else if (bottom) {
	        shape = 9;
        } else if (right) {
	        shape = 10;
        } else if (top) {
	        shape = 11;
        } else if (left) {
	        shape = 12;
        } else {
	        shape = 14;
	    }
	}
	
	/// <summary>
	/// Classifies a cell for updateUVS. It returns the cell's type and level, a shape code from the
	/// same side table as GetPowerShape and, for corner and edge shapes, the level and type of the
	/// opposite neighbours (otherCornerLevel), which pick a blended atlas row. It overwrites the
	/// shared scratch fields, so it must not interleave with GetPowerShape.
	/// </summary>
	void GetShape(int x,int y,out CreeperType creeperType,out int currentLevel,out int shape,out int otherCornerLevel,out CreeperType otherCornerCreeperType) {
		left = false;
	    right = false;
	    top = false;
	    bottom = false;
        
        thisLevel = GetLevel(data[x + y*GameSpace.GAMESPACE_WIDTH], out creeperType);
        currentLevel = thisLevel;
		// An empty cell (level -1) is transparent and skips all neighbour work.
		if (thisLevel < 0) {
			shape = -1; //transparent
            otherCornerLevel = 0;
            otherCornerCreeperType = CreeperType.None;
			return;
		}
        CreeperType leftCreeperType = CreeperType.None;
        CreeperType rightCreeperType =CreeperType.None;
        CreeperType topCreeperType =CreeperType.None;
        CreeperType bottomCreeperType =CreeperType.None;
		// Neighbours that are off the map or empty get level -1 and keep type None.
		leftLevel = x <= 0 ? -1 : GetLevel(data[x - 1 + y*GameSpace.GAMESPACE_WIDTH], out leftCreeperType);
		rightLevel = x >= GameSpace.GAMESPACE_WIDTH - 1 ? -1 : GetLevel(data[x + 1 + y*GameSpace.GAMESPACE_WIDTH], out rightCreeperType);
		topLevel = y <= 0 ? -1 : GetLevel(data[x + (y - 1)*GameSpace.GAMESPACE_WIDTH], out topCreeperType);
		bottomLevel = y >= GameSpace.GAMESPACE_HEIGHT - 1 ? -1 : GetLevel(data[x + (y + 1)*GameSpace.GAMESPACE_WIDTH], out bottomCreeperType);

        Terrain.MapData td = GameSpace.instance.terrain.mapData[x + y*GameSpace.GAMESPACE_WIDTH];
        thisTerrain = td.GetFauxHeight();
		if (x > 0) {
			leftTerrain = GameSpace.instance.terrain.mapData[x - 1 + y*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		} else {
			leftTerrain = 0;
		}
		if (x < GameSpace.GAMESPACE_WIDTH - 1) {
			rightTerrain = GameSpace.instance.terrain.mapData[x + 1 + y*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		} else {
			rightTerrain = 0;
		}
		if (y > 0) {
			topTerrain = GameSpace.instance.terrain.mapData[x + (y - 1)*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		} else {
			topTerrain = 0;
		}
		if (y < GameSpace.GAMESPACE_HEIGHT - 1) {
			bottomTerrain = GameSpace.instance.terrain.mapData[x + (y + 1)*GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
		} else {
			bottomTerrain = 0;
		}

		
        // A side joins only when the neighbour holds the same type and one more test holds: the
        // cell is on that edge, the faux heights differ, or the neighbour is at least as deep.
        // Example: level 3 next to creeper at level 2 on level ground does not join, but next to
        // level 4 it does.
        if (x == 0 || thisTerrain != leftTerrain || leftLevel >= thisLevel) {
	        if (creeperType == leftCreeperType)
	            left = true;
		}
        if (y == 0 || thisTerrain != topTerrain || topLevel >= thisLevel) {
	        if (creeperType == topCreeperType)
	            top = true;
		}
        if (x >= GameSpace.GAMESPACE_WIDTH - 1 || thisTerrain != rightTerrain || rightLevel >= thisLevel) {
	        if (creeperType == rightCreeperType)
	            right = true;
		}
        if (y >= GameSpace.GAMESPACE_HEIGHT - 1 || thisTerrain != bottomTerrain || bottomLevel >= thisLevel) {
	        if (creeperType == bottomCreeperType)
	            bottom = true;
		}
		
		// These Terrain types take precedence over creeper
		if (td.shape == 1) {
            // For diagonal terrain shapes 1 to 4, a cell that differs in level or type from one
            // neighbour pair gets the opposite pair joined and the first pair cleared. If it
            // matches that pair but not the other, the reverse applies, and matching all four
            // keeps the flags above. Example: terrain shape 1 with a mismatch on the left or
            // bottom gives top and right.
            if (thisLevel != leftLevel || thisLevel != bottomLevel || creeperType != leftCreeperType || creeperType != bottomCreeperType) {
		        left = false;
		        top = true;
		        right = true;
		        bottom = false;
		    } else if (thisLevel != rightLevel || thisLevel != topLevel || creeperType != rightCreeperType || creeperType != topCreeperType) {
		        left = true;
		        top = false;
		        right = false;
		        bottom = true;
		    }
		} else if (td.shape == 2) {
            if (thisLevel != leftLevel || thisLevel != topLevel || creeperType != leftCreeperType || creeperType != topCreeperType) {
		        left = false;
		        top = false;
		        right = true;
		        bottom = true;
		    } else if (thisLevel != rightLevel || thisLevel != bottomLevel || creeperType != rightCreeperType || creeperType != bottomCreeperType) {
		        left = true;
		        top = true;
		        right = false;
		        bottom = false;
		    }
		} else if (td.shape == 3) {
            if (thisLevel != topLevel || thisLevel != rightLevel || creeperType != topCreeperType || creeperType != rightCreeperType) {
		        left = true;
		        top = false;
		        right = false;
		        bottom = true;
		    } else if (thisLevel != leftLevel || thisLevel != bottomLevel || creeperType != leftCreeperType || creeperType != bottomCreeperType) {
		        left = false;
		        top = true;
		        right = true;
		        bottom = false;
		    }
		} else if (td.shape == 4) {
            if (thisLevel != rightLevel || thisLevel != bottomLevel || creeperType != rightCreeperType || creeperType != bottomCreeperType) {
		        left = true;
		        top = true;
		        right = false;
		        bottom = false;
		    } else if (thisLevel != leftLevel || thisLevel != topLevel || creeperType != leftCreeperType || creeperType != topCreeperType) {
		        left = false;
		        top = false;
		        right = true;
		        bottom = true;
		    }
		} else if (td.shape == 5) {
	        // Terrain shapes 5 to 8 force a fixed one-sided shape (10, 9, 12 and 11 in turn) when
	        // the three listed neighbours are empty or off the map. The wall checks and the
	        // general table are then skipped.
	        if (thisLevel != -1) {
                if (leftLevel < 0 && topLevel < 0 && bottomLevel < 0) {
			        shape = 10;
			        otherCornerLevel = -1;
                    otherCornerCreeperType = CreeperType.None;
			        return;
		        }
            }
		} else if (td.shape == 6) {
	        if (thisLevel != -1) {
                if (leftLevel < 0 && topLevel < 0 && rightLevel < 0) {
			        shape = 9;
			        otherCornerLevel = -1;
                    otherCornerCreeperType = CreeperType.None;
			        return;
		        }
            }
		} else if (td.shape == 7) {
	        if (thisLevel != -1) {
                if (rightLevel < 0 && topLevel < 0 && bottomLevel < 0) {
			        shape = 12;
			        otherCornerLevel = -1;
                    otherCornerCreeperType = CreeperType.None;
			        return;
		        }
            }
		} else if (td.shape == 8) {
	        if (thisLevel != -1) {
                if (leftLevel < 0 && rightLevel < 0 && bottomLevel < 0) {
			        shape = 11;
			        otherCornerLevel = -1;
                    otherCornerCreeperType = CreeperType.None;
			        return;
		        }
            }
		} else if (td.shape == 9) {
		    // Terrain shape 9 always gives shape 13, with the deepest neighbour's level as the row
		    // offset.
		    shape = 13;
            otherCornerLevel = GetGreatest(rightLevel,leftLevel,topLevel,bottomLevel);
            otherCornerCreeperType = CreeperType.None;
			return;
		}
		
		// Neighbouring walls count as joined whatever the level and type tests decided. These
		// checks run after the terrain overrides, so they can restore sides the overrides cleared.
		if (x > 0 && GameSpace.instance.terrain.walls[x-1 + y*GameSpace.GAMESPACE_WIDTH] > 0) {
	        left = true;
	    }
		if (x < GameSpace.GAMESPACE_WIDTH - 1 && GameSpace.instance.terrain.walls[x+1 + y*GameSpace.GAMESPACE_WIDTH] > 0) {
	        right = true;
	    }
		if (y > 0 && GameSpace.instance.terrain.walls[x + (y-1)*GameSpace.GAMESPACE_WIDTH] > 0) {
	        top = true;
	    }
		if (y < GameSpace.GAMESPACE_HEIGHT - 1 && GameSpace.instance.terrain.walls[x + (y+1)*GameSpace.GAMESPACE_WIDTH] > 0) {
	        bottom = true;
	    }

	    if (left && bottom && right && top) {
	        shape = 0;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
	    } else if (left && right && top) {
	        shape = 1;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
	    } else if (left && bottom && top) {
	        shape = 2;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
	    } else if (left && bottom && right) {
	        shape = 3;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
	    } else if (bottom && right && top) {
	        shape = 4;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
        } else if (left && right) {
	        shape = 0;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
        } else if (top && bottom) {
	        shape = 0;
	        otherCornerLevel = 0;
            otherCornerCreeperType = CreeperType.None;
        } else if (left && bottom) {
	        shape = 5;
            otherCornerLevel = topLevel > rightLevel ? topLevel : rightLevel;
            // For corner shapes, if neither opposite neighbour shares this cell's type, the level
            // and type come from one fixed neighbour (top here). Otherwise the deeper of the two
            // is used with this cell's own type. Example: an anti-creeper cell with creeper at
            // level 2 above and an empty right gives level 2 and type Creeper, which makes
            // updateUVS add its 8-column shift.
            if (creeperType != topCreeperType && creeperType != rightCreeperType) {
                otherCornerLevel = topLevel;
                otherCornerCreeperType = topCreeperType;
            } else {
                otherCornerLevel = topLevel > rightLevel ? topLevel : rightLevel;
                otherCornerCreeperType = creeperType;
            }
        } else if (bottom && right) {
	        shape = 6;
            if (creeperType != topCreeperType && creeperType != leftCreeperType) {
                otherCornerLevel = topLevel;
                otherCornerCreeperType = topCreeperType;
            } else {
                otherCornerLevel = topLevel > leftLevel ? topLevel : leftLevel;
                otherCornerCreeperType = creeperType;
            }
        } else if (right && top) {
	        shape = 7;
            if (creeperType != bottomCreeperType && creeperType != leftCreeperType) {
                otherCornerLevel = bottomLevel;
                otherCornerCreeperType = bottomCreeperType;
            } else {
                otherCornerLevel = bottomLevel > leftLevel ? bottomLevel : leftLevel;
                otherCornerCreeperType = creeperType;
            }
        } else if (left && top) {
	        shape = 8;
            if (creeperType != bottomCreeperType && creeperType != rightCreeperType) {
                otherCornerLevel = bottomLevel;
                otherCornerCreeperType = bottomCreeperType;
            } else {
                otherCornerLevel = bottomLevel > rightLevel ? bottomLevel : rightLevel;
                otherCornerCreeperType = creeperType;
            }
        } else if (bottom) {
	        // One-sided shapes apply the same rule over the other three neighbours: a fixed
	        // neighbour when none shares the type, otherwise GetGreatest of the three with this
	        // cell's type.
	        shape = 9;
            if (creeperType != rightCreeperType && creeperType != leftCreeperType && creeperType != topCreeperType) {
                otherCornerLevel = rightLevel;
                otherCornerCreeperType = rightCreeperType;
            } else {
                otherCornerLevel = GetGreatest(rightLevel,leftLevel,topLevel);
                otherCornerCreeperType = creeperType;
            }
        } else if (right) {
	        shape = 10;
            if (creeperType != bottomCreeperType && creeperType != leftCreeperType && creeperType != topCreeperType) {
                otherCornerLevel = bottomLevel;
                otherCornerCreeperType = bottomCreeperType;
            } else {
                otherCornerLevel = GetGreatest(bottomLevel,leftLevel,topLevel);
                otherCornerCreeperType = creeperType;
            }
        } else if (top) {
	        shape = 11;
            if (creeperType != rightCreeperType && creeperType != leftCreeperType && creeperType != bottomCreeperType) {
                otherCornerLevel = rightLevel;
                otherCornerCreeperType = rightCreeperType;
            } else {
                otherCornerLevel = GetGreatest(rightLevel,leftLevel,bottomLevel);
                otherCornerCreeperType = creeperType;
            }
        } else if (left) {
	        shape = 12;
            if (creeperType != rightCreeperType && creeperType != bottomCreeperType && creeperType != topCreeperType) {
                otherCornerLevel = bottomLevel;
                otherCornerCreeperType = bottomCreeperType;
            } else {
                otherCornerLevel = GetGreatest(rightLevel,bottomLevel,topLevel);
                otherCornerCreeperType = creeperType;
            }
        } else {
	        // A cell with no joined side gets shape 14, which updateUVS draws in row 0 like shape
	        // 0.
	        shape = 14;
	        otherCornerLevel = 0;
	        otherCornerCreeperType = CreeperType.None;
	    }
	}
	
	/// <summary>
	/// Returns the largest argument, and ties go to the earliest one. Levels of -1 can appear here
	/// for empty or off-map neighbours.
	/// </summary>
	int GetGreatest(int v1,int v2,int v3) {
        if (v1 >= v2 && v1 >= v3) {
            return v1;
        } else if (v2 >= v1 && v2 >= v3) {
            return v2;
        } else {
            return v3;
        }
	}
	
	int GetGreatest(int v1,int v2,int v3,int v4) {
        if (v1 >= v2 && v1 >= v3 && v1 >= v4) {
            return v1;
        } else if (v2 >= v1 && v2 >= v3 && v2 >= v4) {
            return v2;
        } else if (v3 >= v1 && v3 >= v2 && v3 >= v4) {
            return v3;
        } else {
            return v4;
        }
	}
	
	/// <summary>
	/// Lowers a wall's strength by WALL_DECAY without going below zero, and flags the digitalis
	/// layer for a refresh. Example: 1200 becomes 700, then 200, then 0, after which UpdateCreeper
	/// treats the cell as open.
	/// </summary>
	void DamageWall(int i) {
	    int wd = GameSpace.instance.terrain.walls[i];
        wd -= WALL_DECAY;
        if (wd < 0) {
            wd = 0;
        }
        GameSpace.instance.terrain.walls[i] = wd;
        GameSpace.instance.digitalis.forceRefresh = true;
	}
	
	/// <summary>
	/// Runs one simulation step. data is first copied into shadow, so every transfer is sized from
	/// start-of-step values but applied to data. Each cell trades only with its right and lower
	/// neighbours; its left and upper links were handled when those neighbours were visited earlier
	/// in the loop. Whatever moves into a neighbour is taken from this cell, so amounts balance
	/// until the heat limits at the end zero or cap values. The step also tracks maxLocation and
	/// publishes badCreep as creeperCoverage.
	/// </summary>
	void UpdateCreeper() {
        int start = 0;
        int end = GameSpace.GAMESPACE_WIDTH*GameSpace.GAMESPACE_HEIGHT;
        this.maxLocation = -1;
        this.maxLocationValue = int.MinValue;
        badCreep = 0;
        goodCreep = 0;
        Array.Copy(data,shadow,data.Length);
        float xFraction = TRANSFER_MUL_RL;
        float yFraction = TRANSFER_MUL_UD;
        bool isDigitalis;
        System.Random mistRandom = new System.Random();
        for (int i = start;i < end;i++) {
            int x = i % GameSpace.GAMESPACE_WIDTH; 
            int y = i / GameSpace.GAMESPACE_WIDTH; 
            // This cell's directional fields are floored at zero, then a negative field in the
            // right or lower neighbour is added, so a neighbour's negative field weakens or
            // reverses the push on the link between them. Example: 50 here with -80 below gives
            // -30.
            int fieldThisEvilDownUp = fieldsEvilDownUp[i];
            int fieldThisEvilRightLeft = fieldsEvilRightLeft[i];
            int fieldThisGoodDownUp = fieldsGoodDownUp[i];
            int fieldThisGoodRightLeft = fieldsGoodRightLeft[i];
            int fieldDownEvilDownUp = y < GameSpace.GAMESPACE_HEIGHT - 1 ? fieldsEvilDownUp[i + GameSpace.GAMESPACE_WIDTH] : 0;
            int fieldRightEvilRightLeft = x < GameSpace.GAMESPACE_WIDTH - 1 ? fieldsEvilRightLeft[i + 1] : 0;
            int fieldDownGoodDownUp = y < GameSpace.GAMESPACE_HEIGHT - 1 ? fieldsGoodDownUp[i + GameSpace.GAMESPACE_WIDTH] : 0;
            int fieldRightGoodRightLeft = x < GameSpace.GAMESPACE_WIDTH - 1 ? fieldsGoodRightLeft[i + 1] : 0;
            
            if (fieldThisEvilDownUp < 0) fieldThisEvilDownUp = 0;
            if (fieldThisEvilRightLeft < 0) fieldThisEvilRightLeft = 0;
            if (fieldThisGoodDownUp < 0) fieldThisGoodDownUp = 0;
            if (fieldThisGoodRightLeft < 0) fieldThisGoodRightLeft = 0;
            if (fieldDownEvilDownUp < 0) fieldThisEvilDownUp += fieldDownEvilDownUp;
            if (fieldRightEvilRightLeft < 0) fieldThisEvilRightLeft += fieldRightEvilRightLeft;
            if (fieldDownGoodDownUp < 0) fieldThisGoodDownUp += fieldDownGoodDownUp;
            if (fieldRightGoodRightLeft < 0) fieldThisGoodRightLeft += fieldRightGoodRightLeft;
            
            // Pin values for this cell and its right and lower neighbours. Positive pins block
            // flow on a link in the cases handled below.
            int hereEvilPin = pinFieldsEvil[i];
            int rightEvilPin = x < GameSpace.GAMESPACE_WIDTH - 1 ? pinFieldsEvil[i+1] : 0;
            int downEvilPin = y < GameSpace.GAMESPACE_HEIGHT - 1 ? pinFieldsEvil[i+GameSpace.GAMESPACE_WIDTH] : 0;
            int hereGoodPin = pinFieldsGood[i];
            int rightGoodPin = x < GameSpace.GAMESPACE_WIDTH - 1 ? pinFieldsGood[i+1] : 0;
            int downGoodPin = y < GameSpace.GAMESPACE_HEIGHT - 1 ? pinFieldsGood[i+GameSpace.GAMESPACE_WIDTH] : 0;

            int v = shadow[i];
            int wd = GameSpace.instance.terrain.walls[i];
            // A walled cell moves nothing. Instead, positive creeper in its right or lower
            // neighbour wears the wall down once that creeper plus the neighbour's terrain
            // (1,000,000 per terrain level) reaches this cell's height. Example: tCur 3, tRight 2
            // and right 1,500,000 give 3,500,000 ≥ 3,000,000, so DamageWall runs.
            if (wd > 0) {
                if (x < GameSpace.GAMESPACE_WIDTH - 1) {
                    int right = shadow[i+1];
                    if (right > 0) {
                        int tCur = GameSpace.instance.terrain.terrain[i];
                        int tRight = GameSpace.instance.terrain.terrain[i+1];
                        if (right + (tRight*1000000) >= (tCur * 1000000)) {
                           DamageWall(i);
                        }
                    }
                }
                if (y < GameSpace.GAMESPACE_HEIGHT - 1) {
                    int down = shadow[i+GameSpace.GAMESPACE_WIDTH];
                    if (down > 0) {
                        int tCur = GameSpace.instance.terrain.terrain[i];
                        int tDown = GameSpace.instance.terrain.terrain[i+GameSpace.GAMESPACE_WIDTH];
                        if (down + (tDown*1000000) >= (tCur * 1000000)) {
                           DamageWall(i);
                        }
                    }
                }
            } else {
                int rl = 0;
                int amt;
                int amtDown = 0;
                int terr = 0;
                // The totals use the start-of-step value from shadow.
                if(v < 0) {
                    goodCreep += v;
                } else {
                    badCreep += v;
                }
                
                // Digitalis cells use their own transfer fractions, and their terrain is treated
                // as one level lower in the height terms below.
                if (GameSpace.instance.digitalis.digitalisData[i] > 0) {
                    xFraction = TRANSFER_MUL_DIG_RL;
                    yFraction = TRANSFER_MUL_DIG_UD;
                    isDigitalis = true;
                } else {
                    xFraction = TRANSFER_MUL_RL;
                    yFraction = TRANSFER_MUL_UD;
                    isDigitalis = false;
                }    
                
                // Right (left to right)
                amt = (int)(v * xFraction);
                
                // amt is the most this cell can push right in this step. Example: 2,000,000 × 0.04
                // = 80,000.
                int mag = amt < 0 ? -amt : amt;

                if (x < GameSpace.GAMESPACE_WIDTH - 1) {
                    int w = GameSpace.instance.terrain.walls[i+1];
                    // A wall to the right blocks the transfer. Positive creeper here damages the
                    // wall when v plus this cell's terrain (×1,000,000) reaches the wall cell's
                    // terrain.
                    if (w > 0) {
                        if (v > 0) {
                            int tCur = GameSpace.instance.terrain.terrain[i];
                            int tRight = GameSpace.instance.terrain.terrain[i+1];
                            if (v + (tCur*1000000) >= (tRight * 1000000)) {
                               DamageWall(i+1);
                            }
                        }
                    } else {
                        int right = shadow[i+1];
                        
                        // Where opposite types meet, mist spawns on about 8% of such links per
                        // step.
                        if ((v > 0 && right < 0) || (v < 0 && right > 0)) {
                            if (showMist && mistRandom.NextDouble() < 0.08) {
                                MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.8f,0.8f,1)); 
                            }
                        }
                        int amtRight = (int)(right * xFraction);
                        int mag2 = amtRight < 0 ? -amtRight : amtRight;
                        // rl is the flow into the right neighbour, and a negative rl pulls from
                        // it. It starts as the fraction of the difference. The side with the
                        // larger transfer magnitude picks the branch: if that side's value is
                        // non-negative the creeper rules (doFull) apply, otherwise the
                        // anti-creeper rules, which subtract the terrain and bias terms. Nothing
                        // moves when both cells are zero.
                        if (v != 0 || right != 0) {
                            rl = (int)((v - right) * xFraction);
                            bool doFull;
                            if (mag > mag2) {
                                if (v >= 0) {
                                    doFull = true;
                                } else {
                                    doFull = false;
                                }
                            } else {
                                if (right >= 0) {
                                    doFull = true;
                                } else {
                                    doFull = false;
                                }
                            }
                            if (doFull) {
                                // A terrainOverride value other than -1 replaces the cell's
                                // terrain height, and the neighbour's height is read the same way.
                                terr = terrainOverride[i];
                                if (terr == -1) {
                                    terr = GameSpace.instance.terrain.terrain[i];
                                    if (isDigitalis) {
                                        terr = terr == WALL_DECAY ? -1 : terr - 1;
                                    }
                                    if (GameSpace.instance.terrain.walls[i] > 0) {
                                        terr = 2146;
                                    }
                                }

                                int terrNext = terrainOverride[i+1];
                                if (terrNext == -1) {
                                    terrNext = GameSpace.instance.terrain.terrain[i+1];
                                    if (GameSpace.instance.digitalis.digitalisData[i+1] > 0) {
                                        terrNext = terrNext == WALL_DECAY ? -1 : terrNext - 1;
                                    }
                                }
                                // Each terrain level of drop adds 1,000,000 × fraction. Example: v
                                // 2,000,000, right 0, fraction 0.04 and terrain 3 beside 2 give
                                // 80,000 + 40,000 = 120,000, which the caps below cut to amt =
                                // 80,000.
                                rl += (int)((terr - terrNext)*1000000*xFraction);
                                
                                // This can cause heat lock situations
                                
                                // Override for potential pull by Aegis
                                // Specifically stops the spread of good creep in the direction of the source
                                if (rl > 0 && hereEvilPin > 0) {
                                   // Flow out of an evil-pinned cell stops unless the right cell
                                   // holds anti-creeper, in which case it is held to at most
                                   // -amtRight. A pin on the right cell works the same way on flow
                                   // back into this cell, held against amt.
                                   if (right > -1) {
                                       rl = 0;
                                   } else if (rl > -amtRight) {
                                       rl = -amtRight;
                                   }
                                // Override for potential pull by Breath
                                // Specifically stops the spread of evil creep in the direction of the source
                                } else if (rl < 0 && rightEvilPin > 0) {
                                   if (v > -1) {
                                       rl = 0;
                                   } else if (rl < amt) {
                                       rl = amt;
                                   }
                                } else if (fieldThisEvilRightLeft != 0) {
                                    rl +=fieldThisEvilRightLeft;
                                }
                                
                                if (RIGHTBIAS != 0) {
                                     rl += RIGHTBIAS;
                                }
                                // Final caps: at most amt leaves this cell and at most amtRight
                                // comes back. With amt 80,000 and right 0, rl ends between 0 and
                                // 80,000.
                                if (rl > amt) {
                                    rl = amt;
                                }
                                if (rl < -amtRight) {
                                    rl = -amtRight;
                                }
                            } else {
                                terr = terrainOverride[i];
                                if (terr == -1) {
                                    terr = GameSpace.instance.terrain.terrain[i];
                                    if (isDigitalis) {
                                        terr = terr == WALL_DECAY ? -1 : terr - 1;
                                    }
                                    if (GameSpace.instance.terrain.walls[i] > 0) {
                                        terr = 2146;
                                    }
                                }

                                int terrNext = terrainOverride[i+1];
                                if (terrNext == -1) {
                                    terrNext = GameSpace.instance.terrain.terrain[i+1];
                                    if (GameSpace.instance.digitalis.digitalisData[i+1] > 0) {
                                        terrNext = terrNext == WALL_DECAY ? -1 : terrNext - 1;
                                    }
                                }
                                // The anti-creeper branch mirrors the rules with the signs
                                // flipped. Example: v -2,000,000, right 0, terrain 3 beside 2
                                // gives -80,000 - 40,000 = -120,000, clamped to amt = -80,000, so
                                // anti-creeper also moves down the slope into the right cell.
                                rl -= (int)((terr - terrNext) * 1000000 * xFraction);
                                
                                // This can cause heat lock situations
                                
                                if (rl < 0 && hereGoodPin > 0) {
                                   if (right < 1) {
                                       rl = 0;
                                   } else if (rl < -amtRight) {
                                       rl = -amtRight;
                                   }
                                } else if (rl > 0 && rightGoodPin > 0) {
                                   if (v < 1) {
                                       rl = 0;
                                   } else if (rl > -amt) {
                                       rl = amt;
                                   }
                                } else if (fieldThisGoodRightLeft != 0) {
                                    rl -=fieldThisGoodRightLeft;
                                }

                                if (RIGHTBIAS != 0) {
                                     rl -= RIGHTBIAS;
                                }
                                // Mirror of the creeper caps: rl stays between amt and -amtRight,
                                // which for negative values means at most |amt| of anti-creeper
                                // leaves this cell.
                                if (rl > -amtRight) {
                                    rl = -amtRight;
                                }
                                if (rl < amt) {
                                    rl = amt;
                                }
                            }
                            // The inflow goes into data at once. The neighbour's own visit sizes
                            // its transfers from shadow but computes its final value from data, so
                            // this inflow survives.
                            data[i+1] += rl;
                        }
                    }
                }                                
                // Down
                amt = (int)(v * yFraction);
                // The downward pass repeats the rightward rules with the lower neighbour,
                // yFraction, downEvilPin/downGoodPin, the down-up fields and DOWNBIAS.
                mag = amt < 0 ? -amt : amt;
                if (y < GameSpace.GAMESPACE_HEIGHT - 1) {
                    int w = GameSpace.instance.terrain.walls[i+GameSpace.GAMESPACE_WIDTH];
                    if (w > 0) {
                        if (v > 0) {
                            int tCur = GameSpace.instance.terrain.terrain[i];
                            int tDown = GameSpace.instance.terrain.terrain[i+GameSpace.GAMESPACE_WIDTH];
                            if (v + (tCur*1000000) >= (tDown * 1000000)) {
                               DamageWall(i+GameSpace.GAMESPACE_WIDTH);
                            }
                        }
                    } else {
                        int down = shadow[i+GameSpace.GAMESPACE_WIDTH];
                        if ((v > 0 && down < 0) || (v < 0 && down > 0)) {
                            if (showMist && mistRandom.NextDouble() < 0.08) {
                                MistManager.GetMist(GameSpace.instance.GetWorldX(x),GameSpace.instance.GetWorldY(y),-1,new Color(0.8f,0.8f,1)); 
                            }
                        }
                        int amtBelow = (int)(down * yFraction);
                        int mag2 = amtBelow < 0 ? -amtBelow : amtBelow;
                        if (v != 0 || down != 0) {
                            amtDown = (int)((v - down) * yFraction);
                            bool doFull;
                            if (mag > mag2) {
                                if (v >= 0) {
                                    doFull = true;
                                } else {
                                    doFull = false;
                                }
                            } else {
                                if (down >= 0) {
                                    doFull = true;
                                } else {
                                    doFull = false;
                                }
                            }
                            if (doFull) {
                                terr = terrainOverride[i];
                                if (terr == -1) {
                                    terr = GameSpace.instance.terrain.terrain[i];
                                    if (GameSpace.instance.terrain.walls[i] > 0) {
                                        terr = 2146;
                                    }
                                    if (isDigitalis) {
                                        terr = terr == WALL_DECAY ? -1 : terr - 1;
                                    }
                                }
                                int terrDown = terrainOverride[i+GameSpace.GAMESPACE_WIDTH];
                                if (terrDown == -1) {
                                    terrDown = GameSpace.instance.terrain.terrain[i+GameSpace.GAMESPACE_WIDTH];
                                    if (GameSpace.instance.digitalis.digitalisData[i+GameSpace.GAMESPACE_WIDTH] > 0) {
                                        terrDown = terrDown == WALL_DECAY ? -1 : terrDown - 1;
                                    }
                                }
                                amtDown += (int)((terr - terrDown)*1000000*yFraction);
                                
                                // This can cause heat lock situations
                                
                                // Override for potential pull by Aegis
                                // Specifically stops the spread of good creep in the direction of the source
                                if (amtDown > 0 && hereEvilPin > 0) {
                                   if (down > -1) {
                                       amtDown = 0;
                                   } else if (amtDown > -amtBelow) {
                                       amtDown = -amtBelow;
                                   }
                                // Override for potential pull by Breath
                                // Specifically stops the spread of evil creep in the direction of the source
                                } else if (amtDown < 0 && downEvilPin > 0) {
                                   if (v > -1) {
                                       amtDown = 0;
                                   } else if (amtDown < amt) {
                                       amtDown = amt;
                                   }
                                } else if (fieldThisEvilDownUp != 0) {
                                    amtDown +=fieldThisEvilDownUp;
                                }
                                
                                if (DOWNBIAS != 0) {
                                    amtDown += DOWNBIAS;
                                }
                                if (amtDown > amt) {
                                    amtDown = amt;
                                }
                                if (amtDown < -amtBelow) {
                                    amtDown = -amtBelow;
                                }
                            } else {
                                terr = terrainOverride[i];
                                if (terr == -1) {
                                    terr = GameSpace.instance.terrain.terrain[i];
                                    if (GameSpace.instance.terrain.walls[i] > 0) {
                                        terr = 2146;
                                    }
                                    if (isDigitalis) {
                                        terr = terr == WALL_DECAY ? -1 : terr - 1;
                                    }
                                }
                                int terrDown = terrainOverride[i+GameSpace.GAMESPACE_WIDTH];
                                if (terrDown == -1) {
                                    terrDown = GameSpace.instance.terrain.terrain[i+GameSpace.GAMESPACE_WIDTH];
                                    if (GameSpace.instance.digitalis.digitalisData[i+GameSpace.GAMESPACE_WIDTH] > 0) {
                                        terrDown = terrDown == WALL_DECAY ? -1 : terrDown - 1;
                                    }
                                }
                                amtDown -= (int)((terr - terrDown)*1000000*yFraction);
                                
                                // This can cause heat lock situations
                                
                                if (amtDown < 0 && hereGoodPin > 0) {
                                   if (down < 1) {
                                       amtDown = 0;
                                   } else if (amtDown < -amtBelow) {
                                       amtDown = -amtBelow;
                                   }
                                } else if (amtDown > 0 && downGoodPin > 0) {
                                   if (v < 1) {
                                       amtDown = 0;
                                   } else if (amtDown > -amt) {
                                       amtDown = amt;
                                   }
                                } else if (fieldThisGoodDownUp != 0) {
                                    amtDown -=fieldThisGoodDownUp;
                                }

                                if (DOWNBIAS != 0) {
                                    amtDown -= DOWNBIAS;
                                }
                                if (amtDown > -amtBelow) {
                                    amtDown = -amtBelow;
                                }
                                if (amtDown < amt) {
                                    amtDown = amt;
                                }
                            }
                            // The lower neighbour's final value is also computed from data, so
                            // this inflow survives to the end of the step.
                            data[i+GameSpace.GAMESPACE_WIDTH] += amtDown;
                        }
                    }
                }
                // data[i] already holds the inflow from the left and upper neighbours, and
                // subtracting rl and amtDown removes what this cell passed on.
                int newVal = data[i] - rl - amtDown;
                // Outside digitalis, values smaller in magnitude than MIN_HEAT are zeroed: 600
                // with MIN_HEAT 1000 becomes 0. MAX_HEAT and MAX_ACHEAT cap creeper and
                // anti-creeper only when they are non-zero.
                if (newVal > 0) {
                    if (newVal < MIN_HEAT && !isDigitalis) {// normal creep
                        newVal = 0;
                    } else if (MAX_HEAT != 0 && newVal > MAX_HEAT) {
                        newVal = MAX_HEAT;
                    }
                }
                if (newVal < 0) {
                    if (newVal > -MIN_HEAT && !isDigitalis) { // normal creep minimum
                        newVal = 0;
                    } else if (MAX_ACHEAT != 0 && newVal < -MAX_ACHEAT) {
                        newVal = -MAX_ACHEAT;
                    }
                }
                data[i] = newVal;
                
                // Tracks the cell with the largest positive value plus Bertha damage, with ties
                // going to the lowest index. Walled cells never reach this point.
                int berthaVal = berthaDamageMap[x+y*GameSpace.GAMESPACE_WIDTH];
                if (newVal > 0 && newVal+berthaVal > this.maxLocationValue) {
                    this.maxLocation = x + y*GameSpace.GAMESPACE_WIDTH;
                    this.maxLocationValue = newVal+berthaVal;
                }
            }
        }
        // Coverage is the sum of the non-negative start-of-step values of the open cells.
        GameSpace.instance.creeperCoverage = badCreep;
    }
    
    /// <summary>
    /// Fixed push added to each rightward or downward flow in the creeper branch and subtracted in
    /// the anti-creeper branch. Both values are saved and loaded with the map.
    /// </summary>
    public int RIGHTBIAS = 0;
    public int DOWNBIAS = 0;
    
    /// <summary>
    /// MIN_HEAT zeroes small values on non-digitalis cells. MAX_HEAT and MAX_ACHEAT are caps, and 0
    /// turns a cap off.
    /// </summary>
    public int MIN_HEAT = 1000;
    public int MAX_HEAT = 0;
    public int MAX_ACHEAT = 0;
    
    int c;
    bool c0a;
    bool c2a;
    bool c0b;
    bool c2b;
    int sloc;
    int tloc;
    int sourceX;
    int sourceY;
    int targetX;
    int targetY;
    double tsla;
    double wsl;
    double wtl;
    double ttlt;
    double de;
    double sAmt;
    double tAmt0;
    double tAmt1;
    double tAmt2;
    double tAmt3;
    double deltaAmt0a;
    double deltaAmt0b;
    double deltaAmt1a;
    double deltaAmt1b;
    double deltaAmt2a;
    double deltaAmt2b;
    double deltaAmt3a;
    double deltaAmt3b;

    /// <summary>
    /// Scratch fields written by GetShape and GetPowerShape in place of locals; each call
    /// overwrites the previous values.
    /// </summary>
    int thisLevel;
    int leftLevel;
    int rightLevel;
    int topLevel;
    int bottomLevel;

    int thisTerrain;
    int leftTerrain;
    int rightTerrain;
    int topTerrain;
    int bottomTerrain;

    bool left;
    bool right;
    bool top;
    bool bottom;
    double wallData;

    /// <summary>
    /// Each grid is indexed x + y*GAMESPACE_WIDTH. data holds creeper as positive and anti-creeper
    /// as negative, at 1,000,000 per drawn level. shadow is UpdateCreeper's start-of-step copy, and
    /// terrainOverride uses -1 for the real terrain height.
    /// </summary>
    public int[] damageMap;
    public int[] berthaDamageMap;
    public int[] data;
    public int[] shadow;
    public int[] terrainOverride;
    public int[] fieldsEvilDownUp;
    public int[] fieldsEvilRightLeft;
    public int[] fieldsGoodDownUp;
    public int[] fieldsGoodRightLeft;
    public int[] pinFieldsEvil;
    public int[] pinFieldsGood;
    /// <summary>
    /// Stays -1 until a step finds a cell with positive creeper.
    /// </summary>
    public int maxLocation = -1;
    public int maxLocationValue = Int32.MinValue;
    
	/// <summary>
	/// Copies data into a newWidth×newHeight grid, keeping the overlapping top-left area and
	/// filling the rest with zero. Old cells are read with the current GAMESPACE_WIDTH and
	/// GAMESPACE_HEIGHT, so those must still describe data when this runs. The other grids are not
	/// resized here.
	/// </summary>
	public void ResizeMap(int newWidth,int newHeight) {
        int[] old = new int[newWidth*newHeight];
        for (int y = 0;y < newHeight;y++) {
            for (int x = 0;x < newWidth;x++) {
                if (x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) {
                    old[x + y*newWidth] = data[x + y*GameSpace.GAMESPACE_WIDTH];
                } else {
                    old[x + y*newWidth] = 0;
                }
            }
        }
        this.data = old;
	}
    
    /// <summary>
    /// Writes a Creeper element with the biases, the transfer fractions and the full data grid.
    /// tover is written only when some override differs from -1, the value Start gives every cell.
    /// </summary>
    public void WriteXML(XmlNode doc) {
        XmlElement n = XMLHelper.WriteNode(doc,"Creeper");
        XMLHelper.WriteNode(n,"rightbias",RIGHTBIAS);
        XMLHelper.WriteNode(n,"downbias",DOWNBIAS);
        XMLHelper.WriteNode(n,"trl",TRANSFER_MUL_RL);
        XMLHelper.WriteNode(n,"tud",TRANSFER_MUL_UD);
        XMLHelper.WriteNode(n,"tdrl",TRANSFER_MUL_DIG_RL);
        XMLHelper.WriteNode(n,"tdud",TRANSFER_MUL_DIG_UD);
        XMLHelper.WriteNode(n,"data",data);
        // fieldsEvilDownUp.Length serves as the cell count because Start sizes every grid the
        // same.
        int l = fieldsEvilDownUp.Length;
        bool hasOverride = false;
        for (int i = 0;i < l;i++) {
            if (terrainOverride[i] != -1) {
                hasOverride = true;
            }
        }
		if (hasOverride) {
		    XMLHelper.WriteNode(n,"tover",terrainOverride);
		}
    }
    
    /// <summary>
    /// Reads /Game/Creeper from the document root, whichever node is passed. The biases and data
    /// are read unconditionally. The transfer fractions and tover are read only when present,
    /// otherwise the current values stay. UVs are then rebuilt so the loaded grid is drawn.
    /// </summary>
    public void ReadXML(XmlNode node) {
        XmlNode c = node.SelectSingleNode("/Game/Creeper");
        RIGHTBIAS = XMLHelper.ReadIntNode(c,"rightbias");
        DOWNBIAS = XMLHelper.ReadIntNode(c,"downbias");
        if(XMLHelper.NodeExists(c,"trl"))
            TRANSFER_MUL_RL = XMLHelper.ReadFloatNode(c,"trl");
        if(XMLHelper.NodeExists(c,"tud"))
            TRANSFER_MUL_UD = XMLHelper.ReadFloatNode(c,"tud");
        if(XMLHelper.NodeExists(c,"tdrl"))
            TRANSFER_MUL_DIG_RL = XMLHelper.ReadFloatNode(c,"tdrl");
        if(XMLHelper.NodeExists(c,"tdud"))
           TRANSFER_MUL_DIG_UD  = XMLHelper.ReadFloatNode(c,"tdud");
        data = XMLHelper.ReadIntArrayNode(c,"data");
        if (XMLHelper.NodeExists(c,"tover")) {
            terrainOverride = XMLHelper.ReadIntArrayNode(c,"tover");
        }
        updateUVS();
    }
}
