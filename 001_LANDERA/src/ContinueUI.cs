/*
 * Runs a ten-second continue countdown: Update drains timer, drives a progress bar and a digit
 * sprite, and calls Exit once the count runs out. OK, Cancel and Exit report through OnClose,
 * which is detached before it is invoked so at most one result is reported. Set supplies the
 * chapter's continue price; until it is called the cost stays int.MaxValue. The static inpurchase
 * flag pauses the countdown while the buy-jewels popup is open.
 */
using UnityEngine;

/// <summary>
/// Continue UI
/// </summary>
public class ContinueUI : Popup
{
    // UI
    public Transform tmBtnCancel = null;
    public Transform tmBtnOk = null;
    public tk2dSprite CountDown;
    public tk2dUIProgressBar CountDownBar;
    public GameObject BtnBuy;
    public tk2dTextMesh price;
    public tk2dTextMesh price2;
    public event PopupResultDelegate OnClose;
    public float timer = 10;
    /// <summary>
    /// Static, so it is shared by every instance; in this class only a CANCEL from the shop confirm
    /// popup clears it.
    /// </summary>
    public static bool inpurchase = false;
    private int _continueCost = int.MaxValue;
    
    private void Update() {
        if (inpurchase == false)
        {
            BtnBuy.SetActive(PlayerInfo.Shared.Jewels < _continueCost);

            // The cast truncates toward zero, so timer 3.7 gives 3 (sprite 03, bar 0.37), and any
            // value from -0.99 to 0.99 gives 0.
            int numbers = (int)timer / 1;
            CountDownBar.Value = timer / 10.0f;

            if (numbers >= 10)
            {
                CountDown.SetSprite("ui_ingame_wavetxt_09");
            }
            else if (numbers >= 0)
            {
                CountDown.SetSprite("ui_ingame_wavetxt_0" + numbers);
            }
            else
            {
                CountDown.SetSprite("ui_ingame_wavetxt_00");
            }

            // Because of truncation, numbers first falls below -1 when timer reaches -2, so Exit
            // comes about twelve seconds after a timer of 10.
            if (numbers < -1)
            {
                Exit();
            }
            timer -= Time.deltaTime;
        }
    }

    public SpriteButtonController BtnOk
	{
		get { return tmBtnOk == null ? null : tmBtnOk.GetComponent<SpriteButtonController>(); }
	}

    public SpriteButtonController BtnCancel
	{
		get { return tmBtnCancel == null ? null : tmBtnCancel.GetComponent<SpriteButtonController>(); }
	}

	public override void Init()
	{
		if ( BtnOk != null )
		{
			BtnOk.OnClick += btn_ok_OnClickHandler;
			BtnOk.ActiveButton(null);
		}

		if ( BtnCancel != null )
		{
			BtnCancel.OnClick += btn_cancel_OnClickHandler;
			BtnCancel.ActiveButton(null);
		}
	}

	public override void Exit()
	{
		// Clearing OnClose first means a later Exit or button click finds no handler; with no
		// subscriber the popup just removes itself from the popup list.
		if ( OnClose != null )
		{
			PopupResultDelegate temp = OnClose;
			OnClose = null;
			temp(this, PopupResult.CANCEL );
		}
		else
		{
			PopupUIManager.Shared.ListPop(this);
		}
    }

    private void btn_buy() {
        inpurchase = true;
        ShopCategoryGoods goods = ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_JEWEL, "SHOP_ITEM_JEWEL_F_WS");
        ShopConfirmUI ui = PopupUIManager.Shared.CreatePopup( PopupType.ShopConfirmBattleUI, true ).GetComponent<ShopConfirmUI>();
        ui.SetBattlePopup(goods);
        ui.OnClose += delegate(Popup p, PopupResult result)
        {
            switch (result) {
                case PopupResult.CANCEL:
                    inpurchase = false;
                    break;
                case PopupResult.OK:
                    LSHSPController.Shared.Purchase(goods.Platform_item_id);
                    if (LSHSPCallbackManager.finishedBuy) {
                        LSHSPCallbackManager.finishedBuy = false;
                    }
                    // On OK the platform purchase is started and the countdown restarts at 10;
                    // inpurchase stays set here.
                    timer = 10;
                    break;
            }
            p.Exit();
        };
    }

	private void btn_ok_OnClickHandler(ButtonBaseController btn)
	{
		AudioManager.Shared.Play( "SND_MESSAGE_CHECK" );

		if ( OnClose != null )
		{
			PopupResultDelegate temp = OnClose;
			OnClose = null;
			temp(this, PopupResult.OK );
		}
	}

	private void btn_cancel_OnClickHandler(ButtonBaseController btn)
	{
		AudioManager.Shared.Play( "SND_MESSAGE_CANCEL" );

		if ( OnClose != null )
		{
			PopupResultDelegate temp = OnClose;
			OnClose = null;
			temp(this, PopupResult.CANCEL );
		}
	}
    
    public void Set(ChapterDefinition def) {
        _continueCost = def.ContinueCost;
        price.text = _continueCost.ToString();
        price2.text = _continueCost.ToString();
    }
}
