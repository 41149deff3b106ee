/*
 * Holds the per-run state of a practice battle and the player's spawned party as a lazily created
 * singleton. Init clears everything, rebuilds the party from PlayerInfo.Shared.party and zeroes
 * the counters, and most counter setters raise the matching change notification from the base
 * context. ScoreChest reads the current stage from PracticeFlowManager. AdvanceTime, called each
 * frame, also times the floating text panels above the heroes. Each hero owns the panel and timer
 * at its own index in textPannels and elapsedTime, and UpdateSkillChange relies on the party
 * snapshot taken during the build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PracticeContext : BattleContext
{
	/// <summary>
	/// Snapshot of PlayerInfo.Shared.party taken in BuildUserParty, in the order used to fill
	/// userParty; UpdateSkillChange searches it by unit key.
	/// </summary>
	private List<BattleUnitDefinition> partyClone;
    
	/// <summary>
	/// Chest entries in the order they were scored; ScoredChests hands out this same list object,
	/// and Init empties it.
	/// </summary>
	List<BattleContext.ScoredChestData> scoredChests = new List<BattleContext.ScoredChestData>();

	/// <summary>
	/// One text panel per hero, at the hero's index in userParty; elapsedTime holds each panel's
	/// visible time at the same index.
	/// </summary>
	public List<tk2dTextMesh> textPannels = new List<tk2dTextMesh>();
	public List<Single> elapsedTime = new List<float>();

    public PracticeContext()
        : base()
    {
        
    }

    /// <summary>
    /// Created on first access to Shared and dropped by Purge.
    /// </summary>
    private static PracticeContext _shared = null;
    public static PracticeContext Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new PracticeContext();
            }

            return _shared;
        }
    }

    /// <summary>
    /// Disposes the context returned by Shared, then drops the reference so the next access to
    /// Shared builds a new one.
    /// </summary>
    public static void Purge()
    {
        if (PracticeContext.Shared != null)
        {
            PracticeContext.Shared.Dispose();
        }

        _shared = null;
    }

    // METHOD //////////////////////////////////////////////////////////

    public override void Init()
    {
        // Clear comes first so the previous party is disposed and the panels, timers and
        // block-rate table are empty before anything is rebuilt.
        Clear();      
        // Hero skill blocks start at rate 100. This goes through SetActionBlockRate, so the change
        // notification fires with the fresh table.
        SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100f);
        this.CurrentFeverState = FeverState.NONE;
        this.FeverAmount = 0f;
        // The party is built before the counters are zeroed. The resets use the setters, so gold,
        // score, waves and the hero, weapon and bread chest counts each raise their change
        // notification, while CurrentGainExp raises none.
        this.BuildUserParty();
        this.CurrentWaveCount = 0;
        this.CurrentGold = 0;
        this.CurrentScore = 0;
        this.CurrentGainExp = 0;
        this.CurrentHeroChestCount = 0;
        this.CurrentWeaponChestCount = 0;
        this.CurrentBreadChestCount = 0;
        this.scoredChests.Clear();
        InitDelegate();
    }

    protected override void InitDelegate()
    {
        base.InitDelegate();
    }

    protected override void Clear()
    {
        ClearDelegate();

        this.actionBlockRateTable.Clear();
        // Disposes every party unit and leaves userParty null, so GetHeroes returns null until
        // BuildUserParty runs again.
        this.ClearUserParty();
        // Only the references are dropped here; the panel objects themselves were parented under
        // the hero units.
        this.textPannels.Clear();
        this.elapsedTime.Clear();
    }

    protected override void ClearDelegate()
    {
        base.ClearDelegate();
    }

    private void Dispose()
    {
        Clear();
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);
        // Panel timers advance after the base context's own update, using the same delta.
        AdvancePannels(dt_sec);
    }

    // Gold
    public override void RunOnChangedGold(int e)
    {
        base.RunOnChangedGold(e);
    }

	public override void RunOnChangedScore(long e)
    {
        base.RunOnChangedScore(e);
    }

    public override int CurrentGold
    {
        get { return this.currentGold; }
        protected set
        {
            // The value is stored before the notification is raised, so listeners reading
            // CurrentGold see the new amount.
            this.currentGold = value;
            this.RunOnChangedGold(this.CurrentGold);
        }
    }

    public override long CurrentScore
    {
        get { return this.currentScore; }
        protected set
        {
            this.currentScore = value;
            this.RunOnChangedScore(this.CurrentScore);
        }
    }

    public override bool IsNewHighscore
    {
        get 
        {
            // The comparison is strict: a score equal to the stored highscore is not new.
            return (PlayerInfo.Shared.Highscore < CurrentScore); 
        }
    }

    public override long CurrentGainExp
    {
        get { return this.currentGainExp; }
        protected set
        {
            this.currentGainExp = value;
        }
    }

    public override void AddGold(int amount)
    {
        // Goes through the setter, so each add raises the gold notification; a negative amount
        // lowers gold the same way.
        this.CurrentGold += amount;
    }

    public override void AddScore(int amount)
    {
        this.CurrentScore += amount;
    }

    public override void GainExp(int amount)
    {
        this.CurrentGainExp += amount;
    }

    // Chests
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

    public override void RunOnChangedScoredChests(List<BattleContext.ScoredChestData> e)
    {
        base.RunOnChangedScoredChests(e);
    }

    public override int CurrentHeroChestCount
    {
        get { return this.currentHeroChestCount; }
        protected set
        {
            this.currentHeroChestCount = value;
            this.RunOnChangedScoredHeroChest(this.CurrentHeroChestCount);
        }
    }

    public override int CurrentWeaponChestCount
    {
        get { return this.currentWeaponChestCount; }
        protected set
        {
            this.currentWeaponChestCount = value;
            this.RunOnChangedScoredWeaponChest(this.CurrentWeaponChestCount);
        }
    }

    public override int CurrentBreadChestCount
    {
        get { return this.currentBreadChestCount; }
        protected set
        {
            this.currentBreadChestCount = value;
            this.RunOnChangedScoredBreadChest(this.CurrentBreadChestCount);
        }
    }

    public override List<BattleContext.ScoredChestData> ScoredChests
    {
        get { return this.scoredChests; }
    }

    /// <summary>
    /// Reads the stage definition from PracticeFlowManager. An unknown
    /// chest type still adds an entry, with a null resource ID and no counter change.
    /// </summary>
    public override void ScoreChest(BattleChestType chest_type)
    {
        // The stage definition is read on every call, including calls with an unknown chest type.
        BattleStageDefinition stage_definition = PracticeFlowManager.Shared.StageManager.Definition;
        string resource_id = null;

        switch(chest_type)
        {
            case BattleChestType.HERO:
                // Example: the first hero chest takes the count from 0 to 1 and raises the
                // hero-chest notification. Its entry then carries the stage's HeroChestResourceID.
                this.CurrentHeroChestCount += 1;
                resource_id = stage_definition.HeroChestResourceID;
                break;
            case BattleChestType.WEAPON:
                this.CurrentWeaponChestCount += 1;
                resource_id = stage_definition.WeaponChestResourceID;
                break;
            case BattleChestType.BREAD:
                this.CurrentBreadChestCount += 1;
                resource_id = stage_definition.breadChestResourceID;
                break;
            default:
                break;
        }

        this.scoredChests.Add(new BattleContext.ScoredChestData()
        {
            chestType = chest_type,
            resourceID = resource_id,
        });
        // Listeners receive the live list, not a copy, after the per-type counter has already sent
        // its own notification.
        this.RunOnChangedScoredChests(this.scoredChests);
    }

    public override void RunOnChangedStageWaveCount(int e)
    {
        base.RunOnChangedStageWaveCount(e);
    }

    public override int TotalStageWaveCount
    {
        // Counts the waves of the definition held by PracticeFlowManager's stage manager; the
        // practice stage built there has exactly one wave.
        get { return PracticeFlowManager.Shared.StageManager.Definition.waves.Count; }
    }

    public override int CurrentWaveCount
    {
        get { return this.currentWaveCount; }
        set
        {
            this.currentWaveCount = value;
            this.RunOnChangedStageWaveCount(this.CurrentWaveCount);
        }
    }

    private void HandleChangedWaveState(BattleStageManager.WaveState wstate)
    {
        switch (wstate)
        {
            case BattleStageManager.WaveState.WAIT:
                break;
            case BattleStageManager.WaveState.ACTIVE:
                // Only ACTIVE counts: each wave that becomes active adds one and raises the
                // wave-count notification.
                this.CurrentWaveCount += 1;
                break;
            case BattleStageManager.WaveState.FINISHED_SPAWN:
                break;
            case BattleStageManager.WaveState.FINISHED_WAVE:
                break;
        }
    }

    // action block rate
    public override void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e)
    {
        base.RunOnChangedActionBloackRate(e);
    }

    public override void SetActionBlockRate(SkillInvokeType type, float rate_value)
    {
        // Overwrites any earlier rate for the type; the notification passes the table itself.
        this.actionBlockRateTable[type] = rate_value;
        this.RunOnChangedActionBloackRate(this.actionBlockRateTable);
    }

    // FIELD //////////////////////////////////////////////////////////

    // defeat check
    public override bool IsFailed
    {
        // A party with no units is never failed, even though LiveHeroCount is then 0. Any
        // non-empty party with no living unit is failed.
        get { return (0 < this.userParty.Length && 0 == this.LiveHeroCount); }
    }

    public override int LiveHeroCount
    {
        get
        {
            int live_hero_count = 0;  
            foreach (BattleUnit party_unit in this.userParty)
            {
                if (party_unit.IsAlive)
                {
                    live_hero_count++;
                }
            }

            return live_hero_count;
        }
    }

    protected override void ClearUserParty()
    {
        if (this.userParty != null)
        {
            // An exception from disposing one unit is swallowed so the remaining units still get
            // disposed.
            foreach (BattleUnit party_unit in this.userParty)
            {
                try
                {
                    party_unit.Dispose();
                }
                catch
                {
                    ;
                }
            }
        }
                
        this.userParty = null;
    }

    // inventory
    public override BattleUnit[] GetHeroes()
    {
        // Returns the live array, not a copy; it is null after ClearUserParty.
        return this.userParty;
    }

    public override void BuildUserParty()
    {
				// The array length follows the player's party count at the moment of the build.
				// Index i in userParty, partyClone, textPannels and elapsedTime all refer to the
				// same member.
				this.userParty = new BattleUnit[PlayerInfo.Shared.party.Count];
		    partyClone = PlayerInfo.Shared.party.Clone<BattleUnitDefinition>();
        for (int i = 0; i < PlayerInfo.Shared.party.Count; i++)
        {
            BattleUnitDefinition baseUnitDef = PlayerInfo.Shared.party[i];
            // Each member is spawned on the player side, then set up from the database definition
            // found by its entry's key name, with that entry's own weapon copied over.
            BattleUnit safe_unit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");

            BattleUnitDefinition unit_definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(baseUnitDef.GetDefinitionKeyName());
            safe_unit.OwnWeapon = baseUnitDef.OwnWeapon;
            safe_unit.Setup(unit_definition, 1f);
					safe_unit.isEnemy = false;
					safe_unit.SetOwnUnitUI();
					// Units are spaced along x by index: slot i sits at kHERO_SPAWN_OFFSET +
					// kHERO_SPAWN_GAP × 1.2 × i, so slot 2 lies 2.4 gaps past the offset.
					// RunNewStage later mirrors these positions.
					safe_unit.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i * 1.2f;
            this.userParty[i] = safe_unit;
			      safe_unit.UnitID = i;
			      
			      // TextLog
						GameObject obj = UnityEngine.Object.Instantiate(Resources.Load("Battle/PracticeSkillPanel")) as GameObject;
						tk2dTextMesh log = obj.GetComponent<tk2dTextMesh>();
						textPannels.Add( log );
            elapsedTime.Add(0f);
						log.gameObject.SetActive(false);
						obj.transform.parent = safe_unit.transform;
						obj.transform.Reset();
            obj.transform.localPosition = new Vector3(0f, 150f, -10f);
	      // The scene's uniqueNum picks the ID range: 0 gives 100 + i, 1 gives 200 + i, and any
	      // other value sets no unique ID.
	      if (PracticeSceneController.uniqueNum == 0)
	      {
		      safe_unit.SetUniqueID(100 + i);
	      }
	      else if (PracticeSceneController.uniqueNum == 1)
	      {
		      safe_unit.SetUniqueID(200 + i);
	      }

// The leader's index goes to ActionBlockManager.leaderNum and its death hooks
// BattleUnitDead_ChangeLeader. Every other member's index is appended to memberNum.
if (baseUnitDef.key == PlayerInfo.Shared.LeaderUnitID)
            {
                ActionBlockManager.Shared.leaderNum = i;
                safe_unit.OnBeganDead += new BattleUnitDelegate(BattleUnitDead_ChangeLeader);  
                safe_unit.isLeader = true;
            }
            else
            {
                ActionBlockManager.Shared.memberNum.Add(i);
            }
        }

        // Runs once, after the whole party exists.
        ResourceManager.Shared.PoolingDefault();
    }

    public void SetPannels(int unitNum, string text)
    {
				// Only indices 0 to 2 are accepted; any other index returns without a change.
				if (unitNum < 0 || unitNum > 2)
				{
					return;
				}
	  		
				if (!textPannels[unitNum].gameObject.activeSelf) {
					textPannels[unitNum].gameObject.SetActive (true);
				}
		  	// Shows the panel if it is hidden and replaces its text; AdvancePannels hides it again
		  	// later.
		  	textPannels[unitNum].text = text;
	    
    }
    
    private void AdvancePannels(float dt_sec)
    {
      // Each visible panel collects delta time and hides at 2 s, with its timer reset to 0. For
      // example, four frames of 0.5 s reach 2.0 and hide it. A hidden panel's timer is left
      // unchanged.
      for (int i=0; i<textPannels.Count; i++) {
				if (textPannels [i].gameObject.activeSelf) {
					elapsedTime[i] += dt_sec;
					if (elapsedTime[i] >= 2f) {
						textPannels [i].gameObject.SetActive (false);
						elapsedTime[i] = 0f;
					}
				}
			}
    }

		/// <summary>
		/// Looks up the changed unit by key in the party snapshot. On a match, it gives the party
		/// unit an SPManager and an SP gauge if the unit has none, then sets the manager up from
		/// the new definition.
		/// </summary>
		public void UpdateSkillChange(BattleUnitDefinition unit)
		{
			int i=0;
			foreach (BattleUnitDefinition udef in partyClone)
			{
				if (udef.key == unit.key)
				{
					if (userParty[i].SpManager == null)
					{
						userParty[i].SpManager = userParty[i].gameObject.AddComponent<SPManager>();
						userParty[i].battleUnitInfoUI.SetSpGauge();
					}
					userParty[i].SetupSPManager(unit);
				}
				else
					i++;
			}
		}

    public delegate void ScoredChestListDelegate(List<BattleContext.ScoredChestData> scored_chests);
}
