/*
 * Each frame, copies this transform's local x scale into the alpha of the linked renderer's
 * material color, so scale animation drives fading.
 */
using UnityEngine;

public class fx_alpha_controller : MonoBehaviour {
	
	public Renderer _material;
	
	Transform _trans;
	
	void Awake () {
		
		_trans = GetComponent<Transform>();
		
	}
	
	void Update () {
	
		// Only scales strictly between 0.001 and 1.1 are applied. Otherwise the last alpha stays.
		if (_trans.localScale.x > 0.001) {
			if (_trans.localScale.x < 1.1) {
				_material.renderer.material.color = new Color( _material.renderer.material.color.r, 
				                                               _material.renderer.material.color.g, 
				                                               _material.renderer.material.color.b, 
				                                               _trans.localScale.x);
			}
			
		}
	}
}
