/*
 * Holds the state of one real-time PvP battle as a singleton that is created lazily: the player's
 * party built from PlayerInfo, the opponent's party and sister built from RPvPData, the gold,
 * score, wave and chest counters, and the action-block rate table. Init must run before a battle:
 * it clears delegates, the table and both parties, then rebuilds the parties and zeroes the
 * counters, whose setters each call their RunOnChanged method. Each frame AdvanceTime ticks the
 * base context and the enemy sister. The enemy sister is driven by chained animation callbacks and
 * MoveEnemySisterInRandom, which keeps rescheduling itself until the sister is in the Skill or
 * Moving state or the battle reaches RESULT_READY.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class RPvPContext : BattleContext {
	/// <summary>
	/// Created on the first read of Shared; Purge drops it, so the next read builds a new context.
	/// </summary>
	private static RPvPContext _shared = null;
	public static RPvPContext Shared { get {
			if (_shared == null)
				_shared = new RPvPContext();
			return _shared;
		} }

	/// <summary>
	/// Dispose clears delegates, the action-block table and both parties, and the reference is then
	/// dropped, so no disposed instance is handed out again.
	/// </summary>
	public static void Purge() {
		if (Shared != null) Shared.Dispose();
		_shared = null;
	}

	/// <summary>
	/// Opponent units spawned on the foe side by BuildEnemyParty, in the same order as the RPvPData
	/// party; ClearUserParty sets it to null.
	/// </summary>
	private BattleUnit[] enemyParty = null;
	public SisterUnit enemysister;
	/// <summary>
	/// RPvPData sister key, which is also parsed as the SisterVariation name and passed to
	/// SisterSkillHandler when the enemy's fever skill fires.
	/// </summary>
	public string sisterkey;
	/// <summary>
	/// Every chest scored this battle, in scoring order; listeners are handed this same list
	/// object, so they see later additions too.
	/// </summary>
	private List<ScoredChestData> scoredChests = new List<ScoredChestData>();

	public delegate void ScoredChestListDelegate(List<ScoredChestData> scored_chests);

	/// <summary>
	/// Clear comes first so old units and delegates are gone before new ones are built; the
	/// hero-skill block rate of 100 is written after Clear because Clear empties the table.
	/// </summary>
	public override void Init() {
		Clear();
		SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100);
		CurrentFeverState = FeverState.NONE;
		FeverAmount = 0.0f;

		BuildUserParty();
		BuildEnemyParty();

		// Each of these assignments goes through a setter that calls its RunOnChanged method with
		// the zero value.
		CurrentWaveCount = 0;
		CurrentGold = 0;
		CurrentScore = 0;
		CurrentHeroChestCount = 0;
		CurrentWeaponChestCount = 0;
		CurrentBreadChestCount = 0;
		scoredChests.Clear();
		InitDelegate();
	}

	protected override void InitDelegate() {
		base.InitDelegate();
	}

	/// <summary>
	/// Dispose uses this too; ClearUserParty disposes the enemy party as well as the player's.
	/// </summary>
	protected override void Clear () {
		ClearDelegate();
		actionBlockRateTable.Clear();
		ClearUserParty();
	}

	protected override void ClearDelegate() {
		base.ClearDelegate();
	}

	private void Dispose() {
		Clear();
	}

	/// <summary>
	/// The sister is ticked only after it has appeared; before HandleEnemySisterAppear it is null
	/// and skipped.
	/// </summary>
	public override void AdvanceTime(float dt_sec) {
		base.AdvanceTime(dt_sec);
		if(enemysister != null) {
			enemysister.AdvanceTime(dt_sec);
		}
	}

	public override void RunOnChangedGold(int e) { base.RunOnChangedGold(e); }

	public override void RunOnChangedScore(long e) { base.RunOnChangedScore(e); }

	/// <summary>
	/// Listeners get the new total, not the change: AddGold(20) on 50 gold reports 70.
	/// </summary>
	public override int CurrentGold {
		get { return currentGold; }
		protected set {
			currentGold = value;
			RunOnChangedGold(CurrentGold);
		}
	}

	public override long CurrentScore {
		get { return currentScore; }
		protected set {
			currentScore = value;
			RunOnChangedScore(CurrentScore);
		}
	}

	/// <summary>
	/// Strictly greater, so merely equalling the stored highscore is not a new one.
	/// </summary>
	public override bool IsNewHighscore {
		get { return PlayerInfo.Shared.Highscore < CurrentScore; }
	}

	public override long CurrentGainExp {
		get { return currentGainExp; }
		protected set { currentGainExp = value; }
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

	public override void RunOnChangedScoredHeroChest(int e) { base.RunOnChangedScoredHeroChest(e); }
	public override void RunOnChangedScoredWeaponChest(int e) { base.RunOnChangedScoredWeaponChest(e); }
	public override void RunOnChangedScoredRuneChest(int e) { base.RunOnChangedScoredRuneChest(e); }
	public override void RunOnChangedScoredBreadChest(int e) { base.RunOnChangedScoredBreadChest(e); }
	public override void RunOnChangedScoredChests(List<ScoredChestData> e) { base.RunOnChangedScoredChests(e); }

	#region Implementation of BattleContext

	public override int CurrentHeroChestCount {
		get { return currentHeroChestCount; }
		protected set {
			currentHeroChestCount = value;
			RunOnChangedScoredHeroChest(CurrentHeroChestCount);
		}
	}

	public override int CurrentWeaponChestCount {
		get { return currentWeaponChestCount; }
		protected set {
			currentWeaponChestCount = value;
			RunOnChangedScoredWeaponChest(CurrentWeaponChestCount);
		}
	}

	public override int CurrentBreadChestCount {
		get { return currentBreadChestCount; }
		protected set {
			currentBreadChestCount = value;
			RunOnChangedScoredBreadChest(CurrentBreadChestCount);
		}
	}

	public override List<ScoredChestData> ScoredChests { get { return scoredChests; } }

	/// <summary>
	/// Bumps the counter for the chest type, which reports the new count, and takes that type's
	/// resource ID from the current stage definition; any other chest type changes no counter and
	/// is recorded with a null resource ID.
	/// </summary>
	public override void ScoreChest(BattleChestType chest_type) {
		var stage_def = PvPFlowManager.Shared.StageManager.Definition;
		string resID = null;

		switch (chest_type) {
		case BattleChestType.HERO:
			++CurrentHeroChestCount;
			resID = stage_def.HeroChestResourceID;
			break;
		case BattleChestType.WEAPON:
			++CurrentWeaponChestCount;
			resID = stage_def.WeaponChestResourceID;
			break;
		case BattleChestType.BREAD:
			++CurrentBreadChestCount;
			resID = stage_def.breadChestResourceID;
			break;
		}

		// The record is appended whatever the type, then the whole list is reported.
		scoredChests.Add(new ScoredChestData() {
				chestType = chest_type,
				resourceID = resID
			});
		RunOnChangedScoredChests(scoredChests);

	}

	public override void RunOnChangedStageWaveCount(int e) { base.RunOnChangedStageWaveCount(e); }

	public override int TotalStageWaveCount { get { return RPvPFlowManager.Shared.StageManager.Definition.waves.Count; } }

	/// <summary>
	/// Unlike the other counters this setter is public; each write reports the new value.
	/// </summary>
	public override int CurrentWaveCount {
		get { return currentWaveCount; }
		set {
			currentWaveCount = value;
			RunOnChangedStageWaveCount(CurrentWaveCount);
		}
	}

	private void HandleChangedWaveState(BattleStageManager.WaveState wstate) {
		switch (wstate) {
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

	#endregion

	public override void RunOnChangedActionBloackRate(Dictionary<SkillInvokeType, float> e) { base.RunOnChangedActionBloackRate(e); }

	/// <summary>
	/// Overwrites any earlier rate for the type and reports the whole table, not just the changed
	/// entry.
	/// </summary>
	public override void SetActionBlockRate(SkillInvokeType type, float rate_value) {
		actionBlockRateTable[type] = rate_value;
		RunOnChangedActionBloackRate(actionBlockRateTable);
	}

	/// <summary>
	/// Requires HandleEnemySisterAppear to have run, since enemysister is used directly; after the
	/// jump animation the sister is set to Air and resumes roaming.
	/// </summary>
	public void HandleEnemySisterJump() {
		enemysister.Fbx.Play("jump", delegate(object o2) {
			enemysister.HandleAfterJump();
			enemysister.CurrentState = SisterUnit.SisterState.Air;
			MoveEnemySisterInRandom(enemysister);
		});
	}

	public void HandleEnemyFeverActive() {
		// Fires the enemy sister's skill on the foe side, using the key read from RPvPData.
		SisterSkillHandler.Shared.ActivateSisterSkill(sisterkey, BattleWorldManager.Shared.PlayerFoeSide, false, false);
		enemysister.StopMove();
		// The Skill state makes MoveEnemySisterInRandom return at once, so roaming cannot restart
		// until the closing fly_down callback sets Ground.
		enemysister.CurrentState = SisterUnit.SisterState.Skill;
		// SIS_WINTER opens with its own skill animation and every other variation with attack;
		// both then play fly_down.
		switch(enemysister.Variation) {
		case SisterUnit.SisterVariation.SIS_WINTER:
			enemysister.Fbx.Play("s05_skill_start", delegate(object o) {
				enemysister.Fbx.Play("fly_down", delegate(object o2) {
					enemysister.CurrentState = SisterUnit.SisterState.Ground;
					MoveEnemySisterInRandom(enemysister);
				});
			});
			break;
		default:
			enemysister.Fbx.Play("attack", delegate(object o) {
				enemysister.Fbx.Play("fly_down", delegate(object o2) {
					enemysister.CurrentState = SisterUnit.SisterState.Ground;
					MoveEnemySisterInRandom(enemysister);
				});
			});
			break;
		}

	}

	/// <summary>
	/// With isDown the sister plays fly_down and lands in Ground before roaming; otherwise roaming
	/// is attempted at once, and it does nothing while the state is Moving or Skill.
	/// </summary>
	public void HandleEnemyFeverFinished(bool isDown) {

		if (isDown) {
			enemysister.Fbx.Play("fly_down", delegate(object o2) {
				enemysister.HandleAfterDown();
				enemysister.CurrentState = SisterUnit.SisterState.Ground;
				MoveEnemySisterInRandom(enemysister);
			});
		}
		else {
			MoveEnemySisterInRandom(enemysister);
		}
	}
	
	/// <summary>
	/// An empty party never counts as failed; otherwise the battle is failed when no hero is alive.
	/// </summary>
	public override bool IsFailed {
		get { return (userParty.Length > 0) && (LiveHeroCount <= 0); }
	}

	public override int LiveHeroCount {
		get {
			int alive_count = 0;
			foreach (var u in userParty) {
				if (u.IsAlive) alive_count++;
			}
			return alive_count;
		}
	}

	/// <summary>
	/// Each Dispose is wrapped so that one throwing unit does not stop the rest, and both arrays
	/// are nulled even if a dispose failed.
	/// </summary>
	protected override void ClearUserParty() {
		if (userParty != null) {
			foreach (var h in userParty) {
				try {
					h.Dispose();
				}
				catch {
				}
			}
		}
		userParty = null;

		if (enemyParty != null) {
			foreach (var h in enemyParty) {
				try {
					h.Dispose();
				}
				catch {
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
	/// Spawns one unit per PlayerInfo party entry on the player side, sets it up from its
	/// definition and weapon, and registers the leader and the other members with
	/// ActionBlockManager.
	/// </summary>
	public override void BuildUserParty() {
		userParty = new BattleUnit[PlayerInfo.Shared.party.Count];

		for (int i = 0; i < PlayerInfo.Shared.party.Count; ++i) {
			// fill PlayerInfo's party as context's party.
			var t = PlayerInfo.Shared.party[i];
			var u = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN),
			                                                  BattleWorldManager.Shared.PlayerSide,
			                                                  "def.p_friend.party");
			
			var def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(t.GetDefinitionKeyName());
			u.OwnWeapon = t.OwnWeapon;
			u.Setup(def, 1f);
			u.isEnemy = false;
			u.SetOwnUnitUI();
			// Units line up from kHERO_SPAWN_OFFSET, 1.2 gaps apart: index 2 sits at the offset
			// plus 2.4 gaps.
			u.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i * 1.2f;
			userParty[i] = u;
			u.UnitID = i;
			var baseProp = u.BaseProps;
			// maxHp in BaseProps is multiplied by hp_revise before CurrentHp is set from MaxHP; a
			// base of 1000 with hp_revise 1.5 becomes 1500.
			baseProp.maxHp = (ObscuredFloat)((float)baseProp.maxHp * BattleSettingData.Shared.hp_revise);
			u.CurrentHp = u.MaxHP;

			// With uniqueNum 0 the player's units get IDs 100+i and the enemy's 200+i; with 1 the
			// ranges swap; any other value sets no ID.
			if (RPvPSceneController.uniqueNum == 0) {
				u.SetUniqueID(100 + i);
			}
			else if (RPvPSceneController.uniqueNum == 1) {
				u.SetUniqueID(200 + i);
			}
			// The leader's index goes to ActionBlockManager.leaderNum and its death triggers
			// BattleUnitDead_ChangeLeader; every other index is appended to memberNum.
			if (t.key == PlayerInfo.Shared.LeaderUnitID) {
				ActionBlockManager.Shared.leaderNum = i;
				u.OnBeganDead += BattleUnitDead_ChangeLeader;
				u.isLeader = true;
			}
			else
				ActionBlockManager.Shared.memberNum.Add(i);
		}
	}

	/// <summary>
	/// Mirrors BuildUserParty on the foe side from the RPvPData party definitions, but without the
	/// own-unit UI or ActionBlockManager registration.
	/// </summary>
	private void BuildEnemyParty() {
		var players = RPvPData.Get().party;
		enemyParty = new BattleUnit[players.Count];
		for (int i = 0; i < players.Count; ++i) {
			var u = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN),
			                                                  BattleWorldManager.Shared.PlayerFoeSide,
			                                                  "def.p_foe.party");
			
			var def = players[i];
			u.OwnWeapon = def.OwnWeapon;
			u.Setup(def, 1f);
			u.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i * 1.2f;
			enemyParty[i] = u;
			u.UnitID = i;
			var baseProp = u.BaseProps;
			baseProp.maxHp = (ObscuredFloat)((float)baseProp.maxHp * BattleSettingData.Shared.hp_revise);
			u.CurrentHp = u.MaxHP;

			if (RPvPSceneController.uniqueNum == 0) {
				u.SetUniqueID(200 + i);
			}
			else if (RPvPSceneController.uniqueNum == 1) {
				u.SetUniqueID(100 + i);
			}
			
			// Only the unit whose key matches RPvPData.leader starts as leader; its death passes
			// leadership on through BattleUnitDead_ChangeLeaderEnemy.
			if (def.key == RPvPData.Get().leader) {
				enemyParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderEnemy;
				enemyParty[i].isLeader = true;
			}
		}
		// Runs once, after every enemy unit has been spawned.
		ResourceManager.Shared.PoolingDefault();
	}

	/// <summary>
	/// Ignores units without an info UI. After MuInterval's 0.5 delay, the first other living enemy
	/// in array order becomes leader, both UIs are updated, and the same handler is attached to it,
	/// so leadership passes on at each death; if no other enemy is alive, nothing changes.
	/// </summary>
	public void BattleUnitDead_ChangeLeaderEnemy(BattleUnit u) {
		
		if (u == null || u.battleUnitInfoUI == null)
		{
			return;
		}
		MuInterval.SetUnique(runcount => {
			for (int i = 0; i < enemyParty.Length; i++)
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
		}, 0.5f);
	}

	/// <summary>
	/// Spawns the sister one kHERO_SPAWN_GAP beyond the x of the foe back-line unit, at y -152 and
	/// z 200, turns it to face left and starts its roaming loop.
	/// </summary>
	public void HandleEnemySisterAppear() {
		sisterkey = RPvPData.Get().sister;
		var def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(sisterkey);
		enemysister = SisterUnit.NewSister(def.Id,
		                                   BattleWorldManager.Shared.tmLayerBattleUnit,
		                                   new Vector3(
							BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerFoeSide).PosX + kHERO_SPAWN_GAP,
			                                               -152f, 200));
		// Enum.Parse throws when the key is not a SisterVariation name, so sister keys must match
		// the enum names exactly.
		enemysister.Variation = (SisterUnit.SisterVariation) System.Enum.Parse(typeof(SisterUnit.SisterVariation), sisterkey);
		enemysister.HandleAfterDown();
		enemysister.FacedSide = VillageFacedSide.FACED_LEFT;
		enemysister.isEnemy = true;
		MoveEnemySisterInRandom(enemysister);
	}
	/// <summary>
	/// Each branch below ends by scheduling another call, through an animation callback, a
	/// MuInterval delay or a MoveTo completion, so the loop continues until this guard stops it.
	/// </summary>
	public void MoveEnemySisterInRandom(SisterUnit u) {
		if (u.CurrentState == SisterUnit.SisterState.Moving ||
		    BattleController.Shared.CurrentState == BattleController.State.RESULT_READY ||
		    u.CurrentState == SisterUnit.SisterState.Skill) {
			return;
		}

		float srcx = u.transform.position.x;
		var target_unit = BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerFoeSide);
		float dstx;
		if(target_unit == null) {
			dstx = srcx;
		}
		else {
			dstx = target_unit.PosX;
		}
		// dist is how far the sister stands ahead of the foe back-line unit; with no such unit,
		// dstx equals srcx, dist is 0 and the sister just idles.
		float dist = srcx - dstx;

		// PR에서 이동가능 범위만큼 이동하는 것으로 수정요청됨.
		if(dist <= 100f && dist >= -20f) {
			// Inside the band from -20 to 100 the sister stays put and switches between cheer and
			// idle animations on each call.
			if (u.cheerAnimation == u.unitCheerAnim) {
				u.cheerAnimation = u.unitIdleAnim;
			} else if (u.cheerAnimation == u.unitIdleAnim) {
				u.cheerAnimation = u.unitCheerAnim;
			}
			u.Fbx.Play(u.cheerAnimation, delegate(object o) {
				MoveEnemySisterInRandom(u);
			});
		}
		else {
			// A finished move leaves ismoving set, so the next out-of-band call pauses, clears the
			// flag and retries after 0.3 before choosing a new target.
			if (u.ismoving) {
				u.ismoving = false;
				u.PauseMove();
				MuInterval.SetUnique((runcount => { MoveEnemySisterInRandom(u); }), 0.3f);
			}
			else {
				u.ResumeMove();
				Vector2[] movePositions = new Vector2[1];
				// Over 100 ahead, the sister walks to the foe front line; under -20, it walks to
				// 50 past the back-line unit: with dstx 300 and srcx 240, dist is -60 and the
				// target x is 350.
				if(dist > 100f) {
					movePositions[0] =
							new Vector2(BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerFoeSide),
						                   -152f);
				}
				else if(dist < -20f) {
					movePositions[0] = new Vector2(dstx + 50f, -152f);
				}

				u.ismoving = true;
				u.MoveTo(movePositions, false, 1, sis => { MoveEnemySisterInRandom(u); });
			}
		}
	}

	/// <summary>
	/// Gives shared battle code the opponent's side, the counterpart of GetHeroes.
	/// </summary>
	public override BattleUnit[] GetAnotherParty() {
		return GetEnemies();
	}

	public override SisterUnit GetAnotherSister() {
		return enemysister;
	}
}
