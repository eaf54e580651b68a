/*
 * Keeps an actor on a TiledTerrain grid and animates its tile moves, bumps and quarter turns.
 * move, bump, turn and teleportTo change the logical tile and facing at once, and store the
 * previous values with a start time. updatePosition runs every frame, tweens the transform between
 * those values and clears the action flag when progress reaches 1. Each new action first calls
 * cancelActions.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class Actor : MonoBehaviour {

	/// <summary>
	/// Facings run from 0 to 3. turn keeps rotation in this range, and updatePosition turns each
	/// facing into a yaw of (rotation + 2) * 90 degrees.
	/// </summary>
	public const int ROTATION_RIGHT = 0;
	public const int ROTATION_DOWN = 1;
	public const int ROTATION_LEFT = 2;
	public const int ROTATION_UP = 3;
	
	public TiledTerrain terrain;
	public int row;
	public int col;
	public int rotation;
	public float height;
	
	protected float moveTime;
	protected float bumpTime;
	protected float rotateTime;
	protected float lastMovementStartedTime;
	protected int maxJumpHeight;
		
	private int prevRow;
	private int prevCol;
	private float prevHeight;
	private int prevRotation;	
	private bool _isMoving;
	private bool _isTurning;
	private bool _isBumping;
	
	
	private void Start () {
		setDefaultProperties();
		updatePosition();
	}
	
	internal void Update () {
		if (!Application.isPlaying) {
			updatePosition();
		}
		else {
			updatePosition();
		}
	}
	
	private void LateUpdate() {		
	
	}
	

	/// <summary>
	/// Checks the grid bounds first, then height: the target must be above 0 and rise at most
	/// maxJumpHeight. For example, from height 2 a tile of 6 passes with the default of 4, but a
	/// tile of 7 fails. Drops of any size pass. Occupancy is tested only when __checkTileOccupied
	/// is true, and without a terrain the answer is false.
	/// </summary>
	public bool canMove(int __colOffset, int __rowOffset, bool __checkTileOccupied = true) {			
		if (terrain != null) {
			int newCol = col + __colOffset;
			int newRow = row + __rowOffset;
		
			if (newCol >= 0 && newCol < terrain.cols)
			if (newRow >= 0 && newRow < terrain.rows) {
					
				float newHeight = terrain.getTileHeight(newCol, newRow);
				float jumpHeight = newHeight - terrain.getTileHeight(col, row);
					
				if (newHeight > 0 && jumpHeight <= maxJumpHeight) {
					
					if (!__checkTileOccupied || terrain.isTileFree(newCol, newRow)) {
						return true;
					}
				}
			}
		}
		
		return false;
	}


	/// <summary>
	/// Unlike move, sets no movement flag, so updatePosition snaps straight to the new tile.
	/// terrain must be set first because heights are read from it.
	/// </summary>
	public void teleportTo(int __newCol, int __newRow) {
		cancelActions();
	
		prevCol = col;
		prevRow = row;
		prevHeight = terrain.getTileHeight(prevCol, prevRow);
		
		col = __newCol;
		row = __newRow;				
		height = terrain.getTileHeight(col, row);			
	}


	/// <summary>
	/// Commits the new tile at once, so game logic sees it before the animation catches up in
	/// updatePosition. A blocked move turns into a bump with the same offset.
	/// </summary>
	public void move(int __colOffset, int __rowOffset, bool __checkTileOccupied = true) {	
		if (canMove(__colOffset, __rowOffset, __checkTileOccupied)) {
			cancelActions();
		
			prevCol = col;
			prevRow = row;
			prevHeight = terrain.getTileHeight(prevCol, prevRow);		
			
			col = col + __colOffset;
			row = row + __rowOffset;			
		
			height = terrain.getTileHeight(col, row);			
			
			lastMovementStartedTime = Time.time;		
			_isMoving = true;	
			
			onMove();
		}
		else {
			bump(__colOffset, __rowOffset);
		}
	}
	
	
	/// <summary>
	/// Leaves col and row unchanged and stores the blocked tile in prevCol and prevRow.
	/// updatePosition uses them only for the direction of the nudge.
	/// </summary>
	public void bump(int __colOffset, int __rowOffset) {
		cancelActions();
		
		prevCol = col + __colOffset;
		prevRow = row + __rowOffset;
		lastMovementStartedTime = Time.time;
		
		_isBumping = true;
		
		onBump();
	}
	
	
	/// <summary>
	/// Right steps toward a lower col and left toward a higher col. Down steps toward a higher row
	/// and up toward a lower row.
	/// </summary>
	public void moveForward(int __tiles) {
		if (rotation == ROTATION_RIGHT) {
			move(-__tiles, 0);
		}
		if (rotation == ROTATION_DOWN) {
			move(0, __tiles);
		}
		if (rotation == ROTATION_LEFT) {
			move(__tiles, 0);
		}
		if (rotation == ROTATION_UP) {
			move(0, -__tiles);
		}
	}
	

	public void turn(int __direction) {
		cancelActions();

		prevRotation = rotation;
		// Adding 4 keeps the sum non-negative before the modulo, e.g. rotation 0 with direction -1
		// gives 3.
		rotation = (rotation + __direction + 4) % 4;

		lastMovementStartedTime = Time.time;		
		_isTurning = true;		
	}	
	
	
	/// <summary>
	/// Handles only one flag, checking bump, then move, then turn. Cancelling a move restores the
	/// starting tile and height, so an unfinished move is undone rather than completed.
	/// </summary>
	public void cancelActions() {
		if (_isBumping) {
			_isBumping = false;
			// do nothing, we dont want actual movement
		}
		else if (_isMoving) {
			_isMoving = false;
			col = prevCol;
			row = prevRow;
			height = prevHeight;
		}
		else if (_isTurning) {
			_isTurning = false;
			rotation = prevRotation;
		}
	}
	
	
	public bool isMoving { get { return _isMoving; } }
	public bool isTurning { get { return _isTurning; } }
	public bool isBumping { get { return _isBumping; } }
	public bool isActing { get { return isMoving || isTurning || isBumping; } }
	

	protected virtual void setDefaultProperties() {
		moveTime = 0.3f;
		rotateTime = 0.3f;
		bumpTime = 0.2f;
		maxJumpHeight = 4;
	}
	

	protected virtual void onBump() {}
	protected virtual void onMove() {}


	private void updatePosition() {
		
		if (terrain != null) {
			Vector3 toPosition = terrain.getTileCenter(col, row, true);
			
			if (_isMoving) {			
				Vector3 fromPosition = terrain.getTileCenter(prevCol, prevRow, true);							
			
				// Progress as a fraction of moveTime: 0.15 s into a 0.3 s move gives 0.5. The move
				// ends on the frame where this equals 1.
				float t = MathUtils.map(Time.time - lastMovementStartedTime, 0f, moveTime, 0f, 1f, true);
				
				// Going down, y eases with backIn; going up, it eases with backOut; x and z stay
				// linear. On level ground all axes share a doubly applied quadInOut.
				if (prevHeight > height) {
					transform.position = new Vector3(
						MathUtils.map(t, 0, 1, fromPosition.x, toPosition.x, false),
						MathUtils.map(Equations.backIn(t, 5), 0, 1, fromPosition.y, toPosition.y, false),
						MathUtils.map(t, 0, 1, fromPosition.z, toPosition.z, false)
					);				
				}					
				else if (prevHeight < height) {
					transform.position = new Vector3(
						MathUtils.map(t, 0, 1, fromPosition.x, toPosition.x, false),
						MathUtils.map(Equations.backOut(t, 5), 0, 1, fromPosition.y, toPosition.y, false),
						MathUtils.map(t, 0, 1, fromPosition.z, toPosition.z, false)
					);								
				}
				else {
					transform.position = Vector3.Lerp(fromPosition, toPosition, Equations.quadInOut(Equations.quadInOut(t)));
				}
				
				if (t == 1) {
					_isMoving = false;				
				}
			}
			else if (_isBumping) {
				// The nudge point lies one tileSize from the current tile toward the blocked one,
				// on x for a column offset or on z for a row offset.
				Vector3 hitPosition = new Vector3(
					toPosition.x + (prevCol == col ? 0 : prevCol > col ? terrain.tileSize : -terrain.tileSize),
					toPosition.y,
					toPosition.z + (prevRow == row ? 0 : prevRow > row ? terrain.tileSize : -terrain.tileSize)
				);
				
				float t = MathUtils.map(Time.time - lastMovementStartedTime, 0f, bumpTime, 0f, 1f, true);
				
				if (t < 0.5f) {
					transform.position = Vector3.Lerp(toPosition, hitPosition, Equations.quadInOut(Equations.quadInOut(t)));
				}
				else {
					transform.position = Vector3.Lerp(hitPosition, toPosition, Equations.quadInOut(Equations.quadInOut(t)));				
				}
				
				if (t == 1) {
					_isBumping = false;				
				}
			}
			else {			
				transform.position = toPosition;
			}
		
			if (_isTurning) {
				float t = MathUtils.map(Time.time - lastMovementStartedTime, 0f, moveTime, 0f, 1f, true);
				
				float rotationDifference = Math.Abs(prevRotation - rotation);			
				// Facings that differ by 3 wrap between 3 and 0, so the start is shifted by 4 to
				// take the short quarter turn. For example, 3 to 0 tweens from -1 to 0, and 0 to 3
				// tweens from 4 to 3.
				float rotationValue = MathUtils.map(Equations.quadInOut(t), 0, 1, prevRotation + (rotationDifference > 2 ? (prevRotation < rotation ? 4 : -4) : 0), rotation, false);
				
				transform.rotation = Quaternion.Euler(-90, (rotationValue + 2) * 90, 0);
				
				if (t == 1) {
					_isTurning = false;
				}
			}
			else {
				transform.rotation = Quaternion.Euler(-90, (rotation + 2) * 90, 0);
			}	

		}
	}

}
