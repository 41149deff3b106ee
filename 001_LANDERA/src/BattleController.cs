/*
 * Drives one battle: a shared controller, picked by scene type, starts the flow managers and
 * tracks the battle state. Each frame it updates the time scale, camera, flow, context, village
 * units and queued gold drops. Wave events from the stage manager open and close a horizontal
 * movement window that units and the camera are held to, and foes spawning past it push its far
 * edge out. When a foe-side unit begins dying, its rewards are paid: experience at once, chests
 * spawned on the spot, and gold split into coins released over time by AdvanceTime. Run wires the
 * stage, world, fever and action-block handlers, so the wave and reward logic only reacts after
 * Run.
 */
using System.Collections.Generic;

using UnityEngine;

public class BattleController
{
	/// <summary>
	/// 전후로 이동 가능한 충분히 넓은 범위
	/// </summary>
	public const float kBACKWARD_MOVABLE_DISTANCE = 480;
	/// <summary>
	/// Forward reach of the movement window from the camera when a wave becomes active; the
	/// backward edge uses a fixed 576 instead of kBACKWARD_MOVABLE_DISTANCE, which only offsets the
	/// camera lock.
	/// </summary>
	public const float kFORWARD_MOVABLE_DISTANCE = 600;
	private const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
	private const int kFEVER_BLOCK_GAIN_COUNT = 8;

	protected TimeManager timeManager;

	public BattleController()
	{
		this.TimeManager = new TimeManager();
	}

	// shared singleton
	private static BattleController _shared = null;
	/// <summary>
	/// Only BATTLE, Dungeon and Secret scenes use the instance built by Create; the other listed
	/// scene types return their own controller's Shared, and any other scene type yields null, so
	/// callers outside a battle scene must handle null.
	/// </summary>
	public static BattleController Shared
	{
		get
		{
			if (BattleWorldManager.CurrentSceneType == SceneType.BATTLE ||
				BattleWorldManager.CurrentSceneType == SceneType.Dungeon ||
				BattleWorldManager.CurrentSceneType == SceneType.Secret)
			{
				return _shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.PVP)
			{
				return PvPController.Shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.RPvP)
			{
				return RPvPController.Shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.RAID)
			{
				return RaidController.Shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.Practice)
			{
				return PracticeController.Shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.Soul)
			{
				return SoulController.Shared;
			}
			else if (BattleWorldManager.CurrentSceneType == SceneType.TW )
			{
				return TWController.Shared;
			}
			return null;
		}
	}
	
	/// <summary>
	/// Fired with the new and previous state; only raised when the state actually changes.
	/// </summary>
	public delegate void BattleControllerStateDelegate(BattleController con, State newstate, State oldstate);
	public event BattleControllerStateDelegate OnChangedState;
	public event FloatDelegate OnAdvanceTime;
	
	public enum State : int
	{
		UNKNOWN = 0,
		START,
		READY_STAGE,
		RUNNING,
		PAUSE,
		RESULT_READY,
		RESULT,
		FINISHED,
	}
	
	public static void Create()
	{
		if (_shared == null) {
			_shared = new BattleController();
		}
	}

	/// <summary>
	/// Disposes the instance to drop its stage-manager subscriptions, then clears the reference so
	/// a later Create builds a fresh controller.
	/// </summary>
	public static void Purge()
	{
		if (_shared != null) {
			_shared.Dispose();
		}
        _shared = null;
	}
	
	public virtual TimeManager TimeManager
	{
		get {
			return timeManager;
		}
		// Assigning null (as Dispose does) simply detaches the manager; AdvanceTime then skips the
		// time-scale logic.
		protected set
		{
			if (timeManager != null) {
				timeManager = null;
			}
			timeManager = value;
		}
	}
	
	protected BattleController.State currentState;
	
	public BattleWorldManager World
	{
		get
		{
			return BattleWorldManager.Shared;
		}
	}
	
	public BattleContext Context
	{
		get
		{
			return BattleContext.Shared;
		}
	}
	
	public virtual BattleStageDefinition StageDefinition
	{
		get {
			return BattleFlowManager.Shared.StageManager.Definition;
		}
	}
	
	public virtual void RunOnChangedState(BattleController con, State newstate, State oldstate)
	{
		if (OnChangedState != null)
		{
			OnChangedState(con, newstate, oldstate);
		}
	}

	public virtual State CurrentState
	{
		get { return currentState; }
		// The world's run state is rewritten on every assignment, even an unchanged one: PAUSE
		// pauses the world and every other state, FINISHED included, sets it to RUNNING.
		set
		{
			var oldstate = currentState;
			currentState = value;
			switch (CurrentState)
			{
	            case State.PAUSE:
				    World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
					break;
				default:
				    World.CurrentRunState = BattleWorldManager.RunState.RUNNING;
					break;
			}
			if (oldstate != currentState)
			{
				RunOnChangedState(this, CurrentState, oldstate);
			}
		}
	}
	
	/// <summary>
	/// True for RESULT_READY, RESULT and FINISHED; PAUSE and earlier states count as still in
	/// battle.
	/// </summary>
	public virtual bool IsBattleFinished
	{
		get
		{
			switch (CurrentState) {
			case State.RESULT_READY:
			case State.RESULT:
			case State.FINISHED:
				return true;
			}
			return false;
		}
	}
	
	protected virtual void Dispose()
	{
		this.TimeManager = null;
		// Exceptions from the unsubscription, such as from a missing flow manager, are swallowed
		// so Purge still clears the instance.
		try
		{	
			BattleFlowManager.Shared.StageManager.OnChangedWaveState -= StageManager_OnChangedWaveState;
			BattleFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= StageManager_OnLastWaveFoeDieing;
			BattleFlowManager.Shared.StageManager.OnSpawnedFoe -= StageManager_OnSpawnedFoe;
		}
		catch
		{
		}
	}
	
	protected bool isInit = false;

	/// <summary>
	/// The isInit guard makes the stage and world subscriptions happen once per instance, so
	/// repeated Run or Reset calls do not add them again.
	/// </summary>
	protected virtual void OnetimeInit()
	{
		if (isInit) {
			return;
		}
		isInit = true;

		OnetimeInitDelegate();

		World.OnAddedUnit += HandleBattleWorld_OnAddedUnit;
		World.OnRemovedUnit += HandleBattleWorld_OnRemovedUnit;
	}

	protected virtual void OnetimeInitDelegate()
	{
		BattleFlowManager.Shared.StageManager.OnChangedWaveState += StageManager_OnChangedWaveState;
		BattleFlowManager.Shared.StageManager.OnLastWaveFoeDieing += StageManager_OnLastWaveFoeDieing;
		BattleFlowManager.Shared.StageManager.OnSpawnedFoe += StageManager_OnSpawnedFoe;
	}

	/// <summary>
	/// State goes START then READY_STAGE, raising OnChangedState twice; the flow manager is
	/// initialised before START and run between the two assignments.
	/// </summary>
	public virtual void Run()
	{
		OnetimeInit();

		Context.Init();
		BattleFlowManager.Shared.Init();
		CurrentState = State.START;
		BattleFlowManager.Shared.Run();
		Context.OnChangedFeverState += HandleContext_OnChangedFeverState;
		ActionBlockManager.Shared.OnActionBlockInvoke += HandleActionBlockManager_OnActionBlockInvokeInFever;
		
		// CAUTION
		CurrentState = State.READY_STAGE;
	}

	/// <summary>
	/// Setting FINISHED first notifies listeners that the old battle ended before the world is
	/// cleared and Run starts over.
	/// </summary>
	public virtual void Reset()
	{
		CurrentState = State.FINISHED;		
		World.Reset();
		Run();
	}

	public virtual void RunOnAdvanceTime(float e)
	{
		if (OnAdvanceTime != null)
		{
			OnAdvanceTime(e);
		}
	}

	/// <summary>
	/// The time manager is advanced by dt_sec divided by the current Time.timeScale; with a scale
	/// of 2 and dt_sec 0.02 it receives 0.01. That step is skipped at scale 0 to avoid dividing by
	/// zero, and the scale is then set to 0 while paused or to the manager's TimeMultiplier
	/// otherwise, taking effect from the next frame.
	/// </summary>
	public virtual void AdvanceTime(float dt_sec)
	{
		var realDTSec = dt_sec;
		// 타임 매니저가 있으면 타임 매니저를 기반으로 게임 속도(timeScale)를 다시 정한다.
		if (this.TimeManager != null)
		{
			// 실제 경과 시간에 게임의 속도를 나눈다
			if (Time.timeScale > 0.0f) {
				this.TimeManager.AdvanceTime(realDTSec * (1.0f / Time.timeScale));
			}
			if (this.CurrentState == State.PAUSE) {
				Time.timeScale = 0f;
			}
			else{
				Time.timeScale = this.TimeManager.TimeMultiplier;
			}
		}

		// The camera follows the player side's front-line unit; it is retargeted every frame
		// before it advances.
		if (MovingCamera.Shared != null)
		{
			MovingCamera.Shared.TargetUnit = World.GetFrontLineUnit(World.PlayerSide);
			MovingCamera.Shared.AdvanceTime(dt_sec);
		}		

		if (BattleFlowManager.Shared != null)
		{
			BattleFlowManager.Shared.AdvanceTime(dt_sec);
		}
		
		if (Context != null)
		{
			Context.AdvanceTime(dt_sec);
		}

		// Queued gold coins are counted down and spawned here, so gold drops only appear while
		// AdvanceTime is being called.
		AdvanceDropGold(dt_sec);

		foreach (VillageUnit vu in villageUnits) {
			vu.AdvanceTime(dt_sec);
		}
		AdvanceFever(dt_sec);

		if (BattleGoldUI.Shared != null)
		{
			BattleGoldUI.Shared.AdvanceTime(dt_sec);
		}
		RunOnAdvanceTime(dt_sec);
	}

	public List<VillageUnit> villageUnits = new List<VillageUnit>();

	protected float moveLockMinX = 0;
	public virtual float MoveLockMinX
	{
		get {
			return moveLockMinX;
		}
	}

	protected float moveLockMaxX = 10000;
	public virtual float MoveLockMaxX
	{
		get {
			return moveLockMaxX;
		}
	}
	
	protected bool isBattleFieldLocked = false;
	/// <summary>
	/// Changing the lock makes every unit in the world re-evaluate its position against the current
	/// MoveLockMinX and MoveLockMaxX.
	/// </summary>
	public virtual bool IsBattleFieldLocked
	{
		get {
			return isBattleFieldLocked;
		}
		protected set {
			isBattleFieldLocked = value;

			foreach( BattleUnit u in World.GetAllUnits() )
			{
				u.MoveManager.UpdateBattleFieldPositionState();
			}
		}
	}

	/// <summary>
	/// On ACTIVE the window is set around the camera: with the camera at x 1000 it becomes 424 to
	/// 1600. The bounds are written before the lock flag because setting the flag makes units read
	/// them. FINISHED_WAVE releases the lock but leaves the bounds as they were.
	/// </summary>
	private void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch (wstate)
		{
		case BattleStageManager.WaveState.ACTIVE:
			moveLockMinX = MovingCamera.Shared.Position.x - 576f;
			moveLockMaxX = MovingCamera.Shared.Position.x + kFORWARD_MOVABLE_DISTANCE;
			UpdateDebugFieldLockSprite();
			IsBattleFieldLocked = true;
			break;
		case BattleStageManager.WaveState.FINISHED_WAVE:
			IsBattleFieldLocked = false;
			break;
		}
	}

	private void HideDebugFieldLockSprite()
	{
	}
	
	private void UpdateDebugFieldLockSprite()
	{
	}

	/// <summary>
	/// Camera limits are the window shrunk by 480 on the near side and by half the view width on
	/// the far side; a window of 424 to 1600 with a 1280-wide view locks the camera between 904 and
	/// 960.
	/// </summary>
	private void UpdateCameraLock()
	{
		float viewSize = ScreenHelper.Shared.CameraViewSize.x / 2f;
		MovingCamera.Shared.LockCamera(MoveLockMinX + kBACKWARD_MOVABLE_DISTANCE, MoveLockMaxX - viewSize);
	}

	/// <summary>
	/// Opens the window to 0..100000 and frees the camera so it can advance past the last wave.
	/// </summary>
	private void StageManager_OnLastWaveFoeDieing()
	{
		moveLockMinX = 0;
		moveLockMaxX = 100000;
		MovingCamera.Shared.Unlock();
		MovingCamera.Shared.MaxCameraPosX = MoveLockMaxX;
	}

	/// <summary>
	/// Only while locked, the far edge moves out to two body widths behind the new foe, measured
	/// against its facing; a foe at 1700 with direction -1 and width 50 gives 1800, replacing 1600.
	/// The edge is only ever extended, never pulled back.
	/// </summary>
	private void StageManager_OnSpawnedFoe(BattleUnit u)
	{
		if (IsBattleFieldLocked)
		{	
			var posPlus = u.PosX + (-u.ArmySideDirectionValue * u.BodyCollider.size.x * 2);
			if (moveLockMaxX < posPlus) {
				moveLockMaxX = posPlus;
			}
			UpdateDebugFieldLockSprite();
			UpdateCameraLock();
			u.MoveManager.UpdateBattleFieldPositionState();
		}
	}

	private void HandleContext_OnChangedFeverState(BattleContext.FeverState state)
	{
		switch( state )
		{
		case BattleContext.FeverState.FEVERFINISHED:
			{
				HandleFeverEnded();
				break;
			}
		case BattleContext.FeverState.FEVER:
			{
				HandleFeverBegan();
				break;
			}
		}
	}

	private FeverModeVisualController feverVis;

	/// <summary>
	/// Finds the title object by name each time; if it or its sprite is absent the visual step is
	/// skipped but the fever invoke list is still cleared.
	/// </summary>
	private void HandleFeverBegan()
	{
		var feverTitleGo = GameObject.Find( "sprFever" );
		if( feverTitleGo != null )
		{
			feverTitleGo.SetLocalY( 0 );
			var spr = feverTitleGo.GetComponent<tk2dSprite>();
			if(spr != null)
			{
				spr.SetSprite( 5 );
			}
		}
		blockInvokesInFever.Clear();
	}

	private void AdvanceFever(float dt_sec)
	{
	}

	private void HandleActionBlockManager_OnActionBlockInvokeInFever(ActionBlockType type, int subtype, int level)
	{
	}

	private void HandleFeverEnded()
	{
		Context.FinishFever();
	}

	private List<int> blockInvokesInFever = new List<int>();

	private void HandleBattleWorld_OnAddedUnit(BattleUnit u)
	{
		u.OnBeganDead += HandleUnitBeganDead;
		u.OnEndedDead += HandleUnitEndedDead;
	}

	private void HandleBattleWorld_OnRemovedUnit(BattleUnit u)
	{
	}

	/// <summary>
	/// Rewards are paid when a foe-side unit starts dying, not when its death ends; player-side
	/// deaths do nothing here.
	/// </summary>
	private void HandleUnitBeganDead(BattleUnit u)
	{
		if (u.ArmySide == World.PlayerSide)
		{
		} else if (u.ArmySide == World.PlayerFoeSide)
		{
			DoUnitReward(u);
		}
	}

	private void HandleUnitEndedDead(BattleUnit u)
	{
		if (u.ArmySide == World.PlayerSide)
		{
		} else if (u.ArmySide == World.PlayerFoeSide)
		{
		}
	}
	
	protected Vector2 GetRewardDropPos(BattleUnit u)
	{
		Vector2 dropPos = u.DropPosition;
		return dropPos;
	}

	/// <summary>
	/// A NO_UNIT_DROP buff empties the unit's rewards before they are read, so only what GetRewards
	/// returns after that is paid. Chest resource IDs come from the stage definition of the
	/// controller for the current scene, and every chest is spawned at the unit's drop position
	/// with a handler that scores it when collected. Gold is only queued here and spawned later by
	/// AdvanceDropGold.
	/// </summary>
	protected void DoUnitReward(BattleUnit u)
	{
		if (u == null) {
			return;
		}

		// 드랍권 특성 처리
		var nobuff = u.BuffManager.GetBuffwithName( BaseBuff.BuffNameType.NO_UNIT_DROP );
		if( nobuff.Count > 0 )
		{
			u.ClearRewards();
		}

		var def = BattleController.Shared.StageDefinition;

		var dropPos = GetRewardDropPos(u);
		var rewards = u.GetRewards();
		foreach (var reward in rewards)
		{
			// 골드 드롭
			DropGold(reward, u);

			// 경험치 획득
			if (reward.ExpAmount > 0) {
				Context.GainExp(reward.ExpAmount);
			}

			// 상자 드롭
			for (var i = 0; i < reward.HeroChestAmount; ++i) {
				BattleDropItem.SpawnChest(BattleChestType.HERO, def.HeroChestResourceID, dropPos).OnScored += HandleDropHeroChest_OnScored;
			}
			for (var i = 0; i < reward.WeaponChestAmount; ++i) {
				BattleDropItem.SpawnChest(BattleChestType.WEAPON, def.WeaponChestResourceID, dropPos).OnScored += HandleDropWeaponChest_OnScored;
			}

			// 새로운 상자 드롭
			for( var i = 0; i < reward.BreadChestDropNum; ++i )
			{
				BattleDropItem.SpawnChest( BattleChestType.BREAD, def.breadChestResourceID, dropPos ).OnScored += HandleDropBreadChest_OnScored;
			}
			for( var i = 0; i < reward.EventChestDropNum; ++i )
			{
				BattleDropItem.SpawnChest( BattleChestType.EVENT, def.eventChestResourceID, dropPos ).OnScored += HandleDropEventChest_OnScored;
			}
			for( var i = 0; i < reward.SecretChestDropNum; ++i )
			{
				BattleDropItem.SpawnChest( BattleChestType.SECRET, def.secretChestResourceID, dropPos ).OnScored += HandleDropSecretChest_OnScored;
			}
			for( var i = 0; i < reward.TreasureChestDropNum; ++i )
			{
				BattleDropItem.SpawnChest( BattleChestType.TRESURE, def.treasureChestResourceID, dropPos ).OnScored += HandleDropTreasureChest_OnScored;
			}
			for( var i = 0; i < reward.RingChestDropNum; ++i )
			{
				BattleDropItem.SpawnChest( BattleChestType.RING, def.ringChestResourceID, dropPos ).OnScored += HandleDropRingChest_OnScored;
			}
		}
	}

	/// <summary>
	/// One queued coin: its gold amount, the unit whose drop position it spawns at, and the seconds
	/// left before it spawns.
	/// </summary>
	protected class DropGoldContext
	{
		public int amount = 0;
		public BattleUnit unit = null;
		public float leftSpawnSec = 0;

		public DropGoldContext()
		{
		}

		public void Dispose()
		{
			unit = null;
		}
	}
	/// <summary>
	/// 주어진 보상에 골드를 포함하고 있으면, 이를 드랍한다.
	/// </summary>
	protected void DropGold(BattleUnitReward r, BattleUnit u)
	{
		if (r.GoldAmount <= 0) {
			return;
		}
		var gold = r.GoldAmount;
		float goldPerDrop = (r.GoldAmount / r.GoldDropNum);
		// 드랍갯수가 홀수인 경우
		if (r.GoldDropNum % 2 != 0) {
			int amount = Mathf.CeilToInt(goldPerDrop);
			gold -= amount;
			AddDropGold(new DropGoldContext() {
				amount = amount,
				unit = u,
				leftSpawnSec = 0,
			});
		}
		// 5갯 = bundle(2)
		// 6갯 = bundle(3)
		// 7갯 = bundle(3)
		var bunCount = Mathf.FloorToInt(r.GoldDropNum / 2f);
		var arrayMin = new int[bunCount];
		var arrayMax = new int[bunCount];
		for (int i = 0; i < arrayMin.Length; i++) {
			// Each pair is symmetric around goldPerDrop so its two coins together stay near two
			// shares.
			var offset = goldPerDrop * Random.Range(0,0.4f);
			arrayMin[i] = Mathf.RoundToInt(goldPerDrop - offset);
			arrayMax[i] = Mathf.RoundToInt(goldPerDrop + offset);
			gold -= arrayMin[i];
			gold -= arrayMax[i];
		}
		if (gold != 0) {
			arrayMin[0] += gold;
			gold = 0;
		}

		var interval = r.GoldDropDurationSec / r.GoldDropNum;
		var startDelay = 0f;
		foreach (var gv in arrayMin) {
			startDelay += interval;
			AddDropGold(new DropGoldContext() {
				amount = gv,
				unit = u,
				leftSpawnSec = startDelay,
			});
		}
		foreach (var gv in arrayMax) {
			startDelay += interval;
			AddDropGold(new DropGoldContext() {
				amount = gv,
				unit = u,
				leftSpawnSec = startDelay,
			});
		}
	}

	/// <summary>
	/// 예약된 골드 드랍을 실행한다.
	/// </summary>
	protected void AdvanceDropGold(float dt_sec) {
		var count = reservedDropGolds.Count;
		for (int i = 0, idx = 0; i < count; i++) {
			var gv = reservedDropGolds[idx];
			gv.leftSpawnSec -= dt_sec;
			if (gv.leftSpawnSec <= 0) {
				// A coin is skipped when its amount is zero or below, which the leftover added to
				// the first min coin can cause.
				if (gv.amount > 0) {
					BattleDropItem.SpawnCoin(gv.amount, GetRewardDropPos(gv.unit)).OnScored += HandleDropGold_OnScored;
				}
				reservedDropGolds.RemoveAt(idx);
				// Rewards are cleared on the unit of whichever queued coin happens to empty the
				// whole queue, which may include coins from several units.
				if (reservedDropGolds.Count == 0) {
					gv.unit.ClearRewards();
				}
				gv.Dispose();
				gv = null;
			} else {
				idx++;
			}
		}
	}

	/// <summary>
	/// 드랍할게 대기 중인 골드 정보들
	/// </summary>
	protected List<DropGoldContext> reservedDropGolds = new List<DropGoldContext>();
	
	protected void AddDropGold(DropGoldContext c)
	{
		reservedDropGolds.Add(c);
	}
	
	public int ReservedDropGoldCount
	{
		get { return reservedDropGolds.Count; }
	}

	/// <summary>
	/// Adds the coin's amount to battle gold, truncated to an integer.
	/// </summary>
	protected void HandleDropGold_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.AddGold((int)itm.ItemAmount);
	}

	/// <summary>
	/// Each chest handler records the chest type in the battle context and adds it to the
	/// collected-chest UI.
	/// </summary>
	protected void HandleDropHeroChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.HERO);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.HERO);
	}

	protected void HandleDropWeaponChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.WEAPON);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.WEAPON);
	}

	protected void HandleDropBreadChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.BREAD);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.BREAD);
	}

	protected void HandleDropEventChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.EVENT);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.EVENT);
	}

	protected void HandleDropSecretChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.SECRET);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.SECRET);
	}

	protected void HandleDropTreasureChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.TRESURE);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.TRESURE);
	}

	protected void HandleDropRingChest_OnScored(BattleDropItem itm)
	{
		BattleContext.Shared.ScoreChest(BattleChestType.RING);
		BattleUiManager.Shared.ScoredChestUI.AddItem(BattleChestType.RING);
	}
}
