/*
 * Forwards this collider's trigger enter, stay and exit callbacks to parentObj by SendMessage
 * under the same names, so the parent can react to hits on this object. Nothing is sent while
 * parentObj is null, and a parent without the method raises no error.
 */
using UnityEngine;

public class CollideObject : MonoBehaviour {
	
	public GameObject parentObj = null;
	public LcCollisionType collisionType;
	void OnTriggerEnter( Collider c ) {
		if( parentObj != null ){
			parentObj.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	void OnTriggerStay( Collider c ) {
		if( parentObj != null ){
			parentObj.SendMessage("OnTriggerStay", c, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	void OnTriggerExit( Collider c ) {
		if( parentObj != null ){
			parentObj.SendMessage("OnTriggerExit", c, SendMessageOptions.DontRequireReceiver );
		}
	}
}
