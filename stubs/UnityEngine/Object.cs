// A plain stand-in for the Unity engine: the object model (objects, components, the scene and its
// prefabs), holding only what the game's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public class HideInInspector : Attribute {
	}

	public class Object {

		internal bool destroyed;

		public virtual string name { get; set; }

		/// <summary>
		/// A destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object a, Object b){
			if (b is null) {
				return a is null || a.destroyed;
			}
			if (a is null) {
				return b.destroyed;
			}
			return ReferenceEquals (a, b);
		}

		public static bool operator !=(Object a, Object b){
			return !(a == b);
		}

		public override bool Equals(object o){
			return base.Equals (o);
		}

		public override int GetHashCode(){
			return base.GetHashCode ();
		}

		public static T Instantiate<T>(T original) where T : Object {
			var source = original as GameObject ?? (original as Component).gameObject;
			return Instantiate (original, source.transform.position, source.transform.rotation);
		}

		/// <summary>
		/// Copies the GameObject of the original, with its children, into the scene and returns the
		/// copy, or the copy's component when a component is given.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			var source = original as GameObject ?? (original as Component).gameObject;
			var copy = source.Copy (source.name + "(Clone)");
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.Enter ();
			if (original is GameObject) {
				return copy as T;
			}
			return copy.components [source.components.IndexOf (original as Component)] as T;
		}

		/// <summary>
		/// Carried out after the frame's updates, or once the given seconds have passed.
		/// </summary>
		public static void Destroy(GameObject obj, float t = 0){
			Engine.doomed.Add (new KeyValuePair<GameObject, float> (obj, Time.time + t));
		}

		/// <summary>
		/// Finds the components of that type on active scene objects, enabled or not.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			var found = new List<T> ();
			foreach (var go in Engine.objects) {
				if (go.live) {
					foreach (var c in go.components) {
						if (c is T t) {
							found.Add (t);
						}
					}
				}
			}
			return found.ToArray ();
		}

		public static T FindObjectOfType<T>() where T : Object {
			var found = FindObjectsOfType<T> ();
			return found.Length > 0 ? found [0] : null;
		}
	}

	public class GameObject : Object {

		internal List<Component> components = new List<Component> ();
		internal bool inScene;
		public int layer;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name) : this (name, true) {
		}

		internal GameObject(string name, bool scene){
			this.name = name;
			transform = new Transform (this);
			if (scene) {
				inScene = true;
				Engine.objects.Add (this);
			}
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// In the scene and active: updated, found, hit and drawn.
		/// </summary>
		internal bool live {
			get { return inScene && activeInHierarchy; }
		}

		public void SetActive(bool value){
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			var c = new T ();
			c.gameObject = this;
			components.Add (c);
			if (c is Behaviour b && live) {
				b.Call ("OnEnable");
			}
			return c;
		}

		public T GetComponent<T>(){
			foreach (var c in components) {
				if (c is T t) {
					return t;
				}
			}
			return default (T);
		}

		public T GetComponentInChildren<T>(){
			var found = GetComponentsInChildren<T> ();
			return found.Length > 0 ? found [0] : default (T);
		}

		/// <summary>
		/// The components of this object and its subtree; inactive objects only when asked.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false){
			var found = new List<T> ();
			if (!includeInactive && !activeInHierarchy) {
				return found.ToArray ();
			}
			foreach (var c in components) {
				if (c is T t) {
					found.Add (t);
				}
			}
			foreach (var child in transform.children) {
				found.AddRange (child.gameObject.GetComponentsInChildren<T> (includeInactive));
			}
			return found.ToArray ();
		}

		/// <summary>
		/// A copy outside the scene: each component a new object of its class with its public fields
		/// copied, lists and serializable classes afresh, references to other objects kept.
		/// </summary>
		internal GameObject Copy(string copyName){
			var copy = new GameObject (copyName, false);
			copy.layer = layer;
			copy.activeSelf = activeSelf;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.rotation = transform.rotation;
			foreach (var c in components) {
				var n = (Component)Activator.CreateInstance (c.GetType ());
				n.gameObject = copy;
				CopyFields (c, n);
				if (c is Behaviour b) {
					((Behaviour)n).on = b.on;
				}
				copy.components.Add (n);
			}
			foreach (var child in transform.children) {
				child.gameObject.Copy (child.gameObject.name).transform.SetParent (copy.transform);
			}
			return copy;
		}

		static void CopyFields(object from, object to){
			foreach (var f in from.GetType ().GetFields (BindingFlags.Public | BindingFlags.Instance)) {
				f.SetValue (to, Clone (f.GetValue (from)));
			}
		}

		static object Clone(object value){
			if (value is IList list) {
				var copy = (IList)Activator.CreateInstance (value.GetType ());
				foreach (var item in list) {
					copy.Add (Clone (item));
				}
				return copy;
			}
			if (value == null || value is string || value is Object || !value.GetType ().IsClass || !value.GetType ().IsDefined (typeof (SerializableAttribute), false)) {
				return value;
			}
			var fresh = Activator.CreateInstance (value.GetType ());
			CopyFields (value, fresh);
			return fresh;
		}

		/// <summary>
		/// Puts a copy and its children into the scene, calling OnEnable on their enabled behaviours.
		/// </summary>
		internal void Enter(){
			inScene = true;
			Engine.objects.Add (this);
			foreach (var c in components) {
				if (c is Behaviour b && b.on && live) {
					b.Call ("OnEnable");
				}
			}
			foreach (var child in transform.children) {
				child.gameObject.Enter ();
			}
		}

		/// <summary>
		/// Destroys the object and its children: OnDisable runs, and they leave the scene.
		/// </summary>
		internal void Remove(){
			if (destroyed) {
				return;
			}
			foreach (var c in components) {
				if (c is Behaviour b && b.on && live) {
					b.Call ("OnDisable");
				}
				c.destroyed = true;
			}
			destroyed = true;
			inScene = false;
			Engine.objects.Remove (this);
			foreach (var child in transform.children.ToArray ()) {
				child.gameObject.Remove ();
			}
			if (transform.parent != null) {
				transform.parent.children.Remove (transform);
			}
		}
	}

	public class Transform {

		internal GameObject gameObject;
		internal List<Transform> children = new List<Transform> ();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;

		internal Transform(GameObject owner){
			gameObject = owner;
		}

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Vector3 eulerAngles {
			set { rotation.eulerAngles = value; }
		}

		/// <summary>
		/// Keeps the world position.
		/// </summary>
		public void SetParent(Transform p){
			var world = position;
			if (parent != null) {
				parent.children.Remove (this);
			}
			parent = p;
			p.children.Add (this);
			position = world;
		}

		public void Translate(Vector3 delta){
			position += delta;
		}
	}

	public class Component : Object {

		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>(){
			return gameObject.GetComponent<T> ();
		}
	}

	public class Behaviour : Component {

		internal bool on = true;
		internal bool started;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo> ();

		/// <summary>
		/// Setting it on an object in the scene calls OnEnable or OnDisable.
		/// </summary>
		public bool enabled {
			get { return on; }
			set {
				if (on != value) {
					on = value;
					if (gameObject.live) {
						Call (value ? "OnEnable" : "OnDisable");
					}
				}
			}
		}

		/// <summary>
		/// Calls the script's message method of that name, when it has one.
		/// </summary>
		internal void Call(string message){
			var key = (GetType (), message);
			if (!methods.TryGetValue (key, out var m)) {
				m = methods [key] = GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			if (m != null) {
				m.Invoke (this, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
	}
}
