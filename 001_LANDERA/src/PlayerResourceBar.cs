/*
 * Shows the player's gold, jewels, honor and heart count from PlayerInfo.Shared, filled once in
 * Start; SetInfo or SetHeart can be called again to refresh the values.
 */
using UnityEngine;

public class PlayerResourceBar : MonoBehaviour {
    public tk2dTextMesh txtGold;
    public tk2dTextMesh txtJewel;
    public tk2dTextMesh txtHonor;
    public tk2dTextMesh txtHeartCount;
    public tk2dTextMesh txtRemainTime;

    public GameObject heartRemainTime;

    // Use this for initialization
    void Start ()
    {
        SetInfo();
    }
	
    public void SetInfo()
    {
        txtGold.text = PlayerInfo.Shared.Golds.ToString();
		txtJewel.text = PlayerInfo.Shared.Jewels.ToString();
		txtHonor.text = PlayerInfo.Shared.Honor.ToString();

        SetHeart();
    }
    public void SetHeart()
    {
        txtHeartCount.text = string.Format("{0}/{1}", PlayerInfo.Shared.HeartsCount, PlayerInfo.Shared.HeartsMax);
        // The refill countdown is shown only while hearts are below the maximum.
        if (PlayerInfo.Shared.HeartsCount >= PlayerInfo.Shared.HeartsMax)
        {
            heartRemainTime.SetActive(false);
        }
        else
        {
            heartRemainTime.SetActive(true);
            // For example, RemainTimeSec 125 gives 2 minutes and 5 seconds, shown as "02:05".
            int nMin = Mathf.FloorToInt(PlayerInfo.Shared.RemainTimeSec / 60f);
            int nSec = Mathf.FloorToInt(PlayerInfo.Shared.RemainTimeSec % 60f);
            txtRemainTime.text = string.Format("{0:00}:{1:00}", nMin, nSec);
        }
    }
}
