/*
 * Renders one shop entry and runs its purchase flow: Init (regular items) or InitForSpecialTab
 * (special-tab items shown from a downloaded image) stores the ShopCategoryGoods record and sets
 * every label, sprite and layer, and Update then redraws cooldown, monthly and sale-limit timers
 * each frame. The buy button enters tk2dEvent_BuyItem, which runs CheckPurchasable and then starts
 * a store purchase, opens a popup for the reward type, or opens a confirmation popup whose OK
 * sends a "buy" or "buy_special" request. HandleResponse and HandleResponse2 process those
 * replies, update the locally stored per-period purchase record and open reward popups. The state
 * shared by these steps is _data, the two lock flags and the cached timer values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One of the two Init methods has to run before Update or any button handler, because all of them
/// read _data. The public tk2dEvent_ methods are the button entry points.
/// </summary>
public class ShopItem : MonoBehaviour 
{	
	/// <summary>
	/// Written only by InitForSpecialTab. It is treated as a localization key and resolved through
	/// DynamicTextLocaleDefinition before tk2dEvent_BuySpecialItem and Co_LoadImage use it.
	/// </summary>
	private string imageURL = string.Empty;
	
	/// <summary>
	/// The item record behind every label and request. Every method, Update included, reads it
	/// without a null check, so one of the Init methods must have assigned it first.
	/// </summary>
	private ShopCategoryGoods _data;
	/// <summary>
	/// Set true when an Init method accepts its data. SetContentsByCostType sets it back to false
	/// when an IAP item's product info can't be found.
	/// </summary>
	public bool IsSucceedInit{get;private set;}
	/// <summary>
	/// Receives BuyItemEffect and CreateConfirmPopup_Special calls. Both calls are guarded by a
	/// null check, and OnDestroy clears the field.
	/// </summary>
	private ShopUIManager _parent;
	
	[SerializeField]
	private tk2dTextMesh txtName;

	[SerializeField]
	private tk2dTextMesh txtLimit;

	[SerializeField]
	private tk2dTextMesh txtDescription;
	
	[SerializeField]
	private tk2dTextMesh txtDescription2;

	[SerializeField]
	private tk2dTextMesh txtDescription3;

	[SerializeField]
	private GameObject goDescBg;
	
	[SerializeField]
	private tk2dSprite sprItem;
	
	[SerializeField]
	private tk2dSprite sprItemCostume;
	
	[SerializeField]
	private tk2dSpriteFromTexture sprItemTexture;
	
	[SerializeField]
	private tk2dSprite sprLightBG;
	
	[SerializeField]
	private GameObject goClassBg;
	
	[SerializeField]
	private tk2dSprite sprClass;
	
	[SerializeField]
	private tk2dSprite sprCostType;
	
	[SerializeField]
	private tk2dTextMesh txtCost;
	
	[SerializeField]
	private tk2dTextMesh txtCost2;
	
	[SerializeField]
	private tk2dTextMesh txtCostIAP;
	
	[SerializeField]
	private GameObject goOnetime;

	[SerializeField]
	private tk2dSprite sprRibbon;

	[SerializeField]
	private tk2dTextMesh txtRibbon;
	
	[SerializeField]
	private tk2dSlicedSprite sprButton;
	
	[SerializeField]
	private tk2dTextMesh txtButton;
	
	/// <summary>
	/// goldStyle, jewelStyle, cashStyle and pointStyle are assigned to the tk2dTextBoxHelper on the
	/// price label that is in use. cashStyle is used only for IAP prices.
	/// </summary>
	[SerializeField]
	private tk2dTextBoxStyleData goldStyle;
	
	[SerializeField]
	private tk2dTextBoxStyleData jewelStyle;
	
	[SerializeField]
	private tk2dTextBoxStyleData cashStyle;

	[SerializeField]
	private tk2dTextBoxStyleData pointStyle;

	[SerializeField]
	private GameObject goJewel;
	
	[SerializeField]
	private GameObject goGold;
	
	[SerializeField]
	private GameObject goExpBuff;
	
	[SerializeField]
	private GameObject goMonthly;

	[SerializeField]
	private tk2dTextMesh txtMonthly;
	
	[SerializeField]
	private GameObject goMonthlyBeforePurchased;
	
	[SerializeField]
	private tk2dTextMesh txtMonthlyBeforeCrystalCnt;
	
	[SerializeField]
	private GameObject goMonthlyAfterPurchased;
	
	[SerializeField]
	private tk2dTextMesh _txtRemainTimeToRefill;
	[SerializeField]
	private tk2dTextMesh _txtRemainDaysTotalRefillCount;
	
	[SerializeField]
	private GameObject goMonthlyAfterPurchasedPoint;
	
	[SerializeField]
	private tk2dTextMesh _txtRemainTimeToRefillPoint;
	[SerializeField]
	private tk2dTextMesh _txtRemainDaysTotalRefillCountPoint;

	[SerializeField]
	private GameObject goBonusJewel;
	
	[SerializeField]
	private tk2dSprite sprCrystal;
	
	[SerializeField]
	private tk2dTextMesh txtCrystal;
	
	[SerializeField]
	private tk2dSprite sprHonor;
	
	[SerializeField]
	private tk2dTextMesh txtHonor;
	
	/// <summary>
	/// Possible parents for the bonus crystal row. trTop is used when an honor bonus row also
	/// shows, trCenter when the crystal row is alone.
	/// </summary>
	[SerializeField]
	private Transform trTop;
	
	[SerializeField]
	private Transform trCenter;
	
	[SerializeField]
	private GameObject goBonusGold;
	
	[SerializeField]
	private tk2dSprite sprBonusGold;
	
	[SerializeField]
	private tk2dTextMesh txtBonusGold;
	
	[SerializeField]
	private GameObject goPointLayer;
	
	[SerializeField]
	private tk2dTextMesh txtPoint;
	
	[SerializeField]
	private GameObject goLockLayer;
    
	[SerializeField]
	private GameObject pointPeriod;
	
	[SerializeField]
	private tk2dTextMesh txtBorder;

	[SerializeField]
	private GameObject goBorder;

	/// <summary>
	/// Off after every Init call. Turned on only by Init's DISCOUNT event branch.
	/// </summary>
	public GameObject promotionDiscount;
	public tk2dTextMesh txtPromotionButton;
	
	/// <summary>
	/// When goDiscount is active, tk2dEvent_BuyItem copies preCost and discountCost into the
	/// confirmation popup.
	/// </summary>
	public GameObject goDiscount;
	public tk2dTextMesh preCost;
	public tk2dTextMesh discountCost;

	/// <summary>
	/// Local Y positions for txtDescription. SetRibbon resets to the common value on every call and
	/// uses the monthly value only for a PERIOD_ITEM that has not been bought.
	/// </summary>
	private float _kPOS_Y_DESCRIPTION_COMMON = -70;
	private float _kPOS_Y_DESCRIPTION_MONTHLY = -46;

	/// <summary>
	/// CheckPurchasable blocks a purchase while either flag is set. Update and both Init methods
	/// maintain them.
	/// </summary>
	private bool isLockedCooltime = false;
	private bool isLockedLimit = false;
	/// <summary>
	/// Last remaining-seconds values Update drew. Labels are rewritten only when the value changes.
	/// Both start at 0, so a status that is 0 from the start keeps whatever Init drew.
	/// </summary>
	private double lastRemainCooltime = 0;
	private double lastRemainLimittime = 0;
    
	/// <summary>
	/// Called every frame. It refreshes the monthly timers, the cooldown or free-chance text of BUY
	/// and COUNT3 items, and the sale-limit countdown. Each section writes labels that the Init
	/// methods have already laid out.
	/// </summary>
	public void Update()
	{
		// TimeForNext is formatted from tim.Hours, so whole days drop out: 90061 s (1 d 1 h 1 m 1
		// s) shows "01:01:01". The whole days of Timeleft go into the remaining-days text.
		if (_data.eRibbonType == RibbonType.PERIOD_ITEM && Googlepriceinfo.Ismonthly == true)
		{
			TimeSpan tim = TimeSpan.FromSeconds(Googlepriceinfo.TimeForNext);
			_txtRemainTimeToRefill.text = string.Format("{0:00}:{1:00}:{2:00}", tim.Hours, tim.Minutes, tim.Seconds);
			
			tim = TimeSpan.FromSeconds(Googlepriceinfo.Timeleft);
			_txtRemainDaysTotalRefillCount.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_REMAINS"), tim.Days);
		}

		// The point variant writes its own pair of labels but takes its day count from the same
		// Timeleft value as the branch above.
		if (_data.eRibbonType == RibbonType.PERIOD_ITEM_POINT && Googlepriceinfo.IsmonthlyPoint == true)
		{
			TimeSpan tim = TimeSpan.FromSeconds(Googlepriceinfo.TimeForNextPoint);
			_txtRemainTimeToRefillPoint.text = string.Format("{0:00}:{1:00}:{2:00}", tim.Hours, tim.Minutes, tim.Seconds);
			
			tim = TimeSpan.FromSeconds(Googlepriceinfo.Timeleft);
			_txtRemainDaysTotalRefillCountPoint.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_REMAINS"), tim.Days);
		}

		switch (_data.SaleType)
		{
		case ShopSaleType.BUY:
		{
			ShopCategorySpecialStatus status = ShopCategorySpecialStatus.GetStatus(_data.Keyname);
			// Comparing with the cached value keeps the SetContentsByCostType call below from
			// running every frame.
			if (this.lastRemainCooltime != status.RemainSeconds)
			{
				lastRemainCooltime = status.RemainSeconds;
				
				if (status.RemainSeconds > 0)
				{
					TimeSpan tim = TimeSpan.FromSeconds(status.RemainSeconds);
					
					// FREE hides the currency icon and txtCost and shows txtCost2 with the free
					// text. The next statement then replaces that text with the timer, so this
					// call must come first.
					SetContentsByCostType(GoodsType.FREE);
					
					// TotalHours is used here, so hours can pass 24: 90061 s shows "25:01:01".
					txtCost2.text = string.Format("{0:00}:{1:00}:{2:00}",
					                              (int)tim.TotalHours,
					                              tim.Minutes,
					                              tim.Seconds);
					isLockedCooltime = true;
				}
				else
				{
					// When the cooldown ends, the real price comes back. For IAP items this
					// repeats the product lookup in SetContentsByCostType.
					SetContentsByCostType(this._data.CostType);
					isLockedCooltime = false;
				}
			}
		}
			break;
		case ShopSaleType.COUNT3:
		{
			ShopCategorySpecialStatus status = ShopCategorySpecialStatus.GetStatus(_data.Keyname);
			
			if (this.lastRemainCooltime != status.RemainSeconds)
			{
				lastRemainCooltime = status.RemainSeconds;
				
				if (status.RemainSeconds <= 0)
				{
					// With no cooldown running, the chance text gets 0 and 3 as its two format
					// arguments.
					txtDescription2.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_CHANCE"), 0, (3));
					isLockedCooltime = false;
				}
				else if (status.Count < 3)
				{
					// Fewer than 3 uses keeps the item buyable even while a timer runs. The count
					// and 3 go into the chance text.
					txtDescription2.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_CHANCE"),
					                                            status.Count,
					                                            3);
					isLockedCooltime = false;
				}
				else
				{
					// Only at 3 or more uses with time remaining is the timer shown and purchase
					// locked.
					TimeSpan tim = TimeSpan.FromSeconds(status.RemainSeconds);
					
					txtDescription2.text = string.Format("{0:00}:{1:00}:{2:00}",
					                              (int)tim.TotalHours,
					                              tim.Minutes,
					                              tim.Seconds);

					isLockedCooltime = true;
				}
			}
		}
			break;
		}

		// Runs only for IsLimit items, and only when LimitRemainSec has changed since the last
		// frame.
		if (_data.IsLimit && this.lastRemainLimittime != _data.LimitRemainSec )
		{
			this.lastRemainLimittime = _data.LimitRemainSec;
			// Zero still counts as on sale. A negative value means the sale has expired.
			if (_data.LimitRemainSec >= 0)
			{
				TimeSpan tim = TimeSpan.FromSeconds(_data.LimitRemainSec);
				// 200000 s is 2 d 7:33:20 and shows the day text with 2. 7265 s has no whole day
				// and shows "02:01:05".
				if (tim.Days > 0)
				{
					txtDescription3.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_DURATAION_DAY"), tim.Days);
				}
				else
				{
					txtDescription3.text = string.Format("{0:00}:{1:00}:{2:00}",
					                              tim.Hours,
					                              tim.Minutes,
					                              tim.Seconds);
				}

				isLockedLimit = false;
			}
			else
			{
				// On expiry the limit label is swapped for txtDescription2 with the expired text,
				// and purchase is locked. The >= 0 branch above clears the lock if the value
				// becomes non-negative again.
				txtDescription3.gameObject.SetActive(false);
				txtDescription2.gameObject.SetActive(true);
				txtDescription2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_EXPIRE");
				isLockedLimit = true;
			}
		}
	}

	/// <summary>
	/// A null data argument returns at once and leaves all earlier state in place. Otherwise the
	/// steps run in this order: reset state, choose art for the reward type, set the ribbon, set
	/// back-light alpha, fill reward and cost contents, apply any discount, then the point badge
	/// and period-limit lock.
	/// </summary>
	public void Init(ShopUIManager parent, ShopCategoryGoods data)
	{		
		if(data == null) return;
		_parent = parent;
		_data = data;
		// The lock flags are reset here because a reused item would otherwise keep the locks of
		// its previous record.
		IsSucceedInit = true;
		isLockedCooltime = false;
		isLockedLimit = false;
		
		//default setting
		txtName.text = TextLocaleDefinition.GetCurrentLocaleText(_data.ShopName);
		// These visibility defaults are set again inside SetRibbon. The limit branches below
		// depend on the order they are set in.
		txtDescription.gameObject.SetActive(true);
		txtDescription2.gameObject.SetActive(false);
		txtDescription3.gameObject.SetActive(false);
		goDescBg.SetActive(false);

		// Costume rewards use the costume face sprite and a class label, both taken from the
		// CostumeDefinition looked up by RewardKey.
		if (data.RewardType == GoodsType.COSTUME)
		{
			sprItem.gameObject.SetActive(false);
			sprItemTexture.gameObject.SetActive(false);
			sprItemCostume.gameObject.SetActive(true);
			goClassBg.gameObject.SetActive(true);
			
			// SetRibbon resets the visibility of all three description labels, so the sale-limit
			// layout below has to come after it.
			SetRibbon(_data.eRibbonType);
		
			// When KyExtension.IsNullStr rejects RewardKey, the costume sprite, class label and
			// description text keep whatever they had before.
			if(!KyExtension.IsNullStr(data.RewardKey))
			{
				CostumeDefinition costumeDef =
					LocalDatabase.Shared.GetDefinition<CostumeDefinition>(data.RewardKey);

				// costumeDef is used without a null check, so RewardKey must exist in
				// LocalDatabase as a CostumeDefinition.
				sprItemCostume.SetSprite(costumeDef.FaceTexture);
				
				DashExtension.ChangeClassLabelByClass(sprClass, costumeDef.classType);

				if (data.IsLimit)
				{
					// Same countdown rule as Update. Running it here makes the first frame correct
					// and sets isLockedLimit for items already expired before any Update runs.
					if (data.LimitRemainSec >= 0)
					{
						txtDescription.gameObject.SetActive(false);
						txtDescription3.gameObject.SetActive(true);
						goDescBg.SetActive(true);

						// The text format follows Update: any whole day shows the day text,
						// otherwise HH:MM:SS.
						TimeSpan tim = TimeSpan.FromSeconds(data.LimitRemainSec);
						if (tim.Days > 0)
						{
							txtDescription3.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_DURATAION_DAY"), tim.Days);
						}
						else
						{
							txtDescription3.text = string.Format("{0:00}:{1:00}:{2:00}",
							                                     tim.Hours,
							                                     tim.Minutes,
							                                     tim.Seconds);
						}
					}
					else
					{
						txtDescription.gameObject.SetActive(false);
						txtDescription2.gameObject.SetActive(true);
						goDescBg.SetActive(true);
						txtDescription2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_EXPIRE");
						isLockedLimit = true;
					}
				}
				else
				{
					// An empty Description yields empty text and is not passed to localization.
					txtDescription.text = string.IsNullOrEmpty(_data.Description) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(_data.Description);
				}
			}
		}
		else
		{
			sprItem.gameObject.SetActive(true);
			sprItemTexture.gameObject.SetActive(false);
			sprItemCostume.gameObject.SetActive(false);
			goClassBg.gameObject.SetActive(false);

			// The description is set before SetRibbon. For PERIOD_ITEM_POINT, SetRibbon replaces
			// it with its own localized text.
			sprItem.SetSprite(_data.Image);
			txtDescription.text = string.IsNullOrEmpty(_data.Description) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(_data.Description);
			SetRibbon(_data.eRibbonType);                
		}
		// Only the alpha of the back light changes. Its RGB is kept.
		sprLightBG.color = new Color(sprLightBG.color.r, 
			                               sprLightBG.color.g, 
			                               sprLightBG.color.b, 
			                               _data.BackLightOpacity);

		// 할인세일 ui setting
		this.promotionDiscount.SetActive(false);

		// 할인 구매창 세팅
		this.goDiscount.SetActive(false);

		// Reward contents come first and cost contents second. The cost call re-enables txtCost,
		// so the discount block below has to run after it to hide that label again.
		SetContentsByRewardType(_data.RewardType);		
		SetContentsByCostType(_data.CostType);
		
		// A non-empty EventText turns the discount display on when the event table contains any
		// DISCOUNT entry. Entries are not matched to this item, and each DISCOUNT entry repeats
		// the same assignments.
		if (data.EventText != null && data.EventText != string.Empty)
		{
			var defTable = LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>();
			foreach (ShopCategoryEventDefinition eventData in defTable.Values)
			{
				if (eventData.EventType == ShopEventType.DISCOUNT)
				{
					this.promotionDiscount.SetActive(true);
					this.txtPromotionButton.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(data.EventText);
					this.txtCost.gameObject.SetActive(false);
					this.goDiscount.SetActive(true);
					// The struck price is CostAmount and the offered price is DiscountPrice, both
					// as plain integer strings.
					this.preCost.text = data.CostAmount.ToString();
					this.discountCost.text = data.DiscountPrice.ToString();
				}
			}
		}
		

		// The point badge needs the point shop open and a positive point value. It never shows on
		// PERIOD_ITEM_POINT entries, which use pointPeriod.
		if( GlobalSettingData.Shared.isPointShopOpen
			&& data.point > 0
			&& _data.eRibbonType != RibbonType.PERIOD_ITEM_POINT )
		{
			goPointLayer.SetActive(true);
			txtPoint.text = string.Format("{0}", data.point);
		}
		else
		{
			goPointLayer.SetActive(false);
		}

		// The lock overlay is off by default and returns only when the current period's purchase
		// cap has been reached.
		goLockLayer.SetActive(false);
		if(_data.resetPeriod!=ShopSaleType.NONE)
		{
			// The per-item purchase record is keyed by Keyname. A missing record means no purchase
			// has been recorded locally.
			PlayerShopLimitData progress_data = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(_data.Keyname);
			
			if(progress_data!=null)
			{
				int pointer = 0;
				
				
				// The pointer is computed the same way in CheckPurchasable, HandleResponse,
				// RefreshItem and CheckResetPeriod. All five must stay identical or they will
				// disagree on whether the cap is reached. A resetPeriod outside these three cases
				// leaves the pointer at 0.
				switch(_data.resetPeriod)
				{
				case ShopSaleType.DAY:
					// For month 7, day 4 of year Y the value is Y*10000+704, so it changes every
					// UTC day.
					pointer = DateTime.UtcNow.Year*10000+DateTime.UtcNow.Month*100+DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
					Calendar cal = CultureInfo.InvariantCulture.Calendar;
					// The invariant culture's Gregorian calendar is used with weeks starting on
					// Monday and the FirstDay rule, so week 1 is the week holding January 1. Week
					// 12 of year Y gives Y*100+12.
					pointer = DateTime.UtcNow.Year*100+cal.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				case ShopSaleType.MONTH:
					// Month 11 of year Y gives Y*100+11, so the value changes each UTC month.
					pointer = DateTime.UtcNow.Year*100+DateTime.UtcNow.Month;
					break;
				}
				
				// The lock needs the stored period type and pointer to match the current period
				// and buyCount to have reached purchaseLimit. With limit 3 and buyCount 3 in the
				// same day the item is locked; once the pointer moves on, the record no longer
				// matches and the item unlocks even though buyCount is still 3.
				if(_data.resetPeriod==progress_data.periodType && pointer==progress_data.pointer && _data.purchaseLimit <= progress_data.buyCount )
				{
					goLockLayer.SetActive(true);
				}
			}
			
			// The limit label shows whenever a reset period is set, as buyCount against
			// purchaseLimit, or 0 against the limit when there is no record.
			this.txtLimit.gameObject.SetActive(true);
			
			if(progress_data!=null)
			{
				this.txtLimit.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR_COUNT_LIMIT"),
				                                   progress_data.buyCount, (_data.purchaseLimit));
			}
			else
			{
				this.txtLimit.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR_COUNT_LIMIT"),
				                                   0, (_data.purchaseLimit));
			}
		}
	}

	/// <summary>
	/// Sets up a special-tab entry whose art is a texture loaded from imageURL instead of a sprite.
	/// Texts go through DynamicTextLocaleDefinition. When parent or data is null it returns null
	/// and a null URL and changes nothing.
	/// </summary>
	public tk2dSpriteFromTexture InitForSpecialTab(ShopUIManager parent, ShopCategoryGoods data, out string imageURL)
	{		
		if(parent==null || data == null)
		{
			imageURL = null;
			return null;
		}
		_parent = parent;
		_data = data;
		IsSucceedInit = true;
		isLockedCooltime = false;
		isLockedLimit = false;

		// Special-tab entries never show the point badge or the period lock overlay. No
		// period-limit handling happens here.
		goPointLayer.SetActive(false);
		goLockLayer.SetActive(false);
		
		//default setting
		txtName.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.ShopName);
		txtDescription.gameObject.SetActive(true);
		txtDescription2.gameObject.SetActive(false);
		txtDescription3.gameObject.SetActive(false);
		
		// RibbonType.NONE clears ribbons, the monthly layer and the secondary descriptions. It
		// must run before the SaleType switch, which may turn txtDescription2 back on.
		SetRibbon(RibbonType.NONE);
		// UNKNOWN matches no reward group, so the jewel, gold and exp-buff groups are all hidden
		// and no bonus row is built.
		SetContentsByRewardType(GoodsType.UNKNOWN);
		
		switch(data.SaleType)
		{
		case ShopSaleType.BUY:
			string free;
			
			// The localized Description is used when it gives non-empty text. Otherwise the free
			// description text is used.
			free = string.Empty;
			if(!string.IsNullOrEmpty(_data.Description))
			{
				free = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Description);
			}
			if(string.IsNullOrEmpty(free))
			{
				free = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_FREE_DESC");
			}
			txtDescription.text = free;
			
			// Same cooldown rule as Update's BUY branch, applied once so the entry starts in the
			// right state.
			ShopCategorySpecialStatus status =  ShopCategorySpecialStatus.GetStatus(_data.Keyname);
			
			if (status.RemainSeconds > 0)
			{
				TimeSpan tim = TimeSpan.FromSeconds(status.RemainSeconds);
				SetContentsByCostType(GoodsType.FREE);
				
				txtCost2.text = string.Format("{0:00}:{1:00}:{2:00}",
				                              (int)tim.TotalHours,
				                              tim.Minutes,
				                              tim.Seconds);
				isLockedCooltime = true;
			}
			else
			{
				SetContentsByCostType(data.CostType);
			}
			break;
		// COUNT3 shows its chance count or timer in txtDescription2. The price is always shown
		// through SetContentsByCostType, even while locked.
		case ShopSaleType.COUNT3:
			txtDescription.gameObject.SetActive(false);
			txtDescription2.gameObject.SetActive(true);
			
			ShopCategorySpecialStatus status2 =  ShopCategorySpecialStatus.GetStatus(_data.Keyname);
			
			// Same three cases as Update: no cooldown gives 0 of 3, under 3 uses gives count of 3,
			// otherwise a timer plus the lock.
			if (status2.RemainSeconds <= 0)
			{
				txtDescription2.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_CHANCE"),
				                                     0, (3));
			}
			else if (status2.Count < 3)
			{
				
				txtDescription2.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_CHANCE"),
				                                     status2.Count, 3);
			}
			else
			{
				TimeSpan tim = TimeSpan.FromSeconds(status2.RemainSeconds);
				
				txtDescription2.text = string.Format("{0:00}:{1:00}:{2:00}",
				                                     (int)tim.TotalHours,
				                                     tim.Minutes,
				                                     tim.Seconds);
				isLockedCooltime = true;
			}
			SetContentsByCostType(data.CostType);
			break;	
		// CUSTOM and CUSTOM_REPEAT use the same description fallback as BUY. Any other SaleType
		// leaves the description text and the cost area as they were.
		case ShopSaleType.CUSTOM:
		case ShopSaleType.CUSTOM_REPEAT:
			string value;
			
			value = string.Empty;
			if(!string.IsNullOrEmpty(_data.Description))
			{
				value = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Description);
			}
			if(string.IsNullOrEmpty(value))
			{
				value = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_FREE_DESC");
			}
			txtDescription.text = value;
			
			SetContentsByCostType(_data.CostType);
			break;
		}


		// The border label shows only for CUSTOM_REPEAT with a non-empty DescriptionRepeat.
		if (_data.SaleType == ShopSaleType.CUSTOM_REPEAT && !string.IsNullOrEmpty(_data.DescriptionRepeat))
		{
			this.goBorder.SetActive(true);
			this.txtBorder.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.DescriptionRepeat);
		}
		else
		{
			this.goBorder.SetActive(false);
		}

		// The texture sprite is the only visible item art for special entries. The costume class
		// label is hidden too.
		sprItem.gameObject.SetActive(false);
		sprItemTexture.gameObject.SetActive(true);
		sprItemCostume.gameObject.SetActive(false);
		goClassBg.gameObject.SetActive(false);

		// The URL is both returned and stored. The stored copy is read later by
		// tk2dEvent_BuySpecialItem and Co_LoadImage.
		imageURL = _data.ImageURL;
		this.imageURL = _data.ImageURL;
		
		sprLightBG.color = new Color(sprLightBG.color.r, 
		                             sprLightBG.color.g, 
		                             sprLightBG.color.b, 
		                             _data.BackLightOpacity);
		
		// 할인세일 ui setting
		this.promotionDiscount.SetActive(false);
		
		// 할인 구매창 세팅
		this.goDiscount.SetActive(false);

		// Returning sprItemTexture along with imageURL gives the caller the sprite that should
		// receive the image at that URL.
		return sprItemTexture;
	}

	/// <summary>
	/// Clearing the parent makes the null checks in HandleResponse and HandleResponse2 skip parent
	/// calls for replies that arrive afterwards.
	/// </summary>
	private void OnDestroy()
	{
		_parent = null;
	}

	/// <summary>
	/// Local X where SetContentsByCostType places txtCost. The JPY and CNY IAP prices are also
	/// written to txtCost at this position.
	/// </summary>
	private const float _kPOS_X_COST = 17;
	
	/// <summary>
	/// Resets the ribbon, discount button, one-time badge, monthly layer and description layout,
	/// then configures them for one ribbon type. PERIOD_ITEM and PERIOD_ITEM_POINT read _data, so
	/// _data must already be assigned.
	/// </summary>
	private void SetRibbon(RibbonType eRibbonType)
	{
		goOnetime.SetActive(eRibbonType == RibbonType.PURCHACE_ONCE);

		// BEST_OFFER and MOST_POPULAR use the ribbon sprite, and OFF8 and OFF14 use the button.
		// Every other type hides both.
		sprRibbon.gameObject.SetActive(eRibbonType == RibbonType.BEST_OFFER || eRibbonType == RibbonType.MOST_POPULAR);
		sprButton.gameObject.SetActive(eRibbonType == RibbonType.OFF8 || eRibbonType == RibbonType.OFF14);
		txtName.gameObject.SetActive(true);
        
		//default setting
		txtDescription.gameObject.SetActive(true);
		// The Y position is reset on every call because the PERIOD_ITEM branch may have moved the
		// label to the monthly position.
		txtDescription.gameObject.SetLocalY(_kPOS_Y_DESCRIPTION_COMMON);
		txtDescription2.gameObject.SetActive(false);
		txtDescription3.gameObject.SetActive(false);
		goMonthly.SetActive(false);
        
		if( eRibbonType == RibbonType.BEST_OFFER )
		{
			sprRibbon.SetSprite("ui_shop_btndeco_04");
			txtRibbon.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_BEST_OFFER");
		}
		else if( eRibbonType == RibbonType.MOST_POPULAR )
		{
			sprRibbon.SetSprite("ui_shop_btndeco_05");
			txtRibbon.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_MOST_POPULAR");
		}
		else if( eRibbonType == RibbonType.PERIOD_ITEM )
		{
			// PERIOD_ITEM hides the regular name and shows the shop name inside the monthly layer.
			txtName.gameObject.SetActive(false);
			goMonthly.SetActive(true);
			txtMonthly.text = TextLocaleDefinition.GetCurrentLocaleText(_data.ShopName);
			
			// While Ismonthly is true, the after-purchase layer shows the timers Update maintains
			// and the description is hidden. Otherwise the before-purchase layer shows "+" and the
			// reward amount (300 gives "+300"), and the description moves from -70 to -46.
			if(Googlepriceinfo.Ismonthly == true)
			{
				goMonthlyAfterPurchased.SetActive(true);
				goMonthlyBeforePurchased.SetActive(false);
				txtDescription.gameObject.SetActive(false);
			}
			else
			{
				goMonthlyAfterPurchased.SetActive(false);
				goMonthlyBeforePurchased.SetActive(true);
				txtMonthlyBeforeCrystalCnt.text = string.Format("+{0}", _data.RewardAmount);
				txtDescription.gameObject.SetLocalY(_kPOS_Y_DESCRIPTION_MONTHLY);
			}			

			// Moves the point badge to local Y 33 to fit the monthly layout.
			goPointLayer.transform.SetLocalY(33);
		}
		else if( eRibbonType == RibbonType.PERIOD_ITEM_POINT )
		{
			// PERIOD_ITEM_POINT uses pointPeriod in place of the item sprite. Init also skips the
			// point badge for this ribbon.
			pointPeriod.SetActive(true);
			sprItem.gameObject.SetActive(false);
			
			if(Googlepriceinfo.IsmonthlyPoint == true)
			{
				goMonthlyAfterPurchasedPoint.SetActive(true);
				txtDescription.gameObject.SetActive(false);
			}
			else
			{
				goMonthlyAfterPurchasedPoint.SetActive(false);
				txtDescription.gameObject.SetActive(true);
				// Localizes Description with no empty check and overwrites any description set
				// earlier in Init.
				txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(_data.Description);
			}
		}
		else if(eRibbonType == RibbonType.OFF8)
			txtButton.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_8_OFF");
		else if(eRibbonType == RibbonType.OFF14)
			txtButton.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_14_OFF");
	}

	/// <summary>
	/// Shows the reward group for jewel, gold or exp-buff rewards and builds the bonus row for gold
	/// and jewel rewards. Any other type hides all three groups.
	/// </summary>
	private void SetContentsByRewardType(GoodsType type)
	{
		goJewel.SetActive( type == GoodsType.JEWEL );
		goGold.SetActive( type == GoodsType.GOLD );
		goExpBuff.SetActive( type == GoodsType.EXP_BUFF );
		
		if( type == GoodsType.GOLD )
		{
			// The bonus gold row is centred on x = 100 from the icon width plus the estimated text
			// width: a combined width of 80 puts the icon at 60.
			if(_data.BonusGoldCnt > 0)
			{
				goBonusGold.SetActive(true);
				txtBonusGold.text = string.Format("+{0}{1}",_data.BonusGoldCnt, TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOLD"));
				float sumWidth = sprBonusGold.GetBounds().size.x + txtBonusGold.GetEstimatedMeshBoundsForString(txtBonusGold.text).size.x;
				sprBonusGold.gameObject.transform.SetLocalX(100 - (sumWidth * 0.5f));
			}
			else
			{
				goBonusGold.SetActive(false);
			}
		}
		else if( type == GoodsType.JEWEL )
		{
			// BonusJewelPercent is multiplied by RewardAmount directly, so it acts as a fraction:
			// 300 * 0.1 gives "+30", and 305 * 0.1 = 30.5 rounds up to 31.
			if(_data.BonusJewelPercent>0)
			{
				goBonusJewel.SetActive(true);
				
				// Init calls SetRibbon before this method, so hiding the ribbon here overrides a
				// BEST_OFFER or MOST_POPULAR ribbon whenever a jewel bonus shows.
				sprRibbon.gameObject.SetActive(false);
				// With an honor bonus, the crystal row moves under trTop and the honor row is
				// centred. Without one, the crystal row moves under trCenter and the honor row is
				// hidden.
				if(_data.BonusHonor>0)
				{
					sprHonor.gameObject.SetActive(true);
					sprCrystal.gameObject.transform.parent = trTop;
					
					txtHonor.text = string.Format("+{0} {1}", _data.BonusHonor, TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR"));
					
					float width = sprHonor.GetBounds().size.x + txtHonor.GetEstimatedMeshBoundsForString(txtHonor.text).size.x;
					
					// Shifting the icon left by half the icon-plus-label width centres the row on
					// its parent: a width of 120 puts the icon at -60.
					sprHonor.gameObject.transform.localPosition = new Vector3(-width*0.5f, 0, 0);
				}
				else
				{
					sprHonor.gameObject.SetActive(false);
					sprCrystal.gameObject.transform.parent = trCenter;
				}
				
				txtCrystal.text = string.Format("+{0} {1}", Mathf.CeilToInt(this._data.RewardAmount*this._data.BonusJewelPercent), TextLocaleDefinition.GetCurrentLocaleText("TEXT_JEWEL"));
				
				float widthc = sprCrystal.GetBounds().size.x + txtCrystal.GetEstimatedMeshBoundsForString(txtCrystal.text).size.x;
				
				sprCrystal.gameObject.transform.localPosition = new Vector3(-widthc*0.5f, 0, 0);
				
				// Same badge offset as the monthly layout, making room for the bonus rows.
				goPointLayer.transform.SetLocalY(33);
			}
			else
			{
				goBonusJewel.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Resets the price area to icon plus txtCost at _kPOS_X_COST, then fills it for the cost type.
	/// A type with no case here keeps the icon and txtCost visible with whatever sprite and text
	/// they already had.
	/// </summary>
	private void SetContentsByCostType(GoodsType type)
	{
		sprCostType.gameObject.SetActive(true);
		txtCost.gameObject.SetActive(true);
		txtCost.transform.SetLocalX(_kPOS_X_COST);

		// The IAP label and the secondary cost label start hidden. Only the cases below bring them
		// back.
		txtCostIAP.gameObject.SetActive(false);
		txtCost2.gameObject.SetActive(false);

		switch(type)
		{
		// IAP prices are not shown with the currency icon and txtCost. InitPriceIAP turns on the
		// single label it chooses.
		case GoodsType.IAP:
			sprCostType.gameObject.SetActive(false);
			txtCost.gameObject.SetActive(false);
			txtCost2.gameObject.SetActive(false);
			
			// In effect, the price lookup is skipped only for a PERIOD_ITEM while Ismonthly is
			// true. Every other ribbon, PERIOD_ITEM_POINT included, looks up the price.
			if((_data.eRibbonType != RibbonType.PERIOD_ITEM) || (_data.eRibbonType == RibbonType.PERIOD_ITEM && (Googlepriceinfo.Ismonthly == false)) || (_data.eRibbonType == RibbonType.PERIOD_ITEM_POINT && (Googlepriceinfo.IsmonthlyPoint == false)))
			{
				GoogleProductInfo product = Googlepriceinfo.GetProductInfoByItemid(_data.Platform_item_id);
				if(product == null)
				{
					// When no product info matches Platform_item_id, all price labels stay hidden
					// and the item is marked as failed through IsSucceedInit.
					IsSucceedInit = false;
					return;
				}
				
				InitPriceIAP(product);
			}
			break;
		case GoodsType.JEWEL:
			sprCostType.SetSprite("ui_icon_crystal_01");
			txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = jewelStyle;
			txtCost.text = _data.CostAmount.ToString();
			break;
		case GoodsType.GOLD:
			sprCostType.SetSprite("ui_icon_coin_01");
			txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle;
			txtCost.text = _data.CostAmount.ToString();
			break;
		// HONOR costs use their own icon but share goldStyle for the text.
		case GoodsType.HONOR:
			sprCostType.SetSprite("ui_icon_fame_01");
			txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle;
			txtCost.text = _data.CostAmount.ToString();
			break;
		case GoodsType.POINT:
			sprCostType.SetSprite("ui_icon_card_01");
			txtCost.GetComponent<tk2dTextBoxHelper>().StyleData = this.pointStyle;
			txtCost.text = _data.CostAmount.ToString();
			break;
		// FREE shows the free text in txtCost2. Update and InitForSpecialTab overwrite that text
		// with a timer while a cooldown runs.
		case GoodsType.FREE:
			sprCostType.gameObject.SetActive(false);
			txtCost.gameObject.SetActive(false);
			txtCost2.gameObject.SetActive(true);
			txtCost2.text = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_SPECIAL_FREE");
			break;
		}
	}

	/// <summary>
	/// mPriceAmountMicro is a string in millionths of the currency unit. A null product changes
	/// nothing.
	/// </summary>
	private void InitPriceIAP(GoogleProductInfo product)
	{
		if(product == null) return;

		long result;
		// When parsing fails, result stays 0 and the price shows as zero.
		long.TryParse(product.mPriceAmountMicro, out result);
		
		// "4990000" becomes 4.99f.
		float valueFloat = result * 0.000001f;
		
		string priceString = null;
		tk2dTextMesh target = null;
		if(product.mCurrencyCode == "KRW")
		{
			// KRW prices are multiplied by 1.1 and shown with no decimals: 1000000000 micros →
			// 1000 → 1100 → "KRW 1,100", with the group separator of the current culture.
			valueFloat *= 1.1f;
			
			priceString = product.mCurrencyCode + " " + valueFloat.ToString("n0");
			target = txtCostIAP;
		}
		else if(product.mCurrencyCode == "JPY" || product.mCurrencyCode == "CNY")
		{
			// JPY and CNY show a bare whole number in txtCost beside the re-enabled cash icon:
			// 120000000 micros gives "120".
			priceString = valueFloat.ToString("f0");
			target = txtCost;
			
			sprCostType.gameObject.SetActive(true);
			sprCostType.SetSprite("ui_icon_cash_03_jpy");
		}
		else
		{
			// Every other currency shows its code and two decimals, for example "USD 4.99".
			priceString = product.mCurrencyCode + " " + valueFloat.ToString("f2");
			target = txtCostIAP;
		}
		
		// Whichever label was chosen is shown and styled with cashStyle.
		target.gameObject.SetActive(true);
		target.GetComponent<tk2dTextBoxHelper>().StyleData = cashStyle;
		target.text = priceString;
	}

	/// <summary>
	/// This overload reads mPrice as a price already in whole units, parsed with float.TryParse, so
	/// a failed parse gives 0. KRW gets no 1.1 factor here. Label choice and formats otherwise
	/// match the other overload.
	/// </summary>
	private void InitPriceIAP(StoreProductInfo product)
	{		
		if(product == null) return;
		
		float valueFloat;
		float.TryParse(product.mPrice, out valueFloat);
		
		string priceString = null;
		tk2dTextMesh target = null;
		if(product.mCurrencyIsoCode == "KRW")
		{
			priceString = product.mCurrencyIsoCode + " " + valueFloat.ToString("n0");
			target = txtCostIAP;
		}
		else if(product.mCurrencyIsoCode == "JPY" || product.mCurrencyIsoCode == "CNY")
		{
			priceString = valueFloat.ToString("f0");
			target = txtCost;
			
			sprCostType.SetSprite("ui_icon_cash_03_jpy");
			sprCostType.gameObject.SetActive(true);
		}
		else
		{
			priceString = product.mCurrencyIsoCode + " " + valueFloat.ToString("f2");
			target = txtCostIAP;
		}
		target.GetComponent<tk2dTextBoxHelper>().StyleData = cashStyle;
		target.text = priceString;
		target.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only starts the store purchase for Platform_item_id. Nothing in this method handles the
	/// outcome.
	/// </summary>
	public void BuyIAPItem()
	{
		LSHSPController.Shared.Purchase(_data.Platform_item_id);
	}

	/// <summary>
	/// 상품 구매 버튼을 눌렀을 때 변리조건체크
	/// </summary>
	private bool CheckPurchasable()
	{
		// Checks run in a fixed order: cooldown lock, expired-sale lock, then the per-period cap.
		// The first one that fails shows its popup and returns false.
		if (isLockedCooltime)
		{
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_FREE_GACHA_NOT_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_FREE_GACHA_NOT_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM, null, null
			);

			return false;
		}

		if (isLockedLimit)
		{
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_FAIL_EXPIRE_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_FAIL_EXPIRE_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM, null, null
			);

			return false;
		}

		// Same period match as Init. The popup text depends on resetPeriod, and the final else
		// covers MONTH and any other type that matches.
		if(_data.resetPeriod!=ShopSaleType.NONE)
		{
			PlayerShopLimitData progress_data = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(_data.Keyname);
			
			if(progress_data!=null)
			{
				int pointer = 0;
				
				switch(_data.resetPeriod)
				{
				case ShopSaleType.DAY:
					pointer = DateTime.UtcNow.Year*10000+DateTime.UtcNow.Month*100+DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
					Calendar cal = CultureInfo.InvariantCulture.Calendar;
					pointer = DateTime.UtcNow.Year*100+cal.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				case ShopSaleType.MONTH:
					pointer = DateTime.UtcNow.Year*100+DateTime.UtcNow.Month;
					break;
				}
				
				if(_data.resetPeriod==progress_data.periodType && pointer==progress_data.pointer && _data.purchaseLimit <= progress_data.buyCount )
				{
					if (_data.resetPeriod == ShopSaleType.DAY)
					{
						ServerError.CreateErrorPopup(
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_DAY"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
							SimpleMessageBoxPopup.Style.CONFIRM,
							ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
					}
					else if (_data.resetPeriod == ShopSaleType.WEEK)
					{
						ServerError.CreateErrorPopup(
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_WEEK"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
							SimpleMessageBoxPopup.Style.CONFIRM,
							ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
					}
					else
					{
						ServerError.CreateErrorPopup(
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_MONTH"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
							SimpleMessageBoxPopup.Style.CONFIRM,
							ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
					}

					return false;
				}
			}
		}

		return true;
	}
	/// <summary>
	/// Buy-button handler. After CheckPurchasable, special sale types go to
	/// tk2dEvent_BuySpecialItem, IAP items go to a store purchase, and every other cost type opens
	/// a popup chosen by reward type.
	/// </summary>
	public void tk2dEvent_BuyItem()
	{
		if (!this.CheckPurchasable())
		{
			return;
		}

		// These four sale types always take the special path, whatever their cost type.
		if (_data.SaleType == ShopSaleType.BUY || _data.SaleType == ShopSaleType.COUNT3 || _data.SaleType == ShopSaleType.CUSTOM || _data.SaleType == ShopSaleType.CUSTOM_REPEAT)
		{
			tk2dEvent_BuySpecialItem();
			return;
		}
		
		if(_data.CostType == GoodsType.IAP)
		{
			// Period IAP items need the player to confirm an OK_CANCEL warning first. Only OK
			// calls BuyIAPItem, and cancel passes null.
			if( _data.eRibbonType == RibbonType.PERIOD_ITEM )
			{
				// The check is a case-sensitive substring test on the raw Name key, not on
				// localized text. A match selects the weekly warning text.
				if(_data.Name.Contains("WEEKLY"))
				{
					ServerError.CreateErrorPopup(
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_WARNING_TITLE"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_WEEKLY_WARNING_DESC_CN"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					()=>{ BuyIAPItem();},null);
				}
				else
				{
					ServerError.CreateErrorPopup(
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_WARNING_TITLE"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_WARNING_DESC"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					()=>{ BuyIAPItem();},null);
				}
			}
			else if( _data.eRibbonType == RibbonType.PERIOD_ITEM_POINT )
			{
				ServerError.CreateErrorPopup(
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_WARNING_TITLE"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_2_WARNING_DESC"),TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					()=>{ BuyIAPItem();},null);
			}
			else
			{
				// Every other IAP item starts the store purchase with no confirmation.
				BuyIAPItem();
			}
		}
		else
		{
			if (_data.RewardType == GoodsType.NAME_CHANGE)
			{
				// The name-change popup opens only when UserHelper.CheckLocalCost passes, and it
				// receives the cost and Keyname.
				if( UserHelper.CheckLocalCost(_data.CostType, _data.CostAmount, null) )
				{
					var popup = PopupUIManager.Shared.CreatePopup(PopupType.NickNameChangeUI).GetComponent<NickNameChangeUI>();
					popup.Set(this._data.CostAmount, this._data.Keyname);
				}
			}
			else if(_data.RewardType == GoodsType.COSTUME)
			{
				// When the costume inventory is full, the limit popup opens only while the cap can
				// still grow. Otherwise nothing is shown. Both cases return without buying.
				if(PlayerInfo.Shared.ownCostumes.Count >= PlayerInfo.Shared.CostumeMaxCount)
				{
					if(PlayerInfo.Shared.CostumeMaxCount < GlobalSettingData.Shared.CostumeInvenMax)
					{ 
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
						popup.InvenType = ConseqMaxLimitUI.ETYPE.COSTUME;
					}
					return;
				}
				var cosPopup = PopupUIManager.Shared.CreatePopup(PopupType.ShopCostumeConfirm).GetComponent<ShopCostumeConfirmUI>();
				cosPopup.SetData(_data);
			}
			else if (_data.RewardType == GoodsType.CHOICE_WEAPON)
			{
				// A full weapon inventory opens the limit popup while the cap can still grow.
				// Otherwise it shows an error whose handler goes to weapons.
				if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
				{
					if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
					{
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
						popup.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
					}
					else
					{
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
						                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"), 
						                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
                                                                     SimpleMessageBoxPopup.Style.OK_CANCEL, 
                                                                     ServerError.ErrorHandler.GO_TO_WEAPON, ServerError.ErrorHandler.None);
					}
					return;
				}

				var weaponPopup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponSelectUI).GetComponent<WeaponSelectUI>();
				weaponPopup.SetData(_data, LocalDatabase.Shared.GetDefinition<ShopChoiceGachaDefinition>(_data.Keyname));
			}
			else if (_data.RewardType == GoodsType.CHOICE_HERO)
			{
				// Below the hero cap, the selection popup opens only when a
				// ShopChoiceGachaDefinition exists for Keyname. Otherwise the handler returns.
				if (PlayerInfo.Shared.ownUnits.Count < PlayerInfo.Shared.HeroMaxCount)
				{
					if(LocalDatabase.Shared.GetDefinition<ShopChoiceGachaDefinition>(_data.Keyname)!=null)
					{
						var heroPopup = PopupUIManager.Shared.CreatePopup(PopupType.HeroSelectUI).GetComponent<HeroSelectUI>();
						heroPopup.Set(_data, LocalDatabase.Shared.GetDefinition<ShopChoiceGachaDefinition>(_data.Keyname));
					}
					else
						return;
				}
				else
				{
					if (PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit)
					{
						// At the hero cap while the cap can still grow, this opens
						// ConseqMaxLimitUI and returns.
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
						return;
					}
					else
					{
						//다 차 있어..
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
						                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"), 
						                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
                                                                     SimpleMessageBoxPopup.Style.OK_CANCEL, 
						                                             ServerError.ErrorHandler.GO_TO_HERO, ServerError.ErrorHandler.None);
					}
					return;
				}
			}
			else if (_data.RewardType == GoodsType.CHANGE_OPTION)
			{
				var optionPopup = PopupUIManager.Shared.CreatePopup(PopupType.OptionSelectUI).GetComponent<OptionSelectUI>();
				optionPopup.Set(_data);
			}
			else
			{
				// Generic confirmation popup. The purchase request is sent only from its OnClose
				// handler below.
				var popup = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();
				popup.CostStr = txtCost.text;

				// A visible discount is mirrored into the popup: its plain cost label is hidden,
				// both prices are copied, and its cost icon is placed 70 units left of the popup's
				// discount group.
				if (this.goDiscount.activeSelf)
				{
					popup.txtCost.gameObject.SetActive(false);
					popup.goDiscount.SetActive(true);
					popup.preCost.text = this.preCost.text;
					popup.discountCost.text = this.discountCost.text;
					var bounds = popup.preCost.GetEstimatedMeshBoundsForString(popup.preCost.text);
					popup.spriteCostType.transform.SetLocalX(popup.goDiscount.transform.localPosition.x - 70);
				}

				// The cost icon is set by sprite name and the item art by collection and sprite
				// id, so the popup shows the same images as this entry.
				popup.spriteCostType.SetSprite(sprCostType.GetCurrentSpriteDef().name);
				popup.spriteItem.SetSprite(sprItem.Collection, sprItem.spriteId);
				
				if (_data.RewardType == GoodsType.GOLD && _data.BonusGoldCnt > 0)
				{
					// For gold with a bonus, the amount is the sum, 1000 + 100 gives "1100",
					// followed by the result of KyUtil.StringFilterToExclude on txtName.text with
					// digits and commas.
					popup.txtItemName.text = (_data.RewardAmount + _data.BonusGoldCnt).ToString() + 
						KyUtil.StringFilterToExclude(txtName.text, "0123456789,");
				}
				else
				{
					popup.txtItemName.text = txtName.text;
				}
				
				popup.SetCostStyle(_data.CostType);
				
				// The VIP bonus applies only to gold while IsVIPOn. The rate stays 0 at VIP level
				// 0 or when GetBenefit returns false.
				if( _data.RewardType == GoodsType.GOLD && GlobalSettingData.Shared.IsVIPOn)
				{
					float vipBonusRate = 0.0f;
					object value;
					if( PlayerInfo.Shared.VIPLevel > 0 && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.SHOP_GOLD_BONUS, out value) )
					{
						// The benefit value is unboxed as float, so it must be a boxed float or
						// the cast throws InvalidCastException.
						vipBonusRate = (float)value;
					}
					
					// Rounds up by hand: 1234 * 0.1 = 123.4 truncates to 123 and gets +1 for 124.
					// An exact 50.0 stays 50.
					float vipValue = _data.RewardAmount * vipBonusRate;
					int cnt = (int)vipValue;
					float test = vipValue - cnt;
					if( test > 0 )
						cnt =  cnt + 1;
					
					popup.SetVip(_data.RewardType, cnt);
				}
				
				// The popup closes through p.Exit for every result. Only OK with enough local
				// balance sends the "buy" request.
				popup.OnClose += (Popup p, PopupResult result) =>
				{
					switch (result)
					{
					case PopupResult.CANCEL:
						break;
					case PopupResult.OK:
						// 잔액 체크 
						if( UserHelper.CheckLocalCost(_data.CostType, _data.CostAmount, null) )
						{
							Hashtable param = NetHelper.PlayerIdParam;
							param.Add("itemid", _data.Keyname);
							
							// The exit button stays disabled while the request is in flight.
							// HandleResponse turns it back on only on failure.
							PopupUIManager.Shared.ExitButtonEnable = false;
							
							// The reply goes to HandleResponse, which the RANDOMBOX buy-again
							// action also reuses.
							var request = NetCommunicator.NewRequest("buy", param, "BuyItem", null, HandleResponse);
							request.Call(true);
                            
							// Flags the player-data categories a purchase can change for the
							// tracker.
							PlayerDataTracker.Shared.UpdatePlayerTrackingList(
								PlayerTrackingType.GET_HERO,
								PlayerTrackingType.GET_WEAPON,
								PlayerTrackingType.USER_ATTAINMENT,
								PlayerTrackingType.USER_BUY_TIME,
								PlayerTrackingType.USE_RESOURCES
								);						
						}
						break;
					}
					p.Exit();
				};

			}
		}
	}

	/// <summary>
	/// On success it updates the local per-period record, shows the reward or buy effect, then
	/// calls RefreshItem. On failure it only re-enables the popup exit button.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if( res.IsSucceed == true )
		{
			if(_data.resetPeriod!=ShopSaleType.NONE)
			{
				PlayerShopLimitData progress_data = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(_data.Keyname);
				
				// The first recorded purchase creates a record with buyCount 1 and the current
				// period's pointer, stored through UpdateDefinition.
				if(progress_data==null)
				{
					int pointer = 0;
					
					
					switch(_data.resetPeriod)
					{
					case ShopSaleType.DAY:
						pointer = DateTime.UtcNow.Year*10000+DateTime.UtcNow.Month*100+DateTime.UtcNow.Day;
						break;
					case ShopSaleType.WEEK:
						Calendar cal = CultureInfo.InvariantCulture.Calendar;
						pointer = DateTime.UtcNow.Year*100+cal.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
						break;
					case ShopSaleType.MONTH:
						pointer = DateTime.UtcNow.Year*100+DateTime.UtcNow.Month;
						break;
					}
					
					progress_data = new PlayerShopLimitData();
					progress_data.buyCount = 1;
					progress_data.periodType = _data.resetPeriod;
					progress_data.itemId = _data.Keyname;
					progress_data.pointer = pointer;
					
					LocalDatabase.Shared.UpdateDefinition<PlayerShopLimitData>(progress_data.itemId, progress_data);
				}
				else
				{
					// An existing record has buyCount incremented on the returned object. Its
					// pointer and periodType are left unchanged.
					progress_data.buyCount ++;
				}
			}

			// RANDOMBOX rewards open a single-reward popup showing the item image.
			if(_data.RewardType == GoodsType.RANDOMBOX)
			{
				SingleRewardPopup singleReward = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
				singleReward
					.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
						.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC"))
							.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR_GACHA_POPUP_NAME"))
								.SetImage(_data.Image, new Vector2(1.0f, 1.0f));
				
				// This runs after the count update above, so the purchase just made counts: with
				// limit 3, the third purchase reaches 3 and gets no buy-again button.
				if (CheckResetPeriod() == false)
				{
					// 다시하기를 추가한다
					singleReward.SetOnBuyAgain(() =>
					{
						// 잔액 체크 
						if( UserHelper.CheckLocalCost(_data.CostType, _data.CostAmount, null) )
						{
							Hashtable param = NetHelper.PlayerIdParam;
							param.Add("itemid", _data.Keyname);
							
							PopupUIManager.Shared.ExitButtonEnable = false;
							
							var request = NetCommunicator.NewRequest("buy", param, "BuyItem", null, HandleResponse);
							request.Call(true);

							PlayerDataTracker.Shared.UpdatePlayerTrackingList(
								PlayerTrackingType.GET_HERO,
								PlayerTrackingType.GET_WEAPON,
								PlayerTrackingType.USER_ATTAINMENT,
								PlayerTrackingType.USER_BUY_TIME,
								PlayerTrackingType.USE_RESOURCES
								);
						}
					}, this._data.CostAmount);
				}
			}
			else
			{
				// The effect amount includes any gold bonus: 1000 + 100 shows 1100.
				int rewardAmount = _data.RewardAmount;
				if( _data.RewardType == GoodsType.GOLD && _data.BonusGoldCnt > 0)
				{
					rewardAmount += _data.BonusGoldCnt;
				}

				// The buy effect runs only while a parent is attached.
				if( _parent != null )
				{
					_parent.BuyItemEffect(sprItem, _data.EffectImage ,_data.Particle, rewardAmount, _data.RewardType);
				}

				// After the shop-buy event, checkCgpReward is called with "iap_all" and 1, then
				// with "iap_money" and the gold amount for gold, or with "iap_item" and parseOrder
				// for anything else.
				EventAnalysisManager.Inst.SendEvent( EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, _data.Keyname);
				// Check and Get CGP Reward (BuyAll)
				EventAnalysisManager.Inst.checkCgpReward("iap_all", 1);
				// Check and Get CGP Reward (Money and Item)
				if (_data.RewardType == GoodsType.GOLD)
				{
					EventAnalysisManager.Inst.checkCgpReward("iap_money", rewardAmount);
				}
				else
				{
					EventAnalysisManager.Inst.checkCgpReward("iap_item", _data.parseOrder);
				}
			}
			
			// Runs for every successful reply so the lock overlay and count label show the record
			// that was just updated.
			RefreshItem();
		}
		else
		{
			PopupUIManager.Shared.ExitButtonEnable = true;
		}
	}
	/// <summary>
	/// Re-evaluates the period lock with the same rule as Init. The count label is updated only
	/// when a period is set, and the overlay is turned off when there is no period.
	/// </summary>
	private void RefreshItem()
	{
		bool bLimit = false;
		
		if(_data.resetPeriod!=ShopSaleType.NONE)
		{
			PlayerShopLimitData progress_data = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(_data.Keyname);
			
			if(progress_data!=null)
			{
				int pointer = 0;
				
				
				switch(_data.resetPeriod)
				{
				case ShopSaleType.DAY:
					
					pointer = DateTime.UtcNow.Year*10000+DateTime.UtcNow.Month*100+DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
					Calendar cal = CultureInfo.InvariantCulture.Calendar;
					pointer = DateTime.UtcNow.Year*100+cal.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				case ShopSaleType.MONTH:
					pointer = DateTime.UtcNow.Year*100+DateTime.UtcNow.Month;
					break;
				}
				
				if(_data.resetPeriod==progress_data.periodType && pointer==progress_data.pointer && _data.purchaseLimit <= progress_data.buyCount )
				{
					bLimit = true;
				}
			}
			
			if(progress_data!=null)
			{
				this.txtLimit.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR_COUNT_LIMIT"),
				                                   progress_data.buyCount, (_data.purchaseLimit));
			}
			else
			{
				this.txtLimit.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR_COUNT_LIMIT"),
				                                   0, (_data.purchaseLimit));
			}
		}
		
		
		if(bLimit)
		{
			goLockLayer.SetActive(true);
		}
		else
		{
			goLockLayer.SetActive(false);
		}
	}

	/// <summary>
	/// Returns true only when a period is set, a record exists, and that record shows the cap
	/// reached in the current period.
	/// </summary>
	private bool CheckResetPeriod()
	{
		bool bLimit = false;
		
		if(_data.resetPeriod!=ShopSaleType.NONE)
		{
			PlayerShopLimitData progress_data = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(_data.Keyname);
			
			if(progress_data!=null)
			{
				int pointer = 0;
				
				
				switch(_data.resetPeriod)
				{
				case ShopSaleType.DAY:
					pointer = DateTime.UtcNow.Year*10000+DateTime.UtcNow.Month*100+DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
					Calendar cal = CultureInfo.InvariantCulture.Calendar;
					pointer = DateTime.UtcNow.Year*100+cal.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				case ShopSaleType.MONTH:
					pointer = DateTime.UtcNow.Year*100+DateTime.UtcNow.Month;
					break;
				}
				
				if(_data.resetPeriod==progress_data.periodType && pointer==progress_data.pointer && _data.purchaseLimit <= progress_data.buyCount )
				{
					bLimit = true;
				}
			}
		}

		return bLimit;
	}

	/// <summary>
	/// Special-tab purchase. Capacity checks run in order for weapons, heroes, breads and add-stat
	/// items, and each full inventory shows a popup and returns. A null RewardTypeList skips all of
	/// them. The balance is checked only when the confirmation popup is accepted.
	/// </summary>
	private void tk2dEvent_BuySpecialItem()
	{
		if(_data.RewardTypeList!=null && (_data.RewardTypeList.Contains(GoodsType.WEAPON) || _data.RewardTypeList.Contains(GoodsType.GACHA_WEAPON)))
		{
			if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
			{
				if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
				{
					var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
					popup.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
				}
				else
				{
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"), 
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
					                                             SimpleMessageBoxPopup.Style.OK_CANCEL, 
					                                             ServerError.ErrorHandler.GO_TO_WEAPON, ServerError.ErrorHandler.None);
				}
				return;
			}
		}

		if(_data.RewardTypeList!=null && (_data.RewardTypeList.Contains(GoodsType.HERO) || _data.RewardTypeList.Contains(GoodsType.GACHA_HERO)))
		{
			if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
			{
				if (PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit)
				{
					var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
					popup.InvenType = ConseqMaxLimitUI.ETYPE.HERO;
					return;
					
				}
				else
				{
					//다 차 있어..
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"), 
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
					                                             SimpleMessageBoxPopup.Style.OK_CANCEL, 
					                                             ServerError.ErrorHandler.GO_TO_HERO, ServerError.ErrorHandler.None);
				}
				return;
			}
		}
		
		if(_data.RewardTypeList!=null && (_data.RewardTypeList.Contains(GoodsType.BREAD) || _data.RewardTypeList.Contains(GoodsType.GACHA_BREAD)))
		{
			if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount)
			{
				if (PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit)
				{
					var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
					popup.InvenType = ConseqMaxLimitUI.ETYPE.BREAD;
					return;
				}
				else
				{
					//다 차 있어..
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_BREAD"), 
					                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
					                                             SimpleMessageBoxPopup.Style.OK_CANCEL, 
					                                             ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER, ServerError.ErrorHandler.None);
				}
				return;
			}
		}

		// check AddStatItem capacity
		if (this._data.RewardTypeList != null && 
			(this._data.RewardTypeList.Contains(GoodsType.ADDSTATITEM) || 
			 this._data.RewardTypeList.Contains(GoodsType.GACHA_ADDSTATITEM)))
		{
			// Add-stat capacity counts every AddStatItemData definition in LocalDatabase and
			// compares the count with AddStatItemMaxCount.
			var defTable = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();
			if (defTable.Length >= PlayerInfo.Shared.AddStatItemMaxCount)
			{
				if (PlayerInfo.Shared.AddStatItemMaxCount < GlobalSettingData.Shared.AddStatItemInvenMax)
				{
					var popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI).GetComponent<ConseqMaxLimitUI>();
					popup.InvenType = ConseqMaxLimitUI.ETYPE.ADDSTAT_ITEM;
					return;
				}
				else
				{
					//다 차 있어..
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_ADDSTAT_ITEM_TITLE"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_ADDSTAT"), 
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
					                             SimpleMessageBoxPopup.Style.OK_CANCEL, 
					                             ServerError.ErrorHandler.GO_TO_ADDSTAT_OF_LEADER, ServerError.ErrorHandler.None);
				}
				return;
			}
		}

		// Shows the cost, cost icon, item art and name in the confirmation popup.
		var popup2 = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();
		
		// 비용 문구 처리
		switch(_data.CostType)
		{
		// FREE copies txtCost2 as shown, which can be the free text or a running cooldown timer.
		case GoodsType.FREE:
			popup2.txtCost.gameObject.SetActive(false);
			popup2.txtCost2.gameObject.SetActive(true);
			popup2.txtCost2.text = this.txtCost2.text;
			break;
		default:
			popup2.CostStr = txtCost.text;
			break;
		}
		
		// 비용 타입 처리
		if (_data.CostType == GoodsType.FREE)
		{
			popup2.spriteCostType.gameObject.SetActive(false);
		}
		else
		{
			// The icon is copied by spriteId from sprCostType.
			popup2.spriteCostType.SetSprite(sprCostType.spriteId);
		}
		
		// 아이템 이미지 처리
		popup2.spriteItem.gameObject.SetActive(false);				
		// The popup always shows texture art. The texture is copied only when the localized
		// imageURL is non-empty; otherwise the popup's texture sprite keeps its own texture.
		popup2.spriteTexture.gameObject.SetActive(true);
		
		{
			string image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(imageURL);
			if(!string.IsNullOrEmpty(image_url))
			{
				popup2.spriteTexture.texture = this.sprItemTexture.texture;
				popup2.spriteTexture.texture.filterMode = FilterMode.Point;
				popup2.spriteTexture.spriteCollectionSize.pixelsPerMeter = 1.0f;
				popup2.spriteTexture.ForceBuild();
				// Point filtering, one pixel per meter and ForceBuild rebuild the sprite for the
				// copied texture. The popup scales it by 3, where Co_LoadImage uses 1.
				popup2.spriteTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(3.0f ,3.0f ,1.0f);
			}
		}
		popup2.txtItemName.text = txtName.text;
		
		popup2.SetCostStyle(_data.CostType);
		popup2.OnClose += (Popup p, PopupResult result) =>
		{
			switch (result)
			{
			case PopupResult.CANCEL:
				break;
			case PopupResult.OK:
				// 잔액 체크 
				if( UserHelper.CheckLocalCost(_data.CostType, _data.CostAmount, null) )
				{
					Hashtable param = NetHelper.PlayerIdParam;
					param.Add("itemid", _data.Keyname);
					
					PopupUIManager.Shared.ExitButtonEnable = false;
					
					// The purchase goes to "buy_special" with HandleResponse2. A status refresh
					// request follows with no callback.
					var request = NetCommunicator.NewRequest("buy_special", param, "BuySpeicalShopItem", null, HandleResponse2);
					request.Call(true);
					
					var requestNewSpecialShopInfo = NetCommunicator.NewRequest("get_specialshop_status", NetHelper.PlayerIdParam, "get_specialshop_status", null, null);
					requestNewSpecialShopInfo.Call(false);

					// Tracks four categories; resource use is not among them on this path.
					PlayerDataTracker.Shared.UpdatePlayerTrackingList(
						PlayerTrackingType.GET_HERO,
						PlayerTrackingType.GET_WEAPON,
						PlayerTrackingType.USER_ATTAINMENT,
						PlayerTrackingType.USER_BUY_TIME
						);
				}
				break;
			}
			p.Exit();
		};
	}

	/// <summary>
	/// Needs a successful reply with a "buy_special" table holding item_list. It opens the reward
	/// presentation for the item's SaleType, or re-enables the exit button when the reply fails or
	/// lacks that key.
	/// </summary>
	private void HandleResponse2(NetCommunicator.Response res)
	{
		if( res.IsSucceed == true && res.JsonHash.ContainsKey("buy_special"))
		{
			Hashtable table = res.JsonHash["buy_special"] as Hashtable;
			
			string shopItemId = table["item_id"] as string;
			ArrayList itemRewardList = table["item_list"] as ArrayList;
			string rewardToken = string.Empty;
			
			// A missing or empty item_list returns without showing anything.
			if (itemRewardList == null || itemRewardList.Count <= 0)
			{
				return;
			}
			
			if ( table.Contains("token") )
			{
				rewardToken = table["token"] as string;
			}
			
			// A top-level token overrides the one inside the "buy_special" table.
			if(res.JsonHash.Contains("token"))
			{
				rewardToken = res.JsonHash["token"] as string;
			}
			
			switch(_data.SaleType)
			{
			case ShopSaleType.CUSTOM_REPEAT:
				// Rewards are placed into lststr by priority, so the list is pre-filled with empty
				// strings up to the reward count.
				List<string> lststr = new List<string>();
				List<string> weaponStrs = new List<string>();
				List<bool> isBreads = new List<bool>();
				int k;
				for (k = 0; k < itemRewardList.Count; k++)
				{
					lststr.Add(string.Empty);
				}

				foreach(Hashtable hashtable in itemRewardList)
				{
					// The priority is boxed as a float and converted to an index, so 2.0 becomes
					// 2. It must lie in 0..Count-1 or the list indexer throws.
					int con = (int)((float)hashtable["priority"]);
					ArrayList ls = hashtable["reward_list"] as ArrayList;
					// Only the first entry of each reward_list is kept.
					lststr[con] = (string)ls[0];
					// is_bread must be present as a bool. Any bread reward sets the new-mail flag.
					bool isBread = (bool)hashtable["is_bread"];
					
					isBreads.Add(isBread);
					string weaponStr = string.Empty;
					if (hashtable.ContainsKey("weapon_id"))
					{
						weaponStr = hashtable["weapon_id"] as string;
					}
					weaponStrs.Add(weaponStr);
					if (isBread)
					{
						PlayerInfo.Shared.HasNewMail = true;
					}
				}
				
				// The priority-0 reward is the headline: its definition is looked up and it is
				// removed from all three lists, and the rest go to ShortGacha. The definition is
				// used without a null check, so the key must exist.
				BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(lststr[0]);
				lststr.RemoveAt(0);
				bool checkbread = isBreads[0];
				isBreads.RemoveAt(0);
				string strweapon = weaponStrs[0];
				weaponStrs.RemoveAt(0);
				
				// A headline grade above 3 opens ShortGacha_B, otherwise ShortGacha_A, with the
				// same arguments.
				if(definition.character.grade>3)
				{
					var g = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_B).GetComponent<ShortGacha>();
					
					g.Set(lststr, definition, isBreads, checkbread, weaponStrs, strweapon, _data);
				}
				else
				{
					var h = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_A).GetComponent<ShortGacha>();
					h.Set(lststr, definition, isBreads, checkbread, weaponStrs, strweapon, _data);
				}
				break;
			case ShopSaleType.CUSTOM:
			{
				// CUSTOM looks only at the first reward entry, through that entry's own item_list
				// and reward_type.
				var table2 = itemRewardList[0] as Hashtable;
				ArrayList itemRewardList2 = table2["item_list"] as ArrayList;
				MailData.EITEM_TYPE itemType = MailData.EITEM_TYPE.UNKNOWN;
				string rewardType = table2["reward_type"] as string;
				
				// reward_type must exactly name a MailData.EITEM_TYPE member, since Enum.IsDefined
				// is case-sensitive. Anything else throws.
				if (!string.IsNullOrEmpty(rewardType) && Enum.IsDefined(typeof(MailData.EITEM_TYPE), rewardType))
				{
					itemType = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), rewardType);					
				}
				else
				{
					throw new Exception("Special Gacha Reward Error");
				}
				
				switch (itemType)
				{
				case MailData.EITEM_TYPE.ITEM_GACHA_HERO:
				case MailData.EITEM_TYPE.ITEM_HERO:
				{
					var itemValue = itemRewardList2[0];
					bool isBread = false;
					
					// is_bread and weapon_id are read from the top level first; values inside the
					// entry override them.
					if(res.JsonHash.ContainsKey("is_bread"))
					{
						isBread = (bool)res.JsonHash["is_bread"];
					}

					if(table2.ContainsKey("is_bread"))
					{
						isBread = (bool)table2["is_bread"];
					}
					
					string bonusWeapon = string.Empty;
					if (res.JsonHash.ContainsKey("weapon_id"))
					{
						bonusWeapon = res.JsonHash["weapon_id"] as string;
					}
					if(table2.ContainsKey("weapon_id"))
					{
						bonusWeapon = table2["weapon_id"] as string;
					}
					
					BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(itemValue.ToString());
					EventAnalysisManager.Inst.SendEvent( EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, _data.Keyname);
					// Starts the gacha animation, then sets the static OnGachaPopupEvent to open
					// the hero popup with the captured definition, bonuses and token.
					LobbyUIManager.Shared.StartGachaEvent(itemValue.ToString());
					LobbyUIManager.OnGachaPopupEvent = () => 
					{
						OpenHeroPopup(d, isBread, bonusWeapon, rewardToken, _data);
					};
					
					// A bread or bonus weapon sets the new-mail flag before the badge refresh.
					if (isBread || !String.IsNullOrEmpty(bonusWeapon))
					{
						PlayerInfo.Shared.HasNewMail = true;
					}
					LocalNewController.Shared.Refresh();
				}
					break;
				case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON:
				case MailData.EITEM_TYPE.ITEM_WEAPON:
				{
					var itemValue = itemRewardList2[0];
					OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(itemValue.ToString());
					// The weapon lookup may return null. OpenWeaponPopup then receives null and
					// shows the hammer variant.
					LobbyUIManager.Shared.StartWeaponGachaEvent(itemValue.ToString(), () =>
					                                            {
						OpenWeaponPopup(((weapon != null)? weapon.weaponDefinition : null), rewardToken, _data);
					});
				}
					break;
				case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
				{
					var fisrtReward = itemRewardList2[0];
					// The reset coupon plays the weapon animation under a fixed key, then opens
					// the item popup.
					LobbyUIManager.Shared.StartWeaponGachaEvent("WEAPON_RESET_COUPON", () =>
					                                            {
						OpenItemPopup(itemType, fisrtReward, rewardToken, _data);
					});
				}
					break;
				default:
				{
					// Every other reward type plays the item animation, then opens the item popup
					// with the first reward value.
					var fisrtReward = itemRewardList2[0];
					LobbyUIManager.Shared.StartItemGachaEvent(() =>
					                                          {
						OpenItemPopup(itemType, fisrtReward, rewardToken, _data);
					});
				}
					break;
				}
			}
				break;
			// BUY, COUNT3 and any other SaleType parse reward_type the same way and hand the list
			// to the parent's confirmation popup. With no parent, nothing is shown.
			case ShopSaleType.BUY:
			case ShopSaleType.COUNT3:
			default:
			{
				var table2 = itemRewardList[0] as Hashtable;
				ArrayList itemRewardList2 = table2["item_list"] as ArrayList;
				MailData.EITEM_TYPE itemType = MailData.EITEM_TYPE.UNKNOWN;
				string rewardType = table2["reward_type"] as string;
				
				// 메일 타입 파싱
				if (!string.IsNullOrEmpty(rewardType) && Enum.IsDefined(typeof(MailData.EITEM_TYPE), rewardType))
				{
					itemType = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), rewardType);					
				}
				else
				{
					throw new Exception("Special Gacha Reward Error");
				}
				
				if( _parent != null )
				{
					_parent.CreateConfirmPopup_Special(itemType, itemRewardList2, _data);
				}
			}
				break;
			}
		}
		else
		{
			// Failure, or a reply without "buy_special", re-enables the popup exit button.
			PopupUIManager.Shared.ExitButtonEnable = true;
		}
	}
	/// <summary>
	/// Opens the unit result popup, adds the bread and weapon bonuses, and broadcasts high-grade
	/// results. def must be non-null, since its grade is read.
	/// </summary>
	private void OpenHeroPopup(BattleUnitDefinition def, bool isBread, string bonusWeapon, string token, ShopCategoryGoods goods)
	{
		GachaGetConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI).GetComponent<GachaGetConfirmUI>();
		popup.Set(def, token, _data);
		if (isBread)
		{
			popup.SetBreadBonus(def.character.grade);
		}

		// Grades at or above BroadCastLimit are broadcast. The last argument is true when the
		// goods have a non-empty GachaKey.
		if (def.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
		{
			ChatCommunicator.Broadcast_LinkedText_Hero(def.character.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
		}
		
		popup.SetWeaponBonus(bonusWeapon);
		// Closing the popup refreshes the new-item badges and shows the player info bar and chat
		// again.
		popup.OnClose += (Popup arg1, PopupResult arg2) =>
		{
			LocalNewController.Shared.Refresh();
			
			PlayerInfoBar.Shared.gameObject.SetActive(true);
			LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);
		};
	}

	private void OpenWeaponPopup(BattleWeaponDefinition definition, string token, ShopCategoryGoods goods)
	{
		if(definition!=null)
		{
			// Legendary weapons are broadcast through the same linked-text broadcast as heroes.
			if ( definition.IsLegendary())
			{
				ChatCommunicator.Broadcast_LinkedText_Hero(definition.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
			}
		}
		WeaponGachaGetConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI).GetComponent<WeaponGachaGetConfirmUI>();
		
		// A null definition shows the hammer result; otherwise the weapon result.
		if(definition==null)
		{
			popup.SetHammer(token, goods);
		}
		else
		{
			popup.Set(definition, token, goods);
		}
			
		popup.OnClose += (Popup arg1, PopupResult arg2) =>
		{
			LocalNewController.Shared.Refresh();
		};
	}

	/// <summary>
	/// Shows the item result popup and refreshes the new-item badges when it closes.
	/// </summary>
	private void OpenItemPopup(MailData.EITEM_TYPE itemType, object itemValue, string token,  ShopCategoryGoods data)
	{
		ItemGachaGetConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ItemGachaGetConfirmUI).GetComponent<ItemGachaGetConfirmUI>();
		popup.Set(itemType, (itemValue), token, data);
		
		popup.OnClose += (Popup arg1, PopupResult arg2) =>
		{
			LocalNewController.Shared.Refresh();
		};
	}

	/// <summary>
	/// Shown when the bought monthly layer is tapped. It only tells the player the period item is
	/// already active.
	/// </summary>
	public void tk2dEvent_MonthlyAfterPurchased()
	{		
		ServerError.CreateErrorPopup(
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_PERIOD_IN_USE_TITLE"),
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_PERIOD_IN_USE_DESC"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),			
			SimpleMessageBoxPopup.Style.CONFIRM,
			ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
	}
	
	/// <summary>
	/// Point-monthly counterpart of the handler above, with its own title and description keys.
	/// </summary>
	public void tk2dEvent_MonthlyAfterPurchasedPoint()
	{
		ServerError.CreateErrorPopup(
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_BOUGHT_TITLE"),
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SHOP_ITEM_MONTHLY_2_BOUGHT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(_data.Name)),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),			
			SimpleMessageBoxPopup.Style.CONFIRM,
			ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
	}

	/// <summary>
	/// Loads the texture for imageURL into sprTexture. The renderer stays hidden until the texture
	/// is ready, and stays hidden for good when the localized URL is empty.
	/// </summary>
	private IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
	{
		sprTexture.renderer.enabled = false;

		string image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(imageURL);
		if(!string.IsNullOrEmpty(image_url))
		{
			// Polls once per frame until TextureCache reports the URL, asks it to load from disk,
			// then polls until loading has finished.
			while(!TextureCache.Inst.Exist(image_url))
			{
				yield return null;
			}

			TextureCache.Inst.LoadFromDisk(image_url);

			while(!TextureCache.Inst.OnLoaded(image_url))
			{
				yield return null;
			}

			sprTexture.renderer.enabled = true;
			// Point filtering, one pixel per meter, a rebuild and scale 1 show the texture at
			// native size.
			sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
			sprTexture.texture.filterMode = FilterMode.Point;
			sprTexture.spriteCollectionSize.pixelsPerMeter = 1.0f;
			sprTexture.ForceBuild();
			sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1.0f ,1.0f ,1.0f);
		}
	}
}
