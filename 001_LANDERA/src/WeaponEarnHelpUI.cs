/*
 * Shows the ways to obtain one weapon as a scrollable list of buttons. Set reads the definition's
 * howToGetList: an entry that names a ListItemType shows the button at that enum's index in
 * btnList, and any other entry is looked up as a stage ID and shows the stage button with chapter
 * and stage text. The button handlers either open a localized message popup or close all popups
 * and move the lobby to the stage select or shop screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponEarnHelpUI : Popup
{
	BattleWeaponDefinition _definition;
	
	/// <summary>
	/// Values are used as indexes into btnList, so the inspector order of btnList must follow this
	/// order.
	/// </summary>
	public enum ListItemType
	{
		DOC,
		STAGE,
		GRADEUP,
		EVENT,
		WORLDBOSS,
		WEAPON_GACHA,
	}
	
	[SerializeField] List<tk2dUILayout> btnList = new List<tk2dUILayout>();
	
	[SerializeField] MovingText desc;
	[SerializeField] tk2dUIScrollableArea area;
	[SerializeField] tk2dTextMesh stageDesc;
	
	public override void Init()
	{
		// All buttons start hidden; Set shows only the ones the weapon lists.
		foreach (tk2dUILayout g in btnList)
		{
			g.gameObject.SetActive(false);
		}
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	/// <summary>
	/// Holds the last stage ID entry Set read, and tk2dEvent_GoToStage looks it up, so with several
	/// stage entries only the last one is used.
	/// </summary>
	string stage_id;
	public void Set(BattleWeaponDefinition definition)
	{
		_definition = definition;
		
		foreach (string str in _definition.howToGetList)
		{
			tk2dUILayout layout;
			if (System.Enum.IsDefined(typeof(ListItemType), str))
			{
				var item_type = (ListItemType)System.Enum.Parse(typeof(ListItemType), str);
				layout = btnList[(int)item_type];
			}
			else
			{
				Debug.LogError(str);
				stage_id = str;
				layout = btnList[(int)ListItemType.STAGE];
				
				var stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
				var chapter =  LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stageDef.ChapterID);
				
				var strKey = chapter.SubType == ESUB_CHAPTER_TYPE.HARD ? "TEXT_HOW_TO_GET_STAGE_DROP_HARD_DESC" : "TEXT_HOW_TO_GET_STAGE_DROP_DESC";
				var strValue = string.Format("{0}\n{1}-{2}", TextLocaleDefinition.GetCurrentLocaleText(chapter.Name), chapter.Priority, stageDef.Priority);
				
				stageDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(strKey), strValue);
			}
			
			// The collider's center and size are saved before the layout joins the container and
			// restored afterwards, so the button's click area stays as it was before the layout
			// was added.
			var _center = layout.GetComponent<BoxCollider>().center;
			var _size = layout.GetComponent<BoxCollider>().size;
			
			layout.gameObject.SetActive(true);
			area.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.AddPartyItem(168f));
			layout.transform.SetLocalZ(-1f);
			
			layout.GetComponent<BoxCollider>().center = _center;
			layout.GetComponent<BoxCollider>().size = _size;
		}
		// Measured once all buttons are added, so the scroll length covers every visible entry.
		area.ContentLength = area.MeasureContentLength();
	}
	
	void Update()
	{
		// Advances the moving description text by the frame time.
		if (desc != null)
		{
			desc.AdvanceTime(Time.deltaTime);
		}
	}
	
	void tk2dEvent_Exit()
	{
		Exit();
	}
	
	void tk2dEvent_GoToGradeUp()
	{
		// Opens the weapon grade-up guide only once the weapon tutorial cutscene can be skipped;
		// before that it shows a text popup.
		if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
		{
			var _detail = PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionHTG, true).GetComponent<WeaponCollectionHTG>();
			_detail.Set(_definition);
		}
		else
		{
			CreatePopup("TEXT_HOW_TO_GET_GRADE_UP", "TEXT_HOW_TO_GET_GRADE_UP_INFO_WEAPON_DESC");
		}
	}
	
	void tk2dEvent_GoToStage()
	{
		var sd = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
		var chapter = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(sd.ChapterID);
		
		// For an available stage, input is turned off while popups close and the lobby moves, and
		// turned back on in the callback just before the stage select jumps to the stage.
		// Otherwise it shows a message with "[mode]chapter c-s stage name".
		if (StageDefinition.IsAvailableScenarioStage(sd.ID))
		{
			tk2dUIManager.Instance.InputEnabled = false;
			PopupUIManager.Shared.AllExitPopup();
			LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect, () =>
			{
				var _stageSelectUI = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false).GetComponent<StageSelectUIManager>();
				tk2dUIManager.Instance.InputEnabled = true;
				_stageSelectUI.GoToStage(sd.ID);
			});
		}
		else
		{
			var typeStr = chapter.SubType == ESUB_CHAPTER_TYPE.HARD ? "TEXT_STAGE_SELECT_HARD" : "TEXT_STAGE_SELECT_NORMAL";
			var str = string.Format("[{0}]{1} {2}-{3} {4}", TextLocaleDefinition.GetCurrentLocaleText(typeStr), TextLocaleDefinition.GetCurrentLocaleText(chapter.Name), chapter.Priority, sd.Priority, TextLocaleDefinition.GetCurrentLocaleText(sd.Name));
			var msg = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET_DESC"), str);
			
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET")
				, msg
				, TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
				, TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
				, SimpleMessageBoxPopup.Style.CONFIRM
				, ServerError.ErrorHandler.None
				, ServerError.ErrorHandler.None
				, null
				);
		}
	}
	
	void tk2dEvent_GoToDungeon()
	{
		CreatePopup("TEXT_HOW_TO_GET_DOC", "TEXT_HOW_TO_GET_DOC_WEAPON_INFO_DESC");
	}
	
	void tk2dEvent_WorldBoss()
	{
		CreatePopup("TEXT_HOW_TO_GET_WORLDBOSS", "TEXT_HOW_TO_GET_WORLDBOSS_WEAPON_INFO_DESC");
	}
	
	void tk2dEvent_GoToEvent()
	{
		CreatePopup("TEXT_HOW_TO_GET_EVENT_INFO", "TEXT_HOW_TO_GET_EVENT_INFO_WEAPON_DESC");
	}
	
	void tk2dEvent_GoToShop()
	{
		// Shop categories are refreshed first; the lobby moves and the gacha tab opens only inside
		// the refresh callback.
		ShopCategoryDefinition.Refresh(() =>
		{
			PopupUIManager.Shared.AllExitPopup();
			LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, () =>
			{
				var _shopUI = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
				_shopUI.ChangeTab(Category.SHOP_CAT_GACHA);
			});
		});
	}
	
	void tk2dEvent_GoToShop_Item()
	{
		ShopCategoryDefinition.Refresh(() =>
		{
			PopupUIManager.Shared.AllExitPopup();
			LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, () =>
			{
				var _shopUI = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
				_shopUI.ChangeTab(Category.SHOP_CAT_ITEM);
			});
		});
	}
	
	/// <summary>
	/// Shows a scrolling confirm box with a localized title and message.
	/// </summary>
	void CreatePopup(string titleID, string messageID)
	{
		ServerError.CreateErrorPopup_Scroll(TextLocaleDefinition.GetCurrentLocaleText(titleID)
		                                    , TextLocaleDefinition.GetCurrentLocaleText(messageID)
		                                    , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
		                                    , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
		                                    , SimpleMessageScrollBoxPopup.Style.CONFIRM
		                                    , null
		                                    );
	}
}
