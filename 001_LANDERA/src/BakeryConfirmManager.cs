/*
 * Drives one confirmation popup for an oven in three modes: start baking, cancel baking, and
 * finish now for jewels. Each public Set method stores the bread data and the owning
 * BakeryUIManager, then a private Set method fills the shared labels and chooses which groups and
 * buttons are visible. While the cancel group is visible, in the cancel and finish-now modes,
 * Update re-reads the shared PlayerInfo timers every frame. It refreshes the countdown, progress
 * bar, remaining chances and jewel price, and closes the popup once baking time reaches zero. The
 * button callbacks send server requests and, on success, tell the owner to refresh and log an
 * analytics event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region |    class   | [BakeryConfirmManager] |
/*
 -----------------------------------------------------------------------------
 @description 빵 굽기/취소/즉시 완료 확인 팝업
 -----------------------------------------------------------------------------
 */
#endregion
public class BakeryConfirmManager : Popup
{
	[SerializeField] tk2dTextMesh 	_fontTitle;        // 빵 굽기, 빵 굽기 취소, 즉시 완료
	[SerializeField] tk2dTextMesh 	_fontDesc;         // 설명
	[SerializeField] tk2dTextMesh	_fontName;         // 빵 이름
	[SerializeField] tk2dTextMesh	_fontReward1;      // 보상 1
	[SerializeField] tk2dTextMesh	_fontReward2;      // 보상 2
	[SerializeField] Transform 	_trReward1;        // 보상 1 위치
	[SerializeField] Transform 	_trReward2;        // 보상 2 위치
	[SerializeField] tk2dSprite 	_sprShop;          // 이미지
	[SerializeField] GameObject 	_goStart;          // 구움 
	[SerializeField] GameObject 	_goCancel;         // 취소
	[SerializeField] GameObject 	_btnCancel;        // 취소 버튼
	[SerializeField] GameObject 	_btnImmediate;		// 즉시 완료 버튼
	[SerializeField] GameObject 	_btnLockImmediate;	// 굽기버튼잠김
	[SerializeField] GameObject 	_leftTimer;        // 즉시 완료 기회 + 소요 시간
	[SerializeField] tk2dTextMesh 	_txtLeftCount;     // 즉시 완료 기회
	[SerializeField] tk2dTextMesh	_txtLeftTime;	   // 즉시 완료 기회 남은 시간
	[SerializeField] tk2dTextMesh	_txtPrice;		   // 즉시 완료 가격
	/// <summary>
	/// Last jewel price computed by Update, which BtnImmediate checks against the player's jewels.
	/// It is written through CurrPrice, so the price label always changes together with it.
	/// </summary>
	int								_currPrice;	
	
	[SerializeField] tk2dTextMesh _fontTime;          	// 예정 시간
	[SerializeField] tk2dTextMesh _fontTimeValue;     	// 예정 시간 값
	[SerializeField] tk2dTextMesh _fontRemainTime;      // 소요 시간
	[SerializeField] tk2dTextMesh _fontRemainTimeValue; // 소요 시간 값
	[SerializeField] tk2dTextMesh _fontPercent; 		// 퍼센트
	[SerializeField] tk2dUIProgressBar _barPercent;      // 프로그래스바
	
	[SerializeField] tk2dSpriteAnimator	_spriteAnimator;
	[SerializeField] GameObject       	_goAnimation;
	
	/// <summary>
	/// _data and _owner are assigned by the public Set methods. Update and every button callback
	/// dereference them, so one of those methods must run before the popup is used.
	/// </summary>
	BakeryData  _data;
	BakeryUIManager _owner;
	EBAKERY_ITEM_STATE _state;
	
	public override void Init()
	{
	}
	
	public override void Exit()
	{
		// Closes the popup through PopupUIManager. BtnStart and BtnCancel call this after a
		// successful reply, and Update calls it when baking time runs out.
		PopupUIManager.Shared.ListPop( this, true );
	}
	
	public int CurrPrice {
		get {
			return _currPrice;
		}
		
		set {
			_currPrice = value;
			_txtPrice.text = _currPrice.ToString();
		}
	}
	
	void Update()
	{	
		// 즉시 사용 가격
		// 현재 남은 시간의 1시간당 가격
		if (_goCancel.activeSelf) {
			// The chance-reset countdown is shown only after PlayerInfo marks it initialized. When
			// it runs out, the flag is cleared so the else block runs just once, and
			// get_breadpurchase_status is requested to fetch fresh values.
			if (PlayerInfo.Shared.initializedImmediateResetRemainTime) {
				if (PlayerInfo.Shared.bakeImmediateResetRemainTime > 0) {
					TimeSpan resetSpan = TimeSpan.FromSeconds(PlayerInfo.Shared.bakeImmediateResetRemainTime);
					_txtLeftTime.text = string.Format(
						"{0:00}:{1:00}:{2:00}", resetSpan.Hours, resetSpan.Minutes, resetSpan.Seconds
					);
					
					// The argument is uses-so-far over the limit, e.g. "2/5" when bakeImmediateCnt
					// is 2 and BreadPurchaseLimit is 5.
					_txtLeftCount.text = string.Format( 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_REMAIN_CHANCE"),
					                        (
						                        PlayerInfo.Shared.bakeImmediateCnt.ToString() 
					                       		+ "/" + 
						                        GlobalSettingData.Shared.BreadPurchaseLimit.ToString()
					                        )		
					);
				} else {
					_txtLeftTime.text = string.Format(
						"{0:00}:{1:00}:{2:00}", 0, 0, 0
					);		
					_txtLeftCount.text = string.Format( 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_REMAIN_CHANCE"),
					                    "0/" + 
					                        GlobalSettingData.Shared.BreadPurchaseLimit.ToString()
					);
					PlayerInfo.Shared.initializedImmediateResetRemainTime = false;
					// 값 다시 받아오기
					NetCommunicator.NewRequest("get_breadpurchase_status", NetHelper.PlayerIdParam,"get_breadpurchase_status", null, null).Call(true);
				}
			}
			
			// 소비시간 업데이트
			if (PlayerInfo.Shared.bakingRemainTime > 0) {
				// The jewel price is recomputed every frame from the remaining whole seconds, so
				// it drops as baking proceeds.
				TimeSpan span = TimeSpan.FromSeconds(PlayerInfo.Shared.bakingRemainTime);
				_fontRemainTimeValue.text = string.Format(
					"{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds
				);
				// Progress is one minus the remaining seconds over the oven's full duration, with
				// _data.minute converted to seconds.
				float percent = 1f - (PlayerInfo.Shared.bakingRemainTime / (_data.minute*60));
				_barPercent.Value = percent;
				_fontPercent.text = string.Format("{0:0}%", percent*100);
				
				// 즉시 사용가능 횟수가 있으면 가격표시
				CurrPrice = CalcCurrImmediatePrice((int)span.TotalSeconds);
				
			} else {
				// Once remaining time is zero or less, the display is pinned to 00:00:00 and 100%
				// before the popup closes itself. This is also how the popup closes after a
				// successful BtnImmediate, which zeroes bakingRemainTime but does not call Exit.
				_fontRemainTimeValue.text = string.Format("{0:00}:{1:00}:{2:00}", 0, 0, 0);
				_barPercent.Value = 1f;
				_fontPercent.text = string.Format("{0}%", 100);
				Exit();
			}
		}
	}
	
	/// <summary>
	/// The three public entry points differ only in which layout they build. Each stores its
	/// arguments first because the private layout method reads _data right away.
	/// </summary>
	public void SetCancel( BakeryData data, EBAKERY_ITEM_STATE state, BakeryUIManager owner)
	{
		_data = data;
		_owner = owner;
		_state = state;
		SetCancel();
	}
	
	public void SetStart( BakeryData data, EBAKERY_ITEM_STATE state, BakeryUIManager owner)
	{
		_data = data;
		_owner = owner;
		_state = state;
		SetStart();
	}
	
	public void SetImmediate( BakeryData data, EBAKERY_ITEM_STATE state, BakeryUIManager owner)
	{
		_data = data;
		_owner = owner;
		_state = state;
		SetImmediate();
	}
	
	/// <summary>
	/// Scales the per-hour jewel cost by the remaining hours and rounds up, so any partial time
	/// costs a whole jewel when the hourly cost is positive. Example: 5400 seconds at 10 per hour
	/// gives 1.5 * 10 = 15, while 1 second gives about 0.0028, which rounds up to 1.
	/// </summary>
	int CalcCurrImmediatePrice(int currLeftTimeSec)
	{
	  	// 즉시 사용초
		// 1시간당 가격 / 3600 * 남은 시간
		return Mathf.CeilToInt(currLeftTimeSec/3600f * GlobalSettingData.Shared.BreadPurchaseJewelCostPerHour);
	}
	
	/// <summary>
	/// Start layout: shows the reward and duration info and hides the cancel group, timer and
	/// animation, which leaves Update idle.
	/// </summary>
	void SetStart()
	{
		_fontTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_START_POPUP_TITLE");
		_fontDesc.text = string.Format( 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_START_POPUP_DESC"),
			TextLocaleDefinition.GetCurrentLocaleText(_data.name)
		);
		_fontName.text = TextLocaleDefinition.GetCurrentLocaleText(_data.name);
		_fontReward1.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc1);
		_fontReward2.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc2);
		
		// 위치 계산
		Bounds bounds1 = _fontReward1.GetEstimatedMeshBoundsForString(_fontReward1.text);
		// Moves each reward transform left of centre by half the estimated text width plus 10
		// units. For example, a label 60 units wide puts it at x = -40.
		_trReward1.SetLocalX(-bounds1.size.x/2 - 10);
		Bounds bounds2 = _fontReward2.GetEstimatedMeshBoundsForString(_fontReward2.text);
		_trReward2.SetLocalX(-bounds2.size.x/2 - 10);
		
		_sprShop.SetSprite(_data.image);

		_goCancel.SetActive(false);
		_goAnimation.SetActive(false);
		_leftTimer.SetActive(false);
		_goStart.SetActive(true);	
		
		_fontTime.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_START_POPUP_TIME_DESC");
		// The duration argument is _data.minute divided by 60.
		_fontTimeValue.text = string.Format(
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_START_POPUP_TIME"),
	                                      	(_data.minute/60)
	   	);
	}
	
	/// <summary>
	/// Finish-now layout: shows the cancel group, timer and oven animation and hides the cancel
	/// button. The finish-now button is enabled only while bakeImmediateCnt is below
	/// BreadPurchaseLimit; otherwise the locked button is shown.
	/// </summary>
	void SetImmediate()
	{
		_fontTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_POPUP_TITLE");
		_fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_DESC");
		_fontName.text = TextLocaleDefinition.GetCurrentLocaleText(_data.name);
		_fontReward1.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc1);
		_fontReward2.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc2);
		
		// 위치 계산
		Bounds bounds1 = _fontReward1.GetEstimatedMeshBoundsForString(_fontReward1.text);
		_trReward1.SetLocalX(-bounds1.size.x/2 - 10);
		Bounds bounds2 = _fontReward2.GetEstimatedMeshBoundsForString(_fontReward2.text);
		_trReward2.SetLocalX(-bounds2.size.x/2 - 10);
		
		_sprShop.SetSprite(_data.image);
		// These are first-frame texts. Update overwrites the chance count once the reset timer is
		// initialized, and fills the price through CurrPrice while time remains.
		_txtLeftCount.text = string.Format( 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_REMAIN_CHANCE"),
			GlobalSettingData.Shared.BreadPurchaseLimit
		);
		_txtPrice.text = string.Empty;
		
		_goStart.SetActive(false);		
		_leftTimer.SetActive(true);
		_goCancel.SetActive(true);
		_goAnimation.SetActive(true);
		
		_spriteAnimator.Play(_data.id);
		_goAnimation.SetLocalY(-18f);
		
		_fontRemainTime.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_CANCEL_POPUP_REMAIN_TIME");
		TimeSpan span = TimeSpan.FromSeconds(PlayerInfo.Shared.bakingRemainTime);
		_fontRemainTimeValue.text = string.Format(
			"{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds
		);
		
		float percent = 1f - (PlayerInfo.Shared.bakingRemainTime / (_data.minute*60));
		_barPercent.Value = percent;
		_fontPercent.text = string.Format("{0:0}", percent*100);
		
		_btnCancel.SetActive(false);
		
		if (PlayerInfo.Shared.bakeImmediateCnt < GlobalSettingData.Shared.BreadPurchaseLimit) {
			_btnImmediate.SetActive(true);	
			_btnLockImmediate.SetActive(false);	
		} else {
			_btnImmediate.SetActive(false);	
			_btnLockImmediate.SetActive(true);		
		}
	}
	
	/// <summary>
	/// Cancel layout: the same timed display as finish-now, but the chance timer and finish-now
	/// buttons are hidden and only the cancel button shows. Update still refreshes it because
	/// _goCancel is active.
	/// </summary>
	void SetCancel()
	{
		_fontTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_CANCEL_POPUP_TITLE");
		_fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_CANCEL_POPUP_DESC");
		_fontName.text = TextLocaleDefinition.GetCurrentLocaleText(_data.name);
		_fontReward1.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc1);
		_fontReward2.text = TextLocaleDefinition.GetCurrentLocaleText(_data.desc2);
		
		// 위치 계산
		Bounds bounds1 = _fontReward1.GetEstimatedMeshBoundsForString(_fontReward1.text);
		_trReward1.SetLocalX(-bounds1.size.x/2 - 10);
		Bounds bounds2 = _fontReward2.GetEstimatedMeshBoundsForString(_fontReward2.text);
		_trReward2.SetLocalX(-bounds2.size.x/2 - 10);
		
		_sprShop.SetSprite(_data.image);
		_txtLeftCount.text = string.Format( 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_NOW_REMAIN_CHANCE"),
			GlobalSettingData.Shared.BreadPurchaseLimit
		);
		_txtPrice.text = string.Empty;
		
		_goStart.SetActive(false);	
		_goCancel.SetActive(true);
		_goAnimation.SetActive(true);	
		_goAnimation.SetLocalY(-18f);
		_spriteAnimator.Play(_data.id);
		
		_fontRemainTime.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_CANCEL_POPUP_REMAIN_TIME");
		TimeSpan span = TimeSpan.FromSeconds(PlayerInfo.Shared.bakingRemainTime);
		_fontRemainTimeValue.text = string.Format(
			"{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds
		);
		
		float percent = (1f - (PlayerInfo.Shared.bakingRemainTime / (_data.minute*60)));
		_barPercent.Value = percent;
		_fontPercent.text = string.Format("{0:0}", percent*100);
		
		_leftTimer.SetActive(false);
		_btnImmediate.SetActive(false);
		_btnLockImmediate.SetActive(false);
		_btnCancel.SetActive(true);	
	}
	
	#region |  callback  | UI |
	
	void BtnStart()
	{
		// Clones the shared player-id table before adding ovenid, so the shared table used by
		// other requests is not altered. On success the owner rebuilds its list, plays the start
		// animation and refreshes dialogue before the popup closes. On failure nothing happens
		// here and the popup stays open.
		Hashtable param = NetHelper.PlayerIdParam.Clone() as Hashtable;
		param.Add("ovenid", _data.id);
		
		NetCommunicator.NewRequest("bake_bread", param, "bakebread", null, delegate(NetCommunicator.Response res) {
	            if( res.IsSucceed ) {
					_owner.Setup();	
					_owner.HandleStartAnimation();
					_owner.DialogueRefresh();
					EventAnalysisManager.Inst.SendEvent( 
						EventAnalysisManager.EEVENT_ID.Bakery_Bake,
						EventAnalysisManager.EPARAM_TYPE.Bakery,
						_data.id
					);
					Exit();
	            }
	            return;
	    	}).Call(true);
	}
	
	void BtnCancel()
	{
		// Sends only the player id. On success the owner plays the cancel animation and refreshes
		// dialogue, then the popup closes.
		NetCommunicator.NewRequest("oven_cancel", NetHelper.PlayerIdParam, "ovencancel", null, delegate(NetCommunicator.Response res) {
	            if( res.IsSucceed ) {
					_owner.HandleCancelAnimation();	
					_owner.DialogueRefresh();
					EventAnalysisManager.Inst.SendEvent( 
						EventAnalysisManager.EEVENT_ID.Bakery_Cancel,
						EventAnalysisManager.EPARAM_TYPE.Bakery,
						_data.id
					);
					Exit();
	            }
	            return;
	    	}).Call(true);
	}
	
	/// <summary>
	/// Runs two local checks before contacting the server: first the jewel cost against CurrPrice,
	/// then storage space. Storage counts as full when ownBreads.Count is at least Breadmaxcount;
	/// in that case an error popup replaces the request.
	/// </summary>
	void BtnImmediate()
	{
		if (UserHelper.CheckLocalCost(GoodsType.JEWEL, CurrPrice, null) == false) {
			return;
		}
		
		// 빵 보관함 풀인 경우
		if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount) {
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_BREAD"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CONFIRM_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.OK_CANCEL, 
				ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER, 
				ServerError.ErrorHandler.None
			);			
			return;
		}
		
		NetCommunicator.NewRequest(	"instant_bake", NetHelper.PlayerIdParam, "instant_bake", null,
	        delegate(NetCommunicator.Response res)
	        {
	            if( res.IsSucceed ) {
					// The event is logged with BakingID before that ID is cleared below, so this
					// order must be kept.
					EventAnalysisManager.Inst.SendEvent( 
						EventAnalysisManager.EEVENT_ID.Bakery_GetBread,
						EventAnalysisManager.EPARAM_TYPE.Bakery,
						PlayerInfo.Shared.BakingID
					);
					EventAnalysisManager.Inst.checkCgpReward("bake", 2);
					
					ArrayList fetchedList = res.JsonHash["fetched_breads"] as ArrayList;
					// A non-empty fetched list means the bake finished: the shared baking state is
					// cleared, the finish-now count goes up and the bread-full notification is
					// cancelled. An empty list only triggers the owner's cancel animation.
					if (fetchedList.Count != 0) {
						PlayerInfo.Shared.BakingID = null;
						PlayerInfo.Shared.bakingRemainTime = 0;       // 종료
						PlayerInfo.Shared.bakeImmediateCnt += 1; // 즉시 사용 카운팅
						LocalNotificationManager.Cancel(LocalNotificationManager.EPUSH_TYPE.BREAD_FULL);
						
						// The lock is re-evaluated with the new count, so reaching the limit locks
						// finish-now at once.
						if (PlayerInfo.Shared.bakeImmediateCnt < GlobalSettingData.Shared.BreadPurchaseLimit) {
							_btnImmediate.SetActive(true);	
							_btnLockImmediate.SetActive(false);	
						} else {
							_btnImmediate.SetActive(false);	
							_btnLockImmediate.SetActive(true);		
						}
						
						// 빵 종류별 개수
						Dictionary<string, int> result = new Dictionary<string, int>();
						// Tallies the fetched breads by breadkey; keys A, A, B give A=2 and B=1.
						// The reward popup receives this tally along with the owner.
						foreach( Hashtable breadHash in fetchedList ) {
							string breadType = (string)breadHash["breadkey"];
							if( ! result.ContainsKey(breadType) ) result.Add( breadType, 1 );
							else result[ breadType ]++;
						}
						
						BakeryRewardConfirmManager popup = PopupUIManager.Shared.CreatePopup(PopupType.BakeryRewardConfirm, true).GetComponent<BakeryRewardConfirmManager>();
						popup.result = result;
						popup.manager = _owner;
						popup.Setup(); // 팝업 세팅
						
					} else {
						_owner.HandleCancelAnimation();
					}
				}
	            return;
	    	}).Call(true);
	}
	#endregion

    #region | event | [OnImmediateSucceed, OnImmediateFailed] |

    /// <summary>
    /// One-shot callbacks. Of the methods shown, only BtnImmediate_Tuto invokes them, and it clears
    /// each one after calling it.
    /// </summary>
    public VoidDelegate OnImmediateSucceed { get; set; }
    public VoidDelegate OnImmediateFailed  { get; set; }
	

    #endregion

    #region | interface  | [ BtnImmediate_Tuto() ] |

    public void BtnImmediate_Tuto()
    {
        // Tutorial variant of finish now: it skips the jewel and storage checks, sends
        // instant_bake_tutorial, and otherwise handles the reply like BtnImmediate.
        NetCommunicator.NewRequest("instant_bake_tutorial", NetHelper.PlayerIdParam, "instant_bake", null,
            delegate (NetCommunicator.Response res)
            {
                if (res.IsSucceed)
                {
                    EventAnalysisManager.Inst.SendEvent(
                        EventAnalysisManager.EEVENT_ID.Bakery_GetBread,
                        EventAnalysisManager.EPARAM_TYPE.Bakery,
                        PlayerInfo.Shared.BakingID
                    );
                    EventAnalysisManager.Inst.checkCgpReward("bake", 2);

                    ArrayList fetchedList = res.JsonHash["fetched_breads"] as ArrayList;
                    if (fetchedList.Count != 0)
                    {
                        PlayerInfo.Shared.BakingID = null;
                        PlayerInfo.Shared.bakingRemainTime = 0;       // 종료
                        PlayerInfo.Shared.bakeImmediateCnt += 1; // 즉시 사용 카운팅
                        LocalNotificationManager.Cancel(LocalNotificationManager.EPUSH_TYPE.BREAD_FULL);

                        if (PlayerInfo.Shared.bakeImmediateCnt < GlobalSettingData.Shared.BreadPurchaseLimit)
                        {
                            _btnImmediate.SetActive(true);
                            _btnLockImmediate.SetActive(false);
                        }
                        else
                        {
                            _btnImmediate.SetActive(false);
                            _btnLockImmediate.SetActive(true);
                        }

                        Dictionary<string, int> result = new Dictionary<string, int>();
                        foreach (Hashtable breadHash in fetchedList)
                        {
                            string breadType = (string)breadHash["breadkey"];
                            if (!result.ContainsKey(breadType)) result.Add(breadType, 1);
                            else result[breadType]++;
                        }

						BakeryRewardConfirmManager popup = PopupUIManager.Shared.CreatePopup(PopupType.BakeryRewardConfirm, true).GetComponent<BakeryRewardConfirmManager>();
                        popup.result = result;
                        popup.manager = _owner;
						popup.Setup();

						// OnImmediateSucceed fires only when breads were fetched. An empty list
						// fires neither callback, and a failed response fires OnImmediateFailed.
						if (OnImmediateSucceed != null)
						{
							OnImmediateSucceed();
							OnImmediateSucceed = null;
						}
                    }
                    else
                    {
                        _owner.HandleCancelAnimation();
                    }
                }
				else
				{
				    if( OnImmediateFailed != null ) { OnImmediateFailed(); OnImmediateFailed = null; }
		        }
		        return;
            }
       ).Call(true);
    }
	
    #endregion
}
