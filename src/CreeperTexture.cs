/*
 * Fills a 1024 by 1024 point-filtered texture with 8-pixel tiles drawn at eight alpha levels for
 * the Creeper, CreeperT, AntiCreeper, AntiCreeperT and Power types. CreateTextures sets shared
 * static state before each of nine 64-pixel-wide blocks: primary and secondary type, column
 * offset, base colors and line color mode. It then runs DrawCells0 to DrawCells4 in that order.
 * Those methods read the state through GetColorFromLevel, GetOtherColorFromLevel and GetLineColor,
 * so the state must be set before each block's draws. The five methods stack their tile groups
 * from row 0 up to row 687.
 */
using UnityEngine;

public class CreeperTexture {
	
	/// <summary>
	/// Tile width and height in pixels. The block offsets in CreateTextures are hard-coded 64
	/// apart, which fits eight level columns only while this is 8, while every row offset in the
	/// DrawCells methods scales with it.
	/// </summary>
	public static int CELL_SIZE = 8;
	
	public const int TEXTURE_WIDTH = 1024;
	public const int TEXTURE_HEIGHT = 1024;
	/// <summary>
	/// Alpha per level for Creeper, read through GetColorFromLevel and GetOtherColorFromLevel;
	/// valid levels are 0 to 15, and the drawing loops use only 0 to 7.
	/// </summary>
	private static float[] creeperAlphas = {
		0.4f, 
		0.52f,
		0.62f,
		0.71f,	
		0.79f,
		0.86f,
		0.92f,	
		1.00f, 
		1.00f,
		1.00f, 
		1.00f,
		1.00f, 
		1.00f, 
		1.00f, 
		1.00f, 
		1.00f 
	};		
	
	/// <summary>
	/// CreeperT alphas, roughly half the Creeper values.
	/// </summary>
	private static float[] creeperTAlphas = {
		0.2f, 
		0.26f,
		0.31f,
		0.35f,	
		0.40f,
		0.43f,
		0.46f,	
		0.50f, 
		0.50f,
		0.50f, 
		0.50f,
		0.50f, 
		0.50f, 
		0.50f, 
		0.50f, 
		0.50f 
	};		
	
	/// <summary>
	/// AntiCreeper alphas, which level off at 0.72 instead of 1.
	/// </summary>
	private static float[] ACAlphas = {
		0.35f,	
		0.45f,	
		0.52f,	
		0.56f,	
		0.60f,	
		0.64f,	
		0.68f,	
		0.72f, 
		0.72f,
		0.72f, 
		0.72f,
		0.72f, 
		0.72f, 
		0.72f, 
		0.72f, 
		0.72f, 
	};		
	
	/// <summary>
	/// AntiCreeperT alphas, half the AntiCreeper values.
	/// </summary>
	private static float[] ACTAlphas = {
		0.170f,	
		0.220f,	
		0.260f,	
		0.28f,	
		0.300f,	
		0.32f,	
		0.34f,	
		0.36f, 
		0.36f,
		0.36f, 
		0.36f,
		0.36f, 
		0.36f, 
		0.36f, 
		0.36f, 
		0.36f, 
	};		
	
	/// <summary>
	/// Power alphas; level 0 is fainter than Creeper's, and the table reaches 1 at level 7.
	/// </summary>
	private static float[] powerAlphas = {
		0.20f, 
		0.42f,
		0.52f,
		0.61f,
		0.69f,
		0.76f,
		0.82f,
		1.00f, 
		1.00f,
		1.00f, 
		1.00f,
		1.00f, 
		1.00f, 
		1.00f, 
		1.00f, 
		1.00f 
	};		
	
	/// <summary>
	/// Grey value indexed by GetLineColor's grade; the callers pass grades 0 to 4, so grade 0 is
	/// black and grade 4 is 0.7 grey.
	/// </summary>
	private static float[] gradeColor = {0, 0.15f, 0.20f, 0.50f, 0.7f};

	/// <summary>
	/// Primary color, read by GetColorFromLevel and overwritten by CreateTextures before each
	/// block.
	/// </summary>
	private static float baseRed;
	private static float baseGreen;
	private static float baseBlue;
	/// <summary>
	/// Secondary color, read by GetOtherColorFromLevel; only blocks with a secondary type set it,
	/// so other blocks leave the previous values in place.
	/// </summary>
	private static float baseOtherRed;
	private static float baseOtherGreen;
	private static float baseOtherBlue;
	public const int PAD = 0;
	
	private const int LEVELS = 8;
	
		
	/// <summary>
	/// Creeper type
	/// </summary>
	private enum CreeperType { None, Creeper, CreeperT, AntiCreeper, AntiCreeperT, Power };
	
	/// <summary>
	/// Left x of the block being drawn; level i occupies columns typeOffset + i * CELL_SIZE onward.
	/// </summary>
	private static int typeOffset;
	
	/// <summary>
	/// When true, GetLineColor returns fixedLineColor instead of a grey from gradeColor.
	/// </summary>
	private static bool specifiedLineColor;
	
	private static Color fixedLineColor;
	
	private static CreeperType primaryType;
	
	/// <summary>
	/// Type whose table colors tile backgrounds when a DrawCells method gets other set to true;
	/// None yields alpha 0.
	/// </summary>
	private static CreeperType secondaryType;


	/// <summary>
	/// The first color is used for Creeper and CreeperT blocks and the second for AntiCreeper and
	/// AntiCreeperT blocks, while the Power block uses a fixed green. Blocks with a secondary type
	/// pass true to DrawCells2 to DrawCells4, so those tiles get backgrounds in the other type's
	/// color.
	/// </summary>
	public static Texture2D CreateTextures(float cr, float cg, float cb,
										   float acr, float acg, float acb) {
		Texture2D txt; 

		
		txt = new Texture2D(TEXTURE_WIDTH, TEXTURE_HEIGHT, TextureFormat.ARGB32, false);
		
		// Point filtering and clamping stop samples from blending neighbouring tiles or wrapping
		// to the opposite edge; the texture has no mip chain.
		txt.anisoLevel = 0;
		txt.wrapMode = TextureWrapMode.Clamp;
		txt.filterMode = FilterMode.Point;
		
		// SetPixels reads this array row by row, so index y * TEXTURE_WIDTH + x is pixel (x, y).
		Color[] data = new Color[TEXTURE_WIDTH * TEXTURE_HEIGHT];
		
		// clear the texture
		for (int ix = 0; ix < data.Length; ix++) {
			// Pixels that no block reaches, from x 576 or y 688 on, keep this transparent value.
			data [ix] = new Color (0, 0, 0, 0);
		}
		
		float realRed = cr;
		float realGreen = cg;
		float realBlue = cb;

		float otherRealRed = acr;
		float otherRealGreen = acg;
		float otherRealBlue = acb;
		
		// first block
		primaryType = CreeperType.Creeper;
		secondaryType = CreeperType.None;
		typeOffset = 0;
		specifiedLineColor = false;
		
		baseRed = realRed;
		baseGreen = realGreen;
		baseBlue = realBlue;
		
		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data);
		DrawCells3 (data);
		DrawCells4 (data);
		
		// second block
		primaryType = CreeperType.Creeper;
		secondaryType = CreeperType.AntiCreeper;
		// Same foreground as the first block, but the last three tile groups get AntiCreeper
		// backgrounds in the second color.
		typeOffset = 64;
		specifiedLineColor = false;
		
		baseRed = realRed;
		baseGreen = realGreen;
		baseBlue = realBlue;
		
		baseOtherRed = otherRealRed;
		baseOtherGreen = otherRealGreen;
		baseOtherBlue = otherRealBlue;

		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data, true);
		DrawCells3 (data, true);
		DrawCells4 (data, true);
		
		// third block
		primaryType = CreeperType.AntiCreeper;
		secondaryType = CreeperType.None;
		typeOffset = 128;
		// Anti-creeper blocks outline every tile in a fixed light grey at half alpha instead of
		// graded greys.
		specifiedLineColor = true;
		fixedLineColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
		
		baseRed = otherRealRed;
		baseGreen = otherRealGreen;
		baseBlue = otherRealBlue;

		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data);
		DrawCells3 (data);
		DrawCells4 (data);
		
		// forth block
		primaryType = CreeperType.AntiCreeper;
		secondaryType = CreeperType.Creeper;
		typeOffset = 192;
		specifiedLineColor = true;
		fixedLineColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
		
		baseRed = otherRealRed;
		baseGreen = otherRealGreen;
		baseBlue = otherRealBlue;

		baseOtherRed = realRed;
		baseOtherGreen = realGreen;
		baseOtherBlue = realBlue;
		
		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data, true);
		DrawCells3 (data, true);
		DrawCells4 (data, true);
		
		
		// fifth block
		primaryType = CreeperType.CreeperT;
		secondaryType = CreeperType.None;
		// The T-variant blocks repeat the first four layouts from x 256 with their half-strength
		// alpha tables.
		typeOffset = 256;
		specifiedLineColor = false;
		
		baseRed = realRed;
		baseGreen = realGreen;
		baseBlue = realBlue;
		
		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data);
		DrawCells3 (data);
		DrawCells4 (data);
		
		
		// sixth block
		primaryType = CreeperType.CreeperT;
		secondaryType = CreeperType.AntiCreeperT;
		typeOffset = 320;
		specifiedLineColor = false;
		
		baseRed = realRed;
		baseGreen = realGreen;
		baseBlue = realBlue;

		baseOtherRed = otherRealRed;
		baseOtherGreen = otherRealGreen;
		baseOtherBlue = otherRealBlue;
				
		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data, true);
		DrawCells3 (data, true);
		DrawCells4 (data, true);
		
		
		// seventh block
		primaryType = CreeperType.AntiCreeperT;
		secondaryType = CreeperType.None;
		typeOffset = 384;
		// For AntiCreeperT, GetLineColor halves this alpha again, to 0.25.
		specifiedLineColor = true;
		fixedLineColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
		
		baseRed = otherRealRed;
		baseGreen = otherRealGreen;
		baseBlue = otherRealBlue;

		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data);
		DrawCells3 (data);
		DrawCells4 (data);
		
		// 8th block
		primaryType = CreeperType.AntiCreeperT;
		secondaryType = CreeperType.CreeperT;
		typeOffset = 448;
		specifiedLineColor = true;
		fixedLineColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
		
		baseRed = otherRealRed;
		baseGreen = otherRealGreen;
		baseBlue = otherRealBlue;

		baseOtherRed = realRed;
		baseOtherGreen = realGreen;
		baseOtherBlue = realBlue;

		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data, true);
		DrawCells3 (data, true);
		DrawCells4 (data, true);
		
		// 9th block
		primaryType = CreeperType.Power;
		secondaryType = CreeperType.None;
		typeOffset = 512;
		specifiedLineColor = true;
		fixedLineColor = new Color(0.0f, 0.1f, 0.0f, 0.5f);
		
		baseRed = 0;
		baseGreen = 0.8f;
		baseBlue = 0;
		
		DrawCells0 (data);
		DrawCells1 (data);
		DrawCells2 (data);
		DrawCells3 (data);
		DrawCells4 (data);
		
		// The array is copied in and uploaded here; nothing drawn after this reaches the returned
		// texture.
		txt.SetPixels(data);
		txt.Apply();

		// These values stay in the static fields after return, and primaryType is still Power, so
		// a later public GetColorFromLevel call returns this blue with Power alphas.
		baseRed = 0.15f;
		baseGreen = 0.2f;
		baseBlue = 1.0f;

		return txt;
	}

	/// <summary>
	/// Row 0 holds one plain tile per level with no outline; for example, typeOffset 128 and level
	/// 3 put the tile at x 152.
	/// </summary>
	private static void DrawCells0(Color[] data) {

		int yOffset = 0;
		for (int i = 0; i < LEVELS; i++) {
			Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset, CELL_SIZE, CELL_SIZE,
			               GetColorFromLevel (i));		
		}

	}

	/// <summary>
	/// Rows 8 to 39 hold, for each level, a stack of four plain tiles that each get one edge line.
	/// The top edge at y 8 uses grade 0, the right edge x+7 in row 16 uses grade 2, the bottom edge
	/// y 31 uses grade 4, and the left edge in row 32 uses grade 2.
	/// </summary>
	private static void DrawCells1(Color[] data) {

		int yOffset = CELL_SIZE;
		for (int i = 0; i < LEVELS; i++) {
			Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset, CELL_SIZE, CELL_SIZE,
			               GetColorFromLevel (i));
			
			Raster.DrawLine (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset,
			 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, yOffset, GetLineColor(0,i));
			
			// verticals
			Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE, CELL_SIZE, CELL_SIZE,
			               GetColorFromLevel (i));
			Raster.DrawLine (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE + CELL_SIZE - 1, yOffset + CELL_SIZE,
			 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, yOffset + CELL_SIZE - 1 + CELL_SIZE, GetLineColor(2, i));
			
			// horizontals
			Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE * 2, CELL_SIZE,
			               CELL_SIZE, GetColorFromLevel (i));
			Raster.DrawLine (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE - 1 + CELL_SIZE * 2,
			 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, yOffset + CELL_SIZE - 1 + CELL_SIZE * 2, GetLineColor(4, i));
			
			// verticals
			Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE * 3, CELL_SIZE, CELL_SIZE,
			               GetColorFromLevel (i));
			Raster.DrawLine (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE * 3,
					 typeOffset + i * CELL_SIZE, yOffset + CELL_SIZE - 1 + CELL_SIZE * 3, GetLineColor(2, i));
		}	
	}

	/// <summary>
	/// Draws four 72-pixel bands from y 40, one per orientation j passed to
	/// Raster.DrawFilledTriangle. Within a band, row k+1 holds background level k and column i
	/// holds foreground level i, a 9 by 8 grid. Row k = -1 skips the background fill, leaving
	/// cleared pixels behind the shape.
	/// </summary>
	private static void DrawCells2(Color[] data, bool other = false) {

		for (int j = 0; j < 4; j++) {
			// Example: j = 2 gives 40 + 144 = 184, so that band covers y 184 to 255.
			int yOffset = CELL_SIZE + 4 * CELL_SIZE + j * 9 * CELL_SIZE;
			for (int k = -1; k < LEVELS; k++) {
				int realY = yOffset + (k+1) * CELL_SIZE;
				for (int i = 0; i < LEVELS; i++) {
					// The background is written first so that the triangle and line calls come
					// after it.
					if (k >= 0) {
						if (other) {
							// With other set, only the background switches to the secondary type's
							// table and color; the triangle keeps the primary one.
							Raster.FillRect(data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE, GetOtherColorFromLevel(k));
						} else {
							Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE,
							                 GetColorFromLevel (k));
						}
					}
					Raster.DrawFilledTriangle (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, j, 
					                      GetColorFromLevel (i));
					
					// One full diagonal per tile: j 0 and 2 run from (x, y+7) to (x+7, y), and j 1
					// and 3 from (x, y) to (x+7, y+7). Grade 3 is 0.5 grey and grade 1 is 0.15.
					if (j == 0) {
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY + CELL_SIZE - 1,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY, GetLineColor(3, i));
					} else if (j == 1) {
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE - 1, GetLineColor(3, i));
					} else if (j == 2) {
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY + CELL_SIZE - 1,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY, GetLineColor(1, i));
					} else {
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE - 1, GetLineColor(1, i));		
					}
				}
			}
		}
		
	}
	
	private static void DrawCells3(Color[] data, bool other = false) {

		for (int j = 0; j < 4; j++) {
			// These bands start at y 328, right after DrawCells2's four bands (40 + 4 * 72).
			int yOffset = CELL_SIZE + 4 * CELL_SIZE + 4 * 9 * CELL_SIZE + j * 9 * CELL_SIZE;
			for (int k = -1; k < LEVELS; k++) {
				int realY = yOffset + (k+1) * CELL_SIZE;
				for (int i = 0; i < LEVELS; i++) {
					if (k>=0) {
						if (other) {
							Raster.FillRect(data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE, GetOtherColorFromLevel(k));
						} else {
							Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE,
							                 GetColorFromLevel (k));
						}
					}
					
					Raster.DrawFilledEqTriangle (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, j, 
					                      GetColorFromLevel (i));
					
					// Each orientation draws two sloped sides that meet at the middle of one tile
					// side. Here they run from (x, y) and (x+7, y) to (x+3, y+7) and (x+4, y+7),
					// since CELL_SIZE/2 is 4.
					if (j == 0) {
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY,
						 typeOffset + i * CELL_SIZE + CELL_SIZE/2 - 1, realY + CELL_SIZE-1, GetLineColor(3, i));
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY,
						 typeOffset + i * CELL_SIZE + CELL_SIZE/2, realY + CELL_SIZE-1, GetLineColor(3, i));
					} else if (j == 1) {
						// The apex sits on column x, at rows y+3 and y+4.
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY,
						 typeOffset + i * CELL_SIZE, realY + CELL_SIZE/2 - 1, GetLineColor(1, i));
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE-1,
						 typeOffset + i * CELL_SIZE, realY + CELL_SIZE/2, GetLineColor(3, i));
					} else if (j == 2) {
						// The apex sits on row y, at columns x+3 and x+4.
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY + CELL_SIZE-1,
						 typeOffset + i * CELL_SIZE + CELL_SIZE/2 - 1, realY, GetLineColor(1, i));
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE-1,
						 typeOffset + i * CELL_SIZE + CELL_SIZE/2, realY, GetLineColor(1, i));
					} else  {
						// The apex sits on column x+7, at rows y+3 and y+4.
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE/2 - 1, GetLineColor(1, i));
						Raster.DrawLine (data,TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY + CELL_SIZE -1,
						 typeOffset + i * CELL_SIZE + CELL_SIZE - 1, realY + CELL_SIZE/2, GetLineColor(3, i));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// One band at y 616 to 687 with the same 9 by 8 background and foreground grid, each tile
	/// passed to Raster.DrawDiamond with no outline.
	/// </summary>
	private static void DrawCells4(Color[] data, bool other = false) {
		
		int yOffset = CELL_SIZE + 4 * CELL_SIZE + 36 * CELL_SIZE +
					  36 * CELL_SIZE;
		for (int k = -1; k < LEVELS; k++) {
			int realY = yOffset + (k+1) * CELL_SIZE;
			for (int i = 0; i < LEVELS; i++) {
				if (k >= 0) {
					if (other) {
						Raster.FillRect(data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE, GetOtherColorFromLevel(k));
					} else {
						Raster.FillRect (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, CELL_SIZE, CELL_SIZE,
						                 GetColorFromLevel (k));
					} 
				}
				
				Raster.DrawDiamond (data, TEXTURE_WIDTH, typeOffset + i * CELL_SIZE, realY, 4, CELL_SIZE,
				                      GetColorFromLevel (i));
			}
		}
	}
	
	/// <summary>
	/// Combines the primary base color with the alpha at index level of primaryType's table.
	/// Negative levels give transparent black, and None gives alpha 0; for example, Creeper at
	/// level 3 gives (baseRed, baseGreen, baseBlue, 0.71).
	/// </summary>
	public static Color GetColorFromLevel(int level) {
		if (level < 0) {
			return new Color(0,0,0,0);
		}
		
		
		float alpha;		
		if (primaryType == CreeperType.Creeper) {
			alpha = creeperAlphas[level];
		} else if (primaryType == CreeperType.CreeperT) {
			alpha = creeperTAlphas[level];
		} else if (primaryType == CreeperType.AntiCreeper) {
			alpha = ACAlphas[level];
		} else if (primaryType == CreeperType.AntiCreeperT) {
			alpha = ACTAlphas[level];
		} else if (primaryType == CreeperType.Power) {
			alpha = powerAlphas[level];
		} else {
			alpha = 0;
		}
		return new Color (baseRed, baseGreen, baseBlue, alpha);		
	}

	/// <summary>
	/// Counterpart driven by secondaryType and the baseOther fields; CreateTextures uses it only
	/// for tile backgrounds when other is true.
	/// </summary>
	public static Color GetOtherColorFromLevel(int level) {
		if (level < 0) {
			return new Color(0,0,0,0);
		}


		float alpha;		
		if (secondaryType == CreeperType.Creeper) {
			alpha = creeperAlphas[level];
		} else if (secondaryType == CreeperType.CreeperT) {
			alpha = creeperTAlphas[level];
		} else if (secondaryType == CreeperType.AntiCreeper) {
			alpha = ACAlphas[level];
		} else if (secondaryType == CreeperType.AntiCreeperT) {
			alpha = ACTAlphas[level];
		} else if (secondaryType == CreeperType.Power) {
			alpha = powerAlphas[level];
		} else {
			alpha = 0;
		}
		return new Color (baseOtherRed, baseOtherGreen, baseOtherBlue, alpha);		
	}
	
	
	/// <summary>
	/// With specifiedLineColor set, returns fixedLineColor, halving its alpha only for
	/// AntiCreeperT. Otherwise returns the gradeColor grey for grade (0 to 4), opaque except for
	/// CreeperT at 0.5; for example, grade 3 for Creeper gives (0.5, 0.5, 0.5, 1).
	/// </summary>
	private static Color GetLineColor(int grade, int level) {
		if (specifiedLineColor) {
			if (primaryType == CreeperType.AntiCreeper ||
			    primaryType == CreeperType.AntiCreeperT) {
				if (primaryType == CreeperType.AntiCreeperT) {
					return new Color(fixedLineColor.r, fixedLineColor.g, fixedLineColor.b, fixedLineColor.a / 2.0f);
				} else {
					return (fixedLineColor);
				}
			} else {
				return (fixedLineColor);
			}
		}
		
		float alpha = 1.0f;
		if (primaryType == CreeperType.CreeperT) {
			alpha = 0.5f;
		} 
		return new Color(gradeColor[grade], gradeColor[grade], gradeColor[grade], alpha);
	}
}
