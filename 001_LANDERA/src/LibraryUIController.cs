/*
 * Drives the library popup. It fills a scrolling list with one pooled LibraryUIItem per library
 * definition, runs library tutorials or a notice dialogue on open, and animates two village units
 * in the background. While enabled, an NPC cycles between idle pauses and randomly chosen
 * activities, each walk ending in a callback that starts the next state, while the player's mascot
 * appears after a delay and wanders between random points. Init must run Pooling before Set
 * because Set grabs items from that pool, and Exit returns every layout object to it.
 */
using System.Collections;
using UnityEngine;

public class LibraryUIController : Popup
{
	#region EXTERNAL_DATAS

	public const string kLIBRARY_ITEM_UI_POOL_KEY = "library.item.ui.pool";

	#endregion EXTERNAL_DATAS

	#region INTERNAL_MEMBERS

	/// <summary>
	/// The order matters: GetRandomStatus draws only values below IDLE, which are the first four
	/// entries.
	/// </summary>
	private enum ENPC_STATE
	{
		MOVE,
		READ_BOOK,
		LAZY_READ_BOOK,
		TEA_TIME,
		IDLE,
		NONE
	}

	private const string _kANIM_MOVE	= "move";
	private const string _kANIM_READ	= "reading_book";
	private const string _kANIM_LAZY_READ = "lazy_reading_book";
	private const string _kANIM_TEA		= "teatime";
	private const string _kANIM_IDLE	= "idle";

	/// <summary>
	/// All three activity spots share the same x, so these states walk the NPC to one place.
	/// </summary>
	private const float _kLAZY_READ_BOOK_POS_X	= 230f;
	private const float _kREAD_BOOK_POS_X		= 230f;
	private const float _kTEA_TIME_POS_X		= 230f;
	/// <summary>
	/// Range of random x targets for wandering and for the NPC's spawn point.
	/// </summary>
	private const float _kMOVE_MIN_X			= -250f;
	private const float _kMOVE_MAX_X			= 300f;
	private const float _kUNIT_Y_POS			= -72f;
	private const float _kLIGHT_DISTANCE		= 100;

	private const float _kLEFT_DIRECTION		= -1f;
	private const float _kRIGHT_DIRECTION		= 1f;

	[SerializeField]
	private tk2dUIScrollableArea				_scrollArea			= null;
	[SerializeField]
	private ParticleSystem						_appearEffect		= null;			
	[SerializeField]
	private Transform							_unitPivot			= null;
	[SerializeField]
	private Transform							_leaderAppear		= null;
	[SerializeField]
	private Transform							_npcLight			= null;
	[SerializeField]
	private GameObject							_tea				= null;

	private System.Collections.Generic.List<LibraryUIItem>	_list		= new System.Collections.Generic.List<LibraryUIItem>();
	private VillageUnit										_leader		= null;
	private VillageUnit										_npc		= null;
	/// <summary>
	/// Starts as MOVE so the first NextNPCState picks IDLE; it is not reset on disable.
	/// </summary>
	private ENPC_STATE										_prevStatus	= ENPC_STATE.MOVE;

	#endregion INTERNAL_MEMBERS

	#region MonoBehaviour

	void OnEnable()
	{
		InitNPC();
		InitLeader ();
	}

	void OnDisable()
	{
		ReleaseNPC ();
		ReleaseLeader ();
	}

	void Update()
	{
		if( _npc != null && _npcLight != null ) {
			switch( _npc.FacedSide ) {
			case VillageFacedSide.FACED_LEFT:
				// Lerp with deltaTime as the factor moves the light that fraction of the gap each
				// frame: at about 60 fps, with the light at 0 and a target of 100, it moves about
				// 1.7 units, so it trails the NPC smoothly.
				_npcLight.SetLocalX( 
					Mathf.Lerp( _npcLight.transform.localPosition.x, _npc.transform.localPosition.x + _kLEFT_DIRECTION * _kLIGHT_DISTANCE, UnityEngine.Time.deltaTime )
				);
				break;
			case VillageFacedSide.FACED_RIGHT:
				_npcLight.SetLocalX( 
					Mathf.Lerp( _npcLight.transform.localPosition.x, _npc.transform.localPosition.x + _kRIGHT_DIRECTION * _kLIGHT_DISTANCE, UnityEngine.Time.deltaTime )
				);
				break;
			}
		}


		// Both units are advanced here by frame time, so their walking and animation depend on
		// this call.
		if( _leader != null ) {
			_leader.AdvanceTime (Time.deltaTime);
		}

		if( _npc != null ) {
			_npc.AdvanceTime (Time.deltaTime);
		}
	}

	#endregion MonoBehaviour

	#region INTERNAL_FUNCTIONS

	void Set()
	{
		// The item list is rebuilt from scratch, while layout objects already in the container are
		// reused.
		_list.Clear ();

		var def_list = LibraryDefinition.GetOrderedList ();
		var def_length = def_list.Count;
		for( int i = 0; i < def_length; ++i ) {
			// A pooled layout is added only while the container holds fewer items than there are
			// definitions.
			if( _scrollArea.ContentLayoutContainer.layoutItems.Count <= i ) {
				var go = ResourceManager.Shared.GrabPoolObject(kLIBRARY_ITEM_UI_POOL_KEY);
				var new_layout = go.GetComponent<tk2dUILayout>();
				_scrollArea.ContentLayoutContainer.AddLayout(new_layout, tk2dUILayoutItem.FixedSizeLayoutItem());
				new_layout.transform.SetLocalZ(-1f);
			}
		}

		// transform position, set data
		var add_list = _scrollArea.ContentLayoutContainer.layoutItems;
		for( int i = 0; i < def_length; ++i ) {
			var layout = add_list[i].layout;
			var item = layout.GetComponent<LibraryUIItem>();
			item.Init( def_list[i] );
			_list.Add( item );
		}

		// Surplus layouts are removed from the end backwards, so a removal never shifts an index
		// still to visit; with 5 definitions and 7 layouts, items 6 and 5 go back to the pool.
		for( int i = add_list.Count - 1; i >= def_length; --i ) {
			var layout = add_list[i].layout;
			_scrollArea.ContentLayoutContainer.RemoveLayout(layout);
			layout.gameObject.ReleasePoolItem();
		}


		// Measured after adding and removing so the scroll range matches the final item count.
		_scrollArea.ContentLength = _scrollArea.MeasureContentLength();
	}

	#region LEADER

	void InitLeader()
	{
		StartCoroutine(Co_CreateLeader());
	}

	void ReleaseLeader()
	{
		if( _leader != null ) {
			_leader.Dispose ();
			_leader = null;
		}
	}

	IEnumerator Co_CreateLeader()
	{
		float	appear_time = 0.5f;
		// The mascot appears three seconds after the popup is enabled.
		yield return new WaitForSeconds( 3f );

		_appearEffect.Play(true);
		
		var def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
		_leader = VillageUnit.New(def, _unitPivot, new Vector3(_leaderAppear.localPosition.x, _kUNIT_Y_POS, -150f) , null);
		
		var time = 0f;
		// The x scale grows from 0 to 1 over appear_time: after 0.25 seconds it is 0.5.
		while( time < appear_time ) {
			time += Time.smoothDeltaTime;
			
			if( _leader != null ) {
				_leader.BaseBodyScale = new Vector2( time / appear_time , 1f );
			}
			yield return null;
		}
		
		// The last step can push time past appear_time, so the scale is set exactly to one.
		if( _leader != null ) {
			_leader.BaseBodyScale = Vector2.one;
		}

		StartCoroutine(Co_Move());
	}

	IEnumerator Co_Move()
	{
		// These null checks cover the leader being disposed by ReleaseLeader while the coroutine
		// waits.
		if( _leader != null ) {
			_leader.Fbx.Play( _kANIM_IDLE, null, null, true );
		}	
		yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) );

		if( _leader != null ) {
			_leader.Fbx.Play( _kANIM_MOVE, null, null, true );

			// Arrival starts Co_Move again, so the leader alternates 2 to 5 second idle pauses
			// with walks to random points until released.
			_leader.MoveTo( new Vector2[] { new Vector2( Random.Range( _kMOVE_MIN_X, _kMOVE_MAX_X ), _kUNIT_Y_POS ) }, true, 1, 
				delegate(VillageUnit vu) {
					StartCoroutine( Co_Move() );
				}
			);	
		}
	}

	#endregion LEADER

	private void CheckTutorialAndHelper()
	{
		// tutorial
		if( !PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_LIBRARY.ToString()) ) {
			// Input is turned off until the delayed callback restores it and starts the cutscene.
			tk2dUIManager.Instance.InputEnabled = false;
			MuInterval.SetUnique(delegate(int runcount) {
				tk2dUIManager.Instance.InputEnabled = true;
				CutsceneManager.Inst.TryPlay_Force(CutsceneData.ETUTO_IDS.TUTO_LIBRARY.ToString(), CheckTutorialAndHelper);

			}, 0.1f, 1);
		}
		else if( !PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_BOOKROOM.ToString()) ) {
			// The bookroom tutorial is played only when some hero story category already has a
			// reward.
			HeroStoryCategoryDefinition[] defs = DataCaches.Get<HeroStoryCategoryDefinition>();
			foreach( var def in defs ) {
				if( def.HasReward() ) { // 보상을 받을 수 있는 미션 카테고리가 있는 상태에서 튜토리얼 실행
					tk2dUIManager.Instance.InputEnabled = false;
					MuInterval.SetUnique(delegate(int runcount) {
						tk2dUIManager.Instance.InputEnabled = true;
						CutsceneManager.Inst.TryPlay_Force(CutsceneData.ETUTO_IDS.TUTO_BOOKROOM.ToString());

					}, 0.1f, 1);

					return;
				}
			}

			if( Config.IsDebug ) {
				Debug.Log("not found has reward category");
			}
		}
		else if( HadNotConfirmedContent() ) {
			DialogueManager dlg = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
			dlg.Play( "DIALOGUES_HEROSTORY_NOTICE", dlg.Exit );
		}
	}

	private bool HadNotConfirmedContent() {
		HeroStoryCategoryDefinition[] defs = DataCaches.Get<HeroStoryCategoryDefinition>();
		foreach( var def in defs ) {
			// 미확인 미션이 있으면 true
			if( def.HadNotConfirmedContent() )
				return true;
		}

		return false;
	}

	#region NPC
	
	void InitNPC()
	{
		var def = LocalDatabase.Shared.GetDefinition<NpcDefinition>( "NPC_PANDORA" );
		// The NPC spawns at a random x within the wander range, at z -50 against the leader's
		// -150.
		_npc = VillageUnit.New(def.Fbx, "NPC/" +def.TextureName, null, null, _unitPivot, new Vector3(Random.Range( _kMOVE_MIN_X, _kMOVE_MAX_X ), _kUNIT_Y_POS, -50f) , null);
		_npc.MovePerSec = 70f;
		
		// The light is placed directly 100 units toward the side the NPC faces, before Update
		// starts easing it.
		switch( _npc.FacedSide ) {
		case VillageFacedSide.FACED_LEFT:
			_npcLight.SetLocalX( 
				_npc.transform.localPosition.x + _kLEFT_DIRECTION * _kLIGHT_DISTANCE
				);
			break;
		case VillageFacedSide.FACED_RIGHT:
			_npcLight.SetLocalX( 
				_npc.transform.localPosition.x + _kRIGHT_DIRECTION * _kLIGHT_DISTANCE
				);
			break;
		}
		
		NextNPCState();
	}

	void ReleaseNPC()
	{
		if( _npc != null ) {
			_npc.Dispose ();
			_npc = null;
		}
	}

	public void SetScrollValue( float value )
	{
		// Clamps to 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
		value = value < 0f ? 0f : value > 1f ? 1f : value;
		_scrollArea.Value = value;
	}

	ENPC_STATE GetRandomStatus()
	{
		// The remainder by IDLE (4) gives 0 to 3; for example 257 % 4 is 1, which selects
		// READ_BOOK.
		int t = Random.Range(0, 400) % (int)ENPC_STATE.IDLE;
		return (ENPC_STATE)t;
	}
	
	void NextNPCState()
	{
		var state = ENPC_STATE.IDLE;
		// A non-idle state is always followed by IDLE, and IDLE by a random state, so the NPC
		// pauses between activities.
		if( _prevStatus != ENPC_STATE.IDLE ) {
			state = ENPC_STATE.IDLE;
		}
		else {
			state = GetRandomStatus();
		}
		
		MoveTo (state);
		_prevStatus = state;
	}
	
	VoidDelegate GetStateAction( ENPC_STATE state )
	{
		switch( state ) {
		case ENPC_STATE.READ_BOOK: return ReadBook;
		case ENPC_STATE.LAZY_READ_BOOK: return LazyReadBook;
		case ENPC_STATE.TEA_TIME: return TeaTime;
		// MOVE has no activity of its own; reaching the random point goes straight to the next
		// state, which is IDLE.
		case ENPC_STATE.MOVE: return NextNPCState;
		default: 
			return Idle;
		}
	}
	
	float GetStatePosition( ENPC_STATE state )
	{
		switch( state ) {
		case ENPC_STATE.READ_BOOK: return _kREAD_BOOK_POS_X;
		case ENPC_STATE.LAZY_READ_BOOK: return _kLAZY_READ_BOOK_POS_X;
		case ENPC_STATE.TEA_TIME: return _kTEA_TIME_POS_X;
		case ENPC_STATE.MOVE: return UnityEngine.Random.Range( _kMOVE_MIN_X, _kMOVE_MAX_X );
		// IDLE targets the NPC's current x, so the walk ends where it starts before idling.
		case ENPC_STATE.IDLE: return _npc != null ? _npc.transform.localPosition.x : 0f;
		default: 
			return 0f;
		}
	}
	
	void MoveTo( ENPC_STATE state ) {
		// Each state begins with a walk, and the state's action runs only when the unit reaches
		// the target.
		_npc.Fbx.Play( _kANIM_MOVE, null, null, true );
		
		_npc.MoveTo( new Vector2[] { new Vector2( GetStatePosition( state ), _kUNIT_Y_POS ) }, true, 1 , delegate(VillageUnit vu) {
			var action = GetStateAction( state );
			if( action != null ) action();
		} );
	}

	void Idle()
	{
		StartCoroutine(Co_Idle());
	}

	IEnumerator Co_Idle()
	{
		_npc.Fbx.Play( _kANIM_IDLE, null, null, true );

		float wait = Random.Range( 1f, 3f );
		yield return new WaitForSeconds( wait );
		NextNPCState();
	}

	void LazyReadBook()
	{
		StartCoroutine(Co_LazyReadBook());
	}

	IEnumerator Co_LazyReadBook()
	{
		_npc.FacedSide = VillageFacedSide.FACED_LEFT;
		_npc.Fbx.Play( _kANIM_LAZY_READ, null, null, true );
		
		float wait = Random.Range( 3f, 5f );
		yield return new WaitForSeconds( wait );
		NextNPCState();
	}

	void ReadBook()
	{
		StartCoroutine(Co_ReadBook());
	}

	IEnumerator Co_ReadBook()
	{
		_npc.FacedSide = VillageFacedSide.FACED_LEFT;
		_npc.Fbx.Play( _kANIM_READ, null, null, true );
		
		float wait = Random.Range( 3f, 5f );
		yield return new WaitForSeconds( wait );
		NextNPCState();
	}

	void TeaTime()
	{
		StartCoroutine(Co_TeaTime());
	}
	
	IEnumerator Co_TeaTime()
	{
		_npc.FacedSide = VillageFacedSide.FACED_LEFT;
		// The separate tea object is hidden while the tea animation plays and shown again
		// afterwards.
		_tea.SetActive(false);
		_npc.Fbx.Play( _kANIM_TEA, null, null, true );

		float wait = Random.Range( 3f, 5f );
		yield return new WaitForSeconds( wait );
		_tea.SetActive(true);
		NextNPCState();
	}

	#endregion NPC

	#region Pooling

	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		// The pool is created once per key; later calls leave the existing one as is.
		if( false == pool_manager.ExistPoolContext(kLIBRARY_ITEM_UI_POOL_KEY) ) {
			var pool_context = pool_manager.GetOrNewPoolContext( kLIBRARY_ITEM_UI_POOL_KEY, null, null );
			pool_context.ResourceKey = "UI/Library/LibraryItem";
			pool_context.UserTag = null;

			pool_context.OnGrabItem += HandlePool_OnGrabItem;
			pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
			pool_context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
			{
				GameObject go = Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
				return go;
			};

			// Prefills one object per library definition, the number Set needs.
			pool_context.Pooling(
				LocalDatabase.Shared.GetDefinitions<LibraryDefinition>().Length
				);
		}
	}

	static void HandlePool_OnReleaseItem(GameObject go)
	{
		// Released items are detached from the scroll container and hidden until grabbed again.
		go.transform.parent = null;
		go.SetActive(false);
	}

	static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}
	#endregion PoolingUI

	#endregion INTERNAL_FUNCTIONS

	#region OVERRIDE_FUNCTIONS
	
	public override void Init ()
	{
		EventAnalysisManager.Inst.checkCgpReward("library", 1);

		// Pooling comes before Set since Set takes its layouts from this pool.
		Pooling (ResourceManager.Shared.defaultPoolManager);
		Set ();

		CheckTutorialAndHelper ();
	}

	public override void OnReactive ()
	{
		base.OnReactive ();
		DeactivePrevPopup ();
		
		// Badges are recomputed whenever the popup becomes active again.
		foreach( var item in _list ) {
			item.Refresh();
		}
	}

	public override void Exit ()
	{
		// Every layout object goes back to the pool before the popup is removed from the popup
		// list.
		foreach( var l in _scrollArea.ContentLayoutContainer.layoutItems ) {
			l.gameObj.ReleasePoolItem();
		}

		PopupUIManager.Shared.ListPop(this, true);
	}

	#endregion OVERRIDE_FUNCTIONS
}
