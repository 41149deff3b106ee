/*
 * Runs an event exchange shop popup that lists one pooled row per event item definition and shows
 * a title, banner images and the player's event item count. Init wires the count label to player
 * info changes, takes the current event info from the shop manager and makes sure the row pool
 * exists. It then starts the image loads and builds the rows. Each frame updates a remaining-time
 * label, and the popup exits once the event is no longer valid. Textures loaded through the
 * texture cache are recorded so they can be dropped on destroy.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class EventChoiceShopUI : Popup
{
    public const string kEVENT_CHOICE_SHOP_ITEM_KEY = "event.choice.shop.item.pool";
    
    [SerializeField] tk2dTextMesh _txtTitle = null;
    [SerializeField] tk2dTextMesh _txtLeftTime = null;

    [SerializeField] tk2dSpriteFromTexture _sprDescImg = null;
    [SerializeField] tk2dSpriteFromTexture _sprEventItemImg = null;
    [SerializeField] tk2dTextMesh _txtEventItemsCnt = null;

    [SerializeField] tk2dUIScrollableArea _scrollArea = null;

    EventItemInfo _definition;    

    #region POOLING
    /// <summary>
    /// Creates the row pool only the first time for a given manager, keyed by
    /// kEVENT_CHOICE_SHOP_ITEM_KEY. It pre-creates one instance for each event item definition in
    /// the local database.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(EventChoiceShopUI.kEVENT_CHOICE_SHOP_ITEM_KEY))
        {
            GameObjectPoolManager.PoolContext poolContext = pool_manager.GetOrNewPoolContext(kEVENT_CHOICE_SHOP_ITEM_KEY);
            poolContext.ResourceKey = "UI/EventShop/EventChoiceShopItem";
            poolContext.UserTag = null;

            poolContext.OnGrabItem += EventChoiceShopUI.HandlePool_OnGrabItem;
            poolContext.OnReleaseItem += EventChoiceShopUI.HandlePool_OnReleaseItem;
            poolContext.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject item = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(_c.ResourceKey)) as GameObject;

                return item;
            };
                        
            poolContext.Pooling(LocalDatabase.Shared.GetDefinitions<EventItemDefinition>().Length);
        }
    }

    /// <summary>
    /// Released rows are detached from their parent and hidden; grabbed rows are only re-activated,
    /// so the caller must re-parent them.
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
        // The subscription is removed again in Exit; without that, the handler would stay attached
        // to the shared player info.
        PlayerInfo.Shared.OnChangedInfo += SetCurrentItemCnt;

        _definition = EventItemShopManager.Shared.CurrEventItemInfo;

        Pooling( ResourceManager.Shared.defaultPoolManager );
        
        _txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.Title);
        // This is called by hand because _definition is only set a line above. When Unity calls
        // OnEnable before Init has run, _definition is still null and the method returns without
        // loading.
        this.OnEnable();   //초기 설정

        this.SetListItems();        
        this.SetCurrentItemCnt();
    }

    public override void Exit()
    {
        PlayerInfo.Shared.OnChangedInfo -= SetCurrentItemCnt;

        // Every row object currently in the scroll container goes back to the pool before the
        // popup is popped.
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
        StartCoroutine("Co_LoadImage", _sprDescImg);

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
    /// Two countdown formats are used. For example, 1 day 3 h 20 m shows days, hours and minutes. 0
    /// days 5 h 2 m 9 s shows hours, minutes and seconds.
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
    List<EventChoiceShopItem> _list = new List<EventChoiceShopItem>();

    /// <summary>
    /// Rows are reused by index, and new rows are grabbed from the pool only past the current row
    /// count. For example, with 5 existing rows and 3 definitions, rows 0 to 2 are rebound, then
    /// rows 4 and 3 are removed and released.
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
                layout = ResourceManager.Shared.GrabPoolObject(kEVENT_CHOICE_SHOP_ITEM_KEY).GetComponent<tk2dUILayout>();
                _scrollArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());

                layout.transform.SetLocalZ(-1f);
            }            
            else
            {
                layout = _scrollArea.ContentLayoutContainer.layoutItems[i].layout;
            }
            
            EventChoiceShopItem item = layout.GetComponent<EventChoiceShopItem>();
            item.Set(orderedList[i]);
            _list.Add(item);
        }

        // The loop walks backwards so that removing a row does not shift the indexes still to be
        // visited.
        for(int i = _scrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= listCount; --i)
        {
            layout = _scrollArea.ContentLayoutContainer.layoutItems[i].layout;
            _scrollArea.ContentLayoutContainer.RemoveLayout(layout);
            layout.gameObject.ReleasePoolItem();
        }

        _scrollArea.ContentLength =_scrollArea.MeasureContentLength(); 
    }

    /// <summary>
    /// Starts one cache wait for each item image URL; each finished load is added to
    /// _cachedTextureList.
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
    /// The sprite stays hidden until its texture is ready. The URL comes from the event info,
    /// chosen by which of the two sprite fields was passed in. The texture is then assigned with
    /// point filtering at one pixel per meter and unit scale, and the sprite is rebuilt.
    /// </summary>
    private IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
    {   
        sprTexture.renderer.enabled = false;
        string image_url = null;

        if( sprTexture == _sprEventItemImg )
        {
            image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.EventItemURLDynamicTextID);
        }
        else if( sprTexture == _sprDescImg )
        {
            image_url= DynamicTextLocaleDefinition.GetCurrentLocaleText(_definition.DescImgURLDynamicTextID);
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
    /// Polls once per frame until the cache knows the URL, asks it to load from disk, and polls
    /// again until loading finishes. The URL is recorded only once, so OnDestroy drops each texture
    /// a single time.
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
    /// Also serves as the OnChangedInfo handler, so the label follows every player info change
    /// while the popup is open.
    /// </summary>
    public void SetCurrentItemCnt()
    {
        _txtEventItemsCnt.text = PlayerInfo.Shared.EventItems.ToString();
    }
    #endregion
}
