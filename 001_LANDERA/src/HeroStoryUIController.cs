/*
 * Popup that lists hero-story categories and, for a chosen category, its content rows, all built
 * from pooled prefabs. Init sizes the scroll bars, registers the two pools once per pool manager
 * and fills the category list. SetContentView fills the content list. Both fills reuse layouts
 * already in a container by position, grab new ones from the pool and release any surplus.
 * OnReactive refreshes every bound row, Exit releases them all before leaving, and
 * TryFindTutorialTarget selects and scrolls to the first category and row with a pending reward.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HeroStoryUIController : Popup
{
    /// <summary>
    /// Pool keys shared by Pooling, which registers them, and the two fill methods, which grab from
    /// them.
    /// </summary>
    const string _kCATEGORY_ITEM_UI_POOL_KEY = "hero.story.category.item.ui.pool";
    const string _kCONTENT_ITEM_UI_POOL_KEY = "hero.story.content.item.ui.pool";

    [SerializeField]
    tk2dUIScrollableArea _categoryScrollArea = null;
    [SerializeField]
    tk2dUIScrollableArea _contentScrollArea = null;
    [SerializeField]
    tk2dUIToggleButtonGroup _categoryToggleGroup = null;

    [SerializeField]
    MovingText _help = null;

    /// <summary>
    /// Rows bound in the latest fill, in display order. OnReactive and TryFindTutorialTarget use
    /// these lists rather than the layout containers.
    /// </summary>
    List<HeroStoryCategoryUIItem> _categories = new List<HeroStoryCategoryUIItem>();
    List<HeroStoryContentUIItem> _contents = new List<HeroStoryContentUIItem>();

    HeroStoryCategoryDefinition _selectedCategory;

    public override void Init()
    {
        // Each scroll bar length is set to its area's visible length.
        _categoryScrollArea.scrollBar.scrollBarLength = _categoryScrollArea.VisibleAreaLength;
        _contentScrollArea.scrollBar.scrollBarLength = _contentScrollArea.VisibleAreaLength;

        // Pooling must come first because SetCategoryViews grabs rows from these pools.
        Pooling(ResourceManager.Shared.defaultPoolManager);
        SetCategoryViews();
    }

    public override void OnReactive()
    {
        base.OnReactive();
        DeactivePrevPopup();

        foreach (var item in _categories)
        {
            item.Refresh();
        }

        foreach (var item in _contents)
        {
            item.Refresh();
        }
    }

    /// <summary>
    /// Hands every row object in both containers back to its pool, where the release handler
    /// unparents and deactivates it, then removes this popup from the manager's list.
    /// </summary>
    public override void Exit()	
    {
        foreach (var item in _categoryScrollArea.ContentLayoutContainer.layoutItems)
        {
            item.gameObj.ReleasePoolItem();
        }

        foreach (var item in _contentScrollArea.ContentLayoutContainer.layoutItems)
        {
            item.gameObj.ReleasePoolItem();
        }

        PopupUIManager.Shared.ListPop(this);
    }

    void Awake()
    {
        _help.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_NOTICE");
    }

    /// <summary>
    /// Advances the scrolling help text every frame while _help exists.
    /// </summary>
    void Update()
    {
        if (_help != null)
            _help.AdvanceTime(Time.deltaTime);
    }

    /// <summary>
    /// With no categories the area is hidden. Otherwise rows are reused or grabbed, and surplus
    /// layouts are removed from the end backwards so lower indexes stay valid. For example, 5
    /// existing layouts and 3 categories removes index 4, then index 3.
    /// </summary>
    void SetCategoryViews()
    {
        _categories.Clear();

        var categories = DataCaches.Get<HeroStoryCategoryDefinition>();
        int len = categories.Length;

        if (len == 0)
        {
            _categoryScrollArea.gameObject.SetActive(false);
        }
        else
        {
            var toggleButtons = new tk2dUIToggleButton[len];
            _categoryScrollArea.gameObject.SetActive(true);

            for (int i = 0; i < len; i++)
            {
                tk2dUILayout newLayout;
                if (_categoryScrollArea.ContentLayoutContainer.layoutItems.Count <= i)
                {
                    newLayout = ResourceManager.Shared.GrabPoolObject(_kCATEGORY_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                    _categoryScrollArea.ContentLayoutContainer.AddLayout(newLayout, tk2dUILayoutItem.FixedSizeLayoutItem());

                    newLayout.transform.SetLocalZ(0.0f);
                }
                else
                {
                    newLayout = _categoryScrollArea.ContentLayoutContainer.layoutItems[i].layout;
                }

                var uiItem = newLayout.GetComponent<HeroStoryCategoryUIItem>();
                uiItem.Init(this, categories[i]);
                _categories.Add(uiItem);

                toggleButtons[i] = uiItem.GetComponent<tk2dUIToggleButton>();
            }

            for (int i = _categoryScrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= len; --i)
            {
                var layout = _categoryScrollArea.ContentLayoutContainer.layoutItems[i].layout;
                _categoryScrollArea.ContentLayoutContainer.RemoveLayout(layout);
                layout.gameObject.ReleasePoolItem();
            }

            _categoryToggleGroup.AddNewToggleButtons(toggleButtons);
            // Each category row takes 90 units, so 6 categories give 540. The scroll resets to the
            // top and the first category is selected.
            _categoryScrollArea.ContentLength = len * 90f;
            _categoryScrollArea.scrollBar.Value = 0.0f;
            _categoryToggleGroup.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// _contents is cleared even for a null def, so any rows left in the container are no longer
    /// refreshed. Rows are numbered from 1 and take 228 units each, so 4 rows give 912.
    /// </summary>
    public void SetContentView(HeroStoryCategoryDefinition def)
    {
        _contents.Clear();

        if (def == null)
        {
            _contentScrollArea.gameObject.SetActive(false);
            return;
        }

        _selectedCategory = def;

        var contents = def.GetHSCList();
        int len = contents.Count;

        if (len == 0)
        {
            _contentScrollArea.gameObject.SetActive(false);
        }
        else
        {
            _contentScrollArea.gameObject.SetActive(true);

            for (int i = 0; i < len; i++)
            {
                tk2dUILayout newLayout;
                if (_contentScrollArea.ContentLayoutContainer.layoutItems.Count <= i)
                {
                    newLayout = ResourceManager.Shared.GrabPoolObject(_kCONTENT_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                    _contentScrollArea.ContentLayoutContainer.AddLayout(newLayout, tk2dUILayoutItem.FixedSizeLayoutItem());

                    newLayout.transform.SetLocalZ(0.0f);
                }
                else
                {
                    newLayout = _contentScrollArea.ContentLayoutContainer.layoutItems[i].layout;
                }

                var uiItem = newLayout.GetComponent<HeroStoryContentUIItem>();
                uiItem.Init(contents[i], i + 1);
                _contents.Add(uiItem);
            }

            for (int i = _contentScrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= len; --i)
            {
                var layout = _contentScrollArea.ContentLayoutContainer.layoutItems[i].layout;
                _contentScrollArea.ContentLayoutContainer.RemoveLayout(layout);
                layout.gameObject.ReleasePoolItem();
            }

            _contentScrollArea.ContentLength = len * 228f;
            _contentScrollArea.scrollBar.Value = 0.0f;
        }
    }

    public void tk2dEvent_OnExit()
    {
        Exit();
    }

    /// <summary>
    /// Finds the first category with a pending reward. If none is found, index ends equal to the
    /// count, which is why max &gt; index means found. Scrolling assumes show rows are visible: an
    /// index among the last show rows pins the bar to 1, otherwise it uses index / max. For
    /// example, with 10 categories and show 4, index 7 gives 1.0 and index 3 gives 0.3. The same
    /// rule with show 2 then runs over _contents as they stand after the selection.
    /// </summary>
    public bool TryFindTutorialTarget()
    {
        var max = _categories.Count;
        int show = 4;

        int index = 0;
        foreach (var category in _categories)
        {
            if (category.Def.HasReward())
                break;

            ++index;
        }

        if (max > index)
        {
            _categoryToggleGroup.SelectedIndex = index;

            if (max - show < index)
            {
                _categoryScrollArea.scrollBar.Value = 1.0f;
            }
            else
            {
                _categoryScrollArea.scrollBar.Value = (float)index / (float)max;
            }

            if (Config.IsDebug)
                Debug.Log("Try find content");

            max = _contents.Count;
            index = 0;
            show = 2;

            foreach (var content in _contents)
            {
                if (content.Def.HasReward())
                {
                    // Marks the first content row with a pending reward as the tutorial target
                    // before scrolling to it.
                    content.SetToTarget();

                    if (max - show < index)
                    {
                        _contentScrollArea.scrollBar.Value = 1.0f;
                    }
                    else
                    {
                        _contentScrollArea.scrollBar.Value = (float)index / (float)max;
                    }

                    return true;
                }

                ++index;
            }

            if (Config.IsDebug)
                Debug.Log("not found has reward content");
        }
        else
        {
            if (Config.IsDebug)
                Debug.Log("not found has reward category");
        }

        return false;
    }

    #region static content
    /// <summary>
    /// Creates a pool item by loading the prefab at the context's ResourceKey from Resources and
    /// instantiating it.
    /// </summary>
    static GameObjectPoolManager.GameObjectNewDelegate fnr = (GameObjectPoolManager.PoolContext _c) =>
    {
        var go = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
        return go;
    };

    /// <summary>
    /// Each context is configured only when its key is absent, so repeated Init calls do not attach
    /// the handlers twice. Each pool is given 10 items through context.Pooling(10).
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(_kCATEGORY_ITEM_UI_POOL_KEY))
        {
            var context = pool_manager.GetOrNewPoolContext(_kCATEGORY_ITEM_UI_POOL_KEY);
            context.ResourceKey = "UI/Library/HeroStoryCategoryItem";
            context.UserTag = null;
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            context.InstantiateFunc = fnr;
            context.Pooling(10);
        }

        if (!pool_manager.ExistPoolContext(_kCONTENT_ITEM_UI_POOL_KEY))
        {
            var context = pool_manager.GetOrNewPoolContext(_kCONTENT_ITEM_UI_POOL_KEY);
            context.ResourceKey = "UI/Library/HeroStoryContentItem";
            context.UserTag = null;
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            context.InstantiateFunc = fnr;
            context.Pooling(10);
        }
    }

    static void HandlePool_OnReleaseItem(GameObject go)
    {
        // Unparents the object so it leaves the scroll area's hierarchy, then hides it until it is
        // grabbed again.
        go.transform.parent = null;
        go.SetActive(false);
    }

    static void HandlePool_OnGrabItem(GameObject go)
    {
        // Reactivates an object that the release handler had hidden.
        go.SetActive(true);
    }
    #endregion
}
