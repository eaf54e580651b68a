// A plain stand-in for the Unity engine, which is not rebuilt here: vectors, rotations, colours and maths.
using System;

namespace UnityEngine {

	public struct Vector2 {

		public float x, y;

		public Vector2(float __x, float __y) {
			x = __x;
			y = __y;
		}
	}

	/// <summary>
	/// Unlike Unity's Vector3, this one has no == operator, which in Unity counts vectors within a
	/// tiny distance of each other as equal; Equals here compares the fields exactly, as Unity's
	/// Equals does, and the tests' Assert.Equal relies on that.
	/// </summary>
	public struct Vector3 {

		public float x, y, z;

		public Vector3(float __x, float __y, float __z) {
			x = __x;
			y = __y;
			z = __z;
		}

		public static Vector3 operator +(Vector3 __a, Vector3 __b) {
			return new Vector3(__a.x + __b.x, __a.y + __b.y, __a.z + __b.z);
		}

		// t is clamped to 0..1.
		public static Vector3 Lerp(Vector3 __a, Vector3 __b, float __t) {
			__t = Math.Clamp(__t, 0f, 1f);
			return new Vector3(__a.x + (__b.x - __a.x) * __t, __a.y + (__b.y - __a.y) * __t, __a.z + (__b.z - __a.z) * __t);
		}
	}

	public struct Quaternion {

		public float x, y, z, w;

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public Quaternion(float __x, float __y, float __z, float __w) {
			x = __x;
			y = __y;
			z = __z;
			w = __w;
		}

		// Degrees, applied about z, then x, then y.
		public static Quaternion Euler(float __x, float __y, float __z) {
			return axis(__y, 0, 1, 0) * axis(__x, 1, 0, 0) * axis(__z, 0, 0, 1);
		}

		private static Quaternion axis(float __degrees, float __x, float __y, float __z) {
			double half = __degrees * Math.PI / 360;
			float s = (float)Math.Sin(half);
			return new Quaternion(__x * s, __y * s, __z * s, (float)Math.Cos(half));
		}

		public static Quaternion operator *(Quaternion __a, Quaternion __b) {
			return new Quaternion(
				__a.w * __b.x + __a.x * __b.w + __a.y * __b.z - __a.z * __b.y,
				__a.w * __b.y - __a.x * __b.z + __a.y * __b.w + __a.z * __b.x,
				__a.w * __b.z + __a.x * __b.y - __a.y * __b.x + __a.z * __b.w,
				__a.w * __b.w - __a.x * __b.x - __a.y * __b.y - __a.z * __b.z
			);
		}
	}

	public struct Color {

		public float r, g, b, a;

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }

		public Color(float __r, float __g, float __b, float __a) {
			r = __r;
			g = __g;
			b = __b;
			a = __a;
		}

		// t is clamped to 0..1.
		public static Color Lerp(Color __a, Color __b, float __t) {
			__t = Math.Clamp(__t, 0f, 1f);
			return new Color(__a.r + (__b.r - __a.r) * __t, __a.g + (__b.g - __a.g) * __t, __a.b + (__b.b - __a.b) * __t, __a.a + (__b.a - __a.a) * __t);
		}
	}

	public struct Color32 {

		public byte r, g, b, a;

		public Color32(byte __r, byte __g, byte __b, byte __a) {
			r = __r;
			g = __g;
			b = __b;
			a = __a;
		}

		public static implicit operator Color32(Color __c) {
			return new Color32(toByte(__c.r), toByte(__c.g), toByte(__c.b), toByte(__c.a));
		}

		private static byte toByte(float __value) {
			return (byte)Math.Round(Math.Clamp(__value, 0f, 1f) * 255);
		}
	}

	public static class Mathf {

		public static float Sin(float __f) {
			return (float)Math.Sin(__f);
		}

		public static float Abs(float __f) {
			return Math.Abs(__f);
		}
	}
}
