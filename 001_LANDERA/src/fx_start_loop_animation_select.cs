/*
 * Plays appear, then loop once the default clip's length has passed. If enabled, it plays
 * disappear LoopTime seconds later. This runs at start and on each enable.
 */
using UnityEngine;
using System.Collections;

public class fx_start_loop_animation_select : MonoBehaviour {
	public Animation anim; 
	public string appear;
	public string loop;
	
	public bool UseDisAppear = false;
	public string disappear;
	
	public float LoopTime;
	
	// Use this for initialization
	void Start () {
	
		StartCoroutine(Delay_anim ());
	}
	
	IEnumerator Delay_anim ()
	{ 
		anim = GetComponent<Animation>();
		anim.Play(appear);
		// The wait uses anim.clip, the default clip, which need not be appear.
		yield return new WaitForSeconds (anim.clip.length);
		anim.Play(loop);
		if(UseDisAppear == true)
		{
			yield return new WaitForSeconds (LoopTime);
			anim.Play(disappear);
		}
	}
	
	void OnEnable () {
		
		StartCoroutine(Delay_anim ());
	}
}
