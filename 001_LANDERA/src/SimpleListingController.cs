/*
 * Lays out a list of GameObjects as pages of a grid inside the box collider on
 * goListingBoundCollider. AddItem and RemoveItem change the list and then show the current page
 * again. Setting CurrentPageIndex clamps the value, places the current page's items in rows and
 * columns, deactivates the rest and fires OnChangedPageIndex. The delegates let other code react
 * to items being added, removed, shown or hidden, and refuse deactivation.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleListingController : MonoBehaviour
{
    public GameObjectDelegate OnAddedItem;
    public GameObjectDelegate OnRemovedItem;
    public IntDelegate OnChangedPageIndex;
    public GameObjectDelegate OnListItemHided;
    public GameObjectDelegate OnListItemShowed;
    public GameObjectCheckDelegate FuncCheckDeactivate;

    public GameObject    goListingBoundCollider;    // 一覧表示している枠のオブジェクト.

    [HideInInspector] public    float   itemBoundW  = 100;
    [HideInInspector] public    float   itemBoundH  = 100;
    [HideInInspector] public    bool    IsItemCenterPivot   = true;
    
    private Vector3 defaultPosition;

    public BoxCollider    ListingBoundCollider {
        get {
            return goListingBoundCollider.collider as BoxCollider;
        }
    }

    private int        horizonItemMaxNum    = 5;    // 一行に表示待てる数.
    private int        verticalItemMaxNum    = 1;    // 縦に何行表示できるか.

    private List<GameObject>    items    = new List<GameObject>();
    private int        currentPageIndex    = -1;
    
	// Use this for initialization
    void Awake()
    {
        // Saved once so Show can return the window to its starting position.
        defaultPosition = transform.localPosition;
    }

	// Use this for initialization
    void Start()
    {
    }
    
	// Update is called once per frame
    void Update()
    {
    }

	// ウィンドウ表示
	public void Show ()
	{
		gameObject.SetActive(true);
		gameObject.transform.localPosition		= defaultPosition;
	}
	// ウィンドウクローズ
	public void Hide ()
	{
		gameObject.SetDeactive();
	}

    /************************************************************
     * ページング表示
     ************************************************************/
    public int    HorizonItemMaxNum {
        get {return this.horizonItemMaxNum;}
        set {this.horizonItemMaxNum  = value;}
    }
    public int    VerticalItemMaxNum {
        get {
            return this.verticalItemMaxNum;
        }
        set {
            this.verticalItemMaxNum  = value;
        }
    }
    public List<GameObject>    Items {
        get {return this.items;}
    }
    public GameObject    FindItem(GameObjectCheckDelegate match_func) {
        foreach(GameObject go in this.items) {
            if (match_func(go)) return go;
        }
        return null;
    }
    public void AddItem(GameObject item) {
		this.items.AddUnique(item);

        if (OnAddedItem != null) OnAddedItem(item);

        // The first add moves the page from its initial -1 to 0, because the setter clamps.
        ShowPage(CurrentPageIndex);
    }

    public void RemoveItem(GameObject item) {
        this.items.Remove(item);

        if (OnRemovedItem != null) OnRemovedItem(item);

        ShowPage(CurrentPageIndex);
    }

    public void ClearAllItems() {
        
        // Only fires OnRemovedItem for each item. The page index and the layout are left as they
        // are.
        foreach(GameObject item in items) {

            if (OnRemovedItem != null) OnRemovedItem(item);
        }
        
        items.Clear();
    }
    
    public int    CurrentPageIndex {
        get {return this.currentPageIndex;}
        set {
            // Every assignment lays out the page again and notifies, even when the page does not
            // change. ShowNextPage past the end stays on the last page.
            int v    = Mathf.Clamp(value, 0, this.MaxPageIndex);
            this.currentPageIndex    = v;
            this.UpdateListCurrentPage();
            this.DispatchChangedPage();
        }
    }
    
    private void DispatchChangedPage() {
        if (OnChangedPageIndex != null) OnChangedPageIndex(this.CurrentPageIndex);
    }
    
    public int NumPerPage {
        get {return this.VerticalItemMaxNum * this.HorizonItemMaxNum;}
    }
    
    public int MaxPageIndex {
        get {
            // 12 items at 5 per page give ceil(2.4) - 1 = 2. With no items the result is -1.
            int max_page_idx    = Mathf.CeilToInt((float)this.Items.Count / (float)this.NumPerPage) - 1;
            return max_page_idx;
        }
    }
    
    public int CurrentPageBeginIndex {
        get {
            return this.CurrentPageIndex * this.NumPerPage;
        }
    }

    public int CurrentPageLastIndex {
        get {
            // Stops the last page at the final item. With 12 items at 5 per page, page 2 runs from
            // 10 to 11.
            return Mathf.Min(this.CurrentPageBeginIndex + this.NumPerPage - 1, this.items.Count - 1);
        }
    }
    
    // リストのアイテムを再表示.
    private void UpdateListCurrentPage() {
        // ページング数を求める.
        // まず枠を計算しておく.
        Rect r      = this.ListingBoundCollider.ToRectWithLocalXY();
        
        // The leftover space is split into equal gaps around and between columns. A width of 600
        // with five items of 100 leaves 100, so each of the six gaps is about 16.7.
        float item_sum_w    = r.width - this.itemBoundW * this.HorizonItemMaxNum;
        float item_sum_h    = r.height - this.itemBoundH * this.VerticalItemMaxNum;
        float margin_w      = item_sum_w / (this.HorizonItemMaxNum + 1);
        float margin_h      = item_sum_h / (this.VerticalItemMaxNum + 1);
        
        // まず各位置に画面外に配置.
        int x   = 0;
        int y   = 0;
        for(int i=0;i<this.items.Count;i++) {
            GameObject item     = this.items[i];
            // Items off the current page are deactivated unless FuncCheckDeactivate is set and
            // returns false. OnListItemHided fires either way.
            if (i < this.CurrentPageBeginIndex || i > this.CurrentPageLastIndex) {
                if (FuncCheckDeactivate != null) {
                    if (FuncCheckDeactivate(item))
                        item.SetDeactive();
                } else {
                    item.SetDeactive();
                }

                if (this.OnListItemHided != null) {
                    OnListItemHided(item);
                }
            }else {
                // Places the item's top-left corner. Columns step right from xMin and rows step
                // down from yMax, each offset by one gap.
                item.transform.localPosition    = new Vector3(r.xMin + (itemBoundW + margin_w) * x + margin_w,
                                                               r.yMax - (itemBoundH + margin_h) * y - margin_h,
                                                               0);
                // With a centred pivot, the corner moves by half an item so the item's centre sits
                // in its cell.
                if (IsItemCenterPivot) {
                    Vector2 p    = item.LocalXY();
					p.x += itemBoundW / 2;
					p.y -= itemBoundH / 2;
                    item.transform.localPosition    = p.ToXY0();
                }
                if (this.OnListItemShowed != null) OnListItemShowed(item);

                // x and y count only items on the current page, so each page starts at the first
                // cell.
                x++;
                if (x >= this.HorizonItemMaxNum) {
                    x   = 0;
                    y++;
                }
            }
        }
    }

    public void ShowPage(int idx) {
        this.CurrentPageIndex   = idx;
    }

    public void ShowLastPage() {
        this.CurrentPageIndex   = this.MaxPageIndex;
    }

    public void ShowNextPage() {
        this.ShowPage(this.CurrentPageIndex + 1);
    }
    
    public void ShowPrevPage() {
        this.ShowPage(this.CurrentPageIndex - 1);
    }
}
