/*
 * An enemy that only ever steps forward, and only when the player lies on its facing line ahead of
 * it; otherwise it stays where it is.
 */
using UnityEngine;

public class EnemyWalker : Enemy {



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
	}


}
