// A plain stand-in for the Unity engine, which is not rebuilt here: time, input, the application, the log and the player loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public static class Time {
		public static float time;
		public static float deltaTime;
	}

	public static class Input {

		// The axes pressed now; the caller sets and clears them. An axis that is not here reads 0.
		public static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static float GetAxis(string __axisName) {
			float value;
			return axes.TryGetValue(__axisName, out value) ? value : 0;
		}
	}

	public static class Application {
		// A player run: playing, not the editor.
		public static bool isPlaying = true;
		public static bool isEditor = false;
	}

	public static class Debug {
		public static void Log(object __message) {
			Console.WriteLine(__message);
		}
	}

	public class ExecuteInEditMode : Attribute {}

	public class SerializeField : Attribute {}

	/// <summary>
	/// Runs every script as the engine does: each frame, Start once on each script not yet
	/// started, then Update, then LateUpdate, after which the time moves on by a fixed step.
	/// Outside play mode only scripts marked ExecuteInEditMode run.
	/// </summary>
	public static class PlayerLoop {

		public static float step = 1f / 30;
		private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

		// Begins again from an empty world.
		public static void Reset() {
			GameObject.all.Clear();
			started.Clear();
			Input.axes.Clear();
			Time.time = 0;
			Time.deltaTime = 0;
			Application.isPlaying = true;
			Application.isEditor = false;
		}

		public static void RunFrame() {
			Time.deltaTime = step;
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			foreach (GameObject o in GameObject.all.ToArray()) {
				foreach (Component c in o.components) {
					if (c is MonoBehaviour && (Application.isPlaying || c.GetType().IsDefined(typeof(ExecuteInEditMode), true))) {
						scripts.Add((MonoBehaviour)c);
					}
				}
			}
			foreach (MonoBehaviour script in scripts) {
				if (started.Add(script)) call(script, "Start");
			}
			foreach (MonoBehaviour script in scripts) call(script, "Update");
			foreach (MonoBehaviour script in scripts) call(script, "LateUpdate");
			Time.time += step;
		}

		// Calls the most derived method of that name, whatever its access.
		private static void call(MonoBehaviour __script, string __method) {
			for (Type type = __script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType) {
				MethodInfo method = type.GetMethod(__method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null) {
					((Action)method.CreateDelegate(typeof(Action), __script))();
					return;
				}
			}
		}
	}
}
