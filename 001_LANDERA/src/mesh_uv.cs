/*
 * Sets the main texture's tiling and offset once at start from the four fields.
 */
using UnityEngine;

class mesh_uv : MonoBehaviour {
	public float tile_x = 1.0f;
	public float tile_y = 1.0f;
	public float Offset_X = 1.0f;
	public float Offset_Y = 1.0f;
	
	// Use this for initialization
	void Start () {
		Vector2 vTile = new Vector2(tile_x, tile_y);
		Vector2 vOffset = new Vector2(Offset_X, Offset_Y);
		// sharedMaterial changes the material for every renderer that shares it, not just this
		// one.
		renderer.sharedMaterial.SetTextureScale("_MainTex", vTile);
		renderer.sharedMaterial.SetTextureOffset("_MainTex", vOffset);
	}

}
