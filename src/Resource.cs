/*
 * Identifies a resource type by reference; Name appears in UI labels.
 */
using UnityEngine;

public class Resource : MonoBehaviour {

	public string Name;
}
