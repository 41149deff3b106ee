/*
 * Shows the novice level-up reward track and animates the reward that was just granted. Init picks
 * one of two paths. If the prefab has preset items, they are filled in order from the reward
 * definitions; if it has none, one item per reward is spawned into a horizontal scroll area.
 * Either path reads and deletes a pending definition key from PlayerPrefs, turns that definition's
 * items on with an animation, and counts the animations. OnAniComplete counts them down and the
 * last one opens a confirm popup, while Exit refuses to close until the count is zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelUpRewardUI : Popup
{
    /// <summary>
    /// PlayerPrefs key holding the definition key name of a reward waiting to be shown; it is
    /// consumed when the popup fills its items.
    /// </summary>
    public const string _kPENDING_NOVICE_REWARD_KEY = "pending_reward_char_key";

    /// <summary>
    /// Each dynamically spawned item takes 177 plus a 6 gap, so item n starts at n * 183.
    /// </summary>
    private const float _kITEM_WIDTH = 177f;
    private const float _kMARGIN = 6f;

    public static bool OpenedOnce = false;
    public override void Init()
    {
        // Set on every Init; nothing in this class resets it.
        LevelUpRewardUI.OpenedOnce = true;
        // The raw mesh is hidden and its formatted text is replayed through the alpha text stream,
        // which Update advances by the frame time.
        _txtDesc.renderer.enabled = false;
        _alphaTextDesc.SetText(_txtDesc.FormatText(_txtDesc.text), false);
        if (_levelUpRewardItems.Length > 0)
        {
            // for static deploy
            SetStaticItems();
        }
        else
        {
            // for dynamic
            SetDynamicItems();
        }
    }
    
    public override void Exit()
    {
        // Closing is refused while any grant animation is still playing, so the popup cannot be
        // popped before OnAniComplete brings the count to zero and raises the confirm popup.
        if (_playingAniCnt > 0)
            return;

        PopupUIManager.Shared.ListPop(this);
    }

    private void Update()
    {
        _alphaTextDesc.AdvancedTime(Time.deltaTime);
    }

    private void SetStaticItems()
    {
        var tList = LocalDatabase.Shared.GetDefinitions<NoviceSupportRewardDefinition>();
        // Reading and then deleting the key means the grant animation plays only once; a later
        // open shows every reached item already on, without animation.
        string tPendingKey = PlayerPrefs.GetString(_kPENDING_NOVICE_REWARD_KEY);
        PlayerPrefs.DeleteKey(_kPENDING_NOVICE_REWARD_KEY);
        // Item i is paired with definition i, so the definition list must have at least as many
        // entries as there are preset items. Items whose level is reached are turned on, and only
        // the one matching the pending key animates and is recorded as the rewarding one.
        for (var i = 0; i < _levelUpRewardItems.Length; ++i)
        {
            _levelUpRewardItems[i].Set(tList[i]);
            if (PlayerInfo.Shared.Level >= tList[i].RewardReachLevel)
            {
                if (tPendingKey == tList[i].GetDefinitionKeyName())
                {
                    _levelUpRewardItems[i].SetState(LevelUpRewardItem.STATE.ON, true, OnAniComplete);
                    _rewardingItemIdx = i;
                    _rewardingNoviceDefinition = tList[i];
                    ++_playingAniCnt;
                }
                else
                {
                    _levelUpRewardItems[i].SetState(LevelUpRewardItem.STATE.ON, false);
                }
            }
            else
            {
                _levelUpRewardItems[i].SetState(LevelUpRewardItem.STATE.OFF, false);
            }
        }
    }


    private void SetDynamicItems()
    {
        float tWidth = 0;

        var tList = LocalDatabase.Shared.GetDefinitions<NoviceSupportRewardDefinition>();
        LevelUpRewardItem tNewItem = null;
        var tNewItemList = new List<LevelUpRewardItem>();
        string tPendingKey = PlayerPrefs.GetString(_kPENDING_NOVICE_REWARD_KEY);
        PlayerPrefs.DeleteKey(_kPENDING_NOVICE_REWARD_KEY);

        // One item is made per reward of each definition. Every item of the pending definition
        // animates and adds to the counter. _rewardingItemIdx ends on that definition's last item
        // because each later reward overwrites it.
        for (int i = 0; i < tList.Length; i++)
            for (int j = 0; j < tList[i].RewardList.Count; j++)
            {
                tNewItem = Instantiate(_itemPrefab) as LevelUpRewardItem;
                tNewItem.Set(tList[i], tList[i].RewardList[j]);
                tNewItem.transform.parent = _scrollAbleArea.contentContainer.transform;
                tNewItem.transform.localPosition = new Vector3(tWidth, 0, -1);

                if (PlayerInfo.Shared.Level >= tList[i].RewardReachLevel)
                {
                    if (tPendingKey == tList[i].GetDefinitionKeyName())
                    {
                        tNewItem.SetState(LevelUpRewardItem.STATE.ON, true, OnAniComplete);
                        _rewardingItemIdx = tNewItemList.Count;
                        _rewardingNoviceDefinition = tList[i];
                        ++_playingAniCnt;
                    }
                    else
                    {
                        tNewItem.SetState(LevelUpRewardItem.STATE.ON, false);
                    }
                }
                else
                {
                    tNewItem.SetState(LevelUpRewardItem.STATE.OFF, false);
                }

                tNewItemList.Add(tNewItem);
                tWidth += _kITEM_WIDTH + _kMARGIN; // item size
            }

        _levelUpRewardItems = tNewItemList.ToArray();
        // Total width minus the trailing gap: three items give 549, so ContentLength is 543.
        _scrollAbleArea.ContentLength = tWidth - _kMARGIN;

        // Scrolls to the first item of the pending definition. With items 2, 3 and 4 belonging to
        // a three-reward definition, _rewardingItemIdx is 4 and the target is 4 - 2 = 2.
        if (_rewardingNoviceDefinition != null)
        {
            // -1 is current getted
            MoveToScrollPositionByIdx(_rewardingItemIdx - (_rewardingNoviceDefinition.RewardList.Count - 1));
        }
    }

    private void OnAniComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        --_playingAniCnt;
        if (_playingAniCnt == 0)
        {
            CreateConfirmPopup();
        }
    }

    // 확인 버튼.
    private void CreateConfirmPopup()
    {
        // Both buttons do the same thing: they refresh LocalNewController and, when the rewarding
        // item is the last item in the track, follow with the all-rewards-finished popup.
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DIALOGUES_SHOP_BOX_1"),
                                 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM,
                                 () => { LocalNewController.Shared.Refresh(); if (_rewardingItemIdx == _levelUpRewardItems.Length - 1) CreateAllRewardFinishedPopup(); },
                                 () => { LocalNewController.Shared.Refresh(); if (_rewardingItemIdx == _levelUpRewardItems.Length - 1) CreateAllRewardFinishedPopup(); });
    }

    private void CreateAllRewardFinishedPopup()
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_BONUS_CLEAR_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_BONUS_CLEAR_DESC"),
                                 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM, null, null);
    }

    /// <summary>
    /// Converts an item index to the scroll area's normalized value, and an index at or past the
    /// item count jumps to the end (1). Otherwise the offset idx * 183 is divided by the scrollable
    /// range; for example, idx 2 gives 366 / (ContentLength - VisibleAreaLength).
    /// </summary>
    public void MoveToScrollPositionByIdx(int idx)
    {
        if (idx >= _levelUpRewardItems.Length)
        {
            _scrollAbleArea.Value = 1;
            return;
        }

        float tWidth = 0;
        for (int i = 0; i < idx; ++i)
        {
            tWidth += _kITEM_WIDTH + _kMARGIN;
        }

        _scrollAbleArea.Value = tWidth / (_scrollAbleArea.ContentLength - _scrollAbleArea.VisibleAreaLength);
    }

    [SerializeField]
    private tk2dTextMesh _txtDesc;
    [SerializeField]
    private AlphaTextStream _alphaTextDesc;
    [SerializeField]
    private LevelUpRewardItem[] _levelUpRewardItems;
    [SerializeField]
    private tk2dUIScrollableArea _scrollAbleArea;
    [SerializeField]
    private LevelUpRewardItem _itemPrefab;

    private NoviceSupportRewardDefinition _rewardingNoviceDefinition;
    /// <summary>
    /// Stays -1 until a pending reward matches; in the dynamic layout it holds the last matching
    /// item's index.
    /// </summary>
    private int _rewardingItemIdx = -1;
    /// <summary>
    /// Number of grant animations still running; it gates Exit and triggers the confirm popup when
    /// it reaches zero.
    /// </summary>
    private int _playingAniCnt = 0;
}
