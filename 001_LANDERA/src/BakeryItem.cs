/*
 * Shows one oven entry in the bakery list and routes taps on it to the owning BakeryUIManager.
 * Init fills the labels and sets State, whose private setter switches the visible group. While
 * baking, Update refreshes time and progress from PlayerInfo and moves the entry to DONE when time
 * runs out. Each tap callback forwards to the owner only when the entry is in the matching state.
 */
using System;
using UnityEngine;

#region |    class   | [BakeryItem] |
#endregion
public class BakeryItem : MonoBehaviour
{
    /// <summary>
    /// Entries with this id register their SimpleTargetFinder components during Init.
    /// </summary>
    const string _kBAKERY_TUTO_ID = "OVEN_SMALL";

	[SerializeField] tk2dTextMesh	_fontName;
	[SerializeField] tk2dTextMesh	_fontReward1;
	[SerializeField] tk2dTextMesh	_fontReward2;
	[SerializeField] Transform 		_trReward1;
	[SerializeField] Transform 		_trReward2;
	[SerializeField] GameObject 	_goReady;
	[SerializeField] GameObject		_goIng;
	[SerializeField] GameObject		_goDone;
	[SerializeField] tk2dTextMesh	_fontReadyTime;
	[SerializeField] GameObject		_goLock;

	[SerializeField] tk2dTextMesh	_fontIngTime;
	[SerializeField] tk2dTextMesh	_fontPercent;
	[SerializeField] tk2dUIProgressBar _barIng;
	[SerializeField] GameObject		_goLockLevel;
	[SerializeField] tk2dTextMesh	_fontLock;
	[SerializeField] BoxCollider	_bgCollider;
	[SerializeField] tk2dSprite		_image;
	
	BakeryUIManager _owner;
	EBAKERY_ITEM_STATE _state;
	
	public BakeryData Data {
		get;
		private set;
	}
	
	public EBAKERY_ITEM_STATE State {
		get {
			return _state;
		}
		
		// State is only assigned from Init and Update. LOCK reuses the ready layout and then shows
		// the lock overlay, which has to come after SetReady because SetReady hides it.
		private set {
			_state = value;
			switch(_state) {
			case EBAKERY_ITEM_STATE.READY:
				SetReady();
				break;
			case EBAKERY_ITEM_STATE.ING:
				SetIng();
				break;
			case EBAKERY_ITEM_STATE.DONE:
				SetDone();
				break;
			case EBAKERY_ITEM_STATE.LOCK:
				SetReady();
				_goLock.SetActive(true);
				break;
			default:
				break;
			}	
		}
	}
	
	void Update()
	{
		if (State == EBAKERY_ITEM_STATE.ING) {
			// Remaining time of zero or less switches the entry to DONE, whose layout leaves ING
			// and so stops this refresh.
			if (PlayerInfo.Shared.bakingRemainTime <= 0) 
			{
				State = EBAKERY_ITEM_STATE.DONE;	
			} else {
				// 소비시간 업데이트
				TimeSpan span = TimeSpan.FromSeconds(PlayerInfo.Shared.bakingRemainTime);
				_fontIngTime.text = string.Format(
					"{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds
				);
				float percent = 1f - (PlayerInfo.Shared.bakingRemainTime / (Data.minute*60));
				_barIng.Value = percent;
				_fontPercent.text = string.Format("{0:0}%", percent*100);
			}
		}
	}
	
	public void Init( BakeryData data, EBAKERY_ITEM_STATE state, BakeryUIManager owner )
	{
		_owner = owner;
		// Data is set before State because the layout methods read Data.minute.
		Data = data;
		
		if(Data.id == _kBAKERY_TUTO_ID){
			var targets = GetComponents<SimpleTargetFinder>();
			if (targets != null) {
				foreach(var t in targets){
					t.Add();
				}
			}
		}
		
		_image.SetSprite(Data.image);
		_fontName.text = TextLocaleDefinition.GetCurrentLocaleText(Data.name);
		_fontReward1.text = TextLocaleDefinition.GetCurrentLocaleText(Data.desc1);
		_fontReward2.text = TextLocaleDefinition.GetCurrentLocaleText(Data.desc2);
		
		// 위치 계산
		Bounds bounds1 = _fontReward1.GetEstimatedMeshBoundsForString(_fontReward1.text);
		_trReward1.SetLocalX(-bounds1.size.x/2 - 10);
		Bounds bounds2 = _fontReward2.GetEstimatedMeshBoundsForString(_fontReward2.text);
		_trReward2.SetLocalX(-bounds2.size.x/2 - 10);
		
		State = state;
		// The level lock is applied after State, so it overrides the LOCK overlay: below
		// unlockLevel the level lock and its required-level text show and _goLock is hidden.
		if (PlayerInfo.Shared.Level < data.unlockLevel) {
			_goLockLevel.SetActive(true);	
			_goLock.SetActive(false);	
			_fontLock.text = string.Format(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_OVEN_LEVEL_LIMIT"), data.unlockLevel
			);
		} else {
			_goLockLevel.SetActive(false);	
		}
	}
	
	void SetReady()
	{
		_bgCollider.enabled = true;
		_goReady.SetActive(true);
		_goIng.SetActive(false);
		_goDone.SetActive(false);
		_goLock.SetActive(false);
		_fontReadyTime.text 
			= string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_OVEN_TIME_DESC"),
		                    (Data.minute/60)
			);
	}
	
	void SetIng()
	{
		// The background collider is off while baking and on in the ready and done layouts.
		_bgCollider.enabled = false;
		_goReady.SetActive(false);
		_goIng.SetActive(true);
		_goDone.SetActive(false);
		_goLock.SetActive(false);
		
		// 소비시간 업데이트
		TimeSpan span = TimeSpan.FromSeconds(PlayerInfo.Shared.bakingRemainTime);
		_fontIngTime.text = string.Format(
			"{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds
		);
		float percent = 1f - (PlayerInfo.Shared.bakingRemainTime / (Data.minute*60/1));
		_barIng.Value = percent;
		_fontPercent.text = string.Format("{0:0}%", percent*100);
	}
	
	void SetDone()
	{
		_bgCollider.enabled = true;
		_goReady.SetActive(false);
		_goIng.SetActive(false);
		_goDone.SetActive(true);
		_goLock.SetActive(false);
	}
	
	#region |  callback  | UI | 
	void tk2dEvent_OnFinish() 
	{
		if (State == EBAKERY_ITEM_STATE.DONE) {
			_owner.Done(this);
		}
	}
	
	void tk2dEvent_OnCancel() 
	{
		if (State == EBAKERY_ITEM_STATE.ING) {
			_owner.CancelBake(this);
		}
	}
	
	public void tk2dEvent_OnImmadiate()
	{
		if (State == EBAKERY_ITEM_STATE.ING) {
			_owner.ImmediateBake(this);	
		}
	}
	
	public void tk2dEvent_OnBake()
	{	
		if (State == EBAKERY_ITEM_STATE.READY) {
			_owner.BakeBread(this);	
		}
	}
	#endregion
}
