// The start: does the engine's part for the game's scripts. It builds the scene in code, then reads
// typed commands from standard input, one a line, and runs frames of a fixed step (see README.md).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: Main feeds each line of standard input to Run, while the tests call
/// Load and Run directly with their own writer. Scene, clock and input are static state, so only
/// one scene exists at a time.
/// </summary>
public static class Game {

	/// <summary>
	/// Half the width and height of the camera's view, in world units.
	/// </summary>
	const float viewX = 16, viewY = 10;

	public static void Main(){
		Load ();
		string line;
		while ((line = System.Console.ReadLine ()) != null) {
			Run (line, System.Console.Out);
		}
	}

	/// <summary>
	/// Builds a fresh scene and runs its first frame, where the scripts start.
	/// </summary>
	public static void Load(){
		// Clear drops all scene objects and pending destroys and resets the clock and input, so
		// Load can be called again for a fresh scene; it leaves Random untouched.
		Engine.Clear ();
		var gold = new GameObject ("Gold").AddComponent<Resource> ();
		gold.Name = "Gold";
		var lead = new GameObject ("Lead").AddComponent<Resource> ();
		lead.Name = "Lead";
		var state = new GameObject ("GameState").AddComponent<GameState> ();
		// Prefab objects stay outside the scene, so they are never updated, found or drawn; only
		// the copies that Instantiate makes appear.
		var bar = Engine.Prefab ("HealthBar");
		bar.AddComponent<SpriteRenderer> ();
		var overlay = Engine.Prefab ("Construction");
		overlay.AddComponent<SpriteRenderer> ().size = new Vector2 (2, 2);

		var worker = Unit ("Worker", false, bar);
		var enemy = Unit ("Enemy", true, bar);
		// Ore is a layer 0 building holding 100 of 100 lead that makes none itself; the tests see
		// it lose each lead a mine beside it gains.
		var ore = Structure (Engine.Prefab ("LeadOre"), 0, false, Stock (lead, 100, 100, 0));
		ore.SourceOf = lead;
		// Mine and smelter prefabs sit on layer 2, which Physics2D's default mask leaves out and
		// Worker's Mask, layer 0 only, does not cover. A mine starts empty, holds up to 10 and
		// makes 1 a second.
		var mine = Structure (Engine.Prefab ("Mine"), 2, false, Stock (lead, 0, 10, 1));
		mine.NeedsSource = lead;
		mine.Description = "Digs a lead a second from lead ore beside it.";
		var smelter = Structure (Engine.Prefab ("Smelter"), 2, false, Stock (gold, 0, 20, 1, lead));
		smelter.Description = "Makes a gold a second from a lead of a linked building.";
		foreach (var site in new[] { mine, smelter }) {
			site.CanLink = true;
			// Health starts at 1 of 5 and switched off; Copy keeps each behaviour's on flag, so
			// every placed copy starts with it off as well.
			Life (site.gameObject, 1, 5, bar, overlay).enabled = false;
		}
		state.AvailabeBuildings = new List<GameState.BuildOption> {
			new GameState.BuildOption { Type = mine, Resource = gold, Price = 10 },
			new GameState.BuildOption { Type = smelter, Resource = gold, Price = 15 }
		};

		// The Base is built straight in the scene, centred at 0.5 0.5; with its 2 by 2 collider it
		// covers -0.5 to 1.5 on both axes, and the tests find it on tile 0 0.
		var home = new GameObject ("Base");
		home.transform.position = new Vector3 (0.5f, 0.5f, 0);
		var building = Structure (home, 0, true, Stock (gold, 30, 100, 0));
		building.BuyOptions.Add (new Building.BuyOption { Spawn = worker, Type = gold, Price = 5 });
		Life (home, 10, 10, bar, overlay);
		// The first worker is renamed to plain Worker, which tells it apart from bought ones, left
		// as Worker(Clone).
		Object.Instantiate (worker, new Vector3 (3, 0.5f, 0), Quaternion.identity).name = "Worker";

		var generator = new GameObject ("LevelGenerator").AddComponent<LevelGenerator> ();
		generator.LeadOre = ore.gameObject;
		generator.LeadAmount = 300;
		var waves = new GameObject ("WaveHandler").AddComponent<WaveHandler> ();
		waves.EnemyPrefab = enemy;
		// The tests see 2 enemies at 60 seconds, then 3 at 100 and 3 again at 140, so the last
		// wave repeats.
		waves.Waves = new List<WaveHandler.Wave> {
			new WaveHandler.Wave { NumEnemies = 2, Time = 60 },
			new WaveHandler.Wave { NumEnemies = 3, Time = 40 }
		};
		var fog = Engine.Prefab ("Fog");
		fog.AddComponent<SpriteRenderer> ();
		var tile = fog.AddComponent<Fog> ();
		tile.divisions = 3;
		// FogPrefab points at the prefab itself; Copy keeps references to other objects as they
		// are, so each copy's FogPrefab still names the prefab, not the copy.
		tile.FogPrefab = generator.Fog = fog;
		// A 7 by 7 grid of fog tiles, x and y from -3 to 3 times 8, so centres run from -24 to 24.
		for (int x = -3; x <= 3; x++) {
			for (int y = -3; y <= 3; y++) {
				Object.Instantiate (fog, new Vector3 (x * 8, y * 8, 0), Quaternion.identity);
			}
		}
		var camera = new GameObject ("Main Camera");
		camera.AddComponent<Camera> ();
		camera.AddComponent<CameraMove> ().Speed = 10;

		var ui = new GameObject ("UIState").AddComponent<UIState> ();
		ui.GameStatus = state;
		ui.BuildLayout = new GameObject ("BuildLayout");
		// An inactive parent hides its children from FindObjectsOfType, so the menu's labels and
		// buttons are neither printed by show nor pressable until the layout is activated.
		ui.BuildLayout.SetActive (false);
		Label (ui.BuildLayout, "Buildings:");
		ui.SelectionLayout = new GameObject ("SelectionLayout");
		ui.SelectionLayout.SetActive (false);
		ui.SelectionNameLabel = Label (ui.SelectionLayout, "");
		ui.SelectionResourceLabel = Label (ui.SelectionLayout, "");
		// One button fills both fields; it sits on the label's own object, so press finds its
		// text, Link, through GetComponentInChildren.
		ui.NewConnectionButton = ui.CreateConnectionButton = Label (ui.SelectionLayout, "Link").gameObject.AddComponent<Button> ();
		ui.NotificationLabel = Label (null, "");
		ui.ResourcesLabel = Label (null, "");
		// Run's click command invokes this button's listeners directly on every click, wherever it
		// lands.
		ui.BackgroundButton = new GameObject ("Background").AddComponent<Button> ();
		ui.Cursor = new GameObject ("Cursor").AddComponent<SpriteRenderer> ();
		// show skips disabled sprites, so the cursor stays hidden until it is enabled.
		ui.Cursor.enabled = false;
		ui.BuildButtonPrefab = Engine.Prefab ("Button");
		ui.BuildButtonPrefab.AddComponent<Text> ();
		ui.BuildButtonPrefab.AddComponent<Button> ();
		ui.BuildingDescriptionPrefab = Engine.Prefab ("Description");
		ui.BuildingDescriptionPrefab.AddComponent<Text> ();
		ui.ConnectionPrefab = Engine.Prefab ("Connection");
		ui.ConnectionPrefab.AddComponent<Connection> ();
		ui.ConnectionPrefab.AddComponent<LineRenderer> ();
		// The first frame calls Start then Update on each enabled behaviour of live objects, in
		// the order the objects entered the scene.
		Engine.Frame ();
	}

	/// <summary>
	/// Requirements is a new list built from needs, empty when none are given, so it never aliases
	/// the params array.
	/// </summary>
	static Building.ResourceInstance Stock(Resource type, int amount, int max, float perSecond, params Resource[] needs){
		return new Building.ResourceInstance { Type = type, Amount = amount, Max = max, AmountPerSecond = perSecond, Requirements = new List<Resource> (needs) };
	}

	/// <summary>
	/// A 2 by 2 building; one in the scene registers on the grid when enabled.
	/// </summary>
	static Building Structure(GameObject go, int layer, bool enabled, Building.ResourceInstance stock){
		go.layer = layer;
		go.AddComponent<SpriteRenderer> ().size = new Vector2 (2, 2);
		go.AddComponent<BoxCollider2D> ().size = new Vector2 (2, 2);
		var building = go.AddComponent<Building> ();
		// On the Base, already live, AddComponent has run OnEnable before this line and before the
		// stock is added; on a prefab, not live, setting enabled calls nothing.
		building.enabled = enabled;
		building.Resources.Add (stock);
		return building;
	}

	static Health Life(GameObject go, float amount, float max, GameObject bar, GameObject overlay){
		var health = go.AddComponent<Health> ();
		health.Amount = amount;
		health.Max = max;
		health.HealthSpritePrefab = bar;
		health.ConstructionSpritePrefab = overlay;
		return health;
	}

	/// <summary>
	/// A unit prefab, on layer 8 so that Worker's Mask, the buildings' layer 0, does not hit it.
	/// </summary>
	static GameObject Unit(string name, bool enemy, GameObject bar){
		var go = Engine.Prefab (name);
		go.layer = 8;
		go.AddComponent<SpriteRenderer> ();
		go.AddComponent<BoxCollider2D> ();
		// Drag 8 scales velocity by 1/(1+0.02*8), about 0.86, each frame in Rigidbody2D.Step, so
		// an unpushed unit slows quickly.
		go.AddComponent<Rigidbody2D> ().drag = 8;
		go.AddComponent<AudioSource> ().volume = 0;
		var worker = go.AddComponent<Worker> ();
		worker.MaxForce = 30;
		worker.IsEnemy = enemy;
		worker.Mask = new LayerMask { value = 1 };
		Life (go, 5, 5, bar, null);
		return go;
	}

	static Text Label(GameObject parent, string text){
		var go = new GameObject ("Label");
		if (parent != null) {
			go.transform.SetParent (parent.transform);
		}
		var label = go.AddComponent<Text> ();
		label.text = text;
		return label;
	}

	/// <summary>
	/// Runs one typed command; a click, right click or press runs one frame.
	/// </summary>
	public static void Run(string line, TextWriter output){
		// Splitting drops runs of spaces, so a blank line gives no words and is skipped; a command
		// missing its numbers throws when words[1] or words[2] is read.
		var words = line.Split (' ', System.StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return;
		}
		switch (words [0]) {
		case "click":
			// The mouse position is in world units from the camera's centre;
			// Camera.ScreenToWorldPoint adds the camera position back.
			Input.mousePosition = new Vector3 (Number (words [1]), Number (words [2]), 0);
			Object.FindObjectOfType<UIState> ().BackgroundButton.onClick.Invoke ();
			Engine.Frame ();
			break;
		case "rclick":
			Input.mousePosition = new Vector3 (Number (words [1]), Number (words [2]), 0);
			// Engine.Frame resets buttonDown to -1 after the updates, so the right click is seen
			// in this one frame only.
			Input.buttonDown = 1;
			Engine.Frame ();
			break;
		case "press":
			// The label is everything after press, trimmed, matched as a prefix: press Buy Worker
			// hits the text Buy Worker (5g). The first match in scene order is invoked; with none,
			// only the frame runs.
			string label = line.Substring (line.IndexOf ("press") + 5).Trim ();
			foreach (var button in Object.FindObjectsOfType<Button> ()) {
				var text = button.gameObject.GetComponentInChildren<Text> ();
				if (text != null && text.text.StartsWith (label)) {
					button.onClick.Invoke ();
					break;
				}
			}
			Engine.Frame ();
			break;
		case "keys":
			// Axes stay set until the next keys command and run no frame themselves; wait advances
			// them.
			Input.horizontal = Number (words [1]);
			Input.vertical = Number (words [2]);
			break;
		case "wait":
			// The frame count is S over the 0.02 step, rounded: wait 0.1 runs 5 frames, wait 59.9
			// runs 2995.
			for (int i = Mathf.RoundToInt (Number (words [1]) / Time.deltaTime); i > 0; i--) {
				Engine.Frame ();
			}
			break;
		case "show":
			Show (output);
			break;
		default:
			output.WriteLine ("commands: click X Y, rclick X Y, press TEXT, keys H V, wait S, show");
			break;
		}
	}

	static float Number(string word){
		// Invariant culture parses 0.5 the same on any locale; text that is not a number throws
		// FormatException.
		return float.Parse (word, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Prints each visible text, then each visible sprite in the camera's view as its name, its
	/// position on the screen and its size.
	/// </summary>
	static void Show(TextWriter output){
		foreach (var text in Object.FindObjectsOfType<Text> ()) {
			if (!string.IsNullOrEmpty (text.text)) {
				output.WriteLine (text.text.TrimEnd ());
			}
		}
		var cam = Camera.main.transform.position;
		foreach (var sprite in Object.FindObjectsOfType<SpriteRenderer> ()) {
			// Positions are printed relative to the camera, so after panning the same screen point
			// prints the same numbers.
			Vector2 p = sprite.transform.position - cam;
			var size = sprite.size;
			// A sprite prints when enabled, of positive width, and its box reaches into the view:
			// at p.x 16.9 a 2 wide sprite gives 15.9, under 16, so it prints.
			if (sprite.enabled && size.x > 0 && System.Math.Abs (p.x) - size.x / 2 < viewX && System.Math.Abs (p.y) - size.y / 2 < viewY) {
				// 0.## prints up to two decimals without trailing zeros, as in HealthBar(Clone)
				// 6.5 8.75 0.4x0.3.
				output.WriteLine (string.Format (CultureInfo.InvariantCulture, "{0} {1:0.##} {2:0.##} {3:0.##}x{4:0.##}", sprite.name, p.x, p.y, size.x, size.y));
			}
		}
	}
}
