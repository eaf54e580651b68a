/*
 * Runs the game as a turn-based state machine driven from Update. The cycle goes: title screen,
 * fade, level setup, one player step, a wait for its animation, checks for enemy contact, the exit
 * and deadly tiles, then one enemy phase before the next player step. Levels are terrains looked
 * up by name, and the last one serves as a closing screen that lists the moves spent on every
 * other level. The camera follows the player each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Main : MonoBehaviour {

	const float TIME_EXIT_LEVEL = 4;
	const float TIME_SHOW_TITLE = 1;
	const float TIME_WAIT_TITLE = 2;
	const float TIME_HIDE_TITLE = 2;
	const float TIME_HIDE_TITLE_SCREEN = 0.5f;
	const float TIME_RESPAWN = 1;

	const bool FLAG_PLAYER_IMMORTAL = false;

	private enum State {
		WAITING_AT_TITLE_SCREEN = 0,
		WAITING_TITLE_SCREEN_FADE,
		WAITING_FOR_LEVEL_START,		
		WAITING_FOR_PLAYER_START,
		WAITING_FOR_PLAYER_END,
		WAITING_FOR_PLAYER_AFTER,
		WAITING_FOR_ENEMY_START,
		WAITING_FOR_ENEMY_END,
		WAITING_FOR_ENEMY_AFTER,
		EXITING_LEVEL,
		PLAYER_DEAD,
	}
	
	private int currentLevel;
	private State state;
	
	private float timeStartedExitingLevel;
	private float timePlayerDied;
	private float timeTitleDisplayed;
	private float timeTitleScreenHiding;
	
	private bool isCameraInitialized;
	private bool wasTitleDisplayedAlready;
	
	private Player player;
	private GameObject camera;
	private TextMesh textTitle;
	private TextMesh textScore;
	private MeshRenderer titleScreen;
	
	private SfxrSynth soundEnemyMove;
	private SfxrSynth soundDie;
	private SfxrSynth soundLevelChange;
	
	private TiledTerrain[] levels;
	private int[] movesPerformed;

	
	private void Start () {		
		currentLevel = 0;

		// Array order is level order; Update treats the last entry as the ending screen that shows
		// the scores.
		levels = new TiledTerrain[] {
			(TiledTerrain)GameObject.Find("Terrain0").GetComponent(typeof(TiledTerrain)),
			(TiledTerrain)GameObject.Find("Terrain1").GetComponent(typeof(TiledTerrain)),
			(TiledTerrain)GameObject.Find("Terrain2").GetComponent(typeof(TiledTerrain)),
			(TiledTerrain)GameObject.Find("Terrain3").GetComponent(typeof(TiledTerrain)),
			(TiledTerrain)GameObject.Find("Terrain4").GetComponent(typeof(TiledTerrain)),		
			(TiledTerrain)GameObject.Find("Terrain5").GetComponent(typeof(TiledTerrain)),
			(TiledTerrain)GameObject.Find("TerrainEnd").GetComponent(typeof(TiledTerrain)),			
		};
		
		// One counter per entry in levels.
		movesPerformed = new int[levels.Length];
		
		soundEnemyMove = new SfxrSynth();
		soundEnemyMove.parameters.SetSettingsString("2,,0.0319,0.3049,0.1497,0.32,,,,,,0.486,0.5524,,,,,,1,,,,,0.5");
		
		soundDie = new SfxrSynth();
		soundDie.parameters.SetSettingsString("3,0.04,0.06,0.07,0.55,0.497,0.0279,-0.36,0.1799,,0.0126,,,0.0949,0.0642,,,-0.0513,0.9541,-0.0474,0.0007,0.1171,0.0049,0.5");
		
		soundLevelChange = new SfxrSynth();
		soundLevelChange.parameters.SetSettingsString("0,,0.0495,0.3336,0.4827,0.5211,,,,,,,,,,,,,1,,,,,0.5");

		player = (Player)GameObject.Find("Player").GetComponent(typeof(Player));
		spawnPlayer();
		
		camera = GameObject.Find("Camera");
		textTitle = (TextMesh)GameObject.Find("TextTitle").GetComponent(typeof(TextMesh));
		
		textScore = (TextMesh)GameObject.Find("TextScore").GetComponent(typeof(TextMesh));
		
		titleScreen = (MeshRenderer)GameObject.Find("TitleScreen").GetComponent(typeof(MeshRenderer));
		
		isCameraInitialized = false;
		
		// Set after spawnPlayer, which leaves WAITING_FOR_LEVEL_START, so that play begins at the
		// title screen.
		state = State.WAITING_AT_TITLE_SCREEN;
	}

	
	private void Update () {

		// position camera
		Vector3 cameraPosition = new Vector3(player.transform.position.x + 100, player.transform.position.y + 150, player.transform.position.z - 100);		
		// The first frame snaps to the offset point. Later frames close 30% of the remaining gap
		// each frame, so the smoothing depends on frame rate.
		if (isCameraInitialized) {
			camera.transform.position = Vector3.Lerp(camera.transform.position, cameraPosition, 0.3f);
		}
		else {
			camera.transform.position = cameraPosition;
			isCameraInitialized = true;
		}
		camera.transform.LookAt(player.transform);
		
		// process current level
		TiledTerrain terrain = levels[currentLevel];
		ExitMarker exitMarker = terrain.getExitMarker();		
		List<Enemy> enemies = terrain.getEnemies();
		
		switch(state) {
			case State.WAITING_AT_TITLE_SCREEN:
			
				textTitle.text = "\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\nP r e s s   S p a c e";
				textTitle.color = new Color(1f, 1f, 1f, 1);
			
				// Any of the three axes at full deflection starts the fade.
				if (Math.Abs(Input.GetAxis("Horizontal")) >= 1 || Math.Abs(Input.GetAxis("Vertical")) >= 1 || Math.Abs(Input.GetAxis("Any")) >= 1)  {
					state = State.WAITING_TITLE_SCREEN_FADE;
					timeTitleScreenHiding = Time.time;
				}		
			break;
			case State.WAITING_TITLE_SCREEN_FADE:
				
				// Alpha drops from 1 to 0 over TIME_HIDE_TITLE_SCREEN, e.g. 0.25 s in gives 0.5.
				float titleFade = MathUtils.map(Time.time - timeTitleScreenHiding, 0, TIME_HIDE_TITLE_SCREEN, 1, 0, true);
				textTitle.color = new Color(1f, 1f, 1f, titleFade);
				titleScreen.material.color = new Color(1f, 1f, 1f, titleFade);			  

				if (titleFade <= 0 ) {
					state = State.WAITING_FOR_LEVEL_START;
				}			
			break;
		
			case State.WAITING_FOR_LEVEL_START:
				// Reached on first entry and after every death, since spawnPlayer returns here, so
				// the terrain and the move count reset on each attempt. The title shows only once
				// per level because its flag is cleared only while exiting.
				terrain.resetState();
				
				movesPerformed[currentLevel] = 0;
			
				state = State.WAITING_FOR_PLAYER_START;
				
				if (!wasTitleDisplayedAlready) {
					textTitle.text = getFormattedLevelName(terrain.name);
					wasTitleDisplayedAlready = true;
					
					timeTitleDisplayed = Time.time;
					
					// On the last level, lists every earlier level with its move count.
					if (currentLevel == levels.Length -1) {
						string scoreText = string.Empty;
						for (int i=0; i<levels.Length -1; i++) {

							if (i > 0) { scoreText += "\r\n"; }
							scoreText += getFormattedLevelName(levels[i].name + "  " + movesPerformed[i] + " moves");
						}
						textScore.text = scoreText;
					}
				}
			break;
		
			case State.WAITING_FOR_PLAYER_START:

				float inputH = Input.GetAxis("Horizontal");
				float inputV = Input.GetAxis("Vertical");
			
				// Only full deflection counts, and the cast turns it into a step of -1, 0 or 1 per
				// axis. Occupancy is not checked, so the player may step onto an enemy, which the
				// after-phase then treats as death. The counter grows even when the step becomes a
				// bump.
				if (Math.Abs(inputH) == 1 || Math.Abs(inputV) == 1) {
					player.move((int)inputH, (int)inputV, false);
					movesPerformed[currentLevel]++;
					
					state = State.WAITING_FOR_PLAYER_END;
				}
				
			break;
			case State.WAITING_FOR_PLAYER_END:
			
				if (!player.isActing) {
					state = State.WAITING_FOR_PLAYER_AFTER;
				}				
			break;
			case State.WAITING_FOR_PLAYER_AFTER:
			
				// Order matters: enemy contact outranks reaching the exit, and the exit outranks a
				// deadly tile.
				if (isPlayerHittingEnemies()) {
					killPlayer();
				}			
				else if (exitMarker != null && player.col == exitMarker.col && player.row == exitMarker.row) {
					// exit level				
					soundLevelChange.PlayMutated(0.05f, 15);
					
					state = State.EXITING_LEVEL;
					timeStartedExitingLevel = Time.time;
				}
				
				// if tile is deadly, kill player
				else if (terrain.getTileDeadly(player.col, player.row)) {
					killPlayer();
				}
				
				// otherwise move to enemy phase
				else {
					state = State.WAITING_FOR_ENEMY_START;
				}
			break;
			
			case State.EXITING_LEVEL:
				// Unclamped progress over TIME_EXIT_LEVEL; the player sinks and spins faster as it
				// grows.
				float t = MathUtils.map(Time.time - timeStartedExitingLevel, 0, TIME_EXIT_LEVEL, 0, 1, false);
			
				player.isDigging = true;
				player.depth = Equations.quadIn(t * 4);
				player.digSpeed = Equations.quadIn(t * 360);
							
				wasTitleDisplayedAlready = false;
				
				if (t >= 1) {
					// Wraps past the last entry back to the first level: with seven entries, index
					// 6 goes to 0.
					currentLevel = (currentLevel + 1) % levels.Length;
					spawnPlayer();				
				}
			break;			
			
			case State.WAITING_FOR_ENEMY_START:
				// All enemies are started in one frame; the next state waits until none is still
				// acting.
				moveEnemies();
				state = State.WAITING_FOR_ENEMY_END;
			break;
			case State.WAITING_FOR_ENEMY_END:
			
				bool isAnyEnemyActing = false;
			
				for (int i=0; i<enemies.Count; i++) {
					if (enemies[i].isActing) {
						isAnyEnemyActing = true;
						break;
					}
				}
				
				if (!isAnyEnemyActing) {
					state = State.WAITING_FOR_ENEMY_AFTER;
				}
				
			break;
			case State.WAITING_FOR_ENEMY_AFTER:
			
				// Checked again because an enemy may have stepped onto the player's tile.
				if (isPlayerHittingEnemies()) {
					killPlayer();				
				}
				else {
					state = State.WAITING_FOR_PLAYER_START;
				}
			
			break;
		
			case State.PLAYER_DEAD:
			
				float t0 = MathUtils.map(Time.time - timePlayerDied, 0, TIME_RESPAWN, 0, 1, false);			
			
				// After TIME_RESPAWN the player returns to the level start, which resets the
				// terrain.
				if (t0 >= 1) {
					spawnPlayer();
				}
			
			break;
		}
		
		// update title
		if (state != State.WAITING_AT_TITLE_SCREEN && state != State.WAITING_TITLE_SCREEN_FADE) {
			// Alpha rises over TIME_SHOW_TITLE, holds for TIME_WAIT_TITLE, then falls over
			// TIME_HIDE_TITLE. For example, 3.5 s after display gives 1 - 0.5 / 2 = 0.75.
			if (Time.time < timeTitleDisplayed + TIME_SHOW_TITLE) {
				float t3 = MathUtils.map(Time.time - timeTitleDisplayed, 0, TIME_SHOW_TITLE, 0, 1, true);
				textTitle.color = new Color(1f, 1f, 1f, t3);
			}
			else if (Time.time < timeTitleDisplayed + TIME_SHOW_TITLE + TIME_WAIT_TITLE) {			
				textTitle.color = new Color(1f, 1f, 1f, 1);
			}
			else {
				float t3 = MathUtils.map(Time.time - timeTitleDisplayed - TIME_SHOW_TITLE - TIME_WAIT_TITLE, 0, TIME_HIDE_TITLE, 1, 0, true);
				textTitle.color = new Color(1f, 1f, 1f, t3);
			}
			
			// The score fades in over TIME_HIDE_TITLE and is held opaque until the hold ends;
			// after that its colour is left unchanged. On other levels it stays hidden.
			if (currentLevel == levels.Length - 1) {
				if (Time.time < timeTitleDisplayed + TIME_HIDE_TITLE) {
					float t3 = MathUtils.map(Time.time - timeTitleDisplayed, 0, TIME_HIDE_TITLE, 0, 1, true);
					textScore.color = new Color(1f, 1f, 1f, t3);
				}		
				else if (Time.time < timeTitleDisplayed + TIME_SHOW_TITLE + TIME_WAIT_TITLE) {
					textScore.color = new Color(1f, 1f, 1f, 1);
				}		
			}
			else {
				textScore.color = new Color(1f, 1f, 1f, 0);			
			}
		}	
	}

	
	/// <summary>
	/// Puts one space between characters, e.g. "Ab" becomes "A b"; an empty name gives an empty
	/// string.
	/// </summary>
	private string getFormattedLevelName(string __name) {
		string formattedName = string.Empty;
		
		for (int i=0; i<__name.Length; i++) {
			if (i > 0) { formattedName += " "; }
			formattedName += __name.Substring(i, 1);
		}
	
		return formattedName;
	}
	
	
	/// <summary>
	/// Contact means sharing the exact tile with any enemy of the current level.
	/// </summary>
	private bool isPlayerHittingEnemies () {
		List<Enemy> enemies = levels[currentLevel].getEnemies();
			
		for (int i=0; i<enemies.Count; i++) {
			if (enemies[i].col == player.col && enemies[i].row == player.row) {
				return true;
			}
		}
		
		return false;
	}
	
	
	private void killPlayer() {
		soundDie.PlayMutated(0.05f, 15);
		
		state = State.PLAYER_DEAD;
		timePlayerDied = Time.time;
	}

	
	/// <summary>
	/// terrain must be set before teleportTo, which reads tile heights from it. The state change
	/// sends setup through WAITING_FOR_LEVEL_START.
	/// </summary>
	private void spawnPlayer() {
		player.terrain = levels[currentLevel];
		player.teleportTo(levels[currentLevel].startCol, levels[currentLevel].startRow);
		
		player.isDigging = false;
		player.depth = 0;
		player.digSpeed = 0;
			
		state = State.WAITING_FOR_LEVEL_START;
	}

	
	/// <summary>
	/// Runs up to 10 passes. Each pass asks every enemy that is not already moving to decide again,
	/// after cancelActions drops any turn or bump it began in an earlier pass. This lets a blocked
	/// enemy retry against the positions others now hold. The passes stop once one starts no new
	/// move.
	/// </summary>
	private void moveEnemies() {
		
		soundEnemyMove.PlayMutated(0.05f, 15);
		
		List<Enemy> enemies = levels[currentLevel].getEnemies();
		
		bool wasAtLeastEnemyMoved = true;
		
		for (int j=0; wasAtLeastEnemyMoved && j<10; j++) {		
			wasAtLeastEnemyMoved = false;
		
			for (int i=0; i<enemies.Count; i++) {
				if (!enemies[i].isMoving) {				
					enemies[i].cancelActions();
					enemies[i].decideNextMovement(player.col, player.row);					
					
					if (enemies[i].isMoving) {
						wasAtLeastEnemyMoved = true;
					}
				}
			}
		}
	}

	private void LateUpdate() {
	}



}
