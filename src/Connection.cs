/*
 * A directed link; Building.Update pulls required resources from Source into Destination.
 */
using UnityEngine;

public class Connection : MonoBehaviour {

	public Building Source, Destination;
}
