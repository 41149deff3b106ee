/*
 * Runs a bot-controlled action-block board. Awake registers a single shared instance, and Start
 * hooks battle-state and unit-death events. When the battle enters RUNNING from any state other
 * than PAUSE, the board is cleared and a rate table is subscribed to, so random block types follow
 * the current rates. AdvanceTime is called each tick. It spawns blocks on a timer up to eight,
 * advances every pooled block, regroups the board, and in some scene types advances the
 * auto-battle manager. Tapping a block removes its group and raises the bot events with the block
 * type, subtype index and removed count.
 */
using UnityEngine;
using System.Collections.Generic;

////bot이 action block을 처리할 수 있도록, batle context의 객체를 참조하는 클래스
public class BotActionBlockManager : ActionBlockManager 
{
	/// <summary>
	/// Set in Awake and cleared in Dispose; a second instance throws in Awake instead of replacing
	/// the first.
	/// </summary>
	static BotActionBlockManager _shared = null;
	public static new BotActionBlockManager Shared{
		get { return _shared; }
	}

	/// <summary>
	/// Both events are raised from HandleBlockTap after the group is removed, and both are set to
	/// null when the battle reaches FINISHED, which drops every subscriber.
	/// </summary>
	public event ActionBlockInvokeDelegate OnActionBlockInvokeBot;
	public event SkillActionInvokeDelegate OnSkillActionInvokeBot;


	/// <summary>
	/// Blocks both taps (IsActionBlockInvokable) and per-tick advancing (IsActionBlockRunable)
	/// while true.
	/// </summary>
	public bool isGameOver;

	/// <summary>
	/// A unit's index in this array is the subtype index of its hero-skill blocks, and Spawn,
	/// HandleBeganUnitDead and HandleUnitRevive all rely on that mapping.
	/// </summary>
	public BattleUnit[] ownUnits;


	#region MONO_BEHAVIOUR
	void Awake() 
	{	
		if( _shared != null)
			throw new System.Exception();
		
		_shared = this;	
	}
	
	void Start () 
	{
		// The spawn bounds are symmetric around zero: -444 on the left and 444 on the right.
		float stdW = 888f;
		blockLeftPos = -stdW / 2f;
		blockRightPos = stdW / 2f;

		// Reset removes these two handlers and Reactive adds them again; C# events keep
		// duplicates, so each extra add without a matching Reset makes the handler run once more.
		BattleController.Shared.OnChangedState 	+= HandleBattleController_OnChangedState;	
		BattleWorldManager.Shared.OnBeganUnitDead += HandleBeganUnitDead;

		// Spawning stays locked until the interval started in AddInitialBlocks reaches its last
		// run.
		IsSpawnLock = true;

		// abm is used by the RUNNING handler and by AdvanceTime, so both depend on Start having
		// run first.
		abm = new AutoBattleManager();
	}
	
	void OnDestroy() {
		this.Dispose();
	}

	void Dispose()
	{
		ActionBlockEffect.ClearAll();
		ClearAllBlocks();

		_shared = null;		
	}
	#endregion MONO_BEHAVIOUR
	

	///////로비 -> 다시 하기 시 이벤트 해제
	public void Reset()
	{
		// Unsubscribing goes through the shared singletons; if either is gone, the exception is
		// only logged.
		try {
			BattleController.Shared.OnChangedState 	-= HandleBattleController_OnChangedState;	
			BattleWorldManager.Shared.OnBeganUnitDead -= HandleBeganUnitDead;
		} catch(System.Exception e) {
			Debug.Log( e);
		}
	}

	///////이벤트 재활성화
	public void Reactive()
	{
		BattleController.Shared.OnChangedState 	+= HandleBattleController_OnChangedState;	
		BattleWorldManager.Shared.OnBeganUnitDead += HandleBeganUnitDead;
	}



	void HandleBattleController_OnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
	{
		switch(newstate)
		{
		case BattleController.State.START:
	        break;
			
	    case BattleController.State.RUNNING:
			// Resuming from PAUSE leaves the board and the auto-battle state as they were; any
			// other entry into RUNNING rebuilds the board, and toggles auto battle except in Soul
			// and TW scenes.
			if(oldstate != BattleController.State.PAUSE)
			{
				if( GlobalSceneManager.Shared.CurrentSceneType != SceneType.Soul &&
				    GlobalSceneManager.Shared.CurrentSceneType != SceneType.TW)
				    abm.ToggleIsActive(this);
				HandleRun();
			}
	        break;
			
	    case BattleController.State.FINISHED:
			// Removes the rate handler that HandleRun added, so later rate-table changes no longer
			// reach this board.
			BattleContext.Shared.OnChangedActionBloackRate -= RebuildRateDatas;
			OnActionBlockInvokeBot = null;
			OnSkillActionInvokeBot = null;

	        break;	
		}	
	}


	


	void HandleBeganUnitDead(BattleUnit u)
	{
		if(ownUnits == null)
			return;
		
		// The dead unit's index in ownUnits is the subtype to gray out; units not in the array
		// change nothing.
		int subtypeIndex = System.Array.IndexOf(ownUnits, u);

		if( subtypeIndex == -1)
			return;

		foreach(var block in activeBlocks)
		{
			if(block.SubtypeIndex == subtypeIndex)
				block.IsGray = true;
		}
	}

	#region VIRTUAL


	#region INITIAL_SETTING_METHODS
	void HandleRun()
	{
		ClearAllBlocks();
		// The subscription keeps the rate data current, and the direct call fills it immediately
		// from the present table.
		BattleContext.Shared.OnChangedActionBloackRate += RebuildRateDatas;
		RebuildRateDatas(BattleContext.Shared.actionBlockRateTable);

		spawnElapsedSec = 0f;
	}

	public override void HandleUnitRevive()
	{
		foreach(var block in activeBlocks)
		{
			// The index here comes from block.unitNumber; a gray block turns active again only
			// when that unit is alive.
			if(block.IsGray && ownUnits[block.unitNumber].IsAlive)
				block.IsGray = false;
		}
	}

	public override void ClearAllBlocks()
	{
		blockGroups.Clear();
		foreach(var block in activeBlocks)
		{
			// Blocks go back to the pool only if a pool exists, but activeBlocks is emptied either
			// way.
			if(ActionBlock.pool != null) 
				ActionBlock.pool.Release( block);
		}
		activeBlocks.Clear();
	}


	#region Initial Blocks

	
	/// Adds the initial blocks.
	public override void AddInitialBlocks() {
		this.IsSpawnLock = true;


		// Calls Spawn every 0.2 s, initialSpawnNum times. The run whose count equals
		// initialSpawnNum unlocks timed spawning and restarts its timer.
		MuInterval.SetUnique( (System.Int32 runcount) => {
			this.Spawn();
			
			if( runcount == ActionBlockSettings.Shared.initialSpawnNum) {
				this.IsSpawnLock = false;
				this.spawnElapsedSec = 0f;
			}
		}, 0.2f, ActionBlockSettings.Shared.initialSpawnNum).FireNow();

		// In PVP a streak of two or more wins cuts the spawn delay to 85%; for example, 2.0 s
		// becomes 1.7 s. At four or more, each enemy with an SP manager also gains 20 SP.
		if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
		{
			if( PvPPlayerInfo.Shared.StraightWin >= 2)
			{
				spawn_sec = ActionBlockSettings.Shared.spawnDelaySec * 0.85f;
				
			} else {
				spawn_sec = ActionBlockSettings.Shared.spawnDelaySec;
			}
			
			if( PvPPlayerInfo.Shared.StraightWin >= 4)
			{
				BattleUnit[] units = PvPContext.Shared.GetEnemies();
				
				foreach( BattleUnit u in units)
				{
					if( u.SpManager != null)
						u.SpManager.Sp +=20f;
				}
			}
		} else
			spawn_sec = ActionBlockSettings.Shared.spawnDelaySec;

		spawnElapsedSec = 0f;
	}
	#endregion Initial Blocks
	

	public override bool IsSpawnLock
	{
		get { return isSpawnLock; }
		protected set { isSpawnLock = value; }
	}

	/// actionblock을 조작 가능한지 확인
	public override bool IsActionBlockInvokable {
		get {
			// Taps need the controller, the stage and the UI all active; the per-tick check in
			// IsActionBlockRunable needs only the controller running and the game not over.
			return (BattleController.Shared.CurrentState == BattleController.State.RUNNING)
			&& (BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.RUNNING)
			&& (BattleUiManager.Shared.CurrentVisState == BattleUiManager.VisState.SHOWED)
			&& ( isGameOver == false);
		}
	}

	public override bool IsActionBlockRunable {
		get {
			return (BattleController.Shared.CurrentState == BattleController.State.RUNNING)
				&& ( isGameOver == false);
		}
	}


	#region ADVANCE_METHODS		
	/// Advances the time.
	public override void AdvanceTime(float dt_sec) {
		if( IsActionBlockRunable == false) {
			return;
		}
		AdvanceSpawnTime(dt_sec);
		AdvanceCooltime(dt_sec);

		// Iterates a copy, so a block whose update changes the pool's active list does not disturb
		// the loop.
		List<ActionBlock> ActiveList = ActionBlock.pool.ActiveList.Clone();
		for ( int i = 0; i < ActiveList.Count; ++i) {
			ActiveList[i].AdvanceTime( dt_sec);
		}

		RecalcBlockGroup();
		ActionBlockEffect.AdvanceActiveEffects(dt_sec);

		// && binds tighter than ||, so the auto-battle manager advances in RAID and TW only while
		// multiplayer is not PLAYING, and always in PVP and Soul.
		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID && LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING ||
		   GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW && LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING ||
		   GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP ||
		   GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul)
			abm.AdvanceTime(dt_sec);
	}
	#endregion ADVANCE_METHODS



	/// Advances the spawn time.
	private void AdvanceSpawnTime(float dt_sec) {
		if( IsSpawnLock == true) return;
		if( BattleController.Shared.IsBattleFinished == true) return;

		// Eight active blocks is the board limit; Spawn checks it again.
		if( activeBlocks.Count >= 8) return;

		float spawn_sec = this.spawn_sec;
		// The BOOST_BLOCK and URF world rules replace the spawn delay with the rule's blockValue
		// for this tick only.
		switch (BattleWorldManager.Shared.CurrentRule) {

		case WorldRule.BOOST_BLOCK:
			spawn_sec = BattleWorldManager.Shared.wrHandlerDefinition.blockValue;
			break;

		case WorldRule.URF:
			spawn_sec = BattleWorldManager.Shared.wrHandlerDefinition.blockValue;
			break;
		}


		spawnElapsedSec += dt_sec;
		// Catches up on missed spawns. For example, with a 1.5 s delay and 3.2 s elapsed, this
		// spawns twice and keeps 0.2 s. A failed spawn stops the loop, but its interval has
		// already been subtracted.
		while (spawnElapsedSec >= spawn_sec) {
			spawnElapsedSec -= spawn_sec;
			if (Spawn() == null) break;
		}
	}



	/// Spawn the specified SubtypeIndex.
	public override ActionBlock Spawn(ActionBlockType spawn_type = ActionBlockType.UNKNOWN, int subtype_index = -1 ) {
		if( activeBlocks.Count >= 8) {
			return null;
		}

		ActionBlock block = ActionBlock.pool.New();

		if(block == null) return null;

		block.transform.localScale = new Vector3(blockScaleMultiplier, blockScaleMultiplier, 1);

		block.Position = this.BlockSpawnPosition;
		block.CurrentChainState = ActionBlockChainState.ISOLATED;


		// UNKNOWN means the type is drawn from the rate table.
		if( spawn_type == ActionBlockType.UNKNOWN) {
			spawn_type = SkillCommon.SkillInvokeType2ActionBlockType(this.GetRandomSkillType());
		}

		int rand_subtype_index = 0;

		// Without an explicit index, only HERO_SKILL picks a subtype through GetSubtypeWithLeader;
		// every other type stays at subtype 0.
		if (subtype_index < 0) {
			switch( spawn_type ) {
			case ActionBlockType.HERO_SKILL	:	rand_subtype_index = GetSubtypeWithLeader();			break;
			
			}
		} else{
			rand_subtype_index = subtype_index;
		}

		block.SetBlock(spawn_type, rand_subtype_index);

		switch( spawn_type ) {
		case ActionBlockType.HERO_SKILL	:	
			// A hero-skill block starts gray when its slot has no unit or the unit is dead.
			BattleUnit unit = ownUnits[rand_subtype_index];

			if( unit == null)
				block.IsGray = true;
			else 
				block.IsGray = (unit.IsAlive == false);
			
		break;
		}
			
		block.OnBeganTouch += this.HandleBlockTap;
		block.OnChangedGroupBridgeVisible += HandleActionBlockChangedGroupBridgeVisible;
		
		// The slot index is taken before the block is added, so the new block moves to the end of
		// the row.
		Vector2 pos = GetBlockPosition(activeBlocks.Count);
		block.MoveTo(pos);


		activeBlocks.Add(block);

		block.ActiveButton(null);	

		return block;
	}


	void HandleActionBlockChangedGroupBridgeVisible(ActionBlock block) {
		// Fires only when the bridge becomes visible; the chain effect is placed 57 units left of
		// the block.
		if (block.GroupBridgeVisible == false) return;

		Vector2 pos = block.Position;
		pos.x -= 57;
		ActionBlockEffect.NewChain(this.transform, pos, block.SubtypeIndex);
		AudioManager.Shared.Play("SND_BLOCK_LINK");
	}

	#endregion ACTIONBLOCK_SPAWN_MANAGEMENT


	#region BLOCK_HANDLING

	public override SkillInvokeType GetRandomSkillType()
	{
		
		// rateDatas holds cumulative limits. With limits of 30, 70 and 100 and a rateSum of 100, a
		// roll of 50 selects the second entry.
		float randValue = Random.Range(0f, rateSum);

		foreach( RateData rd in rateDatas)
		{
			if( randValue <= rd.limit)
				return rd.type; 
		}

		// Reached only if no limit covers the roll.
		return rateDatas[ Random.Range(0, rateDatas.Count -1)].type;
	}

	protected override int GetSubtypeWithLeader() {

		// If the leader is dead, the first living unit among slots 0 to 2 becomes leader, and the
		// old leader takes that unit's member slot. For example, with leader 0 dead and
		// memberNum[0] equal to 1, unit 1 becomes leader and memberNum[0] becomes 0.
		if( ownUnits[leaderNum].IsDead == true ) {
			// choose next leader
			for (int i = 0; i < 3; ++i) {
				if( ownUnits[i].IsAlive == true) {
					if( memberNum[0] == i) memberNum[0] = leaderNum;
					else if( memberNum[1] == i) memberNum[1] = leaderNum;

					leaderNum = i;
					break;
				}
			}
		}	

		// When numRemainBlocks reaches zero, the leader and sub-unit counters refill from
		// BattleSettingData.
		if( numRemainBlocks == 0) {
			numRemainLeader = BattleSettingData.Shared.num_leader_block;
			numRemainSub1 = BattleSettingData.Shared.num_sub_block;
			numRemainSub2 = BattleSettingData.Shared.num_sub_block;
		}

		// The roll selects by counter ranges. With 4 leader, 2 sub1 and 2 sub2 blocks left, rolls
		// 0 to 3 pick the leader, 4 to 5 pick memberNum[0] and 6 to 7 pick memberNum[1]; the
		// chosen counter then drops by one.
		int rand = Random.Range(0, numRemainBlocks);
		if( rand < numRemainLeader) {
			numRemainLeader -= 1;
			return leaderNum;
		}

		if( rand < numRemainLeader + numRemainSub1) {
			numRemainSub1 -= 1;
			return memberNum[0];
		}

		numRemainSub2 -= 1;
		return memberNum[1];
	}



	

	#region INPUT_HANDLING


	

	public override void HandleBlockTap( ButtonBaseController btn ) {

		// 막는 것 처리
		if( IsActionBlockInvokable == false) {
			return;
		}

		var block = btn as ActionBlock;
		// An ungrouped block is handled as a group of one.
		var group = GetBlockGroup(block);
		if (group == null) {
			group = new System.Collections.Generic.List<ActionBlock>();
			group.Add(block);
		}

		// The count, type and subtype are read before RemoveBlocks, because removal empties the
		// group.
		int num_removed_block = group.Count;
		ActionBlockType ity = group[0].CurrentBlockType;
		int tappedSubtypeIndex = group[0].SubtypeIndex;


		RemoveBlocks(group);
		MoveAllBlocks();
		RecalcBlockGroup();
		
		if (OnActionBlockInvokeBot != null) {
			OnActionBlockInvokeBot(ity, tappedSubtypeIndex, num_removed_block);
		}
		
		// The block event always fires, but the skill event is skipped when the tapped block is
		// gray.
		if (OnSkillActionInvokeBot != null && block.IsGray == false) {
			OnSkillActionInvokeBot(SkillCommon.ActionBlockType2SkillActType(ity), tappedSubtypeIndex, num_removed_block);
		}


	}
	#endregion INPUT_HANDLING

	protected override float ActionBlockHalfWidth {
		get {
			// With a scale multiplier of 1, this gives 45 - 500 = -455.
			return (90f * blockScaleMultiplier * 0.5f) - 500f;
		}
	}


	public bool isOwnUnit(BattleUnit u)
	{
		if( ownUnits == null) return false;

		// Checks only the first three slots; a null slot ends the search with false, and units
		// match by UniqueID.
		for(int i = 0; i< 3; ++i)
		{
			if (ownUnits[i] == null)
				return false;

			if (ownUnits[i].UniqueID == u.UniqueID)
				return true;
		}
		
		return false;
	}

	#region ACTIONBLOCKEFFECT
	protected void ClearActionBlockEffects() {
		ActionBlockEffect.ClearAll();
	}
	#endregion ACTIONBLOCKEFFECT
	#endregion BLOCK_HANDLING


	#endregion VIRTUAL





}
