/*
 * Base enemy; subclasses pick their step in decideNextMovement.
 */
using UnityEngine;

public class Enemy : Actor {

	public virtual void decideNextMovement(int __playerCol, int __playerRow) {
		D.Log("base decide");
	}


}
