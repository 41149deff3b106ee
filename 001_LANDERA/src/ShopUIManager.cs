/*
 * Runs the shop popup. Init places an NPC and the player's mascot on the top background and picks
 * which category tabs to show from tutorial state and settings. Each tab's scrollable area is
 * filled with pooled item views in ListingPriority order. A tab is bound by position: index i in
 * _enabledCategories selects _categoryRefs[i] and toggle index i, so SetCategories must run before
 * any refresh, release or tab change. BuyItemEffect stores the reward and starts a tween;
 * BuyItemEffectEnd plays a VFX and then opens a result popup whose confirm callback plays
 * celebration animations. Item views come from two pools registered by the static Pooling method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopUIManager : Popup
{
    #region PRIVATE_MEMBER_VARIABLES

    /// <summary>
    /// Seconds that Co_GachaEffect waits after spawning the gacha VFX before it shows
    /// gachaEffectGroupObj and restarts its tweens.
    /// </summary>
    private const float kGACHA_EFFECT_WAIT_TIME = 2f;
    /// <summary>
    /// Local Z given to the gacha VFX after it is parented under topBG.
    /// </summary>
    private const float kGACHA_EFFECT_LAYER = -100f;

    /// <summary>
    /// Pool keys shared by Pooling, which registers the contexts, and SetShopItems, which grabs
    /// from them; they are public so other code can reach the same pools.
    /// </summary>
    public const string kSHOP_GACHA_ITEM_POOL_KEY = "shop.gacha.item.pool";
    public const string kSHOP_ITEM_POOL_KEY = "shop.item.pool";

    /// <summary>
    /// NPC spawn position on topBG, given the Z offset passed to ToXYN when the unit is created.
    /// </summary>
    private readonly Vector2 kNPC_POSITION = new Vector2(-320.0f, -62.0f);
    /// <summary>
    /// Once the mascot reaches this start point, the MoveTo callback hands this point and the end
    /// point to Move2Point.
    /// </summary>
    private readonly Vector2 kPLAYER_POSITION_START = new Vector2(343.0f, -62.0f);
    private readonly Vector2 kPLAYER_POSITION_END = new Vector2(193.0f, -62.0f);

    /// <summary>
    /// Tween endpoints for the purchased-item sprite: it drops 130 units on Y, from 135 to 5, at a
    /// fixed Z of -60.
    /// </summary>
    private readonly Vector3 kGET_ITEM_START = new Vector3(0.0f, 135.0f, -60.0f);
    private readonly Vector3 kGET_ITEM_END = new Vector3(0.0f, 5.0f, -60.0f);

    /// <summary>
    /// Holds the locale key of the first gacha event banner found by Init; OnToggle treats a
    /// non-empty value as the signal to show the event background on tab 0.
    /// </summary>
    private string imageURL = string.Empty;

    /// <summary>
    /// Interval in seconds after which Update flips the mascot between moving and paused.
    /// </summary>
    private readonly float kWAIT_TIME = 2.0f;

    /// <summary>
    /// Backing field for Shared; it is non-null only between Awake and OnDestroy of the live
    /// instance.
    /// </summary>
    private static ShopUIManager _shared;
    /// <summary>
    /// One entry per tab slot, parallel to _enabledCategories and to the toggle group's buttons; it
    /// needs at least as many entries as the longest category list passed to SetCategories (seven
    /// in Init) and as the toggle group has buttons.
    /// </summary>
    [SerializeField] private CategoryRef[] _categoryRefs;
    [SerializeField] private tk2dUIToggleButtonGroup tabToggleGroup;
    [SerializeField] private Transform topBG;

    [SerializeField] private tk2dSprite spriteGetItem;
    [SerializeField] private TweenPosition itemAnim;
    [SerializeField] private GameObject gachaEffectGroupObj;
    [SerializeField] private MovingText comment;
    [SerializeField] private tk2dSlicedSprite LoginIcon;
    [SerializeField] private tk2dSlicedSprite FacebookIcon;
    [SerializeField] private GameObject isCBTblock;

    [SerializeField] private tk2dSpriteFromTexture spriteEventBGItem;
    /// <summary>
    /// Texture handed over by GachaEffect and applied by Co_GachaEffect to the VFX renderers.
    /// </summary>
    Texture texture;

    /// <summary>
    /// Order of this list sets the tab order, and IndexOf on it gives the slot used in
    /// _categoryRefs and the toggle group.
    /// </summary>
    private List<Category> _enabledCategories = new List<Category>();
    private VillageUnit playerUnit;
    private VillageUnit npcUnit;
    /// <summary>
    /// Seconds accumulated by Update since the mascot's last move toggle.
    /// </summary>
    private float waitTime;
    /// <summary>
    /// reward, itemImage, goodsType and particleID are captured by BuyItemEffect and read later by
    /// BuyItemEffectEnd and CeateConfirmPopup, so a second purchase before the popup opens
    /// overwrites them.
    /// </summary>
    private int reward;
    private tk2dSprite itemImage;
    private GoodsType goodsType;
    private string particleID;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Global access point to the open shop; it returns null when no instance is alive.
    /// </summary>
    public static ShopUIManager Shared 
	{ 
		get 
		{
			return _shared;
		}
	}

	#endregion

	#region MONOBEHAVIOUR_METHODS

	void Awake()
    {
        _shared = this;
    }

    /// <summary>
    /// Clears the static reference so callers of Shared see null once the popup object is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        _shared = null;
    }

    /// <summary>
    /// Both units are created with IsAutoUpdate off, so their animation time is advanced only here;
    /// the moving comment text is driven with smoothDeltaTime.
    /// </summary>
    void Update()
    {
		comment.AdvanceTime(Time.smoothDeltaTime);

        // playerUnit is null until the first Init, so no unit time advances and no toggling
        // happens before then.
        if (playerUnit != null) 
        {
            playerUnit.AdvanceTime(Time.deltaTime);
            if (npcUnit != null)
                npcUnit.AdvanceTime(Time.deltaTime);

            waitTime = waitTime + Time.deltaTime;

            // At 60 fps, deltaTime is about 0.0167, so waitTime passes 2.0 after about 121 frames.
            // The move then flips and the counter restarts at zero, leaving the mascot roughly two
            // seconds walking and two seconds standing; any overshoot past 2.0 is dropped.
            if (kWAIT_TIME < waitTime)
            {
                if (playerUnit.IsMoveActorPause)
                    playerUnit.ResumeMove();
                else
                    playerUnit.PauseMove();

                waitTime = 0.0f;
            }
        }
    }

    #endregion

    #region PUBLIC_METHODS

    /// <summary>
    /// Sets up the popup each time it opens: it updates the currency bar, sends analytics, plays
    /// sounds, creates or reuses the two units and starts the mascot walking. It then chooses the
    /// tab set and, when a gacha event banner exists, starts loading it. The units persist across
    /// openings and are disposed only in Dispose.
    /// </summary>
    public override void Init() 
    {
        // The point display in the info bar is switched on only when the point shop is enabled;
        // Exit switches the bar back to hearts.
        if (PlayerInfoBar.Shared != null && GlobalSettingData.Shared.isPointShopOpen) 
        {
            PlayerInfoBar.Shared.OnPoint();
        }

		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Shop_Enter, EventAnalysisManager.EPARAM_TYPE.Shop);
		EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 1);

        // The NPC greeting voice is skipped while a tutorial cutscene plays, but the menu sound
        // always plays.
        if (!Cutscene.Meta.Methods.IsPlayingTutorial)
        {
            AudioManager.Shared.KillVoice();
            AudioManager.Shared.Play("01_NPC_BRIDGET_SHOP_IN", true);
        }
		AudioManager.Shared.Play("SND_MENU_SHOP", false);

        isCBTblock.SetActive(GlobalSettingData.Shared.IsCBT);
        LoginIcon.SetSprite("ui_pop_setting_icon_03");

        // For either of these two country groups the scrolling comment and the Facebook icon are
        // hidden; every other player gets the Facebook icon shown.
        if (PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) || PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2)) 
        {
            comment.gameObject.SetActive(false);
            FacebookIcon.gameObject.SetActive(false);
        }
        else 
        {
            FacebookIcon.gameObject.SetActive(true);
        }

        // Create character
        if (npcUnit == null) {
            // The NPC is created only on the first Init; later calls just reapply its model and
            // texture.
            npcUnit = VillageUnit.New("PC/PC@SWORD", "NPC/texture_npc_shop", null, null, topBG, kNPC_POSITION.ToXYN(-50), null);
            npcUnit.IsAutoUpdate = false;
        }
        else {
            npcUnit.SetVisual("PC/PC@SWORD", "NPC/texture_npc_shop");
        }

        // A new mascot gets its costume from the definition; on reuse only the character
        // definition and the position are reset.
        if (playerUnit == null)
        {
            var mascotInfo = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
            // The mascot starts at x = 450, right of the start point at x = 343, so it visibly
            // walks in.
            playerUnit = VillageUnit.NewWithCostume(mascotInfo.character, null, mascotInfo.Costume, topBG, new Vector3(450.0f, -62.0f, -50.0f), null);
            playerUnit.IsAutoUpdate = false;
        }
        else
        {
            var definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
            playerUnit.CharDefinition = definition.character;
            playerUnit.transform.localPosition = new Vector3(450.0f, -62.0f, -50.0f);
        }

        // At 100 units per second, the walk from x = 450 to 343 takes about 1.07 s, and the
        // 150-unit leg from start to end about 1.5 s.
        playerUnit.MovePerSec = 100.0f;

        npcUnit.Fbx.Play("idle_home");
        // The callback receives the unit after the MoveTo path finishes and switches it to moving
        // between the two fixed points.
        playerUnit.MoveTo(new Vector2[] { kPLAYER_POSITION_START }, true, 1, delegate(VillageUnit vu) {
            vu.Move2Point(kPLAYER_POSITION_START, kPLAYER_POSITION_END, true);
        });

        // Restarting the counter means the first pause comes two seconds after Init, not at a
        // leftover time from a previous opening.
        waitTime = 0.0f;

        // The purchased-item sprite stays hidden until BuyItemEffect shows it.
        spriteGetItem.gameObject.SetActive(false);

        // While CanSkip reports false for the first weapon tutorial at the lobby, only the gacha,
        // jewel and gold tabs are offered. Otherwise the special tab is added when it has goods,
        // and the point tab is added when the point shop is open.
        if(!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
        {
            SetCategories(Category.SHOP_CAT_GACHA, Category.SHOP_CAT_JEWEL, Category.SHOP_CAT_GOLD);
        }
        else if (ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_SPECIAL) != null)
        {
            // With the point shop open, point is the sixth entry (index 5).
            // Check_PointShop_Tutorial looks up the point tab by its category.
            if (GlobalSettingData.Shared.isPointShopOpen)
                SetCategories(Category.SHOP_CAT_GACHA, Category.SHOP_CAT_JEWEL, Category.SHOP_CAT_GOLD, Category.SHOP_CAT_ITEM, Category.SHOP_CAT_COS, Category.SHOP_CAT_POINT, Category.SHOP_CAT_SPECIAL);
            else
                SetCategories(Category.SHOP_CAT_GACHA, Category.SHOP_CAT_JEWEL, Category.SHOP_CAT_GOLD, Category.SHOP_CAT_ITEM, Category.SHOP_CAT_COS, Category.SHOP_CAT_SPECIAL);
        }
        else
        {
            if (GlobalSettingData.Shared.isPointShopOpen)
                SetCategories(Category.SHOP_CAT_GACHA, Category.SHOP_CAT_JEWEL, Category.SHOP_CAT_GOLD, Category.SHOP_CAT_ITEM, Category.SHOP_CAT_COS, Category.SHOP_CAT_POINT);
            else
                SetCategories(Category.SHOP_CAT_GACHA, Category.SHOP_CAT_JEWEL, Category.SHOP_CAT_GOLD, Category.SHOP_CAT_ITEM, Category.SHOP_CAT_COS);
        }

        // Only the first gacha event with a non-empty ImageURL is used; the loop breaks after
        // starting its banner load, and the plain top background is hidden in favour of the event
        // sprite.
        foreach (ShopCategoryEventDefinition def in LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Values)
        {
            if (def.ShopCategory == Category.SHOP_CAT_GACHA && def.ImageURL != string.Empty)
            {
                topBG.gameObject.SetActive(false);
                spriteEventBGItem.gameObject.SetActive(true);
                imageURL = def.ImageURL;
                // Starts the coroutine by name with one argument, which becomes the sprTexture
                // parameter of Co_LoadImage.
                StartCoroutine("Co_LoadImage", spriteEventBGItem);
                break;
            }
        }
    }

    /// <summary>
    /// Loads the gacha event banner into the given sprite. The renderer is hidden while Co_GetImage
    /// waits for the cache; afterwards the cached texture is assigned with point filtering and one
    /// pixel per unit, the sprite is rebuilt, and its scale is set to 1.
    /// </summary>
    IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
    {
        sprTexture.renderer.enabled = false;
        // imageURL holds a key that is resolved per locale here, so each language can point at a
        // different image; the resolved string is also the cache key.
        string image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(imageURL);

        yield return StartCoroutine("Co_GetImage", image_url);

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1;
        sprTexture.ForceBuild();

        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Same loading sequence as Co_LoadImage, but for item views: the key comes from the caller and
    /// the finished sprite is scaled 3x on X and Y.
    /// </summary>
    IEnumerator Co_LoadImage_Special(tk2dSpriteFromTexture sprTexture, string image)
    {
        sprTexture.renderer.enabled = false;
        string image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(image);

        yield return StartCoroutine("Co_GetImage", image_url);

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1;
        sprTexture.ForceBuild();

        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(3, 3, 1);
    }

    /// <summary>
    /// Waits in two phases: first until the cache reports the entry exists, then, after asking it
    /// to load from disk, until it reports the load done. Both loops poll once per frame with no
    /// upper bound, so the calling coroutine stays suspended until the cache reaches each state.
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
    /// Closes the shop. Input is re-enabled in case a purchase or gacha effect had disabled it, and
    /// every tab's pooled views are returned before PopupUIManager removes the popup.
    /// </summary>
    public override void Exit() 
    {
        PlayerInfoBar.Shared.OnHeart();

        tk2dUIManager.Instance.InputEnabled = true;
        ReleasePoolItems();
        PopupUIManager.Shared.ListPop(this, true);

        AudioManager.Shared.KillVoice();
        AudioManager.Shared.Play("04_NPC_BRIDGET_SHOP_OUT", true);
    }

    /// <summary>
    /// Runs when the shop becomes the active popup again and restores the point display if the
    /// point shop is enabled.
    /// </summary>
    public override void OnReactive()
    {
        if(GlobalSettingData.Shared.isPointShopOpen) {
            //포인트
            PlayerInfoBar.Shared.OnPoint();
        }
    }

    /// <summary>
    /// The units live beyond Exit, so they are disposed here after the base cleanup; either may
    /// still be null if Init never ran.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        if (npcUnit != null)
            npcUnit.Dispose();

        if (playerUnit != null)
            playerUnit.Dispose();
    }

    /// <summary>
    /// Replaces the visible tab set and rebuilds it. At least one category is required, because
    /// categories[0] becomes the selected tab and an empty array would throw.
    /// </summary>
    public void SetCategories(params Category[] categories)
    {
        for (int i = 0; i < _categoryRefs.Length; ++i)
        {
            _categoryRefs[i].tabButton.SetActive(false);
        }

        // Must run before _enabledCategories is replaced: release looks up each tab's slot in the
        // current list, so items of the old tabs would otherwise stay out of the pool.
        ReleasePoolItems();

        _enabledCategories = new List<Category>(categories);

        InitCategoryList();
        ChangeTab(categories[0]);
    }

    /// <summary>
    /// For each enabled category at slot i, this fills its items, writes its localized title into
    /// every title mesh, shows its button and places it at x = 120 * i. For example, the sixth tab
    /// (i = 5) sits at x = 600. New markers are recomputed at the end.
    /// </summary>
    public void InitCategoryList()
    {
        for (int i = 0; i < _enabledCategories.Count; ++i)
        {
            SetShopItems(ShopCategoryDefinition.GetGoods(_enabledCategories[i]), _enabledCategories[i]);

            // A category not listed in the switch leaves the title key null.
            string categoryTitle = null;
            switch (_enabledCategories[i])
            {
                case Category.SHOP_CAT_GACHA:
                    categoryTitle = "TEXT_SHOP_CATE_GACHA_HERO_NAME";
                    break;


                case Category.SHOP_CAT_JEWEL:
                    categoryTitle = "TEXT_SHOP_CATE_JEWEL_NAME";
                    break;

                case Category.SHOP_CAT_GOLD:
                    categoryTitle = "TEXT_SHOP_CATE_GOLD_NAME";
                    break;

                case Category.SHOP_CAT_ITEM:
                    categoryTitle = "TEXT_SHOP_CATE_ITEM_NAME";
                    break;

                case Category.SHOP_CAT_SPECIAL:
                    categoryTitle = "TEXT_SHOP_SPECIAL_TITLE";
                    break;

                case Category.SHOP_CAT_COS:
                    categoryTitle = "TEXT_SHOP_CAT_COSTUME";
                    break;

                case Category.SHOP_CAT_POINT:
                    categoryTitle = "TEXT_SHOP_CATE_POINT_NAME";
                    break;
            }

            // The special tab's title is looked up in the dynamic locale table; all other titles
            // come from the static one.
            if(_enabledCategories[i] == Category.SHOP_CAT_SPECIAL)
            {
                for (int j = 0; j < _categoryRefs[i].txtName.Length; j++)
                {
                    _categoryRefs[i].txtName[j].text = DynamicTextLocaleDefinition.GetCurrentLocaleText(categoryTitle);
                }

            }
            else
            {
                for(int j = 0; j < _categoryRefs[i].txtName.Length; j++)
                {
                    _categoryRefs[i].txtName[j].text = TextLocaleDefinition.GetCurrentLocaleText(categoryTitle);
                }
            }            
            _categoryRefs[i].tabButton.SetActive(true);
            // Tabs are spaced 120 units apart (90 + 30) starting at x = 0.
            _categoryRefs[i].tabButton.transform.SetLocalX((90f + 30f) * i);
        }

        RefreshNewOnTab();

    }

    /// <summary>
    /// Rebuilds a single tab's items from the current goods data, for example after a purchase, and
    /// refreshes the markers; calls for a tab that is not shown are ignored.
    /// </summary>
    public void RefreshItemList(Category eTabType)
    {
        if (!_enabledCategories.Contains(eTabType)) return;

        SetShopItems(ShopCategoryDefinition.GetGoods(eTabType), eTabType);

        RefreshNewOnTab();
    }

    /// <summary>
    /// Clears every "new" marker on all slots, then turns markers back on only for enabled gacha,
    /// item, jewel, gold, point and special tabs, each according to its own check. The point check
    /// always yields false and the special check always yields true.
    /// </summary>
    public void RefreshNewOnTab()
    {
        for (int ix = 0; ix < _categoryRefs.Length; ++ix)
        {
            for (int jx = 0; jx < _categoryRefs[ix].sprNew.Length; ++jx)
            {
                _categoryRefs[ix].sprNew[jx].SetActive(false);
            }
        }

        if (_enabledCategories.Contains(Category.SHOP_CAT_GACHA))
        {
            // The category's position in _enabledCategories is the slot whose markers are set.
            var rrCategoryRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_GACHA)];

            for (int jx = 0; jx < rrCategoryRef.sprNew.Length; ++jx)
                rrCategoryRef.sprNew[jx].SetActive(isExistEventOnGachaTab());
        }

        if (_enabledCategories.Contains(Category.SHOP_CAT_ITEM))
        {
            var rrCategoryRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_ITEM)];

            for (int jx = 0; jx < rrCategoryRef.sprNew.Length; ++jx)
                rrCategoryRef.sprNew[jx].SetActive(isExistEventOnItemTab());
        }

        if (_enabledCategories.Contains(Category.SHOP_CAT_JEWEL))
        {
            var rrCategoryJewelRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_JEWEL)];

            for (int jx = 0; jx < rrCategoryJewelRef.sprNew.Length; ++jx)
                rrCategoryJewelRef.sprNew[jx].SetActive(isExistEventOnJewelTab());
        }

        if (_enabledCategories.Contains(Category.SHOP_CAT_GOLD))
        {
            var rrCategoryRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_GOLD)];

            for (int jx = 0; jx < rrCategoryRef.sprNew.Length; ++jx)
                rrCategoryRef.sprNew[jx].SetActive(isExistEventOnGoldTab());
        }


        if (_enabledCategories.Contains(Category.SHOP_CAT_POINT))
        {
            var rrCategoryJewelRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_POINT)];

            for (int jx = 0; jx < rrCategoryJewelRef.sprNew.Length; ++jx)
                rrCategoryJewelRef.sprNew[jx].SetActive(isExistEventOnPointTab());
        }

        if (_enabledCategories.Contains(Category.SHOP_CAT_SPECIAL))
        {
            var rrCategoryRef = _categoryRefs[_enabledCategories.IndexOf(Category.SHOP_CAT_SPECIAL)];

            for (int jx = 0; jx < rrCategoryRef.sprNew.Length; ++jx)
                rrCategoryRef.sprNew[jx].SetActive(isExistEventOnSpecialTab());
        }
    }

    /// <summary>
    /// True as soon as any shop category event definition targets the gacha category, whatever its
    /// image URL.
    /// </summary>
    public bool isExistEventOnGachaTab()
    {
        foreach (ShopCategoryEventDefinition def in LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Values)
        {
            if (def.ShopCategory == Category.SHOP_CAT_GACHA)
                return true;
        }

        return false;
    }

    public bool isExistEventOnItemTab()
    {
        foreach (ShopCategoryEventDefinition def in LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Values)
        {
            if (def.ShopCategory == Category.SHOP_CAT_ITEM)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True if the jewel goods list has any item with a positive bonus percent, or any
    /// purchase-once ribbon item whose key is still in purchaseAbleJewelList. A missing goods list
    /// yields false.
    /// </summary>
    public bool isExistEventOnJewelTab()
    {
    	ShopCategoryGoods[] goodsList = ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_JEWEL);
        if (goodsList == null)
            return false;

		for (int i = 0; i < goodsList.Length; ++i)
		{
			if (goodsList[i].BonusJewelPercent > 0f)
				return true;
			else if(goodsList[i].eRibbonType == RibbonType.PURCHACE_ONCE && ShopCategoryDefinition.purchaseAbleJewelList.Contains(goodsList[i].Keyname))
				return true;
		}

        return false;
    }

    /// <summary>
    /// True if any gold goods item has a positive bonus gold count.
    /// </summary>
    public bool isExistEventOnGoldTab()
    {
        ShopCategoryGoods[] goodsList = ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_GOLD);

        for (int i = 0; i < goodsList.Length; ++i)
        {
            if (goodsList[i].BonusGoldCnt > 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool isExistEventOnPointTab()
    {
		return false;
    }

    public bool isExistEventOnSpecialTab()
    {
		return true;
    }

    /// <summary>
    /// True if any shop category event definition targets the costume category.
    /// </summary>
    public bool isExistEventOnCostumeTab()
    {
        foreach (ShopCategoryEventDefinition def in LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Values)
        {
            if (def.ShopCategory == Category.SHOP_CAT_COS)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds one tab's scroll content from the given goods. eTabType must be enabled, because
    /// its IndexOf result indexes _categoryRefs. If the list or the scroll area is null, the method
    /// returns before releasing anything, so existing items stay.
    /// </summary>
    public void SetShopItems(ShopCategoryGoods[] list, Category eTabType)
    {
        var rTabScrollableArea = _categoryRefs[_enabledCategories.IndexOf(eTabType)].scrollableArea;
        if (list == null || rTabScrollableArea == null)
        {
            return;
        }

        // Only this tab's old views go back to the pool; other tabs are untouched.
        ReleasePoolItems(eTabType);

        // Goods are iterated in the order OrderedList gives them by ListingPriority, and null
        // entries are dropped.
        OrderedList<ShopCategoryGoods> goodsList = new OrderedList<ShopCategoryGoods>();
        foreach (ShopCategoryGoods item in list)
        {
            if (item != null) goodsList.Add(item.ListingPriority, item);
        }

        foreach (ShopCategoryGoods item in goodsList)
        {
            tk2dUILayout new_item;
            // Hero and weapon gacha goods use the gacha pool and GachaShopItem, and skip both
            // display filters and the init-success check below.
            if (item.RewardType == GoodsType.GACHA_HERO || item.RewardType == GoodsType.GACHA_WEAPON)
            {
				new_item = ResourceManager.Shared.GrabPoolObject(kSHOP_GACHA_ITEM_POOL_KEY).GetComponent<tk2dUILayout>();
                var assn = new_item.GetComponent<GachaShopItem>();
                assn.Init(this, item);
            }
            else
            {
				//광고제거때문에 예외처리
				if(item.RewardType == GoodsType.JEWEL && !ShopCategoryDefinition.purchaseAbleJewelList.Contains(item.Keyname))
					continue;

				// NHNCN NEW BAN ITEM!!
				if(item.DisplayinShop == false)
					continue;

                // From here on, the goods have passed both filters and use the plain item pool.
                new_item = ResourceManager.Shared.GrabPoolObject(kSHOP_ITEM_POOL_KEY).GetComponent<tk2dUILayout>();
                var assn = new_item.GetComponent<ShopItem>();
                
                // These four sale types set up the view through InitForSpecialTab, which also
                // returns the sprite and the image key that Co_LoadImage_Special loads
                // asynchronously; all other sale types use plain Init.
                if(item.SaleType == ShopSaleType.BUY || item.SaleType == ShopSaleType.COUNT3 || item.SaleType == ShopSaleType.CUSTOM || item.SaleType == ShopSaleType.CUSTOM_REPEAT)
                {
                    string image;

                    tk2dSpriteFromTexture sprite = assn.InitForSpecialTab(this, item, out image);

                    StartCoroutine(Co_LoadImage_Special(sprite, image));
                }
                else
                    assn.Init(this, item);

                // A view whose init failed is returned to the pool and never added to the layout.
                if (!assn.IsSucceedInit)
                {
                    KyExtension.ReleasePoolItem(assn.gameObject);
                    continue;
                }
            }

            // Appends the view to the tab's layout container.
            rTabScrollableArea.ContentLayoutContainer.AddLayout(new_item, tk2dUILayoutItem.AddPartyItem(192.0f));

            new_item.transform.SetLocalZ(-1);

            // Content length is re-measured after every addition, so the scroll range always
            // covers the items added so far.
            rTabScrollableArea.ContentLength = rTabScrollableArea.MeasureContentLength();
        }
    }

    /// <summary>
    /// Starts the purchase animation. Input stays disabled until the VFX started by
    /// BuyItemEffectEnd finishes. The given values are stored for the result popup: reward is the
    /// amount, or hours for the buff types.
    /// </summary>
    public void BuyItemEffect(tk2dSprite item_image, string item_effect_image, string particle_id, int reward_amount, GoodsType goods_type)
    {
        tk2dUIManager.Instance.InputEnabled = false;

        spriteGetItem.gameObject.SetActive(true);
        spriteGetItem.SetSprite(item_effect_image);
        itemAnim.from = kGET_ITEM_START;
        itemAnim.to = kGET_ITEM_END;
        itemAnim.Reset();
        itemAnim.Play(true);
        reward = reward_amount;
        itemImage = item_image;
        goodsType = goods_type;
        particleID = particle_id;
    }

    /// <summary>
    /// Spawns the VFX looked up by the stored particle ID at the tweened item's transform. When it
    /// finishes, input is re-enabled, the item sprite is hidden and the result popup is built.
    /// </summary>
    public void BuyItemEffectEnd()
    {
        VFXObject vFXObject = VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>(particleID), 1.0f, Vector2.zero, itemAnim.cachedTransform);
        vFXObject.OnFinished += delegate(VFXObject vfx) {
            tk2dUIManager.Instance.InputEnabled = true;

            spriteGetItem.gameObject.SetActive(false);
            CeateConfirmPopup();
        };
    }

    /// <summary>
    /// Builds the result popup for the stored goods type. Each case uses the purchased item's
    /// sprite as the icon when one was given, or a fixed fallback sprite. Goods types outside the
    /// switch get an empty popup with no confirm callback. The EXP_BUFF and POINT_BUFF cases also
    /// extend the player's buff expiry.
    /// </summary>
    public void CeateConfirmPopup()
    {
        ConfirmWithPortrait confirmWithPortrait = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();
        switch (goodsType)
        {
            case GoodsType.EXP_BUFF:
                {
                // The buff text key comes from the sprite name: "ui_milk_a" becomes
                // "TEXT_SHOP_milk_a", then "TEXT_SHOP_EXP_BUFF_a", then "TEXT_SHOP_EXP_BUFF_A"
                // after upper-casing.
                string buff_text = itemImage.CurrentSprite.name.Replace("ui_", "TEXT_SHOP_");
                buff_text = buff_text.Replace("milk_", "EXP_BUFF_");
                buff_text = buff_text.ToUpper();
                    if (itemImage != null)
                        confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                    else
                        confirmWithPortrait.SetIcon("ui_item_milk_d");

                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")).SetName(string.Empty).SetResult(TextLocaleDefinition.GetCurrentLocaleText(buff_text), FontLinker.Get().Font2126).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");


			    // A buff still running is extended from its current expiry, otherwise it starts
			    // from now. Example: 3 hours left plus a 2-hour reward gives expiry 5 hours ahead,
			    // while an expired buff with a 2-hour reward ends 2 hours from now.
			    if (PlayerInfo.Shared.ExpBuffDateTime > DateTime.UtcNow)
				{
					PlayerInfo.Shared.ExpBuffDateTime = PlayerInfo.Shared.ExpBuffDateTime + TimeSpan.FromHours(reward);
				}
				else
				{
					PlayerInfo.Shared.ExpBuffDateTime = DateTime.UtcNow + TimeSpan.FromHours(reward);
				}
					// Refreshes the info bar so the new EXP buff time shows at once.
					PlayerInfoBar.Shared.setexpbar();
                break;
                }
            case GoodsType.GOLD:
				AudioManager.Shared.Play("SND_SELL", false);

				// The VIP shop gold bonus is multiplied directly by the reward and rounded up, and
				// only the displayed amount changes here. Example: benefit 0.1 with reward 1005
				// gives 100.5, truncated to 100, bumped to 101 because of the fraction, so the
				// popup shows 1106. The benefit must be a boxed float, as unboxing needs the exact
				// type.
				int goldReward = reward;

				object bonus_vipGold;
				if (VIPDefinition.IsVIP && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.SHOP_GOLD_BONUS, out bonus_vipGold))
				{	
					float bonus_gold_percent = (float)bonus_vipGold;
					float bonus_gold = bonus_gold_percent * goldReward;

					int bonus_gold_int = (int)bonus_gold;
					float calc = bonus_gold - bonus_gold_int;
					
					// Any positive fractional part rounds the bonus up by one; a whole-number
					// bonus is kept as is.
					if (calc > 0)
						bonus_gold_int = bonus_gold_int + 1;

					goldReward = goldReward + bonus_gold_int;
				}

                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_gold_e");

				confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC")).SetName(string.Empty).SetResult4b(goldReward.ToString(), FontLinker.Get().Font2705).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
                break;
            case GoodsType.JEWEL:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_jewel_e");

                // Jewel, heart and honor amounts are shown exactly as purchased, with no VIP
                // adjustment.
                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_JEWEL_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_JEWEL_DESC")).SetName(string.Empty).SetResult4b(reward.ToString(), FontLinker.Get().Font2707).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
                break;
            case GoodsType.HEART:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_heart_d");

                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_MEAT_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_MEAT_DESC")).SetName(string.Empty).SetResult4b(reward.ToString(), FontLinker.Get().Font2709).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
                break;
            case GoodsType.HONOR:
				if (itemImage != null)
					confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
				else
                    confirmWithPortrait.SetIcon("ui_icon_fame_01_1");


                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_DESC")).SetName(string.Empty).SetResult4b(reward.ToString(), FontLinker.Get().Font2705).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
                break;
            case GoodsType.RANDOMBOX:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_woodbox_a");

                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")).SetName(string.Empty).SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_RANDOMBOX_NAME"), FontLinker.Get().Font2126).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_BOX");
                break;
            case GoodsType.RANDOMBOX_MAP:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_common_mapbox_01");

                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")).SetName(string.Empty).SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_RANDOMBOX_MAP"), FontLinker.Get().Font2126).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_BOX");
                break;
            case GoodsType.POINT_BUFF:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_starlight_a");
                
                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")).SetName(string.Empty).SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_POINT_BUFF_ A"), FontLinker.Get().Font2126).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
                // Same extension rule as the EXP buff, applied to the point buff expiry through
                // AddHours.
                if (PlayerInfo.Shared.PointBuffDateTime > DateTime.UtcNow)
                {
                    PlayerInfo.Shared.PointBuffDateTime = PlayerInfo.Shared.PointBuffDateTime.AddHours(reward);
                }
                else
                {
                    PlayerInfo.Shared.PointBuffDateTime = DateTime.UtcNow.AddHours(reward);
                }
                break;
            case GoodsType.BASKET:
                if (itemImage != null)
                    confirmWithPortrait.SetIcon(itemImage.spriteId, itemImage.Collection);
                else
                    confirmWithPortrait.SetIcon("ui_item_potion_c_01");
                
                // This result line is set without a font argument, unlike the other item cases.
                confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")).SetName(string.Empty).SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_BUFF_SET_4")).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_BOX");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Confirm callback shared by both result popups. It resets the item tween transform to its
    /// start, then plays "tada" on both units: the mascot is paused for it and resumed when the
    /// clip ends, and the NPC returns to "idle_home".
    /// </summary>
    void PopupConfirm()
    {
        PopupUIManager.Shared.ExitButtonEnable = true;

        itemAnim.cachedTransform.localPosition = kGET_ITEM_START;

        playerUnit.PauseMove();
        playerUnit.Fbx.Play("tada", delegate(object obj){
            playerUnit.ResumeMove();
        }, null, true);
        
        npcUnit.Fbx.Play("tada", delegate(object obj){
            npcUnit.Fbx.Play("idle_home");
        }, null, true);
    }

    /// <summary>
    /// Builds a result popup from mailbox-style reward data. Only rewardValue[0] is read. Simple
    /// currency and item types set the result text inside the switch and get their icon, title and
    /// description after it. Weapon, hero, bread and add-stat types configure the whole popup
    /// inside the switch from their definitions, so they ignore the shop title.
    /// </summary>
    public void CreateConfirmPopup_Special(MailData.EITEM_TYPE rewardType, ArrayList rewardValue, ShopCategoryGoods shopItem)
    {
        // rewardValue must hold at least one element; indexing an empty ArrayList throws.
        object rewardData = (object)rewardValue[0];
        string icon = String.Empty;
        string title = String.Empty;
        string desc = String.Empty;
        string name = String.Empty;
        int star = 0;
        // With no shop item the generic reward title is used; otherwise the title is the item's
        // shop name from the dynamic locale table.
        if (shopItem == null)
        {
            title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"); // "보상 획득"
        }
        else
        {
            title = DynamicTextLocaleDefinition.GetCurrentLocaleText(shopItem.ShopName);
        }

        AudioManager.Shared.Play("SND_SELL", false);

        ConfirmWithPortrait confirmWithPortrait = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();

        switch (rewardType)
        {

            case MailData.EITEM_TYPE.ITEM_JEWEL:
                icon = "ui_item_jewel_e";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_JEWEL_DESC");
                confirmWithPortrait.SetResult4b(rewardData.ToString(), FontLinker.Get().Font2707);
                break;
            case MailData.EITEM_TYPE.ITEM_GOLD:
                icon = "ui_item_gold_e";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC");
                confirmWithPortrait.SetResult4b(rewardData.ToString(), FontLinker.Get().Font2705);
                break;
            case MailData.EITEM_TYPE.ITEM_HONOR:
                icon = "ui_item_common_fame_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_DESC");
                confirmWithPortrait.SetResult4b(rewardData.ToString(), FontLinker.Get().Font2705);
                break;
            case MailData.EITEM_TYPE.ITEM_HEART:
                icon = "ui_item_heart_d";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_MEAT_DESC");
                confirmWithPortrait.SetResult4b(rewardData.ToString(), FontLinker.Get().Font2709);
                break;
            case MailData.EITEM_TYPE.ITEM_IRON:
                icon = "ui_icon_iron_b";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON"), rewardData), FontLinker.Get().Font2134);
                break;
            case MailData.EITEM_TYPE.ITEM_POWDER:
                icon = "ui_icon_crystal_b_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER"), rewardData), FontLinker.Get().Font2138);
                break;
            case MailData.EITEM_TYPE.ITEM_PIECE:
                icon = "ui_icon_crystal_b_02";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE"), rewardData), FontLinker.Get().Font2138);
                break;
            case MailData.EITEM_TYPE.ITEM_CRYSTAL:
                icon = "ui_icon_crystal_b_03";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL"), rewardData), FontLinker.Get().Font2138);
                break;
            case MailData.EITEM_TYPE.ITEM_MAP_PIECE:
                icon = "ui_item_common_map_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                // Counts above one use the formatted "name with count" text; a count of one, or a
                // value TryParse cannot read (left at 0), shows just the item name. Example: "3"
                // gives the formatted line, while "1" gives the plain name.
                int MapRewardData = 0;
                Int32.TryParse(rewardData.ToString(), out MapRewardData);
                if (MapRewardData > 1)
                {
                    confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_MAP"), rewardData), FontLinker.Get().Font2126);
                }
                else
                {
                    confirmWithPortrait.SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_MAP"), FontLinker.Get().Font2112);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_DUNGEONKEY:
                icon = "ui_item_common_key_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                int DungeonRewardData = 0;
                Int32.TryParse(rewardData.ToString(), out DungeonRewardData);
                if (DungeonRewardData > 1)
                {
                    confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEONKEY"), rewardData), FontLinker.Get().Font2133);
                }
                else
                {
                    confirmWithPortrait.SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEONKEY"), FontLinker.Get().Font2112);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_TICKET:
                icon = "ui_item_common_ticket_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                int TicketRewardData = 0;
                Int32.TryParse(rewardData.ToString(), out TicketRewardData);
                if (TicketRewardData > 1)
                {
                    confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_TICKET"), rewardData), FontLinker.Get().Font2123);
                }
                else
                {
                    confirmWithPortrait.SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_TICKET"), FontLinker.Get().Font2112);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
                icon = "ui_item_hammer_01";
                desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
                int ConvertData = 0;
                Int32.TryParse(rewardData.ToString(), out ConvertData);
                if (ConvertData > 1)
                {
                    confirmWithPortrait.SetResult(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME"), rewardData), FontLinker.Get().Font2112);
                }
                else
                {
                    confirmWithPortrait.SetResult(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME"), FontLinker.Get().Font2112);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_WEAPON:
                {
                    // The reward value is used as the definition key, and the weapon sprite is
                    // drawn into the popup icon at its current position.
                    OwnedWeaponDefinition ownedWeaponDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(rewardData.ToString());
                    BattleWeaponDefinition battleWeaponDef = ownedWeaponDef.weaponDefinition;
                    desc = String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetRarityTextData(battleWeaponDef.Rarity)));
                    EtcUtils.SetWeapon(confirmWithPortrait.Icon, battleWeaponDef, confirmWithPortrait.Icon.transform.localPosition);
                    confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ITEM_WEAPON_TITLE")).SetDesc(desc).SetName(name).SetStar(battleWeaponDef.grade).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT").SetResult(TextLocaleDefinition.GetCurrentLocaleText(battleWeaponDef.name), FontLinker.Get().Font2126);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_HERO:
                {
                    // The hero's grade fills the description prefix and the star count, and the
                    // unit itself is shown in the portrait.
                    BattleUnitDefinition battleUnitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(rewardData.ToString());
                    BattleCharacterDefinition charDef = battleUnitDef.character;

                    desc = String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_HERO_PREFIX"), charDef.grade, TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO")));
                    confirmWithPortrait.SetUnit(battleUnitDef);
                    confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_TITLE")).SetDesc(desc).SetName(name).SetStar(charDef.grade).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT").SetResult(TextLocaleDefinition.GetCurrentLocaleText(charDef.name), FontLinker.Get().Font2126);
                }
                break;
            case MailData.EITEM_TYPE.ITEM_BREAD:
                {
                    OwnedBreadDefinition OwnedBreadDef = LocalDatabase.Shared.GetDefinition<OwnedBreadDefinition>(rewardData.ToString());
                    BreadDefinition BreadDef = OwnedBreadDef.breadDefinition;
                    desc = String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SORRYBREAD_GET_GRADE"), BreadDef.grade));
                    // Bread icons come from the bread collection and are scaled 3x, matching the
                    // special-tab item images.
                    confirmWithPortrait.SetIcon(BreadDef.textureName, confirmWithPortrait.AllBreadCollection, new Vector3(3, 3, 1));
                    confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(desc).SetName(name).SetStar(BreadDef.grade).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT").SetResult(TextLocaleDefinition.GetCurrentLocaleText(BreadDef.name), FontLinker.Get().Font2126);

                }
                break;
            case MailData.EITEM_TYPE.ITEM_ADDSTATITEM:
                {
                    // Add-stat rewards need two lookups: the owned data keyed by the reward value,
                    // then the item definition keyed by its AddStatItemKey.
                    AddStatItemData OwnedAddStatDef = LocalDatabase.Shared.GetDefinition<AddStatItemData>(rewardData.ToString());
                    AddStatItemDefinition AddStatDef = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(OwnedAddStatDef.AddStatItemKey);

                    desc = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ADDSTATITEM_DESC");
                    confirmWithPortrait.SetIcon(AddStatDef.Texture, confirmWithPortrait.AllAddstatCollection, new Vector3(1, 1, 1));
                    confirmWithPortrait.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE")).SetDesc(desc).SetName(name).SetStar(0).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT").SetResult(TextLocaleDefinition.GetCurrentLocaleText(AddStatDef.Name), FontLinker.Get().Font2126);
                }
                break;
            default:
                break;
        }

        // Types already fully set up in the switch are excluded, so their icon and title are not
        // overwritten with the empty icon string and the shop title.
        if (rewardType != MailData.EITEM_TYPE.ITEM_WEAPON && rewardType != MailData.EITEM_TYPE.ITEM_HERO && rewardType != MailData.EITEM_TYPE.ITEM_BREAD && rewardType != MailData.EITEM_TYPE.ITEM_ADDSTATITEM)
        {
            confirmWithPortrait.SetIcon(icon);
            confirmWithPortrait.SetTitle(title).SetDesc(desc).SetName(name).SetStar(star).SetOnConfirm(PopupConfirm).SetDialogue("DIALOGUES_SHOP_RESULT");
        }
    }

    /// <summary>
    /// Selects a tab by category through the toggle group; categories that are not enabled are
    /// ignored.
    /// </summary>
    public void ChangeTab(Category type)
    {
        if (_enabledCategories.Contains(type))
        {
            tabToggleGroup.SelectedIndex = _enabledCategories.IndexOf(type);
        }
    }

    /// <summary>
    /// Shows only the selected tab's scroll area; the loop runs over the toggle buttons, so
    /// _categoryRefs needs at least that many entries. Index 0 is gacha in every list Init passes,
    /// and the event banner replaces the top background only there and only when a banner key was
    /// found. The selected list then scrolls back to its start.
    /// </summary>
    public void OnToggle()
    {
        for (int i = 0; i < tabToggleGroup.ToggleBtns.Length; i++)
        {
            if (i == tabToggleGroup.SelectedIndex)
            {
                _categoryRefs[i].scrollableArea.gameObject.SetActive(true);
            }
            else
            {
                _categoryRefs[i].scrollableArea.gameObject.SetActive(false);
            }
        }

        if (tabToggleGroup.SelectedIndex == 0 && imageURL != string.Empty)
        {
            topBG.gameObject.SetActive(false);
            spriteEventBGItem.gameObject.SetActive(true);
        }
        else
        {
            topBG.gameObject.SetActive(true);
            spriteEventBGItem.gameObject.SetActive(false);
        }
        //포인트 전용 튜토리얼
        Check_PointShop_Tutorial();
		_categoryRefs[tabToggleGroup.SelectedIndex].scrollableArea.Value = 0f;
    }

    /// <summary>
    /// Stores the texture for the coroutine and starts it by name.
    /// </summary>
    public void GachaEffect(Texture texture)
    {
        this.texture = texture;
        StartCoroutine("Co_GachaEffect");
    }

    /// <summary>
    /// Disables input, spawns the gacha VFX under topBG and puts the given texture on every child
    /// renderer. Because sharedMaterial is used, the texture changes on the material asset itself,
    /// including for other objects using it. After the wait, the result group is shown and each of
    /// its tweens is reset and replayed; input stays off until GachaEffectEnd.
    /// </summary>
    IEnumerator Co_GachaEffect()
    {
        tk2dUIManager.Instance.InputEnabled = false;
        VFXObject vfx = VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_ITEM_GACHA"), 1.0f, Vector2.zero, topBG);
        vfx.transform.SetLocalZ(kGACHA_EFFECT_LAYER);

        Renderer[] render_children = vfx.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in render_children)
        {
            r.sharedMaterial.mainTexture = texture;
        }

        yield return new WaitForSeconds(kGACHA_EFFECT_WAIT_TIME);
        gachaEffectGroupObj.SetActive(true);

        UITweener[] tweens = gachaEffectGroupObj.GetComponentsInChildren<UITweener>();
        foreach (UITweener tween in tweens)
        {
            tween.Reset();
            tween.Play(true);
        }
    }

    /// <summary>
    /// Ends the gacha sequence by hiding the result group and restoring input.
    /// </summary>
    public void GachaEffectEnd()
    {
        gachaEffectGroupObj.SetActive(false);
        tk2dUIManager.Instance.InputEnabled = true;
    }

    /// <summary>
    /// Shows the error popup for a jewel purchase that is not allowed in CBT mode, using the
    /// confirm style.
    /// </summary>
    public void BlockCbt()
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.CONFIRM);
    }
    
    /// <summary>
    /// On the point tab, when the player's cutscene data lacks the point shop tutorial, input is
    /// disabled and, after a 0.1 s delay through MuInterval.SetUnique, re-enabled just before the
    /// tutorial cutscene is forced to play.
    /// </summary>
    private void Check_PointShop_Tutorial()
    {
        //포인트 탭인 경우
        if(_enabledCategories.Contains(Category.SHOP_CAT_POINT) && tabToggleGroup.SelectedIndex == _enabledCategories.IndexOf(Category.SHOP_CAT_POINT))
        {
            //튜토리얼을 진행하지 않았으면
            if (!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_POINT_SHOP.ToString()))
            {
                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique(delegate(int runcount)
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_POINT_SHOP.ToString());
                }, 0.1f);
            }
        }
    }
    #endregion

    #region CLASS_METHODS

    /// <summary>
    /// Registers the two item pools on the given manager. Each context loads its prefab from
    /// Resources, activates objects on grab and detaches and deactivates them on release; Pooling
    /// is called with 19 for plain items and 10 for gacha items.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        // The existence check makes repeated calls no-ops, so the grab and release handlers are
        // never subscribed twice to one context.
        if (!pool_manager.ExistPoolContext(kSHOP_ITEM_POOL_KEY))
        {
            var market_pool_ctxt = pool_manager.GetOrNewPoolContext(kSHOP_ITEM_POOL_KEY);
            
			market_pool_ctxt.ResourceKey = "UI/Shop/ShopItem";

            market_pool_ctxt.UserTag = null;
            market_pool_ctxt.OnGrabItem += HandlePool_OnGrabItem;
            market_pool_ctxt.OnReleaseItem += HandlePool_OnReleaseItem;
            market_pool_ctxt.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c) {
                // The instantiated object is cast with "as", so a resource that is not a
                // GameObject comes back as null.
                GameObject item = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                
                return item;
            };
            market_pool_ctxt.Pooling(19);
        }
        if (!pool_manager.ExistPoolContext(kSHOP_GACHA_ITEM_POOL_KEY))
        {
            var market_pool_ctxt = pool_manager.GetOrNewPoolContext(kSHOP_GACHA_ITEM_POOL_KEY);
            
			market_pool_ctxt.ResourceKey = "UI/Shop/GachaShopItem";

            market_pool_ctxt.UserTag = null;
            market_pool_ctxt.OnGrabItem += HandlePool_OnGrabItem;
            market_pool_ctxt.OnReleaseItem += HandlePool_OnReleaseItem;
            market_pool_ctxt.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c) {
                GameObject item = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;

                return item;
            };
            market_pool_ctxt.Pooling(10);
        }
    }

    /// <summary>
    /// Detaching before deactivating removes the view from the shop hierarchy, so it no longer
    /// moves with the old scroll content.
    /// </summary>
    private static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.SetActive(false);
    }

    private static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }

    #endregion

    #region PRIVATE_METHODS

    /// <summary>
    /// Releases the tabs for the Category values 0 through 6; any category outside that range is
    /// not released here. Categories that are not enabled are skipped by the overload.
    /// </summary>
    private void ReleasePoolItems()
    {
        for(int i = 0; i < 7; ++i) 
            ReleasePoolItems((Category)i);
    }

    /// <summary>
    /// Returns every layout item of one enabled tab to its pool, then clears the container's item
    /// list and zeroes the content length so the next fill starts empty.
    /// </summary>
    private void ReleasePoolItems(Category eTabType)
    {
        if (!_enabledCategories.Contains(eTabType))
            return;

        tk2dUIScrollableArea rTabScrollableArea = _categoryRefs[_enabledCategories.IndexOf(eTabType)].scrollableArea;
        foreach (var child in rTabScrollableArea.ContentLayoutContainer.layoutItems)
        {
            KyExtension.ReleasePoolItem(child.gameObj);
        }

        rTabScrollableArea.ContentLayoutContainer.layoutItems.Clear();
        rTabScrollableArea.ContentLength = 0;
    }

    #endregion

    #region INNER_CLASS

    /// <summary>
    /// Inspector-filled references for one tab slot: its button, its scroll area, its "new" marker
    /// objects and its title text meshes.
    /// </summary>
    [System.Serializable]
    private struct CategoryRef
    {
        public GameObject tabButton;
        public tk2dUIScrollableArea scrollableArea;
        public GameObject[] sprNew;
        public tk2dTextMesh[] txtName;
    }

    #endregion
}
