using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Each test begins from a fresh scene, as the start builds it, and plays typed commands.
/// </summary>
public class GameTests {

	public GameTests(){
		Random.InitState (1);
		Game.Load ();
	}

	static string Run(params string[] commands){
		var output = new StringWriter ();
		foreach (var command in commands) {
			Game.Run (command, output);
		}
		return output.ToString ();
	}

	[Fact]
	public void TheSceneLoadsWithLeadOreOnTheGrid(){
		Run ("wait 3");
		var state = Object.FindObjectOfType<GameState> ();
		int ores = 0;
		foreach (var b in Object.FindObjectsOfType<Building> ()) {
			if (b.SourceOf != null) {
				ores++;
				Assert.Contains (b.gameObject, state.ObjectsAt (Mathf.RoundToInt (b.transform.position.x + 0.5f), Mathf.RoundToInt (b.transform.position.y + 0.5f)));
			}
		}
		Assert.Equal (300, ores);
	}
}
