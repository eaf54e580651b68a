/*
 * An enemy that steps one tile along whichever axis is farther from the player, taking the row
 * axis on a tie. For example, offsets (3, -1) give a column step of +1.
 */
using UnityEngine;
using System;

public class EnemyKnight : Enemy {


	public override void decideNextMovement(int __playerCol, int __playerRow) {
		
		if (__playerCol == col && __playerRow == row) {
			return;
		}			
	
		int offsetCol = __playerCol - col;
		int offsetRow = __playerRow - row;
	
		if (Math.Abs(offsetCol) > Math.Abs(offsetRow)) {
			if (offsetCol > 0) {
				move(1, 0);
			}
			else {
				move(-1, 0);	
			}
		}
		else {
			if (offsetRow > 0) {
				move(0, 1);
			}
			else {
				move(0, -1);
			}
		}
	}


}
