/*
 * Fills the player's PvP summary once at Start. It shows the league, the total wins, and the
 * league rating over the league term as "rating/term" text and as a bar fraction. It also nudges
 * the ranking label when the locale is Japanese.
 */
using UnityEngine;

public class PvPMyInfo : MonoBehaviour
{
    [SerializeField]
    private PvPLeague _league;
    [SerializeField]
    private tk2dTextMesh _totalWin;
    [SerializeField]
    private tk2dTextMesh _remain;
    [SerializeField]
    private PvPBar _remainBar;
    [SerializeField]
    private tk2dTextMesh _txtRanking;

	void Start () 
	{
	    SetMyInfo();		
	}

    void SetMyInfo()
    {

        _league.Set(PvPPlayerInfo.Shared.League);
        _totalWin.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPSTAT_WIN"), PvPPlayerInfo.Shared.Win);
        _remain.text = string.Format("{0}/{1}", PvPResultData.GetLeagueRating(), PvPResultData.GetLeagueTerm());
        // The float cast keeps a fraction, so a rating of 30 out of 100 gives 0.3.
        _remainBar.Value = ((float)PvPResultData.GetLeagueRating()) / PvPResultData.GetLeagueTerm();

        if( TextLocaleDefinition.CurrentType == TextLocalType.JA_JP )
        {
            _txtRanking.transform.SetLocalX(-2);
        }

    }
	
}
