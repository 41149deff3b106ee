/*
 * Shows a scrollable popup of the ways a character can be obtained, and sends each button tap to
 * the matching lobby screen or to an information message. Init hides every button in btnList. Set
 * then turns on one button for each entry in the definition's howToGetList and adds it to the
 * scroll area. The definition and stage id that Set stores are read later by the tk2dEvent_
 * handlers, so Set must run before those buttons are tapped. Exit removes the popup from
 * PopupUIManager's list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class CharacterEarnHelpUI : Popup
{
  /// <summary>
  /// Filled by Set and handed unchanged to the grade-up popup in tk2dEvent_GoToGradeUp.
  /// </summary>
  [SerializeField]
  private BattleCharacterDefinition charDefinition;

  [SerializeField]
  private MovingText desc;
  [SerializeField]
  private tk2dUIScrollableArea area;

  [SerializeField]
  private tk2dTextMesh stageDesc;
  /// <summary>
  /// Overwritten for each entry that is not a ListItemType name, so when several stage ids are
  /// listed only the last one reaches tk2dEvent_GoToStage.
  /// </summary>
  private string stage_id;

  /// <summary>
  /// Indexed by the integer value of ListItemType, so the inspector order must follow the enum: DOC
  /// at 0, STAGE at 1, up to GachFriend at 10.
  /// </summary>
  [SerializeField]
  private List<tk2dUILayout> btnList = new List<tk2dUILayout>();


  public enum ListItemType
  {
    DOC,
    STAGE,
    GRADEUP,
    GACHA,
    GACHA_GOLDEN,
    QUEST,
    EVENT,
    CONTRACT,
    CONTRACT_MOTHER,
    GachaDisplayOnly,
    GachFriend
  }

  public override void Init()
  {
    //리스트의 모든 버튼을 껍다.
    foreach (tk2dUILayout btn in btnList)
    {
      btn.gameObject.SetActive(false);
    }
  }

  public override void Exit()
  {
    PopupUIManager.Shared.ListPop(this);
  }

  public void Set(BattleCharacterDefinition definition)
  {
    charDefinition = definition;

    foreach (string resource in charDefinition.howToGetList)
    {
      tk2dUILayout btn = null;
      // IsDefined with a string needs an exact, case-sensitive name match. For example, "GACHA"
      // picks btnList[3], while "gacha" falls through to the stage branch and is treated as a
      // stage id.
      if (Enum.IsDefined(typeof(ListItemType), resource))
      {
        ListItemType type = (ListItemType)Enum.Parse(typeof(ListItemType), resource);
        btn = btnList[(int)type];
      }
      else//npc_stage_xxxxx면
      {
        Debug.LogError(resource);
        stage_id = resource;
        btn = btnList[(int)ListItemType.STAGE];

        //스테이지 아이디를 가지고 스테이지 명을 표시해줍시다.
        StageDefinition stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
        ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stageDef.ChapterID);

        // With chapter Priority 2 and stage Priority 5, this gives the localized chapter name on
        // the first line and "2-5" on the second.
        string chaptername = string.Format("{0}\n{1}-{2}", TextLocaleDefinition.GetCurrentLocaleText(chapterDef.Name), chapterDef.Priority, stageDef.Priority);

        stageDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_DESC"), chaptername);
      }

      // The collider's center and size are saved before AddLayout and written back after it, so
      // the button keeps its original hit area whatever the layout call does to it.
      Vector3 centerValue = btn.GetComponent<BoxCollider>().center;
      Vector3 sizeValue = btn.GetComponent<BoxCollider>().size;

      btn.gameObject.SetActive(true);
      this.area.ContentLayoutContainer.AddLayout(btn, tk2dUILayoutItem.AddPartyItem(168.0f));
      btn.transform.SetLocalZ(-1.0f);
      btn.GetComponent<BoxCollider>().center = centerValue;
      btn.GetComponent<BoxCollider>().size = sizeValue;
    }

    // Measured once, after every button has been added, so the scroll range covers all of them.
    area.ContentLength = area.MeasureContentLength();

  }

  void Update()
  {
    if (desc != null)
      desc.AdvanceTime(Time.deltaTime);
  }

  void tk2dEvent_Exit()
  {
    Exit();
  }

  void tk2dEvent_GoToGradeUp()
  {
    // Opens the grade-up popup for the same definition that Set received.
    CollectionHTGManager popup = PopupUIManager.Shared.CreatePopup(PopupType.CollectionHTGManager).GetComponent<CollectionHTGManager>();
    popup.Set(charDefinition);
  }

  void tk2dEvent_GoToStage()
  {
    // Reads the stage id stored by Set; both lookups happen before the branch because the
    // locked-stage message needs the chapter data.
    StageDefinition sd = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
    ChapterDefinition cpd = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(sd.ChapterID);

    //오픈 됬다면
    if (StageDefinition.IsAvailableScenarioStage(sd.ID))
    {
      //해당 스테이지로 감!!! 시나리오 스테이지다!!!
      tk2dUIManager.Instance.InputEnabled = false;
      // Input is turned off before the transition and turned back on only inside the MoveGrid
      // callback, so taps made while the grid moves are ignored.
      PopupUIManager.Shared.AllExitPopup();
      LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect, () =>
      {
        StageSelectUIManager ui = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false).GetComponent<StageSelectUIManager>();
        tk2dUIManager.Instance.InputEnabled = true;
        ui.GoToStage(sd.ID);
      });
    }
    //오픈 안됬따면, 
    else
    {
      //오픈되지 않은 하드챕터의 시나리오입니다 팝업 표시해줘~!
      string chapterType = cpd.SubType == ESUB_CHAPTER_TYPE.HARD ? "TEXT_STAGE_SELECT_HARD" : "TEXT_STAGE_SELECT_NORMAL";
      // Builds "[chapter type]chapter name C-S stage name" from the chapter and stage Priority
      // values. The chapter type text is hard or normal, depending on SubType.
      string chaptername = string.Format("[{0}]{1} {2}-{3} {4}", TextLocaleDefinition.GetCurrentLocaleText(chapterType), TextLocaleDefinition.GetCurrentLocaleText(cpd.Name), cpd.Priority, sd.Priority,
        TextLocaleDefinition.GetCurrentLocaleText(sd.Name));
      string message = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET_DESC"), chaptername);
      ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET"), message,
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM);
    }
  }

  void tk2dEvent_GoToDungeon()
  {
    //불가 팝업 표시해줘
    CreatePopup("TEXT_HOW_TO_GET_DOC_INFO", "TEXT_HOW_TO_GET_DOC_INFO_DESC");
  }

  void tk2dEvent_GoToGacha()
  {
    // The shop categories are refreshed first. Popups close and the lobby moves only in the
    // refresh callback, and the Shop popup opens on the gacha tab after the move finishes.
    ShopCategoryDefinition.Refresh( () =>
    {
      PopupUIManager.Shared.AllExitPopup();
      LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, () =>
      {
        ShopUIManager shop = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
        shop.ChangeTab(Category.SHOP_CAT_GACHA);
      });
    
    });
  }

  void tk2dEvent_GoToQuest()
  {
    CreatePopup("TEXT_HOW_TO_GET_QUEST_INFO", "TEXT_HOW_TO_GET_QUEST_INFO_DESC");
  }

  void tk2dEvent_GoToEvent()
  {
    CreatePopup("TEXT_HOW_TO_GET_EVENT_INFO", "TEXT_HOW_TO_GET_EVENT_INFO_DESC");
  }
  /// <summary>
  /// Shared by the dungeon, quest and event buttons. It looks up the title and message by text id
  /// and shows a scrolling message box in confirm style.
  /// </summary>
  private void CreatePopup(string titleID, string messageID)
  {
    ServerError.CreateErrorPopup_Scroll(TextLocaleDefinition.GetCurrentLocaleText(titleID), TextLocaleDefinition.GetCurrentLocaleText(messageID),
      TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageScrollBoxPopup.Style.CONFIRM);
  }
}
