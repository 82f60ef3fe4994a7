using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ProceduralMap : GameMap
{
	private const int START_SIZE = 17; // the flat start area, in cells a side
	private const int PAD = 5; // flat ground under a unit of the map
	private const int INHIBITOR_PAD = 9;
	private const int SPACING = 4; // free cells between the pads
	private const string ARTIFACT = "ProspectorArtifact"; // the prefab of ProspectorArtifactManager (CrplCore.UNITS)

	public Settings settings;

	public int startX; // centre cell of the start area
	public int startY;

	private bool[] reserved;

	public ProceduralMap(ProceduralMap.Settings settings)
	{
		this.settings = settings;
	}

	// Makes the map's data from the settings: the same settings always make the same map. No game objects yet.
	public void CreateMap()
	{
		int w = settings.mapWidth;
		int h = settings.mapHeight;
		GAMESPACE_WIDTH = w;
		GAMESPACE_HEIGHT = h;
		System.Random r = new System.Random(settings.seed);

		terrain = MakeLevels(r, w, h);
		walls = new int[w * h];
		creeper = new int[w * h];
		terrainTextures = (int[])Terrain.themeTextures[settings.theme].Clone();
		terrainBrightness = (int[])Terrain.themeBrightness[settings.theme].Clone();
		units.Clear();
		reserved = new bool[w * h];

		// the start area, in a corner
		int size = Mathf.Min(START_SIZE, Mathf.Min(w, h) / 3) | 1;
		int corner = r.Next(4);
		startX = corner % 2 == 0 ? SPACING + size / 2 : w - 1 - SPACING - size / 2;
		startY = corner / 2 == 0 ? SPACING + size / 2 : h - 1 - SPACING - size / 2;
		Flatten(startX, startY, size);
		Reserve(startX, startY, size + 2 * SPACING);

		// the enemy at least half the map's diagonal away from it
		float far = 0.5f * Mathf.Sqrt(w * w + h * h);
		if (settings.inhibitor)
		{
			Place(r, UnitSettings.UNIT_INHIBITOR, INHIBITOR_PAD, far);
		}
		for (int i = 0; i < settings.emitters; i++)
		{
			MapUnit emitter = Place(r, UnitSettings.UNIT_EMITTER, PAD, far);
			if (emitter != null)
			{
				emitter.amt = settings.emitterAmt * (75 + r.Next(51)) * 10000; // 75% to 125% of the settings' amount
				emitter.interval = settings.emitterInterval;
			}
		}
		float[] oreSizes = new float[] { OreDepositManager.SIZE_SMALL, OreDepositManager.SIZE_MEDIUM, OreDepositManager.SIZE_LARGE };
		for (int i = 0; i < settings.oreDeposits; i++)
		{
			MapUnit ore = Place(r, UnitSettings.UNIT_OREDEPOSIT, PAD, 0f);
			if (ore != null)
			{
				ore.rate = oreSizes[r.Next(oreSizes.Length)];
			}
		}
		for (int i = 0; i < settings.resourcePacks; i++)
		{
			MapUnit pack = Place(r, UnitSettings.UNIT_RESOURCEPACK, PAD, 0f);
			if (pack != null)
			{
				pack.type = r.Next(3);
				pack.amt = 100 + 50 * r.Next(7);
			}
		}
		for (int i = 0; i < settings.artifacts; i++)
		{
			MapUnit artifact = Place(r, ARTIFACT, PAD, far / 2f);
			if (artifact != null)
			{
				artifact.type = (int)ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0 + r.Next(3);
			}
		}
	}

	// Creates the map's units in the running game (GameSpace calls it once Terrain and CreeperSimulation have started).
	public void BuildUnits()
	{
		foreach (MapUnit unit in units)
		{
			int w, h;
			GameObject go = GameSpace.instance.commandCenter.CreateUnit(unit.name, unit.x, unit.y, false, out w, out h, false, true);
			if (go == null)
			{
				continue;
			}
			if (unit.name == UnitSettings.UNIT_EMITTER)
			{
				ProducerManager pm = go.GetComponent<ProducerManager>();
				pm.productionBaseAmt = unit.amt;
				pm.productionInterval = unit.interval;
			}
			else if (unit.name == UnitSettings.UNIT_OREDEPOSIT)
			{
				go.GetComponent<OreDepositManager>().productionRate = unit.rate;
			}
			else if (unit.name == UnitSettings.UNIT_RESOURCEPACK)
			{
				ResourcePackManager pack = go.GetComponent<ResourcePackManager>();
				pack.resourceType = (ResourcePackManager.RESOURCE_TYPE)unit.type;
				pack.max_amt = unit.amt;
				pack.amt = unit.amt;
			}
			else if (unit.name == ARTIFACT)
			{
				go.GetComponent<ProspectorArtifactManager>().artifactType = (ArtifactStats.ARTIFACT_TYPE)unit.type;
			}
		}
	}

	// Terrain levels 0 to 9 (Terrain.terrainTextures has one entry a level): three octaves of smoothed value noise,
	// hills about settings.roughness cells across, spread over all the levels.
	private int[] MakeLevels(System.Random r, int w, int h)
	{
		float[] f = new float[w * h];
		int cell = settings.roughness;
		float amp = 1f;
		for (int octave = 0; octave < 3; octave++)
		{
			int gw = w / cell + 2;
			float[] grid = new float[gw * (h / cell + 2)];
			for (int i = 0; i < grid.Length; i++)
			{
				grid[i] = (float)r.NextDouble();
			}
			for (int y = 0; y < h; y++)
			{
				int gy = y / cell;
				float ty = Smooth((y % cell) / (float)cell);
				for (int x = 0; x < w; x++)
				{
					int g = x / cell + gy * gw;
					float tx = Smooth((x % cell) / (float)cell);
					float top = grid[g] + (grid[g + 1] - grid[g]) * tx;
					float bottom = grid[g + gw] + (grid[g + gw + 1] - grid[g + gw]) * tx;
					f[x + y * w] += amp * (top + (bottom - top) * ty);
				}
			}
			amp *= 0.5f;
			cell = Mathf.Max(2, cell / 2);
		}
		float min = float.MaxValue;
		float max = float.MinValue;
		foreach (float v in f)
		{
			min = Mathf.Min(min, v);
			max = Mathf.Max(max, v);
		}
		int[] levels = new int[w * h];
		for (int i = 0; i < f.Length; i++)
		{
			levels[i] = Math.Min(9, (int)((f[i] - min) / (max - min + 0.0001f) * 10f));
		}
		return levels;
	}

	private static float Smooth(float t)
	{
		return t * t * (3f - 2f * t);
	}

	// A unit on a free flat pad, at least minDistance cells from the start area's centre; null when no such place is found.
	private MapUnit Place(System.Random r, string name, int pad, float minDistance)
	{
		int w = GAMESPACE_WIDTH;
		int h = GAMESPACE_HEIGHT;
		int edge = pad / 2 + 1;
		if (w <= 2 * edge || h <= 2 * edge)
		{
			return null;
		}
		for (int tries = 0; tries < 500; tries++)
		{
			int x = edge + r.Next(w - 2 * edge);
			int y = edge + r.Next(h - 2 * edge);
			float dx = x - startX;
			float dy = y - startY;
			if (dx * dx + dy * dy < minDistance * minDistance || IsReserved(x, y, pad + 2 * SPACING))
			{
				continue;
			}
			Flatten(x, y, pad);
			Reserve(x, y, pad + 2 * SPACING);
			MapUnit unit = new MapUnit(name, x, y);
			units.Add(unit);
			return unit;
		}
		return null;
	}

	// The size x size square centred on x, y takes the level of its centre.
	private void Flatten(int cx, int cy, int size)
	{
		int level = terrain[cx + cy * GAMESPACE_WIDTH];
		for (int y = cy - size / 2; y <= cy + size / 2; y++)
		{
			for (int x = cx - size / 2; x <= cx + size / 2; x++)
			{
				if (x >= 0 && y >= 0 && x < GAMESPACE_WIDTH && y < GAMESPACE_HEIGHT)
				{
					terrain[x + y * GAMESPACE_WIDTH] = level;
				}
			}
		}
	}

	private void Reserve(int cx, int cy, int size)
	{
		for (int y = Mathf.Max(0, cy - size / 2); y <= Mathf.Min(GAMESPACE_HEIGHT - 1, cy + size / 2); y++)
		{
			for (int x = Mathf.Max(0, cx - size / 2); x <= Mathf.Min(GAMESPACE_WIDTH - 1, cx + size / 2); x++)
			{
				reserved[x + y * GAMESPACE_WIDTH] = true;
			}
		}
	}

	private bool IsReserved(int cx, int cy, int size)
	{
		for (int y = Mathf.Max(0, cy - size / 2); y <= Mathf.Min(GAMESPACE_HEIGHT - 1, cy + size / 2); y++)
		{
			for (int x = Mathf.Max(0, cx - size / 2); x <= Mathf.Min(GAMESPACE_WIDTH - 1, cx + size / 2); x++)
			{
				if (reserved[x + y * GAMESPACE_WIDTH])
				{
					return true;
				}
			}
		}
		return false;
	}

	// The settings of a planet or mission, drawn from its GUID: one GUID always gives the same map.
	public static ProceduralMap.Settings GetSettingsForGUID(string guid, bool inhibitor)
	{
		System.Random r = new System.Random(MD5.GetHashInt(guid));
		Settings s = new Settings();
		s.seed = r.Next();
		s.mapWidth = 80 + 16 * r.Next(10);
		s.mapHeight = 64 + 16 * r.Next(7);
		s.theme = r.Next(Terrain.themeTextures.Length);
		s.roughness = 12 + r.Next(28);
		s.emitters = 1 + r.Next(2 + s.mapWidth * s.mapHeight / 6000);
		s.emitterAmt = 1 + r.Next(8);
		s.emitterInterval = 30 * (1 + r.Next(4));
		s.oreDeposits = r.Next(4);
		s.resourcePacks = r.Next(5);
		s.inhibitor = inhibitor;
		// planets of a generated sector carry its ID in their GUID (SectorManager names its stars "<ID>_<n>")
		if (guid.StartsWith(SectorManager.PROSPECTOR_SECTOR + "_"))
		{
			s.artifacts = 1 + r.Next(3);
		}
		return s;
	}

	public class Settings
	{
		private const int VERSION = 1;
		private const int CODE_BYTES = 20;

		public int seed;
		public int mapWidth = 128;
		public int mapHeight = 96;
		public int theme; // index of Terrain.themeNames
		public int roughness = 24; // cells across a hill
		public int emitters = 3;
		public int emitterAmt = 4; // creeper an emitter makes a shot, in whole units (ProducerManager counts 1000000 a unit)
		public int emitterInterval = 60; // frames between an emitter's shots
		public int oreDeposits = 2;
		public int resourcePacks = 3;
		public int artifacts; // Prospector artifacts
		public bool inhibitor;

		// The settings code of a DMD world: 40 hex digits of version, width, height, seed, the settings and a check byte.
		public string GetCode()
		{
			byte[] b = new byte[CODE_BYTES];
			b[0] = VERSION;
			b[1] = (byte)(mapWidth >> 8);
			b[2] = (byte)mapWidth;
			b[3] = (byte)(mapHeight >> 8);
			b[4] = (byte)mapHeight;
			b[5] = (byte)(seed >> 24);
			b[6] = (byte)(seed >> 16);
			b[7] = (byte)(seed >> 8);
			b[8] = (byte)seed;
			b[9] = (byte)theme;
			b[10] = (byte)roughness;
			b[11] = (byte)emitters;
			b[12] = (byte)emitterAmt;
			b[13] = (byte)(emitterInterval >> 8);
			b[14] = (byte)emitterInterval;
			b[15] = (byte)oreDeposits;
			b[16] = (byte)resourcePacks;
			b[17] = (byte)artifacts;
			b[18] = (byte)(inhibitor ? 1 : 0);
			b[19] = CheckByte(b);
			return BitConverter.ToString(b).Replace("-", string.Empty);
		}

		// The settings a code holds; null when it is no settings code (mistyped, or another version).
		public static Settings FromCode(string code)
		{
			byte[] b = Decode(code);
			if (b == null)
			{
				return null;
			}
			Settings s = new Settings();
			s.mapWidth = (b[1] << 8) | b[2];
			s.mapHeight = (b[3] << 8) | b[4];
			s.seed = (b[5] << 24) | (b[6] << 16) | (b[7] << 8) | b[8];
			s.theme = b[9];
			s.roughness = b[10];
			s.emitters = b[11];
			s.emitterAmt = b[12];
			s.emitterInterval = (b[13] << 8) | b[14];
			s.oreDeposits = b[15];
			s.resourcePacks = b[16];
			s.artifacts = b[17];
			s.inhibitor = b[18] != 0;
			if (s.mapWidth < 32 || s.mapWidth > 512 || s.mapHeight < 32 || s.mapHeight > 512 || s.theme >= Terrain.themeTextures.Length || s.roughness < 4 || s.emitterInterval < 1)
			{
				return null;
			}
			return s;
		}

		// The map size of a settings code (0 x 0 when it is no settings code).
		public static void ReadMapSize(string s, out short w, out short h)
		{
			Settings settings = FromCode(s);
			w = (short)(settings == null ? 0 : settings.mapWidth);
			h = (short)(settings == null ? 0 : settings.mapHeight);
		}

		private static byte[] Decode(string code)
		{
			if (code == null || code.Length != CODE_BYTES * 2)
			{
				return null;
			}
			byte[] b = new byte[CODE_BYTES];
			for (int i = 0; i < CODE_BYTES; i++)
			{
				if (!byte.TryParse(code.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out b[i]))
				{
					return null;
				}
			}
			return b[0] == VERSION && b[CODE_BYTES - 1] == CheckByte(b) ? b : null;
		}

		private static byte CheckByte(byte[] b)
		{
			int sum = 0;
			for (int i = 0; i < CODE_BYTES - 1; i++)
			{
				sum = sum * 31 + b[i];
			}
			return (byte)sum;
		}
	}
}
