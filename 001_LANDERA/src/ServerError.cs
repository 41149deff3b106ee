/*
 * Turns network failures and server-sent error descriptions into message popups, then runs a
 * follow-up action chosen by the button pressed. Init hooks the shared NetCommunicator's error and
 * unreachable events to HandleError and HandleInternetNotReachable, which show a fixed popup whose
 * confirm action returns to the title. ParseRemote reads a server hashtable into popup texts, a
 * style, two ErrorHandler values and an optional list of definitions to refresh, then passes them
 * to the extended CreateErrorPopup. That popup's close callback first re-requests any listed
 * definitions and, once every reply is in, calls ExcuteHandler, which maps each ErrorHandler value
 * to a scene change, a popup or a request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using JsonFx.Json;


public class ServerError
{
    /// <summary>
    /// Protected so that instances come through Shared; the constructor itself does nothing.
    /// </summary>
    protected ServerError()
    { }

    /// <summary>
    /// Backing field for the lazily created single instance; it stays null until Shared is first
    /// read.
    /// </summary>
    protected static ServerError _shared = null;
    /// <summary>
    /// Creates the instance on the first read and returns that same object on every later read.
    /// </summary>
    public static ServerError Shared
    {
        get
        {
            if (_shared == null)
                _shared = new ServerError();
            return _shared;
        }
    }

    /// <summary>
    /// ParseRemote matches server strings against these member names with Enum.IsDefined and
    /// Enum.Parse, so renaming a member changes which server value selects it. Go_TO_SELL_HERO has
    /// no case in ExcuteHandler, so selecting it does nothing.
    /// </summary>
    public enum ErrorHandler
    {
        None,                               // 아무것도 하지 않는다.
        RETURN_TO_TITLE,                    // 타이틀로 복귀
        SCENE_REFRESH,                      // 씬 리프레시
        GOTOSHOP_GACHA,                     // 상점 - 가챠
        GOTOSHOP_GOLD,                      // 상점 - 골드
        GOTOSHOP_JEWEL,                     // 상점 - 보석
        GOTOSHOP_HEART,                     // 고기 충전 상점
        GOTOSHOP_DUNGEON_KEY,               // 상점 - 보석 // 던전 입장권 구입
        GO_TO_HONOR,                        // 랭킹 보상 UI
        GO_TO_WEAPON,                        // 장비 UI
        GO_TO_HERO,                         // 유닛 UI
        GO_TO_LOBBY,                        // 로비로 이동
        GO_TO_TRAIN_OF_LEADER,              // 넘버1 히어로 수련 UI
        GO_TO_ADDSTAT_OF_LEADER,            // 넘버1 히어로 능력 강화 UI
        Go_TO_SELL_HERO,                    // 히어로 판매 상자가 꽉찼음!
        LoginGPGS,                          // 세션이 끊겼을 때 강제 로그인(웹 로그인용)
        ShutDown,                           // 게임 강제종료
        FRIENDLIST_REFRESH,                 // 친구 리스트 갱신.
        SOUL_REFRESH,// 영혼의 균열
        GO_TO_WEAPON_RING,// 장비 반지 UI
    }

    /// <summary>
    /// Subscribes the two network callbacks. Each handler is removed before it is added, so calling
    /// Init again does not attach a second copy that would show a duplicate popup.
    /// </summary>
    public void Init()
    {
        NetCommunicator.Shared.OnError -= HandleError;
        NetCommunicator.Shared.OnError += HandleError;

        NetCommunicator.Shared.OnInternetNotReachable -= HandleInternetNotReachable;
        NetCommunicator.Shared.OnInternetNotReachable += HandleInternetNotReachable;
    }

    /// <summary>
    /// 서버 에러 핸들링 처리함수
    /// </summary>
    public void HandleError(NetCommunicator.SendContext requests, string error)
    {
        // Any loading overlay is closed before the error popup is built.
        ShotLoading.Shared.Exit();

        if (Config.IsDebug == true)
        {
            Debug.LogError("OnError context = " + requests.ToString() + "\n" + " error msg : " + error);
        }


        //에러처리가 통합됨에 따라 에러 타입을 체크하는 로직은 뺌.
        string msg_text = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_NORESPONSE");

        // The message defaults to the no-response text. Only an error string containing "Could not
        // resolve host" switches it to the unable-to-connect text.
        if (error.Contains("Could not resolve host") == true)
            msg_text = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_CONNECT");

        // When Config.IsDebug is true, the raw error is appended below the localized message, for
        // example the no-response text, a newline, then the transport's error string.
        if (Config.IsDebug == true)
        {
            msg_text = msg_text + "\n" + error;
        }

        // Passing ErrorHandler values selects the extended overload: confirm runs RETURN_TO_TITLE,
        // cancel runs None, and no definitions are refreshed.
        CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE")
                        , msg_text
                        , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
                        , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
                        , SimpleMessageBoxPopup.Style.ERROR
                        , ErrorHandler.RETURN_TO_TITLE
                        , ErrorHandler.None
        );
    }

    /// <summary>
    /// 인터넷 연결 확인 함수
    /// </summary>
    public void HandleInternetNotReachable() 
    {
        // Builds the same popup as HandleError, but always with the unable-to-connect message and
        // never with debug detail; confirm returns to the title.
        CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_CONNECT")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
            , SimpleMessageBoxPopup.Style.ERROR
            , ErrorHandler.RETURN_TO_TITLE
            , ErrorHandler.None);
    }

    /// <summary>
    /// 서버로부터 에러 메시지 핸들링
    /// </summary>
    public static void ParseRemote(Hashtable h)
    {
        // Every text starts empty and the style starts as CONFIRM, so any key the server omits
        // leaves that default in the popup.
        string id = string.Empty;
        string title = string.Empty;
        string message = string.Empty;
        string confirm = string.Empty;
        string cancel = string.Empty;
        SimpleMessageBoxPopup.Style style = SimpleMessageBoxPopup.Style.CONFIRM;

        // Both actions default to None, so a button without a handler key only closes the popup.
        ErrorHandler confirmHandler = ErrorHandler.None;
        ErrorHandler cancelHandler = ErrorHandler.None;

        // Names of definitions to fetch again with a "refreshdb" request before the chosen handler
        // runs. It stays empty if the server sends no refresh_db.
        List<String> refresh_def_list = new List<string>();

        // Keys are handled in whatever order the Hashtable yields them, and unknown keys are
        // ignored. Text values are locale keys, looked up through TextLocaleDefinition rather than
        // shown as sent.
        foreach (string key in h.Keys)
        {


            switch (key)
            {
                case "id":
                    id = h[key] as string;
                    if (Config.IsDebug == true)
                    {
                        Debug.LogWarning("Error id :" + id);
                    }

                    break;

                case "refresh_db":
                    //만약 looby.xml 파일을 갱신 받아야 한다면.
                    if (null != h[key])
                    {
                        // Clear followed by AddRange makes the list hold exactly the server's
                        // array, after KyUtil.ArrayList2Array has turned the ArrayList into a
                        // string array.
                        refresh_def_list.Clear();
                        refresh_def_list.AddRange(KyUtil.ArrayList2Array<string>(h[key] as ArrayList));
                    }

                    break;

                case "popup_type":
                    if (h[key] != null)
                    {
                        // The server sends the style member name as a string, for example "ERROR",
                        // which Enum.Parse maps onto SimpleMessageBoxPopup.Style.
                        style = (SimpleMessageBoxPopup.Style)Enum.Parse(typeof(SimpleMessageBoxPopup.Style), h[key] as string);
                    }
                    break;

                case "popup_title":
                    if (h[key] != null)
                    {
                        title = TextLocaleDefinition.GetCurrentLocaleText(h[key] as string);
                    }
                    break;

                case "popup_contents":
                    if (h[key] != null)
                    {
                        message = TextLocaleDefinition.GetCurrentLocaleText(h[key] as string);
                    }
                    break;

                case "popup_confirm":
                    if (h[key] != null)
                    {
                        confirm = TextLocaleDefinition.GetCurrentLocaleText(h[key] as string);
                    }
                    break;

                case "popup_cancel":
                    if (h[key] != null)
                    {
                        cancel = TextLocaleDefinition.GetCurrentLocaleText(h[key] as string);
                    }
                    break;

                case "handler_confirm":
                    // A missing or empty value keeps None. A name that is not an ErrorHandler
                    // member falls back to RETURN_TO_TITLE, so "GO_TO_LOBBY" selects that member
                    // while an unrecognised "OPEN_MAP" leads back to the title.
                    if (h[key] != null && !String.IsNullOrEmpty(h[key] as string))
                    {

                        if (Enum.IsDefined(typeof(ErrorHandler), (string)h[key]))
                        {
                            confirmHandler = (ErrorHandler)Enum.Parse(typeof(ErrorHandler), (string)h[key]);
                        }
                        else
                        {
                            confirmHandler = ErrorHandler.RETURN_TO_TITLE;
                        }
                    }
                    break;

                case "handler_cancel":
                    // Same rules as handler_confirm, applied to the cancel button.
                    if (h[key] != null && !String.IsNullOrEmpty(h[key] as string))
                    {

                        if (Enum.IsDefined(typeof(ErrorHandler), (string)h[key]))
                        {
                            cancelHandler = (ErrorHandler)Enum.Parse(typeof(ErrorHandler), (string)h[key]);
                        }
                        else
                        {
                            cancelHandler = ErrorHandler.RETURN_TO_TITLE;
                        }
                    }
                    break;
            }
        }

        // Checked after the loop, so for ERROR_NORESPONSE the standard error title, message and
        // button texts replace any popup_* values the server also sent. The style and both
        // handlers stay as parsed.
        if (id == "ERROR_NORESPONSE")
        {
            title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE");
            message = TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_NORESPONSE");
            confirm = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
            cancel = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
        }

        // DO_NOTHING shows no popup and runs no handler, and the parsed refresh list is discarded
        // with it.
        if (id == "DO_NOTHING")
        {
            return;
        }


        // Goes through the extended overload, so the refresh list and both handlers take effect
        // when the popup closes.
        ServerError.CreateErrorPopup(title, message, confirm, cancel, style, confirmHandler, cancelHandler, refresh_def_list);
    }

    /// <summary>
    /// 종료 팝업 생성
    /// </summary>
    public static SimpleMessageBoxPopup CreateQuitPopup(string title, string message,
                                                        string confirm, string cancel, SimpleMessageBoxPopup.Style style,
                                                        VoidDelegate on_confirm, VoidDelegate on_cancel)
    {
        // Unlike the other builders, this one calls Init on the popup before filling in its texts.
        SimpleMessageBoxPopup simpleError = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
        simpleError.Init();

        simpleError.TitleStr = title;
        simpleError.MessageStr = message;
        simpleError.OkStr = confirm;
        simpleError.CancelStr = cancel;
        simpleError.CurrentStyle = style;
        // Closing exits the popup through the captured simpleError, then runs on_confirm for OK or
        // on_cancel for CANCEL. Each callback is skipped when null, and any other result only
        // closes the popup. The handler is added with +=, so handlers already on OnClose also run.
        simpleError.OnClose += new PopupResultDelegate(
            delegate(Popup p, PopupResult result)
            {
                simpleError.Exit();

                switch (result)
                {
                    case PopupResult.OK:
                        if (on_confirm != null)
                            on_confirm();
                        break;
                    case PopupResult.CANCEL:
                        if (on_cancel != null)
                            on_cancel();
                        break;
                }
            }
        );

        return simpleError;
    }

    /// <summary>
    /// 에러 팝업창 생성
    /// </summary>
    public static SimpleMessageBoxPopup CreateErrorPopup(string title, string message, string confirm, string cancel, SimpleMessageBoxPopup.Style style, VoidDelegate on_confirm, VoidDelegate on_cancel = null)
    {

        // Callback-based variant. on_cancel is optional, so leaving it out makes cancel just close
        // the popup.
        SimpleMessageBoxPopup simpleError = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

        simpleError.TitleStr = title;
        simpleError.MessageStr = message;
        simpleError.OkStr = confirm;
        simpleError.CancelStr = cancel;
        simpleError.CurrentStyle = style;
        // Exits through the popup passed to the callback, then runs the callback that matches the
        // button.
        simpleError.OnClose += new PopupResultDelegate(
            delegate (Popup p, PopupResult result)
            {
                p.Exit();

                switch (result)
                {
                    case PopupResult.OK:
                        if (on_confirm != null)
                            on_confirm();
                        break;
                    case PopupResult.CANCEL:
                        if (on_cancel != null)
                            on_cancel();
                        break;
                }
            }
        );


        return simpleError;
    }

    /// <summary>
    /// 에러 팝업창 생성 스크롤
    /// </summary>
    public static SimpleMessageScrollBoxPopup CreateErrorPopup_Scroll(string title, string message, string confirm, string cancel, SimpleMessageScrollBoxPopup.Style style, VoidDelegate on_confirm = null)
    {
        // Button labels go straight to the txtOk and txtCancel text components instead of through
        // OkStr and CancelStr.
        SimpleMessageScrollBoxPopup simpleError = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage_Scroll, true).GetComponent<SimpleMessageScrollBoxPopup>();

        simpleError.TitleStr = title;
        simpleError.MessageStr = message;
        simpleError.txtOk.text = confirm;
        simpleError.txtCancel.text = cancel;
        simpleError.CurrentStyle = style;
        simpleError.OnClose += new PopupResultDelegate(
            delegate(Popup p, PopupResult result)
            {
                p.Exit();

                switch (result)
                {
                    case PopupResult.OK:
                        if (on_confirm != null)
                            on_confirm();
                        break;
                    // Cancel only closes this popup; this builder takes no cancel callback.
                    case PopupResult.CANCEL:
                        break;
                }
            }
        );


        return simpleError;
    }

    /// <summary>
    /// 에러 팝업창 생성 확장형
    /// </summary>
    public static void CreateErrorPopup(string title, string message, string confirm, string cancel, SimpleMessageBoxPopup.Style style = SimpleMessageBoxPopup.Style.ERROR, ErrorHandler confirm_handler = ErrorHandler.None, ErrorHandler cancel_handler = ErrorHandler.None, List<string> refresh_list = null)
    {

        // Extended variant driven by ErrorHandler values. It returns nothing, so callers cannot
        // attach more close logic to the popup it builds.
        SimpleMessageBoxPopup simpleError = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

        simpleError.TitleStr = title;
        simpleError.MessageStr = message;
        simpleError.OkStr = confirm;
        simpleError.CancelStr = cancel;
        simpleError.CurrentStyle = style;
        // OnClose is assigned with = rather than +=, so this callback replaces whatever OnClose
        // already held on the new popup.
        simpleError.OnClose = new PopupResultDelegate(
            delegate (Popup p, PopupResult result)
            {
                p.Exit();

                switch (result)
                {
                    case PopupResult.OK:
                        // With a non-empty refresh_list, the handler is held back until every
                        // refresh reply arrives; otherwise it runs at once.
                        if (refresh_list != null && refresh_list.Count > 0)
                        {
                           // Countdown shared by all reply callbacks of this close. Three names
                           // start it at 3, and replies drop it to 2, 1, then 0; only the reply
                           // that reaches 0 runs confirm_handler. The reply's success is not
                           // checked, so a failed reply also counts down.
                           int leftRecvDefinitionCount = refresh_list.Count;

                            foreach (string name in refresh_list)
                            {
                                // Sends one request per definition name, each with the player id
                                // parameters and the "refreshdb" label; Call(true) sends it.
                                NetCommunicator.NewRequest(name, NetHelper.PlayerIdParam, "refreshdb", null, delegate(NetCommunicator.Response res)
                                {
                                    leftRecvDefinitionCount--;

                                    if (leftRecvDefinitionCount == 0)
                                    {
                                        ExcuteHandler(confirm_handler);
                                    }

                                }).Call(true);
                            }
                        }
                        else
                        {
                            ExcuteHandler(confirm_handler);
                        }
                        break;

                    case PopupResult.CANCEL:
                        if (refresh_list != null && refresh_list.Count > 0)
                        {
                            // Same countdown as the OK branch, ending in cancel_handler instead.
                            int leftRecvDefinitionCount = refresh_list.Count;

                            foreach (string name in refresh_list)
                            {
                                NetCommunicator.NewRequest(name, NetHelper.PlayerIdParam, "refreshdb", null, delegate(NetCommunicator.Response res)
                                {
                                    leftRecvDefinitionCount--;

                                    if (leftRecvDefinitionCount == 0)
                                    {
                                        ExcuteHandler(cancel_handler);
                                    }

                                }).Call(true);
                            }
                        }
                        else
                        {
                            ExcuteHandler(cancel_handler);
                        }
                        break;
                }
            });
    }
    /// <summary>
    /// 핸들러 처리
    /// </summary>
    public static void ExcuteHandler(ServerError.ErrorHandler handler)
    {
        // Most lobby-bound cases share one pattern. If the lobby is already current, the target UI
        // opens at once. Otherwise an action is added to LobbyUIManager.OnStart and only then is
        // the scene type set to LOBBY, so the action is registered before the lobby starts. Values
        // without a case, such as Go_TO_SELL_HERO, do nothing.
        switch (handler)
        {
            case ServerError.ErrorHandler.None:
                break;
            case ServerError.ErrorHandler.GOTOSHOP_GACHA:
                // Closes open popups and clears the two lobby flags before the shop data refresh.
                // The shop opens on the gacha tab only inside the refresh callback.
                PopupUIManager.Shared.AllExitPopup();

                LobbyUIManager.Shared.inskill = false;
                LobbyUIManager.Shared.inconseqgacha = false;

                ShopCategoryDefinition.Refresh(delegate
                {
                    if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_GACHA);
                    }
                    else
                    {
                        LobbyUIManager.OnStart += delegate
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_GACHA);
                        };
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                    }
                });
                break;

            case ServerError.ErrorHandler.GOTOSHOP_GOLD:
                // Unlike the gacha and jewel cases, this one leaves existing popups open.
                ShopCategoryDefinition.Refresh(delegate
                {
                    if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_GOLD);
                    }
                    else
                    {
                        LobbyUIManager.OnStart += delegate
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_GOLD);
                        };
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                    }
                });
                break;

            case ErrorHandler.GOTOSHOP_HEART:
                // Heart refill skips the shop refresh and shows a confirm popup priced at
                // GlobalSettingData's RefillCost in jewels. The item name is built from
                // PlayerInfo.Shared.HeartsMax.
                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    ShopConfirmUI simpleError = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
                    {
                        simpleError.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
                        simpleError.spriteCostType.SetSprite("ui_icon_crystal_01");
                        simpleError.spriteItem.SetSprite("ui_item_heart_d");

                        simpleError.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);
                        simpleError.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
                        simpleError.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
                        simpleError.SetCostStyle(GoodsType.JEWEL);

                        simpleError.OnClose += new PopupResultDelegate(
                            delegate(Popup p, PopupResult result)
                            {
                                switch (result)
                                {
                                    case PopupResult.CANCEL:
                                        break;
                                    case PopupResult.OK:
                                        {
                                            Hashtable param = NetHelper.PlayerIdParam;

                                            // OK sends the refill_heart request, whose reply goes
                                            // to HandleResponse. The tracker update is called
                                            // right after Call(true) returns, not from the reply
                                            // callback.
                                            NetCommunicator.NewRequest("refill_heart", param, "RefillHeart", null, HandleResponse).Call(true);

                                            PlayerDataTracker.Shared.UpdatePlayerTrackingList();
                                        }
                                        break;
                                }

                                // The popup exits after either button, once any request has been
                                // sent.
                                p.Exit();
                            });
                    }
                }
                else
                {
                    // Outside the lobby, the same confirm popup is built from
                    // LobbyUIManager.OnStart after the switch to the lobby.
                    LobbyUIManager.OnStart += delegate
                    {
                        ShopConfirmUI simpleError = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
                        {
                            simpleError.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
                            simpleError.spriteCostType.SetSprite("ui_icon_crystal_01");
                            simpleError.spriteItem.SetSprite("ui_item_heart_d");

                            simpleError.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);
                            simpleError.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
                            simpleError.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
                            simpleError.SetCostStyle(GoodsType.JEWEL);

                            simpleError.OnClose += new PopupResultDelegate(
                                delegate(Popup p, PopupResult result)
                                {
                                    switch (result)
                                    {
                                        case PopupResult.CANCEL:
                                            break;
                                        case PopupResult.OK:
                                            {
                                                Hashtable param = NetHelper.PlayerIdParam;

                                                NetCommunicator.NewRequest("refill_heart", param, "RefillHeart", null, HandleResponse).Call(true);

                                                PlayerDataTracker.Shared.UpdatePlayerTrackingList();
                                            }
                                            break;
                                    }

                                    p.Exit();
                                });
                        }

                    };

                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }

                break;

            case ServerError.ErrorHandler.GOTOSHOP_DUNGEON_KEY:
                // Opens the shop on the jewel tab, the same tab as GOTOSHOP_JEWEL, and does not
                // close open popups.
                ShopCategoryDefinition.Refresh(delegate
                {
                    if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_JEWEL);
                    }
                    else
                    {
                        LobbyUIManager.OnStart += delegate
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_JEWEL);
                        };
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                    }
                });
                break;

            case ServerError.ErrorHandler.GOTOSHOP_JEWEL:
                ShopCategoryDefinition.Refresh(delegate
                {
                    // Here the popups are closed inside the refresh callback, after the shop data
                    // is back, rather than before the refresh as in the gacha case.
                    PopupUIManager.Shared.AllExitPopup();

                    if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_JEWEL);
                    }
                    else
                    {
                        LobbyUIManager.OnStart += delegate
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_JEWEL);
                        };
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                    }
                });
                break;

            case ServerError.ErrorHandler.RETURN_TO_TITLE:
                // Closes the loading overlay and sets the scene type to TITLE; no popups are
                // closed here.
                ShotLoading.Shared.Exit();
                GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                break;

            case ServerError.ErrorHandler.SCENE_REFRESH:
                ShotLoading.Shared.Exit();
                // Reloads whatever scene type is current through ForceLoadScene.
                GlobalSceneManager.Shared.ForceLoadScene(GlobalSceneManager.Shared.CurrentSceneType);
                break;

            case ServerError.ErrorHandler.GO_TO_LOBBY:
                ShotLoading.Shared.Exit();
                // Forces the lobby to load and also sets BattleWorldManager's own scene type to
                // LOBBY.
                GlobalSceneManager.Shared.ForceLoadScene(SceneType.LOBBY);
                BattleWorldManager.CurrentSceneType = SceneType.LOBBY;
                break;

            case ServerError.ErrorHandler.GO_TO_HERO:
                PopupUIManager.Shared.AllExitPopup();

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    LobbyUIManager.Shared.tk2dEvent_UnitManage();
                }
                else
                {
                    LobbyUIManager.OnStart += delegate
                    {
                        LobbyUIManager.Shared.tk2dEvent_UnitManage();
                    };
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                break;

            case ServerError.ErrorHandler.GO_TO_WEAPON:
                PopupUIManager.Shared.AllExitPopup();

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    LobbyUIManager.Shared.tk2dEvent_WeaponManage();
                }
                else
                {
                    LobbyUIManager.OnStart += delegate
                    {
                        LobbyUIManager.Shared.tk2dEvent_WeaponManage();
                    };
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                break;

            case ServerError.ErrorHandler.GO_TO_WEAPON_RING:
                PopupUIManager.Shared.AllExitPopup();

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    LobbyUIManager.Shared.tk2dEvent_WeaponManage_Ring();
                }
                else
                {
                    LobbyUIManager.OnStart += delegate
                    {
                        LobbyUIManager.Shared.tk2dEvent_WeaponManage_Ring();
                    };
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                break;

            case ServerError.ErrorHandler.GO_TO_HONOR:
                // Opens the honor help popup over the current screen, with no scene check and
                // without closing other popups.
                PopupUIManager.Shared.CreatePopup(PopupType.HonorEarnHelpUI, false);
                break;

            case ErrorHandler.GO_TO_TRAIN_OF_LEADER:
                PopupUIManager.Shared.AllExitPopup();

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    // Opens training for the unit whose id is PlayerInfo.Shared.MascotUnitID. The
                    // callback passed to SetUnit calls PlayerInfo.Shared.UpdateUnit.
                    PopupUIManager.Shared.CreatePopup(PopupType.UnitTraining, false).GetComponent<UnitTrainUIManager>().SetUnit(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID), delegate
                        {
                            PlayerInfo.Shared.UpdateUnit();
                        });
                }
                else
                {
                    LobbyUIManager.OnStart += delegate
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.UnitTraining, false).GetComponent<UnitTrainUIManager>().SetUnit(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID), delegate
                        {
                            PlayerInfo.Shared.UpdateUnit();
                        });
                    };
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                break;

            case ErrorHandler.GO_TO_ADDSTAT_OF_LEADER:
                PopupUIManager.Shared.AllExitPopup();

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    // Opens the stat screen for the same mascot unit as the training case.
                    PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>().Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID));
                }
                else
                {
                    LobbyUIManager.OnStart += delegate
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>().Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID));
                    };
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                break;
            case ErrorHandler.LoginGPGS:
                GooglePlayManager.Shared.Login();
                break;
            case ErrorHandler.ShutDown:
                Application.Quit();
                break;
            // Sends the full friend list request with no reply callback.
            case ErrorHandler.FRIENDLIST_REFRESH:
                //친구 리스트 새로고침.
                NetCommunicator.NewRequest("get_playerfriendall", NetHelper.PlayerIdParam, "friendlistall", null, null).Call(true);
                break;
            case ErrorHandler.SOUL_REFRESH:
                PopupUIManager.Shared.AllExitPopup();

                // There is no OnStart fallback here. Outside the lobby this case only closes
                // popups, and the soul screen opens only when the lobby is current.
                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
                {
                    LobbyUIManager.Shared.tk2dEvent_Soul();
                }
                break;
        }
    }


    /// <summary>
    /// Reply callback of the heart refill request. On success it shows a completion popup whose two
    /// actions are both None; on failure it shows nothing itself.
    /// </summary>
    private static void HandleResponse(NetCommunicator.Response res)
    {


        if (res.IsSucceed == true)
        {

            string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE");
            string script = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"),PlayerInfo.Shared.HeartsMax);
            string confirm = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
            string cancel = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");

            CreateErrorPopup(title, script, confirm, cancel, SimpleMessageBoxPopup.Style.CONFIRM
                            , ErrorHandler.None
                            , ErrorHandler.None);


            return;
        }
    }
};
