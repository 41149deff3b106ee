/*
 * Confirms changing one option slot of a weapon to a chosen type for a point or jewel price. Set
 * stores the opening OptionSelectUI, goods, weapon, slot and new type, then draws the before and
 * after types and the cost. BtnConfirm checks the cost, sends the request, and on success updates
 * the local weapon, shows a result popup and calls back OptionSelectUI.HandleResponse when that
 * popup closes.
 */
using System.Collections;
using UnityEngine;


public class OptionSelectConfirmUI : Popup
{
    [SerializeField] private tk2dTextMesh _txtName;
    [SerializeField] private tk2dSprite _sprWeapon;
    [SerializeField] private StarSetting _star;
    [SerializeField] private tk2dTextMesh _txtBefore;
    [SerializeField] private tk2dTextMesh _txtAfter;
    [SerializeField] private tk2dSprite _sprCostType;
    [SerializeField] private tk2dTextMesh _txtCost;

    [SerializeField] private tk2dTextBoxStyleData _style_attack;
    [SerializeField] private tk2dTextBoxStyleData _style_defense;
    [SerializeField] private tk2dTextBoxStyleData _style_utility;
    
    [SerializeField] private tk2dTextBoxStyleData _style_point;
    [SerializeField] private tk2dTextBoxStyleData _style_jewel;

    private OptionSelectUI _popup;

    private ShopCategoryGoods _goodsDef;
    private OwnedWeaponDefinition _weaponDef;
    private int _slotNum;
    private EWEAPON_SLOT_TYPE _selectedType;

    public override void Init()
    {
    }

    /// <summary>
    /// The style references are cleared on exit, after the popup leaves the list.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
        
        _style_attack = null;
        _style_defense = null;
        _style_utility = null;
        _style_point = null;
        _style_jewel = null;
    }

    public void Set(OptionSelectUI popup, ShopCategoryGoods goods, OwnedWeaponDefinition weapon, int slotNum, EWEAPON_SLOT_TYPE selectedType)
    {
        _popup = popup;
        _goodsDef = goods;
        _weaponDef = weapon;
        _slotNum = slotNum;
        _selectedType = selectedType;

        this.SetInfo();
    }

    private void SetInfo()
    {
        _txtName.text = TextLocaleDefinition.GetCurrentLocaleText(_weaponDef.weaponDefinition.name);
        EtcUtils.SetWeapon(_sprWeapon, _weaponDef.weaponDefinition, new Vector3(0f, 0f, -1f));
        _star.SetStar(_weaponDef.weaponDefinition.grade, StarSetting.Anchor.Center);

        // Slot numbers are zero-based: 0 shows Slot1Type, 1 shows Slot2Type, and any other slot
        // leaves the before text blank.
        switch (_slotNum)
        {
            case 0: this.SetTypeText(_txtBefore, _weaponDef.Slot1Type); break;
            case 1: this.SetTypeText(_txtBefore, _weaponDef.Slot2Type); break;
            default: _txtBefore.text = string.Empty; break;
        }
        
        this.SetTypeText(_txtAfter, _selectedType);
        
        // Only POINT and JEWEL change the cost icon and text style; other cost types keep the
        // defaults.
        switch (_goodsDef.CostType)
        {
            case GoodsType.POINT:
                _sprCostType.SetSprite("ui_icon_card_01");
                _txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = _style_point;
                break;
            case GoodsType.JEWEL:
                _sprCostType.SetSprite("ui_icon_crystal_01");
                _txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = _style_jewel;
                break;
        }
        
        _txtCost.text = string.Format("{0}", _goodsDef.CostAmount);
        var bound = _txtCost.GetEstimatedMeshBoundsForString(_txtCost.text);
        // Moves the icon left by the cost text's width from its current position: a text 40 wide
        // shifts it 40 units left.
        _sprCostType.transform.AddLocalX(-bound.size.x);
    }

    /// <summary>
    /// Each known type gets its own text style and localized label; any other type blanks the text
    /// and keeps the previous style.
    /// </summary>
    private void SetTypeText(tk2dTextMesh txt, EWEAPON_SLOT_TYPE type)
    {
        switch (type)
        {
            case EWEAPON_SLOT_TYPE.ATTACK:
                txt.GetComponent<tk2dTextBoxHelper>().StyleData = _style_attack;
                txt.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
                break;
            case EWEAPON_SLOT_TYPE.DEFENSE:
                txt.GetComponent<tk2dTextBoxHelper>().StyleData = _style_defense;
                txt.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
                break;
            case EWEAPON_SLOT_TYPE.UTILITY:
                txt.GetComponent<tk2dTextBoxHelper>().StyleData = _style_utility;
                txt.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
                break;
            default:
                txt.text = string.Empty;
                break;
        }
    }
    
    /// <summary>
    /// POINT and JEWEL costs are checked locally with Exit as the callback, and a failed check
    /// stops here; other cost types skip the check.
    /// </summary>
    private void BtnConfirm()
    {
        switch (_goodsDef.CostType)
        {
            case GoodsType.POINT:
                var point = UserHelper.CheckLocalCost(GoodsType.POINT, _goodsDef.CostAmount, this.Exit);
                if (point == false) return;
                break;
            case GoodsType.JEWEL:
                var jewel = UserHelper.CheckLocalCost(GoodsType.JEWEL, _goodsDef.CostAmount, this.Exit);
                if (jewel == false) return;
                break;
        }

        Hashtable               hash = NetHelper.PlayerIdParam;
        hash["itemid"]      = _goodsDef.Keyname;
        hash["weaponid"]    = _weaponDef.GetDefinitionKeyName();
        hash["slotnum"]     = _slotNum + 1; // 0번부터 들어오기 때문에 +1해서 서버에 1번부터 보낸다.
        hash["slottype"]    = _selectedType.ToString();
        
        var request = NetCommunicator.NewRequest("buy_weapon_converttype_reset", hash, "BUY_WEAPON_CONVERT_TYPE_RESET", null, (res) =>
        {
            // The local weapon's slot is changed only after a successful response, and only for
            // slots 0 and 1, before the result popup shows it.
            if (res.IsSucceed)
            {
                this.Exit();
                
                var result = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI).GetComponent<WeaponGachaGetConfirmUI>();

                switch (_slotNum)
                {
                    case 0: _weaponDef.Slot1Type = _selectedType; break;
                    case 1: _weaponDef.Slot2Type = _selectedType; break;
                }
                
                result.SetOptionSelectResult(_weaponDef);
                
                result.OnClose += (p, r) =>
                {
                    _popup.HandleResponse();
                };
            }
        });
        request.Call();
    }
}
