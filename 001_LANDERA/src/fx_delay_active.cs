/*
 * After DelayTime seconds, plays a named clip at _speed and/or shows a target it hid, on Start and
 * on each enable.
 */
using UnityEngine;
using System.Collections;

public class fx_delay_active : MonoBehaviour {
	
	public bool _delayOBJ;
	public GameObject _gameobject;
	
	public bool _delayANI = true;
	public string ani;
	public float DelayTime;
	public float _speed;
	
	// Use this for initialization
	void Start () {
		
		if(_delayANI)
			StartCoroutine(Delay_active ());
		
		// The target is hidden at once, so it appears only when the delay ends.
		if(_delayOBJ)
		{
			_gameobject.SetActive (false);
			StartCoroutine(Delay_objactive ());
		}
	}
	
	IEnumerator Delay_active ()
	{
		yield return new WaitForSeconds (DelayTime);
		
		// Speed is set on the clip state before playing, so the clip starts at that rate.
		animation[ani].speed = _speed;
		animation.Play(ani);
	}
	
	void OnEnable () {
		
		if(_delayANI)
			StartCoroutine(Delay_active ());
		
		if(_delayOBJ)
		{
			_gameobject.SetActive (false);
			StartCoroutine(Delay_objactive ());
		}
	}
	
	
	IEnumerator Delay_objactive ()
	{
		yield return new WaitForSeconds (DelayTime);
		_gameobject.SetActive (true);
	}
}
