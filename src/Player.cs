/*
 * Adds the player's sounds and the dig-down effect used while leaving a level, on top of Actor's
 * tile movement.
 */
using UnityEngine;

public class Player : Actor {

	private SfxrSynth soundBump;
	private SfxrSynth soundMove;
	
	public bool isDigging;
	public float depth;
	public float digSpeed;


	protected override void setDefaultProperties() {
		base.setDefaultProperties();

		depth = 0;
		digSpeed = 0;
		
		soundBump = new SfxrSynth();
		soundBump.parameters.SetSettingsString("3,0.05,0.05,,0.2978,0.7753,,-0.5883,,,,,,,,,,,1,,,0.017,,0.5");
		
		soundMove = new SfxrSynth();
		soundMove.parameters.SetSettingsString("2,,0.0319,0.3049,0.1497,0.4094,,,,,,0.486,0.5524,,,,,,1,,,,,0.5");		
	}


	private void Update () {
		base.Update();
		
		// base.Update() has just set the transform on its tile, so depth acts as an offset below
		// it rather than piling up each frame; the yaw becomes Time.time times digSpeed.
		if (isDigging) {
			transform.rotation = Quaternion.Euler(-90, Time.time * digSpeed, 0);
			transform.position += new Vector3(0, -depth, 0);
		}
	}

	
	protected override void onBump() {
		soundBump.PlayMutated(0.05f, 15);
	}


	protected override void onMove() {
		soundMove.PlayMutated(0.05f, 15);
	}




}
