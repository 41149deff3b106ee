/*
 * Drives an effect preview tool with five effect slots, each showing either a scene object picked
 * up by name (ForcingObj) or a copy instantiated from SkillList (SelectObj), with per-slot text
 * fields for delay, lifetime, speed and Z depth. Update passes input to ButtonManager, runs the
 * keyboard shortcuts in key_Command, and on a click on a collider tagged "GameController" moves
 * the selected slot to the cursor. Playing a slot puts the object back at CreatePos, starts the
 * slot's EffectSet.Move coroutine with the speed value, and starts a timer that hides the object
 * after its lifetime. SelectObj_num is the shared selected-slot index that almost every shortcut
 * acts on; F1–F5 set it. Wherever a slot has both objects, the ForcingObj is used first.
 */
using UnityEngine;
using System.Collections;

public class EV_Manager : MonoBehaviour
{
	public EV_ButtonManager ButtonManager;

	public EV_SkillLoad SkillList;
	
	public EV_CharManager CharControl;
	
	/// <summary>
	/// Per-slot settings objects, indexed like the other slot arrays; EffectPlay hands each one the
	/// slot's transform and parsed speed for its Move coroutine.
	/// </summary>
	public EV_EffectSetting[] EffectSet = new EV_EffectSetting[5];

	public EV_ViewBG BGManager;
	
	/// <summary>
	/// Scene objects collected by GetHierarchyEffect; a non-null entry takes precedence over
	/// SelectObj in playing, moving and toggling a slot.
	/// </summary>
	public UnityEngine.GameObject[] ForcingObj = new UnityEngine.GameObject[5];
	
	public UnityEngine.GameObject EffectInfo;
	
	public UnityEngine.GameObject ButtonMask;
	
	/// <summary>
	/// A slot whose EffectOnText reads "Off" is skipped by EffectPlay and AllDelayPlay; any other
	/// text counts as on.
	/// </summary>
	public tk2dTextMesh[] EffectOnText = new tk2dTextMesh[5];
	public tk2dTextMesh[] EffectNameText = new tk2dTextMesh[5];
	
	/// <summary>
	/// These fields hold text and are parsed with Convert.ToSingle at use time, so a value that is
	/// not a number throws FormatException in the method reading it.
	/// </summary>
	public UIInput[] Delay = new UIInput[5];
	public UIInput[] Time = new UIInput[5];
	public UIInput[] Input_Speed = new UIInput[5];
	public UIInput[] ObjZ = new UIInput[5];
	
	/// <summary>
	/// Instances created by this component from SkillList prefabs; each replay destroys the current
	/// instance and instantiates a new one.
	/// </summary>
	UnityEngine.GameObject[] SelectObj = new UnityEngine.GameObject[5];
	/// <summary>
	/// Where each slot's effect is placed; set by a click (EffectPos) or an Alt+digit reset, and
	/// zero until then.
	/// </summary>
	UnityEngine.Vector3[] CreatePos =	new UnityEngine.Vector3[5];
	
	/// <summary>
	/// Currently selected slot, 0–4, changed only by EffectSet1–EffectSet5.
	/// </summary>
	private int SelectObj_num=0;
	
	/// <summary>
	/// Coroutine handles are kept per slot so a replay can stop the previous run before starting a
	/// new one.
	/// </summary>
	UnityEngine.Coroutine[] MoveCor = new UnityEngine.Coroutine[5];
	UnityEngine.Coroutine[] DestroyCor = new UnityEngine.Coroutine[5];
	UnityEngine.Coroutine[] F_DestroyCor = new UnityEngine.Coroutine[5];
	
	/// <summary>
	/// Toggled together by Escape; the first entry's current state decides the new state for all.
	/// </summary>
	public UnityEngine.GameObject[] OffUIList;
		
	void Awake() 
	{
		for(int index=0; index<CreatePos.Length; index++)
		{
			CreatePos[index]=UnityEngine.Vector3.zero;
		}
		ButtonMask.SetActive(true);
	}	
	
	void Update()
	{
		// Button input is processed before the shortcuts and the click check in the same frame.
		ButtonManager.InputUpdate();
		
		key_Command();
		
		// Touch UI button Check
		if(Input.GetMouseButtonDown(0))
		{
			RaycastHit hit = new RaycastHit();
			Ray r = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(r.origin, r.direction, out hit))
			{
				// Only hits on a collider tagged "GameController" reposition the effect; other
				// hits are ignored here.
				if(hit.collider.CompareTag("GameController"))
				{
					EffectPos();
				}
			}
		}
	}
	
	private void key_Command()
	{
		// Shortcuts are suppressed while ButtonManager's text field is selected, so typing into it
		// does not trigger them.
		if(ButtonManager.inputText.isSelected==false)
		{
			//Speed Up
			if(Input.GetKeyUp(KeyCode.UpArrow))
			{
				// Speed steps by 100, or 500 with Shift held: "800" becomes "900", or "1300" with
				// Shift. There is no clamp, so repeated Down presses go below zero.
				float tmpTime = System.Convert.ToSingle(Input_Speed[SelectObj_num].value);
				if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					tmpTime = tmpTime+500;
				}
				else
				{
				tmpTime = tmpTime+100;
				}
				Input_Speed[SelectObj_num].value = (System.Convert.ToString(tmpTime));
			}
			//Speed Down
			if(Input.GetKeyUp(KeyCode.DownArrow))
			{
				float tmpTime = System.Convert.ToSingle(Input_Speed[SelectObj_num].value);
				if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					tmpTime = tmpTime-500;
				}
				else
				{
					tmpTime = tmpTime-100;
				}
				Input_Speed[SelectObj_num].value = (System.Convert.ToString(tmpTime));
			}
			
			// EffectType set
			if(Input.GetKeyUp(KeyCode.RightArrow))
			{
				// Cycles the slot's effect type forward (Right) or back (Left) through a message
				// to its settings component.
				EffectSet[SelectObj_num].SendMessage("EffectTypeSet");
			}
			if(Input.GetKeyUp(KeyCode.LeftArrow))
			{
				EffectSet[SelectObj_num].SendMessage("EffectTypeSetBack");
			}
			if(Input.GetKeyUp(KeyCode.R))
			{
				// R restores the selected slot's defaults: type None, delay 0, speed 800, Z 50,
				// and lifetime 0, which means the hide timers never deactivate the object.
				EffectSet[SelectObj_num].EffectTypeSetVal(EV_EffectSetting.EV_EffectType.None);
				Delay[SelectObj_num].value = "0";
				Time[SelectObj_num].value = "0";
				Input_Speed[SelectObj_num].value = "800";
				ObjZ[SelectObj_num].value = "50";
			}
			
			// Hierarchy effect search
			if(Input.GetKeyUp(KeyCode.H))
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					GetHierarchyFree();//Free Effect
				}
				else
				{
					GetHierarchyEffect();//Character Effect
				}
			}
			
			
			//Effect exec
			if(Input.GetKeyUp(KeyCode.Space))
			{
				// Shift+Space plays only the selected slot, Alt+Space plays every other slot, and
				// plain Space replays the animation with all slots on their delays.
				if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectPlay(SelectObj_num);
				}
				else if(Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt))
				{
					for(int index=0; index<5; index++)
					{
						if(SelectObj_num!=index)
							EffectPlay(index);
					}
				}
				else
				{
					AllDelayPlay();
				}
			}
			
			//Character/Skill control
			if(Input.GetKeyUp(KeyCode.Tab))
			{
				// Character control button turnon
				if(ButtonManager.SetButtonType==EV_ButtonManager.EV_ButtonType.Effect)
				{
					// Tab switches from effect buttons to animation buttons, or from animation
					// buttons back to effect buttons.
					Debug.Log("[Command] AniButton");
					AniButtonOn();
				}
				// Skill control button turnon
				else if(ButtonManager.SetButtonType==EV_ButtonManager.EV_ButtonType.Ani)
				{
					Debug.Log("[Command] SkillButton");
					SkillButtonOn();
				}
			}
			
			if(Input.GetKeyUp(KeyCode.B))
			{
				// B loads the backgrounds while the load button is visible; after that it steps to
				// the next background.
				if(BGManager.ActiveButton.activeInHierarchy)
				{
					BGManager.SendMessage("BGLoad");
				}
				else
				{
					BGManager.SendMessage("BG_Next");
				}
			}
			//Multi effect control
			if(Input.GetKeyUp(KeyCode.Alpha1))
			{
				// For keys 1–5, Alt resets that slot's position and Shift toggles it on or off;
				// the digit alone does nothing.
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					EffectPosReset1();
				}
				else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectOnOff1();
				}
			}
			if(Input.GetKeyUp(KeyCode.Alpha2))
			{
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					EffectPosReset2();
				}
				else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectOnOff2();
				}
			}
			if(Input.GetKeyUp(KeyCode.Alpha3))
			{
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					EffectPosReset3();
				}
				else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectOnOff3();
				}
			}
			if(Input.GetKeyUp(KeyCode.Alpha4))
			{
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					EffectPosReset4();
				}
				else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectOnOff4();
				}
			}
			if(Input.GetKeyUp(KeyCode.Alpha5))
			{
				if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
				{
					EffectPosReset5();
				}
				else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				{
					EffectOnOff5();
				}
			}
			
			//Effect slot change
			if(Input.GetKeyUp(KeyCode.F1))
			{
				// F1–F5 pick the slot that later shortcuts act on.
				EffectSet1();
			}
			if(Input.GetKeyUp(KeyCode.F2))
			{
				EffectSet2();
			}
			if(Input.GetKeyUp(KeyCode.F3))
			{
				EffectSet3();
			}
			if(Input.GetKeyUp(KeyCode.F4))
			{
				EffectSet4();
			}
			if(Input.GetKeyUp(KeyCode.F5))
			{
				EffectSet5();
			}
			
			// All Off exec
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape is read on key down, unlike the other shortcuts, which fire on key up.
				AllUIOff();
			}
		}
	}
	
	//Enter Character animation control button
	public void CharAniSetting(string name)
	{
		ButtonManager.setButtonTypeAni(name);
	}
	
	//Touch Button Check(Skill)
	private void SkillButtonSelect()
	{
		// The name of the collider hit under the cursor is used as the effect key for
		// SkillList.GetEffect.
		RaycastHit hit =new RaycastHit();
		Ray r =UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
 
		if (Physics.Raycast(r.origin,r.direction, out hit))
		{
			Debug.Log(hit.collider.gameObject.name);
			GameObject effectObj = SkillList.GetEffect(hit.collider.gameObject.name);
			//If found effect
			if(effectObj!=null)
			{
				// The slot's previous instance is destroyed before the new one replaces it.
				Destroy(SelectObj[SelectObj_num]);
				
				GameObject mdlInstance = Instantiate(effectObj) as GameObject;
				// A slot marked "Off" receives its instance inactive, and EffectPlay below then
				// does nothing.
				if(EffectOnText[SelectObj_num].text =="Off")
				{
					mdlInstance.SetActive(false);
				}
				
				SelectObj[SelectObj_num] = mdlInstance;
				
				// The name is set back to the button name because Instantiate appends "(Clone)",
				// and EffectPlay looks the prefab up again by this name.
				mdlInstance.name = hit.collider.gameObject.name;
				
				
				mdlInstance.transform.parent = SkillList.transform;
				mdlInstance.transform.position = CreatePos[SelectObj_num];
				EffectNameText[SelectObj_num].text = mdlInstance.name;

				EffectPlay(SelectObj_num);
			}
			else
			{
				Debug.LogWarning("do not found");
			}
		}
	}
	
	//Skill control button turnon
	private void SkillButtonOn()
	{
		// If the skill load button is still visible the effect list is loaded first, then the
		// buttons switch to effect mode.
		if(SkillList.ActiveButton.activeInHierarchy)
		{
			SkillList.SendMessage("Effect_Load");
		}
		ButtonManager.setButtonTypeEffect();
	}
	
	//Touch Button Check(Character Animation)
	private void AniButtonSelect()
	{
		RaycastHit hit =new RaycastHit();
		Ray r =UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
 
		// The hit collider's name is used as the animation name to play.
		if (Physics.Raycast(r.origin,r.direction, out hit))
		{
			//Find
			CharControl.PlayAni(hit.collider.gameObject.name,true);
		}
	}
	
	private void AniButtonOn()
	{
		// Loads character textures first if their load button is visible, then shows animation
		// buttons for the selected model.
		if(CharControl.Button.activeInHierarchy)
		{
			CharControl.SendMessage("Texture_Load");
		}
		ButtonManager.setButtonTypeAni(CharControl.Select_FBX.name);
	}
	
	private void EffectPos()
	{
		Debug.Log("[Effect Position Set] re position Effect");
		// x and y come from converting the cursor to world space; z is replaced by the slot's ObjZ
		// value, so "50" places the effect at z 50.
		Vector3 mousePosition = UnityEngine.Camera.main.ScreenToWorldPoint(Input.mousePosition);
				
		mousePosition = new UnityEngine.Vector3(mousePosition.x, mousePosition.y, System.Convert.ToSingle(ObjZ[SelectObj_num].value));
		
		CreatePos[SelectObj_num] = mousePosition;
		
		// The position is stored in CreatePos even when the slot is empty, so the next effect
		// loaded into it appears here.
		if(ForcingObj[SelectObj_num] !=null)
		{
			ForcingObj[SelectObj_num].transform.position = mousePosition;
			EffectPlay(SelectObj_num);
		}
		else if(SelectObj[SelectObj_num] !=null)
		{
			SelectObj[SelectObj_num].transform.position = mousePosition;
			EffectPlay(SelectObj_num);
		}
	}
	
	//Get character effect List
	private void GetHierarchyEffect()
	{
		// Collects root objects (no parent) whose names contain "VFX", "PRJC" or "fx"
		// (case-sensitive) into slots from 0 up, stopping at five. FindObjectsOfType returns
		// active objects only, and slots past the number found keep their previous ForcingObj.
		GameObject[] effectParticle = GameObject.FindObjectsOfType<GameObject>();
		int index_ParNum = 0;
		
		foreach (var temp_Obj in effectParticle)
	    {
			if ( temp_Obj.name.Contains("VFX") || temp_Obj.name.Contains("PRJC") || temp_Obj.name.Contains("fx"))
	        {
				if(temp_Obj.transform.parent==null)
				{
					ForcingObj[index_ParNum] = temp_Obj;
					EffectNameText[index_ParNum].text = temp_Obj.name;
					index_ParNum++;
					
					if(index_ParNum>=5)
						break;
				}
	        }
	    }
	}
	
	//Get free hierecaly effet list
	private void GetHierarchyFree()
	{
		// Hides and clears every forced object, then relabels each slot with its SelectObj name or
		// the "Name :" placeholder.
		for(int index=0 ; index<ForcingObj.Length ; index++)
		{
			if(ForcingObj[index]!=null)
		    {
				ForcingObj[index].SetActive(false);
		    }
			ForcingObj[index]=null;

			if(SelectObj[index]!=null)
			{
				EffectNameText[index].text = SelectObj[index].name;
				
			}
			else
			{
				EffectNameText[index].text = "Name :";
			}


		}
	}
	
	private void AllUIOff()
	{
		// Reads the first entry, so OffUIList needs at least one element; null entries are logged
		// and skipped.
		bool active = !OffUIList[0].activeInHierarchy;
		
		for(int index=0; index<OffUIList.Length ; index++)
		{
			if(OffUIList[index]!=null)
			{
				OffUIList[index].SetActive(active);
			}
			else
			{
				Debug.LogError("UI is Null");
			}
		}
		
	}

	private void EffectPlay(int val)
	{
		// Nothing happens for a slot switched off.
		if(EffectOnText[val].text !="Off")
		{
			if(ForcingObj[val]!=null)
			{
				EffectNameText[val].text = ForcingObj[val].name;
			
				// Deactivating and reactivating the forced object restarts it before it is moved
				// back to CreatePos.
				ForcingObj[val].SetActive(false);
				ForcingObj[val].SetActive(true);
				ForcingObj[val].transform.position = CreatePos[val];
				
				if(MoveCor[val]!=null)
				{
					StopCoroutine(MoveCor[val]);
				}
				// The previous Move run is stopped so two coroutines never move the same object at
				// once.
				MoveCor[val] = StartCoroutine(EffectSet[val].Move(ForcingObj[val].transform, System.Convert.ToSingle(Input_Speed[val].value)));
			 	
				if(F_DestroyCor[val]!=null)
				{
					StopCoroutine(F_DestroyCor[val]);
				}
				// Restarts the hide timer with the slot's lifetime; a lifetime of 0 leaves the
				// object visible.
				F_DestroyCor[val] = StartCoroutine(IE_F_EffectDestroy(val, System.Convert.ToSingle(Time[val].value)));
			}
			else if(SelectObj[val]!=null)
			{
				// The instance is destroyed and re-created from the SkillList prefab, so the
				// effect starts from its beginning; the name is restored to drop the "(Clone)"
				// suffix.
				string ObjName = SelectObj[val].name;
				Destroy(SelectObj[val]);
				SelectObj[val] = Instantiate(SkillList.GetEffect(ObjName)) as GameObject;
				SelectObj[val].transform.position = CreatePos[val];
				SelectObj[val].name = ObjName;
				SelectObj[val].transform.parent = SkillList.transform;
				
				StartCoroutine(EffectSet[val].Move(SelectObj[val].transform, System.Convert.ToSingle(Input_Speed[val].value)));
				if(DestroyCor[val]!=null)
				{
					StopCoroutine(DestroyCor[val]);
				}
				DestroyCor[val] = StartCoroutine(IE_EffectDestroy(val, System.Convert.ToSingle(Time[val].value)));
			}
		}
	}
	
	private void AllDelayPlay()
	{
		// The current animation is replayed and ReturnAni called before the per-slot delays are
		// scheduled.
		CharControl.PlayAni(CharControl.play_ani_name, true);
		CharControl.ReturnAni();
		for(int index=0 ; index<SelectObj.Length ; index++)
		{
			if(EffectOnText[index].text != "Off")
			{
				// Each slot that is on gets its own delayed play; with delay 0.5 and lifetime 2
				// the effect plays at 0.5 s and its instance is hidden at about 2.5 s.
				StartCoroutine(IE_EffectDelayPlay(index, System.Convert.ToSingle(Delay[index].value), System.Convert.ToSingle(Time[index].value)));
			}
		}
		
		// The character movement coroutine is stopped and restarted by name, so each press begins
		// the movement again.
		CharControl.StopCoroutine("IE_Move_Char");
		CharControl.StartCoroutine("IE_Move_Char");
	}
	
	private IEnumerator IE_EffectDelayPlay(int val, float delayTime, float lifeTime)
	{
		yield return new WaitForSeconds(delayTime);
		EffectPlay(val);
		// EffectPlay already started a hide timer; this one replaces it with the lifetime passed
		// in.
		if(DestroyCor[val]!=null)
		{
			StopCoroutine(DestroyCor[val]);
		}
		DestroyCor[val] = StartCoroutine(IE_EffectDestroy(val, lifeTime));
	}
	
	private IEnumerator IE_EffectDestroy(int val, float lifeTime)
	{		
		// A lifetime of zero or less ends the coroutine at once and leaves the object active.
		if(lifeTime>0)
		{
			yield return new WaitForSeconds(lifeTime);
			// The Unity object check is false for a destroyed instance, so a slot replaced during
			// the wait is not touched.
			if(SelectObj[val])
			{
				SelectObj[val].SetActive(false);
			}
		}
	}
	
	private IEnumerator IE_F_EffectDestroy(int val, float lifeTime)
	{	
		if(lifeTime>0)
		{
			yield return new WaitForSeconds(lifeTime);
			if(ForcingObj[val])
			{
				ForcingObj[val].SetActive(false);
			}
		}
	}
	
	//Effect slot select
	private void EffectSet1()
	{
		// The selected slot's name turns red and all others white; EffectSet2–EffectSet5 do the
		// same for indices 1–4.
		SelectObj_num = 0;
		
		for(int index=0; index<EffectNameText.Length; index++)
		{
			if(SelectObj_num==index)
			{
				EffectNameText[index].color = new Color(1.0f,0,0,1.0f);
			}
			else
			{
				EffectNameText[index].color = new Color(1.0f,1.0f,1.0f,1.0f);
			}
		}
	}
	private void EffectSet2()
	{
		SelectObj_num = 1;
		
		for(int index=0; index<EffectNameText.Length; index++)
		{
			if(SelectObj_num==index)
			{
				EffectNameText[index].color = new Color(1.0f,0,0,1.0f);
			}
			else
			{
				EffectNameText[index].color = new Color(1.0f,1.0f,1.0f,1.0f);
			}
		}
	}
	private void EffectSet3()
	{
		SelectObj_num = 2;
		
		for(int index=0; index<EffectNameText.Length; index++)
		{
			if(SelectObj_num==index)
			{
				EffectNameText[index].color = new Color(1.0f,0,0,1.0f);
			}
			else
			{
				EffectNameText[index].color = new Color(1.0f,1.0f,1.0f,1.0f);
			}
		}
	}
	private void EffectSet4()
	{
		SelectObj_num = 3;
		
		for(int index=0; index<EffectNameText.Length; index++)
		{
			if(SelectObj_num==index)
			{
				EffectNameText[index].color = new Color(1.0f,0,0,1.0f);
			}
			else
			{
				EffectNameText[index].color = new Color(1.0f,1.0f,1.0f,1.0f);
			}
		}
	}
	private void EffectSet5()
	{
		SelectObj_num = 4;
		
		for(int index=0; index<EffectNameText.Length; index++)
		{
			if(SelectObj_num==index)
			{
				EffectNameText[index].color = new Color(1.0f,0,0,1.0f);
			}
			else
			{
				EffectNameText[index].color = new Color(1.0f,1.0f,1.0f,1.0f);
			}
		}
	}
	
	//Effect slot on-off
	private void EffectOnOff1()
	{
		// Flips the label between "On" and "Off" and shows or hides the forced object if there is
		// one, otherwise the instance; EffectOnOff2–5 repeat this for slots 1–4.
		if(EffectOnText[0].text =="Off")
		{
			if(ForcingObj[0])
			{
				ForcingObj[0].SetActive(true);
			}
			else if(SelectObj[0])
			{
				SelectObj[0].SetActive(true);
			}
			EffectOnText[0].text = "On";
		}
		else
		{
			if(ForcingObj[0])
			{
				ForcingObj[0].SetActive(false);
			}
			else if(SelectObj[0])
			{
				SelectObj[0].SetActive(false);
			}
			EffectOnText[0].text = "Off";
		}
	}
	
	private void EffectOnOff2()
	{
		if(EffectOnText[1].text =="Off")
		{
			if(ForcingObj[1])
			{
				ForcingObj[1].SetActive(true);
			}
			else if(SelectObj[1])
			{
				SelectObj[1].SetActive(true);
			}
			EffectOnText[1].text = "On";
		}
		else
		{
			if(ForcingObj[1])
			{
				ForcingObj[1].SetActive(false);
			}
			else if(SelectObj[1])
			{
				SelectObj[1].SetActive(false);
			}
			EffectOnText[1].text = "Off";
		}
	}
	
	private void EffectOnOff3()
	{
		if(EffectOnText[2].text =="Off")
		{
			if(ForcingObj[2])
			{
				ForcingObj[2].SetActive(true);
			}
			else if(SelectObj[2])
			{
				SelectObj[2].SetActive(true);
			}
			EffectOnText[2].text = "On";
		}
		else
		{
			if(ForcingObj[2])
			{
				ForcingObj[2].SetActive(false);
			}
			else if(SelectObj[2])
			{
				SelectObj[2].SetActive(false);
			}
			EffectOnText[2].text = "Off";
		}
	}
	
	private void EffectOnOff4()
	{
		if(EffectOnText[3].text =="Off")
		{
			if(ForcingObj[3])
			{
				ForcingObj[3].SetActive(true);
			}
			else if(SelectObj[3])
			{
				SelectObj[3].SetActive(true);
			}
			EffectOnText[3].text = "On";
		}
		else
		{
			if(ForcingObj[3])
			{
				ForcingObj[3].SetActive(false);
			}
			else if(SelectObj[3])
			{
				SelectObj[3].SetActive(false);
			}
			EffectOnText[3].text = "Off";
		}
	}
	
	private void EffectOnOff5()
	{
		if(EffectOnText[4].text =="Off")
		{
			if(ForcingObj[4])
			{
				ForcingObj[4].SetActive(true);
			}
			else if(SelectObj[4])
			{
				SelectObj[4].SetActive(true);
			}
			EffectOnText[4].text = "On";
		}
		else
		{
			if(ForcingObj[4])
			{
				ForcingObj[4].SetActive(false);
			}
			else if(SelectObj[4])
			{
				SelectObj[4].SetActive(false);
			}
			EffectOnText[4].text = "Off";
		}
	}
	
	//Effect slot position reset
	private void EffectPosReset1()
	{
		// Puts the slot at the fixed point (-166, -150) with its own Z value and replays it if it
		// holds an object; EffectPosReset2–5 do the same for the other slots.
		CreatePos[0] = new Vector3(-166f,-150f,System.Convert.ToSingle(ObjZ[0].value));
		
		if(ForcingObj[0]!=null)
		{
			ForcingObj[0].transform.position = CreatePos[0];
			EffectPlay(0);
		}
		else if(SelectObj[0]!=null)
		{
			SelectObj[0].transform.position = CreatePos[0];
			EffectPlay(0);
		}
	}
	
	private void EffectPosReset2()
	{
		CreatePos[1] = new Vector3(-166f,-150f,System.Convert.ToSingle(ObjZ[1].value));
		
		if(ForcingObj[1]!=null)
		{
			ForcingObj[1].transform.position = CreatePos[1];
			EffectPlay(1);
		}
		else if(SelectObj[1]!=null)
		{
			SelectObj[1].transform.position = CreatePos[1];
			EffectPlay(1);
		}
	}
	
	private void EffectPosReset3()
	{
		CreatePos[2] = new Vector3(-166f,-150f,System.Convert.ToSingle(ObjZ[2].value));
		
		if(ForcingObj[2]!=null)
		{
			ForcingObj[2].transform.position = CreatePos[2];
			EffectPlay(2);
		}
		else if(SelectObj[2]!=null)
		{
			SelectObj[2].transform.position = CreatePos[2];
			EffectPlay(2);
		}
	}
	
	private void EffectPosReset4()
	{
		CreatePos[3] = new Vector3(-166f,-150f,System.Convert.ToSingle(ObjZ[3].value));
		
		if(ForcingObj[3]!=null)
		{
			ForcingObj[3].transform.position = CreatePos[3];
			EffectPlay(3);
		}
		else if(SelectObj[3]!=null)
		{
			SelectObj[3].transform.position = CreatePos[3];
			EffectPlay(3);
		}
	}
	
	private void EffectPosReset5()
	{
		CreatePos[4] = new Vector3(-166f,-150f,System.Convert.ToSingle(ObjZ[4].value));
		
		if(ForcingObj[4]!=null)
		{
			ForcingObj[4].transform.position = CreatePos[4];
			EffectPlay(4);
		}
		else if(SelectObj[4]!=null)
		{
			SelectObj[4].transform.position = CreatePos[4];
			EffectPlay(4);
		}
	}

	public void TimmingSet(float time)
	{
		// Writes the given time into the selected slot's Delay field as text, so 1.25 becomes
		// "1.25" and is used by the next AllDelayPlay.
		Delay[SelectObj_num].value = System.Convert.ToString(time);
	}
	
}
