/*
 * Holds a motion style for an effect and moves a transform along that style in a coroutine. The
 * style is either set directly or stepped forwards or backwards through a fixed cycle, and each
 * change rewrites the label text. Setting_On and Setting_Off swap which of the two buttons shows
 * and show or hide the options panel. Move reads effect_type on every step, so changing the style
 * while it runs changes the motion.
 */
using UnityEngine;
using System.Collections;

public class EV_EffectSetting : MonoBehaviour
{
	public int	EffectSetNum;

	public GameObject	OnButton;
	public GameObject	OffButton;
	public GameObject	Options;

	public tk2dTextMesh	TypeTex;

	// Effect Type
	private EV_EffectType effect_type;
	public enum EV_EffectType
	{
		None,
		Arrow,   
		LineUp,  
		LineDown,
		LineRight,
	}
	// 선언 타입 SetVal
	public void EffectTypeSetVal(EV_EffectType type)
	{
		effect_type = type;
		TypeTex.text = type.ToString ();
	}
	// 다음타입
	private void EffectTypeSet()
	{
		// Cycle order is None, Arrow, LineRight, LineUp, LineDown, then back to None.
		switch (effect_type) {
		case EV_EffectType.None:
			effect_type = EV_EffectType.Arrow;
			break;
		case EV_EffectType.Arrow:
			effect_type = EV_EffectType.LineRight;
			break;
		case EV_EffectType.LineRight:
			effect_type = EV_EffectType.LineUp;
			break;
		case EV_EffectType.LineUp:
			effect_type = EV_EffectType.LineDown;
			break;
		case EV_EffectType.LineDown:
			effect_type = EV_EffectType.None;
			break;
		}
		TypeTex.text = effect_type.ToString ();
	}
	// 이전 타입
	private void EffectTypeSetBack()
	{
		// Exact reverse of the cycle in EffectTypeSet.
		switch (effect_type) {
		case EV_EffectType.None:
			effect_type = EV_EffectType.LineDown;
			break;
		case EV_EffectType.Arrow:
			effect_type = EV_EffectType.None;
			break;
		case EV_EffectType.LineRight:
			effect_type = EV_EffectType.Arrow;
			break;
		case EV_EffectType.LineUp:
			effect_type = EV_EffectType.LineRight;
			break;
		case EV_EffectType.LineDown:
			effect_type = EV_EffectType.LineUp;
			break;
		}
		TypeTex.text = effect_type.ToString ();
	}

	// on off
	private void Setting_On()
	{
		OnButton.SetActive (false);
		OffButton.SetActive (true);
		Options.SetActive (true);
	}
	private void Setting_Off()
	{
		OnButton.SetActive (true);
		OffButton.SetActive (false);
		Options.SetActive (false);
	}


	public IEnumerator Move(Transform obj, float speed)
	{
		// The loop stops once obj is 2000 units from this start point or has been destroyed.
		Vector3 tempPos = obj.position;
		bool roateCheck = false;
		float time = 0;
		float waitTime = Time.time;
		
		while (obj && Vector3.Distance(tempPos, obj.position)< 2000) 
		{
			// Seconds since the previous step, so each step moves about speed times the real
			// elapsed time.
			time = Time.time - waitTime;
			switch (effect_type) {
			case EV_EffectType.None:
				if(!roateCheck)
				{
					obj.rotation = Quaternion.Euler(0,0,0);
					roateCheck = true;
				}
				// Clearing obj ends the loop after one pass, so None only resets the rotation.
				obj = null;
				break;
			case EV_EffectType.Arrow:
				if(!roateCheck)
				{
					obj.rotation = Quaternion.Euler(0,0,89);
					roateCheck = true;
				}
				// Translate works in local space, so as the rotation changes the path curves.
				obj.Translate (Vector3.right * time * speed * 1.5f);
				// Turns clockwise while z is 90 or more away from 180. Starting at 89 it wraps
				// past 0 and stops just below 270.
				if (Mathf.Abs(obj.rotation.eulerAngles.z - 180) >= 90)
				{
					obj.rotation = Quaternion.Euler(obj.rotation.eulerAngles - new Vector3(0,0,speed * time * 0.35f));
				}
				break;
			case EV_EffectType.LineUp: 
				if(!roateCheck)
				{
					obj.rotation = Quaternion.Euler(0,0,0);
					roateCheck = true;
				}
				obj.Translate (Vector3.up * time * speed );
				break;
			case EV_EffectType.LineDown:
				if(!roateCheck)
				{
					obj.rotation = Quaternion.Euler(0,0,0);
					roateCheck = true;
				}
				obj.Translate (-Vector3.up * time * speed);
				break;
			case EV_EffectType.LineRight:
				if(!roateCheck)
				{
					obj.rotation = Quaternion.Euler(0,0,0);
					roateCheck = true;
				}
				obj.Translate (Vector3.right * time * speed);
				break;
			}
			waitTime = Time.time;
			// Pauses at least a frame between steps.
			yield return new WaitForSeconds(0.01f);
		}

	}

}
