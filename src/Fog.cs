/*
 * Splits fog into a quadtree as the player's units approach. Every 0.4 to 0.5 seconds, each fog
 * tile looks for colliders in a square reaching 10 units past its own edge. When it finds a
 * non-enemy Worker, it spawns four half-size tiles (if divisions is above 0) and removes itself
 * after 0.25 s.
 */
using UnityEngine;

public class Fog : MonoBehaviour {

	public int divisions;
	public GameObject FogPrefab;
	private float halfWidth;
	/// <summary>
	/// Shared by all tiles and holds 10 entries, so a check sees at most 10 overlapping colliders.
	/// </summary>
	private static Collider2D[] results = new Collider2D[10];
	private Vector2 min, max;
	private float timer;

	void Start(){
		// Half-size of the tile; divisions 3 gives halfWidth 4, a 9x9 sprite.
		halfWidth = Mathf.Pow (2, divisions) * 0.5f;
		// Search margin: divisions 3 gives m 14, a 28-unit square centred on the tile.
		float m = halfWidth + 10;
		min = new Vector2 (transform.position.x - m, transform.position.y - m);
		max = new Vector2 (transform.position.x + m, transform.position.y + m);
		GetComponent<SpriteRenderer> ().size = new Vector2 (halfWidth * 2 + 1, halfWidth * 2 + 1);
	}
	void Update () {
		timer -= Time.deltaTime;
		if (timer < 0) {
			// A random delay spreads the area checks of different tiles across frames.
			timer = Random.Range(0.4f, 0.5f);
			int n = Physics2D.OverlapAreaNonAlloc (min, max, results);
			for (int i = 0; i < n; i++) {
				var col = results [i];
				if (col.gameObject != null) {
					var worker = col.gameObject.GetComponent<Worker> ();
					if (worker != null && !worker.IsEnemy) {
						if (divisions > 0) {
							for (int x = 0; x < 2; x++) {
								for (int y = 0; y < 2; y++) {
									// Children sit at plus or minus halfWidth / 2, the centres of
									// the four quadrants.
									Vector3 childPos = new Vector3 (transform.position.x - (x - 0.5f) * halfWidth, transform.position.y - (y - 0.5f) * halfWidth, 0);
									GameObject newObj = Instantiate (FogPrefab, childPos, Quaternion.identity);
									newObj.GetComponent<Fog> ().divisions = divisions - 1;
								}
							}
						}
						Destroy (gameObject, 0.25f);
						break;
					}
				}
			}
		}
	}
}
