/*
 * Builds one chapter entry of the stage select list: a header styled by the selected episode
 * season, and a scrollable column of StageItem rows. Rows left from earlier fills are reused
 * before new ones are instantiated from Resources. StageSelectUIManager fills the entry through
 * SetStageItems, and the stage toggles are registered with the chapter's own toggle group.
 * Enabling the object updates every row's stars, and Refresh updates the active rows.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChapterItem : MonoBehaviour {

  /// <summary>
  /// Vertical spacing between stage rows; the first row sits one spacing below the container
  /// origin.
  /// </summary>
  private static readonly float PER_STAGE = 145;

  [SerializeField] private tk2dSlicedSprite background;
  [SerializeField] private tk2dSprite chapterIconSprite;
  [SerializeField] private tk2dTextMesh chapterNumber;
  [SerializeField] private tk2dTextMesh chapterTitle;
  [SerializeField] private tk2dTextMesh chapterTitle2;
  [SerializeField] private tk2dTextMesh chapterMonsters;

  public tk2dUIToggleButton toggleBtn;

  public List<StageItem> stageList = new List<StageItem>();
  public tk2dUIToggleButtonGroup stageToggleGroups;
  public tk2dUIScrollableArea areas;

  public ChapterDefinition data;

  private int chapterCount;
  private int stageCounter;

  void OnEnable()
  {
    SetLayoutItems();
  }

  public void Refresh()
  {
    // Only rows whose IsActive is true are refreshed.
    for(int i = 0; i < stageList.Count; ++i)
    {
      if(stageList[i].IsActive)
      {
        stageList[i].Refresh();
      }
    }
  }

  public void SetStageItems(StageSelectUIManager manager, int chapterCount, ChapterDefinition definition, StageDefinition[] stageDefinition, float height, float innerHeight = 0)
  {
    this.chapterCount = chapterCount;
    
    if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_1_4)
    {
      chapterNumber.color = Color.white;
      chapterIconSprite.color = Color.white;

      chapterNumber.scale = Vector3.one;
      chapterIconSprite.scale = Vector3.one;

      chapterIconSprite.gameObject.SetActive(false);
      chapterIconSprite.SetSprite(definition.SpriteName);

      // Reads the last character of the ID as a digit: character code 51 ('3') minus 48 gives 3,
      // so the ID must end in a single digit.
      chapterNumber.text = ((int)definition.ID[definition.ID.Length - 1] - 48).ToString();

      background.SetSprite("ui_label_base_short");
    }
    else
    {
      if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_5_6)
        chapterNumber.color = Color.white;
      else if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_7_8)
        chapterNumber.color = Color.white;
      else if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_9_12)
        chapterNumber.color = Color.white;
     
      chapterIconSprite.color = Color.white;

      chapterNumber.scale = Vector3.one*1.5f;
      chapterIconSprite.scale = Vector3.one*3f;

      background.SetSprite("ui_btn_round");

      chapterNumber.text = definition.ChapterNumber;
    }

    chapterTitle.text = "";
    chapterTitle2.text = definition.TitleKey;

    string monsterName = string.Empty;
	
    foreach(int key in definition.MonsterKeyList.Keys)
    {
      // Comparing the key with the count drops the trailing separator, which relies on keys
      // running from 1: keys 1, 2 and 3 give "A / B / C".
      monsterName += TextLocaleDefinition.GetCurrentLocaleText(definition.MonsterKeyList[key]) + (key == definition.MonsterKeyList.Count ? "" : " / ");
    }

    chapterMonsters.text = monsterName;

    this.data = definition;

    this.stageCounter = 0;
    List<tk2dUIToggleButton> stageToggleButtonList = new List<tk2dUIToggleButton>();

    foreach(StageDefinition stageDef in stageDefinition)
    {
      if(stageDef.Open == false)
      {
        continue;
      }

      GameObject originalStageItem = Resources.Load("UI/StageSelect/StageItem") as GameObject;
      StageItem stageItem;

      // Rows from a previous fill are reused in order; a new row is instantiated and appended only
      // when the pool runs out.
      if(stageCounter < stageList.Count)
      {
        stageItem = stageList[stageCounter];
        stageItem.gameObject.SetActive(true);
      }
      else
      {
        stageItem = (Instantiate(originalStageItem) as GameObject).GetComponent<StageItem>();
        stageItem.transform.parent = areas.GetContainer().transform;
        stageItem.transform.Reset();
        // Stage 0 sits at y −145, stage 1 at −290, and so on; StageSelectUIManager reverses this
        // offset when it scrolls to a stage.
        stageItem.transform.localPosition = new Vector3(0f, -PER_STAGE * stageCounter - 145, 0f);
        stageList.Add(stageItem);
      }

      stageItem.margin = innerHeight;
      stageItem.InitiateElement(manager, stageCounter, this, stageDef);

      if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_1_4)
      {
        stageItem.starIndicator.SetLocalX(300);
      }
      else
      {
        stageItem.starIndicator.SetLocalX(334);
      }

      if (true == stageDef.isLunaMoon)
      {
        // The guide component is added to the row's first sliced sprite only once, but its chapter
        // and stage IDs are rewritten on every fill.
        if (stageItem.bgSprite == null)
        {
          var rooty = stageItem.GetComponentInChildren<tk2dSlicedSprite>();
          stageItem.bgSprite = rooty.gameObject;
        }

        if(stageItem.guide_bg == null)
          stageItem.guide_bg = stageItem.bgSprite.AddComponent<GuideGroup_StageSelect>();

        stageItem.guide_bg.ChapterID = stageDef.ChapterID;
        stageItem.guide_bg.StageID = stageDef.ID;
      }
      
      // The toggle button is looked up, and the background renamed with the chapter ID, only for
      // the first open stage of the first fill.
      if(toggleBtn == null)
      {
        toggleBtn = GetComponent<tk2dUIToggleButton>();
        background.name += "_" + definition.ID;
      }

      // Enterability is checked per chapter, so every row here gets the same isActive value, and
      // the chapter toggle is switched on when the chapter is enterable.
      if(ChapterDefinition.CheckBattleEnterable(stageItem.data.ChapterID))
      {
        stageItem.isActive = true;
        toggleBtn.IsOn = true;
      }
      else
      {
        stageItem.isActive = false;
      }

      InitiateHeight(height, stageCounter);
      stageToggleButtonList.Add(stageItem.toggleButton);

      ++stageCounter;
    }

    this.stageToggleGroups.AddNewToggleButtons(stageToggleButtonList.ToArray());

    // Scrolls the stage list back to the top after every fill.
    areas.Value = 0;
  }

  public void InitiateHeight(float height, int index)
  {
    // A positive height sets the scroll length to count × height + count, so five rows at 48 give
    // 245. A height of zero or less leaves the length unchanged and uses 54 only as the inertia
    // distance.
    float chapterHeight = height > 0 ? height : 54;

    if (height > 0)
    areas.SetVerticalHeight(stageList.Count * chapterHeight + stageList.Count);
    areas.inertiaParams.minDistanceToSimulate = chapterHeight;
  }

  public void SetLayoutItems()
  {
    foreach(StageItem stageItem in stageList)
    {
      stageItem.UpdateStar();
    }
  }
}
