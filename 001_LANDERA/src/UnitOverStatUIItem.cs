/*
 * Fills one entry of a stat-item list from the entry's definition and restyles it when it is
 * selected or when the list switches between a train mode and a sell mode. Init stores the owning
 * UnitOverStatUI and must run before any click handler, since every handler reports to that owner.
 * Clicks never change the selection flag here; they only ask the owner to add or remove the item
 * from its slot list or its sell list. The visual state is computed from two flags, IsSelected and
 * SellingMode, and either setter repaints using both.
 */
using JsonFx.Json;
using System;
using UnityEngine;

public class UnitOverStatUIItem : MonoBehaviour {

    [SerializeField]
    GameObject _layerTrain;
    [SerializeField]
    GameObject _layerSell;

    [SerializeField]
    tk2dSlicedSprite bgPanel;
    [SerializeField]
    tk2dSlicedSprite weaponbg;

    [SerializeField]
    tk2dSprite 			_sprIcon;
    [SerializeField]
    tk2dTextMesh[] 		_txtName;
    [SerializeField]
    tk2dTextMesh 		_txtSellCost;
    [SerializeField]
    tk2dSprite 			_sprType;
    [SerializeField]
    tk2dTextMesh 		_txtType;
    [SerializeField]
    tk2dTextMesh 		_txtPoint;
    [SerializeField]
    tk2dTextMesh 		_txtCriticalProb;

    /// <summary>
    /// Set only in Init; the Select and UnSelect handlers dereference it, so clicking before Init
    /// would fail.
    /// </summary>
    UnitOverStatUI  _owner;
    AddStatItemData _itemData;

    bool isSelected = false;
    /// <summary>
    /// Chooses which owner lists the click handlers use and which of the two layers is shown.
    /// </summary>
    bool sellingMode = false;

    public AddStatItemData ItemData { get { return _itemData; } }

    /// <summary>
    /// Copies display values from itemData.Definition into the serialized text meshes and sprites;
    /// it leaves IsSelected and SellingMode unchanged.
    /// </summary>
    public void Init(UnitOverStatUI owner, AddStatItemData itemData)
    {
        _owner                  = owner;
        _itemData               = itemData;

        _sprIcon.SetSprite(itemData.Definition.Texture);          // 텍스쳐
        // Every mesh in _txtName gets the same localized name.
        for (int i = 0; i < _txtName.Length; i++)                // 이름
            _txtName[i].text = TextLocaleDefinition.GetCurrentLocaleText(itemData.Definition.Name);
        _txtSellCost.text       = itemData.Definition.SellPrice.ToString(); // 판매 가격

        // A category outside these four leaves _sprType showing whatever sprite it already had.
        switch (itemData.Definition.Category)                                 // 타입 이미지
        {
            case AddStatItemDefinition.AddStatCategory.COMM:
                _sprType.SetSprite("ui_icon_buff_04");
                break;
            case AddStatItemDefinition.AddStatCategory.ATK:
                _sprType.SetSprite("ui_icon_buff_01");
                break;
            case AddStatItemDefinition.AddStatCategory.DEF:
                _sprType.SetSprite("ui_icon_buff_02");
                break;
            case AddStatItemDefinition.AddStatCategory.UTIL:
                _sprType.SetSprite("ui_icon_buff_03");
                break;
        }

        _txtType.text = TextLocaleDefinition.GetCurrentLocaleText( itemData.Definition.TypeName);          // 타입 이름
        // For these four stat types the stored value is a fraction shown as a whole number without
        // a sign, so 0.25 shows as 25; ALL uses the same scaling but appends a percent sign, so
        // 0.25 shows as 25%; every other type shows the raw value.
        if( itemData.Definition.Type == AddStatType.CRITICALCHANCE ||
            itemData.Definition.Type == AddStatType.CRITICALDAMAGE ||
            itemData.Definition.Type == AddStatType.ACCURACY ||
            itemData.Definition.Type == AddStatType.DODGE)
            _txtPoint.text          = (itemData.Definition.AddStatPoint *100).ToString();
        else if(itemData.Definition.Type == AddStatType.ALL)
            _txtPoint.text = string.Format("{0}%",(itemData.Definition.AddStatPoint*100).ToString());
        else
            _txtPoint.text          = itemData.Definition.AddStatPoint.ToString();

        // GreatProb is scaled the same way, so 0.25 shows as 25.
        _txtCriticalProb.text   = (itemData.Definition.GreatProb*100).ToString();

    }

    /// <summary>
    /// Toggles by asking the owner, not by flipping isSelected, so the highlight changes only if
    /// whoever handles the owner's add or remove call sets IsSelected.
    /// </summary>
    void tk2dEvent_BGBtn()
    {
        if (IsSelected)
            tk2dEvent_UnSelect();
        else
            tk2dEvent_Select();
    }

    /// <summary>
    /// In train mode the item goes to the owner's slot list; in sell mode it goes to the sell list.
    /// </summary>
    public void tk2dEvent_Select()
    {
        if (!sellingMode)
            _owner.AddSlot(this, _itemData);
        else
            _owner.AddSellList(this, _itemData);
    }

    /// <summary>
    /// Mirrors tk2dEvent_Select, so an item must be removed in the same mode it was added in to
    /// leave the matching list.
    /// </summary>
    void tk2dEvent_UnSelect()
    {
        if (!sellingMode)
            _owner.RemoveSlot(this, _itemData);
        else
            _owner.RemoveSellList(this, _itemData);
    }

    /// <summary>
    /// The look depends on both flags: selected items get a click-style background and a 0.4-alpha
    /// weapon backdrop, unselected ones the unclick background at full alpha.
    /// </summary>
    public bool IsSelected
    { 
        get
        {
            return isSelected;
        }
        set
        {
            isSelected = value;

            // The two selected branches differ only in the bgPanel sprite, which is how the
            // selection colour tells train from sell.
            if (value)
            {
                if (!sellingMode)           // TRAIN 모드
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(forest)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
                else                        // SELL 모드
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(blue)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
            }
            else
            {
                // Both unselected branches apply the same sprites and colour, so mode does not
                // matter here.
                if (!sellingMode)           // TRAIN 모드
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else                        // SELL 모드
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
            }

            
        }
    }
    /// <summary>
    /// Reapplies the same mapping as IsSelected from the new mode and the current selection, so the
    /// two setters can be called in either order with the same result; switching mode keeps the
    /// selection flag.
    /// </summary>
    public bool SellingMode 
    { 
        get
        {
            return sellingMode;
        }
        set
        {
            // The setter runs fully even when the value does not change, so assigning the same
            // mode repaints and resets both layers.
            sellingMode = value;

            if (sellingMode)
            {
                if (!isSelected)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(blue)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
            }
            else
            {
                if (!isSelected)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(forest)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
            }



            // Exactly one of the two layers is active: the train layer outside sell mode, the sell
            // layer inside it.
            _layerTrain.SetActive(!value);
            _layerSell.SetActive(value);
        }
    }
}
