/*
 * Renders the terrain into a grid of 256x256-pixel section textures, using 8 pixels per game-space
 * cell. GenerateImage is a coroutine. It refreshes a per-pixel cache of Terrain data, then for
 * each pixel samples a tile from one of three atlases and scales it by cell brightness. It then
 * shades the pixel from neighboring heights in BevelAndGlow, overlays a terraform tile, and writes
 * it into the section that covers it. A full render (editCellX -1) builds new textures and yields
 * every 24 rows, while an edit redraws only the brush rectangle into the textures the renderers
 * already use. With deferApply, uploads wait for ApplyDeferredDirty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainImageMaker
{
	/// <summary>
	/// Indexed x + y * horizontalSections, the same layout GenerateImage uses for the terrain's
	/// sections.
	/// </summary>
	public Texture2D[] textures;
	public int horizontalSections = 1;
	public int verticalSections = 1;
	public bool imageAvailable = false;
	/// <summary>
	/// Progress from 0 to 100, updated only at yield points.
	/// </summary>
	public float renderPercentageDone = 0.0f;
	
	public Texture2D textureAtlas = null;
	public Texture2D textureAtlas2 = null;
	public Texture2D textureAtlas3 = null;
	Texture2D terraformLevelsAtlas = null;
	/// <summary>
	/// One entry per pixel, indexed i + j * w; allocated on first use and released by Finish.
	/// </summary>
	Terrain.PixelData[] cachedPD = null;

	int w = GameSpace.GAMESPACE_WIDTH * 8;
	int h = GameSpace.GAMESPACE_HEIGHT * 8;
	
	/// <summary>
	/// Holds 1024 * 8 * 8 = 65536 transparent colors, exactly one 256x256 section.
	/// </summary>
	Color[] clearedColors;

	/// <summary>
	/// Sections written by deferred renders since the last ApplyDeferredDirty; cleared together
	/// with deferredTextures.
	/// </summary>
	bool[] deferredDirty = null;
	Texture2D[] deferredTextures;
	
	/// <summary>
	/// Weights summed for each neighbor in the 7x7 window that is higher than the pixel; the center
	/// weight is 0.
	/// </summary>
	static int[,] glowFilter =
		new int[7, 7]
	{
		{0,0,0,0,0,0,1},
		{0,1,1,1,1,1,1},
		{0,1,7,9,7,1,1},
		{0,1,9,0,9,1,1},
		{0,1,7,9,7,1,1},
		{0,1,1,1,1,1,1},
		{1,1,1,1,1,1,1}
	};

	/// <summary>
	/// Weights summed for each lower neighbor; since the divisor is positive, negative weights push
	/// the multiplier above 1 and brighten the pixel.
	/// </summary>
	static int[,] bevelFilter =
		new int[7, 7]
	{
		{0,2,-2,-2,-1,-1,-1},
		{0,0,2,-2,-2,-1,-1},
		{1,2,0,2,-2,-2,-1},
		{1,1,2,0,2,-2,-2},
		{0,1,1,2,0,2,-2},
		{0,0,1,1,2,0,2},
		{0,0,0,1,1,0,0}
	};
	
	void ClearTexture(Texture2D t)
	{
		t.SetPixels(clearedColors);
	}

	/// <summary>
	/// Only the section textures are destroyed; the atlases and the cache are just dereferenced.
	/// </summary>
	public void Finish()
	{
		cachedPD = null;

		if (textureAtlas != null)
		{
			textureAtlas = null;
		}

		if (textureAtlas2 != null)
		{
			textureAtlas2 = null;
		}

		if (textureAtlas3 != null)
		{
			textureAtlas3 = null;
		}

		if (terraformLevelsAtlas != null)
		{
			terraformLevelsAtlas = null;
		}

		if (textures != null)
		{
			foreach (Texture2D t in textures)
			{
				Object.DestroyImmediate(t);
			}
		}
	}

	public static Texture2D LoadTextureAtlasFromDisk()
	{
		Texture2D myTestTexture = null;
		return myTestTexture;
	}

	/// <summary>
	/// Coordinates outside w by h are skipped, so callers may pass a range padded past the edges.
	/// </summary>
	void UpdatePDCache(Terrain ter, int jstart, int jend, int istart, int iend)
	{
		if (cachedPD == null)
		{
			cachedPD = new Terrain.PixelData[GameSpace.GAMESPACE_WIDTH * 8 * GameSpace.GAMESPACE_HEIGHT * 8];
		}

		for (int j = jstart; j < jend; ++j)
		{
			if (j > -1 && j < h)
			{
				for (int i = istart; i < iend; ++i)
				{
					if (i > -1 && i < w)
					{
						ter.GetPixelData(i, j, out cachedPD[i + j * w]);
					}
				}
			}
		}
	}
	public IEnumerator GenerateImage(Terrain ter, int editCellX, int editCellY, int brushSize, bool forceYield, bool deferApply = false)
	{
		int CS = 8;
		clearedColors = new Color[1024 * CS * CS];
		for (int i = 0; i < clearedColors.Length; i++)
		{
			clearedColors[i] = new Color(0, 0, 0, 0);
		}

		int metaTextureWidth = GameSpace.GAMESPACE_WIDTH * CS;
		int metaTextureHeight = GameSpace.GAMESPACE_HEIGHT * CS;
		int sectionWidth = 32 * CS;
		int sectionHeight = 32 * CS;

		// The renderers' own textures are reused across deferred calls, so several edits can draw
		// before a single Apply.
		if (deferApply)
		{
			if (deferredTextures == null)
			{
				deferredTextures = new Texture2D[horizontalSections * verticalSections];
				for (int i = 0; i < deferredTextures.Length; ++i)
				{
					deferredTextures[i] = GameSpace.instance.terrain.sections[i].renderer.material.mainTexture as Texture2D;
				}
			}

			textures = deferredTextures;
		}
		else
		{
			textures = new Texture2D[horizontalSections * verticalSections];

			// A full render allocates fresh clear textures and destroys the old ones, then
			// collects memory.
			if (editCellX == -1)
			{
				for (int i = 0; i < textures.Length; ++i)
				{
					Texture2D t = new Texture2D(sectionWidth, sectionHeight, TextureFormat.ARGB32, false);
					t.wrapMode = TextureWrapMode.Clamp;
					t.filterMode = FilterMode.Point;
					textures[i] = t;
					ClearTexture(t);

					if (GameSpace.instance.terrain.sections[i].renderer.material.mainTexture != null)
					{
						Object.DestroyImmediate(GameSpace.instance.terrain.sections[i].renderer.material.mainTexture);
					}
				}

				System.GC.Collect();
				Resources.UnloadUnusedAssets();
			}
			else
			{
				for (int i = 0; i < textures.Length; ++i)
				{
					textures[i] = GameSpace.instance.terrain.sections[i].renderer.material.mainTexture as Texture2D;
				}
			}
		}

		// Atlases load once and stay cached; the first is also bound to a UI texture.
		if (textureAtlas == null)
        {
				textureAtlas = (Texture2D)Resources.Load("atlas-64textures");
				
				GameObject tta1go = UberFind.Find("UI Root (2D)", "TTA1DynamicBackground");
				UITexture tta1t = tta1go.GetComponent<UITexture>();
				tta1t.material = new Material(Shader.Find("Unlit/Transparent Colored"));
				tta1t.material.mainTexture = textureAtlas;
        }
		
		if (textureAtlas2 == null)
		{
			textureAtlas2 = (Texture2D)Resources.Load("atlas2-64textures");
		}
		
		if (textureAtlas3 == null)
		{
			textureAtlas3 = (Texture2D)Resources.Load("atlas3-16textures");
		}
		
		
		if (terraformLevelsAtlas == null)
		{
			terraformLevelsAtlas = (Texture2D)Resources.Load("terraformlevels");
		}

		int jstart, jend, istart, iend;
		
		if (editCellX == -1)
		{
			jstart = 0;
			jend = metaTextureHeight;
			istart = 0;
			iend = metaTextureWidth;
			
			UpdatePDCache(ter, jstart, jend, istart, iend);
		}
		else
		{
			// Example: cell 10 with brushSize 2 becomes 3, giving columns 8 to 12, which is pixels
			// 64 to 103. Rows are flipped so that cell y covers pixels metaTextureHeight - (y+1)*8
			// up to metaTextureHeight - y*8.
			brushSize++;

			int left = editCellX - (brushSize - 1);
			int right = editCellX + brushSize;
			int top = editCellY - (brushSize - 1);
			int bottom = editCellY + brushSize;

			if (left < 0)
			{
				left = 0;
			}

			if (right >= GameSpace.GAMESPACE_WIDTH)
			{
				right = GameSpace.GAMESPACE_WIDTH;
			}

			if (top < 0)
			{
				top = 0;
			}

			if (bottom >= GameSpace.GAMESPACE_HEIGHT)
			{
				bottom = GameSpace.GAMESPACE_HEIGHT - 1;
			}

			jstart = metaTextureHeight - bottom * CS - CS;
			jend = metaTextureHeight - top * CS;
			istart = left * CS;
			iend = right * CS;
			
			// Padded by one cell on each side, so the 3-pixel reach of BevelAndGlow reads fresh
			// heights around the edit.
			UpdatePDCache(ter, jstart - CS, jend + CS, istart - CS, iend + CS);
		}

		bool[] dirty = new bool[textures.Length];

		for (int j = jstart; j < jend; ++j)
		{
			// Edit renders yield only when forceYield is set.
			if (forceYield || editCellX == -1)
			{
				if (j % 24 == 0)
				{
					renderPercentageDone = (((float)(j - jstart)) / ((float)(jend - jstart)) * 100.0f);
					yield return 0;
				}
			}

			for (int i = istart; i < iend; ++i)
			{
				// Example: pixel (300, 10) falls in section x 1, y 0, which is index 1 when
				// horizontalSections is 1 or more.
				int subQuadX = i / sectionWidth;
				int subQuadY = j / sectionHeight;
				int subQuadIndex = subQuadX + subQuadY * horizontalSections;
				dirty[subQuadIndex] = true;
				Texture2D t = textures[subQuadIndex];

				Terrain.PixelData pd = cachedPD[i + j * w];
				int cellTexture = pd.cellTexture;
				int terraformLevel = pd.terraformLevel;
				
				Color srcPixel;
				
				// A cell height of 500 gives a fully transparent pixel.
				if (pd.cellHeight == 500)
				{
					srcPixel = new Color(0, 0, 0, 0);
				}
				else
				{
					int baseX, baseY;

					// The first two atlases hold 8 tiles per row and the third holds 4. Example:
					// texture 70 gives offset 6 in atlas2, so baseX = 1536 and baseY = 0. The tile
					// repeats every 256 pixels.
					if (cellTexture < 64)
					{
						baseX = (cellTexture % 8) * 256;
						baseY = (cellTexture / 8) * 256;
						srcPixel = textureAtlas.GetPixel(baseX + (i % 256), baseY + (j % 256));
					}
					else if (cellTexture < 128)
					{
						baseX = ((cellTexture - 64) % 8) * 256;
						baseY = ((cellTexture - 64) / 8) * 256;
						srcPixel = textureAtlas2.GetPixel(baseX + (i % 256), baseY + (j % 256));
					}
					else
					{
						baseX = ((cellTexture - 128) % 4) * 256;
						baseY = ((cellTexture - 128) / 4) * 256;
						srcPixel = textureAtlas3.GetPixel(baseX + (i % 256), baseY + (j % 256));
					}

					// A brightness of 50 leaves the pixel unchanged, 25 halves it and 100 turns it
					// fully white.
					ColorTransformPixel(ref srcPixel, pd.cellBrightness / 50.0f);
				}

				BevelAndGlow(ter, ref srcPixel, i, j);

				// Terraform tiles are 8x8 and laid out side by side; their transparent pixels keep
				// the terrain color.
				if (terraformLevel != -1)
				{
					Color tmp = terraformLevelsAtlas.GetPixel((terraformLevel * 8) + i % 8, j % 8);
					if (tmp.a != 0)
					{
						srcPixel = tmp;
					}
				}

				t.SetPixel(i - (subQuadX * sectionWidth), j - (subQuadY * sectionHeight), srcPixel);
			}
		}

		// Clean sections are nulled so that callers see only the textures that changed.
		if (!deferApply)
		{
			for (int i = 0; i < dirty.Length; ++i)
			{
				if (dirty[i])
				{
					Texture2D t = textures[i];
					t.Apply(false);
				}
				else
				{
					textures[i] = null;
				}
			}
		}
		else
		{
			if (deferredDirty == null)
			{
				deferredDirty = new bool[dirty.Length];
			}
			for (int i = 0; i < dirty.Length; ++i)
			{
				if (dirty[i])
				{
					deferredDirty[i] = true;
				}
			}
		}

		imageAvailable = true;
	}

	public void ApplyDeferredDirty()
	{
		if (deferredDirty != null)
		{
			for (int i = 0; i < deferredDirty.Length; ++i)
			{
				if (deferredDirty[i])
				{
					Texture2D t = deferredTextures[i];
					t.Apply(false);
				}
				else
				{
					deferredTextures[i] = null;
				}
			}

			deferredDirty = null;
			deferredTextures = null;
		}
	}

	/// <summary>
	/// Multipliers above 1 blend toward white by the excess, so 1.5 turns 0.4 into 0.7; lower
	/// values scale the channels down. Alpha is kept.
	/// </summary>
	public static void ColorTransformPixel(ref Color c, float multiplier)
	{
		float rr, gg, bb;

		if (multiplier > 1.0f)
		{
			float f = multiplier - 1.0f;
			rr = c.r + (1.0f - c.r) * f;
			gg = c.g + (1.0f - c.g) * f;
			bb = c.b + (1.0f - c.b) * f;

			if (rr > 1.0f) rr = 1.0f;
			if (gg > 1.0f) gg = 1.0f;
			if (bb > 1.0f) bb = 1.0f;
		}
		else
		{
			rr = c.r * multiplier;
			if (rr > 1.0f) rr = 1.0f;
			gg = c.g * multiplier;
			if (gg > 1.0f) gg = 1.0f;
			bb = c.b * multiplier;
			if (bb > 1.0f) bb = 1.0f;
		}

		c.r = rr;
		c.g = gg;
		c.b = bb;
	}

	/// <summary>
	/// Returns -1 outside the image so BevelAndGlow skips those neighbors.
	/// </summary>
	int GetCachedHeight(int i, int j)
	{
		if (i < 0 || j < 0 || i >= w || j >= h)
		{
			return -1;
		}
		else
		{
			return cachedPD[i + j * w].cellHeight;
		}
	}

	/// <summary>
	/// Compares the pixel's height with its 7x7 neighbors; a neighbor of 500 counts as -1. Glow and
	/// bevel each become 1 - sum/32 and 1 - sum/25, clamped at 0, so a glow sum of 8 gives 0.75.
	/// </summary>
	void BevelAndGlow(Terrain ter, ref Color srcPixel, int i, int j)
	{
		int cellHeight = cachedPD[i + j * w].cellHeight;
		int glow = 0;
		int bevel = 0;

		for (int filterY = 0; filterY < 7; ++filterY)
		{
			for (int filterX = 0; filterX < 7; ++filterX)
			{
				int filterHeight = GetCachedHeight(i - 3 + filterX, j - 3 + filterY);

				if (filterHeight < 0)
				{
					continue;
				}
				else
				{
					if (filterHeight == 500)
					{
						filterHeight = -1;
					}

					int diff = filterHeight - cellHeight;

					if (diff > 0)
					{
						glow += glowFilter[filterX, filterY];
					}
					else if (diff < 0)
					{
						bevel += bevelFilter[filterX, filterY];
					}
				}
			}
		}

		float glowMultiplier = 1.0f;
		float bevelMultiplier = 1.0f;

		if (glow != 0)
		{
			glowMultiplier = 1.0f - (float)glow / 32.0f;

			if (glowMultiplier < 0.000f) glowMultiplier = 0.0f;
		}

		if (bevel != 0)
		{
			bevelMultiplier = 1.0f - (float)bevel / 25.0f;

			if (bevelMultiplier < 0.000f) bevelMultiplier = 0.0f;
		}

		if (glowMultiplier != 1.0f || bevelMultiplier != 1.0f)
		{
			ColorTransformPixel(ref srcPixel, glowMultiplier * bevelMultiplier);
		}
	}
}
