/*
 * Holds the state of one raid battle, in which the player's party fights alongside a friend party
 * built from stored raid data, plus a friend sister unit. One lazily created shared instance
 * serves the battle. Init clears the previous parties, rate table and delegates, resets fever,
 * wave, gold and score, spawns both parties on the player side, then reinstalls delegates. The
 * gold, score, hero, weapon and bread chest, and wave setters fire their change notification after
 * storing the value, so listeners always receive the new total. The friend sister's own fever
 * meter fills through AddFriendFever and, on reaching 100, plays a jump and activates her sister
 * skill.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaidContext : BattleContext
{
	/// <summary>
	/// Fever meter for the friend sister, separate from the base FeverAmount; HandleBotFeverActive
	/// lowers it by 100 each time it fires.
	/// </summary>
	private float feverAmountFriend;
	private BattleUnit[] friendParty;
	/// <summary>
	/// Null until HandleFriendSisterAppear runs; AdvanceTime skips it while null.
	/// </summary>
	public SisterUnit friendsister;
	/// <summary>
	/// Taken from RaidData's sister field and used both as a definition key and as a
	/// SisterVariation name, so Enum.Parse throws if it matches no enum member.
	/// </summary>
	public string sisterkey;

	private static RaidContext _shared = null;
	/// <summary>
	/// Built on first read, so this getter never returns null.
	/// </summary>
	public static RaidContext Shared {
		get {
			if(_shared == null) {
				_shared = new RaidContext();
			}
			return _shared;
		}
	}
	
	/// <summary>
	/// Releases the current instance's parties and delegates, then drops it so the next Shared read
	/// builds a fresh context.
	/// </summary>
	public static void Purge()
	{
		if(Shared != null) {
			Shared.Dispose();
		}
		_shared = null;
	}
	
	public RaidContext()
	{
	}
	
	public override void Init()
	{
		// Clear must run first so units from the previous battle are disposed before new ones
		// spawn.
		Clear();
		
		// set default values
		SetActionBlockRate(SkillInvokeType.AB_HERO_SKILL, 100f);
		CurrentFeverState = FeverState.NONE;
		FeverAmount = 0f;
		
		// build game data (when starting a battle)
		BuildUserParty();
		BuildFriendParty();
		CurrentWaveCount = 0;
		CurrentGold = 0;
		CurrentScore = 0;
		InitDelegate();
	}
	
	protected override void InitDelegate()
	{
		base.InitDelegate();
	}
	
	/// <summary>
	/// Resets delegates, the rate table and both parties; the friend sister and her fever meter are
	/// left as they are.
	/// </summary>
	protected override void Clear()
	{
		ClearDelegate();
		actionBlockRateTable.Clear();
		ClearUserParty();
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
		// Base battle time advances before the friend sister's animations.
		base.AdvanceTime(dt_sec);
		
		if(friendsister != null) {
			friendsister.AdvanceTime(dt_sec);
		}
	}

	public override void RunOnChangedGold (int e) {
		base.RunOnChangedGold (e);
	}

	public override void RunOnChangedScore (long e) {
		base.RunOnChangedScore (e);
	}
	
	/// <summary>
	/// AddGold goes through this setter, so every addition fires exactly one notification carrying
	/// the new total.
	/// </summary>
	public override int CurrentGold
	{
		get { return currentGold; }
		protected set {
			currentGold = value;
			RunOnChangedGold(CurrentGold);
		}
	}
	
	public override long CurrentScore
	{
		get { return currentScore; }
		protected set {
			currentScore = value;
			RunOnChangedScore(CurrentScore);
		}
	}
	
	public override bool IsNewHighscore
	{
		// Strictly greater: with a stored highscore of 5000, a score of 5000 is not a new
		// highscore but 5001 is.
		get { return PlayerInfo.Shared.Highscore < CurrentScore; }
	}
	
	/// <summary>
	/// Unlike gold and score, experience changes raise no notification.
	/// </summary>
	public override long CurrentGainExp
	{
		get { return currentGainExp; }
		protected set {
			currentGainExp = value;
		}
	}
	
	public override void AddGold(int amount)
	{
		CurrentGold += amount;
	}
	
	public override void AddScore(int amount)
	{
		CurrentScore += amount;
	}
	
	public override void GainExp(int amount)
	{
		CurrentGainExp += amount;
	}
	
	public override void RunOnChangedScoredHeroChest (int e) {
		base.RunOnChangedScoredHeroChest(e);
	}
	
	public override void RunOnChangedScoredWeaponChest (int e) {
		base.RunOnChangedScoredWeaponChest(e);
	}
	
	public override void RunOnChangedScoredRuneChest (int e) {
		base.RunOnChangedScoredRuneChest(e);
	}
	
	public override void RunOnChangedScoredBreadChest (int e) {
		base.RunOnChangedScoredBreadChest (e);
	}

	public override void RunOnChangedScoredChests (List<ScoredChestData> e) {
		base.RunOnChangedScoredChests(e);
	}
	
	public override int CurrentHeroChestCount
	{
		get { return currentHeroChestCount; }
		protected set {
			currentHeroChestCount = value;
			RunOnChangedScoredHeroChest(CurrentHeroChestCount);
		}
	}
	
	public override int CurrentWeaponChestCount
	{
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

	public override List<ScoredChestData> ScoredChests {
		get {
			return scoredChests;
		}
	}

	List<ScoredChestData> scoredChests = new List<ScoredChestData>();

	/// <summary>
	/// Bumps the counter for the chest type, which fires its own notification, takes the chest's
	/// resource ID from the current raid stage definition, appends a record and then notifies with
	/// the whole list. A type outside the switch still adds a record, with a null resource ID.
	/// </summary>
	public override void ScoreChest(BattleChestType chest_type) {
		BattleStageDefinition stage = RaidFlowManager.Shared.StageManager.Definition;
		
		string res_id = null;
		
		switch(chest_type) {
		case BattleChestType.HERO:
			CurrentHeroChestCount++;
			res_id = stage.HeroChestResourceID;
			break;
			
		case BattleChestType.WEAPON:
			CurrentWeaponChestCount++;
			res_id = stage.WeaponChestResourceID;
			break;
			
		case BattleChestType.BREAD:
			CurrentBreadChestCount++;
			res_id = stage.breadChestResourceID;
			break;

		case BattleChestType.RING:
			CurrentRingChestCount++;
			res_id = stage.ringChestResourceID;
			break;
		}
		
		scoredChests.Add(new ScoredChestData() { chestType = chest_type, resourceID = res_id });
		RunOnChangedScoredChests(scoredChests);
	}
	
	public override void RunOnChangedStageWaveCount (int e) {
		base.RunOnChangedStageWaveCount(e);
	}
	
	public override int TotalStageWaveCount
	{
		// Read live from the current stage definition each time.
		get { return RaidFlowManager.Shared.StageManager.Definition.waves.Count; }
	}
	
	public override int CurrentWaveCount
	{
		get { return currentWaveCount; }
		set {
			currentWaveCount = value;
			RunOnChangedStageWaveCount(CurrentWaveCount);
		}
	}
	
	/// <summary>
	/// Only ACTIVE changes state: CurrentWaveCount starts at 0 in Init, so the first wave going
	/// active makes it 1, the second 2.
	/// </summary>
	void HandleChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch(wstate) {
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

	public override void RunOnChangedActionBloackRate (Dictionary<SkillInvokeType, float> e) {
		base.RunOnChangedActionBloackRate(e);
	}
	
	public override void SetActionBlockRate(SkillInvokeType type, float rate_value)
	{
		// Adds or overwrites the entry for the type; listeners receive the live table itself.
		actionBlockRateTable[type] = rate_value;
		RunOnChangedActionBloackRate(actionBlockRateTable);
	}

	/// <summary>
	/// When the jump animation completes, the sister is marked airborne and resumes random
	/// movement.
	/// </summary>
	public void HandleFriendSisterJump()
	{
		this.friendsister.Fbx.Play("jump", (o2) =>
		                           {
			friendsister.HandleAfterJump();
			friendsister.CurrentState = SisterUnit.SisterState.Air;
			MoveSisterInRandom(friendsister);
		}, null, true);
	}
	
	/// <summary>
	/// The skill fires at once with sisterkey and the sister stops in the Skill state. The winter
	/// variation plays its own skill clip and the rest play "attack"; both then chain fly_down and
	/// end grounded and moving again.
	/// </summary>
	public void HandleFriendFeverActive()
	{
		SisterSkillHandler.Shared.ActivateSisterSkill(sisterkey, BattleWorldManager.Shared.PlayerSide, false, true);
		friendsister.StopMove();
		this.friendsister.CurrentState = SisterUnit.SisterState.Skill;
		switch (this.friendsister.Variation) {
		case SisterUnit.SisterVariation.SIS_WINTER:

			
			friendsister.Fbx.Play("s05_skill_start", (o) => {
				friendsister.Fbx.Play("fly_down", (o2) => {
				friendsister.CurrentState = SisterUnit.SisterState.Ground;
				MoveSisterInRandom(friendsister);
			}, null, true);

			}, null, true);
			break;
		default :
			this.friendsister.Fbx.Play("attack", (o) => {
				friendsister.Fbx.Play("fly_down", (o2) => {
					friendsister.CurrentState = SisterUnit.SisterState.Ground;
					MoveSisterInRandom(friendsister);
				}, null, true);
			}, null, true);
			break;
		}
	}
	
	/// <summary>
	/// With isDown the landing animation plays and HandleAfterDown runs before the sister is
	/// grounded and moves; without it she just resumes movement.
	/// </summary>
	public void HandleFriendFeverFinished(bool isDown)
	{
		if(isDown){
			this.friendsister.Fbx.Play("fly_down", (o2) => {
				friendsister.HandleAfterDown();
				friendsister.CurrentState = SisterUnit.SisterState.Ground;
				MoveSisterInRandom(friendsister);
			}, null, true);
		}
		else{
			MoveSisterInRandom(friendsister);
		}
	}


	public float FeverAmountFriend {
		get {
			return this.feverAmountFriend;
		}
		// The threshold is checked once per assignment, and HandleBotFeverActive subtracts from
		// the backing field directly. Example: 90 plus 25 gives 115, fires once and leaves 15; a
		// jump to 215 also fires once and leaves 115, which fires again on the next addition.
		set {
			this.feverAmountFriend = value;
			if (this.feverAmountFriend >= 100f) {
				HandleBotFeverActive();
			}
		}
	}

	/// <summary>
	/// Resets the sister's finish delegate, then jumps; when the jump ends the skill activates with
	/// sisterkey, or with the world manager's Siskey if that is empty, followed by fly_down and
	/// random movement. Her state is not changed here.
	/// </summary>
	public void HandleBotFeverActive()
	{
		this.feverAmountFriend -=100f;
		this.friendsister.ResetFinishDelegate();
		this.friendsister.Fbx.Play("jump", (o1) =>
		                           {
			if(!string.IsNullOrEmpty(this.sisterkey)){
				SisterSkillHandler.Shared.ActivateSisterSkill(this.sisterkey, BattleWorldManager.Shared.PlayerSide, false, false);
			} else{
				SisterSkillHandler.Shared.ActivateSisterSkill(BattleWorldManager.Shared.Siskey, BattleWorldManager.Shared.PlayerSide, false, false);
			}



			friendsister.Fbx.Play("fly_down", (o2) => {
				MoveSisterInRandom(friendsister);
			}, null, true);

		}, null, true);
	}

	/// <summary>
	/// Converts the number of blocks into a gain through ActionBlockSettings; going through the
	/// property keeps the 100 threshold check.
	/// </summary>
	public void AddFriendFever(int block_count)
	{
		float gain = ActionBlockSettings.Shared.GetFeverGain(block_count);
		FeverAmountFriend += gain;
	}
	
	/// <summary>
	/// Needs both parties non-empty; it then fails when no unit in either party is alive. With 3
	/// heroes and 3 friends, six dead units fail the raid, while one living friend does not.
	/// </summary>
	public override bool IsFailed
	{
		get {
			bool everExists = userParty.Length > 0 && friendParty.Length > 0;
			return everExists && (LiveHeroCount == 0);
		}
	}
	
	public override int LiveHeroCount
	{
		get {
			int count = 0;
			foreach(BattleUnit u in this.userParty) {
				if(u.IsAlive) ++count;
			}
			foreach(BattleUnit u in this.friendParty) {
				if(u.IsAlive) ++count;
			}
			return count;
		}
	}

	/// <summary>
	/// Disposes every unit of both parties, swallowing each Dispose exception so one failing unit
	/// does not stop the rest, then nulls both arrays.
	/// </summary>
	protected override void ClearUserParty()
	{
		if(userParty != null) {
			foreach(BattleUnit u in userParty) {
				try {
					u.Dispose();
				} catch {}
			}
		}
		userParty = null;
		
		if(friendParty != null) {
			foreach(BattleUnit u in this.friendParty) {
				try {
					u.Dispose();
				} catch {}
			}
		}
		friendParty = null;
	}
	
	public override BattleUnit[] GetHeroes()
	{
		return userParty;
	}
	
	public BattleUnit[] GetFriends()
	{
		return friendParty;
	}
	
	/// <summary>
	/// Spawns one unit per PlayerInfo party entry on the player side, set up from the local
	/// database definition named by that entry. UnitID is the array index. Unique IDs take 100+i
	/// when uniqueNum is 0 and 200+i when it is 1, the reverse of BuildFriendParty, so the two
	/// parties use different ranges; any other uniqueNum sets none.
	/// </summary>
	public override void BuildUserParty()
	{
		userParty = new BattleUnit[PlayerInfo.Shared.party.Count];
		
		for(int i = 0; i < (PlayerInfo.Shared.party.Count); i++) {
			BattleUnitDefinition uinfo = PlayerInfo.Shared.party[i];
			BattleUnit unit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN),
			                                                            BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
			BattleUnitDefinition udef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(uinfo.GetDefinitionKeyName());
			unit.OwnWeapon = uinfo.OwnWeapon;
			
			unit.Setup(udef, 1f);
			unit.isEnemy = false;
			unit.SetOwnUnitUI();
			// Example: index 2 sits at kHERO_SPAWN_OFFSET plus kHERO_SPAWN_GAP times 2.4.
			unit.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i * 1.2f;
			userParty[i] = unit;
			unit.UnitID = i;
			
			if (RaidSceneController.uniqueNum == 0) {
				unit.SetUniqueID(100 + i);
			} else if (RaidSceneController.uniqueNum == 1) {
				unit.SetUniqueID(200 + i);
			}

			// The leader's index goes to ActionBlockManager and gets the death handler; every
			// other index is added to the member list.
			if(uinfo.key == PlayerInfo.Shared.LeaderUnitID) {
				ActionBlockManager.Shared.leaderNum = i;
				unit.OnBeganDead += BattleUnitDead_ChangeLeader;
				unit.isLeader = true;
			} else {
				ActionBlockManager.Shared.memberNum.Add(i);
			}
		}
	}
	
	/// <summary>
	/// Friend units use the parsed definitions directly and the same x formula as the player's
	/// units, so both parties start at the same positions. Without a stored leader, the bot takes
	/// index 0 as leader and 1 and 2 as members; otherwise the first three entries are compared
	/// with the leader key. The array is then handed to BotActionBlockManager.
	/// </summary>
	void BuildFriendParty()
	{
		// This local list shadows the field of the same name, which is written through
		// this.friendParty.
		List<BattleUnitDefinition> friendParty = RaidData.Get().party;

		this.friendParty = new BattleUnit[friendParty.Count];
		
		for(int i = 0; i < friendParty.Count; i++) {
			BattleUnit unit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN),
			                                                            BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
			BattleUnitDefinition udef = friendParty[i];
			unit.OwnWeapon = udef.OwnWeapon;
			
			unit.Setup(udef, 1f);
			unit.isEnemy = false;
			unit.PosX = kHERO_SPAWN_OFFSET + kHERO_SPAWN_GAP * i * 1.2f;
			this.friendParty[i] = unit;
			unit.UnitID = i;
			if (RaidSceneController.uniqueNum == 0) {
				unit.SetUniqueID(200 + i);
			} else if (RaidSceneController.uniqueNum == 1) {
				unit.SetUniqueID(100 + i);
			}
		}

		if (string.IsNullOrEmpty(RaidData.Get().leader)) {
			BotActionBlockManager.Shared.leaderNum = 0;
			BotActionBlockManager.Shared.memberNum.Add(1);
			BotActionBlockManager.Shared.memberNum.Add(2);
		} else {
			for(int i = 0; i < 3; i++) {
				if(RaidData.Get().party[i].key == RaidData.Get().leader) {
					BotActionBlockManager.Shared.leaderNum = i;
					this.friendParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderFriend;
					this.friendParty[i].isLeader = true;
				} else {
					BotActionBlockManager.Shared.memberNum.Add(i);
				}
			}
		}
		BotActionBlockManager.Shared.ownUnits = this.friendParty;
		ResourceManager.Shared.PoolingDefault();
	}

	/// <summary>
	/// Returns early without a unit or its info UI. The deferred handover makes the first other
	/// living friend, in array order, the leader and hooks this same handler on it, so leadership
	/// passes down as leaders die; with none alive nothing changes.
	/// </summary>
	public void BattleUnitDead_ChangeLeaderFriend(BattleUnit u)
	{
		if(u == null || u.battleUnitInfoUI == null) {
			return;
		}
		
		MuInterval.SetUnique(delegate(int runcount) {
			for(int i = 0; i < this.friendParty.Length; i++) {
				if(this.friendParty[i] != u && this.friendParty[i].IsAlive) {
					u.battleUnitInfoUI.SetLeader(false);
					u.isLeader = false;
					this.friendParty[i].battleUnitInfoUI.SetLeader(true);
					this.friendParty[i].isLeader = true;
					this.friendParty[i].OnBeganDead += BattleUnitDead_ChangeLeaderFriend;
					break;
				}
			}
		}, 0.5f, 1, false);
	}

	/// <summary>
	/// Spawns the sister one spawn gap behind the player side's back-line unit, at fixed y and z,
	/// then grounds her and starts random movement.
	/// </summary>
	public void HandleFriendSisterAppear()
	{
		sisterkey = RaidData.Get().sister;
		SisterSkillDefinition def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(this.sisterkey);
		friendsister = SisterUnit.NewSister(def.Id, 
		                                    BattleWorldManager.Shared.tmLayerBattleUnit, 
		                                    new Vector3(BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerSide, null).PosX - kHERO_SPAWN_GAP, -152, 250));
		friendsister.Variation = (SisterUnit.SisterVariation)System.Enum.Parse(typeof(SisterUnit.SisterVariation), sisterkey);
		
		friendsister.HandleAfterDown();
		MoveSisterInRandom(friendsister);
	}
	
	/// <summary>
	/// In a raid the other party is the friend party.
	/// </summary>
	public override BattleUnit[] GetAnotherParty()
	{
		return GetFriends();
	}
	
	public override SisterUnit GetAnotherSister()
	{
		return friendsister;
	}

	public delegate void ScoredChestListDelegate(List<ScoredChestData> scored_chests);
}
