/*
 * Help popup with a button that takes the player to the shop. That button first refreshes the shop
 * categories. When the refresh calls back, it closes every popup, moves the lobby to the shop grid
 * and, after the move finishes, opens the shop on its item tab. This popup also closes itself.
 */
using UnityEngine;

public class WeaponResetEarnHelpUI : Popup
{
    public override void Init()
    {

    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    private void tk2dEvent_Exit()
    {
        Exit();
    }

    private void tk2dEvent_GoToShop()
    {
        ShopCategoryDefinition.Refresh(() => {
            PopupUIManager.Shared.AllExitPopup();
            LobbyUIManager.LobbyState state = LobbyUIManager.LobbyState.Shop;

            LobbyUIManager.Shared.MoveGrid(state, () =>
            {
                // The shop popup is created only inside the grid-move callback, and then its tab
                // is switched to items.
                GameObject popupObj = PopupUIManager.Shared.CreatePopup(PopupType.Shop).gameObject;
                ShopUIManager shop = popupObj.GetComponent<ShopUIManager>();

                shop.ChangeTab(Category.SHOP_CAT_ITEM);
            });
        });

        Exit();
    }

    private void CreatePopup(string titleID, string messageID)
    {
        ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText(titleID),
            TextLocaleDefinition.GetCurrentLocaleText(messageID),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM,
            ServerError.ErrorHandler.None,
            ServerError.ErrorHandler.None,
            null);
    }
}
