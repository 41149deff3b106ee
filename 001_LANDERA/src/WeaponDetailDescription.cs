/*
 * Fills a weapon detail panel from one owned weapon. Init stores the definition, then fills in the
 * name, sell cost, attack, speed and owner portrait, then the three remodel slots in order. Each
 * slot step reads that slot's type, enchant ID and value and sets its title style, description
 * text and high/normal markers. Def must be set before either helper runs, so Init is the only
 * valid entry point.
 */
using System;
using UnityEngine;

public class WeaponDetailDescription : MonoBehaviour
{
    [SerializeField] tk2dTextMesh _name;
    [SerializeField] tk2dTextMesh _speed;
    [SerializeField] tk2dTextMesh _attack;
    [SerializeField] tk2dTextMesh _sellCost;
    /// <summary>
    /// Title styles for the three slot kinds, chosen by slot type in SetSlotData.
    /// </summary>
    [SerializeField] tk2dTextBoxStyleData _atkData;
    [SerializeField] tk2dTextBoxStyleData _defkData;
    [SerializeField] tk2dTextBoxStyleData _utlkData;

    [SerializeField] tk2dTextMesh _remodelTitle1;
    [SerializeField] tk2dTextMesh _remodelTitle2;
    [SerializeField] tk2dTextMesh _remodelTitle3;
    [SerializeField] tk2dTextMesh _remodelDesc1;
    [SerializeField] tk2dTextMesh _remodelDesc2;
    [SerializeField] tk2dTextMesh _remodelDesc3;
    /// <summary>
    /// One high/normal marker pair per slot; a filled slot shows one of the two, an empty slot
    /// hides both.
    /// </summary>
    [SerializeField] GameObject _high1;
    [SerializeField] GameObject _normal1;
    [SerializeField] GameObject _high2;
    [SerializeField] GameObject _normal2;
    [SerializeField] GameObject _high3;
    [SerializeField] GameObject _normal3;

    [SerializeField] tk2dClippedSprite _ownerIcon;
    [SerializeField] StarSetting _ownerGrade;

    /// <summary>
    /// Each text setter skips the write when its mesh is not assigned, so these fields may be left
    /// empty in the scene.
    /// </summary>
    string Name
    {
        set
        {
            if (_name != null)
            {
                _name.text = value;
            }
        }
    }

    string Speed
    {
        set
        {
            if (_speed != null)
            {
                _speed.text = value;
            }
        }
    }

    string Attack
    {
        set
        {
            if (_attack != null)
            {
                _attack.text = value;
            }
        }
    }

    string SellCost
    {
        set
        {
            if (_sellCost != null)
            {
                _sellCost.text = value;
            }
        }
    }

    /// <summary>
    /// Set only by Init and read by both helpers, which assume it is not null.
    /// </summary>
    OwnedWeaponDefinition Def
    {
        get;
        set;
    }

    public void Init(OwnedWeaponDefinition def)
    {
        Def = def;
        SetWeaponData();
        SetSlotData(0, ref _remodelTitle1, ref _remodelDesc1, ref _high1, ref _normal1);
        SetSlotData(1, ref _remodelTitle2, ref _remodelDesc2, ref _high2, ref _normal2);
        SetSlotData(2, ref _remodelTitle3, ref _remodelDesc3, ref _high3, ref _normal3);
    }

    /// <summary>
    /// Called from Init to fill in name, price, stats and owner icon.
    /// </summary>
    private void SetWeaponData(){
        // Bait weapons price by grade plus keyname; all other weapons pass null and price by grade
        // alone. N0 adds group separators and drops decimals, so 12500 shows as "12,500".
        Name = TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name);
        if(Def.IsBait()){
            SellCost = String.Format("{0:N0}",WeaponSellCostData.GetSellCost(Def.weaponDefinition.grade, Def.weaponDefinition.keyname));
        }
        else{
            SellCost = String.Format("{0:N0}", WeaponSellCostData.GetSellCost(Def.weaponDefinition.grade, null));
        }
        // Attack is rounded to a whole number and speed keeps one decimal, so 0.8333 attacks per
        // second shows "0.8".
        Attack = String.Format("{0:F0}",Def.weaponDefinition.attackDamage);
        Speed = String.Format("{0:F1}",Def.weaponDefinition.attackCountPerSec);

        // The first owned unit whose weaponKey matches this weapon supplies the portrait and star
        // grade. If no unit holds it, the icon keeps whatever sprite it had before.
        foreach(BattleUnitDefinition i in PlayerInfo.Shared.ownUnits){
            if(i.weaponKey == Def.keyname){
                _ownerIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, i.GetUnitFaceTexture());
                if(_ownerGrade != null){
                    _ownerGrade.SetStar(i.character.grade, StarSetting.Anchor.Center);
                }
                break;
            }
        }
    }

    /// <summary>
    /// index 0 and 1 pick slots 1 and 2, and any other index falls through to slot 3. The four refs
    /// are only read and changed through, never reassigned.
    /// </summary>
    private void SetSlotData(int index, ref tk2dTextMesh title, ref tk2dTextMesh desc, ref GameObject high, ref GameObject normal)
    {
        EWEAPON_SLOT_TYPE type;
        string ID;
        float value;
        if (index == 0)
        {
            type = Def.weaponDefinition.Slot1Type;
            ID = Def.Slot1ID;
            value = (float)Def.Slot1Value;
        }
        else if (index == 1)
        {
            type = Def.weaponDefinition.Slot2Type;
            ID = Def.Slot2ID;
            value = (float)Def.Slot2Value;
        }
        else
        {
            type = Def.weaponDefinition.Slot3Type;
            ID = Def.Slot3ID;
            value = (float)Def.Slot3Value;
        }

        // A type outside the three listed cases keeps the title's current style but still gets its
        // text and markers.
        if (type != EWEAPON_SLOT_TYPE.NONE)
        {
            switch (type)
            {
                case EWEAPON_SLOT_TYPE.ATTACK:
                    title.GetComponent<tk2dTextBoxHelper>().StyleData = _atkData;
                    break;
                case EWEAPON_SLOT_TYPE.DEFENSE:
                    title.GetComponent<tk2dTextBoxHelper>().StyleData = _defkData;
                    break;
                case EWEAPON_SLOT_TYPE.UTILITY:
                    title.GetComponent<tk2dTextBoxHelper>().StyleData = _utlkData;
                    break;
            }

            // IsCriticalValue picks which of the two markers is visible.
            bool isCritical = Def.IsCriticalValue(index);
            high.SetActive(isCritical);
            normal.SetActive(!isCritical);

            title.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
            // A slot with a type but no enchant ID yet shows the not-yet-converted text instead of
            // a value.
            if(String.IsNullOrEmpty(ID) == false ){
                WeaponEnchantDefinition enchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(ID);
                // Ratio targets are stored as fractions and shown as percentages: a value of 0.15
                // with a RATIO target is formatted as 15. Other targets pass the value unchanged.
                var applyRatio = enchantDef.convertTarget.ToString().Contains("RATIO") ? 100 : 1;

                // The localized dspFormat string holds the {0} placeholder that receives the
                // scaled value.
                desc.text = String.Format(TextLocaleDefinition.GetCurrentLocaleText(enchantDef.dspFormat), value * applyRatio);
            }
            else{
                desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
            }
        }
        else
        {
            // Empty slots 2 and 3 show their own requirement text; an empty slot 1 keeps its
            // previous description and only clears its title and markers.
            if(index == 1){
                desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3");
            }
            else if(index == 2){
                desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_5");
            }
            title.text = string.Empty;
            high.SetActive(false);
            normal.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        // Destroys the owner icon component at once and drops the reference along with the panel.
        DestroyImmediate(_ownerIcon);
        _ownerIcon = null;
    }
}
