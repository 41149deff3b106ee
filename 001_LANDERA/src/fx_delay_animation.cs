/*
 * Plays Take 001 on this object's Animation after DelayTime seconds, at start and on each enable.
 */
using UnityEngine;
using System.Collections;

public class fx_delay_animation : MonoBehaviour {
	
	public Animation anim;
	public float DelayTime;
	
	// Use this for initialization
	void Start () {
	
		StartCoroutine(Delay_anim ());
	}
	
	IEnumerator Delay_anim ()
	{
		// Replaces any inspector reference with this object's own component.
		anim = GetComponent<Animation>();
		
		yield return new WaitForSeconds (DelayTime);
		anim.Play ("Take 001");
	}
	
	void OnEnable () {
		
		StartCoroutine(Delay_anim ());
	}
}
