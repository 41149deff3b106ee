/*
 * Shows a two-option dungeon key refill popup: a normal pack and a special pack, each with a jewel
 * price and a key count from the global settings. The chosen option is held in selectIndex by the
 * toggle handlers. On confirm, the popup first refuses if keys are already at the cap, then checks
 * the local jewel balance for the chosen price. Only then does it send the refill request. When
 * the server reply succeeds, it closes itself and shows a result box with the number of keys
 * bought.
 */
using UnityEngine;

public class DungeonKeyPurchase2 : Popup
{
    [SerializeField] private GameObject btnConfirm;
    [SerializeField] private tk2dTextMesh txtNormalPrice;
    [SerializeField] private tk2dTextMesh txtSpecialPrice;
    [SerializeField] private tk2dTextMesh txtNormal;
    [SerializeField] private tk2dTextMesh txtSpecial;

    /// <summary>
    /// 0 - Normal
    /// 1 - Special
    /// </summary>
    private int selectIndex = 0;

    
    #region FUNCTIONS
    /// <summary>
    /// Both price labels and both key-count labels are filled from settings, with the same locale
    /// template used for each count. The selection is reset to the normal pack every time the popup
    /// is initialised.
    /// </summary>
    public override void Init()
    {
        txtNormalPrice.text = GlobalSettingData.Shared.DungeonKeyPurchaseCost.ToString();
        txtSpecialPrice.text = GlobalSettingData.Shared.DungeonKeyPurchaseCost2.ToString();

        txtNormal.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_KEY"), GlobalSettingData.Shared.DungeonKeyPurchaseNumber );
        txtSpecial.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_KEY"), GlobalSettingData.Shared.DungeonKeyPurchaseNumber2 );

        selectIndex = 0;
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    public void Update()
    {
    }

    public void OnToggleNormal()
    {
        selectIndex = 0;
    }

    public void OnToggleSpecial()
    {
        selectIndex = 1;
    }

    /// <summary>
    /// The checks run cheapest first: the key cap, then the local jewel check, then the network
    /// call. A failure at either check returns before any request is sent.
    /// </summary>
    public void OnBtnConfirm()
    {
        if (PlayerInfo.Shared.DungeonKeys >= GlobalSettingData.Shared.DungeonKeyMax)
        {
            ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_TITLE"),
                                          TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_DESC"),
                                          TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                          SimpleMessageBoxPopup.Style.CONFIRM );
            return;
        }

        // CheckedLocalCost returns false when the player lacks jewels for the selected option, and
        // the method stops here.
        if (false == this.CheckedLocalCost())
            return;

        var param = NetHelper.PlayerIdParam;

        // Only the special option adds a type field ("BULK"); the normal request carries just the
        // player id parameters.
        if( 1 == selectIndex )
            param.Add( "type", "BULK" );
        
        NetCommunicator.NewRequest("refill_dungeonkey", param, "RefillDungeonKey", null, HandleResponse).Call(true);

		PlayerDataTracker.Shared.UpdatePlayerTrackingList( new PlayerTrackingType[]{ PlayerTrackingType.USE_RESOURCES } );
    }

    /// <summary>
    /// Failed replies are ignored here; only a successful reply closes the popup and reports the
    /// purchase.
    /// </summary>
    private void HandleResponse(NetCommunicator.Response res)
    {
        if(res.IsSucceed)
        {
            Exit();
            int key_cnt = 0;

            // The count shown comes from selectIndex: 1 reports DungeonKeyPurchaseNumber2, and any
            // other value reports DungeonKeyPurchaseNumber.
            if( 1 == selectIndex )
            {
                key_cnt = GlobalSettingData.Shared.DungeonKeyPurchaseNumber2;
            }
            else
            {
                key_cnt = GlobalSettingData.Shared.DungeonKeyPurchaseNumber;
            }

            ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_BUY_FIN_TITLE"),
                                          string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_FIN_BUY"), key_cnt ), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                          SimpleMessageBoxPopup.Style.CONFIRM );
        }
    }

    /// <summary>
    /// Index 0 checks DungeonKeyPurchaseCost; any other index checks DungeonKeyPurchaseCost2,
    /// matching the price shown for the special option.
    /// </summary>
    public bool CheckedLocalCost()
    {
        if (0 == this.selectIndex)
            return UserHelper.CheckLocalCost(GoodsType.JEWEL, (long)GlobalSettingData.Shared.DungeonKeyPurchaseCost);
        else
            return UserHelper.CheckLocalCost(GoodsType.JEWEL, (long)GlobalSettingData.Shared.DungeonKeyPurchaseCost2);
        
    }
    #endregion
}
