using UnityEngine;

#region |    class   | [BakeryManager] |
/*
 -----------------------------------------------------------------------------
 @description : 제빵관(NPC) 매니저
 -----------------------------------------------------------------------------
 */
#endregion
public class BakeryManager : MonoBehaviour 
{
	// NPC 를 직접 접근하지 않고 GetComponent 접근 하는 경우 Tweener의 play forward 가 한 번 더 호출 되는 문제가 있음. (Tween 리스트에서 제거된 상태)
	[SerializeField]
	TweenRotation _tRotation;
	
	VillageUnit _npcBakery;
	
	static BakeryManager _shared = null;
	public static BakeryManager Shared
	{
		get
		{
			return _shared;
		}
	}
	
	void Awake()
	{
		_shared = this;
	}
	
	void Start() 
	{
		// Any change to the baking state re-runs Setup so the village baker stays in step with the
		// oven.
		PlayerInfo.Shared.OnBakingChanged += ToggleAnimation;
		Setup();		
	}
	
	public void Setup()
	{
		_npcBakery = NPCManager.Shared.GetNPC( NPCManager.NPC_ID.NPC_BREAD );
		if (_npcBakery == null) {
			_tRotation.enabled = false;
			return;
		}
		
		if (string.IsNullOrEmpty(PlayerInfo.Shared.BakingID)) {
			_tRotation.enabled = false;
			_npcBakery.gameObject.SetActive(true);
		} else {
			// While baking, the idle baker is hidden and the rotation tween starts after a
			// 3-second delay; SetUnique keeps repeated Setup calls from stacking timers.
			MuInterval.SetUnique(( int run_count ) =>
				{
					_tRotation.enabled = true;
				}, 3f, 1, false);
			_npcBakery.gameObject.SetActive(false);
		}
	}
	
	public void ToggleAnimation()
	{
		Setup();
	}

	void OnDestroy()
	{
		_shared = null;

        // Unsubscribing is wrapped so teardown order with the player info object cannot throw
        // during destroy.
        try {			PlayerInfo.Shared.OnBakingChanged -= ToggleAnimation;        } catch { }
	}	
}
