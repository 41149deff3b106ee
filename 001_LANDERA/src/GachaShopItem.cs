/*
 * Renders one gacha shop entry as a Unity component and runs its purchase from tap to result. Init
 * fills the sprites and texts from a ShopCategoryGoods record, picks the currency icon and text
 * style, applies any discount or event promotion defined for the goods' category, and shows a lock
 * layer once the per-period purchase limit is used up. BuyItem rechecks that limit and opens a
 * confirm popup; on OK it checks the local balance and inventory room, then sends a "buy_gacha"
 * request whose reply reaches HandleResponse. HandleResponse parses the drawn heroes or weapons,
 * picks a single-draw or multi-draw presentation, raises the locally stored PlayerShopLimitData
 * count, and refreshes the lock. The period key (day, week or month) is computed the same way in
 * four methods and must stay identical, because stored pointers are compared against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
public class GachaShopItem : MonoBehaviour
{
	public const string kHAS_CHARACTER_KEY = "has_character";

	/// <summary>
	/// Matches the literal key that HandleResponse reads the drawn items from.
	/// </summary>
	public const string kITEM_KEY = "item_key";

	/// <summary>
	/// Heroes above this grade get the ShortGacha_B popup in a multi-draw; grade 3 or below gets
	/// ShortGacha_A.
	/// </summary>
	private const int kNORMAL_GRADE = 3;

	public ShopCategoryGoods data;

	public ShopUIManager parent;

	public tk2dSprite itemSprite;

	public tk2dSprite costType;

	public tk2dSprite bgLightSprite;

	public tk2dTextMesh cost;

	public tk2dTextMesh itemName;

	public tk2dTextMesh itemDescription;

	public tk2dTextBoxStyleData goldStyle;

	public tk2dTextBoxStyleData pointStyle;

	public tk2dTextBoxStyleData jewelStyle;

	public tk2dTextBoxStyleData cashStyle;

	public tk2dTextBoxStyleData cashStyle_2;

	public GameObject outline;

	public tk2dTextMesh outlineText;

	public Transform star;

	public GameObject promotionEvent;

	public tk2dTextMesh txtEvent;

	public GameObject promotionDiscount;

	public tk2dTextMesh txtButton;

	public GameObject goDiscount;

	public tk2dTextMesh preCost;

	public tk2dTextMesh discountCost;

	/// <summary>
	/// Records which promotion Init applied, so a later Init without event text can undo the star
	/// offset that an EVENT promotion added.
	/// </summary>
	private ShopEventType shopEventType;

	/// <summary>
	/// Shown only while the purchase limit for the current period is reached; Init and RefreshItem
	/// decide its state.
	/// </summary>
	[SerializeField]
	private GameObject goLockLayer;

	/// <summary>
	/// Price used for the local affordability check: CostAmount normally, DiscountPrice when a
	/// DISCOUNT event applies.
	/// </summary>
	private int _checkCost;

	[SerializeField]
	private SimpleTargetFinder _stf;

	/// <summary>
	/// Must run before BuyItem, which reads data and the texts and sprites set here; it can run
	/// again on the same component, so the no-event branch resets promotion widgets.
	/// </summary>
	public void Init(ShopUIManager parent, ShopCategoryGoods data)
	{
		this.parent = parent;
		this.data = data;
		// The ribbon shows only for goods whose Name contains "REPEAT"; reward types other than
		// hero or weapon gacha keep whatever ribbon text was already there.
		this.outline.SetActive(data.Name.Contains("REPEAT"));
		if (data.RewardType == GoodsType.GACHA_HERO)
		{
			this.outlineText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_REPEAT8_RIBON");
		}
		else if (data.RewardType == GoodsType.GACHA_WEAPON)
		{
			this.outlineText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_REPEAT10_TAGRIBON");
		}
		this.FindTutorialTarget();
		this.itemName.text = TextLocaleDefinition.GetCurrentLocaleText(data.ShopName);
		this.itemDescription.text = TextLocaleDefinition.GetCurrentLocaleText(data.Description);
		// Commits the text so the renderer bounds read next reflect the new description rather
		// than the old one.
		this.itemDescription.Commit();
		// Places the star left of the text by its half-width plus 16.5; a half-width of 100 puts
		// the star at x = -116.5.
		this.star.SetLocalX(-(this.itemDescription.renderer.bounds.extents.x + 16.5f));
		this.itemSprite.SetSprite(data.Image);
		// Keeps the sprite's RGB and takes only the alpha from the goods data.
		this.bgLightSprite.color = new Color(this.bgLightSprite.color.r, this.bgLightSprite.color.g, this.bgLightSprite.color.b, data.BackLightOpacity);
		// IAP changes nothing; HEART swaps the icon but keeps the current style; HONOR reuses the
		// gold style. Unlisted cost types leave icon and style as they were.
		switch (data.CostType)
		{
		case GoodsType.IAP:
			break;
		case GoodsType.JEWEL:
			this.costType.SetSprite("ui_icon_crystal_01");
			this.cost.GetComponent<tk2dTextBoxHelper>().StyleData = this.jewelStyle;
			break;
		case GoodsType.GOLD:
			this.costType.SetSprite("ui_icon_coin_01");
			this.cost.GetComponent<tk2dTextBoxHelper>().StyleData = this.goldStyle;
			break;
		case GoodsType.HEART:
			this.costType.SetSprite("ui_icon_heart_01");
			break;
		case GoodsType.HONOR:
			this.costType.SetSprite("ui_icon_fame_01");
			this.cost.GetComponent<tk2dTextBoxHelper>().StyleData = this.goldStyle;
			break;
		case GoodsType.POINT:
			this.costType.SetSprite("ui_icon_card_01");
			this.cost.GetComponent<tk2dTextBoxHelper>().StyleData = this.pointStyle;
			break;
		}
		this.cost.text = data.CostAmount.ToString();
		this._checkCost = data.CostAmount;
		// Every event definition whose ShopCategory matches this goods' category applies its
		// effect, so several matching rows stack, including repeated star shifts.
		if (data.EventText != null && data.EventText != string.Empty)
		{
			Dictionary<string, IKeyDefinitionData>.ValueCollection.Enumerator enumerator = LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				ShopCategoryEventDefinition current = (ShopCategoryEventDefinition)enumerator.Current;
				if (current.ShopCategory != data.Category.CategoryType)
				{
					continue;
				}
				if (current.EventType == ShopEventType.DISCOUNT)
				{
					this.promotionDiscount.SetActive(true);
					this.txtButton.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(data.EventText);
					this.cost.gameObject.SetActive(false);
					this.goDiscount.SetActive(true);
					this.preCost.text = data.CostAmount.ToString();
					this.discountCost.text = data.DiscountPrice.ToString();
					// From here on the discounted price is what CheckedLocalCost tests against the
					// player's balance.
					this._checkCost = data.DiscountPrice;
					this.shopEventType = ShopEventType.DISCOUNT;
				}
				else if (current.EventType == ShopEventType.EVENT)
				{
					this.promotionEvent.SetActive(true);
					this.txtEvent.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(data.EventText);
					// Moves the star down to make room for the event banner; the else branch below
					// adds the 3 back on a later Init.
					this.star.AddLocalY(-3f);
					this.shopEventType = ShopEventType.EVENT;
				}
			}
		}
		else
		{
			if (this.shopEventType == ShopEventType.EVENT)
			{
				this.star.AddLocalY(3f);
			}
			// Clears all promotion widgets and shows the plain cost, so a reused item does not
			// keep the previous goods' promotion.
			this.promotionDiscount.SetActive(false);
			this.cost.gameObject.SetActive(true);
			this.goDiscount.SetActive(false);
			this.promotionEvent.SetActive(false);
			this.shopEventType = ShopEventType.NONE;
		}
		// Hidden by default; only a matching limit record below turns it on.
		this.goLockLayer.SetActive(false);
		if (data.resetPeriod != ShopSaleType.NONE)
		{
			PlayerShopLimitData definition = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(data.Keyname);
			if (definition != null)
			{
				int num = 0;
				switch (data.resetPeriod)
				{
				case ShopSaleType.DAY:
					// Day key is year*10000 + month*100 + day, so day 5 of month 12 adds 1205 to
					// year*10000.
					num = DateTime.UtcNow.Year * 10000 + DateTime.UtcNow.Month * 100 + DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
				{
					Calendar calendar = CultureInfo.InvariantCulture.Calendar;
					// Week key is year*100 + week number, with weeks starting Monday and week 1
					// being the one that holds the first day of the year; week 7 adds 7 to
					// year*100.
					num = DateTime.UtcNow.Year * 100 + calendar.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				}
				case ShopSaleType.MONTH:
					// Month key uses the same year*100 scale as the week key; the periodType
					// comparison below keeps the two apart.
					num = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
					break;
				}
				// Locks only when the stored record has the same period type and the current
				// period key and buyCount has reached purchaseLimit; with limit 1 and one purchase
				// today, a DAY item locks until the key changes.
				if (data.resetPeriod == definition.periodType && num == definition.pointer && data.purchaseLimit <= definition.buyCount)
				{
					this.goLockLayer.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Starts the purchase from the entry; returns at once, after a popup, when the period limit is
	/// reached.
	/// </summary>
	public void BuyItem()
	{
		if (!this.CheckResetPeriod())
		{
			return;
		}
		Popup popup = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true);
		ShopConfirmUI component = popup.GetComponent<ShopConfirmUI>();
		// CostStr comes from the cost text, which holds CostAmount even when a discount is shown.
		component.CostStr = this.cost.text;
		if (this.goDiscount.activeSelf)
		{
			component.txtCost.gameObject.SetActive(false);
			component.goDiscount.SetActive(true);
			component.preCost.text = this.preCost.text;
			component.discountCost.text = this.discountCost.text;
			Bounds estimatedMeshBoundsForString = component.preCost.GetEstimatedMeshBoundsForString(component.preCost.text);
			// Puts the currency icon 30 units left of the pre-discount price's left edge: x =
			// preCost.x - extents.x + center.x - 30.
			component.spriteCostType.transform.position = new Vector3(component.preCost.transform.position.x - estimatedMeshBoundsForString.extents.x + estimatedMeshBoundsForString.center.x - 30f, component.spriteCostType.transform.position.y, component.spriteCostType.transform.position.z);
		}
		// Copies the current sprite's name so the popup shows the same currency icon Init picked.
		component.spriteCostType.SetSprite(this.costType.GetCurrentSpriteDef().name);
		component.spriteItem.SetSprite(this.itemSprite.Collection, this.itemSprite.spriteId);
		component.txtItemName.text = this.itemName.text;
		component.SetCostStyle(this.data.CostType);
		// Only an OK result proceeds to the request; the popup exits in every case.
		component.OnClose += delegate(Popup p, PopupResult result)
		{
			if (result == PopupResult.OK)
			{
				// Balance and inventory room are checked only after the user confirms, and a
				// failed check shows its own popup and sends nothing.
				if (this.CheckedLocalCost())
				{
					Hashtable hashtable = NetHelper.PlayerIdParam;
					hashtable.Add("gachaid", this.data.Keyname);
					// The reply is handled later by HandleResponse; nothing below waits for it.
					NetCommunicator.NewRequest("buy_gacha", hashtable, "BuyGacha", null, new NetCommunicator.ResponseDelegate(this.HandleResponse)).Call(true);
					// Tracking updates are queued right after the request is sent, not after a
					// successful reply.
					PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
					{
						PlayerTrackingType.GET_HERO,
						PlayerTrackingType.GET_WEAPON,
						PlayerTrackingType.USER_ATTAINMENT,
						PlayerTrackingType.USER_BUY_TIME,
						PlayerTrackingType.USE_RESOURCES
					});
				}
			}
			p.Exit();
		};
	}

	/// <summary>
	/// Runs the same limit test as Init but reports it with a period-specific message and returns
	/// false; any period other than DAY or WEEK gets the month text.
	/// </summary>
	private bool CheckResetPeriod()
	{
		if (this.data.resetPeriod != ShopSaleType.NONE)
		{
			PlayerShopLimitData definition = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(this.data.Keyname);
			if (definition != null)
			{
				int num = 0;
				switch (this.data.resetPeriod)
				{
				case ShopSaleType.DAY:
					num = DateTime.UtcNow.Year * 10000 + DateTime.UtcNow.Month * 100 + DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
				{
					Calendar calendar = CultureInfo.InvariantCulture.Calendar;
					num = DateTime.UtcNow.Year * 100 + calendar.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				}
				case ShopSaleType.MONTH:
					num = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
					break;
				}
				if (this.data.resetPeriod == definition.periodType && num == definition.pointer && this.data.purchaseLimit <= definition.buyCount)
				{
					if (this.data.resetPeriod == ShopSaleType.DAY)
					{
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_DAY"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
					}
					else if (this.data.resetPeriod == ShopSaleType.WEEK)
					{
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_WEEK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
					}
					else
					{
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CANNOT_PURCHASE_MONTH"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
					}
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns false after showing a popup when the player cannot pay _checkCost or the draw would
	/// overflow the hero or weapon inventory.
	/// </summary>
	private bool CheckedLocalCost()
	{
		if (!UserHelper.CheckLocalCost(this.data.CostType, (long)this._checkCost, null))
		{
			return false;
		}
		if (this.data.RewardType == GoodsType.GACHA_HERO)
		{
			// With 98 heroes owned, RewardAmount 8 and HeroMaxCount 100, the total 106 exceeds the
			// cap and the purchase stops here.
			int num = PlayerInfo.Shared.ownUnits.Count + this.data.RewardAmount;
			if (num > PlayerInfo.Shared.HeroMaxCount)
			{
				// If the cap can still be raised toward the global limit, the expand-capacity
				// popup is offered; otherwise an error with a shortcut to the hero screen.
				if (PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit)
				{
					Popup popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, true);
					ConseqMaxLimitUI component = popup.GetComponent<ConseqMaxLimitUI>();
					return false;
				}
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_HERO, ServerError.ErrorHandler.None, null);
				return false;
			}
		}
		else if (this.data.RewardType == GoodsType.GACHA_WEAPON)
		{
			int num2 = this.data.RewardAmount;
			// Goods whose Keyname contains "REPEAT10" are counted as 10 weapons whatever
			// RewardAmount says.
			if (this.data.Keyname.Contains("REPEAT10"))
			{
				num2 = 10;
			}
			int num3 = PlayerInfo.Shared.ownWeapons.Count + num2;
			if (num3 > PlayerInfo.Shared.WeaponMaxCount)
			{
				if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
				{
					Popup popup2 = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, true);
					ConseqMaxLimitUI component2 = popup2.GetComponent<ConseqMaxLimitUI>();
					// The weapon path marks the expand popup for weapons; the hero path leaves its
					// default type.
					component2.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
					return false;
				}
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_WEAPON, ServerError.ErrorHandler.None, null);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Does nothing when the request failed, so the limit count and lock stay unchanged.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			Hashtable jsonHash = res.JsonHash;
			List<string> heroIds = new List<string>();
			List<string> weapon_ids = new List<string>();
			List<bool> isbreads = new List<bool>();
			string buy_again_token = string.Empty;
			ArrayList drawnItems = new ArrayList();
			Hashtable gachaResult = jsonHash["buy_gacha"] as Hashtable;
			string itemType = (string)gachaResult["item_type"];
			if (jsonHash.Contains("buy_gacha"))
			{
				if (gachaResult.Contains("item_key"))
				{
					drawnItems = (gachaResult["item_key"] as ArrayList);
					// Pre-fills one empty slot per draw so each hero can be stored at its priority
					// index; weapon_ids and isbreads are appended in arrival order instead.
					for (int i = 0; i < drawnItems.Count; i++)
					{
						heroIds.Add(string.Empty);
					}
					foreach (Hashtable drawnItem in drawnItems)
					{
						if (itemType == "HERO")
						{
							GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
							// JSON numbers arrive as floats and are cast to int, so priority 2.0
							// fills slot 2.
							int priority = (int)((float)drawnItem["priority"]);
							heroIds[priority] = (string)drawnItem["id"];
							bool hasBreadBonus = (bool)drawnItem["is_bread"];
							isbreads.Add(hasBreadBonus);
							string bonusWeaponId = string.Empty;
							if (drawnItem.ContainsKey("weapon_id"))
							{
								bonusWeaponId = (drawnItem["weapon_id"] as string);
							}
							weapon_ids.Add(bonusWeaponId);
							// A bread bonus or a bonus weapon raises the new-mail flag.
							if (hasBreadBonus || !string.IsNullOrEmpty(bonusWeaponId))
							{
								PlayerInfo.Shared.HasNewMail = true;
							}
						}
						else if (itemType == "WEAPON")
						{
							// Weapon draws fill only weapon_ids; heroIds keeps its empty
							// placeholders.
							weapon_ids.Add((string)drawnItem["id"]);
						}
					}
				}
				if (gachaResult.Contains("token"))
				{
					// The token is passed to the result popups for a buy-again action.
					buy_again_token = (string)gachaResult["token"];
				}
			}
			// Analytics are sent for every successful reply, whatever was drawn.
			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, new object[]
			{
				this.data.Keyname
			});
			EventAnalysisManager.Inst.checkCgpReward("iap_all", 1);
			EventAnalysisManager.Inst.checkCgpReward("iap_item", this.data.parseOrder);
			// A single draw gets an animated reveal; several draws get the multi-draw popups
			// below.
			if (drawnItems.Count == 1)
			{
				if (itemType == "HERO")
				{
					BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(heroIds[0]);
					LobbyUIManager.Shared.StartGachaEvent(heroIds[0]);
					// The result popup is built only when the lobby later invokes this static
					// callback, and assigning it replaces any earlier handler.
					LobbyUIManager.OnGachaPopupEvent = delegate()
					{
						AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);
						// HONOR purchases get a single-confirm popup set with the goods' name
						// only; other cost types pass the token and goods, and POINT also switches
						// to single-confirm.
						if (this.data.CostType == GoodsType.HONOR)
						{
							Popup confirmPopup = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true);
							GachaGetConfirmUI confirmUI = confirmPopup.GetComponent<GachaGetConfirmUI>();
							confirmUI.OnSingleConfirm();
							confirmUI.Set(unit, TextLocaleDefinition.GetCurrentLocaleText(this.data.Name));
							// Heroes at or above BroadCastLimit are announced in chat.
							if (unit.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
							{
								ChatCommunicator.Broadcast_LinkedText_Hero(unit.character.keyname, this.data.Name, false);
							}
							confirmUI.OnClose += delegate(Popup p, PopupResult result)
							{
								LocalNewController.Shared.Refresh();
							};
						}
						else
						{
							Popup confirmPopup = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true);
							GachaGetConfirmUI confirmUI = confirmPopup.GetComponent<GachaGetConfirmUI>();
							confirmUI.Set(unit, buy_again_token, this.data);
							if (this.data.CostType == GoodsType.POINT)
							{
								confirmUI.OnSingleConfirm();
							}
							if (isbreads[0])
							{
								confirmUI.SetBreadBonus(unit.character.grade);
							}
							if (unit.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
							{
								ChatCommunicator.Broadcast_LinkedText_Hero(unit.character.keyname, this.data.Name, false);
							}
							confirmUI.SetWeaponBonus(weapon_ids[0]);
							// Only this path restores the player info bar and chat when the popup
							// closes.
							confirmUI.OnClose += delegate(Popup p, PopupResult result)
							{
								LocalNewController.Shared.Refresh();
								PlayerInfoBar.Shared.gameObject.SetActive(true);
								LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);
							};
						}
					};
				}
				else if (itemType == "WEAPON")
				{
					string weaponId = weapon_ids[0];
					OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponId);
					// The reset coupon has no weapon definition, so null reaches OpenWeaponPopup,
					// which then shows the hammer variant.
					if (weapon != null || weaponId == "WEAPON_RESET_COUPON")
					{
						// Drops the shown weapon; for a single draw this leaves the list empty.
						weapon_ids.RemoveAt(0);
						LobbyUIManager.Shared.StartWeaponGachaEvent(weaponId, delegate
						{
							this.OpenWeaponPopup((weapon == null) ? null : weapon.weaponDefinition, buy_again_token, this.data);
						});
					}
				}
			}
			else if (itemType == "HERO")
			{
				// The first hero is passed on its own and the rest as lists, and its grade picks
				// ShortGacha_B (above 3) or ShortGacha_A.
				BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(heroIds[0]);
				heroIds.RemoveAt(0);
				bool isbread = isbreads[0];
				isbreads.RemoveAt(0);
				string weaponId = weapon_ids[0];
				weapon_ids.RemoveAt(0);
				if (definition.character.grade > kNORMAL_GRADE)
				{
					Popup shortGachaPopup = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_B, true);
					ShortGacha shortGacha = shortGachaPopup.GetComponent<ShortGacha>();
					shortGacha.Set(heroIds, definition, isbreads, isbread, weapon_ids, weaponId, this.data);
				}
				else
				{
					Popup shortGachaPopup = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_A, true);
					ShortGacha shortGacha = shortGachaPopup.GetComponent<ShortGacha>();
					shortGacha.Set(heroIds, definition, isbreads, isbread, weapon_ids, weaponId, this.data);
				}
			}
			else if (itemType == "WEAPON")
			{
				string weaponId = weapon_ids[0];
				OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponId);
				if (weapon != null || weaponId == "WEAPON_RESET_COUPON")
				{
					weapon_ids.RemoveAt(0);
					// Resets the popup's static draw counter before the box-opening sequence
					// starts.
					WeaponGachaGetConfirmUI._gachaCount = 0;
					Popup boxOpenPopup = PopupUIManager.Shared.CreatePopup(PopupType.RandomBoxOpenAni, true);
					RandomBoxOpenAni boxOpenAni = boxOpenPopup.GetComponent<RandomBoxOpenAni>();
					boxOpenAni.SetWeaponGacha(weapon_ids, weapon, null, this.data);
				}
			}
			// Mirrors the server's limit locally: creates a record with buyCount 1 and the current
			// period key, or increments buyCount on an existing record in place.
			if (this.data.resetPeriod != ShopSaleType.NONE)
			{
				PlayerShopLimitData playerShopLimitData = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(this.data.Keyname);
				if (playerShopLimitData == null)
				{
					int num2 = 0;
					switch (this.data.resetPeriod)
					{
					case ShopSaleType.DAY:
						num2 = DateTime.UtcNow.Year * 10000 + DateTime.UtcNow.Month * 100 + DateTime.UtcNow.Day;
						break;
					case ShopSaleType.WEEK:
					{
						Calendar calendar = CultureInfo.InvariantCulture.Calendar;
						num2 = DateTime.UtcNow.Year * 100 + calendar.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
						break;
					}
					case ShopSaleType.MONTH:
						num2 = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
						break;
					}
					playerShopLimitData = new PlayerShopLimitData();
					playerShopLimitData.buyCount = 1;
					playerShopLimitData.periodType = this.data.resetPeriod;
					playerShopLimitData.itemId = this.data.Keyname;
					playerShopLimitData.pointer = num2;
					LocalDatabase.Shared.UpdateDefinition<PlayerShopLimitData>(playerShopLimitData.itemId, playerShopLimitData);
				}
				else
				{
					playerShopLimitData.buyCount++;
				}
			}
			LocalNewController.Shared.Refresh();
			// Re-evaluates the lock with the updated count, so reaching the limit shows the lock
			// immediately.
			this.RefreshItem();
		}
	}

	/// <summary>
	/// Repeats Init's limit test without popups and sets the lock layer either way.
	/// </summary>
	private void RefreshItem()
	{
		bool flag = false;
		if (this.data.resetPeriod != ShopSaleType.NONE)
		{
			PlayerShopLimitData definition = LocalDatabase.Shared.GetDefinition<PlayerShopLimitData>(this.data.Keyname);
			if (definition != null)
			{
				int num = 0;
				switch (this.data.resetPeriod)
				{
				case ShopSaleType.DAY:
					num = DateTime.UtcNow.Year * 10000 + DateTime.UtcNow.Month * 100 + DateTime.UtcNow.Day;
					break;
				case ShopSaleType.WEEK:
				{
					Calendar calendar = CultureInfo.InvariantCulture.Calendar;
					num = DateTime.UtcNow.Year * 100 + calendar.GetWeekOfYear(DateTime.UtcNow, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
					break;
				}
				case ShopSaleType.MONTH:
					num = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
					break;
				}
				if (this.data.resetPeriod == definition.periodType && num == definition.pointer && this.data.purchaseLimit <= definition.buyCount)
				{
					flag = true;
				}
			}
		}
		if (flag)
		{
			this.goLockLayer.SetActive(true);
		}
		else
		{
			this.goLockLayer.SetActive(false);
		}
	}

	/// <summary>
	/// A null definition shows the hammer variant with this.data instead of the goods argument;
	/// legendary weapons are announced in chat first.
	/// </summary>
	private void OpenWeaponPopup(BattleWeaponDefinition definition, string token, ShopCategoryGoods goods)
	{
		if (definition != null && definition.IsLegendary())
		{
			ChatCommunicator.Broadcast_LinkedText_Hero(definition.keyname, goods.Name, false);
		}
		Popup popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI, true);
		WeaponGachaGetConfirmUI component = popup.GetComponent<WeaponGachaGetConfirmUI>();
		if (definition == null)
		{
			component.SetHammer(token, this.data);
		}
		else
		{
			component.Set(definition, token, goods);
		}
		component.OnClose += delegate(Popup p, PopupResult result)
		{
			LocalNewController.Shared.Refresh();
		};
	}

	/// <summary>
	/// Registers a tutorial target only for the "GACHA_CHA_C" goods.
	/// </summary>
	private void FindTutorialTarget()
	{
		if (this.data.Keyname == "GACHA_CHA_C")
		{
			this._stf.Add();
		}
	}

	/// <summary>
	/// Drops the references to the target finder and parent shop manager when the object is
	/// destroyed.
	/// </summary>
	public void OnDestroy()
	{
		this._stf = null;
		this.parent = null;
	}
}
