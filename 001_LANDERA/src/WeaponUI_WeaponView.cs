/*
 * Drives one tile in the weapon management list. Init fills the tile from an owned weapon
 * definition, and InitIncreaseLayer instead turns it into the inventory-expansion tile; once
 * IsIncrease is set, every setter and input handler does nothing. InputMode chooses what the tile
 * shows: the detail panel in Detail mode, or the sell or dismantle cost layer otherwise. IsOn
 * sends its value to whichever of those two widgets the mode shows. Taps are passed to the owning
 * WeaponManageUI, and sell-lock changes are applied only when the server replies. DataReload
 * fetches Def again from the local database, and DataRefresh repaints the tile from Def.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeaponUI_WeaponView : MonoBehaviour
{
	/// <summary>
	/// Weapon info widgets that all show the same Def; they are hidden on the expansion tile.
	/// </summary>
	[SerializeField]
	private WeaponInfo[] _infos;

	[SerializeField]
	private GameObject _sellCostLayer;

	[SerializeField]
	private GameObject _sellLockLayer;

	[SerializeField]
	private GameObject _increaseLayer;

	[SerializeField]
	private WeaponUI_IncreaseInventory _increaseInven;

	[SerializeField]
	private tk2dSprite _sellLockIcon;

	[SerializeField]
	private tk2dTextMesh _sellLockText;

	[SerializeField]
	private WeaponDetailUI _weaponDetail;

	[SerializeField]
	private tk2dUIToggleButton _sellCostToggle;

	[SerializeField]
	private UnitUpgradeBadge _upgradeBadge;

	/// <summary>
	/// Needs at least three entries, because Init uses indices 0, 1 and 2 directly.
	/// </summary>
	[SerializeField]
	private WeaponSlot[] _convertSlots;

	[SerializeField]
	private tk2dTextBoxStyleData _21_24;

	[SerializeField]
	private tk2dTextBoxStyleData _21_29;

	/// <summary>
	/// Read by IsOn and OnSelect to decide which widget gets the toggle state and which handler a
	/// tap reaches.
	/// </summary>
	private WeaponManageUI.VIEW_INPUT_MODE _inputMode;

	private bool _isLock;

	/// <summary>
	/// Set only by InitIncreaseLayer and cleared by Init; while true, the tile ignores all state
	/// changes and input.
	/// </summary>
	private bool _isIncrease;

	private int _index;

	private bool _hasOwnedUnit;

	private bool _isOn;

	[SerializeField]
	private GameObject _newIcon;

	public WeaponDetailUI WeaponDetail
	{
		get
		{
			return _weaponDetail;
		}
	}

	public UnitUpgradeBadge UpgradeBadge
	{
		get
		{
			return _upgradeBadge;
		}
	}

	public WeaponManageUI.VIEW_INPUT_MODE InputMode
	{
		get
		{
			return _inputMode;
		}
		set
		{
			// Setting the current mode again does nothing, so the layers are not rebuilt when
			// nothing changes.
			if (IsIncrease || _inputMode == value)
			{
				return;
			}
			_inputMode = value;
			switch (_inputMode)
			{
			case WeaponManageUI.VIEW_INPUT_MODE.Detail:
				ShowDetailInfo();
				break;
			case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
				// _inputMode already holds the new value here, so this clears the sell-cost toggle
				// rather than the detail panel.
				IsOn = false;
				ShowSellCostInfo();
				break;
			case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
				IsOn = false;
				ShowDisassembleCostInfo();
				break;
			}
		}
	}

	public bool IsOn
	{
		get
		{
			return _isOn;
		}
		set
		{
			if (IsIncrease)
			{
				return;
			}
			_isOn = value;
			// The same flag goes to a different widget depending on the mode; both cost modes
			// share _sellCostToggle.
			switch (InputMode)
			{
			case WeaponManageUI.VIEW_INPUT_MODE.Detail:
				_weaponDetail.IsOn = IsOn;
				break;
			case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
				_sellCostToggle.IsOn = IsOn;
				break;
			case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
				_sellCostToggle.IsOn = IsOn;
				break;
			}
		}
	}

	public bool IsOnDirect
	{
		set
		{
			// Sets IsOn through its normal path; in Detail mode it also resets the detail panel's
			// own IsOnDirect flag.
			if (!IsIncrease)
			{
				IsOn = value;
				if (InputMode == WeaponManageUI.VIEW_INPUT_MODE.Detail)
				{
					_weaponDetail.IsOnDirect = false;
				}
			}
		}
	}

	public bool IsLock
	{
		get
		{
			return _isLock;
		}
		set
		{
			// When locked, the collider of the sell-cost layer is turned off, so that layer cannot
			// be tapped. The icon, text and text style switch together with the flag.
			if (!IsIncrease)
			{
				_isLock = value;
				_sellLockLayer.SetActive(value);
				_sellLockIcon.SetSprite((!value) ? "ui_btn_party_lock_01_click" : "ui_btn_party_lock_01_unclick");
				_sellLockText.text = ((!value) ? "OFF" : "ON");
				_sellLockText.GetComponent<tk2dTextBoxHelper>().StyleData = ((!value) ? _21_29 : _21_24);
				_sellCostLayer.collider.enabled = !value;
			}
		}
	}

	public bool IsIncrease
	{
		get
		{
			return _isIncrease;
		}
	}

	public OwnedWeaponDefinition Def { get; private set; }

	public WeaponManageUI Owner { get; private set; }

	public int Index
	{
		get
		{
			return _index;
		}
		set
		{
			_index = value;
		}
	}

	public BattleUnitDefinition OwnedUnitDef { get; private set; }

	public bool IsEquipable { get; set; }

	public void Init(WeaponManageUI owner, OwnedWeaponDefinition def, bool isEquipable)
	{
		Def = def;
		Owner = owner;
		IsEquipable = isEquipable;
		_increaseLayer.SetActive(false);
		_isIncrease = false;
		// The new marker is shown only while LocalNewController still lists this weapon's keyname
		// as new for the Weapon type.
		_newIcon.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, Def.keyname));
		foreach (WeaponInfo weaponInfo in _infos)
		{
			weaponInfo.Set(Def);
		}
		_weaponDetail.Init(this);
		// In each of the three branches the badge object is hidden. Only _isUpgradable differs: it
		// is true only when the cutscene key "TUTO_EXCEED_1" is recorded, cost data exists for the
		// weapon, and CheckLocalCost accepts that data.
		if (PlayerCutsceneData.Contains("TUTO_EXCEED_1"))
		{
			WeaponUpgradeCostData weaponUpgradeCostData = UserHelper.GetWeaponUpgradeCostData(Def.weaponDefinition);
			if (weaponUpgradeCostData == null)
			{
				_upgradeBadge.gameObject.SetActive(false);
				_upgradeBadge._isUpgradable = false;
			}
			else
			{
				_upgradeBadge.gameObject.SetActive(false);
				_upgradeBadge._isUpgradable = UserHelper.CheckLocalCost(weaponUpgradeCostData);
			}
		}
		else
		{
			_upgradeBadge.gameObject.SetActive(false);
			_upgradeBadge._isUpgradable = false;
		}
		_hasOwnedUnit = false;
		// If the mode is already Detail the setter returns early, so ShowDetailInfo is also called
		// near the end of Init so the detail layer is shown either way.
		InputMode = WeaponManageUI.VIEW_INPUT_MODE.Detail;
		// Takes the first owned unit whose weaponKey matches this weapon's keyname.
		foreach (BattleUnitDefinition ownUnit in PlayerInfo.Shared.ownUnits)
		{
			if (ownUnit.weaponKey == Def.keyname)
			{
				OwnedUnitDef = ownUnit;
				_hasOwnedUnit = true;
				break;
			}
		}
		// Equipability and use by a unit give four combinations, and each maps to one detail-panel
		// mode. For example, a weapon that cannot be equipped but is held by a unit gets
		// CantEquip_Used.
		if (IsEquipable && _hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.Equipable_Used;
		}
		else if (!IsEquipable && _hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.CantEquip_Used;
		}
		else if (IsEquipable && !_hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.Equipable_Unused;
		}
		else
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.CantEquip_Unused;
		}
		// A bait weapon fills only slot 0 and hides slots 1 and 2. Any other weapon shows them
		// again and passes each slot its own index.
		if (def.IsBait())
		{
			_convertSlots[0].SetBait(def.weaponDefinition);
			_convertSlots[1].gameObject.SetActive(false);
			_convertSlots[2].gameObject.SetActive(false);
		}
		else
		{
			_convertSlots[1].gameObject.SetActive(true);
			_convertSlots[2].gameObject.SetActive(true);
			for (int j = 0; j < _convertSlots.Length; j++)
			{
				_convertSlots[j].Set(def, j);
			}
		}
		ShowDetailInfo();
		IsOnDirect = false;
		// Runs last, so the lock layer and collider match the definition's SellLock whatever the
		// earlier steps changed.
		IsLock = def.SellLock;
	}

	/// <summary>
	/// Hides the weapon widgets, badge and new marker, shows the expansion layer, and sets the flag
	/// last. Init undoes this.
	/// </summary>
	public void InitIncreaseLayer(WeaponManageUI owner)
	{
		foreach (WeaponInfo weaponInfo in _infos)
		{
			weaponInfo.gameObject.SetActive(false);
		}
		_upgradeBadge.gameObject.SetActive(false);
		_upgradeBadge._isUpgradable = false;
		_newIcon.SetActive(false);
		_increaseLayer.SetActive(true);
		_increaseInven.Init(owner);
		_isIncrease = true;
	}

	public void DataReload()
	{
		// Replaces Def with the current database entry for the same keyname. DataRefresh repaints
		// from whatever Def holds, so it shows fresh values only after this has run.
		if (!IsIncrease && !(Def == null) && !string.IsNullOrEmpty(Def.keyname))
		{
			Def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(Def.keyname);
		}
	}

	/// <summary>
	/// Does the same work as Init for the info widgets, detail panel, badge and detail mode. It
	/// leaves InputMode, the new marker, the convert slots and the lock untouched.
	/// </summary>
	public void DataRefresh()
	{
		if (IsIncrease || Def == null)
		{
			return;
		}
		foreach (WeaponInfo weaponInfo in _infos)
		{
			weaponInfo.Set(Def);
		}
		_weaponDetail.Init(this);
		if (PlayerCutsceneData.Contains("TUTO_EXCEED_1"))
		{
			WeaponUpgradeCostData weaponUpgradeCostData = UserHelper.GetWeaponUpgradeCostData(Def.weaponDefinition);
			if (weaponUpgradeCostData == null)
			{
				_upgradeBadge.gameObject.SetActive(false);
				_upgradeBadge._isUpgradable = false;
			}
			else
			{
				_upgradeBadge.gameObject.SetActive(false);
				_upgradeBadge._isUpgradable = UserHelper.CheckLocalCost(weaponUpgradeCostData);
			}
		}
		else
		{
			_upgradeBadge.gameObject.SetActive(false);
			_upgradeBadge._isUpgradable = false;
		}
		_hasOwnedUnit = false;
		foreach (BattleUnitDefinition ownUnit in PlayerInfo.Shared.ownUnits)
		{
			if (ownUnit.weaponKey == Def.keyname)
			{
				OwnedUnitDef = ownUnit;
				_hasOwnedUnit = true;
				break;
			}
		}
		if (IsEquipable && _hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.Equipable_Used;
		}
		else if (!IsEquipable && _hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.CantEquip_Used;
		}
		else if (IsEquipable && !_hasOwnedUnit)
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.Equipable_Unused;
		}
		else
		{
			_weaponDetail.InputMode = WeaponDetailUI.EINPUT_MODE.CantEquip_Unused;
		}
	}

	private void OnSelect()
	{
		if (IsIncrease)
		{
			return;
		}
		switch (InputMode)
		{
		case WeaponManageUI.VIEW_INPUT_MODE.Detail:
			OnClick_Detail();
			break;
		case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
			OnClick_SellCost();
			break;
		case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
			OnClick_Dismantle();
			break;
		}
	}

	/// <summary>
	/// Marks the weapon as seen, works out the marker again from LocalNewController, and lets the
	/// owner update its own new markers.
	/// </summary>
	private void OnClick_Detail()
	{
		if (!IsIncrease)
		{
			Owner.OnToggleDetail(this);
			LocalNewController.Shared.AddOldList(LocalNewController.NewType.Weapon, Def.keyname);
			_newIcon.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, Def.keyname));
			Owner.UpdateNew();
		}
	}

	private void OnClick_SellCost()
	{
		// Taps on a locked weapon are ignored in both cost modes.
		if (!IsIncrease && !IsLock)
		{
			Owner.OnToggleSellCost(this);
		}
	}

	private void OnClick_Dismantle()
	{
		if (!IsIncrease && !IsLock)
		{
			Owner.OnToggleDismantleCost(this);
		}
	}

	private void OnEquip()
	{
		if (!IsIncrease)
		{
			// The normal equip passes an empty cutscene ID; the tutorial variant below passes its
			// own ID through.
			Owner.OnEquip_Weapon(string.Empty);
		}
	}

	private void OnEquip_TutoOnly(string cutsceneID)
	{
		if (!IsIncrease)
		{
			Owner.OnEquip_Weapon(cutsceneID);
		}
	}

	private void OnClear()
	{
		if (!IsIncrease)
		{
			Owner.OnClearWeapon(this);
		}
	}

	private void OnRemodel()
	{
		if (!IsIncrease)
		{
			RemodelUI remodelUI = PopupUIManager.Shared.CreatePopup(PopupType.RemodelUI).GetComponent<RemodelUI>();
			remodelUI.Set(this, Def);
			// When the remodel popup closes, the whole owner list is refreshed, not only this
			// tile.
			remodelUI.OnClose = delegate
			{
				Owner.DataRefresh();
			};
		}
	}

	private void OnUpgrade()
	{
		if (IsIncrease)
		{
			return;
		}
		// Once "TUTO_EXCEED_1" is recorded, the upgrade popup opens. Otherwise a dialogue plays,
		// and its key depends on IsLegendary. After the dialogue, ANTIQUE, LEGENDARY and LIMITED
		// weapons also get a confirm popup.
		if (PlayerCutsceneData.Contains("TUTO_EXCEED_1"))
		{
			WeaponUpgradeUI upgradeUI = PopupUIManager.Shared.CreatePopup(PopupType.WeaponUpgrade).GetComponent<WeaponUpgradeUI>();
			upgradeUI.Set(this, Def);
			return;
		}
		DialogueManager dm = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, is_front: true).GetComponent<DialogueManager>();
		string dialogueKey = ((!Def.weaponDefinition.IsLegendary()) ? "DIALOGUES_WEAPON_YET_EXCEED" : "DIALOGUES_WEAPON_NOTYET_BUTGET");
		dm.Play(dialogueKey, delegate
		{
			dm.Exit();
			if (Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE || Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
			{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_EXCEED"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), SimpleMessageBoxPopup.Style.CONFIRM, null, null);
			}
		});
	}

	private void tk2dEvent_OnUpgradeLock()
	{
		if (IsIncrease)
		{
			return;
		}
		string dialogueKey = string.Empty;
		// A legendary weapon at grade 6 gets the _MAX dialogue and message. Every other weapon
		// gets the plain not-yet keys.
		dialogueKey = ((!(Def.weaponDefinition.IsLegendary() && Def.weaponDefinition.grade == 6)) ? "DIALOGUES_WEAPON_NOTYET_EXCEED" : "DIALOGUES_WEAPON_NOTYET_BUTGET_MAX");
		DialogueManager dm = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, is_front: true).GetComponent<DialogueManager>();
		dm.Play(dialogueKey, delegate
		{
			dm.Exit();
			if (Def.weaponDefinition.IsLegendary() && Def.weaponDefinition.grade == 6)
			{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_EXCEED_MAX"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), SimpleMessageBoxPopup.Style.CONFIRM, null, null);
			}
			else
			{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_EXCEED"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), SimpleMessageBoxPopup.Style.CONFIRM, null, null);
			}
		});
	}

	private void tk2dEvent_OnSellLock()
	{
		if (!IsIncrease)
		{
			// The request carries only the player parameters and the weapon ID. The tile does not
			// change here; the new state is read from the reply in HandleResponse.
			Hashtable parameters = NetHelper.PlayerIdParam;
			parameters.Add("weaponid", Def.keyname);
			NetCommunicator.NewRequest("set_weapon_lock", parameters, "weapon_lock", null, HandleResponse).Call(true);
		}
	}

	private void HandleResponse(NetCommunicator.Response res)
	{
		// Failed replies, and replies without the "set_weapon_lock" entry, leave the lock
		// unchanged.
		if (!res.IsSucceed || !res.JsonHash.ContainsKey("set_weapon_lock"))
		{
			return;
		}
		Hashtable lockResult = res.JsonHash["set_weapon_lock"] as Hashtable;
		bool locked = false;
		string weaponId = null;
		// If "lock_stat" is missing the weapon is treated as unlocked. If "weaponid" is missing
		// the database lookup gets null.
		if (lockResult.ContainsKey("lock_stat"))
		{
			locked = (bool)lockResult["lock_stat"];
		}
		if (lockResult.ContainsKey("weaponid"))
		{
			weaponId = (string)lockResult["weaponid"];
		}
		IsLock = locked;
		// The lock state is written to both this tile's Def and the database entry named in the reply,
		// so a reload keeps the new lock state.
		Def.SellLock = locked;
		OwnedWeaponDefinition definition = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponId);
		if (definition != null)
		{
			definition.SellLock = locked;
		}
	}

	private void ShowDetailInfo()
	{
		IsOn = false;
		_weaponDetail.gameObject.SetActive(true);
		_sellCostLayer.SetActive(false);
	}

	/// <summary>
	/// Differs from ShowDisassembleCostInfo only in which WeaponInfo layer it asks for. Both close
	/// the detail panel and show the cost layer.
	/// </summary>
	private void ShowSellCostInfo()
	{
		foreach (WeaponInfo weaponInfo in _infos)
		{
			weaponInfo.OnSellLayer();
		}
		IsOn = false;
		_weaponDetail.IsOnDirect = false;
		_weaponDetail.gameObject.SetActive(false);
		_sellCostLayer.SetActive(true);
	}

	private void ShowDisassembleCostInfo()
	{
		foreach (WeaponInfo weaponInfo in _infos)
		{
			weaponInfo.OnDisassembleLayer();
		}
		IsOn = false;
		_weaponDetail.IsOnDirect = false;
		_weaponDetail.gameObject.SetActive(false);
		_sellCostLayer.SetActive(true);
	}

	/// <summary>
	/// Forwards the frame delta to the detail panel's animation, except on the expansion tile.
	/// </summary>
	public void AdvencedTime(float delta)
	{
		if (!IsIncrease)
		{
			_weaponDetail.AdvancedTime(delta);
		}
	}

	private void OnDestroy()
	{
		_weaponDetail = null;
	}
}
