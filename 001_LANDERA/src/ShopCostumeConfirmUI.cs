/*
 * Costume purchase popup. SetData fills the name, portrait, class, stat bonuses and cost from a
 * shop entry's costume definition, and lists the owned units that can wear the costume as
 * ShopCostumeItem rows. Clicking a row calls SetSelectUnit, which records the unit key and marks
 * only that row. The OK handler sends that key and the item to the "buy_costume" request, and
 * HandleResponse reports analytics and offers a success popup that can jump to costume management.
 * SetData must run before OK, because the handler reads _data and selectdUnitKey.
 */
using UnityEngine;
using System.Collections.Generic;

class ShopCostumeConfirmUI : Popup {

	public tk2dTextMesh txtTitle;
	public tk2dTextMesh txtMessage;
	public tk2dTextMesh txtItemName;
	public tk2dSprite spriteItem;
	public tk2dSprite spriteClass;
	public tk2dTextMesh[] txtStat;
	public tk2dTextMesh[] txtStatValue;
	public tk2dTextMesh txtNoneSelect;
	public GameObject scroll_prefab;
	public tk2dUIScrollableArea scroll_area;
	public tk2dTextMesh txtCost;
	public tk2dTextBoxHelper costTextHelper;
	public tk2dSprite spriteCostType;
	public tk2dTextBoxStyleData jewelStyle;
	public tk2dTextBoxStyleData goldStyle;
	public tk2dTextBoxStyleData pointStyle;
	
	private ShopCategoryGoods _data;
	private List<ShopCostumeItem> scroll_items = new List<ShopCostumeItem>();
	private string selectdUnitKey = string.Empty;

	public override void Init(){}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public void SetData( ShopCategoryGoods data )
	{
		_data = data;

	    CostumeDefinition def = LocalDatabase.Shared.GetDefinition<CostumeDefinition>(data.RewardKey);

		//  UI갱신
		txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(def.CostumeName);
		spriteItem.SetSprite(def.FaceTexture);
		DashExtension.ChangeClassLabelByClass(spriteClass, def.classType);
	
		//	스탯	
		for (int i=0;i<txtStatValue.Length;i++){
			txtStat[i].text = "-";
			txtStatValue[i].text = "-";
		}
		
		int statIndex = 0;	
		foreach( var stat in def.AddstatTable ){
			// Bonuses beyond the number of slots are dropped without notice.
			if( statIndex >= txtStatValue.Length ){
				break;
			}
			
			txtStat[statIndex].text = TextLocaleDefinition.GetCurrentLocaleText(GetStatText(stat.Key));
			txtStatValue[statIndex].text = GetStatValue(stat.Key, stat.Value);
			statIndex++;
		}
		
		//	장착가능 캐릭	
		//	clear
		foreach( var item in scroll_area.ContentLayoutContainer.layoutItems ){
			GameObject.Destroy(item.gameObj);
		}
		scroll_area.ContentLayoutContainer.layoutItems.Clear();
		scroll_area.ContentLayoutContainer.Refresh();
		scroll_area.ContentLength = 0;
		scroll_area.gameObject.SetActive(false);
		scroll_items.Clear();
		txtNoneSelect.gameObject.SetActive(true);
		
		var unit_list = new List<BattleUnitDefinition>();
		selectdUnitKey = string.Empty;
		
		// Only owned units whose character key is in the costume's wearable list are offered.
		foreach( var unitDef in PlayerInfo.Shared.ownUnits ){
			if( def.WearableCharList.Contains(unitDef.characterKey) ){
				unit_list.Add(unitDef);
			}
		}
		
		if( unit_list.Count > 0 ){
			scroll_area.gameObject.SetActive(true);
			txtNoneSelect.gameObject.SetActive(false);
			
			unit_list.Sort(new System.Comparison<BattleUnitDefinition>(SortCostumeUnit));
			
			foreach( var unitDef in unit_list ){
				var obj = Instantiate(scroll_prefab) as GameObject;
				var item_layout = obj.GetComponent<tk2dUILayout>();
				scroll_area.ContentLayoutContainer.AddLayout(item_layout, tk2dUILayoutItem.AddPartyItem(108));
				item_layout.transform.SetLocalZ(-1);
				
				var item = obj.GetComponent<ShopCostumeItem>();
				item.Init(this, unitDef);
				scroll_items.Add( item );
			}
			
			// The first unit after sorting is selected by default, so OK has a key whenever the
			// list is non-empty. With no eligible units the key stays empty.
			selectdUnitKey = unit_list[0].key;
			scroll_items[0].Marked = true;
		}
		
		//	비용 표시	
		SetCostStyle(data.CostType);
		txtCost.text = data.CostAmount.ToString();
		txtCost.Commit();
		
		Bounds TextBound = txtCost.GetEstimatedMeshBoundsForString(txtCost.text);
		spriteCostType.transform.SetLocalX(txtCost.transform.localPosition.x - TextBound.extents.x + TextBound.center.x - 25);
	}
	
	/// <summary>
	/// Orders units by grade (highest first), then level (highest first), then training step
	/// (highest first), then creation time (oldest first). For example, of two grade-5 units at
	/// levels 30 and 40, the level-40 unit comes first.
	/// </summary>
	int SortCostumeUnit( BattleUnitDefinition a, BattleUnitDefinition b ){
		if( a.character.grade != b.character.grade ){
			return b.character.grade.CompareTo(a.character.grade);
		}
		
		if( a.PlayerUnitExData.level != b.PlayerUnitExData.level ){
			return b.PlayerUnitExData.level.CompareTo(a.PlayerUnitExData.level);
		}
		
		if( a.trainingStep != b.trainingStep ){
			return b.trainingStep.CompareTo(a.trainingStep);
		}
		
		if( a.createdDateTime != b.createdDateTime ){
			return a.createdDateTime.CompareTo(b.createdDateTime);
		}
		
		return 0;
	}

	/// <summary>
	/// Besides the text style, this version also swaps the currency icon. Types other than GOLD,
	/// JEWEL and POINT change nothing.
	/// </summary>
	public void SetCostStyle( GoodsType type )
	{
		switch( type )
		{
			case GoodsType.GOLD:
				costTextHelper.StyleData = goldStyle;
				costTextHelper.ApplyStyle();
				spriteCostType.SetSprite("ui_icon_coin_01");
				break;
			case GoodsType.JEWEL:
				costTextHelper.StyleData = jewelStyle;
				costTextHelper.ApplyStyle();
				spriteCostType.SetSprite("ui_icon_crystal_01");
				break;
			case GoodsType.POINT:
				costTextHelper.StyleData = pointStyle;
				costTextHelper.ApplyStyle();
				spriteCostType.SetSprite("ui_icon_card_01");
				break;
		}
	}
	
	string GetStatText(AddStatType type){
		switch( type )
		{
			case AddStatType.ATTACKPOWER: return "TEXT_CHA_ATK";
			case AddStatType.HP: return "TEXT_CHA_HP";
			case AddStatType.ARMOR: return "TEXT_CHA_DEF";
			case AddStatType.RESISTANCE: return "TEXT_CHA_RST";
			case AddStatType.CRITICALCHANCE: return "TEXT_CHA_CRIT";
			case AddStatType.CRITICALDAMAGE: return "TEXT_CHA_CRIT_DMG";
			case AddStatType.ACCURACY: return "TEXT_CHA_ACC";
			case AddStatType.DODGE: return "TEXT_CHA_DODGE";
		}
		// Types without a case here, including ALL, return "-".
		return "-";
	}
	
	string GetStatValue(AddStatType type, float value ){
		switch( type )
		{
			case AddStatType.ATTACKPOWER:
			case AddStatType.HP:
			case AddStatType.ARMOR:
			case AddStatType.RESISTANCE:
				// Flat stats are truncated to an integer, so 12.9 shows as 12.
				return string.Format("{0}", (int)value);
			case AddStatType.CRITICALCHANCE:
			case AddStatType.CRITICALDAMAGE:
			case AddStatType.ACCURACY:
			case AddStatType.DODGE:
			case AddStatType.ALL:
				// Rate stats are stored as fractions: 0.155 becomes 15.5 and is truncated to
				// "15%".
				return string.Format("{0}%", (int)(value*100f));
		}
		return "-";
	}

	public override void Dispose()
	{
		base.Dispose();
		scroll_prefab = null;
		jewelStyle = null;
		goldStyle = null;
	}

	void btn_ok_OnClickHandler ()
	{
		// The request is sent only if the local balance covers the cost, but the popup exits
		// either way, so a failed check just closes it.
		if(UserHelper.CheckLocalCost(_data.CostType, _data.CostAmount))
		{
			var data = NetHelper.PlayerIdParam;
			data.Add(@"itemid", _data.Keyname);
			data.Add(@"charid", selectdUnitKey);

		    NetCommunicator.NewRequest("buy_costume", data, "BuyCostume", null, HandleResponse).Call();
	
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO,
															  PlayerTrackingType.GET_WEAPON,
															  PlayerTrackingType.USER_ATTAINMENT,
															  PlayerTrackingType.USER_BUY_TIME);
		}
		
		Exit();
	}

	void HandleResponse(NetCommunicator.Response res)
	{
		// Only success is handled here; a failed response produces no message from this method.
		if (res.IsSucceed)
		{
			int rewardAmount = _data.RewardAmount;
			
			// Bonus gold is added only when the reward itself is gold. For example, a reward of
			// 100 with 20 bonus reports 120 to iap_money.
			if( _data.RewardType == GoodsType.GOLD && _data.BonusGoldCnt > 0 )
			{
				rewardAmount += _data.BonusGoldCnt;
			}
			
			EventAnalysisManager.Inst.SendEvent( EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, _data.Keyname  );
			
			// 컨텐츠 업적
			EventAnalysisManager.Inst.checkCgpReward("iap_all", 1);
			
			if( _data.RewardType == GoodsType.GOLD )
			{
				EventAnalysisManager.Inst.checkCgpReward("iap_money", rewardAmount);
			}
			else
			{
				EventAnalysisManager.Inst.checkCgpReward("iap_item", _data.parseOrder);
			}
			
	        ServerError.CreateErrorPopup(
	            TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_SUCCESS_TITLE"),
	            TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_SUCCESS_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_SUCCESS_GO"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				SimpleMessageBoxPopup.Style.OK_CANCEL,
	            GoCostume,
				null
	        );
			
			PlayerInfoBar.Shared.SetLeader();
			PlayerInfo.Shared.RunOnChangedPartyIndexes();
		}
	}

	private void GoCostume ()
	{
		// 모든 팝업을 닫는다.
		PopupUIManager.Shared.AllExitPopup();
		
		// 해당 영웅의 코스튬 팝업을 생성해준다.
		PopupUIManager.Shared.CreatePopup(PopupType.CostumeManageUI, false);
	}

	void btn_cancel_OnClickHandler()
	{
		Exit();
	}
	
	/// <summary>
	/// Marks only the row whose unit key matches. An unknown key is still stored but leaves every
	/// row unmarked.
	/// </summary>
	public void SetSelectUnit( string key ){
		selectdUnitKey = key;
		foreach( var item in scroll_items ){
			item.Marked = item.UnitDefinition.key == key;
		}
	}
}
