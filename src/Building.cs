/*
 * Runs timed resource production for a placed structure and lets other code add to or take from
 * its stock. Each frame, while the object has no Health or is at full health, each resource entry
 * whose timer has passed its interval tries to take one unit of NeedsSource from a nearby source
 * building. It also takes one unit of each requirement from buildings linked to it by a
 * Connection, and either keeps everything it took or refunds all of it. The object registers in
 * GameState's tile grid when enabled and unregisters when its Health raises OnKill.
 */
using UnityEngine;
using System.Collections.Generic;

public class Building : MonoBehaviour {

	[System.Serializable]
	public class ResourceInstance {
		public Resource Type;
		public int Amount;
		public int Max;
		public float AmountPerSecond;
		public List<Resource> Requirements;
		[HideInInspector]
		public float timer;
	}

	[System.Serializable]
	public class BuyOption {
		public GameObject Spawn;
		public Resource Type;
		public int Price;
		[HideInInspector]
		public float timer;
	}

	public List<ResourceInstance> Resources = new List<ResourceInstance> ();
	public List<BuyOption> BuyOptions = new List<BuyOption> ();
	public Resource SourceOf;
	public Resource NeedsSource;
	public bool CanLink;
	private Health health;
	private GameState state;
	public string Description;

	void Start(){
		health = GetComponent<Health> ();
		if (health != null) {
			health.OnKill += delegate {
				FindObjectOfType<GameState>().UnRegister(gameObject);
			};
		}
		state = FindObjectOfType<GameState>();
	}

	/// <summary>
	/// Scratch lists shared by every production attempt and cleared before each one, so nothing
	/// carries over between entries or frames.
	/// </summary>
	private List<Building> inputBuildings = new List<Building>(), takenFrom = new List<Building>();
	private List<Resource> neededResources = new List<Resource>(), takenResources = new List<Resource>();

	// Update is called once per frame
	void Update () {
		if (IsActive()) {
			foreach (var r in Resources) {
				r.timer += Time.deltaTime;
				// Interval in seconds per unit: 0.5 per second gives 2 s. A rate of 0 gives an
				// infinite interval, so that entry never produces.
				float t = 1 / r.AmountPerSecond;
				if (r.timer >= t && r.Amount < r.Max) {
					bool hasSource = NeedsSource == null;
					Building sourceBuilding = null;
					if (!hasSource) {
						// Converts the centre of a 2x2 footprint to its lower-left tile, as
						// GameState does; e.g. x 10.0 gives tile 9, scanning tiles 8 to 11.
						int x = Mathf.FloorToInt(transform.position.x - 0.5f);
						int y = Mathf.FloorToInt(transform.position.y - 0.5f);
						for (int a = x - 1; a < x + 3 && !hasSource; a++) {
							for (int b = y - 1; b < y + 3 && !hasSource; b++) {
								foreach (var obj in state.ObjectsAt (a, b)) {
									var candidate = obj.GetComponent<Building> ();
									if (candidate.SourceOf == NeedsSource) {
										if(candidate.getAmount(NeedsSource) > 0){
											candidate.ChangeAmount (NeedsSource, -1);
											sourceBuilding = candidate;
											hasSource = true;
											break;
										}
									}
								}
							}
						}
					}
					if (hasSource) {
						inputBuildings.Clear();
						takenFrom.Clear();
						neededResources.Clear();
						takenResources.Clear();
						// A type listed twice in Requirements costs two units. Each unit comes
						// from the first linked building that has stock, in FindObjectsOfType
						// order.
						neededResources.AddRange(r.Requirements);
						foreach (var c in Object.FindObjectsOfType<Connection>()) {
							if (c.Destination == this) {
								inputBuildings.Add (c.Source);
							}
						}
						bool succ = true;
						while(neededResources.Count > 0){
							var res = neededResources [0];
							Building source = null;
							foreach (var b in inputBuildings) {
								if (b.getAmount (res) > 0) {
									source = b;
									break;
								}
							}
							if (source != null) {
								source.ChangeAmount (res, -1);
								neededResources.RemoveAt (0);
								takenFrom.Add (source);
								takenResources.Add (res);
							} else {
								succ = false;
								break;
							}
						}
						if (succ) {
							// The timer is reset only on success, so a failed attempt is tried
							// again on the next frame.
							r.timer = 0;
							r.Amount++;
						} else {
							// On a missing input, refunds every unit taken in this attempt, the
							// source unit too, so nothing is lost.
							for (int i = 0; i < takenFrom.Count; i++) {
								takenFrom [i].ChangeAmount (takenResources [i], 1);
							}
							if (sourceBuilding != null) {
								sourceBuilding.ChangeAmount (NeedsSource, 1);
							}
						}
					}
				}
			}
		}
	}

	public bool IsActive(){
		// Health below Max is the state in which Health blinks its construction sprite, and
		// production waits until it ends.
		return health == null || health.Amount >= health.Max;
	}

	/// <summary>
	/// Adds to every entry of that type, with no clamp at zero or Max.
	/// </summary>
	public void ChangeAmount(Resource r, int amount){
		foreach (var resource in Resources) {
			if (resource.Type == r) {
				resource.Amount += amount;
			}
		}
	}

	/// <summary>
	/// Reads the first entry of that type, or 0 when the building has none.
	/// </summary>
	public int getAmount(Resource r){
		foreach (var resource in Resources) {
			if (resource.Type == r) {
				return resource.Amount;
			}
		}
		return 0;
	}

	void OnEnable(){
		FindObjectOfType<GameState>().Register(gameObject);
	}
	void OnDisable(){

	}
}
