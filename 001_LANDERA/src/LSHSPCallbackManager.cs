/*
 * Holds the handler objects that the game passes to the HSP SDK's asynchronous calls. Each nested
 * class implements one SDK callback interface, and the SDK calls it back, usually with an
 * HSPResult. Many handlers only dispose what they receive. Others chain a further SDK call, such
 * as member lists feeding profile loads, rankings feeding score queries, and purchases feeding
 * item delivery. The rest drive login retries and error popups, account mapping and transfer, and
 * logout flows that wipe local data and switch scenes. Shared state is the static finishedBuy flag
 * and the static snos list, and each login handler keeps its own retry counter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NE.Hsp;
using UnityEngine;

public class LSHSPCallbackManager
{
    /// <summary>
    /// Delay passed to MuInterval.SetUnique before each automatic login retry in AutoLoginCB and
    /// LoginCB. Being private, it is used only by those two retry paths.
    /// </summary>
    private const float _kRETRY_DELAY = 3f;
    /// <summary>
    /// Upper bound on automatic retries for one login handler instance. It is also shown as the
    /// denominator in the retry toast, so the user sees progress such as "( 2 / 3 )".
    /// </summary>
    public const int _kRETRY_COUNT_MAX = 3;

    /// <summary>
    /// Set to true by PurchaseCB on every successful purchase, before delivery is requested and
    /// whatever the item type. Nothing in this class sets it back to false, so any reset has to
    /// happen where it is read.
    /// </summary>
    public static bool finishedBuy = false;

    /// <summary>
    /// Filled only by FacebookQueryHSPMemberNosCB, which appends each friend's member number as a
    /// decimal string. Nothing here clears the list, so repeated queries keep adding entries,
    /// including numbers already present.
    /// </summary>
    private static List<string> snos = new List<string>();
    /// <summary>
    /// Returns the same list instance that the Facebook handler appends to, so callers see later
    /// additions and any change they make affects that shared list.
    /// </summary>
    public static List<string> SNOs
    {
        get
        {
            return snos;
        }
    }

    /// <summary>
    /// Disposes each received game only when the result reports success. On failure the list is
    /// left alone and only the result is disposed.
    /// </summary>
    public class LoadGamesCB : HSPGame.HSPLoadGamesCB
    {
        /// <summary>
        /// 게임 리스트 로드의 성공/실패 여부를 공급한다.<p>
        /// 게임정보는 Game API에서 별도로 관리한다. Game Number에 관한 자세한 사항은 Game API 튜토리얼 문서를 참고바란다.<p>
        /// </summary>
        /// <param name="games">게임 목록. HSPGame의 리스트</param>
        /// <param name="result">연산 결과</param>
        public void OnGamesLoad(List<HSPGame> games, HSPResult result)
        {
            if (result.IsSuccess())
            {
                foreach (HSPGame gameInfo in games)
                {
                    gameInfo.Dispose();
                }
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Ignores the member-to-game map entirely and only disposes the result.
    /// </summary>
    public class QueryCurrentGameNosCB : HSPProfile.HSPQueryCurrentGameNosCB
    {
        /// <summary>
        /// 멤버들이 진행중인 게임 요청의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="gameNoMap">게임 번호 맵. Key는 member number이고 Value는 game number다.</param>
        /// <param name="result">연산 결과</param>
        public void OnCurrentGameNosReceive(Dictionary<long, int> gameNoMap, HSPResult result)
        {
            result.Dispose();
        }
    }

    /// <summary>
    /// Final step of the chain started by QueryFollowingMembersCB and QueryBlockingMembersCB. It
    /// disposes each loaded profile on success and always disposes the result.
    /// </summary>
    public class LoadProfilesCB : HSPProfile.HSPLoadProfilesCB
    {
        /// <summary>
        /// 프로필 로드의 성공/실패 여부를 공급한다.<p>
        /// 프로필 정보는 Profile API에서 별도로 관리한다.
        /// </summary>
        /// <param name="profiles">프로필 목록</param>
        /// <param name="result">연산 결과</param>
        public void OnProfilesLoad(List<HSPProfile> profiles, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int profileNo_ = 0;
                foreach (HSPProfile profile in profiles)
                {
                    profile.Dispose();
                    profileNo_++;
                }
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Chains a second SDK call. On success the received member numbers go straight to
    /// HSPProfile.LoadProfiles, with a new LoadProfilesCB to receive and dispose the profiles.
    /// </summary>
    public class QueryFollowingMembersCB : HSPSocial.HSPQueryFollowingMembersCB
    {
        /// <summary>
        /// 팔로우한 멤버 요청의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="memberNos">팔로우한 멤버 리스트. Long의 리스트</param>
        /// <param name="result">연산 결과</param>
        public void OnMembersReceive(List<long> memberNos, HSPResult result)
        {
            if (result.IsSuccess())
            {
                // The load is started before this result is disposed on the next line. That order
                // does no harm, because LoadProfiles is given the member list and not the result.
                HSPProfile.LoadProfiles(memberNos, new LSHSPCallbackManager.LoadProfilesCB());
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Works the same way as QueryFollowingMembersCB, but for the blocking-member list, and hands
    /// it to the same profile-loading chain.
    /// </summary>
    public class QueryBlockingMembersCB : HSPSocial.HSPQueryBlockingMembersCB
    {
        /// <summary>
        /// 차단요청자 요청의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="memberNos">차단요청자 리스트</param>
        /// <param name="result">연산 결과</param>
        public void OnMembersReceive(List<long> memberNos, HSPResult result)
        {
            if (result.IsSuccess())
            {
                HSPProfile.LoadProfiles(memberNos, new LSHSPCallbackManager.LoadProfilesCB());
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Acknowledges a ranking report by disposing the result, with no success check.
    /// </summary>
    public class ReportRankingCB : HSPRanking.HSPReportRankingCB
    {
        /// <summary>
        /// 랭킹 보고의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="result">연산 결과</param>
        public void OnRankingReport(HSPResult result)
        {
            result.Dispose();
        }

    }

    /// <summary>
    /// On success disposes each received ranking. The tie-handling arguments repFactor and
    /// repPeriod are not read here.
    /// </summary>
    public class LoadRankingsCB : HSPRanking.HSPLoadRankingsCB
    {
        /// <summary>
        /// 일괄 랭킹 가져오기의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="rankings">성공적으로 가져온 랭킹의 리스트. HSPRanking의 리스트 </param>
        /// <param name="repFactor">동점자 처리 계수. 1이상의 정수.</param>
        /// <param name="repPeriod">동점자가 있을 경우의 랭킹 기간. 만약 동점이었던 사람들이 일간으로 1등이었다면 총합랭킹으로는 1등이 아닐 수도 있기 때문에 현재 랭킹 기간을 지정한다.</param>
        /// <param name="result">연산 결과</param>
        public void OnRankingsLoad(List<HSPRanking> rankings, int repFactor, HSPRanking.HSPRankingPeriod repPeriod, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int ranking_ = 0;
                foreach (HSPRanking ranking in rankings)
                {
                    ranking.Dispose();
                    ranking_++;
                }
            }
            result.Dispose();
        }

    }

    /// <summary>
    /// Created once per purchase with the store product id. On success it chooses between two
    /// delivery paths: lock the item on the game server first, or request delivery at once. On
    /// failure it only resets purchase UI state.
    /// </summary>
    public class PurchaseCB : HSPPayment.HSPPurchaseCB
    {
        /// <summary>
        /// Raw store product id. It is sent unchanged as item_id to lock_iapitem. After the
        /// character replacement in OnPurchase, it is also the key into CashItemManager.ItemInfos
        /// and the value compared with Platform_item_id.
        /// </summary>
        private string _productID;
        public PurchaseCB(string productID)
        {
            _productID = productID;
        }
        /// <summary>
        /// 구매 요청의 성공/실패 여부를 공급한다.
        /// 성공/실패의 여부는 common.proto에 정의된 HSPResult의 결과 값에 의하여 결정된다.
        /// </summary>
        /// <param name="result">결과코드</param>
        public void OnPurchase(NE.Hsp.HSPResult result)
        {
            LANDERA.Debug.Log("LSHSPCallbackManager.OnPurchase(HSPResult)");

            // The using block disposes the result when the block exits, even if a lookup inside
            // throws.
            using (result)
            {
                LANDERA.Debug.Log("LSHSPCallbackManager.OnPurchase(HSPResult):" + result.IsSuccess());

                if (result.IsSuccess())
                {
                    // Raised on every successful purchase, before the item-type routing below and
                    // whichever delivery path is taken.
                    LSHSPCallbackManager.finishedBuy = true;
                    // True means a lock_iapitem request must succeed before delivery is requested.
                    // False means delivery is requested right after the routing.
                    bool b_immediately = false;
                    // Replace swaps every lowercase 'i' in the id for 'a'. For example "gem_i100"
                    // becomes "gem_a100", and that derived id drives both the type lookup and the
                    // goods search.
                    string aosItemId = _productID.Replace("i", "a");
                    // On the UC market the whole type lookup is skipped. b_immediately stays false
                    // and no lock end time is recorded, so delivery is requested directly.
                    if (PELNOLIOCustom.GetAndroidMarket() != HSPAndroidMarkets.UC)
                    {
                        CashItemManager.CashItemType type = CashItemManager.ItemInfos[aosItemId];
                        // Shop items need their goods entry to decide. The loop scans the jewel
                        // category for the first goods whose Platform_item_id equals the derived
                        // id and stops at that match.
                        if (type == CashItemManager.CashItemType.Shop)
                        {
                            var shopGoods = ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_JEWEL);
                            ShopCategoryGoods goods = null;
                            foreach (var gooditem in shopGoods)
                            {
                                if (gooditem.Platform_item_id == aosItemId)
                                {
                                    goods = gooditem;
                                    break;
                                }
                            }
                            // Only shop goods with a PERIOD_ITEM or PURCHACE_ONCE ribbon take the
                            // lock path. Other shop goods go to direct delivery and, unlike the
                            // final else branch, record no lock end time.
                            if (goods.eRibbonType == RibbonType.PERIOD_ITEM || goods.eRibbonType == RibbonType.PURCHACE_ONCE)
                                b_immediately = true;
                        }
                        else if (type == CashItemManager.CashItemType.Package || type == CashItemManager.CashItemType.MineSale || type == CashItemManager.CashItemType.CustomPackage)
                            b_immediately = true;

                        else
                        {
                            // Every remaining item type records a lock end time one minute after
                            // the current UTC time and then goes to direct delivery.
                            CashItemManager.AddLockEndTime(aosItemId, DateTime.UtcNow.AddMinutes(1));
                        }
                    }
                    if (b_immediately)
                    {
                        // The request carries the raw _productID as item_id, not the derived id
                        // that the local lock times are keyed by.
                        Hashtable param = NetHelper.PlayerIdParam;
                        param.Add("item_id", _productID);
                        // Delivery on this path happens only inside the response delegate. If the
                        // server reply is not a success, the delegate does nothing, and neither a
                        // lock time nor a delivery request is made.
                        NetCommunicator.NewRequest("lock_iapitem", param, "lock_iapitem"
                                                   , null, delegate(NetCommunicator.Response res)
                        {
                            if (res.IsSucceed)
                            {
                                // A confirmed server lock is recorded locally as one year from now
                                // in UTC, against the derived id, before delivery is requested.
                                CashItemManager.AddLockEndTime(aosItemId, DateTime.UtcNow.AddYears(1));
                                HSPItemDelivery.RequestItemDelivery(new LSHSPCallbackManager.CallbackReqItemDelivery());
                            }
                        }).Call();
                    }
                    else
                    {
                        HSPItemDelivery.RequestItemDelivery(new LSHSPCallbackManager.CallbackReqItemDelivery());
                    }
                }
                else
                {
                    // Failed purchase: ContinueUI.inpurchase is cleared in every scene except the
                    // lobby. The same rule appears in CallbackReqItemDelivery for an empty
                    // delivery.
                    if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
                    {
                        ContinueUI.inpurchase = false;
                    }
                }

                if (Config.IsDebug)
                    Debug.LogError("PurchaseCB.OnPurchase() result : " + result.GetMessage());

                // Input is re-enabled on both the success and the failure path, as the last step
                // inside the using block.
                tk2dUIManager.Instance.InputEnabled = true;
            }

            result.Dispose();

        }

    }

    /// <summary>
    /// Receives the outcome of HSPItemDelivery.RequestItemDelivery. Both delivery paths in
    /// PurchaseCB create one without setting onFinished.
    /// </summary>
    public class CallbackReqItemDelivery : HSPItemDelivery.HSPRequestItemDeliveryCB
    {
        /// <summary>
        /// Optional listener. When set, it is called first with the raw result and item list,
        /// before any logging or follow-up, and it runs even when the result is a failure.
        /// </summary>
        public HSPListDelegate<HSPItemDelivery.HSPItemInfo> onFinished;

        public void OnRequestItemDelivery(HSPResult result, long transactionId
                                          , List<HSPItemDelivery.HSPItemInfo> itemInfoList, string receipt)
        {
            // The using block disposes the result after the listener and every branch below have
            // run.
            using (result)
            {
                if (onFinished != null)
                {
                    onFinished(result, itemInfoList);
                }

                if (Config.ShouldLogNet)
                    Debug.LogError("CallbackReqItemDelivery.OnRequestItemDelivery() result : " + result.IsSuccess());

                if (result.IsSuccess())
                {
                    if (Config.ShouldLogNet)
                    {
                        // A null receipt is logged as length 0 so that formatting never
                        // dereferences it. The loop prints each delivered item's id, store id and
                        // sequence.
                        Debug.LogError(string.Format("transactionId : {0}\nreceipt length : {1}\nItem Count : {2}"
                                                             , transactionId, receipt != null ? receipt.Length : 0, itemInfoList.Count));
                        for (int i = 0; i < itemInfoList.Count; i++)
                            Debug.LogError(string.Format("[{0}] [ _itemId : {1}, _storeId : {2}, _itemSeq : {3} ]", i
                                                                 , itemInfoList[i].GetItemId(), itemInfoList[i].GetStoreId(), itemInfoList[i].GetItemSequence()));
                    }

                    // With one or more delivered items, CashItemManager.CheckRemainIAPList is
                    // called. With zero items, the purchase UI flag is cleared outside the lobby
                    // instead, as on a failed purchase.
                    if (itemInfoList.Count > 0)
                    {
                        CashItemManager.CheckRemainIAPList();
                    }
                    else
                    {
                        if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
                        {
                            ContinueUI.inpurchase = false;
                        }
                    }
                }
                else
                {
                    // A failed delivery is only logged, with code, detail code and message, when
                    // net logging is on. No UI state is reset on this branch.
                    if (Config.ShouldLogNet)
                        Debug.LogError(string.Format("Result Code : {0}\nDetail Code : {1}\nMessage : {2}", result.GetCode(), result.GetDetailCode(), result.GetMessage()));
                }
            }
        }
    }

    /// <summary>
    /// On success disposes each product info. The result is disposed by the using block on every
    /// outcome.
    /// </summary>
    public class CallbackReqProductInfo : HSPPayment.HSPProductInfosCB
    {
        public void onProductInfos(List<HSPPaymentProductInfo> productInfos, HSPResult result)
        {
            using (result)
            {
                if (result.IsSuccess())
                {
                    foreach (HSPPaymentProductInfo productInfo in productInfos)
                    {
                        productInfo.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// On success visits each product's item list and then disposes the product. The using block
    /// and the later Dispose both act on the result.
    /// </summary>
    public class ProductInfosCB : HSPPayment.HSPProductInfosCB
    {
        public void onProductInfos(List<HSPPaymentProductInfo> productInfos, HSPResult result)
        {
            using (result)
            {
                if (result.IsSuccess())
                {
                    foreach (HSPPaymentProductInfo productInfo in productInfos)
                    {

                        List<HSPPaymentItemInfo> itemInfoList = productInfo.GetItemInfoList();
                        foreach (HSPPaymentItemInfo itemInfo in itemInfoList)
                        {
                        }

                        productInfo.Dispose();
                    }
                }
                else
                {
                }
            }
            result.Dispose();
        }



    }



    /// <summary>
    /// This SDK callback gives no result object, so the handler has nothing to dispose and does not
    /// act on the list.
    /// </summary>
    public class GoogleProductInfosCB : HSPPayment.HSPGoogleProductInfoCB
    {
        public void onProductInfos(List<GoogleProductInfo> productInfos)
        {
            foreach (GoogleProductInfo productInfo in productInfos)
            {

            }
        }
    }

    /// <summary>
    /// Same shape as GoogleProductInfosCB: a list with no result and nothing disposed.
    /// </summary>
    public class StoreProductInfosCB : HSPPayment.HSPStoreProductInfoCB
    {
        public void onProductInfos(List<StoreProductInfo> productInfos)
        {
            foreach (StoreProductInfo productInfo in productInfos)
            {

            }
        }
    }


    /// <summary>
    /// Listener for HSP UI visibility. The show, hide and close hooks are all left empty.
    /// </summary>
    public class UiEventListener : HSPUiLauncher.HSPUiEventListener
    {
        /// <summary>
        /// UI를 보여주기 직전에 호출된다.
        /// </summary>
        public void OnShow()
        {
        }
        /// <summary>
        /// UI를 HIDE직전에 호출된다.
        /// </summary>
        public void OnHide()
        {
        }
        /// <summary>
        /// UI를 닫기 직전에 호출된다.
        /// </summary>
        public void OnClose()
        {
        }

    }

    /// <summary>
    /// Disposes every mail whether or not the result reports success, unlike the profile and
    /// ranking handlers. totalCount is not read.
    /// </summary>
    public class LoadGameMailsForPageCB : HSPGameMail.HSPLoadGameMailsForPageCB
    {
        public void OnGameMailsLoad(List<HSPGameMail> mails, int totalCount, HSPResult result)
        {
            foreach (HSPGameMail mail in mails)
            {
                mail.Dispose();
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Handler for HSPCore Login(false, this). On success it releases one ShotLoading count and
    /// runs _onLogin. On failure it sorts the result code into fixed groups that decide between
    /// automatic retry, retry popup, return to the Logo scene, or immediate re-login.
    /// </summary>
    public class AutoLoginCB : HSPCore.HSPLoginCB
    {
        /// <summary>
        /// Continuation run after a successful login, once ShotLoading has been decreased. It may
        /// be null, in which case success only decreases the loading count.
        /// </summary>
        public VoidDelegate _onLogin;
        /// <summary>
        /// Kept per instance. Every retry passes this same object back to Login, so the count
        /// carries across attempts until a popup retry or the immediate re-login code resets it to
        /// 0.
        /// </summary>
        int _retryCnt = 0;

        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (Config.ShouldLogNet) Debug.LogError("#devtag LSHSPCallbackManager.AutoLoginCB.OnLogin() IsSuccess : " + result.IsSuccess());
            if (result.IsSuccess())
            {
                // Only the success path decreases ShotLoading in this handler. Failure branches
                // leave the loading count as it is while popups or retries run.
                ShotLoading.Shared.Decrease();
                if (_onLogin != null)
                {
                    _onLogin();
                }
            }
            else
            {
                // The X format prints the codes in hexadecimal, both here and in the popup text.
                // The comparisons below use decimal literals, so a code read off a popup must be
                // converted before matching it here.
                if (Config.ShouldLogNet) Debug.LogError(string.Format("errorCode : {0:X}\ndetailCode : {1:X}\ndetailMessage : {2}", result.GetCode(), result.GetDetailCode(), result.GetMessage()));

                // First code group: automatic delayed retries up to _kRETRY_COUNT_MAX, then a
                // popup that lets the user retry or return to the Logo scene.
                if (result.GetCode() == 4097
                    || result.GetCode() == 4098
                    || result.GetCode() == 4108
                    || result.GetCode() == 16385
                    || result.GetCode() == 4110)
                {
                    // The post-increment compares the old value. With max 3, failures one to three
                    // see 0, 1 and 2, retry, and show 1/3, 2/3 and 3/3. The fourth sees 3, fails
                    // the test, leaves the counter at 4 and opens the popup.
                    if (_retryCnt++ < _kRETRY_COUNT_MAX)
                    {
                        NativeHelper.Inst.Toast(string.Format("{0} ( {1} / {2} )", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE"), _retryCnt, _kRETRY_COUNT_MAX));
                        // The retry is scheduled through MuInterval.SetUnique with the delay
                        // constant and a count of 1. It reuses this instance, so the next failure
                        // lands back here with the incremented counter.
                        MuInterval.SetUnique((_) =>
                                             {
                            HSPCore.GetInstance().Login(false, this);
                        }, _kRETRY_DELAY, 1);
                    }
                    else
                    {
                        // Retry limit reached. The OK button starts a fresh cycle of automatic
                        // retries and the cancel button abandons login.
                        string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_NETWORK_RETRY"), result.GetCode(), result.GetDetailCode());
                        ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_RESTART_BTN"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                        {
                            // Resetting before the retry gives the user another full set of
                            // automatic retries if the next attempt fails with a first-group code.
                            _retryCnt = 0;
                            HSPCore.GetInstance().Login(false, this);
                        }, delegate()
                        {
                            // Abandoning login clears both controller flags, closes all popups and
                            // switches to the Logo scene.
                            LSHSPController.Shared.IsLogin = false;
                            LSHSPController.Shared.IsServerFetched = false;
                            PopupUIManager.Shared.AllExitPopup();
                            GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
                        });
                    }
                }
                else if (result.GetCode() == 4099
                         || result.GetCode() == 4100
                         || result.GetCode() == 4101
                         || result.GetCode() == 4103
                         || result.GetCode() == 61440
                         || result.GetCode() == 61441
                         || result.GetCode() == -2130661376
                         || result.GetCode() == -2130661375
                         || result.GetCode() == -2130657280
                         || result.GetCode() == -2130657279
                         || result.GetCode() == -2130653184)
                {
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_INGAME_RETRY"), result.GetCode(), result.GetDetailCode());
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_RESTART_BTN"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        LSHSPController.Shared.IsLogin = false;
                        LSHSPController.Shared.IsServerFetched = false;
                        PopupUIManager.Shared.AllExitPopup();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
                    }, null);
                }
                else if (result.GetCode() == 8193
                         || result.GetCode() == 8194
                         || result.GetCode() == 8195
                         || result.GetCode() == 8196
                         || result.GetCode() == 8197
                         || result.GetCode() == 8198
                         || result.GetCode() == 8199
                         || result.GetCode() == 8200
                         || result.GetCode() == 8201
                         || result.GetCode() == 8202
                         || result.GetCode() == 8203)
                {
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_LOGIN_FAIL_RETRY"), result.GetCode(), result.GetDetailCode());
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_RESTART_BTN"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                    {
                        _retryCnt = 0;
                        HSPCore.GetInstance().Login(false, this);
                    }, delegate()
                    {
                        LSHSPController.Shared.IsLogin = false;
                        LSHSPController.Shared.IsServerFetched = false;
                        PopupUIManager.Shared.AllExitPopup();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
                    });
                }
                else if (result.GetCode() == 16389)
                {
                    _retryCnt = 0;
                    HSPCore.GetInstance().Login(false, this);
                }
                else
                {
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNKNOWN"), result.GetCode(), result.GetDetailCode());
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_RESTART_BTN"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                    {
                        _retryCnt = 0;
                        HSPCore.GetInstance().Login(false, this);
                    }, delegate()
                    {
                        LSHSPController.Shared.IsLogin = false;
                        LSHSPController.Shared.IsServerFetched = false;
                        PopupUIManager.Shared.AllExitPopup();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
                    });
                }
            }

            // The result is disposed after branching. The scheduled retry and the popup delegates
            // capture only this instance and already-built strings, never the result.
            result.Dispose();
        }
    }

    // Game's internal login
    public class LoginCB : HSPCore.HSPLoginCB
    {
        /// <summary>
        /// Provider passed back to HSPCore Login on every retry, so all attempts made by this
        /// instance use the same provider.
        /// </summary>
        HSPCore.HSPOAuthProviderType _type;
        /// <summary>
        /// Retry count for this instance only, with the same post-increment check against
        /// _kRETRY_COUNT_MAX as AutoLoginCB.
        /// </summary>
        int _retryCnt = 0;

        public LoginCB(HSPCore.HSPOAuthProviderType type)
        {
            _type = type;
        }

        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (Config.ShouldLogNet) Debug.LogError("#devtag LSHSPCallbackManager.LoginCB.OnLogin() IsSuccess : " + result.IsSuccess());
            if (result.IsSuccess())
            {
                // Success hands control to the controller directly. There is no ShotLoading
                // decrease and no continuation delegate, unlike AutoLoginCB.
                LSHSPController.Shared.SuccessLogin();
            }
            else
            {
                if (Config.ShouldLogNet) Debug.LogError(string.Format("errorCode : {0:X}\ndetailCode : {1:X}\ndetailMessage : {2}", result.GetCode(), result.GetDetailCode(), result.GetMessage()));

                if (result.GetCode() == 4097
                    || result.GetCode() == 4098
                    || result.GetCode() == 4108
                    || result.GetCode() == 16385
                    || result.GetCode() == 4110)
                {
                    // Same trace as in AutoLoginCB: three scheduled retries with toasts 1/3 to
                    // 3/3, then the popup on the fourth first-group failure.
                    if (_retryCnt++ < _kRETRY_COUNT_MAX)
                    {
                        NativeHelper.Inst.Toast(string.Format("{0} ( {1} / {2} )", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE"), _retryCnt, _kRETRY_COUNT_MAX));
                        MuInterval.SetUnique((_) =>
                                             {
                            HSPCore.GetInstance().Login(_type, this);
                        }, _kRETRY_DELAY, 1);
                    }
                    else
                    {
                        string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_NETWORK_RETRY"), result.GetCode(), result.GetDetailCode());
                        // After the retry limit the cancel button is labelled with the exit-game
                        // text and quits the application.
                        ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                        {
                            _retryCnt = 0;
                            HSPCore.GetInstance().Login(_type, this);
                        }, delegate()
                        {
                            Application.Quit();
                        });
                    }
                }
                else if (result.GetCode() == 4099
                         || result.GetCode() == 4100
                         || result.GetCode() == 4101
                         || result.GetCode() == 4103
                         || result.GetCode() == 61440
                         || result.GetCode() == 61441
                         || result.GetCode() == -2130661376
                         || result.GetCode() == -2130661375
                         || result.GetCode() == -2130657280
                         || result.GetCode() == -2130657279
                         || result.GetCode() == -2130653184)
                {
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_INGAME_RETRY"), result.GetCode(), result.GetDetailCode());
                    // Second code group: the only button quits the application, and there is no
                    // retry.
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        Application.Quit();
                    }, null);
                }
                else if (result.GetCode() == 8193
                         || result.GetCode() == 8194
                         || result.GetCode() == 8195
                         || result.GetCode() == 8196
                         || result.GetCode() == 8197
                         || result.GetCode() == 8198
                         || result.GetCode() == 8199
                         || result.GetCode() == 8200
                         || result.GetCode() == 8201
                         || result.GetCode() == 8202
                         || result.GetCode() == 8203)
                {
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_LOGIN_FAIL_RETRY"), result.GetCode(), result.GetDetailCode());
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                    {
                        _retryCnt = 0;
                        HSPCore.GetInstance().Login(_type, this);
                    }, delegate()
                    {
                        Application.Quit();
                    });
                }
                else if (result.GetCode() == 16389)
                {
                    _retryCnt = 0;
                    HSPCore.GetInstance().Login(_type, this);
                }
                else
                {
                    // Unlisted codes show the unknown-error popup, offering retry with a reset
                    // counter or quitting.
                    string msg = string.Format("{0}\nerrorCode : {1:X}\ndetailCode : {2:X}", DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNKNOWN"), result.GetCode(), result.GetDetailCode());
                    ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_GAMECENTER_LOGIN_FAIL_TITLE"), msg, DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"), SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
                    {
                        _retryCnt = 0;
                        HSPCore.GetInstance().Login(_type, this);
                    }, delegate()
                    {
                        Application.Quit();
                    });
                }
            }

            // The result is disposed after all branches. Retry closures use only this and _type.
            result.Dispose();
        }
    }

    /// <summary>
    /// Login handler for the guest re-login started by LogoutCB. On success the controller is told
    /// first, then a popup offers the final reset. On failure the result is only disposed.
    /// </summary>
    public class LoginCB_Logout : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (result.IsSuccess())
            {
                LSHSPController.Shared.SuccessLogin();

                // Only the confirm button does the wipe. The cancel action is null, so dismissing
                // with cancel leaves the local data and scene unchanged.
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGOUT_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGOUT_DESC")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                {
                    // 다음 실행해야할 함수
                    PlayerPrefs.SetInt("FirstLogin", 0);
                    // Runs after FirstLogin has been set to 0: popups are closed, then skill
                    // unlock data, save files and the local database are cleared before the scene
                    // switch.
                    PopupUIManager.Shared.AllExitPopup();
                    PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                    LocalNewDefault.Shared.DeleteAllSaveFiles();
                    LocalDatabase.Shared.PurgeAllData();

                    // The scene switch comes last, so the title scene starts with the data already
                    // cleared.
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;

                }, null);
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// After a successful login, the current user is deleted through the controller. The
    /// account-change popup is shown from DeleteUser's continuation, and both buttons run the same
    /// wipe.
    /// </summary>
    public class MappingLoginCB : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (result.IsSuccess())
            {

                // The popup appears only when DeleteUser invokes this continuation, so if it never
                // does, no wipe or scene change follows.
                LSHSPController.Shared.DeleteUser(delegate()
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        // 다음 실행해야할 함수
                        PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                        // Save files and the local database are cleared before SuccessLogin. Here
                        // the controller is told about the login only after the wipe, the reverse
                        // of LoginCB_Logout.
                        LocalNewDefault.Shared.DeleteAllSaveFiles();
                        LocalDatabase.Shared.PurgeAllData();
                        LSHSPController.Shared.SuccessLogin();
                        // Switching to the title scene is the last step in both button paths.
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                    }, delegate()
                    {
                        // 다음 실행해야할 함수
                        PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                        LocalNewDefault.Shared.DeleteAllSaveFiles();
                        LocalDatabase.Shared.PurgeAllData();
                        LSHSPController.Shared.SuccessLogin();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                    });
                });


            }
            else
            {
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// Result of the first login after a data transfer. On success both popup buttons finish the
    /// login and close all popups. On failure both buttons quit the application.
    /// </summary>
    public class TransferFirstLoginCB : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            Debug.Log("HSP #devtag TransferFirstLoginCB = " + result.IsSuccess());
            if (result.IsSuccess())
            {
                // The title argument is an empty string, so only the success text is shown. Both
                // actions are identical, so the choice of button does not change the outcome.
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_SUCCESS"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM,
                                             delegate()
                {
                    LSHSPController.Shared.SuccessLogin();
                    PopupUIManager.Shared.AllExitPopup();
                },
                                             delegate()
                {
                    LSHSPController.Shared.SuccessLogin();
                    PopupUIManager.Shared.AllExitPopup();
                });
                // 계정이 성공적으로 변경되었습니다. (팝업) [확인] : 원래의 계정으로 재로그인, [취소] : 원래의 계정으로 재로그인
            }
            else
            {
                Debug.Log("#devtag TransferFirstLoginCB fail " + result);
                // ERROR-style popup whose two actions both quit, leaving no path that continues
                // with a failed transfer login.
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
                // 계정 변경 실패. 다시 게임을 실행해 주세요. [확인] : [취소] : 종료
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// On success the current user is deleted and then a sync-success popup is shown. Both buttons
    /// call SuccessLogin and close popups. A failure is only logged, with no popup.
    /// </summary>
    public class MappingFirstLoginCB : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (result.IsSuccess())
            {
                // SuccessLogin runs inside the popup actions, so it waits for both the deletion
                // continuation and a button press.
                LSHSPController.Shared.DeleteUser(delegate()
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ACCOUNT_SYNC_SUCCESS_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ACCOUNT_SYNC_SUCCESS_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        LSHSPController.Shared.SuccessLogin();
                        PopupUIManager.Shared.AllExitPopup();
                    }, delegate()
                    {
                        LSHSPController.Shared.SuccessLogin();
                        PopupUIManager.Shared.AllExitPopup();
                    });
                });
            }
            else
            {
                Debug.Log("HSP First Mapping Login failed. " + result);
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// On success the user is deleted, then a transfer-success popup opens the transfer code popup
    /// from either button. A failed login shows an error popup that quits from either button.
    /// </summary>
    public class MappingTransferLoginCB : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (result.IsSuccess())
            {
                LSHSPController.Shared.DeleteUser(delegate()
                {
                    // 기존 계정이 Delete user인 경우.
                    ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_SUCCESS")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        // The popup is created with the true flag, and the fetched TransferCodeUI
                        // component is not used further here. The cancel action repeats the same
                        // call.
                        TransferCodeUI popup = PopupUIManager.Shared.CreatePopup(PopupType.TransferCodeUI, true).GetComponent<TransferCodeUI>();
                    }, delegate()
                    {
                        TransferCodeUI popup = PopupUIManager.Shared.CreatePopup(PopupType.TransferCodeUI, true).GetComponent<TransferCodeUI>();
                    });
                });
            }
            else
            {
                Debug.Log("HSP MappingTransferLogin Login failed... = " + result);

                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
            }


            result.Dispose();
        }
    }


    /// <summary>
    /// SuccessLogin is called before DeleteUser here, unlike MappingLoginCB. Only confirm on the
    /// follow-up popup moves to the title scene, because the cancel action is null.
    /// </summary>
    public class MappingLoginCB_CreateNickName : HSPCore.HSPLoginCB
    {
        public void OnLogin(HSPResult result, bool isPlayable)
        {
            if (result.IsSuccess())
            {
                LSHSPController.Shared.SuccessLogin();

                LSHSPController.Shared.DeleteUser(delegate()
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_REBOOT_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_REBOOT_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                    }, null);
                });
            }
            else
            {
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// Final receiver for both ranking score queries below. It disposes the score list on success
    /// and disposes myScore and the result on every outcome.
    /// </summary>
    public class QueryScoresByScopeCB : HSPRanking.HSPQueryScoresByScopeCB
    {
        /// <summary>
        /// 랭킹 가져오기의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="myScore">자신의 스코어. HSPScore</param>
        /// <param name="scores">랭킹 스코어. HSPScore의 list</param>
        /// <param name="result">연산 결과</param>
        public void OnScoresReceive(HSPScore myScore, List<HSPScore> scores, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int scoreNo_ = 0;
                foreach (HSPScore score in scores)
                {
                    score.Dispose();
                    scoreNo_++;
                }
            }
            myScore.Dispose();
            result.Dispose();
        }
    }

    /// <summary>
    /// On success starts a score query over scope ALL and period TOTAL, passing the arguments 1 and
    /// 10, and hands the scores to QueryScoresByScopeCB.
    /// </summary>
    public class LoadRankingCB : HSPRanking.HSPLoadRankingCB
    {
        /// <summary>
        /// 랭킹 가져오기의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="ranking">HSPRanking</param>
        /// <param name="result">연산 결과</param>
        public void OnRankingLoad(HSPRanking ranking, HSPResult result)
        {
            if (result.IsSuccess())
            {
                ranking.QueryScoresByScope(HSPRanking.HSPRankingScope.HSP_RANKINGSCOPE_ALL, HSPRanking.HSPRankingPeriod.HSP_RANKINGPERIOD_TOTAL, 1, 10, new LSHSPCallbackManager.QueryScoresByScopeCB());
            }
            // The ranking is disposed right after the query is issued, and on failure as well. The
            // pending query only holds the callback object passed to it.
            ranking.Dispose();
            result.Dispose();
        }

    }

    /// <summary>
    /// Same flow as LoadRankingCB, but the query is limited to a member list that holds only the
    /// logged-in member's number.
    /// </summary>
    public class LoadRankingForMembersCB : HSPRanking.HSPLoadRankingCB
    {
        /// <summary>
        /// 랭킹 가져오기의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="ranking">HSPRanking</param>
        /// <param name="result">연산 결과</param>
        public void OnRankingLoad(HSPRanking ranking, HSPResult result)
        {
            // The list is built before the result check, so it is created even when the ranking
            // load failed, and always holds exactly one entry.
            var memberList = new List<long>();
            {
                memberList.Add(HSPCore.GetInstance().GetMemberNo());
            }
            if (result.IsSuccess())
            {
                ranking.QueryScoresByScopeInMembers(memberList, HSPRanking.HSPRankingPeriod.HSP_RANKINGPERIOD_TOTAL, 1, 10, new LSHSPCallbackManager.QueryScoresByScopeCB());
            }
            ranking.Dispose();
            result.Dispose();
        }

    }

    /// <summary>
    /// After a successful logout, player prefs, skill unlock data, save files and scheduled local
    /// notifications are reset. Then a guest login is started, whose handler shows the reset popup.
    /// A failed logout only disposes the result.
    /// </summary>
    public class LogoutCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();

                LocalNotificationManager.CancelAll();

                // The guest login is started only after the local reset, so LoginCB_Logout's later
                // wipe and scene switch run on data that is already cleared.
                HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.GUEST, new LSHSPCallbackManager.LoginCB_Logout());
            }
            result.Dispose();
        }
    }

    #region InGame

    // for DeleteUser : After Logout -> Login(non runtime)
    public class InGameLogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                // 원래 타이틀에서 플레이어 prefs 초기화를 하는게 맞음, 초기화 이후에 함수 호출하는 곳도 있어서 유연하게 대처
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                // Called after the local reset and before the scene switch, so the title scene
                // starts with NetCommunicator's contexts already cleared.
                NetCommunicator.Shared.ForceClearContexts();

                GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
            }
            else
            {
            }
            result.Dispose();
        }
    }


    /// <summary>
    /// On success it runs the standard local reset and then asks the controller for the
    /// first-transfer login. On failure an error popup quits from either button.
    /// </summary>
    public class FirstTransferLogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {

            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                LSHSPController.Shared.FirstTransferLogin();
            }
            else
            {
                Debug.Log("[HSP] First Logout Failed : " + result.ToString());
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Same reset-then-login order as FirstTransferLogoutAndLoginCB, but the follow-up is the
    /// controller's first previous-mapping login.
    /// </summary>
    public class FirstLogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                LSHSPController.Shared.FirstPrevMappingLogin();
            }
            else
            {
                Debug.Log("[HSP] First Logout Failed : " + result.ToString());
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Logout that ends an in-game transfer. It stores the login type to use next time, and on
    /// success defers all resets to the popup's buttons.
    /// </summary>
    public class InGameTransferLogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        /// <summary>
        /// Written to the hsp.login.type pref as its enum name just before moving to the Logo
        /// scene.
        /// </summary>
        HSPCore.HSPLoginType reloginType;
        public InGameTransferLogoutAndLoginCB(HSPCore.HSPLoginType _reloginType)
        {
            reloginType = _reloginType;
        }
        public void OnLogout(HSPResult result)
        {
            // The log line calls GetCode and GetMessage before the result is disposed at the end
            // of the method.
            Debug.Log("[Callback] #devtag ingametranser logout issuccess : " + result.IsSuccess().ToString() + " code : " + result.GetCode().ToString() + " message : " + result.GetMessage());
            if (result.IsSuccess())
            {
                // The wipe lives in this delegate, so nothing is cleared until the user dismisses
                // the success popup. Both buttons get the same delegate.
                VoidDelegate Callback = () =>
                {
                    {// 원래 타이틀에서 플레이어 prefs 초기화를 하는게 맞음, 초기화 이후에 함수 호출하는 곳도 있어서 유연하게 대처
                        LCInitializer.Inst.PlayerPrefsInit();
                        PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                        LocalNewDefault.Shared.DeleteAllSaveFiles();
                        LocalNotificationManager.CancelAll();

                        // Reports the same DeleteAccount option event as WithdrawAccountCB, after
                        // the local data reset inside the same block.
                        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[] { "DeleteAccount" });
                    }

                    // The current text locale is written after PlayerPrefsInit, so the value stays
                    // set whatever that reset did.
                    PlayerPrefs.SetString("text.locale.key", TextLocaleDefinition.CurrentType.ToString());

                    LSHSPController.Shared.IsLogin = false;
                    LSHSPController.Shared.IsServerFetched = false;
                    PopupUIManager.Shared.AllExitPopup();

                    // The login type and FirstLogin set to 1 are the last prefs written before the
                    // Logo scene switch, after flags are cleared and popups closed.
                    PlayerPrefs.SetString("hsp.login.type", reloginType.ToString());
                    PlayerPrefs.SetInt("FirstLogin", 1);
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
                };

                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_SUCCESS")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.CONFIRM, Callback, Callback);
                // 계정이 성공적으로 변경되었습니다. (팝업) [확인] 재 로그인
            }
            else
            {
                Debug.Log("[HSP] Ingame transfer Logout Failed : " + result.ToString());
                // A failed logout offers no recovery: both buttons of the ERROR popup quit.
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
                // 계정변경 실패. "게임을 종료합니다." (팝업) [확인] : 게임 종료, [취소] : 게임 종료
            }

            result.Dispose();
        }
    }


    /// <summary>
    /// On success it runs the standard local reset, then the controller's transfer previous-mapping
    /// login. A failure shows a popup that quits from either button.
    /// </summary>
    public class TransferLogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                LSHSPController.Shared.TransferPrevMappingLogin();
            }
            else
            {
                Debug.Log("[TransferLogoutAndLoginCB] Logout Failed : " + result.ToString());
                ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.ERROR, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    Application.Quit();
                });
            }
            result.Dispose();
        }
    }


    /// <summary>
    /// On success it runs the standard local reset, then the controller's previous-mapping login. A
    /// failed logout only disposes the result.
    /// </summary>
    public class LogoutAndLoginCB : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                LSHSPController.Shared.PrevMappingLogin();
            }
            else
            {
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Same as LogoutAndLoginCB, except the follow-up is the nickname-creation variant of the
    /// previous-mapping login.
    /// </summary>
    public class LogoutAndLoginCB_CreateNickName : HSPCore.HSPLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            if (result.IsSuccess())
            {
                LCInitializer.Inst.PlayerPrefsInit();
                PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                LocalNewDefault.Shared.DeleteAllSaveFiles();
                LocalNotificationManager.CancelAll();

                LSHSPController.Shared.PrevMappingLogin_CreateNickName();
            }
            else
            {
            }
            result.Dispose();
        }
    }

    #endregion InGame

    /// <summary>
    /// Disposes the reset result with no success check or follow-up.
    /// </summary>
    public class ResetAccountCB : HSPCore.HSPResetAccountCB
    {
        /// <summary>
        /// 계정 초기화 요청의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="result">연산 결과</param>
        public void OnAccountReset(HSPResult result)
        {
            result.Dispose();
        }
    }

    /// <summary>
    /// On success the DeleteAccount analytics event is sent before the controller's fresh start. A
    /// failure only disposes the result.
    /// </summary>
    public class WithdrawAccountCB : HSPCore.HSPWithdrawAccountCB
    {
        /// <summary>
        /// 계정 탈퇴 요청의 성공/실패 여부를 공급한다.
        /// </summary>
        /// <param name="result">연산 결과</param>
        public void OnAccountWithdraw(HSPResult result)
        {
            if (result.IsSuccess())
            {
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[] { "DeleteAccount" });
                LSHSPController.Shared.freshStart();
            }
            else
            {
            }
            result.Dispose();
        }
    }

    public class RequestMappingToAccountCB : HSPCore.HSPRequestMappingToAccountCB
    {
        public void OnIdpIDMap(HSPResult result)
        {
            result.Dispose();
        }
    }

    /// <summary>
    /// Request Mapping To Account
    /// </summary>
    public class ReMappingAndMemberNoCB : HSPCore.HSPReMappingAndMemberNoCB
    {

        public void OnIdpIDMap(HSPResult result, long prevMemberNo)
        {
            ShotLoading.Shared.Decrease();
            if (result.IsSuccess())
            {
                LSHSPController.Shared.SuccessLogin();
                // The flags are tested in order Facebook, Google, GameCenter, and the first true
                // one picks the popup. If none is true, no popup is shown.
                if (LSHSPController.Shared.isFaceBookAccount)
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                    }, null);
                }
                else if (LSHSPController.Shared.isGoogleAccount)
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGIN_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGIN_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                    }, null);
                }
                else if (LSHSPController.Shared.isGameCenterAccount)
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GC_LOGIN_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GC_LOGIN_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                    }, null);
                }
            }
            else
            {
                // Only this one code has a follow-up. Any other failure ends with disposing the
                // result.
                if (result.GetCode() == 1310829)
                {
                    LSHSPController.Shared.AccountMappingCB(prevMemberNo);
                }
            }


            result.Dispose();
        }
    }

    /// <summary>
    /// Request Mapping To Account
    /// </summary>
    public class Mapping_FirstTime : HSPCore.HSPReMappingAndMemberNoCB
    {

        public void OnIdpIDMap(HSPResult result, long prevMemberNo)
        {
            if (result.IsSuccess())
            {
                Hashtable param = NetHelper.PlayerIdParam;
                param["account_type"] = LSHSPController.Shared.MappingType.ToString();
                // Both callbacks are null, so no reply is handled. SuccessLogin on the next line
                // does not wait for this request.
                NetCommunicator.NewRequest("set_player_account_type", param, "initinit"
                                           , null, null).Call();

                LSHSPController.Shared.SuccessLogin();
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ACCOUNT_SYNC_SUCCESS_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ACCOUNT_SYNC_SUCCESS_DESC")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                {
                    PopupUIManager.Shared.AllExitPopup();
                }, null);
            }
            else
            {
                // Code 1310829 hands the previous member number to FirstAccountMappingCB. Every
                // other code, including the separately tested 16389, 4098 and -2130657279, hides
                // the LoginUI_New block.
                if (result.GetCode() == 1310829)
                {
                    LSHSPController.Shared.FirstAccountMappingCB(prevMemberNo);
                }
                else if (result.GetCode() == 16389)
                {
                    LoginUI_New.Shared.Block.SetActive(false);
                }
                else if (result.GetCode() == 4098
                         || result.GetCode() == -2130657279)
                {
                    LoginUI_New.Shared.Block.SetActive(false);
                }
                else
                {
                    LoginUI_New.Shared.Block.SetActive(false);
                }
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// Request Mapping To Account
    /// </summary>
    public class Mapping_Transfer : HSPCore.HSPReMappingAndMemberNoCB
    {

        public void OnIdpIDMap(HSPResult result, long prevMemberNo)
        {
            TransferLoginUI.DisableBlock();

            if (result.IsSuccess())
            {
                TransferCodeUI popup = PopupUIManager.Shared.CreatePopup(PopupType.TransferCodeUI, true).GetComponent<TransferCodeUI>();
            }
            else
            {
                if (result.GetCode() == 1310829)
                {
                    LSHSPController.Shared.TransferAccountMappingCB(prevMemberNo);
                }
                else
                {
                    // The error popup passes null for both actions, so dismissing it only closes
                    // the popup.
                    Debug.Log("[HSP] mapping transfer fail : .");
                    // system error 보통은 여기 안 옴.
                    ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_TRY_AGAIN") // 계정변경 실패 (팝업) [확인] : 리턴
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.ERROR, null, null);
                }
            }

            result.Dispose();
        }
    }

    //createNickName
    public class ReMappingAndMemberNoCB_CreateNickName : HSPCore.HSPReMappingAndMemberNoCB
    {
        public void OnIdpIDMap(HSPResult result, long prevMemberNo)
        {
            ShotLoading.Shared.Decrease();
            if (result.IsSuccess())
            {
                LSHSPController.Shared.SuccessLogin();

                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_NODATA_REBOOT_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_NODATA_REBOOT_DESC")
                                             , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                             , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                {
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                }, null);
            }
            else
            {
                if (result.GetCode() == 1310829)
                {
                    LSHSPController.Shared.AccountMappingCB(prevMemberNo);
                }
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// On success it starts an account-log overwrite for the controller's deletePlayerID and,
    /// without waiting for it, deletes the user. The popup from DeleteUser's continuation then
    /// wipes local data on either button.
    /// </summary>
    public class ReMappingAndMemberNoCB_DeleteUser : HSPCore.HSPReMappingAndMemberNoCB
    {
        public void OnIdpIDMap(HSPResult result, long prevMemberNo)
        {
            if (result.IsSuccess())
            {
                Debug.Log("#devtag acclog overwrite case 465133 try");
                // Both callbacks only log. The true argument is passed as given, and a failure
                // leaves the overwrite for a later attempt outside this handler.
                AccountLogRequests.acclogOverwrite(LSHSPController.Shared.deletePlayerID, () =>
                                                   {
                    Debug.Log("#devtag acclog overwrite case 465133 success");
                }, () =>
                    {
                    Debug.Log("#devtag acclog overwrite case 465133 fail. Saving for next try(next connect).");
                    // 이전 계정에서 다시 로그인 했으나, acclog 타입 일치화작업 실패함. 타이틀에서 다시 시도해야함, 일단 서버한테는 안 보냄.
                }, true);
                // Issued right after the overwrite request, not inside its callbacks, so the
                // deletion and the overwrite run independently.
                LSHSPController.Shared.DeleteUser(delegate()
                {
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_DESC")
                                                 , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
                                                 , SimpleMessageBoxPopup.Style.CONFIRM, delegate()
                    {
                        // 다음 실행해야할 함수
                        PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                        LocalNewDefault.Shared.DeleteAllSaveFiles();
                        LocalDatabase.Shared.PurgeAllData();
                        // SuccessLogin follows the wipe of save files and the local database and
                        // comes before the title scene switch, in both button paths.
                        LSHSPController.Shared.SuccessLogin();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                    }, delegate()
                    {
                        // 다음 실행해야할 함수
                        PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();

                        LocalNewDefault.Shared.DeleteAllSaveFiles();
                        LocalDatabase.Shared.PurgeAllData();
                        LSHSPController.Shared.SuccessLogin();
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
                    });
                });

            }
            else
            {
                // As in the other remapping handlers, only code 1310829 has a follow-up, which is
                // AccountMappingCB with the previous member number.
                if (result.GetCode() == 1310829)
                {
                    LSHSPController.Shared.AccountMappingCB(prevMemberNo);
                }
            }

            result.Dispose();
        }
    }

    // ServerProperty
    public class LoadServicePropertiesCB : HSPServiceProperties.HSPLoadServicePropertiesCB
    {
        public void OnServicePropertiesLoad(HSPResult result)
        {
            result.Dispose();
        }

    }

    // Delivery
    public class RequestItemDeliveryCB : HSPItemDelivery.HSPRequestItemDeliveryCB
    {
        public void OnRequestItemDelivery(HSPResult result, long transactionId, List<HSPItemDelivery.HSPItemInfo> itemInfoList, string receipt)
        {
            result.Dispose();
        }
    }

    // ServerTime
    public class RequestServerUTCCB : HSPCore.HSPRequestServerUTCCB
    {
        public void OnServerUTCReceive(DateTime serverTime, HSPResult result)
        {
            result.Dispose();
        }
    }

    // Guest 변경
    public class RequestChangeGuestMemberNoCB : HSPCore.HSPRequestChangeGuestMemberNoCB
    {
        public void OnChangeGuestMemberNo(HSPResult result)
        {
            result.Dispose();
        }
    }

    // Achievement
    public class LoadAchievementsCB : HSPAchievement.HSPLoadAchievementsCB
    {
        /// <summary>
        /// Disposes each achievement when the list is not null, whether or not the result reports
        /// success. The totals are not read.
        /// </summary>
        public void OnAchievementsLoad(List<HSPAchievement> achievements, int totalScore, int totalCount, int totalAchievedScore, int totalAchievedCount, HSPResult result)
        {
            if (achievements != null)
            {
                foreach (HSPAchievement achievements_ in achievements)
                {
                    achievements_.Dispose();
                }
            }
            result.Dispose();
        }
    }

    // Game
    public class LoadGameCB : HSPGame.HSPLoadGamesCB
    {
        /// <summary>
        /// Same interface as LoadGamesCB, but it disposes games whenever the list is not null,
        /// regardless of the result.
        /// </summary>
        public void OnGamesLoad(List<HSPGame> games, HSPResult result)
        {
            if (games != null)
            {
                foreach (HSPGame games_ in games)
                {
                    games_.Dispose();
                }
            }
            result.Dispose();
        }
    }

    // Profile
    public class LoadMyProfileCB : HSPMyProfile.HSPLoadMyProfileCB
    {
        /// <summary>
        /// Disposes the profile only when it is not null, then always disposes the result.
        /// </summary>
        public void OnMyProfileLoad(HSPMyProfile myProfile, HSPResult result)
        {
            if (myProfile != null)
            {
                myProfile.Dispose();
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// On success starts an image upload on the loaded profile with UploadProfileImageCB. It
    /// disposes the profile right after starting the upload and also on failure.
    /// </summary>
    public class LoadMyProfileForUploadCB : HSPMyProfile.HSPLoadMyProfileCB
    {
        public void OnMyProfileLoad(HSPMyProfile myProfile, HSPResult result)
        {
            if (result.IsSuccess())
            {
                myProfile.UploadProfileImage(new LSHSPCallbackManager.UploadProfileImageCB());
            }
            myProfile.Dispose();
            result.Dispose();
        }
    }

    /// <summary>
    /// Upload result is only disposed. Any follow-up after an upload is not handled here.
    /// </summary>
    public class UploadProfileImageCB : HSPMyProfile.HSPUploadProfileImageCB
    {
        public void OnUpload(HSPResult result)
        {
            result.Dispose();
        }
    }

    // Message

    public class SendPacketCB : HSPMessage.HSPSendPacketCB
    {
        public void OnPacketSend(HSPResult result)
        {
            result.Dispose();
        }
    }

    // FaceBook
    public class FacebookLoginCB : HSPFacebook.HSPFacebookLoginCB
    {
        public void OnLogin(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class FacebookLogoutCB : HSPFacebook.HSPFacebookLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class FacebookVerifyAuthenticationCB : HSPFacebook.HSPFacebookVerifyAuthenticationCB
    {
        public void OnAuthenticationVerify(HSPResult result)
        {

            result.Dispose();
        }
    }

    public class FacebookFeedCB : HSPFacebook.HSPFacebookFeedCB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class FacebookFeedByUICB : HSPFacebook.HSPFacebookFeedByUICB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class FacebookUploadScreenShotCB : HSPFacebook.HSPFacebookUploadScreenShotCB
    {
        public void OnImageUpload(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class FacebookUploadScreenShotByUICB : HSPFacebook.HSPFacebookUploadScreenShotByUICB
    {
        public void OnImageUpload(HSPResult result)
        {
            result.Dispose();
        }
    }
    // TWITTER
    public class TwitterLoginCB : HSPTwitter.HSPTwitterLoginCB
    {
        public void OnLogin(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterLogoutCB : HSPTwitter.HSPTwitterLogoutCB
    {
        public void OnLogout(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterVerifyAuthenticationCB : HSPTwitter.HSPTwitterVerifyAuthenticationCB
    {
        public void OnAuthenticationVerify(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterFeedCB : HSPTwitter.HSPTwitterFeedCB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterFeedScreenShotCB : HSPTwitter.HSPTwitterFeedScreenShotCB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterFeedByUICB : HSPTwitter.HSPTwitterFeedByUICB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterFeedScreenShotByUICB : HSPTwitter.HSPTwitterFeedScreenShotByUICB
    {
        public void OnFeed(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class TwitterRequestFriendListCB : HSPTwitter.HSPTwitterRequestFriendListCB
    {
        /// <summary>
        /// The friend id list is walked without acting on it, and the result is disposed.
        /// </summary>
        public void OnFriendListReceive(List<long> friendIds, HSPResult result)
        {
            foreach (long friendId in friendIds)
            {
            }
            result.Dispose();
        }
    }

    /// <summary>
    /// Appends every Facebook friend's member number to the shared snos list and logs it. This
    /// happens without checking the result, so entries are added for whatever list the SDK returns.
    /// </summary>
    public class FacebookQueryHSPMemberNosCB : HSPFacebook.HSPFacebookQueryHSPMemberNosCB
    {
        public void OnHSPMemberNosReceive(List<HSPFacebookProfile> fbFriendList, HSPResult result)
        {
            foreach (HSPFacebookProfile friendProfile in fbFriendList)
            {
                // ToString gives the decimal form of the member number, and that form is what SNOs
                // readers receive.
                snos.Add(friendProfile.GetMemberNo().ToString());
                Debug.LogWarning("FBID!!!!:" + friendProfile.GetFacebookId() + ", HSPSNO!:" + friendProfile.GetMemberNo());
            }
            result.Dispose();
        }
    }

    public class FacebookSendAppRequestCB : HSPFacebook.HSPFacebookSendAppRequestCB
    {
        public void OnAppRequestSend(HSPResult result)
        {
            result.Dispose();
        }
    }

    /// <summary>
    /// The age-requirement and web view callbacks below take no result and do nothing with their
    /// arguments.
    /// </summary>
    public class AlertViewWithAgeRequirementCB : HSPUtil.HSPAlertViewWithAgeRequirementCB
    {
        public void OnCheckResult(HSPUtil.HSPAgeRequirement ageRequirement)
        {
        }
    }

    public class JogaWebViewCB : HSPUtil.HSPJogaWebViewCB
    {
        public void onResult(HSPUtil.HSPJogaResult resultStatus)
        {
        }
    }

    /// <summary>
    /// Passes the user's agree or disagree answer straight to the controller, which decides what
    /// follows.
    /// </summary>
    public class AlertViewWithToastTermsCB : HSPUtil.HSPAlertViewWithToastTermsCB
    {
        public void onCheckResult(bool agreeTrueFalse)
        {
            LSHSPController.Shared.AlertViewWithToastTermsCB(agreeTrueFalse);
        }
    }

    //미사용:상단 네이티브 경로
    public class AddressBookInfoCB : HSPUtil.HSPAddressBookInfoCB
    {
        /// <summary>
        /// Walks the address book entries on success without acting on them, and always disposes
        /// the result.
        /// </summary>
        public void onReceive(List<HSPAddressBookPersonalInfo> addressBookPersonalInfos, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int friendno = 0;
                foreach (HSPAddressBookPersonalInfo linkedCotactDetails in addressBookPersonalInfos)
                {
                    friendno++;
                }
            }

            result.Dispose();
        }
    }
    //이하는 필요시 HSPSocial 11항목으로 대체 됨.
    public class QueryHSPMemberNosCB : HSPSocial.HSPQueryHSPMemberNosCB
    {
        /// <summary>
        /// Member-number and id-map query handlers walk their dictionaries on success and then
        /// dispose the result.
        /// </summary>
        public void onHSPMemberNosReceive(Dictionary<string, long> memberNoDic, HSPResult result)
        {
            if (result.IsSuccess())
            {
                foreach (KeyValuePair<string, long> entry in memberNoDic)
                {
                }
            }

            result.Dispose();
        }
    }

    public class QueryIdpIdsCB : HSPSocial.HSPQueryIdpIdsCB
    {

        public void onOauthIDsReceive(Dictionary<long, string> oauthIDMap, HSPResult result)//암것도 안함
        {
            if (result.IsSuccess())
            {
                foreach (KeyValuePair<long, string> entry in oauthIDMap)
                {

                }
            }

            result.Dispose();
        }
    }

    public class SetPushNotificationCB : HSPMessage.HSPSetPushNotificationCB
    {
        /// <summary>
        /// Push-notification setting result is only disposed.
        /// </summary>
        public void OnPushNotificationSet(HSPResult result)
        {
            result.Dispose();
        }
    }

    // CGP
    public class CheckPromotionCB : HSPCGP.HSPCheckPromotionCB
    {
        /// <summary>
        /// Promotion info is fetched only when the state is not NONE. The result is disposed
        /// whether or not the check succeeded.
        /// </summary>
        public void OnCheckPromotion(HSPCGP.HSPPromotionState promotionState, HSPResult result)
        {
            if (promotionState != HSPCGP.HSPPromotionState.HSP_PROMOTIONSTATE_NONE)
            {

                HSPCGP.HSPPromotionInfo info = HSPCGP.GetPromotionInfo();
            }
            result.Dispose();
        }

    }

    public class CheckPromotionMapCB : HSPCGP.HSPCheckPromotionMapCB
    {
        /// <summary>
        /// The map's key is a promotion index and its value a promotion state. It is walked on
        /// success and the result is then disposed.
        /// </summary>
        public void OnCheckPromotion(Dictionary<int, int> promotionStateMap, HSPResult result)
        {
            if (result.IsSuccess())
            {
                foreach (KeyValuePair<int, int> entry in promotionStateMap)
                { // key : promotionIndex, value : promotionState
                }
            }

            result.Dispose();
        }
    }

    public class SendCustomDataCB : HSPCGP.HSPSendCustomDataCB
    {
        /// <summary>
        /// The Amigo and custom-data handlers below walk any received lists on success and then
        /// dispose the result.
        /// </summary>
        public void OnSendCustomData(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class AmigoCB : HSPAmigo.HSPAmigoCB
    {
        public void OnResult(HSPResult result)
        {
            result.Dispose();
        }
    }

    public class AmigoMatesCB : HSPAmigo.HSPAmigoMatesCB
    {
        public void OnReceive(List<long> memberNos, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int matesNo = 0;
                foreach (long memberNo in memberNos)
                {
                    matesNo++;
                }
            }

            result.Dispose();
        }
    }

    public class AmigoMatesCountCB : HSPAmigo.HSPAmigoMatesCountCB
    {
        public void OnReceive(long count, HSPResult result)
        {
            result.Dispose();
        }
    }

    public class AmigoQueryExtraDataCB : HSPAmigo.HSPAmigoQueryExtraDataCB
    {
        public void OnReceive(String extraData, HSPResult result)
        {
            result.Dispose();
        }
    }

    public class AmigoQuerySocialPointCB : HSPAmigo.HSPAmigoQuerySocialPointCB
    {
        public void OnReceive(long socialPoint, HSPResult result)
        {
            result.Dispose();
        }
    }

    public class AmigoRelationResultCB : HSPAmigo.HSPAmigoRelationResultCB
    {
        public void OnReceive(List<HSPAmigo.HSPAmigoRelationResult> relationResultList, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int relationResultNo = 0;
                foreach (HSPAmigo.HSPAmigoRelationResult relationResult in relationResultList)
                {
                    relationResultNo++;
                }
            }

            result.Dispose();
        }
    }

    public class AmigoRelationsCB : HSPAmigo.HSPAmigoRelationsCB
    {
        public void OnReceive(List<HSPAmigo.HSPAmigoRelationInfo> relationInfos, HSPResult result)
        {
            if (result.IsSuccess())
            {
                int relationInfosNo = 0;
                foreach (HSPAmigo.HSPAmigoRelationInfo relationInfo in relationInfos)
                {
                    relationInfosNo++;
                }
            }

            result.Dispose();
        }
    }

    /// <summary>
    /// Runs after login. Only when the HSP core reports HSP_STATE_ONLINE is a promotion check
    /// started, with CheckPromotionCB receiving the outcome.
    /// </summary>
    public class AfterLoginListener : HSPCore.HSPAfterLoginListener
    {
        public void OnAfterLogin()
        {
            if (HSPCore.GetInstance().GetState() == HSPCore.HSPState.HSP_STATE_ONLINE)
            {
                // The boolean that CheckPromotion returns is only logged. The actual promotion
                // state arrives later in CheckPromotionCB.
                bool ret = HSPCGP.CheckPromotion(new LSHSPCallbackManager.CheckPromotionCB());
                Debug.Log("HSP is OnLine And checkPromotion result :  " + ret);
            }
            else
            {
                Debug.Log("HSP is not OnLine  ");
            }
        }
    }
}
