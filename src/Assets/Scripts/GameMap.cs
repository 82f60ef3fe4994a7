using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GameMap
{
	// A unit of the map: its prefab name, its cell, and what its manager is given (see ProceduralMap.BuildUnits).
	public class MapUnit
	{
		public string name;
		public int x;
		public int y;
		public int amt; // Emitter: ProducerManager.productionBaseAmt; ResourcePack: amount
		public int interval; // Emitter: ProducerManager.productionInterval, in frames
		public int type; // ResourcePack: RESOURCE_TYPE; ProspectorArtifact: ARTIFACT_TYPE
		public float rate; // OreDeposit: productionRate

		public MapUnit(string name, int x, int y)
		{
			this.name = name;
			this.x = x;
			this.y = y;
		}
	}

	public int GAMESPACE_WIDTH;

	public int GAMESPACE_HEIGHT;

	// As Terrain and CreeperSimulation hold them: index x + y * GAMESPACE_WIDTH, row 0 at the top of the map.
	public int[] terrain;
	public int[] walls;
	public int[] terrainTextures = new int[10];
	public int[] terrainBrightness = new int[10];
	public int[] creeper;
	public List<MapUnit> units = new List<MapUnit>();

	// Preview pictures made since the last Finish (the galaxy screens make one for each world they show).
	private static List<Texture2D> previews = new List<Texture2D>();

	public static void Finish()
	{
		foreach (Texture2D t in previews)
		{
			UnityEngine.Object.DestroyImmediate(t);
		}
		previews.Clear();
	}

	public void ReadXML(XmlDocument doc)
	{
		XmlNode info = doc.SelectSingleNode("/Game/Info");
		GAMESPACE_WIDTH = XMLHelper.ReadIntNode(info, "Width");
		GAMESPACE_HEIGHT = XMLHelper.ReadIntNode(info, "Height");
		int cells = GAMESPACE_WIDTH * GAMESPACE_HEIGHT;

		XmlNode terrainNode = doc.SelectSingleNode("/Game/Terrain");
		terrain = XMLHelper.ReadIntArrayNode(terrainNode, "terrain");
		for (int i = 0; i < terrain.Length; i++)
		{
			if (terrain[i] == 2147)
			{
				terrain[i] = Terrain.VOID_VALUE; // an old save's void, as Terrain.ReadXML mends it
			}
		}
		walls = XMLHelper.NodeExists(terrainNode, "walls") ? XMLHelper.ReadIntArrayNode(terrainNode, "walls") : new int[cells];
		terrainTextures = XMLHelper.ReadIntArrayNode(terrainNode, "terrainTextures");
		terrainBrightness = XMLHelper.ReadIntArrayNode(terrainNode, "terrainBrightness");

		XmlNode creeperNode = doc.SelectSingleNode("/Game/Creeper");
		creeper = XMLHelper.NodeExists(creeperNode, "data") ? XMLHelper.ReadIntArrayNode(creeperNode, "data") : new int[cells];

		units.Clear();
		XmlNode unitsNode = doc.SelectSingleNode("/Game/Units");
		if (unitsNode != null)
		{
			foreach (XmlNode node in unitsNode.ChildNodes)
			{
				// cX, cY are world coordinates: a cell is 8 wide, and row 0 is drawn at the top (Terrain.GetPixelData).
				int x = (int)Math.Floor(XMLHelper.ReadFloatNode(node, "cX") / 8f);
				int y = GAMESPACE_HEIGHT - 1 - (int)Math.Floor(XMLHelper.ReadFloatNode(node, "cY") / 8f);
				MapUnit unit = new MapUnit(node.Name, x, y);
				unit.type = XMLHelper.ReadIntNode(node, "rprt");
				units.Add(unit);
			}
		}
	}

	// Gives the running game's Terrain this map's levels, walls and look (GameSpace calls it before Terrain.Start).
	public void BuildTerrain(Terrain t)
	{
		t.terrain = (int[])terrain.Clone();
		t.walls = (int[])walls.Clone();
		t.terrainTextures = (int[])terrainTextures.Clone();
		t.terrainBrightness = (int[])terrainBrightness.Clone();
	}

	// One pixel a cell, drawn as the game draws the map: terrain levels in their brightness, creeper and anti-creeper in
	// their colours over it, units on top; the map's top row is the picture's top row.
	public Texture2D GeneratePreviewTexture(FilterMode filterMode)
	{
		int w = GAMESPACE_WIDTH;
		int h = GAMESPACE_HEIGHT;
		Color creeperColor = new Color(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue);
		Color acColor = new Color(GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
		Color[] pixels = new Color[w * h];
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				int i = x + y * w;
				Color c = TerrainColor(i);
				int creep = creeper == null ? 0 : creeper[i];
				if (c.a > 0f && creep > 0)
				{
					c = Mix(c, creeperColor, Mathf.Min(1f, 0.4f + 0.1f * creep / 1000000f));
				}
				else if (c.a > 0f && creep < 0)
				{
					c = Mix(c, acColor, Mathf.Min(0.72f, 0.35f - 0.1f * creep / 1000000f));
				}
				pixels[x + (h - 1 - y) * w] = c;
			}
		}
		foreach (MapUnit unit in units)
		{
			Color c = UnitColor(unit, acColor);
			for (int y = unit.y - 1; y <= unit.y + 1; y++)
			{
				for (int x = unit.x - 1; x <= unit.x + 1; x++)
				{
					if (x >= 0 && y >= 0 && x < w && y < h)
					{
						pixels[x + (h - 1 - y) * w] = c;
					}
				}
			}
		}

		Texture2D texture = new Texture2D(w, h, TextureFormat.ARGB32, false);
		texture.filterMode = filterMode;
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.SetPixels(pixels);
		texture.Apply(false);
		previews.Add(texture);
		return texture;
	}

	private Color TerrainColor(int i)
	{
		int level = terrain[i];
		if (level == Terrain.VOID_VALUE)
		{
			return new Color(0, 0, 0, 0); // void is not drawn (TerrainImageMaker)
		}
		if (walls[i] > 0)
		{
			return new Color(0.8f, 0.8f, 0.85f);
		}
		level = Math.Max(0, Math.Min(level, terrainBrightness.Length - 1));
		float v = 0.2f + 0.06f * level;
		Color c = new Color(v, v * 0.95f, v * 0.85f);
		TerrainImageMaker.ColorTransformPixel(ref c, terrainBrightness[level] / 50f); // the level's brightness, as the game's terrain
		return c;
	}

	private static Color Mix(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a);
	}

	private static Color UnitColor(MapUnit unit, Color acColor)
	{
		switch (unit.name)
		{
			case "Emitter":
			case "SporeTower":
			case "RunnerNest":
			case "Inhibitor":
				return new Color(1f, 0.2f, 0.2f);
			case "AntiEmitter":
				return acColor;
			case "OreDeposit":
				return new Color(0.86f, 0.58f, 0f);
			case "ResourcePack":
				// the pack colours of ResourcePackManager.SetColor: energy, ore, aether
				if (unit.type == (int)ResourcePackManager.RESOURCE_TYPE.ENERGY)
				{
					return new Color(0.1f, 1f, 0.1f);
				}
				return unit.type == (int)ResourcePackManager.RESOURCE_TYPE.ORE ? new Color(0.86f, 0.58f, 0f) : Color.white;
			default:
				return Color.white;
		}
	}
}
