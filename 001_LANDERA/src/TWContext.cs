/*
 * Holds the per-battle state of a two-sided tower battle: gold, score, wave and chest counts,
 * enemy fever, both hero parties, and one guardian unit per side with its points, levels, part
 * visuals and upgrade history. Shared creates one instance on first use, and Purge throws it away.
 * Init empties the last battle's state, builds both parties, resets the counters and creates the
 * history lists, while BuildGuardian spawns the guardians and fills the part tables that the
 * parts-level setters read. Hero deaths and guardian damage add guardian points through event
 * handlers. Each rise in own points adds to the charge gauge, and a full gauge spawns a guardian
 * action block.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TWContext : BattleContext{
	#region new Block

	/// <summary>
	/// Enemy fever. The FeverAmountEnemy setter keeps it in [0, kMAX_FEVER], and it drops by 100
	/// each time a set takes it to 100 or more.
	/// </summary>
	private float feverAmountEnemy;
	private bool isActSister;

	#endregion
	
	public TWContext() {}
	
	#region Singleton
	/// <summary>
	/// Backing field for Shared. Purge sets it back to null, so the next access to Shared builds a
	/// new instance.
	/// </summary>
	private static TWContext _shared = null;
	#endregion
	
	/// <summary>
	/// Every chest scored by ScoreChest, in order. The same list object is passed to the change
	/// listeners.
	/// </summary>
	private List<ScoredChestData> scoredChests = new List<BattleContext.ScoredChestData>();
	
	public static TWContext Shared {
		get {
			if( _shared == null ) _shared = new TWContext();
			return _shared;
		}
	}
	
	/// <summary>
	/// Shared creates an instance whenever none exists, so the null check always passes. Calling
	/// Purge with no instance therefore builds one, disposes it and drops it.
	/// </summary>
	public static void Purge() {
		if( Shared != null )
			Shared.Dispose();
		
		_shared = null;
	}
	
	private BattleUnit[] enemyParty;
	/// <summary>
	/// Selects the entry in PlayerInfo's PvP wave and preset lists that BuildUserParty reads. The
	/// own guardian's death handler sets it to 2.
	/// </summary>
	public int ownPartyNumber;
	/// <summary>
	/// Index into TWData parties used by BuildEnemyParty. The enemy guardian's death handler sets
	/// it to 2.
	/// </summary>
	public int enemyPartyNumber;
	/// <summary>
	/// Counts how many times BuildUserParty has run. Its value goes into the tens digits of unit
	/// unique IDs, so each rebuild gives new IDs.
	/// </summary>
	public int ownSpawnNumber;
	public int enemySpawnNumber;

	//여기서 시스터 추가함
	#region Sister Block
	
	public BattleUnit ownGuardian;
	public BattleUnit enemyGuardian;
	/// <summary>
	/// Damage the own guardian has taken since it last earned points. It goes back to 0 each time
	/// it reaches guardianHPStandard.
	/// </summary>
	private float ownGuardianDmg;
	private float enemyGuardianDmg;
	/// <summary>
	/// Set at the end of BuildGuardian to the own guardian's MaxHP times GPAttackStandard. Both
	/// guardians' damage handlers use this value as their threshold.
	/// </summary>
	private float guardianHPStandard;
	private float _ownGP;
	private float _enemyGP;
	private int _ownGuardianLevel;
	private int _ownPartsLevel;
	
	private int _enemyGuardianLevel;
	private int _enemyPartsLevel;
	
	/// <summary>
	/// Three lists of part modifiers, indexed by parts level minus one. BuildGuardian fills them,
	/// and OwnPartsLevel reveals them.
	/// </summary>
	private List<BattleUnitPartsModifier>[] ownParts = new List<BattleUnitPartsModifier>[3];
	private List<BattleUnitPartsModifier>[] enemyParts = new List<BattleUnitPartsModifier>[3];
	
	#endregion
	
	/// <summary>
	/// TowerWar 전용 시스터 변수 모음
	/// </summary>
	#region Sister Block 2
	public GuardianData selectedGuardian;
	public GuardianData e_selectedGuardian;
	public int[] guardianUpgradeLevelList = new int[5];
	public int[] e_guardianUpgradeLevelList = new int[5];
	
	private float _guardianChargeGauge;
	
	public event VoidDelegate OnBuildGuardian;
	public event FloatDelegate OnOwnGPChanged;
	public event FloatDelegate OnEnemyGPChanged;
	public event IntDelegate OnOwnLevelChanged;
	public event IntDelegate OnEnemyLevelChanged;
	public event BoolDelegate OnOwnHistoryChanged;
	public event BoolDelegate OnEnemyHistoryChanged;
	#endregion
	
	/// <summary>
	/// Scored Chests
	/// </summary>
	#region Block Scored Chests
	
	public delegate void ScoredChestListDelegate( List<ScoredChestData> scored_chests );
	
	public event FloatDelegate OnGuardianChargeGaugeChanged;
	
	/// <summary>
	/// Set when a guardian block is spawned and cleared on the next frame. Within that frame,
	/// further full-gauge sets cannot spawn a second block.
	/// </summary>
	private bool isSpawningCharge;

	/// <summary>
	/// While true, the GuardianChargeGauge setter ignores every write, including the spawn check.
	/// </summary>
	public bool isGuardianLock;

	#endregion
	
	/// <summary>
	/// Implement overrides ...
	/// </summary>
	#region override sills
	
	protected override void InitDelegate() {
		base.InitDelegate();
	}
	
	protected override void ClearDelegate() {
		base.ClearDelegate();
		
	}
	
	#endregion
	
	/// <summary>
	/// Disposes both parties and empties the action block rate table and the delegates. base.Clear
	/// is not called here.
	/// </summary>
	protected override void Clear() {
		ClearDelegate();
		
		// clear tables ...		
		actionBlockRateTable.Clear();
		
		// party 정리 ...
		ClearUserParty();
	}
	
	private void Dispose() {
		Clear();
	}
	
	#region virtual 함수 override
	/// <summary>
	/// Clear runs first because it empties actionBlockRateTable. The hero skill rate is set after
	/// it so that this entry survives. The history lists are created at the end, and
	/// AddUpgradeHistory and AddEnemyUpgradeHistory need Init to have run first.
	/// </summary>
	public override void Init() {
		Clear();
		
		// 액션 블럭의 경우 BattleContext에서 처리하도록 함.
		SetActionBlockRate( SkillInvokeType.AB_HERO_SKILL, 100f );
		
		// current progress
		CurrentFeverState = FeverState.NONE;
		FeverAmount = 0;
			
		// set shared state information ...
		BuildUserParty();
		BuildEnemyParty();

		CurrentWaveCount = 0;
		CurrentGold = 0;
		CurrentScore = 0;
		
		// delegate initialization
		InitDelegate();
		
		upgradeHistory = new List<GuardianUpgradeDefinition>();
		e_upgradeHistory = new List<GuardianUpgradeDefinition>();
	}
	
	public override void AdvanceTime( float dt_sec ) {
		base.AdvanceTime( dt_sec );
	}
	
	public override void RunOnChangedGold(int e) {
		base.RunOnChangedGold(e);
	}
	public override void RunOnChangedScore(long e) {
		base.RunOnChangedScore(e);
	}
	
	/// <summary>
	/// The setter notifies listeners with the new value. AddGold writes through it, so every
	/// addition raises the event.
	/// </summary>
	public override int CurrentGold { 
		get {
			return currentGold;	
		}
		protected set {
			currentGold = value;
			RunOnChangedGold( CurrentGold );
		}
	}
	
	public override long CurrentScore { 
		get {
			return currentScore;	
		}
		protected set {
			currentScore = value;
			RunOnChangedScore( CurrentScore );
		}
	}
	
	/// <summary>
	/// Counts only a strictly higher score as a new highscore. A score equal to the stored
	/// highscore returns false.
	/// </summary>
	public override bool IsNewHighscore { get { return PlayerInfo.Shared.Highscore < CurrentScore; } }
	
	/// <summary>
	/// Unlike gold and score, changes to gained experience raise no event.
	/// </summary>
	public override long CurrentGainExp { 
		get {
			return currentGainExp;	
		}
		protected set {
			currentGainExp = value;
		}
	}
	
	public override void AddGold(int amount) {
		CurrentGold += amount;
	}
	
	public override void AddScore(int amount) {
		CurrentScore += amount;
	}
	
	public override void GainExp(int amount) {
		CurrentGainExp += amount;
	}

	public override void RunOnChangedScoredHeroChest(int e) {
		base.RunOnChangedScoredHeroChest(e);
	}
	public override void RunOnChangedScoredWeaponChest(int e) {
		base.RunOnChangedScoredWeaponChest(e);
	}
	public override void RunOnChangedScoredRuneChest(int e) {
		base.RunOnChangedScoredRuneChest(e);
	}
	public override void RunOnChangedScoredBreadChest(int e) {
		base.RunOnChangedScoredBreadChest(e);
	}
	
	public override void RunOnChangedScoredChests(List<ScoredChestData> e) {
		base.RunOnChangedScoredChests(e);
	}
	
	public override int CurrentHeroChestCount { 
		get {
			return currentHeroChestCount;	
		}
		protected set {
			currentHeroChestCount = value;
			RunOnChangedScoredHeroChest( CurrentHeroChestCount );
		}
	}
	
	public override int CurrentWeaponChestCount { 
		get {
			return currentWeaponChestCount; 	
		}
		protected set {
			currentWeaponChestCount = value;
			RunOnChangedScoredWeaponChest( CurrentWeaponChestCount );
		}
	}
	
	public override int CurrentBreadChestCount { 
		get {
			return currentBreadChestCount;	
		}
		protected set {
			currentBreadChestCount = value;
			RunOnChangedScoredBreadChest( CurrentBreadChestCount );
		}
	}
	
	public override List<ScoredChestData> ScoredChests {
		get { return scoredChests; }
	}
	
	/// <summary>
	/// Reads chest resource IDs from PvPFlowManager's stage definition. Each call increments one
	/// counter and appends one entry, then sends the whole list to listeners. For a chest type
	/// other than the three handled here, no counter changes, but an entry with a null resource ID
	/// is still appended.
	/// </summary>
	public override void ScoreChest( BattleChestType chest_type ) {
		BattleStageDefinition sdef = PvPFlowManager.Shared.StageManager.Definition;
		
		// chest data is synchronized ...
		string res_id = null;
		switch( chest_type ) {
			case BattleChestType.HERO:
				CurrentHeroChestCount++;
				res_id = sdef.HeroChestResourceID;
				break;
			
			case BattleChestType.WEAPON:
				CurrentWeaponChestCount++;
				res_id = sdef.WeaponChestResourceID;
				break;

			// 밥 상자 추가하기 ...
			case BattleChestType.BREAD:
				CurrentBreadChestCount++;
				res_id = sdef.breadChestResourceID;
				break;
		}
		
		scoredChests.Add( new BattleContext.ScoredChestData() { chestType = chest_type, resourceID = res_id } );
		RunOnChangedScoredChests( scoredChests );
	}

	public override void RunOnChangedStageWaveCount(int e) {
		base.RunOnChangedStageWaveCount(e);
	}
	
	public override int TotalStageWaveCount {
		// Read from TWFlowManager's stage definition, not from the PvPFlowManager definition that
		// ScoreChest uses.
		get { return TWFlowManager.Shared.StageManager.Definition.waves.Count; }
	}
	
	public override int CurrentWaveCount {
		get {
			return currentWaveCount;	
		}
		set {
			currentWaveCount = value;
			RunOnChangedStageWaveCount( CurrentWaveCount );
		}
	}
	
	// BattleStageManager State 와 연동 ...
	private void HandleChangedWaveState( BattleStageManager.WaveState wstate ) {
		// Only ACTIVE changes state: it increments CurrentWaveCount, which notifies wave
		// listeners. The other three states are ignored.
		switch( wstate ) {
		case BattleStageManager.WaveState.WAIT:
			break;
			
		case BattleStageManager.WaveState.ACTIVE:
			CurrentWaveCount++;
			break;
			
		case BattleStageManager.WaveState.FINISHED_SPAWN:
			break;
			
		case BattleStageManager.WaveState.FINISHED_WAVE:
			break;
		}
	}
	
	public override void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e) {
		base.RunOnChangedActionBloackRate(e);
	}
	
	public override void SetActionBlockRate( SkillInvokeType type, float rate_value ) {
		// The indexer adds the type or replaces its rate. Listeners receive the whole table, not
		// just the changed entry.
		actionBlockRateTable[type] = rate_value;
		RunOnChangedActionBloackRate( actionBlockRateTable );
	}
	
	/// <summary>
	/// The value is clamped first and then checked. HandleEnemyFeverActive subtracts from the
	/// backing field directly, so there is no second clamp or check. For example, at 90 adding 30
	/// gives 120 if kMAX_FEVER allows it; 100 is then subtracted, leaving 20, and the sister skill
	/// fires once. A set can trigger at most one activation.
	/// </summary>
	public float FeverAmountEnemy {
		get { return feverAmountEnemy; }
		set {
			feverAmountEnemy = Mathf.Clamp( value, 0, kMAX_FEVER );
			if( FeverAmountEnemy >= 100 )
				HandleEnemyFeverActive();
		}
	}
	
	public void HandleEnemyFeverActive() {
		this.feverAmountEnemy -= 100;
		SisterSkillHandler.Shared.ActivateSisterSkill( BattleWorldManager.Shared.E_Siskey, BattleWorldManager.Shared.PlayerFoeSide, false, false );
	}
	
	public void AddEnemyFever( int block_count ) {
		FeverAmountEnemy += ActionBlockSettings.Shared.GetFeverGain( block_count );
	}
	
	/// <summary>
	/// Adds amount to the current enemy fever rather than replacing it, so the clamp and the 100
	/// check still apply.
	/// </summary>
	public void SetEnemyFever(float amount) {
		FeverAmountEnemy += amount;
	}
	
	#endregion

	#region udpate party of user and enemy
	
	public override bool IsFailed { 
		get {
			// Failure needs a non-empty party, no living heroes and a dead own guardian all at
			// once. While the own guardian lives, this is false.
			return userParty.Length > 0 && LiveHeroCount == 0 && !ownGuardian.IsAlive;
		}
	}
	
	public override int LiveHeroCount {
		get {
			int count = 0;
			
			foreach( BattleUnit unit in userParty ) {
				if( unit.IsAlive ) ++count;
			}
			
			return count;
		}
	}
	
	/// <summary>
	/// Disposes both parties unit by unit. An exception from one unit's Dispose is swallowed so the
	/// remaining units still get disposed. Units are not removed from TWWorldManager here, unlike
	/// in the Build methods.
	/// </summary>
	protected override void ClearUserParty() {
		if( userParty != null ) {
			foreach( BattleUnit unit in userParty ) {
				try {
					unit.Dispose();
				} catch(Exception) {	
					
				}
			}
		}
		
		userParty = null;
		
		if( enemyParty != null ) {
			foreach( BattleUnit unit in enemyParty) {
				try {
					unit.Dispose();
				} catch(Exception) {	
					
				}
			}
		}
		enemyParty = null;
	}
	
	public override BattleUnit[] GetHeroes() {
		return userParty;
	}

	public BattleUnit[] GetEnemies() {
		return enemyParty;
	}
	
	/// <summary>
	/// Any previous user units are removed from the world and disposed before rebuilding. After
	/// Init's Clear the array is null, so this step is skipped.
	/// </summary>
	public override void BuildUserParty() {
		// clear party memory ...
		if( userParty != null ) {
			foreach( BattleUnit unit in userParty ) {
				TWWorldManager.Shared.RemoveUnit(unit);
				unit.Dispose();
			}
		}
		
		// The array size comes from PlayerInfo.party.Count, but the definitions come from
		// partyPvPWaves[ownPartyNumber]. That wave entry must have at least as many units as the
		// party.
		userParty = new BattleUnit[ PlayerInfo.Shared.party.Count ];
		
		int unit_id = 0;
		
		// The member list is emptied and rebuilt below. Every non-leader index is added to it, and
		// the leader's index goes to leaderNum instead.
		ActionBlockManager.Shared.memberNum.Clear();
		
		for( ; unit_id < PlayerInfo.Shared.party.Count; ++unit_id ) {
			BattleUnitDefinition def = PlayerInfo.Shared.partyPvPWaves[ownPartyNumber][unit_id];

			// 실제 유닛을 구축하자 우선 게임에 생산 ...
			BattleUnit result = BattleWorldManager.Shared.SpawnUnitOnSide(
				BattleUnit.New(BattleArmySide.UNKNOWN),
				BattleWorldManager.Shared.PlayerSide,
				"def.p_friend.party"
			);

			// Stats come from the database definition found by the wave entry's key name, while
			// the weapon is taken from the wave entry itself.
			BattleUnitDefinition impl = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>( def.GetDefinitionKeyName() );
			
			result.OwnWeapon = def.OwnWeapon;
			result.Setup( impl, 1f );
						
			result.isEnemy = false;
			result.SetOwnUnitUI();
			// Units are spaced 1.2 spawn gaps apart. For example, unit 2 sits at
			// kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * 2.4.
			result.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * unit_id * 1.2f;
			
			userParty[ unit_id ] = result;
			result.UnitID = unit_id;
			
			BattleUnitProps props = result.BaseProps;
			// Multiplies BaseProps' maxHp by tw_hp_revise, then sets current HP to MaxHP so the
			// unit starts full.
			props.maxHp = (float)props.maxHp * BattleSettingData.Shared.tw_hp_revise;
			result.CurrentHp = result.MaxHP;
			
			// ID = base + 1000 * party number + 10 * spawn number + unit index. For example,
			// uniqueNum 0, party 1, spawn 3 and unit 2 give 11032. BuildEnemyParty swaps the 10000
			// and 20000 bases. If uniqueNum is neither 0 nor 1, no ID is set. IDs stay distinct
			// only while the unit index is below 10 and 10 * spawn number + index stays below
			// 1000.
			if( TWSceneController.uniqueNum == 0 ) {
				result.SetUniqueID( (long)10000 + (long)1000 * (long)ownPartyNumber + (long)10 * (long)ownSpawnNumber + (long)unit_id ); //유저파티는 10000~
			}
			else if( TWSceneController.uniqueNum == 1 ) {
				result.SetUniqueID( (long)20000 + (long)1000 * (long)ownPartyNumber + (long)10 * (long)ownSpawnNumber + (long)unit_id ); //유저파티는 20000~
			}


			if( def.key == PlayerInfo.Shared._PvPWavesPresetManager.PresetList[ownPartyNumber].LeaderUnitID ) {
				ActionBlockManager.Shared.leaderNum = unit_id;
				result.isLeader = true;
			}
			else
				ActionBlockManager.Shared.memberNum.Add( unit_id );

			// 죽을 경우 전달 ...
			result.OnBeganDead += delegate (BattleUnit unit) {
				if( !result.isGhost ) {
					OwnGP += BattleSettingData.Shared.guardianSetting.gainGPDefeated;
					EnemyGP += BattleSettingData.Shared.guardianSetting.gainGPDefeatEnemy;
					HandleGPEffect( BattleSettingData.Shared.guardianSetting.gainGPDefeated, result.PosX);
				}
			};
		}
		
		// Incremented after the party is built, so the next build uses a new spawn digit in its
		// IDs.
		++ownSpawnNumber;
	}
	
	// 실제 유저의 party members 를 전투 유닛으로 변환 ...
	public void BuildEnemyParty() {
		// clear party memory ...
		if( enemyParty != null ) {
			foreach( BattleUnit unit in enemyParty ) {
				TWWorldManager.Shared.RemoveUnit(unit);
				unit.Dispose();
			}
		}
		
		// Enemy definitions come from TWData and are used as they are, with no database lookup and
		// no leader change to the action block managers.
		TWData.Party p = TWData.Get().parties[enemyPartyNumber];
		List<BattleUnitDefinition> animaList = p.members;
		
		enemyParty = new BattleUnit[ animaList.Count ];

		for( int unit_id = 0; unit_id < animaList.Count; ++unit_id ) {
			BattleUnit result = BattleWorldManager.Shared.SpawnUnitOnSide (
							BattleUnit.New(BattleArmySide.UNKNOWN),
							BattleWorldManager.Shared.PlayerFoeSide,
							"def.p_foe.party"
						);

			BattleUnitDefinition impl = animaList[unit_id];
			result.OwnWeapon = impl.OwnWeapon;

			result.Setup( impl, 1f );
			
			result.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * unit_id * 1.2f;
			enemyParty[ unit_id ] = result;
			result.UnitID = unit_id;
			BattleUnitProps props = result.BaseProps;
			props.maxHp = (float)props.maxHp * BattleSettingData.Shared.tw_hp_revise;
			result.CurrentHp = result.MaxHP;
			if( TWSceneController.uniqueNum == 0 ) {
				result.SetUniqueID( (long)20000 + (long)1000 * (long)enemyPartyNumber + (long)10 * (long)enemySpawnNumber + (long)unit_id ); //적파티는 20000~
			}
			else if( TWSceneController.uniqueNum == 1 ) {
				result.SetUniqueID( (long)10000 + (long)1000 * (long)enemyPartyNumber + (long)10 * (long)enemySpawnNumber + (long)unit_id ); //적파티는 10000~
			}
			if( impl.key == TWData.Get().parties[enemyPartyNumber].leader ) {
				enemyParty[unit_id].isLeader = true;
			}
			// 죽을 경우 전달 ...
			result.OnBeganDead += delegate (BattleUnit unit) {
				// The reverse of the user-side award, with no ghost check. Because OwnGP rises,
				// each enemy death also adds to the guardian charge gauge.
				EnemyGP += BattleSettingData.Shared.guardianSetting.gainGPDefeated;
				OwnGP += BattleSettingData.Shared.guardianSetting.gainGPDefeatEnemy;
				HandleGPEffect( BattleSettingData.Shared.guardianSetting.gainGPDefeatEnemy, result.PosX );
			};
		}
		
		ResourceManager.Shared.PoolingDefault();
		
		// The bot uses fixed indices: leader 0 and members 1 and 2, added whatever the party size.
		// It is then initialized with the new enemy units and switched on.
		BotActionBlockManager.Shared.leaderNum = 0;
		BotActionBlockManager.Shared.memberNum.Add( 1 );
		BotActionBlockManager.Shared.memberNum.Add( 2 );
		BotActionBlockManager.Shared.ownUnits = enemyParty;
		BotActionBlockManager.Shared.abm.Init(BotActionBlockManager.Shared);
		
		BotActionBlockManager.Shared.abm.ToggleIsActive(BotActionBlockManager.Shared);

		++enemySpawnNumber;
	}


	#endregion
	
	//여기서 시스터 추가함
	#region Methods about Sister
	
	public void BuildGuardian() {
		/*    선택된 시스터 로드 */
		selectedGuardian = LocalDatabase.Shared.GetDefinition<GuardianData>( PlayerInfo.Shared.SelectedSister );

		// The own guardian is a pooled object taken by the selected sister's visual ID.
		// BuildGuardian must run after the parties are built, because its death handlers walk
		// userParty and enemyParty.
		GameObject obj = ResourceManager.Shared.GrabPoolObject( selectedGuardian.visualID );
		BattleUnit gUnit = obj.GetComponent<BattleUnit>();
		
		ownGuardian = BattleWorldManager.Shared.SpawnUnitOnSide (
							gUnit,
							BattleWorldManager.Shared.PlayerSide,
							"def.friend.helper"
						);
		if( TWSceneController.uniqueNum == 0 ) {
			ownGuardian.SetUniqueID( (long)30000 ); //시스터고유id는 30000
		}
		else if( TWSceneController.uniqueNum == 1 ) {
			ownGuardian.SetUniqueID( (long)40000 ); //시스터고유id는 40000
		}
		// Both guardians are placed past the camera's right edge, own at +480 and enemy at +2000,
		// and are locked in place.
		ownGuardian.PosX = MovingCamera.Shared.CameraScreen.xMax + 480f;
		ownGuardian.IsMoveLock = true;
		
		// Each part modifier of a transcendence modifier is filed under the level of every parts
		// entry listing its key and then hidden. The exact type match skips subclasses. Each
		// partsData.level must be 1 to 3.
		ownParts[0] = new List<BattleUnitPartsModifier>();
		ownParts[1] = new List<BattleUnitPartsModifier>();
		ownParts[2] = new List<BattleUnitPartsModifier>();
		
		foreach( BattleUnitModifier mod in ownGuardian.GetModifiers() ) {
			if( mod.GetType() == typeof(BattleUnitTranscendenceModifier) ) {
				BattleUnitTranscendenceModifier trans_mod = mod as BattleUnitTranscendenceModifier;
				foreach( BattleUnitPartsModifier parts_mod in trans_mod.partMods ) {
					foreach( GuardianData.PartsData partsData in selectedGuardian.partsList ) {
						foreach( string key in partsData.parts ) {
							if( key == parts_mod.part.Key ) {
								ownParts[partsData.level-1].Add( parts_mod );
								parts_mod.SetVisual(false);
							}
						}
					}
				}
			}
		}
		
		ownGuardian.OnBeganDead += delegate(BattleUnit u){
			// When the own guardian dies, own spawning stops, the party number becomes 2, and
			// every living user unit is force-killed.
			TWFlowManager.Shared.isOwnSpawning = false;
			ownPartyNumber = 2;
			foreach( BattleUnit one in userParty ) {
				if( one.IsAlive )
					one.ForceKill();
			}
		};
		
		ownGuardian.OnEndedDead += delegate(BattleUnit u){
			u.FBXCharacter.Play("death_idle");
		};
			
		// Only positive damage counts. For example, with MaxHP 10000 and GPAttackStandard 0.1 the
		// threshold is 1000. Hits of 600 and then 500 reach 1100, which awards points once and
		// resets the total to 0, so the 100 over the threshold is dropped.
		ownGuardian.OnHandleDamage += delegate(float n) {
			if(n > 0)
			{
				ownGuardianDmg += n;
				if(ownGuardianDmg >= guardianHPStandard)
				{
					ownGuardianDmg = 0;
					OwnGP += BattleSettingData.Shared.guardianSetting.gainGPUnderAttack;
					EnemyGP += BattleSettingData.Shared.guardianSetting.gainGPAttack;
					HandleGPEffect( BattleSettingData.Shared.guardianSetting.gainGPUnderAttack, ownGuardian.PosX );
				}
			}
		};
		
		e_selectedGuardian = LocalDatabase.Shared.GetDefinition<GuardianData>( TWData.Get().sister );
		
		GameObject s_obj = ResourceManager.Shared.GrabPoolObject( e_selectedGuardian.visualID );
		BattleUnit s_gUnit = s_obj.GetComponent<BattleUnit>();
		
		enemyGuardian = BattleWorldManager.Shared.SpawnUnitOnSide (
							s_gUnit,
							BattleWorldManager.Shared.PlayerFoeSide,
							"def.p_foe.party"
						);
		if( TWSceneController.uniqueNum == 0 ) {
			enemyGuardian.SetUniqueID( (long)40000 ); //적시스터고유id는 40000
		}
		else if( TWSceneController.uniqueNum == 1 ) {
			enemyGuardian.SetUniqueID( (long)30000 ); //적시스터고유id는 30000
		}
		enemyGuardian.PosX = MovingCamera.Shared.CameraScreen.xMax + 2000f;
		enemyGuardian.IsMoveLock = true;
		
		enemyParts[0] = new List<BattleUnitPartsModifier>();
		enemyParts[1] = new List<BattleUnitPartsModifier>();
		enemyParts[2] = new List<BattleUnitPartsModifier>();
		
		foreach( BattleUnitModifier mod in enemyGuardian.GetModifiers() ) {
			if( mod.GetType() == typeof(BattleUnitTranscendenceModifier) ) {
				BattleUnitTranscendenceModifier trans_mod = mod as BattleUnitTranscendenceModifier;
				foreach( BattleUnitPartsModifier parts_mod in trans_mod.partMods ) {
					foreach( GuardianData.PartsData partsData in e_selectedGuardian.partsList ) {
						foreach( string key in partsData.parts ) {
							if( key == parts_mod.part.Key ) {
								enemyParts[partsData.level-1].Add( parts_mod );
								parts_mod.SetVisual(false);
							}
						}
					}
				}
			}
		}
		
		enemyGuardian.OnBeganDead += delegate(BattleUnit u) {
			// Besides stopping enemy spawning, this also locks the world UI, and it skips null
			// slots in the enemy party.
			TWWorldManager.Shared.isUILock = true;
			TWFlowManager.Shared.isEnemySpawning = false;
			enemyPartyNumber = 2;
			foreach( BattleUnit one in enemyParty ) {
				if( one != null && one.IsAlive )
					one.ForceKill();
			}
		};
		
		enemyGuardian.OnEndedDead += delegate(BattleUnit u){
			u.FBXCharacter.Play("death_idle");
		};
		
		enemyGuardian.OnHandleDamage += delegate(float n) {
			if(n > 0)
			{
				enemyGuardianDmg += n;
				if(enemyGuardianDmg >= guardianHPStandard)
				{
					enemyGuardianDmg = 0;
					EnemyGP += BattleSettingData.Shared.guardianSetting.gainGPUnderAttack;
					OwnGP += BattleSettingData.Shared.guardianSetting.gainGPAttack;
					HandleGPEffect( BattleSettingData.Shared.guardianSetting.gainGPAttack, enemyGuardian.PosX );
				}
			}
		};
		
		// Computed only after both damage handlers are attached, from the own guardian's MaxHP.
		guardianHPStandard = ownGuardian.MaxHP * BattleSettingData.Shared.guardianSetting.GPAttackStandard;
		
		// Raised once both guardians, their part tables and the threshold are all ready.
		if(OnBuildGuardian != null)
			OnBuildGuardian();
	}

	public void BattleUnitDead_ChangeLeaderEnemy( BattleUnit u ){
		// If no other enemy unit is alive, nothing changes and u keeps its leader flag. The loop
		// expects every enemyParty slot to be non-null.
		if (u == null || u.battleUnitInfoUI == null)
			return;
		
		
		// The first other living unit found is marked leader and subscribes this handler.
		for (int i = 0; i < enemyParty.Length; i ++) {
			if (enemyParty[i] != u && enemyParty[i].IsAlive) {
				u.battleUnitInfoUI.SetLeader(false);
				u.isLeader = false;
				enemyParty[i].battleUnitInfoUI.SetLeader(true);
				enemyParty[i].isLeader = true;
				enemyParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderEnemy;
				break;
			}
		}
	}
	
	public override BattleUnit[] GetAnotherParty() {
		return GetEnemies();
	}
	
	public override SisterUnit GetAnotherSister() {
		return null;
	}
	
	/// <summary>
	/// Any increase, tested before clamping, adds a fixed rp_gainGP to the charge gauge whatever
	/// its size. At maxGP, a further increase still feeds the gauge while GP stays at the cap.
	/// Listeners are notified on every set.
	/// </summary>
	public float OwnGP
	{
		get { return _ownGP; }
		set
		{
			if(value > _ownGP)
			{
				Shared.GuardianChargeGauge += BattleSettingData.Shared.guardianSetting.rp_gainGP;
			}
			_ownGP = Mathf.Clamp(value, 0, BattleSettingData.Shared.guardianSetting.maxGP);
			if(OnOwnGPChanged != null)
				OnOwnGPChanged(_ownGP);
		}
	}
	
	/// <summary>
	/// If the pool returns null, nothing is shown. The z value depends on the numeric printer
	/// pool's item count; for example, 5 items give -10.5.
	/// </summary>
	public void HandleGPEffect( float val, float posx ) {
		GPEffect ge = GPEffect.pool.New();
		if( ge != null ) {
			ge.SetNumber(val);
			ge.Position = new Vector2(posx, 68f);
			ge.transform.SetLocalZ( -BattleEffectNumericPrinter.pool.itemNum * 0.1f - 10f );
			ge.ShowShakingScalingAlphaFade( 1.9f, 0.7f, null );
		}
	}
	
	public float EnemyGP
	{
		get { return _enemyGP; }
		set
		{
			// Unlike OwnGP, enemy point changes never touch the charge gauge.
			_enemyGP = Mathf.Clamp(value, 0, BattleSettingData.Shared.guardianSetting.maxGP);
			if(OnEnemyGPChanged != null)
				OnEnemyGPChanged(_enemyGP);
		}
	}
	
	public int OwnGuardianLevel
	{
		get { return _ownGuardianLevel; }
		set
		{
			// The level is clamped to [0, maxLevel], and listeners are notified on every set, even
			// when the value is unchanged.
			_ownGuardianLevel = Mathf.Clamp(value, 0, BattleSettingData.Shared.guardianSetting.maxLevel);
			if(OnOwnLevelChanged != null)
				OnOwnLevelChanged(_ownGuardianLevel);
		}
	}
	
	public int OwnPartsLevel
	{
		get { return _ownPartsLevel; }
		set
		{
			// The parts level only rises, so lower or equal values are ignored. There is no clamp,
			// so it must stay at 3 or below, and BuildGuardian must have filled ownParts first.
			// Each raise reveals every level up to the new one; going from 1 to 3 shows lists 0 to
			// 2 at z 0, 0.01 and 0.02.
			if(value > _ownPartsLevel)
			{
				_ownPartsLevel = value;
				for(int i=0; i<_ownPartsLevel; i++)
				{
					foreach( BattleUnitPartsModifier mod in ownParts[i] )
					{
						mod.SetVisual(true);
						mod.SetPartZ(0.01f * i);
					}
				}
			}
		}
	}
	
	public int EnemyGuardianLevel
	{
		get { return _enemyGuardianLevel; }
		set
		{
			_enemyGuardianLevel = Mathf.Clamp(value, 0, BattleSettingData.Shared.guardianSetting.maxLevel);
			if(OnEnemyLevelChanged != null)
				OnEnemyLevelChanged(_enemyGuardianLevel);
		}
	}
	
	public int EnemyPartsLevel
	{
		get { return _enemyPartsLevel; }
		set
		{
			if(value > _enemyPartsLevel)
			{
				_enemyPartsLevel = value;
				for(int i=0; i<_enemyPartsLevel; i++)
				{
					foreach( BattleUnitPartsModifier mod in enemyParts[i] )
					{
						mod.SetVisual(true);
						mod.SetPartZ(0.01f * i);
					}
				}
			}
		}
	}
	
	public List<GuardianUpgradeDefinition> upgradeHistory{get; protected set;}
	public void AddUpgradeHistory(GuardianUpgradeDefinition def)
	{
		upgradeHistory.Add(def);
		// Own history listeners get true and enemy history listeners get false, so a shared
		// handler can tell the two sides apart.
		if(OnOwnHistoryChanged != null)
			OnOwnHistoryChanged(true);
	}
	
	public List<GuardianUpgradeDefinition> e_upgradeHistory{get; protected set;}
	public void AddEnemyUpgradeHistory(GuardianUpgradeDefinition def)
	{
		e_upgradeHistory.Add(def);
		if(OnEnemyHistoryChanged != null)
			OnEnemyHistoryChanged(false);
	}
	
	public float GuardianChargeGauge
	{
		get { return _guardianChargeGauge; }
		set
		{
			// While locked, no clamp, no event and no spawn check happen.
			if( isGuardianLock )
				return;
			
			float v = Mathf.Clamp( value, 0f, BattleSettingData.Shared.guardianSetting.rp_max );
			
			// Listeners are notified only when the clamped value actually changes.
			if( v != _guardianChargeGauge ) {
				_guardianChargeGauge = v;
				if( OnGuardianChargeGaugeChanged != null )
					OnGuardianChargeGaugeChanged( _guardianChargeGauge );

			}
			
			// spawning condition ..
			if( _guardianChargeGauge == BattleSettingData.Shared.guardianSetting.rp_max ) {
				// 동시에 존재가 불가능 ...
				bool is_indicating = false;
				// A guardian block that is still active blocks spawning, so at most one can be
				// shown at a time.
				foreach( ActionBlock block_info in ActionBlockManager.Shared.GetActiveBlocks() ) {
					if( block_info.CurrentBlockType == ActionBlockType.GUARDIAN ) {
						is_indicating = true;
						break;
					}
				}
				
				if( !is_indicating ) {
					if( isSpawningCharge ) return;
					
					isSpawningCharge = true;
					ActionBlockManager.Shared.Spawn( ActionBlockType.GUARDIAN, 0 );
					
					// setup NextFrameOnceUnique so that it won't be
					// called several times ...
					MuInterval.NextFrameOnceUnique( ( ) => {
						isSpawningCharge = false;
					}, false);
				}
			}
		}
	}	
	#endregion
}
