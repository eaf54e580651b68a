using UnityEngine;
using System;

// The start: builds the scene, then plays one typed command a line (left, right, up, down, space,
// or an empty line to wait), each held for one frame and followed by about a second of frames,
// and prints what the screen would show.
Scene.build();

TextMesh title = GameObject.Find("TextTitle").GetComponent<TextMesh>();
TextMesh score = GameObject.Find("TextScore").GetComponent<TextMesh>();
Player player = GameObject.Find("Player").GetComponent<Player>();
string[] facings = { "right", "down", "left", "up" };

string line;
while ((line = Console.ReadLine()) != null) {
	Console.WriteLine("> " + line);
	switch (line.Trim()) {
		case "left": Input.axes["Horizontal"] = -1; break;
		case "right": Input.axes["Horizontal"] = 1; break;
		case "up": Input.axes["Vertical"] = 1; break;
		case "down": Input.axes["Vertical"] = -1; break;
		case "space": Input.axes["Any"] = 1; break;
		case "": break;
		default: Console.WriteLine("unknown command: " + line); break;
	}

	for (float t = 0; t < 1; t += PlayerLoop.step) {
		PlayerLoop.RunFrame();
		Input.axes.Clear();
	}

	if (title.color.a > 0 && title.text != "") {
		Console.WriteLine("title: " + title.text.Trim());
	}
	if (score.color.a > 0 && score.text != "") {
		Console.WriteLine("score: " + score.text.Replace("\r\n", "\r\n       "));
	}
	Console.WriteLine("player: tile " + player.col + "," + player.row + " of " + player.terrain.name);
	foreach (Enemy enemy in player.terrain.getEnemies()) {
		Console.WriteLine(enemy.GetType().Name + ": tile " + enemy.col + "," + enemy.row + ", facing " + facings[enemy.rotation]);
	}
}
