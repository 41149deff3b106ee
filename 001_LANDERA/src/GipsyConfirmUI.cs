/*
 * Shows a confirmation popup for one gipsy shop item and reports the player's answer through
 * OnClose. The caller fills the popup with one of the two SetGipsyItem overloads and can set
 * TitleStr and MessageStr. Those calls write the labels, the help box, the option rows and the
 * grade, and SetGipsyItem can also show a 3D hero through SetUnit. The OK and Cancel handlers play
 * a sound and raise OnClose with the matching PopupResult, so closing is left to the listener.
 * Dispose releases the hero model that SetUnit created and clears all OnClose subscribers.
 */
using UnityEngine;

public class GipsyConfirmUI : Popup
{
    public Transform spItemBG;
    public tk2dSprite spriteItem;
    public tk2dTextMesh txtItemName;
    public tk2dTextMesh txtOk;
    public tk2dTextMesh txtTitle;
    public tk2dTextMesh txtMessage;
    public tk2dTextMesh txtCost;
    public tk2dSprite spriteCostType;
    public Transform _unitParent;

    [SerializeField]
    private tk2dSlicedSprite _helpLayer;
    [SerializeField]
    private tk2dTextMesh _helpText;

    [SerializeField]
    private GameObject _optionLayer;
    [SerializeField]
    private tk2dTextMesh _option1Title;
    [SerializeField]
    private tk2dTextMesh _option1Desc;
    [SerializeField]
    private tk2dTextMesh _option2Title;
    [SerializeField]
    private tk2dTextMesh _option2Desc;
    [SerializeField]
    private tk2dTextBoxStyleData _weaponTextData;
    [SerializeField]
    private tk2dTextBoxStyleData _breadTextData;
    
    /// <summary>
    /// Hero model created on the first SetUnit call, reused by later calls and disposed in Dispose.
    /// </summary>
    private VillageUnit _unit;

    private string titleStr;
    private string messageStr;
    private string costStr;

    [SerializeField]
    private GameObject _gradeLayer;
    [SerializeField]
    private tk2dTextMesh _grade;

	/// <summary>
	/// Raised with OK or CANCEL by the button handlers; with no subscriber, a click only plays its
	/// sound.
	/// </summary>
	public event PopupResultDelegate OnClose;
   
    public override void Init()
    {
    }

    void btn_ok_OnClickHandler()
    {
        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);

		if (OnClose != null) { OnClose(this, PopupResult.OK); }
    }

    void btn_cancel_OnClickHandler()
    {
        AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);
		if (OnClose != null) { OnClose(this, PopupResult.CANCEL); }
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Holds the item last passed to either SetGipsyItem overload.
    /// </summary>
    private GipsyShopData.GipsyItem Data
    {
        get;
        set;
    }

    public string TitleStr
    {
        get
        {
            return titleStr;
        }
        set
        {
            titleStr = value;
            // Commit pushes the new string into the mesh right away, so the title changes as soon
            // as the property is set.
            txtTitle.text = TitleStr;
            txtTitle.Commit();
        }
    }

    public string MessageStr
    {
        get
        {
            return messageStr;
        }
        set
        {
            messageStr = value;
            txtMessage.text = MessageStr;
            txtMessage.Commit();
        }
    }

    public string CostStr
    {
        get
        {
            return costStr;
        }
        set
        {
            costStr = value;
            txtCost.text = costStr;
            txtCost.Commit();
            // Places the currency icon 25 units left of the text's estimated left edge. Example:
            // text at x 0 with bounds center 10 and extents 40 has its left edge at -30, so the
            // icon goes to -55.
            Bounds bound = txtCost.GetEstimatedMeshBoundsForString(txtCost.text);
            spriteCostType.transform.SetLocalX(txtCost.transform.localPosition.x - bound.extents.x + bound.center.x - 25);
            
        }
    }


    /// <summary>
    /// Builds the hero model once under _unitParent at the origin, with no weapon; later calls only
    /// swap its character definition.
    /// </summary>
    public void SetUnit(BattleCharacterDefinition character)
    {
        if (_unit == null)
        {
            _unit = VillageUnit.New(character,
                                    (BattleWeaponDefinition)null,
                                    _unitParent,
                                    Vector3.zero,
                                    null);
        }
        else
        {
            _unit.CharDefinition = character;
        }

        // Plays the unit's bye animation; the callback given to Play pauses the unit's movement so
        // it stays in place.
        _unit.Fbx.Play(_unit.GetByeAnimation(), new ObjectDelegate(
            (object o) =>
            {
                _unit.PauseMove();
            }), null, true);
    }

    public void SetGipsyItem(GipsyShopData.GipsyItem data, tk2dSpriteCollectionData collection, int spriteId)
    {
        Data = data;

        // The "0,0" format adds group separators and keeps at least two digits: 1500 gives "1,500"
        // and 5 gives "05".
        CostStr = string.Format("{0:0,0}", data.Cost);
        txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Name);
        if (string.IsNullOrEmpty(data.HelpText) == false)
        {
            _helpText.text = TextLocaleDefinition.GetCurrentLocaleText(data.HelpText);
            // Commit runs before LineCount is read, so the count reflects the new text.
            _helpText.Commit();
            
            if (_helpText.LineCount > 0)
            {
                // Sizes the help box at 9 units per line plus one spare line: 3 lines give a
                // height of 36, and no lines give 9.
                _helpLayer.dimensions = new Vector2(_helpLayer.dimensions.x, 9 * (_helpText.LineCount + 1));    
            }
            else
            {
                _helpLayer.dimensions = new Vector2(_helpLayer.dimensions.x, 9);    
            }
            
        }
        else
        {
            _helpLayer.gameObject.SetActive(false);
        }

        switch (data.RewardType)
        {
            case GipsyShopData.GipsyItem.EREWARD_TYPE.BREAD:
                // Bread gets its sprite scaled three times and the option rows for train points
                // and crit rate.
                spriteItem.scale = new Vector3(3, 3, 1);
                spriteItem.SetSprite(collection, spriteId);
                _optionLayer.SetActive(true);
                spItemBG.SetLocalX(-100);

                BreadDefinition breadDef = LocalDatabase.Shared.GetDefinition<BreadDefinition>(data.RewardTarget);
                _option1Title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_TRAIN_POINT");
                _option2Title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_CRIT_RATE");

                _option1Desc.text = breadDef.trainpoint.ToString();
                // critprob is a fraction, so 0.15 is shown as "15%".
                _option2Desc.text = string.Format("{0}%", breadDef.critprob * 100);

                _unitParent.gameObject.SetActive(false);

                _gradeLayer.SetActive(true);
                _grade.text = breadDef.grade.ToString();
                break;
            case GipsyShopData.GipsyItem.EREWARD_TYPE.HERO:
                // Heroes are shown as the animated 3D unit instead of a sprite, so the item
                // background and option rows are hidden.
                _unitParent.gameObject.SetActive(true);
                _optionLayer.SetActive(false);
                spItemBG.gameObject.SetActive(false);

                BattleCharacterDefinition character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(data.RewardTarget);
                SetUnit(character);
                _gradeLayer.SetActive(true);
                _grade.text = character.grade.ToString();
                break;
            default:
                // Any other reward type shows only the plain sprite, with no grade, options or
                // unit.
                _gradeLayer.SetActive(false);
                _optionLayer.SetActive(false);
                spriteItem.SetSprite(collection, spriteId);
                _unitParent.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// The icon comes from the weapon definition passed in, but the stats and grade come from the
    /// definition found by data.RewardTarget.
    /// </summary>
    public void SetGipsyItem(GipsyShopData.GipsyItem data, BattleWeaponDefinition def)
    {
        Data = data;

        CostStr = string.Format("{0:0,0}", data.Cost);
        txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Name);
        if (string.IsNullOrEmpty(data.HelpText) == false)
        {
            _helpText.text = TextLocaleDefinition.GetCurrentLocaleText(data.HelpText);
            _helpText.Commit();

            if (_helpText.LineCount > 0)
            {
                _helpLayer.dimensions = new Vector2(_helpLayer.dimensions.x, 9 * (_helpText.LineCount + 1));
            }
            else
            {
                _helpLayer.dimensions = new Vector2(_helpLayer.dimensions.x, 9);
            }

        }
        else
        {
            _helpLayer.gameObject.SetActive(false);
        }
        EtcUtils.SetWeapon(spriteItem, def, spriteItem.transform.localPosition);
        _optionLayer.SetActive(true);
        spItemBG.SetLocalX(-100);

        BattleWeaponDefinition weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(data.RewardTarget);
        _option1Title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_EQUIP_ATK");
        _option2Title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_EQUIP_ATKSPD");
        // F0 rounds attack to a whole number (123.6 gives "124"); F1 keeps one decimal for attacks
        // per second (0.84 gives "0.8").
        _option1Desc.text = string.Format("{0:F0}", weaponDef.attackDamage);
        _option2Desc.text = string.Format("{0:F1}", weaponDef.attackCountPerSec);
        _unitParent.gameObject.SetActive(false);
        _gradeLayer.SetActive(true);
        _grade.text = weaponDef.grade.ToString();
    }


    public override void Dispose()
    {
        // Base cleanup runs first; then the hero model is released and subscribers are dropped so
        // the popup keeps no listeners.
        base.Dispose();

        if (_unit != null) _unit.Dispose();

        OnClose = null;
    }
}
