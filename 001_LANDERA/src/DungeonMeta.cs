/*
 * Builds a horizontally scrolling list of DungeonView items from either the dungeon definitions or
 * the raid list, depending on the flag passed to SetViews. Awake registers the instance as Shared
 * and measures one item's width from the prefab's layout bounds. AddItem then places each item at
 * its index times that width and grows the scroll content to match. SetViews clears earlier items
 * first, so calling it again replaces the list rather than appending to it. In dungeon mode the
 * player info bar switches to its dungeon display, both when the list is built and when the popup
 * becomes active again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI for Dungeon or Key Farm
/// </summary>
public class DungeonMeta : Popup {

	[SerializeField] private tk2dUIScrollableArea _scrollableArea;
	[SerializeField] private DungeonView _prefab;
    [SerializeField] private tk2dTextMesh _txtTitle;
    [SerializeField] private HelpButton _helpButton;

    private float _xSize;
    
	private static DungeonMeta _shared;
    
	public static DungeonMeta Shared { get { return _shared; } }
	
	// Use this for initialization
	public override void Init() {
        AudioManager.Shared.Play("SND_START_BUTTON2");
	}
    
	// exit
	public override void Exit() {
		PlayerInfoBar.Shared.OnHeart();
        PopupUIManager.Shared.ListPop(this);        
	} 

    /// <summary>
    /// Unlike Exit, this skips the OnHeart call and passes false to ListPop.
    /// </summary>
    public void ExitDontDestroy() {
		PopupUIManager.Shared.ListPop(this, false);        
    }

	public override void OnReactive()
	{
		base.OnReactive();
        if(_isDungeon) {
		    PlayerInfoBar.Shared.OnDungeon();
        }
	}
    
	private void Awake()
	{
		_shared = this;
        // For example, layout bounds from -1.2 to 1.3 give a width of 2.5, so items sit at x 0,
        // 2.5 and 5.0, and three items make the content 7.5 long.
        _xSize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).x;
	}
    
    private void OnDestroy() {
        _shared = null;
        _prefab = null;
    }
    
    private List<DungeonView> _views = new List<DungeonView>();
    private bool _isDungeon;
    public void SetViews(bool isDungeon) {
        _isDungeon = isDungeon;
        
        ClearItem();
        
        if(isDungeon) {
            _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_TITLE");
            _helpButton.txtUrl = "TEXT_LINK_HELP_ANCIENT";
            _helpButton.gameObject.SetActive(true);
         
		    DungeonData.Sort();
            
            foreach(var def in DungeonData.SortedList) {
                var go = Instantiate(_prefab.gameObject) as GameObject;

                DungeonView dv = go.GetComponent<DungeonView>();
			    // A view whose Init fails is destroyed at once and never added, so the index-based
			    // positions leave no gap for it.
			    if (dv.Init(def)) {
				    // it's being destroyed if invalid configuration
				    AddItem(dv);
			    } else {
				    DestroyImmediate(dv.gameObject);
			    }
            }
            PlayerInfoBar.Shared.OnDungeon();
        }
        else {
            _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_WORLD_BOSS");
            _helpButton.txtUrl = "TEXT_LINK_HELP_WORLDBOSS";
            _helpButton.gameObject.SetActive(true);
            RaidListData.Sort();
            
            foreach(var def in RaidListData.SortedList) {
                var go = Instantiate(_prefab.gameObject) as GameObject;

                DungeonView dv = go.GetComponent<DungeonView>();
			    if (dv.Init(def)) {
				    // it's being destroyed if invalid configuration
				    AddItem(dv);
			    } else {
				    DestroyImmediate(dv.gameObject);
			    }
            }
        }
    }
    
    private bool IsHideRaid(string chapterID) {
        // Returns true only for this one chapter, and only once all three raid stages are recorded
        // as cleared; any other ID gives false.
        if (chapterID == "DUNGEON_RAID_HARD_MANACAR")
        {
            if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.STAGE_CLEAR)) {
                var m = PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.STAGE_CLEAR];
                if (m.ContainsKey("STAGE_RAID_MANACAR_1") && m.ContainsKey("STAGE_RAID_MANACAR_2") && m.ContainsKey("STAGE_RAID_MANACAR_3")) {
                    return true;
                }
            }
        }

        return false;
    }
    
    private void AddItem(DungeonView item) {
		item.transform.parent = _scrollableArea.contentContainer.transform;
		// The position is taken before the item is added to _views, so the first item sits at x 0.
		item.transform.localPosition = GetNextLocalPosition();
        
        _views.Add(item);
        
		_scrollableArea.ContentLength = _views.Count * _xSize;
    }
    
    private void ClearItem()
	{
		foreach (DungeonView view in _views) {
            if(view != null)
                Destroy(view.gameObject);
		}
		_views.Clear();
		// Resetting the length to the visible area keeps an empty list from scrolling; the help
		// button stays hidden until SetViews shows it again.
		_scrollableArea.ContentLength = _scrollableArea.VisibleAreaLength;
        _helpButton.gameObject.SetActive(false);
	}

	private Vector3 GetNextLocalPosition()
	{
		return new Vector3(_views.Count * _xSize, 0, 0);
	}
}
