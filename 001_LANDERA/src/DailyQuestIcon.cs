/*
 * Shows or hides a daily-quest icon from the player's stored daily-quest records. Each quest is
 * matched with its event definition by the same Id. A static quest-update event re-runs SetIcon,
 * so the icon reflects the latest data. Only one state shows at a time: the whole icon hidden, a
 * reward marker, a progress marker, or neither marker.
 */
using UnityEngine;

public class DailyQuestIcon : MonoBehaviour
{
    [SerializeField] private UITweener _progressIcon;
    [SerializeField] private UITweener _hasRewardIcon;

    #region LIFECYCLE
    private void Awake()
    {
        // Subscribed in Awake, before the first SetIcon may hide the icon (a hidden icon never
        // starts), and removed in OnDestroy so the static event never holds a destroyed icon.
        QuestEventManager.OnUpdatePlayerPeriodQuest += this.SetIcon;
        this.SetIcon();
    }

    private void OnDestroy()
    {
        QuestEventManager.OnUpdatePlayerPeriodQuest -= this.SetIcon;
    }
    #endregion

    /// <summary>
    /// With no quest records, the whole icon is hidden. Otherwise the first uncleared quest that
    /// has reached its goal shows the reward marker and returns at once. For example, a Count of 5
    /// with GoalValue 5 shows the reward marker.
    /// </summary>
    public void SetIcon()
    {
        PlayerDailyQuestData[] dailyQuestDatas = LocalDatabase.Shared.GetDefinitions<PlayerDailyQuestData>();
        int count = dailyQuestDatas.Length;
        if (count == 0)
            this.gameObject.SetActive(false);
        else
        {
            this.gameObject.SetActive(true);

            bool questDoneFlag = true;
            for (int i = 0; i < count; i++)
            {
                // Skipped entries never clear questDoneFlag, so a list where every entry is
                // skipped hides both markers.
                if (dailyQuestDatas[i] == null) continue;

                QuestEventData moreData = LocalDatabase.Shared.GetDefinition<QuestEventData>(dailyQuestDatas[i].Id);
                if (moreData == null) continue;

                if (dailyQuestDatas[i].IsCleared == false)
                {
                    if (dailyQuestDatas[i].Count < moreData.GoalValue)
                        questDoneFlag = false;
                    else
                    {
                        _progressIcon.gameObject.SetActive(false);
                        _hasRewardIcon.gameObject.SetActive(true);
                        return;
                    }
                }
            }

            // The flag is still true only if no uncleared quest was below its goal. That happens
            // when every matched quest is cleared.
            if (questDoneFlag)
            {
                _progressIcon.gameObject.SetActive(false);
                _hasRewardIcon.gameObject.SetActive(false);
            }
            else
            {
                _hasRewardIcon.gameObject.SetActive(false);
                _progressIcon.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Opens the quest review popup through the shared popup manager.
    /// </summary>
    private void OnClickDailyQuest()
    {
        PopupUIManager.Shared.CreatePopup(PopupType.QuestReview, false);
    }
}
