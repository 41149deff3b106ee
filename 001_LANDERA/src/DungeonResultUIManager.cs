/*
 * Runs the dungeon battle result screen. Start hooks BattleController state changes; on RESULT it
 * shows itself under the main camera, loads BattleResultData, fills the unit panels, resets the
 * labels via Init and starts Co_ResultEffect. That coroutine steps through phases tracked in
 * effectState: a placeholder reward, the typed stage name with gold and event counters, the unit
 * experience bars, then a success or fail burst whose callback writes the final reward, and
 * finally UnlockBtn, which sets button locks and chains popups that wait on onpop. Background
 * clicks fast-forward a phase; buttons leave for the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MATSDK;
using UnityEngine;

public class DungeonResultUIManager : MonoBehaviour
{
    /// <summary>
    /// Decides what a background click does in BGClickEvent: Skip forwards to SkipEffect,
    /// WaitButtenEvent ignores the click. Init puts the screen back into Skip each time a result is
    /// shown.
    /// </summary>
    public enum BGClickEventState
    {
        Skip,
        WaitButtenEvent
    }

    /// <summary>
    /// Current phase of the result sequence. Co_ResultEffect polls it to know when a phase has
    /// ended, the phase coroutines set it to Wait when they finish, and SkipEffect reads it to
    /// choose what to fast-forward before setting it to Wait itself.
    /// </summary>
    private enum ResultEffectState
    {
        TopInfo,
        UnitExpIncrease,
        OpenChest,
        Wait,
    }

    /// <summary>
    /// Reading IsSkip consumes the flag: the getter returns the stored value and resets it to
    /// false, so two reads in a row after a set to true give true and then false. Assigning to the
    /// public field directly skips nothing in this class.
    /// </summary>
    public bool IsSkip { get { var temp = isSkip; isSkip = false; return temp; } set { isSkip = value; } }
    public bool isSkip = false;

    public tk2dTextMesh txtTitle;

    public tk2dTextMesh txtStageName;
    public tk2dTextMesh txtStageState;

    public tk2dTextMesh txtEarnGold;
    public tk2dTextMesh txtEarnGoldValue;
    public tk2dTextMesh txtGetReward;
    public tk2dTextMesh txtEarnEvent;
    public tk2dTextMesh txtEarnEventValue;

    /// <summary>
    /// On failure its StyleData is swapped to failStyleData before the fail text is written, both
    /// in Co_TopInfo and in SkipEffect.
    /// </summary>
    public tk2dTextBoxHelper stageStateTxtHelper;
    public tk2dTextBoxStyleData failStyleData;


    /// <summary>
    /// Both arrows are placed by SetStageName so they bracket the stage name at equal distance from
    /// the centre.
    /// </summary>
    public Transform leftArrow;
    public Transform rightArrow;
    /// <summary>
    /// Shown only when SetHeartPoint receives a negative count, in place of the heart row.
    /// </summary>
    public GameObject bgArrow;
    /// <summary>
    /// BtnSetting decides which of these three buttons are active and where they sit; UnlockBtn
    /// only toggles each button's child named "Lock".
    /// </summary>
    public GameObject btnNextStage;
    public GameObject btnRestart;
    public GameObject btnLobby;
    /// <summary>
    /// Moved by SetEarnGold so the gold value keeps its right edge near STANDARD_GOLDPOS as the
    /// number grows; eventPos is moved the same way by SetEarnEvent around a fixed 308.
    /// </summary>
    public Transform goldPos;
    public Transform eventPos;

    /// <summary>
    /// Filled from BattleResultData.Get() when the battle reaches RESULT; every method that reads
    /// it assumes that transition has already happened on this instance.
    /// </summary>
    BattleResultData data;
    BGClickEventState clickEventState;
    ResultEffectState effectState;

    /// <summary>
    /// Start pairs these panels with HeroLevelupResults in reverse order, and Co_UnitGainExpEffect
    /// polls indices 0, 1 and 2 directly, so the array is expected to hold three entries.
    /// </summary>
    public ResultUnitInfo[] resultUnits = new ResultUnitInfo[3];

    /// <summary>
    /// Reveal effects: setting IsOn plays one, and its OnFinishBoom callback, assigned in
    /// Co_ResultEffect, writes the final reward through SetResultReward.
    /// </summary>
    [SerializeField]
    DungeonResult_SeccessFailObj _seccedEffect;
    [SerializeField]
    DungeonResult_SeccessFailObj _failEffect;

    //추가 작업
    [SerializeField]
    tk2dSprite _rewardImage;

    [SerializeField]
    tk2dTextMesh _rewardNum;

    [SerializeField]
    tk2dTextMesh _rewardNum2;

    [SerializeField]
    tk2dTextMesh _rewardNum_Randombox;

    [SerializeField]
    GameObject _nonReward;

    [SerializeField]
    StarSetting _star;

    [SerializeField]
    GameObject _goRewardArrow;

    [SerializeField]
    GameObject _goRewardArrow2;

    [SerializeField]
    GameObject _heartTitle;

    [SerializeField]
    GameObject _heartUpMark;

    [SerializeField]
    GameObject _rewardHeartParent;

    /// <summary>
    /// SetHeartPoint needs at least five entries here; with fewer, or none, it hides the whole
    /// heart group and returns.
    /// </summary>
    [SerializeField]
    tk2dSprite[] _rewardHearts;

    /// <summary>
    /// Hidden while Co_LoadImage waits for the event item texture, then shown with that texture.
    /// </summary>
    [SerializeField]
    tk2dSpriteFromTexture _sprEventItemImg;

    /// <summary>
    /// Experience multiplier marker; go_VipParent is the VIP marker. Both start hidden and
    /// Co_UnitGainExpEffect stacks whichever apply from y = 21 downward in steps of 39.
    /// </summary>
    [SerializeField]
    GameObject go_x2Parent;

    [SerializeField]
    GameObject go_VipParent;

    /// <summary>
    /// Update advances this scrolling text only while txtRewardName holds some text.
    /// </summary>
    [SerializeField]
    MovingText mvtxtRewardName;

    [SerializeField]
    tk2dTextMesh txtRewardName;

    /// <summary>
    /// Reused for a hero reward if already assigned; otherwise Co_ResultEffect creates a
    /// VillageUnit under _unitParent.
    /// </summary>
    [SerializeField]
    VillageUnit _unit;

    /// <summary>
    /// Parent for hero, weapon and bread reward visuals; _unitParentAtCenter receives the fruit,
    /// map, iron, powder, piece and crystal visuals.
    /// </summary>
    [SerializeField]
    Transform _unitParent;

    [SerializeField]
    Transform _unitParentAtCenter;

    /// <summary>
    /// Set by the first button handler that goes through; nothing in this class clears it, so the
    /// screen performs at most one navigation per instance.
    /// </summary>
    bool isClickedButton = false;

    /// <summary>
    /// Counts successful responses of the two dungeon requests fired together; the handlers open
    /// the dungeon popups when it reaches exactly 2. A failed request never increments it, so in
    /// that case the popups do not open.
    /// </summary>
    int resCount = 0;


    /// <summary>
    /// Gold value anchor x used by SetEarnGold; Init lowers it to -135 when the event counter is
    /// shown so both counters fit on one row.
    /// </summary>
    float STANDARD_GOLDPOS = 120f;

    /// <summary>
    /// Lets Co_CheckUserLevelUp do its work once per instance.
    /// </summary>
    bool isOnce = false;
    /// <summary>
    /// True when the last result reported at least one player level gained; cleared once the
    /// level-up popup is opened.
    /// </summary>
    bool isLevelup = false;
    /// <summary>
    /// Lets Co_CheckMaxLevelReward run its scan once per instance.
    /// </summary>
    bool isMaxLevelReward = false;

    /// <summary>
    /// Character keynames that already got a max-level popup, so a character listed twice in the
    /// results is shown only once.
    /// </summary>
    public List<string> maxlist = new List<string>();

    /// <summary>
    /// Popup handshake: set to true when a popup is opened, and the popup coroutines spin each
    /// frame until it is false again. The level-up and max-level popups receive this instance
    /// through dungeonResultUIManager; the auto-open message clears it in its confirm callback.
    /// </summary>
    public bool onpop = false;

    protected void Awake()
    {
    }

    /// <summary>
    /// The subscription lives on BattleController.Shared, so it still fires after this object
    /// deactivates itself at the end of Start; that is how the hidden screen comes back on RESULT.
    /// </summary>
    protected void Start()
    {
        // Both markers stay hidden until Co_UnitGainExpEffect decides whether each applies.
        go_x2Parent.SetActive(false);
        go_VipParent.SetActive(false);
        BattleController.Shared.OnChangedState += delegate (BattleController con, BattleController.State newstate, BattleController.State oldstate)
        {
            switch (newstate)
            {
                // Only the RESULT state is handled; every other state change is ignored.
                case BattleController.State.RESULT:
                    gameObject.SetActive(true);
                    // The screen is moved under the main camera and its local transform reset, so
                    // it follows the camera wherever the battle left it.
                    transform.parent = Camera.main.transform;
                    transform.Reset();
                    // Pushes the screen along the camera's local z by the near clip distance plus
                    // 10000 units.
                    transform.AddLocalZ(Camera.main.nearClipPlane + 10000f);
                    data = BattleResultData.Get();
                    // Restores normal time scale so the WaitForSeconds steps and the
                    // deltaTime-based counters below run at normal speed even if the battle
                    // changed it.
                    Time.timeScale = 1;

                    // The experience buff counts as active only while the current UTC time is
                    // before its expiry.
                    bool isExpBuff = DateTime.UtcNow < PlayerInfo.Shared.ExpBuffDateTime;

                    // Panel i gets result Length-1-i: with three panels, panel 0 shows result 2,
                    // panel 1 result 1 and panel 2 result 0, so HeroLevelupResults needs at least
                    // as many entries as there are panels.
                    for (int i = 0; i < resultUnits.Length; i++)
                        resultUnits[i].Init(data.HeroLevelupResults[resultUnits.Length - 1 - i], isExpBuff);

                    // With no player level-up data, isLevelup keeps its previous value, which is
                    // false on a fresh instance.
                    if (data.PlayerLevelupResultData != null)
                        isLevelup = (data.PlayerLevelupResultData.levelupCount > 0);

                    // Clears any skip request left from before so the new sequence starts from its
                    // first phase.
                    IsSkip = false;
                    // Init must come first: it clears the labels that Co_TopInfo appends to and
                    // sets the gold anchor that the counters use.
                    Init();
                    ResultEffect();
                    break;
            }
        };

        // Hidden until the battle reaches RESULT; _heartTitle is shown only for heart point
        // rewards.
        gameObject.SetActive(false);
        _heartTitle.SetActive(false);
    }

    /// <summary>
    /// Each unit panel is disposed when this screen is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var ri in resultUnits)
            ri.Dispose();
    }

    /// <summary>
    /// Resets every label and layout to the empty starting state, lays out the buttons, and sets up
    /// the optional event counter before the result sequence begins.
    /// </summary>
    public void Init()
    {
        clickEventState = BGClickEventState.Skip;

        txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_NAME");
        txtEarnGold.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETGOLD");
        txtGetReward.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETREWARD");

        txtStageName.text = string.Empty;
        txtStageState.text = string.Empty;

        //기본값 초기화
        _rewardNum.text = string.Empty;
        _rewardNum2.text = string.Empty;
        _rewardNum_Randombox.text = string.Empty;

        // Zero stars, centred, until SetResultReward sets the real grade for bread, weapon or hero
        // rewards.
        _star.SetStar(0, StarSetting.Anchor.Center);

        BtnSetting();

        // The event counter is shown only when an event item shop event is live now, the player
        // meets its level requirement, and the current chapter is one of the event's chapters.
        if (EventItemShopManager.Shared.CheckIsValidNowByUTCTime(DateTime.UtcNow)
            && PlayerInfo.Shared.Level >= EventItemShopManager.Shared.CurrEventItemInfo.RequiredLevel
            && EventItemShopManager.Shared.CurrEventItemInfo.EventChapter.Contains(DungeonSelectUI.chapterID))
        {
            txtEarnEvent.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EVENT_POINT_COLLECT_VALUE");
            txtEarnEvent.gameObject.SetActive(true);
            // Left-anchors the gold label and shifts it left so gold and event values share the
            // row.
            txtEarnGold.anchor = TextAnchor.MiddleLeft;
            txtEarnGold.Commit();
            txtEarnGold.gameObject.SetLocalX(-331f);
            // Changed before SetEarnGold(0) at the end of Init, so the first gold layout already
            // uses the narrower position.
            STANDARD_GOLDPOS = -135f;
            eventPos.gameObject.SetActive(true);
            // Started by name, so the event image loads in the background while the result
            // sequence runs.
            StartCoroutine("Co_LoadImage", _sprEventItemImg);
            SetEarnEvent(0);
        }

        // Lays out the zeroed gold value with whichever anchor position was chosen above.
        SetEarnGold(0);
    }

    /// <summary>
    /// Sets the stage name and moves the arrows to bracket it. The right edge of the text is
    /// bounds.extents.x + bounds.center.x; the left arrow goes 15 units beyond its mirror and the
    /// right arrow mirrors the left.
    /// </summary>
    public void SetStageName(string name)
    {
        txtStageName.text = name;

        var bounds = txtStageName.GetEstimatedMeshBoundsForString(txtStageName.text);

        // Example: extents.x 100 and center.x 0 give a right edge of 100, so the left arrow goes
        // to -115 and the right arrow to 115.
        leftArrow.SetLocalX(-(bounds.extents.x + bounds.center.x) - 15f);
        rightArrow.SetLocalX(-leftArrow.localPosition.x);
    }

    /// <summary>
    /// Shows n and right-aligns it: goldPos is set to STANDARD_GOLDPOS minus the text's right edge.
    /// Example: anchor 120 and a right edge of 30 put goldPos at 90, so a wider number moves it
    /// further left.
    /// </summary>
    public void SetEarnGold(int n)
    {
        txtEarnGoldValue.text = n.ToString();
        var bounds = txtEarnGoldValue.GetEstimatedMeshBoundsForString(txtEarnGoldValue.text);
        goldPos.SetLocalX(STANDARD_GOLDPOS - (bounds.extents.x + bounds.center.x));
    }

    /// <summary>
    /// Same layout as SetEarnGold but around a fixed anchor of 308 for the event chest count.
    /// </summary>
    public void SetEarnEvent(int n)
    {
        txtEarnEventValue.text = n.ToString();
        var bounds = txtEarnEventValue.GetEstimatedMeshBoundsForString(txtEarnEventValue.text);
        eventPos.SetLocalX(308f - (bounds.extents.x + bounds.center.x));
    }

    /// <summary>
    /// Fills n of five hearts. A negative n hides the heart group and shows bgArrow instead. The
    /// explosion VFX goes on the last filled heart, index n-1.
    /// </summary>
    void SetHeartPoint(int n, bool effect = false)
    {
        if (_rewardHearts == null || _rewardHearts.Length < 5)
        {
            _rewardHeartParent.SetActive(false);
            return;
        }

        _rewardHeartParent.SetActive(n >= 0);
        bgArrow.SetActive(n < 0);

        // Example: n = 3 fills hearts 0 to 2, leaves 3 and 4 empty and plays the VFX on heart 2; n
        // = 0 fills none and plays none; n above 5 fills all five and plays none because n-1 is
        // never reached.
        for (int i = 0; i < 5; i++)
        {
            _rewardHearts[i].SetSprite(i < n ? "ui_icon_heartpoint_01" : "ui_icon_heartpoint_02");
            if (i == n - 1)
            {
                VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2"), 1f, Vector2.zero, _rewardHearts[i].transform);
            }
        }
    }

    /// <summary>
    /// Shows the heart buff mark when on is true; does nothing if the mark is not assigned.
    /// </summary>
    void SetHeartPointBuff(bool on)
    {
        if (_heartUpMark != null)
        {
            _heartUpMark.SetActive(on);
        }
    }

    /// <summary>
    /// Started by reference rather than by name, so StopCoroutine with a string cannot stop this
    /// sequence.
    /// </summary>
    public void ResultEffect()
    {
        StartCoroutine(Co_ResultEffect());
    }

    /// <summary>
    /// Shows a placeholder icon for the coming reward before any effect plays, with no amounts. On
    /// success the category comes from DungeonResultData; on failure it comes from the stage
    /// definition. Types with nothing to show hide the image and show _nonReward.
    /// </summary>
    private void SetDefaultReward()
    {
        if (data.isSucceed)
        {
            //클리어 시
            var reward = DungeonResultData.Get();

            // Jewel and Gold share one placeholder sprite; SetResultReward later swaps in the
            // specific icon and amount.
            switch (reward.RewardType())
            {
                case DungeonResultData.EREWARD_TYPE.Jewel:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    _rewardImage.SetSprite("ui_item_gold_e_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Gold:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    _rewardImage.SetSprite("ui_item_gold_e_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Weapon:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_stage02_icon_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Hero:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_stage02_icon_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Bread:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_stage02_icon_03");
                    break;
                case DungeonResultData.EREWARD_TYPE.Honor:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_common_fame_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Map:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_common_map_03");
                    break;
                case DungeonResultData.EREWARD_TYPE.Fruit:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_common_fruitbasket_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Iron:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_icon_iron_b_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Powder:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Piece:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Crystal:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_03");
                    break;
                // The random box placeholder uses the table entry's Shadow sprite; if the table
                // has no entry for this box, the current sprite is left as is.
                case DungeonResultData.EREWARD_TYPE.RandomBox:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(reward.RandomBox))
                        _rewardImage.SetSprite(GlobalSettingData.Shared.RandomboxTable[reward.RandomBox].Shadow);
                    break;
                // Heart point rewards show the chapter's current heart count and the buff mark
                // right away, without waiting for the reveal.
                case DungeonResultData.EREWARD_TYPE.HeartPoint:
                    _star.gameObject.SetActive(false);
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_stage02_icon_01");
                    _heartTitle.SetActive(true);

                    // This local data is the player's record for the selected chapter and hides
                    // the BattleResultData field for the rest of this switch block.
                    var data = PlayerDungeonData.GetValue(DungeonSelectUI.chapterID);
                    SetHeartPoint(data.point, true);

                    // The buff mark is on while any remaining buff time is left.
                    var remainTimespan = PlayerInfo.Shared.PointBuffRemainTime();
                    SetHeartPointBuff(remainTimespan.TotalSeconds > 0);
                    break;
                // Covers None and any type not listed above. Even with no item reward, the heart
                // row is shown when the stage can drop points.
                default:
                    _star.gameObject.SetActive(false);
                    _rewardImage.gameObject.SetActive(false);
                    _nonReward.SetActive(true);
                    StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID);
                    if (PointDropData.GetIsPointDropable(stage.ChapterID, stage.ID))
                    {
                        var pdata = PlayerDungeonData.GetValue(DungeonSelectUI.chapterID);
                        SetHeartPoint(pdata.point);
                        SetHeartPointBuff(PlayerInfo.Shared.PointBuffRemainTime().TotalSeconds > 0);
                    }
                    break;
            }
        }
        else
        {
            //실패시
            StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID);

            // A failed run previews the first-clear reward when the chapter's recorded Priority
            // equals this stage's Priority; otherwise it previews the regular clear reward.
            if (PlayerDungeonData.GetValue(stage.ChapterID).Priority == stage.Priority)
            {
                switch (stage.FirstClearRewardType)
                {
                    case EREWARD_TYPE.GOLD:
                    case EREWARD_TYPE.JEWEL:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        _rewardImage.SetSprite("ui_item_gold_e_02");
                        break;
                    case EREWARD_TYPE.HERO:
                        _nonReward.SetActive(false);

                        _rewardImage.SetSprite("ui_stage02_icon_01");
                        break;
                    case EREWARD_TYPE.WEAPON:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_stage02_icon_02");
                        break;
                    case EREWARD_TYPE.BREAD:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_stage02_icon_03");
                        break;
                    case EREWARD_TYPE.HONOR:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_fame_02");
                        break;
                    case EREWARD_TYPE.MAP:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_map_03");
                        break;
                    case EREWARD_TYPE.ADDSTATITEM:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_fruitbasket_02");
                        break;
                    case EREWARD_TYPE.IRON:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_icon_iron_b_02");
                        break;
                    case EREWARD_TYPE.POWDER:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_01");
                        break;
                    case EREWARD_TYPE.PIECE:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_02");
                        break;
                    case EREWARD_TYPE.CRYSTAL:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_03");
                        break;
                    // Same random box rule as on success, keyed by the stage's first-clear value
                    // key.
                    case EREWARD_TYPE.RANDOMBOX:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(stage.FirstClearRewardValueKey))
                            _rewardImage.SetSprite(GlobalSettingData.Shared.RandomboxTable[stage.FirstClearRewardValueKey].Shadow);
                        break;
                    case EREWARD_TYPE.NONE:
                        _star.gameObject.SetActive(false);
                        _rewardImage.gameObject.SetActive(false);
                        _nonReward.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Same sprite choices as the first-clear branch, keyed by the regular clear
                // reward.
                switch (stage.ClearRewardType)
                {
                    case EREWARD_TYPE.GOLD:
                    case EREWARD_TYPE.JEWEL:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        _rewardImage.SetSprite("ui_item_gold_e_02");
                        break;
                    case EREWARD_TYPE.HERO:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_stage02_icon_01");
                        break;
                    case EREWARD_TYPE.WEAPON:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_stage02_icon_02");
                        break;
                    case EREWARD_TYPE.BREAD:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_stage02_icon_03");
                        break;
                    case EREWARD_TYPE.HONOR:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_fame_02");
                        break;
                    case EREWARD_TYPE.MAP:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_map_03");
                        break;
                    case EREWARD_TYPE.ADDSTATITEM:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_common_fruitbasket_02");
                        break;
                    case EREWARD_TYPE.IRON:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_icon_iron_b_02");
                        break;
                    case EREWARD_TYPE.POWDER:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_01");
                        break;
                    case EREWARD_TYPE.PIECE:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_02");
                        break;
                    case EREWARD_TYPE.CRYSTAL:
                        _nonReward.SetActive(false);
                        _rewardImage.SetSprite("ui_item_crystal_02_03");
                        break;
                    case EREWARD_TYPE.RANDOMBOX:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(stage.ClearRewardValueKey))
                            _rewardImage.SetSprite(GlobalSettingData.Shared.RandomboxTable[stage.ClearRewardValueKey].Shadow);
                        break;
                    case EREWARD_TYPE.NONE:
                        _star.gameObject.SetActive(false);
                        _rewardImage.gameObject.SetActive(false);
                        _nonReward.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the final reward after the reveal. On success it sets amounts for Gold, Jewel and
    /// Honor, star grades for Bread, Weapon and Hero from the first entry of their grade lists, and
    /// box image and text for RandomBox. On failure it only toggles visibility and leaves the
    /// placeholder image in place.
    /// </summary>
    void SetResultReward()
    {
        // Map, Iron, Powder, Piece and Crystal set no amount here; Co_ResultEffect writes
        // _rewardNum for them before the reveal, and this method does not overwrite it.
        if (data.isSucceed)
        {
            var reward = DungeonResultData.Get();

            switch (reward.RewardType())
            {
                case DungeonResultData.EREWARD_TYPE.Jewel:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    // Jewel amounts go to the second number label, while gold and honor use
                    // _rewardNum.
                    _rewardNum2.text = reward.Jewel.ToString();
                    _rewardImage.SetSprite("ui_item_jewel_e");
                    break;
                case DungeonResultData.EREWARD_TYPE.Gold:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    _rewardNum.text = reward.Gold.ToString();
                    _rewardImage.SetSprite("ui_item_gold_e");
                    break;
                case DungeonResultData.EREWARD_TYPE.Honor:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    //명예는 이펙트에서 직접 추가한다.
                    _rewardNum.text = reward.Honor.ToString();
                    _rewardImage.SetSprite("ui_item_common_fame_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Bread:
                    _nonReward.SetActive(false);
                    //빵은 이펙트에서 직접 추가한다.
                    foreach (var breaddefine in PlayerInfo.Shared.ownBreads)
                    {
                        // Takes the grade of the first owned bread whose keyname matches
                        // BreadGrade[0]; if none matches, the star count is left unchanged.
                        if (breaddefine.keyname == reward.BreadGrade[0])
                        {
                            _star.SetStar(breaddefine.breadDefinition.grade);
                            break;
                        }
                    }
                    break;
                case DungeonResultData.EREWARD_TYPE.Weapon:
                    _nonReward.SetActive(false);
                    //무기는 이펙트에서 직접 추가한다.

                    OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(reward.WeaponGrade[0]);

                    // The weapon grade comes from the OwnedWeaponDefinition looked up with
                    // WeaponGrade[0].
                    _star.SetStar(weapon.weaponDefinition.grade);
                    break;
                case DungeonResultData.EREWARD_TYPE.Hero:
                    _nonReward.SetActive(false);
                    //영웅은 이펙트에서 직접 추가한다.

                    BattleUnitDefinition bud = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(reward.HeroGrade[0]);
                    _star.SetStar(bud.character.grade);
                    break;
                case DungeonResultData.EREWARD_TYPE.Map:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    //맵은 이펙트에서 직접 추가한다.
                    _rewardImage.SetSprite("ui_item_common_map_03");
                    break;
                case DungeonResultData.EREWARD_TYPE.Fruit:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    //과일바구니 이펙트에서 직접 추가한다.
                    _rewardImage.SetSprite("ui_item_common_fruitbasket_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Iron:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_icon_iron_b_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Powder:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_01");
                    break;
                case DungeonResultData.EREWARD_TYPE.Piece:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_02");
                    break;
                case DungeonResultData.EREWARD_TYPE.Crystal:
                    _nonReward.SetActive(false);
                    _rewardImage.SetSprite("ui_item_crystal_02_03");
                    break;
                case DungeonResultData.EREWARD_TYPE.HeartPoint:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    _rewardImage.SetSprite("ui_stage02_icon_01");
                    break;
                // Unlike the placeholder, the revealed box uses the table's Image sprite and its
                // localized Text; both are skipped if the table has no entry for this box.
                case DungeonResultData.EREWARD_TYPE.RandomBox:
                    _nonReward.SetActive(false);
                    _star.gameObject.SetActive(false);
                    if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(reward.RandomBox))
                        _rewardImage.SetSprite(GlobalSettingData.Shared.RandomboxTable[reward.RandomBox].Image);
                    if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(reward.RandomBox))
                        _rewardNum_Randombox.text = TextLocaleDefinition.GetCurrentLocaleText(GlobalSettingData.Shared.RandomboxTable[reward.RandomBox].Text);

                    // Both reward arrows are hidden for random box rewards.
                    _goRewardArrow.SetActive(false);
                    _goRewardArrow2.SetActive(false);
                    break;

                // None and any other unlisted type end with only _nonReward visible.
                default:
                    _star.gameObject.SetActive(false);
                    _rewardImage.gameObject.SetActive(false);
                    _nonReward.SetActive(true);
                    break;
            }
        }
        else
        {
            // The failure branch chooses between first-clear and regular clear with the same
            // Priority test as SetDefaultReward.
            StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID);
            //첫클리어인 경우
            if (PlayerDungeonData.GetValue(stage.ChapterID).Priority == stage.Priority)
            {
                switch (stage.FirstClearRewardType)
                {
                    case EREWARD_TYPE.GOLD:
                    case EREWARD_TYPE.JEWEL:
                    case EREWARD_TYPE.HONOR:
                    case EREWARD_TYPE.ADDSTATITEM:
                    case EREWARD_TYPE.RANDOMBOX:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        break;
                    case EREWARD_TYPE.HERO:
                        _nonReward.SetActive(false);
                        break;
                    case EREWARD_TYPE.WEAPON:
                        _nonReward.SetActive(false);
                        break;
                    case EREWARD_TYPE.NONE:
                        _star.gameObject.SetActive(false);
                        _rewardImage.gameObject.SetActive(false);
                        _nonReward.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (stage.ClearRewardType)
                {
                    case EREWARD_TYPE.GOLD:
                    case EREWARD_TYPE.JEWEL:
                    case EREWARD_TYPE.HONOR:
                    case EREWARD_TYPE.ADDSTATITEM:
                    case EREWARD_TYPE.RANDOMBOX:
                        _nonReward.SetActive(false);
                        _star.gameObject.SetActive(false);
                        break;
                    case EREWARD_TYPE.HERO:
                    case EREWARD_TYPE.WEAPON:
                        _nonReward.SetActive(false);
                        break;
                    case EREWARD_TYPE.NONE:
                        _star.gameObject.SetActive(false);
                        _rewardImage.gameObject.SetActive(false);
                        _nonReward.SetActive(true);     //이미지 보여줘야함
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Runs the whole result sequence. Each phase coroutine is started by name so SkipEffect can
    /// stop it, and this coroutine polls effectState every frame to know when to move on.
    /// </summary>
    IEnumerator Co_ResultEffect()
    {
        // The placeholder must be set before the counters start so the reward slot is never empty
        // while they run.
        SetDefaultReward();

        effectState = ResultEffectState.TopInfo;

        StartCoroutine("Co_TopInfo");
        // Waits until Co_TopInfo finishes or SkipEffect forces Wait.
        while (effectState != ResultEffectState.Wait)
            yield return null;

        effectState = ResultEffectState.UnitExpIncrease;

        // The unit phase ends either when Co_UnitGainExpEffect sets Wait or when SkipEffect stops
        // the bars and sets Wait.
        StartCoroutine("Co_UnitGainExpEffect");
        while (effectState == ResultEffectState.UnitExpIncrease)
            yield return null;

        //이펙트 연출 끝
        effectState = ResultEffectState.Wait;

        // On success the final reward visual is built first and _rewardImage hidden; the burst
        // effect then plays and its callback reveals amounts and opens the confirm popup.
        if (data.isSucceed) //이펙트 결과에 따라서 다르게 표시한다.
        {
            DungeonResultData _tempReward = DungeonResultData.Get();
            var type = _tempReward.RewardType();
            switch (type)
            {
                // Hero rewards show a VillageUnit built from the hero's character definition,
                // reusing _unit when it already exists.
                case DungeonResultData.EREWARD_TYPE.Hero:
                    BattleUnitDefinition bud = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_tempReward.HeroGrade[0]);

                    if (_unit == null)
                        _unit = VillageUnit.New(bud.character, null, _unitParent);
                    else
                        _unit.CharDefinition = bud.character;
                    _rewardImage.gameObject.SetActive(false);

                    VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"), 1f, Vector2.zero, _rewardImage.transform);
                    break;
                case DungeonResultData.EREWARD_TYPE.Weapon:
                    // Weapon rewards load the WeaponBoxReward prefab, place it 30 units up and 1.5
                    // left of _unitParent, and draw the weapon onto its sprite at scale 1.
                    var itemWeapon = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward"));
                    itemWeapon.transform.parent = _unitParent;
                    itemWeapon.transform.localPosition = Vector3.zero;
                    itemWeapon.transform.AddLocalY(30f);
                    itemWeapon.transform.AddLocalX(-1.5f);

                    OwnedWeaponDefinition owd = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(_tempReward.WeaponGrade[0]);
                    tk2dSprite icon = itemWeapon.GetComponent<tk2dSprite>();
                    EtcUtils.SetWeapon(icon, owd.weaponDefinition, icon.transform.localPosition);
                    icon.scale = new Vector3(1f, 1f);
                    _rewardImage.gameObject.SetActive(false);

                    VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"), 1f, Vector2.zero, _rewardImage.transform);
                    break;
                case DungeonResultData.EREWARD_TYPE.Bread:
                    // Bread rewards reuse the same prefab at double scale and add a sprite built
                    // from Texture/Bread/<textureName> at 1 pixel per meter. Only the first owned
                    // bread that matches is used; with no match nothing is built and the
                    // placeholder stays.
                    foreach (var breads in PlayerInfo.Shared.ownBreads)
                    {
                        if (breads.keyname == _tempReward.BreadGrade[0])
                        {
                            var itemBread = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward"));
                            itemBread.transform.parent = _unitParent;
                            itemBread.transform.localPosition = Vector3.zero;
                            itemBread.transform.AddLocalY(30f);
                            itemBread.transform.AddLocalX(-1.5f);
                            itemBread.GetComponent<tk2dSprite>().scale = new Vector3(2f, 2f, 2f);
                            var spr = itemBread.AddComponent<tk2dSpriteFromTexture>();
                            spr.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1f), (Texture)Resources.Load(string.Format("Texture/Bread/{0}", breads.breadDefinition.textureName)), tk2dBaseSprite.Anchor.MiddleCenter);
                            spr.ForceBuild();
                            _rewardImage.gameObject.SetActive(false);

                            VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"), 1f, Vector2.zero, _rewardImage.transform);
                            break;
                        }
                    }
                    break;
                // Fruit rewards are built only when the AddStatItemData has a Definition; they
                // also put the localized item name into the scrolling text.
                case DungeonResultData.EREWARD_TYPE.Fruit:
                    var fd = LocalDatabase.Shared.GetDefinition<AddStatItemData>(_tempReward.Fruit);
                    var fed = fd.Definition;
                    if (fed != null)
                    {
                        var itemFruit = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_fruit"));
                        itemFruit.transform.parent = _unitParentAtCenter;
                        itemFruit.transform.localPosition = Vector3.zero;
                        var fruit = itemFruit.GetComponent<tk2dSprite>();
                        fruit.SetSprite(fd.Definition.Texture);
                        mvtxtRewardName.Text = TextLocaleDefinition.GetCurrentLocaleText(fd.Definition.Name);
                        _rewardImage.gameObject.SetActive(false);
                    }
                    break;
                case DungeonResultData.EREWARD_TYPE.Map:
                    var itemMap = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_map"));
                    itemMap.transform.parent = _unitParentAtCenter;
                    itemMap.transform.localPosition = Vector3.zero;
                    itemMap.GetComponent<tk2dSprite>().scale = new Vector3(3f, 3f, 1f);
                    // The format groups thousands with the current culture's separator and always
                    // prints at least one digit: 1234567 gives "1,234,567" with a comma separator,
                    // and 0 gives "0".
                    _rewardNum.text = String.Format("{0:###,###,###,##0}", _tempReward.Map);
                    _rewardImage.gameObject.SetActive(false);
                    break;
                case DungeonResultData.EREWARD_TYPE.Iron:
                    var itemIron = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_iron"));
                    itemIron.transform.parent = _unitParentAtCenter;
                    itemIron.transform.localPosition = Vector3.zero;
                    _rewardNum.text = String.Format("{0:###,###,###,##0}", _tempReward.iron);
                    _rewardImage.gameObject.SetActive(false);
                    break;
                case DungeonResultData.EREWARD_TYPE.Powder:
                    var itemPowder = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_powder"));
                    itemPowder.transform.parent = _unitParentAtCenter;
                    itemPowder.transform.localPosition = Vector3.zero;
                    _rewardNum.text = String.Format("{0:###,###,###,##0}", _tempReward.powder);
                    _rewardImage.gameObject.SetActive(false);
                    break;
                case DungeonResultData.EREWARD_TYPE.Piece:
                    var itemPiece = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_piece"));
                    itemPiece.transform.parent = _unitParentAtCenter;
                    itemPiece.transform.localPosition = Vector3.zero;
                    _rewardNum.text = String.Format("{0:###,###,###,##0}", _tempReward.piece);
                    _rewardImage.gameObject.SetActive(false);
                    break;
                case DungeonResultData.EREWARD_TYPE.Crystal:
                    var itemCrystal = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/dungeonresultreward_crystal"));
                    itemCrystal.transform.parent = _unitParentAtCenter;
                    itemCrystal.transform.localPosition = Vector3.zero;
                    _rewardNum.text = String.Format("{0:###,###,###,##0}", _tempReward.crystal);
                    _rewardImage.gameObject.SetActive(false);
                    break;
                // Random box rewards swap to the full image and text here, before the reveal, and
                // hide both arrows.
                case DungeonResultData.EREWARD_TYPE.RandomBox:
                    if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(_tempReward.RandomBox))
                        _rewardImage.SetSprite(GlobalSettingData.Shared.RandomboxTable[_tempReward.RandomBox].Image);
                    if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(_tempReward.RandomBox))
                        _rewardNum_Randombox.text = TextLocaleDefinition.GetCurrentLocaleText(GlobalSettingData.Shared.RandomboxTable[_tempReward.RandomBox].Text);
                    _goRewardArrow.SetActive(false);
                    _goRewardArrow2.SetActive(false);
                    break;
            }

            // None and HeartPoint skip the success burst and reveal at once; every other type
            // reveals from the burst's OnFinishBoom callback.
            if (type != DungeonResultData.EREWARD_TYPE.None && type != DungeonResultData.EREWARD_TYPE.HeartPoint)
            {
                _seccedEffect.gameObject.SetActive(true);
                _seccedEffect.IsOn = true;
                _seccedEffect.OnFinishBoom = () =>
                {
                    // The final amounts and stars are written only after the burst finishes, so
                    // the player sees the prepared visual first.
                    SetResultReward();
                    VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2"), 1f, Vector2.zero, _rewardImage.transform);
                    #region [ 영웅, 무기, 빵 상자에서 아이템 나온거면 UI 창 띄운다 ]
                    // Hero, weapon and bread rewards then open a DungeonResultConfirmUI with the
                    // first grade entry of their list.
                    switch (type)
                    {
                        case DungeonResultData.EREWARD_TYPE.Hero:
                            DungeonResultConfirmUI hconfirm = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI).GetComponent<DungeonResultConfirmUI>();
                            hconfirm.SetPopup(_tempReward.HeroGrade[0], DungeonResultData.EREWARD_TYPE.Hero);
                            break;
                        case DungeonResultData.EREWARD_TYPE.Weapon:
                            DungeonResultConfirmUI wconfirm = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI).GetComponent<DungeonResultConfirmUI>();
                            wconfirm.SetPopup(_tempReward.WeaponGrade[0], DungeonResultData.EREWARD_TYPE.Weapon);
                            break;
                        case DungeonResultData.EREWARD_TYPE.Bread:
                            DungeonResultConfirmUI bconfirm = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI).GetComponent<DungeonResultConfirmUI>();
                            bconfirm.SetPopup(_tempReward.BreadGrade[0], DungeonResultData.EREWARD_TYPE.Bread);
                            break;
                    }
                    #endregion
                };
            }
            else
            {
                SetResultReward();
                VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2"), 1f, Vector2.zero, _rewardImage.transform);
            }
        }
        else
        {
            //이펙트 결과에 따라서 다르게 표시한다.
            _failEffect.gameObject.SetActive(true);
            // A failure always plays the fail effect and reveals from its callback.
            _failEffect.IsOn = true;
            _failEffect.OnFinishBoom = () => { SetResultReward(); };
        }

        // Runs as soon as the reveal is set up, without waiting for OnFinishBoom, so the button
        // locks and the level-up popups can start while the burst is still playing.
        UnlockBtn();
    }

    /// <summary>
    /// Advances the scrolling reward name each frame, using smoothed delta time.
    /// </summary>
    void Update()
    {
        //롤링 이펙트
        if (txtRewardName.text.Length > 0)
        {
            mvtxtRewardName.AdvanceTime(Time.smoothDeltaTime);
        }
    }

    /// <summary>
    /// Types out the stage name as "[chapter]prefix priority postfix", one character every 0.05
    /// seconds, then shows clear or fail and runs the gold and event counters in order before
    /// setting Wait.
    /// </summary>
    IEnumerator Co_TopInfo()
    {
        ChapterDefinition chapter = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID);
        // Prefix and postfix are localized only when the chapter defines them; an empty one adds
        // nothing, so a chapter with neither shows "[name]" followed by the priority.
        var LasteStageID_String = string.Format("[{0}]{1}{2}{3}",
            TextLocaleDefinition.GetCurrentLocaleText(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID).Name),
            string.IsNullOrEmpty(chapter.StageLevelPrefix) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(chapter.StageLevelPrefix),
            LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID).Priority,
            string.IsNullOrEmpty(chapter.StageLevelPostfix) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(chapter.StageLevelPostfix));

        string temp = LasteStageID_String;
        // Each step appends one character to the label's current text, which Init cleared, and
        // relays the arrows; a 20 character name takes about one second.
        for (int i = 0; i < temp.Length; i++) 
        {
            char w = temp[i];
            SetStageName(txtStageName.text + w);
            yield return new WaitForSeconds(0.05f);
        }
        // Rewrites the complete name in one step so the label ends on exactly that string.
        SetStageName(LasteStageID_String);
        if (data.isSucceed)
        {
            txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGECLEAR");
        }
        else
        {
            stageStateTxtHelper.StyleData = failStyleData;
            txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGEFAIL");
        }
        // The counters run one after the other; Wait is set only after both have finished.
        yield return StartCoroutine("Co_EarnGoldEffect");

        yield return StartCoroutine("Co_EarnEventEffect");

        effectState = ResultEffectState.Wait;
    }

    /// <summary>
    /// Counts the gold value up over roughly one second whatever the amount: the step is the total
    /// times the current frame's deltaTime, floored, with a minimum of 1.
    /// </summary>
    IEnumerator Co_EarnGoldEffect()
    {
        // The step is fixed from the first frame. Example: 600 gold at deltaTime 0.02 gives a step
        // of 12, so 50 frames; 10 gold gives floor(0.2) = 0, raised to 1, so 10 frames.
        var gold = Mathf.FloorToInt(data.GainGoldAmount * Time.deltaTime);
        gold = Mathf.Max(gold, 1);

        var sum = 0;
        // Shows the running sum before adding the step, so the last value shown inside the loop
        // can fall short of the total; the line after the loop writes the exact total. A total of
        // 0 skips the loop.
        while (sum < data.GainGoldAmount)
        {
            SetEarnGold(sum);
            sum += gold;

            yield return null;
        }
        SetEarnGold(data.GainGoldAmount);

        yield return null;
    }

    /// <summary>
    /// Same count-up for the number of event chests.
    /// </summary>
    IEnumerator Co_EarnEventEffect()
    {
        // Small counts always take the minimum step: 3 chests at deltaTime 0.016 give floor(0.048)
        // = 0, raised to 1, so the count ticks 0, 1, 2 and then shows 3.
        var event_chest = Mathf.FloorToInt(data.EventChestResults.Count * Time.deltaTime);
        event_chest = Mathf.Max(event_chest, 1);

        var sum = 0;
        while (sum < data.EventChestResults.Count)
        {
            SetEarnEvent(sum);
            sum += event_chest;

            yield return null;
        }
        SetEarnEvent(data.EventChestResults.Count);

        yield return null;
    }

    /// <summary>
    /// Shows the multiplier markers that apply, plays each unit panel's experience bar, and sets
    /// Wait once all three panels report their animation has stopped.
    /// </summary>
    IEnumerator Co_UnitGainExpEffect()
    {
        // Y position for the next marker: the x2 marker takes 21, and if it is shown the VIP
        // marker goes 39 lower, at -18.
        float height = 21f;

        // The x2 marker needs experience gained in this battle and an unexpired experience buff.
        if (BattleContext.Shared.CurrentGainExp > 0 && DateTime.UtcNow < PlayerInfo.Shared.ExpBuffDateTime)
        {
            go_x2Parent.SetActive(true);
            go_x2Parent.SetLocalY(height);
            height -= 39f;
        }

        object temp;
        // The VIP marker needs experience gained, an active VIP status, and a STAGE_EXP benefit on
        // the current VIP level; the benefit's value is not used.
        if (BattleContext.Shared.CurrentGainExp > 0 && VIPDefinition.IsVIP && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.STAGE_EXP, out temp))
        {
            go_VipParent.SetActive(true);
            go_VipParent.SetLocalY(height);
        }

        foreach (var unit in resultUnits)
            unit.StartIncreaseAnim();

        // Polls indices 0, 1 and 2 directly, so the panel array must hold at least three entries.
        while (resultUnits[0].useAnimation || resultUnits[1].useAnimation || resultUnits[2].useAnimation)
            yield return null;

        // One extra frame passes before the phase is marked done.
        yield return null;

        // 경험치 획득 연출 종료
        effectState = ResultEffectState.Wait;
    }

    /// <summary>
    /// Fast-forwards whichever phase is running by writing its final state at once and setting
    /// Wait, so Co_ResultEffect moves to the next phase on its next poll.
    /// </summary>
    public void SkipEffect()
    {
        switch (effectState)
        {
            case ResultEffectState.TopInfo:
                // StopCoroutine with a string stops only coroutines started with the same string,
                // which is why the phase coroutines are started by name.
                StopCoroutine("Co_TopInfo");
                StopCoroutine("Co_EarnGoldEffect");
                // This shortcut builds the stage name from the chapter name, the
                // TEXT_DUNGEON_UNDERGROUND text, the stage priority and the TEXT_DUNGEON_FLOOR
                // text.
                SetStageName(string.Format("[{0}]{1}{2}{3}",
                    TextLocaleDefinition.GetCurrentLocaleText(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID).Name),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNDERGROUND"),
                    LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID).Priority,
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_FLOOR")));
                if (data.isSucceed)
                {
                    txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGECLEAR");
                }
                else
                {
                    stageStateTxtHelper.StyleData = failStyleData;
                    txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGEFAIL");
                }
                // Writes the final gold and event counts so a skip shows the same totals the
                // counters would have reached.
                SetEarnGold(data.GainGoldAmount);
                SetEarnEvent(data.EventChestResults.Count);
                effectState = ResultEffectState.Wait;
                break;

            // Each panel's bar is stopped; setting Wait releases Co_ResultEffect from its unit
            // phase loop.
            case ResultEffectState.UnitExpIncrease:
                foreach (var unit in resultUnits)
                    unit.ForceStopEffect();
                effectState = ResultEffectState.Wait;
                break;

            // Only the state changes here; no coroutine is stopped.
            case ResultEffectState.OpenChest:
                effectState = ResultEffectState.Wait;
                break;

            // Once the reveal has started the state stays Wait, so later background clicks have no
            // effect.
            case ResultEffectState.Wait: // 연출 스킵X
                break;
        }
    }

    /// <summary>
    /// Starts the level-up popup check, then locks buttons according to the next stage's cutscenes
    /// and whether the run succeeded. Only each button's "Lock" child is toggled; a missing child
    /// is skipped.
    /// </summary>
    public void UnlockBtn()
    {
        StartCoroutine("Co_CheckUserLevelUp");

        // Both values come from DataCaches.LastStageId rather than the stage selected in
        // DungeonSelectUI.
        var nextStageID = StageDefinition.GetNextStageID(DataCaches.LastStageId);
        var isLastStage = StageDefinition.isLastStage(DataCaches.LastStageId);

        if (Config.IsDebug)
        {
            Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}", DataCaches.LastStageId, nextStageID, isLastStage));
        }

        bool enable_mainmenu = false;
        bool enable_next = false;
        bool enable_retry = false;

        // When a next stage exists and IsDoneOrNone reports false for it at either
        // RETURN_LOBBY_BEFORE or AT_LOBBY, only the lobby button is unlocked, plus restart after a
        // failure.
        if (!string.IsNullOrEmpty(nextStageID) &&
                (
                        !CutsceneManager.Inst.IsDoneOrNone(nextStageID, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE) ||
                        !CutsceneManager.Inst.IsDoneOrNone(nextStageID, ECUTSCENE_TIMING.AT_LOBBY)
                )
             )
        {
            enable_mainmenu = true;

            if (!data.isSucceed)
            {
                enable_retry = true;
            }
        }
        else if (data.isSucceed)
        {
            // On success at the last stage, pending ENDING_BEFORE or ENDING cutscenes leave only
            // the lobby unlocked; otherwise lobby and restart are unlocked.
            if (isLastStage)
            {
                if (!CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE) ||
                        !CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING))
                {
                    enable_mainmenu = true;
                }
                else
                {
                    enable_mainmenu = true;
                    enable_retry = true;
                }
            }
            else
            {
                // On success before the last stage all three buttons are unlocked.
                enable_mainmenu = true;
                enable_retry = true;
                enable_next = true;
            }
        }
        else
        {
            // A failure with no pending lobby cutscene unlocks lobby and restart.
            enable_mainmenu = true;
            enable_retry = true;
        }

        var lockObj = btnLobby.GetChild("Lock");
        if (lockObj != null)
        {
            lockObj.SetActive(!enable_mainmenu);
        }

        lockObj = btnNextStage.GetChild("Lock");
        if (lockObj != null)
        {
            lockObj.SetActive(!enable_next);
        }

        lockObj = btnRestart.GetChild("Lock");
        if (lockObj != null)
        {
            lockObj.SetActive(!enable_retry);
        }
    }

    /// <summary>
    /// Shows and positions the buttons. A failure gets lobby and restart at ±97.5. A success before
    /// the chapter's last stage gets next and lobby, plus restart at -249 when the chapter is
    /// replayable. At the last stage there is no next: restart and lobby at ±97.5, or the lobby
    /// button alone, centred and resized.
    /// </summary>
    public void BtnSetting()
    {
        // The chapter's stage list must not be empty, since its last element is read to tell
        // whether this is the last stage.
        var chapters = StageDefinition.GetStageList(DungeonSelectUI.chapterID);
        var chapDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID);

        // This branch reads BattleResultReadyScene.isFailed rather than the success flag in data.
        if (BattleResultReadyScene.isFailed)
        {
            btnNextStage.SetActive(false);
            btnLobby.SetActive(true);
            btnRestart.SetActive(true);
            btnLobby.transform.SetLocalX(97.5f);
            btnRestart.transform.SetLocalX(-97.5f);
        }
        else
        {
            //다음 스테이지 버튼 켜고 끄고를 룩업
            if (chapters[chapters.Count - 1].ID != DungeonSelectUI.stageID)
            {
                btnNextStage.SetActive(true);
                btnLobby.SetActive(true);
                // Replayable: restart at -249, next at 0, lobby at 249; otherwise next at -100 and
                // lobby at 149.
                if (chapDef.IsReplayable)
                {
                    btnRestart.SetActive(true);
                    btnRestart.transform.SetLocalX(-249f);
                    btnNextStage.transform.SetLocalX(0f);
                    btnLobby.transform.SetLocalX(249f);
                }
                else
                {
                    btnRestart.SetActive(false);
                    btnNextStage.transform.SetLocalX(-100f);
                    btnLobby.transform.SetLocalX(149f);

                }
            }
            else
            {
                btnNextStage.SetActive(false);
                btnLobby.SetActive(true);
                if (chapDef.IsReplayable)
                {
                    btnRestart.SetActive(true);
                    btnRestart.transform.SetLocalX(-97.5f);
                    btnLobby.transform.SetLocalX(97.5f);
                }
                else
                {
                    btnRestart.SetActive(false);
                    // A lone lobby button has its up, down and lock sliced sprites all resized to
                    // 99 by 26 so they stay the same size.
                    btnLobby.GetChild("ButtonGraphicDown").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
                    btnLobby.GetChild("ButtonGraphicUp").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
                    btnLobby.GetChild("Lock").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
                    btnLobby.transform.SetLocalX(0f);
                }
            }
        }
    }

    /// <summary>
    /// Called for clicks on the screen background; what it does depends on clickEventState.
    /// </summary>
    public void BGClickEvent()
    {
        switch (clickEventState)
        {
            case BGClickEventState.Skip:
                SkipEffect();
                break;
            case BGClickEventState.WaitButtenEvent:
                break;
            default:    //처리할 수 없는 이벤트
                break;
        }
    }

    /// <summary>
    /// Leaves for the lobby, first playing any cutscene due on the way. The isClickedButton guard
    /// stops repeated clicks from starting a second transition.
    /// </summary>
    protected void tk2dEvent_GoToLobby()
    {
        if (isClickedButton)
            return;

        isClickedButton = true;
        string nextid = StageDefinition.GetNextStageID(DataCaches.LastStageId);
        bool isLast = StageDefinition.isLastStage(DataCaches.LastStageId);

        // On success, if the next stage's RETURN_LOBBY_BEFORE cutscene starts, its completion
        // callback switches to the lobby and this method returns right away.
        if (data.isSucceed && CutsceneManager.Inst.TryPlay(nextid, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE, () =>
            {
                GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
            }, false, true))
        {
            return;
        }

        if (Config.IsDebug)
            Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}, IsCleartedAt:{3}", DataCaches.LastStageId, nextid, isLast, PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId)));

        // A successful clear of the last stage, already recorded as cleared, tries the
        // ENDING_BEFORE cutscene of that stage; if it does not start, the on-trigger cutscenes are
        // checked instead.
        if (data.isSucceed &&
                isLast &&
                PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId))
        {
            if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE, () => { GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY; }, false, false) == false)
            {
                CheckOntriggerCutscene();
            }
        }
        else
        {
            // Any other case goes straight to the lobby.
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
        }
    }

    /// <summary>
    /// Plays one on-trigger ending cutscene if its conditions hold, records it on the server, and
    /// otherwise goes to the lobby. When a cutscene starts, the scene change happens in the
    /// cutscene's callback, so the method returns without switching.
    /// </summary>
    private void CheckOntriggerCutscene()
    {
        if (data.isSucceed)
        {
            bool isValidManacarOntriggers = true;

            // The ending counts only if every ID in the list is already in PlayerCutsceneData; an
            // empty list passes.
            foreach(string manaStr in CutsceneData.kMANACAR_ENDING_ONTRIGGER_IDS)
            {
                if(!PlayerCutsceneData.Contains(manaStr))
                {
                    isValidManacarOntriggers = false;
                    break;
                }
            }

            // SQ_MANACAR_2 plays only if it has not been seen and CutsceneData reports it
            // available. When those conditions hold but the forced play does not start, the
            // carnival branch is not tried and the code falls through to the lobby.
            if(isValidManacarOntriggers && 
                    !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2.ToString()) && 
                    CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2.ToString()) )
            {
                string cutsceneId = ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2.ToString();

                if(CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2.ToString(), () => { GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY; }))
                {
                    // Once the cutscene starts, its ID is sent with set_playercutscene; only a
                    // successful response adds it to PlayerCutsceneData and reports the finish
                    // event, so a failed request leaves it unrecorded locally.
                    var form = NetHelper.PlayerIdParam;
                    form["cutscene_id"] = cutsceneId;

                    NetCommunicator.NewRequest("set_playercutscene", form, "set_player_cutscene", null, (r) =>
                    {
                        if (r.IsSucceed)
                        {
                            PlayerCutsceneData.Add(cutsceneId);
                            MATBinding.MeasureEvent("FINISH : " + cutsceneId);
                        }
                    }).Call(use_shot_loading: false);

                    return;
                }
            }
            else if (StageDefinition.isLastStage(DataCaches.LastStageId) &&
                    !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_3.ToString()) &&
                    CutsceneData.kCARNIVAL_ENDING_ONTRIGGER_CHAPTER_IDS.Contains(DataCaches.LastChapterId) &&
                    CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_3.ToString()))
            {
                // SQ_CARNIVAL_3 needs the last stage, an unseen cutscene, a chapter in the
                // carnival chapter list, and availability, and is then recorded the same way.
                string cutsceneId = ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_3.ToString();

                if (CutsceneManager.Inst.TryPlay_Force(cutsceneId, () => { GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY; }))
                {
                    var form = NetHelper.PlayerIdParam;
                    form["cutscene_id"] = cutsceneId;

                    NetCommunicator.NewRequest("set_playercutscene", form, "set_player_cutscene", null, (r) =>
                    {
                        if (r.IsSucceed)
                        {
                            PlayerCutsceneData.Add(cutsceneId);
                            MATBinding.MeasureEvent("FINISH : " + cutsceneId);
                        }
                    }).Call(use_shot_loading: false);

                    return;
                }
            }

            // Reached when neither cutscene started.
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
        }
        else
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
        }        
    }

    /// <summary>
    /// Moves DungeonSelectUI.stageID to the next stage of the chapter, then switches to the lobby
    /// with a callback that reopens the dungeon popups for that stage.
    /// </summary>
    protected void tk2dEvent_NextStage()
    {
        if (isClickedButton)
            return;

        // A failed enterability check leaves isClickedButton unset, so this screen's buttons still
        // respond after that.
        if (!ChapterDefinition.CheckBattleEnterable(DungeonSelectUI.chapterID))
            return;

        // Set only after the enterability check passes, so a blocked attempt can be retried.
        isClickedButton = true;

        var chapters = StageDefinition.GetStageList(DungeonSelectUI.chapterID);

        // At the chapter's last stage, or when the current stage is not in the list, stageID is
        // left unchanged.
        if (chapters[chapters.Count - 1].ID != DungeonSelectUI.stageID)
        {
            // The loop stops one short of the end so chapters[i + 1] always exists.
            for (int i = 0; i < chapters.Count - 1; i++)
            {
                if (chapters[i].ID == DungeonSelectUI.stageID)
                {
                    DungeonSelectUI.stageID = chapters[i + 1].ID;
                    break;
                }
            }
        }

        // The callback is added to LobbyUIManager.OnStart before the scene switch so it runs once
        // the lobby has started.
        LobbyUIManager.OnStart += () =>
        {
            LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.PVP);
            Goto_Dungeon_NextStage();
        };
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
    }

    /// <summary>
    /// Fires the two dungeon requests together and resets the response counter first; either may
    /// succeed first, and the popups open only after both have.
    /// </summary>
    void Goto_Dungeon_NextStage()
    {
        resCount = 0;
        //서버에서 메시지를 받아오는 부분에 대한 코드는 맨 하단에 추가한다.
        NetCommunicator.NewRequest("get_dungeon", NetHelper.PlayerIdParam, "get_dungeon", null, (res) =>
        {
            if (res.IsSucceed)
            {
                HandleResponse_Dungeon_NextStage();
            }
        }).Call();

        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_dungeon", null, (res1) =>
        {
            if (res1.IsSucceed)
            {
                HandleResponse_Dungeon_NextStage();
            }
        }).Call();
    }

    /// <summary>
    /// On the second success, opens the DungeonMeta popup with isDungeon and a DungeonSelect popup
    /// for the current chapter; the callers in this class rely on the default of true.
    /// </summary>
    void HandleResponse_Dungeon_NextStage(bool isDungeon = true)
    {
        resCount++;
        if (resCount == 2)
        {
            var dm = PopupUIManager.Shared.CreatePopup(PopupType.DungeonMeta).GetComponent<DungeonMeta>();
            dm.SetViews(isDungeon);

            var du = PopupUIManager.Shared.CreatePopup(PopupType.DungeonSelect).GetComponent<DungeonSelectUI>();
            du.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID));
        }
    }

    /// <summary>
    /// Same flow as tk2dEvent_NextStage but keeps the current stage, so the popups reopen on the
    /// stage just played.
    /// </summary>
    protected void tk2dEvent_Restart()
    {
        if (isClickedButton)
            return;

        if (!ChapterDefinition.CheckBattleEnterable(DungeonSelectUI.chapterID))
            return;

        isClickedButton = true;

        LobbyUIManager.OnStart += () =>
        {
            LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.PVP);
            Goto_Dungeon_Restart();
        };
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
    }

    /// <summary>
    /// Same paired requests as Goto_Dungeon_NextStage, ending in the restart handler.
    /// </summary>
    void Goto_Dungeon_Restart()
    {
        resCount = 0;

        NetCommunicator.NewRequest("get_dungeon", NetHelper.PlayerIdParam, "get_dungeon", null, (res) =>
        {
            if (res.IsSucceed)
            {
                HandleResponse_Dungeon_Restart();
            }
        }).Call();

        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_dungeon", null, (res1) =>
        {
            if (res1.IsSucceed)
            {
                HandleResponse_Dungeon_Restart();
            }
        }).Call();
    }

    /// <summary>
    /// Opens the same two popups and also preselects the current stage in the DungeonSelect popup.
    /// </summary>
    void HandleResponse_Dungeon_Restart(bool isDungeon = true)
    {
        resCount++;
        if (resCount == 2)
        {
            var dm = PopupUIManager.Shared.CreatePopup(PopupType.DungeonMeta).GetComponent<DungeonMeta>();
            dm.SetViews(true);

            var du = PopupUIManager.Shared.CreatePopup(PopupType.DungeonSelect).GetComponent<DungeonSelectUI>();
            var stage = DungeonSelectUI.stageID;
            du.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DungeonSelectUI.chapterID));
            du.SetSelectedStage(LocalDatabase.Shared.GetDefinition<StageDefinition>(stage));
        }
    }

    /// <summary>
    /// Keeps the event item sprite hidden until its texture is ready, then draws it with point
    /// filtering at 1 pixel per meter and scale 1.
    /// </summary>
    IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
    {
        sprTexture.renderer.enabled = false;
        // The image URL is the localized dynamic text for the current event's item.
        string image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(EventItemShopManager.Shared.CurrEventItemInfo.EventItemURLDynamicTextID);

        // Started by name and waited on, so the rest runs only after the cache has the texture
        // loaded.
        yield return StartCoroutine("Co_GetImage", image_url);

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1;
        sprTexture.ForceBuild();
        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1f);
    }

    /// <summary>
    /// Waits frame by frame until TextureCache reports the URL's file exists, asks it to load from
    /// disk, then waits until the load is reported done. If the file never appears, the coroutine
    /// keeps waiting and the sprite stays hidden.
    /// </summary>
    IEnumerator Co_GetImage(string image_url)
    {
        while (!TextureCache.Inst.Exist(image_url))
        {
            yield return null;
        }

        TextureCache.Inst.LoadFromDisk(image_url);

        while (!TextureCache.Inst.OnLoaded(image_url))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs once per instance. After a level-up it shows the level-up popup and, when the new level
    /// crosses the auto-open threshold in an AUTO_OPEN country group, a message, each waiting on
    /// onpop. Without a level-up it goes straight to the max-level check.
    /// </summary>
    IEnumerator Co_CheckUserLevelUp()
    {
        if (!isOnce)
        {
            isOnce = true;

            if (isLevelup)
            {
                isLevelup = false;
                // Raised before the popup is created; the loop below waits until it is cleared.
                onpop = true;
                var manager = PopupUIManager.Shared.CreatePopup(PopupType.UserLevelupInfoUI).GetComponent<UserLevelupInfoUIManager>();
                manager.Set(data.PlayerLevelupResultData.prevLevel, data.PlayerLevelupResultData.currentLevel);
                manager.dungeonResultUIManager = this;

                // On the next frame the popup is moved under this screen at local z -500.
                MuInterval.NextFrameOnceUnique(() =>
                {
                    manager.transform.parent = gameObject.transform;
                    manager.gameObject.transform.localPosition = new Vector3(0f, 0f, -500f);
                }, false);

                while (onpop)
                    yield return null;

                // The threshold must be crossed by this level-up: with AutoOpenUserLevel 10, going
                // from 8 to 11 qualifies, while going from 10 to 11 does not.
                if (data.PlayerLevelupResultData.prevLevel < GlobalSettingData.Shared.AutoOpenUserLevel
                        && data.PlayerLevelupResultData.currentLevel >= GlobalSettingData.Shared.AutoOpenUserLevel
                        && PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.AUTO_OPEN))
                {
                    //팝업을 띄운다.

                    onpop = true;

                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_AUTO_OPEN_TITLE"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_AUTO_OPEN_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.CONFIRM,
                        () =>
                        {
                            // Only the confirm callback clears onpop; the cancel callback passed
                            // is null.
                            onpop = false;
                        },
                        null);

                    while (onpop)
                        yield return null;
                }
            }
            else
            {
                CheckMaxLevelReward();
            }
        }
    }

    /// <summary>
    /// Public entry that starts the max-level scan by name.
    /// </summary>
    public void CheckMaxLevelReward()
    {
        StartCoroutine("Co_CheckMaxLevelReward");
    }

    /// <summary>
    /// Runs once per instance. For each hero in the level-up results at its character's max level,
    /// it opens a MaxLevelRewardUI unless the GROWTH_HERO tracking already holds that character or
    /// maxlist does, and waits on onpop after each. It then refreshes the listed tracking types.
    /// </summary>
    IEnumerator Co_CheckMaxLevelReward()
    {
        if (!isMaxLevelReward)
        {
            isMaxLevelReward = true;

            foreach (var up in data.HeroLevelupResults)
            {
                var unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(up.id);

                // Results for the CHA_REDNAS character key are skipped.
                if (unitDefinition.characterKey == "CHA_REDNAS")
                    continue;

                if (up.currentLevel == unitDefinition.character.GetMaxLevel())
                {
                    // Characters already under GROWTH_HERO tracking get no popup; onpop is then
                    // false, so the wait below passes at once.
                    if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) && PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(unitDefinition.character.keyname))
                    {
                    }
                    else
                    {
                        // A character already in maxlist skips both the popup and the wait.
                        if (maxlist.Contains(unitDefinition.character.keyname))
                            continue;

                        onpop = true;
                        MaxLevelRewardUI pop = PopupUIManager.Shared.CreatePopup(PopupType.MaxLevelRewardUI).GetComponent<MaxLevelRewardUI>();
                        pop.Setup(unitDefinition);
                        pop.dungeonResultUIManager = this;
                        MuInterval.NextFrameOnceUnique(() =>
                        {
                            pop.transform.parent = gameObject.transform;
                            pop.gameObject.transform.localPosition = new Vector3(0f, 0f, -500f);
                        }, false);

                        // Recorded right after the popup is created, so a later result for the
                        // same character is skipped.
                        maxlist.Add(unitDefinition.character.keyname);
                    }

                    while (onpop)
                        yield return null;
                }
            }

            // Runs after every popup in the loop has closed, once the scan is done.
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO,
                                                              PlayerTrackingType.GET_WEAPON,
                                                              PlayerTrackingType.GET_RING,
                                                              PlayerTrackingType.GODDESS_USE,
                                                              PlayerTrackingType.GROWTH_HERO,
                                                              PlayerTrackingType.HERO_GRADE_UP,
                                                              PlayerTrackingType.HUNT,
                                                              PlayerTrackingType.QUEST,
                                                              PlayerTrackingType.STAGE_CLEAR,
                                                              PlayerTrackingType.USE_SKILL,
                                                              PlayerTrackingType.USER_ATTAINMENT,
                                                              PlayerTrackingType.WEEKLY_RANK);
        }
    }
}
