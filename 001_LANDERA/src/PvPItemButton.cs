/*
 * A toggle for one buyable PvP item. Switching it on records the item ID in the shared
 * PvPWorldManager.ItemKeys list and adds its price to the static TotalCost for its currency;
 * switching it off undoes both. The owning PvPMeta is told of every click, and GetItemHash builds
 * the id/amount entry for one unit of the item.
 */
using UnityEngine;
using System.Collections;

public class PvPItemButton : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    private tk2dSprite _onImg;
    [SerializeField]
    private tk2dSprite _offImg;
    [SerializeField]
    private GameObject _onDesc;
    #endregion

    public PvPItemData Data { get; private set; }
    private bool _isOn;
    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            _isOn = value;

            // 리스트에 추가/제거
            if (_isOn)
            {
                // These checks keep each ID at most once in the shared list.
                if (!PvPWorldManager.ItemKeys.Contains(Data.ID))
                    PvPWorldManager.ItemKeys.Add(Data.ID);
            }
            else
            {
                if (PvPWorldManager.ItemKeys.Contains(Data.ID))
                    PvPWorldManager.ItemKeys.Remove(Data.ID);
            }

            _onImg.gameObject.SetActive(_isOn);
            _offImg.gameObject.SetActive(!_isOn);
        }
    }

    public bool OnDesc { set { _onDesc.SetActive(value); } }

    public Hashtable GetItemHash()
    {
        var items = new Hashtable();
        items["id"] = Data.ID;
        items["amount"] = 1;

        return items;

    }

    // 가격
    public static int[] TotalCost = new int[2];

    #region Unity
    void Start()
    {
        // The setter reads Data.ID, so Set must run before Start.
        IsOn = false;
    }

    #endregion

    #region Event Method
    private PvPMeta Owner { get; set; }

    public void Set(PvPMeta owner, PvPItemData data)
    {
        Owner = owner;
        Data = data;

        _onImg.SetSprite(Data.OnImage);
        _offImg.SetSprite(Data.OffImage);

        _onImg.gameObject.SetActive(false);
        _offImg.gameObject.SetActive(true);
    }

    void OnClick()
    {
        if (IsOn)
        {
            IsOn = false;
            TotalCost[(int)Data.CostType] -= Data.CostValue;
        }
        else
        {
            // An unaffordable item stays off, but the owner is still notified below.
            if (CheckCost(Data.CostType, Data.CostValue))
            {
                IsOn = true;
                TotalCost[(int)Data.CostType] += Data.CostValue;
            }
        }

        Owner.OnClickItem(this);

    }

    /// <summary>
    /// TotalCost holds the running total of selected prices per currency, indexed by ECOST_TYPE and
    /// shared by all buttons, so cost types must map to index 0 or 1.
    /// </summary>
    bool CheckCost(PvPItemData.ECOST_TYPE type, int cost)
    {
        var index = (int)type;

        switch (type)
        {
            case PvPItemData.ECOST_TYPE.GOLD:
                return UserHelper.CheckLocalCost(GoodsType.GOLD, TotalCost[index] + cost);
            case PvPItemData.ECOST_TYPE.JEWEL:
				// Jewel is checked against the running total plus this item, so the sum of all
				// picks must be affordable.
				return UserHelper.CheckLocalCost(GoodsType.JEWEL, TotalCost[index] + cost);
            // Other cost types can never be switched on.
            default:
                return false;
        }
    }
    #endregion
}
