/*
 * Promotion shop popup that lists package items in a horizontal scroll area and shows the purchase
 * window and count. Refresh sets the title, rebuilds the description and lock state, and lays out
 * one item per package, reusing items already created. Update pops the popup as soon as the
 * promotion is no longer valid at the current UTC time. The last awakened instance is reachable
 * through the static Shared until it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PromotionShopUI : Popup
{
    public override void Init()
    {
        Refresh();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    private void Awake()
    {
        // Each new instance replaces the static reference, and OnDestroy sets it back to null.
        _shared = this;
    }

    private void OnDestroy()
    {
        _shared = null;
    }

    private void Update()
    {
        if (PromotionShopManager.Shared.CheckIsValidNowByUTCTime(System.DateTime.UtcNow) == false)
        {
            PopupUIManager.Shared.ListPop(this);
            return;
        }

        // The description stream is optional; Unity's null test skips it when it is unassigned.
        if (_alphaTextStreamDescription)
            _alphaTextStreamDescription.AdvancedTime(Time.deltaTime);
    }

    public void Refresh()
    {
        _txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_PROMOSHOP_TITLE");

        OnChangedLeftCount();

        SetItems();
    }

    public void OnChangedLeftCount()
    {
        // The format arguments are start month and day, end month and day, the limit, and a
        // progress string such as "(2/5)" for two of five purchases.
        string tString = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_PROMOSHOP_DESC1"),
                                                                                        PromotionShopManager.Shared.StartTime.Month,
                                                                                        PromotionShopManager.Shared.StartTime.Day,
                                                                                        PromotionShopManager.Shared.EndTime.Month,
                                                                                        PromotionShopManager.Shared.EndTime.Day,
                                                                                        PromotionShopManager.Shared.LimitPurchaseableCnt,
                                                                                        "(" + PromotionShopManager.Shared.CurrentPurchaseCnt.ToString() + "/" + PromotionShopManager.Shared.LimitPurchaseableCnt.ToString() + ")");

        _alphaTextStreamDescription.SetText(tString, false);
        // The lock overlay shows once the current count reaches the limit, for example at 5 of 5.
        _sprLock.SetActive(PromotionShopManager.Shared.CurrentPurchaseCnt >= PromotionShopManager.Shared.LimitPurchaseableCnt);
    }

    private void SetItems()
    {
        var packageCashList = PromotionShopData.OrderedPackageCashItemList;

        PromotionShopItem item = null;
        float width = 0;
        float margin = 6;
        for (int i = 0; i < packageCashList.Count; i++)
        {
            // Items are pooled by index: existing ones are reused, and new ones are instantiated
            // only when there are more packages than items.
            if (i >= _shopItemList.Count)
            {
                item = PromotionShopItem.Instantiate(_itemPrefab) as PromotionShopItem;
                _shopItemList.Add(item);
            }
            else
                item = _shopItemList[i];

            item.Set(packageCashList[i]);
            item.InitPrice(Googlepriceinfo.GetProductInfoByItemid(packageCashList[i].Platform_item_id));

            item.transform.parent = _scrollAbleArea.contentContainer.transform;
            item.transform.localPosition = new Vector3(width, 0, -1);

            // Widths come from each item, so items may differ in size; two items 300 wide bring
            // width to 612 and ContentLength to 606.
            width += item.GetItemWidth() + margin; // item size
        }

        _scrollAbleArea.ContentLength = width - margin;
    }
    
    private void PlayCloseAnimation()
    {
        // A running close is not restarted. Two tweens start, and OnFinishedTweenAction exits only
        // after both have reported.
        if (startedTweenCnt > 0)
            return;

        startedTweenCnt = 0;
        sprBGCollider.renderer.enabled = false;
        sprBGCollider.transform.parent = null;

        tweenTransform.enabled = true;
        tweenTransform.Reset();
        tweenTransform.PlayForward();

        ++startedTweenCnt;

        tweenScale.enabled = true;
        tweenScale.Reset();
        tweenScale.PlayForward();

        ++startedTweenCnt;
    }

    public void SetTweenTransformTarget(Transform target)
    {
        tweenTransform.from = transform;
        tweenTransform.to = target.transform;

    }

    public void OnFinishedTweenAction()
    {
        --startedTweenCnt;
        if (startedTweenCnt == 0)
        {
            sprBGCollider.transform.parent = transform;
            Exit();
        }
    }

    [SerializeField]
    private tk2dTextMesh _txtTitle;
    [SerializeField]
    private AlphaTextStream _alphaTextStreamDescription;

    [SerializeField]
    private tk2dUIScrollableArea _scrollAbleArea;

    [SerializeField]
    private GameObject _sprLock;

    [SerializeField]
    private PromotionShopItem _itemPrefab;

    [SerializeField]
    private tk2dSlicedSprite sprBGCollider;
    [SerializeField]
    private TweenTransform tweenTransform;
    [SerializeField]
    private TweenScale tweenScale;
    private int startedTweenCnt;

    /// <summary>
    /// Item pool kept across refreshes; index i shows package i.
    /// </summary>
    private List<PromotionShopItem> _shopItemList = new List<PromotionShopItem>();
    private static PromotionShopUI _shared;

    public static PromotionShopUI Shared { get { return _shared; } }
}
