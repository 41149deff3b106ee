/*
 * Shows a gift-box opening animation as a popup, then hands off to whatever result screen fits the
 * reward. SetMail, Set and SetWeaponGacha each pick the box sprite and store a pending action in
 * skipEvent. The action runs once, either when a timer set to the animation clip's length fires or
 * earlier when the player clicks (OnClick). Whichever comes first invokes it and clears skipEvent,
 * so the other does nothing. HandleResult serves mail rewards by item type, and WeaponResult
 * serves weapon gacha purchases.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomBoxOpenAni : Popup {
	[SerializeField] Animation animationGiftBox;
	[SerializeField] tk2dSprite sprGiftBox;

	/// <summary>
	/// Set only by SetMail; read by HandleResult for the fallback reward popup and view refresh.
	/// </summary>
	MailUIManager   _manager;
	MailResultData  _resultData;
	/// <summary>
	/// The pending one-shot action shared by OnClick and the animation timer; null once it has run
	/// or before any setup call.
	/// </summary>
	VoidDelegate    skipEvent;

	public override void	Init()
	{
	}

	public override void	Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	void    OnClick()
	{
		// success - result popup
		if (skipEvent != null)
		{
			skipEvent.Invoke();
			// Cleared after invoking so the timer firing later, or a second click, cannot open the
			// result twice.
			skipEvent = null;
		}
	}

	public void SetMail(MailUIManager manager, MailResultData resultData, string itemType)
	{
		_manager = manager;
		_resultData = resultData;

		// The table lookup is checked first, so a table entry keyed "RANDOMBOX_MAP" would win over
		// the map branch; this branch leaves the sprite's local Y at whatever it was before.
		if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(itemType))
		{
			sprGiftBox.SetSprite(GlobalSettingData.Shared.RandomboxTable[itemType].Image);
		}
		else if (itemType == "RANDOMBOX_MAP")
		{
			((Component)sprGiftBox).transform.SetLocalY(-36f);
			sprGiftBox.SetSprite("ui_item_common_mapbox_02");
		}
		else
		{
			((Component)sprGiftBox).transform.SetLocalY(-21f);
			sprGiftBox.SetSprite("ui_item_woodbox_a_up");
		}

		// The timer is scheduled with the box animation clip's length, so the result appears when
		// the opening animation ends unless a click skips ahead.
		skipEvent = HandleResult;
		MuInterval.SetUnique((int count)=> { 
			if (skipEvent != null)
			{
				skipEvent.Invoke();
				skipEvent = null;
			}		
		}, animationGiftBox[animationGiftBox.clip.name].length, 1, false);
	}

	/// <summary>
	/// Same sprite choice as SetMail, but the caller supplies the action to run at the end instead
	/// of the mail result handling.
	/// </summary>
	public void Set(string itemType, VoidDelegate callback)
	{
		if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(itemType))
		{
			sprGiftBox.SetSprite(GlobalSettingData.Shared.RandomboxTable[itemType].Image);
		}
		else if (itemType == "RANDOMBOX_MAP")
		{
			((Component)sprGiftBox).transform.SetLocalY(-36f);
			sprGiftBox.SetSprite("ui_item_common_mapbox_02");
		}
		else
		{
			((Component)sprGiftBox).transform.SetLocalY(-21f);
			sprGiftBox.SetSprite("ui_item_woodbox_a_up");
		}

		skipEvent = callback;
		MuInterval.SetUnique((int count)=> { 
			if (skipEvent != null)
			{
				skipEvent.Invoke();
				skipEvent = null;
			}		
		}, animationGiftBox[animationGiftBox.clip.name].length, 1, false);
	}

	void HandleResult()
	{
        // Exit runs before the null check, so the box popup closes even when there is no result to
        // show.
        Exit();
		if (_resultData == null)
			return;
		
		if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_HERO || _resultData.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_HERO)
		{
			GachaGetConfirmUI gachaGetConfirmUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI).GetComponent<GachaGetConfirmUI>();
			gachaGetConfirmUI.OnSingleConfirm();
			gachaGetConfirmUI.Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_resultData.CharID), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_TITLE"));
			// The new-item indicators are refreshed only after the hero confirm popup closes.
			gachaGetConfirmUI.OnClose += (Popup p, PopupResult re) => { LocalNewController.Shared.Refresh(); }; 
		} 
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_BREAD)
		{
			var breadDefinition = LocalDatabase.Shared.GetDefinition<OwnedBreadDefinition>(_resultData.BreadID);
			if (breadDefinition != null)
			{
				SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
				pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
					.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(breadDefinition.breadDefinition.name))
					.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(breadDefinition.breadDefinition.name)))
					.SetImage(breadDefinition.breadDefinition.textureName, LobbyUIManager.Shared.allBreadCollection, new Vector2(3f, 3f))
					.SetStar(breadDefinition.breadDefinition.grade);
			}
		}
        else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_WEAPON || _resultData.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON)
        {        
			// The weapon is added to the collection before the popup is built, so it is recorded
			// even if the popup is dismissed at once.
			var weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(_resultData.WeaponID);
			if (weapon != null)
			{
				WeaponCollectionData.AddToCollection(weapon.weaponDefinition);

				SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
				pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
					.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText( weapon.weaponDefinition.name ))
					.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(weapon.weaponDefinition.name)))
					.SetWeapon(weapon.weaponDefinition);
			}
            else if (_resultData.WeaponID == "WEAPON_RESET_COUPON")
            {
                SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
                pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
                    .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME"))
                    .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME")))
                    .SetImage("ui_item_hammer_01", Vector2.one);
            }
        }
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_RING || _resultData.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_RING)
		{
			var ring = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(_resultData.RingID);
			if (ring != null)
			{
				SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
				pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
					.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED"))
					.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED")))
					.SetImage(ring.ringDefinition.textureName, LobbyUIManager.Shared.allRingCollection, new Vector2(3f, 3f));
			}
		}
        else
        {
			// Item types without a custom popup go to the mail manager as a one-element batch, and
			// the mail views are redrawn afterwards.
			_manager.CreateRewardPopup(new MailResultData[] { _resultData });
			_manager.SetViews();
		}
    }

	/// <summary>
	/// State for the weapon gacha path, filled by SetWeaponGacha and read by WeaponResult.
	/// </summary>
	List<string>            _weapon_ids     = new List<string>();
	OwnedWeaponDefinition   _def            = null;
	ShopCategoryGoods       _data           = null;
	string                  _token          = null;

	public void SetWeaponGacha(List<string> weapon_ids, OwnedWeaponDefinition d, string token, ShopCategoryGoods data)
	{
		_weapon_ids = weapon_ids;
		_def        = d;
		_data       = data;
		_token      = token;

		((Component)sprGiftBox).transform.SetLocalY(0f);

		// A missing definition or BAIT rarity gets one box sprite; otherwise legendary weapons get
		// a distinct box from the rest.
		if (_def == null || _def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.BAIT)
		{
			sprGiftBox.SetSprite("ui_item_common_weapon_04");
		}
		else
		{
			if (_def.IsLegendary())
				sprGiftBox.SetSprite("ui_item_common_weapon_03");
			else
				sprGiftBox.SetSprite("ui_item_common_weapon_01");
		}

		skipEvent = WeaponResult;
		MuInterval.SetUnique((int count)=> { 
			if (skipEvent != null)
			{
				skipEvent.Invoke();
				skipEvent = null;
			}		
		}, animationGiftBox[animationGiftBox.clip.name].length, 1, false);
	}

	void WeaponResult()
	{
		// A chat broadcast goes out only for legendary weapons, and only when both the definition
		// and shop goods are known.
		if (_def != null && _data != null && _def.IsLegendary())
		{
			ChatCommunicator.Broadcast_LinkedText_Hero(_def.weaponDefinition.keyname, _data.Name, false);       
		}
		
		var p = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI).GetComponent<WeaponGachaGetConfirmUI>();
		
		// A null or empty ID list means a single draw: a known weapon is shown directly, and with
		// no definition the hammer result is shown. A non-empty list shows the consecutive-draw
		// view.
		if (_weapon_ids == null || _weapon_ids.Count == 0)
		{
			if (_def != null)
			{
				p.Set(_def.weaponDefinition, _token, _data);
			}
			else
			{
				p.SetHammer(_token, _data);
			}
		}
		else
		{
			p.SetConseq(_weapon_ids, _def, _data);
		}

		p.OnClose	+= (Popup popup, PopupResult result) => 
		{
			LocalNewController.Shared.Refresh();
		};
        // Unlike HandleResult, this path exits only after the confirm popup has been created.
        Exit();
	}
}
