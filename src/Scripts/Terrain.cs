/*
 * Holds a grid of cell heights, walls and terraform state, turns it into rendered terrain split
 * into square mesh sections, and answers per-pixel height and texture queries. Start must run
 * first: it fills any missing arrays through Prep, builds the section meshes under one hidden
 * parent, derives per-cell shapes in PostProcessTerrain and starts image generation on
 * TerrainImageMaker as a coroutine. GameUpdate then polls for a finished image, copies its
 * textures onto the section materials and shows the sections. Edits such as CreatePad change the
 * grid arrays, then rerun PostProcessTerrain and RenderTerrain for the touched area. ReadXML and
 * WriteXML load and save the same arrays.
 */
using System;
using System.Xml;
using UnityEngine;

public class Terrain {
    /// <summary>
    /// Height value for cells with no ground; GetPixelData returns texture 0 and brightness 0 for
    /// it instead of looking it up in terrainTextures.
    /// </summary>
    public const int VOID_VALUE = 500;
    /// <summary>
    /// Start divides the map width in cells by this, and CreateSection scales it by 8 pixels per
    /// cell, so one section covers 32 cells and 256 world units.
    /// </summary>
    public const int SECTION_WIDTH = 32; // Size of each section on the pixel scale
    public const int SECTION_HEIGHT = 32;

    public TerrainImageMaker terrainImageMaker;
    /// <summary>
    /// One entry per cell, row-major at i + j*GAMESPACE_WIDTH, rebuilt whole by PostProcessTerrain;
    /// GetPixelData reads shapes from here, so an edit to terrain is not seen by pixel queries
    /// until it is rebuilt.
    /// </summary>
    public MapData[] mapData;

    /// <summary>
    /// This and the next three arrays share the row-major layout i + j*GAMESPACE_WIDTH and are
    /// sized together by Prep, ResizeMap and ReadXML.
    /// </summary>
    public int[] walls; // Amount of wall (0-7)
    public int[] terrain; // Height levels
    /// <summary>
    /// -1 marks a cell with no terraform target; Prep and ResizeMap fill new cells with -1 and
    /// CreatePad resets levelled cells to it.
    /// </summary>
    public int[] terraformLevels;

    public int[] partialTerraform;

    /// <summary>
    /// Indexed by height level: GetPixelData uses a cell's height as the index, so with ten entries
    /// heights 0 to 9 get a texture and any other non-void height falls back to texture 0.
    /// </summary>
    public int[] terrainTextures = new int[10];
    public int[] terrainBrightness = new int[10];
    // Names of all the themes we support
    public static String[] themeNames = new String[]{"Proc1", "Proc2", "Dune", "The Rock", "FactoLab", "Tempus", "Telos", "Far York", "Starsync", "Ormos", "Jojo", "Seedet", "Flick", "Lemal", "Choix", "Chanson", "Mistet", "Vapen", "Farbor", "Arca"};
    // All theme's textures and brightness
    public static int[][] themeTextures = new int[][]{
        new int[]{71, 118, 122, 113, 114, 88, 107, 111, 104, 65}, // Proc1
        new int[]{110, 112, 114, 31, 22, 20, 52, 44, 34, 95}, // Proc2
        new int[]{114, 114, 114, 114, 114, 114, 114, 114, 114, 114}, // Dune
        new int[]{40, 52, 58, 54, 107, 44, 41, 41, 59, 95}, // The Rock
        new int[]{71, 70, 70, 70, 70, 70, 70, 70, 70, 70}, // FactoLab
        new int[]{114, 112, 11, 30, 32, 32, 37, 44, 34, 95}, // Tempus
        new int[]{27, 53, 58, 54, 107, 44, 41, 120, 54, 120}, // Telos
        new int[]{71, 71, 43, 43, 6, 17, 107, 111, 34, 65}, // Far York
        new int[]{61, 61, 112, 81, 22, 20, 52, 44, 34, 95}, // Starsync
        new int[]{40, 1, 4, 6, 35, 36, 37, 39, 37, 41}, // Ormos
        new int[]{40, 52, 58, 54, 107, 44, 41, 41, 59, 95}, // Jojo
        new int[]{110, 114, 114, 31, 23, 52, 52, 44, 94, 95}, // Seedet
        new int[]{71, 71, 43, 43, 43, 43, 43, 43, 43, 43}, // Flick
        new int[]{85, 85, 85, 85, 85, 85, 77, 77, 77, 94}, // Lemal
        new int[]{71, 118, 1, 122, 84, 2, 41, 41, 41, 65}, // Choix
        new int[]{112, 124, 114, 114, 114, 104, 118, 118, 118, 118}, // Chanson
        new int[]{48, 56, 56, 56, 56, 56, 57, 57, 57, 58}, // Mistet
        new int[]{55, 55, 126, 57, 44, 118, 118, 118, 118, 118}, // Vapen
        new int[]{110, 110, 110, 54, 43, 48, 52, 44, 34, 95}, // Farbor
        new int[]{51, 112, 85, 55, 55, 57, 52, 57, 116, 8}, // Arca
    };
    /// <summary>
    /// Each row pairs by position with the same row of themeTextures and the same entry of
    /// themeNames, and holds ten values, one per slot of terrainBrightness.
    /// </summary>
    public static int[][] themeBrightness = new int[][]{
        new int[]{45, 46, 47, 48, 49, 50, 51, 52, 53, 54}, // Proc1
        new int[]{50, 40, 45, 50, 54, 55, 45, 50, 50, 50}, // Proc2
        new int[]{30, 34, 38, 42, 46, 50, 54, 58, 62, 66}, // Dune
        new int[]{45, 35, 40, 45, 55, 51, 55, 62, 55, 55}, // The Rock
        new int[]{30, 20, 29, 38, 47, 56, 65, 74, 83, 92}, // FactoLab
        new int[]{50, 50, 50, 50, 53, 56, 55, 50, 50, 50}, // Tempus
        new int[]{52, 35, 40, 45, 55, 51, 55, 51, 67, 67}, // Telos
        new int[]{30, 38, 40, 50, 48, 60, 55, 55, 55, 50}, // Far York
        new int[]{34, 44, 55, 50, 54, 55, 45, 50, 50, 50}, // Starsync
        new int[]{50, 50, 55, 50, 45, 45, 50, 55, 60, 65}, // Ormos
        new int[]{45, 35, 40, 45, 55, 51, 55, 62, 55, 55}, // Jojo
        new int[]{50, 35, 45, 50, 54, 55, 65, 65, 40, 50}, // Seedet
        new int[]{30, 35, 40, 45, 50, 55, 60, 65, 70, 75}, // Flick
        new int[]{40, 45, 50, 55, 60, 65, 50, 55, 60, 50}, // Lemal
        new int[]{30, 30, 45, 40, 35, 70, 50, 60, 70, 54}, // Choix
        new int[]{40, 48, 38, 42, 46, 45, 50, 54, 58, 62}, // Chanson
        new int[]{40, 30, 34, 38, 42, 46, 60, 65, 70, 80}, // Mistet
        new int[]{40, 45, 55, 55, 50, 55, 60, 65, 70, 75}, // Vapen
        new int[]{40, 45, 50, 35, 50, 55, 60, 55, 50, 50}, // Farbor
        new int[]{30, 30, 30, 52, 56, 56, 59, 63, 70, 75}, // Arca
    };
    
    /// <summary>
    /// Plain flag; unlike crossHairsActive, setting it changes nothing else.
    /// </summary>
    public bool terraformMode { // Going into/out of terraform mode
        get {
            return _terraformMode;
        }
        set {
            _terraformMode = value;
        }
    }

    /// <summary>
    /// The setter writes through to both VectorLines, so CreateCrossHairs, run at the end of Start,
    /// must have built them first; the getter only reads the cached flag.
    /// </summary>
    public bool crossHairsActive { // Turns on and off crosshairs
        get {
            return _crossHairsActive;
        }
        set {
            _crossHairsActive = value;
            crossHairs.active = _crossHairsActive;
            crossHairsBox.active = _crossHairsActive;
        }
    }
    
    /// <summary>
    /// Set true when RenderTerrain starts a generation and cleared by ApplyTextures once the result
    /// is on the sections.
    /// </summary>
    public bool imageGenerationPending; // is texture generation already running?
    public bool initialRenderPending; // the terrain hasn't been rendered yet
    
    /// <summary>
    /// Section counts are rounded up in Start, so a partial strip at the far edges still gets its
    /// own mesh.
    /// </summary>
    public int horizontalSections;
    public int verticalSections;
    /// <summary>
    /// Row-major at i + j*horizontalSections; the same index selects the texture in
    /// terrainImageMaker.textures in ApplyTextures.
    /// </summary>
    public GameObject[] sections;
    /// <summary>
    /// Parent of all sections; kept inactive until the first generated image has been applied.
    /// </summary>
    GameObject parentGo;
    
    bool _terraformMode; // Are we in terraform mode?
    
    public VectorLine crossHairs; // Lines for terraformation cursor, 8 points
    public VectorLine crossHairsBox; // Box around terraform points, 80 points.  
    bool _crossHairsActive; // Terraform cursor crosshairs

    int count;
    bool debugTmp;

    void Awake() { // Good for circular references
    }

    /// <summary>
    /// Create a Game Object mesh to display the texture for the terrain
    /// </summary>
    private GameObject CreateSection(int i, int j, GameObject parentGo) {
        // The section origin is its section index times 256 units at z 2, and its quad spans 256
        // by 256 from there, so neighbouring sections meet edge to edge. Example: section (2,1)
        // starts at (512, 256, 2).
        GameObject terrainGo = new GameObject(); // Mesh used to display a section of world terrain
        terrainGo.transform.parent = parentGo.transform;
        terrainGo.name = "TerrainSection" + i + "-" + j;
        terrainGo.transform.position = new Vector3(i * SECTION_WIDTH * 8, j * SECTION_HEIGHT * 8, 2);

        MeshFilter meshFilter = (MeshFilter)terrainGo.AddComponent(typeof(MeshFilter));
        terrainGo.AddComponent(typeof(MeshRenderer));
        Mesh mesh = new Mesh();
        mesh.name = terrainGo.name + "Mesh";
        Vector3[] verts = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        int[] tris = new int[6]; // 2 faces, a face is a quad, 2 tri's, each with 3 verts
        verts[0] = new Vector3(0, 0, 0);
        verts[1] = new Vector3(SECTION_WIDTH * 8, 0, 0);
        verts[2] = new Vector3(SECTION_WIDTH * 8, SECTION_HEIGHT * 8, 0);
        verts[3] = new Vector3(0, SECTION_WIDTH * 8, 0);
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(1, 0);
        uvs[2] = new Vector2(1, 1);
        uvs[3] = new Vector2(0, 1);
        // Triangles 0-3-1 and 1-3-2 split the quad along the diagonal between vertices 1 and 3;
        // their winding decides which side faces front.
        tris[0] = 0;
        tris[1] = 3;
        tris[2] = 1;
        tris[3] = 1;
        tris[4] = 3;
        tris[5] = 2;
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        meshFilter.sharedMesh = mesh;
        mesh.RecalculateBounds();
        // A new Material per section, rather than a shared one, lets ApplyTextures give each
        // section its own mainTexture.
        terrainGo.transform.renderer.material = new Material(Shader.Find("SpriteManNoVertexLight"));

        return terrainGo;
    }

    public void Finish() {
        if (terrainImageMaker != null) {
            terrainImageMaker.Finish();
        }
    }
    
    /// <summary>
    /// Allocates only arrays that are still null, so data loaded by ReadXML before Start survives;
    /// a fresh terrain array also resets the texture slots to 0 and brightness to 50.
    /// </summary>
    public void Prep() {
        if (terrain == null) {
            terrain = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
            for (int i = 0; i < terrainTextures.Length; i++) {
                terrainTextures[i] = 0;
                terrainBrightness[i] = 50;
            }
        }
        if (walls == null) {
            walls = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        }
        // partialTerraform is allocated only together with terraformLevels, so when
        // terraformLevels already exists partialTerraform is left as it is.
        if (terraformLevels == null) {
            terraformLevels = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
            partialTerraform = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
            for (int i = 0; i < terraformLevels.Length; i++) {
                terraformLevels[i] = -1;
                partialTerraform[i] = 0;
            }
        }

    }

    // Called by environment manager after game level has loaded
    public void Start() {
        Prep();
        if (terrainImageMaker == null) {
            terrainImageMaker = new TerrainImageMaker();
        }
        // Ceiling division: with a width of 100 cells, 100/32 gives 3 and the remainder 4 adds a
        // fourth section.
        horizontalSections = (int)(GameSpace.GAMESPACE_WIDTH / (float)SECTION_WIDTH);
        if (GameSpace.GAMESPACE_WIDTH % SECTION_WIDTH != 0) { horizontalSections++; }
        verticalSections = (int)(GameSpace.GAMESPACE_HEIGHT / (float)SECTION_HEIGHT);
        if (GameSpace.GAMESPACE_HEIGHT % SECTION_HEIGHT != 0) { verticalSections++; }
        terrainImageMaker.horizontalSections = horizontalSections;
        terrainImageMaker.verticalSections = verticalSections;
        sections = new GameObject[horizontalSections * verticalSections];
        parentGo = new GameObject();
        parentGo.name = "TerrainSections";
        for (int j = 0; j < verticalSections; j++) {
            for (int i = 0; i < horizontalSections; i++) {
                sections[i + (j * horizontalSections)] = CreateSection(i, j, parentGo);
            }
        }
        // Sections stay hidden until GameUpdate finds a generated image, so untextured quads are
        // not shown.
        parentGo.SetActiveRecursively(false);
        
        
        // Fixing Unity's global random seed here makes any random draws that follow repeat the
        // same sequence on every Start.
        UnityEngine.Random.seed = 1;
        PostProcessTerrain();
        // Passes -1,-1 as the edit cell; RenderTerrain adds 1 to the brush size, so the generator
        // receives 1.
        RenderTerrain(-1, -1, 0);
        
        // Crosshairs are built last; setting crossHairsActive before this point would reach null
        // lines.
        CreateCrossHairs();
    }
    
    void CreateCrossHairs() {
        Vector3[] crossHairsPoints = new Vector3[8];
        // Eight points as a discrete line, inactive until crossHairsActive turns it on.
        crossHairs = new VectorLine("Terraform_CrossHairs", crossHairsPoints, Color.white, null, 1, LineType.Discrete, Joins.Weld);
        crossHairs.active = false;
        
        Vector3[] crossHairsBoxPoints = new Vector3[80];
        // The box uses 80 points in half-transparent white.
        crossHairsBox = new VectorLine("Terraform_CrossHairsBox", crossHairsBoxPoints, new Color(1,1,1,.5f), null, 1, LineType.Discrete, Joins.Weld);
        crossHairsBox.active = false;
    }

    // Called from GameSpace.Update
    public void GameUpdate() {
        // Polled every frame. RenderTerrain lowers imageAvailable before starting a generation and
        // ApplyTextures lowers it after use, so textures are copied once each time the image maker
        // raises it.
        if (terrainImageMaker.imageAvailable) {
            initialRenderPending = false;
            ApplyTextures();
            parentGo.SetActiveRecursively(true);
        }
    }
    
    public void LateGameUpdate() {
        // The null check lets this run before Start has created the image maker.
        if (terrainImageMaker != null) {
            terrainImageMaker.ApplyDeferredDirty();
        }
    }

    private void TerraformUpdate() { // Not in use yet
    }
    
    // Precache map data for speeding up terrain generation functions
    public void PostProcessTerrain() {
        // Neighbours beyond the map edge read as height 0, which is never above a non-negative
        // cell height, so such an edge cell matches no shape that needs that side raised.
        int w = GameSpace.GAMESPACE_WIDTH;
        int h = GameSpace.GAMESPACE_HEIGHT;
        mapData = new MapData[w*h];
        for (int j = 0; j < h; j++) {
            for (int i = 0; i < w; i++) {
                int myValue = terrain[i + (j * w)];
                int left = i > 0 ? terrain[i - 1 + (j * w)] : 0;
                int right = i < w - 1 ? terrain[i + 1 + (j * w)] : 0;
                // front is row j-1 and back row j+1 in array order.
                int front = j > 0 ? terrain[i + (j - 1) * w] : 0;
                int back = j < h - 1 ? terrain[i + (j + 1) * w] : 0;
                int shape = 0; // What shape should this map block have? (0=square, 1-4=pyramid, 5-8=smooth ramp, 9=sharp peak)
                int height2 = -1; // Helper value for some tile shapes
                // In edit mode every cell stays shape 0 with height2 -1.
                if (!Menu.editMode) {
                    // Tests run from most to fewest raised neighbours: four equal higher sides
                    // give 9, three give 5 to 8, two adjacent ones give 1 to 4, and the first
                    // match wins. Example: height 1 with left and back both 2, front 1 and right 1
                    // fails every three-sided test and becomes shape 1 with height2 2.
                    if (left > myValue && back > myValue && front > myValue && right > myValue && left == back && left == front && left == right) {
                        shape = 9; // four sharp walls, large peak
                        height2 = left;
                    } else if (left > myValue && back > myValue && front > myValue && left == back && left == front && right != left) {
                        shape = 5; // Right smooth wall, flattened left
                        height2 = left;
                    } else if (left > myValue && front > myValue && right > myValue && left == front && left == right && back != left) {
                        shape = 6; // Back smooth wall, flattened front
                        height2 = left;
                    } else if (front > myValue && right > myValue && back > myValue && front == right && front == back && left != right) {
                        shape = 7; // sloped integrated wall from left
                        height2 = right;
                    } else if (right > myValue && back > myValue && left > myValue && right == back && right == left && front != right) {
                        shape = 8; // sloped integrated wall from top (front)
                        height2 = left;
                    } else if (left > myValue && back > myValue && left == back && front != left && right != left) {
                        shape = 1; // Pyramid from right (east)
                        height2 = left;
                    } else if (left > myValue && front > myValue && left == front && back != left && right != left) {
                        shape = 2; // Pyramid from top (north)
                        height2 = left;
                    } else if (right > myValue && front > myValue && right == front && back != right && left != right) {
                        shape = 3; // Pyramid from left (west)
                        height2 = right;
                    } else if (right > myValue && back > myValue && right == back && front != right && left != right) {
                        shape = 4; // Pyramid from bottom (south)
                        height2 = right;
                    }
                }
                // height2 stays -1 for shape 0 cells.
                MapData newData = new MapData(myValue, shape, height2);
                mapData[i + (j * w)] = newData;
            }
        }
    }
    
    public void RefreshAllTerrain() {
        // Uses cell 0,0 with a brush of 999999, which reaches the generator as 1000000, and sets
        // forceYield.
        RenderTerrain(0, 0, 999999, true);
    }

    /// <summary>
    /// Render ALL terrain for current chunk of level
    /// </summary>
    public void RenderTerrain(int editCellX, int editCellY, int brushSize, bool forceYield, bool deferApply) {
        if (terrainImageMaker != null) {
            // Marks generation as running and lowers imageAvailable before the coroutine starts,
            // so GameUpdate cannot apply an earlier image in between. StartCoroutine is called on
            // GameSpace.instance, as Terrain derives from no Unity class.
            imageGenerationPending = true;
            terrainImageMaker.imageAvailable = false;
            // The brush size is passed on as brushSize + 1.
            GameSpace.instance.StartCoroutine(terrainImageMaker.GenerateImage(this, editCellX, editCellY, brushSize + 1, forceYield, deferApply));
        }
    }

    /// <summary>
    /// Overload with deferApply false.
    /// </summary>
    public void RenderTerrain(int editCellX, int editCellY, int brushSize, bool forceYield = false) {
        RenderTerrain(editCellX, editCellY, brushSize, forceYield, false);
    }
    
    /// <summary>
    /// Create a terrain patch at gsx,gsy with 2 game spaces radius and apply it to the map
    /// </summary>
    public void CreatePad(int gsx, int gsy) {
        // An off-map centre is ignored entirely, including the collector update.
        if (gsx < 0 || gsy < 0 || gsx >= GameSpace.GAMESPACE_WIDTH || gsy >= GameSpace.GAMESPACE_HEIGHT) return;
        int targetHeight = terrain[gsx + (gsy * GameSpace.GAMESPACE_WIDTH)];
        bool changed = false;
        // Levels the 3x3 block around the centre to the centre's height, skipping rows and columns
        // that fall off the map, and clears their terraform target.
        for (int j = gsy - 1; j <= gsy + 1; j++) {
            if (j < 0 || j >= GameSpace.GAMESPACE_HEIGHT) { continue; }
            for (int i = gsx - 1; i <= gsx + 1; i++) {
                if (i < 0 || i >= GameSpace.GAMESPACE_WIDTH) { continue; }
                    // A cell counts as changed when its height differs or it still has a terraform
                    // target, so an already flat block with no targets triggers no re-render.
                    if (terrain[i + (j * GameSpace.GAMESPACE_WIDTH)] != targetHeight || terraformLevels[i + (j * GameSpace.GAMESPACE_WIDTH)] != -1) {
                        terrain[i + (j * GameSpace.GAMESPACE_WIDTH)] = targetHeight;
                        terraformLevels[i + (j * GameSpace.GAMESPACE_WIDTH)] = -1; // flat, not a temporary terraform
                        changed = true;
                    }
            }
        }
        if (changed) {
            // Shapes must be rebuilt before rendering, since GetPixelData reads mapData and not
            // terrain.
            GameSpace.instance.terrain.PostProcessTerrain();
            GameSpace.instance.terrain.RenderTerrain(gsx, gsy, 2);
        }
        // Collectors are refreshed even when no cell changed.
        if (GameSpace.instance.collectors != null) {
            UpdateCollectors(gsx, gsy, 2);
        }
    }
    
    /// <summary>
    /// Compares squared distances, so no square root is needed. Example: with a RANGE of 5 and R of
    /// 2 the limit is 7, so a collector 4 cells across and 5 down (16 + 25 = 41, within 49) is
    /// refreshed. Only deployed collectors are undeployed and deployed again.
    /// </summary>
    private void UpdateCollectors(int gsx, int gsy, int R) {
        foreach (CollectorManager col in GameSpace.instance.collectors) {
            int dI = col.gameSpaceX - gsx;
            int dJ = col.gameSpaceY - gsy;
            int dist2 = dI * dI + dJ * dJ;
            float collectorRadius = col.RANGE + R;
            if (dist2 <= collectorRadius * collectorRadius) {
                if (col.deployed) {
                    col.UndeployEnergyGrid();
                    col.DeployEnergyGrid();
                }
            }
        }
    }

    private void ApplyTextures() {
        terrainImageMaker.imageAvailable = false;
        // textures and sections share the row-major section index; a null entry leaves that
        // section's current texture in place.
        for (int i = 0; i < terrainImageMaker.textures.Length; i++) {
            if (terrainImageMaker.textures[i] != null) {
                sections[i].transform.renderer.material.mainTexture = terrainImageMaker.textures[i];
            }
        }
        imageGenerationPending = false;
    }
    
    public void GetPixelData(int px, int py, out PixelData pixelData) {
        int tileSize = 8;
        // Pixel coordinates at 8 per cell; anything off the map returns height -1, texture and
        // brightness 0 and terraform level -1.
        if (px < 0 || py < 0 || px >= GameSpace.GAMESPACE_WIDTH * tileSize || py >= GameSpace.GAMESPACE_HEIGHT * tileSize) {
            pixelData.cellHeight = -1;
            pixelData.cellTexture = 0;
            pixelData.cellBrightness = 0;
            pixelData.terraformLevel = -1;
        } else {
            // Flips the y axis against the cell rows. Example: on a map 10 cells high, py 0
            // becomes 79, which lands in cell row 9.
            py = GameSpace.GAMESPACE_HEIGHT * tileSize - 1 - py; // Backwards
            int i = px / tileSize + (py / tileSize) * GameSpace.GAMESPACE_WIDTH;
            MapData md = mapData[i];
            pixelData.terraformLevel = (sbyte)terraformLevels[i];
            // tileSize is a power of two, so masking with 7 gives the pixel's position inside its
            // cell, 0 to 7.
            int xx = px & (tileSize - 1);
            int yy = py & (tileSize - 1);
            // Each shape splits the 8x8 cell into a part that reports height2 and the rest that
            // reports height. Shape 1 takes the triangle where xx is at most yy: at xx 3, yy 5 the
            // sum 3 + 2 is 5, below 8, so height2 is returned.
            if (md.shape == 0) {
                pixelData.cellHeight = (short)md.height;
            } else if (md.shape == 1) {
                if (xx + (7 - yy) < 8) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 2) {
                if (xx + yy < 8) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 3) {
                if (7 - xx + yy < 8) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 4) {
                if (7 - xx + (7 - yy) < 8) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 5) {
                // Shapes 5 to 8 halve one axis, giving two small height2 triangles along one side.
                // For shape 5 at xx 0, yy 0 the second test gives 0, below 4, so height2 applies;
                // at xx 7, yy 3 the sums are 7 and 6 and height applies.
                if (xx / 2 + (7 - yy) < 4 || xx / 2 + yy < 4) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 6) {
                if (xx + yy / 2 < 4 || 7 - xx + yy / 2 < 4) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 7) {
                if ((7 - xx) / 2 + yy < 4 || (7 - xx) / 2 + (7 - yy) < 4) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 8) {
                if (7 - xx + (7 - yy) / 2 < 4 || xx + (7 - yy) / 2 < 4) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else if (md.shape == 9) {
                // Shape 9 gives height2 to four corner triangles whose sum toward a corner is
                // under 4, leaving a diamond of height in the middle.
                if (xx + (7 - yy) < 4 || xx + yy < 4 || 7 - xx + yy < 4 || 7 - xx + (7 - yy) < 4) {
                    pixelData.cellHeight = (short)md.height2;
                } else {
                    pixelData.cellHeight = (short)md.height;
                }
            } else {
                pixelData.cellHeight = (short)md.height;
            }
            
            // Void heights skip the table lookup entirely.
            if (pixelData.cellHeight == VOID_VALUE) {
                pixelData.cellTexture = 0;
                pixelData.cellBrightness = 0;
            } else {
                // The height indexes terrainTextures and terrainBrightness directly; a height
                // outside their bounds throws, is logged only the first time through debugTmp, and
                // yields texture 0 and brightness 0.
                try {
                    pixelData.cellTexture = (byte)terrainTextures[pixelData.cellHeight];
                    pixelData.cellBrightness = (sbyte)terrainBrightness[pixelData.cellHeight];
                } catch (Exception e) {
                    if (!debugTmp) {
                        debugTmp = true;
                        Debug.Log("" + pixelData.cellHeight + " " + e.StackTrace);
                    }
                    pixelData.cellTexture = 0;
                    pixelData.cellBrightness = 0;
                }
            }
        }
    }
    
    /// <summary>
    /// Resizes the map. New elements are set to 0 - void
    /// </summary>
    public void ResizeMap(int newWidth, int newHeight) {
        // Reads the old size from GameSpace.GAMESPACE_WIDTH and GAMESPACE_HEIGHT, so those must
        // still hold it while this runs. The overlapping block of low i and j is copied cell by
        // cell because the row stride changes to newWidth; mapData is not rebuilt here, so
        // PostProcessTerrain has to run once the size constants match the new arrays.
        int[] newTerrain = new int[newWidth * newHeight];
        int[] newWalls = new int[newWidth * newHeight];
        int[] newTerraformLevels = new int[newWidth * newHeight];
        int[] newPartialTerraform = new int[newWidth * newHeight];
        for (int j = 0; j < newHeight; j++) {
            for (int i = 0; i < newWidth; i++) {
                if (i < GameSpace.GAMESPACE_WIDTH && j < GameSpace.GAMESPACE_HEIGHT) {
                    newTerrain[i + j * newWidth] = terrain[i + j * GameSpace.GAMESPACE_WIDTH];
                    newWalls[i + j * newWidth] = walls[i + j * GameSpace.GAMESPACE_WIDTH];
                    newTerraformLevels[i + j * newWidth] = terraformLevels[i + j * GameSpace.GAMESPACE_WIDTH];
                    newPartialTerraform[i + j * newWidth] = partialTerraform[i + j * GameSpace.GAMESPACE_WIDTH];
                } else {
                    newTerrain[i + j * newWidth] = 0;
                    newWalls[i + j * newWidth] = 0;
                    // New cells get -1, the same no-target marker Prep uses.
                    newTerraformLevels[i + j * newWidth] = -1;
                    newPartialTerraform[i + j * newWidth] = 0;
                }
            }
        }
        terrain = newTerrain;
        walls = newWalls;
        terraformLevels = newTerraformLevels;
        partialTerraform = newPartialTerraform;
    }

    /// <summary>
    /// Writes the six arrays under one Terrain node, by the same names ReadXML looks up.
    /// </summary>
    public void WriteXML(XmlNode doc) {
        XmlElement terrainNode = XMLHelper.WriteNode(doc, "Terrain");
        
        XMLHelper.WriteNode(terrainNode, "terrain", terrain);
        XMLHelper.WriteNode(terrainNode, "walls", walls);
        XMLHelper.WriteNode(terrainNode, "terraformLevels", terraformLevels);
        XMLHelper.WriteNode(terrainNode, "partialTerraform", partialTerraform);
        XMLHelper.WriteNode(terrainNode, "terrainTextures", terrainTextures);
        XMLHelper.WriteNode(terrainNode, "terrainBrightness", terrainBrightness);
        bool custom = false;
        // Any texture index of 128 or more switches on saving the image maker's textureAtlas3 as a
        // base64 PNG under custer, so textureAtlas3 must exist at that point.
        for (int i = 0; i < terrainTextures.Length; i++) {
            if (terrainTextures[i] >= 128) {
                custom = true;
                break;
            }
        }
        if (custom) {
            XMLHelper.WriteNode(terrainNode, "custer", XMLHelper.EncodeByteArrayTo64(terrainImageMaker.textureAtlas3.EncodeToPNG()));
        }
    }

    public void ReadXML(XmlNode node) {
        // Absolute XPath, so the Terrain node is found under a Game root whichever node of the
        // document is passed.
        XmlNode terrain_node = node.SelectSingleNode("/Game/Terrain");
        
        terrain = XMLHelper.ReadIntArrayNode(terrain_node, "terrain");
        // walls is optional; without it an all-zero wall array sized to the current map is used.
        if (XMLHelper.NodeExists(terrain_node, "walls")) {
            walls = XMLHelper.ReadIntArrayNode(terrain_node, "walls");
        } else {
            walls = new int[GameSpace.GAMESPACE_WIDTH * GameSpace.GAMESPACE_HEIGHT];
        }
        for (int i = 0; i < terrain.Length; i++) {
            if (terrain[i] == 2147) { terrain[i] = VOID_VALUE; } // Fix erroneous save, this shouldn't be necessary anymore
        }
        // A saved custer image is decoded into a new texture on the image maker, which is created
        // here if Start has not made it yet; LoadImage resizes the 2x2 texture to fit the image.
        if (XMLHelper.NodeExists(terrain_node, "custer")) {
            byte[] custerData = XMLHelper.DecodeByteArrayFrom64(XMLHelper.ReadStringNode(terrain_node, "custer"));
            if (terrainImageMaker == null) {
                terrainImageMaker = new TerrainImageMaker();
            }
            terrainImageMaker.textureAtlas3 = new Texture2D(2, 2);
            terrainImageMaker.textureAtlas3.LoadImage(custerData);
        }
        // These four nodes are read without an existence check, unlike walls and custer.
        terraformLevels = XMLHelper.ReadIntArrayNode(terrain_node, "terraformLevels");
        partialTerraform = XMLHelper.ReadIntArrayNode(terrain_node, "partialTerraform");
        terrainTextures = XMLHelper.ReadIntArrayNode(terrain_node, "terrainTextures");
        terrainBrightness = XMLHelper.ReadIntArrayNode(terrain_node, "terrainBrightness");
        // The log loops read ten entries, so the loaded terrainTextures and terrainBrightness must
        // have at least ten.
        string line = "TerrainLevels = {";
        for (int i = 0; i < 10; i++) {
            line += terrainTextures[i];
            if (i < 9) { line += ","; }
        }
        line += "}";
        Debug.Log(line);
        string line2 = "TerrainBrightness = {";
        for (int i = 0; i < 10; i++) {
            line2 += terrainBrightness[i];
            if (i < 9) { line2 += ","; }
        }
        line2 += "}";        
        Debug.Log(line2);
        // Rebuilds mapData from the loaded heights; a later Prep keeps these arrays because they
        // are no longer null.
        PostProcessTerrain();
    }
    
    // Used for rendering the terrain in 3d, generating the shadow map and determining where objects are on the terrain
    public struct MapData {
        public int height; // Height of this cell
        public int shape; // Shape of this square, top left corner is 0,0. 0: solid square, 1: top left triangle, 2: top right triangle, 3: bottom right triangle, 4: bottom left triangle
        public int height2; // Height of the lower side (used to generate 3d color mapping)
        
        // Set the values of an instantiated MapData object.
        public MapData(int height, int shape, int height2) {
            this.height = height;
            this.shape = shape;
            this.height2 = height2;
        }
        
        /// <summary>
        /// Shapes 1 to 8 report height2 and shapes 0 and 9 report height; for cells built by
        /// PostProcessTerrain, height2 is the height of the raised neighbours.
        /// </summary>
        public int GetFauxHeight() {
            if (shape > 0 && shape < 9) {
                return height2;
            } else {
                return height;
            }
        }
    }
    
    public struct PixelData {
        /// <summary>
        /// GetPixelData narrows values into these fields: height to short, texture to byte,
        /// brightness and terraform level to sbyte.
        /// </summary>
        public short cellHeight;
        public byte cellTexture;
        public sbyte cellBrightness;
        public sbyte terraformLevel;
    }
}
