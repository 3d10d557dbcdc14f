/*
 * Pans by the input axes times frame time and Speed, normalising only when the step exceeds length
 * one.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour {

	public float Speed;

	void Update () {
		Vector2 delta = new Vector2(Input.GetAxis("Horizontal") * Time.deltaTime, Input.GetAxis("Vertical") * Time.deltaTime);
		if (delta.sqrMagnitude > 1) {
			delta.Normalize ();
		}
		transform.Translate (delta * Speed);
	}
}
