/*
 * Shows a chapter's stages as a scrollable toggle list and, for the selected stage, its bosses,
 * rewards and start or cleared button, then starts battle. Set records the chapter, builds one
 * DungeonSelectView row per stage through SetViews, preselects a row from saved progress and may
 * queue a season cutscene. OnSelectStage stores the chosen stage in _selectedStage and the static
 * stageID; CheckGoToBattle, CheckPlay, Play and SetReward all read it. OnPlay passes an optional
 * macro check, then CheckPlay checks hearts or keys, chapter entry and macro penalty before
 * opening party select, whose start button calls Play. For ordinary dungeons Play sends two
 * requests, and the scene change waits until both have succeeded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;



using JsonFx.Json;

using LitJson;

using uLobby;


using UnityEngine.SocialPlatforms;

public class DungeonSelectUI : Popup
{
	#region Evenet/ Button Click
	/// <summary>
	/// Static so other code can read the current chapter and stage without a reference to this
	/// popup; CheckGoToBattle passes chapterID to ChapterDefinition.CheckBattleEnterable.
	/// </summary>
	public static string chapterID = string.Empty;
	public static string stageID = string.Empty;

	/// <summary>
	/// When the macro check fires, CheckPlay runs only from the macro popup's callback.
	/// </summary>
	public void OnPlay()
	{
		if (MacroManager.Shared.CheckMacro())
		{
			MacroManager.Shared.OpenPopupUI(delegate ()
			{
				CheckPlay();
			});
		}
		else
		{
			CheckPlay();
		}
	}
	#endregion

	[SerializeField]
	private tk2dUIScrollableArea _scrollableArea;
	[SerializeField]
	private DungeonSelectView _prefab;

	[SerializeField]
	private tk2dTextMesh _txtTitle;
	[SerializeField]
	private tk2dTextMesh _subTitle;
	[SerializeField]
	private GameObject _goReward;					// 던전 보상
	[SerializeField]
	private GameObject _goRewardRaid;				// 레이드 보상
	[SerializeField]
	private GameObject _goRewardManacar;			// 마나카 보상
	[SerializeField]
	private GameObject _goRewardManacar_Hard;		// 마나카 보상 (마나 난이도)
	[SerializeField]
	private GameObject _goDesc;
	[SerializeField]
	private tk2dUIToggleButtonGroup _toggleButtonGroup;

	[SerializeField]
	private GameObject _noneLayer;

	[SerializeField]
	private GameObject _btnStart;
	[SerializeField]
	private GameObject _btnCleared;

	/// <summary>
	/// Index 0 shows the first-clear reward and index 1 the repeat-clear reward, as filled by
	/// SetDungeonReward.
	/// </summary>
	[SerializeField]
	private List<RewardInfo> _rewardInfos;
	[SerializeField]
	private RewardInfo _raidRewardInfo;
	[SerializeField]
	private List <RewardInfo> _manacarRewardInfo;
	[SerializeField]
	private RewardInfo _manacarRewardInfo_Hard;

	/// <summary>
	/// OnSelectStage walks these three slots and indexes spriteBossTheme in parallel, so that array
	/// needs at least as many entries.
	/// </summary>
	public BossIcon[] _bosses = new BossIcon[3];
	[SerializeField]
	private tk2dSlicedSprite[] spriteBossTheme;

	/// <summary>
	/// Gap between rows; _ySize is the row height measured in Awake.
	/// </summary>
	private float _yOffset = 3;
	private float _ySize;

	private List<DungeonSelectView> _views = new List<DungeonSelectView>();

	private ChapterDefinition _chapterDef;
	private StageDefinition _selectedStage;

	/// <summary>
	/// Counts successful start responses; the battle scene starts once it passes 1.
	/// </summary>
	private int startResponseCount;

	private void Awake()
	{
		// Row height comes from the prefab layout's bounds, max minus min on y. It must be known
		// before AddItem places any row.
		_ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
	}

	public void Set(ChapterDefinition def)
	{
		_chapterDef = def;
		chapterID = _chapterDef.ID;

		// A chapter or stage counts as a raid whenever its ID contains "RAID"; the same test
		// drives every raid branch in this class.
		if (def.ID.Contains("RAID") == false)
		{
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_TITLE");
		}
		else
		{
			// Raid Title 변경
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_WORLD_BOSS");
		}

		_subTitle.text = TextLocaleDefinition.GetCurrentLocaleText(_chapterDef.Name);

		// The event description shows only while an event shop is live at the current UTC time,
		// the player meets its level requirement and the event lists this chapter.
		_goDesc.SetActive(EventItemShopManager.Shared.CheckIsValidNowByUTCTime(DateTime.UtcNow) && 
		                  PlayerInfo.Shared.Level >= EventItemShopManager.Shared.CurrEventItemInfo.RequiredLevel && 
			EventItemShopManager.Shared.CurrEventItemInfo.EventChapter.Contains(chapterID));

		SetViews();
		CheckCutscene();
	}

	private void SetViews()
	{
		ClearItem();

		int idx = 0;
		// One toggle per stage, in stage-list order, so a toggle index matches both the _views
		// index and the position in defs.
		tk2dUIToggleButton[] btns = new tk2dUIToggleButton[StageDefinition.GetStageList(_chapterDef.ID).Count];

		List<StageDefinition> defs = StageDefinition.GetStageList(_chapterDef.ID);
		foreach (StageDefinition dd in defs)
		{
			//Instantiate View
			GameObject go = Instantiate(_prefab.gameObject) as GameObject;
			DungeonSelectView obj = go.GetComponent<DungeonSelectView>();
			obj.Init(_chapterDef, dd);
			AddItem(obj);
			
			btns[idx] = obj.GetComponent<tk2dUIToggleButton>();
			idx++;
		}

		_toggleButtonGroup.AddNewToggleButtons(btns);

		// Saved Priority is used as a 1-based row number, capped at the last row. With 5 stages,
		// Priority 3 selects index 2 and Priority 7 selects index 4. With no saved record, the
		// group keeps its current index.
		if (PlayerDungeonData.ContainsKey(_chapterDef.ID))
		{
			if (PlayerDungeonData.GetValue(_chapterDef.ID).Priority >= defs.Count)
			{
				_toggleButtonGroup.SelectedIndex = defs.Count - 1;
			}
			else
			{
				_toggleButtonGroup.SelectedIndex = PlayerDungeonData.GetValue(_chapterDef.ID).Priority - 1;
			}
		}

		int idxfixClicked = Mathf.Clamp(_toggleButtonGroup.SelectedIndex, 0, _views.Count - 1); //UNITY_CRACHI_6: _views.Count가 0이면 Mathf.Clamp에서 이상값이 반환됨
		// Rows grow downward with negative y, so -y is a row's distance from the top. If that
		// exceeds the visible length minus one row, the row would be cut off, so the list scrolls
		// to the fraction index/(count-1): index 2 of 5 gives 0.5 and index 4 of 5 gives 1.
		if (-_views[idxfixClicked].transform.localPosition.y > _scrollableArea.VisibleAreaLength - _ySize)
		{
			_scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex / (defs.Count - 1);
		}
	}

	/// <summary>
	/// Takes the toggle group, finds the selected button's view and copies its StageDefinition
	/// before updating buttons, bosses and rewards.
	/// </summary>
	private void OnSelectStage(tk2dUIToggleButtonGroup g)
	{
		DungeonSelectView view = g.SelectedToggleButton.GetComponent<DungeonSelectView>();
		_selectedStage = view.StageDef;
		DungeonSelectUI.stageID = _selectedStage.ID;

		// An unlocked stage can start when the chapter is replayable or the stage is not yet cleared;
		// a cleared stage of a non-replayable chapter shows the cleared button, a locked stage neither.
		if ((PlayerDungeonData.GetValue(_selectedStage.ChapterID).MaxPriority >= _selectedStage.Priority) &&
			(_chapterDef.IsReplayable || PlayerDungeonData.GetValue(_selectedStage.ChapterID).Priority <= _selectedStage.Priority))
		{
			_btnCleared.SetActive(false);
			_btnStart.SetActive(true);
		}
		else
		{
			_btnStart.SetActive(false);
			_btnCleared.SetActive(PlayerDungeonData.GetValue(_selectedStage.ChapterID).MaxPriority >= _selectedStage.Priority);
		}

		// Boss image update
		for (int i = 0; i < _bosses.Length; i++)
		{
			// Unused boss slots are hidden and their frame is reset to the default profile sprite.
			if (i < _selectedStage.Bosses.Count)
			{
				_bosses[i].gameObject.SetActive(true);
				_bosses[i].SetRotateSprite(_selectedStage.Bosses[i], 26f);
			}
			else
			{
				spriteBossTheme[i].SetSprite("ui_frame_profile_B_01");
				_bosses[i].gameObject.SetActive(false);
			}
		}
		SetReward();
	}

	/// <summary>
	/// Matches by StageDefinition reference. If no row holds the stage, the selection stays as it
	/// was and OnSelectStage still runs on it. The scroll is reset to the top first, so it moves
	/// only when the row falls below the visible area.
	/// </summary>
	public void SetSelectedStage(StageDefinition selectedStage)
	{
		for (int i = 0; i < _toggleButtonGroup.ToggleBtns.Length; i++)
		{
			DungeonSelectView view = _toggleButtonGroup.ToggleBtns[i].GetComponent<DungeonSelectView>();
			if (view.StageDef == selectedStage)
			{
				_toggleButtonGroup.SelectedIndex = i;
				break;
			}
		}

		OnSelectStage(_toggleButtonGroup);
		
		_scrollableArea.Value = 0;
		if (-_views[_toggleButtonGroup.SelectedIndex].transform.localPosition.y > _scrollableArea.VisibleAreaLength - _ySize)
		{
			_scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex / (StageDefinition.GetStageList(_chapterDef.ID).Count - 1);
		}
	}

	#region Prameter Check & Battle play
	bool GoogleAuthenticated { get { return Social.Active.localUser.authenticated; } }

	/// <summary>
	/// Failing checks have already opened their own popup, so the method just stops. Otherwise
	/// party select opens, and Play is hooked to its start button with +=.
	/// </summary>
	private void CheckPlay()
	{
		if (!CheckGoToBattle()) return;

		PartySelectUI partySelectUI = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();

		if (_selectedStage.ChapterID.Contains("RAID"))
		{
			partySelectUI.Set(PartySelectUI.UIType.RAID);
			partySelectUI.SetDungeon(_selectedStage);
			partySelectUI.OnStartBtn += delegate ()
			{
				#region plot
				// Each of the four listed raid stages has a story cutscene played once before
				// battle. If it was already seen or TryPlay_Force returns false, Play runs at
				// once; otherwise Play is passed in as the cutscene's callback.
				string strCutsceneID = string.Empty;
				switch (_selectedStage.ID)
				{
				case "STAGE_RAID_MANACAR_1": strCutsceneID = "SQ_MANACAR_WORLD_2"; break;
				case "STAGE_RAID_MANACAR_2": strCutsceneID = "SQ_MANACAR_WORLD_4"; break;
				case "STAGE_RAID_MANACAR_3": strCutsceneID = "SQ_MANACAR_WORLD_6"; break;
				case "STAGE_RAID_MANACAR_4": strCutsceneID = "SQ_MANACAR_WORLD_8"; break;
				}

				if (!string.IsNullOrEmpty(strCutsceneID))
				{
					if (!PlayerCutsceneData.Contains(strCutsceneID))
					{
						if (CutsceneManager.Inst.TryPlay_Force(strCutsceneID, delegate () { Play(); }, false, false) == false)
							Play();
					}
					else
					{
						Play();
					}
				}
				else
				{
					Play();
				}
				#endregion
			};
		}
		else
		{
			partySelectUI.Set(PartySelectUI.UIType.DUNGEON);
			partySelectUI.SetDungeon(_selectedStage);
			partySelectUI.OnStartBtn += delegate ()
			{
				Play();
			};
		}
	}

	/// <summary>
	/// Both branches first refresh player info and run CheckGoToBattle again on the refreshed data.
	/// A shortfall found then opens the purchase popup instead of starting.
	/// </summary>
	private void Play()
	{
		if (_selectedStage.ChapterID.Contains("RAID"))
		{
			NetCommunicator.NewRequest("get_simpleplayerinfo",
				 NetHelper.PlayerIdParam,
				 "RefreshInfo",
				 null,
				 (NetCommunicator.Response res)=>
				 {
				 	//UNITY_CRACHI_39580: RPC 중에 팝업을 연결하는 것을 방지함
				 	if (!CheckGoToBattle())
				 		return;

				 	// The raid popup is stored in the static RaidUI.Shared before the stage is
				 	// handed to it.
				 	RaidUI.Shared = PopupUIManager.Shared.CreatePopup(PopupType.Raid, true).GetComponent<RaidUI>();
				 	RaidUI.Shared.Set(_selectedStage);
				 }).Call();
		}
		else
		{
			NetCommunicator.NewRequest("get_simpleplayerinfo",
				 	NetHelper.PlayerIdParam,
				 	"RefreshInfo",
				 	null,
				 	(NetCommunicator.Response res) =>
				 	{
						//UNITY_CRACHI_39580: RPC 중에 팝업을 연결하는 것을 방지함
						if (!CheckGoToBattle())
							return;
				 		Hashtable callParam = NetHelper.PlayerIdParam;
				 		callParam.Add("dungeon", _chapterDef.ID);
				 		callParam.Add("stage", _selectedStage.ID);

				 		// Records whether buffs apply to this run, based on the buff count at the
				 		// moment of entry.
				 		if (PlayerInfo.Shared.BuffCount > 0)
				 		{
				 			PlayerInfo.Shared.IsApplyBuff = true;
				 		}
				 		else
				 		{
				 			PlayerInfo.Shared.IsApplyBuff = false;
				 		}

				 		// DUNGEON_PLAY
				 		NetCommunicator.NewRequest("dungeonplay", callParam,
				 			"dungeon_play", null,
				 			new NetCommunicator.ResponseDelegate(HandleResponse)).Call();

				 		// GET_BATTLESTAGE
				 		Hashtable param = NetHelper.PlayerIdParam;
				 		param.Add("chapter", _chapterDef.ID);
				 		param.Add("stage", _selectedStage.ID);
				 		param.Add("country", EtcUtils.GetCountryCode());

				 		// Both this request and dungeonplay report to HandleResponse, and this
				 		// request's callback resets startResponseCount to 0.
				 		NetCommunicator.NewRequest("get_battlestage", param,
				 			"get_dungeon_stage", new NetCommunicator.RequestDelegate(delegate (NetCommunicator.Request req)
				 			{
				 				startResponseCount = 0;
				 			}), new NetCommunicator.ResponseDelegate(HandleResponse)).Call();

				 		PlayerDataTracker.Shared.UpdatePlayerTrackingList(
				 			new PlayerTrackingType[] { PlayerTrackingType.PLAY });

                        LobbyPartyGroup.Shared.InitUnit();
				 	}).Call();
		}
	}

	/// <summary>
	/// Each success clears the friend leader and sets the meat-full local notification. The scene
	/// change needs a second success: dungeonplay succeeding makes the count 1, get_battlestage
	/// succeeding makes it 2 and starts the Dungeon animation. A failed response leaves the count
	/// short, so no scene change follows.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			PlayerInfo.Shared.friendLeader = null;
			LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.MEAT_FULL);

			if (++startResponseCount > 1)
			{
				LobbyUIManager.Shared.StartAnimation(SceneType.Dungeon);
				BattleWorldManager.CurrentSceneType = SceneType.Dungeon;
			}
		}
	}

	/// <summary>
	/// Checks run in order: the resource check, then chapter entry, then macro penalty. The first
	/// failure opens its popup and returns false.
	/// </summary>
	private bool CheckGoToBattle()
	{
		if (_selectedStage.ChapterID.Contains("RAID"))
		{
			// Raids spend hearts against the stage's HeartNeed, and a shortfall offers a jewel
			// refill priced at RefillCost.
			if (PlayerInfo.Shared.HeartsCount <= 0 ||
				PlayerInfo.Shared.HeartsCount < _selectedStage.HeartNeed)
			{
				ShopConfirmUI shopConfirmUI = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
				shopConfirmUI.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
				shopConfirmUI.spriteCostType.SetSprite("ui_icon_crystal_01");
				shopConfirmUI.spriteItem.SetSprite("ui_item_heart_d");
				shopConfirmUI.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);
				shopConfirmUI.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
				shopConfirmUI.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
				shopConfirmUI.SetCostStyle(GoodsType.JEWEL);
				shopConfirmUI.OnClose += new PopupResultDelegate(delegate (Popup p, PopupResult result)
				{
					switch (result) 
					{
					case PopupResult.CANCEL:
						break;
					case PopupResult.OK:
						// The refill request goes out only when the local jewel check passes. The
						// popup exits on every result, including cancel.
						if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.RefillCost))
						{
							// 회복 통신.
							Hashtable paramTable = NetHelper.PlayerIdParam;
							NetCommunicator.NewRequest("refill_heart", paramTable, "RefillHeart", null, new NetCommunicator.ResponseDelegate(HandleResponse1)).Call();

							PlayerDataTracker.Shared.UpdatePlayerTrackingList(
								new PlayerTrackingType[]
								{
									PlayerTrackingType.USER_ATTAINMENT,
									PlayerTrackingType.USER_BUY_TIME,
									PlayerTrackingType.USE_RESOURCES
								});

						}
						break;
					}

					p.Exit();
				});

				// Returns before the refill popup's answer arrives, so after a refill the player
				// has to press play again.
				return false;
			}
		}
		else
		{
			// 기존 열쇠
			if (PlayerInfo.Shared.DungeonKeys <= 0 ||
				PlayerInfo.Shared.DungeonKeys < _selectedStage.HeartNeed)
			{
				// Non-raid stages compare keys with HeartNeed. A GlobalSettingData flag picks the
				// purchase popup, and the older variant is created and then set inactive.
				if (GlobalSettingData.Shared.DungeonKeyPurchase2)
				{
					PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase2, true);
				}
				else
				{
					PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase, true).SetActive(false);
				}
				return false;
			}
		}

		if (!ChapterDefinition.CheckBattleEnterable(chapterID)) return false;

		// Any remaining macro penalty time blocks entry with a confirm-only message.
		if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
		{
			MacroFailMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.MacroFailMessage, true).GetComponent<MacroFailMessageBoxPopup>();
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_TITLE");
			popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_REMAIN_TIME");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
			popup.OnClose += delegate (Popup pop, PopupResult result1)
			{
				pop.Exit();
			};

			return false;
		}

		return true;
	}
	#endregion

	#region Heart
	/// <summary>
	/// On success shows the refill-complete message through ServerError.CreateErrorPopup in CONFIRM
	/// style; a failure shows nothing here.
	/// </summary>
	private void HandleResponse1(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE"),
				string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"), PlayerInfo.Shared.HeartsMax),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None, null);
		}
	}
	#endregion

	/// <summary>
	/// Shows exactly one reward panel for the selected stage. Raids always hide the no-reward layer
	/// and choose between the Manacar hard panel and the generic raid panel by "MANACAR" in the
	/// chapter ID.
	/// </summary>
	private void SetReward()
	{

		// 일반 던전
		// 레이드가 아닌 경우
		if (_selectedStage.ChapterID.Contains("RAID") == false)
		{
			_goReward.SetActive(true);
			_goRewardRaid.SetActive(false);
			_goRewardManacar.SetActive(false);
			SetDungeonReward();
		}

		// 레이드 내용일 경우 
		else
		{
			_noneLayer.SetActive(false);

			// 마나 카 레이드일 경우
			if (_selectedStage.ChapterID.Contains("MANACAR") == true)
			{
				_goReward.SetActive(false);
				_goRewardRaid.SetActive(false);
				_goRewardManacar.SetActive(false);
				_goRewardManacar_Hard.SetActive(true);
				_manacarRewardInfo_Hard.SetManacar(_selectedStage.RingClassLabelList, _selectedStage.DropMinRingGrade, _selectedStage.DropMaxRingGrade);
			}

			// 일반 레이드 보스 일경우
			else
			{
				_goReward.SetActive(false);
				_goRewardRaid.SetActive(true);
				_goRewardManacar.SetActive(false);
				_goRewardManacar_Hard.SetActive(false);
				_raidRewardInfo.SetRaid(_selectedStage);
			}
		}
	}

	private void SetDungeonReward()
	{
		// The first-clear entry's last argument is true only when chapter progress is past this
		// stage. With Priority 4, stage 2 gets true and stage 4 gets false.
		if (PlayerDungeonData.GetValue(_selectedStage.ChapterID).Priority <= _selectedStage.Priority)
		{
			_rewardInfos[0].Set(_selectedStage, _selectedStage.FirstClearRewardType, _selectedStage.FirstClearRewardValueKey, _selectedStage.FirstClearRewardValue, false);
			_rewardInfos[1].Set(_selectedStage, _selectedStage.ClearRewardType, _selectedStage.ClearRewardValueKey, _selectedStage.ClearRewardValue, false);
		}
		else
		{
			_rewardInfos[0].Set(_selectedStage, _selectedStage.FirstClearRewardType, _selectedStage.FirstClearRewardValueKey, _selectedStage.FirstClearRewardValue, true);
			_rewardInfos[1].Set(_selectedStage, _selectedStage.ClearRewardType, _selectedStage.ClearRewardValueKey, _selectedStage.ClearRewardValue, false);
		}

		// The empty-reward layer shows only when both the first-clear and the repeat-clear reward
		// types are NONE.
		if (_selectedStage.ClearRewardType == EREWARD_TYPE.NONE &&
			_selectedStage.FirstClearRewardType == EREWARD_TYPE.NONE)
		{
			_noneLayer.SetActive(true);
		}
		else
		{
			_noneLayer.SetActive(false);
		}
	}

	/// <summary>
	/// The position is taken before the row joins _views, so a new row's slot equals the current
	/// count. With _ySize 100 and a gap of 3, the third row sits at y -206 and ContentLength
	/// becomes 309.
	/// </summary>
	private void AddItem(DungeonSelectView item)
	{
		item.transform.parent = _scrollableArea.contentContainer.transform;
		item.transform.localPosition = GetNextLocalPosition();
		_views.Add(item);

		_scrollableArea.ContentLength = _views.Count * (_ySize + _yOffset);
	}

	/// <summary>
	/// Rows already destroyed are skipped. Resetting content length to the visible length keeps an
	/// empty list from scrolling.
	/// </summary>
	private void ClearItem()
	{
		foreach (DungeonSelectView v in _views)
		{
			if (v != null) Destroy(v.gameObject);
		}

		_views.Clear();
		_scrollableArea.ContentLength = _scrollableArea.VisibleAreaLength;
	}

	private Vector3 GetNextLocalPosition()
	{
		return new Vector3(0, -_views.Count * (_ySize + _yOffset), 0);
	}

	/// <summary>
	/// Resets the response counter so a new entry needs two fresh successes.
	/// </summary>
	public override void Init()
	{
		startResponseCount = 0;
	}

	/// <summary>
	/// Pops this popup with destroy set to true; ExitDontDestroy passes false.
	/// </summary>
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	// 스테이지 선택창으로 나갈 때는 파괴하면 안됨..
	public void ExitDontDestroy()
	{
		PopupUIManager.Shared.ListPop(this, false);
	}

	/// <summary>
	/// Rows refresh only their difficulty labels when the popup becomes active again.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		foreach (DungeonSelectView view in _views)
		{
			view.Refresh();
		}
	}

	/// <summary>시즌 이벤트 챕터 컷씬</summary>
	private void CheckCutscene()
	{
		// For Manacar start chapters, an available and unseen cutscene first disables UI input. A
		// MuInterval.SetUnique callback then re-enables input and forces the cutscene to play. The
		// return skips the Carnival check.
		bool isOnMANACAR = CutsceneData.kMANACAR_START_ONTRIGGER_CHAPTER_IDS.Contains(_chapterDef.ID);
		if (isOnMANACAR)
		{
			if (CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_1.ToString()))
			{
				if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_1.ToString()))
				{
					tk2dUIManager.Instance.InputEnabled = false;

					MuInterval.SetUnique(delegate (int runcount)
					{
						tk2dUIManager.Instance.InputEnabled = true;
						CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_1.ToString(), null, true, false);
					}, 1);
					return;
				}
			}
		}

		// Carnival chapters follow the same steps with their own cutscene.
		bool isOnCARNIVAL = CutsceneData.kCARNIVAL_START_ONTRIGGER_CHAPTER_IDS.Contains(_chapterDef.ID);
		if (isOnCARNIVAL)
		{
			if (CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_1.ToString()))
			{
				if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_1.ToString()))
				{
					tk2dUIManager.Instance.InputEnabled = false;

					MuInterval.SetUnique(delegate (int runcount)
					{
						tk2dUIManager.Instance.InputEnabled = true;

						CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_1.ToString(), null, true, false);
					}, 1);
				}
			}

		}
	}
}
