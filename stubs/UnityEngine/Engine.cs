// A plain stand-in for the Unity engine: the frame loop, time, input, the log, random numbers and
// the camera. Engine and the setters of Input and Time are for the start, which plays the engine.
using System.Collections.Generic;

namespace UnityEngine {

	public static class Engine {

		internal static List<GameObject> objects = new List<GameObject> ();
		internal static List<KeyValuePair<GameObject, float>> doomed = new List<KeyValuePair<GameObject, float>> ();

		/// <summary>
		/// A prefab: an asset outside the scene, never updated, found or hit; Instantiate copies it.
		/// </summary>
		public static GameObject Prefab(string name){
			return new GameObject (name, false);
		}

		/// <summary>
		/// Empties the scene, its clock and the input.
		/// </summary>
		public static void Clear(){
			objects.Clear ();
			doomed.Clear ();
			Time.time = 0;
			Input.mousePosition = Vector3.zero;
			Input.horizontal = Input.vertical = 0;
			Input.buttonDown = -1;
		}

		/// <summary>
		/// One frame: Start then Update on the enabled behaviours of active objects, physics, and the
		/// destroys that are due.
		/// </summary>
		public static void Frame(){
			Time.time += Time.deltaTime;
			foreach (var go in objects.ToArray ()) {
				foreach (var c in go.components) {
					if (c is Behaviour b && b.on && go.live) {
						if (!b.started) {
							b.started = true;
							b.Call ("Start");
						}
						b.Call ("Update");
					}
				}
			}
			foreach (var body in Object.FindObjectsOfType<Rigidbody2D> ()) {
				body.Step (Time.deltaTime);
			}
			Input.buttonDown = -1;
			for (int i = 0; i < doomed.Count; i++) {
				if (doomed [i].Value <= Time.time) {
					var go = doomed [i].Key;
					doomed.RemoveAt (i--);
					go.Remove ();
				}
			}
		}
	}

	public static class Time {

		/// <summary>
		/// The loop's fixed step.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float time;
	}

	public static class Input {

		public static Vector3 mousePosition;
		public static float horizontal, vertical;
		/// <summary>
		/// The mouse button pressed in this frame, or -1.
		/// </summary>
		public static int buttonDown = -1;

		public static float GetAxis(string axis){
			return axis == "Horizontal" ? horizontal : vertical;
		}

		public static bool GetMouseButtonDown(int button){
			return button == buttonDown;
		}
	}

	public static class Debug {

		public static void Log(object message){
			System.Console.WriteLine (message);
		}
	}

	public static class Random {

		static System.Random numbers = new System.Random ();

		public static void InitState(int seed){
			numbers = new System.Random (seed);
		}

		public static float Range(float min, float max){
			return min + (float)numbers.NextDouble () * (max - min);
		}

		/// <summary>
		/// The upper bound is excluded.
		/// </summary>
		public static int Range(int min, int max){
			return numbers.Next (min, max);
		}
	}

	public class Camera : Behaviour {

		public static Camera main {
			get { return Object.FindObjectOfType<Camera> (); }
		}

		/// <summary>
		/// A screen point is in world units from the camera's centre.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p){
			return transform.position + p;
		}
	}
}
