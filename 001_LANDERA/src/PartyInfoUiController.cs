/*
 * Builds the party's row of unit info panels when the battle reaches START, and lets the player
 * change the leader with a cooldown. Run picks the unit list from one source according to the
 * isEnemy, isFriend and isREnemy flags and resizes this object's sliced sprite. SetUnitInfos then
 * creates one BattleUnitInfoUI panel per unit, keeping them in battleUnitInfos in list order.
 * ChangeLeader reads that list by index, and Update ends the cooldown ChangeLeader starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyInfoUiController : MonoBehaviour {

	
	//HERE기 아래부터는 LIVE PVP를 위한 부분입니다. 
	[SerializeField] public bool isEnemy;  
	[SerializeField] public bool isFriend; 
	[SerializeField] public bool isREnemy; 


	void Awake () 
	{
		
	}
	void Start()
	{
		// Run is reached only through this state handler, so the panels appear once the
		// BattleController reports START.
		BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;
	}
	
	// Update is called once per frame
	void Update () {
		
		// The cooldown ends once coolTimer passes leader_changeable_cooltime seconds after
		// ChangeLeader reset it to zero.
		if(isCoolTime)
		{
			coolTimer += Time.deltaTime;
			if(coolTimer > GlobalSettingData.Shared.leader_changeable_cooltime)
			{
				isCoolTime = false;
			}
		}
	}


	void HandleBattleController_OnChangedState (BattleController con, BattleController.State newstate, BattleController.State oldstate)
	{
		switch(newstate)
		{
		case BattleController.State.START:

			Run();
			
			break;
			
		case BattleController.State.READY_STAGE:
			
			break;
			
		case BattleController.State.RUNNING:
			
			break;
			
		case BattleController.State.FINISHED:
			break;
		}
	}
	
	
	
	protected void Run()
	{
		List<BattleUnit> player_units = null;
		
		
		// With no flag set, the player's heroes are shown in reverse order, followed by the friend
		// unit when there is one. Because of the else-if order, isEnemy wins over isREnemy, and
		// isREnemy wins over isFriend.
		if(!isEnemy && !isFriend && !isREnemy)
		{
			player_units = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
			player_units.Reverse();
			
			if (BattleContext.Shared.friendUnit != null)
			{
				player_units.Add(BattleContext.Shared.friendUnit);
			}
		}
		else if(isEnemy)
		{
			player_units = new List<BattleUnit>(PvPContext.Shared.GetEnemies());
		}
		else if(isREnemy)
		{
			player_units = new List<BattleUnit>(RPvPContext.Shared.GetEnemies());
		}
		else if(isFriend)
		{
			player_units = new List<BattleUnit>(RaidContext.Shared.GetFriends());
			player_units.Reverse();
		}

		tk2dSlicedSprite spr = gameObject.GetComponent<tk2dSlicedSprite>();

		// A three-unit party gets a 142-wide background; any other count gets 209.
		if(player_units.Count == 3)
		{
			spr.dimensions = new Vector2(142,28f);
		}
		else
		{
			spr.dimensions = new Vector2(209,28f);
		}

		List<string> names = new List<string>();
		foreach(BattleUnit unit in player_units)
		{
			names.Add(unit.unitDefinition.GetUnitSkinTexture());
		}

		SetUnitInfos(player_units);
	}
	
	protected void ClearUnitInfos()
	{
		battleUnitInfos.Clear();
	}
	protected void SetUnitInfos(List<BattleUnit> player_units)
	{
		ClearUnitInfos();
		
		// Each panel sits 141 units right of the previous one, starting at 3: panels 0, 1 and 2
		// are at x 3, 144 and 285. A fourth panel gets an extra 33 and lands at 459, with the plus
		// marker at 441 and higher up.
		for (int ii=0, cnt=player_units.Count; ii<cnt; ++ii)
		{
			GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Battle/BattleUnitInfoUI"));
			obj.transform.parent = transform;
			if (ii == 3)
			{
				if(plus != null)
				{
					plus.SetActive(true);
					plus.transform.localPosition = new Vector3(138 * ii + 3  + 3 * ii + 15,-38.5f);
				}
					
				obj.transform.localPosition = new Vector3(138 * ii + 3 + 3 * ii + 33,-66f);
				// Only a fourth panel subscribes HandleRunFriend, which always recolors the panel
				// at index 3.
				BattleContext.Shared.OnRunFriend += HandleRunFriend;
			}
			else
			{
				obj.transform.localPosition = new Vector3(138 * ii + 3  + 3 * ii,-66f);
			}


			BattleUnitInfoUI buu = obj.GetComponent<BattleUnitInfoUI>();
			
			buu.Unit = player_units[ii];
			
			// The profile background suffix counts from 1, so panel 0 uses "_01".
			buu.facebg.SetSprite ("ui_ingame_frame_bg_profile_A_0"+ (ii+1));
			
			buu.face.SetSprite(buu.Unit.unitDefinition.GetUnitFaceTexture());

			if(isEnemy)
			{
				buu.face.transform.Rotate(new Vector3(0,1f,0),180f);
				buu.face.transform.SetLocalX(37f);
			}


			buu.cont = this;
			// Panels 0 to 2 get bar colors 01 to 03; any later panel reuses color 01.
			switch(ii)
			{
			case 0:
				buu.spcolor.SetSprite ("ui_bar_color_01");	
				break;
			case 1:
				buu.spcolor.SetSprite ("ui_bar_color_02");		
				break;
			case 2:
				buu.spcolor.SetSprite ("ui_bar_color_03");		
				break;
			default:
				buu.spcolor.SetSprite ("ui_bar_color_01");		
				break;
			}
			
			battleUnitInfos.Add(buu);
		}
	}
	
	
	public BattleUnitInfoUI GetBattleUnitInfoUI(int num)
	{
		if(num >= battleUnitInfos.Count)
			return null;
		
		return battleUnitInfos[num];
	}

	
	private void HandleRunFriend (int idx)
	{
		// Colors run opposite to idx: 2 gives 01, 1 gives 02 and 0 gives 03. Any other value
		// leaves the color unchanged.
		switch(idx)
		{
		case 2:
			this.battleUnitInfos[3].spcolor.SetSprite ("ui_bar_color_01");	
			break;
		case 1:
			this.battleUnitInfos[3].spcolor.SetSprite ("ui_bar_color_02");		
			break;
		case 0:
			this.battleUnitInfos[3].spcolor.SetSprite ("ui_bar_color_03");		
			break;
		}
	}
	
	
	public void ChangeLeader(BattleUnit newLeader)
	{
		if(isCoolTime)
			return;
		
		if(battleUnitInfos == null )
			return;

		if(newLeader.isEnemy)
			return;	
	
		PlayerInfo.Shared.LeaderUnitID = newLeader.unitDefinition.key;
		
		for(int i= 0 ; i < battleUnitInfos.Count;i++)
		{
			BattleUnitInfoUI ui = GetBattleUnitInfoUI(i);
			
			bool isLeader = false; 
			
			if(ui.Unit.unitDefinition.key == PlayerInfo.Shared.LeaderUnitID)
			{
				// leaderNum counts from the last panel: with four panels, a leader in panel 0
				// gives 3.
				ActionBlockManager.Shared.leaderNum = battleUnitInfos.Count-1 - i;	
				isLeader = true;
			}
			ui.Unit.isLeader = isLeader;
			ui.SetLeader(isLeader);
		}
		
		isCoolTime = true;
		coolTimer = 0f;
	}
	private List<BattleUnitInfoUI> battleUnitInfos = new List<BattleUnitInfoUI>();
	[SerializeField] private GameObject plus;
	bool isCoolTime;
	float coolTimer;
}
