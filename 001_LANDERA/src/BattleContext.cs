/*
 * Tracks the running state of one battle for the player side: gold, score, experience, chests
 * collected, wave count, the action block rate table, the fever gauge, and the hero party. The
 * static Shared property picks a context by the current scene type, and other context classes
 * supply their own instance for the other modes. Init clears old subscribers and the party,
 * rebuilds the party, and resets the counters; AdvanceTime then drives the fever countdown and the
 * sister unit each frame. Most setters raise matching events, so UI code can follow the values by
 * subscribing.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDERA.Multi;
public class BattleContext
{
	public delegate void ScoredChestListDelegate(List<ScoredChestData> scored_chests);

	public event IntDelegate OnChangedGold;
	public event LongDelegate OnChangedScore;
	public event IntDelegate OnChangedScoredHeroChest;
	public event IntDelegate OnChangedScoredWeaponChest;
	public event IntDelegate OnChangedScoredRuneChest;
	public event IntDelegate OnChangedScoredBreadChest;
	public event IntDelegate OnChangedScoredEventChest;
	public event IntDelegate OnChangedScoredSecretChest;
	public event IntDelegate OnChangedScoredTreasureChest;
	public event IntDelegate OnChangedScoredRingChest;
	public event ScoredChestListDelegate OnChangedScoredChests;

	public event IntDelegate OnChangedStageWaveCount;
	public event ActionBlocRateDelegate OnChangedActionBloackRate;
	public event FeverStateDelegate OnChangedFeverState;
	public event FloatDelegate OnChangedFeverAmount;
	public event IntDelegate OnChangedFeverNumber;

	public event IntDelegate OnRunFriend;

	/// <summary>
	/// Of these constants, only kFEVER_DURATION_SEC (used by LeftFeverDurationRatio) and
	/// kUSABLE_FEVER (reused as a distance limit by MoveSisterInRandom and HandleRunFriend) are
	/// read here; the gauge itself is limited by the sis* fields below.
	/// </summary>
	public const float kMAX_FEVER = 300f;
	public const float kUSABLE_FEVER = 100;
	public const float kMIN_FEVER = 0;
	public const float kFEVER_DURATION_SEC = 2f;

	// property
	protected int currentGold;									// 현재 획득한 골드 합
	protected long currentScore;								// 현재 점수
	protected long currentGainExp;								// 현재 획득한 경험치 합
	protected int currentHeroChestCount;						// 현재 획득한 영웅 상자 수
	protected int currentWeaponChestCount;						// 현재 획득한 무기 상자 수
	protected int currentBreadChestCount;
	protected int currentEventChestCount;
	protected int currentSecretChestCount;
	protected int currentTreasureChestCount;
	protected int currentRingChestCount;
	protected bool isSuccessEscort;								// 인질 구출 성공여부
	public bool gypsiAppearence;								// 아쿠타임중에 집시 출현 여부(지옥에서만 표시됨)
	protected int currentWaveCount;								// 현재 진행한 웨이브 수
	public SisterUnit sister;									// 여동생 유닛
	/// <summary>
	/// sisAmount is the size of one fever stack and the threshold for READY, and sisMaxAmount is
	/// the clamp ceiling in FeverAmount, so the default holds at most 300 / 100 = 3 stacks.
	/// </summary>
	public int sisStackNum = 3;									// 아쿠타임(피버) 시작에 필요한 피버 스택의 갯수
	public float sisAmount = 100;								// 피버 스택의 1개당 양
	public float sisMaxAmount = 300;							// 피버 스택 최대치
	public int sisterLog;										// 피버 사용횟수
	protected BattleUnit[] userParty;							// 유저 파티
	public BattleUnit HelperUnit;								// 도우미 유닛
	public BattleUnit friendUnit;								// 굴러온 친구 유닛(멀티)

	/// <summary>
	/// Seconds left in the current fever. It is loaded when the state enters FEVER and counted down
	/// by AdvanceFever.
	/// </summary>
	protected float leftFeverDurationSec;
	/// <summary>
	/// Heroes are placed at kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * slot, and the sister appears one
	/// gap behind the back line.
	/// </summary>
	protected float kHERO_SPAWN_OFFSET = 120f;
	protected float kHERO_SPAWN_GAP = 80f;

	/// <summary>
	/// Holds the lazily created instance that Shared returns for the BATTLE, Dungeon and Secret
	/// scenes; Purge releases it.
	/// </summary>
	private static BattleContext _shared = null;

	// 전투 데이터(used by this class:read or write, used by others:read only)
	public class ScoredChestData
	{ 
		public BattleChestType chestType;
		public string resourceID;
	}
	/// <summary>
	/// Ordered record of every chest scored, with its resource ID. ScoredChests and the change
	/// event expose this same list rather than a copy.
	/// </summary>
	private List<ScoredChestData> scoredChests = new List<ScoredChestData>();

	// fever gauge
	public enum FeverState 
	{ 
		NONE,		
		FEVER, 
		READY, 
		FEVERFINISHED,
	}

	// static member
	static BattleUnitDelegate bjp;

	// 행동 불가 비율 테이블
	public Dictionary<SkillInvokeType, float> actionBlockRateTable = new Dictionary<SkillInvokeType, float>();

	public BattleContext()
	{

	}
 
	/// <summary>
	/// Returns null for any scene type not listed, so callers in other scenes get no context. The
	/// PvP, RPvP, RAID, Practice, Soul and TW branches return those classes' own Shared values,
	/// which must be BattleContext instances to compile.
	/// </summary>
	public static BattleContext Shared 
	{
		get 
		{
			if(BattleWorldManager.CurrentSceneType == SceneType.BATTLE 
					|| BattleWorldManager.CurrentSceneType == SceneType.Dungeon 
					|| BattleWorldManager.CurrentSceneType == SceneType.Secret)
			{
				if(_shared == null)
					_shared = new BattleContext();
				return _shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.PVP)
			{
				return PvPContext.Shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.RPvP)
			{
				return RPvPContext.Shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
			{
				return RaidContext.Shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.Practice)
			{
				return PracticeContext.Shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.Soul)
			{
				return SoulContext.Shared;
			}
			else if(BattleWorldManager.CurrentSceneType == SceneType.TW)
			{
				return TWContext.Shared;
			}
			else
				return null;
		}
	}
	/// <summary>
	/// Purge this instance.
	/// </summary>
	public static void Purge()
	{
		// Only the locally cached instance is disposed; the contexts returned for other scene
		// types are not affected.
		if(_shared != null)
			_shared.Dispose();
			
		_shared = null;
	}
	
	// Init
	public virtual void Init()
	{
		// Clear runs first so that old fever, action block and wave listeners and the previous
		// party are gone before new values are set. Gold and score listeners survive, so they
		// receive the reset to 0.
		Clear();
		
		SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100);
		
		CurrentFeverState = FeverState.NONE;
		FeverAmount = 0;
		
		BuildUserParty();
		
		//스코어관련
		CurrentGainExp = 0;
		
		//웨이브
		CurrentWaveCount = 0;
		
		//골드
		CurrentGold = 0;
		
		//점수
		CurrentScore = 0;

		// Subscriptions are added on every Init call, while ClearDelegate only drops this class's
		// own events.
		InitDelegate();
	}
	
	protected virtual void InitDelegate()
	{
		// OnSpawnedFoe adds each spawned foe's MaxHP to AllHP, building a running total of enemy
		// health for the stage.
		BattleFlowManager.Shared.StageManager.OnChangedWaveState += HandleChangedWaveState;
		BattleFlowManager.Shared.StageManager.OnSpawnedFoe += delegate (BattleUnit u) {
			BattleWorldManager.Shared.AllHP += u.MaxHP;
		};
	}
	
	protected virtual void Clear()
	{
		ClearDelegate();
		
		actionBlockRateTable.Clear();
		
		ClearUserParty();
	}
	
	protected virtual void ClearDelegate()
	{
		OnChangedFeverAmount = null;
		OnChangedActionBloackRate = null;
		OnChangedFeverState = null;
		
		OnChangedStageWaveCount = null;
	}
	
	private void Dispose()
	{
		Clear();
	}
	
	// AdvanceTime
	public virtual void AdvanceTime(float dt_sec)
	{
		// The fever countdown runs before the sister advances, so a fever that ends this frame has
		// already changed state when the sister updates.
		AdvanceFever(dt_sec);
		
		// AdvanceSister
		if(sister != null)
		{
			sister.AdvanceTime(dt_sec);
		}
	}
	
	// property, CurrentGold 
	public virtual void RunOnChangedGold(int e)
	{
		// Gold and score are raised through virtual Run methods, so a subclass can change how
		// notifications go out.
		if(OnChangedGold != null) OnChangedGold(e);
	}
	
	// property, CurrentScore 
	public virtual void RunOnChangedScore(long e)
	{
		if(OnChangedScore != null) OnChangedScore(e);
	}
	
	// 골드만 따로 관리
	public virtual int CurrentGold
	{
		// Setting the value, including through AddGold's +=, always raises OnChangedGold with the
		// new total.
		get { return currentGold; }
		protected set 
		{
			currentGold = value;
			
			RunOnChangedGold(CurrentGold);
		}
	}
	
	//점수만 따로 관리
	public virtual long CurrentScore
	{
		// Same pattern as CurrentGold: every assignment raises OnChangedScore.
		get { return currentScore; }
		protected set 
		{
			currentScore = value;
			
			RunOnChangedScore(CurrentScore);
		}
	}
	
	/// <summary>
	/// Strictly greater, so equalling the stored high score is not a new one.
	/// </summary>
	public virtual bool IsNewHighscore
	{
		get { return PlayerInfo.Shared.Highscore < CurrentScore; }
	}
	
	// 나머지를 묶어서 관리
	public virtual long CurrentGainExp
	{
		get { return currentGainExp; }
		protected set 
		{ 
			currentGainExp = value;
		}
	}

	// 골드만 추가
	public virtual void AddGold(int amount)
	{
		// A negative amount lowers the total, and the change event still fires.
		CurrentGold += amount;
	}
	
	//점수만 추가
	public virtual void AddScore(int amount)
	{
		// The int amount is widened into the long score total.
		CurrentScore += amount;
	}
		
	// 경험치만 추가
	public virtual void GainExp(int amount)
	{
		CurrentGainExp += amount;
	}
	
	// CurrentHeroChestCount
	public virtual void RunOnChangedScoredHeroChest(int e) { if(OnChangedScoredHeroChest != null) OnChangedScoredHeroChest(e); }
	public virtual void RunOnChangedScoredWeaponChest(int e) { if(OnChangedScoredWeaponChest != null) OnChangedScoredWeaponChest(e); }
	public virtual void RunOnChangedScoredRuneChest(int e) { if(OnChangedScoredRuneChest != null) OnChangedScoredRuneChest(e); }
	public virtual void RunOnChangedScoredBreadChest(int e) { if(OnChangedScoredBreadChest != null) OnChangedScoredBreadChest(e); }
	public virtual void RunOnChangedScoredEventChest(int e) { if(OnChangedScoredEventChest != null) OnChangedScoredEventChest(e); }
	public virtual void RunOnChangedScoredSecretChest(int e) { if(OnChangedScoredSecretChest != null) OnChangedScoredSecretChest(e); }
	public virtual void RunOnChangedScoredTreasureChest(int e) { if(OnChangedScoredTreasureChest != null) OnChangedScoredTreasureChest(e); }
	public virtual void RunOnChangedScoredRingChest(int e) { if(OnChangedScoredRingChest != null) OnChangedScoredRingChest(e); }
	public virtual void RunOnChangedScoredChests(List<ScoredChestData> e) { if(OnChangedScoredChests != null) OnChangedScoredChests(e);  }

	public virtual int CurrentHeroChestCount 
	{
		get{ return currentHeroChestCount; }
		protected set 
		{
			currentHeroChestCount = value;
			RunOnChangedScoredHeroChest(CurrentHeroChestCount);
		}
	}
	
	public virtual int CurrentWeaponChestCount 
	{
		get{ return currentWeaponChestCount; }
		protected set 
		{
			currentWeaponChestCount = value;
			RunOnChangedScoredWeaponChest(CurrentWeaponChestCount);
		}
	}
	
	public virtual int CurrentBreadChestCount
	{
		get{ return currentBreadChestCount; }	
		protected set 
		{
			currentBreadChestCount = value;
			RunOnChangedScoredBreadChest(CurrentBreadChestCount);
		}
	}
	
	public virtual int CurrentEventChestCount
	{
		get{ return currentEventChestCount; }	
		protected set 
		{
			currentEventChestCount = value;
			RunOnChangedScoredEventChest(currentEventChestCount);
		}
	}
	
	public virtual int CurrentSecretChestCount
	{
		get{ return currentSecretChestCount; }	
		protected set 
		{
			currentSecretChestCount = value;
			RunOnChangedScoredSecretChest(currentSecretChestCount);
		}
	}
	
	public virtual int CurrentTreasureChestCount
	{
		get{ return currentTreasureChestCount; }	
		protected set 
		{
			currentTreasureChestCount = value;
			RunOnChangedScoredTreasureChest(currentTreasureChestCount);
		}
	}
	
	public virtual int CurrentRingChestCount
	{
		get{ return currentRingChestCount; }	
		protected set 
		{
			currentRingChestCount = value;
			RunOnChangedScoredRingChest(currentRingChestCount);
		}
	}

	public bool IsSuccessEscort
	{
		get{ return isSuccessEscort; }
		set{ isSuccessEscort = value; }
	}

	public virtual List<ScoredChestData> ScoredChests { get { return scoredChests; } }
	
	// Chest
	public virtual void ScoreChest(BattleChestType chest_type)
	{
		// A chest type not matched below leaves rid null and changes no counter, but an entry is
		// still added to the list. For example, a WEAPON chest raises CurrentWeaponChestCount from
		// 2 to 3, raises its own event, then adds one entry and raises OnChangedScoredChests.
		BattleStageDefinition s_def = BattleFlowManager.Shared.StageManager.Definition;
		string rid = null;
		
		switch(chest_type)
		{
			case BattleChestType.HERO: 
			CurrentHeroChestCount += 1; 
			rid = s_def.HeroChestResourceID;
			break;
			case BattleChestType.WEAPON: 
			CurrentWeaponChestCount += 1; 
			rid = s_def.WeaponChestResourceID;
			break;
			case BattleChestType.BREAD: 
			CurrentBreadChestCount += 1; 
			rid = s_def.breadChestResourceID;  
			break;
			case BattleChestType.EVENT: 
			CurrentEventChestCount += 1; 
			rid = s_def.eventChestResourceID;  
			break;
			case BattleChestType.SECRET: 
			CurrentSecretChestCount += 1; 
			rid = s_def.secretChestResourceID;  
			break;
			case BattleChestType.TRESURE: 
			CurrentTreasureChestCount += 1; 
			rid = s_def.treasureChestResourceID;  
			break;
			case BattleChestType.RING: 
			CurrentRingChestCount += 1; 
			rid = s_def.ringChestResourceID;  
			break;
		}
		
		// 자원 ID 관리
		scoredChests.Add(new ScoredChestData{ chestType=chest_type, resourceID=rid });
		RunOnChangedScoredChests(scoredChests);
	}

	/// <summary>
	/// Counts the chest like ScoreChest but places its list entry at a given position.
	/// </summary>
	public virtual void ScoreChestInsert(BattleChestType chest_type, int insertIndex)
	{
		BattleStageDefinition s_def = BattleFlowManager.Shared.StageManager.Definition;
		string rid = null;
		
		switch(chest_type)
		{
		case BattleChestType.HERO: 
			CurrentHeroChestCount += 1; 
			rid = s_def.HeroChestResourceID;
			break;
		case BattleChestType.WEAPON: 
			CurrentWeaponChestCount += 1; 
			rid = s_def.WeaponChestResourceID;
			break;
		case BattleChestType.BREAD: 
			CurrentBreadChestCount += 1; 
			rid = s_def.breadChestResourceID;  
			break;
		case BattleChestType.EVENT: 
			CurrentEventChestCount += 1; 
			rid = s_def.eventChestResourceID;  
			break;
		case BattleChestType.SECRET: 
			CurrentSecretChestCount += 1; 
			rid = s_def.secretChestResourceID;  
			break;
		case BattleChestType.TRESURE: 
			CurrentTreasureChestCount += 1; 
			rid = s_def.treasureChestResourceID;  
			break;
		case BattleChestType.RING: 
			CurrentRingChestCount += 1; 
			rid = s_def.ringChestResourceID;  
			break;
		}

		// An index below 0 or past Count appends. An index equal to Count reaches Insert, which
		// also appends; with 3 entries, index 1 puts the new chest second.
		if(insertIndex < 0 || scoredChests.Count < insertIndex)
		{
			scoredChests.Add (new ScoredChestData{ chestType=chest_type, resourceID=rid });
		}
		else
		{
			scoredChests.Insert (insertIndex, new ScoredChestData{ chestType=chest_type, resourceID=rid });
		}
		
		// 자원 ID 관리
		RunOnChangedScoredChests(scoredChests);
	}
	
	// CurrentWaveCount
	public virtual void RunOnChangedStageWaveCount(int e) { if(OnChangedStageWaveCount != null) OnChangedStageWaveCount(e); }
	
	// TotalWaveCount
	public virtual int TotalStageWaveCount
	{
		// The number of waves in the current stage definition, read live from the stage manager
		// rather than stored.
		get { return BattleFlowManager.Shared.StageManager.Definition.waves.Count; }
	}
	
	// 현재 몇번쨰 웨이브 중인지 저장
	public virtual int CurrentWaveCount
	{
		// Raises OnChangedStageWaveCount on every assignment. Init resets it to 0, and only the
		// ACTIVE wave state increases it.
		get { return currentWaveCount; }
		set
		{
			currentWaveCount = value;
			RunOnChangedStageWaveCount(CurrentWaveCount);
		}
	}
	
	/// <summary>
	/// Only ACTIVE has an effect: each wave that becomes active adds one, so the first active wave
	/// brings the count to 1.
	/// </summary>
	void HandleChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch(wstate)
		{
		  case BattleStageManager.WaveState.WAIT :
			    
			    break;
		  case BattleStageManager.WaveState.ACTIVE :
			     
			     CurrentWaveCount += 1 ;
			     break;
		  case BattleStageManager.WaveState.FINISHED_SPAWN :

			     break;
		  case BattleStageManager.WaveState.FINISHED_WAVE :
			     
			     break;
		}
	}
	
	// ActionBlockRate
	public virtual void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e) { if(OnChangedActionBloackRate != null) OnChangedActionBloackRate(e); }
	
	/// <summary>
	/// Adds or overwrites the rate for one type, then passes the whole table, not just the changed
	/// entry, to listeners.
	/// </summary>
	public virtual void SetActionBlockRate(SkillInvokeType type, float rate_value)
	{
		actionBlockRateTable[type] = rate_value;
		RunOnChangedActionBloackRate(actionBlockRateTable);
	}
	
	// CurrentFeverState 
	public void RunOnChangedFeverState(FeverState e) { if(OnChangedFeverState != null) OnChangedFeverState(e); }
	
	/// <summary>
	/// The event fires only when the state really changes. Setting the same state again neither
	/// reloads the duration nor notifies listeners.
	/// </summary>
	public FeverState CurrentFeverState 
	{
		get { return currentFeverState; }
	    protected set { 
			FeverState currentFS = currentFeverState;
			currentFeverState = value;
			if(currentFS != currentFeverState) {
				// 이벤트를 처리할 기회 부여
				switch(currentFeverState) {
				case FeverState.FEVER:
					// 지속시간을 이벤트 상태로 부여
					SisterSkillDefinition sisDef = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
					// The fever length comes from the selected sister's skill definition, and
					// AdvanceFever counts it down.
					leftFeverDurationSec = sisDef.BgDuration;
					break;
				}
				RunOnChangedFeverState(currentFeverState);
			}
		}
	}
	
	private FeverState currentFeverState = FeverState.NONE;
	
	// FeverAmount
	public void RunOnChangedFeverAmount(float e) { if(OnChangedFeverAmount != null) OnChangedFeverAmount(e); }
	
	/// <summary>
	/// Every change clamps the value, checks whether the fever can become ready, recomputes the
	/// stack count and notifies listeners, in that order.
	/// </summary>
	public float FeverAmount
	{
		get { return feverAmount; }
		protected set
		{
			// With sisMaxAmount 300, setting 350 stores 300 and setting -10 stores 0.
			feverAmount = Mathf.Clamp(value, 0, sisMaxAmount);
			
			//여동생 스킬 활성화(아쿠타임 진입) 체크
			if(feverAmount >= sisAmount && CurrentFeverState == FeverState.NONE)
			{
				// READY is entered only from NONE. During FEVER or FEVERFINISHED, reaching a full
				// stack does not change the state here.
				CurrentFeverState = FeverState.READY;
				
				if(sister != null)
				{
					sister.Jump();
				}
                    
                // In RAID and RPvP sessions that are playing, the sister's jump is also sent to
                // the other peers.
                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
                {
                    if (MultiManager.MultiState == EMULTI_STATE.PLAYING)
                    {
                        MultiManager.SendRPC(RPCMessage.Build("RPC_Sister_Jump"));
                    }
                }
			}
			
			// Whole stacks, truncated: 250 / 100 gives FeverNumber 2, and 99 gives 0.
			FeverNumber = (int)(feverAmount / sisAmount);
			RunOnChangedFeverAmount(feverAmount);
			
			// 한개라도 쌓으면 여왕벌 점프 시킨다
			if(FeverNumber >= 1)
			{
				// Any full stack also lifts a grounded sister, even when the state did not just
				// become READY.
				if(sister != null && sister.CurrentState == SisterUnit.SisterState.Ground)
				{
					sister.Jump();
				}
			}
		}
	}
	
	protected float feverAmount = 0f;
	
	public void RunOnChangedFeverNumber(int e) { if(OnChangedFeverNumber != null) OnChangedFeverNumber(e); }
	
	/// <summary>
	/// Raises OnChangedFeverNumber only when the stack count changes, so repeated recomputation by
	/// FeverAmount does not send duplicates.
	/// </summary>
	public int FeverNumber
	{
		get { return feverNumber; }
		set
		{
			int before = feverNumber;
			feverNumber = value;
			if(feverNumber != before)
			{
				RunOnChangedFeverNumber(feverNumber);
			}
		}
	}
	
	protected int feverNumber;
	
	// AddFever
	public void AddFever(int block_count)
	{
		// The gain for a given number of blocks comes from ActionBlockSettings and goes through
		// the clamping setter.
		FeverAmount += ActionBlockSettings.Shared.GetFeverGain(block_count);
	}

	/// <summary>
	/// Adds to the current amount rather than replacing it, so the clamp and the READY check still
	/// apply.
	/// </summary>
	public void SetFever(float amount)
	{
		FeverAmount += amount;
	}
	
	/// <summary>
	/// Remaining time over the 2-second constant: with 1 second left this gives 0.5.
	/// </summary>
	public float LeftFeverDurationRatio
	{
		get { return leftFeverDurationSec / kFEVER_DURATION_SEC; }
	}

	// AdvanceFever
	protected void AdvanceFever(float dt_sec)
	{
		// Only FEVER counts down. The other states keep leftFeverDurationSec unchanged.
		switch(CurrentFeverState)
		{
		case FeverState.NONE :

			break;
		case FeverState.FEVER :
			
			// A large dt can push the time below zero; any value at or below zero ends the fever
			// this frame.
			leftFeverDurationSec -= dt_sec;
			if(leftFeverDurationSec <= 0)
			{
				CurrentFeverState = FeverState.FEVERFINISHED;
			}
			break;
		}
	}

	/// <summary>
	/// Spends one stack to start the fever and puts the sister into her skill animation.
	/// </summary>
	public void ActivateFever()
	{
		//여왕벌 스킬 사용횟수 로깅
		if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.Practice)
        {
			PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.USE_SKILL, PlayerInfo.Shared.SelectedSister, 1);
		}
			
		// The state is set before the stack is spent. Entering FEVER loads the duration, and
		// because the state is no longer NONE, the setter's READY branch cannot fire.
		CurrentFeverState = FeverState.FEVER;
		// The subtraction goes through the setter, so 250 becomes 150 and FeverNumber drops from 2
		// to 1 with an event.
		FeverAmount -= sisAmount;

		if(sister != null)
		{
            sister.StopMove();
			sister.CurrentState = SisterUnit.SisterState.Skill;

			// The winter variation uses its own skill start clip. Both clips call
			// MoveSisterInRandom on completion, which returns at once while the sister is still in
			// the Skill state.
			switch(sister.Variation)
			{
			case SisterUnit.SisterVariation.SIS_WINTER:
				
				sister.Fbx.Play("s05_skill_start", delegate(object o){
					MoveSisterInRandom(sister);
				}
				);
				break;
			default:

				sister.Fbx.Play("attack", delegate(object o){
					MoveSisterInRandom(sister);
				}
				);
				break;
			}
        }

		sisterLog++;
	}

	/// <summary>
	/// Decides what follows a fever: back to READY if stacks remain, otherwise NONE.
	/// </summary>
	public void FinishFever()
	{
        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            if (MultiManager.MultiState == EMULTI_STATE.PLAYING)
            {
                if (FeverNumber >= 1)
                {
                    // The flag sent to peers is false when stacks remain and true when the gauge
                    // is spent, matching the branch below.
                    MultiManager.SendRPC(RPCMessage.Build("RPC_Sister_Finish", false));
                }
                else
                {
                    MultiManager.SendRPC(RPCMessage.Build("RPC_Sister_Finish", true));
                }
            }
        }

        // With 150 left and sisAmount 100, FeverNumber is 1, so the sister stays airborne and
        // another fever can start.
        if (FeverNumber >= 1)
		{
			CurrentFeverState = FeverState.READY;

			if(sister != null)
			{
				sister.CurrentState = SisterUnit.SisterState.Air;
				sister.Jump();
			}
		}
		else
		{
			CurrentFeverState = FeverState.NONE;
			// When the battle is waiting for its result, the state still becomes NONE, but the
			// sister is not brought down.
			if(BattleController.Shared.CurrentState == BattleController.State.RESULT_READY)
                return;
			
			if(sister != null)
			{
				sister.Down();
			}
		}
	}

	/// <summary>
	/// A party with zero members never counts as failed; a non-empty party fails once no hero is
	/// alive.
	/// </summary>
	public virtual bool IsFailed
	{
		get { return userParty.Length > 0 && LiveHeroCount == 0; }
	}
	
	/// <summary>
	/// Counts every party slot whose unit reports IsAlive, including a friend unit swapped in by
	/// HandleRunFriend.
	/// </summary>
	public virtual int LiveHeroCount
	{
		get
		{
			int retV = 0;
			foreach(BattleUnit u in userParty)
			{
				if(u.IsAlive)
					retV++;
			}
			return retV;
		}	
	}

	/// <summary>
	/// Disposes each hero and ends with no party array.
	/// </summary>
	protected virtual void ClearUserParty()
	{
		if(userParty != null)
		{
			foreach(BattleUnit u in userParty)
			{
				// Each Dispose is wrapped so that an exception from one unit does not stop the
				// rest from being disposed.
				try
				{
					u.Dispose();
				}
				catch 
				{
					
				}
			}
			
			userParty = null;
		}
		
		userParty = null;
	}
	
	public virtual BattleUnit[] GetHeroes()
	{
		return userParty;
	}

	public virtual void BuildUserParty()
	{
		// Slots follow the order of PlayerInfo's party, and each slot index also becomes the
		// unit's UnitID.
		userParty = new BattleUnit[PlayerInfo.Shared.party.Count];
		
		for(int pos=0; pos<PlayerInfo.Shared.party.Count; pos++)
		{
			BattleUnitDefinition def = PlayerInfo.Shared.party[pos];
			BattleUnit heroUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(), BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
			// The flag is reset for each hero and set again only when the buff definition has no
			// state ID, so its value after the loop reflects the last hero handled.
			ActionBlockManager.Shared.abilityBuff = false;

            // buff apply
            if (!(string.IsNullOrEmpty(PlayerInfo.Shared.BuffKey)) && PlayerInfo.Shared.IsApplyBuff)
			{
				AbilityBuffDefinition abilBuffDef = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>(PlayerInfo.Shared.BuffKey);
                if (abilBuffDef != null)
                {
                    // A buff with a state ID becomes a passive on the hero; one without it is
                    // marked through the manager flag instead.
                    if (!string.IsNullOrEmpty(abilBuffDef.AddStateID))
                        heroUnit.AddPassiveKey (abilBuffDef.AddStateID);
                    else
                        ActionBlockManager.Shared.abilityBuff = true;
				}
			}

			heroUnit.OwnWeapon = def.OwnWeapon;
			heroUnit.Setup(def, 1.0f);
			// ally colors
			heroUnit.isEnemy = false;
			
			heroUnit.SetOwnUnitUI();
			
			// Slots 0, 1 and 2 land at X = 120, 200 and 280.
			heroUnit.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * pos;
			
			//유저파티에 적용
			userParty[pos] = heroUnit;
			
			//유닛들 배치
			heroUnit.UnitID = pos;
			
			// A party entry whose key is not found as a unit definition in the local database is
			// treated as the helper unit.
			BattleUnitDefinition bDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(def.key);
			if(bDef == null)
			{
				HelperUnit = heroUnit;
			}

			// The leader's slot goes to leaderNum and gets the death handler. All other slots are
			// added to memberNum, which is appended to, not reset, here.
			if(def.key == PlayerInfo.Shared.LeaderUnitID)
			{
				ActionBlockManager.Shared.leaderNum = pos;
				heroUnit.OnBeganDead += BattleUnitDead_ChangeLeader;				// 리더가 죽었을때
                heroUnit.isLeader = true;
			}
			else
			{
				ActionBlockManager.Shared.memberNum.Add(pos);
			}
		}
		
		// Pooling runs once after every hero has been spawned.
		ResourceManager.Shared.PoolingDefault();
	}

	// 리더 죽었을때 다음 리더 찾아서 지정
	public void BattleUnitDead_ChangeLeader(BattleUnit u)
	{
        // Runs only for a unit that has an info UI and is still marked as leader, so a second call
        // for the same unit does nothing.
        if (u.battleUnitInfoUI == null || !u.isLeader) return;
		
		// The handover is scheduled through MuInterval.SetUnique instead of running inside the
		// death callback.
		MuInterval.SetUnique(delegate(int runcount) {
			for(int i=0; i<userParty.Length; i++)
			{
				// The first other living hero in slot order becomes leader. If none is alive, the
				// dead unit keeps the flag.
				if(userParty[i] != u && userParty[i].IsAlive)
				{
					u.battleUnitInfoUI.SetLeader(false);
                    u.isLeader = false;
					userParty[i].battleUnitInfoUI.SetLeader(true);
                    userParty[i].isLeader = true;
					// Subscribing the new leader lets leadership pass again when that unit also
					// dies.
					userParty[i].OnBeganDead += BattleUnitDead_ChangeLeader;
					break;
				}
            }
		}, 0.5f, 1);
        
	}

	// 여친 보여주기
    public void HandleSisterAppear()
    {
        // No sister is created when none is selected or when the world disables sisters; sister
        // then stays unset, which the null checks elsewhere handle.
        if (PlayerInfo.Shared.SelectedSister == null)
            return;
        if (BattleWorldManager.Shared.isNoSister)
            return;

        // The sister spawns one hero gap behind the player side's back-line unit, at y -152 and
        // depth 200. Her variation is parsed from the selected sister key, and Enum.Parse throws
        // if the key names no variation.
        SisterSkillDefinition sDef = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);

        // appear sister unit
        sister = SisterUnit.NewSister(sDef.Id, BattleWorldManager.Shared.tmLayerBattleUnit, new Vector3(BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerSide).PosX - kHERO_SPAWN_GAP, -152f, 200f));

        //variation을 preset으로 받아서 set;
        sister.Variation = (SisterUnit.SisterVariation)System.Enum.Parse(typeof(SisterUnit.SisterVariation), PlayerInfo.Shared.SelectedSister);
        sister.sisDefinition = sDef;

        // Starts the wandering loop, which then keeps itself going through animation and move
        // callbacks.
        MoveSisterInRandom(sister);
    }

    // 넌 덜렁덜렁 날라다니는 여동생
    public void MoveSisterInRandom(SisterUnit u)
	{
		// Returns while moving, when the battle awaits its result, or during a skill, so a
		// callback arriving in these states ends the loop until something else calls it again.
		if(u.CurrentState == SisterUnit.SisterState.Moving)
			return;

		if(BattleController.Shared.CurrentState == BattleController.State.RESULT_READY) return;

		if(u.CurrentState == SisterUnit.SisterState.Skill) return;
		
		// Distance is measured to the back-line hero. With no hero, front equals the sister's own
		// X and the distance is 0.
		float mypos = u.transform.position.x;
		BattleUnit heroUnit = BattleWorldManager.Shared.GetBackLineHero();
		float front = heroUnit == null ? mypos : heroUnit.PosX;		// 아무도 없을땐 여왕벌 앞 위치길이 0
		float frontdis = front - mypos;

		//거리 밖이면? 멈춘다
		if(frontdis <= kUSABLE_FEVER && frontdis >= -20)
		{
			// Within -20 to 100 of that hero, the sister stays in place and alternates cheer and
			// idle clips, calling this method again when each clip ends.
			if (u.cheerAnimation == u.unitCheerAnim)
			{
				u.cheerAnimation = u.unitIdleAnim;
			}
			else if (u.cheerAnimation == u.unitIdleAnim)
			{
				u.cheerAnimation = u.unitCheerAnim;
			}

            u.Fbx.Play(u.cheerAnimation, delegate(object o) {
				MoveSisterInRandom(u);       
			}
			);
		}
		else
		{
			// Out of range while already marked as moving, the sister pauses first and retries
			// through MuInterval instead of starting a new move at once.
			if(u.ismoving)
			{
				u.ismoving = false;
				u.PauseMove();
				MuInterval.SetUnique(delegate(int runcount) {
					MoveSisterInRandom(u);
				}, 0.3f, 1);
				return;
			}

			u.ResumeMove();

			//이동 설정
			Vector2[] movePos = new Vector2[1];
			
			//멀어지면 왼쪽/오른쪽 거리 체크후 랜덤으로 다가간다.
			if(frontdis > kUSABLE_FEVER)
			{
				// More than 100 behind the hero, for example sister at 0 and hero at 150, she
				// heads for the player side's front line.
				movePos[0] = new Vector2(BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerSide), -152f);
			}
			//앞으로 들어올경우 뒤로 밀려남.
			else if(frontdis < -20)
			{
				// When the hero is more than 20 behind her, she moves to 50 behind that hero;
				// sister at 100 and hero at 70 gives a target of 20.
				movePos[0] = new Vector2(front - 50, -152f);
			}
			
			u.ismoving = true;
			// While airborne, the clip direction follows the target: a smaller X uses the backward
			// air clip.
			if(u.CurrentState == SisterUnit.SisterState.Air)
			{
				if(movePos[0].x < u.transform.position.x)
				{
					u.moveAnimation = u.unitMoveBackwardAnimAir;
				}
				else
				{
					u.moveAnimation = u.unitMoveForwardAnimAir;
				}
			}
			

			// When the move finishes, the loop runs again and the distance is checked anew.
			u.MoveTo(movePos, false, 1, delegate(SisterUnit sis) { MoveSisterInRandom(u); } );
		}
		
		
	}
	
	/// <summary>
	/// Swaps the waiting friend unit into the given unit's party slot, once.
	/// </summary>
	public void HandleRunFriend(BattleUnit unit)
	{
		//friend 유닛 교체
		if(friendUnit != null)
		{
            // The friend takes over the slot index and UnitID, so LiveHeroCount and IsFailed count
            // it from now on.
            userParty[unit.UnitID] = friendUnit;
            friendUnit.UnitID = unit.UnitID;
            BattleWorldManager.Shared.AddUnit(friendUnit);
            friendUnit.MoveRun();
            // It starts 100 units left of the camera's left edge and runs in, at the same y used
            // for the sister.
            friendUnit.PosX = ScreenHelper.Shared.CameraScreenLeft - kUSABLE_FEVER;
            friendUnit.PosY = -152f;

            if (friendUnit.SpManager != null)
            {
                friendUnit.SpManager.ChangeFriendBarSpr(friendUnit.UnitID);
            }
            if (OnRunFriend != null) OnRunFriend(friendUnit.UnitID);
            // Clearing the field means later calls do nothing until a new friend unit is assigned.
            friendUnit = null;
		}
	}

	/// <summary>
	/// The base context has no opposing party and returns null.
	/// </summary>
	public virtual BattleUnit[] GetAnotherParty()
	{
		return null;
	}

	/// <summary>
	/// Likewise, the base context returns null for the opposing sister.
	/// </summary>
	public virtual SisterUnit GetAnotherSister()
	{
		return null;
	}
}
