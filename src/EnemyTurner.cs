/*
 * An enemy that steps forward when the player is straight ahead. Otherwise it turns a quarter
 * toward the axis with the larger distance to the player, and steps forward once it already faces
 * that way.
 */
using UnityEngine;
using System;

public class EnemyTurner : Enemy {


	public override void decideNextMovement(int __playerCol, int __playerRow) {
		
		if (__playerCol == col && __playerRow == row) {
			return;
		}	
		
		if (rotation == ROTATION_RIGHT && __playerRow == row && __playerCol < col) {
			moveForward(1);
		}	
		if (rotation == ROTATION_DOWN && __playerRow > row && __playerCol == col) {
			moveForward(1);
		}	
		if (rotation == ROTATION_LEFT && __playerRow == row && __playerCol > col) {
			moveForward(1);
		}	
		if (rotation == ROTATION_UP && __playerRow < row && __playerCol == col) {
			moveForward(1);
		}	
		
		
		// Also reached when the forward step was blocked and became a bump.
		if (!isMoving) {	
		
			int offsetCol = __playerCol - col;
			int offsetRow = __playerRow - row;
					
			int newRotation = -1;
	
			if (Math.Abs(offsetCol) > Math.Abs(offsetRow)) {
				if (offsetCol > 0) {
					newRotation = ROTATION_LEFT;
				}
				else {
					newRotation = ROTATION_RIGHT;
				}
			}
			else {
				if (offsetRow < 0) {
					newRotation = ROTATION_UP;
				}
				else {
					newRotation = ROTATION_DOWN;
				}
			}
			
			if (rotation != newRotation) {
				
				int rotationDifference = Math.Abs(newRotation - rotation);
				// Picks the shorter turn: 0 to 3 turns -1, 3 to 0 turns +1, and a half turn such
				// as 0 to 2 goes +1.
				if (((newRotation > rotation) && (rotationDifference < 3)) || ((newRotation < rotation) && (rotationDifference > 2))) {
					turn(1);
				}
				else {
					turn(-1);
				}
			}
			else {
				moveForward(1);
			}
		}
	}


}
