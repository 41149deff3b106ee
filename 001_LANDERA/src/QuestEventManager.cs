/*
 * Tracks which quests are complete and answers whether a stage or chapter has quest work pending
 * or ready. OnCheckUnlock compares each player quest with its counter in PlayerTrackingData and
 * adds any met goal to a clear list. It then raises OnUpdateNormalQuest and refreshes
 * QuestUIController, and it runs on Start and on every PlayerDataTracker update. The query methods
 * combine that list for accepted quests whose remainTime is up with PlayerPeriodQuestData counts
 * checked against goals. UpdatePlayerPeriodQuest asks the server for period quests and raises
 * OnUpdatePlayerPeriodQuest on success.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class QuestEventManager : MonoBehaviour
{
	#region INSTANCE

	private static QuestEventManager _inst = null;

	/// <summary>
	/// The first access creates a host GameObject. Start also assigns _inst, so the component that
	/// runs Start becomes the instance.
	/// </summary>
	public static QuestEventManager Inst
	{
		get
		{
			if (_inst == null)
			{
				_inst = (new GameObject("QuestEventManager")).AddComponent<QuestEventManager>();
			}
			return _inst;
		}
	}

	#endregion

	public static event VoidDelegate	OnUpdateNormalQuest;
	public static event VoidDelegate	OnUpdatePlayerPeriodQuest;
	
	void Start()
	{
		_inst = this;

		OnCheckUnlock();
		// Subscribes only after the first check has run; OnDestroy removes the handler.
		PlayerDataTracker.Shared.OnUpdate += OnCheckUnlock;

	}

	void OnDestroy()
	{
		if (PlayerDataTracker.Shared != null)
			PlayerDataTracker.Shared.OnUpdate -= OnCheckUnlock;
	}

	void Update()
	{
		for (int i = 0; i < PlayerInfo.Shared.quest.Count; ++i)
		{
			QuestEventData 		iter 	= PlayerInfo.Shared.quest[i];
		}
	}

	/// <summary>
	/// True when a quest linked to the given stage or chapter through its shortcut stage is ready
	/// to claim. That is either an accepted player quest whose remainTime has run out and which is
	/// in the clear list, or a period quest not yet cleared whose count has reached its goal.
	/// </summary>
	public bool IsQuestComplete(string stageId, string chapterID = null)
	{
		for (int i = 0; i < PlayerInfo.Shared.quest.Count; ++i)
		{
			QuestEventData data = PlayerInfo.Shared.quest[i];
			if (data != null && data.remainTime <= 0f && data.isAccepted && !String.IsNullOrEmpty(data.shortcut))
			{
				var stageData	= LocalDatabase.Shared.GetDefinition<StageDefinition>(data.shortcut);
				if (stageData != null && (stageData.ID == stageId  || stageData.ChapterID == chapterID))
				{
					if (Inst.IsClear(data.ID))
						return true;
				}
			}
		}

		var playerPubicQuest = LocalDatabase.Shared.GetDefinitions<PlayerPeriodQuestData>();
		for (int i = playerPubicQuest.Length, j=0; j < i ; ++j)
		{
			if (playerPubicQuest[j] == null)
				continue;

			var quest = LocalDatabase.Shared.GetDefinition<QuestEventData>(playerPubicQuest[j].Id);
			if (quest == null || (String.IsNullOrEmpty(quest.shortcut)))
				continue;

			var stageData = LocalDatabase.Shared.GetDefinition<StageDefinition>(quest.shortcut);
			if (stageData != null && (stageData.ID == stageId  || stageData.ChapterID == chapterID))
			{
				if (!playerPubicQuest[j].IsCleared && playerPubicQuest[j].Count >= quest.GoalValue)
					return true;
			}
		}

		return false;
	}


	/// <summary>
	/// Same readiness test as the stage version but over every quest, so it reports whether
	/// anything at all is ready to claim.
	/// </summary>
	public bool IsQuestComplete()
	{
		for (int i = 0; i < PlayerInfo.Shared.quest.Count; ++i)
		{
			QuestEventData data = PlayerInfo.Shared.quest[i];
			if (data != null && data.remainTime <= 0f && data.isAccepted && Inst.IsClear(data.ID) )
			{
				return true;
			}
		}

		var playerPubicQuest = LocalDatabase.Shared.GetDefinitions<PlayerPeriodQuestData>();
		int count	= playerPubicQuest.Length;
		bool isHave	= true;

		for (int j=0; j < count; ++j)
		{
			if (playerPubicQuest[j] == null) continue;
 
			var quest = LocalDatabase.Shared.GetDefinition<QuestEventData>(playerPubicQuest[j].Id);
			if (quest == null) continue;

			if ( !playerPubicQuest[j].IsCleared && playerPubicQuest[j].Count >= quest.GoalValue)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// 해당 스테이지가 퀘스트 수행중인가?
	/// </summary>
	/// <param name="id">Stage id.</param>
	public bool IsQuestStage(string stageId, string chapterID = null)
	{
		// Unlike IsQuestComplete, this matches whether or not the goal is met; period quests count
		// only while they are not cleared.
		for (int i = 0; i < PlayerInfo.Shared.quest.Count; ++i)
		{
			QuestEventData data = PlayerInfo.Shared.quest[i];
			if (data != null && data.remainTime <= 0f && data.isAccepted && !String.IsNullOrEmpty(data.shortcut))
			{
				var stageData = LocalDatabase.Shared.GetDefinition<StageDefinition>(data.shortcut);
				if (stageData != null && (stageData.ID == stageId || stageData.ChapterID == chapterID))
				{
					return true;
				}
			}
		}

		var playerPubicQuest = LocalDatabase.Shared.GetDefinitions<PlayerPeriodQuestData>();
		int count	= playerPubicQuest.Length;
		bool isHave	= true;

		for (int j=0; j < count; ++j)
		{
			if (playerPubicQuest[j] == null) continue;

			var quest = LocalDatabase.Shared.GetDefinition<QuestEventData>(playerPubicQuest[j].Id);

			if (quest == null || (String.IsNullOrEmpty(quest.shortcut)))
				continue;

			var stageData = LocalDatabase.Shared.GetDefinition<StageDefinition>(quest.shortcut);
			if (!playerPubicQuest[j].IsCleared &&stageData != null && (stageData.ID == stageId || stageData.ChapterID == chapterID))
			{
				return true;
			}
		}
		return false;
	}

	//
	// 클리어 체크. 
	//
	
	public bool IsClear(string quest_id = null)
	{
		// A null or empty id asks whether any quest has been cleared.
		if (String.IsNullOrEmpty(quest_id))
			return _clearQuestList.Count > 0;
		else
			return _clearQuestList.Contains(quest_id);
	}
	
	/// <summary>
	/// OnCheckUnlock adds the quest back on its next run if its tracked value still meets the goal.
	/// </summary>
	public void RemoveFromClearList(string questId = null)
	{
		if (_clearQuestList.Contains(questId))
		{
			_clearQuestList.Remove(questId);
		}
	}

	/// <summary>
	/// Skips ids already present, so the list never holds duplicates.
	/// </summary>
	void AddToClearList(string questId)
	{
		if (!_clearQuestList.Contains(questId))
		{
			_clearQuestList.Add(questId);
		}
	}
	
	/// <summary>
	/// Returns 0 when there is no quest tracking or the id has no tracked value.
	/// </summary>
	public int GetProgressValue(string id)
	{
		PlayerTrackingType tracking = PlayerTrackingType.QUEST;
		PlayerTrackingData data = PlayerTrackingData.Get();
		
		int val = 0;
		if (data.PlayerTrackingList.ContainsKey(tracking))
		{
			data.PlayerTrackingList[tracking].TryGetValue(id, out val);
		}

		return val;
	}
	
	/// <summary>
	/// 언락!
	/// </summary>
	public void OnCheckUnlock()
	{
		// A quest with no tracked value is never added. Entries are never removed here, so a quest
		// stays cleared until RemoveFromClearList drops it.
		foreach (var q in PlayerInfo.Shared.quest)
		{
			if (q != null)
			{
				PlayerTrackingType tracking = PlayerTrackingType.QUEST;
					
				PlayerTrackingData data = PlayerTrackingData.Get();
					
				int val = -1;
					
				if (data.PlayerTrackingList.ContainsKey(tracking))
				{
					if(data.PlayerTrackingList[tracking].TryGetValue(q.ID, out val))
				   		{
							// A goal counts as met at equality, so a GoalValue of 5 is cleared at
							// a tracked value of 5.
							if (q.GoalValue <= val)
								AddToClearList(q.ID);
						}

				}


					
			}
		}

		if (OnUpdateNormalQuest != null)
			OnUpdateNormalQuest();

		if (QuestUIController.Shared != null)
			QuestUIController.Shared.SetQuest();
	
	}	

	public void UpdatePlayerPeriodQuest()
	{
		NetCommunicator.NewRequest("get_playerperiodquestall", NetHelper.PlayerIdParam, "get_daily_quest", null, (res) =>
		                           {

			// Listeners are notified only when the request succeeds; a failure raises nothing.
			if (res.IsSucceed)
				if (OnUpdatePlayerPeriodQuest != null)
				OnUpdatePlayerPeriodQuest();

		}).Call(false);
	}

	//
	// private variables.
	//
	
	private List<string>	_clearQuestList 	= new List<string>();

	private static NetCommunicator.ResponseDelegate	ctk;
}
