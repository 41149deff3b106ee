/*
 * One card in the secret dungeon list. Init stores a SecretDungeonData, sets the chapter title,
 * runs Refresh to choose LOCKED or OPEN and a countdown, and builds the reward icon row. Update
 * calls Refresh every frame, so the countdown keeps ticking and an expired entry is removed from
 * PlayerDungeonData and redrawn as locked. The State setter swaps the layers and loads the open or
 * closed image through SetImage, and OnDestroy unloads that texture. OnReady shows an unseal
 * confirm popup only when SecretMapCount is positive, OnConfirm sends the dungeon_unseal request,
 * and OnPlay opens the stage select popup for the chapter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SecretDungeonView : MonoBehaviour
{
    #region Fields
    [SerializeField] tk2dTextMesh _titleText;
    [SerializeField] GameObject _locked;
    [SerializeField] GameObject _disableLayer, _playLayer;
    [SerializeField] tk2dTextMesh _remainTime;
    [SerializeField] tk2dTextMesh _remainDays;
    [SerializeField] tk2dTextMesh _lockTime;
    [SerializeField] tk2dTextMesh _lockDays;
    [SerializeField] List<tk2dSprite> _rewardIcons = null;
    [SerializeField] List<GameObject> _goIcons = null;
    [SerializeField] Transform _trAnchor;
    [SerializeField] tk2dTextMesh _txtReward;
    [SerializeField] tk2dTextMesh _txtRewardTemp;

    /// <summary>
    /// Starts at NONE so the first assignment of LOCKED or OPEN passes the equality check in the
    /// setter and draws the layers.
    /// </summary>
    ESTATE _state = ESTATE.NONE;
    SecretDungeonData _data;
    [SerializeField] tk2dSpriteFromTexture image;
    #endregion

    #region Properties
    public ESTATE State
    {
        get
        {
            return _state;
        }

        set
        {
            // An unchanged state returns early, so the per-frame Refresh does not reload the image
            // on every frame.
            if(_state == value)
            {
                return;
            }

            _state = value;
            switch(_state)
            {
                // LOCKED and CLOSED both use the closed image; only LOCKED turns on the disable
                // and lock layers.
                case ESTATE.LOCKED:
                    _playLayer.SetActive(false);
                    _disableLayer.SetActive(true);
                    _locked.SetActive(true);

                    SetImage(_data.DungeonCloseImg);
                break;

                case ESTATE.CLOSED:
                    _playLayer.SetActive(false);
                    _disableLayer.SetActive(false);
                    _locked.SetActive(false);
                    SetImage(_data.DungeonCloseImg);
                    break;

                case ESTATE.OPEN:
                    _disableLayer.SetActive(false);
                    _locked.SetActive(false);
                    _playLayer.SetActive(true);
                    SetImage(_data.DungeonOpenImg);
                    break;
            }
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Close handler for the unseal popup. It closes the popup first, then on OK posts
    /// dungeon_unseal with the player id parameters plus this dungeon's ID. Refresh runs only when
    /// the response reports success, and Cancel does nothing further.
    /// </summary>
    public void OnConfirm(Popup p, PopupResult result)
    {
        p.Exit();
        switch(result)
        {
            case PopupResult.OK:
                var param = NetHelper.PlayerIdParam;
                param["dungeon"] = _data.ID;
                NetCommunicator.NewRequest("dungeon_unseal", param, "dungeon_unseal", null,
                    (res) =>
                    {
                        if(res.IsSucceed) Refresh();
                    }
                ).Call(true);
                break;
            
            case PopupResult.CANCEL:
                break;
        }
    }

    /// <summary>
    /// The map check comes first, so a player with no maps sees the error popup instead of the
    /// unseal confirmation.
    /// </summary>
    void OnReady()
    {
        if (!CheckGoToBattle())
            return;

        SimpleMessageBoxPopup popup =
                PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
        popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNSEAL_DESC");
        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNSEAL_TITLE");
        popup.OnClose += OnConfirm;
        popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
    }


    /// <summary>
    /// A SecretMapCount of zero or below shows a confirm-style error popup with no handlers and
    /// returns false; any positive count returns true.
    /// </summary>
    bool CheckGoToBattle()
    {
        if (PlayerInfo.Shared.SecretMapCount <= 0)
        {
            ServerError.CreateErrorPopup(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_NODUNGEONKEY_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_NODUNGEONKEY_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.CONFIRM,
                ServerError.ErrorHandler.None,
                ServerError.ErrorHandler.None,
                null);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens the stage select popup for the chapter whose ID equals this dungeon's ID.
    /// </summary>
    public void OnPlay()
    {
        SecretDungeonSelectUI selectUI = PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonSelectUI, false).GetComponent<SecretDungeonSelectUI>();
        selectUI.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_data.ID));
    }

    /// <summary>
    /// Running every frame keeps the countdown labels current and catches the moment a window ends.
    /// </summary>
    void Update()
    {
        Refresh();
    }

    /// <summary>
    /// Returns whether Refresh left the card OPEN. A chapter definition with this ID has to exist,
    /// because its Name is read directly.
    /// </summary>
    public bool Init(SecretDungeonData dd)
    {
        _data = dd;

        string chapterName = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_data.ID).Name;
        _titleText.text = TextLocaleDefinition.GetCurrentLocaleText(chapterName);
        bool isOpen = Refresh();
        SetRewardList();
        return isOpen;
    }

    /// <summary>
    /// Collects first-clear rewards from every stage of this chapter and keeps one definition per
    /// Type, the one with the highest AddStatPoint. For example, rewards of type A with 5, then A
    /// with 8, then B with 3 give [A8, B3]. A later A with 8 is not taken, because only a strictly
    /// larger value replaces the stored one.
    /// </summary>
    void SetRewardList() {
        List<AddStatItemDefinition> defs = new List<AddStatItemDefinition>();

        foreach(StageDefinition stage in LocalDatabase.Shared.GetDefinitions<StageDefinition>()) {
            if(stage.ChapterID == _data.ID && !string.IsNullOrEmpty(stage.FirstClearRewardValueKey)) {
                AddStatItemDefinition statDef = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(stage.FirstClearRewardValueKey);
                if(statDef != null) {
                    // idx stays -1 when the type is already present but the new point is not
                    // larger, so the stored entry is kept.
                    int idx = -1;
                    bool isThere = false;
                    for(int i = 0 ; i < defs.Count ; i++) {
                        if(defs[i].Type == statDef.Type) {
                            isThere = true;
                            if(defs[i].AddStatPoint < statDef.AddStatPoint) idx = i;
                            break;
                        }
                    }

                    if(isThere) {
                        if(idx >= 0) defs[idx] = statDef;
                    }
                    else defs.Add(statDef);
                }
                
            }
        }

        // With no rewards, the icon row and reward text are hidden and the placeholder text is
        // shown.
        if(defs.Count == 0) {
            _trAnchor.gameObject.SetActive(false);
            _txtReward.gameObject.SetActive(false);
            _txtRewardTemp.gameObject.SetActive(true);

        } 
        else {
            _trAnchor.gameObject.SetActive(true);
            _txtReward.gameObject.SetActive(true);
            _txtRewardTemp.gameObject.SetActive(false);

            // Icons fill from the last slot backwards. With 4 slots and 2 rewards, slots 3 and 2
            // get sprites and then slots 0 and 1 are hidden. The break drops any rewards beyond
            // the slot count.
            int idx = _rewardIcons.Count - 1;
            foreach(AddStatItemDefinition def in defs) {
                _rewardIcons[idx].SetSprite(def.Texture);
                _goIcons[idx].SetActive(true);
                idx--;
                if(idx < 0) break;
            }
            for(int i = 0 ; i <= idx ; i++) {
                _goIcons[i].SetActive(false);
            }

            // reward & 위치조정
            float tempSize = defs.Count * 30 + (defs.Count-1) * 3 + 3; // 이미지30, 간격3, 보상과이미지간격3, text
            // Worked example: 2 rewards give 2*30 + 1*3 + 3 = 66. With a text width of 40 the row
            // is 106 wide, so startX is -53. The icons start at -53 and the text at 13, which
            // centres the row on x 0.
            var textSize = _txtReward.GetEstimatedMeshBoundsForString(_txtReward.text);
            var startX = (tempSize + textSize.size.x) / -2f;
            _trAnchor.SetLocalX(startX);
            _txtReward.transform.SetLocalX(startX + tempSize);
        }
    }

    /// <summary>
    /// Returns true only when the card ends up OPEN. An entry for this ID in PlayerDungeonData
    /// selects the first branch, which shows time until closing; the second branch shows time until
    /// opening. When an open entry has run out, its key is removed and Refresh calls itself once,
    /// which then takes the locked branch.
    /// </summary>
    bool Refresh()
    {
        if (PlayerDungeonData.ContainsKey(_data.ID))
        {
            if (_data.Type == EDUNGEON_TYPE.WEEKDAY)
            {
                // The sign of DaysOnWeekday drives both branches. A positive value shows days: 6
                // shows the no-condition text, and any other value is shown as days+1, so 2 reads
                // as 3.
                int days = _data.DaysOnWeekday();
                if (days > 0)
                {
                    if (days == 6)
                    {
                        _remainDays.gameObject.SetActive(true);
                        _remainTime.gameObject.SetActive(false);
                        _remainDays.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_CONDITION_NONE");
                    }
                    else
                    {
                        _remainDays.gameObject.SetActive(true);
                        _remainTime.gameObject.SetActive(false);
                        _remainDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_DAYS"), days+1);
                    }
                }
                else
                {
                    // This is the next UTC midnight: add a day, then remove the time of day. At
                    // 21:30 UTC, leftTime is 2 h 30 min and shows as 02:30:00.
                    DateTime now = System.DateTime.UtcNow.AddDays(1);
                    now = now.Add( -now.TimeOfDay );
                    TimeSpan leftTime = now - System.DateTime.UtcNow;

                    // Negative days, or no time left, ends the open window. The key is removed,
                    // the recursive call redraws the card as locked, and false is returned without
                    // setting OPEN.
                    if (days < 0 || leftTime.Ticks <= 0)
                    {
                        PlayerDungeonData.RemoveKey(_data.ID);
                        Refresh();
                        return false;
                    }

                    _remainDays.gameObject.SetActive(false);
                    _remainTime.gameObject.SetActive(true);
                    _remainTime.text = string.Format("{0:00}:{1:00}:{2:00}",
                                                     leftTime.Hours,
                                                     leftTime.Minutes,
                                                     leftTime.Seconds);
                }
            }
            else if(_data.Type == EDUNGEON_TYPE.NORMAL)
            {
                // NORMAL dungeons close at DoneDate. One day or more shows whole Days, which are
                // truncated, so 1 day 23 hours shows 1. Under a day shows hh:mm:ss, and once
                // DoneDate has passed the entry is removed as above.
                TimeSpan leftTime = _data.DoneDate - System.DateTime.UtcNow;

                if (leftTime.Days > 0)
                {
                    _remainDays.gameObject.SetActive(true);
                    _remainTime.gameObject.SetActive(false);
                    _remainDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_DAYS"), leftTime.Days);
                }
                else if (leftTime.Ticks > 0)
                {
                    _remainDays.gameObject.SetActive(false);
                    _remainTime.gameObject.SetActive(true);
                    _remainTime.text = string.Format("{0:00}:{1:00}:{2:00}",
                                                     leftTime.Hours,
                                                     leftTime.Minutes,
                                                     leftTime.Seconds);
                }
                else
                {
                    PlayerDungeonData.RemoveKey(_data.ID);
                    Refresh();
                    return false;
                }
            }

            State = ESTATE.OPEN;
        }
        else
        {
            if (_data.Type == EDUNGEON_TYPE.WEEKDAY)
            {
                // The value is negated so that a positive result counts days until opening, shown
                // as days+1 like the open branch. Zero or below shows the time to the next UTC
                // midnight.
                int days = -_data.DaysOnWeekday();
                if (days > 0)
                {
                    _lockDays.gameObject.SetActive(true);
                    _lockTime.gameObject.SetActive(false);
                    _lockDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_OPEN_DAYS"), days+1);
                }
                else
                {
                    DateTime now = System.DateTime.UtcNow.AddDays(1);
                    now = now.Add( -now.TimeOfDay );
                    TimeSpan leftTime = now - System.DateTime.UtcNow;

                    _lockDays.gameObject.SetActive(false);
                    _lockTime.gameObject.SetActive(true);
                    _lockTime.text = string.Format("{0:00}:{1:00}:{2:00}",
                                                     leftTime.Hours,
                                                     leftTime.Minutes,
                                                     leftTime.Seconds);
                }
            }
            else if(_data.Type == EDUNGEON_TYPE.NORMAL)
            {
                // NORMAL dungeons open at StartDate. If StartDate has already passed and there is
                // still no entry in PlayerDungeonData, the days label shows the literal "NO DATA".
                TimeSpan leftTime = _data.StartDate - System.DateTime.UtcNow;

                if (leftTime.Ticks > 0)
                {
                    if (leftTime.Days > 0)
                    {
                        _lockDays.gameObject.SetActive(true);
                        _lockTime.gameObject.SetActive(false);
                    _lockDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_OPEN_DAYS"), leftTime.Days);
                    }
                    else
                    {
                        _lockDays.gameObject.SetActive(false);
                        _lockTime.gameObject.SetActive(true);
                        _lockTime.text = string.Format("{0:00}:{1:00}:{2:00}",
                                                     leftTime.Hours,
                                                     leftTime.Minutes,
                                                     leftTime.Seconds);
                    }
                }
                else
                {
                    _lockDays.gameObject.SetActive(true);
                    _lockTime.gameObject.SetActive(false);
                    _lockDays.text = "NO DATA";
                }
            }

            State = ESTATE.LOCKED;
        }

        if(State == ESTATE.OPEN)
        {
            return true;
        }

        return false;
    }
    #endregion

    #region Enum
    public enum ESTATE
    {
        NONE,
        LOCKED,
        CLOSED,
        OPEN
    }
    #endregion


	/// <summary>
	/// The renderer is hidden first, so a failed load leaves the image hidden instead of showing
	/// the previous texture. The load path is the Dungeon bundle type name, a slash, then the
	/// texture name. On success, pixelsPerMeter is set to 1 and the sprite is rebuilt with the new
	/// texture.
	/// </summary>
	void SetImage(string textureName) {
        image.renderer.enabled = false;

        object obj = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Dungeon, textureName));
        if(obj != null) {
            image.renderer.enabled = true;
            image.texture =
                obj as Texture2D;

            image.spriteCollectionSize.pixelsPerMeter = 1;
            image.ForceBuild();
        }
		
	}

    /// <summary>
    /// Unloads the texture last assigned by SetImage and clears the reference, so the sprite no
    /// longer points at an unloaded asset.
    /// </summary>
    void OnDestroy() {
        if(image != null && image.texture != null) {
            Resources.UnloadAsset(image.texture);
            image.texture = null;
        }
    }
}
