// A plain stand-in for the Unity engine: vectors, rotations, bounds, colours and Mathf, holding only
// what the game's scripts and the start call.
using System;

namespace UnityEngine {

	public struct Vector2 {

		public float x, y;

		public Vector2(float x, float y){
			this.x = x;
			this.y = y;
		}

		public float sqrMagnitude {
			get { return x * x + y * y; }
		}

		public float magnitude {
			get { return Mathf.Sqrt (sqrMagnitude); }
		}

		public void Normalize(){
			float m = magnitude;
			if (m > 0) {
				x /= m;
				y /= m;
			}
		}

		public static float Distance(Vector2 a, Vector2 b){
			return (a - b).magnitude;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b){
			return new Vector2 (a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b){
			return new Vector2 (a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator *(Vector2 a, float d){
			return new Vector2 (a.x * d, a.y * d);
		}

		public static implicit operator Vector2(Vector3 v){
			return new Vector2 (v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v){
			return new Vector3 (v.x, v.y, 0);
		}
	}

	public struct Vector3 {

		public float x, y, z;
		public static readonly Vector3 zero = new Vector3 ();

		public Vector3(float x, float y, float z){
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float sqrMagnitude {
			get { return x * x + y * y + z * z; }
		}

		public Vector3 normalized {
			// A zero vector gives NaN components in this stub, since it divides by a zero length,
			// unlike Unity, which returns the zero vector.
			get { return this * (1 / Mathf.Sqrt (sqrMagnitude)); }
		}

		public static float Distance(Vector3 a, Vector3 b){
			return Mathf.Sqrt ((a - b).sqrMagnitude);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b){
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b){
			return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d){
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}
	}

	public struct Vector2Int {

		public int x, y;

		public Vector2Int(int x, int y){
			this.x = x;
			this.y = y;
		}

		public static Vector2Int operator +(Vector2Int a, Vector2Int b){
			return new Vector2Int (a.x + b.x, a.y + b.y);
		}
	}

	/// <summary>
	/// Rotations about the z axis only, the only ones that the 2D scripts make.
	/// </summary>
	public struct Quaternion {

		public float z, w;
		public static readonly Quaternion identity = new Quaternion { w = 1 };

		public Vector3 eulerAngles {
			set {
				z = Mathf.Sin (value.z * Mathf.PI / 360);
				w = Mathf.Cos (value.z * Mathf.PI / 360);
			}
		}

		/// <summary>
		/// Interpolates the shorter way round and normalizes the result.
		/// </summary>
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t){
			t = Math.Clamp (t, 0, 1);
			float sign = a.z * b.z + a.w * b.w < 0 ? -1 : 1;
			float z = a.z + (b.z * sign - a.z) * t, w = a.w + (b.w * sign - a.w) * t;
			float m = Mathf.Sqrt (z * z + w * w);
			return new Quaternion { z = z / m, w = w / m };
		}
	}

	public struct Bounds {

		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size){
			this.center = center;
			this.size = size;
		}

		public Vector3 min {
			get { return center - size * 0.5f; }
		}

		public Vector3 max {
			get { return center + size * 0.5f; }
		}
	}

	public struct Color {

		public float r, g, b, a;
		public static readonly Color red = new Color { r = 1, a = 1 };
	}

	public static class Mathf {

		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 57.29578f;

		public static float Sqrt(float f){
			return (float)Math.Sqrt (f);
		}

		public static float Pow(float f, float p){
			return (float)Math.Pow (f, p);
		}

		public static float Sin(float f){
			return (float)Math.Sin (f);
		}

		public static float Cos(float f){
			return (float)Math.Cos (f);
		}

		public static float Atan2(float y, float x){
			return (float)Math.Atan2 (y, x);
		}

		public static float Min(float a, float b){
			return Math.Min (a, b);
		}

		public static int Min(int a, int b){
			return Math.Min (a, b);
		}

		public static float Max(float a, float b){
			return Math.Max (a, b);
		}

		public static int Abs(int i){
			return Math.Abs (i);
		}

		/// <summary>
		/// Halves round to even.
		/// </summary>
		public static float Round(float f){
			return (float)Math.Round (f);
		}

		public static int RoundToInt(float f){
			return (int)Math.Round (f);
		}

		public static int FloorToInt(float f){
			return (int)Math.Floor (f);
		}
	}
}
