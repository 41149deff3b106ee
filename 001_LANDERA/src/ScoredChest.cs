/*
 * Shows a chest sprite taken from the child named "Chest" in Awake, and halves its scale so a
 * tween can grow it.
 */
using UnityEngine;

public class ScoredChest : MonoBehaviour {
	public const float kWIDTH = 63;

	private tk2dSprite sprChest;


	public void SetChest( string spr_key ) {
		sprChest.SetSprite( spr_key );

		// for tween scale.
		sprChest.scale = new Vector3( 0.5f, 0.5f, 1f );
	}

	void Awake() {
		sprChest = KyExtension.GetChildComponent<tk2dSprite>(gameObject, "Chest" );
	}

	void Start () {
	}
}
