using UnityEngine;
using System.Collections;

public class fx_String_Loop : MonoBehaviour
{
	public string start_name;
	public string loop_name;
	public string end_name;
	public float m_loop_time;
	Animation ani;

	void Awake()
	{
		ani = this.GetComponent<Animation>();
	}

	void OnEnable()
	{
		StartCoroutine(Delay_anim());
	}

	IEnumerator Delay_anim()
	{
		ani.Play( start_name );
		// Waits for the length of the Animation's default clip, so that clip should be the one
		// named by start_name.
		yield return new WaitForSeconds(ani.clip.length);
		ani.Play( loop_name );	

		yield return new WaitForSeconds(m_loop_time);

		ani.Play( end_name );
	}
}
