/*
 * Runs the battle's action-block bar: a pooled row of at most eight tappable blocks that spawn on
 * a timer at one end and slide toward the other. Start builds the pool and subscribes to battle
 * events. Entering RUNNING clears the bar and builds the weighted skill-type table, and
 * AddInitialBlocks then spawns the opening blocks and unlocks timed spawning. Each AdvanceTime
 * call ticks the blocks, the spawn timer and the tap cooldown, then regroups runs of up to three
 * stopped, matching blocks. Tapping a block removes its whole group, closes the gap and raises the
 * invoke events with the group's type, subtype and size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using JsonFx.Json;
using LANDERA;
using LANDERA.Multi;
using Debug = UnityEngine.Debug;

public class ActionBlockManager : MonoBehaviour
{

	/// <summary>
	/// Space between neighbouring blocks; with the block width each slot sits 24 + 90 = 114 units
	/// from the next, times blockScaleMultiplier.
	/// </summary>
	public const float kBLOCK_GAP = 24;
	public const float kACTION_BLOCK_WIDTH = 90;
	/// <summary>
	/// Cap checked by both Spawn and AdvanceSpawnTime; with eight blocks on the bar nothing new is
	/// created until some are removed.
	/// </summary>
	public const int kMAX_ACTION_BLOCK_COUNT = 8;

	protected float blockLeftPos;
	protected float blockRightPos;

	protected float blockScaleMultiplier = 1;

	/// <summary>
	/// Index into the hero list of the leader; GetSubtypeWithLeader may move it to a living hero
	/// when this one is dead.
	/// </summary>
	public int leaderNum;

	/// <summary>
	/// These are raised from HandleBlockTap after the tapped group is removed, and all three are
	/// set to null once the battle reaches FINISHED.
	/// </summary>
	public event ActionBlockInvokeDelegate OnActionBlockInvoke;
	public event SkillActionInvokeDelegate OnSkillActionInvoke;
	public event PassiveInvokeDelegate OnPassiveInvoke;

	//===================================================
	// singleton
	//===================================================
	private static ActionBlockManager _shared = null;
	public static ActionBlockManager Shared { get { return _shared; } }

	/// <summary>
	/// Registers the singleton and throws if one is already registered, so a second manager fails
	/// at load; Dispose clears it again. For rightward flow the background sprite's rotation is
	/// reset to zero.
	/// </summary>
	private void Awake()
	{
		if (_shared != null)
		{
			throw new Exception();
		}
		_shared = this;

		this.CurrentSpawnState = SpawnState.ACTIVE;
		this.CurrentBlockInvokeState = BlockInvokeState.ACTIVE;

		// 오른쪽으로 흐르는 액션 블락
		if (BattleSettingData.Shared.ActionBlockMovingDirectionRight)
		{
			var sprBack = KyExtension.GetChild(this.gameObject, "sprBack");
			sprBack.transform.localRotation = Quaternion.Euler(0, 0, 0);
		}
	}

	private void Start()
	{
		// Holds the full bar width; halving with integer division puts the edges at -444 and 444.
		var half_width = 888;

		this.blockLeftPos = -(half_width / 2);
		this.blockRightPos = (half_width / 2);

		// The pool is static: it is created only if absent, then always gets a new create handler
		// that parents fresh blocks under this manager, inactive, before 32 are made up front.
		if (ActionBlock.pool == null)
		{
			ActionBlock.pool = new SimplePool<ActionBlock>();
		}
		ActionBlock.pool.createHandler = () =>
		{
			var go = Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.ActionBlock)) as GameObject;
			go.transform.parent = this.transform;
			KyUtil.SetDeactive(go);
			var ab = go.GetComponent<ActionBlock>();

			return ab;
		};
		ActionBlock.pool.PreparePool(32);

		BattleController.Shared.OnChangedState += this.HandleBattleController_OnChangedState;
		BattleWorldManager.Shared.OnBeganUnitDead += this.HandleBeganUnitDead;

		// Timed spawning stays locked until AddInitialBlocks has done its opening spawns.
		this.IsSpawnLock = true;
	}

	private void OnDestroy()
	{
		this.Dispose();
	}

	/// <summary>
	/// Returns every block to the pool, drops the static materials and the pool itself, and clears
	/// Shared so a later manager can register in Awake. A failure while clearing the pool is only
	/// logged, so _shared is still reset.
	/// </summary>
	private void Dispose()
	{
		ActionBlockEffect.ClearAll();
		this.ClearAllBlocks();

		ActionBlock.GrayMaterial = null;
		ActionBlock.NormalMaterial = null;

		try
		{
			ActionBlock.pool.PoolClearGameObject();
			ActionBlock.pool = null;

		}
		catch (Exception e)
		{
			Debug.Log(e);
		}

		_shared = null;
	}

	/// <summary>
	/// RUNNING reached from any state but PAUSE rebuilds the bar, so resuming from pause keeps the
	/// current blocks. FINISHED unhooks rate-table updates and drops every invoke listener.
	/// </summary>
	private void HandleBattleController_OnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
	{
		switch (newstate)
		{
			case BattleController.State.START:
				break;
			case BattleController.State.RUNNING:
				if (oldstate != BattleController.State.PAUSE)
				{
					this.HandleRun();
				}
				break;
			case BattleController.State.FINISHED:
				Debug.Log("ActionBlockManager:Finished");
				BattleContext.Shared.OnChangedActionBloackRate -= this.RebuildRateDatas;
				this.OnActionBlockInvoke = null;
				this.OnSkillActionInvoke = null;
				this.OnPassiveInvoke = null;

				break;
		}
	}

	/// <summary>
	/// Auto-play helper ticked from AdvanceTime while the battle runs; AutoButton switches it on
	/// and off.
	/// </summary>
	public AutoBattleManager abm = new AutoBattleManager();

	/// <summary>
	/// Hero indices of the two non-leader members; GetSubtypeWithLeader reads entries 0 and 1, so
	/// it needs at least two entries before a HERO_SKILL block is spawned without a subtype.
	/// </summary>
	public List<int> memberNum = new List<int>();

	/// <summary>
	/// Greys out a dead hero's blocks, matching HERO_SKILL blocks on SubtypeIndex and PASSIVE
	/// blocks on unitNumber against the hero's position in GetHeroes. Monster deaths and units
	/// missing from the hero list change nothing.
	/// </summary>
	private void HandleBeganUnitDead(BattleUnit u)
	{
		if (u.IsMonster == true)
		{
			return;
		}

		var heroes = BattleContext.Shared.GetHeroes();
		var unit_num = heroes.IndexOf(u);
		if (unit_num == -1)
		{
			Debug.LogWarning("not found HERO " + u.CharacterDefinition.name);
			return;
		}

		foreach (var ab in this.activeBlocks)
		{
			if (ab.SubtypeIndex == unit_num &&
				ab.CurrentBlockType == ActionBlockType.HERO_SKILL)
			{
				ab.IsGray = true;
			}
			if (ab.CurrentBlockType == ActionBlockType.PASSIVE &&
				ab.unitNumber == unit_num
				)
			{
				ab.IsGray = true;
			}
		}
	}

	/// <summary>
	/// Clears leftover blocks first, then subscribes so later rate-table changes rebuild the table;
	/// the FINISHED branch removes that handler again.
	/// </summary>
	private void HandleRun()
	{
		this.ClearAllBlocks();
		BattleContext.Shared.OnChangedActionBloackRate += this.RebuildRateDatas;

		this.RebuildRateDatas(BattleContext.Shared.actionBlockRateTable);

		this.spawnElapsedSec = 0;
	}

	/// <summary>
	/// Checks each grey block against the hero at its unitNumber and clears the grey once that hero
	/// is alive.
	/// </summary>
	public virtual void HandleUnitRevive()
	{
		var heroes = BattleContext.Shared.GetHeroes();
		foreach (var ab in this.activeBlocks)
		{
			if (ab.IsGray == true)
			{
				if (heroes[ab.unitNumber].IsAlive == true)
				{
					ab.IsGray = false;
				}
			}
		}
	}

	//===================================================
	// action blocks
	//===================================================
	protected float currentActionCooltimeSec = 1;

	/// <summary>
	/// Blocks on the bar in slot order; a block's index here is the slot GetBlockPosition and
	/// MoveAllBlocks send it to.
	/// </summary>
	protected List<ActionBlock> activeBlocks = new List<ActionBlock>();

	/// <summary>
	/// Counts of non-grey skill invokes by group size: index 0 for single blocks, 1 for pairs, 2
	/// for triples.
	/// </summary>
	public int[] blockLog = new int[3];

	/// <summary>
	/// Current groups, rebuilt by RecalcBlockGroup; each inner list is exactly what one tap
	/// removes.
	/// </summary>
	protected List<List<ActionBlock>> blockGroups = new List<List<ActionBlock>>();


	/// <summary>
	/// Groups only refer to the same blocks, so clearing them and releasing each active block
	/// leaves nothing behind.
	/// </summary>
	public virtual void ClearAllBlocks()
	{
		this.blockGroups.Clear();

		foreach (var block in this.activeBlocks)
		{
			ActionBlock.pool.Release(block);
		}

		this.activeBlocks.Clear();
	}

	/// <summary>
	/// Spawns the opening blocks through MuInterval, one every 0.2 seconds for initialSpawnNum runs
	/// with the first fired at once; on the run whose count equals initialSpawnNum it unlocks timed
	/// spawning and restarts the timer. In PvP, bought items add two leader blocks, shorten the
	/// spawn delay or raise every hero's SP.
	/// </summary>
	public virtual void AddInitialBlocks()
	{
		this.IsSpawnLock = true;

		//================================================
		// 초기 블락들이 생성됨
		//================================================

		MuInterval.SetUnique(
			runcount =>
			{
				this.Spawn(ActionBlockType.UNKNOWN, -1);
				if (runcount == ActionBlockSettings.Shared.initialSpawnNum)
				{
					this.IsSpawnLock = false;
					this.spawnElapsedSec = 0;
				}
			},
			0.2f, ActionBlockSettings.Shared.initialSpawnNum, false
		).FireNow();

		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
		{
			if (PvPWorldManager.ItemKeys.Contains("PVP_ITEM_1_ADDBLOCK"))
			{
				for (int i = 0; i < 2; i++)
				{
					// These leader blocks are spawned right away through Spawn, which ignores the
					// spawn lock, and they count toward the eight-block cap.
					this.Spawn(ActionBlockType.HERO_SKILL, leaderNum);
				}
			}
			if (PvPWorldManager.ItemKeys.Contains("PVP_ITEM_2_FASTGEN"))
			{
				// Example: a 2.0 second delay becomes 1.6 seconds.
				this.spawn_sec = ActionBlockSettings.Shared.spawnDelaySec * 0.8f;
			}
			else
			{
				this.spawn_sec = ActionBlockSettings.Shared.spawnDelaySec;
			}
			if (PvPWorldManager.ItemKeys.Contains("PVP_ITEM_3_SPUP"))
			{
				var heroes = PvPContext.Shared.GetHeroes();
				foreach (var hero in heroes)
				{
					if (hero.SpManager != null)
					{
						hero.SpManager.Sp += 50.0f;
					}
				}
			}
		}
		else
		{
			this.spawn_sec = ActionBlockSettings.Shared.spawnDelaySec;
		}

		this.spawnElapsedSec = 0;
	}

	public enum SpawnState
	{
		ACTIVE, INACTIVE
	}

	public enum BlockInvokeState
	{
		ACTIVE, INACTIVE
	}

	/// <summary>
	/// INACTIVE makes Spawn return null, stopping timed, initial and item spawns alike.
	/// </summary>
	public SpawnState CurrentSpawnState;

	/// <summary>
	/// Checked first in HandleBlockTap; INACTIVE ignores every tap.
	/// </summary>
	public BlockInvokeState CurrentBlockInvokeState;

	protected bool isSpawnLock;
	/// <summary>
	/// While true AdvanceSpawnTime adds no time, but direct Spawn calls still create blocks, which
	/// AddInitialBlocks relies on.
	/// </summary>
	public virtual bool IsSpawnLock
	{
		get { return this.isSpawnLock; }
		protected set
		{
			this.isSpawnLock = value;
		}
	}

	/// <summary>
	/// Taps count only while the battle is RUNNING, the stage is RUNNING and the battle UI is
	/// shown.
	/// </summary>
	public virtual bool IsActionBlockInvokable
	{
		get
		{
			return BattleController.Shared.CurrentState == BattleController.State.RUNNING &&
				BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.RUNNING &&
				BattleUiManager.Shared.CurrentVisState == BattleUiManager.VisState.SHOWED;
		}
	}

	/// <summary>
	/// Gates spawning, cooldown, grouping, effects and auto play in AdvanceTime; block movement is
	/// ticked before this check.
	/// </summary>
	public virtual bool IsActionBlockRunable
	{
		get
		{
			return BattleController.Shared.CurrentState == BattleController.State.RUNNING;
		}
	}

	/// <summary>
	/// Seconds accumulated while running; once it reaches 1 each later tick calls
	/// UpdateBlockPassiveVisual.
	/// </summary>
	float visualtime = 0;

	//==============================
	// update
	//==============================
	public virtual void AdvanceTime(float dt_sec)
	{
		var cloned = ActionBlock.pool.ActiveList.Clone();
		foreach (ActionBlock ab in cloned)
		{
			ab.AdvanceTime(dt_sec);
		}

		if (this.IsActionBlockRunable == false)
		{
			return;
		}

		this.AdvanceSpawnTime(dt_sec);
		this.AdvanceCooltime(dt_sec);
		this.RecalcBlockGroup();
		ActionBlockEffect.AdvanceActiveEffects(dt_sec);
		abm.AdvanceTime(dt_sec);
		
		this.visualtime += dt_sec;
		if (this.visualtime >= 1)
		{
			this.UpdateBlockPassiveVisual();
		}
	}

	/// <summary>
	/// Clamped to currentActionCooltimeSec by AdvanceCooltime, so it stops growing once the
	/// cooldown is ready.
	/// </summary>
	protected float elapsedActionCooltimeSec = 0;

	protected void AdvanceCooltime(float dt_sec)
	{
		this.elapsedActionCooltimeSec = Mathf.Min(this.currentActionCooltimeSec, this.elapsedActionCooltimeSec + dt_sec);
	}

	/// <summary>
	/// Returns true and restarts the cooldown only when the full cooldown has passed; the next
	/// length comes from the settings for block_num. With the starting values 0 and 1, the first
	/// action is ready after one second of AdvanceCooltime.
	/// </summary>
	protected bool TryPerformAction(int block_num)
	{
		if (this.elapsedActionCooltimeSec >= this.currentActionCooltimeSec)
		{
			this.elapsedActionCooltimeSec = 0;
			this.currentActionCooltimeSec = ActionBlockSettings.Shared.GetCooltime(block_num);
			Debug.Log("Block.Cooltime:" + this.currentActionCooltimeSec);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Start edge of the bar, half a block in from the edge: at scale 1 x is 444 - 45 = 399 for
	/// leftward flow or -399 for rightward; y is also half a block width.
	/// </summary>
	public virtual Vector2 BlockSpawnPosition
	{
		get
		{
			if (BattleSettingData.Shared.ActionBlockMovingDirectionRight == false)
			{
				return new Vector2(this.blockRightPos - this.ActionBlockHalfWidth, this.ActionBlockHalfWidth);
			}
			else
			{
				return new Vector2(this.blockLeftPos + this.ActionBlockHalfWidth, this.ActionBlockHalfWidth);
			}
		}
	}

	/// <summary>
	/// Slot 0, the end blocks travel toward: x = -399 for leftward flow or 399 for rightward at
	/// scale 1.
	/// </summary>
	public virtual Vector2 BlockRightEndPosition
	{
		get
		{
			if (BattleSettingData.Shared.ActionBlockMovingDirectionRight == false)
			{
				return new Vector2(this.blockLeftPos + this.ActionBlockHalfWidth, this.ActionBlockHalfWidth);
			}
			else
			{
				return new Vector2(this.blockRightPos - this.ActionBlockHalfWidth, this.ActionBlockHalfWidth);
			}
		}
	}

	protected virtual float ActionBlockHalfWidth
	{
		get { return kACTION_BLOCK_WIDTH * this.blockScaleMultiplier * .5f; }
	}

	/// <summary>
	/// Returns the live list itself, so callers see later additions and removals.
	/// </summary>
	public List<ActionBlock> GetActiveBlocks()
	{
		return this.activeBlocks;
	}

	public virtual List<List<ActionBlock>> GetActiveBlockGroups()
	{
		return this.blockGroups;
	}

	public int GetActiveBlockCount()
	{
		return this.activeBlocks.Count;
	}



	/// <summary>
	/// Base seconds between timed spawns; AddInitialBlocks overwrites it from the settings.
	/// </summary>
	protected float spawn_sec = 1.5f;
	protected float spawnElapsedSec = 0;

	/// <summary>
	/// When true, the spawn delay in force is multiplied by abilityBuffDelayRatio.
	/// </summary>
	public bool abilityBuff = false;

	/// <summary>
	/// Returns before adding time while spawning is locked, the battle is finished, the bar is full
	/// or the stage waits for a boss or hidden stage, so the timer is frozen rather than reset.
	/// BOOST_BLOCK and URF rules replace the delay with the rule's blockValue, and the ability buff
	/// then scales whichever delay applies.
	/// </summary>
	private void AdvanceSpawnTime(float dt_sec)
	{
		if (this.IsSpawnLock == true ||
			BattleController.Shared.IsBattleFinished == true
		) return;

		if (this.activeBlocks.Count >= kMAX_ACTION_BLOCK_COUNT)
		{
			return;
		}

		var stageRunState = BattleFlowManager.Shared.StageManager.CurrentRunState;
		if (stageRunState == BattleStageManager.RunState.BOSS_WAITING ||
			stageRunState == BattleStageManager.RunState.HIDDEN_WATING
		)
		{
			return;
		}

		var calc_spawn_sec = this.spawn_sec;
		switch (BattleWorldManager.Shared.CurrentRule)
		{
			case WorldRule.BOOST_BLOCK:
			case WorldRule.URF:
				calc_spawn_sec = BattleWorldManager.Shared.wrHandlerDefinition.blockValue;
				break;
		}
		if (this.abilityBuff == true) calc_spawn_sec *= ActionBlockSettings.Shared.abilityBuffDelayRatio;
		this.spawnElapsedSec += dt_sec;
		while (this.spawnElapsedSec >= calc_spawn_sec)
		{
			// Reset to zero rather than subtracting, so leftover time is dropped; the loop only
			// repeats when calc_spawn_sec is zero or less, and then ends once Spawn returns null
			// (the bar holds 8 blocks or spawning is inactive).
			this.spawnElapsedSec = 0;
			if (this.Spawn() == null) break;
		}
	}

	/// <summary>
	/// Takes a pooled block, puts it at the spawn point and sends it to the first free slot.
	/// UNKNOWN is rolled from the rate table; a negative subtype_index picks a hero for HERO_SKILL
	/// through GetSubtypeWithLeader and leaves other types at 0. Returns null when spawning is
	/// inactive or eight blocks already exist.
	/// </summary>
	public virtual ActionBlock Spawn(ActionBlockType spawn_type = ActionBlockType.UNKNOWN, int subtype_index = -1)
	{
		if (this.CurrentSpawnState == SpawnState.INACTIVE)
		{
			return null;
		}

		if (this.activeBlocks.Count >= kMAX_ACTION_BLOCK_COUNT)
		{
			return null;
		}

		var ab = ActionBlock.pool.New();
		ab.transform.localScale = new Vector3(this.blockScaleMultiplier, this.blockScaleMultiplier, 1);
		ab.Position = this.BlockSpawnPosition;

		ab.CurrentChainState = ActionBlockChainState.ISOLATED;



		// block type을 랜덤
		if (spawn_type == ActionBlockType.UNKNOWN)
		{
			spawn_type = SkillCommon.SkillInvokeType2ActionBlockType(GetRandomSkillType());
		}

		var subtype_index_calced = 0;

		if (subtype_index < 0)
		{
			switch (spawn_type)
			{
				case ActionBlockType.HERO_SKILL:
					subtype_index_calced = this.GetSubtypeWithLeader();
					break;
			}
		}
		else
		{
			switch (spawn_type)
			{
				case ActionBlockType.UNKNOWN:
				case ActionBlockType.HERO_SKILL:
					subtype_index_calced = subtype_index;
					break;
				case ActionBlockType.PASSIVE:
					subtype_index_calced = GetUnitSubtypeNum(subtype_index);
					break;
			}
		}
		// PASSIVE blocks get the raw subtype_index, while the liveness check below uses the pair
		// it maps to; example: subtype_index 3 sets the block with 3 and checks hero 1.
		if (spawn_type == ActionBlockType.PASSIVE)
		{
			ab.SetBlock(spawn_type, subtype_index);
		}
		else
		{
			ab.SetBlock(spawn_type, subtype_index_calced);
		}

		var heroes = BattleContext.Shared.GetHeroes();

		// A block spawned for an already dead hero starts grey, matching the blocks
		// HandleBeganUnitDead greyed. GUARDIAN blocks are never grey at spawn.
		switch (spawn_type)
		{
			case ActionBlockType.HERO_SKILL:
				var skillHero = heroes[subtype_index_calced];
				ab.IsGray = !skillHero.IsAlive;
				break;

			case ActionBlockType.PASSIVE:
				var passiveHero = heroes[subtype_index_calced];
				ab.IsGray = !passiveHero.IsAlive;
				break;

			case ActionBlockType.GUARDIAN:
				ab.IsGray = false;
				break;
		}

		ab.OnBeganTouch += this.HandleBlockTap;
		ab.OnChangedGroupBridgeVisible += this.HandleActionBlockChangedGroupBridgeVisible;

		// The count before adding is the first free slot, so the new block lines up behind the
		// existing ones.
		var pos = this.GetBlockPosition(this.activeBlocks.Count);
		ab.MoveTo(pos);

		this.activeBlocks.Add(ab);
		ab.ActiveButton(null);

		return ab;
	}

	/// <summary>
	/// Plays the chain effect and link sound when a block's bridge becomes visible. The offset of
	/// 57 is half the 114 slot pitch, the midpoint to the neighbouring slot on the left at scale 1.
	/// </summary>
	private void HandleActionBlockChangedGroupBridgeVisible(ActionBlock block)
	{
		if (block.GroupBridgeVisible == true)
		{
			var pos = block.Position;
			pos.x -= 57;
			ActionBlockEffect.NewChain(this.transform, pos, block.SubtypeIndex);
			AudioManager.Shared.Play("SND_BLOCK_LINK");
		}
	}

	/// <summary>
	/// Slots count from the destination end, each 114 units further toward the spawn side, times
	/// the scale. Leftward at scale 1: slot 2 is -399 + 228 = -171, and slot 7, the eighth, lands
	/// on the spawn point at 399.
	/// </summary>
	protected Vector2 GetBlockPosition(int index)
	{
		var off_x = (kBLOCK_GAP + kACTION_BLOCK_WIDTH) * index;
		if (BattleSettingData.Shared.ActionBlockMovingDirectionRight == false)
		{
			return new Vector2(this.BlockRightEndPosition.x + off_x * this.blockScaleMultiplier, this.ActionBlockHalfWidth);
		}
		else
		{
			return new Vector2(this.BlockRightEndPosition.x - off_x * this.blockScaleMultiplier, this.ActionBlockHalfWidth);
		}
	}

	//==============================
	// rate datas
	//==============================
	protected struct RateData
	{
		public SkillInvokeType type;
		public float limit;
	}

	protected List<RateData> rateDatas = new List<RateData>();

	/// <summary>
	/// Turns weights into cumulative limits in dictionary order. Example: weights 2, 1, 1 give
	/// limits 2, 3, 4 and rateSum 4. An empty table leaves no entries and rateSum 0.
	/// </summary>
	protected void RebuildRateDatas(Dictionary<SkillInvokeType, float> rate_table)
	{
		this.rateDatas.Clear();

		float sum = 0.0f;

		foreach (var each in rate_table)
		{
			this.rateDatas.Add(new RateData { type = each.Key, limit = each.Value + sum });
			sum += each.Value;
		}

		this.rateSum = sum;
	}

	protected float rateSum = 0;

	/// <summary>
	/// Draws a float in [0, rateSum] and returns the first type whose limit is at or above it; with
	/// limits 2, 3, 4 a pivot of 2.5 picks the second type.
	/// </summary>
	public virtual SkillInvokeType GetRandomSkillType()
	{
		var pivot = UnityEngine.Random.Range(0.0f, this.rateSum);
		foreach (var each in this.rateDatas)
		{
			if (pivot <= each.limit)
			{
				return each.type;
			}
		}

		return this.rateDatas[UnityEngine.Random.Range(0, this.rateDatas.Count - 1)].type;
	}

	/// <summary>
	/// Picks left in the current batch of hero-skill choices, refilled from the settings once all
	/// three are zero.
	/// </summary>
	protected int numRemainLeader = 0;
	protected int numRemainSub1 = 0;
	protected int numRemainSub2 = 0;

	protected int numRemainBlocks { get { return this.numRemainLeader + this.numRemainSub1 + this.numRemainSub2; } }

	/// <summary>
	/// Picks without replacement from a batch of num_leader_block leader picks and num_sub_block
	/// picks for each member. Example: 4 and 2 give 8 picks, so each full batch shows exactly four
	/// leader blocks. A dead leader is replaced by the first living hero among 0 to 2, which swaps
	/// into the member slot that hero held.
	/// </summary>
	protected virtual int GetSubtypeWithLeader()
	{
		var heroes = BattleContext.Shared.GetHeroes();
		if (heroes[leaderNum].IsDead)
		{
			for (int i = 0; i < 3; i++)
			{
				if (heroes[i].IsAlive)
				{
					if (memberNum[0] == i)
					{
						memberNum[0] = leaderNum;

					}
					else if (memberNum[1] == i)
					{
						memberNum[1] = leaderNum;
					}
					leaderNum = i;
					break;
				}
			}
		}
		if (this.numRemainBlocks == 0)
		{
			this.numRemainLeader = BattleSettingData.Shared.num_leader_block;
			this.numRemainSub1 = BattleSettingData.Shared.num_sub_block;
			this.numRemainSub2 = BattleSettingData.Shared.num_sub_block;
		}
		var rand = UnityEngine.Random.Range(0, this.numRemainBlocks);
		if (rand < this.numRemainLeader)
		{
			this.numRemainLeader--;
			return leaderNum;
		}
		else if (rand < this.numRemainLeader + this.numRemainSub1)
		{
			this.numRemainSub1--;
			return memberNum[0];
		}
		else
		{
			this.numRemainSub2--;
			return memberNum[1];
		}
	}

	//========================================================
	// 블록을 탭해서 발동함
	//========================================================
	public virtual void HandleBlockTap(ButtonBaseController btn)
	{
		// 발동 가능한 상황이 아닐 경우 스킵
		if (this.CurrentBlockInvokeState != BlockInvokeState.ACTIVE)
		{
			return;
		}
		// 발동 가능한 상황이 아닐 경우 스킵
		if (this.IsActionBlockInvokable == false)
		{
			return;
		}

		var tappedBlock = btn as ActionBlock;
		if (tappedBlock.CurrentMoveState != ActionBlock.MoveState.STOPPED)
		{
			return;
		}
		var group = this.GetBlockGroup(tappedBlock);
		if (group == null)
		{
			group = new List<ActionBlock>();
			group.Add(tappedBlock);
		}

		// 패시브 블락 턴
		if (tappedBlock.CurrentBlockType == ActionBlockType.PASSIVE)
		{
			// Only a non-grey block activates the SP tier in passiveNumber on the hero at
			// unitNumber, and in the listed multiplayer scenes the same activation is sent by RPC
			// while playing; a grey block is still consumed.
			if (tappedBlock.IsGray == false)
			{
				var heroes = BattleContext.Shared.GetHeroes();
				var targetUnit = heroes[tappedBlock.unitNumber];
				targetUnit.SpManager.ActivateSP(tappedBlock.passiveNumber);

				if (BattleWorldManager.CurrentSceneType == SceneType.RAID ||
					BattleWorldManager.CurrentSceneType == SceneType.RPvP ||
					BattleWorldManager.CurrentSceneType == SceneType.TW)
				{
					if (LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING)
					{
						MultiManager.SendRPC(RPCMessage.Build("RPC_SP_Activate", targetUnit.UniqueID, tappedBlock.passiveNumber));
					}
				}
			}

			ActionBlockEffect.NewInvoke(this.transform, tappedBlock.Position, tappedBlock.unitNumber);

			this.RemoveBlocks(group);
			this.MoveAllBlocks();
			this.RecalcBlockGroup();

			AudioManager.Shared.Play("SND_BLOCK_BANG");
			tappedBlock.RunOnTouched(tappedBlock);

			return;
		}

		// The guardian gauge is reset even when the guardian is dead, but the add-state and the
		// RPC happen only while it lives.
		if (tappedBlock.CurrentBlockType == ActionBlockType.GUARDIAN)
		{
			// 수호신 게이지, 리셋
			TWContext.Shared.GuardianChargeGauge = 0;

			if (TWContext.Shared.ownGuardian.IsAlive)
			{
				PassiveSkillHandler.InvokeOtherAddstate(
					BattleSettingData.Shared.guardianSetting.rp_addkey,
					TWContext.Shared.ownGuardian);

				MultiManager.SendRPC(RPCMessage.Build("TW_Guardian_Charge"));
			}

			ActionBlockEffect.NewInvoke(this.transform, tappedBlock.Position, 0);
			this.RemoveBlocks(group);
			this.MoveAllBlocks();
			this.RecalcBlockGroup();

			AudioManager.Shared.Play("SND_BLOCK_BANG");
			tappedBlock.RunOnTouched(tappedBlock);

			return;
		}

		// Read before RemoveBlocks, which hands the blocks back to the pool.
		var groupCount = group.Count;

		var first = group[0].CurrentBlockType;
		var index = group[0].SubtypeIndex;

		foreach (var bb in group)
		{
			ActionBlockEffect.NewInvoke(this.transform, bb.Position, bb.SubtypeIndex);
		}

		this.RemoveBlocks(group);
		this.MoveAllBlocks();
		this.RecalcBlockGroup();

		AudioManager.Shared.Play("SND_BLOCK_BANG");

		if (this.OnActionBlockInvoke != null)
		{
			this.OnActionBlockInvoke(first, index, groupCount);
		}

		// OnActionBlockInvoke and OnPassiveInvoke fire even for grey groups; only the skill event
		// and blockLog skip them. groupCount is 1 to 3, giving blockLog indices 0 to 2.
		if (this.OnSkillActionInvoke != null)
		{
			if (tappedBlock.IsGray == false)
			{
				this.OnSkillActionInvoke(SkillCommon.ActionBlockType2SkillActType(first), index, groupCount);

				// 블락로그
				this.blockLog[groupCount - 1]++;
			}
		}

		if (this.OnPassiveInvoke != null)
		{
			this.OnPassiveInvoke(groupCount, index);
		}

		// Touch callbacks run last, after the block has already been released to the pool.
		tappedBlock.RunOnTouched(tappedBlock);
	}

	/// <summary>
	/// 주안상단전에서 버튼 탭
	/// </summary>
	/// <param name="isPassive"></param>
	/// <param name="unitNum"></param>
	/// <param name="level"></param>
	public void HandleBlockTapRaid(bool isPassive, int unitNum, int level)
	{
		if (isPassive)
		{
			var heroes = RaidContext.Shared.GetFriends();
			heroes[unitNum].SpManager.ActivateSP(level);
		}
		else
		{
			var heroes = RaidContext.Shared.GetFriends();
			try
			{
				BattleUnit u = heroes[unitNum];
				if (u != null && u.IsAlive)
				{
					u.ActionManager.RunSkill(SkillInvokeType.AB_HERO_SKILL, level);
				}
			}
			catch (Exception e) { Debug.LogException(e); }
		}
	}





	//========================================================
	// 블락들의 동일 그룹 재계산 및 비주얼 컨트롤
	//========================================================
	protected void RecalcBlockGroup()
	{
		var stoppeds = new List<ActionBlock>();
		var movings = new List<List<ActionBlock>>();

		foreach (var each in this.activeBlocks)
		{
			if (each.CurrentMoveState == ActionBlock.MoveState.STOPPED)
			{
				stoppeds.Add(each);
			}
		}

		foreach (var each in this.blockGroups)
		{
			if (each.First().CurrentMoveState == ActionBlock.MoveState.MOVING)
			{
				movings.Add(each);
			}
		}

		this.blockGroups.Clear();

		// With nothing stopped, only the kept moving groups remain and the visuals are left
		// untouched.
		if (stoppeds.Count == 0)
		{
			this.blockGroups.AddRange(movings);
			return;
		}

		for (var i = 0; i < stoppeds.Count; ++i)
		{
			var first = stoppeds[i];
			var group = new List<ActionBlock>();
			group.Add(first);
			if (first.CurrentBlockType != ActionBlockType.UNKNOWN &&
				first.CurrentBlockType != ActionBlockType.PASSIVE &&
				first.CurrentBlockType != ActionBlockType.GUARDIAN
			)
			{
				var next_idx = i + 1;
				while (next_idx < stoppeds.Count && group.Count < 3)
				{
					var second = stoppeds[next_idx];
					if (second.CurrentBlockType == first.CurrentBlockType &&
						second.SubtypeIndex == first.SubtypeIndex &&
						second.CurrentMoveState == ActionBlock.MoveState.STOPPED &&
						second.IsGray == first.IsGray
					)
					{
						group.Add(second);
						++next_idx;
					}
					else
					{
						break;
					}
				}

				i += group.Count - 1;
			}

			this.blockGroups.Add(group);

		}

		this.blockGroups.AddRange(movings);

		this.UpdateBlockGroupVisual();
	}

	/// <summary>
	/// A single block is marked ISOLATED; a group marks every member GROUPED and lets its first
	/// block draw the group image.
	/// </summary>
	protected void UpdateBlockGroupVisual()
	{
		foreach (var groups in this.blockGroups)
		{
			if (groups.Count == 1)
			{
				groups[0].CurrentChainState = ActionBlockChainState.ISOLATED;
			}
			else
			{
				foreach (var each in groups)
				{
					each.CurrentChainState = ActionBlockChainState.GROUPED;
				}
				groups[0].ShowGroupImage(groups);
			}
		}
	}

	public void UpdateBlockPassiveVisual()
	{
	}

	/// <summary>
	/// Sends each block to the slot matching its list index, closing the gaps left by removed
	/// blocks.
	/// </summary>
	protected void MoveAllBlocks()
	{
		for (var i = 0; i < this.activeBlocks.Count; ++i)
		{
			var each = this.activeBlocks[i];
			each.MoveTo(this.GetBlockPosition(i));
		}
	}

	/// <summary>
	/// The group entry is matched by reference, so a list built in HandleBlockTap for an ungrouped
	/// block matches none and only its blocks are removed.
	/// </summary>
	protected void RemoveBlocks(List<ActionBlock> blocks)
	{
		for (var i = 0; i < this.blockGroups.Count; ++i)
		{
			var each = this.blockGroups[i];
			if (each == blocks)
			{
				this.blockGroups.RemoveAt(i);
				break;
			}
		}

		foreach (var block in blocks)
		{
			this.activeBlocks.Remove(block);
			ActionBlock.pool.Release(block);
		}
	}

	/// <summary>
	/// Null for a block not on the bar or not yet in any group, such as one that has not stopped
	/// since spawning.
	/// </summary>
	protected List<ActionBlock> GetBlockGroup(ActionBlock ab)
	{
		var targetIndex = this.activeBlocks.IndexOf(ab);

		if (targetIndex == -1)
		{
			return null;
		}

		return this.GetBlockGroup(targetIndex);
	}

	protected List<ActionBlock> GetBlockGroup(int target_index)
	{
		var targetBlock = this.activeBlocks[target_index];

		foreach (var group in this.blockGroups)
		{
			foreach (var each in group)
			{
				if (each == targetBlock)
				{
					return group;
				}
			}
		}

		return null;
	}

	public void AddSpDelegate(BattleUnit unit)
	{
		unit.SpManager.OnSpChanged += UpdateBlockPassiveVisual;
	}

	/// <summary>
	/// Maps an index to its pair: 0–1 give 0, 2–3 give 1, 4–5 give 2; any other value, negatives
	/// included, gives 0.
	/// </summary>
	public int GetUnitSubtypeNum(int num)
	{
		var subtype = 0;
		switch (num)
		{
			case 0:
			case 1: subtype = 0; break;
			case 2:
			case 3: subtype = 1; break;
			case 4:
			case 5: subtype = 2; break;
		}
		return subtype;
	}

	/// <summary>
	/// Greys every block of each group whose first block has unitNumber idx; blocks outside any
	/// group are left as they are.
	/// </summary>
	public void UpdateFriendBlockSprite(int idx)
	{
		foreach (var group in this.blockGroups)
		{
			if (group[0].unitNumber == idx)
			{
				foreach (var each in group)
				{
					each.IsGray = true;
				}
			}
		}
	}
}
