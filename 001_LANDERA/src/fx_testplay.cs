/*
 * The Play button resets the character to the origin, plays its clip and restarts vfxobj. For
 * speed_time seconds, Update slides the character along negative x as shaped by _curve. After
 * that, vfxobj2 is restarted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class fx_testplay : MonoBehaviour {
	public AnimationClip aniclip;
	public Animation player;
	public GameObject vfxobj;
	public GameObject vfxobj2;
	
	public float cha_speed;
	public float speed_time;
	public bool check_speed = false;
	
	[SerializeField] private float _dest;
	[SerializeField] private AnimationCurve _curve;
	
	public float _timer = 0.0f;
	
	void Start () {
		player.wrapMode = WrapMode.Once;
	}
	
	void Update () {
		
		 if (check_speed == true) {
			_timer += Time.deltaTime;
			// Each frame moves by -_dest times the curve value at _timer/speed_time, so the curve
			// shapes the step per frame, not the total distance. For example, with _dest 10 and a
			// curve value of 0.5, the step is -5.
			player.transform.Translate(-_dest * _curve.Evaluate(_timer/speed_time), 0.0f, 0.0f);
		}
	}
	
	void OnGUI()
	{
		Rect btnRect = new Rect(100.0f, 200.0f, 200.0f, 100.0f);
		
		if(GUI.Button(btnRect, "Play")) {
			
			player.transform.position = new Vector3 (0.0f,0.0f,0.0f);
			_timer = 0.0f;
			StartCoroutine(Delay_anim ());
			StartCoroutine(co_speed_time ());
			// Turning the object off and then on restarts effects that begin in OnEnable.
			vfxobj.SetActive (false);
			vfxobj.SetActive (true);
		}
	}
	
	IEnumerator Delay_anim ()
	{
		player.animation.Play(aniclip.name);
		yield return new WaitForSeconds (aniclip.length);
	}
	
	IEnumerator co_speed_time ()
	{
		check_speed = true;
		yield return new WaitForSeconds (speed_time);
		check_speed = false;
		_timer = 0.0f;
		vfxobj2.SetActive (false);
		vfxobj2.SetActive (true);
	}
}
