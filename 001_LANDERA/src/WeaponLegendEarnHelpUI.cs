/*
 * Popup that explains how to obtain a legendary weapon. Set fills its texts and sprites from the
 * chosen definition and its source weapon, then lays out the serialized buttons in a scrollable
 * area. Clicking a button maps its list index to ListItemType, closes popups and opens the
 * matching screen: weapon detail, soul, weapon management, stage select or shop. The soul and
 * weapon-management paths first check a tutorial cutscene and show a locked message when it cannot
 * be skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponLegendEarnHelpUI : Popup {

	/// <summary>
	/// Values match positions in btnList, because the click handler casts the list index to this
	/// type, so reordering either one breaks the mapping; DEFAULT means the clicked item was not
	/// found.
	/// </summary>
	public enum ListItemType {
		DEFAULT = -1,
		WEAPON   = 0,
		CRYSTAL 	= 1,
		IRON	 = 2,
		GOLD = 3,
		WEAPON_BOX = 4,
		
	}
	/// <summary>
	/// Serialized buttons in display order; their indices must line up with ListItemType.
	/// </summary>
	[SerializeField] private List<tk2dUILayout> btnList = new List<tk2dUILayout>();
	private BattleWeaponDefinition _definition;
	/// <summary>
	/// Source weapon that the legendary is made from, looked up in Set and reused by the WEAPON
	/// click.
	/// </summary>
	private BattleWeaponDefinition _reqWeaponDef;
	[SerializeField] private tk2dUIScrollableArea area;

	[SerializeField] private tk2dTextMesh _txtDescription;
	[SerializeField] private tk2dSprite _sprCrystal;

	[SerializeField] private tk2dTextMesh _txtNameWeaponBefore;
	[SerializeField] private tk2dSprite _sprImageWeaponBefore;
	[SerializeField] private StarSetting _starSettingWeaponBefore;
	
	[SerializeField] private tk2dTextMesh _txtNameWeaponAfter;
	[SerializeField] private tk2dSprite _sprImageWeaponAfter;
	[SerializeField] private StarSetting _starSettingWeaponAfter;


	[SerializeField] private tk2dTextMesh _txtNameWeapon;
	[SerializeField] private tk2dSprite _sprImageWeapon;

	[SerializeField] private tk2dTextMesh _txtNameCrystal;

	public override void Init () {
	}

	public override void Exit() 
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public void Set (BattleWeaponDefinition definition) {
		_definition = definition;
		_reqWeaponDef = BattleWeaponDefinition.GetLegendarySourceWeapon(definition);
		// Grade picks the material shown: grade 4 uses the powder icon with its own description
		// text, 5 the piece and 6 the crystal. Any other grade sets the description but keeps
		// whatever material sprite and name were already there.
		if ( definition.grade == 4 ) {
			//000 무기 전설 무기를 만들기 위해
			_txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_FORGE_WEP_MAKE_2"),TextLocaleDefinition.GetCurrentLocaleText(_reqWeaponDef.name));
			_sprCrystal.SetSprite("ui_icon_crystal_s_01");
			_txtNameCrystal.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER");
		}
		else {
			//000 무기 전설 무기를 만들기 위해
			_txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_FORGE_WEP_MAKE"),TextLocaleDefinition.GetCurrentLocaleText(_reqWeaponDef.name));
			if ( definition.grade == 5) {
				_sprCrystal.SetSprite("ui_icon_crystal_s_02");
				_txtNameCrystal.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE");
			}
			else if (definition.grade == 6) {
				_sprCrystal.SetSprite("ui_icon_crystal_s_03");
				_txtNameCrystal.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL");
			}
		}

		//내가 보유한 무기
		_txtNameWeaponBefore.text = TextLocaleDefinition.GetCurrentLocaleText(_reqWeaponDef.name);
		EtcUtils.SetWeapon(_sprImageWeaponBefore, _reqWeaponDef, new Vector3(0,0,-0.1f));
		_starSettingWeaponBefore.SetStar(_reqWeaponDef.grade, StarSetting.Anchor.Center);
		//완성된 무기
		_txtNameWeaponAfter.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);
		EtcUtils.SetWeapon(_sprImageWeaponAfter, definition, new Vector3(0,0,-0.1f));
		_starSettingWeaponAfter.SetStar(definition.grade, StarSetting.Anchor.Center);

		_txtNameWeapon.text = TextLocaleDefinition.GetCurrentLocaleText(_reqWeaponDef.name);
		EtcUtils.SetWeapon(_sprImageWeapon, _reqWeaponDef, new Vector3(78,-110,-1));

		SetLayout();
	}

	private void SetLayout() {
		// Existing layouts are cleared first, so calling Set again does not add the buttons a
		// second time.
		area.ContentLayoutContainer.RemoveAllLayouts();
		for ( int i = 0; i < btnList.Count; ++i ) {
			tk2dUILayout layout =  btnList[i];
			// AddLayout may change the button's collider, so its center and size are saved here
			// and written back after the layout is added.
			Vector3 center = layout.GetComponent<BoxCollider>().center;
			Vector3 size = layout.GetComponent<BoxCollider>().size;

			area.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.AddPartyItem(168));
			layout.transform.SetLocalZ(-1);
			layout.transform.SetLocalY(0);
			//존재치 않는 아이템을 생각해서 콜라이더의 사이즈를 커서 넣지 못하도록 조정
			layout.GetComponent<BoxCollider>().center = center;
			layout.GetComponent<BoxCollider>().size = size;
		}

		// Content length is measured only after every button is added, so the scroll area covers
		// the whole list.
		area.ContentLength = area.MeasureContentLength();
	}

	/// <summary>
	/// Finds the clicked item's index in btnList by comparing tk2dUIItem components; an item not in
	/// the list leaves DEFAULT, which matches no branch and does nothing.
	/// </summary>
	private void tk2dEvent_OnListBtnClick(tk2dUIItem item) {
		ListItemType type = ListItemType.DEFAULT;
		for ( int i = 0 ; i < btnList.Count ; ++i ) {
			if ( btnList[i].gameObject.GetComponent<tk2dUIItem>() == item ) {
				type = (ListItemType)i;
				break;
			}
		}
		
		if ( type == ListItemType.WEAPON ) {
			//로비에 있을 경우 무기 상세 화면 실행
			if ( WeaponCollectionUIManager.Shared != null ) {
				WeaponCollectionUIManager.Shared.OnDetailBtnClick(_reqWeaponDef);
				Exit();
			}
			else {
				PopupUIManager.Shared.AllExitPopup();
				WeaponCollectionUIManager managerWeaponCollection = PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionUI, false).GetComponent<WeaponCollectionUIManager>();
				managerWeaponCollection.OnDetailBtnClick(_reqWeaponDef);
			}
		}
		else if ( type == ListItemType.CRYSTAL ) {
			// CanSkip on the tutorial id serves as the unlock test: true closes popups and opens
			// the soul screen, false shows a confirm-style locked message.
			bool canSkip = CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.SOUL_UNLOCK.ToString(), ECUTSCENE_TIMING.AT_LOBBY);
			if (canSkip) {
				PopupUIManager.Shared.AllExitPopup();
				LobbyUIManager.Shared.tk2dEvent_Soul();
			}
			else 
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_SOUL"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.CONFIRM );
			}
		}
		else if ( type == ListItemType.IRON ) {
			// Same unlock test as the crystal branch, keyed on the first weapon tutorial and
			// leading to weapon management.
			bool canSkip = CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString(), ECUTSCENE_TIMING.AT_LOBBY);
			if (canSkip) {
				PopupUIManager.Shared.AllExitPopup();
				LobbyUIManager.Shared.tk2dEvent_WeaponManage();
			}
			else {
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_WEAPON"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.CONFIRM );
			}
		}
		else if ( type == ListItemType.GOLD ) {
			PopupUIManager.Shared.AllExitPopup();
			// The episode season is set from the player's playable season number, and the chapter
			// type is reset, before the stage select popup is created.
			ChapterDefinition.SelectedEpisodeSeasonType = (EpisodeSeasonType)PlayerInfo.Shared.playableEpisodeSeasonNumber; 
			StageSelectUIManager.ChapterType = ESUB_CHAPTER_TYPE.NONE;
			PopupUIManager.Shared.CreatePopup (PopupType.StageSelect, false);
		}
		else if ( type == ListItemType.WEAPON_BOX ) {
			// Shop categories are refreshed first; popups close and the lobby moves to the shop
			// only inside the refresh callback, and the shop popup opens on the item tab inside
			// MoveGrid's callback.
			ShopCategoryDefinition.Refresh (delegate() {
				
				PopupUIManager.Shared.AllExitPopup();
				LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, delegate() {
					ShopUIManager shopUiManager = PopupUIManager.Shared.CreatePopup (PopupType.Shop, false).GetComponent<ShopUIManager>(); 
					shopUiManager.ChangeTab(Category.SHOP_CAT_ITEM);
				});
			});
		}
	}
}
