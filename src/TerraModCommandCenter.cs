/*
 * Turns mouse and key input into terrain edits on the GameSpace grid. On each call,
 * HandleInteraction reads the pickup key and both mouse buttons, setting or clearing the left and
 * right drag flags. When the cursor enters a new cell inside the grid, it paints under the brush
 * if a button is held and redraws the crosshair overlay. DrawTerraMod writes the brush height, or
 * -1 for the right button, into terraformLevels, then asks the terrain to re-render that area. The
 * drag flags persist between calls until a button release or OnCancel clears them.
 */
using UnityEngine;

public class TerraModCommandCenter
{
	public enum BrushShape
	{
		ROUND,
		SQUARE,
	}

	public int brushTexture;
	/// <summary>
	/// The brush covers a square of 2*brushSize-1 cells per side, centred on the cursor cell, so 1
	/// means only that cell.
	/// </summary>
	public int brushSize = 2;		// in cell radius
	public BrushShape brushShape = BrushShape.SQUARE;
	public int brushTerrainHeight = 4;

	private int updateCount;
	private bool mouseDown;
	private bool rightMouseDown;
	
	/// <summary>
	/// Starts outside the grid, so the first cell inside the grid always counts as a move.
	/// </summary>
	private Vector2 lastMouseMoveGameSpaceCoords = new Vector2 (-1, -1);

    public void HandleInteraction ()
    {
		updateCount ++;

		// ---------

		bool pickupTerrain = InputManager.GetKeyDown ("SetBrushToTerrain");
		if (pickupTerrain)
			PickupTerrain ();

		// ---------

		if (Input.GetMouseButtonDown (0))
		{
			if (! GameSpace.instance.commandCenter.IsOverMenu (Input.mousePosition.x, Input.mousePosition.y))		// IsOverMenu also stops processing if on menu screen
				OnMyMouseDown ();
		}
		
		// The release is handled even over a menu, so a drag that ends on a menu still stops
		// painting.
		if (Input.GetMouseButtonUp (0))
		{
			OnMyMouseUp ();
		}
		
		if (Input.GetMouseButtonDown (1))
		{
			if (! GameSpace.instance.commandCenter.IsOverMenu (Input.mousePosition.x, Input.mousePosition.y))		// IsOverMenu also stops processing if on menu screen
				OnMyRightMouseDown ();
		}
		
		if (Input.GetMouseButtonUp (1))
		{
			OnMyRightMouseUp ();
		}
		
		// ---------
		
		Vector3 mouseWorldSpace = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		
		if (! GameSpace.instance.commandCenter.IsOverMenu (Input.mousePosition.x, Input.mousePosition.y))		// IsOverMenu also stops processing if on menu screen
		{
			Vector2 gameSpaceCoords = new Vector2 (GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x), GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y));
			// Move events fire only for cells inside the grid and only once per cell, so holding
			// the cursor still does not repaint the same cells every frame.
			if (gameSpaceCoords.x >= 0 && gameSpaceCoords.y >= 0 && gameSpaceCoords.x < GameSpace.GAMESPACE_WIDTH && gameSpaceCoords.y < GameSpace.GAMESPACE_HEIGHT &&
				gameSpaceCoords != lastMouseMoveGameSpaceCoords)
			{
				OnMouseMoveGameSpaceCell (gameSpaceCoords);
				lastMouseMoveGameSpaceCoords = new Vector2 (GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x), GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y));
			}
		}
    }

	/// <summary>
	/// Ends any left or right drag without waiting for a button release.
	/// </summary>
	public void OnCancel ()
	{
		this.mouseDown = false;
		this.rightMouseDown = false;
	}

	// ================

	private void OnMouseMoveGameSpaceCell (Vector2 gameSpaceCoords)
	{
		if (this.mouseDown)
		{
			DrawTerraMod ((int) gameSpaceCoords.x,(int) gameSpaceCoords.y, false);
		}
		else if (this.rightMouseDown)
		{
			DrawTerraMod ((int) gameSpaceCoords.x, (int) gameSpaceCoords.y, true);
		}
		
		// The crosshairs are redrawn on every cell change, whether or not a button is held.
		UpdateCrossHairs ();
	}
	
	private void OnMyMouseDown ()
	{
		Vector3 mouseWorldSpace = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		int mouseGameSpaceCellX = GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x);
		int mouseGameSpaceCellY = GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y);

		this.mouseDown = true;

		// Paints at once on press, and later cells come through the move path; a press outside the
		// grid is dropped inside DrawTerraMod.
		DrawTerraMod (mouseGameSpaceCellX, mouseGameSpaceCellY, false);
	}
	
	private void OnMyMouseUp ()
	{
		this.mouseDown = false;
	}
	
	private void OnMyRightMouseDown ()
	{
		Vector3 mouseWorldSpace = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		int mouseGameSpaceCellX = GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x);
		int mouseGameSpaceCellY = GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y);
		
		this.rightMouseDown = true;
		
		// The right button marks the brushed cells with -1 instead of a height.
		DrawTerraMod ((int) mouseGameSpaceCellX, (int) mouseGameSpaceCellY, true);
	}
	
	private void OnMyRightMouseUp ()
	{
		this.rightMouseDown = false;
	}
	
	// ==========
	
	private void PickupTerrain ()
	{
		Vector3 mouseWorldSpace = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		int mouseGameSpaceCellX = GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x);
		int mouseGameSpaceCellY = GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y);

		// A cursor outside the grid leaves the slider unchanged.
		if (mouseGameSpaceCellX < 0 || mouseGameSpaceCellX >= GameSpace.GAMESPACE_WIDTH ||
			mouseGameSpaceCellY < 0 || mouseGameSpaceCellY >= GameSpace.GAMESPACE_HEIGHT)
			return;

		// The grid is row-major, so the index is x + y * GAMESPACE_WIDTH.
		int terrainAtCell = GameSpace.instance.terrain.terrain [mouseGameSpaceCellX + mouseGameSpaceCellY * GameSpace.GAMESPACE_WIDTH];
		// The picked cell's value is divided by 9 before it is written to the slider.
		GameObject.Find ("TMTerrainHeightSlider").GetComponent<UISlider> ().sliderValue = ((float) terrainAtCell) / 9;
	}
	
	private void UpdateCrossHairs ()
	{
		VectorLine crossHairs = GameSpace.instance.terrain.crossHairs;
		VectorLine crossHairsBox = GameSpace.instance.terrain.crossHairsBox;
		Vector3 mouseWorldSpace = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		int mouseGameSpaceCellX = GameSpace.instance.GetGameSpaceX (mouseWorldSpace.x);
		int mouseGameSpaceCellY = GameSpace.instance.GetGameSpaceY (mouseWorldSpace.y);
		
		float mouseWorldSpaceX = GameSpace.instance.GetWorldX (mouseGameSpaceCellX);
		float mouseWorldSpaceY = GameSpace.instance.GetWorldY (mouseGameSpaceCellY);
		
		// Two pairs of long lines, 8 world units apart, bracket the cursor cell's column and row,
		// stretching 10000 units each way.
		crossHairs.points3 [0] = (Vector2) new Vector2 (mouseWorldSpaceX - 4, 10000);
		crossHairs.points3 [1] = (Vector2) new Vector2 (mouseWorldSpaceX - 4, -10000);
		crossHairs.points3 [2] = (Vector2) new Vector2 (mouseWorldSpaceX + 4, 10000);
		crossHairs.points3 [3] = (Vector2) new Vector2 (mouseWorldSpaceX + 4, -10000);
		crossHairs.points3 [4] = (Vector2) new Vector2 (-10000, mouseWorldSpaceY - 4);
		crossHairs.points3 [5] = (Vector2) new Vector2 (10000, mouseWorldSpaceY - 4);
		crossHairs.points3 [6] = (Vector2) new Vector2 (-10000, mouseWorldSpaceY + 4);
		crossHairs.points3 [7] = (Vector2) new Vector2 (10000, mouseWorldSpaceY + 4);

		int i;
		// Vertical box edges are 2*brushSize lines spaced 8 units apart; with brushSize 2 the x
		// offsets are -12, -4, 4 and 12 from the cell centre, bounding the 3-cell brush. On exit,
		// i equals brushSize*2, which the next loop uses as its write offset.
		for (i = 0; i < brushSize * 2; i ++)
		{
			float x = mouseWorldSpaceX - 4 - (brushSize - 1) * 8 + i * 8;
			float minY = mouseWorldSpaceY - 4 - (brushSize - 1) * 8;
			float maxY = mouseWorldSpaceY + 4 + (brushSize - 1) * 8;
			crossHairsBox.points3 [i * 2] = new Vector3 (x, minY);
			crossHairsBox.points3 [i * 2 + 1] = new Vector3 (x, maxY);
		}

		int j;
		for (j = 0; j < brushSize * 2; j ++)
		{
			float y = mouseWorldSpaceY - 4 - (brushSize - 1) * 8 + j * 8;
			float minX = mouseWorldSpaceX - 4 - (brushSize - 1) * 8;
			float maxX = mouseWorldSpaceX + 4 + (brushSize - 1) * 8;
			crossHairsBox.points3 [i * 2 + j * 2] = new Vector3 (minX, y);
			crossHairsBox.points3 [i * 2 + j * 2 + 1] = new Vector3 (maxX, y);
		}
		
		// Leftover points are moved far away, so segments left by a larger brush are not shown.
		for (int k = i * 2 + j * 2; k < crossHairsBox.points3.Length; k ++)
		{
			crossHairsBox.points3 [k] = new Vector3 (-10000, -1000);
		}

		crossHairs.Draw3D ();
		crossHairsBox.Draw3D ();
	}

	private void DrawTerraMod (int cellX, int cellY, bool erase)
	{
		// Only the centre cell has to be inside the grid; brush cells past the edge are skipped
		// one by one below.
		if (cellX >= 0 && cellX < GameSpace.GAMESPACE_WIDTH &&
			cellY >= 0 && cellY < GameSpace.GAMESPACE_HEIGHT)
		{
			for (int x = cellX - (brushSize - 1); x < cellX + brushSize; x ++)
			{
				for (int y = cellY - (brushSize - 1); y < cellY + brushSize; y ++)
				{
					if (x >= 0 && x < GameSpace.GAMESPACE_WIDTH &&
						y >= 0 && y < GameSpace.GAMESPACE_HEIGHT)
					{
						int dx = cellX - x;
						int dy = cellY - y;

						float magnitude = Mathf.Sqrt (dx * dx + dy * dy);
						
						// if the draw tool is round, check that pen is in the circle
						if ( brushShape == BrushShape.SQUARE ||    magnitude <= (brushSize-1))
						{
							// Erasing, or brushing a cell that already has the brush height, sets
							// the level to -1.
							if (erase || brushTerrainHeight == GameSpace.instance.terrain.terrain [x + y * GameSpace.GAMESPACE_WIDTH])
							{
								GameSpace.instance.terrain.terraformLevels [x + y * GameSpace.GAMESPACE_WIDTH] = - 1;
							}
							else if (GameSpace.instance.terrain.terrain [x + y * GameSpace.GAMESPACE_WIDTH] != brushTerrainHeight &&
										GameSpace.instance.terrain.terrain [x + y * GameSpace.GAMESPACE_WIDTH] != 500 && 
										GameSpace.instance.occupiedMap [x + y * GameSpace.GAMESPACE_WIDTH] == 0)
							{
								// Otherwise a height is set only where the current terrain is not
								// 500 and occupiedMap is 0 for that cell.
								GameSpace.instance.terrain.terraformLevels [x + y * GameSpace.GAMESPACE_WIDTH] = brushTerrainHeight;
							}
						}

					}	
				}
			}
			
			// Re-renders once per call, passing the centre and brush size rather than each changed
			// cell.
			GameSpace.instance.terrain.RenderTerrain (cellX,cellY, brushSize,false );
		}
	}
}
