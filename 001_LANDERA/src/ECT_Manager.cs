/*
 * Routes input for the effect tool between character, effect and monster modes. Update polls keys
 * and the mouse each frame. scroll_mode decides whether searches, clicks and scroll selections go
 * to the character, effect or monster manager. Each mode's resources load once, guarded by a flag.
 * Entering a mode shows its UI group and hides the other two.
 */
using UnityEngine;
using System.Collections.Generic;

public class ECT_Manager : MonoBehaviour 
{
	public ECT_EffectManager Effect_Manager;
	public ECT_CharManager Char_Manager;
	public ECT_UIManager UI_Manager;
	public ECT_MonManager Monster_Manager;

	public GameObject[] CharUI;
	public GameObject[] EffectUI;
	public GameObject[] MonUI;

	//스크롤의 현재 사용중인 모드(이펙트, 몬스터, 캐릭터)
	private enum SCROLL_MODE
	{
		ANI,
		EFFECT,
		MONSTER,
	}
	/// <summary>
	/// Starts as ANI, the enum's first value, until a mode handler changes it.
	/// </summary>
	private SCROLL_MODE scroll_mode;

	//리소스 로드가 이미 되었는지 판단하기 위함.
	private bool effectLoad;
	private bool charLoad;
	private bool monLoad;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		KeyCommand();

		// Any key press re-runs the active search; monster mode has no search here.
		if(Input.anyKeyDown)
		{
			switch(scroll_mode)
			{
			case SCROLL_MODE.ANI:
				Char_Manager.Search();
				break;
			case SCROLL_MODE.EFFECT:
				Effect_Manager.Search();
				break;
			}
		}

		if(Input.GetMouseButtonDown(0) && scroll_mode == SCROLL_MODE.EFFECT)
		{
			RaycastHit hit = new RaycastHit();
			Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// Only a click whose ray hits a collider tagged Finish places an effect; the point has
			// its z forced to 0 and goes to the selected slot, which also replays it.
			if(Physics.Raycast(ray, out hit) && hit.collider.CompareTag("Finish"))
			{
				Vector3 effectPos = new Vector3(mousePos.x, mousePos.y, 0f);
				Effect_Manager.setEffect(effectPos);
			}
		}
	}

	private void KeyCommand()
	{
		// An else-if chain, so at most one command runs per frame, with Space checked first.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			AllPlay();
		}	
		else if(Input.GetKeyDown(KeyCode.F1))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				// With Shift held, the slot's stored position is reset before selection, so the
				// re-created effect appears at the reset point.
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(0);
				Effect_Manager.select1();
			}
		}
		else if(Input.GetKeyDown(KeyCode.F2))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(1);
				Effect_Manager.select2();
			}
		}
		else if(Input.GetKeyDown(KeyCode.F3))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(2);
				Effect_Manager.select3();
			}
		}
		else if(Input.GetKeyDown(KeyCode.F4))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(3);
				Effect_Manager.select4();
			}
		}
		else if(Input.GetKeyDown(KeyCode.F5))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(4);
				Effect_Manager.select5();
			}
		}
		else if(Input.GetKeyDown(KeyCode.F6))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(5);
				Effect_Manager.select6();
			}
		}		
		else if(Input.GetKeyDown(KeyCode.F7))
		{
			if(scroll_mode == SCROLL_MODE.EFFECT)
			{
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					Effect_Manager.setEffectPosReset(6);
				Effect_Manager.select7();
			}
		}	
		else if(Input.GetKeyDown(KeyCode.H))
		{
			// Fills slots from active root objects already in the scene.
			if(scroll_mode == SCROLL_MODE.EFFECT)
				Effect_Manager.get_Hierarchy_Effect();
		}
	}

	//캐릭터 인터페이스 설정
	private void CharacterLoad()
	{
		// Characters load once, with Warrior shown first; later calls only switch the UI.
		if(!charLoad)
		{
			Char_Manager.Load_Char();
			Char_Manager.setFBX("Warrior");
			charLoad = true;
		}
		//UI
		scroll_mode = SCROLL_MODE.ANI;
		UI_Manager.GetScroll(Char_Manager.getSelectName() );
		
		for(int i = 0; i < EffectUI.Length; i++)
		{
			EffectUI[i].SetActive(false);
		}

		for(int i = 0; i < MonUI.Length; i++)
		{
			MonUI[i].SetActive(false);
		}

		for(int i = 0; i < CharUI.Length; i++)
		{
			CharUI[i].SetActive(true);
		}
	}
	
	//몬스터 인터페이스 설정
	private void MonsterLoad()
	{
		if(!monLoad)
		{
			Monster_Manager.Load_Char();
			monLoad = true;
		}
		//UI
		scroll_mode = SCROLL_MODE.MONSTER;
		
		//각가의 스크롤 전환 필요
		UI_Manager.GetScroll(Monster_Manager.getSelectName() );
		
		for(int i = 0; i < EffectUI.Length; i++)
		{
			EffectUI[i].SetActive(false);
		}

		for(int i = 0; i < CharUI.Length; i++)
		{
			CharUI[i].SetActive(false);
		}

		for(int i = 0; i < MonUI.Length; i++)
		{
			MonUI[i].SetActive(true);
		}
	}

	//이펙트 인터페이스 설정
	private void EffectLoad()
	{
		if(!effectLoad)
		{
			Effect_Manager.Load_Effect();
			List<string> saveList;
			Effect_Manager.get_EffectList(out saveList);
			
			// The effect scroll is built once from the loaded names; later entries only bring it
			// back.
			UI_Manager.CreateScroll("Effect" , saveList);
			effectLoad = true;
		}
		//UI
		scroll_mode = SCROLL_MODE.EFFECT;
		
		//각가의 스크롤 전환 필요
		UI_Manager.GetScroll("Effect");
		
		for(int i = 0; i < EffectUI.Length; i++)
		{
			EffectUI[i].SetActive(true);
		}

		for(int i = 0; i < CharUI.Length; i++)
		{
			CharUI[i].SetActive(false);
		}

		for(int i = 0; i < MonUI.Length; i++)
		{
			MonUI[i].SetActive(false);
		}
		
		//타이밍 버튼 수정 이펙트로 들어왔을 때, 캐릭터가 가진 수만큼 활성화.
		if(charLoad)
		{
			Effect_Manager.TimingSet( Char_Manager.getTiming() );
		}
	}


	//전체 이펙트 On
	private void AllPlay()
	{
		// Each part plays only if its mode has been loaded at least once.
		if(charLoad)
		{
			Char_Manager.PlayAni();
			Char_Manager.CharMove();
		}
		
		if(effectLoad)
			Effect_Manager.StartAllEffect();
	}
	
	//UI우측 버튼으로 스크롤 전환
	public void ScrollListChange(string change_name)
	{
		UI_Manager.GetScroll(change_name);
	}
	
	//검색창 입력 값으로 스크롤 버튼에 업데이트 값 보냄.
	public void ScrollButtonSearch(string type, string name)
	{
		UI_Manager.ScrollManager.ButtonSearch(type,name);
	}
	
	//우측 상단에 위치한 Ani 버튼을 누르면 ani로 전환됌.
	public void AniButton_Create(string class_name, List<string> name_list)
	{
		UI_Manager.CreateScroll(class_name , name_list);
		// Switches the mode without changing which UI groups are shown.
		scroll_mode = SCROLL_MODE.ANI;
	}
	
	//재생시킬 문자열을 받음.
	private void String_Send(string recive_name)
	{
		// In effect mode, a selection replaces the selected slot's effect at its stored position.
		switch(scroll_mode)
		{
		case SCROLL_MODE.ANI:
			Char_Manager.PlayAni(recive_name);
			break;
		case SCROLL_MODE.EFFECT:
			Effect_Manager.setEffect(recive_name);
			break;

		case SCROLL_MODE.MONSTER:
			Monster_Manager.PlayAni(recive_name);
			break;
		}
	}
}
