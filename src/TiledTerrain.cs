/*
 * Builds and maintains a grid terrain of square tiles as a Unity mesh, storing per-tile heights
 * and material ids in flat row-major arrays. Every editing path (setTileHeights, setTileMaterial,
 * the shift methods and the dimension, size and color setters) ends in generateMesh. generateMesh
 * rebuilds tile tops, walls between neighbours of different height and outer border walls, one
 * submesh per renderer material, then shades vertices by height. Start resizes the arrays if
 * needed and builds the mesh; in the editor outside play mode, Update rebuilds it every frame.
 * Enemies and exit markers tied to this terrain are found by tag and cached on first use, and the
 * enemies' starting cells are kept so resetState can move them back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
[Serializable]
public class TiledTerrain : MonoBehaviour {

	/// <summary>
	/// One height step in world units; shiftHeight moves by multiples of it, and
	/// getTileHeightOffset derives its sink of -2 - 1 = -3 from it.
	/// </summary>
	public const float TERRAIN_STEP_HEIGHT = 2;

	[SerializeField]
	private int _rows = 10;
	[SerializeField]
	private int _cols = 10;
	[SerializeField]
	private float _tileSize = 10;

	[SerializeField]
	private float _height = 2;
	
	[SerializeField]
	private Color _topColor = Color.white;
	[SerializeField]
	private Color _bottomColor = Color.black;

	/// <summary>
	/// One height per tile, row-major: tile (col,row) sits at index col + row*_cols, so with 10
	/// columns tile (3,2) is index 23. _materialIds uses the same layout and length, and each id
	/// also selects the submesh in generateMesh.
	/// </summary>
	[SerializeField]
	private float[] _tileHeights;
	[SerializeField]
	private int[] _materialIds;
	[SerializeField]
	private int _startRow;
	[SerializeField]
	private int _startCol;

	[SerializeField]
	private string _name;

	/// <summary>
	/// Filled lazily by initializeState with the enemies whose terrain field is this one.
	/// </summary>
	private List<Enemy> enemies;
	private List<ExitMarker> exits;

	/// <summary>
	/// Each enemy's column and row at initialization, keyed by enemy; resetState uses them to
	/// teleport enemies back.
	/// </summary>
	private Hashtable enemyCols;
	private Hashtable enemyRows;

	/// <summary>
	/// False until initializeState runs; Start clears it so the enemy cache is rebuilt on the next
	/// query.
	/// </summary>
	private bool initializedState = false;


	void Start () {

		initializedState = false;
		// Called with the current counts, so it only reallocates when the arrays are missing or
		// their length no longer matches cols*rows.
		setDimensions(_cols, _rows);
		generateMesh();
		
	}

	void OnGUI() {

	}

	// Update is called once per frame
	void Update () {

		// With ExecuteInEditMode, this rebuilds the mesh every editor frame so edits to serialized
		// fields show at once; in play mode the mesh changes only through the setters and edit
		// methods.
		if(Application.isEditor && !Application.isPlaying) {
			generateMesh();
		}

	}

	public void setTileHeights(float[] __tileHeights) {

		// Copies as many values as the stored array holds, so the input must be at least rows*cols
		// long; the caller's array stays separate from the stored one.
		for(int i = 0; i < _tileHeights.Length; i++) {
			_tileHeights[i] = __tileHeights[i];
		}

		generateMesh();


	}

	/// <summary>
	/// Returns a copy, so a caller can edit it and pass it back through setTileHeights without
	/// changing the terrain until then.
	/// </summary>
	public float[] getTileHeights() {
		
		float[] clone = new float[_tileHeights.Length];
		for(int i = 0; i < clone.Length; i++) {
			clone[i] = _tileHeights[i];
		}
		
		return clone;
		
	}

	public float getTileHeight(int __col, int __row) {

		// Cells outside the grid read as -1 instead of throwing.
		if(__col >= _cols || __col < 0 || __row >= _rows || __row < 0)
			return -1;

		return _tileHeights[(__col) + (__row * _cols)];

	}

	/// <summary>
	/// Materials 2 and 7 sit 3 units below the stored height. Only getTileCenter uses this offset;
	/// generateMesh reads raw heights.
	/// </summary>
	public float getTileHeightOffset(int __col, int __row) {

		if(getTileMaterial(__col, __row) == 2)
			return -TERRAIN_STEP_HEIGHT - TERRAIN_STEP_HEIGHT/2;

		if(getTileMaterial(__col, __row) == 7)
			return -TERRAIN_STEP_HEIGHT - TERRAIN_STEP_HEIGHT/2;

		return 0;

	}

	public bool getTileDeadly(int __col, int __row) {
		
		if(getTileMaterial(__col, __row) == 7)
			return true;
		
		return false;
		
	}
	
	/// <summary>
	/// Moves every tile by the offset, so the tile at (c,r) lands at (c+offsetCol, r+offsetRow).
	/// With offsetCol 1 on 10 columns, old column 9 falls off and new column 0 gets height 0 and
	/// material 0. Materials are swapped in before setTileHeights because that call rebuilds the
	/// mesh and must already see them.
	/// </summary>
	public void shiftTerrain(int __offsetCol, int __offsetRow) {

			float[] newHeights = new float[_rows * _cols];
			int[] newMaterials = new int[_rows * _cols];

			int row, col, oldRow, oldCol;

			for(int i = 0; i < _rows * _cols; i++) {

				row = i / _cols;
				col = i % _cols;

				oldRow = row - __offsetRow;
				oldCol = col - __offsetCol;

				if(oldRow >= 0 &&  oldRow < _rows && oldCol >= 0 && oldCol < _cols) {

					newHeights[row * _cols + col] = _tileHeights[oldRow * _cols + oldCol];
					newMaterials[row * _cols + col] = _materialIds[oldRow * _cols + oldCol];

				}

			}

			_materialIds = newMaterials;
			setTileHeights(newHeights);

	}

	public void shiftHeight(int __offsetHeight) {

		float[] newHeights = new float[_rows * _cols];
		
		for(int i = 0; i < _rows * _cols; i++) {
			// An offset of 1 raises every tile by 2 units; -1 lowers every tile by 2.
			newHeights[i] = _tileHeights[i] + (__offsetHeight * TERRAIN_STEP_HEIGHT);			
		}
		
		setTileHeights(newHeights);
		
	}

	public void setTileMaterial(int __index, int __materialId) {

		// An index outside the array is ignored, but the mesh is still rebuilt.
		if(__index >= 0 && __index < _materialIds.Length)
			_materialIds[__index] = __materialId;
		
		generateMesh();


	}

	public void setTileMaterial(int __col, int __row, int __materialId) {

		// Out-of-grid cells are ignored and trigger no rebuild; the flat index uses the same
		// row*cols + col layout as getTileMaterial.
		if(__row < 0 || __row >= _rows || __col < 0 || __col >= _cols)
			return;

		setTileMaterial(__row * _cols + __col, __materialId);
		
		
	}
	
	public int getTileMaterial(int __col, int __row) {

		if(__col >= _cols || __col < 0 || __row >= _rows || __row < 0)
			return -1;

		return _materialIds[(__col) + (__row * _cols)];

	}

	/// <summary>
	/// Centre of a tile's top. The grid is centred on the object, so 10 columns of size 10 put
	/// column 0 at x = -50 + 0 + 5 = -45. Y adds getTileHeightOffset, and __globalSpace adds the
	/// transform position without rotation or scale.
	/// </summary>
	public Vector3 getTileCenter(int __col, int __row, bool __globalSpace = true) {

		return new Vector3(-(terrainWidth * 0.5f) + (__col * _tileSize) + (_tileSize*0.5f) + (__globalSpace ? transform.position.x : 0), getTileHeight(__col, __row) + getTileHeightOffset(__col, __row) + (__globalSpace ? transform.position.y : 0), -(terrainLength * 0.5f) + (__row * _tileSize) + (_tileSize*0.5f) + (__globalSpace ? transform.position.z : 0));

	}

	/// <summary>
	/// Only enemies are checked; the first call also triggers the lazy enemy search.
	/// </summary>
	public bool isTileFree(int __col, int __row) {

		List<Enemy> enemies = getEnemies();
		for(int i = 0; i < enemies.Count; i++) {
			if(enemies[i].col == __col && enemies[i].row == __row)
				return false;
		}
		
		return true;

	}


	public ExitMarker getExitMarker() {

		// The search runs once and later calls reuse the list. The first match is returned, or
		// null when there is none.
		if(exits == null) {

			GameObject[] obs = GameObject.FindGameObjectsWithTag ("exit");
			exits = new List<ExitMarker> ();

			for (int i = 0; i < obs.Length; i++) {
				ExitMarker em = (ExitMarker)obs [i].GetComponent (typeof(ExitMarker));
				if (em != null && em.terrain == this) {
					exits.Add (em);
				}
			}

		}

		return exits.Count > 0 ? exits [0] : null;

	}

	public List<Enemy> getEnemies() {

		if(!initializedState)
			initializeState ();

		return enemies;

	}

	public void resetState() {
		
		if(!initializedState)
			initializeState ();

		for(int i = 0; i < enemies.Count; i++) {
			// Hashtable values are boxed ints, so the casts unbox the column and row stored at
			// initialization.
			enemies[i].teleportTo((int)enemyCols[enemies[i]], (int)enemyRows[enemies[i]]);
		}

	}

	private void initializeState() {

		if(!initializedState) {
			
			GameObject[] obs = GameObject.FindGameObjectsWithTag("enemy");
			enemies = new List<Enemy>();

			for(int i = 0; i < obs.Length; i++) {
				Enemy e = (Enemy)obs[i].GetComponent(typeof(Enemy));
				if(e != null && e.terrain == this) {
					enemies.Add(e);
				}
			}

			enemyCols = new Hashtable();
			enemyRows = new Hashtable();
			for(int i = 0; i < enemies.Count; i++) {
				enemyCols.Add(enemies[i], enemies[i].col);
				enemyRows.Add(enemies[i], enemies[i].row);
			}

			initializedState = true;
		}
		
	}

	/// <summary>
	/// Reallocates both arrays when the size changes or they are missing, copying the overlapping
	/// top-left block. Growing 10x10 to 12x10 keeps columns 0-9 and leaves columns 10 and 11 at
	/// height 0 and material 0; shrinking drops the cut cells. Old cells are read with oldCols as
	/// the stride, since the new stride differs.
	/// </summary>
	private void setDimensions(int __cols, int __rows) {

		if(_cols != __cols || _rows != __rows || _tileHeights == null || _tileHeights.Length != __cols * __rows) {

			int oldCols = _cols;
			int oldRows = _rows;
			float[] oldHeights = _tileHeights;
			int[] oldMaterials = _materialIds;

			_cols = __cols;
			_rows = __rows;

			_tileHeights = new float[_rows * _cols];
			_materialIds = new int[_rows * _cols];

			int row, col;
			for(int i = 0; i < _rows * _cols; i++) {
				
				row = i / _cols;
				col = i % _cols;

				// Materials are copied under the same check as heights, relying on the two arrays
				// being allocated together.
				if(oldHeights != null && col < oldCols && row < oldRows) {
					_tileHeights[i] = oldHeights[row * oldCols + col];
					_materialIds[i] = oldMaterials[row * oldCols + col];
				}
				
			}
			
		}

	}

	private void generateMesh() {

		Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
		// One submesh per renderer material, so every tile material id must be below this count to
		// index triangles.
		int materialCount = renderer.sharedMaterials.Length;
		
		int col = 0, row = 0;
		
		float z, x;
		
		List<Vector3> vertices = new List<Vector3>();
		List<List<int>> triangles = new List<List<int>>();
		List<Vector2> uv = new List<Vector2> ();

		for(int i = 0; i < materialCount; i++) {
			triangles.Add(new List<int>());
		}
		
		for(row = 0; row < _rows; row++) {
			
			z = row * _tileSize - terrainLength/2.0f;
			
			for(col = 0; col < _cols; col++) {
				//create cell
				
				x = col * _tileSize - terrainWidth/2.0f;
				
				int mat = getTileMaterial(col, row);
				int matUsed;
				float height;
				
				height = getTileHeight(col, row);
				// Tiles at height 0 or below get no top face; they only get walls where a
				// neighbour differs.
				if(height > 0) {
					createQuad(vertices, triangles[mat], uv, 1, 1,
					           new Vector3(x, height, z),
					           new Vector3(x+_tileSize, height, z),
					           new Vector3(x+_tileSize, height, z+_tileSize),
					           new Vector3(x, height, z+_tileSize)
					          );
				}
				
				//+col dir
				float curHeight;
				// Walls between neighbours are emitted only from the lower-index side, so each
				// shared edge gets one quad, in the material of the higher tile. The UV scale is
				// the wall height in tile sizes, so a 4-unit step with tileSize 10 gives 0.4 and
				// the texture is not stretched.
				if(col < _cols-1 && height != getTileHeight(col+1, row) ) {
					
					curHeight = getTileHeight(col+1, row);
					
					matUsed = (height>curHeight?mat:getTileMaterial(col+1, row));

					createQuad(vertices, triangles[matUsed], uv, Mathf.Abs(curHeight-height)/_tileSize, 1,
					           new Vector3(x+_tileSize, height, z),
					           new Vector3(x+_tileSize, curHeight, z),
					           new Vector3(x+_tileSize, curHeight, z+_tileSize),
					           new Vector3(x+_tileSize, height, z+_tileSize)
					          );
				}
				
				//+row dir
				if(row < _rows-1 && height != getTileHeight(col, row+1) ) {
					
					curHeight = getTileHeight(col, row+1);
					
					matUsed = (height>curHeight?mat:getTileMaterial(col, row+1));

					createQuad(vertices, triangles[matUsed], uv, 1, Mathf.Abs(curHeight-height)/_tileSize,
					           new Vector3(x, height, z+_tileSize),
					           new Vector3(x+_tileSize, height, z+_tileSize),
					           new Vector3(x+_tileSize, curHeight, z+_tileSize),
					           new Vector3(x, curHeight, z+_tileSize)
					          );
				}
				
				//-x dir
				if(col == 0 && height != 0) {
					// The four grid-edge walls run from y = 0 up to the tile height, closing the
					// outer sides of the block.
					createQuad(vertices, triangles[mat], uv, height/_tileSize, 1,
					           new Vector3(x, 0, z),
					           new Vector3(x, height, z),
					           new Vector3(x, height, z+_tileSize),
					           new Vector3(x, 0, z+_tileSize)
					          );
				}
				//-y dir
				if(row == 0 && height != 0) {
					createQuad(vertices, triangles[mat], uv, 1, height/_tileSize,
					           new Vector3(x, 0, z),
					           new Vector3(x+_tileSize, 0, z),
					           new Vector3(x+_tileSize, height, z),
					           new Vector3(x, height, z)
					          );
				}
				//+y dir
				if(row == _rows-1 && height != 0) {
					createQuad(vertices, triangles[mat], uv, 1, height/_tileSize,
					           new Vector3(x, height, z+_tileSize),
					           new Vector3(x+_tileSize, height, z+_tileSize),
					           new Vector3(x+_tileSize, 0, z+_tileSize),
					           new Vector3(x, 0, z+_tileSize)
					          );
				}
				//+x dir
				if(col == _cols-1 && height != 0) {
					createQuad(vertices, triangles[mat], uv, height/_tileSize, 1,
					           new Vector3(x+_tileSize, height, z),
					           new Vector3(x+_tileSize, 0, z),
					           new Vector3(x+_tileSize, 0, z+_tileSize),
					           new Vector3(x+_tileSize, height, z+_tileSize)
					          );
				}
				
				
			}
		}

		// minHeight ends holding the lowest vertex y and maxHeight the highest, so map receives
		// the terrain's y span with the lowest point first. Neither is touched when the mesh has
		// no vertices.
		float minHeight = float.PositiveInfinity;
		float maxHeight = float.NegativeInfinity;

		for(int i = 0; i < vertices.Count; i++) {
			if(vertices[i].y < minHeight)
				minHeight = vertices[i].y;
			if(vertices[i].y > maxHeight)
				maxHeight = vertices[i].y;
		}
		Color32[] colors = new Color32[vertices.Count];
		for(int i = 0; i < vertices.Count; i++) {
			// Each vertex colour blends from bottom colour to top colour by its height within the
			// range found above.
			colors[i] = Color.Lerp(_bottomColor, _topColor, MathUtils.map(vertices[i].y, minHeight, maxHeight, 0, 1));
		}

		// Clearing first allows a vertex array smaller than the old one to be assigned while old
		// triangle indices would still point past it.
		mesh.Clear ();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray ();
		// subMeshCount is set before SetTriangles so every submesh index exists.
		mesh.subMeshCount = materialCount;
		for(int i = 0; i < materialCount; i++) {
			mesh.SetTriangles(triangles[i].ToArray(), i);	
		}				
		// Normals are computed from the triangles just set, so this must follow them.
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.colors32 = colors;
		mesh.Optimize ();
	}

	/// <summary>
	/// Appends one quad as four vertices in TL, TR, BR, BL order and two triangles (0,3,2) and
	/// (0,2,1), offset by the current vertex count, to the given submesh's index list. UVs run from
	/// 0 to the scale on each axis, so a scale of 1 maps one texture repeat across a tile.
	/// </summary>
	private void createQuad(List<Vector3> __verticeList, List<int> __triangleList, List<Vector2> __uvList, float _uvScaleX, float _uvScaleY,
	                        Vector3 __verticeTL, Vector3 __verticeTR, Vector3 __verticeBR, Vector3 __verticeBL) {
		
		int verticeIndex = __verticeList.Count;
		
		__verticeList.Add(__verticeTL);
		__verticeList.Add(__verticeTR);
		__verticeList.Add(__verticeBR);
		__verticeList.Add(__verticeBL);

		__uvList.Add (new Vector2 (0, 0));
		__uvList.Add (new Vector2 (1 * _uvScaleX, 0));
		__uvList.Add (new Vector2 (1 * _uvScaleX, 1  * _uvScaleY));
		__uvList.Add (new Vector2 (0, 1 * _uvScaleY));
		
		__triangleList.Add(verticeIndex + 0);
		__triangleList.Add(verticeIndex + 3);
		__triangleList.Add(verticeIndex + 2);		
		__triangleList.Add(verticeIndex + 0);
		__triangleList.Add(verticeIndex + 2);
		__triangleList.Add(verticeIndex + 1);		
	}

	#region getters/setters
	public string name {
		get { return _name; }
		set { _name = value; }
	}

	public int cols {

		get { return _cols; }
		// Only a real change resizes, keeping overlapping tiles, and rebuilds.
		set {

			if(_cols != value) {
				setDimensions(value, _rows);
				generateMesh();
			}

		}

	}

	public int startCol {

		get { return _startCol; }
		set { _startCol = value; }

	}

	public int startRow {

		get { return _startRow; }
		set { _startRow = value; }

	}

	public int rows {

		get { return _rows; }
		set {
			
			if(_rows != value) {
				setDimensions(_cols, value);
				generateMesh();
			}
			
		}
		
	}

	public float tileSize {

		get { return _tileSize; }
		set {

			// A changed size shifts all vertex positions, so the mesh is rebuilt.
			if(_tileSize != value) {
				_tileSize = value;
				generateMesh();
			}

		}

	}

	public float height {

		get { return _height; }
		set {

			if(_height != value) {
				_height = value;
				generateMesh();
			}

		}

	}

	public Color topColor {
		
		get { return _topColor; }
		set {

			// Compares channel by channel and rebuilds only when some channel differs, since the
			// vertex colours depend on it.
			if(_topColor.r != value.r || _topColor.g != value.g || _topColor.b != value.b || _topColor.a != value.a) {
				_topColor = value;
				generateMesh();
			}
		}
		
	}

	/// <summary>
	/// Full extent along x; generateMesh and getTileCenter centre the grid on the object using half
	/// of it.
	/// </summary>
	public float terrainWidth {
		get { return _tileSize * _cols; }
	}

	public float terrainLength {
		get { return _tileSize * _rows; }
	}

	public Color bottomColor {
		
		get { return _bottomColor; }
		set {
			
			if(_bottomColor.r != value.r || _bottomColor.g != value.g || _bottomColor.b != value.b || _bottomColor.a != value.a) {
				_bottomColor = value;
				generateMesh();
			}
		}
		
	}
	#endregion

}
