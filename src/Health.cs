/*
 * Tracks an object's hit points and draws a floating health bar plus a blinking construction
 * overlay while Amount is below Max. When Amount drops below zero, it raises OnKill for listeners
 * such as Building, then destroys the object.
 */
using UnityEngine;

public class Health : MonoBehaviour {

	public delegate void KillHandler ();
	public event KillHandler OnKill;

	public float Amount, Max;
	public GameObject HealthSpritePrefab, ConstructionSpritePrefab;

	private Vector3 healthPos = new Vector3(0, 1.25f, 0);
		
	private SpriteRenderer constructionSprite;
	private SpriteRenderer healthSprite;
	private float blinkTimer;

	void Start () {
		if (ConstructionSpritePrefab != null) {
			GameObject newObj = Instantiate (ConstructionSpritePrefab, Vector3.zero, Quaternion.identity);
			newObj.transform.SetParent (transform);
			newObj.transform.localPosition = Vector3.zero;
			constructionSprite = newObj.GetComponent<SpriteRenderer> ();
		}
		// The bar is not parented, so Update repositions it every frame and OnDisable destroys it
		// separately.
		GameObject b = Instantiate (HealthSpritePrefab, Vector3.zero, Quaternion.identity);
		healthSprite = b.GetComponent<SpriteRenderer> ();
	}

	void Update () {
		blinkTimer += Time.deltaTime;
		if (constructionSprite != null) {
			// Visible for 0.25 s of every 0.5 s until Amount reaches Max.
			constructionSprite.enabled = Amount >= Max ? false : blinkTimer % 0.5f < 0.25f;
		}
		if (healthSprite != null) {
			// Bar width is twice the fraction: Amount 30 of 60 gives 1.0. At full health it
			// shrinks to 0.
			float x = (Amount >= Max ? 0 : (Amount / Max)) * 2;
			healthSprite.size = new Vector2 (x, 0.3f);
			healthSprite.color = Color.red;
			healthSprite.transform.position = transform.position + healthPos;
			healthSprite.transform.eulerAngles = Vector3.zero;
		}
		// Only a negative value kills; Amount exactly 0 survives.
		if (Amount < 0) {
			if(OnKill != null){
				OnKill();
			}
			Destroy (gameObject);
		}
	}

	void OnDisable(){
		if (healthSprite != null) {
			Destroy (healthSprite.gameObject);
		}
	}
}
