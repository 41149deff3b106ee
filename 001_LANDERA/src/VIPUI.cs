/*
 * Runs a VIP popup with two tabs, a benefit page and a shop page. Init shows the benefit tab, sets
 * the mascot portrait and fills the VIP status through SetInfoUpdate. It also fills the shop with
 * jewel goods once the shop categories refresh. SetVIPLevel chooses which level's page is shown:
 * it stores _def and _nextDef, which the prev/next buttons, the reward claim and SetInfoUpdate
 * then read, and it rebuilds the benefit rows and reward slots. Shop rows come from
 * GameObjectPoolManager pools under the two keys below, and the static Pooling registers the plain
 * item pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VIPUI : Popup
{
    /// <summary>
    /// Pool keys SetShop uses to grab shop rows: the first for gacha goods, the second for all
    /// other goods.
    /// </summary>
    public const string kSHOP_GACHA_ITEM_POOL_KEY = "vip.shop.gacha.item.pool";
    public const string kSHOP_ITEM_POOL_KEY = "vip.shop.item.pool";

    [SerializeField]
    private tk2dClippedSprite sprPortrait;

    [SerializeField]
    private tk2dTextMesh txtCurrentVipLevel;

    [SerializeField]
    private tk2dTextMesh txtNextVipLevel;

    [SerializeField]
    private tk2dTextMesh txtLevelupDesc;

    [SerializeField]
    private GameObject goLevelup;

    [SerializeField]
    private tk2dUIProgressBar sprExpBar;

    [SerializeField]
    private tk2dTextMesh txtExp;

    [SerializeField]
    private tk2dTextMesh txtBenefit;

    [SerializeField]
    private tk2dTextMesh txtReward;

    [SerializeField]
    private GameObject goRewardBtn;

    [SerializeField]
    private GameObject goRewardLockBtn;

    [SerializeField]
    private GameObject goPrevVipBtn;

    [SerializeField]
    private GameObject goNextVipBtn;

    [SerializeField]
    private tk2dTextMesh txtPrevVipBtn;

    [SerializeField]
    private tk2dTextMesh txtNextVipBtn;

    [SerializeField]
    private GameObject goBenefitDescPrefab;

    [SerializeField]
    private Transform trBenefitDescParent;

    [SerializeField]
    private tk2dUIScrollableArea scrollBenefit;

    [SerializeField]
    private VIPRewardItem[] rewardItems;

    [SerializeField]
    private GameObject goBenefitLayer;

    [SerializeField]
    private GameObject goShopLayer;

    [SerializeField]
    private tk2dUIToggleButtonGroup tabToggleGroup;

    /*에디터에서 scrollShop 에 tk2dUIScrollContainer 를 첨부해 놓았으나 그로 인해 Grid에 크기조절을 처리할 수 없었음
     * 그러므로 tk2dUIContainerStrecher를 제거한 후 이 스크립트로 해당 기능을 처리함
     */
    [SerializeField]
    private tk2dUIScrollableArea scrollShop;

    [SerializeField]
    private TweenAlpha[] comingSoonAlphaArray;

    /// <summary>
    /// _def is the level page currently shown, which the prev/next buttons can move away from the
    /// player's own level. _nextDef is the definition for _def's level + 1, or null when there is
    /// none, which marks the top level.
    /// </summary>
    VIPDefinition _def;
    VIPDefinition _nextDef;
    /// <summary>
    /// Benefit rows are reused across pages. GetBenefitDesc adds rows as needed, and SetBenefit
    /// only hides them, so the list never shrinks.
    /// </summary>
    List<VIPBenefitDescItem> _benefitDescList = new List<VIPBenefitDescItem>();

    //==================================================================================================================
    // Public
    //==================================================================================================================
    public override void Init()
    {
        tk2dEvent_GoBenefit();

        // The portrait shows the face of the player's mascot unit.
        BattleUnitDefinition battleUnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
        sprPortrait.SetSprite(battleUnitDefinition.GetUnitFaceTexture());
        SetInfoUpdate();
        // The shop is filled only in the Refresh callback, with the jewel category's goods.
        ShopCategoryDefinition.Refresh(delegate ()
        {
            SetShop(ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_JEWEL));
        });
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }
    //==================================================================================================================
    // Callbacks
    //==================================================================================================================
    void Awake()
    {
        // Any VIP change refreshes the popup. OnDestroy removes the handler so PlayerInfo no
        // longer calls into a destroyed popup.
        PlayerInfo.Shared.OnChangedVIPInfo += SetInfoUpdate;
    }

    void OnDestroy()
    {
        PlayerInfo.Shared.OnChangedVIPInfo -= SetInfoUpdate;
    }

    //==================================================================================================================
    // Local
    //==================================================================================================================
    public void SetInfoUpdate()
    {
        // The label shows the real level, which can be 0, but pages start at level 1, so the page
        // level is clamped. For example, VIPLevel 0 shows "0" and opens page 1.
        int level = PlayerInfo.Shared.VIPLevel;
        txtCurrentVipLevel.text = level.ToString();
        if (level < 1)
        {
            level = 1;
        }
        // SetVIPLevel moves the page back to the player's level and sets _def/_nextDef, which the
        // code below reads.
        SetVIPLevel(level);

        // Below level 1, progress counts toward level 1, using _def's needExp. For example, exp 30
        // with needExp 100 gives "30/100", a bar of 0.3 and 70 left to go.
        if (PlayerInfo.Shared.VIPLevel < 1)//최초 vip 레벨
        {
            float exp = PlayerInfo.Shared.VIPExpCurrent;
            float expMax = _def.needExp;
            txtExp.text = string.Format("{0}/{1}", exp, expMax);
            sprExpBar.Value = exp / expMax;
            goLevelup.SetActive(true);
            txtNextVipLevel.text = "1";
            txtLevelupDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_LVUP_NEED_EXP"), (expMax - exp));
        }
        else
        {
            VIPDefinition predef = VIPDefinition.GetVipDefitition(level - 1);
            // Progress compares the current exp with the next level's needExp. For example, exp
            // 450 with needExp 600 gives a bar of 0.75 and 150 left to go.
            if (_nextDef != null)
            {
                float exp = PlayerInfo.Shared.VIPExpCurrent;
                float expMax = _nextDef.needExp;
                txtExp.text = string.Format("{0}/{1}", exp, expMax);
                sprExpBar.Value = exp / expMax;
                goLevelup.SetActive(true);
                txtNextVipLevel.text = (level + 1).ToString();
                txtLevelupDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_LVUP_NEED_EXP"), (expMax - exp));
            }
            else
            {
                // With no next definition the player is at the top level, so the bar is full and
                // the level-up panel is hidden.
                txtExp.text = "MAX";
                sprExpBar.Value = 1.0f;
                txtNextVipLevel.text = "MAX";
                goLevelup.SetActive(false);
            }
        }
    }

    void tk2dEvent_GoShop()
    {
        goShopLayer.SetActive(true);
        goBenefitLayer.SetActive(false);
    }

    void tk2dEvent_GoBenefit()
    {
        goShopLayer.SetActive(false);
        goBenefitLayer.SetActive(true);
    }

    void tk2dEvent_GetReward()
    {
        // The claim is sent for the level page being shown, not the player's level. SetReward only
        // shows the claim button on reached, unclaimed pages.
        Hashtable param = NetHelper.PlayerIdParam;
        param.Add("level", _def.level);
        NetCommunicator.NewRequest(
            "get_vip_reward",
            param,
            "get_vip_reward",
            null,
            HandleResponse).Call(true);
    }

    void HandleResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {   //선물이 오셨습니다 팝업으로 선물받았다는것을 알려줍시다.
            // Recording the level here lets SetReward show the lock button when this page is
            // opened again. The reward arrives as mail, so HasNewMail is set. Nothing is done here
            // on failure.
            PlayerInfo.Shared.vipRecievedRewardList.Add(_def.level); // 서버에도 보상 받았다는 표시가 있지요.
            goRewardBtn.SetActive(false);
            goRewardLockBtn.SetActive(true);
            PlayerInfo.Shared.HasNewMail = true;

            ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_STARTER_PACK1_GET_SUCCESS_TITLE"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_STARTER_PACK1_GET_SUCCESS_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
            SimpleMessageBoxPopup.Style.CONFIRM,
            null,null);
        }
    }

    void tk2dEvent_PrevLevel()
    {
        // Level 1 is the lowest page.
        if (_def.level <= 1)
            return;

        SetVIPLevel(_def.level - 1);
    }

    void tk2dEvent_NextLevel()
    {
        // A null _nextDef means this is the top defined level.
        if (_nextDef == null)
            return;

        SetVIPLevel(_nextDef.level);
    }

    public void tk2dEvent_ShopToggle()
    {
        // Toggling the shop tab scrolls the shop back to the top.
        scrollShop.Value = 0;
    }

    void tk2dEvent_Comnigsoon()
    {
        // The tweens restart only when the first one is at rest at either end, so taps during
        // playback don't restart them. The first element's factor gates every element.
        if (comingSoonAlphaArray[0].tweenFactor == 0f || comingSoonAlphaArray[0].tweenFactor == 1f)
        {
            for (int i = 0; i < comingSoonAlphaArray.Length; ++i)
            {
                comingSoonAlphaArray[i].gameObject.SetActive(true);
                comingSoonAlphaArray[i].Reset();
                comingSoonAlphaArray[i].PlayForward();
            }
        }
    }

    public void SetVIPLevel(int level)
    {
        // Reads _def.level straight away, so a definition must exist for the requested level. The
        // definition for level + 1 may be missing, and then the next button is hidden. For
        // example, page 3 shows "VIP 2" and "VIP 4" when level 4 is defined.
        _def = VIPDefinition.GetVipDefitition(level);
        if (_def.level <= 1)
        {
            goPrevVipBtn.SetActive(false);
        }
        else
        {
            goPrevVipBtn.SetActive(true);
            txtPrevVipBtn.text = string.Format("VIP {0}", _def.level - 1);
        }

        _nextDef = VIPDefinition.GetVipDefitition(level + 1);
        if (_nextDef != null)
        {
            goNextVipBtn.SetActive(true);
            txtNextVipBtn.text = string.Format("VIP {0}",_def.level + 1);
        }
        else
        {
            goNextVipBtn.SetActive(false);
        }

        // The benefit and reward titles use the requested level.
        txtBenefit.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_BENEFIT"), level);
        txtReward.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_LVUP_REWARD"), level);

        SetBenefit();
        SetReward();
    }



    /// <summary>
    /// Hides every row, then shows one row per benefitTextTable entry. Rows are spaced 27 units
    /// apart, so 5 entries give a content length of 135. The scroll is then reset to the top.
    /// </summary>
    private void SetBenefit()
    {
        foreach (VIPBenefitDescItem item in _benefitDescList)
        {
            item.gameObject.SetActive(false);
        }

        int index = 0;
        foreach (KeyValuePair<string, float> pair in _def.benefitTextTable)
        {
            VIPBenefitDescItem desc = GetBenefitDesc(index);
            desc.gameObject.SetActive(true);
            desc.SetBenefitDesc(pair.Key, pair.Value);
            index++;
        }

        scrollBenefit.ContentLength = index * 27;
        scrollBenefit.scrollBar.Value = 0;
    }

    /// <summary>
    /// Returns the existing row at this index, or makes a new row below the last one at Count *
    /// -27. SetBenefit asks for indexes in order from 0, so each new row fills the next slot. A
    /// negative index returns null.
    /// </summary>
    private VIPBenefitDescItem GetBenefitDesc(int index)
    {
        if (index < 0)
            return null;

        VIPBenefitDescItem result = null;
        if (_benefitDescList.Count <= index)
        {
            GameObject benefitDesc = Instantiate(goBenefitDescPrefab) as GameObject;
            benefitDesc.transform.parent = trBenefitDescParent;
            benefitDesc.transform.Reset();
            benefitDesc.transform.SetLocalY(_benefitDescList.Count * -27);
            result = benefitDesc.GetComponent<VIPBenefitDescItem>();
            _benefitDescList.Add(result);
        }
        else result = _benefitDescList[index];

        return result;
    }

    private void SetReward()
    {
        // Every slot is cleared first so slots from a previous page don't linger. Rewards beyond
        // the number of slots are not shown.
        for(int i=0;i<rewardItems.Length;i++)
        {
            rewardItems[i].Clear();
        }

        int index = 0;
        foreach (VIPLevelupRewardData reward in _def.levelupRewardList)
        {
            if (index >= rewardItems.Length)
                break;

            rewardItems[index].SetReward(reward.rewardType, reward.rewardValue, reward.rewardAmount);

            index++;
        }
        
        // On levels the player has reached, the claim button shows unless the level is in the
        // received list. Levels above the player's level always show the lock button.
        if (_def.level <= PlayerInfo.Shared.VIPLevel)
        {
            bool isRecieved = PlayerInfo.Shared.vipRecievedRewardList.Contains(_def.level);
            goRewardBtn.SetActive(!isRecieved);
            goRewardLockBtn.SetActive(isRecieved);
        }
        else
        {
            goRewardBtn.SetActive(false);
            goRewardLockBtn.SetActive(true);
        }
    }

    void SetShop(ShopCategoryGoods[] list)
    {
        // Returns early when the list or scroll area is null, before anything is cleared.
        tk2dUIScrollableArea area = scrollShop;
        if (list == null || area == null)
            return;

        //clear layout
        foreach (tk2dUILayoutItem item in scrollShop.ContentLayoutContainer.layoutItems)
        {
            // Rows from a previous fill go back to their pool and the layout is emptied before
            // rebuilding.
            item.gameObj.ReleasePoolItem();
        }
        scrollShop.ContentLayoutContainer.layoutItems.Clear();
        scrollShop.ContentLength = 0;

        //order 에 맞게 list 정렬
        OrderedList<ShopCategoryGoods> sortedList = new OrderedList<ShopCategoryGoods>();
        // Null goods are skipped, and the rest are keyed by ListingPriority so they are listed in
        // that order.
        foreach (ShopCategoryGoods goods in list)
        {
            if (goods == null)
                continue;
            sortedList.Add(goods.ListingPriority, goods);
        }

        //정렬된 list 를 grid 에 나열
        foreach (ShopCategoryGoods goods in sortedList)
        {
            tk2dUILayout layout;
            // Gacha goods are always listed. Other goods pass filters first: jewel goods must be
            // in purchaseAbleJewelList, and DisplayinShop must be true.
            if (goods.RewardType == GoodsType.GACHA_HERO || goods.RewardType == GoodsType.GACHA_WEAPON)
            {
                layout = ResourceManager.Shared.GrabPoolObject(kSHOP_GACHA_ITEM_POOL_KEY).GetComponent<tk2dUILayout>();

                GachaShopItem gachaUnitItem = layout.GetComponent<GachaShopItem>();
                gachaUnitItem.Init(null, goods);
            }
            else
            {
                if (goods.RewardType == GoodsType.JEWEL)
                {
                    if (!(ShopCategoryDefinition.purchaseAbleJewelList.Contains(goods.Keyname)))
                        continue;
                }

                if (goods.DisplayinShop == false)
                {   //display 가 활성화 되지 않은 아이템 일 경우
                    continue;
                }

                layout = ResourceManager.Shared.GrabPoolObject(kSHOP_ITEM_POOL_KEY).GetComponent<tk2dUILayout>();

                ShopItem item = layout.GetComponent<ShopItem>();
                // For BUY, COUNT3, CUSTOM and CUSTOM_REPEAT goods, Init is not called here. A row
                // is kept only when IsSucceedInit is true, and failed rows return to the pool.
                if (goods.SaleType == ShopSaleType.BUY || goods.SaleType == ShopSaleType.COUNT3 || goods.SaleType == ShopSaleType.CUSTOM || goods.SaleType == ShopSaleType.CUSTOM_REPEAT)
                {//2014.2.18 구매 노출 제외
                 //2014.2.18 3회 상품제외
                 //2014.2.18 커스텀상품제외
                 //커스텀 반복 상품 제외
                }
                else
                    item.Init(null, goods);
                if (!(item.IsSucceedInit))
                {
                    item.gameObject.ReleasePoolItem();
                    continue;
                }
            }
            // The content length is measured again after each row is added, so the scroll area
            // matches the rows added so far.
            area.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.AddPartyItem(192)); //content  area 의 크기 조절
            layout.transform.SetLocalZ(-1);
            area.ContentLength = area.MeasureContentLength();
        }
    }
    //==================================================================================================================
    static GameObjectPoolManager.GameObjectNewDelegate epu;
    /// <summary>
    /// Registers the shop item pool once per manager. It loads "UI/Shop/ShopItem" from Resources
    /// and calls Pooling(10) on the new context.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(kSHOP_ITEM_POOL_KEY))
        {
            GameObjectPoolManager.PoolContext shopItemPool = pool_manager.GetOrNewPoolContext(
                kSHOP_ITEM_POOL_KEY, null, null);
            shopItemPool.ResourceKey = "UI/Shop/ShopItem";
            shopItemPool.UserTag = null;
            shopItemPool.OnGrabItem += HandlePool_OnGrabItem;
            shopItemPool.OnReleaseItem += HandlePool_OnReleaseItem;
            shopItemPool.InstantiateFunc = delegate (GameObjectPoolManager.PoolContext _c)
            {
                GameObject item = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return item;
            };
            shopItemPool.Pooling(10);
        }
    }

    static void HandlePool_OnReleaseItem(GameObject go)
    {
        // Released rows are detached from the scroll container and deactivated. Grabbed rows are
        // only reactivated, since SetShop re-parents them through AddLayout.
        go.transform.parent = null;
        go.SetActive(false);
    }

    static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
}
