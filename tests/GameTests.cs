/*
 * Plays the game through the engine's static player loop and checks what it leaves behind: actor
 * tiles, transforms, text alpha, meshes and the console. The constructor rebuilds the world, then
 * routes Console output into a buffer, so every sound the synth prints can be counted later by the
 * start of its line. press, wait and play all go through PlayerLoop.RunFrame, so Time.time moves
 * on by one step for each frame they run. startGame and exitLevel run frames until the title text
 * or the player's terrain changes, capped at 30 and 150 frames.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The engine stand-in's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test begins from an empty world with the example's scene, after its first frame, and plays
/// it through the engine stand-in's player loop and input axes. Level 1's rows are 1136, 101x and
/// 1111 in steps of 2, x being deadly; its walker stands at 0,2 facing left and its exit at 3,2.
/// </summary>
public class GameTests {

	// The routes from each level's start to its exit.
	static readonly string[] ROUTES = { "rruur", "ur", "u", "rr", "rr", "r", "r" };

	/// <summary>
	/// count matches a sound by these leading settings, so a sound with more values after them
	/// still counts; SOUND_MOVE and SOUND_ENEMY differ only in their sixth value.
	/// </summary>
	const string SOUND_MOVE = "sound played: 2,0,0.0319,0.3049,0.1497,0.4094,";
	const string SOUND_BUMP = "sound played: 3,0.05,0.05,";
	const string SOUND_ENEMY = "sound played: 2,0,0.0319,0.3049,0.1497,0.32,";
	const string SOUND_DIE = "sound played: 3,0.04,";
	const string SOUND_LEVEL = "sound played: 0,0,0.0495,";

	/// <summary>
	/// Receives only what is printed after Scene.build, because SetOut runs after it.
	/// </summary>
	private StringWriter console = new StringWriter();
	private Player player;
	private EnemyWalker walker;
	private TextMesh title;

	public GameTests() {
		// GameObject.all and the started set are static, so Reset must come first or the last
		// test's objects would still run; the RunFrame at the end calls Start on every script, so
		// each test begins on a started scene.
		PlayerLoop.Reset();
		Scene.build();
		Console.SetOut(console);
		player = find<Player>("Player");
		walker = find<EnemyWalker>("EnemyWalker");
		title = find<TextMesh>("TextTitle");
		PlayerLoop.RunFrame();
	}

	private static T find<T>(string __name) where T : Component {
		return GameObject.Find(__name).GetComponent<T>();
	}

	/// <summary>
	/// Runs frames until t reaches the given time: at a step of 1/30, wait(0.25f) runs 8 frames,
	/// since 7/30 is below 0.25 and 8/30 is not.
	/// </summary>
	private static void wait(float __seconds) {
		for (float t = 0; t < __seconds; t += PlayerLoop.step) {
			PlayerLoop.RunFrame();
		}
	}

	/// <summary>
	/// The axis is set for exactly one frame; Clear then removes every axis, not only this one.
	/// </summary>
	private static void press(string __axis, float __value) {
		Input.axes[__axis] = __value;
		PlayerLoop.RunFrame();
		Input.axes.Clear();
	}

	// l, r, u and d are the arrows, each followed by a second of frames.
	private static void play(string __moves) {
		// For example, "ur" sets Vertical to 1 for one frame, waits a second, then does the same
		// with Horizontal.
		foreach (char move in __moves) {
			press(move == 'l' || move == 'r' ? "Horizontal" : "Vertical", move == 'l' || move == 'd' ? -1 : 1);
			wait(1);
		}
	}

	// Runs up to the frame that starts the first level.
	private void startGame() {
		press("Any", 1);
		// The 30-frame cap ends the loop even if the prompt never goes away.
		for (int i = 0; i < 30 && title.text.Contains("P r e s s"); i++) {
			PlayerLoop.RunFrame();
		}
	}

	// Runs up to the frame that starts the next level.
	private void exitLevel(string __route) {
		// The terrain is read before the route, so the loop can spot the switch by reference; one
		// further frame runs after it is seen.
		TiledTerrain from = player.terrain;
		play(__route);
		for (int i = 0; i < 150 && player.terrain == from; i++) {
			PlayerLoop.RunFrame();
		}
		PlayerLoop.RunFrame();
	}

	private int count(string __sound) {
		// Splitting on '\n' can leave a trailing '\r' on a line, which does not matter to
		// StartsWith.
		return console.ToString().Split('\n').Count(line => line.StartsWith(__sound));
	}

	private static (int, int) tile(Actor __actor) {
		// A tuple lets Assert.Equal compare column and row together.
		return (__actor.col, __actor.row);
	}


	[Fact]
	public void titleScreenFadesOnSpaceAndStartsTheFirstLevel() {
		Assert.Equal(string.Concat(Enumerable.Repeat("\r\n", 23)) + "P r e s s   S p a c e", title.text);
		// An arrow press, even at half strength, is expected to leave the title fully opaque; only
		// Any starts the fade.
		press("Horizontal", 0.5f);
		wait(1);
		Assert.Equal(1, title.color.a);

		press("Any", 1);
		wait(0.25f);
		Assert.InRange(title.color.a, 0.3f, 0.7f);
		Assert.Equal(title.color.a, find<MeshRenderer>("TitleScreen").material.color.a);
		wait(0.5f);
		Assert.Equal("L e v e l   1", title.text);
	}

	[Fact]
	public void levelEntryPutsEnemiesBackAndFadesTheNameInAndOut() {
		// The walker is moved off its start first, so the assertion below shows that entering the
		// level puts it back at 0,2.
		walker.teleportTo(2, 2);
		startGame();
		Assert.Equal((0, 2), tile(walker));
		Assert.Equal("L e v e l   1", title.text);

		// Taken from the level start, the name is about half faded in at 0.5 s, full at 2 s,
		// fading at 3.5 s and gone by 5.5 s.
		wait(0.5f);
		Assert.InRange(title.color.a, 0.4f, 0.6f);
		wait(1.5f);
		Assert.Equal(1, title.color.a);
		wait(1.5f);
		Assert.InRange(title.color.a, 0.6f, 0.9f);
		wait(2);
		Assert.Equal(0, title.color.a);
	}

	[Fact]
	public void playerMovesOneTileOrBumpsBack() {
		startGame();
		Vector3 from = player.transform.position;
		Vector3 to = player.terrain.getTileCenter(1, 0);

		press("Horizontal", 1);
		wait(0.15f);
		// The tile changes at once, while the position is still on its way: at least one unit past
		// the start and one short of tile 1,0's centre.
		Assert.Equal((1, 0), tile(player));
		Assert.InRange(player.transform.position.x, from.x + 1, to.x - 1);
		wait(0.5f);
		Assert.Equal(to, player.transform.position);

		// Down leaves the grid.
		press("Vertical", -1);
		wait(0.1f);
		// A bump dips toward smaller z, then returns to the tile centre, and it plays the bump
		// sound in place of the move sound.
		Assert.True(player.transform.position.z < to.z);
		Assert.Equal((1, 0), tile(player));
		wait(0.5f);
		Assert.Equal(to, player.transform.position);
		Assert.Equal(1, count(SOUND_MOVE));
		Assert.Equal(1, count(SOUND_BUMP));
	}

	[Fact]
	public void canMoveKeepsToTheGridAndClimbsOfAtMostFour() {
		// Heights are in steps of 2: 1,0 to 2,0 rises 4 units and is allowed, 2,0 to 3,0 rises 6
		// and is refused; from 1,0, tile 1,1 has height 0 and is refused.
		Assert.False(player.canMove(-1, 0));
		player.teleportTo(1, 0);
		Assert.False(player.canMove(0, 1));
		Assert.True(player.canMove(1, 0));
		player.teleportTo(2, 0);
		Assert.False(player.canMove(1, 0));
		Assert.True(player.canMove(0, 1));

		// An enemy's tile is free only when occupancy is not checked.
		player.teleportTo(1, 2);
		// 0,2 holds the walker; passing false skips that check.
		Assert.False(player.canMove(-1, 0));
		Assert.True(player.canMove(-1, 0, false));
	}

	[Fact]
	public void cancelActionsRollsBackAMoveOrTurnAndABumpStaysOnItsTile() {
		// No frame runs between move and cancelActions, so this tests a rollback of the tile,
		// which move has already changed.
		player.move(1, 0);
		Assert.True(player.isMoving);
		player.cancelActions();
		Assert.Equal((0, 0), tile(player));

		player.turn(-1);
		Assert.Equal(Actor.ROTATION_UP, player.rotation);
		player.cancelActions();
		Assert.Equal(Actor.ROTATION_RIGHT, player.rotation);

		player.move(-1, 0);
		Assert.True(player.isBumping);
		wait(0.3f);
		Assert.False(player.isActing);
		Assert.Equal((0, 0), tile(player));
		Assert.Equal(player.terrain.getTileCenter(0, 0), player.transform.position);
	}

	[Fact]
	public void enemiesActOnceAfterEachPlayerMove() {
		startGame();
		// Three moves leave the walker in place, yet the count below is 4, so an enemy sound is
		// expected after every player move.
		play("rru");
		Assert.Equal((0, 2), tile(walker));

		// 2,2 is straight ahead of the walker.
		play("u");
		Assert.Equal((1, 2), tile(walker));
		Assert.Equal(4, count(SOUND_ENEMY));
	}

	[Fact]
	public void knightStepsAlongTheBiggerGapAndAPlainEnemyOnlyLogs() {
		Enemy knight = find<TiledTerrain>("Terrain1").getEnemies()[1];

		// The knight at index 1 is the one placed at 3,0; toward 1,1 the column gap is 2 and the
		// row gap 1, so it steps to 2,0.
		knight.decideNextMovement(1, 1);
		Assert.Equal((2, 0), tile(knight));
		knight.cancelActions();

		// A tie takes the row axis.
		knight.decideNextMovement(2, 1);
		Assert.Equal((3, 1), tile(knight));
		knight.cancelActions();

		// With no gap on either axis the knight does not act at all.
		knight.decideNextMovement(3, 0);
		Assert.False(knight.isActing);

		new GameObject("Enemy").AddComponent<Enemy>().decideNextMovement(0, 0);
		Assert.Contains("base decide", console.ToString());
	}

	[Fact]
	public void turnerTurnsTheShortWayRoundThenSteps() {
		EnemyTurner turner = find<EnemyTurner>("EnemyTurner");

		// From up to right is +1 round the end of the range.
		turner.decideNextMovement(1, 0);
		Assert.True(turner.isTurning);
		Assert.Equal(Actor.ROTATION_RIGHT, turner.rotation);
		wait(0.4f);

		turner.decideNextMovement(1, 1);
		Assert.Equal((2, 1), tile(turner));
		wait(0.4f);

		// Not straight ahead, but already facing the bigger gap.
		turner.decideNextMovement(0, 0);
		Assert.Equal((1, 1), tile(turner));
	}

	[Fact]
	public void anEnemyBlockedByOneThatMovesLaterTriesAgain() {
		// On level 2 the knights start at 4,0 and 3,0; after one player move both are one tile
		// left, though 3,0 was taken when the first one's turn came.
		startGame();
		exitLevel(ROUTES[0]);
		play("r");

		List<Enemy> knights = player.terrain.getEnemies();
		Assert.Equal((3, 0), tile(knights[0]));
		Assert.Equal((2, 0), tile(knights[1]));
	}

	[Fact]
	public void anEnemySteppingOntoThePlayerKillsItAndTheLevelRestarts() {
		startGame();
		// The player goes 0,0, 1,0, 2,0, 2,1 and ends at 2,2 on the top row, so the next up is a
		// bump.
		play("rruu");

		// A bump at the top edge leaves the player straight ahead of the walker.
		play("u");
		Assert.Equal(1, count(SOUND_DIE));
		// After death the player stays on its tile until the restart a second later.
		Assert.Equal((2, 2), tile(player));

		wait(1);
		Assert.Equal((0, 0), tile(player));
		Assert.Equal((0, 2), tile(walker));
		Assert.Equal(0, title.color.a);
	}

	[Fact]
	public void deadlyTilesAndAnEnemyOnTheExitKill() {
		startGame();
		// This route ends on 3,1, the x tile of row 1.
		play("rrur");
		Assert.Equal(1, count(SOUND_DIE));
		wait(1);
		Assert.Equal((0, 0), tile(player));

		// With the walker on the exit, the full route dies on it, so no level sound plays.
		walker.teleportTo(3, 2);
		play("rruur");
		Assert.Equal(2, count(SOUND_DIE));
		Assert.Equal(0, count(SOUND_LEVEL));
	}

	[Fact]
	public void theExitSinksThePlayerIntoTheNextLevel() {
		startGame();
		play(ROUTES[0]);
		Assert.Equal(1, count(SOUND_LEVEL));
		Vector3 exit = player.terrain.getTileCenter(3, 2);

		wait(1);
		// A second after reaching the exit, the player is sinking below the exit tile's centre.
		Assert.True(player.isDigging);
		Assert.True(player.transform.position.y < exit.y);

		wait(2.5f);
		Assert.Equal("Level 2", player.terrain.name);
		Assert.Equal((0, 0), tile(player));
		Assert.Equal("L e v e l   2", title.text);
	}

	[Fact]
	public void theEndScreenCountsTheMovesSinceEachLevelsLastStart() {
		TextMesh score = find<TextMesh>("TextScore");
		startGame();
		// The death on 3,1 resets the count; the bump from d counts as a move, so level 1 scores 1
		// + 5 = 6.
		play("rrur");
		wait(1);
		play("d");
		for (int i = 0; i < 6; i++) {
			exitLevel(ROUTES[i]);
		}

		string[] lines = { "Level 1  6 moves", "Level 2  2 moves", "Level 3  1 moves", "Level 4  2 moves", "Level 5  2 moves", "Level 6  1 moves" };
		// Each line is spaced letter by letter, and the lines are joined by \r\n.
		Assert.Equal(string.Join("\r\n", lines.Select(line => string.Join(" ", line.ToCharArray()))), score.text);
		wait(1);
		Assert.InRange(score.color.a, 0.4f, 0.6f);
		wait(1.2f);
		Assert.Equal(1, score.color.a);

		// Leaving the end level goes back to level 1 and hides the score.
		exitLevel(ROUTES[6]);
		Assert.Equal("L e v e l   1", title.text);
		Assert.Equal(0, score.color.a);
	}

	[Fact]
	public void theCameraJumpsOnTheFirstFrameThenEasesThirtyPercent() {
		Transform camera = GameObject.Find("Camera").transform;
		// The camera sits at this offset from the player as soon as the first frame has run.
		Vector3 offset = new Vector3(100, 150, -100);
		Assert.Equal(player.transform.position + offset, camera.position);

		Vector3 from = camera.position;
		player.teleportTo(1, 0);
		// Main looks at the player before the player's own update moves it.
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		Vector3 to = player.transform.position + offset;
		// Only one 30% ease step is expected over the two frames, since the first one still sees
		// the player's old position.
		Assert.Equal(from.x + (to.x - from.x) * 0.3f, camera.position.x, 3);
	}

	[Fact]
	public void theExitMarkerSpinsAndPulsesItsPartsInPlace() {
		ExitMarker marker = find<ExitMarker>("ExitMarker");
		wait(1);
		Assert.Equal(marker.terrain.getTileCenter(3, 2), marker.transform.position);
		// The marker itself is not turned; only its parts are.
		Assert.Equal(1, marker.transform.rotation.w);

		float[] degreesPerSecond = { 8, 20, -18 };
		float[] pulses = { 1.8f, 1.1f, 1.4f };
		string[] parts = { "Base", "Star1", "Star2" };
		for (int i = 0; i < 3; i++) {
			Transform part = marker.transform.Find(parts[i]);
			// A turn about z by Time.time times the rate in degrees gives a quaternion z of
			// sin(degrees·π/360).
			Assert.Equal(Math.Sin(Time.time * degreesPerSecond[i] * Math.PI / 360), part.rotation.z, 3);
			// The scale uses the time one step earlier, because RunFrame advances Time.time after
			// the scripts have run.
			Assert.Equal(1 + Math.Sin((Time.time - PlayerLoop.step) * pulses[i]) * 0.1, part.localScale.x, 4);
		}
	}

	[Fact]
	public void theTerrainMeshHasTopsWallsAndRimsInEachTilesMaterial() {
		GameObject o = new GameObject("Terrain");
		o.AddComponent<MeshFilter>();
		o.AddComponent<MeshRenderer>().sharedMaterials = new Material[8];
		TiledTerrain terrain = o.AddComponent<TiledTerrain>();
		terrain.cols = 2;
		terrain.rows = 1;
		terrain.setTileMaterial(1, 0, 7);
		terrain.setTileHeights(new float[] { 2, 4 });

		// Tile 0 has its top and three rims; tile 1 the same and the wall, as the taller tile.
		Mesh mesh = o.GetComponent<MeshFilter>().mesh;
		Assert.Equal(8, mesh.subMeshCount);
		// Tile 0 gives 4 quads of 6 indices each; tile 1, the taller one, gives 5; 9 quads of 4
		// vertices make 36.
		Assert.Equal(4 * 6, mesh.GetTriangles(0).Length);
		Assert.Equal(5 * 6, mesh.GetTriangles(7).Length);
		Assert.Equal(9 * 4, mesh.vertices.Length);
		Assert.Equal(new Color32(0, 0, 0, 255), mesh.colors32[Array.FindIndex(mesh.vertices, v => v.y == 0)]);
		Assert.Equal(new Color32(255, 255, 255, 255), mesh.colors32[Array.FindIndex(mesh.vertices, v => v.y == 4)]);

		// The centre's y is the tile's height minus 3 here: 4 - 3 = 1.
		Assert.Equal(4 - 3, terrain.getTileCenter(1, 0).y);
		terrain.setTileMaterial(0, 2);
		// Setting a material leaves the centre height unchanged.
		Assert.Equal(2 - 3, terrain.getTileCenter(0, 0).y);
	}

	[Fact]
	public void terrainEditingResizesShiftsAndRebuilds() {
		TiledTerrain terrain = find<TiledTerrain>("Terrain0");
		Mesh mesh = find<MeshFilter>("Terrain0").mesh;

		terrain.cols = 2;
		terrain.rows = 2;
		terrain.cols = 3;
		// After shrinking to 2 by 2 and widening again, row 0 keeps 2,2 and row 1 keeps 2,0; the
		// new third column is 0.
		Assert.Equal(new float[] { 2, 2, 0, 2, 0, 0 }, terrain.getTileHeights());

		// New tiles come in at 0 and those pushed out are gone.
		terrain.shiftTerrain(-1, 0);
		Assert.Equal(new float[] { 2, 0, 0, 0, 0, 0 }, terrain.getTileHeights());
		terrain.shiftHeight(1);
		// Moving one step up adds 2 to every tile.
		Assert.Equal(new float[] { 4, 2, 2, 2, 2, 2 }, terrain.getTileHeights());
		Assert.Equal(4, mesh.vertices.Max(v => v.y));

		// Column 3 and index 6 both lie outside the 3 by 2 grid, so no tile should take material
		// 7.
		terrain.setTileMaterial(3, 0, 7);
		terrain.setTileMaterial(6, 7);
		Assert.DoesNotContain(7, new int[] { terrain.getTileMaterial(0, 0), terrain.getTileMaterial(1, 0), terrain.getTileMaterial(2, 0), terrain.getTileMaterial(0, 1), terrain.getTileMaterial(1, 1), terrain.getTileMaterial(2, 1) });

		terrain.tileSize = 5;
		// Three columns of 5 span -7.5 to 7.5, so column 0's centre is at x -5 and row 0's, of two
		// rows, at z -2.5.
		Assert.Equal(7.5f, mesh.vertices.Max(v => v.x));
		Assert.Equal(new Vector3(-5, 4, -2.5f), terrain.getTileCenter(0, 0));
	}

	[Fact]
	public void inTheEditorTheTerrainRebuildsAndActorsSnapEveryFrame() {
		// With isPlaying false, only scripts marked ExecuteInEditMode run.
		Application.isPlaying = false;
		Application.isEditor = true;
		Mesh mesh = find<MeshFilter>("Terrain0").mesh;
		mesh.Clear();
		walker.col = 1;

		PlayerLoop.RunFrame();
		Assert.NotEmpty(mesh.vertices);
		Assert.Equal(walker.terrain.getTileCenter(1, 2), walker.transform.position);
	}

}
