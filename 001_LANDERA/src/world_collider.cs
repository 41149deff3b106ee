using UnityEngine;

public class world_collider : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
		// Always pinned to this fixed world height when the object starts.
		transform.position = new Vector3 (0.0f,-151.311f,0.0f);
		
	}
}
