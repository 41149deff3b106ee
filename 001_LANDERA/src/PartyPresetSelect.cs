/*
 * A slide-out panel that lists the player's named party presets through a recycling scroll list.
 * Pooling must have registered the item pool before Init grabs five views from it. Init also wires
 * OnScrollItemUpdate, which binds each visible view to PlayerInfo.Shared.namedPreset by row index.
 * Choosing an item passes its preset to the owning PartySelectUI, rechecks every view for banned
 * units and slides the panel closed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class PartyPresetSelect : MonoBehaviour
{
    /// <summary>
    /// Pool key shared by Pooling, which registers the pool, and Init, which grabs from it.
    /// </summary>
    public const string kPARTY_PRESET_SELECT_UI_ITEM_KEY = "party.preset.select.ui.item.pool";

    /// <summary>
    /// Number of item views created once. The recycle container reuses these five for any number of
    /// presets.
    /// </summary>
    public const int kPARTY_PRESET_SELECT_UI_ITEM_COUNT = 5;

    [SerializeField]
    TweenPosition _tweenPosition;

    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;

    [SerializeField]
    private RecycleScrollContainer _recycleScroll;

    [SerializeField]
    private GameObject _btnOpen;

    [SerializeField]
    private GameObject _btnClose;

    List<PartyPresetSelectItem> _listItems = new List<PartyPresetSelectItem>();

    private PartySelectUI _owner;
    
    public PartySelectUI Owner
    {
        get { return _owner; }
    }

    public void Init(PartySelectUI owner)
    {
        _owner = owner;

        // Tween 시작위치 이동
        var margin = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        this.transform.AddLocalX(-margin);
        _tweenPosition.from = new Vector3(transform.localPosition.x, _tweenPosition.from.y, _tweenPosition.from.z);
        _tweenPosition.to = new Vector3(transform.localPosition.x + 375f, _tweenPosition.from.y, _tweenPosition.from.z);

        for (int i = 0; i < kPARTY_PRESET_SELECT_UI_ITEM_COUNT; i++)
        {
            var itemObject = ResourceManager.Shared.GrabPoolObject(kPARTY_PRESET_SELECT_UI_ITEM_KEY).GetComponent<RecycleScrollItem>();
            _recycleScroll.AddItemObject(itemObject);

            var itemUI = itemObject.GetComponent<PartyPresetSelectItem>();
            itemUI.SetOwner(this);
            _listItems.Add(itemUI);
        }

        // Assigned before SetContents_Recycle so the callback is already in place when the list is
        // first filled.
        _recycleScroll.onUpdateItem = OnScrollItemUpdate;
        
        SetContents_Recycle();
    }

    void OnDestroy()
    {
        _owner = null;
    }

    public void Reload()
    {
        SetContents_Recycle();
    }

    void Btn_Open()
    {
        _tweenPosition.PlayForward();

        _btnOpen.SetActive(false);
        _btnClose.SetActive(true);
    }

    void Btn_Close()
    {
        _tweenPosition.PlayReverse();

        _btnOpen.SetActive(true);
        _btnClose.SetActive(false);

                
        // Closing also puts the list back at its start and re-syncs the scroll area's content
        // length, with the scroll bar at the top.
        _recycleScroll.Reset();
        _scrollArea.ContentLength = _recycleScroll._scrollSize;
        _scrollArea.scrollBar.Value = 0.0f;
    }

    void Btn_Editor()
    {
        PopupUIManager.Shared.CreatePopup(PopupType.PresetEditorUI, true);
    }

    public void Btn_PresetSelect(PartyPresetSelectItem item)
    {
        if (_tweenPosition.tweenFactor <= 0.0f || _tweenPosition.tweenFactor <= 1.0f)
        {
            _owner.SetPreset_Copy(item.Preset);
            // After the owner takes the preset, every item view that holds a preset reruns its
            // banned-unit check before the panel closes.
            RefreshItems();

            Btn_Close();
        }
    }

    public void RefreshItems()
    {
        foreach(PartyPresetSelectItem item in _listItems)
        {
            if(item.Preset != null)
            {
                item.CheckBannedUnit();
            }
        }
    }

    public void SetContents_Recycle()
    {
        // Returns early until item views have been added to the recycle container.
        if (_recycleScroll._itemObjectList_Count == 0)
            return;

        _recycleScroll.ClearItemInfo();
        // Only the preset count is used here. Each preset adds one row 147 units tall, so three
        // presets give a content length built from three such rows.
        foreach (var data in PlayerInfo.Shared.namedPreset)
        {
            _recycleScroll.AddItemInfo(147.0f);
        }

        _recycleScroll.Reset();
        _scrollArea.ContentLength = _recycleScroll._scrollSize;
        _scrollArea.scrollBar.Value = 0.0f;
    }
    
    /// <summary>
    /// Called by the recycle container when a view is assigned a row. The row's _index selects the
    /// preset, so it must stay below namedPreset's count.
    /// </summary>
    void OnScrollItemUpdate(RecycleScrollItem item)
    {
        var itemUI = item.GetComponent<PartyPresetSelectItem>();
        itemUI.Index = item._info._index;
        itemUI.Init(PlayerInfo.Shared.namedPreset[itemUI.Index], _owner._type);
    }

    #region Pool
    /// <summary>
    /// Registers the pool once per manager. The pool loads the prefab from Resources by
    /// ResourceKey, activates objects on grab, detaches and deactivates them on release, and
    /// preallocates five.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (pool_manager.ExistPoolContext(kPARTY_PRESET_SELECT_UI_ITEM_KEY) == false)
        {
            var item_pool_context = pool_manager.GetOrNewPoolContext(kPARTY_PRESET_SELECT_UI_ITEM_KEY);
            item_pool_context.ResourceKey = "UI/Party/PartyPresetSelectItem";
            item_pool_context.UserTag = null;
            item_pool_context.OnGrabItem += HandlePool_OnGrabItem;
            item_pool_context.OnReleaseItem += HandlePool_OnReleaseItem; ;
            item_pool_context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                var item = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return item;
            };

            item_pool_context.Pooling(kPARTY_PRESET_SELECT_UI_ITEM_COUNT);
        }
    }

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
}
