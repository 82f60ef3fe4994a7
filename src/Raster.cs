/*
 * Static pixel-drawing helpers that write one Color into a flat row-major buffer, where pixel (x,
 * y) is at index x + y * dataWidth. Every routine only assigns array entries and does no clipping,
 * so callers must keep every touched pixel inside the buffer; the shape routines take a top-left
 * origin (cx, cy) and fill offsets from it.
 */
using UnityEngine;
using System;

public class Raster {
	public static void FillRect(Color[] data, int dataWidth, int x, int y, int w, int h, Color c) {
		// Fills rows y to y+h-1 and columns x to x+w-1; a zero or negative w or h draws nothing.
		for (int i = y; i < y + h; i++) {
			for (int j = x; j < x + w; j++) {
				data[j + i * dataWidth] = c;
			}
		}
	}

	public static void FillRect(Color[] data, int dataWidth, Rect r, Color c) {
		FillRect(data, dataWidth, (int)r.x, (int)r.y, (int)r.width, (int)r.height, c);
	}

	// Bresenham's line algorithm
	public static void DrawLine(Color[] data, int dataWidth, int x0, int y0, int x1, int y1, Color c) {
		int dx, dy, i, e;
		int incx, incy, inc1, inc2;
		int x, y;
		x = x0;
		y = y0;
		dx = x1 - x0;
		dy = y1 - y0;
		incx = dx > 0 ? 1 : -1;
		incy = dy > 0 ? 1 : -1;
		dx = Math.Abs(dx);
		dy = Math.Abs(dy);
		data[x + y * dataWidth] = c; // Start
		if (dx > dy) {
			// The error term starts at half the major delta, so the minor-axis step falls midway;
			// for (0,0) to (4,2) the loop plots (1,1), (2,1), (3,2) and (4,2).
			e = dx / 2;
			for (i = 1; i <= dx; i++) {
				x += incx;
				e += dy;
				if (e >= dx) {
					e -= dx;
					y += incy;
				}
				data[x + y * dataWidth] = c;
			}
		} else {
			e = dy / 2;
			for (i = 1; i <= dy; i++) {
				y += incy;
				e += dx;
				if (e >= dy) {
					e -= dy;
					x += incx;
				}
				data[x + y * dataWidth] = c;
			}
		}
	}

	public static void DrawDiamond(Color[] data, int dataWidth, int cx, int cy, int size, int cellSize, Color c) {
		int n = size;
		int i, j;
		int length = 1;
		// The upper half covers rows cellSize/2 - size/2 to cellSize/2 - 1, each 2*length+1 pixels
		// wide and centred on column cellSize/2 - 1; with cellSize 8 and size 4, rows 2 and 3 get
		// 3 and 5 pixels.
		for (j = cellSize / 2 - n / 2; j < cellSize / 2; j++) {
			for (i = cellSize / 2 - 1 - length; i < cellSize / 2 + length; i++) {
				data[cx + i + (cy + j) * dataWidth] = c;
			}
			length++;
		}
		length = 1;
		for (j = cellSize / 2 + n / 2 - 1; j >= cellSize / 2; j--) {
			for (i = cellSize / 2 - 1 - length; i < cellSize / 2 + length; i++) {
				data[cx + i + (cy + j) * dataWidth] = c;
			}
			length++;
		}
	}

	public static void DrawFilledEqTriangle(Color[] data, int dataWidth, int cx, int cy, int size, int side, Color c) {
		int n = size;
		int i, j;
		switch (side) {
		case 0: // point down
			// Each side loses a pixel every second row: with size 4, rows 0 and 1 cover columns 0
			// to 3, and rows 2 and 3 cover columns 1 to 2.
			for (j = 0; j < n; j++) {
				for (i = j / 2; i < n - j / 2; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 1: // point right
			for (i = 0; i < n; i++) {
				for (j = n / 2 - 1 - i / 2; j <= n / 2 + i / 2; j++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 2: // point up
			for (j = 0; j < n; j++) {
				for (i = n / 2 - 1 - j / 2; i <= n / 2 + j / 2; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 3: // point left
			for (i = 0; i < n; i++) {
				for (j = i / 2; j < n - i / 2; j++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		}			
	}

	public static void DrawFilledTriangle(Color[] data, int dataWidth, int cx, int cy, int size, int corner, Color c) {
		int n = size;
		int i, j;
		switch (corner) {
		case 0: // top left
			for (j = 0; j < n; j++) {
				for (i = 0; i < n-j; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 1: // top right
			for (j = 0; j < n; j++) {
				for (i = j; i < n; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 2: // bottom right
			for (j = 0; j < n; j++) {
				// Row j covers the last j columns, so the top row stays empty; with size 4 the
				// rows get 0, 1, 2 and 3 pixels.
				for (i = n-j; i < n; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		case 3: // bottom left
			for (j = 0; j < n; j++) {
				for (i = 0; i <= j; i++) {
					data[cx + i + (cy + j) * dataWidth] = c;
				}
			}
			break;
		}	
	}

}
