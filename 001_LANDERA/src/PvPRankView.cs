/*
 * Shows one row of a PvP ranking list, built from a total-ranking entry, a friend-ranking entry,
 * or the player's own data. The write-only properties each push one value into its UI element.
 * Each Init chooses the "Mine" layout, filled from the player's own data, or the "Normal" layout,
 * filled from the entry, and places a VIP badge after the name when VIP display is on. Ranks are
 * zero-based list indices shown one higher. Update keeps the VIP badge following the name's width,
 * and OnVisit requests the shown player's info and opens the friend lobby popup on success.
 */
using UnityEngine;
using System.Collections;

public class PvPRankView : MonoBehaviour
{
    public enum ETYPE
    {
        Normal,
        Mine,
    }

    //***** Field & Serialize
    [SerializeField]
    GameObject          _mineLayer;
    [SerializeField]
    GameObject          _normalLayer;
    [SerializeField]
    tk2dTextMesh        _rankText;
    [SerializeField]
    tk2dClippedSprite   _character;
    [SerializeField]
    PvPLeague           _league;
    [SerializeField]
    DynamicText         _name;
    [SerializeField]
    tk2dTextMesh        _rating;
    [SerializeField]
    tk2dTextMesh        _win;
    
    [SerializeField]
    tk2dTextListForceCenterSetter _percentParent;
    [SerializeField]
    tk2dTextMesh        _percent;
    [SerializeField]
    tk2dTextMesh        _inLeague;
    [SerializeField]
    tk2dTextBoxStyleData _rankTextStyle2704;
    [SerializeField]
    tk2dTextBoxStyleData _rankTextStyle2707;
 
    [SerializeField]
	GameObject		_vipLayer;
	[SerializeField]
	tk2dTextMesh	_vipLevel;

    ETYPE               _rankType = ETYPE.Normal;

    PvPRankingData  _data;  // Server Serialize Rank
    PvPFriendRankingData _friendData;   // Server Serialize friend Rank

    /// <summary>
    /// Takes a zero-based index and displays value + 1; a negative value shows "-". The 2707 style
    /// applies above 99, so index 99 shows "100" in the 2704 style and index 100 shows "101" in the
    /// 2707 style. The "0,0" format adds group separators and pads to two digits, so index 0 shows
    /// "01".
    /// </summary>
    public int Rank
    {
        set
        {
            if (_rankText != null)
            {
                if (value < 0)
                {
                    _rankText.GetComponent<tk2dTextBoxHelper>().StyleData = _rankTextStyle2704;
                    _rankText.text = "-";
                }
                else
                {
                    _rankText.GetComponent<tk2dTextBoxHelper>().StyleData = value > 99 ? _rankTextStyle2707 : _rankTextStyle2704;
                    _rankText.text = string.Format("{0:0,0}", value + 1);
                }
            }
        }
    }
    public ELEAGUE_TYPE League
    {
        set { _league.Set(value); }
    }
    public string Leader
    {
        set { _character.SetSprite(ResourceManager.Shared.AllFaceCollection, value); }
    }

    public string Name
    {
        set { _name.Text = value; }
    }
    /// <summary>
    /// Negative ratings are shown as 0. Because of the same two-digit format, 0 shows "00" and 5
    /// shows "05"; this also covers the int.MinValue rating that Init treats as unrated.
    /// </summary>
    public int Rating
    {
        set { if (value >= 0)
                _rating.text = string.Format("{0:0,0}", value);
            else
                _rating.text = string.Format("{0:0,0}", 0);
        }
    }
    /// <summary>
    /// Must be set after Rating, because it places the win text beside the rating text. Commit
    /// rebuilds the rating mesh so its bounds match the current text. With a left anchor the offset
    /// is twice the extent (full width), with a right anchor minus twice the extent, and for center
    /// anchors once the extent.
    /// </summary>
    public int Win
    {
        set {
            _win.text = "/ " + string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPSTAT_WIN"),value );

            _rating.Commit();

            float   fscale = 1;
            if (_rating.anchor == TextAnchor.UpperLeft || _rating.anchor == TextAnchor.MiddleLeft || _rating.anchor == TextAnchor.LowerLeft)
            {
                fscale = 2;
            }
            else if (_rating.anchor == TextAnchor.UpperRight || _rating.anchor == TextAnchor.MiddleRight || _rating.anchor == TextAnchor.LowerRight)
            {
                fscale = -2;
            }

            _win.transform.localPosition = new Vector3(_rating.transform.localPosition.x + _rating.renderer.bounds.extents.x * fscale, _win.transform.localPosition.y, _win.transform.localPosition.z);
        }
    }
    
    /// <summary>
    /// Switches which of the two background layers is active; only one is on at a time.
    /// </summary>
    public ETYPE        RankType
    {
        get { return _rankType; }
        set
        {
            _rankType = value;

            switch( _rankType)
            {
                case ETYPE.Normal:
                    _mineLayer.SetActive(false);
                    _normalLayer.SetActive(true);
                    break;
                case ETYPE.Mine:
                    _normalLayer.SetActive(false);
                    _mineLayer.SetActive(true);

                    break;
            }
        }
    }

    /// <summary>
    /// An entry whose name equals the player's nickname becomes the Mine row and is filled by
    /// SetMyInfoInTotal from the player's own data, not from the entry. Other entries use their
    /// list position as the rank, and a rating of int.MinValue marks them unrated, shown as "-".
    /// </summary>
    public void Init(PvPRankingData rankingData)
    {
        _data = rankingData;
        int index = PvPRankingData.IndexOf(rankingData);

        if (_data.Name == PlayerInfo.Shared.NickName)
        {
            RankType = ETYPE.Mine;
            //***** 내 정보 세팅해주기
            SetMyInfoInTotal();
        }
        else
        {
            RankType = ETYPE.Normal;

            League = _data.League;
            if (_data.LeaderUnitCostume != null)
            {
                //***** 의상 바꾼 거라면 바꾼 의상으로 보여준다.
                Leader = _data.LeaderUnitCostume.FaceTexture;
            }
            else
            {
                //***** 의상 안바꾸면 기존 얼굴
                Leader = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_data.LeaderUnitID).FaceImageResourceName;
            }
            Name = _data.Name;
            Rating = _data.Rating;
            Win = _data.Win;
            // For example, the fifth entry has index 4 and shows "05".
            Rank = _data.Rating==int.MinValue ? -1 : index;

			if(_vipLayer != null)
			{
				if(GlobalSettingData.Shared.IsVIPOn)
				{
					_vipLayer.SetActive(true);
					
					_vipLevel.text = rankingData.VipLevel.ToString();
					// The badge sits 12 units past the end of the name text. Update repeats this
					// placement every frame.
					_vipLayer.transform.SetLocalX( _name.transform.localPosition.x + _name.SysFontText.TextWidthPixels + 12f );
				}
				else
				{
					_vipLayer.SetActive(false);
				}
			}
        }
    }

    /// <summary>
    /// Follows the same pattern as the total-ranking Init, but matches the player through
    /// SetMyInfoInFriends, and the index is looked up only for other players.
    /// </summary>
    public void Init(PvPFriendRankingData rankingData)
    {
        _friendData = rankingData;
        if (_friendData.Name == PlayerInfo.Shared.NickName)
        {
            RankType = ETYPE.Mine;
            SetMyInfoInFriends();
        }
        else
        {
            int index = PvPFriendRankingData.IndexOf(rankingData);

            RankType = ETYPE.Normal;

            League = _friendData.League;
            if (_friendData.LeaderUnitCostume != null)
            {
                //***** 의상 바꾼 거라면 바꾼 의상으로 보여준다.
                Leader = _friendData.LeaderUnitCostume.FaceTexture;
            }
            else
            {
                //***** 의상 안바꾸면 기존 얼굴
                Leader = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_friendData.LeaderUnitID).FaceImageResourceName;
            }
            Name = _friendData.Name;
            Rating = _friendData.Rating;
            Win = _friendData.Win;
            Rank = _friendData.Rating == int.MinValue ? -1 : index;

			if(_vipLayer != null)
			{
				if(GlobalSettingData.Shared.IsVIPOn)
				{
					_vipLayer.SetActive(true);

					_vipLevel.text = rankingData.VipLevel.ToString();
					_vipLayer.transform.SetLocalX( _name.transform.localPosition.x + _name.SysFontText.TextWidthPixels + 12f );
				}
				else
				{
					_vipLayer.SetActive(false);
				}
			}
        }
    }

    /// <summary>
    /// Fills the row from PlayerInfo and PvPPlayerInfo rather than from a list entry, using the
    /// mascot unit's face as the leader. A server Rank of 0 is shown as unranked; otherwise
    /// RankedTop is cast to int for the percentage. A Master player's league text shows
    /// RankedInMaster without that cast.
    /// </summary>
    public void SetMyInfoInTotal()
    {
        Name = PlayerInfo.Shared.NickName;
        Leader = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID).GetUnitFaceTexture();

        League = PvPPlayerInfo.Shared.League;
        Rating = PvPPlayerInfo.Shared.Rating;
        Win = PvPPlayerInfo.Shared.Win;

        // ***** 퍼센트, 리그명 세팅
        if (_percent != null)
        {
            if (PvPPlayerInfo.Shared.Rank == 0) // 언랭
            {
                _percent.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_UNRANKED");
            }
            else
            {
                _percent.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TOTAL_PERCENT"), (int)PvPPlayerInfo.Shared.RankedTop);
            }
        }

        if (_inLeague != null)
        {
            if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.BRONZE)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_BRONZE");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.SILVER)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_SILVER");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.GOLD)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_GOLD");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.MASTER)
            {
                _inLeague.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TOP_PERCENT"), PvPPlayerInfo.Shared.RankedInMaster);
            }
        }

		if(_vipLayer != null)
		{
			if(GlobalSettingData.Shared.IsVIPOn)
			{
				_vipLayer.SetActive(true);
				_vipLevel.text = PlayerInfo.Shared.VIPLevel.ToString();
				_vipLayer.transform.SetLocalX( _name.transform.localPosition.x + _name.SysFontText.TextWidthPixels + 12f );
			}
			else
			{
				_vipLayer.SetActive(false);
			}
		}

        // Runs after the percent and league texts are written.
        if (_percentParent != null)
        {
            _percentParent.Set();
        }

        // Uses the player's position in the downloaded list when present; for example, index 9
        // shows "10".
        PvPRankingData myData = PvPRankingData.GetMyRank();
        int myIndex;
        if (myData == null)
        {
            // The player is not in the downloaded list, so the server rank is used directly. It is
            // one-based, so it is converted to an index before the increment on display.
            myIndex = PvPPlayerInfo.Shared.Rank == 0 ? -1 : PvPPlayerInfo.Shared.Rank - 1;
        }
        else
        {
            myIndex = PvPRankingData.IndexOf(myData);
        }

        if (myIndex < 0)
            _rankText.text = "-";
        else
            _rankText.text = string.Format("{0:0,0}", myIndex + 1);
    }

    /// <summary>
    /// Looks up the player's own friend row by nickname and uses it without a null check, so the
    /// friend list must contain that row. The leader face comes from LeaderUnitID here, unlike the
    /// mascot used in the total list.
    /// </summary>
    public void SetMyInfoInFriends()
    {
        PvPFriendRankingData userData = PvPFriendRankingData.GetValue(PlayerInfo.Shared.NickName);

        League = userData.League;
        Leader = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.LeaderUnitID).GetUnitFaceTexture();
        Name = PlayerInfo.Shared.NickName;
        Rating = userData.Rating;
        Win = userData.Win;

        int myIndex = PvPFriendRankingData.IndexOf(userData);
        if (myIndex < 0)
            _rankText.text = "-";
        else
            _rankText.text = string.Format("{0:0,0}", myIndex + 1);

        // ***** 기존 서버(RankPercent형)에서 보내주는 랭킹 퍼센트를 제거
        // 친구 수의 크기에 비례해서 적절한 값이 안나옴

        int totalCount = LocalDatabase.Shared.GetDefinitions<PvPFriendRankingData>().Length;
        // The rate is position over friend count; for example, 3rd of 12 gives 3/12 = 0.25, shown
        // as 25. An empty list gives 1, shown as 100, and a player not found gives -1, shown as
        // -100.
        float userRating = totalCount == 0 ? 1 : myIndex < 0 ? -1 : (float)(myIndex + 1) / totalCount;

        if (_percent != null)
        {
            // The unranked check uses the global server rank, not the position among friends.
            if (PvPPlayerInfo.Shared.Rank == 0) // 언랭
            {
                _percent.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_UNRANKED");
            }
            else
            {
                _percent.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_UPPER")
                + string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_MYRATE"), (int)(userRating * 100));
            }
        }

        if (_inLeague != null)
        {
            if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.BRONZE)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_BRONZE");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.SILVER)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_SILVER");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.GOLD)
            {
                _inLeague.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_GOLD");
            }
            else if (PvPPlayerInfo.Shared.League == ELEAGUE_TYPE.MASTER)
            {
                _inLeague.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TOP_PERCENT"), PvPPlayerInfo.Shared.RankedInMaster);
            }
        }

		if(_vipLayer != null)
		{
			if(GlobalSettingData.Shared.IsVIPOn)
			{
				_vipLayer.SetActive(true);
				_vipLevel.text = PlayerInfo.Shared.VIPLevel.ToString();
				_vipLayer.transform.SetLocalX( _name.transform.localPosition.x + _name.SysFontText.TextWidthPixels + 12f );
			}
			else
			{
				_vipLayer.SetActive(false);
			}
		}

        if (_percentParent != null)
        {
            _percentParent.Set();
        }
    }

    #region UI feedback
    /// <summary>
    /// The request is keyed on the displayed name text, so it targets whichever player this row
    /// last showed.
    /// </summary>
    void OnVisit()
    {
        Hashtable paramTable = NetHelper.PlayerIdParam;
        paramTable.Add("friendname", _name.Text);

        NetCommunicator.Request communicator = NetCommunicator.NewRequest("get_friendinfo", paramTable,
                "friendShowInfo", null, OnResponseShowInfo);

        communicator.Call();
    }

    /// <summary>
    /// A failed response opens nothing and shows no message here.
    /// </summary>
    void OnResponseShowInfo(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {
            PopupUIManager.Shared.CreatePopup(PopupType.FriendLobby, true);
        }
    }
    #endregion

	/// <summary>
	/// Runs every frame, so the badge follows later changes in the name's width. When VIP display
	/// is off, nothing moves.
	/// </summary>
	void CheckVipPosition()
	{
		if(_vipLayer != null && GlobalSettingData.Shared.IsVIPOn)
		{
			_vipLayer.transform.SetLocalX( _name.transform.localPosition.x + _name.SysFontText.TextWidthPixels + 12f );
		}
	}

	void Update()
	{
		CheckVipPosition();
    }

    public void OnDestroy()
    {
        _character = null;
    }
}
