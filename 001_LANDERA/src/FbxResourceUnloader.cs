/*
 * On destruction, clears the main texture on the shared material of the required
 * FBXCharacterController, when all three exist.
 */
using UnityEngine;

[RequireComponent(typeof(FBXCharacterController))]
public class FbxResourceUnloader : MonoBehaviour {
	
	FBXCharacterController _fbx;

    void Awake() {
    	_fbx = GetComponent<FBXCharacterController>();
    }

	void OnDestroy()
	{
		if( _fbx != null && _fbx.sharedMaterial != null && _fbx.sharedMaterial.mainTexture != null){
			_fbx.sharedMaterial.mainTexture = null;
		}
	}
}
