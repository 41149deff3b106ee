/*
 * Popup shown after a weapon upgrade. It shows the weapon's name, the required hero, class, grade
 * and slot types, and offers a paid retry. Setting Definition to a different object repaints
 * everything through UpdateUnitInfo. A retry sends a refresh request; on success the old weapon
 * leaves the collection, a cutscene plays, and Definition is swapped to the weapon ID in the
 * reply. Exit raises OnConfirm at most once, then shows the info bar and chat again and removes
 * the popup.
 */
using System;
using System.Collections;
using UnityEngine;

public class WeaponUpgradeConfirmUI : Popup
{
	private const float _kXPOS_EXIT_BTN = 136f;

	public tk2dTextMesh unitName;

	public tk2dTextMesh desc;

	public tk2dSprite unitClassLabel;

	public StarSetting star;

	public tk2dSprite weapon;

	public tk2dTextMesh weaponSlotType;

	[SerializeField]
	private GameObject _goDesc2BG;

	[SerializeField]
	private tk2dTextMesh _txtDesc2;

	[SerializeField]
	private AlphaTextStream _alphaTxtDesc2;

	[SerializeField]
	private tk2dTextMesh _txtPrice;

	[SerializeField]
	private GameObject _btnRetry;

	[SerializeField]
	private GameObject _btnExit;

	private OwnedWeaponDefinition _definition;

	public event VoidDelegate OnConfirm;

	public OwnedWeaponDefinition Definition
	{
		get
		{
			return _definition;
		}
		set
		{
			// Casting to object makes this a reference comparison that skips any user-defined ==
			// operator. Assigning the same instance again does not repaint.
			if ((object)_definition != (object)value)
			{
				_definition = value;
				UpdateUnitInfo();
			}
		}
	}

	public override void Init()
	{
		AudioManager.Shared.Play("SND_SUCCESS");
		// The text is streamed from the formatted copy. The stream is moved left by half the
		// estimated width of the text without its "#" markers, and the original mesh is hidden so
		// that only the streamed copy is drawn.
		_alphaTxtDesc2.SetText(_txtDesc2.FormatText(_txtDesc2.text), false, null, 1f);
		_alphaTxtDesc2.transform.SetLocalX(0f - _txtDesc2.GetEstimatedMeshBoundsForString(_txtDesc2.text.Replace("#", string.Empty)).extents.x);
		_txtDesc2.renderer.enabled = false;
		_txtPrice.text = GlobalSettingData.Shared.SoulWeaponeRetryPoint.ToString();
	}

	public override void Exit()
	{
		ExitProcess();
	}

	public void SetPopup(OwnedWeaponDefinition definition)
	{
		Definition = definition;
	}

	/// <summary>
	/// Reads _definition directly, so it runs only through the Definition setter once a value has
	/// been assigned.
	/// </summary>
	private void UpdateUnitInfo()
	{
		unitName.text = TextLocaleDefinition.GetCurrentLocaleText(_definition.weaponDefinition.name);
		BattleCharacterDefinition definition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_definition.weaponDefinition.LeastReqHeroKey);
		desc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_EXCLUSIVE"), TextLocaleDefinition.GetCurrentLocaleText(definition.name));
		unitClassLabel.ChangeClassLabelByWeapon(_definition.weaponDefinition.category.categoryType);
		star.SetStar(_definition.weaponDefinition.grade);
		weapon.SetWeapon(_definition.weaponDefinition, new Vector3(0f, 30f, -1f));
		weaponSlotType.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(_definition.Slot1Type)) + " / " + TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(_definition.Slot2Type));
		_btnRetry.SetActive(true);
		_goDesc2BG.SetActive(true);
		_btnExit.transform.SetLocalX(_kXPOS_EXIT_BTN);
	}

	private void ExitProcess()
	{
		LocalNewController.Shared.Refresh();
		PlayerInfoBar.Shared.gameObject.SetActive(true);
		LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);
		// The handler is cleared after it runs, so a second exit does not raise it again.
		if (this.OnConfirm != null)
		{
			this.OnConfirm();
		}
		this.OnConfirm = null;
		PopupUIManager.Shared.ListPop(this, true);
	}

	public void Update()
	{
		_alphaTxtDesc2.AdvancedTime(Time.deltaTime);
	}

	private void tkd2Event_Retry()
	{
		// With too few points an error popup appears, its handler does nothing, and no request is
		// sent. The tracking update in the other branch runs as soon as the request is sent,
		// before any reply arrives.
		if (PlayerInfo.Shared.Point < GlobalSettingData.Shared.SoulWeaponeRetryPoint)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_NAME"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_ERROR_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, delegate
			{
			}, null);
		}
		else
		{
			Hashtable parameters = NetHelper.PlayerIdParam;
			parameters.Add("weaponid", _definition.keyname);
			NetCommunicator.NewRequest("weapon_refresh", parameters, "retryupgrade", null, Handler_Upgrade).Call(true);
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_WEAPON);
		}
	}

	public void Handler_Upgrade(NetCommunicator.Response res)
	{
		string id = string.Empty;
		if (res.IsSucceed && res.JsonHash.ContainsKey("weapon_refresh"))
		{
			Hashtable refreshResult = res.JsonHash["weapon_refresh"] as Hashtable;
			if (refreshResult.ContainsKey("refresh_weapon"))
			{
				// The old weapon is removed from the collection before the cutscene starts. The
				// new one is added only when the cutscene signals or is skipped.
				WeaponCollectionData.RemoveToCollection(Definition.weaponDefinition);
				id = refreshResult["refresh_weapon"] as string;
				CutsceneFlowController sq = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_3).GetComponent<CutsceneFlowController>();
				sq.OnSignalEvent = delegate
				{
					// The signal path and the skip path do the same steps: disable the skip input,
					// switch Definition to the refreshed ID (which repaints the popup), add the
					// new weapon to the collection, and exit the cutscene.
					sq.GetComponent<SimpleInputEvent>().enabled = false;
					Definition = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(id);
					WeaponCollectionData.AddToCollection(Definition.weaponDefinition);
					sq.Exit();
				};
				SimpleInputEvent skip = sq.GetComponent<SimpleInputEvent>();
				skip.inputUpEvent = delegate
				{
					skip.enabled = false;
					Definition = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(id);
					WeaponCollectionData.AddToCollection(Definition.weaponDefinition);
					sq.Exit();
				};
				sq.Play();
			}
		}
	}
}
