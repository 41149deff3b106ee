/*
 * Runs the mailbox popup. It lists the mails held in LocalDatabase as MailData in a recycled
 * scroll list and sends receive requests for one mail or for all of them. Pooling registers a pool
 * of six row objects, Init takes those rows from the pool, SetViews sizes the list, and
 * OnScrollItemUpdate binds each visible row to the mail at its index. Accepting a mail first
 * checks hero or weapon capacity, then either opens a MailConfirmUI or calls the server directly.
 * Each success callback reads the MailResultData left in LocalDatabase, shows a reward popup,
 * rebuilds the list and then removes those results.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A Popup that PopupUIManager shows and that Exit pops again. Each pooled MailView row gets this
/// manager and its own MailData in OnScrollItemUpdate, so rows can reach OnAccept.
/// </summary>
public class MailUIManager : Popup
{
    /// <summary>
    /// Key shared by Pooling, which registers the pool, and Init, which grabs rows from it. Both
    /// must use the same string or Init draws from a different pool.
    /// </summary>
    public const string kMESSAGE_ITEM_UI_POOL_KEY = "message.item.ui.pool";
    /// <summary>
    /// Number of row objects both preloaded by Pooling and grabbed by Init. The recycled list
    /// reuses these six rows for any number of mails, so it must cover the rows visible at once.
    /// </summary>
    public const int kMESSAGE_ITEM_UI_POOL_COUNT = 6;
    private float _kMessageViewYSize;

    [SerializeField]
    tk2dUIScrollableArea _scrollArea;
    [SerializeField]
    RecycleScrollContainer _recycleContainer;
    [SerializeField]
    GameObject _textNoMail;
    [SerializeField]
    tk2dTextMesh _textHelp;
    [SerializeField]
    tk2dSlicedSprite _bglineLeft;
    [SerializeField]
    tk2dSlicedSprite _bglineRight;

    /// <summary>
    /// MailView components of the pooled rows, in the order Init grabbed them. Nothing else in this
    /// class reads the list; rows are reached through the container instead.
    /// </summary>
    List<MailView> _views = new List<MailView>();

    /// <summary>
    /// Points at the live popup from Awake until OnDestroy, and is null otherwise.
    /// </summary>
    static MailUIManager _instance = null;
    /// <summary>
    /// Static access to the open mailbox, or null when none exists. Callers must check for null.
    /// </summary>
    public static   MailUIManager Instance
    {
        get { return _instance; }
    }
		
    /// <summary>
    /// Called when the popup opens. It plays the menu sound, centres the side lines around the help
    /// text, fills the container with six pooled rows and builds the list. Running it twice would
    /// add another six rows to the container and to _views.
    /// </summary>
    public override void Init()
    {
        AudioManager.Shared.Play("SND_MENU_MESSAGE");
        
        // Gap in local units kept between each edge of the help text and its side line.
        float spaceing = 12f;
        
        // Measures the text as it will render. Only its width is used. For a width of 200, each
        // line sits 100 + 12 = 112 units from the centre, at -112 and +112.
        Bounds b = _textHelp.GetEstimatedMeshBoundsForString(_textHelp.text);
        _bglineLeft.transform.SetLocalX(-(b.size.x * 0.5f + spaceing));
        _bglineRight.transform.SetLocalX(b.size.x * 0.5f + spaceing);

        for(int i = 0; i < kMESSAGE_ITEM_UI_POOL_COUNT; ++i)
        {
            // Takes a row from the pool that Pooling set up under this key. HandlePool_OnGrabItem
            // reactivates it before it is handed to the container.
            RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kMESSAGE_ITEM_UI_POOL_KEY).GetComponent<RecycleScrollItem>();
            // Adds the row object itself to the container. The per-mail size entries are added
            // separately in SetViews.
            _recycleContainer.AddItemObject(item);
            _views.Add(item.GetComponent<MailView>());
        }

        // Hooked up before SetViews builds the list, so any row refresh triggered by the rebuild
        // already reaches OnScrollItemUpdate.
        _recycleContainer.onUpdateItem = OnScrollItemUpdate;
        SetViews();
    }

    /// <summary>
    /// Closes the mailbox. The player info bar is refreshed first, because received mail can change
    /// the resources it shows. The popup is then removed from PopupUIManager's list. The lootcrate
    /// receive path also calls this to close the mailbox after its animation popup opens.
    /// </summary>
    public override void Exit()
    {
        PlayerInfoBar.Shared.UpdateSimplePlayerInfo();
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Runs when this popup becomes active again, for example after a confirm or reward popup on
    /// top of it closes. It refreshes the new-item markers and rebuilds the list, because mails may
    /// have been received while it was covered.
    /// </summary>
    public override void OnReactive()
    {
        base.OnReactive();
        LocalNewController.Shared.Refresh();
        SetViews();
    }

    // Use this for initialization
    public void Awake()
    {
        // 이미 인스턴스가 생성되어있다 -> 버그
        if (_instance != null && _instance != this)
        {
            // Keeps a single mailbox alive. An older instance's whole GameObject is destroyed at
            // once, before this one takes the static slot.
            DestroyImmediate(_instance.gameObject);
        }

        _instance = this;
    }

    /// <summary>
    /// Unity calls this once before the first frame, after Awake. It only reports the mailbox entry
    /// to analytics.
    /// </summary>
    void Start()
    {
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Message_Enter, EventAnalysisManager.EPARAM_TYPE.Message);

        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 12);
    }

    #region UI Methods

    /// <summary>
    /// Clears the singleton so Instance does not keep pointing at a destroyed popup. It runs for
    /// whichever instance is destroyed, including one destroyed from a newer Awake.
    /// </summary>
    public void OnDestroy()
    {
        _instance = null;
    }



    /// <summary>
    /// Handler for receiving all mails. It scans the stored mails and sends the bulk request only
    /// if at least one mail is of a type outside the listed hero, weapon, gacha, choice, bread,
    /// stat, box, buff, ring and costume types. It returns after the first such mail, so RequestAll
    /// runs at most once per call. If every mail is of a listed type, or there is no mail, nothing
    /// is sent.
    /// </summary>
    void OnAcceptAll()
    {
        // Read fresh on each call, so the scan sees the current mailbox rather than the one shown
        // at Init.
        MailData[]      datas = LocalDatabase.Shared.GetDefinitions<MailData>();

        foreach (MailData data in datas)
        {
            if(data.ItemType != MailData.EITEM_TYPE.ITEM_GACHA_HERO &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_GACHA_WEAPON &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_CHOICE_HERO &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_HERO &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_WEAPON &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_BREAD &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_ADDSTATITEM &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_RANDOMBOX &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_RANDOMBOX_LOOTCRATE &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_EXP_BUFF &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_POINT_BUFF &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_ABILITY_BUFF &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_RING &&
               data.ItemType != MailData.EITEM_TYPE.ITEM_COSTUME)
            {
                RequestAll();
                return;
            }
        }
    }

    /// <summary>
    /// Public entry for accepting one mail. It hands the mail to RequestOnce, which decides between
    /// a confirm popup and a direct server call.
    /// </summary>
    public void OnAccept(MailData data)
    {
        RequestOnce(data);
    }

    #endregion

    #region Request Methods

    /// <summary>
    /// Asks the server to receive all mails in one request. On success, the callback builds the
    /// combined reward popup from the MailResultData the response stored. It then logs analytics,
    /// rebuilds the list, reports how many results came back, and finally removes the results. The
    /// removal must come last, because both the popup and the count read those results.
    /// </summary>
    void RequestAll()
    {
        NetCommunicator.Request comm = NetCommunicator.NewRequest("receive_mail_all_fin",  NetHelper.PlayerIdParam, "receive_mail", null,
                                                          (NetCommunicator.Response res) => {
                                                              if (res.IsSucceed)
                                                              {
                                                                  CreateRewardPopup();

                                                                  EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Message_Get_Multi, EventAnalysisManager.EPARAM_TYPE.Message);

                                                                  SetViews();

                                                                  // Counted before RemoveDefinitions below, so
                                                                  // checkCgpReward receives the number of mails just
                                                                  // received, for example 4 for four results.
                                                                  MailResultData[] datas = LocalDatabase.Shared.GetDefinitions<MailResultData>();
                                                                  EventAnalysisManager.Inst.checkCgpReward("message",datas.Length);

                                                                  LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
                                                              }
                                                          });
        // Sends the request. The response is handled later in the callback above.
        comm.Call(true);

        // Issued right after Call, outside the response callback. It marks the tracked hero,
        // weapon, quest and achievement data for refresh whether or not the request succeeds.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO, 
                                                          PlayerTrackingType.GET_WEAPON, 
                                                          PlayerTrackingType.QUEST, 
                                                          PlayerTrackingType.USER_ATTAINMENT);
    }
    
    /// <summary>
    /// Receives one mail. Hero-type and weapon-type mails are refused with an error popup when the
    /// owned count is already at its maximum. The first refused popup offers a jump to the hero
    /// screen and the second to the weapon screen. After that, the mail type picks the route.
    /// Gacha, choice, costume and ability-buff mails go to a MailConfirmUI given this manager.
    /// Every other type is sent straight to the server as a receive_mail request.
    /// </summary>
    void RequestOnce(MailData data)
    {
        if (data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_HERO || 
            data.ItemType == MailData.EITEM_TYPE.ITEM_HERO ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_HERO)
        {
            // 최대 수 초과 체크.
            if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
            {
                // 에러
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.OK_CANCEL,
                                             ServerError.ErrorHandler.GO_TO_HERO,
                                             ServerError.ErrorHandler.None,
                                             null);
                return;
            }
        }
        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON || 
                 data.ItemType == MailData.EITEM_TYPE.ITEM_WEAPON ||
                 data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON)
        {
            // 최대 수 초과 체크.
            if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
            {
                // 에러
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_WEAPON"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.OK_CANCEL,
                                             ServerError.ErrorHandler.GO_TO_WEAPON,
                                             ServerError.ErrorHandler.None,
                                             null);
                return;
            }

        }

        // Gacha mails open a MailConfirmUI through Set, while choice mails below use SetChoice.
        // Both are passed this manager and the mail, so the confirm popup can call back.
        if (data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_HERO || data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON)
        {
            MailConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MailConfirmUI, false).GetComponent<MailConfirmUI>();
            ui.Set(this, data);
        }
        else if( data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_HERO || data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON)
        {
            MailConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MailConfirmUI, false).GetComponent<MailConfirmUI>();
            ui.SetChoice(this, data);
        }
        else if( data.ItemType == MailData.EITEM_TYPE.ITEM_ABILITY_BUFF)
        {
            // With no active buff, the confirm popup opens directly. Otherwise a caution popup
            // opens first, and only its OK action opens the same confirm popup. Cancelling does
            // nothing.
            if (PlayerInfo.Shared.BuffCount <= 0)
            {
                MailConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MailConfirmUI, false).GetComponent<MailConfirmUI>();
                ui.SetBuff(this, data);
            }
            else
            {
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CAUTION_BUFF_TITLE"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_CAUTION_BUFF_DESC"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.OK_CANCEL,
                                             () => {
                                                MailConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MailConfirmUI, false).GetComponent<MailConfirmUI>();
                                                ui.SetBuff(this, data);
                                             },
                                             null);
            }
        }
        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_COSTUME)
        {
            MailConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MailConfirmUI, false).GetComponent<MailConfirmUI>();
            ui.SetCostume(this, data);
        }
        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_HERO || 
            data.ItemType == MailData.EITEM_TYPE.ITEM_BREAD ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_ADDSTATITEM ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_WEAPON ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_RANDOMBOX ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_RANDOMBOX_LOOTCRATE ||
            data.ItemType == MailData.EITEM_TYPE.ITEM_RING)
        {
            // 공통 메일 처리
			var mailidparam = NetHelper.PlayerIdParam;
			// Adds this mail's ID to the player-id parameters, so the server receives exactly this
			// mail.
			mailidparam.Add("mailid",data.ID);
			
            NetCommunicator.Request comm = NetCommunicator.NewRequest("receive_mail", mailidparam, "receive_mail", null,
                                (NetCommunicator.Response res) => 
                                {
                                    if( res.IsSucceed )
                                    {
                                        // The result is keyed by the mail ID. It is read before
                                        // RemoveDefinitions at the end of this callback, which
                                        // would otherwise discard it.
                                        MailResultData mailResult = LocalDatabase.Shared.GetDefinition<MailResultData>(data.ID);

                                        SetViews();

                                        if (data.ItemType == MailData.EITEM_TYPE.ITEM_RANDOMBOX)
                                        {
                                            // Random boxes show an opening animation that gets
                                            // this manager, the result and the mail's item amount.
                                            // Unlike the lootcrate below, the mailbox stays open.
                                            RandomBoxOpenAni spAni = PopupUIManager.Shared.CreatePopup(PopupType.RandomBoxOpenAni, true).GetComponent<RandomBoxOpenAni>();
                                            spAni.SetMail(this, mailResult, data.ItemAmount);
                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_RANDOMBOX_LOOTCRATE)
                                        {
                                            RandomLootcrateBoxOpenAni spAni = PopupUIManager.Shared.CreatePopup(PopupType.RandomLootcrateBoxOpenAni, true).GetComponent<RandomLootcrateBoxOpenAni>();
                                            spAni.SetMail(this, mailResult, data.ItemAmount);

                                            // The lootcrate path closes the mailbox right after
                                            // starting its animation popup.
                                            Exit();
                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_HERO)
                                        {
                                            // A received hero opens the hero-get confirm in single
                                            // mode with the unit definition from the result's
                                            // CharID. Closing it refreshes the new-item markers.
                                            GachaGetConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
                                            ui.OnSingleConfirm();

                                            ui.Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(mailResult.CharID), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_TITLE"));
                                            ui.OnClose += (_Popup, _Result) => {
                                                LocalNewController.Shared.Refresh();
                                            };
                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_BREAD)
                                        {
                                            OwnedBreadDefinition bread = LocalDatabase.Shared.GetDefinition<OwnedBreadDefinition>(mailResult.BreadID);
                                            // The result's bread ID is looked up in the owned
                                            // breads. If it is not found, no popup is shown, but
                                            // the list was already rebuilt and the results are
                                            // still removed below.
                                            if(bread != null)
                                            {
                                                SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();

                                                singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
                                                            .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(bread.breadDefinition.name))
                                                            .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(bread.breadDefinition.name)))
                                                            .SetImage(bread.breadDefinition.textureName, LobbyUIManager.Shared.allBreadCollection, new Vector2(3,3))
                                                            .SetStar(bread.breadDefinition.grade);
                                            }
                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_ADDSTATITEM)
                                        {
                                            // Stat items follow the same pattern as bread: the
                                            // result's AddStatID is looked up, and nothing is
                                            // shown if it is missing.
                                            AddStatItemData addstat = LocalDatabase.Shared.GetDefinition<AddStatItemData>(mailResult.AddStatID);
                                            if(addstat != null)
                                            {
                                                SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();

                                                singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
                                                            .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(addstat.Definition.Name))
                                                            .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(addstat.Definition.Name)))
                                                            .SetImage(addstat.Definition.Texture,
                                                                      LobbyUIManager.Shared.allAddStatCollection, 
                                                                      new Vector2(1.5f, 1.5f));
                                            }

                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_WEAPON)
                                        {
                                            OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(mailResult.WeaponID);
                                            if(weapon != null)
                                            {
                                                // Adds the weapon to the collection before showing
                                                // it, so the collection is current by the time the
                                                // reward popup is seen.
                                                WeaponCollectionData.AddToCollection(weapon.weaponDefinition);
                                                SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();

                                                singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
                                                            .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(weapon.weaponDefinition.name))
                                                            .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(weapon.weaponDefinition.name)))
                                                            .SetWeapon(weapon.weaponDefinition);
                                            }
                                        }
                                        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_RING)
                                        {
                                            OwnedRingDefinition ring = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(mailResult.RingID);
                                            if (ring != null)
                                            {
                                                SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();

                                                singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
                                                            .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED"))
                                                            .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED")))
                                                            .SetImage(ring.ringDefinition.textureName, LobbyUIManager.Shared.allRingCollection, new Vector2(3, 3));
                                            }
                                        }

                                        // Clears every stored MailResultData, not only this
                                        // mail's, so the next receive starts from an empty result
                                        // set.
                                        LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
                                    }
                                });
            // The tracking update below runs right after this call, outside the response callback.
            comm.Call(true);

            // 보관함 수령은 NetCommunicator에서 처리 되지 않음
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO,
                                                              PlayerTrackingType.GET_WEAPON,
                                                              PlayerTrackingType.GET_RING,
                                                              PlayerTrackingType.QUEST,
                                                              PlayerTrackingType.USER_ATTAINMENT);
        }
        else if(data.ItemType == MailData.EITEM_TYPE.ITEM_EXP_BUFF)
        {
            // 공통 메일 처리
			var mailidparam = NetHelper.PlayerIdParam;
			mailidparam.Add("mailid",data.ID);
			
            NetCommunicator.Request comm = NetCommunicator.NewRequest("receive_mail", mailidparam, "receive_mail", null,
                (NetCommunicator.Response res) =>
                {
                    if (res.IsSucceed)
                    {
                        MailResultData mailResult = LocalDatabase.Shared.GetDefinition<MailResultData>(data.ID);
                        // The texture name depends on the amount received, so different buff
                        // amounts can show different images.
                        string nTexturevalue = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.EXP_BUFF, mailResult.Amount);

                        //경험치 버프 받으면 단일 레귤러 팝업을 띄워줍니다.
                        SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();

                        singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
                                    .SetUpperLabel(string.Empty)
                                    .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC"), new object[0]))
                                    .SetImage(nTexturevalue, Vector2.one)
                                    .SetLowerLabel(mailResult.Amount, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.EXP_BUFF));

                        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Message_Get_Single, EventAnalysisManager.EPARAM_TYPE.Message);

                        EventAnalysisManager.Inst.checkCgpReward("message", 1);

                        SetViews();

                        LocalDatabase.Shared.RemoveDefinitions<MailResultData>();

                        // Called after the results are removed. It only updates the player bar's
                        // experience display.
                        PlayerInfoBar.Shared.setexpbar();
                    }
                });
            comm.Call(true);
            // 보관함 수령은 NetCommunicator에서 처리 되지 않음
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST,
                                                              PlayerTrackingType.USER_ATTAINMENT);
        }
        else if (data.ItemType == MailData.EITEM_TYPE.ITEM_POINT_BUFF)
        {
            // 공통 메일 처리
            var mailidparam = NetHelper.PlayerIdParam;
            mailidparam.Add("mailid", data.ID);

            NetCommunicator.Request comm = NetCommunicator.NewRequest("receive_mail", mailidparam, "receive_mail", null,
                (NetCommunicator.Response res) =>
                {
                    if (res.IsSucceed)
                    {
                        MailResultData mailResult = LocalDatabase.Shared.GetDefinition<MailResultData>(data.ID);
                        //포인트 버프 받으면 리워드 팝업을 띄워줍니다.
                        RewardConfirmUI rewardUI = PopupUIManager.Shared.CreatePopup(PopupType.RewardConfirmUI, false).GetComponent<RewardConfirmUI>();
                        rewardUI.SetPopup(GoodsType.POINT_BUFF, mailResult.Amount, null, null);
                        
                        //포인트 버프 받으면 단일 레귤러 팝업을 띄워줍니다.
                        EREWARD_TYPE type = EREWARD_TYPE.POINT_BUFF;
                        string nTexturevalue = EtcUtils.GetSingleRewardTextureName(type, mailResult.Amount);
                        SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();

                        singleReward.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
                                    .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC"), new object[0]))
                                    .SetImage(nTexturevalue, Vector2.one)
                                    .SetLowerLabel(mailResult.Amount, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.EXP_BUFF));

                        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Message_Get_Single, EventAnalysisManager.EPARAM_TYPE.Message);

                        EventAnalysisManager.Inst.checkCgpReward("message", 1);

                        SetViews();

                        LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
                    }
                });
            comm.Call(true);

            // 보관함 수령은 NetCommunicator에서 처리 되지 않음
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST,
                                                              PlayerTrackingType.USER_ATTAINMENT);
        }
        else
        {
            // 단일 리워드 보상 창
            // 공통 메일 처리
			System.Collections.Hashtable mailidparam = NetHelper.PlayerIdParam;
			mailidparam.Add("mailid",data.ID);
			
            NetCommunicator.Request comm = NetCommunicator.NewRequest("receive_mail", mailidparam, "receive_mail", null,
                                (NetCommunicator.Response res) =>
                                {
                                    if( res.IsSucceed )
                                    {
                                        // Uses the no-argument overload, which reads the results
                                        // from LocalDatabase. It must run before RemoveDefinitions
                                        // below or the popup would be empty.
                                        CreateRewardPopup();
                                        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Message_Get_Single, EventAnalysisManager.EPARAM_TYPE.Message);

                                        EventAnalysisManager.Inst.checkCgpReward("message", 1);

                                        SetViews();

                                        LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
                                    }
                                });
            comm.Call(true);

            // 보관함 수령은 NetCommunicator에서 처리 되지 않음
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST,
                                                              PlayerTrackingType.USER_ATTAINMENT);
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds the list from the MailData currently stored. With no mail, it hides the scroll area
    /// and container and shows the placeholder. Otherwise it adds one size entry of 93 per mail,
    /// resets the container, copies its scroll size to the scroll area and scrolls back to the top.
    /// Rows are bound later, through OnScrollItemUpdate.
    /// </summary>
    public void SetViews()
    {
        MailData[] datas = LocalDatabase.Shared.GetDefinitions<MailData>();
        int itemCount = datas.Length;

        if (itemCount == 0)
        {
            _scrollArea.gameObject.SetActive(false);
            _recycleContainer.gameObject.SetActive(false);
            _textNoMail.SetActive(true);
        }
        else
        {
            _scrollArea.gameObject.SetActive(true);
            _recycleContainer.gameObject.SetActive(true);
            _textNoMail.SetActive(false);

            // Reset Container
            _recycleContainer.ClearItemInfo();

            for (int i = 0; i < itemCount; ++ i)
            {
                // One entry per mail, all with the same size of 93. The entry's position in this
                // order is the index OnScrollItemUpdate uses into the MailData array.
                _recycleContainer.AddItemInfo(93f);
            }

            _recycleContainer.Reset();
            // Taken after Reset, so the scroll area uses the size the container just computed for
            // the new entries.
            _scrollArea.ContentLength = _recycleContainer._scrollSize;
            _scrollArea.scrollBar.Value = 0f;
        }
    }

    #region Utility

    /// <summary> 최근 수령한 데이터로 보상 창 생성. 우편함에 연동된 붓박스에서도 이 함수를 호출 하기 때문에 이 경우 LocalDatabase 의 MailResultData 를 세팅해주는 별도 루틴을 타야함.</summary>
    void CreateRewardPopup()
    {
        // Reads every result currently stored, so it shows whatever the last receive left there.
        // The callers remove those results only after this returns.
        MailResultData[] datas = LocalDatabase.Shared.GetDefinitions<MailResultData>();
        CreateRewardPopup(datas);
    }

    /// <summary> 외부에서 리워드 데이터로 보상 창 생성 날리기 위함 </summary>
    public void CreateRewardPopup(params MailResultData[] datas)
    {
        if (datas == null)
        {
            return;
        }


        // Sums the amounts for each item type. For example, two gold results of 100 and 50 become
        // a single gold entry of 150, so each type appears once.
        Dictionary<MailData.EITEM_TYPE, int> resultRewards = new Dictionary<MailData.EITEM_TYPE, int>();

        for (int i = 0; i < datas.Length; ++i)
        {
            if (!resultRewards.ContainsKey(datas[i].ItemType))
            {
                resultRewards.Add(datas[i].ItemType, 0);
            }

            resultRewards[datas[i].ItemType] += datas[i].Amount;
        }

        MultiRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.MultiReward, false)
                                                                     .GetComponent<MultiRewardPopup>()
                                                                     .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"));

        // Empties the view before rows are added, so no rows from an earlier use of the popup
        // remain.
        popup.ClearView();

        popup.OnExit = () => {
            LocalNewController.Shared.Refresh();
        };

        // One row per summed type, in the dictionary's enumeration order. The amount is formatted
        // into the localized prefix text. Types without a case below, such as hero or weapon, get
        // no row.
        foreach (var curReward in resultRewards)
        {
            MultiRewardView newView = MultiRewardView.New();

            switch (curReward.Key)
            {
            case MailData.EITEM_TYPE.ITEM_GOLD:
            {
                popup.AddView(newView.SetIcon("ui_icon_coin_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_COIN_PREFIX"), curReward.Value), FontLinker.Get().Font2112)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_HEART:
            {
                popup.AddView(newView.SetIcon("ui_icon_heart_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), curReward.Value), FontLinker.Get().Font2126)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_HONOR:
            {
                popup.AddView(newView.SetIcon("ui_icon_fame_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_HONOR_PREFIX"), curReward.Value), FontLinker.Get().Font2112)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_JEWEL:
            {
                popup.AddView(newView.SetIcon("ui_icon_crystal_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_CRYSTAL_PREFIX"), curReward.Value), FontLinker.Get().Font2113)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_DUNGEONKEY:
            {
                popup.AddView(newView.SetIcon("ui_icon_key_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_DUNGEONKEY_PREFIX"), curReward.Value), FontLinker.Get().Font2133)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_TICKET:
            {
                popup.AddView(newView.SetIcon("ui_icon_ticket_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_TICKET_PREFIX"), curReward.Value), FontLinker.Get().Font2123)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_IRON:
            {
                popup.AddView(newView.SetIcon("ui_icon_iron_b")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_IRON_PREFIX"), curReward.Value), FontLinker.Get().Font2102)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                // Iron, powder, piece and crystal icons are scaled to half size after the row is
                // built.
                newView.Icon.scale = new Vector3(0.5f, 0.5f, 1f);
                break;
            }

            case MailData.EITEM_TYPE.ITEM_POWDER:
            {
                popup.AddView(newView.SetIcon("ui_icon_crystal_b_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_POWDER_PREFIX"), curReward.Value), FontLinker.Get().Font2113)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                newView.Icon.scale = new Vector3(0.5f, 0.5f, 1f);
                break;
            }

            case MailData.EITEM_TYPE.ITEM_PIECE:
            {
                popup.AddView(newView.SetIcon("ui_icon_crystal_b_02")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_PIECE_PREFIX"), curReward.Value), FontLinker.Get().Font2113)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                newView.Icon.scale = new Vector3(0.5f, 0.5f, 1f);
                break;
            }

            case MailData.EITEM_TYPE.ITEM_CRYSTAL:
            {
                popup.AddView(newView.SetIcon("ui_icon_crystal_b_03")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_CRYSTAL_PREFIX"), curReward.Value), FontLinker.Get().Font2113)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                newView.Icon.scale = new Vector3(0.5f, 0.5f, 1f);
                break;
            }

            case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
            {
                popup.AddView(newView.SetIcon("ui_icon_hammer_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_WEAPON_RESET_PREFIX"), curReward.Value), FontLinker.Get().Font2112)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }

            case MailData.EITEM_TYPE.ITEM_MAP_PIECE:
            {
                popup.AddView(newView.SetIcon("ui_icon_map_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MAP_PIECE_PREFIX"), curReward.Value), FontLinker.Get().Font2112)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }
            
            case MailData.EITEM_TYPE.ITEM_POINT:
            {
                popup.AddView(newView.SetIcon("ui_icon_card_01")
                                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POINT_PREFIX"), curReward.Value), FontLinker.Get().Font2102)
                                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
                break;
            }
            
            }
        }
    }

    #endregion

    /// <summary>
    /// Callback from the recycling container when a pooled row must show another entry. The row's
    /// info index selects the mail from a fresh read of LocalDatabase. The index is valid only
    /// while the stored mails match the count SetViews last used, and SetViews runs again after
    /// every successful receive.
    /// </summary>
    void OnScrollItemUpdate(RecycleScrollItem item)
    {
        MailData[] datas = LocalDatabase.Shared.GetDefinitions<MailData>();

        MailView view = item.GetComponent<MailView>();
        MailData data = datas[item._info._index];

        // Hands the row this manager along with its mail.
        view.Init(this, data);
    }

    #region RecycleScrollContainer


    /// <summary>
    /// Static setup to run before Init grabs rows. Registers the mail-row pool once per pool
    /// manager and returns early if the key already exists. New objects are built from the
    /// UI/MailUI/MailView resource, and six are requested through Pooling.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(kMESSAGE_ITEM_UI_POOL_KEY))
        {
            // Pool Create
            GameObjectPoolManager.PoolContext    pool = pool_manager.GetOrNewPoolContext(kMESSAGE_ITEM_UI_POOL_KEY);

            pool.ResourceKey         = "UI/MailUI/MailView";
            pool.UserTag             = null;
            // Grab and release handlers only switch activity and parenting. Row content is set
            // later by OnScrollItemUpdate.
            pool.OnGrabItem         += HandlePool_OnGrabItem;
            pool.OnReleaseItem      += HandlePool_OnReleaseItem;
            pool.InstantiateFunc     = (GameObjectPoolManager.PoolContext _c) => {
                // Loads the prefab by the context's ResourceKey on each instantiation. The result
                // is cast with as, so anything that is not a GameObject comes back as null.
                GameObject  new_o       = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return      new_o;
            };
            pool.Pooling(kMESSAGE_ITEM_UI_POOL_COUNT);
        }
    }

    /// <summary>
    /// Detaches a returned row from its parent and deactivates it, so it no longer follows or shows
    /// under the closed mailbox.
    /// </summary>
    static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.SetActive(false);
    }

    /// <summary>
    /// Reactivates a row when it leaves the pool, undoing the deactivation done on release.
    /// </summary>
    static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
    #endregion

}
