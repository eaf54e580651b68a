// A plain stand-in for the Unity engine, which is not rebuilt here: scene objects, components and transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class GameObject {

		// Every object of the scene, in the order it was made; PlayerLoop.Reset empties it.
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();

		public string name;
		public string tag;
		public Transform transform;

		public GameObject(string __name) {
			name = __name;
			transform = new Transform();
			transform.gameObject = this;
			all.Add(this);
		}

		public static GameObject Find(string __name) {
			return all.Find(o => o.name == __name);
		}

		public static GameObject[] FindGameObjectsWithTag(string __tag) {
			return all.FindAll(o => o.tag == __tag).ToArray();
		}

		public Component GetComponent(Type __type) {
			return components.Find(c => __type.IsInstanceOfType(c));
		}

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component {

		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
	}

	public class MonoBehaviour : Component {
	}

	public class Transform : Component {

		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Transform parent;

		public Transform Find(string __name) {
			GameObject child = GameObject.all.Find(o => o.transform.parent == this && o.name == __name);
			return child == null ? null : child.transform;
		}

		// Turns by the given Euler angles in degrees about the object's own axes.
		public void Rotate(Vector3 __eulers) {
			rotation = rotation * Quaternion.Euler(__eulers.x, __eulers.y, __eulers.z);
		}

		// Only a renderer would read the look direction, so it is not computed.
		public void LookAt(Transform __target) {
		}
	}
}
