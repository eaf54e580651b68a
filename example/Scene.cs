using UnityEngine;
using System;

/// <summary>
/// Builds the scene objects that Main and the other scripts find by name and tag: seven small
/// made-up levels, the player, the camera, the texts and the title screen.
/// </summary>
public static class Scene {

	public static void build() {
		// Made first, so Main starts and updates before the other scripts.
		new GameObject("Main").AddComponent<Main>();

		// One string a row, from row 0 on; a digit is a tile's height in steps, x a deadly tile.
		TiledTerrain terrain = level("Terrain0", "Level 1", 3, 2, "1136", "101x", "1111");
		actor<EnemyWalker>("enemy", terrain, 0, 2, Actor.ROTATION_LEFT);
		terrain = level("Terrain1", "Level 2", 1, 1, "11111", "11111");
		actor<EnemyKnight>("enemy", terrain, 4, 0, Actor.ROTATION_RIGHT);
		actor<EnemyKnight>("enemy", terrain, 3, 0, Actor.ROTATION_RIGHT);
		terrain = level("Terrain2", "Level 3", 0, 1, "1111", "1111");
		actor<EnemyTurner>("enemy", terrain, 3, 1, Actor.ROTATION_UP);
		level("Terrain3", "Level 4", 2, 0, "123");
		level("Terrain4", "Level 5", 2, 0, "531");
		level("Terrain5", "Level 6", 1, 0, "12");
		level("TerrainEnd", "The End", 1, 0, "11");

		new GameObject("Player").AddComponent<Player>();
		new GameObject("Camera");
		new GameObject("TextTitle").AddComponent<TextMesh>();
		new GameObject("TextScore").AddComponent<TextMesh>();
		new GameObject("TitleScreen").AddComponent<MeshRenderer>();
	}

	/// <summary>
	/// A terrain started at tile 0,0, with its exit marker.
	/// </summary>
	private static TiledTerrain level(string __objectName, string __name, int __exitCol, int __exitRow, params string[] __map) {
		GameObject o = new GameObject(__objectName);
		o.AddComponent<MeshFilter>();
		o.AddComponent<MeshRenderer>().sharedMaterials = Array.ConvertAll(new int[8], i => new Material());

		TiledTerrain terrain = o.AddComponent<TiledTerrain>();
		terrain.name = __name;
		terrain.cols = __map[0].Length;
		terrain.rows = __map.Length;

		float[] heights = new float[terrain.cols * terrain.rows];
		for (int row = 0; row < terrain.rows; row++) {
			for (int col = 0; col < terrain.cols; col++) {
				bool deadly = __map[row][col] == 'x';
				heights[col + row * terrain.cols] = (deadly ? 1 : __map[row][col] - '0') * TiledTerrain.TERRAIN_STEP_HEIGHT;
				if (deadly) {
					terrain.setTileMaterial(col, row, 7);
				}
			}
		}
		terrain.setTileHeights(heights);

		ExitMarker exit = actor<ExitMarker>("exit", terrain, __exitCol, __exitRow, 0);
		foreach (string part in new string[] { "Base", "Star1", "Star2" }) {
			new GameObject(part).transform.parent = exit.transform;
		}

		return terrain;
	}

	private static T actor<T>(string __tag, TiledTerrain __terrain, int __col, int __row, int __rotation) where T : Actor, new() {
		GameObject o = new GameObject(typeof(T).Name);
		o.tag = __tag;

		T actor = o.AddComponent<T>();
		actor.terrain = __terrain;
		actor.col = __col;
		actor.row = __row;
		actor.rotation = __rotation;

		return actor;
	}

}
