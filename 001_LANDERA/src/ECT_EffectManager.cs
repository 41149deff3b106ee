/*
 * Manages seven effect slots for previewing effect prefabs. Load_Effect fills a name-to-prefab
 * dictionary and an ordered name list from two Resources folders. The setEffect overloads then
 * create, move or clear the effect in the selected slot. Playing a slot runs a chain of
 * coroutines: the delay comes first, then lifetime and movement start. Each slot keeps its
 * coroutine handles so it can be stopped on its own. select_num picks the slot that the setEffect,
 * Reset and Timing handlers act on, and list_num tracks the current prefab's place in the name
 * list for stepping and auto play.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ECT_EffectManager : MonoBehaviour 
{
	/// <summary>
	/// Prefab lookup by name; Dictionary.Add throws on a repeated key, so a name found in both
	/// folders, or a second Load_Effect call, raises an exception.
	/// </summary>
	private Dictionary<string,GameObject> Effect_List = new Dictionary<string, GameObject>();
	/// <summary>
	/// Names in load order; list_num indexes into this list, and get_EffectList hands it out.
	/// </summary>
	private List<string> effect_name_List = new List<string>();

	public ECT_Manager Manager;

	public tk2dSlicedSprite[] TimingButtons;

	public tk2dTextMesh SelectEffectName;
	/// <summary>
	/// Index 0 to 6 into every slot array below.
	/// </summary>
	private int select_num; //현재 선택되어 있는 이펙트 넘버
	private int list_num; //수정 시 넘버

	public UIInput SearchName;

	public UIInput AutoPlayTime;

	//Effect 저장용
	public tk2dTextMesh[] SaveEffectName = new tk2dTextMesh[7]; //실제 저장 열 이름
	/// <summary>
	/// The slot arrays are parallel: index n of SaveEffect, EffectPosition, timing_save, Buttons
	/// and the coroutine arrays all describe slot n.
	/// </summary>
	private GameObject[] SaveEffect = new GameObject[7];
	private GameObject[] H_SaveEffect = new GameObject[7];
	/// <summary>
	/// Stored positions start at Vector3.zero; only setEffect(Vector3, int) and setEffectPosReset
	/// write them.
	/// </summary>
	private Vector3[] EffectPosition = new Vector3[7];
	/// <summary>
	/// Per-slot start time taken from the character, written by TimingSet; -1 marks a slot with no
	/// timing.
	/// </summary>
	private float[] timing_save = new float[7];

	//Effect 세팅
	public ECT_Effect_Button[] Buttons = new ECT_Effect_Button[7];

	//코루틴 저장용
	private Coroutine[] Co_Delay = new Coroutine[7];
	/// <summary>
	/// Kept per slot so StartEffect and the Reset handlers can stop one slot's coroutines without
	/// touching the others.
	/// </summary>
	private Coroutine[] Co_LifeTime = new Coroutine[7];
	private Coroutine[] Co_Move = new Coroutine[7];

	public void Load_Effect()
	{
		GameObject[] Load_effect = Resources.LoadAll<GameObject>("VFX");
		
		for(int i = 0; i < Load_effect.Length; i++)
		{
			Effect_List.Add(Load_effect[i].name,Load_effect[i]);
			effect_name_List.Add(Load_effect[i].name);
		}

		// Projectile collider prefabs are appended after the VFX ones, so they come last in
		// effect_name_List and in the scroll built from it.
		Load_effect = Resources.LoadAll<GameObject>("skill/ProjectileCollider");
		
		for(int i = 0; i < Load_effect.Length; i++)
		{
			Effect_List.Add(Load_effect[i].name,Load_effect[i]);
			effect_name_List.Add(Load_effect[i].name);
		}
	}

	public void get_EffectList(out List<string> out_string)
	{
		// Hands out the live list, so the caller and this manager share one list.
		out_string = effect_name_List;
	}

	//리소스에 있는 이펙트를 히어라키에서 찾아옴 ***찾아오는 순서가 다름***
	public void get_Hierarchy_Effect()
	{
		// FindObjectsOfType returns only active objects; effects created here are parented to this
		// manager, so they fail the root check below.
		GameObject[] Hierarchy_Effect = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));

		int save_Num = 0;

		foreach(GameObject H_Effect in Hierarchy_Effect)
		{
			if(H_Effect.name.Contains("VFX") || H_Effect.name.Contains("PRJC") || H_Effect.name.Contains("fx"))
			{
				if(H_Effect.transform.parent == null)
				{
					// Existing slot objects are overwritten without being destroyed, and
					// EffectPosition is not updated.
					SaveEffect[save_Num] = H_Effect;
					SaveEffectName[save_Num].text = H_Effect.name;

					save_Num++;
					// Fills at most slots 0 to 4, leaving slots 5 and 6 as they were.
					if(save_Num >= 5)
						break;
				}
			}
		}
	}
	
	//이펙트 생성 및 리턴
	private GameObject Create_Effect(string effect_name)
	{
		// Indexing throws KeyNotFoundException for a name that Load_Effect did not load.
		GameObject mFX = Instantiate(Effect_List[effect_name],Vector3.zero,Quaternion.identity) as GameObject;
		// Instantiate appends "(Clone)"; renaming back to the key lets the slot label be passed to
		// setEffect again, as the select handlers do.
		mFX.name = effect_name;
		mFX.transform.parent = this.gameObject.transform;

		return mFX;
	}

	//반환받은 GameObject에 FX편집!
	public void setEffect(string effect_name)
	{
		// Taking the stored position keeps a replacement where the old effect stood; an untouched
		// slot uses Vector3.zero.
		Vector3 save_Pos = Vector3.zero;

		//교체 시 이전 자리에서 교체되도록.
		save_Pos = EffectPosition[select_num];

		//기존 이펙트 있으면 삭제
		if(SaveEffect[select_num] != null)
		{
			// Only lifetime and movement are stopped here; a pending delay coroutine keeps running
			// and acts on whatever SaveEffect holds when it fires.
			if(Co_LifeTime[select_num] != null)
				StopCoroutine(Co_LifeTime[select_num]);
			if(Co_Move[select_num] != null)
				StopCoroutine(Co_Move[select_num]);
			Destroy(SaveEffect[select_num]);
		}
		
		// An empty name clears the slot, leaving its position and delay coroutine untouched.
		if(effect_name == string.Empty)
		{
			SaveEffect[select_num] = null;
			SaveEffectName[select_num].text = "No Effect";
			
			return;
		}

		GameObject mFX = Create_Effect(effect_name);
		mFX.transform.position = save_Pos;
		
		SaveEffect[select_num] = mFX;
		SaveEffectName[select_num].text = mFX.name;
		// The empty-name path above leaves this label unchanged.
		SelectEffectName.text = mFX.name;
		
		// Every key Create_Effect accepts was also added to effect_name_List, so this loop finds a
		// match.
		for(int i = 0; i < effect_name_List.Count; i++)
		{
			if(mFX.name == effect_name_List[i])
			{
				list_num = i;
				break;
			}
		}
	}

	//리스트에서 바로 선택시 위치 초기화
	public void setEffect(string effect_name, Vector3 pos)
	{
		//기존 이펙트 있으면 삭제
		if(SaveEffect[select_num] != null)
			Destroy(SaveEffect[select_num]);
		
		// Unlike the one-argument overload, this path neither stops the slot's coroutines nor
		// records pos, and a cleared slot's label becomes empty instead of "No Effect".
		if(effect_name == string.Empty)
		{
			SaveEffect[select_num] = null;
			SaveEffectName[select_num].text = string.Empty;
			return;
		}
		GameObject mFX = Create_Effect(effect_name);
		mFX.transform.position = pos;
		
		SaveEffect[select_num] = mFX;
		SaveEffectName[select_num].text = mFX.name;
		SelectEffectName.text = mFX.name;
		
		for(int i = 0; i < effect_name_List.Count; i++)
		{
			if(mFX.name == effect_name_List[i])
			{
				list_num = i;
				break;
			}
		}
	}
	
	//바로 위치이동, 저장된 이펙트가 없으면 아무 일도 안 일어남.
	public void setEffect(Vector3 pos, int num = -1)
	{
		// -1 means the selected slot; any other value must be a slot index from 0 to 6.
		if(num == -1)
		{
			if(SaveEffect[select_num] != null)
			{
				SaveEffect[select_num].transform.position = pos;
				
				// Storing the position makes later replacements and StartAllEffect reuse it;
				// StartEffect then replays the slot from its delay.
				EffectPosition[select_num] = pos;
				StartEffect(select_num);
			}
		}
		else
		{
			if(SaveEffect[num] != null)
			{
				SaveEffect[num].transform.position = pos;
				
				EffectPosition[num] = pos;
				StartEffect(num);
			}
		}
	}
	
	//이펙트 스타트
	public void StartEffect(int start_num)
	{
		//기존 코루틴 중지용
		if(Co_Delay[start_num] != null)
			StopCoroutine(Co_Delay[start_num]);
		if(Co_LifeTime[start_num] != null)
			StopCoroutine(Co_LifeTime[start_num]);
		if(Co_Move[start_num] != null)
			StopCoroutine(Co_Move[start_num]);
	
		// The string form of StartCoroutine lets StartAllEffect stop these by name; its single
		// argument carries the slot index.
		Co_Delay[start_num] = StartCoroutine("IE_Delay_Effect",start_num);
	}
	
	//전체 스타트
	public void StartAllEffect()
	{
		// Name-based stops reach coroutines that were started by string, which is how StartEffect
		// and IE_Delay_Effect launch them.
		StopCoroutine("IE_Delay_Effect");
		StopCoroutine("IE_Move_Effect");
		StopCoroutine("IE_LifteTIme_Effect");

		for(int i = 0; i < 7; i++)
		{
			if(SaveEffect[i] != null)
			{
				// Restarts the slot from its stored position, then hides it until IE_Delay_Effect
				// reactivates it; the coroutines run on this manager, so hiding the effect does
				// not stop them.
				setEffect(EffectPosition[i],i);
				SaveEffect[i].SetActive(false);
			}
		}
	}
	
	//이펙트 리셋( All delete, position save ) Position reload
	public void setEffectPosReset(int num)
	{
		// Only the stored position changes; the Shift+F-key path in ECT_Manager selects the slot
		// right after, which re-creates the effect there.
		EffectPosition[num] = new Vector3(-50f,-150f,0f);
	}

	//딜레이 적용해서 이펙트 재생
	private IEnumerator IE_Delay_Effect(int start_num)
	{
		// Convert.ToSingle parses with the current culture and throws FormatException on text that
		// is not a number, such as an empty field.
		float n_dealy  = Convert.ToSingle(Buttons[start_num].Delay.value);
		yield return new WaitForSeconds(n_dealy);
		
		// Turning the object off and on re-runs its enable logic, even if it was already active.
		SaveEffect[start_num].SetActive(false);
		SaveEffect[start_num].SetActive(true);
		
		// Lifetime and movement start only after the delay, so both are measured from the moment
		// the effect appears.
		Co_LifeTime[start_num] = StartCoroutine("IE_LifeTime_Effect",start_num);
		Co_Move[start_num] = StartCoroutine("IE_Move_Effect",start_num);
	}
	
	//수명 적용
	private IEnumerator IE_LifeTime_Effect(int start_num)
	{
		float n_life = Convert.ToSingle( Buttons[start_num].LifeTime.value );
		// A lifetime of zero or less leaves the effect active indefinitely.
		if(n_life > 0)
		{
			yield return new WaitForSeconds(n_life);
			SaveEffect[start_num].SetActive(false);
		}
	}
	
	//이펙트 이동
	private IEnumerator IE_Move_Effect(int start_num)
	{
		Transform effect_trans = SaveEffect[start_num].transform;
		// Each roughly 0.03 s step moves speed * 0.03 units, e.g. speed 100 gives 3 units per
		// step, about 100 units per second.
		float m_speed  = Convert.ToSingle( Buttons[start_num].Speed.value );
		
		// Zero or negative speed, or move type None, which has no case below, leaves the effect in
		// place.
		if(m_speed > 0)
		{
			// Translate moves along the object's own axes, so clearing the rotation makes Right,
			// Left, Up and Down follow the world axes.
			effect_trans.rotation = Quaternion.Euler(0f,0f,0f);
			//while문에서 스피드 조정
				
			switch(Buttons[start_num].move_type)
			{
				case ECT_Effect_Button.EFFECT_MOVE_TYPE.Right:
					while(true)
				{
					// Movement ends once the effect is 1800 units or more from the world origin;
					// an effect placed that far out never moves.
					if(Vector3.Distance(effect_trans.position, Vector3.zero) >= 1800f)
						break;

					effect_trans.Translate(Vector3.right * m_speed * 0.03f);
					yield return new WaitForSeconds(0.03f);
				}
					break;
				case ECT_Effect_Button.EFFECT_MOVE_TYPE.Left:
					while(true)
					{
						if(Vector3.Distance(effect_trans.position, Vector3.zero) >= 1800f)
							break;
						
						effect_trans.Translate(Vector3.left * m_speed * 0.03f);
						yield return new WaitForSeconds(0.03f);
					}
					break;
				case ECT_Effect_Button.EFFECT_MOVE_TYPE.Up:
					while(true)
					{
						if(Vector3.Distance(effect_trans.position, Vector3.zero) >= 1800f)
							break;
						
						effect_trans.Translate(Vector3.up * m_speed * 0.03f);
						yield return new WaitForSeconds(0.03f);
					}
					break;
				case ECT_Effect_Button.EFFECT_MOVE_TYPE.Down:
					while(true)
					{
						if(Vector3.Distance(effect_trans.position, Vector3.zero) >= 1800f)
							break;
						
						effect_trans.Translate(Vector3.down * m_speed * 0.03f);
						yield return new WaitForSeconds(0.03f);
					}
					break;
				case ECT_Effect_Button.EFFECT_MOVE_TYPE.Arrow:
					// Arrow starts with its local right pointing almost straight up, so it
					// launches upward before bending.
					effect_trans.rotation = Quaternion.Euler(0f,0f,89f);
					while(true)
				{
					if(Vector3.Distance(effect_trans.position, Vector3.zero) >= 1800f)
						break;
						
					effect_trans.Translate(Vector3.right * m_speed * 0.03f);
					// eulerAngles.z lies in 0 to 360, so turning continues while z is at most 90
					// or at least 270. From 89 it falls through 0 to 359 and on to 270, then stops
					// turning: an arc from up, over, to straight down. At speed 100 each step
					// turns 1.5 degrees and, with two Translate calls, moves 6 units.
					if (Mathf.Abs(effect_trans.rotation.eulerAngles.z - 180f) >= 90)
						effect_trans.rotation = Quaternion.Euler(effect_trans.rotation.eulerAngles - new Vector3(0,0,m_speed * 0.015f));
					effect_trans.Translate(Vector3.right * m_speed * 0.03f);
					yield return new WaitForSeconds(0.03f);
				}
					break;
			}
				
		}
		
		yield return null;
		
	}

	/// <summary>
	/// Highlights slot 0 and, if it holds an effect, re-creates it by its label text at the stored
	/// position, which stops its coroutines and syncs list_num. The label must be a loaded effect
	/// name. select2 to select7 do the same for their slots.
	/// </summary>
	public void select1()
	{
		select_num = 0;
		selectColorSet();
		if(SaveEffect[0] != null)
			setEffect(SaveEffectName[0].text);
	}
	public void select2()
	{
		select_num = 1;
		selectColorSet();
		if(SaveEffect[1] != null)
			setEffect(SaveEffectName[1].text);
	}
	public void select3()
	{
		select_num = 2;
		selectColorSet();
		if(SaveEffect[2] != null)
			setEffect(SaveEffectName[2].text);
	}
	public void select4()
	{
		select_num = 3;
		selectColorSet();
		if(SaveEffect[3] != null)
			setEffect(SaveEffectName[3].text);
	}
	public void select5()
	{
		select_num = 4;
		selectColorSet();
		if(SaveEffect[4] != null)
			setEffect(SaveEffectName[4].text);
	}
	public void select6()
	{
		select_num = 5;
		selectColorSet();
		if(SaveEffect[5] != null)
			setEffect(SaveEffectName[5].text);
	}
	public void select7()
	{
		select_num = 6;
		selectColorSet();
		if(SaveEffect[6] != null)
			setEffect(SaveEffectName[6].text);
	}

	/// <summary>
	/// Every label goes white, then the selected one red, so exactly one slot shows as selected.
	/// </summary>
	private void selectColorSet()
	{
		for(int i = 0; i < 7; i++)
		{
			SaveEffectName[i].color = new Color(1,1,1,1);
		}
		
		SaveEffectName[select_num].color = new Color(1,0,0,1);
	}

	/// <summary>
	/// Stops all three of slot 0's coroutines, including a pending delay that setEffect(string)
	/// leaves running, then clears the slot; its stored position and Buttons settings stay. Reset2
	/// to Reset7 do the same for their slots.
	/// </summary>
	private void Reset1()
	{
		select_num = 0;
		selectColorSet();

		if(Co_Delay[0] != null)
			StopCoroutine(Co_Delay[0]);
		if(Co_LifeTime[0] != null)
			StopCoroutine(Co_LifeTime[0]);
		if(Co_Move[0] != null)
			StopCoroutine(Co_Move[0]);

		setEffect(string.Empty);
	}

	private void Reset2()
	{
		select_num = 1;
		selectColorSet();

		if(Co_Delay[1] != null)
			StopCoroutine(Co_Delay[1]);
		if(Co_LifeTime[1] != null)
			StopCoroutine(Co_LifeTime[1]);
		if(Co_Move[1] != null)
			StopCoroutine(Co_Move[1]);

		setEffect(string.Empty);
	}
	private void Reset3()
	{
		select_num = 2;
		selectColorSet();

		if(Co_Delay[2] != null)
			StopCoroutine(Co_Delay[2]);
		if(Co_LifeTime[2] != null)
			StopCoroutine(Co_LifeTime[2]);
		if(Co_Move[2] != null)
			StopCoroutine(Co_Move[2]);
		setEffect(string.Empty);
	}
	private void Reset4()
	{
		select_num = 3;
		selectColorSet();

		if(Co_Delay[3] != null)
			StopCoroutine(Co_Delay[3]);
		if(Co_LifeTime[3] != null)
			StopCoroutine(Co_LifeTime[3]);
		if(Co_Move[3] != null)
			StopCoroutine(Co_Move[3]);
		setEffect(string.Empty);
	}
	private void Reset5()
	{
		select_num = 4;
		selectColorSet();

		if(Co_Delay[4] != null)
			StopCoroutine(Co_Delay[4]);
		if(Co_LifeTime[4] != null)
			StopCoroutine(Co_LifeTime[4]);
		if(Co_Move[4] != null)
			StopCoroutine(Co_Move[4]);
		setEffect(string.Empty);
	}
	private void Reset6()
	{
		select_num = 5;
		selectColorSet();

		if(Co_Delay[5] != null)
			StopCoroutine(Co_Delay[5]);
		if(Co_LifeTime[5] != null)
			StopCoroutine(Co_LifeTime[5]);
		if(Co_Move[5] != null)
			StopCoroutine(Co_Move[5]);
		setEffect(string.Empty);
	}
	private void Reset7()
	{
		select_num = 6;
		selectColorSet();

		if(Co_Delay[6] != null)
			StopCoroutine(Co_Delay[6]);
		if(Co_LifeTime[6] != null)
			StopCoroutine(Co_LifeTime[6]);
		if(Co_Move[6] != null)
			StopCoroutine(Co_Move[6]);
		setEffect(string.Empty);
	}



	//Character를 눌렀을때 사용함.
	public void TimingColorSetting(int setNum)
	{
		TimingButtons[setNum].color = new Color(0.5f, 1f, 0.5f, 1f);
	}

	public void TimingColorReset()
	{
		for(int i = 0; i < TimingButtons.Length; i++)
		{
			TimingButtons[i].color = new Color(1f, 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// time must have no more entries than timing_save (7) or TimingButtons, otherwise indexing
	/// throws.
	/// </summary>
	public void TimingSet(float[] time)
	{
		int index = 0;
		TimingColorReset();

		for(int i=0; i<timing_save.Length; i++)
		{
			// Clearing first means slots beyond time.Length keep 0, which the Timing handlers
			// treat as a zero delay.
			timing_save[i] = 0;
		}
	
		for(; index<time.Length; index++)
		{
			// E.g. {0.5, -2} gives timing_save {0.5, -1, 0, 0, 0, 0, 0} with only the first button
			// green.
			if(time[index] >= 0)
			{
				TimingColorSetting(index);
				timing_save[index] = time[index];
			}
			else
			{
				timing_save[index] = -1;
			}
		}
	}

	/// <summary>
	/// Copies timing 0 into the Delay field of the selected slot, whichever it is; -1 becomes "0".
	/// Timing1 to Timing6 read their own timing_save entry.
	/// </summary>
	private void Timing0()
	{
		if(timing_save[0] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[0]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing1()
	{
		if(timing_save[1] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[1]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing2()
	{
		if(timing_save[2] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[2]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing3()
	{		
		if(timing_save[3] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[3]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing4()
	{
		if(timing_save[4] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[4]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing5()
	{
		if(timing_save[5] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[5]);
		else
			Buttons[select_num].Delay.value = "0";
	}
	private void Timing6()
	{
		if(timing_save[6] >= 0)
			Buttons[select_num].Delay.value = Convert.ToString(timing_save[6]);
		else
			Buttons[select_num].Delay.value = "0";
	}











	//Auto Play
	private void Auto_Play_Go()
	{
		// Stopping first keeps only one auto play running; the string name matches the
		// StartCoroutine call below.
		StopCoroutine("IE_AutoPlay");
		
		Debug.Log("Auto Play On!");
		Debug.Log("Play Time : " + Convert.ToSingle(AutoPlayTime.value));
		StartCoroutine("IE_AutoPlay");
	}

	//Auto Stop
	private void Auto_Play_Stop()
	{
		StopCoroutine("IE_AutoPlay");
	}
	
	private IEnumerator IE_AutoPlay()
	{
		float playTime = Convert.ToSingle(AutoPlayTime.value);
		
		// A negative time logs and ends at once.
		if(playTime >= 0)
		{
			// Runs from the current list_num to the last name without wrapping, e.g. with 10 names
			// and list_num 7 it shows 8 and 9, then ends.
			while(list_num < effect_name_List.Count - 1)
			{
				Debug.Log("Play effect num : " + list_num);
				yield return new WaitForSeconds(playTime);
				EffectRight();
			}
		}
		else
			Debug.Log("Play End");
	}
	
	private void EffectRight()
	{	
		// Wraps from the last name to the first; with an empty list the index below throws.
		if(list_num >= effect_name_List.Count - 1)
		{
			list_num = 0;
		}
		else
		{
			list_num++;
		}
		
		string saveStr = effect_name_List[list_num];

		setEffect(saveStr);
	}
	
	private void EffectLeft()
	{	
		// Wraps from the first name to the last.
		if(list_num > 0)
		{
			list_num--;
		}
		else
		{
			list_num = effect_name_List.Count - 1;
		}
		
		string saveStr = effect_name_List[list_num];

		setEffect(saveStr);
	}










	public void Search()
	{
		// Runs only while the field has focus, since ECT_Manager calls this on every key press in
		// effect mode.
		if(SearchName.isSelected)
		{
			Manager.ScrollButtonSearch("Effect", SearchName.value);
		}
	}
	
}
