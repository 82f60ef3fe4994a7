/*
 * Draws a circular range overlay for a unit as a square grid of quads whose UVs pick colour bands
 * from a texture. Cells outside the circle or off the map get the clear band. Cells inside show
 * white or red according to line of sight, or a single fixed colour in nullifier mode.
 * GetRangeIndicator creates the object and sets flags per unit name, SetRangeIndicatorRange then
 * assigns a range, and the range setter rebuilds the mesh. Each frame, Refresh compares the
 * parent's grid cell with the last one and recolours the cells when it has moved.
 */
using System;
using UnityEngine;

public class RangeIndicator : MonoBehaviour
{
	/// <summary>
	/// Horizontal UV offsets into the material's texture. Each band is 0.25 wide, so WHITE, GREEN
	/// and RED pick the second, third and fourth quarter, and CLEAR stays at 0 for the first.
	/// </summary>
	private float CellColor_GREEN = 0.5f;

	private float CellColor_WHITE = 0.25f;

	private float CellColor_RED = 0.75f;

	private float CellColor_CLEAR;

	/// <summary>
	/// Range the current vertices were built for; the initial -1 forces a full build on the first
	/// UpdateMesh.
	/// </summary>
	private int existingRange = -1;

	private int lastGameSpaceX = -1;

	private int lastGameSpaceY = -1;

	private int _range;

	[NonSerialized]
	public bool lineOfSight = true;

	[NonSerialized]
	public bool ignoreElevation;

	[NonSerialized]
	public bool strictElevation;

	[NonSerialized]
	public bool inclusiveRange;

	[NonSerialized]
	public bool onlySuperWalls;

	[NonSerialized]
	public bool nullifierMode;

	[NonSerialized]
	public bool overPowerZone;

	/// <summary>
	/// Returns null for any unit name not listed. Every indicator created here starts with
	/// ignoreElevation on and the other flags off, and individual units override them; for example,
	/// Collector switches to strict elevation.
	/// </summary>
	public static RangeIndicator GetRangeIndicator(Transform transform, string unit)
	{
		if (unit == "Collector" || unit == "ShieldGenerator" || unit == "TerraPod" || unit == "PulseCannon" || unit == "Mortar" || unit == "ParticleBeam" || unit == "Nullifier" || unit == "Sniper" || unit == "Sprayer") {
			RangeIndicator rangeIndicator = CreateRangeIndicator(transform);
			rangeIndicator.ignoreElevation = true;
			rangeIndicator.strictElevation = false;
			rangeIndicator.inclusiveRange = false;
			rangeIndicator.onlySuperWalls = false;
			if (unit == "Collector") {
				rangeIndicator.ignoreElevation = false;
				rangeIndicator.strictElevation = true;
				rangeIndicator.inclusiveRange = false;
			}
			if (unit == "PulseCannon") {
				rangeIndicator.ignoreElevation = false;
				rangeIndicator.inclusiveRange = true;
			}
			if (unit == "Sprayer") {
				rangeIndicator.ignoreElevation = false;
				rangeIndicator.inclusiveRange = true;
			}
			if (unit == "Sniper") {
				rangeIndicator.ignoreElevation = false;
				rangeIndicator.inclusiveRange = true;
			}
			if (unit == "Mortar") {
				rangeIndicator.inclusiveRange = true;
				rangeIndicator.onlySuperWalls = true;
			}
			if (unit == "TerraPod") {
				rangeIndicator.onlySuperWalls = true;
			}
			if (unit == "ParticleBeam") {
				rangeIndicator.onlySuperWalls = true;
			}
			return rangeIndicator;
		}
		return null;
	}

	/// <summary>
	/// Accepts null, so GetRangeIndicator's result can be passed straight in. overPowerZone raises
	/// each range: most are doubled, while Collector goes from 6 to 18. Unlisted names get range 0.
	/// </summary>
	public static void SetRangeIndicatorRange(RangeIndicator rangeIndicator, string unit)
	{
		if (rangeIndicator == null) {
			return;
		}
		if (unit == "Collector") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = 18;
			} else {
				rangeIndicator.range = 6;
			}
		} else if (unit == "ShieldGenerator") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = 20;
			} else {
				rangeIndicator.range = 10;
			}
		} else if (unit == "TerraPod") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)TerraPodManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = TerraPodManager.BASE_RANGE;
			}
		} else if (unit == "PulseCannon") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)PulseCannonBarrelManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = PulseCannonBarrelManager.BASE_RANGE;
			}
		} else if (unit == "Sprayer") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)SprayerBarrelManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = SprayerBarrelManager.BASE_RANGE;
			}
		} else if (unit == "Sniper") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)SniperBarrelManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = SniperBarrelManager.BASE_RANGE;
			}
		} else if (unit == "Mortar") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)MortarBarrelManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = MortarBarrelManager.BASE_RANGE;
			}
		} else if (unit == "ParticleBeam") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = (int)((float)ParticleBeamManager.BASE_RANGE * 2f);
			} else {
				rangeIndicator.range = ParticleBeamManager.BASE_RANGE;
			}
		} else if (unit == "Nullifier") {
			if (rangeIndicator.overPowerZone) {
				rangeIndicator.range = 20;
			} else {
				rangeIndicator.range = 10;
			}
		} else {
			rangeIndicator.range = 0;
		}
	}

	/// <summary>
	/// The new object sits at z -1 under the unit's transform. Its grid cell is later read from
	/// this parent's position, so it must keep that parent.
	/// </summary>
	private static RangeIndicator CreateRangeIndicator(Transform parent)
	{
		GameObject gameObject = new GameObject("RangeIndicator");
		gameObject.AddComponent(typeof(RangeIndicator));
		gameObject.AddComponent(typeof(MeshRenderer));
		gameObject.AddComponent(typeof(MeshFilter));
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = new Vector3(0f, 0f, -1f);
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		gameObject.transform.renderer.material = GameSpace.instance.rangeIndicatorMaterial;
		return gameObject.GetComponent<RangeIndicator>();
	}

	/// <summary>
	/// Assigning a different value rebuilds the mesh at once; assigning the current value does
	/// nothing.
	/// </summary>
	public int range {
		get {
			return _range;
		}
		set {
			bool update = false;
			if (value != _range) {
				update = true;
			}
			_range = value;
			if (update) {
				UpdateMesh();
			}
		}
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Drops the material reference and destroys the mesh held by the MeshFilter; the GameObject
	/// itself is left in place.
	/// </summary>
	public void Finish()
	{
		gameObject.transform.renderer.material = null;
		UnityEngine.Object.Destroy(GetComponent<MeshFilter>().sharedMesh);
	}

	private void Update()
	{
		Refresh();
	}

	/// <summary>
	/// Recolours only when the parent has moved into another grid cell, since cell colours depend
	/// on that position.
	/// </summary>
	public void Refresh()
	{
		if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY) {
			UpdateMesh();
		}
		lastGameSpaceX = gameSpaceX;
		lastGameSpaceY = gameSpaceY;
	}

	/// <summary>
	/// Grid cell of the parent rather than of this object, converted by GameSpace.
	/// </summary>
	private int gameSpaceX {
		get {
			return GameSpace.instance.GetGameSpaceX(transform.parent.transform.localPosition.x);
		}
	}

	private int gameSpaceY {
		get {
			return GameSpace.instance.GetGameSpaceY(transform.parent.transform.localPosition.y);
		}
	}

	private void UpdateMesh()
	{
		// A range of r gives a square of 2r+1 cells per side; for example, range 6 gives 13 by 13
		// = 169 quads and 676 vertices.
		int gridSize = range * 2 + 1;
		// Above 127 cells, range is capped at 63 through the setter. The setter rebuilds the mesh
		// fully at the capped size before this call continues, and this call then takes the
		// UV-only path.
		if (gridSize > 127) {
			gridSize = 127;
			range = 63;
		}

		int quadCount = 0;
		Vector2[] uvs = new Vector2[4 * gridSize * gridSize];
		float fixedC = -1f;
		// In nullifier mode the whole disc takes one colour: red when GetNullifierTargets returns
		// null, white otherwise. The value -1 means there is no fixed colour.
		if (nullifierMode) {
			fixedC = ((NullifierManager.GetNullifierTargets(gameSpaceX, gameSpaceY, range) == null) ? CellColor_RED : CellColor_WHITE);
		}
		// A new range needs new vertices and triangles. The same range at a new position only
		// needs new UVs, which the else branch writes.
		if (range != existingRange) {
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			Mesh mesh = meshFilter.sharedMesh;
			if (mesh == null) {
				mesh = new Mesh();
				mesh.name = gameObject.name + "Mesh";
			}
			mesh.Clear(false);
			int quadSize = 8;
			Vector3[] vertices = new Vector3[4 * gridSize * gridSize];
			int[] triangles = new int[2 * gridSize * gridSize * 3];
			int triIndex = 0;
			// Cells are 8 units wide, and starting at -(range*8 + 4) centres the middle cell on
			// the origin; for example, range 6 spans -52 to 52.
			int startX = -(range * quadSize + quadSize / 2);
			int startY = -(range * quadSize + quadSize / 2);
			for (int j = 0; j < gridSize; j++) {
				for (int k = 0; k < gridSize; k++) {
					float cellColor;
					// A cell is inside when its squared offset from the centre is below range
					// squared, or equal to it for inclusive ranges. With range 6, the cell six
					// cells straight out counts only when inclusiveRange is set.
					if (inclusiveRange && ((range - k) * (range - k) + (range - j) * (range - j) <= range * range) || !inclusiveRange && (range - k) * (range - k) + (range - j) * (range - j) < range * range) {
						cellColor = GetColor(k - range, j - range, fixedC);
					} else {
						cellColor = 0f;
					}
					vertices[quadCount] = new Vector3((float)(startX + k * quadSize), (float)(startY + j * quadSize), 0f);
					uvs[quadCount] = new Vector2(cellColor, 0f);
					vertices[quadCount + 1] = new Vector3((float)(startX + (k + 1) * quadSize), (float)(startY + j * quadSize), 0f);
					uvs[quadCount + 1] = new Vector2(cellColor + 0.25f, 0f);
					vertices[quadCount + 2] = new Vector3((float)(startX + (k + 1) * quadSize), (float)(startY + (j + 1) * quadSize), 0f);
					uvs[quadCount + 2] = new Vector2(cellColor + 0.25f, 1f);
					vertices[quadCount + 3] = new Vector3((float)(startX + k * quadSize), (float)(startY + (j + 1) * quadSize), 0f);
					uvs[quadCount + 3] = new Vector2(cellColor, 1f);
					// Each quad is two triangles sharing corners 1 and 3, with indices 0,3,1 and
					// 3,2,1.
					triangles[triIndex] = quadCount;
					triangles[triIndex + 1] = quadCount + 3;
					triangles[triIndex + 2] = quadCount + 1;
					triangles[triIndex + 3] = quadCount + 3;
					triangles[triIndex + 4] = quadCount + 2;
					triangles[triIndex + 5] = quadCount + 1;
					quadCount += 4;
					triIndex += 6;
				}
			}
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			GetComponent<MeshFilter>().sharedMesh = mesh;
			mesh.RecalculateBounds();
			// Recorded so the next call with this range takes the UV-only path.
			existingRange = range;
		} else {
			for (int l = 0; l < gridSize; l++) {
				for (int m = 0; m < gridSize; m++) {
					float cellColor;
					if (inclusiveRange && ((range - m) * (range - m) + (range - l) * (range - l) <= range * range) || !inclusiveRange && (range - m) * (range - m) + (range - l) * (range - l) < range * range) {
						cellColor = GetColor(m - range, l - range, fixedC);
					} else {
						cellColor = 0f;
					}
					// These UVs sit 0.05 inside each band edge, while the full build above uses
					// the exact band edges.
					uvs[quadCount] = new Vector2(cellColor + 0.05f, 0f);
					uvs[quadCount + 1] = new Vector2(cellColor + 0.25f - 0.05f, 0f);
					uvs[quadCount + 2] = new Vector2(cellColor + 0.25f - 0.05f, 1f);
					uvs[quadCount + 3] = new Vector2(cellColor + 0.05f, 1f);
					quadCount += 4;
				}
			}
			// Writes into the sharedMesh from an earlier full build, whose quad order matches this
			// loop.
			GetComponent<MeshFilter>().sharedMesh.uv = uvs;
		}
	}

	/// <summary>
	/// x is the column offset and y the row offset from the centre. The row offset is subtracted,
	/// so a mesh row above the centre maps to a smaller grid Y.
	/// </summary>
	private float GetColor(int x, int y, float fixedC)
	{
		// If the centre or the target cell lies outside the grid, the cell gets the clear band.
		if (gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT || gameSpaceX + x < 0 || gameSpaceY - y < 0 || gameSpaceX + x >= GameSpace.GAMESPACE_WIDTH || gameSpaceY - y >= GameSpace.GAMESPACE_HEIGHT) {
			return CellColor_CLEAR;
		}
		if (fixedC >= 0f) {
			return fixedC;
		}
		// With line of sight on, the target is white when Util.hasLOS accepts the path under the
		// elevation and wall flags, and red otherwise.
		if (lineOfSight) {
			if (Util.hasLOS(gameSpaceX, gameSpaceY, gameSpaceX + x, gameSpaceY - y, ignoreElevation, strictElevation, onlySuperWalls)) {
				return CellColor_WHITE;
			}
			return CellColor_RED;
		}
		return CellColor_WHITE;
	}
}
