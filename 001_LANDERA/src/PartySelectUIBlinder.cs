/*
 * Every frame, places this object 10 units past the main camera's near clip plane along world
 * forward.
 */
using UnityEngine;

public class PartySelectUIBlinder : MonoBehaviour 
{
	Transform _trans;

	void Awake()
	{
		_trans = GetComponent<Transform>();
	}

	void Update() 
	{
		_trans.position = Camera.main.transform.position + Vector3.forward * (Camera.main.nearClipPlane + 10);
	}
}
