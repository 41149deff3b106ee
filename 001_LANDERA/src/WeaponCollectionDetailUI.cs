/*
 * Popup showing one weapon's collection details: name, sprite, grade stars, class, attack stats,
 * the hero who can equip it, its upgrade target, and its convert slots or bait info. Set fills all
 * of these from a BattleWeaponDefinition. When given a list, Set also enables a navigator whose
 * left and right buttons call OnBtnClick, which re-runs Set for the navigator's current index.
 * Exit raises OnExit before removing the popup. The help handler opens a legendary or an ordinary
 * earn-help popup for the shown weapon.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponCollectionDetailUI : Popup {
    /// <summary>
    /// The weapon currently shown, which the help handler reads.
    /// </summary>
    private BattleWeaponDefinition _weaponDefinition;

    public event VoidDelegate OnExit;

	[SerializeField] WeaponNavigator	navigator;

	[SerializeField] tk2dTextMesh		_txtWeaponName		= null;
	[SerializeField] tk2dSprite			_sprWeapon			= null;
	[SerializeField] StarSetting		_starGauge			= null;

    [SerializeField] GameObject         _goEquipableUnitLayer = null;
    [SerializeField] tk2dClippedSprite  _csprEquipableUnitPortrait = null;
	[SerializeField] MovingText			_txtEquipable		= null;

	[SerializeField] tk2dTextMesh		_txtClass			= null;
	[SerializeField] tk2dTextMesh		_txtAttackValue		= null;
	[SerializeField] tk2dTextMesh		_txtAttackSpeed		= null;
	[SerializeField] tk2dTextMesh		_txtBtnHowToGet		= null;

	[SerializeField] tk2dSprite			_sprCurrPortrait		= null;
	[SerializeField] tk2dTextMesh		_txtCurrPortraitStarCnt	= null;
	[SerializeField] tk2dSprite			_sprNextPortrait		= null;
	[SerializeField] tk2dTextMesh		_txtNextPortraitStarCnt	= null;
    [SerializeField] GameObject         _goNextPortraitParent   ;
    [SerializeField] GameObject         _goNextPortraitX        = null;

	[SerializeField] tk2dTextMesh		_txtSlotOption		= null;
	[SerializeField] WeaponSlot[]		_weaponSlots		= null;
	[SerializeField] tk2dTextMesh[]		_txtWeaponSlotsDefault = null;

    /// <summary>
    /// The navigator starts hidden, and Set shows it only when a list is passed.
    /// </summary>
    public override void Init()
    {
        navigator.gameObject.SetActive(false);
    }

    public override void Exit()
    {
        if (OnExit != null)
            OnExit();

        PopupUIManager.Shared.ListPop(this, true);
    }

	/// <summary>
	/// Advances the scroll of the equipable hero text each frame, so _txtEquipable must be
	/// assigned.
	/// </summary>
	public void Update()
	{
		_txtEquipable.AdvanceTime(Time.deltaTime);
	}

    /// <summary>
    /// Kept from the last Set call that passed a list. Later calls without a list use it to sync
    /// the navigator index.
    /// </summary>
    List<BattleWeaponDefinition> navigateBattleWepDefList;
	/// <summary>
	/// There are three cases. A new list reinitializes the navigator at currIdx and hooks both
	/// buttons. With no new list but a kept one, the navigator moves to this weapon's index, or -1
	/// if the weapon is absent. With neither, the navigator is hidden.
	/// </summary>
	public void Set(BattleWeaponDefinition weaponDefinition, List<BattleWeaponDefinition> charDefList = null, int currIdx = -1)
	{
        _weaponDefinition = weaponDefinition;

        if (charDefList != null)
        {
            navigator.gameObject.SetActive(true);
            navigateBattleWepDefList = charDefList;
            navigator.Init(charDefList, currIdx);
            navigator.OnLeftBtnClick = OnBtnClick;
            navigator.OnRightBtnClick = OnBtnClick;
        }
        else if (navigateBattleWepDefList != null)
        {
            navigator.CurrIdx = navigateBattleWepDefList.IndexOf(weaponDefinition);
        }
        else
        {
            navigator.gameObject.SetActive(false);
        }

        // The equip layer shows only for weapons that have required heroes. The portrait changes
        // only when LeastReqHeroKey is set, and otherwise keeps its previous sprite.
        if (weaponDefinition.ReqHero.Count > 0)
        {
            _goEquipableUnitLayer.SetActive(true);

            if (!string.IsNullOrEmpty(weaponDefinition.LeastReqHeroKey))
            {
                // charDef is used without a null check, so the key must exist in LocalDatabase.
                BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(weaponDefinition.LeastReqHeroKey);

                _csprEquipableUnitPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, charDef.FaceImageResourceName);
            }

            _txtEquipable.Text = TextLocaleDefinition.GetCurrentLocaleText(WeaponOptionDefinition.GetFromWeaponKey(weaponDefinition.GetDefinitionKeyName()).ReqHeroName);
        }
        else
        {
            _goEquipableUnitLayer.SetActive(false);
        }

        _txtWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText(_weaponDefinition.name);

		EtcUtils.SetWeapon(_sprWeapon, _weaponDefinition, new Vector3(0.0f, -110.0f, -0.1f));

		_starGauge.SetStar(_weaponDefinition.grade, StarSetting.Anchor.Center);

        _txtClass.text = TextLocaleDefinition.GetCurrentLocaleText(_weaponDefinition.category.name);

		// Attack damage shows no decimals and attack rate shows one, so 123.6 becomes 124 and 1.27
		// becomes 1.3.
		_txtAttackValue.text = string.Format("{0:F0}", _weaponDefinition.attackDamage);
		_txtAttackSpeed.text = string.Format("{0:F1}", _weaponDefinition.attackCountPerSec);

        // Legendary weapons get the forge-specific help button text.
        if (weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY)
            _txtBtnHowToGet.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_FORGE_WEP");
        else
            _txtBtnHowToGet.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_WEP");

		EtcUtils.SetWeapon(_sprCurrPortrait, _weaponDefinition, new Vector3(-1.0f, 0.0f, -0.1f));
		_txtCurrPortraitStarCnt.text = _weaponDefinition.grade.ToString();

        // Antique weapons hide both the next portrait and its X marker. Other weapons show the
        // upgrade target's portrait and grade, or show the X when no target is named.
        if (_weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
        {
            _goNextPortraitParent.SetActive(false);
            _goNextPortraitX.SetActive(false);
        }
        else
        {
            if (!string.IsNullOrEmpty(_weaponDefinition.UpgradeTargetWeapon))
            {
                BattleWeaponDefinition targetWepDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(_weaponDefinition.UpgradeTargetWeapon);

                EtcUtils.SetWeapon(_sprNextPortrait, targetWepDef, new Vector3(-1.0f, 0.0f, -0.1f));
                _txtNextPortraitStarCnt.text = targetWepDef.grade.ToString();
                _goNextPortraitParent.SetActive(true);
                _goNextPortraitX.SetActive(false);
            }
            else
            {
                _goNextPortraitParent.SetActive(false);
                _goNextPortraitX.SetActive(true);
            }
        }

        // Bait weapons use only slot 0, filled by SetBait, and hide the default texts. Other
        // weapons show all three default texts and slots, and the requirement keys for antique
        // weapons differ from the rest.
        if (_weaponDefinition.IsBait())
        {
            _txtSlotOption.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL");
            // Indices 0 to 2 are used directly, so both arrays need at least three entries.
            _txtWeaponSlotsDefault[0].gameObject.SetActive(false);
            _txtWeaponSlotsDefault[1].gameObject.SetActive(false);
            _txtWeaponSlotsDefault[2].gameObject.SetActive(false);

            _weaponSlots[0].SetBait(_weaponDefinition);
            _weaponSlots[1].gameObject.SetActive(false);
            _weaponSlots[2].gameObject.SetActive(false);
        }
        else
        {
            _txtSlotOption.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_OPTION");
            _txtWeaponSlotsDefault[0].gameObject.SetActive(true);
            _txtWeaponSlotsDefault[1].gameObject.SetActive(true);
            _txtWeaponSlotsDefault[2].gameObject.SetActive(true);

            if (_weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
            {
                _txtWeaponSlotsDefault[0].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_4"); // 4강 이상
                _txtWeaponSlotsDefault[1].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_4_2"); // 4강 이상
                _txtWeaponSlotsDefault[2].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_5"); // 5강 이상
            }
            else
            {
                _txtWeaponSlotsDefault[0].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3"); // 3강 이상
                _txtWeaponSlotsDefault[1].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3"); // 3강 이상
                _txtWeaponSlotsDefault[2].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_5"); // 5강 이상
            }
            // Neither branch hides slot 0, so only slots 1 and 2 need re-enabling after a bait
            // weapon was shown.
            _weaponSlots[1].gameObject.SetActive(true);
            _weaponSlots[2].gameObject.SetActive(true);
            for(int i = 0 ; i < _weaponSlots.Length; ++i) _weaponSlots[i].Set(_weaponDefinition, i);
        }
	}

    /// <summary>
    /// Returns the required hero name when the weapon has any required heroes. Otherwise it returns
    /// a class-specific equip text chosen by weapon category, or an empty string for any other
    /// category.
    /// </summary>
    public string GetEquipableText(BattleWeaponDefinition def)
    {
        if (def.ReqHero.Count > 0)
            return TextLocaleDefinition.GetCurrentLocaleText(WeaponOptionDefinition.GetFromWeaponKey(def.GetDefinitionKeyName()).ReqHeroName);
        else if (def.category.categoryType == UnitWeaponCategory.CAT_SWORD )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_WA");
		else if (def.category.categoryType == UnitWeaponCategory.CAT_HAMMER )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_PA");
		else if (def.category.categoryType == UnitWeaponCategory.CAT_GUN )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_HU");
		else if (def.category.categoryType == UnitWeaponCategory.CAT_BOW )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_AR");
		else if (def.category.categoryType == UnitWeaponCategory.CAT_STAFF )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_WI");
		else if (def.category.categoryType == UnitWeaponCategory.CAT_ORB )
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_EQUIP_INFO_PR");

		return string.Empty;
    }

	/// <summary>
	/// Reads _weaponDefinition, so Set must have run before the button is used.
	/// </summary>
	private void tk2dEvent_EarnHelp()
	{
        if (_weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY)
        {
            WeaponLegendEarnHelpUI ui = PopupUIManager.Shared.CreatePopup(PopupType.WeaponLegendEarnHelpUI, true).GetComponent<WeaponLegendEarnHelpUI>();
            ui.Set(_weaponDefinition);
        }
        else
        {
            WeaponEarnHelpUI ui = PopupUIManager.Shared.CreatePopup(PopupType.WeaponEarnHelpUI, true).GetComponent<WeaponEarnHelpUI>();
            ui.Set(_weaponDefinition);
        }
	}

    /// <summary>
    /// Set is called without a list, so it takes the kept-list branch and recomputes CurrIdx with
    /// IndexOf. If the shown weapon's keyname is in the collection's WeaponIDList, that keyname is
    /// passed to AddOldList under WeaponCollection.
    /// </summary>
    public void OnBtnClick()
    {
        Set(navigateBattleWepDefList[navigator.CurrIdx]);

        if (WeaponCollectionData.Get().WeaponIDList.Contains(navigateBattleWepDefList[navigator.CurrIdx].keyname))
        {
            LocalNewController.Shared.AddOldList(
                LocalNewController.NewType.WeaponCollection,
                new string[] { navigateBattleWepDefList[navigator.CurrIdx].keyname });
        }
    }
}
