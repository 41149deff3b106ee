/*
 * Shows one stage row. Init stores the manager and stage and fills the name, number, themed click
 * sprites, difficulty, heart cost and quest icon, while Refresh repeats only the difficulty and
 * quest parts. SetEpisodeReward fills the three bonus slots and raises the reward flag.
 * SelectStage publishes that flag to DataCaches before handing the stage to the manager.
 */
using UnityEngine;
using System;

public class StageItem : MonoBehaviour {
	public StageSelectUIManager stageSelectUI;
	public StageDefinition data;
	
	public tk2dTextMesh txtStageNumber;
	public tk2dTextMesh txtStageName;
	public tk2dTextMesh txtHeartCount;
	public tk2dTextMesh txtDifficulty;
	
	[SerializeField] Transform _trStageName;
	
	public GameObject stageLock;

    // 에피소드 보상(루비)
    public EpisodeBonusItem[] item;
    private bool existStageReward;
    /// <summary>
    /// Stays true once set; nothing here clears it.
    /// </summary>
    public bool ExistStageReward { get { return existStageReward; } }

	public tk2dSlicedSprite[] spriteBtnClickImages = new tk2dSlicedSprite[2];
	
	public tk2dTextBoxStyleData[] txtDifficultyStyle = new tk2dTextBoxStyleData[3];
	
	[SerializeField] GameObject _questIconComplete;
	[SerializeField] GameObject _questIcon;
	
	public void Refresh(){
		StageDifficultyType difficulty = data.GetDifficulty();
		switch(difficulty){
		case StageDifficultyType.EASY : txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_EASY"); break;
		case StageDifficultyType.NORMAL : txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_NORMAL"); break;
		case StageDifficultyType.HARD: txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_HARD"); break;
		}
		
		// The difficulty style is applied only to unlocked rows, so stageLock must already be set.
		// Locked rows keep the prefab style.
		if(!stageLock.activeSelf){
			txtDifficulty.GetComponent<tk2dTextBoxHelper>().StyleData = txtDifficultyStyle[(int)difficulty];
		}
		
		CheckQuest();
	}
	
	public void Init(StageSelectUIManager select_ui, ChapterDefinition chapter, StageDefinition data)
	{
		this.stageSelectUI = select_ui;
		this.data = data;
		
		txtStageName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Name);
		
		// Example: chapter 3, stage 12 gives 3-12, and the name then starts 9 units right of that
		// text's estimated width.
		txtStageNumber.text = string.Format("{0}-{1}", chapter.Priority, data.Priority);
		Bounds txt_num_bounds = txtStageNumber.GetEstimatedMeshBoundsForString(txtStageNumber.text);
		
		_trStageName.SetLocalX(txt_num_bounds.size.x+9  + txtStageNumber.transform.localPosition.x);

		foreach(tk2dSlicedSprite _spr in spriteBtnClickImages){
			string _theme = data.Theme.ToLower();
            // Theme names are lowercased, and tundra uses the winter sprite, so Tundra gives
            // ui_btn_C_brown_01_click(winter).
            if (_theme == "tundra") _theme = "winter";
			_spr.SetSprite("ui_btn_C_brown_01_click(" + _theme + ")");
		}
	
		
		StageDifficultyType difficulty = data.GetDifficulty();
		switch(difficulty){
		case StageDifficultyType.EASY : txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_EASY"); break;
		case StageDifficultyType.NORMAL : txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_NORMAL"); break;
		case StageDifficultyType.HARD: txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_HARD"); break;
		}
		
		if(!stageLock.activeSelf){
			txtDifficulty.GetComponent<tk2dTextBoxHelper>().StyleData = txtDifficultyStyle[(int)difficulty];
		}
		txtHeartCount.text = string.Format("{0}",data.HeartNeed);
		
		CheckQuest();
		
	}
	
	void CheckQuest()
	{
		// A completed quest takes precedence over a pending one. A stage in neither state hides
		// both icons.
		if(QuestEventManager.Inst.IsQuestComplete(data.ID, null))
		{
			_questIcon.SetActive(false);
			_questIconComplete.SetActive(true);
		}
		else if(QuestEventManager.Inst.IsQuestStage(data.ID, null))
		{
			_questIconComplete.SetActive(false);
			_questIcon.SetActive(true);
		}
		else
		{
			_questIconComplete.SetActive(false);
			_questIcon.SetActive(false);
		}
	}

    private void SelectStage()
    {
        DataCaches.ExistStageReward = ExistStageReward;
        stageSelectUI.SelectStage(data);
    }

    public void SetEpisodeReward(EpisodeBonusData data)
    {
        // Uses exactly the first three rewards, so both item and RewardList need at least three
        // entries.
        for (int i = 0; i < 3; i++)
        {
            item[i].IsStageItem = true;
            item[i].Init(data.RewardList[i]);
        }
        existStageReward = true;
    }
}
