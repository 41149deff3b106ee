/*
 * Holds battle state for soul battles as a lazily created singleton: the player's party, an enemy
 * party of up to three units, gold, score, gained exp, wave count and scored chests. Init clears
 * earlier state, blocks hero skill actions at rate 100, resets fever, builds the party from
 * PlayerInfo.Shared.party and zeroes the counters. Setters for gold, score, chest counts and wave
 * count fire the matching RunOnChanged notifications, which pass on to the base class. Stage data
 * such as chest resource ids and wave count are read from
 * SoulFlowManager.Shared.StageManager.Definition. Adding the third enemy configures and starts the
 * bot action block manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoulContext : BattleContext
{
    /// <summary>
    /// Shared hides BattleContext.Shared with new, so code that goes through BattleContext.Shared
    /// does not reach this instance; the getter creates one on first access.
    /// </summary>
    private static SoulContext _shared = null;
    public static new SoulContext Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new SoulContext();
            }
            return _shared;
        }
    }

    /// <summary>
    /// Reading Shared here creates an instance when none exists, so Dispose runs in every case
    /// before the field is reset. The next access then builds a fresh context.
    /// </summary>
    public static new void Purge()
    {
        if (Shared != null)
        {
            Shared.Dispose();
        }

        _shared = null;
    }

    /// <summary>
    /// Backing list for ScoredChests; ScoreChest appends to it and Init empties it.
    /// </summary>
    private List<ScoredChestData> scoredChests = new List<ScoredChestData>();

    /// <summary>
    /// Filled through AddEnemyParty, which stops accepting units at three.
    /// </summary>
    public List<BattleUnit> enemyParty = new List<BattleUnit>();

    /// <summary>
    /// Clear runs first so that old delegates and units are gone before the party is rebuilt.
    /// Assigning the counters fires their change notifications, and InitDelegate comes last.
    /// </summary>
    public override void Init()
    {
        Clear();

        SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100);

        CurrentFeverState = FeverState.NONE;
        FeverAmount = 0.0f;

        BuildUserParty();
        
        CurrentWaveCount = 0;
        CurrentGold = 0;
        CurrentScore = 0;
        CurrentGainExp = 0;
        CurrentHeroChestCount = 0;
        CurrentWeaponChestCount = 0;
        CurrentBreadChestCount = 0;
        scoredChests.Clear();

        InitDelegate();
    }

    protected override void InitDelegate()
    {
        base.InitDelegate();
    }

    /// <summary>
    /// Clears delegates first, then the action block table, then disposes the user party. Enemy
    /// units are only removed from the list, not disposed here.
    /// </summary>
    protected override void Clear()
    {
        ClearDelegate();

        actionBlockRateTable.Clear();

        ClearUserParty();

        enemyParty.Clear();
    }

    protected override void ClearDelegate()
    {
        base.ClearDelegate();
    }
    
    void Dispose()
    {
        Clear();
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);
    }

    //delegates
    public override int CurrentGold
    {
        get
        {
            return currentGold;
        }
        // Every assignment, including the reset to 0 in Init, fires RunOnChangedGold with the new
        // value.
        protected set
        {
            currentGold = value;
            RunOnChangedGold(currentGold);
        }
    }

    public override void RunOnChangedGold(int e)
    {
        base.RunOnChangedGold(e);
    }

    public override long CurrentScore
    {
        get
        {
            return currentScore;
        }
        // Each assignment fires RunOnChangedScore with the new score.
        protected set
        {
            currentScore = value;
            RunOnChangedScore(CurrentScore);
        }
    }

    public override void RunOnChangedScore(long e)
    {
        base.RunOnChangedScore(e);
    }

    public override bool IsNewHighscore
    {
        get
        {
            // Strictly greater than the stored high score; a score equal to it is not new.
            return PlayerInfo.Shared.Highscore < CurrentScore;
        }
    }

    public override long CurrentGainExp
    {
        get
        {
            return currentGainExp;
        }
        // Unlike gold and score, changing gained exp sends no notification.
        protected set
        {
            currentGainExp = value;
        }
    }

    public override void AddGold(int amount)
    {
        // Goes through the property setter, so each call fires one notification. For example, 100
        // gold plus 25 becomes 125 and reports 125.
        CurrentGold = CurrentGold + amount;
    }

    public override void AddScore(int amount)
    {
        CurrentScore = CurrentScore + amount;
    }

    public override void GainExp(int amount)
    {
        CurrentGainExp = CurrentGainExp + amount;
    }

    public override void RunOnChangedScoredHeroChest(int e)
    {
        base.RunOnChangedScoredHeroChest(e);
    }

    public override void RunOnChangedScoredWeaponChest(int e)
    {
        base.RunOnChangedScoredWeaponChest(e);
    }

    public override void RunOnChangedScoredRuneChest(int e)
    {
        base.RunOnChangedScoredRuneChest(e);
    }

    public override void RunOnChangedScoredBreadChest(int e)
    {
        base.RunOnChangedScoredBreadChest(e);
    }

    public override void RunOnChangedScoredChests(List<ScoredChestData> e)
    {
        base.RunOnChangedScoredChests(e);
    }

    public override List<ScoredChestData> ScoredChests
    {
        get
        {
            return scoredChests;
        }
    }

    public override int CurrentHeroChestCount
    {
        get
        {
            return currentHeroChestCount;
        }
        protected set
        {
            currentHeroChestCount = value;
            RunOnChangedScoredHeroChest(CurrentHeroChestCount);
        }
    }

    public override int CurrentWeaponChestCount
    {
        get
        {
            return currentWeaponChestCount;
        }
        protected set
        {
            currentWeaponChestCount = value;
            RunOnChangedScoredWeaponChest(CurrentWeaponChestCount);
        }
    }

    public override int CurrentBreadChestCount
    {
        get
        {
            return currentBreadChestCount;
        }
        protected set
        {
            currentBreadChestCount = value;
            RunOnChangedScoredBreadChest(CurrentBreadChestCount);
        }
    }

    /// <summary>
    /// HERO, WEAPON and BREAD raise their count and take the stage's resource id. Any other type is
    /// still added to the list, with a null resource id. The whole list is then reported.
    /// </summary>
    public override void ScoreChest(BattleChestType chest_type)
    {
        BattleStageDefinition cur_stage_def = SoulFlowManager.Shared.StageManager.Definition;
        string resource_id = null;
        switch (chest_type)
        {
            case BattleChestType.HERO:
                CurrentHeroChestCount++;
                resource_id = cur_stage_def.HeroChestResourceID;
                break;

            case BattleChestType.WEAPON:
                CurrentWeaponChestCount++;
                resource_id = cur_stage_def.WeaponChestResourceID;
                break;

            case BattleChestType.BREAD:
                CurrentBreadChestCount++;
                resource_id = cur_stage_def.breadChestResourceID;
                break;
        }

        scoredChests.Add(new ScoredChestData()
        {
            chestType = chest_type,
            resourceID = resource_id
        });
        RunOnChangedScoredChests(scoredChests);
    }

    public override void RunOnChangedStageWaveCount(int e)
    {
        base.RunOnChangedStageWaveCount(e); 
    }

    public override int TotalStageWaveCount
    {
        get
        {
            // Read live from the stage definition, so it follows whatever stage the soul flow
            // manager currently holds.
            return SoulFlowManager.Shared.StageManager.Definition.waves.Count;
        }
    }

    public override int CurrentWaveCount
    {
        get
        {
            return currentWaveCount;
        }
        set
        {
            currentWaveCount = value;
            RunOnChangedStageWaveCount(CurrentWaveCount);
        }
    }

    /// <summary>
    /// Only ACTIVE changes state: each activation raises the wave count by one through the setter.
    /// The third wave going active makes it 3 and fires one notification.
    /// </summary>
    void HandleChangedWaveState(BattleStageManager.WaveState wstate)
    {
        switch (wstate)
        {
            case BattleStageManager.WaveState.WAIT:
                break;

            case BattleStageManager.WaveState.ACTIVE:
                ++CurrentWaveCount;
                break;

            case BattleStageManager.WaveState.FINISHED_SPAWN:
                break;

            case BattleStageManager.WaveState.FINISHED_WAVE:
                break;
        }
    }

    public override void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e)
    {
        base.RunOnChangedActionBloackRate(e);
    }

    public override void SetActionBlockRate(SkillInvokeType type, float rate_value)
    {
        // Overwrites any earlier rate for the type and then reports the whole table.
        actionBlockRateTable[type] = rate_value;
        RunOnChangedActionBloackRate(actionBlockRateTable);
    }

    public override bool IsFailed
    {
        get
        {
            // A party of zero heroes never counts as failed; otherwise failure means no hero is
            // alive.
            return (userParty.Length > 0 && LiveHeroCount == 0);
        }
    }

    public override int LiveHeroCount
    {
        get
        {
            int ret = 0;

            foreach (BattleUnit player in userParty)
            {
                if (player.IsAlive)
                {
                    ++ret;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Disposes each hero and ignores exceptions, so one failing unit does not stop the rest.
    /// userParty is null afterward, and GetHeroes returns null until the party is rebuilt.
    /// </summary>
    protected override void ClearUserParty()
    {
        if (userParty != null)
        {
            foreach (BattleUnit friend in userParty)
            {
                try
                {
                    friend.Dispose();
                }
                catch
                { }
            }
        }

        userParty = null;
    }

    public override BattleUnit[] GetHeroes()
    {
        return userParty;
    }

    public override void BuildUserParty()
    {
        // Builds one unit per party entry, in party order; the array size matches
        // PlayerInfo.Shared.party.Count.
        userParty = new BattleUnit[PlayerInfo.Shared.party.Count];

        for (int i = 0; i < PlayerInfo.Shared.party.Count; ++i)
        {
            BattleUnitDefinition def = PlayerInfo.Shared.party[i];

            BattleUnit spawned = BattleWorldManager.Shared.SpawnUnitOnSide(
                    BattleUnit.New(BattleArmySide.UNKNOWN),  //이 유닛이 몬스터 인지 아닌지를 결정 함
                    BattleWorldManager.Shared.PlayerSide,
                    "def.p_friend.party"
                );
				
			// The unit is set up from the database definition found by the entry's key name, while
			// the weapon comes from the party entry itself.
			BattleUnitDefinition real_Def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(def.GetDefinitionKeyName());
			
			// The flag is reset for every unit. A buff with an AddStateID becomes a passive on the
			// unit; a buff without one sets the manager flag instead. Nothing changes unless
			// BuffKey is set and IsApplyBuff is true.
			ActionBlockManager.Shared.abilityBuff = false;
			if(!string.IsNullOrEmpty(PlayerInfo.Shared.BuffKey) && PlayerInfo.Shared.IsApplyBuff == true)
			{
				AbilityBuffDefinition abiBuf = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>(PlayerInfo.Shared.BuffKey);
				if(abiBuf != null)
				{
					if(!string.IsNullOrEmpty(abiBuf.AddStateID))
					{
						spawned.AddPassiveKey(abiBuf.AddStateID);
					}
					else
					{
						ActionBlockManager.Shared.abilityBuff = true;
					}
				}
			}

			
            spawned.OwnWeapon = def.OwnWeapon;
			
			spawned.Setup(real_Def, 1.0f);

            spawned.isEnemy = false;
            spawned.SetOwnUnitUI();
            // Heroes are spaced by a fixed gap; hero i sits at kHERO_SPAWN_OFFSET +
            // kHERO_SPAWN_GAP * i.
            spawned.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i;
            userParty[i] = spawned;
            spawned.UnitID = i;

            // Max HP, defense and resist are all scaled by hp_revise after Setup, and the unit
            // then starts at full HP. With hp_revise 2, max HP 1000 becomes 2000 and current HP is
            // set to 2000.
            spawned.BaseProps.maxHp = spawned.BaseProps.maxHp * BattleSettingData.Shared.hp_revise;
            spawned.BaseProps.defense = spawned.BaseProps.defense * BattleSettingData.Shared.hp_revise;
            spawned.BaseProps.resist = spawned.BaseProps.resist * BattleSettingData.Shared.hp_revise;
            spawned.CurrentHp = spawned.MaxHP;
            // The leader's index goes to leaderNum and it gets a death handler that changes the
            // leader; every other index is appended to memberNum.
            if (def.key == PlayerInfo.Shared.LeaderUnitID)
            {
                ActionBlockManager.Shared.leaderNum = i;
                spawned.OnBeganDead += BattleUnitDead_ChangeLeader;
				spawned.isLeader = true;
            }
            else
            {
                ActionBlockManager.Shared.memberNum.Add(i);
            }
        }
        ResourceManager.Shared.PoolingDefault();
    }

    /// <summary>
    /// Ignores units beyond the third. Adding exactly the third one hands all three to the bot
    /// manager, with 0 as leader and 1 and 2 as members. It then adds the initial blocks, toggles
    /// the manager active and numbers the units 0 to 2.
    /// </summary>
    public void AddEnemyParty(BattleUnit u)
    {
        if(enemyParty.Count >= 3)
            return;

        enemyParty.Add(u);
        if(enemyParty.Count == 3)
        {
            BotActionBlockManager.Shared.ownUnits = enemyParty.ToArray();
            BotActionBlockManager.Shared.leaderNum = 0;
            BotActionBlockManager.Shared.memberNum.Add(1);
            BotActionBlockManager.Shared.memberNum.Add(2);
            BotActionBlockManager.Shared.AddInitialBlocks();
            BotActionBlockManager.Shared.abm.ToggleIsActive(BotActionBlockManager.Shared);
            for (int i = 0; i < 3; i++)
            {
                enemyParty[i].UnitID = i;
            }
        }
    }

    public override BattleUnit[] GetAnotherParty()
    {
        // ToArray returns a new array, so changing it does not change enemyParty.
        return enemyParty.ToArray();
    }

    public delegate void ScoredChestListDelegate(List<ScoredChestData> scored_chests);
}
