/*
 * Holds the state of one PvP battle as a lazily created singleton: both unit parties, gold, score,
 * experience, chest counts, wave count, the action block rate table, and the opponent's fever and
 * sister unit. Init rebuilds everything in a fixed order. It clears old parties and delegates,
 * spawns the player's party on the player side and the opponent's party from PvPData on the foe
 * side, then zeroes the counters. Each counter setter raises its change event with the new value,
 * so the Add methods notify listeners on every change. Enemy fever builds up through
 * FeverAmountEnemy, and reaching 100 plays the enemy sister's skill animation chain. After that,
 * MoveEnemySisterInRandom moves the sister around the opponent's back line again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PvPContext : BattleContext {

    /// <summary>
    /// Opponent fever gauge; reaching 100 starts the enemy sister skill, which takes 100 off.
    /// </summary>
    private float feverAmountEnemy;
    /// <summary>
    /// True from the start of the enemy sister skill until its fly_down animation ends, so a second
    /// skill cannot overlap the first.
    /// </summary>
    private bool isActSister;
    /// <summary>
    /// Null until HandleEnemySisterAppear runs; AdvanceTime and the fever code use it afterwards.
    /// </summary>
    public SisterUnit enemysister;

    public delegate void ScoredChestListDelegate(List<BattleContext.ScoredChestData> scored_chests);

    private static PvPContext _shared = null;
    /// <summary>
    /// Created on first access, so reading Shared never yields null. Purge drops the instance so
    /// the next access makes a fresh one.
    /// </summary>
    public static PvPContext Shared {
        get {
            if (_shared == null) {
                _shared = new PvPContext();
            }
            return _shared;
        }
    }

    /// <summary>
    /// Goes through Shared, so it creates an instance first if none exists, then disposes it and
    /// forgets it.
    /// </summary>
    public static void Purge() {
        if (Shared != null) {
            Shared.Dispose();
        }
        _shared = null;
    }

    public override void Init() {

        // Clear runs first so the units and delegates of a previous battle are disposed before new
        // parties are spawned.
        Clear();

        // Hero skill action blocks start at a rate of 100. Clear has just emptied the table, so
        // this is its only entry after Init.
        SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100.0f);

        CurrentFeverState = FeverState.NONE;
        FeverAmount = 0.0f;

        // build player's unit party.
        BuildUserParty();

        BuildEnemyParty();

        // Counters are zeroed through their setters, so each one raises its change event. This
        // happens after ClearDelegate and before InitDelegate.
        CurrentWaveCount = 0;
        CurrentGold = 0;
        CurrentScore = 0;

        InitDelegate();
    }
    protected override void InitDelegate() {
        base.InitDelegate();
    }
    protected override void Clear() {
        ClearDelegate();
        actionBlockRateTable.Clear();
        // Disposes and drops both the player party and the enemy party.
        this.ClearUserParty();
    }
    protected override void ClearDelegate() {
        base.ClearDelegate();
    }
    private void Dispose() {
        Clear();
    }
    public override void AdvanceTime(float dt_sec) {
        // The enemy sister is not one of the party units, so it is advanced here on its own once
        // it exists.
        base.AdvanceTime(dt_sec);
        if (enemysister != null)
        {
            enemysister.AdvanceTime(dt_sec);
        }
    }

	public override void RunOnChangedGold(int e)
	{
        base.RunOnChangedGold(e);
	}
	public override void RunOnChangedScore(Int64 e)
    {
        base.RunOnChangedScore(e);
	}

	#region Player's Data

	public override int CurrentGold {
        get { return this.currentGold; }
        // Every write, including AddGold, raises RunOnChangedGold with the stored value. For
        // example, gold 10 plus AddGold(5) stores 15 and reports 15.
        protected set {
            this.currentGold = value;
            RunOnChangedGold(this.CurrentGold);
        }
    }
    public override Int64 CurrentScore {
        get { return this.currentScore; }
        protected set {
            this.currentScore = value;
            RunOnChangedScore(this.CurrentScore);
        }
    }

    public override bool IsNewHighscore
    {
        get
        {
            // Strictly greater: a score equal to the stored highscore does not count as new.
            return PlayerInfo.Shared.Highscore < CurrentScore;
        }
    }

    public override long CurrentGainExp
    {
        get
        {
            return currentGainExp;
        }
        protected set
        {
            currentGainExp = value;
        }
    }
               
    public override void AddGold(int amount) {
        this.CurrentGold += amount;
    }
    public override void AddScore(int amount) {
        this.CurrentScore += amount;
    }
    public override void GainExp(int amount)
    {
        CurrentGainExp += amount;
    }

    #endregion

    #region Scored Treasures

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
    public override void RunOnChangedScoredChests(List<BattleContext.ScoredChestData> e) {
        base.RunOnChangedScoredChests(e);
    }

    public override int CurrentHeroChestCount {
        get { return this.currentHeroChestCount;}
        protected set {
            this.currentHeroChestCount = value;
            this.RunOnChangedScoredHeroChest(this.CurrentHeroChestCount);
        }
    }
    public override int CurrentWeaponChestCount {
        get { return this.currentWeaponChestCount; }
        protected set {
            this.currentWeaponChestCount = value;
            this.RunOnChangedScoredWeaponChest(this.CurrentWeaponChestCount);
        }
    }
    public override int CurrentBreadChestCount {
        get { return this.currentBreadChestCount; }
        protected set {
            this.currentBreadChestCount = value;
            this.RunOnChangedScoredBreadChest(this.CurrentBreadChestCount);
        }
    }

    private List<ScoredChestData> scoredChests = new List<ScoredChestData>();
    public override List<BattleContext.ScoredChestData> ScoredChests { get { return this.scoredChests; } }
    /// <summary>
    /// Looks up the PvP stage definition and bumps the matching counter, which raises its own
    /// event. It then records the chest with its resource ID and raises the list event with the
    /// whole list. A chest type with no case here changes no counter and is recorded with a null
    /// resource ID.
    /// </summary>
    public override void ScoreChest(BattleChestType chest_type) {

        BattleStageDefinition stage_def = PvPFlowManager.Shared.StageManager.Definition;
        string resID = null;
        switch (chest_type)
        {
        case BattleChestType.HERO: 
            CurrentHeroChestCount += 1;
            resID = stage_def.HeroChestResourceID;
            break;
        case BattleChestType.WEAPON: 
            CurrentWeaponChestCount += 1;
            resID = stage_def.WeaponChestResourceID;
            break;
        case BattleChestType.BREAD:
            CurrentBreadChestCount += 1;
            resID = stage_def.breadChestResourceID;
            break;
        }

        this.scoredChests.Add(new ScoredChestData() { chestType = chest_type, resourceID = resID });
        this.RunOnChangedScoredChests(this.scoredChests);
    }

    #endregion

    #region Wave

    public override void RunOnChangedStageWaveCount(int e) {
        base.RunOnChangedStageWaveCount(e);
    }

    public override int TotalStageWaveCount {
        // Read from the wave list of the PvP stage definition on each access.
        get { return PvPFlowManager.Shared.StageManager.Definition.waves.Count;}
    }
    public override int CurrentWaveCount {
        get { return this.currentWaveCount; }
        set {
            this.currentWaveCount = value;
            this.RunOnChangedStageWaveCount(this.CurrentWaveCount);
        }
    }

    /// <summary>
    /// Only ACTIVE changes anything. Each wave turning active adds one to CurrentWaveCount, which
    /// raises the wave count event.
    /// </summary>
    private void HandleChangedWaveState(BattleStageManager.WaveState wstate) {
        switch (wstate) {
            case BattleStageManager.WaveState.WAIT:{
                    break;
                }
            case BattleStageManager.WaveState.ACTIVE:  {
                    this.CurrentWaveCount += 1;
                    break;
                }
            case BattleStageManager.WaveState.FINISHED_SPAWN: { 
                    break;
                }
            case BattleStageManager.WaveState.FINISHED_WAVE: {
                    break;
                }
        }
    }

    #region ActionBlock

    public override void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e)
    {
        base.RunOnChangedActionBloackRate(e);
    }
    /// <summary>
    /// Overwrites any earlier rate for the type and reports the whole table, not just the changed
    /// entry.
    /// </summary>
    public override void SetActionBlockRate(SkillInvokeType type, float rate_value) {
        this.actionBlockRateTable[type] = rate_value;
        this.RunOnChangedActionBloackRate(this.actionBlockRateTable);
    }

    #endregion

    #region Fever

    public float FeverAmountEnemy
    {
        get { return this.feverAmountEnemy; }
        set
        {
            this.feverAmountEnemy = value;
            // Checked after every write, so either one large gain or several small ones reaching
            // 100 fire the skill. While a skill is running the handler returns at once and the
            // value stays at or above 100.
            if (this.FeverAmountEnemy >= 100.0f)
            {
                this.HandleEnemyFeverActive();
            }
        }
    }

    /// <summary>
    /// Expects enemysister from HandleEnemySisterAppear. It sets the guard, switches the sister to
    /// Skill, then subtracts 100 from the backing field directly so the setter does not fire again;
    /// 130 leaves 30. The jump callback fires the sister skill at the foe side, stops movement and
    /// plays a variation-specific animation, then fly_down. The fly_down callback returns the
    /// sister to Ground, restarts its movement and clears the guard.
    /// </summary>
    public void HandleEnemyFeverActive() {
        if (isActSister == true)
        {
            return;
        }
        isActSister = true;
        enemysister.CurrentState = SisterUnit.SisterState.Skill;
        feverAmountEnemy -= 100.0f;

        enemysister.ResetFinishDelegate();
        enemysister.Fbx.Play("jump", (o1) => {
            SisterSkillHandler.Shared.ActivateSisterSkill(PvPData.Get().sister, BattleWorldManager.Shared.PlayerFoeSide);
            enemysister.StopMove();
            SisterUnit.SisterVariation type = enemysister.Variation;
            switch (type)
            {
                // The winter variation has its own skill animation; every other variation plays
                // attack before the same fly_down ending.
                case SisterUnit.SisterVariation.SIS_WINTER:
                    {
                        enemysister.Fbx.Play("s05_skill_start", (o) =>
                        {
                            enemysister.Fbx.Play("fly_down", (o2) =>
                            {
                                enemysister.CurrentState = SisterUnit.SisterState.Ground;
                                MoveEnemySisterInRandom(enemysister);
                                isActSister = false;
                            });
                        }, null, true);
                        break;
                    }
                default:
                    {
                        enemysister.Fbx.Play("attack", (o) =>
                        {
                            enemysister.Fbx.Play("fly_down", (o2) =>
                            {
                                enemysister.CurrentState = SisterUnit.SisterState.Ground;
                                MoveEnemySisterInRandom(enemysister);
                                isActSister = false;
                            });
                        }, null, true);
                        break;
                    }
            }

        }, null, true);
    }

    public void AddEnemyFever(int block_count) {
        // The gain for a given block count comes from ActionBlockSettings; the setter then decides
        // whether the skill fires.
        float gain = ActionBlockSettings.Shared.GetFeverGain(block_count);
        this.FeverAmountEnemy += gain;
    }

    public void SetEnemyFever(float amount)
    {
        // Adds amount to the current value rather than replacing it. It goes through the setter,
        // so reaching 100 fires the skill.
        this.FeverAmountEnemy += amount;
    }

    #endregion

    #endregion

    #region Hero
    public override bool IsFailed {
        get { 
            // An empty party never counts as failed; a non-empty one fails once LiveHeroCount
            // drops to zero.
            return this.userParty.Length > 0 && this.LiveHeroCount == 0; 
        }
    }

    public override int LiveHeroCount {
        get {
            int res = 0;
            foreach(BattleUnit u in this.userParty ) {
                if (u.IsAlive) {
                    res += 1;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Each Dispose is wrapped so an exception from one unit does not stop the rest from being
    /// disposed. Both arrays end up null either way.
    /// </summary>
    protected override void ClearUserParty() {

        if (this.userParty != null) {
            foreach(BattleUnit u in this.userParty) {
                try { u.Dispose(); }
                catch { }
            }
        }
        this.userParty = null;

        if (this.enemyParty != null)
        {
            foreach (BattleUnit u in this.enemyParty)
            {
                try { u.Dispose(); }
                catch { }
            }
        }
        this.enemyParty = null;
    }

    private BattleUnit[] enemyParty;

	public override BattleUnit[] GetHeroes()
	{
		return this.userParty;
	}

	public BattleUnit[] GetEnemies()
	{
		return this.enemyParty;
	}

    public override void BuildUserParty()
    {
        // The array length matches PlayerInfo's party, so index i of the party, the array slot and
        // UnitID all refer to the same hero.
        this.userParty = new BattleUnit[PlayerInfo.Shared.party.Count];

        for (int i = 0; i < PlayerInfo.Shared.party.Count; ++i)
        {
            BattleUnitDefinition definitionUnit = PlayerInfo.Shared.party[i];
            // setup player's unit
            BattleUnit u = BattleWorldManager.Shared.SpawnUnitOnSide(
                BattleUnit.New(BattleArmySide.UNKNOWN),
                BattleWorldManager.Shared.PlayerSide,
                "def.p_friend.party");

            // Stats come from the local database entry for the party member's key, while OwnWeapon
            // comes from the party entry itself.
            BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(definitionUnit.GetDefinitionKeyName());
            // Reset on every pass. A buff whose AddStateID is empty sets it true; a buff with a
            // state ID adds that ID to this hero as a passive key instead.
            ActionBlockManager.Shared.abilityBuff = false;
            if (!string.IsNullOrEmpty(PlayerInfo.Shared.BuffKey) && PlayerInfo.Shared.IsApplyBuff)
            {
                AbilityBuffDefinition buffDef = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>(PlayerInfo.Shared.BuffKey);
                if (buffDef != null)
                {
                    if (!string.IsNullOrEmpty(buffDef.AddStateID))
                    {
                        u.AddPassiveKey(buffDef.AddStateID);
                    }
                    else
                    {
                        ActionBlockManager.Shared.abilityBuff = true;
                    }
                }
            }
            u.OwnWeapon = definitionUnit.OwnWeapon;
            u.Setup(unitDefinition, 1f);

            u.isEnemy = false;
            u.SetOwnUnitUI();

            // Heroes line up from kHERO_SPAWN_OFFSET at kHERO_SPAWN_GAP intervals, so the third
            // hero (i = 2) sits at the offset plus twice the gap.
            u.PosX = kHERO_SPAWN_OFFSET + (kHERO_SPAWN_GAP * i);

            this.userParty[i] = u;

            u.UnitID = i;
            // Max HP, defense and resist are all scaled by hp_revise. CurrentHp is set afterwards,
            // so the hero starts at the scaled maximum.
            u.BaseProps.maxHp *= BattleSettingData.Shared.hp_revise;
            u.BaseProps.defense *= BattleSettingData.Shared.hp_revise;
            u.BaseProps.resist *= BattleSettingData.Shared.hp_revise;
            u.CurrentHp = u.MaxHP;

            // The leader's index goes to ActionBlockManager and the leader gets the leader-change
            // death handler. Every other index is appended to memberNum.
            if (definitionUnit.key == PlayerInfo.Shared.LeaderUnitID)
            {
                ActionBlockManager.Shared.leaderNum = i;
                u.OnBeganDead += BattleUnitDead_ChangeLeader;
                u.isLeader = true;
            }
            else
            {
                ActionBlockManager.Shared.memberNum.Add(i);
            }
        }
    }

    private void BuildEnemyParty()
    {
		List<BattleUnitDefinition> _enemy = PvPData.Get().EnemyParty;

        this.enemyParty = new BattleUnit[_enemy.Count];

        for (int i = 0; i < _enemy.Count; ++i)
        {
            BattleUnit u = BattleWorldManager.Shared.SpawnUnitOnSide(
                    BattleUnit.New(BattleArmySide.UNKNOWN),
                    BattleWorldManager.Shared.PlayerFoeSide,
                    "def.p_foe.party");
            BattleUnitDefinition unitDefinition = _enemy[i];


            u.OwnWeapon = unitDefinition.OwnWeapon;
            u.Setup(unitDefinition, 1f);

            // Enemies start from spawn position 0 scaled by 1.63 and spread at the same gap as the
            // heroes.
            u.PosX = PvPFlowManager.Shared.StageManager.GetSpawnPositionX(0) * 1.63f + (kHERO_SPAWN_GAP * i);

            this.enemyParty[i] = u;

            u.UnitID = i;
            u.BaseProps.maxHp *= BattleSettingData.Shared.hp_revise;
            u.BaseProps.defense *= BattleSettingData.Shared.hp_revise;
            u.BaseProps.resist *= BattleSettingData.Shared.hp_revise;
            u.CurrentHp = u.MaxHP;

        }

        // With a leader key, indices 0 to 2 are checked, so the enemy party needs at least three
        // units here. The matching unit becomes leader with its own death handler, and the rest go
        // to memberNum. Without a key, index 0 is named leader to BotActionBlockManager and 1 and
        // 2 become members, but no unit gets isLeader or the death handler.
        if (!string.IsNullOrEmpty(PvPData.Get().leader))
        {
            for (int i = 0; i < 3; ++i)
            {
                if (PvPData.Get().EnemyParty[i].key == PvPData.Get().leader)
                {
                    BotActionBlockManager.Shared.leaderNum = i;
                    enemyParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderEnemy;
                    enemyParty[i].isLeader = true;
                }
                else
                {
                    BotActionBlockManager.Shared.memberNum.Add(i);
                }
            }
        }
        else
        {
            BotActionBlockManager.Shared.leaderNum = 0;
            BotActionBlockManager.Shared.memberNum.Add(1);
            BotActionBlockManager.Shared.memberNum.Add(2);
        }

        // The bot manager is given this same array, so isLeader changes made later on these units
        // are seen through it too.
        BotActionBlockManager.Shared.ownUnits = enemyParty;
        ResourceManager.Shared.PoolingDefault();
	}

    /// <summary>
    /// Ignores null units and units without a UI. The hand-off is deferred through
    /// MuInterval.SetUnique. It then picks the first other living unit in array order, moves the
    /// leader flag and UI mark to it and subscribes it to this handler, so leadership keeps passing
    /// down as leaders die. With no survivor, nothing changes.
    /// </summary>
    public void BattleUnitDead_ChangeLeaderEnemy(BattleUnit u)
    {
        if (u == null || u.battleUnitInfoUI == null)
        {
            return;
        }
        MuInterval.SetUnique((runcount) =>
        {
            for (int i = 0; i < enemyParty.Length; ++i)
            {
                if (enemyParty[i] != u && enemyParty[i].IsAlive)
                {
                    u.battleUnitInfoUI.SetLeader(false);
                    u.isLeader = false;
                    enemyParty[i].battleUnitInfoUI.SetLeader(true);
                    enemyParty[i].isLeader = true;
                    enemyParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderEnemy;
                    break;
                }
            }
        }, 0.5f, 1);
    }

    public void HandleEnemySisterAppear()
    {
        // 시스터 생성
        SisterSkillDefinition sDef = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PvPData.Get().sister);
        // Created at the origin of the battle unit layer, then moved to one kHERO_SPAWN_GAP past
        // the opponent's back-line unit at fixed y and z.
        enemysister = SisterUnit.NewSister(sDef.Id, BattleWorldManager.Shared.tmLayerBattleUnit, Vector3.zero);
		enemysister.transform.position = new Vector3(
			BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerFoeSide).PosX + kHERO_SPAWN_GAP, -152f, 200f);

        // The variation comes from the opponent's sister key. Enum.Parse throws if the string
        // matches no SisterVariation member.
        enemysister.Variation = (SisterUnit.SisterVariation)Enum.Parse(typeof(SisterUnit.SisterVariation), PvPData.Get().sister);
		// 画面に描かれる向きを表示のため
		enemysister.FacedSide = VillageFacedSide.FACED_LEFT;

        enemysister.isEnemy = true;

        // Starts the movement loop, which keeps calling itself again from animation, interval and
        // move callbacks.
        MoveEnemySisterInRandom(enemysister);
    }

    public void MoveEnemySisterInRandom(SisterUnit u)
    {
        // Returns while moving, using a skill or once results are ready. The skill path restarts
        // the loop itself after fly_down.
        if (u.CurrentState == SisterUnit.SisterState.Moving ||
            BattleController.Shared.CurrentState == BattleController.State.RESULT_READY ||
            u.CurrentState == SisterUnit.SisterState.Skill)
        {
            return;
        }
         

        float currentX = u.transform.position.x;

        BattleUnit friend = BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerFoeSide);

        float friendX;

        // Without a back-line unit the gap is zero, which falls inside the idle band.
        if (friend == null)
        {
            friendX = currentX;
        }
        else
        {
            friendX = friend.PosX;
        }
        float gap = currentX - friendX;

        if (gap <= 100.0f && gap >= -20.0f)
        {
            if (u.cheerAnimation == u.unitCheerAnim)
            {
                u.cheerAnimation = u.unitIdleAnim;
            }
            else if (u.cheerAnimation == u.unitIdleAnim)
            {
                u.cheerAnimation = u.unitCheerAnim;
            }
            u.Fbx.Play(u.cheerAnimation, (o) =>
            {
                MoveEnemySisterInRandom(u);
            });
        }
        else
        {
            // A set ismoving flag means the last move just finished: the flag is cleared, movement
            // is paused, and the check runs again after a 0.3 interval.
            if(u.ismoving == true)
            {
                u.ismoving = false;
                u.PauseMove();
                MuInterval.SetUnique((runcount) =>
                {
                    MoveEnemySisterInRandom(u);
                }, 0.3f, 1);
            }
            else { 
                    
                u.ResumeMove();

                // 앞으로 움직여야함.
                Vector2[] _ps = new Vector2[1];

                if (gap > 100.0f)
                {
                    _ps[0] = new Vector2(BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerFoeSide), -152.0f);
                }
                else if (gap < -20.0f)
                {
                    _ps[0] = new Vector2(friendX + 50f, -152.0f);
                }

                u.ismoving = true;
                // Arrival re-enters this method, which sees ismoving set and takes the pause
                // branch.
                u.MoveTo(_ps, false, 1, (enemysister) =>
                {
                    MoveEnemySisterInRandom(u);
                });
            }
            
        }

    }

	/// <summary>
	/// Returns the opponent's party built by BuildEnemyParty.
	/// </summary>
	public override BattleUnit[] GetAnotherParty()
	{
		return this.enemyParty;
	}

	public override SisterUnit GetAnotherSister()
	{
		return enemysister;
	}

	#endregion
}
