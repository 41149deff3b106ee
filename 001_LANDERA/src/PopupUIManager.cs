/*
 * Keeps one pooled instance per PopupType and tracks which of those instances are on screen. Each
 * instance is loaded from a UI/ path in the resource-name table, or from a Cutscene/ path for
 * cutscene types. Shown popups sit in an ordered active list (bottom first, top last), and hidden
 * ones wait in a deactive list so they can be reactivated later. Create and CreateCutscenePopup
 * instantiate or reuse the pooled object, and ListPush moves it to the top of the active list and
 * places it on the z axis. ListPop or ListPopOnCache take it back out by hiding it, disposing it
 * while keeping it pooled, or destroying it, and Reposition recomputes the normal layer and the
 * front layer after each removal. Each popup's GameObject name is set to its enum name, which
 * ParseType reads back, and KIGNORE_LIST types are skipped when finding the top popup and when
 * reactivating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ポップアップの生成・プール・表示順を管理するクラス
/// </summary>
public class PopupUIManager : MonoBehaviour
{
    /// <summary>
    /// Z gap between stacked popups. Normal popups go to step times -2000 (first -2000, second
    /// -4000). Front popups subtract step times this value from frontPos, so each lower front popup
    /// sits 2000 units further along +z than the one above it.
    /// </summary>
    public const float kPOPUP_INTERVAL_SIZE = -2000f;

    /// <summary>
    /// 最前面のポップアップを探すとき、また再表示するときに飛ばす種類
    /// </summary>
    public static HashSet<PopupType> KIGNORE_LIST = new HashSet<PopupType>
    {
        PopupType.ShotLoading,
        PopupType.SimpleInputPopup,
        PopupType.CommonMessage,
        PopupType.Dialogue,
        PopupType.Login,
        PopupType.Login_Single,
        PopupType.CommonMessage_Scroll,
        PopupType.MetaTutorialEventBox,
        PopupType.SisterRewardConfirmUI,
        PopupType.TrainConfirmUI,
        PopupType.HonorEarnHelpUI,
        PopupType.UnitUpgradeUI,
        PopupType.UnitUpgradeRewardSkillUI,
        PopupType.RewardConfirmUI,
        PopupType.ShopConfirm,
        PopupType.ShopCostumeConfirm,
        PopupType.Quest,
        PopupType.GipsyConfirmUI,
        PopupType.BakeryConfim,
        PopupType.BakeryRewardConfirm,
        PopupType.AccountMappingSelectUI,
        PopupType.CollectionDetailUI,
        PopupType.WeaponCollectionDetailUI,
        PopupType.FriendUnitInfo,
        PopupType.FriendParty,
        PopupType.DungeonResultConfirmUI,
        PopupType.CharacterEarnHelpUI,
        PopupType.CollectionHTGManager,
        PopupType.WeaponEarnHelpUI,
        PopupType.WeaponLegendEarnHelpUI,
        PopupType.WeaponCollectionHTG,
        PopupType.MailConfirmUI,
        PopupType.RemodelInfoUI,
        PopupType.DungeonKeyPurchase,
        PopupType.DungeonKeyPurchase2,
        PopupType.WeaponUpgrade,
        PopupType.WeaponIronEarnHelpUI,
        PopupType.WeaponCrystalEarnHelpUI,
        PopupType.WeaponResetEarnHelpUI,
        PopupType.SingleReward,
        PopupType.MultiReward,
        PopupType.MultiRewardWithMessage,
        PopupType.SisterLockConfirmUI,
        PopupType.SoulReset,
        PopupType.SoulUnitReset,
        PopupType.SQ_SOUL_0,
        PopupType.SQ_SOUL_1,
        PopupType.ShortGacha_A,
        PopupType.ShortGacha_B,
        PopupType.WeaponInitUI,
        PopupType.DownloadPopup,
        PopupType.AccountMappingWarningUI,
        PopupType.MaxLevelSkillWarning,
        PopupType.EventShopConfirmUI,
        PopupType.Chat,
        PopupType.MacroFailMessage,
        PopupType.FriendInfoSimplePopup,
        PopupType.UnitDiscussionUI,
        PopupType.TutorialCompleteMessage,
        PopupType.ChatReportPopup,
        PopupType.RingOptionInfoUI,
    };

    /// <summary>
    /// カットシーンとして生成する種類
    /// </summary>
    private static readonly HashSet<PopupType> CutsceneTypes = new HashSet<PopupType>
    {
        PopupType.SQ_PROMOTION,
        PopupType.SQ_CREDIT,
        PopupType.SQ_HERO_GACHA,
        PopupType.SQ_HERO_GACHA_A,
        PopupType.SQ_HERO_GACHA_A1,
        PopupType.SQ_HERO_GACHA_B,
        PopupType.SQ_HERO_GACHA_B1,
        PopupType.SQ_WEAPON_GACHA_03,
        PopupType.SQ_WEAPON_GACHA_01,
        PopupType.SQ_WEAPON_GACHA_04,
        PopupType.SQ_00,
        PopupType.SQ_HERO_SELL_A,
        PopupType.SQ_HERO_SELL_B,
        PopupType.SQ_HERO_SELL_C,
        PopupType.SQ_WEAPONUPGRADE_1,
        PopupType.SQ_WEAPONUPGRADE_2,
        PopupType.SQ_WEAPONUPGRADE_3,
        PopupType.SQ_WEAPONUPGRADE_4,
        PopupType.SQ_WEAPONUPGRADE_5,
    };

    /// <summary>
    /// 種類ごとのリソース名（UI/以下）
    /// </summary>
    private static readonly Dictionary<PopupType, string> ResourceNames = new Dictionary<PopupType, string>
    {
        { PopupType.AttendanceManagerUI, "Attendance/AttendanceManagerUI" },
        { PopupType.AttendanceUIReturnUser, "Attendance/AttendanceUIReturnUser" },
        { PopupType.AttendanceUINewUser, "Attendance/AttendanceUINewUser" },
        { PopupType.AttendanceEventUI, "Attendance/AttendanceEventUI" },
        { PopupType.Party, "Party/Party" },
        { PopupType.CouponUI, "Common/CouponUI" },
        { PopupType.LevelUp, "LevelUp" },
        { PopupType.CommonMessage, "Common/messageBoxUI" },
        { PopupType.IncreaseInventory, "Common/PopIncreaseInventory" },
        { PopupType.CommonMessage_Scroll, "Common/MessageScrollBoxUI" },
        { PopupType.ShotLoading, "ShotLoading" },
        { PopupType.Shop, "Shop" },
        { PopupType.ShopConfirm, "Shop/ShopConfirmUI" },
        { PopupType.ShopGetConfirm, "Shop/ShopGetConfirmUI" },
        { PopupType.ShopCostumeConfirm, "Shop/ShopCostumeConfirmUI" },
        { PopupType.UnitGachaConfirmUI, "Shop/GachaGetConfirmUI" },
        { PopupType.WeaponGachaGetConfirmUI, "Shop/WeaponGachaGetConfirmUI" },
        { PopupType.ItemGachaGetConfirmUI, "Shop/ItemGachaGetConfirmUI" },
        { PopupType.HeroSelectUI, "Point/HeroSelectUI" },
        { PopupType.WeaponSelectUI, "Point/WeaponSelectUI" },
        { PopupType.ConseqMaxLimitUI, "Common/ConsecMaxHero" },
        { PopupType.SisterRewardConfirmUI, "Common/SisterRewardConfirmUI" },
        { PopupType.SisterLockConfirmUI, "Common/SisterLockConfirmUI" },
        { PopupType.Setting, "DetailSetting" },
        { PopupType.Credits, "Credits" },
        { PopupType.Tutorial, "Tutorial" },
        { PopupType.StageSelect, "StageSelectUI" },
        { PopupType.Login, "Common/LoginUI" },
        { PopupType.Login_Single, "Common/LoginUI_Single" },
        { PopupType.FriendUnitInfo, "Party/UnitDetail" },
        { PopupType.UnitInfo, "Party/UnitDetail" },
        { PopupType.WeaponChange, "Party/WeaponChange" },
        { PopupType.ImageNotice, "Common/ImageNoticeBoxUI" },
        { PopupType.UnitTraining, "UnitTrainingUI" },
        { PopupType.TrainConfirmUI, "UnitTraining/TrainConfirmUI" },
        { PopupType.UnitUpgradeUI, "UnitUpgradeUI" },
        { PopupType.UnitUpgradeConfirmUI, "UnitUpgrade/UnitUpgradeConfirmUI" },
        { PopupType.UnitUpgradeRewardSkillUI, "UnitUpgrade/UnitUpgradeRewardSkillUI" },
        { PopupType.UnitUpgradeRewardSkillUI_AdvanceSkill, "UnitUpgrade/UnitUpgradeRewardSkillUI" },
        { PopupType.UnitSellUI, "UnitSellUI" },
        { PopupType.reviewUI, "reviewUI" },
        { PopupType.RewardConfirmUI, "Common/RewardConfirmUI" },
        { PopupType.WeaponManageUI, "WeaponManage/WeaponManageUI" },
        { PopupType.WeaponSellUI, "WeaponManage/WeaponSellUI" },
        { PopupType.CollectionUI, "CollectionUI" },
        { PopupType.WeaponCollectionUI, "WeaponCollection/WeaponCollectionUI" },
        { PopupType.IllustCollectionUI, "IllustCollection/IllustCollection" },
        { PopupType.CollectionDetailUI, "Collection/CollectionDetail" },
        { PopupType.SisterRoom, "SisterRoom/Sister" },
        { PopupType.Dialogue, "Dialogue/DialogueManager" },
        { PopupType.Chat, "Chat/Chat" },
        { PopupType.PvPUI, "PvP" },
        { PopupType.PvPRankUI, "PvP/PvPRank" },
        { PopupType.PVPResult, "PVPResult/PVPResult" },
        { PopupType.PvPLeagueRise, "PVPResult/PvPLeagueRise" },
        { PopupType.DungeonMeta, "Dungeon/Dungeon" },
        { PopupType.DungeonSelect, "Dungeon/DungeonSelectUI" },
        { PopupType.DungeonResultConfirmUI, "Dungeon/DungeonResultConfirmUI" },
        { PopupType.Rune, "RuneUI/Rune" },
        { PopupType.Quest, "Quest" },
        { PopupType.MetaTutorialEventBox, "Tutorial/MetaTutorialEventBox" },
        { PopupType.LearnRune, "RuneUI/LearnRune" },
        { PopupType.RemodelInfoUI, "WeaponManage/RemodelInfoUI" },
        { PopupType.RemodelUI, "WeaponManage/RemodelUI" },
        { PopupType.SimpleInputPopup, "WeaponManage/SimpleInputPopup" },
        { PopupType.HonorEarnHelpUI, "Common/HonorEarnHelpUI" },
        { PopupType.CharacterEarnHelpUI, "Collection/CharacterEarnHelpUI" },
        { PopupType.CollectionHTGManager, "Collection/CollectionHTG" },
        { PopupType.WeaponEarnHelpUI, "WeaponCollection/WeaponEarnHelpUI" },
        { PopupType.WeaponLegendEarnHelpUI, "WeaponCollection/WeaponLegendEarnHelpUI" },
        { PopupType.WeaponCollectionHTG, "WeaponCollection/WeaponCollectionHTG" },
        { PopupType.Raid, "Raid/RaidUI" },
        { PopupType.RaidRoom, "Raid/RaidRoomSelect" },
        { PopupType.Friend, "FriendUI" },
        { PopupType.FriendLobby, "Friend/FriendLobby" },
        { PopupType.FriendParty, "Party/FriendParty" },
        { PopupType.FriendInfoSimplePopup, "Friend/FriendInfoSimplePopup" },
        { PopupType.MailUI, "MailUI/MailUI" },
        { PopupType.RandomBoxOpenAni, "MailUI/RandomBoxOpenAni" },
        { PopupType.RandomLootcrateBoxOpenAni, "MailUI/RandomLootcrateBoxOpenAni" },
        { PopupType.MailConfirmUI, "MailUI/MailConfirmUI" },
        { PopupType.Gipsy, "Gipsy/Gipsy" },
        { PopupType.GipsyConfirmUI, "Gipsy/GipsyConfirmUI" },
        { PopupType.AccountMappingSelectUI, "AccountMappingSelectUI" },
        { PopupType.AccountMappingWarningUI, "AccountMappingWarningUI" },
        { PopupType.LearnRuneConfirmUI, "RuneUI/LearnRuneConfirmUI" },
        { PopupType.Bakery, "Shop/Bakery" },
        { PopupType.BakeryConfim, "Shop/BakeryConfirmUI" },
        { PopupType.BakeryRewardConfirm, "Shop/BakeryRewardConfirmUI" },
        { PopupType.UserInfoUI, "UserInfoUI" },
        { PopupType.UserLevelupInfoUI, "UserLevelupInfoUI" },
        { PopupType.MaxLevelRewardUI, "Common/MaxLevelRewardUI" },
        { PopupType.PracticeStatUI, "Practice/PracticeStatUI" },
        { PopupType.PracticeSkillUI, "Practice/PracticeSkillUI" },
        { PopupType.PartySelectUI, "Party/PartySelectUI" },
        { PopupType.DungeonPartySelectUI, "Party/DungeonPartySelectUI" },
        { PopupType.SoulPartySelectUI, "Party/SoulPartySelectUI" },
        { PopupType.PvPWavesPartySelect, "Party/PvPWavesPartySelect" },
        { PopupType.SecretDungeonPartySelectUI, "Party/SecretDungeonPartySelectUI" },
        { PopupType.DungeonKeyPurchase, "Dungeon/DungeonKeyPurchase" },
        { PopupType.DungeonKeyPurchase2, "Dungeon/DungeonKeyPurchase2" },
        { PopupType.TopRankerPopup, "TopRanker/TopRankerPopup" },
        { PopupType.PvPEntrance, "PvP/PvPEnterance" },
        { PopupType.PvPEntranceWithoutSmash, "PvP/PvPEnteranceWithoutSmash" },
        { PopupType.PvPRoomSelect, "PvP/PvPRoomSelect" },
        { PopupType.RPvPUI, "PvP/PvPUI" },
        { PopupType.PvPWin10, "Common/PvPWinMax" },
        { PopupType.WeaponUpgrade, "WeaponManage/WeaponUpgrade" },
        { PopupType.WeaponUpgradeConfirmUI, "WeaponManage/WeaponUpgradeConfirmUI" },
        { PopupType.WeaponDismantle, "WeaponManage/WeaponDismantle" },
        { PopupType.WeaponIronEarnHelpUI, "Common/WeaponIronEarnHelpUI" },
        { PopupType.WeaponCrystalEarnHelpUI, "Common/WeaponCrystalEarnHelpUI" },
        { PopupType.WeaponResetEarnHelpUI, "Common/WeaponResetEarnHelpUI" },
        { PopupType.SoulSelectUI, "Soul/SoulSelectUI" },
        { PopupType.SingleReward, "Common/SingleRewardPopup" },
        { PopupType.MultiReward, "Common/MultiRewardPopup" },
        { PopupType.MultiRewardWithMessage, "Common/MultiRewardWithMessage" },
        { PopupType.WeaponCollectionDetailUI, "WeaponCollection/WeaponCollectionDetailUI" },
        { PopupType.LoginUI_New, "Common/LoginUI_New" },
        { PopupType.AccountMappingConfirmUI, "Common/AccountMappingConfirmUI" },
        { PopupType.EpisodeSeasonSelectUI, "StageSelect/EpisodeSeasonSelectUI" },
        { PopupType.CutsceneCollectionUI, "CutsceneCollection/CutsceneCollectionUI" },
        { PopupType.STARTER_PACK1, "PackageCashPopup/STARTER_PACK1" },
        { PopupType.MEDIUM_PACK, "PackageCashPopup/MEDIUM_PACK" },
        { PopupType.FRUIT_PACK, "PackageCashPopup/FRUIT_PACK" },
        { PopupType.LIMITED_PACK1, "PackageCashPopup/LIMITED_PACK1" },
        { PopupType.CUSTOM_PACK, "PackageCashPopup/CUSTOM_PACK" },
        { PopupType.SoulReset, "Soul/SoulReset" },
        { PopupType.SoulUnitReset, "Soul/SoulUnitReset" },
        { PopupType.ConfirmWithPortrait, "Common/ConfirmWithPortrait" },
        { PopupType.ShortGacha_A, "Shop/ShortGacha_A" },
        { PopupType.ShortGacha_B, "Shop/ShortGacha_B" },
        { PopupType.WeaponInitUI, "WeaponManage/WeaponInitUI" },
        { PopupType.UnitDiscussionUI, "UnitDiscussion/UnitDiscussionUI" },
        { PopupType.DownloadPopup, "Utils/Download" },
        { PopupType.PromotionShopUI, "PromotionShop/PromotionShopUI" },
        { PopupType.EventChoiceShopUI, "EventShop/EventChoiceShopUI" },
        { PopupType.EventLinearShopUI, "EventShop/EventLinearShopUI" },
        { PopupType.EventShopConfirmUI, "EventShop/EventShopConfirmUI" },
        { PopupType.GameoverHelpUI, "Common/GameoverHelpUI" },
        { PopupType.WeaponOptionReset, "WeaponManage/WeaponOptionReset" },
        { PopupType.LevelUpRewardUI, "LevelUpReward/LevelUpRewardUI" },
        { PopupType.LevelUpRewardUI_Scroll, "LevelUpReward/LevelUpRewardUI_Scroll" },
        { PopupType.ContinueUI, "Dungeon/ContinueUI" },
        { PopupType.ShopConfirmBattleUI, "Dungeon/ShopConfirmBattleUI" },
        { PopupType.Library, "Library/Library" },
        { PopupType.HeroStory, "Library/HeroStory" },
        { PopupType.MineSaleEventUI, "Attendance/MineSaleEventUI" },
        { PopupType.VoiceDownload, "Etc/VoiceDownload" },
        { PopupType.IllustUIController, "IllustCollection/IllustUIController" },
        { PopupType.EpisodeBonusUI, "Common/EpisodeBonusUI" },
        { PopupType.NickNameChangeUI, "NickNameChangeUI" },
        { PopupType.NickNameConfirmUI, "NickNameConfirmUI" },
        { PopupType.MaxLevelSkillWarning, "Common/MaxLevelSkillWarning" },
        { PopupType.TWCardSelectUI, "ThreeWaves/TWCardSelectUI" },
        { PopupType.TWGuardianSelectUI, "ThreeWaves/TWGuardianSelectUI" },
        { PopupType.TWLobbyUI, "ThreeWaves/TWLobbyUI" },
        { PopupType.TWRewardUI, "ThreeWaves/TWRewardUI" },
        { PopupType.TWRoomSelectUI, "ThreeWaves/TWRoomSelect" },
        { PopupType.HeroGetPassive, "Common/HeroGetPassivePopup" },
        { PopupType.TransferCodeUI, "Common/TransferCodeUI" },
        { PopupType.TransferLoginUI, "Common/TransferLoginUI" },
        { PopupType.AccountTransferConfirmUI, "Common/AccountTransferConfirmUI" },
        { PopupType.UnitOverStatUI, "UnitOverStatUI/UnitOverStatUI" },
        { PopupType.SecretDungeonUI, "Dungeon/SecretDungeonUI" },
        { PopupType.SecretDungeonSelectUI, "Dungeon/SecretDungeonSelectUI" },
        { PopupType.MapEarnHelpUI, "Common/MapEarnHelpUI" },
        { PopupType.MacroUI, "Macro/Macro" },
        { PopupType.MacroFailMessage, "Macro/MacroMessageBoxUI" },
        { PopupType.TutorialCompleteMessage, "TutorialCompleteMessageBoxUI" },
        { PopupType.CostumeManageUI, "Costume/CostumeManageUI" },
        { PopupType.PointConfirmUI, "Point/PointConfirmUI" },
        { PopupType.PointEarnHelpUI, "Point/PointEarnHelpUI" },
        { PopupType.OptionSelectUI, "Point/OptionSelectUI" },
        { PopupType.QuestReview, "Quest/QuestReview" },
        { PopupType.OptionSelectConfirmUI, "Point/OptionSelectConfirmUI" },
        { PopupType.VIPUI, "VIP/VIPUI" },
        { PopupType.PresetEditorUI, "Party/PresetEditorUI" },
        { PopupType.PresetNameUI, "Party/PresetNameUI" },
        { PopupType.ChatReportPopup, "Chat/ChatReportPopup" },
        { PopupType.RingOptionInfoUI, "WeaponManage/RingOptionInfoUI" },
    };

    /// <summary>
    /// Lazily filled by Shared and cleared in OnDestroy, so a destroyed manager is replaced on the
    /// next access unless quitting has begun.
    /// </summary>
    private static PopupUIManager _shared = null;
    /// <summary>
    /// Set once in OnApplicationQuit and never cleared here. From then on Shared returns whatever
    /// _shared holds, which is null after OnDestroy, instead of creating a new GameObject during
    /// teardown.
    /// </summary>
    private static bool isSuttingDown = false;

    /// <summary>
    /// One instance per PopupType. Entries outlive ListPop with destroy, so a pooled value can be a
    /// destroyed object. Unity's overloaded == makes such an object compare equal to null, which
    /// the create methods check so they can re-instantiate it.
    /// </summary>
    private Dictionary<PopupType, Popup> _popupPool = new Dictionary<PopupType, Popup>();
    /// <summary>
    /// Shown popups in stacking order: index 0 is the bottom and the last entry is the top.
    /// ListPush keeps each popup in it at most once. SerializeField exposes the private list in the
    /// Inspector.
    /// </summary>
    [SerializeField]
    private List<Popup> _activeList = new List<Popup>();
    /// <summary>
    /// Popups hidden by ListPop with destroy false, kept so ReactivePopup can bring the latest one
    /// back. ListPush and the destroying paths remove entries again.
    /// </summary>
    [SerializeField]
    private List<Popup> _deactiveList = new List<Popup>();

    /// <summary>
    /// Callers must allow for null here after OnApplicationQuit has run.
    /// </summary>
    public static PopupUIManager Shared
    {
        get
        {
            if (_shared == null && !isSuttingDown)
            {
                // Builds a fresh host GameObject for the manager. The quit flag above keeps this
                // from happening while the application is shutting down, when other objects being
                // torn down could still read Shared.
                GameObject go = new GameObject("_PopupUIManager");
                KyExtension.Reset(go.transform);
                _shared = go.AddComponent<PopupUIManager>();
            }
            return _shared;
        }
    }

    private void OnDestroy()
    {
        _shared = null;
    }

    /// <summary>
    /// Returns the live dictionary itself, so changes made by callers act directly on the pool used
    /// by the create methods.
    /// </summary>
    public Dictionary<PopupType, Popup> PopupPool
    {
        get { return _popupPool; }
    }

    private List<Popup> ActiveList
    {
        get { return _activeList; }
    }

    private List<Popup> DeactiveList
    {
        get { return _deactiveList; }
    }

    /// <summary>
    /// Reads the type of the last active entry straight from its GameObject name. Unlike
    /// GetTopActivePopup it does not skip KIGNORE_LIST types. Returns PopupType.Unknown when
    /// nothing is active.
    /// </summary>
    public PopupType GetTopActivePopupType()
    {
        PopupType type = PopupType.Unknown;
        if (HasActivePopup)
        {
            type = ParseType(ActiveList[ActiveList.Count - 1]);
        }
        return type;
    }

    public bool HasActivePopup
    {
        get { return ActiveList.Count != 0; }
    }

    public bool HasFrontPopup
    {
        get
        {
            foreach (Popup popup in ActiveList)
            {
                if (popup.IsFront) { return true; }
            }
            return false;
        }
    }

    public int FrontPopupCount
    {
        get
        {
            int count = 0;
            foreach (Popup popup in ActiveList)
            {
                if (popup.IsFront) { count++; }
            }
            return count;
        }
    }

    public bool ExitButtonEnable { get; set; }

    /// <summary>
    /// Z for the topmost front popup: 3000 units past the main camera's near plane. With the camera
    /// at z -10 and a near plane of 0.3 this gives 2990.3; without a main camera it falls back to
    /// 5000.
    /// </summary>
    public float frontPos
    {
        get
        {
            if (Camera.main != null)
            {
                return Camera.main.transform.position.z + Camera.main.nearClipPlane + 3000f;
            }
            return 5000f;
        }
    }

    /// <summary>
    /// Asks the top popup to close itself through its own Exit, and refuses while ShotLoading is
    /// both enabled and active. Returns true once Exit has been called, whether or not the popup
    /// actually left ActiveList.
    /// </summary>
    public bool ExitPopup()
    {
        if (ActiveList.Count > 0)
        {
            if (ShotLoading.Shared.Enabled && ShotLoading.Shared.actived)
            {
                return false;
            }
            ActiveList[ActiveList.Count - 1].Exit();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same as ExitPopup but for any position in ActiveList, counted from the bottom so 0 is the
    /// oldest popup. It also refuses while LSAndroidPlugin.OnQuitPopup is set.
    /// </summary>
    public bool ExitPopup(int index)
    {
        if (ActiveList.Count > index)
        {
            if ((ShotLoading.Shared.Enabled && ShotLoading.Shared.actived) || LSAndroidPlugin.OnQuitPopup)
            {
                return false;
            }
            ActiveList[index].Exit();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides the top popup without calling its Exit and without destroying it: ListPop with destroy
    /// false takes it out of ActiveList and appends it to DeactiveList. Uses the same refusal
    /// conditions as ExitPopup(int).
    /// </summary>
    public bool DeactivePopup()
    {
        if (ActiveList.Count > 0)
        {
            if ((ShotLoading.Shared.Enabled && ShotLoading.Shared.actived) || LSAndroidPlugin.OnQuitPopup)
            {
                return false;
            }
            ListPop(ActiveList[ActiveList.Count - 1], false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks DeactiveList from index toward 0 and pushes back the first popup whose type is not in
    /// KIGNORE_LIST, keeping its stored front flag. Example: with DeactiveList [Party,
    /// CommonMessage], starting at 1 skips CommonMessage and reactivates Party, while CommonMessage
    /// stays in DeactiveList. Returns false once index drops below 0.
    /// </summary>
    private bool ReactivePopup(int index)
    {
        if (index >= 0 && DeactiveList.Count > index)
        {
            Popup popup = DeactiveList[index];
            PopupType type = ParseType(popup);
            if (KIGNORE_LIST.Contains(type))
            {
                return ReactivePopup(index - 1);
            }
            // ListPush removes the popup from DeactiveList, so the next call starts from the new
            // last entry.
            ListPush(popup, type, popup.IsFront);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reactivates the most recently hidden popup that is not in KIGNORE_LIST. With an empty list
    /// the index is -1 and it returns false.
    /// </summary>
    public bool ReactivePopup()
    {
        return ReactivePopup(DeactiveList.Count - 1);
    }

    /// <summary>
    /// Loops until ExitPopup returns false, which happens only when ActiveList is empty or
    /// ShotLoading is active. Each popup's Exit therefore has to remove it from ActiveList for the
    /// loop to end.
    /// </summary>
    public void AllExitPopup()
    {
        while (ExitPopup()) { }
    }

    /// <summary>
    /// Closes popups from the bottom up until only the top one is left, stopping early if
    /// ExitPopup(0) refuses, then restacks what remains. Like AllExitPopup, it depends on Exit
    /// shrinking ActiveList.
    /// </summary>
    public void AllExitPrevPopup()
    {
        while (ActiveList.Count > 1)
        {
            if (!ExitPopup(0)) { break; }
        }
        Reposition();
    }

    /// <summary>
    /// Each pass moves the current top to the end of DeactiveList. With ActiveList [A, B, C] this
    /// leaves DeactiveList [C, B, A], so a later ReactivePopup brings back A, the old bottom,
    /// first.
    /// </summary>
    public void DeactiveAllPopup()
    {
        while (DeactivePopup()) { }
    }

    private void OnApplicationQuit()
    {
        isSuttingDown = true;
    }

    /// <summary>
    /// Front placement is forced for ShotLoading, Credits, Tutorial and every type whose name
    /// contains SQ_, whatever the caller passes. The popup is taken from the pool or instantiated,
    /// then moved to the top of ActiveList and shown.
    /// </summary>
    public Popup CreatePopup(PopupType type, bool is_front = false)
    {
        is_front = IsOnlyFront(type) || is_front;
        Popup popup = Create(type, is_front);
        ListPush(popup, type, is_front);
        return popup;
    }

    /// <summary>
    /// Loads or reuses the pooled instance without adding it to ActiveList or calling Initialize. A
    /// later CreatePopup for the same type then finds it in the pool instead of loading the prefab.
    /// </summary>
    public Popup CachePopup(PopupType type, bool is_front = false)
    {
        is_front = IsOnlyFront(type) || is_front;
        return Create(type, is_front);
    }

    /// <summary>
    /// Accepts a type by its exact enum name, for example "SQ_00", and throws when the name is not
    /// a PopupType member. The prefab is loaded from the Cutscene/ path even if the type is not in
    /// CutsceneTypes, and the popup is always pushed into the front layer.
    /// </summary>
    public Popup CreateCutscenePopup(string typeName)
    {
        if (!Enum.IsDefined(typeof(PopupType), typeName))
        {
            throw new Exception("not defined popup type." + typeName);
        }
        PopupType type = (PopupType)Enum.Parse(typeof(PopupType), typeName);
        Popup popup = CreateCutscenePopup(type, true);
        ListPush(popup, type, true);
        return popup;
    }

    /// <summary>
    /// Picks the loader by type: CutsceneTypes members come from Cutscene/, types in ResourceNames
    /// come from UI/ plus the mapped path, and any other type yields null. Pooling is per type, not
    /// per path, so UnitInfo and FriendUnitInfo, both mapped to Party/UnitDetail, get two separate
    /// instances.
    /// </summary>
    private Popup Create(PopupType type, bool is_front = false)
    {
        Popup popup = null;
        string resourceName;
        if (CutsceneTypes.Contains(type))
        {
            popup = CreateCutscenePopup(type, is_front);
        }
        else if (ResourceNames.TryGetValue(type, out resourceName))
        {
            CreateAndPushPool(type, resourceName, out popup);
        }
        return popup;
    }

    /// <summary>
    /// Same pooling pattern as CreateAndPushPool, but the path is built from the enum name under
    /// Cutscene/ and loaded through LANDERA.Resources rather than UnityEngine.Resources.
    /// </summary>
    private Popup CreateCutscenePopup(PopupType type, bool is_front = false)
    {
        Popup popup;
        if (!_popupPool.TryGetValue(type, out popup))
        {
            popup = InstantiatePopup(LANDERA.Resources.Load(string.Format("Cutscene/{0}", type)));
            _popupPool.Add(type, popup);
        }
        // Covers a pooled entry whose object was destroyed by ListPop. Unity's null comparison is
        // true for destroyed objects, so a fresh copy replaces the dead reference in the pool.
        if (popup == null)
        {
            popup = InstantiatePopup(LANDERA.Resources.Load(string.Format("Cutscene/{0}", type)));
            _popupPool[type] = popup;
        }
        // ParseType reads the type back from this name. Without the rename, Instantiate leaves a
        // name ending in (Clone), which Enum.Parse rejects.
        popup.name = type.ToString();
        return popup;
    }

    /// <summary>
    /// Brings a popup to the top of ActiveList, shows it and places it on z. Example: with
    /// ActiveList [Shop, ShopConfirm], pushing Shop again returns at once, because ShopConfirm is
    /// in KIGNORE_LIST and Shop counts as the top. Shop stays under the confirm dialog and is not
    /// re-initialized.
    /// </summary>
    private void ListPush(Popup popup, PopupType type, bool is_front)
    {
        Popup top = GetTopActivePopup();
        if (top != null && top == popup)
        {
            return;
        }

        popup.IsFront = is_front;
        // A popup that is already visible is re-initialized, while one that was hidden is switched
        // on and gets OnReactive instead, so each push calls only one of the two hooks.
        if (popup.activeSelf)
        {
            popup.Initialize();
        }
        else
        {
            popup.SetActive(true);
            popup.OnReactive();
        }

        // Removing it from both lists first means re-pushing an existing popup moves it to the top
        // instead of listing it twice.
        if (ActiveList.Contains(popup)) { ActiveList.Remove(popup); }
        if (DeactiveList.Contains(popup)) { DeactiveList.Remove(popup); }

        // A front push skips the full Reposition: the new popup goes straight to frontPos and only
        // the existing front popups are shifted back.
        if (popup.IsFront || IsOnlyFront(type))
        {
            Vector3 cameraPos = Camera.main.transform.position;
            popup.transform.localPosition = new Vector3(cameraPos.x, cameraPos.y, frontPos);

            // Existing front popups are pushed back from the top down, starting one step behind
            // the newcomer. Example: with front popups B then D (D on top) and frontPos F, the new
            // popup sits at F, D moves to F + 2000 and B to F + 4000. This matches what Reposition
            // gives once the new popup is last.
            int step = 0;
            for (int i = ActiveList.Count - 1; i >= 0; i--)
            {
                if (ActiveList[i].IsFront)
                {
                    step++;
                    KyExtension.SetLocalZ(ActiveList[i].transform, frontPos - step * kPOPUP_INTERVAL_SIZE);
                }
            }
            ActiveList.Add(popup);
        }
        else
        {
            // Normal popups are appended and the whole stack is recomputed, which also re-places
            // the front layer.
            ActiveList.Add(popup);
            Reposition();
        }
    }

    /// <summary>
    /// Removes a popup from the display stack. With destroy true it is disposed and its GameObject
    /// destroyed, leaving a dead reference in _popupPool that the create methods replace on next
    /// use. With destroy false it is only hidden and queued at the end of DeactiveList, at most
    /// once.
    /// </summary>
    public void ListPop(Popup popup, bool destroy = true)
    {
        // A destroyed popup compares equal to null under Unity's rules, so popping the same popup
        // again after a destroy returns here.
        if (popup == null || popup.gameObject == null)
        {
            return;
        }
        if (popup.activeSelf)
        {
            popup.SetActive(false);
        }
        if (ActiveList.Contains(popup))
        {
            ActiveList.Remove(popup);
        }
        // Restacks right after the removal so the remaining popups close the gap this one leaves.
        Reposition();

        if (destroy)
        {
            if (DeactiveList.Contains(popup))
            {
                DeactiveList.Remove(popup);
            }
            popup.Dispose();
            // DestroyImmediate removes the object within this call rather than at the end of the
            // frame, so a Create later in the same frame already sees a destroyed pool entry and
            // instantiates a new one.
            DestroyImmediate(popup.gameObject);
        }
        else if (!DeactiveList.Contains(popup))
        {
            DeactiveList.Add(popup);
        }
    }

    /// <summary>
    /// Takes a popup off screen and out of both lists and calls Dispose, but keeps the GameObject
    /// in _popupPool. The next CreatePopup for its type reuses that object and, since it is
    /// inactive, switches it on through OnReactive.
    /// </summary>
    public void ListPopOnCache(Popup popup)
    {
        if (popup == null || popup.gameObject == null)
        {
            return;
        }
        if (popup.activeSelf)
        {
            popup.SetActive(false);
        }
        if (ActiveList.Contains(popup))
        {
            ActiveList.Remove(popup);
        }
        Reposition();
        if (DeactiveList.Contains(popup))
        {
            DeactiveList.Remove(popup);
        }
        popup.Dispose();
    }

    /// <summary>
    /// Top of ActiveList ignoring KIGNORE_LIST types. Returns null when nothing is active or every
    /// active popup is of an ignored type.
    /// </summary>
    private Popup GetTopActivePopup()
    {
        if (ActiveList.Count > 0)
        {
            return GetTopActivePopup(ActiveList.Count - 1);
        }
        return null;
    }

    /// <summary>
    /// Recurses downward one index at a time past ignored types; reaching index -1 ends the search
    /// with null.
    /// </summary>
    private Popup GetTopActivePopup(int index)
    {
        if (index >= 0 && ActiveList.Count > index)
        {
            Popup popup = ActiveList[index];
            if (KIGNORE_LIST.Contains(ParseType(popup)))
            {
                return GetTopActivePopup(index - 1);
            }
            return popup;
        }
        return null;
    }

    /// <summary>
    /// Hands back the pooled instance for the type. It instantiates UI/ plus resourceName when the
    /// pool has no entry yet, or when the entry's object has been destroyed.
    /// </summary>
    private void CreateAndPushPool(PopupType type, string resourceName, out Popup popup)
    {
        if (!_popupPool.TryGetValue(type, out popup))
        {
            popup = InstantiatePopup(Resources.Load(string.Format("UI/{0}", resourceName)));
            _popupPool.Add(type, popup);
        }
        if (popup == null)
        {
            popup = InstantiatePopup(Resources.Load(string.Format("UI/{0}", resourceName)));
            _popupPool[type] = popup;
        }
        // Renamed on every call, reused instances included, so ParseType always sees the enum
        // name.
        popup.name = type.ToString();
    }

    /// <summary>
    /// Instantiates the prefab and requires a Popup component on its root GameObject, throwing
    /// otherwise. GetComponent does not search children, so a Popup placed only on a child is not
    /// found.
    /// </summary>
    private static Popup InstantiatePopup(UnityEngine.Object prefab)
    {
        GameObject go = Instantiate(prefab) as GameObject;
        Popup popup = go.GetComponent<Popup>();
        if (popup == null)
        {
            throw new Exception("Root is no popup.");
        }
        return popup;
    }

    /// <summary>
    /// Requires the GameObject name to be exactly an enum member name, as set by the create
    /// methods; a renamed popup makes Enum.Parse throw.
    /// </summary>
    private static PopupType ParseType(Popup popup)
    {
        return (PopupType)Enum.Parse(typeof(PopupType), popup.name);
    }

    /// <summary>
    /// Rebuilds all positions from ActiveList order at the camera's x and y. Example: with
    /// ActiveList [A, B(front), C, D(front)] and frontPos F, A goes to z -2000 and C to -4000,
    /// counted from the bottom. D goes to F and B to F + 2000, counted from the top.
    /// </summary>
    private void Reposition()
    {
        Vector3 cameraPos = Camera.main.transform.position;
        int count = ActiveList.Count;

        int step = 0;
        for (int i = 0; i < count; i++)
        {
            Popup popup = ActiveList[i];
            if (popup != null && !popup.IsFront)
            {
                step++;
                popup.transform.position = new Vector3(cameraPos.x, cameraPos.y, step * kPOPUP_INTERVAL_SIZE);
            }
        }

        step = 0;
        for (int i = count - 1; i >= 0; i--)
        {
            Popup popup = ActiveList[i];
            if (popup != null && popup.IsFront)
            {
                popup.transform.position = new Vector3(cameraPos.x, cameraPos.y, frontPos - step * kPOPUP_INTERVAL_SIZE);
                step++;
            }
        }
    }

    /// <summary>
    /// Forced-front types are ShotLoading, Credits and Tutorial, plus, by a substring test, every
    /// type whose name contains SQ_. That covers all of CutsceneTypes and also SQ_SOUL_0 and
    /// SQ_SOUL_1.
    /// </summary>
    private bool IsOnlyFront(PopupType type)
    {
        return type == PopupType.ShotLoading
            || type == PopupType.Credits
            || type == PopupType.Tutorial
            || type.ToString().Contains("SQ_");
    }
}
