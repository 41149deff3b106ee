/*
 * Popup that shows one owned weapon's two enchant options and the hammer cost to reset them, then
 * sends the reset request. Set must run before the reset button is used, because the button
 * handler reads Def. On success the weapon is reloaded from the local database and a cutscene
 * popup plays. Either the cutscene's signal or a tap on it opens a confirm popup listing the new
 * option types. Confirming closes the cutscene and then this popup.
 */
using System;
using UnityEngine;
using System.Linq;

public class WeaponOptionResetUI : Popup
{
	[SerializeField] private tk2dTextMesh _weaponOptionType01;		// 무기 강화 옵션 텍스트
	[SerializeField] private tk2dTextMesh _weaponOptionType02;
	[SerializeField] private tk2dTextMesh _weaponOptionDesc01;		// 무기 강화 옵션 설명
	[SerializeField] private tk2dTextMesh _weaponOptionDesc02;
	[SerializeField] private tk2dTextMesh _costHammer;				// 망치 비용
	[SerializeField] private tk2dTextMesh _costHammer_Lock;
	[SerializeField] private tk2dTextBoxStyleData _optionHammer;
	[SerializeField] private tk2dTextBoxStyleData _optionShield;
	[SerializeField] private tk2dTextBoxStyleData _optionEtc;
	[SerializeField] private GameObject _btnHammer;
	[SerializeField] private GameObject _btnHammer_Lock;

	public override void Init ()
	{
		
	}
	
	/// <summary>
	/// Closing removes this popup from the popup manager's list.
	/// </summary>
	public override void Exit ()
	{
		PopupUIManager.Shared.ListPop( this, true );
	}

	/// <summary>
	/// When this popup becomes active again, the player info bar, if one exists, is switched to its
	/// weapon display.
	/// </summary>
	public override void OnReactive ()
	{
		base.OnReactive ();

		if ( PlayerInfoBar.Shared != null )
		{
			PlayerInfoBar.Shared.OnWeapon();
		}
	}

	/// <summary>
	/// Set assigns this weapon, and a successful reset replaces it with the reloaded definition, so
	/// the confirm popup shows the slot types after the reset.
	/// </summary>
	private OwnedWeaponDefinition Def { get; set; }
	public void Set( OwnedWeaponDefinition def)
	{
		Def = def;

		// A null weapon closes the popup at once. Def has already been set to null by then.
		if( def == null )
		{
			Exit();
			return;
		}

		// 무기 옵션 초기화 금액 체크
		int hammerCost = 0;
		// The reset cost is looked up by weapon grade. If the grade has no entry in the table,
		// neither button is touched, so the buttons keep their earlier state.
		if (GlobalSettingData.Shared.WeaponResetCostTable.TryGetValue(def.weaponDefinition.grade, out hammerCost))
		{
			// If the player holds fewer hammers than the cost, the locked button shows the price
			// instead of the active one. For example, a cost of 30 with 20 hammers shows the
			// locked button, and a cost of 30 with 30 hammers shows the active one.
			if (hammerCost > PlayerInfo.Shared.Hammer) {
				_costHammer_Lock.text = hammerCost.ToString();
				_btnHammer.SetActive(false);
				_btnHammer_Lock.SetActive(true);
			} else {
				_costHammer.text = hammerCost.ToString();
				_btnHammer.SetActive(true);
				_btnHammer_Lock.SetActive(false);
			}
		}

		// 무기 옵션 1
		switch(Def.Slot1Type)
		{
		// Each slot type picks a text style and a localized label. Any other type clears the label
		// but leaves the earlier style in place.
		case EWEAPON_SLOT_TYPE.ATTACK:
			_weaponOptionType01.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionHammer;
			_weaponOptionType01.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot1Type ) );
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			_weaponOptionType01.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionShield;
			_weaponOptionType01.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot1Type ) );
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			_weaponOptionType01.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionEtc;
			_weaponOptionType01.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot1Type ) );
			break;
		default:
			_weaponOptionType01.text = string.Empty;
			break;
		}

		// An empty slot ID means this option has not been converted yet, so a placeholder text is
		// shown instead of a formatted value.
		if( !string.IsNullOrEmpty(def.Slot1ID) )
		{
			WeaponEnchantDefinition weaponEnchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>( def.Slot1ID );
			string targetConvert = weaponEnchantDef.convertTarget.ToString();
			// Targets whose enum name contains RATIO are shown as percentages. For example, a slot
			// value of 0.15 is multiplied by 100 and passed to the format as 15. Other targets are
			// passed through unchanged.
			float mulConvert = targetConvert.Contains("RATIO") ? 100: 1;
			_weaponOptionDesc01.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( weaponEnchantDef.dspFormat ), def.Slot1Value * mulConvert );
		}
		else
		{
			_weaponOptionDesc01.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_WEAPON_CONVERT_NOTYET" );
		}

		// 무기 옵션 2
		switch(Def.Slot2Type)
		{
		// The second option uses the same mapping and the same empty-slot rule as the first.
		case EWEAPON_SLOT_TYPE.ATTACK:
			_weaponOptionType02.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionHammer;
			_weaponOptionType02.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot2Type ) );
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			_weaponOptionType02.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionShield;
			_weaponOptionType02.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot2Type ) );
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			_weaponOptionType02.gameObject.GetComponent<tk2dTextBoxHelper>().StyleData = _optionEtc;
			_weaponOptionType02.text	= TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot2Type ) );
			break;
		default:
			_weaponOptionType02.text = string.Empty;
			break;
		}

		if( !string.IsNullOrEmpty(def.Slot2ID) )
		{
			WeaponEnchantDefinition weaponEnchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>( def.Slot2ID );
			string targetConvert = weaponEnchantDef.convertTarget.ToString();
			float mulConvert = targetConvert.Contains("RATIO") ? 100: 1;
			_weaponOptionDesc02.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( weaponEnchantDef.dspFormat ), def.Slot2Value * mulConvert );
		}
		else
		{
			_weaponOptionDesc02.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_WEAPON_CONVERT_NOTYET" );
		}
	}

	/// <summary>
	/// Sends the reset request, keyed by the current weapon's definition name. Nothing happens on
	/// the client side unless the response reports success.
	/// </summary>
	private void tk2dEvent_OnWeaponOptionReset()
	{
		System.Collections.Hashtable sendData = NetHelper.PlayerIdParam;
		sendData["weaponid"] = Def.GetDefinitionKeyName();

		NetCommunicator.Request comm = NetCommunicator.NewRequest("weapon_converttype_reset",
			sendData,
			"WeaponConvertReset",
			null,
			res =>{
				if( res.IsSucceed )
				{
					// The weapon is fetched again so that Def carries the new slot types for the
					// confirm popup.
					Def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>( Def.GetDefinitionKeyName() );

					var sqPopup = PopupUIManager.Shared.CreatePopup( PopupType.SQ_WEAPONUPGRADE_5 );
					CutsceneFlowController sq = sqPopup.GetComponent<CutsceneFlowController>();
					// When the cutscene signals, its tap handler is disabled so that a later tap
					// cannot open a second confirm popup.
					sq.OnSignalEvent = () => {
						// remove skip event
						SimpleInputEvent sie = sq.GetComponent<SimpleInputEvent>();
						sie.enabled = false;

						// Confirming closes the cutscene first and then this popup.
						SetUpgradeConfirm( () => {
							sq.Exit();
							Exit();
						});
					};

					SimpleInputEvent skip = sq.GetComponent<SimpleInputEvent>();
					// A tap skips straight to the same confirmation. The handler disables itself
					// so that repeated taps do not stack confirm popups.
					skip.inputUpEvent = () => {
						skip.enabled = false;
						SetUpgradeConfirm( () => {
							sq.Exit();
							Exit();
						});
					};

					sq.Play();

				}

			});

		comm.Call(true);
	}

	/// <summary>
	/// Fills the portrait confirm popup from Def: the weapon icon at its existing position, the
	/// title and description, the weapon name, both option labels joined as "first / second", and
	/// grade stars. The confirm callback runs when the player accepts.
	/// </summary>
	private void SetUpgradeConfirm(VoidDelegate confirm)
	{
		var confirmWithPortrait = PopupUIManager.Shared.CreatePopup( PopupType.ConfirmWithPortrait, true );

		var popupBtns = confirmWithPortrait.GetComponent<ConfirmWithPortrait>();
		EtcUtils.SetWeapon( popupBtns.Icon, Def.weaponDefinition, popupBtns.Icon.transform.localPosition );

		popupBtns.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_RESET_TITLE"))
			.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_RESET_CONFIRM_DESC"))
				.SetName(TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name))
				.SetResult(string.Format("{0} / {1}", TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot1Type ) ), TextLocaleDefinition.GetCurrentLocaleText( BattleWeaponDefinition.GetTextData( Def.Slot2Type ) ) ))
					.SetStar(Def.weaponDefinition.grade)
					.SetOnConfirm(confirm)
					.SetDialogue("DIALOGUES_WEAPON_CONVERT_RESET_DONE");
	}
}
