/*
 * Runs the linear event shop popup: a pooled list of purchasable event items, a title and two
 * description labels, one currency image and a live countdown. Init subscribes to purchase-history
 * updates, takes the current event info, ensures the row pool and fills the texts. It then loads
 * images, builds rows and applies purchase state. UpdateItemsState ties the rows to the shop
 * manager's purchase history and the player's event item balance. Exit unsubscribes, returns rows
 * to the pool and pops the popup.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class EventLinearShopUI : Popup
{
    public const string kEVENT_LINEAR_SHOP_ITEM_KEY = "event.linear.shop.item.pool";
    
    [SerializeField] tk2dTextMesh _txtTitle = null;
    [SerializeField] tk2dTextMesh _txtDescription = null;
    [SerializeField] tk2dTextMesh _txtSubDescription = null;
    [SerializeField] tk2dTextMesh _txtLeftTime = null;

    [SerializeField] tk2dSpriteFromTexture _sprEventItemImg = null;
    [SerializeField] tk2dTextMesh _txtEventItemsCnt = null;

    [SerializeField] tk2dUIScrollableArea _scrollArea = null;

    EventItemInfo _definition;

    #region POOLING
    /// <summary>
    /// Registers the row pool once per manager under kEVENT_LINEAR_SHOP_ITEM_KEY. It pre-creates as
    /// many rows as there are event item definitions.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(EventLinearShopUI.kEVENT_LINEAR_SHOP_ITEM_KEY))
        {
            GameObjectPoolManager.PoolContext poolContext = pool_manager.GetOrNewPoolContext(kEVENT_LINEAR_SHOP_ITEM_KEY);
            poolContext.ResourceKey = "UI/EventShop/EventLinearShopItem";
            poolContext.UserTag = null;

            poolContext.OnGrabItem += EventLinearShopUI.HandlePool_OnGrabItem;
            poolContext.OnReleaseItem += EventLinearShopUI.HandlePool_OnReleaseItem;
            poolContext.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject item = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(_c.ResourceKey)) as GameObject;

                return item;
            };
                        
            poolContext.Pooling(LocalDatabase.Shared.GetDefinitions<EventItemDefinition>().Length);
        }
    }

    /// <summary>
    /// Returning a row detaches and deactivates it; taking one back out only reactivates it.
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

    #region BUILTIN
    public override void Init()
    {
        // UpdateItemsState reruns whenever the manager reports a changed purchase history; Exit
        // removes this handler.
        EventItemShopManager.Shared.OnPurchasedItemsHistoryUpdated += UpdateItemsState;
        
        _definition = EventItemShopManager.Shared.CurrEventItemInfo;

        Pooling( ResourceManager.Shared.defaultPoolManager );

        _txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.Title);
        _txtDescription.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.Desciption);
        _txtSubDescription.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.SubDesciption);

        // Called directly because _definition has just been assigned. A Unity-driven OnEnable
        // before Init finds a null _definition and does nothing.
        this.OnEnable();   //초기 설정

        this.SetListItems();
        // This must follow SetListItems, since it walks _list, which SetListItems fills.
        this.UpdateItemsState();
    }

    public override void Exit()
    {
        EventItemShopManager.Shared.OnPurchasedItemsHistoryUpdated -= UpdateItemsState;

        // Hands each row in the scroll container back to the pool before leaving.
        foreach (tk2dUILayoutItem item in _scrollArea.ContentLayoutContainer.layoutItems)
        {
            item.gameObj.ReleasePoolItem();
        }
        _list.Clear();

        PopupUIManager.Shared.ListPop(this);
    }
    #endregion

    #region EVENTS
    public void OnEnable()
    {
        if(null == _definition)
            return;

        StartCoroutine("Co_LoadImage", _sprEventItemImg);

        this.PreLoadItemImages();
    }

    public void OnDestroy()
    {
        for (int i = 0; i < _cachedTextureList.Count; ++i)
        {
            TextureCache.Inst.DropFromDisk(_cachedTextureList[i]);
        }
    }

    /// <summary>
    /// The label shows days, hours and minutes while at least one day remains, for example 2 d 4 h
    /// 15 m. Below that it shows hours, minutes and seconds, for example 0 d 0 h 45 m 30 s. Once
    /// the manager reports the event invalid for the current UTC time, the popup exits.
    /// </summary>
    void Update()
    {
        if(EventItemShopManager.Shared.CheckIsValidNowByUTCTime( DateTime.UtcNow ))
        {
            TimeSpan leftTime = EventItemShopManager.Shared.RemainTime;
            if(1 <= leftTime.Days)
                _txtLeftTime.text = string.Format( DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_INGAME_EVENT_COUNTDOWN"), leftTime.Days, leftTime.Hours, leftTime.Minutes);
            else
                _txtLeftTime.text = string.Format( DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_INGAME_EVENT_COUNTDOWN_2"), leftTime.Hours, leftTime.Minutes, leftTime.Seconds);
        }
        else 
        {
            this.Exit();
        }
    }
    #endregion

    #region FUNCTIONS
    List<EventLinearShopItem> _list = new List<EventLinearShopItem>();

    /// <summary>
    /// Existing rows are rebound in place and extra rows are taken from the pool, so only the
    /// shortfall is allocated. Surplus rows beyond the definition count are removed from the end
    /// and released. The scroll length is measured afterwards.
    /// </summary>
    private void SetListItems()
    {
        _list.Clear();

        OrderedList<EventItemDefinition> orderedList = EventItemDefinition.OrderedEventItemShopList;
        int listCount = orderedList.Count;

        tk2dUILayout layout = null;
        for(int i = 0; i < listCount; ++i)
        {
            if(_scrollArea.ContentLayoutContainer.layoutItems.Count <= i)
            {
                layout = ResourceManager.Shared.GrabPoolObject(kEVENT_LINEAR_SHOP_ITEM_KEY).GetComponent<tk2dUILayout>();
                _scrollArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());

                layout.transform.SetLocalZ(-1f);
            }
            else
            {
                layout = _scrollArea.ContentLayoutContainer.layoutItems[i].layout;
            }

            EventLinearShopItem item = layout.GetComponent<EventLinearShopItem>();
            item.Set(orderedList[i]); 
            _list.Add(item);
        }

        // Iterates from the last row down so removals never skip a row.
        for(int i = _scrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= listCount; --i)
        {
            layout = _scrollArea.ContentLayoutContainer.layoutItems[i].layout;
            _scrollArea.ContentLayoutContainer.RemoveLayout(layout);
            layout.gameObject.ReleasePoolItem();
        }

        _scrollArea.ContentLength =_scrollArea.MeasureContentLength(); 
    }

    /// <summary>
    /// Requests every item image through the cache; each load is recorded for OnDestroy.
    /// </summary>
    private void PreLoadItemImages()
    {
        OrderedList<EventItemDefinition> orderedList = EventItemDefinition.OrderedEventItemShopList;
        for(int i = 0; i < orderedList.Count; ++i)
        {
            StartCoroutine( "Co_GetImage", orderedList[i].ImgURL );
        }
    }

    List<string> _cachedTextureList = new List<string>();
    
    /// <summary>
    /// Only the event currency sprite has a URL source here. The sprite is hidden until the texture
    /// is loaded, then shown with point filtering, one pixel per meter, unit scale and a forced
    /// rebuild.
    /// </summary>
    private IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
    {
        sprTexture.renderer.enabled = false;
        string image_url = null;

        if( sprTexture == _sprEventItemImg )
        {
            image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.EventItemURLDynamicTextID);
        }

        yield return StartCoroutine( "Co_GetImage", image_url );

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);        
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1.0f;
        sprTexture.ForceBuild();

        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Waits each frame for the cache to know the URL, triggers a disk load, waits for it to
    /// finish, then records the URL without duplicates.
    /// </summary>
    private IEnumerator Co_GetImage( string image_url )
    {
        //텍스쳐캐시에서 불러올수 있는지 체크한다.
        while( false == TextureCache.Inst.Exist(image_url) )
        {
            yield return null;
        }

        TextureCache.Inst.LoadFromDisk(image_url);

        while( false == TextureCache.Inst.OnLoaded(image_url) )
        {
            yield return null;
        }

        if(false == _cachedTextureList.Contains(image_url))
            _cachedTextureList.Add(image_url);
    }

    /// <summary>
    /// Refreshes the balance label, then sets each row. An item found in the purchase history is
    /// checked with its button off. Otherwise the button is enabled only if the balance covers the
    /// price: with 120 items, a price of 100 enables it and a price of 150 does not.
    /// </summary>
    public void UpdateItemsState()
    {
        _txtEventItemsCnt.text = PlayerInfo.Shared.EventItems.ToString();

        for(int i = 0; i < _list.Count; ++i)
        {
            EventItemDefinition definition = _list[i].Definition;

            if(EventItemShopManager.Shared.PurchasedItemsHistory.Contains(definition.GetDefinitionKeyName()))
            {
                _list[i].SetCheckedState(true);
                _list[i].SetReceiveButtonActive(false);
            }
            else
            {
                _list[i].SetCheckedState(false);
                _list[i].SetReceiveButtonActive(PlayerInfo.Shared.EventItems >= definition.Price);
            }
        }
    }
    #endregion
}
