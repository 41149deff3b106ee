/*
 * Drives a battle unit through an ordered list of sequences built from its definition's props and
 * charges SP between them. In WAIT, SP grows each frame by SpPerSec plus additionalSpPerSec and
 * additional patterns are checked. Once the charge reaches the current sequence's RequiredSP, the
 * runner enters SKILL and advances that sequence until it reports finished, then zeroes SP and
 * moves to the next index. When the index runs past the list, the sequences are rebuilt from the
 * definition and the cycle starts again. A stun moves both the runner and its current sequence
 * into their stunned states, and an activated additional pattern can play an animation in
 * ANIMATION before the runner returns to WAIT.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleActionPattern_Sequencial;
using UnityEngine;

/// <summary>
/// 
/// 1. 배틀 액션 패턴 러너
/// ABC - 형태까지는 순서만 보장되고 지정되어있는 시간을 일정하지 않다.
/// 러너 배틀중에 붙어있으며 Update 동안 업데이트된 내용이 각각의 유닛에 적용된다.
/// </summary>
public class BattleActionSequentialPatternRunner : BattleActionPatternRunner
{
	private bool isInitialized = false;
	/// <summary>
	/// Added to SpPerSec on every WAIT frame in which the unit is not stunned.
	/// </summary>
	public float additionalSpPerSec = 0;

	protected float timeForceResetSec = 999.0f;
	protected List<SequenceBase> sequences = new List<SequenceBase>();
	protected List<AdditionalPattern> additionalPatterns = new List<AdditionalPattern>();

	protected float spPerSec = 10.0f;
	private float chargedSP = 0.0f;


	private GameObject go_spgauge;
	private tk2dUIProgressBar spbar;
	public float spRatio = 0;
	private float elapsedSec = 0.0f;

	/// <summary>
	/// Advanced while WAIT is charging and reset when a skill is triggered.
	/// </summary>
	WaitSequece waitSequence;

	public enum PatternState
	{
		ANIMATION,
		STUNNED,
		WAIT,
		SKILL,
	}


	public PatternState currentState = PatternState.WAIT;
	public PatternState prevState = PatternState.WAIT;

	protected int currentSequenceIndex = 0;

	public int numReset;

	public BattleActionSequentialPatternRunner() : base()
	{
	}

	public float SpPerSec {
		get{ return spPerSec; }
		set{ spPerSec = value; }
	}

	public float ChargedSP
	{
		get { return chargedSP; }
		set	{
			// Writes are ignored outside WAIT, so callers switch to WAIT before zeroing the
			// charge.
			if (currentState != PatternState.WAIT)
				return;

			// Unity's Clamp checks the minimum first, so negative values become 0 and other values
			// pass unchanged; e.g. 25 SP against a RequiredSP of 50 shows the gauge at 0.5.
			chargedSP = Mathf.Clamp(value, 0, value);
			if (CurrentSequece != null) {
				spRatio = ChargedSP / CurrentSequece.RequiredSP;
			} else {
				spRatio = 0;
			}
			if (spbar != null) {
				spbar.Value = spRatio;
			}
		}
	}

	public int CurrentSequenceIndex
	{
		get { return this.currentSequenceIndex; }
	}

	protected SequenceBase CurrentSequece
	{
		get
		{
			// Null means the index has run past the list, which WAIT treats as the signal to
			// rebuild.
			if( this.currentSequenceIndex < 0 || this.currentSequenceIndex >= this.sequences.Count )
			{
				return null;
			}

			return this.sequences[this.currentSequenceIndex];
		}
	}

	public float ElapsedSec
	{
		get { return elapsedSec; }
		protected set { this.elapsedSec = value; }
	}

	public override void Dispose ()
	{
		ClearSequences();
		if( go_spgauge != null ) {
			go_spgauge.SetActive( false );
		}
		base.Dispose();
	}

	public override void AdvanceTime(float dt_sec)
	{
		ElapsedSec += dt_sec;
		AdvanceSequence( dt_sec );
	}

		
	public override void Awake() {
		base.Awake();
	}

	public override void Start ()
	{
		base.Start();
	}

	/// <summary>
	/// bm definition 을 참조해서 설정한다
	/// </summary>
	public override void Setup(BattleCharacterDefinition cdata)
	{
		base.Setup( cdata );
	}

	public void SetSpbar( BattleUnit u ){
		if( go_spgauge != null )
			return;

		// The gauge is built once per runner; it hangs 10 units below the unit's HP gauge and
		// starts empty.
		go_spgauge = Instantiate( ResourceManager.GetPrefab( ResourceManager.PREFAB.SpGauge) ) as GameObject;
		go_spgauge.transform.parent = u.go_hpgauge.transform;
		go_spgauge.transform.localPosition = new Vector3 (0, -10);
		tk2dSlicedSprite barSpr = go_spgauge.GetComponentInChildren<tk2dSlicedSprite>();
		barSpr.color = Color.yellow;

		spbar = go_spgauge.GetComponent<tk2dUIProgressBar>();
		spbar.Value = 0;
	}

	protected override void HandleDefinitionUpdated()
	{
		if (this.Definition == null)
		{
			return;
		}

		waitSequence = new WaitSequece();
		waitSequence.sequenceType = SequenceType.WAIT;

		// 모든 설정 초기화
		this.ClearSequences();

		foreach( string key in this.Definition.props.Keys )
		{
			switch( key )
			{
			case "time.force.reset.sec":
				this.timeForceResetSec = (float)this.Definition.props[key];
				break;
			case "sequence":
				ArrayList sequenceList = this.Definition.props[key] as ArrayList;

				foreach( Hashtable item in sequenceList )
				{
					SequenceBase sequence = SequenceBase.New(item);
					this.sequences.Add(sequence);
				}
				break;
			case "sp.per.sec":
				this.spPerSec = (float)this.Definition.props[key];
				break;
			case "additional_pattern":
				// Additional patterns are created only on the first call, so rebuilding when the
				// list wraps does not duplicate them.
				if (isInitialized == true)
					break;

				ArrayList patternList = this.Definition.props[key] as ArrayList;

				foreach( Hashtable item in patternList )
				{
					string adp_id = (string)item["id"];
					AdditionalPatternDefinition pattern = LocalDatabase.Shared.GetDefinition<AdditionalPatternDefinition>(adp_id);
					if( pattern != null )
					{
						AdditionalPattern adp = new AdditionalPattern();
						adp.Definition = pattern;
						adp.unit = this.Unit;
						adp.runner = this;
						adp.Init();
						this.additionalPatterns.Add(adp);
					}
				}

				isInitialized = true;
				break;
			}
		}

		ResetSequence();
	
		// 스킬 슬롯 정보 셋업 
		foreach( SequenceBase sequence in this.sequences )
		{
			// These slots are tagged PATTERN so ClearSequences can strip them before the next
			// rebuild.
			if( sequence.sequenceType == SequenceType.SKILL_CHARGE_RUN || sequence.sequenceType == SequenceType.SKILL_RUN )
			{
				BattleActionPattern_Sequencial.SkillRunSequence s = sequence as BattleActionPattern_Sequencial.SkillRunSequence;
				UnitActionManager.SkillSlotData data = new UnitActionManager.SkillSlotData()
				{
					invoketype = SkillInvokeType.MANUAL,
					definition = CharacterSkillDefinition.Get( s.SkillKeyName ),
					setupTpye = SkillSetupType.PATTERN
				};

				this.skillSlots.Add( data );
			}
		}
	}

	public bool CalculateRange( string skillKeyName ) {
		UnitActionManager.SkillSlotData dummy = new UnitActionManager.SkillSlotData();
		dummy.definition = CharacterSkillDefinition.Get ( skillKeyName );	
		// Returns true when the world manager finds a front-line unit on the opposing side among
		// the units within the skill's action range.
		BattleUnit t = BattleWorldManager.Shared.GetFrontLineUnit( this.unit.OppositeArmySide, BattleWorldManager.Shared.GetActionRangedUnits(this.unit, dummy.definition));

		if( t == null ) {
			return false;
		}
		return true;
	}
	protected void ClearSequences() {
		foreach( SequenceBase sequence in this.sequences )
		{
			sequence.Dispose();
		}
		this.sequences.Clear();

		// 스킬 슬롯에서 제거 
		int slotquantity = this.skillSlots.Count;
		int removedquantity = 0;
		int removedcount = 0;
		// Slots are removed in place, and the index moves on only past slots that are kept.
		// Example: [PATTERN, other, PATTERN] loses index 0, keeps "other" at 0, then removes the
		// PATTERN now at index 1, leaving [other].
		while( removedquantity < slotquantity )
		{
			removedquantity ++;
			UnitActionManager.SkillSlotData data = this.skillSlots[removedcount];
			if( data.setupTpye == SkillSetupType.PATTERN )
			{
				skillSlots.RemoveAt( removedcount );
			}
			else
			{
				removedcount ++;
			}
		}
	}


	protected void ResetSequence()
	{
		this.currentSequenceIndex = 0;
		this.ElapsedSec = 0.0f;
		foreach( SequenceBase sequence in this.sequences )
		{
			sequence.Reset( this );
		}

		waitSequence.Reset( this );

		foreach( AdditionalPattern pattern in this.additionalPatterns )
		{
			pattern.ResetConditionCheck();
		}
	}

	protected void AdvanceSequence( float dt_sec )
	{
		AdvanceName( dt_sec );

		if( Unit != null && Unit.IsAlive )
		{
			// 모든 패턴 중단
			if (CurrentSequece == null)
				currentState = PatternState.WAIT;
			else if (Unit.IsStunning && currentState != PatternState.STUNNED ) {
				// On entering a stun, any out-of-range invulnerability is cleared and a zero-time
				// step moves the sequence into its STUNNED state at once.
				Unit.isUnbeatable = false;
				this.prevState = this.currentState;
				this.currentState = PatternState.STUNNED;
				CurrentSequece.isStunned = true;
				CurrentSequece.stunLog = true;
				CurrentSequece.AdvanceTime( 0f );
			}

			switch( this.currentState )
			{
			case PatternState.STUNNED:
					// Clearing isStunned and stepping once moves the sequence to FINISHED with
					// stunLog set, so its next step rewinds it to START. SP is zeroed only if the
					// stun interrupted a skill, and only after the switch to WAIT, because the
					// setter ignores writes in other states.
					if( !Unit.IsStunning ) {
						CurrentSequece.isStunned = false;
						CurrentSequece.AdvanceTime ( 0f );

						bool wasSkill = this.prevState == PatternState.SKILL;
						unit.FBXCharacter.Play( "idle");
						this.prevState = this.currentState;
						this.currentState = PatternState.WAIT;
						if( wasSkill )
						{
							this.ChargedSP = 0;
						}
					}
				break;
			case PatternState.ANIMATION:
				break;
			case PatternState.WAIT:
				// 컨틴유 설정이 되어있는데 시퀀스가 끝이면, 모든 시퀀스를 재설정하고 다시 수행한다 
				if (CurrentSequece == null)
				{
					// The index ran past the list, so everything is rebuilt from the definition
					// and the runner starts again at index 0 with no SP.
					HandleDefinitionUpdated();
					this.ChargedSP = 0 ;
					numReset ++;
				}
				else if ( CurrentSequece is WaitSequece)
				{
					// 대기 시퀀스이면
						this.currentSequenceIndex ++;
						// A WaitSequece in the list is passed over at once; the return also skips
						// the base runner's update for this frame.
						this.AdvanceAdditionalPatterns(0f);
						return;
				}
				else
				{
					// Charging pauses while the unit is stunned. Example: SpPerSec 10 with no
					// bonus at dt 0.1 adds 1 SP per frame, so a RequiredSP of 50 is reached after
					// 5 seconds of unstunned time.
					if( !Unit.IsStunning )
						this.ChargedSP += dt_sec * (this.SpPerSec + this.additionalSpPerSec);
					waitSequence.AdvanceTime( dt_sec );
					if( this.ChargedSP >= this.CurrentSequece.RequiredSP )
					{
						this.prevState = this.currentState;
						this.currentState = PatternState.SKILL;
						waitSequence.Reset( this );
						return;
					}
				}

				AdvanceAdditionalPatterns ( dt_sec );
				break;
			case PatternState.SKILL:
				this.CurrentSequece.AdvanceTime( dt_sec );
				if( this.CurrentSequece.IsFinished ) 
				{
					Unit.isUnbeatable = false;
					this.prevState = this.currentState;
					this.currentState = PatternState.WAIT;
					// The index moves on only if the sequence launched its skill (actionLog)
					// without a stun; otherwise the index and the charge stay, so the same
					// sequence runs again.
					if( !CurrentSequece.stunLog && CurrentSequece.actionLog ){
						this.ChargedSP = 0 ;
						this.currentSequenceIndex ++;
						this.AdvanceAdditionalPatterns(0f);
					}
				}
				break;
			default:
				break;
			}
		}
			
		// During ANIMATION and SKILL the base runner's own update is withheld.
		if( currentState == PatternState.ANIMATION || currentState == PatternState.SKILL )
			return;

		base.AdvanceTime(dt_sec);
	}

	private void AdvanceAdditionalPatterns( float dt_sec ) {
		foreach( AdditionalPattern pattern in this.additionalPatterns )
		{
			if( pattern.unit == null )
			{
				pattern.unit = this.Unit;
			}
			pattern.AdvanceTime(dt_sec);
			if( pattern.isActivated )
			{
				pattern.isActivated = false;
				pattern.ResetCondition();

				// Any handler with SET_CHARGE_COUNT suppresses the animation. Otherwise the first
				// handler's animation is used when the character has it, with "attack1" as the
				// fallback.
				bool nonAni = false;
				foreach( AdditionalPatternDefinition.AdditionalPatternHandler p in pattern.Definition.handler ) {
					aniname = null;
					if( p.patternEffect == AdditionalPatternDefinition.PatternEffect.SET_CHARGE_COUNT ) {
						nonAni = true;
					}
				}

				if( nonAni == false ) {
					if( pattern.Definition.handler.Count <= 0 || string.IsNullOrEmpty( pattern.Definition.handler[0].animation)) {
						aniname = "attack1";
					}
					else {
						if( unit.FBXCharacter.IsAvailableAni( pattern.Definition.handler[0].animation ) ) {
							aniname = pattern.Definition.handler[0].animation;
						}
						else {
							aniname = "attack1";
						}
					}

					// The animation's end returns the runner to WAIT and idle, so no SP charges
					// and no pattern is checked while it plays.
					this.Unit.FBXCharacter.Play( aniname,
						(object o) =>
						{
							this.prevState = this.currentState;
							this.currentState = PatternState.WAIT;
							unit.FBXCharacter.Play( "idle");
						});

					this.prevState = this.currentState;
					this.currentState = PatternState.ANIMATION;
				}
				else
				{
					this.prevState = this.currentState;
					this.currentState = PatternState.WAIT;
				}
				// Only the first activated pattern is handled per call; the patterns after it are
				// not advanced this frame.
				break;
			}
		}
	}

	/// <summary>
	/// Sequences call this while their target is out of range, so the base runner keeps updating
	/// while they wait.
	/// </summary>
	public void AdvanceBase(float dt_sec)
	{
		base.AdvanceTime(dt_sec);
	}
	private string aniname = null;
	public GameObject lastName = null;
	public float makeTime = 0;
	/// <summary>
	/// Destroys lastName once makeTime reaches one second, then drops the reference.
	/// </summary>
	void AdvanceName( float dt_sec ) {
		if( lastName != null ) {
			makeTime += dt_sec;
			if( makeTime >= 1.0f ) {
				Destroy( lastName );
				lastName = null;
			}
		}
	}

	public override void PlayDead ()
	{
		ClearSequences();
		go_spgauge.SetActive( false );
		base.PlayDead ();
	}
}
