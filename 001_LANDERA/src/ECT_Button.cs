/*
 * Forwards this object's name to the manager's String_Send by SendMessage.
 */
using UnityEngine;

public class ECT_Button : MonoBehaviour {
	
	public ECT_Manager Manager;
	
	void Send_String () {
		Manager.SendMessage("String_Send",gameObject.name);
	}
}
