/*
 * Drives player interaction as a state machine. The background button calls UpdateState with click
 * true, and Update calls it every frame with click false, so hover, dragging and right-click
 * cancels happen every frame while selection happens only on clicks. Players select buildings or
 * friendly workers, draw connections, and place new buildings bought through a worker. SetState
 * tears down the panel of the old state and then builds the panel of the new one. Every frame also
 * expires notifications and recomputes the resource totals label.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIState : MonoBehaviour {

	public GameState GameStatus;
	public GameObject Selected, ConnectionPrefab, BuildLayout, BuildButtonPrefab, SelectionLayout;
	public Button CreateConnectionButton;
	public Text SelectionNameLabel, SelectionResourceLabel;
	public Button NewConnectionButton;
	public Button BackgroundButton;
	public SpriteRenderer Cursor;
	private GameObject connection;
	private enum State {NoSelection, SelectBuilding, SelectConnection, PlaceBuilding, SelectWorker};
	private State state;
	private GameState.BuildOption currentOption;
	private Worker worker;
	private List<string> notifications = new List<string>();
	private List<float> notificationTimers = new List<float>();
	public Text NotificationLabel;
	public Text ResourcesLabel;
	private Dictionary<Resource, int> resources = new Dictionary<Resource, int>();
	public GameObject BuildingDescriptionPrefab;

	void Start () {
		NewConnectionButton.onClick.AddListener (MakeConnection);
		BackgroundButton.onClick.AddListener (OnGameClick);
		SetState (State.NoSelection);
	}
		
	void Update () {
		UpdateState (false);
	}

	void UpdateState(bool click){
		var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		mousePos.z = 0;
		// Takes one collider within 0.3 units of the cursor as the object under the mouse.
		Collider2D col = Physics2D.OverlapCircle (mousePos, 0.3f);
		GameObject obj = col == null ? null : col.gameObject;
		Building bld = obj == null ? null : obj.GetComponent<Building>();
		// Drops back to NoSelection when the selected object has been destroyed, before any state
		// reads Selected.
		if (Selected == null) {
			SetState (State.NoSelection);
		}
		if (state == State.NoSelection || state == State.SelectBuilding || state == State.SelectWorker) {
			if (click) {
				// A building under the cursor wins over a worker. Clicking empty ground clears the
				// selection.
				if (bld != null) {
					Selected = obj;
					SetState (State.SelectBuilding);
				} else if (obj != null && obj.GetComponent<Worker> () != null && !obj.GetComponent<Worker> ().IsEnemy) {
					Selected = obj;
					SetState (State.SelectWorker);
				} else {
					SetState (State.NoSelection);
				}
			}
		}
		if (state == State.SelectBuilding || state == State.SelectWorker) {
			Cursor.enabled = true;
			Bounds bounds = Selected.GetComponent<Collider2D> ().bounds;
			// Pads the selection frame by 0.5 units around the collider bounds.
			Cursor.size = bounds.size + new Vector3 (0.5f, 0.5f, 0);
			Cursor.transform.position = bounds.center;
		} else {
			Cursor.enabled = false;
		}
		switch (state) {
		case State.SelectBuilding:
			string res = string.Empty;
			foreach (var r in Selected.GetComponent<Building>().Resources) {
				res += r.Type.Name + ": " + r.Amount + "/" + r.Max + "\n";
			}
			SelectionResourceLabel.text = res;
			break;
		case State.SelectWorker:
			if (Input.GetMouseButtonDown (1)) {
				Selected.GetComponent<Worker> ().MoveTo (mousePos);
			}
			break;
		case State.NoSelection:
			break;
		case State.SelectConnection:
			var lr = connection.GetComponent<LineRenderer> ();
			Vector3 offset = (mousePos - connection.transform.position);
			bool tooLong = false;
			// Compares squared length with 100 and clamps the line end to 10 units from the
			// connection's position.
			if(offset.sqrMagnitude > 10 * 10){
				tooLong = true;
				offset = offset.normalized * 10f;
			}
			lr.SetPosition (1, offset);
			if (click && !tooLong && obj != null && obj != Selected) {
				var building = obj.GetComponent<Building> ();
				if (building != null && building.CanLink) {
					bool valid = false;
					// Valid when some product of the target lists, among its Requirements, a type
					// the selected building holds.
					foreach (var a in building.Resources) {
						foreach (var r in a.Requirements) {
							foreach (var z in Selected.GetComponent<Building>().Resources) {
								if (z.Type == r) {
									valid = true;
								}
							}
						}
					}
					if (valid) {
						lr.SetPosition (1, obj.transform.position - connection.transform.position);
						var myBuilding = Selected.GetComponent<Building> ();
						// Deletes any existing link between the two buildings in either direction
						// before the new one is set, so each pair keeps at most one.
						foreach (var con in FindObjectsOfType<Connection>()) {
							if ((con.Source == myBuilding && con.Destination == building) || (con.Source == building && con.Destination == myBuilding)) {
								Destroy (con.gameObject);
							}
						}
						connection.GetComponent<Connection> ().Destination = building;
						connection.GetComponent<Connection> ().Source = myBuilding;
						SetState (State.SelectBuilding);
					} else {
						notify ("That building doesn't need this resource.");
					}
				}
			}
			// Right-click discards the line being drawn and returns to the building panel.
			if (Input.GetMouseButtonDown (1)) {
				Destroy (connection);
				SetState (State.SelectBuilding);
			}
			break;
		case State.PlaceBuilding:
			// Snaps to a half-integer centre: mouse x 3.8 gives Round(3.3) + 0.5 = 3.5.
			Selected.transform.position = new Vector2(Mathf.Round (mousePos.x - 0.5f) + 0.5f, Mathf.Round (mousePos.y - 0.5f) + 0.5f);
			if(Input.GetMouseButtonDown(1)){
				Destroy(Selected);
				SetState (State.NoSelection);
			}
			if(click){
				if(!GameStatus.CanPlace(Selected)){
					notify("Cannot place this building here");
				} else {
					// Payment is taken only after CanPlace passes; if payment fails, the preview
					// stays in place.
					if (takeResources(currentOption.Resource, currentOption.Price)) {
						Selected.layer = 0;
						var building = Selected.GetComponent<Building>();
						building.enabled = true;
						Selected.GetComponent<Health> ().enabled = true;
						SetState (State.SelectBuilding);
						// The worker remembered when its build panel opened is sent to the new
						// site.
						if (worker != null) {
							worker.MoveTo (Selected.transform.position);
						}
					} else {
						notify ("not enough resources");
					}
				}
			}
			break;
		}

		// Every entry gets the same 4 s and is appended, so expired entries always form a prefix
		// and can be removed from the front.
		int end = 0;
		for (int i = 0; i < notifications.Count; i++) {
			notificationTimers [i] -= Time.deltaTime;
			if (notificationTimers [i] < 0) {
				end++;
			}
		}
		if (end > 0) {
			notificationTimers.RemoveRange (0, end);
			notifications.RemoveRange (0, end);
			updateNotifications ();
		}
		updateResourcesText ();
	}

	private void updateResourcesText(){
		resources.Clear ();
		// Buildings with SourceOf set are left out, so only stock held by producing buildings is
		// totalled per type.
		foreach (var b in FindObjectsOfType<Building>()) {
			if (b.SourceOf == null) {
				foreach (var r in b.Resources) {
					if (!resources.ContainsKey (r.Type)) {
						resources [r.Type] = 0;
					}
					resources [r.Type] += r.Amount;
				}
			}
		}
		string s = string.Empty;
		foreach (var r in resources.Keys) {
			s += r.Name + ": " + resources [r] + "\n";
		}
		ResourcesLabel.text = s;
	}

	private void notify(string text){
		notifications.Add (text);
		notificationTimers.Add (4f);
		updateNotifications ();
	}

	private void updateNotifications(){
		string s = string.Empty;
		// Lists the newest message first.
		for (int i = notifications.Count - 1; i >= 0; i--) {
			s += notifications [i] + "\n";
		}
		NotificationLabel.text = s;
	}

	/// <summary>
	/// A first pass collects buildings, in FindObjectsOfType order, until their stock covers the
	/// price, and fails with nothing changed if it cannot. The second pass withdraws: a price of 10
	/// with stocks 4 and 8 takes 4, then 6. A price of 0 succeeds and takes nothing.
	/// </summary>
	private bool takeResources(Resource r, int price){
		List<Building> accounts = new List<Building>();
		int total = price;
		foreach (var b in FindObjectsOfType<Building>()) {
			int amt = b.getAmount (r);
			if (amt > 0) {
				accounts.Add (b);
			}
			if (amt >= total) {
				total = 0;
				break;
			} else {
				total -= amt;
			}
		}
		if (total > 0) {
			return false;
		}
		int rem = price;
		foreach (var a in accounts) {
			int removing = Mathf.Min (a.getAmount (r), rem);
			a.ChangeAmount (r, -removing);
			rem -= removing;
		}
		return true;
	}

	private void SetState(State newState){
		switch (state) {
		case State.NoSelection:
			break;
		case State.SelectWorker:
			BuildLayout.SetActive (false);
			foreach (var b in BuildLayout.GetComponentsInChildren<Button>(true)) {
				Destroy (b.gameObject);
			}
			bool first = true;
			// Keeps the first Text found in the panel and destroys the rest.
			foreach(var text in BuildLayout.GetComponentsInChildren<Text>(true)){
				if(first){
					first = false;
					continue;
				}
				Destroy(text.gameObject);
			}
			break;
		case State.SelectBuilding:
			SelectionLayout.SetActive (false);
			foreach (var b in SelectionLayout.GetComponentsInChildren<Button>(true)) {
				if (b != NewConnectionButton) {
					Destroy (b.gameObject);
				}
			}
			break;
		}
		// The teardown above reads the old state, so state must be assigned only after both
		// switches.
		switch (newState) {
		case State.NoSelection:
			break;
		case State.SelectWorker:
			BuildLayout.SetActive (true);
			foreach (var build in GameStatus.AvailabeBuildings) {
				GameObject buildButton = Instantiate (BuildButtonPrefab);
				buildButton.transform.SetParent (BuildLayout.transform);
				buildButton.GetComponentInChildren<Text> ().text = "Build " + build.Type.name + " (" + build.Price + "g)";
				buildButton.GetComponent<Button> ().onClick.AddListener (delegate {
					currentOption = build;
					// The new building becomes Selected as a preview that PlaceBuilding moves with
					// the mouse.
					Selected = Instantiate(build.Type).gameObject;
					Selected.name = build.Type.name;
					SetState (State.PlaceBuilding);
				});
				var go = Instantiate(BuildingDescriptionPrefab);
				go.transform.SetParent(BuildLayout.transform);
				go.GetComponent<Text>().text = build.Type.Description;
			}
			worker = Selected.GetComponent<Worker> ();
			break;
		case State.SelectBuilding:
			SelectionLayout.SetActive (true);
			var building = Selected.GetComponent<Building> ();
			SelectionNameLabel.text = building.name;
			// The connection button shows only for buildings that can link.
			CreateConnectionButton.gameObject.SetActive(building.CanLink);
			foreach (var option in building.BuyOptions) {
				GameObject buyButton = Instantiate (BuildButtonPrefab);
				buyButton.transform.SetParent (SelectionLayout.transform);
				buyButton.GetComponentInChildren<Text> ().text = "Buy " + option.Spawn.name + " (" + option.Price + "g)";
				buyButton.GetComponent<Button> ().onClick.AddListener (delegate {
					if (takeResources (option.Type, option.Price)) {
						// Spawns the purchase at a random point 2 units from the building.
						var pt = Random.Range(0f, Mathf.PI * 2);
						Vector3 p = new Vector3(Mathf.Cos(pt), Mathf.Sin(pt), 0) * 2;
						p += building.transform.position;
						Instantiate (option.Spawn, p, Quaternion.identity);
					}
				});
			}
			break;
		}
		state = newState;
	}

	/// <summary>
	/// Works only from the building panel. The line's Source and Destination are set only once a
	/// valid target is clicked.
	/// </summary>
	private void MakeConnection(){
		if (state == State.SelectBuilding) {
			connection = Instantiate (ConnectionPrefab);
			connection.transform.position = Selected.transform.position;
			SetState (State.SelectConnection);
		}
	}

	private void OnGameClick(){
		UpdateState (true);
	}
}
