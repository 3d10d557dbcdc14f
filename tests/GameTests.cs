/*
 * Drives the game through the same Load and Run calls the start uses, then checks component state
 * and the text that show prints. xUnit makes a new GameTests for each test, so the constructor's
 * seeding and Load rebuild the shared static scene each time; parallel runs are off because every
 * test shares that static engine state. Helpers shorten the common steps: Tile and Gold read the
 * grid through GameState.ObjectsAt, Workers splits friends from enemies, and Build clicks the
 * first worker, presses a build button and clicks the spot, each click or press running one frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Each test begins from a fresh scene, as the start builds it, and plays typed commands. With seed
/// 1 a lead ore lies at 4.5 7.5, so a mine fits at 6.5 7.5 and at 4.5 5.5.
/// </summary>
public class GameTests {

	public GameTests(){
		// Engine.Clear in Load leaves Random alone, so seeding here, before Load and its first
		// frame, gives each test the same random sequence.
		Random.InitState (1);
		Game.Load ();
	}

	static string Run(params string[] commands){
		var output = new StringWriter ();
		foreach (var command in commands) {
			// All commands write to one writer, so the result is their output joined in order.
			Game.Run (command, output);
		}
		return output.ToString ();
	}

	/// <summary>
	/// The building on that tile of the grid.
	/// </summary>
	static Building Tile(int x, int y){
		// Indexing [0] throws when nothing is on that tile; otherwise it gives the Building of the
		// first object there.
		return Object.FindObjectOfType<GameState> ().ObjectsAt (x, y) [0].GetComponent<Building> ();
	}

	static int Gold(){
		return Tile (0, 0).Resources [0].Amount;
	}

	static string At(Component c){
		// Formats the position as x y with invariant culture, ready for a click command.
		return string.Format (CultureInfo.InvariantCulture, "{0} {1}", c.transform.position.x, c.transform.position.y);
	}

	static Worker[] Workers(bool enemies = false){
		return Object.FindObjectsOfType<Worker> ().Where (w => w.IsEnemy == enemies).ToArray ();
	}

	static GameObject Enemy(float x, float y){
		// Copies the wave prefab straight into the scene, so an enemy appears without waiting for
		// a wave.
		return Object.Instantiate (Object.FindObjectOfType<WaveHandler> ().EnemyPrefab, new Vector3 (x, y, 0), Quaternion.identity);
	}

	/// <summary>
	/// The first worker puts up that building at that point.
	/// </summary>
	static string Build(string name, string at){
		// The press text is a prefix, so Build Mine matches the button Build Mine (10g).
		return Run ("click " + At (Workers () [0]), "press Build " + name, "click " + at);
	}

	[Fact]
	public void TheSceneLoadsWithLeadOreOnTheGrid(){
		Run ("wait 3");
		var state = Object.FindObjectOfType<GameState> ();
		var ores = Object.FindObjectsOfType<Building> ().Where (b => b.SourceOf != null).ToArray ();
		Assert.Equal (300, ores.Length);
		foreach (var ore in ores) {
			// Each ore must be on the tile of its position plus half a unit, rounded: an ore at
			// 4.5 7.5 lands on tile 5 8.
			Assert.Contains (ore.gameObject, state.ObjectsAt (Mathf.RoundToInt (ore.transform.position.x + 0.5f), Mathf.RoundToInt (ore.transform.position.y + 0.5f)));
		}
		// A copy made after loading, at 20 20, must register too, on tile 19 19.
		var moved = Object.Instantiate (ores [0], new Vector3 (20, 20, 0), Quaternion.identity);
		Assert.Contains (moved.gameObject, state.ObjectsAt (19, 19));
	}

	[Fact]
	public void ClickingTheWorkerOpensTheBuildMenuOnceAndEmptyGroundClosesIt(){
		string menu = Run ("click 3 0.5", "show");
		// The description sits right after its button because show prints texts in scene order.
		Assert.Contains ("Build Mine (10g)\nDigs a lead a second from lead ore beside it.\nBuild Smelter (15g)", menu);
		Assert.Contains ("Cursor 3 0.5", menu);
		string closed = Run ("click 5 -3", "show");
		Assert.DoesNotContain ("Build", closed);
		Assert.DoesNotContain ("Cursor", closed);
		// Selecting the worker again after the Base must not add a second set of menu lines.
		string again = Run ("click 3 0.5", "click 0.5 0.5", "click 3 0.5", "show");
		Assert.Single (again.Split ('\n'), l => l == "Build Mine (10g)");
		Assert.Single (again.Split ('\n'), l => l.StartsWith ("Digs"));
	}

	[Fact]
	public void PlacingAMineBesideOreTakesItsPriceSelectsItAndSendsTheWorker(){
		string placed = Build ("Mine", "6.5 7.5") + Run ("show");
		Assert.Contains ("Mine\nLead: 0/10", placed);
		// The mine costs 10 of the Base's 30 gold.
		Assert.Equal (20, Gold ());
		Assert.Equal ("Mine", Tile (6, 7).name);
		Run ("wait 5");
		Assert.True (Vector2.Distance (Workers () [0].transform.position, new Vector2 (6.5f, 7.5f)) < 2.5f);
	}

	[Fact]
	public void PlacingRefusesTakenTilesTheGridsEdgeNoOreAndTooLittleGold(){
		string refused = Build ("Mine", "0.5 0.5") + Run ("click 12.5 0.5", "show");
		Assert.Equal (2, refused.Split ('\n').Count (l => l == "Cannot place this building here"));
		// A refused placement leaves the mine's sprite at the clicked spot; the right click then
		// takes it away.
		Assert.Contains ("Mine 12.5 0.5", refused);
		Assert.DoesNotContain ("Mine 12.5 0.5", Run ("rclick 12.5 0.5", "show"));
		Assert.DoesNotContain ("Cannot place", Run ("wait 4", "show"));
		Assert.Contains ("Cannot place", Build ("Smelter", "200 200") + Run ("show"));
		// The pending building is now the smelter, priced 15, so 12 gold is refused and left as
		// is.
		Tile (0, 0).Resources [0].Amount = 12;
		Assert.Contains ("not enough resources", Run ("click 12.5 0.5", "show"));
		Assert.Equal (12, Gold ());
	}

	[Fact]
	public void TheWorkerConstructsTheBuildingWhichProducesNothingUntilDone(){
		Build ("Mine", "6.5 7.5");
		var health = Tile (6, 7).GetComponent<Health> ();
		Assert.Contains ("HealthBar(Clone) 6.5 8.75 0.4x0.3", Run ("wait 2", "show"));
		Assert.Equal (0, Tile (6, 7).Resources [0].Amount);
		// The query is lazy: Distinct runs its 30 one-frame waits once, and seeing both true and
		// false means the overlay blinks.
		var blinks = Enumerable.Range (0, 30).Select (i => Run ("wait 0.02", "show").Contains ("Construction(Clone)"));
		Assert.Equal (2, blinks.Distinct ().Count ());
		string done = Run ("wait 8", "show");
		Assert.Equal (health.Max, health.Amount);
		Assert.DoesNotContain ("HealthBar", done);
		Assert.DoesNotContain ("Construction", done);
	}

	[Fact]
	public void AFinishedMineDigsALeadASecondFromTheOreUpToItsMax(){
		Build ("Mine", "6.5 7.5");
		Run ("wait 8");
		var mine = Tile (6, 7).Resources [0];
		var ore = Tile (4, 7).Resources [0];
		int before = mine.Amount;
		Run ("wait 3");
		// Three seconds at one lead a second give 2 or 3; the ore loses exactly what the mine
		// gains.
		Assert.InRange (mine.Amount - before, 2, 3);
		Assert.Equal (100 - mine.Amount, ore.Amount);
		Run ("wait 10");
		// Digging stops at the mine's max of 10, leaving 90 of the ore's 100.
		Assert.Equal (10, mine.Amount);
		Assert.Equal (90, ore.Amount);
		mine.Amount = 0;
		// Adding gold as a requirement, which no link supplies, stops the digging.
		mine.Requirements.Add (Tile (0, 0).Resources [0].Type);
		Run ("wait 1");
		Assert.Equal (0, mine.Amount);
		Assert.Equal (90, ore.Amount);
	}

	[Fact]
	public void ASmelterMakesGoldOnlyFromLeadOfALinkedMine(){
		Build ("Mine", "6.5 7.5");
		Run ("wait 8");
		Build ("Smelter", "10.5 7.5");
		Run ("wait 10");
		var smelter = Tile (10, 7).Resources [0];
		Assert.Equal (0, smelter.Amount);
		Run ("click 6.5 7.5", "press Link", "click 10.5 7.5", "wait 4");
		Assert.InRange (smelter.Amount, 3, 4);
		// Each gold used one lead, so the ore has lost the mine's stock plus the smelter's gold.
		Assert.Equal (100 - Tile (6, 7).Resources [0].Amount - smelter.Amount, Tile (4, 7).Resources [0].Amount);
	}

	[Fact]
	public void LinkingAMineToASmelterLeavesOneLinkAndRefusesMistakes(){
		// 100 gold covers two mines at 10 and two smelters at 15.
		Tile (0, 0).Resources [0].Amount = 100;
		Build ("Mine", "6.5 7.5");
		Build ("Mine", "4.5 5.5");
		Build ("Smelter", "10.5 7.5");
		Build ("Smelter", "18.5 7.5");
		string linked = Run ("click 6.5 7.5", "press Link", "click 10.5 7.5", "show");
		Assert.StartsWith ("Mine\n", linked);
		// Linking the same pair again still leaves one Connection.
		Run ("press Link", "click 10.5 7.5");
		var link = Object.FindObjectsOfType<Connection> ().Single ();
		Assert.Equal (Tile (6, 7), link.Source);
		Assert.Equal (Tile (10, 7), link.Destination);
		Assert.Contains ("That building doesn't need this resource.", Run ("press Link", "click 4.5 5.5", "show"));
		Run ("click 18.5 7.5", "rclick 0 0");
		Assert.Single (Object.FindObjectsOfType<Connection> ());
	}

	[Fact]
	public void BuyingAWorkerTakesItsPriceAndPutsItTwoUnitsFromTheBase(){
		Run ("click 0.5 0.5", "press Buy Worker");
		Assert.Equal (25, Gold ());
		var bought = Workers ().Single (w => w.name == "Worker(Clone)");
		Assert.InRange (Vector2.Distance (bought.transform.position, new Vector2 (0.5f, 0.5f)), 1.9f, 2.1f);
		Assert.Single (Run ("click 5 -3", "click 0.5 0.5", "show").Split ('\n'), l => l == "Buy Worker (5g)");
		// 3 is under the price of 5, so the purchase is refused and nothing changes.
		Tile (0, 0).Resources [0].Amount = 3;
		Run ("press Buy Worker");
		Assert.Equal (2, Workers ().Length);
		Assert.Equal (3, Gold ());
	}

	[Fact]
	public void PanelsShowTheSelectedStockAndTotalsWithoutOre(){
		Build ("Mine", "6.5 7.5");
		string shown = Run ("wait 10", "click 0.5 0.5", "show");
		Assert.Contains ("Base\nGold: 20/100", shown);
		Assert.Contains ("Gold: 20\nLead: " + Tile (6, 7).Resources [0].Amount + "\n", shown);
	}

	[Fact]
	public void FogSplitsOnceAndClearsAroundFriendlyWorkersOnly(){
		Enemy (-24, -24);
		Run ("click 0.5 0.5", "press Buy Worker", "wait 1");
		var fog = Object.FindObjectsOfType<Fog> ();
		// The enemy at -24 -24 has left that tile undivided, so enemies clear no fog.
		Assert.Contains (fog, f => f.transform.position.x == -24 && f.transform.position.y == -24 && f.divisions == 3);
		foreach (var w in Workers ()) {
			Run ("click " + At (w), "rclick -20 10");
		}
		Run ("wait 8");
		fog = Object.FindObjectsOfType<Fog> ();
		// No two fog tiles share position and divisions, so a tile splits once.
		Assert.Equal (fog.Length, fog.Select (f => (f.transform.position.x, f.transform.position.y, f.divisions)).Distinct ().Count ());
		foreach (var w in Workers ()) {
			// Distance here is the larger of the x and y gaps: no fog may lie within 10 of a
			// friendly worker.
			Assert.DoesNotContain (fog, f => Mathf.Max (Math.Abs (f.transform.position.x - w.transform.position.x), Math.Abs (f.transform.position.y - w.transform.position.y)) < 10);
		}
		Assert.Contains (fog, f => f.transform.position.x == 24 && f.transform.position.y == 24 && f.divisions == 3);
	}

	[Fact]
	public void AMovedWorkerWalksAroundTheBaseFacingItsWayAndSettles(){
		var worker = Workers () [0];
		var home = Tile (0, 0).GetComponent<Collider2D> ().bounds;
		Run ("click 3 0.5", "rclick -3 0.5");
		for (int i = 1; i <= 50; i++) {
			var p = worker.transform.position;
			// Checked every 0.1 seconds for 5 seconds: the worker never enters the Base's box.
			Assert.False (p.x > home.min.x && p.x < home.max.x && p.y > home.min.y && p.y < home.max.y);
			if (i == 10) {
				Assert.True (worker.GetComponent<AudioSource> ().volume > 0.5f);
				Assert.NotEqual (0, worker.transform.rotation.z);
			}
			Run ("wait 0.1");
		}
		Assert.True (Vector2.Distance (worker.transform.position, new Vector2 (-3, 0)) < 0.1f);
		Assert.True (worker.GetComponent<Rigidbody2D> ().velocity.magnitude < 0.1f);
	}

	[Fact]
	public void AWorkerWithNoPathStaysAndLogsIt(){
		Tile (0, 0).Resources [0].Amount = 100;
		Build ("Smelter", "-2.5 1.5");
		Build ("Smelter", "-0.5 2.5");
		Build ("Smelter", "-1.5 -0.5");
		Run ("wait 6");
		var worker = Workers () [0];
		var log = new StringWriter ();
		var console = Console.Out;
		// Debug.Log writes to Console, so redirecting Console.Out catches the log.
		Console.SetOut (log);
		foreach (string goal in new[] { "-1 1", "100 100" }) {
			var start = worker.transform.position;
			Run ("click " + At (worker), "rclick " + goal, "wait 2");
			Assert.True (Vector2.Distance (worker.transform.position, start) < 0.1f);
		}
		Console.SetOut (console);
		Assert.Equal (2, log.ToString ().Split ('\n').Count (l => l == "no path found"));
	}

	[Fact]
	public void KeysPanTheCameraAndLaterClicksMapThroughIt(){
		Run ("keys 1 0", "wait 1", "keys 0 1", "wait 0.5", "keys 0 0");
		Assert.Equal (10, Camera.main.transform.position.x, 3);
		Assert.Equal (5, Camera.main.transform.position.y, 3);
		// After panning to 10 5, the click lands at world 3 0.5, where the worker stands, and show
		// prints the cursor relative to the camera, back at -7 -4.5.
		Assert.Contains ("Cursor -7 -4.5", Run ("click -7 -4.5", "show"));
	}

	[Fact]
	public void WavesBringTheirEnemiesTogetherOnARingAroundTheBuildings(){
		var seen = new HashSet<Worker> ();
		// Each pair is a wait in seconds and the new enemies it should bring: none just before 60,
		// 2 at 60, then 3 at 100 and again at 140.
		foreach (var (wait, count) in new[] { (59.9, 0), (0.2, 2), (39.8, 0), (0.2, 3), (39.8, 0), (0.2, 3) }) {
			Run ("wait " + wait.ToString (CultureInfo.InvariantCulture));
			var fresh = Workers (true).Where (seen.Add).ToArray ();
			Assert.Equal (count, fresh.Length);
			foreach (var e in fresh) {
				Assert.InRange (Vector2.Distance (e.transform.position, new Vector2 (0.25f, 0.25f)), 17, 23);
				Assert.All (fresh, o => Assert.True (Vector2.Distance (o.transform.position, e.transform.position) < 6));
			}
		}
	}

	[Fact]
	public void AnEnemyWearsDownTheSelectedBaseUntilItLeavesTheGrid(){
		var enemy = Enemy (10.5f, 0.5f).GetComponent<Health> ();
		var worker = Workers () [0].GetComponent<Health> ();
		var home = Tile (0, 0).GetComponent<Health> ();
		Run ("click 0.5 0.5", "wait 4");
		Assert.True (enemy.Amount < 5);
		// Enemy and worker have lost the same health while fighting.
		Assert.Equal (worker.Amount, enemy.Amount);
		float before = home.Amount;
		Run ("wait 2");
		// The Base loses 1 health a second.
		Assert.Equal (before - 2, home.Amount, 3);
		string after = Run ("wait 10", "show");
		// Object's == treats a destroyed object as null.
		Assert.True (home == null);
		Assert.Empty (Object.FindObjectOfType<GameState> ().ObjectsAt (0, 0));
		Assert.DoesNotContain ("Base", after);
		Assert.Equal (2, Object.FindObjectsOfType<SpriteRenderer> ().Count (s => s.name == "HealthBar(Clone)"));
		// With the Base gone no gold is left, so any building is refused.
		Assert.Contains ("not enough resources", Build ("Smelter", "0.5 0.5") + Run ("show"));
	}
}
