/*
 * Plays a loot-crate opening animation as a popup, then shows one reward popup for the mail
 * result. SetMail stores the result and schedules HandleResult for when the animation clip's
 * length has elapsed. HandleResult closes this popup and builds a SingleRewardPopup whose title
 * and help text are the same for every branch, varying the image and labels by item type.
 */
using UnityEngine;

public class RandomLootcrateBoxOpenAni : Popup {
	[SerializeField] Animation animationGiftBox;
	[SerializeField] tk2dSprite sprGiftBox;

	MailUIManager   _manager;
	MailResultData  _resultData;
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
			skipEvent = null;
		}
	}

	public void SetMail(MailUIManager manager, MailResultData resultData, string itemType)
	{
		_manager = manager;
		_resultData = resultData;

		// HandleResult is called directly from the timer rather than through skipEvent, so nothing
		// here prevents it from running once the timer fires.
		MuInterval.SetUnique((int count)=> { 
			HandleResult();	
		}, animationGiftBox[animationGiftBox.clip.name].length, 1, false);
	}

	void HandleResult()
	{
		// With no result, this returns before Exit, so the crate popup stays open.
		if (_resultData == null)
			return;
		
		// Item types not handled below still close the crate popup but show no reward.
		Exit();

		if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_BREAD)
		{	
			var breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition>(_resultData.BreadID);
			SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
			pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
				.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(breadDefinition.name))
				.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOOTCRATE_HELP")))
				.SetImage(breadDefinition.textureName, LobbyUIManager.Shared.allBreadCollection, new Vector2(3f, 3f))
				.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(breadDefinition.name))
				.SetStar(breadDefinition.grade);
		}
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_JEWEL)
		{
			// Jewels are shown with Amount as the count and the texture picked by Amount.
			EREWARD_TYPE rtype = EREWARD_TYPE.JEWEL;
			string textureName = EtcUtils.GetSingleRewardTextureName(rtype, _resultData.Amount);
			SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
			pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
				.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOOTCRATE_HELP"))  
				.SetUpperLabel(string.Empty)
				.SetImage(textureName, Vector2.one)
				.SetLowerLabel(_resultData.Amount, EtcUtils.GetRewardTextStyle27(rtype));
		}
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON)
		{
			// Gacha tickets show a fixed localized name as the lower label rather than the amount,
			// though the amount still selects the texture.
			EREWARD_TYPE rtype = EREWARD_TYPE.GACHA_WEAPON;
			string textureName = EtcUtils.GetSingleRewardTextureName(rtype, _resultData.Amount);
			SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
			pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
				.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOOTCRATE_HELP"))  
				.SetUpperLabel(string.Empty)
				.SetImage(textureName, Vector2.one)
				.SetLowerLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME"), EtcUtils.GetRewardTextStyle27(rtype));
		}
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_HERO)
		{
			EREWARD_TYPE rtype = EREWARD_TYPE.GACHA_HERO;
			string textureName = EtcUtils.GetSingleRewardTextureName(rtype, _resultData.Amount);
			SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
			pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
				.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOOTCRATE_HELP"))  
				.SetUpperLabel(string.Empty)
				.SetImage(textureName, Vector2.one)
				.SetLowerLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME"), EtcUtils.GetRewardTextStyle27(rtype));
		}
		else if (_resultData.ItemType == MailData.EITEM_TYPE.ITEM_EXP_BUFF)
		{
			// The exp buff amount is formatted into a localized description and shown with a
			// specific font, not as a plain count.
			EREWARD_TYPE rtype = EREWARD_TYPE.EXP_BUFF;
			string textureName = EtcUtils.GetSingleRewardTextureName(rtype, _resultData.Amount);
			SingleRewardPopup pop = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
			pop.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
				.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOOTCRATE_HELP"))  
				.SetUpperLabel(string.Empty)
				.SetImage(textureName, Vector2.one)
				.SetLowerLabel(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_DESC"), _resultData.Amount), FontLinker.Get().Font2412);
		}
	}
}
