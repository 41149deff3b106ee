/*
 * Cells of the hero list on the party management screen, with PartyLayoutContainer holding one
 * row's items and its index. Each PartyLayoutItem shows either a hero, set up by Init, or an
 * inventory-extension slot, set up by InitInvenExtension. Refresh reloads the hero's definition
 * from LocalDatabase by key and redraws its lock, badges, stars, class label, level, portrait and
 * training step. Clicks go to the owning PartyManageUIManager according to its mode. In sell mode
 * the toggle adds the hero to or removes it from the owner's honor total.
 */
using UnityEngine;

public class PartyLayoutContainer : MonoBehaviour
{
	public int Index
	{
		get { return _index; }
		set { _index = value; }
	}
	
	public const float _PARTY_LAYOUT_ITEM_HEIGHT = 135.0f;
	private int _index = 0;
	public PartyLayoutItem[] _items = null;
}

public class PartyLayoutItem : MonoBehaviour
{
    public PartyManageUIManager Owner;
    private BattleUnitDefinition _unitDefinition;

    public GameObject goHeroLayer;
    public GameObject goInvenExtensionLayer;
    [SerializeField]
    private InvenExtension _invenEx;

    public GameObject goUpdateLabel;
    public GameObject goNewLabel;

    //refresh components
    public StarSetting star;
    public tk2dSprite classLabel;
    public UnitLevelSetting unitLevel;
    public tk2dTextMesh txtUnitTrainingStep;
    public tk2dClippedSprite unitPortrait;

    private bool marked = false;
    public BattleUnitDefinition UnitDefinition
    {
        get { return _unitDefinition; }
        set { _unitDefinition = value; }
    }

    /// <summary>
    /// Swaps the normal and selected button objects only when the value actually changes.
    /// </summary>
    public bool Marked
    {
        get { return marked; }
        set
        {
            if (marked != value)
            {
                marked = value;

                if (marked)
                {
                    _btnNormal.SetActive(false);
                    _btnSelected.SetActive(true);
                }
                else
                {
                    _btnNormal.SetActive(true);
                    _btnSelected.SetActive(false);
                }
            }
        }
    }

    [SerializeField]
    private GameObject _btnNormal;
    [SerializeField]
    private GameObject _btnSelected;
    [SerializeField]
    private GameObject _legendLayer;
    [SerializeField]
    private GameObject _leaderLabel;
    [SerializeField]
    private GameObject _maxLevelLabel;

    private GameObject upgradableLabel;
    private bool isUpgradable;
    /// <summary>
    /// Setting true destroys any existing label and instantiates a fresh one parented to the cell,
    /// so at most one exists. Setting false just removes it.
    /// </summary>
    public bool IsUpgradable
    {
        get { return isUpgradable; }
        set
        {
            if (value == true)
            {
                if (upgradableLabel != null)
                {
                    DestroyImmediate(upgradableLabel);
                    upgradableLabel = null;
                }

                upgradableLabel = (GameObject)Instantiate(Resources.Load("UI/Party/UnitUpgradableLabel"),
                                  transform.position, transform.rotation);
                upgradableLabel.transform.parent = transform;
            }
            else
            {
                if (upgradableLabel != null)
                {
                    DestroyImmediate(upgradableLabel);
                    upgradableLabel = null;
                }
            }
            isUpgradable = value;
        }
    }

    [SerializeField]
    private GameObject sellMode;
    public tk2dUIToggleControl sellToggle;
    private bool isSellMode;
    /// <summary>
    /// RefreshLabel depends on this flag, so it reruns after every assignment.
    /// </summary>
    public bool IsSellMode
    {
        get { return isSellMode; }
        set
        {
            sellMode.SetActive(value);
            isSellMode = value;
            RefreshLabel();
        }
    }

    [SerializeField]
    private GameObject lockObj;
    private bool isLock;
    public bool IsLock
    {
        get { return isLock; }
        set
        {
            lockObj.SetActive(value);
            isLock = value;
        }
    }

    /// <summary>
    /// Write-only; it shows or hides the leader label.
    /// </summary>
    public bool IsMascot
    {
        set { _leaderLabel.SetActive(value); }
    }

    public void OnDestroy()
    {
        unitPortrait = null;
        Owner = null;
        _stf = null;
    }

    /// <summary>
    /// Null definitions and heroes still marked new return false. Otherwise the badge shows when a
    /// skill or weapon can be updated or the hero can be upgraded.
    /// </summary>
    bool IsAttention()
    {
        if (UnitDefinition == null || LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, UnitDefinition.key))
        {
            return false;
        }
        return UserHelper.HasUpdateableSkill(UnitDefinition) || UserHelper.HasUpdateableWeapon(UnitDefinition) || PlayerInfo.Shared.CheckUpgradable(UnitDefinition);
    }

    /// <summary>
    /// Replaces the stored definition with the database copy for the same key, so changes such as
    /// lock, level or weapon are picked up. A cell with no definition is left untouched.
    /// </summary>
    public void Refresh()
    {
        if (UnitDefinition == null)
        {
            return;
        }

        UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(UnitDefinition.key);
        // The lock shows for sell-locked heroes and for the mascot.
        IsLock = UnitDefinition.sellLock || PlayerInfo.Shared.MascotUnitID == UnitDefinition.key;
        IsUpgradable = PlayerInfo.Shared.CheckUpgradable(UnitDefinition);

        RefreshLabel();
        star.SetStar(UnitDefinition.character.grade, StarSetting.Anchor.Center);
        goUpdateLabel.SetActive(IsAttention());
        unitPortrait.SetSprite(UnitDefinition.GetUnitFaceTexture());

        // 레전더리 무기 레벨 만렙인 경우만 레전더리 라벨 강조
        if (UnitDefinition.character.grade == 6 && (UnitDefinition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || UnitDefinition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED) && UnitDefinition.Weapon.grade == 6)
            classLabel.ChangeClassLabelByClassGlowed(UnitDefinition.character.battleClass.unitClassType);
        else
            classLabel.ChangeClassLabelByClass(UnitDefinition.character.battleClass.unitClassType);

        unitLevel.SetLevel(UnitDefinition.PlayerUnitExData.level, UnitDefinition.PlayerUnitExData.maxLevel, false, string.Empty);
        _legendLayer.SetActive(UnitDefinition.character.unitRarityType == UnitRarityType.DESTINY);
        goNewLabel.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, UnitDefinition.key));

        if (UnitDefinition.trainingStep == 0)
        {
            // Step 0 shows nothing, the maximum step shows +MAX and other steps show, for example,
            // +2.
            txtUnitTrainingStep.text = string.Empty;
        }
        else if (UnitDefinition.trainingStep == UnitDefinition.maxTrainingStep)
        {
            txtUnitTrainingStep.text = "+MAX";
        }
        else
        {
            txtUnitTrainingStep.text = string.Format("+{0}", UnitDefinition.trainingStep);
        }
    }

    /// <summary>
    /// Switches the cell to hero mode and clears the extension callback, so a cell previously used
    /// as an extension slot no longer notifies the owner. The portrait gets frame 0 of the face
    /// collection until Refresh sets the hero's face, and sell mode and its toggle are turned off
    /// first.
    /// </summary>
    public void Init(PartyManageUIManager owner, BattleUnitDefinition definition)
    {
        goHeroLayer.SetActive(true);
        goInvenExtensionLayer.SetActive(false);
        _invenEx.OnCompleteExtension = null;

        Owner = owner;
        unitPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, 0);

        UnitDefinition = definition;
        IsSellMode = false;
        sellToggle.IsOn = false;

        Refresh();
    }

    // 리더, 컬렉션 라벨
    void RefreshLabel()
    {
        // With no definition, both the leader and max-level labels are hidden.
        if (UnitDefinition == null)
        {
            IsMascot = false;
            _maxLevelLabel.SetActive(false);
            return;
        }
        
        // In sell mode the leader label is hidden, and the max-level label shows when the player's
        // GROWTH_HERO tracking contains this hero's character key. Outside sell mode the leader
        // label follows the mascot id and the max-level label is hidden.
        if(IsSellMode)
        {
            IsMascot = false;
            if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) && PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(UnitDefinition.characterKey))
            {
                _maxLevelLabel.SetActive(true);
            }
            else
            {
                _maxLevelLabel.SetActive(false);
            }
        }
        else
        {
            IsMascot = UnitDefinition.key == PlayerInfo.Shared.MascotUnitID;
            _maxLevelLabel.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the cell to the extension slot and has the owner's SetUnitCount run when the
    /// extension completes.
    /// </summary>
    public void InitInvenExtension(PartyManageUIManager owner)
    {
        goHeroLayer.SetActive(false);
        goInvenExtensionLayer.SetActive(true);
        _invenEx.OnCompleteExtension = owner.SetUnitCount;
    }

    /// <summary>
    /// Marks the hero as seen before acting. This hides the new label and can reveal the attention
    /// badge, since IsAttention is false for new heroes. Default mode opens the hero's details and
    /// Leader mode offers this cell as the mascot; other modes only clear the new state.
    /// </summary>
    void OnClick()
    {
        LocalNewController.Shared.AddOldList(LocalNewController.NewType.Unit, UnitDefinition.key);
        Owner.UpdateNew();
        goNewLabel.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, UnitDefinition.key));
        goUpdateLabel.SetActive(IsAttention());

        switch (Owner.Mode)
        {
            case PartyManageUIManager.EPROCCESS_MODE.Default:
                {
                    Owner.OnDetailBtnClick(_unitDefinition);
                }
                break;

            case PartyManageUIManager.EPROCCESS_MODE.Leader:
                {
                    Owner.OnSelectMascot(this);
                }
                break;
        }
    }

    /// <summary>
    /// Reads the sell toggle: on adds the hero's honor to the owner's total and off subtracts it.
    /// Outside sell mode it does nothing.
    /// </summary>
    public void SellClick()
    {
        if (IsSellMode)
        {
            if (sellToggle.IsOn)
            {
                Owner.AddHonorAmount(UnitDefinition);
            }
            else
            {
                Owner.SubHonorAmount(UnitDefinition);
            }
        }
    }

    #region tutorial
    [SerializeField]
    private SimpleTargetFinder _stf;

    /// <summary>
    /// Each tutorial finder registers this cell with _stf and returns true only when the cell holds
    /// a hero meeting its condition. Empty cells return false.
    /// </summary>
    public bool FindTutorialTarget_Grade3()
    {
        if (UnitDefinition != null && UnitDefinition.character.grade == 3)
        {
            _stf.Add();
            return true;
        }
        return false;
    }

    public bool FindTutorialCharacter(string characterKey)
    {
        if (UnitDefinition != null && UnitDefinition.character.keyname == characterKey)
        {
            _stf.Add();
            return true;
        }
        return false;
    }

    public bool FindTutorialBattleUnit(string key)
    {
        if (UnitDefinition != null && UnitDefinition.key == key)
        {
            _stf.Add();
            return true;
        }
        return false;
    }

    public bool FindTutorialFruitUnit()
    {
        // Matches heroes at or above both the grade and the level that GlobalSettingData sets for
        // unlocking added stats.
        if (UnitDefinition != null && UnitDefinition.character.grade >= GlobalSettingData.Shared.AddStatUnlockGrade && UnitDefinition.PlayerUnitExData.level >= GlobalSettingData.Shared.AddStatUnlockLevel)
        {
            _stf.Add();
            return true;
        }
        return false;
    }

    #endregion
}
