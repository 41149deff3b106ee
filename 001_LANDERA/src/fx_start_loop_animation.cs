/*
 * Plays Take 001, then Take 002 once the default clip's length has passed, at start and on each
 * enable.
 */
using UnityEngine;
using System.Collections;

public class fx_start_loop_animation : MonoBehaviour {
	public Animation anim; 
	
	// Use this for initialization
	void Start () {
	
		StartCoroutine(Delay_anim ());
	}
	
	IEnumerator Delay_anim ()
	{ 
		anim = GetComponent<Animation>();
		anim.Play("Take 001");
		// The wait uses the default clip, which need not be Take 001.
		yield return new WaitForSeconds (anim.clip.length);
		anim.Play("Take 002");
	}
	
	void OnEnable () {
		
		StartCoroutine(Delay_anim ());
	}
}
