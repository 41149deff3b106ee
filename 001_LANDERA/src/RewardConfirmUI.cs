/*
 * Fills and closes a reward confirmation popup for one goods type. SetPopup picks the localized
 * title, description and button texts, a number style and an icon for the given type. It uses the
 * caller's sprite when one is passed and a fixed default sprite otherwise. The confirm button
 * calls Exit, which runs the stored callback once, clears it and pops the popup from the popup
 * manager.
 */
using UnityEngine;

public class RewardConfirmUI : Popup {

	public tk2dTextMesh		txtDesc;
	public tk2dTextMesh		txtTitle;
	public tk2dTextMesh		txtOk;
	public tk2dTextMesh		txtReward;
	public tk2dSprite		spriteItem;

	public tk2dTextBoxStyleData	goldStyle;
	public tk2dTextBoxStyleData	jewelStyle;
	public tk2dTextBoxStyleData	heartStyle;
	public tk2dTextBoxStyleData expBuffStyle;

	/// <summary>
	/// SetPopup assigns this rather than adding to it, so only the last caller's callback is kept;
	/// Exit fires it and clears it.
	/// </summary>
	public event VoidDelegate OnRewardConfirm;

	public override void Init()
	{
	}

	/// <summary>
	/// The callback runs before the popup is popped, and it is cleared so that a second Exit does
	/// not run it again.
	/// </summary>
	public override void Exit()
	{
		if (OnRewardConfirm != null)
			OnRewardConfirm();
		OnRewardConfirm = null;

		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// A type that matches no case leaves all texts and the icon as they were, but on_confirm is
	/// still stored.
	/// </summary>
	public void SetPopup(GoodsType type, int reward, tk2dSprite sprite = null, VoidDelegate on_confirm = null)
	{
		OnRewardConfirm = on_confirm;

		switch (type) {
		case GoodsType.GOLD:

			AudioManager.Shared.Play("SND_SELL", false);

			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");

			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle;

			// A passed sprite is copied by collection and id; every case repeats this fallback
			// pattern with its own default sprite name.
			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_gold_e");
			}
			// Gold, jewel, heart and honor show the bare amount, e.g. reward 500 gives "500".
			txtReward.text = string.Format("{0}", reward);
			break;

		case GoodsType.JEWEL:
			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_JEWEL_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_JEWEL_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");

			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = jewelStyle;

			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_jewel_e");
			}
			txtReward.text = string.Format("{0}", reward);
			break;

		case GoodsType.HEART:
			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_MEAT_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_MEAT_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");

			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = heartStyle;

			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_heart_d");
			}
			txtReward.text = string.Format("{0}", reward);
			break;

		case GoodsType.HONOR:
			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");

			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle; //goldStyle와 포맷이 같아서 그대로 사용함.

			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_common_fame_01");
			}
			txtReward.text = string.Format("{0}", reward);
			break;

		case GoodsType.EXP_BUFF:
			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");

			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = expBuffStyle;
			// The buff cases also set the reward text's font from tk2dTextMesh.FontData before
			// filling it with a localized template.
			txtReward.font = tk2dTextMesh.FontData;

			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_milk_a");
			}
			
			// reward fills the {0} slot of the localized template; a template without {0} shows no
			// amount.
			txtReward.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_DESC") ,reward);
			break;
			
		case GoodsType.POINT_BUFF:
			txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE");
			txtDesc.text  = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
			txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			
			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = expBuffStyle;
			txtReward.font = tk2dTextMesh.FontData;
			
			if(sprite != null) {
				spriteItem.SetSprite(sprite.Collection, sprite.spriteId);
			} else {
				spriteItem.SetSprite("ui_item_starlight_a");
			}
			
			// Works like the experience buff case, but with its own default icon and template key.
			txtReward.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_POINT_BUFF_DESC") ,reward);
			break;
		}

	}

	/// <summary>
	/// Bound to the confirm button; going through Exit is what makes confirming run
	/// OnRewardConfirm.
	/// </summary>
	private void tk2dEvent_Confirm()
	{
		Exit();
	}
}
