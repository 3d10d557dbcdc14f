// A plain stand-in for the Unity engine: 2D colliders, queries on their bounds and rigid bodies,
// holding only what the game's scripts and the start call.
using System.Collections.Generic;

namespace UnityEngine {

	public struct LayerMask {

		public int value;
	}

	public abstract class Collider2D : Component {

		public abstract Bounds bounds { get; }
	}

	public class BoxCollider2D : Collider2D {

		public Vector2 size = new Vector2 (1, 1);

		public override Bounds bounds {
			get { return new Bounds (transform.position, size); }
		}
	}

	public struct RaycastHit2D {

		public Collider2D collider;
	}

	public static class Physics2D {

		/// <summary>
		/// Every layer but 2, Ignore Raycast.
		/// </summary>
		const int defaultMask = ~(1 << 2);

		delegate bool Test(Bounds b);

		/// <summary>
		/// The colliders of active scene objects on the masked layers that pass the test.
		/// </summary>
		static List<Collider2D> hits(int mask, Test test){
			var found = new List<Collider2D> ();
			foreach (var c in Object.FindObjectsOfType<Collider2D> ()) {
				if ((mask >> c.gameObject.layer & 1) != 0 && test (c.bounds)) {
					found.Add (c);
				}
			}
			return found;
		}

		static bool touches(Bounds b, Vector2 p, float radius){
			float dx = Mathf.Max (Mathf.Max (b.min.x - p.x, p.x - b.max.x), 0);
			float dy = Mathf.Max (Mathf.Max (b.min.y - p.y, p.y - b.max.y), 0);
			return dx * dx + dy * dy <= radius * radius;
		}

		static bool overlaps(Bounds b, Vector2 min, Vector2 max){
			return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y;
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius){
			var found = hits (defaultMask, b => touches (b, point, radius));
			return found.Count > 0 ? found [0] : null;
		}

		public static Collider2D[] OverlapAreaAll(Vector2 a, Vector2 b){
			var min = new Vector2 (Mathf.Min (a.x, b.x), Mathf.Min (a.y, b.y));
			var max = new Vector2 (Mathf.Max (a.x, b.x), Mathf.Max (a.y, b.y));
			return hits (defaultMask, c => overlaps (c, min, max)).ToArray ();
		}

		public static int OverlapAreaNonAlloc(Vector2 a, Vector2 b, Collider2D[] results){
			var found = OverlapAreaAll (a, b);
			int n = Mathf.Min (found.Length, results.Length);
			System.Array.Copy (found, results, n);
			return n;
		}

		/// <summary>
		/// Sweeps the circle along the direction in steps of a tenth of its radius; a cast that starts
		/// inside a collider hits it.
		/// </summary>
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask){
			direction.Normalize ();
			float step = radius / 10;
			Vector2 end = origin + direction * distance, r = new Vector2 (radius, radius);
			var min = new Vector2 (Mathf.Min (origin.x, end.x), Mathf.Min (origin.y, end.y)) - r;
			var max = new Vector2 (Mathf.Max (origin.x, end.x), Mathf.Max (origin.y, end.y)) + r;
			var found = hits (layerMask, b => {
				if (!overlaps (b, min, max)) {
					return false;
				}
				for (float d = 0; d < distance + step; d += step) {
					if (touches (b, origin + direction * Mathf.Min (d, distance), radius)) {
						return true;
					}
				}
				return false;
			});
			return found.ConvertAll (c => new RaycastHit2D { collider = c }).ToArray ();
		}
	}

	public class Rigidbody2D : Component {

		public float mass = 1, drag;
		public Vector2 velocity;
		private Vector2 force;

		public void AddForce(Vector2 f){
			force += f;
		}

		/// <summary>
		/// The velocity takes the frame's forces over mass and the linear drag, then moves the object.
		/// </summary>
		internal void Step(float dt){
			velocity = (velocity + force * (dt / mass)) * (1 / (1 + dt * drag));
			transform.position += (Vector3)(velocity * dt);
			force = new Vector2 ();
		}
	}
}
