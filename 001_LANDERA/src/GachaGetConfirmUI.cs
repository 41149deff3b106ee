/*
 * Shows the result of a hero gacha draw: the 3D model, name, grade stars, class label, skill info
 * and any bread or weapon bonus, plus buttons to confirm, buy again or continue a multi-draw. One
 * of the Set overloads fills the display, and a buy-again press repeats the purchase. The purchase
 * path checks jewels and inventory room, then sends a server request. The response handler either
 * refills this same popup through Set or closes it and hands off to a weapon or item result popup.
 * Closing runs Exit, which fires OnClose and pops this popup from the popup list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WELROFEN;

/// <summary>
/// Only one of the three button groups (single, buy again, continuous) is active at a time. Init
/// selects buy again, OnSingleConfirm selects single, and SetConseq selects continuous.
/// </summary>
public class GachaGetConfirmUI : Popup
{
	public const string kCHARACTER_KEY = "item_key";

	/// <summary>
	/// Shop goods for the current draw. The buy-again paths and the broadcast and analytics calls
	/// read it, so it must be set through a Set overload that takes goods, or through SetConseq,
	/// before those buttons are used.
	/// </summary>
	private ShopCategoryGoods _data;
	/// <summary>
	/// Purchase token sent with the next buy-again request. Each successful response replaces it
	/// with the token the server returned.
	/// </summary>
	[SerializeField]
	private string _token;
	
	[SerializeField]
	private tk2dTextMesh _title;
	
	[SerializeField]
	private tk2dTextMesh _desc;
	
	[SerializeField]
	private tk2dTextMesh _name;
	
	[SerializeField]
	private tk2dTextMesh _normalskill;
	
	[SerializeField]
	private GameObject _spSkill;
	
	[SerializeField]
	private tk2dTextMesh _spkill;
	
	[SerializeField]
	private tk2dTextMesh _spkillcan;
	
	[SerializeField]
	private tk2dSprite _unitClassLabel;
	
	[SerializeField]
	private StarSetting _star;
	
	[SerializeField]
	private Transform _unitParent;
	
	[SerializeField]
	private VillageUnit _unit;
	
	[SerializeField]
	private Transform _btnSkillIcon;
	
	[SerializeField]
	private SimpleSkillInfo _skillIcon;
	
	[SerializeField]
	private tk2dTextMesh _gemPrice;
	
	[SerializeField]
	private GameObject _singleGachaBtn;
	
	[SerializeField]
	private GameObject _buyAgainGachaBtn;
	
	[SerializeField]
	private GameObject _continuousGacahBtn;

	/// <summary>
	/// Callbacks that Exit runs by index, starting from the last one. When the list is empty, Exit
	/// passes -1 and OnClose fires at once.
	/// </summary>
	private List<IntDelegate> _skillRewardList = new List<IntDelegate>();
	
	//연속 가챠에 쓰일 변수들
	private List<string> Char_ids = new List<string>();
	/// <summary>
	/// Char_ids, IsBread and Weapon_ids hold the remaining draws of a continuous gacha. They are
	/// aligned by index, so entry i of each list belongs to the same draw, and they must always be
	/// trimmed together.
	/// </summary>
	private List<bool> IsBread = new List<bool>();
	private List<string> Weapon_ids = new List<string>();
	
	// 첫 획득 시 전직 가능 알림 노출
	static BattleCharacterDefinition	_firstGetPassiveHero;
	
	/// <summary>
	/// Created on first use by the IconDesc property. Later skill taps reuse it.
	/// </summary>
	IconDescription _iconDesc = null;
	/// <summary>
	/// Unit shown in the popup. Set(BattleCharacterDefinition, string) builds it as a wrapper, so
	/// the share text, share image and special-skill handlers can always read character and
	/// characterKey from it.
	/// </summary>
	BattleUnitDefinition _definition;
	
#region 빵, 웨폰 보너스
	[SerializeField] private StarSetting	_Breadstar;
	[SerializeField] private GameObject 	bread_banner;
	[SerializeField] private tk2dTextMesh	bread_grade_txt;

	[SerializeField] private StarSetting	_weaponStar;
	[SerializeField] private GameObject 	weapon_banner;
	[SerializeField] private tk2dSprite 	weapon_Icon;

	/// <summary>
	/// Bonus flags of the draw being consumed by tk2dEvent_Conseq_Confirm. They are passed to the
	/// next ShortGacha popup.
	/// </summary>
	private bool	Bread;
	private string	BonusWeapon;
#endregion

	/// <summary>
	/// Optional label. SetConseq writes the number of remaining continuous draws into it only if
	/// the label is assigned.
	/// </summary>
	[SerializeField] private tk2dTextMesh	timeleft;
#region SNS 공유
	//SNS Share
	[SerializeField] private tk2dUIToggleButton _shareToggleBtn;
#endregion

	/// <summary>
	/// Raised once with PopupResult.OK when the popup exits, then cleared so it cannot fire twice.
	/// </summary>
	public event PopupResultDelegate	OnClose;

	/// <summary>
	/// Lazily creates the skill description popup and sets its icon to 22 by 22.
	/// </summary>
	IconDescription IconDesc {
		get {
			if(_iconDesc == null) {
				_iconDesc = IconDescription.New();
				_iconDesc.Spricon.dimensions = new Vector2(22, 22);
			}
			return _iconDesc;
		}
	}
	
	/// <summary>
	/// Advances the unit's animation by the frame delta, so the model animates while the popup is
	/// open.
	/// </summary>
	void Update()
	{
		if(_unit != null) {
			_unit.AdvanceTime(Time.deltaTime);
		}
	}

	/// <summary>
	/// Switches the popup to single-draw mode by hiding the continuous and buy-again buttons.
	/// </summary>
	public void OnSingleConfirm()
	{
		_continuousGacahBtn.SetActive(false);
		_buyAgainGachaBtn.SetActive(false);
		_singleGachaBtn.SetActive(true);
	}

	/// <summary>
	/// Sets the static skill labels and defaults to buy-again mode. It also offsets the share
	/// toggle before building its buttons.
	/// </summary>
	public override void Init()
	{
		_normalskill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_NORMAL");
		
		_spkillcan.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_EQUIPABLE");
		
		_singleGachaBtn.SetActive(false);
		_continuousGacahBtn.SetActive(false);
		_buyAgainGachaBtn.SetActive(true);
		
		//Share
		float yMargin = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
		// Moves the share toggle down by the screen's Y margin scaled by the screen ratio, keeping
		// it inside the visible area on screens with margins.
		_shareToggleBtn.transform.AddLocalY(-yMargin);
		InitShareToggleButton();
	}
	
	/// <summary>
	/// Plays the confirm sound, then runs the skill reward callbacks and OnClose, and then removes
	/// this popup from the popup manager's list.
	/// </summary>
	public override void Exit()
	{
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");
		// Starts from the last index. With an empty list this is -1, which goes straight to the
		// close callback.
		ViewSkillReward(_skillRewardList.Count - 1, OnClose);
		PopupUIManager.Shared.ListPop(this);
	}
	
	/// <summary>
	/// A negative index ends the sequence by invoking the close callback. Otherwise it calls the
	/// callback at that index with the index as its argument.
	/// </summary>
	private void ViewSkillReward(int index, PopupResultDelegate on_close)
	{
		if(index < 0) {
			if(on_close != null) {
				on_close(this, PopupResult.OK);
				// Clearing the event after invoking it prevents a second Exit from notifying
				// listeners again.
				OnClose = null;
			}
			return;
		}
		
		_skillRewardList[index](index);
	}
	
	/// <summary>
	/// Stores the goods and picks the title from them: a goods with the default sale type uses the
	/// static locale table, any other sale type uses the dynamic one. The gem price label is not
	/// touched here.
	/// </summary>
	public void Set(BattleUnitDefinition definition, ShopCategoryGoods data)
	{
		_data = data;
		
		if(_data.SaleType == default(ShopSaleType)) {
			Set(definition, TextLocaleDefinition.GetCurrentLocaleText(_data.Name));
		}
		else {
			Set(definition, DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Name));
		}
	}
	
	/// <summary>
	/// Fills the popup for a unit with an explicit title. It also records the character in the
	/// collection and replaces any previously shown model.
	/// </summary>
	public void Set(BattleUnitDefinition definition, string title)
	{
		#region SNS공유
		//Share Button
		if(_shareToggleBtn.gameObject.activeSelf) {
			// Only narrows visibility. Once the toggle is hidden, for example below the minimum
			// posting grade, later Set calls on this popup leave it hidden.
			_shareToggleBtn.gameObject.SetActive(GlobalSettingData.Shared._FBpostmin <= definition.character.grade);
		}
		#endregion
		CollectionData.AddToCollection(definition.character);
		_definition = definition;
		_title.text = title;
		_desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_DESC");
		
		// Grade 5 and up shows the EX2 special-skill label, grades 3 and 4 show EX, and grade 2 or
		// lower hides the special-skill area. tk2dEvent_SPskill uses the same grade-above-2 rule.
		if(_definition.character.grade > 4)
		{
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX2");
			
			_spSkill.SetActive(true);
		}
		else if(_definition.character.grade > 2)
		{
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX");
			
			_spSkill.SetActive(true);
		}
		else
			_spSkill.SetActive(false);
		
		// The old model is disposed first, so repeated Set calls, as after a buy-again, keep a
		// single model under _unitParent.
		if(_unit != null)
		{
			_unit.Dispose();
			_unit = null;
		}
		
		_unit = VillageUnit.New(definition.character, null, _unitParent, Vector3.zero);
		// Plays the unit's farewell animation once and pauses it when the animation completes,
		// leaving the model still on its final pose.
		_unit.Fbx.Play(_unit.GetByeAnimation(), delegate(object o) {_unit.PauseMove();});
		
		_skillIcon.Init(definition);
		
		_name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);

		_unitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
		_star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
		
		// Remembers the first grade-4-or-higher hero received. The field is static, so the value
		// survives across popup instances until CheckHeroPassive clears it.
		if (_firstGetPassiveHero == null && definition.character.grade >= 4)
		{
			_firstGetPassiveHero = definition.character;
		}
	}
	
	/// <summary>
	/// Same display flow as the BattleUnitDefinition overload, but it starts from a bare character
	/// definition.
	/// </summary>
	public void Set(BattleCharacterDefinition definition, string title)
	{
		#region SNS공유
		//Share Button
		if(_shareToggleBtn.gameObject.activeSelf) {
			_shareToggleBtn.gameObject.SetActive(GlobalSettingData.Shared._FBpostmin <= definition.grade);
		}
		#endregion

		CollectionData.AddToCollection(definition);
		// Wraps the character in a unit definition whose key and characterKey both equal the
		// character keyname, so the share image and special-skill code work the same way for both
		// overloads.
		_definition = new BattleUnitDefinition { key = definition.keyname, characterKey = definition.keyname, character = definition };
		_title.text = title;
		_desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_DESC");
		
		if (definition.grade > 4) {
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX2");
			_spSkill.SetActive(true);
		}
		else if(definition.grade > 2)
		{
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX");
			_spSkill.SetActive(true);
		}
		else
			_spSkill.SetActive(false);
		
		if (_unit != null) {
			_unit.Dispose();
			_unit = null;
		}
		
		_unit = VillageUnit.New(definition, null, _unitParent, Vector3.zero);
		_unit.Fbx.Play(_unit.GetByeAnimation(), delegate(object o) {
			_unit.PauseMove();
		});
		
		_skillIcon.Init(definition);
		
		_name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);

		_unitClassLabel.ChangeClassLabelByClass(definition.battleClass.unitClassType);
		_star.SetStar(definition.grade, StarSetting.Anchor.Center);
		
		if (_firstGetPassiveHero == null && definition.grade >= 4)
		{
			_firstGetPassiveHero = definition;
		}
	}
	
	/// <summary>
	/// Used by the buy-again responses. Besides the usual display it stores the goods and the new
	/// token, and it writes the gem price that tk2dEvent_buyAgain later parses to check jewels.
	/// </summary>
	public void Set(BattleUnitDefinition definition, string token, ShopCategoryGoods data)
	{

		#region SNS공유
		//Share Button
		if(_shareToggleBtn.gameObject.activeSelf) {
			_shareToggleBtn.gameObject.SetActive(GlobalSettingData.Shared._FBpostmin <= definition.character.grade);
		}
		#endregion
		CollectionData.AddToCollection(definition.character);
		
		_data = data;
		_token = token;
		_definition = definition;

		if(_data.SaleType == default(ShopSaleType)) {
			_title.text = TextLocaleDefinition.GetCurrentLocaleText(_data.Name);
		}
		else {
			_title.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Name);
		}

		_desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_DESC");
		
		if(_definition.character.grade > 4)
		{
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX2");
			
			_spSkill.SetActive(true);
		}
		else if(_definition.character.grade > 2)
		{
			_spkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_SKILL_EX");
			
			_spSkill.SetActive(true);
		}
		else
			_spSkill.SetActive(false);
		
		// CUSTOM goods show their repurchase cost directly. Other goods take the discount price
		// when it is positive, otherwise the base cost, and apply the global gacha sale percent.
		if(data != null) {
			if(data.SaleType == ShopSaleType.CUSTOM) {
				_gemPrice.text = data.CostValueRepurchase.ToString();
			}
			else {
				int price = _data.DiscountPrice > 0 ? _data.DiscountPrice : _data.CostAmount;
				// The discount percent is removed and the result is truncated to an int. For
				// example, price 300 at 10 percent gives 300 × 90 × 0.01 = 270.
				_gemPrice.text = ((int)(price * (100f - GlobalSettingData.Shared.GachaSalePercent) * 0.01)).ToString();
			}
		}
		
		if(_unit != null)
		{
			_unit.Dispose();
			_unit = null;
		}
		
		_unit = VillageUnit.New(definition.character, null, _unitParent, Vector3.zero);
		_unit.Fbx.Play(_unit.GetByeAnimation(), delegate(object o) {_unit.PauseMove();});
		
		_skillIcon.Init(definition);
		
		_name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
		
		_unitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
		_star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
		if (_firstGetPassiveHero == null && definition.character.grade >= 4)
		{
			_firstGetPassiveHero = definition.character;
		}
	}

	/// <summary>
	/// Disposes the base popup first, then the model created by Set.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		
		if(_unit != null)
		{
			_unit.Dispose();
		}
	}

	/// <summary>
	/// Captures the current screen and posts it to Twitter with the share text.
	/// </summary>
	System.Collections.IEnumerator PostTWScreenshot()
	{
		//.Net 3.5 supported waitforendofframe for twitter encode enough time
		yield return new WaitForEndOfFrame();
		// Reading pixels after WaitForEndOfFrame captures the fully rendered frame, including this
		// popup.
		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		// Read screen contents into the texture
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		
		TwitterManager.Shared.Post(GetShareText(), tex);
		// The texture is destroyed right after Post returns.
		Object.Destroy(tex);
	}

	void tkd2Event_Twitter()
	{
		StartCoroutine(PostTWScreenshot());
	}	
	
	/// <summary>
	/// Posts the share text and image when logged in to Facebook. Otherwise it shows a login prompt
	/// whose confirm callback starts the Facebook login.
	/// </summary>
	void tk2dEvent_FBFeed()
	{
		if (LCFacebook.isLogin)
		{
			LCFacebook.Post(
				null, null, null,
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"),
				GetShareText(),
				GetShareImgURL(),
				null);
		}
		else
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			                             SimpleMessageBoxPopup.Style.OK_CANCEL,
			                             Lgin);
		}
	}
	
	void Lgin()
	{
		LCFacebook.Login();
	}

	void tk2dEvent_Skill()
	{
		CharacterSkillDefinition activeSkill = _unit.CharDefinition.GetAnyAdvanceSkillDefinition();
		// Shows the unit's advance skill text anchored at the skill button, then shrinks the icon
		// to 60 percent.
		IconDesc.SetText(activeSkill.Name, activeSkill.Description, activeSkill.SubDescription, _btnSkillIcon, "02");
		IconDesc.Spricon.scale = new Vector3(0.6f, 0.6f, 1.0f);
	}
	
	void tk2dEvent_SPskill()
	{
		// Matches the grade rule used to show _spSkill, so the reward-skill popup only opens for
		// grade 3 and up.
		if (_definition.character.grade > 2)
		{
			UnitUpgradeRewardSkillUI ui = PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeRewardSkillUI, IsFront).GetComponent<UnitUpgradeRewardSkillUI>();
			ui.SetPopup_Normal(_definition);
		}
	}

	/// <summary>
	/// Exit already notifies OnClose and pops this popup. The passive check runs afterwards, so the
	/// notice popup opens after this one is gone.
	/// </summary>
	void tk2dEvent_Confirm()
	{
		Exit();
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");
		CheckHeroPassive();
	}

	/// <summary>
	/// Asks HeroGetPassivePopup whether the remembered hero has a passive to announce and opens the
	/// notice if so. The static field is cleared either way, so each recorded hero is checked once.
	/// </summary>
	public void CheckHeroPassive()
	{
		BattleCharacterDefinition _passiveheroDef = HeroGetPassivePopup.CheckHeroPassive(_firstGetPassiveHero);
		if (_passiveheroDef != null)
		{
			HeroGetPassivePopup ui = PopupUIManager.Shared.CreatePopup(PopupType.HeroGetPassive, IsFront).GetComponent<HeroGetPassivePopup>();
			ui.SetData(_passiveheroDef);
		}
		_firstGetPassiveHero = null;
	}

	#region 연속 가챠 관련 함수
	/// <summary>
	/// Shows the bread bonus banner. The bonus grade is the unit grade plus the global bread bonus,
	/// capped at 6.
	/// </summary>
	public void SetBreadBonus(int unitgrade)
	{
		bread_banner.SetActive(true);
		int th_grade = unitgrade + GlobalSettingData.Shared.SorryBreadBonus;
		// For example, grade 5 with a bonus of 2 gives 7, which is capped to 6. Grade 3 with a
		// bonus of 2 stays at 5.
		if(th_grade >= 6)
		{
			th_grade = 6;
		}
		_Breadstar.SetStar(th_grade , StarSetting.Anchor.Center);
		
		bread_grade_txt.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SORRYBREAD_GET_GRADE"), (th_grade).ToString());
	}

	public void SetWeaponBonus(string weaponKey)
	{
		// A null or empty key means no bonus weapon, so the banner is hidden.
		if(string.IsNullOrEmpty(weaponKey)){
			weapon_banner.SetActive(false);
			return;
		}
		weapon_banner.SetActive(true);
		// Looks up the weapon definition by key to show its star grade and icon.
		BattleWeaponDefinition def = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(weaponKey);
		_weaponStar.SetStar(def.grade, StarSetting.Anchor.Center);
		weapon_Icon.SetWeapon(def, Vector3.zero);
	}
	/// <summary>
	/// Switches to continuous mode and stores the remaining draws and the goods for
	/// tk2dEvent_Conseq_Confirm.
	/// </summary>
	public void SetConseq(List<string> char_ids, List<bool> isbread, List<string> weapon_ids, ShopCategoryGoods data)
	{
		_singleGachaBtn.SetActive(false);
		_buyAgainGachaBtn.SetActive(false);
		_continuousGacahBtn.SetActive(true);
		
		// The three lists are kept aligned by index. Callers must pass lists of equal length.
		Char_ids=char_ids.Clone();
		IsBread = isbread.Clone();
		Weapon_ids = weapon_ids.Clone();

		_data = data;
		if(timeleft != null)
		{
			// The remaining-draw count is the length of the character list after it is stored.
			timeleft.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_AGAIN_RAMAINS"), Char_ids.Count);
		}
	}
	
	/// <summary>
	/// Consumes the next queued draw and opens a short gacha popup for it, passing the rest of the
	/// queue along. At least one entry must remain.
	/// </summary>
	void tk2dEvent_Conseq_Confirm()
	{
		BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(Char_ids[0]);
		Bread = IsBread[0];
		BonusWeapon = Weapon_ids[0];
		
		// Removing index 0 from all three lists together keeps them aligned for the next popup.
		Char_ids.RemoveAt(0);
		IsBread.RemoveAt(0);		
		Weapon_ids.RemoveAt(0);
		// Units above grade 3 use the ShortGacha_B layout, others use ShortGacha_A. Both receive
		// the same data.
		if(def.character.grade > 3)
		{
			ShortGacha shortgacha = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_B, true).GetComponent<ShortGacha>();
			shortgacha.Set(Char_ids, def , IsBread, Bread, Weapon_ids, BonusWeapon, _data);
			
		}
		else
		{
			ShortGacha shortgacha = PopupUIManager.Shared.CreatePopup(PopupType.ShortGacha_A, true).GetComponent<ShortGacha>();
			shortgacha.Set(Char_ids, def , IsBread, Bread, Weapon_ids, BonusWeapon, _data);
		}
		// This popup exits only after the next popup has been created and filled.
		Exit();
	}
	#endregion 연속 가챠 관련 함수
	/// <summary>
	/// Repeats the purchase of the current goods. CUSTOM goods take the special path. Other goods
	/// are checked against jewels and hero room before the buy_gacha request is sent.
	/// </summary>
	void tk2dEvent_buyAgain()	
	{
		//신규 보석 상품 처리
		if(_data.SaleType == ShopSaleType.CUSTOM) {
			tk2dEvent_buyAgain_special();
			return;
		}
		
		// The price is parsed back from the label written by the token-taking Set. The label must
		// hold a plain integer, or int.Parse throws.
		if(PlayerInfo.Shared.Jewels < int.Parse(_gemPrice.text)) {		
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"), 
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_DESC"), 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.OK_CANCEL, 
					delegate {
						ShopUIManager ui = PopupUIManager.Shared.CreatePopup(PopupType.Shop, IsFront).GetComponent<ShopUIManager>();
						ui.SetCategories(new Category[] { Category.SHOP_CAT_JEWEL});
						ui.ChangeTab(Category.SHOP_CAT_JEWEL);
					});
			
			return;
		}
		
		// When hero storage is full, the player is offered an expansion while the cap is below the
		// global limit. Otherwise an error popup leads to the hero screen. Either way no request
		// is sent.
		if(PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
		{
			if(PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit)
			{
				ConseqMaxLimitUI 	ui = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
				ui.InvenType = ConseqMaxLimitUI.ETYPE.HERO;
			}
			else
			{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				                             SimpleMessageBoxPopup.Style.OK_CANCEL,
				                             ServerError.ErrorHandler.GO_TO_HERO);
			}
			return;
		}
		
		// The request carries the player id parameters plus the gacha key and the token from the
		// last response.
		Hashtable infos = NetHelper.PlayerIdParam;
		infos.Add("gachaid", _data.Keyname);
		infos.Add("token", _token);

		NetCommunicator.NewRequest("buy_gacha", infos, "BuyGacha", null, HandleResponse).Call();
		
		// Tracking is updated as soon as the request is issued, without waiting for the response.
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.USER_BUY_TIME);
	}

	/// <summary>
	/// On success, collects the drawn characters with their bread and weapon flags from
	/// buy_gacha.item_key, then replays this popup with the first character and the new token.
	/// </summary>
	void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			Hashtable jsonHash = res.JsonHash;
			List<string> char_ids = new List<string>();
			List<bool> isbreads = new List<bool>();
			List<string> weapon_ids = new List<string>();
			string buy_again_token = string.Empty;
			
			System.Collections.ArrayList itemArray = new System.Collections.ArrayList();
			if (jsonHash.Contains("buy_gacha"))
			{
				Hashtable buyHash = jsonHash["buy_gacha"] as Hashtable;
				if (buyHash.Contains(kCHARACTER_KEY))
				{
					itemArray	=  buyHash[kCHARACTER_KEY] as System.Collections.ArrayList;
					// Each item must have id and is_bread. weapon_id is optional and becomes an
					// empty string when absent, which keeps the three lists aligned.
					foreach(Hashtable item in itemArray)
					{
						bool isbread = (bool)(item["is_bread"]);
						string weapon_id = string.Empty;
						if(item.ContainsKey("weapon_id")) {
							weapon_id = item["weapon_id"] as string;
						}
						
						char_ids.Add((string)(item["id"]));
						isbreads.Add(isbread);
						weapon_ids.Add(weapon_id);
						
						//메일 확인 필요
						if(isbread || !string.IsNullOrEmpty(weapon_id)) {
							PlayerInfo.Shared.HasNewMail = true;
						}
						
						LocalNewController.Shared.Refresh();
					}
				}

				// The returned token is stored by Set, so the next buy-again uses it.
				if (buyHash.Contains("token"))
				{
					buy_again_token = (string)(buyHash["token"]);
				}
			}
			
			
			// Only the first drawn character is shown. The other collected entries are not used by
			// this handler.
			BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(char_ids[0]);
			EventAnalysisManager.Inst.SendEvent(	EventAnalysisManager.EEVENT_ID.Shop_Buy,
			                                    	EventAnalysisManager.EPARAM_TYPE.Shop, _data.Keyname);
			
			// The popup refresh runs inside OnGachaPopupEvent. The closure captures the
			// definition, token and bonus lists built here.
			LobbyUIManager.Shared.StartGachaEvent(char_ids[0]);
			LobbyUIManager.OnGachaPopupEvent = delegate() {
				AudioManager.Shared.Play("SND_SHOP_GACHA_GET");
				Set(d, buy_again_token, _data);
				
				//보너스 빵칸을 위한 계산
				if(isbreads[0])
				{
					SetBreadBonus(d.character.grade);
				}
				else
				{
					bread_banner.SetActive(false);
				}
				SetWeaponBonus(weapon_ids[0]);
				
				if(d.character.grade >= GlobalSettingData.Shared.BroadCastLimit) { 
					ChatCommunicator.Broadcast_LinkedText_Hero(d.character.keyname, _data.Name, !string.IsNullOrEmpty(_data.GachaKey));
				}
			};
			
			LocalNewController.Shared.Refresh();
		}
	}

	void tk2dEvent_buyAgain_special()
	{
		//ui 만들기 있는 경우 처리
		if(_data.RewardTypeList != null && (_data.RewardTypeList.Contains(GoodsType.WEAPON) || _data.RewardTypeList.Contains(GoodsType.GACHA_WEAPON))) {
			// Runs before the special purchase. Weapon, hero, bread and add-stat room are checked
			// in that order, and the first full inventory stops the purchase with an expansion
			// offer or an error popup.
			if(PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount) {
				if(PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit) {
					ConseqMaxLimitUI 	ui = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
					ui.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
				}
				else {
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					                             SimpleMessageBoxPopup.Style.OK_CANCEL,
					                             ServerError.ErrorHandler.GO_TO_WEAPON);
				}
				return;
			}
		}
		
		// The hero check applies when the goods list a hero or hero gacha reward.
		if(_data.RewardTypeList != null && (_data.RewardTypeList.Contains(GoodsType.HERO) || _data.RewardTypeList.Contains(GoodsType.GACHA_HERO))) {
			if(PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount) {
				if(PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit) {
					ConseqMaxLimitUI 	ui = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
					ui.InvenType = ConseqMaxLimitUI.ETYPE.HERO;
				}
				else {
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					                             SimpleMessageBoxPopup.Style.OK_CANCEL,
					                             ServerError.ErrorHandler.GO_TO_HERO);
				}
				return;
			}
		}
		
		// The bread check applies when the goods list a bread or bread gacha reward. A capped
		// inventory routes the player to the bread screen.
		if(_data.RewardTypeList != null && (_data.RewardTypeList.Contains(GoodsType.BREAD) || _data.RewardTypeList.Contains(GoodsType.GACHA_BREAD))) {
			if(PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount) {
				if(PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit) {
					ConseqMaxLimitUI ui = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
					ui.InvenType = ConseqMaxLimitUI.ETYPE.BREAD;
				}
				else {
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_BREAD"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					                             SimpleMessageBoxPopup.Style.OK_CANCEL,
					                             ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER);
				}
				return;			
			}
		}
		
		if(_data.RewardTypeList != null && (_data.RewardTypeList.Contains(GoodsType.ADDSTATITEM) || _data.RewardTypeList.Contains(GoodsType.GACHA_ADDSTATITEM)) ) {
			AddStatItemData[] datas = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();
			// This check counts the AddStatItemData definitions returned by the local database and
			// compares them with the player's maximum.
			if(datas.Length >= PlayerInfo.Shared.AddStatItemMaxCount) {
				if(PlayerInfo.Shared.AddStatItemMaxCount < GlobalSettingData.Shared.AddStatItemInvenMax)
				{
					ConseqMaxLimitUI ui = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
					ui.InvenType = ConseqMaxLimitUI.ETYPE.ADDSTAT_ITEM;
				}
				else {
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_ADDSTAT_ITEM_TITLE"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_ADDSTAT"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					                             SimpleMessageBoxPopup.Style.OK_CANCEL,
					                             ServerError.ErrorHandler.GO_TO_ADDSTAT_OF_LEADER);
				}
				return;
			}
		}
		
		// Uses the itemid parameter and the buy_special endpoint. The token is the one stored from
		// the last result.
		Hashtable infos = NetHelper.PlayerIdParam;
		infos.Add("itemid", _data.Keyname);
		infos.Add("token", _token);
		
		NetCommunicator.NewRequest("buy_special", infos, "BuySpecialGacha", null, HandleResponse2).Call();
		
		//누적 update 및 조건 달성 여부 체크		
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.USER_BUY_TIME);
	}
	
	/// <summary>
	/// Handles the special purchase result. It reads the reward type, the reward list and the
	/// token, then dispatches by type to the hero display in this popup, a weapon result popup or a
	/// generic item popup.
	/// </summary>
	void HandleResponse2(NetCommunicator.Response res)
	{
		// A failed request or a missing buy_special section leaves the popup unchanged.
		if (!res.IsSucceed || !res.JsonHash.ContainsKey("buy_special")) {
			return;
		}
		
		Hashtable jsonHash = res.JsonHash["buy_special"] as Hashtable;
		System.Collections.ArrayList itemArray = jsonHash["reward_list"] as System.Collections.ArrayList;
		string ItemKey = jsonHash["item_id"] as string;
		object fstitem = itemArray[0];
		string token = string.Empty;
		MailData.EITEM_TYPE	itemType;
		
		string strItemType = jsonHash["reward_type"] as string;
		// The reward type string must name a MailData.EITEM_TYPE member. An empty or unknown value
		// throws and stops handling.
		if(!string.IsNullOrEmpty(strItemType) && System.Enum.IsDefined(typeof(MailData.EITEM_TYPE), strItemType)) {
			itemType = (MailData.EITEM_TYPE) System.Enum.Parse(typeof(MailData.EITEM_TYPE), strItemType);
		}
		else {
			throw new System.Exception("Special Gacha Reward Error");
		}
		
		if(jsonHash.ContainsKey("token")) {
			token = jsonHash["token"] as string;
		}
		// A top-level token is read second, so it overrides a token inside buy_special.
		if(res.JsonHash.Contains("token")) {
			token = res.JsonHash["token"] as string;
		}

		if(itemArray != null  && itemArray.Count > 0) {
			
			#region 아이템 팝업
			switch(itemType) {
				case MailData.EITEM_TYPE.ITEM_HERO:
				case MailData.EITEM_TYPE.ITEM_GACHA_HERO: 
				{
					string refstring = fstitem.ToString();	
		
					//통신 결과
					BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(refstring);

					//대표뎅이도 동일하게
					bool isBread = false;
					// For the bonus flags the order is reversed: the top-level value is read first
					// and the value inside buy_special overrides it.
					if(res.JsonHash.ContainsKey("is_bread")) {
						isBread = (bool)res.JsonHash["is_bread"];
					}
					if(jsonHash.ContainsKey("is_bread")) {
						isBread = (bool)jsonHash["is_bread"];
					}
					
					//보너스 웨폰을 위한 계산
					string bonusWeapon = string.Empty;
					if(res.JsonHash.ContainsKey("weapon_id")) {
						bonusWeapon = res.JsonHash["weapon_id"] as string;
					}
					if(jsonHash.ContainsKey("weapon_id")) {
						bonusWeapon = jsonHash["weapon_id"] as string;
					}
					
					EventAnalysisManager.Inst.SendEvent(	EventAnalysisManager.EEVENT_ID.Shop_Buy,
					                                    	EventAnalysisManager.EPARAM_TYPE.Shop, _data.Keyname);
					LobbyUIManager.Shared.StartGachaEvent(refstring);
					LobbyUIManager.OnGachaPopupEvent = delegate() {
						AudioManager.Shared.Play("SND_SHOP_GACHA_GET");
						Set(d, token, _data);
						//보너스 빵칸을 위한 계산
						if(isBread)
						{
							SetBreadBonus(d.character.grade);
						}
						else
						{
							bread_banner.SetActive(false);
						}
						SetWeaponBonus(bonusWeapon);
						
						if(d.character.grade >= GlobalSettingData.Shared.BroadCastLimit) { 
							ChatCommunicator.Broadcast_LinkedText_Hero(d.character.keyname, _data.Name, !string.IsNullOrEmpty(_data.GachaKey));
						}
					};
					
					
					//메일 확인 필요
					if(isBread || !string.IsNullOrEmpty(bonusWeapon)) {
						PlayerInfo.Shared.HasNewMail = true;
					}
					LocalNewController.Shared.Refresh();
					break;
				}
				case MailData.EITEM_TYPE.ITEM_WEAPON:
				case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON: {
					//다 같은 방식으로 처리된다. 
					object weaponkey = itemArray[0];
					// A weapon key with no local definition leads to a null weapon, which
					// OpenWeaponPopup shows as a hammer result.
					OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponkey.ToString());					
					// This popup exits before the weapon gacha event starts. The result is shown
					// in a separate popup.
					Exit();
					LobbyUIManager.Shared.StartWeaponGachaEvent(weaponkey.ToString(),
                                               	() => OpenWeaponPopup(weapon != null ? weapon.weaponDefinition : null, token, _data));
				}
				break;
				// Weapon reset coupons use the weapon gacha event with a fixed key. Every other
				// reward type uses the item gacha event. Both paths open the item popup
				// afterwards.
				default: { //기타 모든 상품은 아이템 팝업해 넘긴다. 
					object firstReward = itemArray[0];
					if(itemType == MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON) {
						Exit();
						LobbyUIManager.Shared.StartWeaponGachaEvent("WEAPON_RESET_COUPON",
					                                    		() => OpenItemPopup(itemType, firstReward, token, _data));
					}
					else {
						Exit();
						LobbyUIManager.Shared.StartItemGachaEvent(() => OpenItemPopup(itemType, firstReward, token, _data));
					}
				}
				break;
			}
			#endregion
		}
	}
	
	/// <summary>
	/// Broadcasts legendary weapons to chat, then opens the weapon result popup and refreshes the
	/// new-item markers when it closes.
	/// </summary>
	void OpenWeaponPopup(BattleWeaponDefinition definition, string token, ShopCategoryGoods goods) {
		
		if(definition != null && definition.IsLegendary()) {
			ChatCommunicator.Broadcast_LinkedText_Hero(definition.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
		}
		
		WeaponGachaGetConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI, true).GetComponent<WeaponGachaGetConfirmUI>();
		// A null definition selects the hammer display, which is built from only the token and
		// goods.
		if(definition == null) {
			ui.SetHammer(token, goods);
		}
		else {
			ui.Set(definition, token, goods);
		}
		
		ui.OnClose += delegate(Popup p, PopupResult result) {
			LocalNewController.Shared.Refresh();
		};
	}

	/// <summary>
	/// Opens the generic item result popup with the first reward value and refreshes the new-item
	/// markers when it closes.
	/// </summary>
	void OpenItemPopup(MailData.EITEM_TYPE itemType, object itemValue, string token, ShopCategoryGoods data) {
		ItemGachaGetConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.ItemGachaGetConfirmUI, true).GetComponent<ItemGachaGetConfirmUI>();
		ui.Set(itemType, itemValue, token, data);
		ui.OnClose += delegate(Popup p, PopupResult result) {
			LocalNewController.Shared.Refresh();
		};
	}
	
#region SNS공유기능
	/// <summary>
	/// 카테고리별 init 함수들에서 호출
	/// </summary>
	void InitShareToggleButton()
	{
		//중국의 경우 셰어 진행X
		if(PELNOLIOCustom.IsChinaOpenMarket()) {
			_shareToggleBtn.gameObject.SetActive(false);
			return;
		}

		// Loads the share button group prefab and attaches it under the toggle's on-state object,
		// so it appears only while the toggle is on.
		GameObject twOBj = Instantiate(Resources.Load("UI/ShareToggleGroup_BtnA")) as GameObject;
		twOBj.transform.parent = _shareToggleBtn.onStateGO.transform;
		// Places the group 1.5 times the sliced sprite's height above its center. For example, a
		// height of 40 gives y = 60, and z = -1 draws it in front.
		twOBj.transform.localPosition = new Vector3(0, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3f, -1);
	
		ShareToggleGroupControl genGroup = twOBj.GetComponent<ShareToggleGroupControl>();
		genGroup.BodyBorderSize = new Vector2(3, 5);
		genGroup.ButtonMargin = 4;
		genGroup.OnButtonClick = OnShareButtonClick;
		// Only the Twitter and Facebook buttons are created here, although OnShareButtonClick
		// handles more share types.
		ShareToggleGroupControl.ShareType[] toggleShareTypes = new[] {
			ShareToggleGroupControl.ShareType.Twitter, 
			ShareToggleGroupControl.ShareType.Facebook
		};
		
		genGroup.InitButtons(toggleShareTypes, new Vector2(83f, 22f));
	}
	/// <summary>
	/// Dispatches a share button click to the matching share method. Unmatched types do nothing.
	/// </summary>
	void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
	{
		if(clickedType == ShareToggleGroupControl.ShareType.Twitter)
			tkd2Event_Twitter();
		else if(clickedType == ShareToggleGroupControl.ShareType.Facebook)
			tk2dEvent_FBFeed();
		else if(clickedType == ShareToggleGroupControl.ShareType.Line)
			ShareToLine();
		else if(clickedType == ShareToggleGroupControl.ShareType.QQ)
			ShareToQQ();
		else if(clickedType == ShareToggleGroupControl.ShareType.Wechat)
			ShareToWeChat();
		else if(clickedType == ShareToggleGroupControl.ShareType.WechatMoment)
			ShareToWeChatMoment();
	}
	void ShareToLine()
	{
		// The share text is URL-escaped before it is appended to the Line message address.
		string shareText = WWW.EscapeURL(GetShareText());
		Application.OpenURL("http://line.me/R/msg/text/?" + shareText);
	}
	void ShareToQQ()
	{
		NativeShareMethods.Shared.ShareToQQ(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL());
	}
	void ShareToWeChat()
	{
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, false);
	}
	void ShareToWeChatMoment()
	{
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, true);
	}
	/// <summary>
	/// Fills the localized share template with the unit's grade and its localized name, taken from
	/// _definition.
	/// </summary>
	string GetShareText()
	{
		string shareText = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_UPGRADE_DESC"), _definition.character.grade.ToString(), TextLocaleDefinition.GetCurrentLocaleText(_definition.character.name));
		return shareText;
	}
	string GetShareImgURL()
	{
		// The key is lowercased and every "cha" is replaced with "like", so a key such as
		// Cha_Knight becomes like_knight. The result is appended to the configured image base and
		// suffixed with .png.
		string imgKey = _definition.characterKey.ToLower();
		imgKey = imgKey.Replace("cha", "like") ;
		string imgLink = Config.LikeimgLink + imgKey + ".png";
		return imgLink;
	}
#endregion
}
