/*
 * Drives the lobby's top bar: resource counters, level and exp, hearts, buff timers, the VIP badge
 * and the side buttons for timed shops and events. Awake registers the first instance as Shared,
 * shifts widgets by the scaled screen margins, builds the slide tweens from the shifted positions
 * and subscribes SetInfo to PlayerInfo.OnChangedInfo. Start fills the first values, and Update
 * polls the timers every frame to show or hide buttons, open some popups once after the tutorial,
 * and restack the visible buttons. The On* methods choose which resource layers show and then call
 * SetResourceBarLayerPosition to place them. OnDestroy unsubscribes and clears Shared.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using Cutscene.Meta;

public class PlayerInfoBar : MonoBehaviour
{
	/// <summary>
	/// Read every frame in Update: the settings gift mark shows only while this is false,
	/// Config.IsAccountBonus is true and the China open market check fails. Being static, the value
	/// outlives any one bar.
	/// </summary>
	public static bool isLinkRewarded = false;
	/// <summary>
	/// When false, coming back from an application pause does not send the simple player info
	/// request.
	/// </summary>
	public static bool isupdateable = true;

	/// <summary>
	/// Set in Awake only if still null, and set back to null in OnDestroy.
	/// </summary>
	private static PlayerInfoBar _shared = null;
	public static PlayerInfoBar Shared { get { return _shared; } }

	public Transform playerBar;
	public Transform infoBar;
	public Transform resourceBar;
	public Transform btnGroup;
	public Transform btnStage;
	public Transform setting;
	public Transform startBtn;
	public Transform townBtn;
	public Transform rightGroup;
	public MeshRenderer heart;
	
	public tk2dTextMesh txtGold;
	public tk2dTextMesh txtJewel;
	public tk2dTextMesh txtHonor;
	
	public tk2dTextMesh txtHeartCount;
	public tk2dTextMesh txtRemainTime;
	public tk2dTextMesh txtPoint;

	public DynamicText txtNickName;
	public tk2dTextMesh txtLevel;
	
	public tk2dUIProgressBar expProgress;
	public tk2dClippedSprite leaderPortrait;

	public tk2dUIToggleButton googleToggleBtn;

	/// <summary>
	/// Entries may be null; CheckVipState skips null entries in both arrays.
	/// </summary>
	public GameObject[] goVip;
	public tk2dTextMesh[] txtVipLevel;
	public GameObject goVipReward;

	public GameObject hspEventNotice;

	public GameObject btnAttendance;
	public GameObject btnAttendanceEvent;
	/// <summary>
	/// Update stacks the active buttons downward in this array order, starting at
	/// _kSTART_LOCAL_POSY_CASH_SHOPS.
	/// </summary>
	[SerializeField] private GameObject[] _cashShopButtonsOrder;
	public GameObject wikiBtn;
	public GameObject promotionShopBtn;
	public GameObject packageItem;
	public tk2dTextMesh txtPackageItemRemainTime;
	public GameObject goPackageItemCount;
	public tk2dTextMesh txtPackageItemCount;
	public GameObject mineSaleEventBtn;
	public tk2dTextMesh txtMineSaleEventRemainTime;
	public GameObject eventItemShopBtn;
	public tk2dSpriteFromTexture[] sprEventItemShopBtn;
	
	public GameObject heartRemainTime;
	public GameObject PvPTicket;
	public GameObject DungeonTicket;
	public GameObject HeartLayer;
	public GameObject HonorLayer;
	public GameObject IronLayer;
	public GameObject SoulLayer;
	public GameObject HammerLayer;
	public GameObject CrystalLayer;
	public GameObject MapLayer;
	public GameObject PointLayer;
	public GameObject shopEvent;
	public GameObject ExpbuffTimer;
	public GameObject sprSettingGift;

	public Transform GoldTrans;
	public Transform JewelTrans;
	public Transform IronTrans;
	public Transform BuffCounter;
	public tk2dSprite BuffImage;
	public tk2dTextMesh BuffCount;
	[SerializeField] private GameObject _pointBuff;
	[SerializeField] private tk2dTextMesh _txtPointBuff;
	[SerializeField] private GameObject _macroPenalty;
	[SerializeField] private tk2dTextMesh _txtMacroPenalty;
	/// <summary>
	/// Update stacks the active timers in this array order, and getBuffItemTimerCount counts the
	/// active ones.
	/// </summary>
	[SerializeField] private GameObject[] _buffItemTimersOrder;

	/// <summary>
	/// Counts active timers; a null array gives 0, but each element must be non-null because
	/// activeSelf is read on every entry.
	/// </summary>
	public int getBuffItemTimerCount()
	{
		if (_buffItemTimersOrder == null)
		{
			return 0;
		}
		int count = 0;
		foreach (GameObject buffItemTimer in _buffItemTimersOrder)
		{
			count += buffItemTimer.activeSelf ? 1 : 0;
		}
		return count;
	}
	
	/// <summary>
	/// Set once in Awake to the setting widget's local X plus 320, with Y and Z at 0. For example,
	/// a local X of -400 gives (-80, 0, 0).
	/// </summary>
	private Vector3 endPos;
	public Vector3 EndPos
	{
		get { return endPos; }
	}

	public tk2dTextMesh explefttime;

	public enum BtnGroupStatus
	{
		Popup,
		Town,
		Stage,
	}
	
	/// <summary>
	/// Both fields start at Town, so the first assignment is treated as a move away from Town.
	/// </summary>
	private BtnGroupStatus prevEnableDirectBtnGroup = BtnGroupStatus.Town;
	private BtnGroupStatus enableDirectBtnGroup = BtnGroupStatus.Town;
	public BtnGroupStatus EnableDirectBtnGroup
	{
		get
		{
			return enableDirectBtnGroup;
		}
		// Stores the old state before assigning, then picks tweens by the (old, new) pair.
		// Play(true) runs a tween toward its 'to' point, which Awake set 175 units lower (125
		// units left for setting), and Play(false) runs it back to 'from'. Assigning the same
		// state again plays no tween; Town to Town still runs CheckTutoFocus.
		set
		{
			prevEnableDirectBtnGroup = enableDirectBtnGroup;
			enableDirectBtnGroup = value;
			
			switch (enableDirectBtnGroup)
			{
				case BtnGroupStatus.Popup:
				{
					if (prevEnableDirectBtnGroup == BtnGroupStatus.Town)
					{
						btnGroup.GetComponent<TweenPosition>().Play(true);
						setting.GetComponent<TweenPosition>().Play(true);
						startBtn.GetComponent<TweenPosition>().Play(true);
					}
					else if (prevEnableDirectBtnGroup == BtnGroupStatus.Stage)
					{
						btnStage.GetComponent<TweenPosition>().Play(true);
						setting.GetComponent<TweenPosition>().Play(true);
						townBtn.GetComponent<TweenPosition>().Play(true);
					}
					// The start guide is hidden whenever the state becomes Popup or Stage; only
					// the Town branch can turn it back on.
					SimpleTargetFinder.GetTarget("GameStart_Guide").SetActive(false);
				}
				break;
				case BtnGroupStatus.Town:
				{
					if (prevEnableDirectBtnGroup == BtnGroupStatus.Popup)
					{
						btnGroup.GetComponent<TweenPosition>().Play(false);
						setting.GetComponent<TweenPosition>().Play(false);
						startBtn.GetComponent<TweenPosition>().Play(false);
					}
					else if (prevEnableDirectBtnGroup == BtnGroupStatus.Stage)
					{
						btnGroup.GetComponent<TweenPosition>().Play(false);
						btnStage.GetComponent<TweenPosition>().Play(true);
						startBtn.GetComponent<TweenPosition>().Play(false);
						townBtn.GetComponent<TweenPosition>().Play(true);
					}
					// 튜토리얼 확인후 포커스
					CheckTutoFocus();
				}
				break;
				case BtnGroupStatus.Stage:
				{
					if (prevEnableDirectBtnGroup == BtnGroupStatus.Popup)
					{
						btnStage.GetComponent<TweenPosition>().Play(false);
						setting.GetComponent<TweenPosition>().Play(false);
						townBtn.GetComponent<TweenPosition>().Play(false);
					}
					else if (prevEnableDirectBtnGroup == BtnGroupStatus.Town)
					{
						btnGroup.GetComponent<TweenPosition>().Play(true);
						btnStage.GetComponent<TweenPosition>().Play(false);
						startBtn.GetComponent<TweenPosition>().Play(true);
						townBtn.GetComponent<TweenPosition>().Play(false);
					}
					SimpleTargetFinder.GetTarget("GameStart_Guide").SetActive(false);
				}
				break;
			}
		}
	}


	/// <summary>
	/// Shows the start guide only when no cutscene is running, TUTO_SHOP is recorded and
	/// TUTO_FRIEND is not yet recorded.
	/// </summary>
	private void CheckTutoFocus()
	{
		if (string.IsNullOrEmpty(Cutscene.Meta.Methods.CurrentCutSceneID) &&
		   PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SHOP.ToString()) &&
		   !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRIEND.ToString()))
		{
			SimpleTargetFinder.GetTarget("GameStart_Guide").SetActive(true);
		}
	}


	/// <summary>
	/// Top Y and gap for the two button stacks built in Update: cash shop buttons grow down from
	/// -83 and buff timers from 107, each with a 3 unit gap.
	/// </summary>
	private float _kSTART_LOCAL_POSY_CASH_SHOPS = -83f;
	private float _kMARGIN_AXIS_Y_CASH_SHOPS = 3f;
	private float _kSTART_LOCAL_POSY_BUFF_ITEMS = 107;
	private float _kMARGIN_AXIS_Y_BUFF_ITEMS = 3f;
	
	void Awake()
	{
		// A second instance never replaces the first as Shared.
		if (_shared == null)
		{
			_shared = this;
		}

		SetExpBuff();
		
		// Screen margins scaled by the screen ratio; every offset below uses these two values.
		var margin_x = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		var margin_y = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;

		if (LSHSPController.Shared.IsServiceProperties && Config.IsInAppEventButtonAOS)
		{
			hspEventNotice.SetActive(true);
		}
		else
		{
			hspEventNotice.SetActive(false);
		}

		// Widgets are shifted by the scaled margin: setting, infoBar, btnGroup and townBtn by
		// negative X, the remaining bars and buttons by positive X.
		playerBar.AddLocalY(margin_y);

		setting.AddLocalX(-margin_x);
		resourceBar.AddLocalX(margin_x);
		infoBar.AddLocalX(-margin_x);

		hspEventNotice.transform.AddLocalX(margin_x);

		btnAttendance.transform.AddLocalX(margin_x);
		btnAttendanceEvent.transform.AddLocalX(margin_x);
		packageItem.transform.AddLocalX(margin_x);
		mineSaleEventBtn.transform.AddLocalX(margin_x);
		rightGroup.AddLocalX(margin_x);
		
		if (wikiBtn != null)
		{
			wikiBtn.SetActive(PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNJP));
		}

		promotionShopBtn.transform.AddLocalX(margin_x);
		eventItemShopBtn.transform.AddLocalX(margin_x);
		// The event shop sprites stay hidden until Co_GetImageEventShop has put the cached texture
		// on them.
		for (var i = 0; i < sprEventItemShopBtn.Length; i++)
		{
			sprEventItemShopBtn[i].renderer.enabled = false;
		}
		// Started by name so the locale-resolved icon URL can be passed as the single argument;
		// the coroutine waits until the texture cache holds that file.
		StartCoroutine("Co_GetImageEventShop", DynamicTextLocaleDefinition.GetCurrentLocaleText(EventItemShopManager.Shared.CurrEventItemInfo.LobbyIconURLDynamicTextID));
		
		btnGroup.AddLocalX(-margin_x);
		// The button groups move down by twice the Y margin.
		btnGroup.AddLocalY(-margin_y * 2.0f);
		
		btnStage.AddLocalX(margin_x);
		btnStage.AddLocalY(-margin_y * 2.0f);
		
		// The tween endpoints must be read after the margin shifts above, because 'from' is taken
		// from the current local position.
		TweenPosition group = btnGroup.GetComponent<TweenPosition>();
		TweenPosition stage = btnStage.GetComponent<TweenPosition>();
		TweenPosition sett = setting.GetComponent<TweenPosition>();

		group.from = btnGroup.localPosition;
		group.to = group.from;
		// For example, a group at local Y -300 tweens between -300 and -475.
		group.to.y += -175.0f;
		group.delay = 0.01f;

		stage.from = btnStage.localPosition;
		stage.to = stage.from;
		stage.to.y += -175.0f;
		stage.delay = 0.01f;
		// The stage group is played forward at once so it starts slid away, which matches the
		// initial Town state.
		stage.PlayForward();
		

		sett.from = setting.localPosition;
		sett.to = sett.from;
		// The setting widget slides 125 units left when played forward.
		sett.to.x += -125.0f;
		sett.delay = 0.01f;
		
		startBtn.AddLocalX(margin_x);
		startBtn.AddLocalY(-margin_y * 2.0f);

		townBtn.AddLocalX(-margin_x);
		townBtn.AddLocalY(-margin_y * 2.0f);
		
		TweenPosition start = startBtn.GetComponent<TweenPosition>();
		start.from = startBtn.localPosition;
		start.to = startBtn.localPosition;
		start.to.y -= 175.0f;
		start.delay = 0.01f;

		TweenPosition ToTown = townBtn.GetComponent<TweenPosition>();
		ToTown.from = townBtn.localPosition;
		ToTown.to = townBtn.localPosition;
		ToTown.to.y -= 175.0f;
		ToTown.delay = 0.01f;
		// The town button is also played forward at once, matching the Town start state.
		ToTown.PlayForward();
		
		endPos = new Vector3(setting.localPosition.x + 320, 0.0f, 0.0f);	

		// event
		PlayerInfo.Shared.OnChangedInfo += SetInfo;
        shopEvent.SetActive(GlobalSettingData.Shared.IsShopEventMark_lobby);
	}

	void Start()
	{
		// Start runs after Awake, so these first values come after the subscription; OnHeart picks
		// the default resource layout.
		SetInfo();
		SetLeader();
		OnHeart();
	}

	void OnApplicationPause(bool pause)
	{
		// Only a resume (pause == false) asks the server for fresh player info.
		if (!pause)
		{
			if (isupdateable)
			{
				UpdateSimplePlayerInfo();
			}
		}
	}

	void OnDestroy()
	{
		// The portrait component is destroyed immediately and the reference cleared before the
		// event unsubscription and singleton reset.
		DestroyImmediate(leaderPortrait);
		leaderPortrait = null;
		
		PlayerInfo.Shared.OnChangedInfo -= SetInfo;
		_shared = null;
	}

	void Update()
	{
		// In CBT mode the game over help, shop, event and package logic is skipped, but the buff
		// timers and counters below still refresh.
		if (!GlobalSettingData.Shared.IsCBT)
		{
			// isOpened is set true after one pass whether or not a popup opened, so the counter
			// check runs again only after something resets it.
			if (GameoverHelpUI.isOpened == false)
			{
				int count = PlayerPrefs.GetInt("GAME_OVER_HELP", 0);

				// When the stored game over count reaches GameOverCount, the counter goes back to
				// 0 and the help popup opens only if CheckLinkFlag returns a non-null array.
				if (count >= GlobalSettingData.Shared.GameOverCount)
				{
					PlayerPrefs.SetInt("GAME_OVER_HELP", 0);

					bool[] Linked = GameoverHelpUI.CheckLinkFlag();

					if (Linked != null)
					{
						GameObject go = PopupUIManager.Shared.CreatePopup(PopupType.GameoverHelpUI, false).gameObject;
						go.GetComponent<GameoverHelpUI>().SetData(Linked);
					}
				}

				GameoverHelpUI.isOpened = true;
			}
			
			// Visible only inside the event's UTC window and at or above its required level.
			eventItemShopBtn.SetActive(EventItemShopManager.Shared.CheckIsValidNowByUTCTime(DateTime.UtcNow) && PlayerInfo.Shared.Level >= EventItemShopManager.Shared.CurrEventItemInfo.RequiredLevel);
			if (eventItemShopBtn.activeSelf)
			{
				// Opens the event shop once per run through a static flag, and only after the
				// tutorial is finished.
				if (!EventItemShopManager.OpenedOnce && LobbyUIManager.Shared.IsTutorialFinished)
				{
					BtnEventItemShop();
					EventItemShopManager.OpenedOnce = true;
				}
			}
			
			btnAttendanceEvent.SetActive(AttendanceEventManager.Shared.CheckIsValidNowByUTCTime(DateTime.UtcNow));

			// The package button has two timers, custom and starter. The custom timer sets the
			// label first; a starter timer forces the button on and takes over the label only when
			// it is shorter. For example, custom 7200 s and starter 3600 s show 01:00:00 and a
			// badge of 2.
			double customRemainTimeSec = PackageCashItemHistory.CustomRemainTimeSec;
			packageItem.SetActive(customRemainTimeSec > 0);
			if (customRemainTimeSec > 0)
			{
				if (!PackageCashItemHistory.OpenedCustomOnce)
				{
					if (LobbyUIManager.Shared.IsTutorialFinished)
					{
						CheckPackageItem(false, true);
						PackageCashItemHistory.OpenedCustomOnce = true;
						// Preloads the custom package texture the first time the custom offer is
						// shown.
						TextureCache.Inst.LoadData(TextureCache.ECACHE_TYPE.CustomPackage);
					}
				}
				TimeSpan remain_time = TimeSpan.FromSeconds(customRemainTimeSec);
				// TimeSpan.Hours leaves out whole days, so 90000 s shows as 01:00:00.
				txtPackageItemRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remain_time.Hours, remain_time.Minutes, remain_time.Seconds);
			}

			double remainTimeSec = PackageCashItemHistory.RemainTimeSec;
			if (remainTimeSec > 0)
			{
				packageItem.SetActive(true);

				if (customRemainTimeSec > 0)
				{
					goPackageItemCount.SetActive(true);
					// A badge count of 2 appears only while both the starter and custom offers are
					// live.
					txtPackageItemCount.text = 2.ToString();
				}
				else
				{
					goPackageItemCount.SetActive(false);
				}

				if (!PackageCashItemHistory.OpenedOnce)
				{
					if (LobbyUIManager.Shared.IsTutorialFinished)
					{
						// Opens only the starter popup here; the custom one was opened above with
						// (false, true).
						CheckPackageItem(true, false);
						PackageCashItemHistory.OpenedOnce = true;
					}
				}

				if (customRemainTimeSec > 0)
				{
					if (remainTimeSec < customRemainTimeSec)
					{
						TimeSpan remain_time = TimeSpan.FromSeconds(remainTimeSec);
						txtPackageItemRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remain_time.Hours, remain_time.Minutes, remain_time.Seconds);
					}
				}
				else
				{
					TimeSpan remain_time = TimeSpan.FromSeconds(remainTimeSec);
					txtPackageItemRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remain_time.Hours, remain_time.Minutes, remain_time.Seconds);
				}
			}
			else
			{
				goPackageItemCount.SetActive(false);
			}

			// Requests the player package once per run, after the tutorial and from level 5.
			if (!PackageCashItemHistory.OpenedPointOnce)
			{
				if (LobbyUIManager.Shared.IsTutorialFinished)
				{
					if (PlayerInfo.Shared.Level >= 5)
					{
						NetCommunicator.NewRequest("get_player_package", NetHelper.PlayerIdParam, "PlayerPackage").Call(false);
						PackageCashItemHistory.OpenedPointOnce = true;
					}
				}
			}
			
			double remainTimeSecMine = MineSaleEventData.RemainTimeSec;
			// The mine sale button is hidden while Ismonthly is true, even during the event
			// window.
			mineSaleEventBtn.SetActive(remainTimeSecMine > 0 && Googlepriceinfo.Ismonthly == false);
			if (remainTimeSecMine > 0 && Googlepriceinfo.Ismonthly == false)
			{
				if (!MineSaleEventUI.OpenedOnce)
				{
					if (LobbyUIManager.Shared.IsTutorialFinished)
					{
						BtnMineSaleEvent();
						MineSaleEventUI.OpenedOnce = true;
					}
				}

				TimeSpan remainTime = TimeSpan.FromSeconds(remainTimeSecMine);
				txtMineSaleEventRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
			}
			
			promotionShopBtn.SetActive(PromotionShopManager.Shared.CheckIsValidNowByUTCTime(DateTime.UtcNow) && PlayerInfo.Shared.Level >= PromotionShopManager.Shared.UserLevelLimit);
			if (promotionShopBtn.activeSelf)
			{
				if (!PromotionShopManager.OpenedOnce && LobbyUIManager.Shared.IsTutorialFinished)
				{
					BtnPromotionShop();
					PromotionShopManager.OpenedOnce = true;
				}
			}

			// Each active button is placed so its top edge sits at currLocalY, using half its
			// collider height. For example, a 40-unit button gets center Y -103, and the next top
			// is -83 - 43 = -126.
			var currLocalY = _kSTART_LOCAL_POSY_CASH_SHOPS;
			for (var i = 0; i < _cashShopButtonsOrder.Length; i++)
			{
				if (_cashShopButtonsOrder[i].activeSelf)
				{
					_cashShopButtonsOrder[i].SetLocalY(currLocalY - _cashShopButtonsOrder[i].collider.bounds.extents.y);
					currLocalY -= (_cashShopButtonsOrder[i].collider.bounds.size.y + _kMARGIN_AXIS_Y_CASH_SHOPS);
				}
			}
		}

		// The first two visible timers stack down a column at X 0. Each later visible one moves to
		// X 200 and takes the local Y of the array element just before it.
		var currLocalY2 = _kSTART_LOCAL_POSY_BUFF_ITEMS;
		var visibleCount = 0;
		for (var i = 0; i < _buffItemTimersOrder.Length; i++)
		{
			if (_buffItemTimersOrder[i].activeSelf)
			{
				if (visibleCount < 2)
				{
					_buffItemTimersOrder[i].SetLocalX(0);
					_buffItemTimersOrder[i].SetLocalY(currLocalY2 - _buffItemTimersOrder[i].collider.bounds.extents.y);
					currLocalY2 -= (_buffItemTimersOrder[i].collider.bounds.size.y + _kMARGIN_AXIS_Y_BUFF_ITEMS);
				}
				else
				{
					_buffItemTimersOrder[i].SetLocalX(200);
					_buffItemTimersOrder[i].SetLocalY(_buffItemTimersOrder[i - 1].LocalY());
				}

				visibleCount++;
			}
		}

		// SetMacroPenalty must run after SetPointBuff, SetExp and SetBuff, because it hides their
		// widgets and they would show them again within the same frame otherwise.
		SetPointBuff();
		SetExp();
		SetBuff();
		SetMacroPenalty();
		SetHeart();

		if (PELNOLIOCustom.IsChinaOpenMarket())
		{
			sprSettingGift.SetActive(false);
		}
		else
		{
			sprSettingGift.SetActive(!isLinkRewarded && Config.IsAccountBonus);
		}
	}

	/// <summary>
	/// On a successful response, refreshes LocalNewController; on failure nothing happens.
	/// </summary>
	void HandleResponse_Request(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			LocalNewController.Shared.Refresh();
		}
	}

	public void UpdateSimplePlayerInfo()
	{
		// Sends the request without waiting, and names RefreshInfo as the response handler.
		NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "RefreshInfo").Call(false);
	}
	
	public void SetLeader()
	{
		// Switches the portrait to the face collection first, if it is not already using it, so
		// that the face texture set next can be applied.
		if (!leaderPortrait.UsesSpriteCollection(ResourceManager.Shared.AllFaceCollection))
		{
			leaderPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, 0);
		}

		leaderPortrait.SetSprite(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID).GetUnitFaceTexture());
	}
	
	/// <summary>
	/// Handler for PlayerInfo.OnChangedInfo, and also called from Start. A null or empty nickname
	/// becomes an empty string.
	/// </summary>
	public void SetInfo()
	{
		txtGold.text = PlayerInfo.Shared.Golds.ToString();
		txtJewel.text = PlayerInfo.Shared.Jewels.ToString();
		txtHonor.text = PlayerInfo.Shared.Honor.ToString();
		txtNickName.Text = !string.IsNullOrEmpty(PlayerInfo.Shared.NickName) ? PlayerInfo.Shared.NickName : string.Empty;
		txtLevel.text = string.Format("LV{0}", PlayerInfo.Shared.Level);
		expProgress.Value = PlayerInfo.Shared.ExpPercent;
		_pointBuff.SetActive(PlayerInfo.Shared.PointBuffRemainTime().TotalSeconds > 0);

		SetExp();
		SetHeart();
		SetBuff();
		CheckVipState();
	}
	
	/// <summary>
	/// Moves the resource bar in front (local Z -10) or behind (4700); the float overload sets
	/// world Z directly.
	/// </summary>
	public void SetFront(bool is_front)
	{
		resourceBar.SetLocalZ(is_front ? -10f : 4700);
	}

	public void SetFront(float z)
	{
		resourceBar.position = new Vector3(resourceBar.position.x, resourceBar.position.y, z);
	}
	
	/// <summary>
	/// Hidden when no time remains. With a day or more left it shows days, hours and minutes,
	/// otherwise hours, minutes and seconds: 1d 3h 20m passes 1, 3, 20 and 2h 5m 9s passes 2, 5, 9.
	/// </summary>
	public void SetPointBuff()
	{
		TimeSpan remainTime = PlayerInfo.Shared.PointBuffRemainTime();
		_pointBuff.SetActive(remainTime.TotalSeconds > 0);
		if (!_pointBuff.activeSelf) return;
		if(remainTime.Days > 0)
			_txtPointBuff.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME"), remainTime.Days, remainTime.Hours, remainTime.Minutes);
		else
			_txtPointBuff.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME_2"), remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
	}
	
	/// <summary>
	/// While the penalty runs, the point buff, exp buff and buff counter are hidden. The label
	/// folds hours into minutes, so 1h 5m 30s shows 65:30; days are not included.
	/// </summary>
	public void SetMacroPenalty()
	{
		TimeSpan remainTime = PlayerInfo.Shared.MacroPenaltyRemainTime();
		_macroPenalty.SetActive(remainTime.TotalSeconds > 0);
		if (!_macroPenalty.activeSelf) return;

		_pointBuff.SetActive(false);
		ExpbuffTimer.SetActive(false);
		BuffCounter.gameObject.SetActive(false);
		
		_txtMacroPenalty.text = string.Format("{0:00}:{1:00}", remainTime.Hours * 60 + remainTime.Minutes, remainTime.Seconds);
	}

	/// <summary>
	/// Same display rule as SetPointBuff, but for the exp buff seconds from PlayerInfo.
	/// </summary>
	public void SetExp()
	{
		TimeSpan remainTime = TimeSpan.FromSeconds(PlayerInfo.Shared.ExpBUffRemainTime_secs);
		ExpbuffTimer.SetActive(remainTime.TotalSeconds > 0);
		if (!ExpbuffTimer.activeSelf) return;
		if (remainTime.Days > 0)
			explefttime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME"), remainTime.Days, remainTime.Hours, remainTime.Minutes);
		else
			explefttime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME_2"), remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
	}

	/// <summary>
	/// The countdown shows only while hearts are below the maximum. For example, RemainTimeSec 125
	/// gives 02:05.
	/// </summary>
	public void SetHeart()
	{
		txtHeartCount.text = string.Format("{0}/{1}", PlayerInfo.Shared.HeartsCount, PlayerInfo.Shared.HeartsMax);

		if (PlayerInfo.Shared.HeartsCount >= PlayerInfo.Shared.HeartsMax)
		{
			heartRemainTime.SetActive(false);
		}
		else
		{
			heartRemainTime.SetActive(true);
			int Min = Mathf.FloorToInt(PlayerInfo.Shared.RemainTimeSec / 60);
			int Sec = Mathf.FloorToInt(PlayerInfo.Shared.RemainTimeSec % 60);
			txtRemainTime.text = string.Format("{0:00}:{1:00}", Min, Sec);
		}
	}

	/// <summary>
	/// Hidden when the count is 0. An empty key leaves the old count text and image in place.
	/// </summary>
	public void SetBuff()
	{
		int count = PlayerInfo.Shared.BuffCount;
		string key = PlayerInfo.Shared.BuffKey;

		BuffCounter.gameObject.SetActive(count > 0);
		if (!BuffCounter.gameObject.activeSelf) return;
		if (key == string.Empty) return;

		BuffCount.text = count.ToString();
		AbilityBuffDefinition buffdefinition = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>(key);
		BuffImage.SetSprite(buffdefinition.BuffImage);
	}

	public void PartyAnim(bool isOn)
	{
	}
	
	public void FinishMove()
	{
	}

	/// <summary>
	/// Refreshes the shop categories first; the callback closes all popups and opens the shop on
	/// the gold tab.
	/// </summary>
	public void OpenShop_Gold()
	{
		ShopCategoryDefinition.Refresh(delegate ()
		{
			PopupUIManager.Shared.AllExitPopup();

			AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

			ShopUIManager shopUI = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
			shopUI.ChangeTab(Category.SHOP_CAT_GOLD);

			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Gold, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
		});
	}
	/// <summary>
	/// Other popups are closed unless the top one is Unknown, the shop or one of the listed confirm
	/// dialogs, so the shop can open over those. In CBT mode an error popup appears and no shop
	/// opens.
	/// </summary>
	public void OpenShop_Jewel()
	{
		PopupType topPopupType = PopupUIManager.Shared.GetTopActivePopupType();
		if
		(
			topPopupType != PopupType.Unknown                 &&
			topPopupType != PopupType.Shop                    &&
			topPopupType != PopupType.UnitUpgradeConfirmUI    &&
			topPopupType != PopupType.UnitGachaConfirmUI      &&
			topPopupType != PopupType.WeaponGachaGetConfirmUI &&
			topPopupType != PopupType.ConseqMaxLimitUI
		)
		{
			PopupUIManager.Shared.AllExitPopup();
		}

		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

		if (!GlobalSettingData.Shared.IsCBT)
		{
			ShopCategoryDefinition.Refresh(delegate ()
			{
				ShopUIManager shopUI = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
				shopUI.ChangeTab(Category.SHOP_CAT_JEWEL);
				EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Jewel, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
			});
		}
		else
		{
			ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None
			);
		}
	}
	/// <summary>
	/// On OK, full hearts show an error; otherwise the local jewel check must pass before
	/// refill_heart is sent, with HandleResponse on the reply. The popup exits on every result.
	/// </summary>
	public void OpenShop_Heart()
	{
		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Meat, EventAnalysisManager.EPARAM_TYPE.DirectMenu);

		ShopConfirmUI shopUI = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();

		shopUI.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
		
		shopUI.spriteCostType.SetSprite("ui_icon_crystal_01");
		shopUI.spriteItem.SetSprite("ui_item_heart_d");
		shopUI.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);
		shopUI.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
		shopUI.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
		shopUI.SetCostStyle(GoodsType.JEWEL);
		shopUI.OnClose += delegate(Popup p, PopupResult result)
		{
			switch (result)
			{
				case PopupResult.CANCEL:
					break;
				case PopupResult.OK:
				{
					if (PlayerInfo.Shared.HeartsCount >= PlayerInfo.Shared.HeartsMax)
					{
						ServerError.CreateErrorPopup
						(
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_TITLE"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_DESC"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
							TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
							SimpleMessageBoxPopup.Style.CONFIRM,
							ServerError.ErrorHandler.None,
							ServerError.ErrorHandler.None
						);
					}
					else if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.RefillCost))
					{
						Hashtable param = NetHelper.PlayerIdParam;
						NetCommunicator.NewRequest("refill_heart", param, "RefillHeart", null, HandleResponse).Call(true);

						PlayerDataTracker.Shared.UpdatePlayerTrackingList(
							new PlayerTrackingType[] {
								PlayerTrackingType.USER_ATTAINMENT,
								PlayerTrackingType.USER_BUY_TIME,
								PlayerTrackingType.USE_RESOURCES
							}
						);
					}
				}
					break;
			}
			p.Exit();
		};

		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
	}

	/// <summary>
	/// The DungeonKeyPurchase2 flag picks the popup variant; the older variant is created and then
	/// deactivated right away.
	/// </summary>
	public void tk2dEvent_BuyDungeonKey()
	{
		if (GlobalSettingData.Shared.DungeonKeyPurchase2)
		{
			PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase2, true);
		}
		else
		{
			PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase, true).SetActive(false);
		}

		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
	}

	/// <summary>
	/// Reply handler for refill_heart: on success it shows the done message with HeartsMax; on
	/// failure nothing is shown.
	/// </summary>
	void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE"),
				string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"), PlayerInfo.Shared.HeartsMax),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None
			);
		}
	}

	/// <summary>
	/// The Open* helpers below play the resource button sound and open the matching earn-help
	/// popup.
	/// </summary>
	public void OpenWeaponCrystal()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.WeaponCrystalEarnHelpUI, false);
	}
	
	public void OpenWeaponIron()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.WeaponIronEarnHelpUI, false);
	}

	public void OpenHonor()
	{
		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Honor, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.HonorEarnHelpUI, false);
	}

	public void OpenWeaponHammer()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.WeaponResetEarnHelpUI, false);
	}

	public void OpenMap()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.MapEarnHelpUI, false);
	}
	
	public void OpenPoint()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
		PopupUIManager.Shared.CreatePopup(PopupType.PointEarnHelpUI, false);
	}


	/// <summary>
	/// Weapon layout: iron and crystal show; point replaces jewel when isPointWeaponOpen is set.
	/// </summary>
	public void OnWeapon()
	{
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		HeartLayer.SetActive(false);
		HonorLayer.SetActive(false);
		SoulLayer.SetActive(false);
		IronLayer.SetActive(true);
		MapLayer.SetActive(false);
		CrystalLayer.SetActive(true);
		HammerLayer.SetActive(false);

		if (GlobalSettingData.Shared.isPointWeaponOpen)
		{
			JewelTrans.gameObject.SetActive(false);
			PointLayer.SetActive(true);
		}
		else
		{
			JewelTrans.gameObject.SetActive(true);
			PointLayer.SetActive(false);
		}

		SetResourceBarLayerPosition(ResourceBarPosType.Weapon);
	}
	
	public void OnWeaponRing()
	{
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		HeartLayer.SetActive(false);
		HonorLayer.SetActive(false);
		SoulLayer.SetActive(false);
		IronLayer.SetActive(true);
		MapLayer.SetActive(false);
		CrystalLayer.SetActive(false);
		HammerLayer.SetActive(false);

		if (GlobalSettingData.Shared.isPointWeaponOpen)
		{
			JewelTrans.gameObject.SetActive(false);
			PointLayer.SetActive(true);
		}
		else
		{
			JewelTrans.gameObject.SetActive(true);
			PointLayer.SetActive(false);
		}

		SetResourceBarLayerPosition(ResourceBarPosType.Weapon);
	}

	/// <summary>
	/// Convert layout shows hammer instead of crystal and keeps jewel on; point follows
	/// isPointWeaponOpen.
	/// </summary>
	public void OnWeaponConvert()
	{
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		HeartLayer.SetActive(false);
		HonorLayer.SetActive(false);
		SoulLayer.SetActive(false);
		IronLayer.SetActive(true);
		MapLayer.SetActive(false);
		if (GlobalSettingData.Shared.isPointWeaponOpen)
		{
			PointLayer.SetActive(true);
		}
		else
		{
			PointLayer.SetActive(false);
		}
		
		CrystalLayer.SetActive(false);
		HammerLayer.SetActive(true);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.WeaponConvert);
	}
	
	/// <summary>
	/// Crystal and hammer layers are not set here, so they keep whatever an earlier On* call left.
	/// </summary>
	public void OnPvP()
	{
		IronLayer.SetActive(false);
		SoulLayer.SetActive(false);
		HeartLayer.SetActive(false);
		DungeonTicket.SetActive(false);
		HonorLayer.SetActive(true);
		PvPTicket.SetActive(true);
		MapLayer.SetActive(false);
		PointLayer.SetActive(false);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Normal);
	}
	
	public void OnHeart()
	{
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		SoulLayer.SetActive(false);
		IronLayer.SetActive(false);
		HeartLayer.SetActive(true);
		HonorLayer.SetActive(true);
		MapLayer.SetActive(false);
		PointLayer.SetActive(false);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Normal);
	}

	public void OnDungeon()
	{
		IronLayer.SetActive(false);
		HeartLayer.SetActive(false);
		PvPTicket.SetActive(false);
		SoulLayer.SetActive(false);
		DungeonTicket.SetActive(true);
		HonorLayer.SetActive(true);
		MapLayer.SetActive(false);
		PointLayer.SetActive(false);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Normal);
	}

	/// <summary>
	/// Shows iron and crystal and uses the Weapon positions.
	/// </summary>
	public void OnSoul()
	{
		IronLayer.SetActive(true);
		HeartLayer.SetActive(false);
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		SoulLayer.SetActive(false);
		HonorLayer.SetActive(false);
		MapLayer.SetActive(false);
		PointLayer.SetActive(false);

		CrystalLayer.SetActive(true);
		HammerLayer.SetActive(false);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Weapon);
	}
	
	public void OnSecretDungeon()
	{
		IronLayer.SetActive(false);
		HeartLayer.SetActive(false);
		PvPTicket.SetActive(false);
		SoulLayer.SetActive(false);
		DungeonTicket.SetActive(false);
		HonorLayer.SetActive(false);
		MapLayer.SetActive(true);
		PointLayer.SetActive(false);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Normal);
	}
	
	public void OnPoint()
	{
		PvPTicket.SetActive(false);
		DungeonTicket.SetActive(false);
		SoulLayer.SetActive(false);
		IronLayer.SetActive(false);
		HeartLayer.SetActive(true);
		HonorLayer.SetActive(true);
		MapLayer.SetActive(false);
		PointLayer.SetActive(true);
		JewelTrans.gameObject.SetActive(true);

		SetResourceBarLayerPosition(ResourceBarPosType.Normal);
	}

	public enum ResourceBarPosType
	{
		Normal,
		Weapon,
		WeaponConvert,
		SecretDungeon
	};


	/// <summary>
	/// Sets fixed local X positions for each resource widget by layout type; the values in each
	/// case are used as they stand.
	/// </summary>
	void SetResourceBarLayerPosition(ResourceBarPosType type)
	{
		switch (type)
		{
			case ResourceBarPosType.Normal:
			{
				IronTrans.SetLocalX(782f);
				GoldTrans.SetLocalX(24f);
				JewelTrans.SetLocalX(-147f);
				HeartLayer.transform.SetLocalX(222f);
				PointLayer.transform.SetLocalX(-492f);
			}
			break;
			
			case ResourceBarPosType.Weapon:
			{
				IronTrans.SetLocalX(413f);
				GoldTrans.SetLocalX(201f);
				JewelTrans.SetLocalX(30f);
				HeartLayer.transform.SetLocalX(222f);
				PointLayer.transform.SetLocalX(30f);
			}
			break;
			
			case ResourceBarPosType.WeaponConvert:
			{
				IronTrans.SetLocalX(413f);
				GoldTrans.SetLocalX(201f);
				JewelTrans.SetLocalX(30f);
				HeartLayer.transform.SetLocalX(222f);
				PointLayer.transform.SetLocalX(-492f);
			}
			break;
			
			case ResourceBarPosType.SecretDungeon:
			{
				IronTrans.SetLocalX(782f);
				GoldTrans.SetLocalX(-153f);
				JewelTrans.SetLocalX(-324f);
				HeartLayer.transform.SetLocalX(45f);
				PointLayer.transform.SetLocalX(-492f);
			}
			break;
		}
	}

	void BtnUserInfo()
	{
		AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

		GameObject go = PopupUIManager.Shared.CreatePopup(PopupType.UserInfoUI, false).gameObject;
		UserInfoUIManager User_Info_UI = go.GetComponent<UserInfoUIManager>();
	}

	void BtnHspEventNotice()
	{
		if (LSHSPController.Shared.IsServiceProperties)
		{
			var uri = HSPUiFactory.GetUiUri("supports.toast.event");
			uri.SetParameter("_topbarShow", "false");
			HSPUiLauncher.GetInstance().Launch(uri);
		}
	}

	/// <summary>
	/// If the attendance type is unknown or a check is due, the server is asked first and the popup
	/// opens in the callback; otherwise the popup opens at once.
	/// </summary>
	void BtnAttendance()
	{
		if (AttendanceManager.Shared.Type == AttendanceManager.TYPE.UNKNOWN || AttendanceManager.Shared.IsTimeToCheck())
		{
			AttendanceManager.Shared.NetRequest_CheckAttendance
			(delegate ()
				{
					AttendanceManager.Shared.OpenPopupUI();
				}
			);
		}
		else
		{
			AttendanceManager.Shared.OpenPopupUI();
		}
	}

	/// <summary>
	/// Same flow as BtnAttendance, gated by InitAttendance and IsTimeToCheck of the event manager.
	/// </summary>
	void BtnAttendanceEvent()
	{
		if (!AttendanceEventManager.Shared.InitAttendance ||AttendanceEventManager.Shared.IsTimeToCheck())
		{
			AttendanceEventManager.Shared.NetRequest_CheckAttendanceEvent
			(delegate ()
				{
					AttendanceEventManager.Shared.OpenPopupUI();
				}
			);
		}
		else
		{
			AttendanceEventManager.Shared.OpenPopupUI();
		}
	}
	
	public void BtnPackageItem()
	{
		CheckPackageItem(true, true);
	}

	/// <summary>
	/// The starter offer wins when it is asked for and live; the custom offer is then passed as
	/// NextPackageCashItemData. PrefabName must match a PopupType member name, or Enum.Parse
	/// throws.
	/// </summary>
	public void CheckPackageItem(bool checkStarter, bool checkCustom)
	{
		if (checkStarter && PackageCashItemHistory.RemainTimeSec > 0)
		{
			PackageCashItemData enabled_package = PackageCashItemHistory.EnabledPackage;
			var package_type = (PopupType)Enum.Parse(typeof(PopupType), enabled_package.PrefabName);
			PackageCashPopup popup = PopupUIManager.Shared.CreatePopup(package_type, true).GetComponent<PackageCashPopup>();
			popup.Set(enabled_package, Googlepriceinfo.GetProductInfoByItemid(enabled_package.Platform_item_id));
			popup.SetTweenTransformTarget(packageItem.transform);
			// custom 넘겨줌
			if (checkCustom && PackageCashItemHistory.CustomRemainTimeSec > 0)
			{
				popup.NextPackageCashItemData = PackageCashItemHistory.EnabledCustomPackage;
			}
		}
		else if (checkCustom && PackageCashItemHistory.CustomRemainTimeSec > 0)
		{
			PackageCashItemData enabled_package = PackageCashItemHistory.EnabledCustomPackage;
			var package_type = (PopupType)Enum.Parse(typeof(PopupType), enabled_package.PrefabName);
			PackageCashPopup popup = PopupUIManager.Shared.CreatePopup(package_type, true).GetComponent<PackageCashPopup>();
			popup.Set(enabled_package, Googlepriceinfo.GetProductInfoByItemid(enabled_package.Platform_item_id));
			popup.SetTweenTransformTarget(packageItem.transform);

			// 사용자 정의 팩 이미지 보이기
			popup.CheckCustomTime = true;
			// The custom image loads only when both the package's URL text id and its locale text
			// are non-empty.
			if (!string.IsNullOrEmpty(enabled_package.ImageURL))
			{
				var image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(enabled_package.ImageURL);
				if (!string.IsNullOrEmpty(image_url))
				{
					StopCoroutine("Co_GetImage");
					StartCoroutine(Co_GetImage(image_url, popup.CustomPackageTexture));
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes the promotion data first; the popup opens in the callback and tweens from the
	/// button.
	/// </summary>
	public void BtnPromotionShop()
	{
		// Promotion 세팅
		PromotionShopManager.Shared.Refresh(delegate()
		{
			PromotionShopUI go = PopupUIManager.Shared.CreatePopup(PopupType.PromotionShopUI, true).GetComponent<PromotionShopUI>();
			go.SetTweenTransformTarget(promotionShopBtn.transform);
		});
	}
	
	public void BtnMineSaleEvent()
	{
		// No enabled event means no popup.
		if (MineSaleEventData.EnabledEvent == null)
		{
			return;
		}
		
		MineSaleEventUI mineSaleEventUI = PopupUIManager.Shared.CreatePopup(PopupType.MineSaleEventUI, true).GetComponent<MineSaleEventUI>();
		mineSaleEventUI.Set(MineSaleEventData.EnabledEvent);
		mineSaleEventUI.SetTweenTransformTarget(mineSaleEventBtn.transform);
	}

	/// <summary>
	/// Event types other than SHOP and LINEAR open nothing.
	/// </summary>
	public void BtnEventItemShop()
	{
		if (EventItemShopManager.Shared.CurrEventItemInfo.Type == EventItemInfo.TYPE.SHOP)
		{
			PopupUIManager.Shared.CreatePopup(PopupType.EventChoiceShopUI, true);
		}
		else if (EventItemShopManager.Shared.CurrEventItemInfo.Type == EventItemInfo.TYPE.LINEAR)
		{
			PopupUIManager.Shared.CreatePopup(PopupType.EventLinearShopUI, true);
		}
	}

	void tk2dEvent_VIP()
	{
		PopupUIManager.Shared.CreatePopup(PopupType.VIPUI, false);
	}
	
	void BtnHoly()
	{
		PopupUIManager.Shared.CreatePopup(PopupType.SoulReset, true);
	}

	void BtnWiki()
	{
		Application.OpenURL("http://gamy.jp/crusadersquest");
	}
	
	/// <summary>
	/// Used from Awake. It always uses the day format, unlike SetExp, and shows the timer only for
	/// a positive remaining time.
	/// </summary>
	public void SetExpBuff()
	{
		TimeSpan remainTime = TimeSpan.FromSeconds(PlayerInfo.Shared.ExpBUffRemainTime_secs);
		explefttime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME"), remainTime.Days, remainTime.Hours, remainTime.Minutes);

		if (PlayerInfo.Shared.ExpBUffRemainTime_secs > 0)
		{
			ExpbuffTimer.SetActive(true);
		}
		else
		{
			ExpbuffTimer.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the timer and writes the day format, then SetExp rewrites the text or hides it when no
	/// time remains.
	/// </summary>
	public void setexpbar()
	{
		ExpbuffTimer.SetActive(true);
		explefttime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUFF_REMAIN_TIME"), PlayerInfo.Shared.ExpBuffRemainTime.Days, PlayerInfo.Shared.ExpBuffRemainTime.Hours, PlayerInfo.Shared.ExpBuffRemainTime.Minutes);
		SetExp();
	}

	public void DeactivateExpBuff()
	{
		ExpbuffTimer.SetActive(false);
	}

	/// <summary>
	/// The reward mark turns on if any table level at or below the player's VIP level has rewards
	/// that are not yet received. For example, at VIP 3 with {1} received, level 2 with rewards
	/// qualifies. When VIP is off the reward mark is left as it is.
	/// </summary>
	public void CheckVipState()
	{
		if (GlobalSettingData.Shared.IsVIPOn)
		{
			foreach (GameObject go in goVip)
			{
				if (go != null) go.SetActive(true);	
			}

			foreach (tk2dTextMesh txt in txtVipLevel)
			{
				if (txt != null) txt.text = PlayerInfo.Shared.VIPLevel.ToString();
			}
			
			bool bGetVipReward = false;

			foreach (KeyValuePair<int, VIPDefinition> kv in VIPDefinition.VipDefinitionTable)
			{
				int needVipLevel = kv.Key;

				if (needVipLevel <= PlayerInfo.Shared.VIPLevel &&
				    kv.Value.levelupRewardList.Count > 0 &&
				    !PlayerInfo.Shared.vipRecievedRewardList.Contains(needVipLevel))
				{
					bGetVipReward = true;
					break;
				}
			}
			
			SetVipReward(bGetVipReward);
		}
		else {
			
			foreach (GameObject go in goVip)
			{
				if (go != null) go.SetActive(false);	
			}
		}
	}

	public void SetVipReward(bool active)
	{
		if (goVipReward != null) goVipReward.SetActive(active);
	}
	
	/// <summary>
	/// Polls once per frame with no limit until the cache holds the file, then loads it and waits
	/// for the load, puts it on every event shop sprite, and drops it from disk.
	/// </summary>
	IEnumerator Co_GetImageEventShop(string image_url)
	{
		while (!TextureCache.Inst.Exist(image_url))
		{
			yield return null;
		}
		
		TextureCache.Inst.LoadFromDisk(image_url);
		while (!TextureCache.Inst.OnLoaded(image_url))
		{
			yield return null;
		}

		for (var i = 0; i < sprEventItemShopBtn.Length; i++)
		{
			sprEventItemShopBtn[i].renderer.enabled = true;
			sprEventItemShopBtn[i].texture = TextureCache.Inst.GetTexture(image_url);
			sprEventItemShopBtn[i].texture.filterMode = FilterMode.Point;
			sprEventItemShopBtn[i].spriteCollectionSize.pixelsPerMeter = 1f;
			sprEventItemShopBtn[i].ForceBuild();
			sprEventItemShopBtn[i].gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
		}
		TextureCache.Inst.DropFromDisk(image_url);
	}
	
	/// <summary>
	/// Same wait-and-load steps as Co_GetImageEventShop, applied to one given sprite.
	/// </summary>
	IEnumerator Co_GetImage(string image_url, tk2dSpriteFromTexture sprTexture)
	{
		while (!TextureCache.Inst.Exist(image_url))
		{
			yield return null;
		}
		
		TextureCache.Inst.LoadFromDisk(image_url);
		while (!TextureCache.Inst.OnLoaded(image_url))
		{
			yield return null;
		}

		sprTexture.renderer.enabled = true;

		sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
		sprTexture.texture.filterMode = FilterMode.Point;
		sprTexture.spriteCollectionSize.pixelsPerMeter = 1f;
		sprTexture.ForceBuild();
		sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
		
		TextureCache.Inst.DropFromDisk(image_url);
	}
}
