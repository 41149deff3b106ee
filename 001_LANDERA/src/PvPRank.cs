/*
 * A rank popup with total, friends and reward tabs, switched by a toggle group, plus a settlement
 * countdown. Init sets up only the total and friends tabs. Update lowers the shared
 * PvPRankingData.SettleRemainTime every frame and formats it. At least one whole day shows only
 * the day text, less than that shows h:mm:ss, and a negative value blanks the text.
 */
using UnityEngine;

public class PvPRank : Popup
{
    [SerializeField]
    PvPRankTab_Total _totalTab;
    [SerializeField]
    PvPRankTab_Friends _friendsTab;
    [SerializeField]
    PvPRankTab_Reward _rewardTab;
    [SerializeField]
    tk2dTextMesh _remainTime;
    [SerializeField]
    tk2dTextListForceCenterSetter _remainTimeParent;

    void OnToggleChange(tk2dUIToggleButtonGroup g)
    {
        // Index 0 shows the total tab and 1 the friends tab; any other index shows the reward tab.
        if (g.SelectedIndex == 0)
        {
            _friendsTab.gameObject.SetActive(false);
            _rewardTab.gameObject.SetActive(false);
            _totalTab.gameObject.SetActive(true);
        }
        else if (g.SelectedIndex == 1)
        {
            _rewardTab.gameObject.SetActive(false);
            _totalTab.gameObject.SetActive(false);
            _friendsTab.gameObject.SetActive(true);
        }
        else
        {
            _totalTab.gameObject.SetActive(false);
            _friendsTab.gameObject.SetActive(false);
            _rewardTab.gameObject.SetActive(true);
        }
    }

    public override void Init()
    {
        _totalTab.Init();
        _friendsTab.Init();
    }
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

	void Update ()
	{
        if (PvPRankingData.SettleRemainTime >= 0)
        {
            // For example, 90061 seconds gives day 1, so only the day text shows. 3725 gives hour
            // 1, min 2, sec 5, shown as 1:02:05.
            int day = Mathf.FloorToInt(PvPRankingData.SettleRemainTime / (3600 * 24));
            int hour = Mathf.FloorToInt((PvPRankingData.SettleRemainTime - day * 24 * 3600) / 3600);
            int min = Mathf.FloorToInt((PvPRankingData.SettleRemainTime - hour * 3600 - day * 24 * 3600) / 60);
            int sec = Mathf.FloorToInt(PvPRankingData.SettleRemainTime %  60);

            if (day > 0)
                _remainTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TIMER_DAY"), day);
            else
                _remainTime.text = string.Format("{0}:{1:00}:{2:00}", hour, min, sec);

            // Counts down by real frame time. Once the value drops below zero, the else branch
            // blanks the text.
            PvPRankingData.SettleRemainTime -= RealTime.deltaTime;
        }
        else
        {
            _remainTime.text = string.Empty;
        }

        // Runs every frame, after the text has been set or cleared.
        _remainTimeParent.Set(); 
	}
}
