/*
 * Indexes game objects by the integer tiles their colliders cover, on a 300 by 300 grid for tiles
 * -150 to 149. Register and UnRegister add or remove an object on every covered tile. ObjectsAt
 * answers per-tile lookups for Building's source scan and for CanPlace, which checks a new
 * object's footprint before it is built.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameState : MonoBehaviour {

	[System.Serializable]
	public class BuildOption {
		public Building Type;
		public Resource Resource;
		public int Price;
	}

	public List<BuildOption> AvailabeBuildings;

	/// <summary>
	/// One lazily created list per tile, at index x + 150 + (y + 150) * 300. Tile (-150, -150) maps
	/// to 0.
	/// </summary>
	private List<GameObject>[] tiles = new List<GameObject>[size * size];
	private delegate void DoAtIdx(int idx);
	private delegate void DoAt(int x, int y);
	public const int size = 300, mind = -150, maxd = 150;
	/// <summary>
	/// Returned for out-of-range or unused tiles and shared by every caller, so callers must not
	/// add to it.
	/// </summary>
	private List<GameObject> empty = new List<GameObject>();

	private void iterateIdx(GameObject go, DoAtIdx d){
		var bmin = go.GetComponent<Collider2D> ().bounds.min;
		var bmax = go.GetComponent<Collider2D> ().bounds.max;
		// Covers tiles floor(min + 0.5) up to but excluding floor(max + 0.5). Bounds 9 to 11 give
		// tiles 9 and 10.
		for (int x = Mathf.FloorToInt (bmin.x + 0.5f); x < Mathf.FloorToInt (bmax.x + 0.5f); x++) {
			for (int y = Mathf.FloorToInt (bmin.y + 0.5f); y < Mathf.FloorToInt (bmax.y + 0.5f); y++) {
				int i = x + maxd + ((y + maxd) * size);
				d (i);
			}
		}
	}

	private void iterateCoords(GameObject go, DoAt d){
		var bmin = go.GetComponent<Collider2D> ().bounds.min;
		var bmax = go.GetComponent<Collider2D> ().bounds.max;
		for (int x = Mathf.FloorToInt (bmin.x + 0.5f); x < Mathf.FloorToInt (bmax.x + 0.5f); x++) {
			for (int y = Mathf.FloorToInt (bmin.y + 0.5f); y < Mathf.FloorToInt (bmax.y + 0.5f); y++) {
				d (x, y);
			}
		}
	}

	private void put(GameObject go, bool register){
		iterateIdx(go, delegate(int idx) {
			if (tiles [idx] == null) {
				tiles [idx] = new List<GameObject> ();
			}	
			if (register) {
				tiles [idx].Add (go);
			} else {
				tiles [idx].Remove(go);
			}
		});
	}

	private bool oob(int x, int y){
		// The upper limits are exclusive, so tiles -150 to 149 are accepted.
		return x < mind || y < mind || x >= maxd || y >= maxd;
	}

	public void Register(GameObject go){
		put (go, true);
	}

	public void UnRegister(GameObject go){
		put (go, false);
	}

	public List<GameObject> ObjectsAt(int x, int y){
		if (oob (x, y)) {
			return empty;
		}
		int i = x + maxd + ((y + maxd) * size);
		if (tiles [i] == null) {
			return empty;
		} else {
			return tiles [i];
		}
	}

	/// <summary>
	/// Fails if any covered tile is out of range or occupied. With NeedsSource set, a covered tile
	/// also needs an orthogonal neighbour holding a building whose SourceOf matches it.
	/// </summary>
	public bool CanPlace(GameObject go){
		var b = go.GetComponent<Building> ();
		bool canPlace = true;
		bool foundSource = b.NeedsSource == null;
		iterateCoords(go, delegate(int x, int y) {
			if(oob(x, y)){
				canPlace = false;
			}
			if(ObjectsAt(x, y).Count > 0){
				canPlace = false;
			}
			if(b.NeedsSource != null){
				foreach(var r in ObjectsAt(x + 1, y)){
					var bb = r.GetComponent<Building>();
					if(bb != null && bb.SourceOf == b.NeedsSource){
						foundSource = true;
						break;
					}
				}
				foreach(var r in ObjectsAt(x - 1, y)){
					var bb = r.GetComponent<Building>();
					if(bb != null && bb.SourceOf == b.NeedsSource){
						foundSource = true;
						break;
					}
				}
				foreach(var r in ObjectsAt(x, y + 1)){
					var bb = r.GetComponent<Building>();
					if(bb != null && bb.SourceOf == b.NeedsSource){
						foundSource = true;
						break;
					}
				}
				foreach(var r in ObjectsAt(x, y - 1)){
					var bb = r.GetComponent<Building>();
					if(bb != null && bb.SourceOf == b.NeedsSource){
						foundSource = true;
						break;
					}
				}
			}
		});
		return canPlace && foundSource;
	}
}
