/*
 * Switches this object's renderer on when a camera reports it visible and off when it becomes
 * invisible. While the renderer is off, Update tests its bounds against every camera's frustum and
 * turns it back on at the first camera that contains them.
 */
using UnityEngine;

public class AutoRendererOff : MonoBehaviour {
	
	void OnBecameVisible(){
		if(renderer != null)
			renderer.enabled = true;
	}
	void OnBecameInvisible(){
		if(renderer != null)
			renderer.enabled = false;
	}
	void Update(){
		if(renderer != null && !renderer.enabled){
			foreach(Camera cam in Camera.allCameras){
				if(GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), renderer.bounds)){
					renderer.enabled = true;
					break;
				}
			}
		}
	}
}
