/*
 * Holds the string values that name network actions, one public constant per action, plus a single
 * property built from two of them. Nothing here sends a request or checks a value; the class only
 * maps identifiers to strings. Several names don't match their values, and a few names share one
 * value. So when tracing which action a piece of code uses, go by the string and not by the
 * identifier. SendResult is the one member computed at run time.
 */
namespace GARTATRO.Net
{
    /// <summary>
    /// Every field is a public const string, so each value is a compile-time constant. Code in
    /// another assembly that reads one gets the string embedded when that assembly is built, so
    /// changing a value here only takes effect there after that code is rebuilt.
    /// </summary>
    public class NetAction
    {
        /// <summary>
        /// SendResult places this value first in its joined string, so editing it also changes what
        /// SendResult returns.
        /// </summary>
        public const string kGET_CLIENT_TYPE = "client_h";
        /// <summary>
        /// SendResult appends this directly after kGET_CLIENT_TYPE with no separator, so the two
        /// values have to read correctly as one combined string.
        /// </summary>
        public const string kGET_ACTING_LOG = "acking_log";

        public const string kGET_CHARACTER = "get_character";
        public const string kGET_CHARACTER_VISUAL = "get_character_visual";
        public const string kGET_CHARACTER_STAT = "get_character_stat";
        public const string kGET_WEAPON = "get_weapon";
        public const string kGET_BREAD = "get_bread";
        public const string kGET_SKILL = "get_skill";

        /// <summary>
        /// The value spells levelup in full with no underscore, while the name shortens it to
        /// LV_UP; search for the value when looking up this action.
        /// </summary>
        public const string kGET_LV_UP_GOLD = "get_levelup_gold";
        /// <summary>
        /// These values drop the underscore the names carry, so BATTLE_SETTINGS becomes
        /// get_battlesettings and TEXT_LOCALE becomes get_textlocale.
        /// </summary>
        public const string kGET_BATTLE_SETTINGS = "get_battlesettings";
        public const string kGET_GLOBAL_SETTINGS = "get_globalsettings";
        public const string kGET_TEXT_LOCALE = "get_textlocale";
        public const string kGET_PROJECTILE = "get_projectile";

        public const string kGET_CHARACTER_CLASS = "get_characterclass";
        public const string kGET_WEAPON_CATEGORY = "get_weaponcategory";
        public const string kGET_WEAPON_CONVERT_EXCLUSIVE_OPTION = "get_weapon_convert_exclusive_option";
        public const string kGET_VFX = "get_visualeffect";
        /// <summary>
        /// The value get_charweapon_binder shares nothing with the DEFAULT part of the name, so
        /// find this action by its value rather than by its identifier.
        /// </summary>
        public const string kGET_CHARACTER_DEFAULT_WEAPON = "get_charweapon_binder";

        public const string kGET_BATTLE_ACTION_PATTERN = "get_pattern";
        /// <summary>
        /// Name and value differ: the identifier says ADDITIONAL_PATTERN while the string is
        /// get_bosspassive.
        /// </summary>
        public const string kGET_ADDITIONAL_PATTERN = "get_bosspassive";
        /// <summary>
        /// kGET_SISTER_SKILL holds get_sister and the next constant holds get_passive; neither
        /// value mentions a skill.
        /// </summary>
        public const string kGET_SISTER_SKILL = "get_sister";
            public const string kGET_PASSIVE_SKILL = "get_passive";

        public const string kGET_ADD_STATE = "get_addstate";

        public const string kGET_RAID = "get_raid";
        public const string kGET_RAID_INFO = "get_raidinfo";
        /// <summary>
        /// Both names carry a GET prefix, yet raidplay and raiddone have no get_ prefix and no
        /// underscore. This matches the play and done pairs further down, such as gameplay, pvpplay
        /// and dungeonplay.
        /// </summary>
        public const string kGET_RAID_PLAY = "raidplay";
        public const string kGET_RAID_DONE = "raiddone";
        /// <summary>
        /// The name ends in BOT while the value ends in player.
        /// </summary>
        public const string kGET_RAID_BOT = "get_raid_player";

        /// <summary>
        /// The name says RPVP while the value is get_pvpinfo.
        /// </summary>
        public const string kGET_RPVP_INFO = "get_pvpinfo";        

        /// <summary>
        /// TW in the name corresponds to 3wave in the value, the same spelling the 3wave preset
        /// constants use. The TW play, done and reward constants near the end use smash instead.
        /// </summary>
        public const string kGET_TW_INFO = "get_3waveinfo";

        //IAP
        public const string kBUY_IAP = "buy_iap";
        public const string kGET_IAPLOCK_STATE = "get_iaplock_state";
        public const string kLOCK_IAPITEM = "lock_iapitem";

        public const string kGET_STAGE_WAVE_THREAT = "get_wave_threatlevel";
            public const string kGET_STAGE_WAVE_SPAWN = "get_wave_enemyspawn";

        /// <summary>
        /// The name says MONTHLY, but the value asks for the remaining time of period items.
        /// </summary>
        public const string kGET_MONTHLY = "get_perioditem_remaintime";
            
        public const string kGET_STAGE = "get_stage";
            //list of stages that user has done = > birdview map data
        public const string kGET_CHAPTER = "get_chapter";
            //list of chapters by level and available stage data
        public const string kGET_BATTLESTAGE = "get_battlestage";

        public const string kGET_PLAYER_INFO = "get_playerinfo";
        /// <summary>
        /// The value is get_playerinfo with a _dagger suffix, and nothing in the name hints at that
        /// suffix, so copy the value exactly.
        /// </summary>
        public const string kGET_PLAYER_PREV_INFO = "get_playerinfo_dagger";
        public const string kGET_SIMPLE_PLAYER_INFO = "get_simpleplayerinfo";
        public const string kGET_PLAYER_PARTY = "get_playerparty";

        public const string kGET_PLAYER_OWNUNITS = "get_playercharall";
        public const string kGET_PLAYER_OWN_WEAPONS = "get_playerweaponall";
        public const string kGET_PLAYER_OWN_RINGS = "get_playerringall";
        public const string kGET_PLAYER_OWN_BREADS = "get_playerbreadall";
        public const string kGET_PLAYER_OWN_COSTUMES = "get_playercostumeall";

        public const string kSET_PLAYER_PARTY = "set_playerparty";

        public const string kPLAYER_UNIT_SELL = "sell_playerchar";
        public const string kPLAYER_UNIT_LEVELUP = "levelup_playerchar";

        public const string kGET_SHOP = "get_shop";
        public const string kGET_SPECIALSHOP = "get_specialshop";
        public const string kGET_SPECIALSHOP_STATUS = "get_specialshop_status";
        public const string kGET_CHOICE_GACHA = "get_choice_gacha";
        public const string kGET_STARTERPACKAGE = "get_starterpackage";
        public const string kGET_STARTERPACK_HISTORY = "get_starterpack_history";
        public const string kGET_PLAYER_CUSTOMPACKAGE = "get_player_custompackage";

        public const string kGET_SHOP_GACHA = "get_shop_gacha";
        public const string kGET_SPECIAL_SHOP_GACHA = "get_special_gacha";
        /// <summary>
        /// This is the shortest action string in the class. buy_special, buy_costume, buy_gacha and
        /// other values begin with the same three letters, so only a whole-string comparison keeps
        /// them apart.
        /// </summary>
        public const string kSHOP_BUY_ITEM = "buy";
        public const string kSHOP_BUY_SPECIAL_SHOP_ITEM = "buy_special";
        public const string kSHOP_BUY_COSTUME_ITEM = "buy_costume";
        public const string kSHOP_BUY_GACHA = "buy_gacha";
        public const string kSHOP_BUY_CHOICE_GACHA = "buy_choice_gacha";
        public const string kGET_SOUND = "get_sound";

        public const string kCHECK_COUPON = "check_coupon";

        /// <summary>
        /// checkupdate has no underscore, unlike the get_ and set_ values around it.
        /// </summary>
        public const string kCHECK_UPDATE = "checkupdate";
        public const string kREVIEW_REWARD = "review_reward";
        public const string kINIT = "init";
        /// <summary>
        /// kPLAY and kPLAYDONE hold gameplay and gamedone; the game part appears only in the
        /// values.
        /// </summary>
        public const string kPLAY = "gameplay";
        /// <summary>
        /// The name says TUTORIAL_END, while the value is set_tutorial.
        /// </summary>
        public const string kTUTORIAL_END = "set_tutorial";
        public const string kPLAYDONE = "gamedone";
        public const string kGET_REVIEW = "get_review_status";
        public const string kGET_TIP = "get_tip";

        public const string kUNFINISHED_TRANSACTIONS = "unfinished_iap";

        public const string kCHANGE_WEAPON = "set_playerweapon";
        public const string kCHANGE_RING = "set_playerring";
        public const string kAPPRAISE_RING = "appraise_playerring";
        /// <summary>
        /// The name speaks of a slot, but the value is buy_inventory.
        /// </summary>
        public const string kINCREASE_SLOT = "buy_inventory";

        public const string kGET_NOTICE = "get_notice";

        public const string kGET_WEAPON_TRAIN_DATA = "get_weapon_trainpoint";
        public const string kGET_HERO_TRAIN_DATA = "get_hero_trainingpoint";
        public const string kSTART_UNIT_TRAINING = "hero_training";
        public const string kHERO_ADDSTAT = "hero_addstat";

        public const string kGET_MSGS = "get_gmbroadcast_msg";

        public const string kGET_HERO_UPGRADE_COST = "get_hero_upgrade_cost";
        public const string kHERO_UPGRADE = "hero_upgrade";
        public const string kHERO_REFRESH = "hero_refresh";

        public const string kGET_HERO_SELL_COST = "get_hero_sell_cost";

        public const string kGET_WEAPON_SELL_COST = "get_weapon_sell_cost";
        public const string kGET_RING_SELL_COST = "get_ring_sell_cost";

        /// <summary>
        /// The ENCHANT names map to weapon_convert values. kENCHANT_WEAPON below uses the same
        /// stem, as do the convert reset constants near the end of the class.
        /// </summary>
        public const string kGET_WEAPON_ENCHANT_LIST = "get_weapon_convert_list";
        public const string kGET_WEAPON_ENCHANT_COST = "get_weapon_convert_cost";
        public const string kSELL_WEAPON = "sell_playerweapon";
        public const string kSELL_RING = "sell_playerring";
        public const string kSELL_BREAD = "sell_playerbread";
        public const string kSELL_PLAYERADDSTAT_ITEM = "sell_playeraddstat_item";
        public const string kSELL_COSTUME = "sell_playercostume";
        public const string kENCHANT_WEAPON = "weapon_convert";

        public const string kGET_COLLECTION = "get_herocollection";
        public const string kGET_WEAPONCOLLECTION = "get_weaponcollection";

        public const string kGET_PLAYER_SISTER = "get_playersister";
        public const string kSET_PLAYER_SISTER = "set_playersister";

        public const string kGET_DIALOGUES = "get_dialogues";
        public const string kGET_DIALOGUE_CATEGORY = "get_dialogues_category";

        public const string kPVPPLAY = "pvpplay";
        public const string kPVPDONE = "pvpdone";
        public const string kBLESS_TUTORIAL = "blessedhero_tutorial";

        public const string kPVPMATCHING = "pvpmatching";
        public const string kPVPRANKING = "pvpranking";

        public const string kGET_PVP_PLAYER_INFO = "get_pvp_playerinfo";
        public const string kPVP_REFRESH = "pvprefresh";
        public const string kGET_PVP_ROUND_REWARD = "get_pvp_roundreward";
        public const string kGET_PVP_WEEK_REWARD = "get_pvp_weekreward";
        public const string kGET_CUTSCENE = "get_cutscene";
        public const string kGET_PLAYER_CUTSCENE = "get_playercutscene";
        public const string kSET_PLAYER_CUTSCENE = "set_playercutscene";

        public const string kGET_CUTSCENE_BGM = "get_cutscene_bgm";


        public const string kGET_DUNGEON = "get_dungeon";
        public const string kGET_PLAYABLE_DUNGEON = "get_playable_dungeon";
        public const string kDUNGEON_UNSEAL = "dungeon_unseal";
        public const string kDUNGEON_PLAY = "dungeonplay";
        public const string kDUNGEON_DONE = "dungeondone";

        /// <summary>
        /// kGET_SECRET holds get_guardian, and the play and done constants below hold guardianplay
        /// and guardiandone. So this group's values say guardian while its names say secret.
        /// </summary>
        public const string kGET_SECRET = "get_guardian";
        /// <summary>
        /// kGET_PLAYABLE_SECRET and kSECRET_UNSEAL hold exactly the same strings as
        /// kGET_PLAYABLE_DUNGEON and kDUNGEON_UNSEAL. Code comparing action strings cannot tell
        /// either pair apart, and a switch using both members of a pair as case labels fails to
        /// compile, because equal constants make duplicate labels.
        /// </summary>
        public const string kGET_PLAYABLE_SECRET = "get_playable_dungeon";
        public const string kSECRET_UNSEAL = "dungeon_unseal";
        public const string kSECRET_PLAY = "guardianplay";
        public const string kSECRET_DONE = "guardiandone";

        public const string kGET_DIALOGUEEVENT = "get_dialogueevent";

        public const string kGET_QUESTEVENT = "get_questevent";
        public const string kGET_PLAYERTRACKINGLIST = "get_playertrackinglist";
        public const string kSET_PLAYERTRACKINGLIST = "set_playertrackinglist";
        public const string kADD_PLAYERTRACKINGLIST = "add_playertrackinglist";
        public const string kSET_PLAYERRUNE = "set_playerrune";
        public const string kGET_RUNE = "get_rune";
        public const string kQUEST_SUCCESS = "quest_success";
        public const string kQUEST_CANCEL = "quest_cancel";

        public const string kGACHA_TUTORIAL = "buy_gacha_tutorial";

        public const string kSET_PLAYER_NAME = "set_playername";
        public const string kSET_LEADER = "set_playerleaderchar";

        public const string kGET_NPC = "get_npccharacter";
        public const string kGET_PORTRAIT_DATA = "get_portraitdata";

        public const string kGET_PLAYER_PRESET = "get_playerpreset";
        public const string kSET_PLAYER_PRESET = "set_playerpreset";
        /// <summary>
        /// The 3wave values here use the same spelling as kGET_TW_INFO above, pairing the presets
        /// with that name's TW abbreviation.
        /// </summary>
        public const string kGET_PLAYER_PRESET_3WAVE = "get_playerpreset_3wave";
        public const string kSET_PLAYER_PRESET_3WAVE = "set_playerpreset_3wave";
        public const string kGET_PLAYER_NAMEDPRESETS = "get_player_namedpresets";
        public const string kSET_PLAYER_NAMEDPRESET = "set_player_namedpreset";
        public const string kCREATE_PLAYER_NAMEDPRESET = "create_player_namedpreset";
        public const string kDELETE_PLAYER_NAMEDPRESET = "delete_player_namedpreset";

        public const string kSEARCH_PLAYER = "search_player";

        public const string kSEND_FRIEND_REQUEST = "send_friendrequest";
        public const string kGET_PLAYER_FRIEND_REQUEST = "get_playerfriendrequest";
        public const string kPROCESS_FRIEND_REQUEST = "process_friendrequest";
        public const string kDELETE_REQUEST_FROM_ME = "delete_request_from_me";
        public const string kGET_PLAYER_FRIEND_ALL = "get_playerfriendall";
        /// <summary>
        /// Same value as kGET_PLAYER_FRIEND_ALL plus an _fb suffix.
        /// </summary>
        public const string kGET_PLAYER_FRIEND_ALL_FB = "get_playerfriendall_fb";
        public const string kDELETE_FRIEND = "delete_friend";
        public const string kGET_FRIEND_INFO = "get_friendinfo";
        /// <summary>
        /// The value recommend_friends carries no get_ prefix, although the name does.
        /// </summary>
        public const string kGET_RECOMMEND_FRIENDS = "recommend_friends";
        public const string kGET_FRIEND_MASCOT_INFO = "get_friend_mascotchar_info";
        public const string kGIFT_HONOR = "gift_honor";

        public const string kGET_PLAYER_MAIL_ALL = "get_playermailall";
        public const string kRECEIVE_MAIL = "receive_mail";
        public const string kRECEIVE_GIFT = "receive_gift";

        /// <summary>
        /// The names spell GIPSY while the values spell gypsi; only the value is the action string.
        /// </summary>
        public const string kBUY_GIPSY = "buy_gypsi";
        public const string kGET_PLAYER_GIPSY_SHOP = "get_playergypsishop";
        public const string kGIPSY_BARGAIN_SALE = "gypsi_bargainsale";

        public const string kGET_GACHA = "get_gacha";

        public const string kGET_OVEN = "get_oven";
        public const string kGET_OVEN_REMAIN_TIME = "get_oven_remaintime";
        public const string kBAKE_BREAD = "bake_bread";
        public const string kOVEN_FETCH = "oven_fetch";
        public const string kOVEN_CANCEL = "oven_cancel";
        public const string kINSTANT_BAKE = "instant_bake";

        public const string kDELETE_PLAYER = "delete_player";

        public const string kSET_SELL_LOCK = "set_sell_lock";
        public const string kSET_SELL_WEAPON_LOCK = "set_weapon_lock";
        public const string kSET_SELL_RING_LOCK = "set_ring_lock";
        public const string kSET_SELL_COSTUME_LOCK = "set_costume_lock";

        public const string kGET_PVP_ITEM_LIST = "get_pvp_itemlist";
        public const string kGET_PVP_FRIEND_RANK = "pvpranking_friend";

        public const string kQUEST_ACCEPT = "quest_accept";
        public const string kGET_LEVEL_PROPS = "get_level_props";
        public const string kREFILL_HEART = "refill_heart";

        public const string kGET_DAILYREWARD = "get_dailyreward";
        public const string kGET_DAILYREWARD_EVENT = "get_dailyreward_event";
        public const string kGET_DAILYREWARD_RETURN = "get_dailyreward_return";
        public const string kGET_DAILYREWARD_NEWBIE = "get_dailyreward_newbie";
        public const string kCHECK_ATTENDANCE = "check_attendance";
        public const string kCHECK_ATTENDANCE_EVENT = "check_attendance_event";
        public const string kGET_TIP_NEW = "get_tip_new";

        public const string kSET_MASCOT = "set_playermascotchar";

        public const string kGET_DYNAMIC_TEXT_LOCALE = "get_textlocaledynamic";

        /// <summary>
        /// pvpranking_prev extends the value of kPVPRANKING with a suffix, just as
        /// kGET_PVP_FRIEND_RANK extends it with _friend.
        /// </summary>
        public const string kGET_PVP_RANKING_PREV = "pvpranking_prev";
        public const string kREFILL_DUNGEONKEY = "refill_dungeonkey";
        public const string kGET_KEYPURCHASE_STATUS = "get_keypurchase_status";
        public const string kGET_TEXTLOCALE_DYNAMIC_BY_ID = "get_textlocaledynamic_by_id";

        /// <summary>
        /// The value cgp_reward has no get_ prefix, although the name does.
        /// </summary>
        public const string kGET_CGP_REWARD = "cgp_reward";

        /// <summary>
        /// This name and the next two start with a capital K instead of the lower-case k used
        /// elsewhere. C# identifiers are case-sensitive, so references must use exactly this
        /// spelling.
        /// </summary>
        public const string KGET_BREADPURCHASE_STATUS = "get_breadpurchase_status"; // 빵 구매 가능 확인
        public const string KGET_WEAPON_GRADEUP_COST = "get_weapon_gradeup_cost";
        public const string KWEAPON_UPGRADE = "weapon_upgrade";
        public const string kWEAPON_REFRESH = "weapon_refresh";
        public const string kDISMANTLE_PLAYERWEAPON = "dismantle_playerweapon";

        public const string kGET_SOUL_LIST = "get_fos_target";  // 잠든 영혼 리스트
        public const string kGET_PLAYABLE_SOUL = "get_playable_subscenario";
        public const string kPLAY_SUBSCENARIO = "subscenarioplay";
        public const string kDONE_SUBSCENARIO = "subscenariodone";
        public const string kRESET_SUBSCENARIO = "reset_subscenario";
        /// <summary>
        /// The value resets a lock date on a player character, which the name calls a subscenario
        /// unit.
        /// </summary>
        public const string kRESET_SUBSCENARIO_UNIT = "reset_playerchar_lockdate";

        public const string kGET_GRAILPURCHASE_STATUS = "get_grailpurchase_status";
        public const string kGET_WEAPON_DISMANTLE_PROPS = "get_weapon_dismantle_props";

        public const string kGET_PURCHASABLE_ITEM = "get_purchasable_item";
        public const string kGET_REWARDED_ITEM = "get_rewarded_item";

        public const string kGET_RETENTIONREWARD = "get_retentionreward";

        public const string kGET_WORLDRULE = "get_worldrules";

        /// <summary>
        /// The value ends in _fin, a suffix the name does not show.
        /// </summary>
        public const string kRECEIVE_MAIL_ALL = "receive_mail_all_fin";

        /// <summary>
        /// Holds the same string as kGET_WEAPON_DISMANTLE_PROPS above, so both names stand for one
        /// action and compare equal.
        /// </summary>
        public const string kWEAPON_DISMANTLE_PROPS  = "get_weapon_dismantle_props";

        /// <summary>
        /// Differs from kWEAPON_CONVERT_TYPE_RESET only by the type part of
        /// weapon_converttype_reset. The two strings name separate actions, so check which one a
        /// caller needs.
        /// </summary>
        public const string kWEAPON_CONVERT_RESET  = "weapon_convert_reset";

        /// 포스트 API
        public const string kPOST_LIKE = "post_like";

        public const string kPOST_DELETE = "post_delete";

        public const string kPOST_PUBLISH = "post_publish";

        public const string kGET_POSTS_ORDERBY_TIME = "get_posts_orderby_time";

        public const string kGET_PROMOTION_INFO = "get_promotioninfo";

        public const string kGET_PROMOTION_ITEMS = "get_promotionitems";

        public const string kGET_PLAYERINVITATION = "get_playerinvitation";

        public const string kSET_PLAYERINVITATION = "set_playerinvitation";

        /// <summary>
        /// link_reward has no get_ prefix, while kGET_ISLINKREWARDED below maps to get_link_status,
        /// a value that does not repeat the name's wording.
        /// </summary>
        public const string kGET_LINKREWARD = "link_reward";

        public const string kGET_ISLINKREWARDED = "get_link_status";

        public const string kWEAPON_CONVERT_TYPE_RESET  = "weapon_converttype_reset";

        public const string kGET_CUTSCENE_VIEWER_MAIN = "get_cutscene_viewer_main";

        public const string kGET_CUTSCENE_VIEWER_SUB = "get_cutscene_viewer_sub";

        public const string kGET_POINT_DROP = "get_pointdrop";

        public const string kGET_PLAYER_PUNISHMENT = "get_player_punishment";

        public const string kGET_HERO_BOOK_ROOM_MAIN = "get_hero_bookroom_main";

        public const string kGET_HERO_BOOK_ROOM_SUB = "get_hero_bookroom_sub";

        public const string kGET_LIBRARY = "get_library";

        public const string kGET_HERO_BOOK_UNLOCK = "get_hero_bookunlock";

        public const string kSTORY_SUCCESS = "story_success";

        public const string kGET_MINESALEEVENT = "get_minesaleevent";

        public const string kGET_NOVICE_SUPPORT_REWARD = "get_novice_support_reward";

        public const string kGET_NOVICE_TIME = "get_novice_time";

        /// <summary>
        /// The name says BONUS while the value says reward.
        /// </summary>
        public const string kGET_EPISODERBONUS = "get_episodereward";

        public const string kGET_GUARDIAN_DATA = "get_guardian_data";
        public const string kGET_GUARDIAN_UPGRADE = "get_guardian_upgrade";
        public const string kGET_EVENTITEM = "get_eventitem";
        public const string kGET_EVENTINFO = "get_eventinfo";
        public const string kGET_EVENTSHOP = "get_eventshop";
        public const string kBUY_EVENTSHOP = "buy_eventshop";
        public const string kGET_PLAYER_COUNTRYGROUPS = "get_player_countrygroups";

        public const string kRECOMMEND_FRIENDS_INGAME = "recommend_friends_ingame";
        public const string kUSE_RECOMMEND_FRIENDS = "use_recommend_friends";

        /// <summary>
        /// These TW names map to pvp_smash and smash values, not to the 3wave spelling of
        /// kGET_TW_INFO.
        /// </summary>
        public const string kGET_TW_REWARD_DAILY = "get_pvp_smashreward_daily";
        public const string kGET_TW_REWARD_RATING = "get_pvp_smashreward_rating";

        public const string kTW_PLAY = "smashplay";
        public const string kTW_DONE = "smashdone";
        public const string kTW_MATCHING = "smashmatching";
        public const string kGET_PLAYER_PACKAGE = "get_player_package";

        public const string kUPDATE_ACCOUNT_LOG = "update_account_log";

        public const string kGET_ADDSTATITEM = "get_addstatitem";

        public const string kGET_CHARACTER_ADDSTATMAX = "get_character_addstatmax";

        public const string kGET_PLAYERCHARS_ADDSTAT_ALL = "get_playerchars_addstat_all";
        public const string kGET_PLAYER_ADDSTAT_ITEM_ALL = "get_player_addstat_item_all";

        public const string kGET_MACRO_REWARD = "get_macro_reward";

        public const string kGET_PLAYER_PENALTY_TIME = "get_player_penalty_time";

        /// <summary>
        /// mq_clear and the mq_pop value below use an mq_ prefix that appears nowhere else in the
        /// class.
        /// </summary>
        public const string kMQ_CLEAR = "mq_clear";

        public const string kMQ_POP = "mq_pop";

        public const string kGET_LANG_REGION = "get_player_lang_region";

        public const string kGET_COSTUME = "get_costume";
        public const string kCHANGE_COSTUME = "set_playercostume";
        public const string kGET_PLAYER_SHOP_LIMIT = "get_player_shop_limit";
        public const string kGET_DAILY_QUEST_EVENT = "get_dailyquestevent";
        public const string kGET_WEEKLY_QUEST_EVENT = "get_weeklyquestevent";

        /// <summary>
        /// This value is kWEAPON_CONVERT_TYPE_RESET's string weapon_converttype_reset with a buy_
        /// prefix added, so the two are distinct actions.
        /// </summary>
        public const string kBUY_WEAPON_CONVERTTYPE_RESET = "buy_weapon_converttype_reset";

        public const string kGET_VIP = "get_vip";
        public const string kGET_VIP_REWARD = "get_vip_reward";
        public const string kGET_PLAYER_PERIOD_QUEST = "get_playerperiodquestall";
        public const string kPERIOD_QUEST_SUCCESS = "periodquest_success";
        public const string kGET_ABILITYBUFF = "get_abilitybuff";
        public const string kGET_PLAYER_BUFF = "get_player_buff";
        public const string kGET_SISTER_DIALOGUE_GROUP = "get_sisroom_dialogue_group";
        /// <summary>
        /// The value is report_spam; nothing in it refers to chat.
        /// </summary>
        public const string kCHAT_REPORT = "report_spam";
        public const string kGET_RING = "get_ring";
        public const string kGET_RING_OPTION = "get_ringoption";
        public const string kGET_RING_OPTION_HELP = "get_ringoptionhelp";

        /// <summary>
        /// Static and read-only, and computed on each read instead of stored. It is therefore not a
        /// constant expression, so unlike the fields above it cannot serve as a case label, an
        /// attribute argument or a default parameter value.
        /// </summary>
        public static string SendResult
        {
            get
            {
                // Joins the two constants with nothing between them: client_h followed by
                // acking_log gives client_hacking_log. string.Format builds a new string object on
                // every read, though the text is always the same.
                return string.Format("{0}{1}", kGET_CLIENT_TYPE, kGET_ACTING_LOG);
            }
        }
    }
}
