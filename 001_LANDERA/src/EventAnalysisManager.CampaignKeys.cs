public partial class EventAnalysisManager {

    #region eventKey

    // 시나리오
    const string prefix_scenario = "scenario";
    /// <summary>
    /// The normal and hard prefixes feed the per-stage formats below; cgpCheck_scenario picks one
    /// of the two by difficulty 0 or 1.
    /// </summary>
    const string prefix_scnormal = "scenario_normal";
    const string prefix_schard = "scenario_hard";
    /// <summary>
    /// Fixed aggregate keys. cgpCheck_scenario adds scenario_all for any difficulty and adds the
    /// normal or hard all key only for difficulty 0 or 1, each with the packed
    /// season/difficulty/chapter/stage value.
    /// </summary>
    public const string msKeyFmt_scenarioAll = "scenario_all";
    public const string msKeyFmt_scenarioNormalAll = "scenario_normal_all";
    public const string msKeyFmt_scenarioHardAll = "scenario_hard_all";
    /// <summary>
    /// The {0} slot takes the chapter name and the whole formatted key is then lowercased, so
    /// chapter "Ch01" becomes scenario_normal_ch01; keys are matched against the mission list
    /// case-sensitively.
    /// </summary>
    public const string msKeyFmt_scenarioNormalStage = prefix_scnormal + "_{0}";
    public const string msKeyFmt_scenarioHardStage = prefix_schard + "_{0}";

    // 던전
    const string prefix_dungeon = "dungeon";
    /// <summary>
    /// dungeon_all carries the packed value, while dungeon_{0} gets the lowercased dungeon name and
    /// carries only the stage number.
    /// </summary>
    public const string msKeyFmt_dungeonAll = prefix_dungeon + "_all";
    public const string msKeyFmt_dungeonStage = prefix_dungeon + "_{0}";

    // pvp
    public const string msKeyFmt_pvpall = "pvp_all";
    /// <summary>
    /// pvp keys are written out in full rather than built from a prefix constant, and none takes a
    /// placeholder.
    /// </summary>
    public const string msKeyFmt_pvp = "pvp";
    public const string msKeyFmt_pvpfriend = "pvp_friend";

    // 월드보스
    const string prefix_worldboss = "worldboss";
    /// <summary>
    /// worldboss_{0} is filled with the boss name as given, without lowercasing, so its case must
    /// already match the mission key list.
    /// </summary>
    public const string msKeyFmt_worldbossAll = prefix_worldboss + "_all";
    public const string msKeyFmt_worldbossStage = prefix_worldboss + "_{0}";

    // 소울
    public const string msKeyFmt_soul = "soul";

    // 재화 사용
    const string prefix_usage = "use";
    /// <summary>
    /// Each key is prefix_usage plus a resource suffix, e.g. use_gold; none has a placeholder, so
    /// they need no string.Format.
    /// </summary>
    public const string msKeyFmt_useHonor = prefix_usage + "_honor";
    public const string msKeyFmt_useJewel = prefix_usage + "_jewel";
    public const string msKeyFmt_useGold = prefix_usage + "_gold";
    public const string msKeyFmt_usePowder = prefix_usage + "_powder";
    public const string msKeyFmt_usePiece = prefix_usage + "_piece";
    public const string msKeyFmt_useCrystal = prefix_usage + "_crystal";
    public const string msKeyFmt_useIron = prefix_usage + "_iron";
    public const string msKeyFmt_useWeaponResetCoupon = prefix_usage + "_weaponresetcoupon";
    public const string msKeyFmt_useBread = prefix_usage + "_bread";
    public const string msKeyFmt_useDungeonKey = prefix_usage + "_dungeonkey";
    public const string msKeyFmt_useTicket = prefix_usage + "_ticket";



    // 재화 수급
    const string prefix_get = "get";
    /// <summary>
    /// Mirrors the use_ set with the get_ prefix, e.g. get_gold, with the same suffixes one for
    /// one.
    /// </summary>
    public const string msKeyFmt_getHonor = prefix_get + "_honor";
    public const string msKeyFmt_getJewel = prefix_get + "_jewel";
    public const string msKeyFmt_getGold = prefix_get + "_gold";
    public const string msKeyFmt_getPowder = prefix_get + "_powder";
    public const string msKeyFmt_getPiece = prefix_get + "_piece";
    public const string msKeyFmt_getCrystal = prefix_get + "_crystal";
    public const string msKeyFmt_getIron = prefix_get + "_iron";
    public const string msKeyFmt_getWeaponResetCoupon = prefix_get + "_weaponresetcoupon";
    public const string msKeyFmt_getBread = prefix_get + "_bread";
    public const string msKeyFmt_getDungeonKey = prefix_get + "_dungeonkey";
    public const string msKeyFmt_getTicket = prefix_get + "_ticket";

    // 레벨업
    public const string msKeyFmt_levelUp = "levelup";

    // 의뢰
    public const string msKeyFmt_quest = "quest";

    // 무기조합
    const string prefix_weaponConvert = "weapon_convert";
    /// <summary>
    /// In the weapon cgpCheck methods the _all key is given value 1 per action, while _class and
    /// _grade carry the numeric class and grade passed in.
    /// </summary>
    public const string msKeyFmt_weaponConvertAll = prefix_weaponConvert + "_all";
    public const string msKeyFmt_weaponConvertClass = prefix_weaponConvert + "_class";
    public const string msKeyFmt_weaponConvertGrade = prefix_weaponConvert + "_grade";

    // 무기판매
    const string prefix_weaponSell = "weapon_sell";
    public const string msKeyFmt_weaponSellAll = prefix_weaponSell + "_all";
    public const string msKeyFmt_weaponSellClass = prefix_weaponSell + "_class";
    public const string msKeyFmt_weaponSellGrade = prefix_weaponSell + "_grade";

    // 무기분해
    const string prefix_weaponDismantle = "weapon_dismantle";
    public const string msKeyFmt_weaponDismantleAll = prefix_weaponDismantle + "_all";
    public const string msKeyFmt_weaponDismantleClass = prefix_weaponDismantle + "_class";
    public const string msKeyFmt_weaponDismantleGrade = prefix_weaponDismantle + "_grade";

    // 도감
    public const string msKeyFmt_Library = "library";

    // 용병판매
    const string prefix_heroSell = "hero_sell";
    /// <summary>
    /// Declared in All, Grade, Class order while cgpCheck_heroSell adds them All, Class, Grade; the
    /// declaration order has no effect on the request.
    /// </summary>
    public const string msKeyFmt_heroSellAll = prefix_heroSell + "_all";
    public const string msKeyFmt_heroSellGrade = prefix_heroSell + "_grade";
    public const string msKeyFmt_heroSellClass = prefix_heroSell + "_class";

    // 용병훈련
    const string prefix_heroTrain = "hero_train";
    public const string msKeyFmt_heroTrainAll = prefix_heroTrain + "_all";
    public const string msKeyFmt_heroTrainGrade = prefix_heroTrain + "_grade";
    public const string msKeyFmt_heroTrainClass = prefix_heroTrain + "_class";

    // 용병전임
    const string prefix_heroTransfer = "hero_transfer";
    public const string msKeyFmt_heroTransferAll = prefix_heroTransfer + "_all";
    public const string msKeyFmt_heroTransferGrade = prefix_heroTransfer + "_grade";
    public const string msKeyFmt_heroTransferClass = prefix_heroTransfer + "_class";

    // 빵집
    public const string msKeyFmt_bake = "bake";

    // 점술사
    public const string msKeyFmt_gypsi = "gypsi";

    // 여신의 방
    public const string msKeyFmt_goddess = "goddess_room_enter";

    // 친구
    const string prefix_friends = "friends";
    /// <summary>
    /// Friend keys share the friends_ prefix, e.g. friends_add; like the other fixed keys they
    /// carry no placeholder.
    /// </summary>
    public const string msKeyFmt_friendsAdd = prefix_friends + "_add";
    public const string msKeyFmt_friendsVisit = prefix_friends + "_visit";
    public const string msKeyFmt_friendsReceive = prefix_friends + "_receive";
    public const string msKeyFmt_friendsSend = prefix_friends + "_send";

    // iap
    const string prefix_iap = "iap";
    /// <summary>
    /// The iap keys follow the same prefix_suffix scheme, yielding iap_all, iap_money, iap_item and
    /// iap_category.
    /// </summary>
    public const string msKeyFmt_iapAll = prefix_iap + "_all";
    public const string msKeyFmt_iapMoney = prefix_iap + "_money";
    public const string msKeyFmt_iapItem = prefix_iap + "_item";
    public const string msKeyFmt_iapCategory = prefix_iap + "_category";

    // 메세지 수령
    public const string msKeyFmt_message = "message";

    // 로비 진입 (메인 버튼)
    public const string msKeyFmt_lobbyClick = "lobbyclick";

    #endregion

    #region CheckPoints
    /// <summary>
    /// Checkpoint strings kept apart from the eventKey formats; they use a zero-padded four-digit
    /// suffix instead of the prefix_suffix scheme.
    /// </summary>
    public const string cgp_point_lobby1 = "lobby0001";
    public const string cgp_point_lobby2 = "lobby0002";
    public const string cgp_point_lobby3 = "lobby0003";
    public const string cgp_point_lobby4 = "lobby0004";
    #endregion
}
