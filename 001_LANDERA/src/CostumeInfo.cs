/*
 * Shows one owned costume as a list cell of CostumeManageUI: name, face, class, sell price, new
 * mark, lock state and its bonus stats in a two-row or three-row layout. SetCostumeInfo fills the
 * cell and then copies the owner's mode. The Mode setter switches between the lock layer and the
 * sell price and sell-lock layers. IsOn picks the selection highlight that fits the current mode.
 * Clicks, unclicks and lock presses go to the owner along with the definition, and Refresh reloads
 * lock state only for the matching costume.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CostumeInfo : MonoBehaviour
{
    public enum COSTUME_INFO_MODE
    {
        NORMAL,
        SELL
    }
    
    [SerializeField] private GameObject _sprNew;
    [SerializeField] private tk2dTextMesh _txtName;
    [SerializeField] private tk2dClippedSprite _sprFace;
    [SerializeField] private tk2dSprite _sprClass;
    [SerializeField] private tk2dSprite _sprLock;
    [SerializeField] private tk2dTextMesh _txtLock;
    [SerializeField] private tk2dTextMesh _txtSellPrice;
    [SerializeField] private GameObject _normalLayer;
    [SerializeField] private GameObject _selectLayer;
    [SerializeField] private GameObject _sellSelectLayer;
    [SerializeField] private GameObject _lockLayer;
    [SerializeField] private GameObject _sellAmountLayer;
    [SerializeField] private GameObject _sellLockLayer;
    [SerializeField] private GameObject _statLayer2;
    [SerializeField] private GameObject _statLayer3;
    [SerializeField] private tk2dTextMesh[] _stat02_Texts;
    [SerializeField] private tk2dTextMesh[] _stat03_Texts;
    [SerializeField] private tk2dTextMesh[] _stat02_Values;
    [SerializeField] private tk2dTextMesh[] _stat03_Values;
    private OwnedCostumeDefinition _definition;
    private CostumeManageUI _owner;
    /// <summary>
    /// Holds the costume ID that Refresh matches against. ClearData resets it to null.
    /// </summary>
    public string DefinitionKey { get; set; }
    public OwnedCostumeDefinition Definition
    {
        get
        {
            return _definition;
        }
    }
    private COSTUME_INFO_MODE _mode;
    public COSTUME_INFO_MODE Mode
    {
        get
        {
            return _mode;
        }
        set
        {
            // SELL reads _definition.SellLock, so a definition must already be set.
            _mode = value;
            switch (_mode)
            {
            case COSTUME_INFO_MODE.NORMAL:
                _lockLayer.SetActive(true);
                _sellAmountLayer.SetActive(false);
                _sellLockLayer.SetActive(false);
                break;
                
            case COSTUME_INFO_MODE.SELL:
                _lockLayer.SetActive(false);
                _sellAmountLayer.SetActive(true);
                _sellLockLayer.SetActive(_definition.SellLock);
                break;
            }
        }
    }
    
    private bool isOn;
    public bool IsOn
    {
        get
        {
            return isOn;
        }
        set
        {
            isOn = value;
            // Applies the layers for the current Mode only. After a mode change, IsOn must be set
            // again for the highlight to match.
            switch (Mode)
            {
            case COSTUME_INFO_MODE.NORMAL:
                _normalLayer.SetActive(!isOn);
                _selectLayer.SetActive(isOn);
                _sellSelectLayer.SetActive(false);
                break;
                
            case COSTUME_INFO_MODE.SELL:
                _normalLayer.SetActive(!isOn);
                _selectLayer.SetActive(false);
                _sellSelectLayer.SetActive(isOn);
                break;
            }
        }
    }
    
    public void SetCostumeInfo(CostumeManageUI owner, OwnedCostumeDefinition def)
    {
        _owner = owner;
        _definition = def;
        DefinitionKey = def.ID;
        _txtName.text = TextLocaleDefinition.GetCurrentLocaleText(def.Definition.CostumeName);
        _sprFace.SetSprite(def.Definition.FaceTexture);
        DashExtension.ChangeClassLabelByClass(_sprClass, def.Definition.classType);
        _txtSellPrice.text = def.Definition.SellPrice.ToString();
        
        // The new mark comes from LocalNewController, keyed by costume ID.
        SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.Costume, def.ID));
        SetLock(def.SellLock);
        SetStat();
        
        // Set last because the SELL branch of the setter reads the _definition assigned above.
        Mode = owner.Mode;
    }
    
    public void ClearData()
    {
        _definition = null;
        DefinitionKey = null;
    }
    
    public void Refresh(OwnedCostumeDefinition def)
    {
        // Other cells return here. The matching cell reloads the costume from LocalDatabase
        // instead of using the passed object.
        if (def.ID != DefinitionKey)
            return;
        _definition = LocalDatabase.Shared.GetDefinition<OwnedCostumeDefinition>(DefinitionKey);
        SetLock(_definition.SellLock);
    }
    
    private void SetStat()
    {
        // Tables with 0 to 2 entries use the two-row layout, and 3 or more use the three-row one.
        // Entries beyond the row count are dropped. With 4 stats and 3 rows, the first three in
        // dictionary order are shown.
        if (_definition.Definition.AddstatTable.Count <= 2)
        {
            _statLayer2.SetActive(true);
            _statLayer3.SetActive(false);
            
            // Reset every row to a dash, so rows without a stat still read "-". Each value array
            // must be at least as long as its text array.
            for (int i = 0; i < _stat02_Texts.Length; i++)
            {
                _stat02_Texts[i].text = "-";
                _stat02_Values[i].text = "-";
            }
            
            int cnt = 0;
            foreach (KeyValuePair<AddStatType, float> kv in _definition.Definition.AddstatTable)
            {
                if (cnt >= _stat02_Texts.Length) break;
                
                // The text is a locale key turned into display text. Unknown types pass "-" as the
                // key.
                _stat02_Texts[cnt].text = TextLocaleDefinition.GetCurrentLocaleText(GetStatText(kv.Key));
                _stat02_Values[cnt].text = GetStatValue(kv.Key, kv.Value);
                
                cnt++;
            }
        }
        else
        {
            _statLayer2.SetActive(false);
            _statLayer3.SetActive(true);
            
            for (int i = 0; i < _stat03_Texts.Length; i++)
            {
                _stat03_Texts[i].text = "-";
                _stat03_Values[i].text = "-";
            }
            
            int cnt = 0;
            foreach (KeyValuePair<AddStatType, float> kv in _definition.Definition.AddstatTable)
            {
                if (cnt >= _stat03_Texts.Length) break;
                
                _stat03_Texts[cnt].text = TextLocaleDefinition.GetCurrentLocaleText(GetStatText(kv.Key));
                _stat03_Values[cnt].text = GetStatValue(kv.Key, kv.Value);
                cnt++;
            }
        }
    }
    
    /// <summary>
    /// Maps a stat type to its locale key, and any other type to "-".
    /// </summary>
    private string GetStatText(AddStatType type)
    {
        switch (type)
        {
        case AddStatType.ATTACKPOWER:
            return "TEXT_CHA_ATK";
            
        case AddStatType.HP:
            return "TEXT_CHA_HP";
            
        case AddStatType.ARMOR:
            return "TEXT_CHA_DEF";
            
        case AddStatType.RESISTANCE:
            return "TEXT_CHA_RST";
            
        case AddStatType.CRITICALCHANCE:
            return "TEXT_CHA_CRIT";
            
        case AddStatType.CRITICALDAMAGE:
            return "TEXT_CHA_CRIT_DMG";
            
        case AddStatType.ACCURACY:
            return "TEXT_CHA_ACC";
            
        case AddStatType.DODGE:
            return "TEXT_CHA_DODGE";
            
        case AddStatType.ALL:
            return "TEXT_ADDSTAT_TYPE_ALL_STAT";
        
        default:
            return "-";
        }
    }
    
    private string GetStatValue(AddStatType type, float value)
    {
        switch (type)
        {
        case AddStatType.ATTACKPOWER:
        case AddStatType.HP:
        case AddStatType.ARMOR:
        case AddStatType.RESISTANCE:
            // Flat stats are truncated to whole numbers, so 12.7 shows as "12".
            return string.Format("{0}", (int)value);
            
        case AddStatType.CRITICALCHANCE:
        case AddStatType.CRITICALDAMAGE:
        case AddStatType.ACCURACY:
        case AddStatType.DODGE:
        case AddStatType.ALL:
            // These are stored as fractions and shown as truncated percentages, so 0.155 becomes
            // 15.5 and shows as "15%".
            return string.Format("{0}%", (int)(value * 100));
        
        default:
            return "-";
        }
    }
    
    public void SetLock(bool isLock)
    {
        // Locked shows the unclick sprite and "ON", and unlocked shows the click sprite and "OFF".
        _sprLock.SetSprite(isLock ? "ui_btn_party_lock_01_unclick" : "ui_btn_party_lock_01_click");
        _txtLock.text = isLock ? "ON" : "OFF";  
    }
    
    public void SetNew(bool isNew)
    {
        _sprNew.gameObject.SetActive(isNew);
    }
    
    private void OnClick()
    {
        // In normal mode every click is forwarded. In sell mode only costumes without a sell lock
        // are forwarded, so locked ones cannot be picked for sale.
        if (Mode == COSTUME_INFO_MODE.NORMAL
            || this.Definition.SellLock == false)
            _owner.OnClickCostumeInfo(_definition, this);
    }
    
    private void OnUnclick()
    {
        // Forwarded in both modes, with no sell-lock check.
        _owner.OnUnclickCostumeInfo(_definition);
    }
    
    private void OnLock()
    {
        _owner.OnLockCostumeInfo(_definition); 
    }
}
