/// <summary>
/// Holds the Google Play Games achievement and leaderboard ids as public string constants on a
/// class with no other members. GooglePlayManager reads the two leaderboard ids when it opens the
/// leaderboard screen and when it reports scores. The achievement ids fit the string id parameter
/// of its IncrementAchievement overloads. Because the members are const, each use is copied into
/// the calling code at compile time, so a changed value only takes effect once the callers are
/// rebuilt.
/// </summary>
public class GooglePlayData
{
    /// <summary>
    /// The ACHIVEMENT_1 to ACHIVEMENT_8 group; keep names and values spelled exactly as they are,
    /// because callers bind to the names and Play Games matches an achievement only on its exact id
    /// string.
    /// </summary>
    public const string kACHIVEMENT_1 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_1";
    public const string kACHIVEMENT_2 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_2";
    public const string kACHIVEMENT_3 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_3";
    public const string kACHIVEMENT_4 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_4";
    public const string kACHIVEMENT_5 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_5";
    public const string kACHIVEMENT_6 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_6";
    public const string kACHIVEMENT_7 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_7";
    public const string kACHIVEMENT_8 = "GPG_ACHIEVEMENT_ID_ACHIVEMENT_8";
    
    /// <summary>
    /// Leaderboard ids: ReportScore passes kRANKING_ID, ReportDPSScore kDPSRANKING_ID.
    /// </summary>
    public const string kRANKING_ID = "GPG_LEADERBOARD_ID_RANKING";
    /// <summary>
    /// OpenRanking always opens the kRANKING_ID board, so GooglePlayManager has no call that shows
    /// the kDPSRANKING_ID board on screen.
    /// </summary>
    public const string kDPSRANKING_ID = "GPG_LEADERBOARD_ID_DPSRANKING";
    
    /// <summary>
    /// Every value in this class is distinct; giving a new constant a value that is already in use
    /// would make two names report progress to the same achievement.
    /// </summary>
    public const string kCREATE = "GPG_ACHIEVEMENT_ID_CREATE";
    public const string kLVL10 = "GPG_ACHIEVEMENT_ID_LVL10";
    public const string kLVL20 = "GPG_ACHIEVEMENT_ID_LVL20";
    public const string kLVL30 = "GPG_ACHIEVEMENT_ID_LVL30";
    public const string kLVL40 = "GPG_ACHIEVEMENT_ID_LVL40";
    public const string kLVL50 = "GPG_ACHIEVEMENT_ID_LVL50";
    public const string kLVL60 = "GPG_ACHIEVEMENT_ID_LVL60";
    
    /// <summary>
    /// Each group from here on shares a name stem and differs only in its trailing numbers, and
    /// every id is separate, so progress on one id never counts toward another in the same group.
    /// </summary>
    public const string kGAMEOVER1 = "GPG_ACHIEVEMENT_ID_GAMEOVER1";
    public const string kGAMEOVER50 = "GPG_ACHIEVEMENT_ID_GAMEOVER50";
    public const string kGAMEOVER100 = "GPG_ACHIEVEMENT_ID_GAMEOVER100";
    public const string kGAMEOVER444 = "GPG_ACHIEVEMENT_ID_GAMEOVER444";
    
    public const string kSTAGE1_24 = "GPG_ACHIEVEMENT_ID_STAGE1_24";
    public const string kSTAGE2_24 = "GPG_ACHIEVEMENT_ID_STAGE2_24";
    public const string kSTAGE3_24 = "GPG_ACHIEVEMENT_ID_STAGE3_24";
    public const string kSTAGE4_16 = "GPG_ACHIEVEMENT_ID_STAGE4_16";
    public const string kSTAGE4_24 = "GPG_ACHIEVEMENT_ID_STAGE4_24";
    
    public const string kSELL1 = "GPG_ACHIEVEMENT_ID_SELL1";
    public const string kSELL30 = "GPG_ACHIEVEMENT_ID_SELL30";
    public const string kSELL50 = "GPG_ACHIEVEMENT_ID_SELL50";
    
    /// <summary>
    /// With the Play Games plugin, an incremental achievement takes steps through the int
    /// IncrementAchievement overload, while a standard one is unlocked by the float overload at
    /// 100; which form an id needs is set where the achievement is defined, not in this class.
    /// </summary>
    public const string kHERO_UPGRADE1 = "GPG_ACHIEVEMENT_ID_HERO_UPGRADE1";
    public const string kHERO_UPGRADE30 = "GPG_ACHIEVEMENT_ID_HERO_UPGRADE30";
    public const string kHERO_UPGRADE50 = "GPG_ACHIEVEMENT_ID_HERO_UPGRADE50";
    
    public const string kGET_HERO_CHA_WA_6_1 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WA_6_1";
    public const string kGET_HERO_CHA_PA_6_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PA_6_5";
    public const string kGET_HERO_CHA_AR_6_3 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_AR_6_3";
    public const string kGET_HERO_CHA_HU_6_1 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_HU_6_1";
    public const string kGET_HERO_CHA_WI_6_3 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WI_6_3";
    public const string kGET_HERO_CHA_PR_6_2 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PR_6_2";
    
    public const string kGET_SEASON1_HERO_ALL = "GPG_ACHIEVEMENT_ID_GET_SEASON1_HERO_ALL"; 
    public const string kGET_SEASON1_ANIMAL_ALL = "GPG_ACHIEVEMENT_ID_GET_SEASON1_ANIMAL_ALL";
    
    public const string kPVP1 = "GPG_ACHIEVEMENT_ID_PVP1";
    public const string kPVP50 = "GPG_ACHIEVEMENT_ID_PVP50";
    public const string kPVP100 = "GPG_ACHIEVEMENT_ID_PVP100";
    
    public const string kGACHA1 = "GPG_ACHIEVEMENT_ID_GACHA1";
    
    public const string kSTAGE5_20 = "GPG_ACHIEVEMENT_ID_STAGE5_20";
    public const string kSTAGE5_30 = "GPG_ACHIEVEMENT_ID_STAGE5_30";
    
    /// <summary>
    /// These ids differ from the 6_1, 6_5, 6_3 and 6_2 forms above only in the suffix, and nothing
    /// in this class links the two sets, so each id has to be reported by its own call.
    /// </summary>
    public const string kGET_HERO_CHA_WA_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WA_6_11";
    public const string kGET_HERO_CHA_PA_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PA_6_11";
    public const string kGET_HERO_CHA_AR_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_AR_6_11";
    public const string kGET_HERO_CHA_HU_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_HU_6_11";
    public const string kGET_HERO_CHA_WI_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WI_6_11";
    public const string kGET_HERO_CHA_PR_6_11 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PR_6_11";
    
    public const string kSTAGE1_24_ACCU_100 = "GPG_ACHIEVEMENT_ID_STAGE1_24_ACCU_100";
    public const string kSTAGE2_24_ACCU_100 = "GPG_ACHIEVEMENT_ID_STAGE2_24_ACCU_100";
    public const string kSTAGE3_24_ACCU_100 = "GPG_ACHIEVEMENT_ID_STAGE3_24_ACCU_100";
    public const string kSTAGE4_24_ACCU_100 = "GPG_ACHIEVEMENT_ID_STAGE4_24_ACCU_100";
    public const string kSTAGE5_30_ACCU_100 = "GPG_ACHIEVEMENT_ID_STAGE5_30_ACCU_100";
    
    public const string kPVP1000 = "GPG_ACHIEVEMENT_ID_PVP1000";
    
    public const string kGET_HERO_WARRIOR_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_WARRIOR_50";
    public const string kGET_HERO_PALADIN_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_PALADIN_50";
    public const string kGET_HERO_ARCHER_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_ARCHER_50";
    public const string kGET_HERO_HUNTER_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_HUNTER_50";
    public const string kGET_HERO_WIZARD_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_WIZARD_50";
    public const string kGET_HERO_PRIEST_50 = "GPG_ACHIEVEMENT_ID_GET_HERO_PRIEST_50";
    
    /// <summary>
    /// The numbers after each class stem differ between these six ids, so copy a value in full
    /// rather than building it from a pattern.
    /// </summary>
    public const string kGET_HERO_CHA_WA_4_12_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WA_4_12_ACCU_5";
    public const string kGET_HERO_CHA_PA_4_6_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PA_4_6_ACCU_5";
    public const string kGET_HERO_CHA_AR_4_6_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_AR_4_6_ACCU_5";
    public const string kGET_HERO_CHA_HU_4_10_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_HU_4_10_ACCU_5";
    public const string kGET_HERO_CHA_WI_4_2_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_WI_4_2_ACCU_5";
    public const string kGET_HERO_CHA_PR_4_9_ACCU_5 = "GPG_ACHIEVEMENT_ID_GET_HERO_CHA_PR_4_9_ACCU_5";
}
