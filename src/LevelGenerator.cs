/*
 * Scatters LeadAmount ore objects at random tile centres and enables their Building so they
 * register in the grid.
 */
using UnityEngine;

public class LevelGenerator : MonoBehaviour {

	public GameObject Fog;
	public GameObject LeadOre;
	public int LeadAmount;

	void Start () {
		for (int i = 0; i < LeadAmount; i++) {
			// The integer Range excludes 148, so centres run from -147.5 to 147.5.
			Vector3 pos = new Vector3 (Random.Range (-148, 148) + 0.5f,Random.Range (-148, 148)+ 0.5f, 0);
			GameObject obj = Instantiate (LeadOre, pos, Quaternion.identity);
			obj.GetComponent<Building> ().enabled = true;
		}
	}

	void Update () {
	
	}
}
