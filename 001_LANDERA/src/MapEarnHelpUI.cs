/*
 * Help popup that lists ways to earn. Each button either jumps to the matching lobby screen or,
 * when the feature is unavailable, shows an explanatory message box through CreatePopup. A jump
 * closes all popups before moving the lobby grid, and the target popup is created in the grid
 * move's callback.
 */
using UnityEngine;

public class MapEarnHelpUI : Popup
{

	private static VoidDelegate callback_Gipsy;
	private static VoidDelegate callback_Arena;
	private static VoidDelegate callback_CantMove;

	public override void Init()
	{

	}

	public override void Exit()
	{		
		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// Shows a confirm-style message box whose title and body are looked up by locale key.
	/// </summary>
	void CreatePopup(string titleID, string messageID)
	{
		ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText(titleID),
				TextLocaleDefinition.GetCurrentLocaleText(messageID),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None
				);
	}

	//버튼 콜백함수

	void tk2dEvent_Exit()
	{
		Exit();
	}

	void tk2dEvent_GoToPoPo()
	{
		if (PlayerInfo.Shared.GipsyLaying )
		{
			PopupUIManager.Shared.AllExitPopup();
			LobbyUIManager.Shared.tk2dEvent_Gipsy();
		}
		else
		{
			CreatePopup("TEXT_HOWTO_NOPOPO_TITLE","TEXT_HOWTO_NOPOPO_DESC");
		}
	}

	
	void tk2dEvent_GoToShop()
	{
		// Exit runs as soon as the refresh is requested. The shop popup opens on the item tab only
		// inside the refresh callback and the grid-move callback.
		ShopCategoryDefinition.Refresh(() =>
		{
			PopupUIManager.Shared.AllExitPopup();	
			LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, () => 
			{
				ShopUIManager managerbuy = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
				
				managerbuy.ChangeTab(Category.SHOP_CAT_ITEM);
			});
		});
		Exit();
	}
	
	void tk2dEvent_GoToHardVolcano()
	{
		PopupUIManager.Shared.AllExitPopup();	
		LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect, () => 
		{
			// The chapter type is reset before the stage-select popup is created.
			StageSelectUIManager.ChapterType = ESUB_CHAPTER_TYPE.NONE;
			PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false);
		});
		
	}
	
}
