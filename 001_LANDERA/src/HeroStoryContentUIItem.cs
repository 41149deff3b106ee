/*
 * Fills one row of a hero-story list from a HeroStoryContentDefinition and handles claiming its
 * reward. Init writes the row number, the localized description, the condition slots and a reward
 * icon with optional amount text. It then calls Refresh, which sets the lock, bookmark, badge and
 * background from the definition's complete, reward and done flags. Tapping plays the cutscene in
 * a popup, and when it finishes with a reward still pending, RequestReward asks the server for it.
 * A well-formed reply opens a ConfirmWithPortrait dialog through ConfirmReward, after which
 * OnConfirm fires once and is cleared.
 */
using UnityEngine;
using System;
using System.Collections;

public class HeroStoryContentUIItem : MonoBehaviour
{
    /// <summary>
    /// Text box styles given to the reward text in Init: _21_22 for types that show no amount,
    /// _21_05 for GOLD and HONOR, _21_11 for JEWEL and _21_21 for HEART.
    /// </summary>
    [SerializeField]
    tk2dTextBoxStyleData _21_11;
    [SerializeField]
    tk2dTextBoxStyleData _21_05;
    [SerializeField]
    tk2dTextBoxStyleData _21_22;
    [SerializeField]
    tk2dTextBoxStyleData _21_21;

    [SerializeField]
    tk2dTextMesh _textTitle = null;
    [SerializeField]
    tk2dTextMesh _textDesc = null;
    [SerializeField]
    tk2dSprite _sprUpdate = null;
    [SerializeField]
    tk2dSlicedSprite _sprBookmark = null;
    [SerializeField]
    tk2dSprite _sprReward = null;
    [SerializeField]
    tk2dTextMesh _textReward = null;
    [SerializeField]
    tk2dSlicedSprite _sprBG = null;

    [SerializeField]
    GameObject _btnLock = null;
    [SerializeField]
    GameObject _btnUnlock = null;
    [SerializeField]
    GameObject _clear = null;
    [SerializeField]
    GameObject _already = null;

    /// <summary>
    /// Fixed set of condition slots that Init and Refresh fill in order from the definition's
    /// condition list.
    /// </summary>
    [SerializeField]
    HeroStoryUnlockUIItem[] _conditions = null;

    /// <summary>
    /// Assigned only by Init, so it stays null until Init receives a non-null definition. Refresh
    /// and the reward methods read it without a check and must run after such an Init.
    /// </summary>
    public HeroStoryContentDefinition Def { get; private set; }

    /// <summary>
    /// index is shown as the title text; the controller passes a 1-based position, so the third row
    /// reads 3. A null def returns before anything changes, leaving any earlier Def and display in
    /// place.
    /// </summary>
    public void Init(HeroStoryContentDefinition def, int index)
    {
        if (def == null)
        {
            return;
        }

        Def = def;

        _textTitle.text = index.ToString();
        _textDesc.text = TextLocaleDefinition.GetCurrentLocaleText(Def.CutsceneName);

        var conditions = Def.GetConditionList();

        // Slots beyond the list's length get null. For example, three slots and two conditions
        // give Init(c0), Init(c1), Init(null).
        for (int i = 0; i < _conditions.Length; ++i)
        {
            if (conditions.Count > i)
                _conditions[i].Init(conditions[i]);
            else
                _conditions[i].Init(null);
        }

        // For HERO, WEAPON and BREAD the text is cleared so only the icon shows, while
        // currency-like types show Def.RewardValue. Any other type leaves the sprite, style and
        // text as they were set earlier on this row.
        switch (Def.RewardType)
        {
            case EREWARD_TYPE.HERO:
                _sprReward.SetSprite("ui_icon_soldier_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_22;
                _textReward.text = string.Empty;
                break;
            case EREWARD_TYPE.WEAPON:
                _sprReward.SetSprite("ui_icon_weapon_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_22;
                _textReward.text = string.Empty;
                break;
            case EREWARD_TYPE.BREAD:
                _sprReward.SetSprite("ui_icon_soldier_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_22;
                _textReward.text = string.Empty;
                break;
            case EREWARD_TYPE.GOLD:
                _sprReward.SetSprite("ui_icon_coin_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_05;
                _textReward.text = Def.RewardValue;
                break;
            case EREWARD_TYPE.HONOR:
                _sprReward.SetSprite("ui_icon_fame_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_05;
                _textReward.text = Def.RewardValue;
                break;
            case EREWARD_TYPE.JEWEL:
                _sprReward.SetSprite("ui_icon_crystal_01");
                _textReward.GetComponent<tk2dTextBoxHelper>().StyleData = _21_11;
                _textReward.text = Def.RewardValue;
                break;
            case EREWARD_TYPE.HEART:
                _sprReward.SetSprite("ui_icon_heart_01");
				_textReward.GetComponent<tk2dTextBoxHelper> ().StyleData = _21_21;
                _textReward.text = Def.RewardValue;
                break;
            default:
                break;
        }

		// Commit applies the new text immediately, so the text renderer's bounds measured on the
		// next line match it.
		_textReward.Commit();
		// The offset is the sum of both renderers' bounds widths. For example, with the text
		// anchor at x 100, text 40 wide and icon 30 wide, the icon goes to x 30. Empty text adds
		// nothing, leaving only the icon width.
		float removeValue = _textReward.renderer.bounds.size.x + _sprReward.renderer.bounds.size.x;

		_sprReward.transform.localPosition = new Vector3 (_textReward.transform.localPosition.x - removeValue, _sprReward.transform.localPosition.y, _sprReward.transform.localPosition.z);
        // Refresh sets the state-dependent parts so the row is complete after Init.
        Refresh();
    }

    /// <summary>
    /// Re-reads every flag from Def on each call, so the controller can call it again whenever the
    /// popup becomes active. It also re-initializes the condition slots the same way Init does.
    /// </summary>
    public void Refresh()
    {
        bool isComplete = Def.IsComplete();
        bool hasReward = Def.HasReward();
        bool done = Def.IsDone();

        // Reports this story's key to LocalNewController as old for HeroStory whenever it is
        // complete or has a pending reward. This runs on every Refresh, so the same key is passed
        // again on later calls.
        if (isComplete || hasReward)
            LocalNewController.Shared.AddOldList(LocalNewController.NewType.HeroStory, Def.GetDefinitionKeyName());

        // Exactly one of the lock and unlock buttons is active, chosen by IsComplete.
        _btnLock.SetActive(!isComplete);
        _btnUnlock.SetActive(isComplete);

        _sprBookmark.SetSprite(isComplete ? _kCOMPLETE_ICON : _kNOT_COMPLETE_ICON);
        _sprUpdate.gameObject.SetActive(hasReward);

        // Both objects follow IsDone together.
        _clear.SetActive(done);
        _already.SetActive(done);

        _sprBG.SetSprite(isComplete ? "ui_color_01_05" : "ui_color_01_04");

        var conditions = Def.GetConditionList();

        for (int i = 0; i < _conditions.Length; ++i)
        {
            if (conditions.Count > i)
                _conditions[i].Init(conditions[i]);
            else
                _conditions[i].Init(null);
        }
    }

    /// <summary>
    /// Reached through a tk2d UI event and ignored before Init. The reward check happens in the
    /// finish callback, so it sees HasReward as it is after the cutscene, not before.
    /// </summary>
    public void tk2dEvent_PlayCutscene()
    {
        if (Def == null)
        {
            return;
        }

        var fc = PopupUIManager.Shared.CreateCutscenePopup(Def.CutsceneID).GetComponent<CutsceneFlowController>();
        // The callback is attached before Play so it is already in place for the finish.
        fc.OnFinished = () =>
        {
            if (Def.HasReward())
                RequestReward();
        };

        fc.Play();
    }

    /// <summary>
    /// Sends the story key, added to the player-id parameters, as request story_success. The reply
    /// must succeed and hold a story_success table containing both reward_type and reward_value.
    /// Enum.IsDefined on a string is case-sensitive, so a type that is not an exact EREWARD_TYPE
    /// member name is dropped and no dialog opens.
    /// </summary>
    void RequestReward()
    {
        Hashtable param = NetHelper.PlayerIdParam;
        // Hashtable.Add throws if storyid is already present, so this expects PlayerIdParam to
        // return a table without that key.
        param.Add("storyid", Def.GetDefinitionKeyName());

        NetCommunicator.NewRequest(_kSTORY_SUCCESS, param, _kSTORY_SUCCESS, null, (res) =>
            {
                if (res.IsSucceed && res.JsonHash.ContainsKey(_kSTORY_SUCCESS))
                {
                    Hashtable success = res.JsonHash[_kSTORY_SUCCESS] as Hashtable;

                    if (success.ContainsKey(_kREWARD_TYPE) && success.ContainsKey(_kREWARD_VALUE))
                    {
                        string type = Convert.ToString(success[_kREWARD_TYPE]);
                        string value = Convert.ToString(success[_kREWARD_VALUE]);

                        if (Enum.IsDefined(typeof(EREWARD_TYPE), type))
                        {
                            EREWARD_TYPE t = (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), type);
                            ConfirmReward(t, value);
                        }

                    }
                }
            }).Call();

		// Runs right after Call returns, independent of what the reply later reports.
		PlayerDataTracker.Shared.UpdatePlayerTrackingList (PlayerTrackingType.STORY_CLEAR);
    }

    /// <summary>
    /// One-shot hook: ConfirmReward invokes it after filling the dialog and then sets it to null,
    /// so one handler fires for at most one reward.
    /// </summary>
    public VoidDelegate OnConfirm { get; set; }

    /// <summary>
    /// Creates the popup first, then fills it per type. Currency-like types get a fixed icon and a
    /// result line naming the currency. HERO and WEAPON treat value as a definition key and show
    /// that unit or weapon with its grade as stars. BREAD leaves the dialog as created, and any
    /// unlisted type closes it with Exit. OnConfirm runs afterwards in every case.
    /// </summary>
    private void ConfirmReward(EREWARD_TYPE type, string value)
    {
        ConfirmWithPortrait dialog = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, false).GetComponent<ConfirmWithPortrait>();

        switch (type)
        {
            case EREWARD_TYPE.GOLD:
                dialog
                .SetIcon("ui_item_gold_e")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOLD")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.HEART:
                dialog
                .SetIcon("ui_item_heart_d")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEART")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.JEWEL:
                dialog
                .SetIcon("ui_item_jewel_e")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_JEWEL")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.HONOR:
                dialog
                .SetIcon("ui_item_common_fame_01")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.DUNGEONKEY:
                dialog
                .SetIcon("ui_item_common_key_01")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEONKEY")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.TICKET:
                dialog
                .SetIcon("ui_item_common_ticket_01")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_TICKET")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.POWDER:
                dialog
                .SetIcon("ui_icon_crystal_b_01")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.PIECE:
                dialog
                .SetIcon("ui_icon_crystal_b_02")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.CRYSTAL:
                dialog
                .SetIcon("ui_icon_crystal_b_03")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.IRON:
                dialog
                .SetIcon("ui_icon_iron_01")
                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HEROSTORY_REWARD_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON")))
                .SetStar(0)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.HERO:
                // value must be a key that LocalDatabase holds for BattleUnitDefinition, because
                // unitDef's character fields are read next.
                var unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(value);
                dialog.SetUnit(unitDef);
                dialog.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_GET_DESC"), TextLocaleDefinition.GetCurrentLocaleText(unitDef.character.name)))
                .SetStar(unitDef.character.grade)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.WEAPON:
                var ownedWeaponDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(value);
                // The weapon image is drawn into the dialog's icon at the icon's current position,
                // which is why this case calls EtcUtils.SetWeapon instead of SetIcon.
                EtcUtils.SetWeapon(dialog.Icon, ownedWeaponDef.weaponDefinition, dialog.Icon.transform.localPosition);

                dialog.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_REWARD"))
                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC"))
                .SetName(string.Empty)
                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_GET_DESC"), TextLocaleDefinition.GetCurrentLocaleText(ownedWeaponDef.weaponDefinition.name)))
                .SetStar(ownedWeaponDef.weaponDefinition.grade)
                .SetDialogue("DIALOGUES_HEROSTORY_REWARD");
                break;
            case EREWARD_TYPE.BREAD:
                break;
            default:
                dialog.Exit ();
                break;
        }

        if (OnConfirm != null)
        {
            OnConfirm();
            OnConfirm = null;
        }
    }

    /// <summary>
    /// Registers this row with the tutorial target finder under kTUTORIAL_TARGET. The controller
    /// calls it for the first row with a pending reward.
    /// </summary>
    public void SetToTarget()
    {
		_stf.Key = kTUTORIAL_TARGET;
        _stf.Add();
    }

    #region related tutorial
    public const string kTUTORIAL_TARGET = "hero.story.content.tutorial.target";

    [SerializeField]
    SimpleTargetFinder _stf;

    #endregion

    /// <summary>
    /// Bookmark sprites that Refresh chooses between by IsComplete.
    /// </summary>
    const string _kCOMPLETE_ICON = "ui_icon_bookmark_01_01";
    const string _kNOT_COMPLETE_ICON = "ui_icon_bookmark_01_02";

    /// <summary>
    /// Serves as the request name, the response name passed to NewRequest, and the key of the
    /// reply's reward table.
    /// </summary>
    const string _kSTORY_SUCCESS = "story_success";
    const string _kREWARD_TYPE = "reward_type";
    const string _kREWARD_VALUE = "reward_value";
}
