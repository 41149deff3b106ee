/*
 * Fills a weekly PvP reward table and the player's own reward line once, at Start. Set reads fixed
 * reward rows by key from PvPWeekRewardData: the three Master podium places, five Master bands,
 * and one band each for Gold, Silver and Bronze. It writes each band's range text and diamond
 * amount into its text mesh, and GetTarget turns a row's ratio range into localized text.
 * SetMyReward uses GetUserReward to pick the one row that matches the player's league and rank in
 * PvPPlayerInfo.Shared, and it shows the in-Master percentage only to Master players. tk2d_OnBook
 * opens a description through the lazily built IconDesc.
 */
using UnityEngine;

public class PvPRankTab_Reward : MonoBehaviour
{
    #region SerializeField

    [SerializeField]
	tk2dTextMesh    _1streward;
	[SerializeField]
	tk2dTextMesh    _2ndreward;
	[SerializeField]
	tk2dTextMesh    _3rdreward;
	
	[SerializeField]
	tk2dTextMesh    _1st;
	[SerializeField]
	tk2dTextMesh    _2nd;
	[SerializeField]
	tk2dTextMesh    _3rd;
	
	[SerializeField]
	tk2dTextMesh    _ma1Target;
	[SerializeField]
	tk2dTextMesh    _ma1reward;
	[SerializeField]
	tk2dTextMesh    _ma2Target;
	[SerializeField]
	tk2dTextMesh    _ma2reward;
	
	[SerializeField]
	tk2dTextMesh    _ma3Target;
	[SerializeField]
	tk2dTextMesh    _ma3reward;
	[SerializeField]
	tk2dTextMesh    _ma4Target;
	[SerializeField]
	tk2dTextMesh    _ma4reward;
	[SerializeField]
	tk2dTextMesh    _ma5Target;
	[SerializeField]
	tk2dTextMesh    _ma5reward;
	
	[SerializeField]
	tk2dTextMesh    _goTarget;
	[SerializeField]
	tk2dTextMesh    _goreward;
	
	[SerializeField]
	tk2dTextMesh    _siTarget;
	[SerializeField]
	tk2dTextMesh    _sireward;
	
	[SerializeField]
	tk2dTextMesh    _brTarget;
	[SerializeField]
	tk2dTextMesh    _brreward;

	///내 정보
	[SerializeField] 
	PvPLeague       _userLeague;
	[SerializeField]
	tk2dTextMesh    _userRank;
	[SerializeField]
	tk2dTextMesh    _userReward;

	[SerializeField]
	Transform   _book;
    #endregion

    #region Field
    IconDescription _iconDesc;
    #endregion


    /// <summary>
    /// Built on first access and reused afterwards, so the 22 by 22 icon size is applied only once,
    /// at creation.
    /// </summary>
    IconDescription IconDesc
	{
		get
		{
			if (_iconDesc == null)
			{
				_iconDesc = IconDescription.New ();
				_iconDesc.Spricon.dimensions = new Vector2 (22f, 22f);
			}
			return _iconDesc;
		}
	}

	/// <summary>
	/// The order is Set, which fills the static table, then SetMyReward, which fills the player's
	/// line. Both use GetValue results without null checks, so every key looked up must resolve by
	/// the time Start runs.
	/// </summary>
	void Start()
	{
		Set ();
        SetMyReward();
	}

    void SetMyReward()
    {
        // The league badge is set for every league; only the rank line below is toggled.
        _userLeague.Set(PvPPlayerInfo.Shared.League);
        _userReward.text = GetUserReward();
        // ***** Master인 경우에만 UI표시함
        if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.MASTER)
        {
            _userRank.gameObject.SetActive(true);
            // RankedInMaster is cast to int before formatting, so a fractional value such as 12.7
            // is shown as 12.
            _userRank.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TOP_PERCENT"), (int)PvPPlayerInfo.Shared.RankedInMaster);
        }
        else
        {
            _userRank.gameObject.SetActive(false);
        }
    }

    void Set()
	{
		// The three podium rows show only a diamond amount; no range text is built for them.
		PvPWeekRewardData _rew1= PvPWeekRewardData.GetValue ("MA_1st");
		PvPWeekRewardData _rew2= PvPWeekRewardData.GetValue ("MA_2nd");
		PvPWeekRewardData _rew3= PvPWeekRewardData.GetValue ("MA_3rd");

		// GetUserReward reads the same keys, MA_0 to MA_4, so the table and the player's own
		// reward come from the same rows.
		PvPWeekRewardData _maRow1 = PvPWeekRewardData.GetValue ("MA_0");
		PvPWeekRewardData _maRow2 = PvPWeekRewardData.GetValue ("MA_1");
		PvPWeekRewardData _maRow3 = PvPWeekRewardData.GetValue ("MA_2");
		
		PvPWeekRewardData _maRow4 = PvPWeekRewardData.GetValue ("MA_3");
		PvPWeekRewardData _maRow5 = PvPWeekRewardData.GetValue ("MA_4");




		// Gold, Silver and Bronze each have a single band, with key suffix _0.
		PvPWeekRewardData _goRow1 = PvPWeekRewardData.GetValue ("GO_0");

		PvPWeekRewardData _siRow1 = PvPWeekRewardData.GetValue ("SI_0");
		PvPWeekRewardData _brRow1 = PvPWeekRewardData.GetValue ("BR_0");


		_1streward.text = _rew1.DiamondReward.ToString ();
		_2ndreward.text = _rew2.DiamondReward.ToString ();
		_3rdreward.text = _rew3.DiamondReward.ToString ();

		// Each Master band gets its range label from GetTarget next to its diamond amount.
		_ma1Target.text = GetTarget (_maRow1);
		_ma1reward.text = _maRow1.DiamondReward.ToString ();

		_ma2Target.text = GetTarget (_maRow2);
		_ma2reward.text = _maRow2.DiamondReward.ToString ();

		_ma3Target.text = GetTarget (_maRow3);
		_ma3reward.text = _maRow3.DiamondReward.ToString ();

		_ma4Target.text = GetTarget (_maRow4);
		_ma4reward.text = _maRow4.DiamondReward.ToString ();

		_ma5Target.text = GetTarget (_maRow5);
		_ma5reward.text = _maRow5.DiamondReward.ToString ();
		



		_goTarget.text = GetTarget (_goRow1);
		_goreward.text = _goRow1.DiamondReward.ToString ();
		
		_siTarget.text = GetTarget (_siRow1);
		_sireward.text = _siRow1.DiamondReward.ToString ();

		_brTarget.text = GetTarget (_brRow1);
		_brreward.text = _brRow1.DiamondReward.ToString ();

	}

	// 랭킹 값 반환
	string GetTarget(PvPWeekRewardData d)
	{
		// A row with lower ratio exactly 100 and upper ratio exactly 0 spans everything and gets
		// the "all" text. This check runs before Type, so it wins over any type. Otherwise the
		// format receives the upper ratio as {0} and the lower as {1}; for example, upper 10 and
		// lower 30 give {0}=10 and {1}=30.
		if (d.RatioLower == 100.0f && d.RatioUpper == 0.0f)
		{
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_ALL");
		}

		switch (d.Type)
		{
		case PvPWeekRewardData.EWEEK_REWARD_TYPE.GtoG:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_G2G"), d.RatioUpper, d.RatioLower);
		case PvPWeekRewardData.EWEEK_REWARD_TYPE.GtoR:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_G2R"), d.RatioUpper, d.RatioLower);
		case PvPWeekRewardData.EWEEK_REWARD_TYPE.RtoR:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_R2R"), d.RatioUpper, d.RatioLower);
		}

		// A Type outside the three handled cases yields an empty label instead of an error.
		return string.Empty;
	}
    /// <summary>
    /// Master ranks 1 to 3 get the podium rows. Other Master players get the first of MA_0 to MA_3
    /// whose RatioLower is at least RankedInMaster. For example, with MA_0 lower 1, MA_1 lower 5
    /// and RankedInMaster 3, MA_0 fails (1 &lt; 3) and MA_1 is chosen.
    /// </summary>
    string GetUserReward()
    {
        PvPWeekRewardData d;
        
        // Master
        if  (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.MASTER)
        {
            if (PvPPlayerInfo.Shared.Rank == 1) // 1
            {
                d = PvPWeekRewardData.GetValue("MA_1st");
            }
            else if (PvPPlayerInfo.Shared.Rank == 2)
            {
                d = PvPWeekRewardData.GetValue("MA_2nd");
            }
            else if (PvPPlayerInfo.Shared.Rank == 3)
            {
                d = PvPWeekRewardData.GetValue("MA_3rd");
            }
            else
            {
                PvPWeekRewardData _maRow1 = PvPWeekRewardData.GetValue("MA_0");
                PvPWeekRewardData _maRow2 = PvPWeekRewardData.GetValue("MA_1");
                PvPWeekRewardData _maRow3 = PvPWeekRewardData.GetValue("MA_2");
                
                PvPWeekRewardData _maRow4 = PvPWeekRewardData.GetValue("MA_3");
                PvPWeekRewardData _maRow5 = PvPWeekRewardData.GetValue("MA_4");

                if(_maRow1.RatioLower >= PvPPlayerInfo.Shared.RankedInMaster)
                {
                    d = _maRow1;
                }
                else if (_maRow2.RatioLower >= PvPPlayerInfo.Shared.RankedInMaster)
                {
                    d = _maRow2;
                }
                else if (_maRow3.RatioLower >= PvPPlayerInfo.Shared.RankedInMaster)
                {
                    d = _maRow3;
                }
                else if (_maRow4.RatioLower >= PvPPlayerInfo.Shared.RankedInMaster)
                {
                    d = _maRow4;
                }
                else
                {
                    // MA_4 is the fallback and is taken without any ratio check.
                    d = _maRow5;
                }
            }
        }
        else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.GOLD)
        {
            d = PvPWeekRewardData.GetValue("GO_0");
        }
        else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.SILVER)
        {
            d = PvPWeekRewardData.GetValue("SI_0");
        }
        else // Bronze
        {
            // Every league other than Master, Gold and Silver reads the Bronze row.
            d = PvPWeekRewardData.GetValue("BR_0");
        }

        return d.DiamondReward.ToString();
    }

    #region UI feedback
    /// <summary>
    /// Shows the localized saga description through the shared IconDescription, passing the _book
    /// transform.
    /// </summary>
    void tk2d_OnBook()
    {
        IconDesc.SetText(null, "TEXT_PVPINFO_RANKING_SAGA_DESC", null, _book);
    }
    #endregion
}
