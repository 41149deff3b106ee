/*
 * Declares the fixed string keys the GARTATRO.Net code refers to, as public const string fields on
 * a single class. The class has no methods, instance fields or mutable state, so there is no call
 * order to keep. Callers read a key by type name, for example NetDataName.kSHOP gives "shop". The
 * headers split the list into definition tables ("DEF/NET DATA") and per-player or one-off
 * payloads ("UNIQUE NET DATA"). Every value is a distinct literal.
 */
using UnityEngine;

namespace GARTATRO.Net
{
	/// <summary>
	/// C# makes const fields implicitly static and copies their values into each call site at
	/// compile time. Changing a literal here therefore takes effect in another assembly only after
	/// that assembly is rebuilt.
	/// </summary>
	public class NetDataName
	{
		
		///////////////// DEF/NET DATA ////////////////

		public const string kDEF_BATTLE_CHARACTER			= "character";
		 
		/// <summary>
		/// "character", "character_visual" and "character_stat" share a stem and differ only in
		/// their suffix, so each needs its own constant.
		/// </summary>
		public const string kDEF_CHARACTER_VISUAL			= "character_visual";		
		 
		public const string kDEF_CHARACTER_STAT				= "character_stat";		
		 
		/// <summary>
		/// Unlike the keys just above it, "characterclass" has no underscore. Values do not follow
		/// one naming pattern, so copy each literal exactly and do not build it from the
		/// identifier.
		/// </summary>
		public const string kDEF_BATTLE_CLASS				= "characterclass";		
		 
		public const string kDEF_BATTLE_WEAPON				= "weapon";
		  
		public const string kDEF_BREAD						= "bread";
		
		 
		public const string kDEF_BATTLE_WEAPON_CATEGORY		= "weaponcategory";
		
		//무기 합성 시 고정 옵션들
		public const string kDEF_WEAPON_CONVERT_EXCLUSIVE_OPTION = "weapon_convert_exclusive_option";
		  
		public const string kDEF_CHARACTER_SKILL			= "skill";		
		 
		public const string kDEF_SKILL_PROJECTILE			= "projectile";		
		 
		public const string kDEF_VFX						= "visualeffect";		
		 
		public const string kDEF_BATTLE_BUFF				= "buff";		
		 
		public const string kDEF_BATTLE_ACTION_PATTERN		= "pattern";		
		 
		public const string kDEF_ADDITIONAL_PATTERN		= "bosspassive";		
		 

		/// <summary>
		/// The identifier says DEFAULT_WEAPON, but the value is "charweapon_binder". To search for
		/// this key, use the literal and not the name.
		/// </summary>
		public const string kDEF_CHARACTER_DEFAULT_WEAPON	= "charweapon_binder";	
		  	
		public const string kDEF_STAGE_WAVE_THREAT			= "wave_threatlevel";	  
		  	
		public const string kDEF_STAGE_WAVE_SPAWN			= "wave_enemyspawn";
		  
		public const string kDEF_SISTER_SKILL				= "sister";	
		  	
		public const string kDEF_PASSIVE_SKILL				= "passive";	
		  	
		public const string kDEF_ADD_STATE					= "addstate";

		public const string kDEF_RAID_DONE					= "raiddone";
		/// <summary>
		/// The TW identifier carries the value "smashdone". The other TW constants, kTW_DAILY_DATA
		/// and kTW_RATING_DATA, also use "smash" in their values.
		/// </summary>
		public const string kDEF_TW_DONE					= "smashdone";

		public const string kDEF_PVPDATA						= "pvp_data";
		 
		 
		/// <summary>
		/// This value is "playercharacters" with an "_addstat" suffix. Its update counterpart,
		/// kUPDATE_PLAYERCHARACTERS_ADDSTAT, adds the "update_" prefix to this same string.
		/// </summary>
		public const string kPLAYERCHARACTERS_ADDSTAT					= "playercharacters_addstat";	
		 
		public const string kPLAYER_ADDSTAT_ITEMS					= "player_addstat_items";	
		 
		public const string kDEF_BATTLESTAGE					= "battlestage";	
		 
		public const string kDEF_BATTLE_RESULT				= "gamedone";	
		
		public const string kDEF_CHAPTER					= "chapter";	
		 
		public const string kDEF_STAGE						= "stage";	
	 
		public const string kDEF_LEVELUP_GOLD			= "levelup_gold";	

		public const string kDEF_TEXTLOCALE				= "textlocale";	
		 
		public const string kDEF_AUDIO					= "sound";	
		 
		public const string kDEF_ADD_STAT_ITEM				= "addstatitem";	
		 
		public const string kDEF_CHARACTER_ADDSTAT_MAX				= "character_addstatmax";	
		 
		///////////////// UNIQUE NET DATA //////////////// 
		 		 
		public const string kSETTING_BATTLE			= "battlesettings";	
		 		 
		public const string kSETTING_GLOBAL			= "globalsettings";	
		 		 
		public const string kPLAYER_INFO			= "playerinfo";	
		/// <summary>
		/// "playerinfodagger" starts with the full "playerinfo" value of kPLAYER_INFO, so the two
		/// keys share a prefix but are different strings.
		/// </summary>
		public const string kPLAYER_PREV_INFO		= "playerinfodagger";	
		 		 
		public const string kERROR					= "error";	
 
		/// <summary>
		/// The "update_" keys for characters, weapons, rings and breads are exactly these
		/// owned-item values with "update_" in front, e.g. "playercharacters" becomes
		/// "update_playercharacters".
		/// </summary>
		public const string kPLAYER_OWNUNITS		= "playercharacters";	
		
		public const string kPLAYER_OWN_WEAPONS	 	= "playerweapons";

		public const string kPLAYER_OWN_RINGS		= "playerrings";
		
		public const string kPLAYER_OWN_BREADS	 	= "playerbreads";
			
		/// <summary>
		/// This value is plural ("playercostumes"), while kUPDATE_COSTUME is "update_playercostume"
		/// in the singular. That update key is therefore not the prefix rule applied to this one.
		/// </summary>
		public const string kPLAYER_OWN_COSTUMES 	= "playercostumes";

		public const string kCHANGE_WEAPON 			= "changeweapon"; 

		public const string kCHANGE_RING 			= "changering";
		 		 

		public const string kPLAYER_PARTY			= "playerparty";	
		 
		public const string kSHOP					= "shop";
		public const string kSHOP_EVENT 			= "shop_event";

		public const string kSTARTERPACKAGE			= "starterpackage";
		public const string kCUSTOMPACKAGE			= "custom_package";
		public const string kSHOP_GACHA 			= "shop_gacha";

		public const string kTIP 					= "tip";	
		 		 
		public const string kCHECK_UPDATE 			= "checkupdate";	
		 		 
		public const string kINIT_RESULT 			= "init";	
		 		 
		public const string kNOTICE 					= "notice";	


		public const string kHERO_TRAINING_DATA		= "hero_trainingpoint";
		public const string kWEAPON_TRAINING_DATA	= "weapon_trainpoint";

		public const string kHERO_UPGRADE_COST		= "hero_upgrade_cost";
		public const string kHERO_SELL_COST			= "hero_sell_cost";
		public const string kWEAPON_SELL_COST		= "weapon_sell_cost";
		public const string kRING_SELL_COST			= "ring_sell_cost";
		/// <summary>
		/// The ENCHANT identifiers hold "weapon_convert_..." values, the same stem as
		/// kDEF_WEAPON_CONVERT_EXCLUSIVE_OPTION and kWEAPON_CONVERT_TYPE_RESET.
		/// </summary>
		public const string kWEAPON_ENCHANT_COST 	= "weapon_convert_cost";
		public const string kWEAPON_ENCHANT_LIST	= "weapon_convert_list";
		//공용 데이터
		public const string kHERO_COLLECTION		= "herocollection";
		public const string kWEAPON_COLLECTION		= "weaponcollection";

		public const string kPLAYER_SISTER 			= "playersister";

		public const string kDIALOGUES 				= "dialogues";
		public const string kDIALOGUES_CATEGORY 	= "dialogues_category";


		// pvp
		public const string kPVPPLAY				= "pvpplay";
		public const string kPVPDONE				= "pvpdone";
		public const string kPVPMATCHING			= "pvpmatching";
		public const string kPVPREFRESH				= "pvprefresh";
		/// <summary>
		/// "pvpranking" is the stem of "pvpranking_friend" (kPVP_FRIEND_RANKING) and
		/// "pvpranking_prev" (kDEF_PVP_RANKING_PREV). Each is a separate key.
		/// </summary>
		public const string kPVPRANKING				= "pvpranking";
		public const string kPVPPLAYERINFO			= "pvp_playerinfo";
		public const string kPVPROUNDREWARD			= "pvp_roundreward";
		public const string kPVPWEEKREWARD			= "pvp_weekreward";
		
		
		// 컷신 감상 데이터 
		public const string kCUTSCENE =								"cutscene";	
		public const string kPLAYER_CUTSCENE =						"playercutscene";
		
		 		 
		// Dungeon Schedule
		public const string kDUNGEON =								"dungeon";	
		 		 
		public const string kDUNGEON_UNSEAL =							"dungeon_unseal";	
		 
		public const string kDUNGEON_DONE =							"dungeondone";	
		


		/// <summary>
		/// "playable_dungeon", "dungeon", "dungeon_unseal" and "dungeondone" are all separate
		/// literals. Only some of them use an underscore.
		/// </summary>
		public const string kPLAYABLE_DUNGEON 				= "playable_dungeon";		
		public const string kRAID 							= "raid"; 					// 레이드	
		public const string kSECRET_DUNGEON					= "secret"; 					// 비밀의 방	

 

		// Player Tracking
		public const string kPLAYERTRAKING =							"playertracking";		
		 		 

		public const string kDIALOGUEEVENT 							= "dialogueevent";  // 이벤트_대사
		public const string kQUESTEVENT 							= "questevent";  // 이벤트_퀘스트
		  		 
		  
		public const string kRUNE									= "rune"; 

		public const string kNPC									= "npccharacter"; 

		/// <summary>
		/// The identifier is spelled PORTRATE, but the value is "portraitdata". Use the value as
		/// written.
		/// </summary>
		public const string kPORTRATE_DATA			= "portraitdata";



		// player preset
		public const string kPLAYER_PRESET					= "playerpreset";
		public const string kNAMED_PRESET					= "namedpresets";
		public const string kPLAYER_PRESET_3WAVE			= "playerpreset_3wave";


		// player friends
		public const string kPLAYER_FRIEND_ALL				= "playerfriends";
		public const string kPLAYER_FRIEND_REQUEST			= "player_friendrequest";
		public const string kPLAYER_FRIEND_REQUEST_FROM_ME	= "player_friendrequest_from_me";
		public const string kPLAYER_RECOMMEND_FRIEND		= "recommend_friends";



		/// <summary>
		/// "playerfriends_fb" adds a suffix to the "playerfriends" value of kPLAYER_FRIEND_ALL.
		/// </summary>
		public const string kPLAYER_FRIEND_ALL_FB			= "playerfriends_fb";
		
		// 메일함
		public const string kPLAYER_MAILS					= "playermails";
		/// <summary>
		/// "reward_result" differs from kREWARD_RESULTS ("reward_results") only by the trailing
		/// "s". Swapping the two constants changes which key is used.
		/// </summary>
		public const string kREWARD_RESULT					= "reward_result";


		// 다른 플레이어 정보 
		public const string kPLAYER_FRIEND_INFO				= "friendinfo";


		public const string kPERIOD_ITEM_TIME				= "perioditem_remaintime";


		/// <summary>
		/// The identifiers spell GIPSY, while the values spell "gypsi", as in "buy_gypsi",
		/// "gypsishop" and "gypsi_bargainsale".
		/// </summary>
		public const string kBUY_GIPSY						= "buy_gypsi";
		public const string kBUY_GACHA						= "buy_gacha";
		public const string kGIPSY_SHOP						= "gypsishop";
		public const string kGIPSY_BARGAIN_SALE				= "gypsi_bargainsale";

		public const string kGACHA							= "gacha";



		public const string kOVEN							= "oven";

		public const string kOVEN_REMAIN_TIME				= "oven_remain_time";
		 

		public const string kPVP_ITEM_LIST = "pvp_itemlist";
		public const string kPVP_FRIEND_RANKING	= "pvpranking_friend";



		public const string kUSERLEVEL_PROPS	= "userlevel_props";
		 
//		// 일일보상
		public const string kDAILY_REWARD = 		"dailyreward";
		/// <summary>
		/// The daily reward variants add "_return" and "_newbie" to the "dailyreward" stem.
		/// </summary>
		public const string kDAILY_REWARD_RETURN = 	"dailyreward_return";
		public const string kDAILY_REWARD_NEWBIE =	"dailyreward_newbie";

//		//지뢰찾기 이벤트 
		public const string kMINESALEEVENT = 	"minesaleevent";
		//초보자 지원
		public const string kNOVICESUPPORTREWARD = 	"novicesupportreward";
		public const string kNOVICE_TIME = "novice_time";
//		//버프
		public const string kDEF_ABILITYBUFF = "abilitybuff";
		public const string kPLAYER_BUFF 		  = "player_buff";
//		//유닛 교체
		public const string kUPDATE_PLAYER_OWNUNITS = 	"update_playercharacters";
		public const string kUPDATEPLAYER_OWN_WEAPONS	 	= "update_playerweapons"; 
		public const string kUPDATEPLAYER_OWN_RINGS		= "update_playerrings";
		public const string kUPDATEPLAYER_OWN_BREADS	 	= "update_playerbreads"; 
		/// <summary>
		/// The identifier is spelled TRAKING, but the value is "update_playertracking", which is
		/// "update_" plus the value of kPLAYERTRAKING.
		/// </summary>
		public const string kUPDATE_PLAYERTRAKING =	"update_playertracking";
		public const string kUPDATE_PLAYERCHARACTERS_ADDSTAT =	"update_playercharacters_addstat";
		/// <summary>
		/// "update_addstatitems" is not the prefix rule applied to kPLAYER_ADDSTAT_ITEMS
		/// ("player_addstat_items"), nor to kDEF_ADD_STAT_ITEM ("addstatitem"). Copy this literal
		/// as it stands.
		/// </summary>
		public const string kUPDATE_ADDSTATITEMS =	"update_addstatitems";
		public const string kUPDATE_COSTUME =	"update_playercostume"; 


		public const string kTIP_NEW 					= "tip_new";	
		 
		/// <summary>
		/// "textlocaledynamic" is kDEF_TEXTLOCALE's value with "dynamic" appended.
		/// kUPDATE_TEXTLOCALE_DYNAMIC puts "update_" in front of it.
		/// </summary>
		public const string kDEF_DYNAMIC_TEXTLOCALE				= "textlocaledynamic";	
		 		 
 
		public const string kDEF_PVP_RANKING_PREV	= "pvpranking_prev";

		public const string kUPDATE_TEXTLOCALE_DYNAMIC				= "update_textlocaledynamic";	

		 
//		//상품구매 (지니언니 빵가게)
		public const string KBREADPURCHASE_STATUS = "bread_status";
		
//		//무기 그레이드업 비용
		public const string KWEAPON_GRADEUP_COST =	"weapon_gradeup_cost";

//		//처단대상 리스트
		public const string kSOUL_LIST			 =	"fos_target";
//		//무기분해
		public const string kWEAPON_DISMANTLE_PROPS	= "weapon_dismantle_props"; 
		/// <summary>
		/// The SOUL identifiers hold unrelated-looking values: "fos_target" for the list and
		/// "subscenariodone" here.
		/// </summary>
		public const string kSOUL_DONE = 			"subscenariodone";
//		//오늘의 상품
		public const string kPURCHASABLE_ITEMS = 	"purchasable_items";
		public const string kREWARDED_ITEMS = 	"rewarded_items";

		public const string kRETENTIONREWARD = 	"retentionreward";

		//완료보상 추적
		public const string kWORLD_RULE = "worldrules";

		/// <summary>
		/// The plural of kREWARD_RESULT; the two keys differ by one letter.
		/// </summary>
		public const string kREWARD_RESULTS = "reward_results";

		public const string kPROMOTION_INFO= "promotioninfo";
		public const string kPROMOTION_ITEMS = "promotionitems";
		public const string kWEAPON_CONVERT_TYPE_RESET = "weapon_converttype_reset";
		
		// 컷신 뷰어 
		public const string kDEF_CUTSCENE_VIEWER_MAIN = "cutscene_viewer_main";
		/// <summary>
		/// "cutscene_viewer_main", "cutscene_viewer_sub" and "cutscene_bgm" share the "cutscene"
		/// stem with kCUTSCENE and stay distinct from it.
		/// </summary>
		public const string kDEF_CUTSCENE_VIEWER_SUB = "cutscene_viewer_sub";
		public const string kDEF_CUTSCENE_BGM =		 "cutscene_bgm";
		
		public const string kDEF_POINT_DROP =	 "pointdrop";
		
		//히어로 북 룸 
		public const string kDEF_HERO_BOOK_ROOM_MAIN = "hero_bookroom_main";
		/// <summary>
		/// The main/sub split matches the cutscene viewer pair above. Each value ends in "_main" or
		/// "_sub".
		/// </summary>
		public const string kDEF_HERO_BOOK_ROOM_SUB = "hero_bookroom_sub";
		
		public const string kDEF_LIBRARY = "library";	
		public const string kDEF_HERO_BOOK_UNLOCK = "hero_bookunlock";
		
		public const string kEPISODE_REWARD = "episodereward";
		

		public const string kLINK_STATUS = "link_status";


		 /// <summary>
		 /// Only the indentation differs from the other fields here. A const declaration means the
		 /// same at any indentation.
		 /// </summary>
		 public const string kGUARDIAN_DATA= "guardiandata";
		 public const string kGUARDIAN_UPGRADE= "guardianupgrade";

		// 이벤트 
		 public const string kEVENTITEM = "eventitem";
		 public const string kEVENTINFO = "eventinfo";
		 public const string kEVENTSHOP = "event_shop";
		 
		 public const string kPLAYER_COUNTRYGROUPS = "player_countrygroups";
		 public const string kRECOMMEND_FRIENDS_INGAME = "recommend_friends_ingame";
		 /// <summary>
		 /// The daily and rating keys differ only after "pvp_smashreward_".
		 /// </summary>
		 public const string kTW_DAILY_DATA = "pvp_smashreward_daily";
		 public const string kTW_RATING_DATA = "pvp_smashreward_rating";
		 
		 public const string kSPECIALSHOP = "specialshop";
		 /// <summary>
		 /// "specialshop_status" extends the "specialshop" value above it.
		 /// </summary>
		 public const string kSPECIALSHOP_STATUS = "specialshop_status";
		 
		 public const string kCHOICE_GACHA = "choicegacha";
		 
		 public const string kDEF_COSTUME = "costume";
		 
		 public const string kDEF_PLAYER_SHOP_LIMIT = "player_shop_limit";
		 
		public const string kDEF_VIP = "vip";
		
		public const string kDEF_DAILY_QUEST_EVENT = "dailyquestevent";
		public const string kDEF_WEEKLY_QUEST_EVENT = "weeklyquestevent";
		/// <summary>
		/// The daily and weekly keys end in "questevent", but this one is "playerperiodquests",
		/// with a different stem and a plural form.
		/// </summary>
		public const string kDEF_PLAYER_PERIOD_QUEST = "playerperiodquests";
		

		public const string kDEF_SISTER_DIALOGUE_GROUP = "sisroom_dialogue_group";			// 파트너 대화 
		
		/// <summary>
		/// "ring" is the definition key. Owned rings use "playerrings" (kPLAYER_OWN_RINGS) and
		/// equipping uses "changering" (kCHANGE_RING).
		/// </summary>
		public const string kDEF_RING = "ring";			// 고리 정보 
		
		public const string kDEF_RING_OPTION = "ringoption";		// 고리 옵션별 정보
		/// <summary>
		/// "ringoptionhelp" adds "help" to the "ringoption" value above it.
		/// </summary>
		public const string kDEF_RING_OPTION_HELP = "ringoptionhelp";		// 고리 옵션별 설명
	}
}
