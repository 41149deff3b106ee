/*
 * Keeps a period quest badge in step with the local player period quest records, refreshing on
 * every OnUpdatePlayerPeriodQuest event. With no records it hides itself; otherwise it shows a
 * reward marker, a progress marker or neither. OnClickDailyQuest opens the quest review popup. It
 * first refetches all player period quests from the server when the last refresh is more than a
 * day old or falls on another UTC day of the month.
 */
using System;
using UnityEngine;


public class PeriodQuestIcon : MonoBehaviour
{
	[SerializeField]
	private UITweener	_progressIcon;

	[SerializeField]
	private UITweener	_hasRewardIcon;

	private DateTime	_lastUpdateDay;

	private void Awake()
	{
		// Subscribed in Awake, before the first refresh may hide the icon (a hidden icon never
		// starts), and removed in OnDestroy so a destroyed icon is never called back by the static
		// event.
		QuestEventManager.OnUpdatePlayerPeriodQuest += OnUpdatePlayerQuest;
		OnUpdatePlayerQuest();
	}

	private void OnDestroy()
	{
		QuestEventManager.OnUpdatePlayerPeriodQuest -= OnUpdatePlayerQuest;
	}

	private void OnUpdatePlayerQuest()
	{
		_lastUpdateDay = DateTime.UtcNow;
		SetIcon();
	}

	private void SetIcon()
	{
		PlayerPeriodQuestData[] periodData = LocalDatabase.Shared.GetDefinitions<PlayerPeriodQuestData>();

		int dataCount = periodData.Length;
		if(dataCount == 0) {
			this.gameObject.SetActive(false);
			return;
		} else {
			this.gameObject.SetActive(true);
		}

		// Cleared entries, null entries and entries with no quest definition never set this to
		// false, so they count as complete.
		bool isAllcomplete = true;
		QuestEventData questData = null;
		for (int i = 0; i < dataCount; i++) {
			if (periodData[i] == null) {
				continue;
			}

			questData = LocalDatabase.Shared.GetDefinition<QuestEventData>(periodData[i].Id);
			if (questData == null) {
				continue;
			}

			if (!periodData[i].IsCleared) {
				if (periodData[i].Count < questData.GoalValue) {
					isAllcomplete = false;
				} else {
					_progressIcon.gameObject.SetActive(false);
					_hasRewardIcon.gameObject.SetActive(true);
					return;
				}
			}
		}

		if (isAllcomplete) {
			_progressIcon.gameObject.SetActive(false);
			_hasRewardIcon.gameObject.SetActive(false);
		} else {
			_hasRewardIcon.gameObject.SetActive(false);
			_progressIcon.gameObject.SetActive(true);
		}
	}

	private void OnClickDailyQuest()
	{
		// Example: the last refresh was at 23:30 UTC on the 4th and the click comes at 00:10 on
		// the 5th. Less than a day has passed, but Day differs, so the data is refetched.
		if (DateTime.UtcNow > _lastUpdateDay.AddDays(1) || 
				DateTime.UtcNow.Day != _lastUpdateDay.Day) {
			NetCommunicator.NewRequest(
				"get_playerperiodquestall",
				NetHelper.PlayerIdParam,
				"get_daily_quest",
				null,
				(NetCommunicator.Response res) => {
					// On a failed request no popup opens and the icon is not refreshed.
					if (res.IsSucceed) {
						OnUpdatePlayerQuest();
						PopupUIManager.Shared.CreatePopup(PopupType.QuestReview, false);
					}
				}
			).Call(true);
		} else {
			PopupUIManager.Shared.CreatePopup(PopupType.QuestReview, false);
		}
	}
}
