/*
 * Drives the PvP lobby popup through a small state machine. The State setter swaps which buttons
 * are visible, sets the help and round texts, and chooses whether the countdown or a scrolling
 * comment is shown. Init picks the starting state from the cached enemy list, the remaining time
 * and the ticket count, and Update falls back to Ready when the countdown runs out. A successful
 * matchmaking request fills the enemy slots and moves to Found, picking an enemy moves to
 * Selected, and Play opens the party popup, whose start button sends the play request. Toggled
 * item buttons are kept in _selectedStack and share the static PvPItemButton.TotalCost pair, which
 * Update subtracts from the displayed gold and jewels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// PvP 메인
public class PvPMeta : Popup
{
	#region Serialize Field
		
	[SerializeField] GameObject _btnReady;
	[SerializeField] GameObject _btnStartDeactivate;
	[SerializeField] GameObject _btnStartActivate;
	[SerializeField] GameObject _btnDisable;
	[SerializeField] GameObject _goEnemyUnitPos;
	[SerializeField] PvPRewardSetter _reward;
	/// <summary>
	/// One view per enemy slot. SetEnemyInfos fills slot i from enemy i, and SetSelectedInedx
	/// switches off slot 0 or slot 1 against each other.
	/// </summary>
	[SerializeField] PvPEnemyInfo[] _enemyInfos;
	
	[SerializeField] tk2dTextMesh _help;
	[SerializeField] tk2dTextMesh _round;
	[SerializeField] tk2dTextMesh _remainTime;
	[SerializeField] MovingText _comment;
	/// <summary>
	/// Item toggle buttons. InitItemDatas binds button i to the i-th PvPItemData definition and
	/// hides any button that has no definition.
	/// </summary>
	[SerializeField] PvPItemButton[] _items;
	[SerializeField] tk2dUIToggleButtonGroup _enemyToggleGroup;
	[SerializeField] PvPUnit _pvpUnits;
	[SerializeField] tk2dTextMesh _txtRound;
	#endregion
	
	/// <summary>
	/// None is only the starting value. The State setter has no branch for it, so nothing is laid
	/// out until another state is assigned.
	/// </summary>
	enum ESTATE
	{
		None,
		Ready,
		Found,
		Selected,
		Disable
	}
	
	private ESTATE _state;
	private bool _onRemainTimeSec;
	private PvPEnemyData _selectedEnemy;
	
	/// <summary>
	/// Holds the item buttons in the order they were switched on, and the last entry is the one
	/// whose description is shown. Play also hands this list to the party popup.
	/// </summary>
	private List<PvPItemButton> _selectedStack = new List<PvPItemButton>();

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Shared is null when no instance exists.
	/// </summary>
	static private PvPMeta _shared;

	private ESTATE State 
	{
		get 
		{
			return _state;
		}
		set 
		{
			// Assigning the current state again does nothing, so a state's layout runs only when
			// the state actually changes.
			if (_state != value)
			{
				_state = value;
				
				switch (value)
				{
					case ESTATE.Ready:
						_goEnemyUnitPos.SetActive(true);
						_btnDisable.SetActive(false);
						_btnStartDeactivate.SetActive(false);
						_btnStartActivate.SetActive(false);
						_btnReady.SetActive(true);
						_help.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_READY");
						_round.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_CLOSED");
						// Ready hides the countdown and empties every enemy slot.
						OnRemainTimeSec = false;
                        ClearEnemyInfos();
						break;
						
					case ESTATE.Found:
						_goEnemyUnitPos.SetActive(true);
						_btnDisable.SetActive(false);
						_btnReady.SetActive(false);
						_btnStartActivate.SetActive(false);
						_btnStartDeactivate.SetActive(true);
						_help.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_SELECT_DESC");
						// Shows the next round. For example, StraightWin 2 fills the text with 3.
						_round.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_ROUNDNUMBER"), PvPPlayerInfo.Shared.StraightWin + 1);
						_reward.Set();
						OnRemainTimeSec = true;
						break;

					case ESTATE.Selected:
						_goEnemyUnitPos.SetActive(true);
						_btnDisable.SetActive(false);						
						_btnReady.SetActive(false);
						_btnStartDeactivate.SetActive(false);
						_btnStartActivate.SetActive(true);
						// Selected leaves the round text as Found set it.
						_help.text = "";
						OnRemainTimeSec = true;
						break;

                    case ESTATE.Disable:
                        _goEnemyUnitPos.SetActive(false);
                        _btnReady.SetActive(false);
						_btnStartDeactivate.SetActive(false);
						_btnStartActivate.SetActive(false);
						_btnDisable.SetActive(true);
                        _help.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_NOTENOUGHTICKET");
						_round.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_CLOSED");
                        OnRemainTimeSec = false;
                        break;
				}
			}
		}
	}
	/// <summary>
	/// false hides the time text and shows the scrolling help comment, and true does the reverse.
	/// Update reads this flag to decide which of the two to refresh each frame.
	/// </summary>
	public bool OnRemainTimeSec
	{
		get
		{
			return _onRemainTimeSec;
		}
		set
		{
			_onRemainTimeSec = value;

			if (false == value)
			{
				_remainTime.gameObject.SetActive(false);
			
				_comment.gameObject.SetActive(true);
				_comment.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_TIMELIMIT_HELP");
			}
			else
			{
				_comment.gameObject.SetActive(false);
				_remainTime.gameObject.SetActive(true);
			}
		}
	}
	
	void Update()
	{
		if (PlayerInfoBar.Shared != null)
		{
			// Shows gold and jewels minus the cost of the items switched on, with index 0 for gold
			// and 1 for jewels. For example, 1000 gold with TotalCost[0] at 150 shows 850.
			PlayerInfoBar.Shared.txtGold.text = (PlayerInfo.Shared.Golds - PvPItemButton.TotalCost[0]).ToString(); 
			PlayerInfoBar.Shared.txtJewel.text = (PlayerInfo.Shared.Jewels - PvPItemButton.TotalCost[1]).ToString();
		}
		
		//[REF] #5318
		if (PlayerInfo.Shared.PvPTicketCount == 1 && State == ESTATE.Disable)
		{
			// Leaves Disable once the ticket count is exactly 1.
			State = ESTATE.Ready;
		}
		
		if (OnRemainTimeSec)
		{
			// A negative remaining time means the offer has expired. Going to Ready also clears
			// the slots and turns this countdown off.
			if (PvPPlayerInfo.Shared.RemainTimeSec < 0.0f)
			{
				State = ESTATE.Ready; 
			}
			else
			{
				// For example, 125.7 seconds gives min 2 (125.7 / 60 = 2.095) and sec 5 (125.7 %
				// 60 = 5.7).
				int min = Mathf.FloorToInt(PvPPlayerInfo.Shared.RemainTimeSec / 60.0f);
				int sec = Mathf.FloorToInt(PvPPlayerInfo.Shared.RemainTimeSec % 60.0f);
					
		        _remainTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_TIMELIMIT"), min, sec);
			}
		}
		else
		{
			// The comment text advances only while the countdown is hidden.
			_comment.AdvanceTime(Time.smoothDeltaTime);
		}
	}
	
	public void OnEnemySelect(PvPEnemyData enemy) 
	{      
		// Play and PlayPvP use this enemy later. Selected shows the active start button.
		_selectedEnemy = enemy;
		State = ESTATE.Selected;
	}

    /// <summary>
    /// Restores an earlier choice. It selects the toggle at the enemy's position in
    /// PvPEnemyData.List, switches off the other of the first two slots, and turns the given item
    /// buttons back on.
    /// </summary>
    public void SetSelectedInedx(PvPEnemyData enemy, List<PvPItemButton> selectedItems)
    {
        _enemyToggleGroup.SelectedIndex = PvPEnemyData.List.IndexOf(enemy);

        if (_enemyToggleGroup.SelectedIndex == 0)
        {
            _enemyInfos[1].GetComponent<tk2dUIToggleButton>().IsOn = false;
        }
        else
        {
            _enemyInfos[0].GetComponent<tk2dUIToggleButton>().IsOn = false;
        }

        _selectedEnemy = enemy;
        State = ESTATE.Selected;


        _selectedStack = selectedItems.Clone();
     
        foreach (PvPItemButton item in _selectedStack)
        {
            item.IsOn = true;
        }
    }

	public void BtnPlay()
	{
		// When the macro check is true, Play runs only through the callback passed to the macro
		// popup; otherwise it runs at once.
		if (MacroManager.Shared.CheckMacro())
			MacroManager.Shared.OpenPopupUI(new VoidDelegate(() => Play()));
		else
			Play();
	}
	public void Play() 
	{
		// Stops here while a macro penalty runs. CheckGoToBattle has already shown the notice.
		if (false == CheckGoToBattle()) return;

        PartySelectUI partyPopup = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI).GetComponent<PartySelectUI>();
        partyPopup.Set(PartySelectUI.UIType.PVP);
        partyPopup.SetPvP(_selectedEnemy, _selectedStack);

        // The battle request is not sent here. PlayPvP runs only when the party popup raises
        // OnStartBtn.
        partyPopup.OnStartBtn += () =>
        {
            PlayPvP();
        };
	}

    /// <summary>
    /// Sends the play request with the selected enemy's name and the hash of each item button that
    /// is on. The pvpitems key is added only when at least one item is on.
    /// </summary>
    void PlayPvP()
    {
        MacroManager.Shared.Play("pvp");

        Hashtable owner = NetHelper.PlayerIdParam;
        owner["enemyname"] = _selectedEnemy.Name;

        ArrayList items = new ArrayList();
        foreach (PvPItemButton item in _items)
        {
            if (item.IsOn)
            {
                items.Add(item.GetItemHash());
            }
        }
        if (0 < items.Count)
        {
            owner["pvpitems"] = items;
        }
		
		///////////////////////
		// set buff state
		if (0 < PlayerInfo.Shared.BuffCount)
			PlayerInfo.Shared.IsApplyBuff = true;
		else
			PlayerInfo.Shared.IsApplyBuff = false;
		///////////////////////
		
        NetCommunicator.Request com = NetCommunicator.NewRequest
		(
            "pvpplay", owner, "pvpplay"
            , null
            , (NetCommunicator.Response res) =>
            {
                // On success, the server's pvpplay table gets the chosen enemy's data under
                // targetplayer_info, is parsed as remote PvP data, and the PvP scene animation
                // starts.
                if (res.IsSucceed)
                {
					// analysis event #305 pvp 미션 count
					EventAnalysisManager.Inst.checkCgpReward("pvp_all",1);

					Hashtable enemyHash = res.JsonHash["pvpplay"] as Hashtable;
					// Hashtable.Add throws if the response already holds a targetplayer_info key.
					enemyHash.Add ("targetplayer_info", _selectedEnemy.DataHash);
					
					// #2196, 카카오로 가기 전에 메세지를 송신해도 응답이 와서 Remote Data 를 누가 덮어쓰면 문제가 생길 수 있으므로
					// 엔간 하면 메시지 송수신 직후는 ParseLocal/ParseRemote 를 하지 않기 위해 로직 변경.
					PvPData.ParseRemote(enemyHash);
					LobbyUIManager.Shared.StartAnimation(SceneType.PVP);
                }
            }        
        );
        com.Call();

        // The tracking update and the party reset run right after the request is sent, without
        // waiting for its response.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.PLAY);

        LobbyPartyGroup.Shared.InitUnit();
    }

	public void BtnRequestMatch()
	{
		if (MacroManager.Shared.CheckMacro())
			MacroManager.Shared.OpenPopupUI(new VoidDelegate(() => RequestMatch()));
		else
			RequestMatch();
	}
	void RequestMatch()
	{
		if (false == CheckGoToBattle()) return;
		
		NetCommunicator.Request com = NetCommunicator.NewRequest
		(
			"pvpmatching", NetHelper.PlayerIdParam, "pvpmatching"
			, null
			, (NetCommunicator.Response res) =>
			{
				if (res.IsSucceed)
				{
					// Found is set first, which sets up the reward and the countdown. The enemy
					// slots are filled from the list afterwards.
					State = ESTATE.Found;
					SetEnemyInfos(PvPEnemyData.List.ToArray());
					
					LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.PVP_FULL);
				}
				else
				{
				}
			}
		);
		com.Call();	
	}
	
	/// <summary>
	/// Returns false and opens a confirm-style notice while the macro penalty time is above zero.
	/// The notice closes itself through Exit.
	/// </summary>
	bool CheckGoToBattle()
	{
		if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
		{
			var popup = PopupUIManager.Shared.CreatePopup (PopupType.MacroFailMessage).GetComponent<MacroFailMessageBoxPopup>();
		
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_PENALTY_TITLE");
			popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_PENALTY_REMAIN_TIME");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM; //NOTICE IS ONLY between the SimpleMessageBoxPopup.Style.XXXXX
			popup.OnClose += (Popup pop, PopupResult result) => 
			{
				pop.Exit ();
			};
			
			return false;
		}

		return true;
	}

	void SetEnemyInfos(PvPEnemyData[] datas)
	{
		// A null or empty array leaves the slots unchanged. Otherwise datas must have no more
		// entries than _enemyInfos, because slot i is indexed directly.
		if (null != datas && 0 < datas.Length)
		{
			for (int i = 0, iMax = datas.Length; i < iMax; i++)
			{
				_enemyInfos[i].gameObject.SetActive(true);
				_enemyInfos[i].Set(datas[i]);
			}
			
			// After filling the slots, slot 0 is switched on and selected.
			_enemyInfos[0].GetComponent<tk2dUIToggleButton>().IsOn = true;
			_enemyInfos[0].OnSelect();			
		}
	}

    void ClearEnemyInfos()
    {
        foreach (PvPEnemyInfo e in _enemyInfos)
        {
            e.Clear();
        }
    }

    /// <summary>
    /// Clears both cached ranking lists, then sends three requests: friends ranking, settlement
    /// time and the main ranking. Only a successful main ranking response opens the rank popup.
    /// </summary>
    void OnRank()
    {
		// 랭킹 데이타 초기화
        PvPRankingData.RemoveAll();
        
		PvPFriendRankingData.RemoveAll();
	
        Hashtable owner = NetHelper.PlayerIdParam;
        NetCommunicator.Request friendRankingRequest = NetCommunicator.NewRequest
        (
            "pvpranking_friend", owner, string.Empty
            , null
            ,null
        );
        friendRankingRequest.Call(false);

        NetCommunicator.Request remainTimeRequest = NetCommunicator.NewRequest
        (
            "get_settle_remaintime", owner, string.Empty
            , null
            , (NetCommunicator.Response res) => 
			{
				if (res.IsSucceed && res.JsonHash.ContainsKey("settle_remaintime"))
				{
					// PvPRank counts this value down each frame.
					PvPRankingData.SettleRemainTime = (float)res.JsonHash["settle_remaintime"];
				}
			}
        );
        remainTimeRequest.Call(false);

        // The offset is the number of ranking entries already held.
        owner["offset"] = PvPRankingData.Count;
        owner.Add("country", EtcUtils.GetCountryCode());
        
		NetCommunicator.Request rankingRequest = NetCommunicator.NewRequest
        (
            "pvpranking", owner, "pvpranking"
            , null
            , (NetCommunicator.Response res) =>
            {
                if (res.IsSucceed)
                {
           
                    PopupUIManager.Shared.CreatePopup(PopupType.PvPRankUI);
                }
                else
                {
                    
                }
            }
        );
        rankingRequest.Call(true);
    }

    //============================================================
    static public PvPMeta Shared
    {
        get
        {
            return PvPMeta._shared;
        }
    }

    void Awake()
    {
        // Exposes this instance through the static Shared property.
        PvPMeta._shared = this;
    }
    void OnDestroy()
    {
        PvPMeta._shared = null;
    }
	/// <summary>
	/// Resets the shared item keys and cost totals, binds each item button to the definition at the
	/// same index, and then shows the default item panel. For example, 5 buttons with 3 definitions
	/// hides buttons 3 and 4.
	/// </summary>
	void InitItemDatas()
    {

        PvPWorldManager.ItemKeys.Clear();
        for (int i = 0; i < PvPItemButton.TotalCost.Length; i++)
        {
            PvPItemButton.TotalCost[i] = 0;
        }
        PvPItemData[] datas = LocalDatabase.Shared.GetDefinitions<PvPItemData>();
        for (int i = 0; i < _items.Length; i++)
        {
            if (datas.Length > i)
            {
                _items[i].Set(this, datas[i]);
            }
            else
            {
                _items[i].gameObject.SetActive(false);
            }
        }

        SetDefaultItem();
    }

    //============================================================
    public override void Init()
    {
        AudioManager.Shared.Play("SND_START_BUTTON2", false);

        PlayerInfoBar.Shared.OnPvP();
        // With cached enemies, the state is Ready if their time has run out, else Found with the
        // slots filled. Without enemies, it is Disable when no tickets are left, else Ready. Items
        // are set up after the state.
        if (null != PvPEnemyData.List && 0 < PvPEnemyData.List.Count)
        {
			if (PvPPlayerInfo.Shared.RemainTimeSec < 0.0f)
			{
				State = ESTATE.Ready;
			}
			else
			{
            	State = ESTATE.Found;
            	
            	SetEnemyInfos(PvPEnemyData.List.ToArray());
			}
        }
		else if (PlayerInfo.Shared.PvPTicketCount < 1)
        {
            State = ESTATE.Disable;
        }
        else
        {
            State = ESTATE.Ready;
        }
        
        InitItemDatas();
    }
    public override void OnReactive()
    {
        base.OnReactive();
        // Rebuilds the player's own units each time the popup becomes active again.
        _pvpUnits.CreateMyUnits();
    }
    public override void Exit()
    {
        PlayerInfoBar.Shared.OnHeart();
		// Removes the popup and zeroes the cost totals. The info bar is then redrawn, so it shows
		// the full gold and jewels again.
		PopupUIManager.Shared.ListPop(this, true);
		
		for (int i = 0; i < PvPItemButton.TotalCost.Length; i++)
		{
			PvPItemButton.TotalCost[i] = 0;
		}

		if (PlayerInfoBar.Shared != null)
		{
			PlayerInfoBar.Shared.txtGold.text = (PlayerInfo.Shared.Golds - PvPItemButton.TotalCost[0]).ToString(); 
			PlayerInfoBar.Shared.txtJewel.text = (PlayerInfo.Shared.Jewels - PvPItemButton.TotalCost[1]).ToString();
		}
    }


    public void ExitDontDestroy()
    {
        // Uses the same list removal as Exit but passes false, and leaves the cost totals and info
        // bar as they are.
        PopupUIManager.Shared.ListPop(this,false);
    }

    //============================================================
    public void OnClickItem(PvPItemButton button)
    {
        // Turning an item on shows its info, moves the description flag from the previous top of
        // the stack to this item, and pushes it.
        if (button.IsOn)
        {
            SetItemInfo(button.Data);
            if (0 < _selectedStack.Count)
            {
                _selectedStack[_selectedStack.Count - 1].OnDesc = false;
            }
            button.OnDesc = true;
            _selectedStack.Add(button);
        }
        else
        {
            // Turning an item off removes it wherever it sits in the stack. The new top, if any,
            // gets its description back; otherwise the default panel returns. For example, on A,
            // on B, off A leaves [B] with B described.
            if (_selectedStack.Contains(button))
            {
                _selectedStack.Remove(button);
            }
            if (0 < _selectedStack.Count)
            {
                _selectedStack[_selectedStack.Count - 1].OnDesc = true;
                SetItemInfo(_selectedStack[_selectedStack.Count - 1].Data);
            }
            else
            {
                SetDefaultItem();
            }
        }
    }

    public void RefreshPlayerUnits()
    {
        _pvpUnits.CreateMyUnits();
    }
    public void RequestRefreshEnemyInfo(PvPEnemyData info)
    {
        // Needs an enemy already chosen, because it reads _selectedEnemy.Name. On success, every
        // slot is refilled from PvPEnemyData.List.
        Hashtable owner = NetHelper.PlayerIdParam;
        owner["enemyname"] = _selectedEnemy.Name;


        NetCommunicator.Request com = NetCommunicator.NewRequest
        (
            "pvprefresh", owner, "pvprefresh"
            , null
            , (NetCommunicator.Response res) =>
                {
                    if (res.IsSucceed)
                    {
                        SetEnemyInfos(PvPEnemyData.List.ToArray());
                    }
                }
        );
        com.Call();
    }
    void SetItemInfo(PvPItemData data)
    {
        // The format "0,0" groups thousands and pads to two digits, so 1500 shows as 1,500 and 5
        // shows as 05.
        _itemValue.text = string.Format("{0:0,0}", data.CostValue);
        _itemName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Name);
        _itemDesc.GetComponent<tk2dTextBoxHelper>().StyleData = _itemDesc1604;
        _itemDesc.transform.SetLocalX(-125);
		//[REF] 정렬방식 변경 #2608				
        _itemDesc.transform.SetLocalY(-12f);
        _itemDesc.anchor = TextAnchor.MiddleLeft;
        _itemDesc.text = TextLocaleDefinition.GetCurrentLocaleText(data.Desc);
        // Commit applies the new cost text before its renderer bounds are read below.
        _itemValue.Commit();
        // sign sets the side and the scale of the icon offset. Left anchors use 2, right anchors
        // use -2, and other anchors keep 1. For example, centered text with extents.x 30 puts the
        // icon 50 to the right of the text.
        float sign = 1f;
        if (_itemValue.anchor == TextAnchor.MiddleLeft ||
            _itemValue.anchor == TextAnchor.LowerLeft ||
            _itemValue.anchor == TextAnchor.UpperLeft)
        {
            sign = 2f;
        }
        else if (_itemValue.anchor == TextAnchor.MiddleRight ||
            _itemValue.anchor == TextAnchor.LowerRight ||
            _itemValue.anchor == TextAnchor.UpperRight)
        {
            sign = -2f;
        }
        _itemGoldIcon.SetActive(true);
        _itemGoldIcon.transform.SetLocalX(_itemValue.transform.localPosition.x + (_itemValue.renderer.bounds.extents.x + 20f) * sign);
    }
    void SetDefaultItem()
    {
        _itemValue.text = string.Empty;
        _itemName.text = string.Empty;
        // The default panel uses the 2106 style and centered text, while SetItemInfo uses the 1604
        // style aligned to the left.
        _itemDesc.GetComponent<tk2dTextBoxHelper>().StyleData = _itemDesc2106;
        _itemDesc.transform.SetLocalX(0);
        _itemDesc.transform.SetLocalY(-12f);
        _itemDesc.anchor = TextAnchor.MiddleCenter;
        _itemDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_ITEM_NONE");
        _itemGoldIcon.SetActive(false);
        // Shows the round as StraightWin + 1, like the Found state does.
        _txtRound.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_ROUND"), PvPPlayerInfo.Shared.StraightWin + 1);
    
	}

    [SerializeField]
    private tk2dTextMesh _itemValue;
    [SerializeField]
    private tk2dTextMesh _itemName;
    [SerializeField]
    private tk2dTextMesh _itemDesc;
    [SerializeField]
    private GameObject _itemGoldIcon;

    /// <summary>
    /// The description box styles for the default panel (2106) and for a chosen item (1604).
    /// </summary>
    [SerializeField]
    private tk2dTextBoxStyleData _itemDesc2106;
    [SerializeField]
    private tk2dTextBoxStyleData _itemDesc1604;
}
