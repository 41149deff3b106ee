/*
 * Keeps one lazily created instance that forwards gameplay and startup events to
 * ToastAnalyticsManager and posts campaign mission progress to the server as cgp_reward requests.
 * SendEvent builds tiered st parameters with GetParamList, numbers its extra values v1, v2 and so
 * on, and reports through the Toast helpers. quitter_checkpoint follows a fixed startup sequence,
 * accepting only allowed next steps, tagging runs new or re from a PlayerPrefs flag and timing the
 * gaps. The cgpCheck methods turn an action into key/value lists for checkCgpReward, which drops
 * keys absent from the list loaded by cacheCampaignList, so that call must come first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;

using System;

public partial class EventAnalysisManager {
    #region singleton

	static EventAnalysisManager _inst;
	/// <summary>
	/// The private constructor leaves Inst as the only way to get an instance.
	/// </summary>
	private EventAnalysisManager() {}

	/// <summary>
	/// Creates the instance on first read and returns the same one afterwards; there is no locking
	/// around the null check.
	/// </summary>
	public static EventAnalysisManager Inst {
		get {
            if (_inst == null) {
                _inst = new EventAnalysisManager();
            }
            return _inst;
		}
	}

	#endregion

	/// <summary>
	/// Sent as the appid field of every cgp_reward request built by checkCgpReward.
	/// </summary>
	const string CGP_APP_ID = "YOUR_CGP_APP_ID";

	#region earlyquitter
	/// <summary>
	/// -1 means the PlayerPrefs value has not been read yet; after the first read it holds 0 or 1.
	/// </summary>
	int reached = -1;
	public bool hasEverReachedTo_TapToStart {
		get {
			// Loads the stored flag only once, then serves the cached value.
			if (reached == -1) {
				reached = PlayerPrefs.GetInt("reachedTo_TapToStart", 0);
			}
			return reached != 0;
		}
		set {
			// Returns unless the cached value is exactly 0, so the flag only goes from false to
			// true, and only after the getter has loaded it; while reached is still -1 the
			// assignment is ignored. quitter_checkpoint reads the getter first, so its later set
			// is stored.
			if (reached != 0)
				return;

			int r = value ? 1 : 0;

			reached = r;
			PlayerPrefs.SetInt("reachedTo_TapToStart", r);
		}
	}

	/// <summary>
	/// Starts as init, the enum default, and advances only when an accepted checkpoint is reported.
	/// </summary>
	eQuitterCheckpoint currentcheckpoint;
	/// <summary>
	/// Environment.TickCount in milliseconds at the last checkpoint other than taptostart.
	/// </summary>
	int tStart;

	public void quitter_checkpoint(eQuitterCheckpoint eq) {
		// Row n is a bit mask of the checkpoints allowed after checkpoint n; XOR of distinct bits
		// equals OR. From init, init or checkfile pass (mask 3); from checkfile, download or unzip
		// (4^8 = 12); then unzip, loading and taptostart in turn; after taptostart the row is 0,
		// so nothing more is reported. The array needs one row per enum member.
		int[] cpInfos = new int[6] {
			(1 << (int)eQuitterCheckpoint.init) ^ (1 << (int)eQuitterCheckpoint.checkfile),
			(1 << (int)eQuitterCheckpoint.download) ^ (1 << (int)eQuitterCheckpoint.unzip),
			(1 << (int)eQuitterCheckpoint.unzip),
			(1 << (int)eQuitterCheckpoint.loading),
			(1 << (int)eQuitterCheckpoint.taptostart),
						0,
		};
		
		// early return before report
		if ( ( cpInfos[ (int)currentcheckpoint ] & ( 1<<(int)eq ) ) == 0 ) {
			// A rejected step is only logged; currentcheckpoint and tStart stay as they were.
			LANDERA.Debug.Log("#earlyquitter : " + eq.ToString() + " came next to " 
			             + currentcheckpoint.ToString() + ". probably restarting or something"); 
			return;
		}

		// "re" once the PlayerPrefs flag says taptostart was reached before, otherwise "new".
		string kind_prefix = "";
		if ( hasEverReachedTo_TapToStart ) {
			kind_prefix = "re";
		} else {
			kind_prefix = "new";
		}
		
		// On a first run reaching download this gives id eq_new_download and type eq_new.
		string event_id = "eq_" + kind_prefix + "_" + eq.ToString();
		string event_type = "eq_" + kind_prefix;
		string param1 = null;
		int timelapse = -1;
		// init has no earlier start time, so it reports timelapse -1 and a null param.
		if ( eq != eQuitterCheckpoint.init )
		{
			// Milliseconds since the previous checkpoint, reported in whole seconds by integer
			// division: tStart 10000 and TickCount 13500 give 3500 and param "3".
			timelapse = Environment.TickCount - tStart;
			param1 = (timelapse / 1000).ToString();
		}
		
		// taptostart is the last step, so the timer is not restarted for it.
		if ( eq != eQuitterCheckpoint.taptostart )
			tStart = Environment.TickCount;

		LANDERA.Debug.Log("--------earlyquitter checkpoint : " + eq.ToString() );
		LANDERA.Debug.Log("eventid : " + event_id);
		LANDERA.Debug.Log("eventtype : " + event_type);
		LANDERA.Debug.Log("time milisec : " + timelapse.ToString());
		LANDERA.Debug.Log("time param   : " + (param1 == null?"null":param1));
		LANDERA.Debug.Log("-------------------------------------");
		

		// param1 is typed string, so the single-string overload is chosen over the params object[]
		// one.
		CustomEvent_Toast(event_id, event_type, param1);

		// Set after the event is sent, so the first taptostart is still reported with the new
		// prefix.
		if ( eq == eQuitterCheckpoint.taptostart )
			hasEverReachedTo_TapToStart = true;

		currentcheckpoint = eq;

	}
	#endregion
    

    /// 특정 이벤트를 호출시 시작 시간을 기록
    public void timestart(string et)
    {
		ToastAnalyticsManager.Shared.startspeed(et.ToString());
    }

    /// 특정 이벤트를 종료할때 종료 시간을 기록
    public void timeend(string et)
    {
		ToastAnalyticsManager.Shared.endspeed(et.ToString());
		
    }

	/// <summary>
	/// Extra values are stringified into v1, v2, ... alongside the st keys, e.g. objs (5, "a") add
	/// v1="5" and v2="a"; a null element throws on ToString. The enum names become the event id and
	/// type, so renaming a member changes what is reported.
	/// </summary>
	public void SendEvent(EEVENT_ID e, EPARAM_TYPE p, params object[] objs) {
		Dictionary<string, string> paramList = GetParamList(p);

		for (int i = 0, exit = objs.Length; i < exit; ++i) {
			paramList.Add(string.Format("v{0}", (i + 1)), objs[i].ToString());
		}

		CustomEvent_Upsight(e.ToString(), paramList);
		CustomEvent_Toast(e.ToString(), p.ToString(), objs);
	}
	
	/// <summary>
	/// Same as the enum overload, with the event id given as a plain string.
	/// </summary>
	public void SendEvent(string e, EPARAM_TYPE p, params object[] objs) {
		Dictionary<string, string> paramList = GetParamList(p);
		
		for (int i = 0, exit = objs.Length; i < exit; ++i) {
			paramList.Add(string.Format("v{0}", (i + 1)), objs[i].ToString());
		}
		
		CustomEvent_Upsight(e, paramList);
		CustomEvent_Toast(e.ToString(), p.ToString(), objs);
	}

	/// 게임 이벤트 파라미터 타입을 반환한다.
	/// <param name="type">EPARAM_TYPE</param>
	private Dictionary<string, string> GetParamList(EPARAM_TYPE type) {
		DictionaryEx param = new DictionaryEx();
		
		switch (type) {
			case EPARAM_TYPE.Lobby:
			case EPARAM_TYPE.Shop:
			case EPARAM_TYPE.Friend:
			case EPARAM_TYPE.Goddess:
			case EPARAM_TYPE.Bakery:
			case EPARAM_TYPE.Skill:
			case EPARAM_TYPE.Weapon:
			case EPARAM_TYPE.Hero:
			case EPARAM_TYPE.Collection:
			case EPARAM_TYPE.Message:
			case EPARAM_TYPE.Option:
			case EPARAM_TYPE.Gypsi:
			case EPARAM_TYPE.DirectMenu:
				param.Add("st1", "MetaGame")
					.Add("st2", "Town")
					.Add("st3", type.ToString());
				break;
			case EPARAM_TYPE.Adventure:
				param.Add("st1", "MetaGame")
					.Add("st2", type.ToString());
				break;
			case EPARAM_TYPE.Scenario:
			case EPARAM_TYPE.PvP:
			case EPARAM_TYPE.WorldBoss:
			case EPARAM_TYPE.Dungeon:
				param.Add("st1", type.ToString());
				break;
			case EPARAM_TYPE.GrowUp:
			case EPARAM_TYPE.Tutorial:
				param.Add("st1", "Flow")
					.Add("st2", type.ToString());
				break;
			default:
				break;
		}
		
		return param.Item;
	}

	/// <summary>
	/// Adds the player level under key l to the passed dictionary in place; GetParamList and the v
	/// keys never use l, so this Add cannot hit a duplicate.
	/// </summary>
	private void CustomEvent_Upsight(string event_id, Dictionary<string, string> paramList) {
		paramList.Add("l", PlayerInfo.Shared.Level.ToString());
	}

	/// <summary>
	/// Sends one param with param2 null; eventType goes before eventId in the traceEvent call.
	/// </summary>
	public void CustomEvent_Toast(string eventId, string eventType, string param) {
		ToastAnalyticsManager.Shared.traceEvent(eventType, eventId, param, null, 0, PlayerInfo.Shared.Level);
	}

	/// <summary>
	/// The first value becomes param1 and the rest are joined, each followed by a space: (3, 7, 9)
	/// gives "3" and "7 9 ". With no values both stay null; a null element throws.
	/// </summary>
	public void CustomEvent_Toast(string eventId, string eventType, params object[] objs) {
		string param1 = null;
		string param2 = null;

		if(objs.Length>0){
			param1 = objs[0].ToString();
			if(objs.Length>1){
				StringBuilder sb = new StringBuilder();
				for(int i=1;i<objs.Length;i++){
					sb.Append(objs[i].ToString()+" ");
				}
				param2 = sb.ToString();
			}
		}

		ToastAnalyticsManager.Shared.traceEvent(eventType, eventId, param1, param2, 0, PlayerInfo.Shared.Level);
	}

	
	/// <summary>
	/// Null until cacheCampaignList runs; while null, isAvailableKey rejects every key and no
	/// reward request is sent.
	/// </summary>
	string[] availableMissionKeys;
	public void cacheCampaignList() {
		availableMissionKeys = ToastAnalyticsManager.Shared.getMissionKeyList();
	}

	/// <summary>
	/// Linear, case-sensitive string equality against the cached list.
	/// </summary>
	private bool isAvailableKey(string key) {
		if (availableMissionKeys == null)
			return false;

		foreach (var item in availableMissionKeys) {
			if (item == key)
				return true;
		}

		return false;
	}


	public void checkCgpReward(List<string> keys, List<int> vals) {
		// Keys and values are paired by index, so lists of different or zero length are logged and
		// nothing is sent.
		if(keys.Count!=vals.Count){
			Debug.LogError( "#jdoe error keys and vals not same len");
			return ;
		}
		if(keys.Count==0||vals.Count==0){
			Debug.LogError( "#jdoe error keys or vals have 0 len "+keys.Count);
			return ;
		}

		Hashtable parameters = NetHelper.PlayerIdParam;
		ArrayList rewardArr = new ArrayList();
		
		for(int i=0;i<keys.Count;i++){
			string key = keys[i];
			int val = vals[i];

			// Keys missing from the cached mission list, and empty keys, are skipped; if none
			// remain no request is made.
			if (!isAvailableKey(key)) {
				continue;
			}


			if(key.Length>0){
				Hashtable item = new Hashtable();
				item.Add("key", key);
				item.Add("value", val.ToString());

				rewardArr.Add(item);
			}
		}

		if (rewardArr.Count == 0) {
			return;
		}

		// appid and the reward array are added to the table from NetHelper.PlayerIdParam; each
		// reward is a key plus its value as a string.
		parameters.Add("appid", CGP_APP_ID);
		parameters.Add("rewards", rewardArr);
		
		// The callback only logs on success; a failed request is not retried here.
		var req = NetCommunicator.NewRequest("cgp_reward", parameters, "cgp_reward", null, r => {if(r.IsSucceed) Debug.Log("#jdoe cgprewardsssa succeedd");} );
		req.Call(true);
	}

	/// <summary>
	/// Single-key form: no length checks or empty-key filter, only the mission-list check.
	/// </summary>
	public void checkCgpReward(string key, int val) {
		if (!isAvailableKey(key)) {
			return;
		}

		Hashtable parameters = NetHelper.PlayerIdParam;
		ArrayList rewardArr = new ArrayList();
			
		Hashtable item = new Hashtable();
		item.Add("key",key);
		item.Add("value",val.ToString());
		
		rewardArr.Add(item);

		parameters.Add("appid", CGP_APP_ID);
		parameters.Add("rewards", rewardArr);
		
		var req = NetCommunicator.NewRequest("cgp_reward", parameters, "cgp_reward", null, r => {if(r.IsSucceed) Debug.Log("#jdoe cgpreward succeedd");} );
		req.Call(true);
	}


	public void cgpCheck_scenario(int season, int difficulty, int chapternum, string chapterName, int stagenum) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		// Packs stage into bits 0-5, chapter into 6-11, difficulty into 12-13 and season from bit
		// 14, using + so a value past its field width spills into the next field. Season 1,
		// difficulty 1, chapter 3, stage 5 give 16384+4096+192+5 = 20677.
		int all_val = (season<<14) + (difficulty<<12) + (chapternum<<6) + stagenum;
		keys.Add(msKeyFmt_scenarioAll);
		vals.Add(all_val);
		
		// Difficulty 0 adds the normal keys and 1 the hard keys; any other difficulty sends only
		// scenario_all.
		if(difficulty==0){
			keys.Add(msKeyFmt_scenarioNormalAll);
			vals.Add(all_val);
			
			keys.Add(string.Format(msKeyFmt_scenarioNormalStage, chapterName).ToLower());
			vals.Add(stagenum);
		}else if(difficulty==1){
			keys.Add(msKeyFmt_scenarioHardAll);
			vals.Add(all_val);
			
			keys.Add(string.Format(msKeyFmt_scenarioHardStage, chapterName).ToLower());
			vals.Add(stagenum);
		}
		
		checkCgpReward(keys,vals);
	}
	
	public void cgpCheck_dungeon(int season, int difficulty, int chapternum, string dungeonName, int stagenum) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		int all_val = (season<<14) + (difficulty<<12) + (chapternum<<6) + stagenum;
		keys.Add(msKeyFmt_dungeonAll);
		vals.Add(all_val);
		
		// Only the dungeon name is lowercased; the prefix is already lowercase.
		keys.Add(string.Format(msKeyFmt_dungeonStage, dungeonName.ToLower()));
		vals.Add(stagenum);
		
		checkCgpReward(keys,vals);
	}
	
	public void cgpCheck_worldboss(int season, int difficulty, int chapternum, string bossName, int stagenum) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		int all_val = (season<<14) + (difficulty<<12) + (chapternum<<6) + stagenum;
		keys.Add(msKeyFmt_worldbossAll);
		vals.Add(all_val);
		
		// bossName is not lowercased, unlike the scenario and dungeon keys.
		keys.Add(string.Format(msKeyFmt_worldbossStage, bossName));
		vals.Add(stagenum);
		
		checkCgpReward(keys,vals);
	}
	
	/// 무기조합
	/// <param name="wgrade">Wgrade.</param>
	/// <param name="wclass">Wclass.</param>
	public void cgpCheck_weaponConvert(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_weaponConvertAll); 		vals.Add(1);
		keys.Add(msKeyFmt_weaponConvertClass); 		vals.Add(wclass);
		keys.Add(msKeyFmt_weaponConvertGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}

	
	/// 무기판매
	public void cgpCheck_weaponSell(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_weaponSellAll); 		vals.Add(1);
		keys.Add(msKeyFmt_weaponSellClass); 	vals.Add(wclass);
		keys.Add(msKeyFmt_weaponSellGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}


	/// 무기분해 
	public void cgpCheck_weaponDismantle(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_weaponDismantleAll); 		vals.Add(1);
		keys.Add(msKeyFmt_weaponDismantleClass); 	vals.Add(wclass);
		keys.Add(msKeyFmt_weaponDismantleGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}


	// 영웅 훈련
	public void cgpCheck_heroTrain(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_heroTrainAll); 		vals.Add(1);
		keys.Add(msKeyFmt_heroTrainClass); 		vals.Add(wclass);
		keys.Add(msKeyFmt_heroTrainGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}


	// 영웅 판매
	public void cgpCheck_heroSell(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_heroSellAll); 		vals.Add(1);
		keys.Add(msKeyFmt_heroSellClass); 		vals.Add(wclass);
		keys.Add(msKeyFmt_heroSellGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}


	// 영웅 전직
	public void cgpCheck_heroTransfer(int wgrade, int wclass) {
		List<string> keys = new List<string>();
		List<int> vals = new List<int>();
		
		keys.Add(msKeyFmt_heroTransferAll); 		vals.Add(1);
		keys.Add(msKeyFmt_heroTransferClass); 		vals.Add(wclass);
		keys.Add(msKeyFmt_heroTransferGrade); 	vals.Add(wgrade);
		
		checkCgpReward(keys, vals);
	}

    #region 무기카테고리 -> cgpint
    /// <summary>
    /// Maps weapon categories to 1-6 (sword 1, hammer 2, bow 3, gun 4, staff 5, orb 6); any other
    /// category yields 0.
    /// </summary>
    public int weaponCategoryToInt(UnitWeaponCategory category) {
		int ret = 0;
		switch(category) {
            case UnitWeaponCategory.CAT_BOW:
				ret = 3;
				break;
            case UnitWeaponCategory.CAT_GUN:
				ret = 4;
				break;
            case UnitWeaponCategory.CAT_HAMMER:
				ret = 2;
				break;
            case UnitWeaponCategory.CAT_ORB:
				ret = 6;
                break;
            case UnitWeaponCategory.CAT_STAFF:
				ret = 5;
				break;
            case UnitWeaponCategory.CAT_SWORD:
				ret = 1;
				break;
		}
		return ret;
	}

    /// <summary>
    /// Maps classes to 1-6 in case order from warrior to priest; any other class yields 0.
    /// </summary>
    public int unitClassToInt(UnitClassType category) {
		int ret = 0;
		switch(category) {
            case UnitClassType.CLA_WARRIOR:
				ret = 1;
				break;
            case UnitClassType.CLA_PALADIN:
				ret = 2;
				break;
            case UnitClassType.CLA_ARCHER:
				ret = 3;
				break;
            case UnitClassType.CLA_HUNTER:
				ret = 4;
				break;
            case UnitClassType.CLA_WIZARD:
				ret = 5;
				break;
            case UnitClassType.CLA_PRIEST:
				ret = 6;
				break;
		}
		return ret;
	}
	#endregion

	/// <summary>
	/// Member names are sent via ToString as event ids, so renaming one changes the reported id.
	/// </summary>
	public enum EEVENT_ID {
		Lobby_Enter,
		Shop_Enter,
		Shop_Buy,
		Friend_Enter,
		Friend_Allow,
		Friend_Request_R,
		Friend_Request_S,
		Friend_SendHonor,
		Goddess_Enter,
		Goddess_Change,
		Goddess_Talk,
		Bakery_Enter,
		Bakery_Bake,
		Bakery_GetBread,
		Bakery_Cancel,
		Skill_Enter,
		Skill_Learn,
		Skill_Unlock,
		Weapon_Enter,
		Weapon_Equip,
		Weapon_UnEquip,
		Weapon_Convert,
		WeaponLegend_Convert,
		Weapon_Sell,
		Hero_Enter,
		Hero_Sell,
		Hero_SetLeader,
		Hero_ChangeGoddess,
		Hero_Train,
		Hero_Upgrade,
		Collection_Enter,
		Message_Enter,
		Message_Get_Single,
		Message_Get_Multi,
		Option_Enter,
		Option_Change,
		Gypsi_Enter,
		Gypsi_BuyItem,
		Gypsi_Bargain,
		DirectMenu_Honor,
		DirectMenu_Jewel,
		DirectMenu_Gold,
		DirectMenu_Meat,
		Adventure_Scenario_Enter,
		Adventure_PVP_Enter,
		Adventure_Dungeon_Enter,
		Adventure_Raid_Enter,
		Adventure_Practice_Start,
		Scenario_Stage_End,
		PvP_Round_End,
		Raid_End,
		Dungeon_Stage_End,
		User_LevelUp,
		Hero_LevelUp,
		Tutorial_Step,
		etc_nickname,
	}

	/// <summary>
	/// Names double as the event type and as st tier values in GetParamList.
	/// </summary>
	public enum EPARAM_TYPE {
		Lobby,
		Shop,
		Friend,
		Goddess,
		Bakery,
		Skill,
		Weapon,
		Hero,
		Collection,
		Message,
		Option,
		Gypsi,
		DirectMenu,
		Adventure,
		Scenario,
		PvP,
		WorldBoss,
		Dungeon,
		Soul,
		GrowUp,
		Tutorial,
		etc,
	}

	/// <summary>
	/// Numbered from 1, so shop is 1 and chatting is 14.
	/// </summary>
	public enum LobbyButtonsIDs {
		shop = 1,
		friend,
		goddess,
		bakery,
		skill,
		weapon,
		hero,
		practice,
		secret,
		soul,
		worldboss,
		message,
		setting,
		chatting,
	}

	/// <summary>
	/// Each member's integer value is both its row in cpInfos and its bit position, so reordering
	/// or adding members means updating that table.
	/// </summary>
	public enum eQuitterCheckpoint {
		init,
		checkfile,
		download,
		unzip,
		loading,
		taptostart,
	}
}
