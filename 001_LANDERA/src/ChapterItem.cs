/*
 * Drives one chapter tab of the stage selection screen. SetStageItems stores the manager, chapter
 * and stages, sizes and places the tab, copies the localized name to four labels and shows the
 * lock for unplayable chapters. It must run before SetLayoutItems, which reads what it stored.
 * Each time the tab turns on, SetLayoutItems rebuilds the stage rows from pooled layouts, and any
 * Refresh requested while the tab was off runs then.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChapterItem : MonoBehaviour {
	public StageSelectUIManager uiManager;
	public tk2dTextMesh txtChapterNames;
	public tk2dTextMesh txtChapterNames_Up;
	public tk2dTextMesh txtChapterNames_Toggle;
	public tk2dTextMesh txtChapterNames_Lock;
	public tk2dUIScrollableArea areas;
	public tk2dUIToggleButtonGroup stageToggleGroups;
	public tk2dUIToggleButton toggleBtn;
	public GameObject toggleActive;
	public GameObject chapterLocks;
	
	public tk2dSlicedSprite[] sprTabImages;

	ChapterDefinition _chapter;
	public StageDefinition[] _stageDefsList;
	
	/// <summary>
	/// Set when Refresh arrives while the tab is off. OnToggle runs the pending refresh and clears
	/// the flag.
	/// </summary>
	private bool _isRefreshReserved;
	
	public List<StageItem> stageList = new List<StageItem>();
	private List<tk2dUILayout> layoutList = new List<tk2dUILayout>();
	
	public void Refresh(){
		if (toggleBtn.IsOn){
			RefreshItems();
		}
		else{
			_isRefreshReserved = true;
		}
	}
	
	void RefreshItems(){
		foreach(tk2dUILayoutItem _item in  areas.ContentLayoutContainer.layoutItems){
			_item.gameObj.GetComponent<StageItem>().Refresh();
		}
	}

	public void SetStageItems(StageSelectUIManager manager, int index, ChapterDefinition chapter, StageDefinition[] list, float tabDimmensionX, float tabGap)
	{
		this.uiManager = manager;
		this._chapter = chapter;
		this._stageDefsList = list;

		foreach( tk2dSlicedSprite spr in sprTabImages ){
			spr.dimensions = new Vector2(tabDimmensionX, spr.dimensions.y);
		}
			// Tabs are spaced by three sprite widths plus the gap, and a width above the base
			// shifts them by 1.5 times the difference. Example: width 40, base width 30, gap 5 and
			// index 2 give baseTabLocalX + 15 + 250.
			toggleBtn.transform.localPosition = new Vector3( uiManager.baseTabLocalX  + (tabDimmensionX - uiManager.baseTabDimmensionX) * 3 * 0.5f  + index * (tabDimmensionX * 3 + tabGap) , 168 , -1);
			toggleActive.transform.localPosition = new Vector3(uiManager.baseTabLocalX + (tabDimmensionX - uiManager.baseTabDimmensionX) * 3 * 0.5f + index * (tabDimmensionX * 3 + tabGap) , 171 , -100);
		
		txtChapterNames.text = TextLocaleDefinition.GetCurrentLocaleText(chapter.Name);
		txtChapterNames_Up.text = txtChapterNames.text;
		txtChapterNames_Toggle.text = txtChapterNames.text;
		txtChapterNames_Lock.text = txtChapterNames.text;
		
		// A chapter is playable when its priority is at most the player's playable chapter number.
		// For example, chapter 3 stays locked while that number is 2.
		bool playable = chapter.Priority <= PlayerInfo.Shared.PlayableChapterNumber;
		
		if(playable) chapterLocks.SetActive(false);
		else chapterLocks.SetActive(true);
	}
   
	public void SetLayoutItems()
	{
		((areas.ContentLayoutContainer) as tk2dUILayoutContainerSizer).spacing = 77f;
		tk2dUIToggleButton[] toggleArray = new tk2dUIToggleButton[_stageDefsList.Length];
		
		bool isPastChapter = _chapter.Priority < PlayerInfo.Shared.PlayableChapterNumber;
		
		// Every pooled layout is detached and hidden first, then reattached by position below. A
		// reused layout keeps the prefab it was first created from.
		for(int i = 0; i < layoutList.Count; i++)
		{
			layoutList[i].gameObject.SetActive(false);
			areas.ContentLayoutContainer.RemoveLayout(layoutList[i]);
		}
		stageList.Clear();

		int index = 0;
		foreach( StageDefinition stage in _stageDefsList)
		{
            EpisodeBonusData definition = LocalDatabase.Shared.GetDefinition<EpisodeBonusData>(stage.ID);
            bool rewarded = false;
            if (PlayerInfo.Shared.RewardedItemList.Contains(stage.ID))
            {
                rewarded = true;
            }

			tk2dUILayout sample;
			
			if(layoutList.Count > index)
			{
				sample = layoutList[index];
				sample.gameObject.SetActive(true);
			}
			else if (definition != null && !rewarded)
			{
				// A new layout uses the episode reward prefab only when the stage has a bonus
				// definition the player has not yet been rewarded for.
				sample = (Instantiate(Resources.Load("UI/StageSelect/StageItemForEpisodeReward")) as GameObject).GetComponent<tk2dUILayout>(); 
				layoutList.Add(sample);
			}
			else
			{
				sample = (Instantiate(Resources.Load("UI/StageSelect/StageItem")) as GameObject).GetComponent<tk2dUILayout>();
				layoutList.Add(sample);
			}
			
			areas.ContentLayoutContainer.AddLayout(sample, tk2dUILayoutItem.FixedSizeLayoutItem());
			sample.transform.SetLocalZ(-1f);
			
			toggleArray[index] = sample.GetComponent<tk2dUIToggleButton>();
			
			StageItem stageItem = sample.GetComponent<StageItem>();
			
			// Every stage in an earlier chapter is unlocked. In the current or a later chapter, a
			// stage is locked when its priority exceeds the playable stage number. The lock is set
			// before Init because Init reads it to choose the difficulty style.
			if(isPastChapter)
			{
				stageItem.stageLock.SetActive(false);
			}
			else
			{
				if(PlayerInfo.Shared.PlayableStageNumber >= stage.Priority) stageItem.stageLock.SetActive(false);
				else stageItem.stageLock.SetActive(true);
			}

			stageItem.Init(uiManager, _chapter, stage);
            if (definition != null && !rewarded)
            {
                stageItem.SetEpisodeReward(definition);
            }
			
			stageList.Add(stageItem);
			index++;
		}
		
		stageToggleGroups.AddNewToggleButtons(toggleArray);
		
		// Measured after all rows are added so the scroll range covers the whole list.
		areas.ContentLength = areas.MeasureContentLength();
	}
	
	//    each Toggles OnToggle
	public void OnToggle(tk2dUIToggleButton tk2dToggleBtn) {
		if(tk2dToggleBtn.IsOn) {
            
			SetLayoutItems();
			if (_isRefreshReserved){
				RefreshItems();
				_isRefreshReserved = false;
			}
		}
	}
}
