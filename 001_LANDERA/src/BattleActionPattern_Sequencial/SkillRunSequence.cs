/*
 * Runs one fixed skill, named by the sequence's "skill" prop, as a step of the sequential pattern
 * runner. Reset reads the skill name, SP cost, level and out-of-range flag and rewinds to START,
 * and the runner calls AdvanceTime each frame while it is in its SKILL state. The state machine
 * waits for a target in range, may play "precharge" first, launches the skill and becomes finished
 * when the skill's callback fires. A stun set by the runner parks it in STUNNED until the stun
 * clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleActionPattern_Sequencial
{
	// Pre 동작 + Action 설정
	public class SkillRunSequence : SequenceBase
	{
		/// <summary>
		/// Number of finished charges HandleFinishedChargeAni counts before switching to RUN_SKILL.
		/// </summary>
		public const int kMAX_CHARGE_COUNT = 3;

		private enum State
		{
			START,
			PRECHARGE_WAIT,
			CHARGE_WAIT,
			RUN_SKILL,
			RUNNING,
			FINISHED,
			STUNNED,
		}

		private bool shouldChargePreAnimation;
		private bool isOutOfRange;
		private string skillKeyName;
		private int skillLevel;

		private State currentState;
		private State prevState;

		private int chargeCount;

		public SkillRunSequence( bool should_charge_pre_animation ) : base( )
		{
			this.shouldChargePreAnimation = should_charge_pre_animation;
		}

		public string SkillKeyName
		{
			get{ return this.skillKeyName; }
			protected set{ this.skillKeyName = value; }
		}

		public int SkillLevel
		{
			get { return this.skillLevel; }
			set { this.skillLevel = value; }
		}

		public override void Dispose() {
			base.Dispose();
		}

		public override void Reset (BattleActionSequentialPatternRunner seq_pattern_runner) {
			base.Reset(seq_pattern_runner);
			SkillKeyName = this.props["skill"] as string;

			if(this.props["sp"] != null) 
			{
				RequiredSP = (float)this.props["sp"];
			}
			else
			{
				// Without an "sp" prop the runner waits until 50 SP are charged.
				RequiredSP = 50;
			}

			if( this.props ["outofrange"] != null ) {
				isOutOfRange = (bool) this.props ["outofrange"];
			}

			// The friend swap happens before the skill level is read, and it leaves "FRIENDSKILL"
			// in place when there is no friend or no AB_HERO_SKILL slot.
			if( SkillKeyName == "FRIENDSKILL" && BattleWorldManager.Shared.Friend != null ) {
				List<BattleCharacterDefinition.SkillSlotDefinition> skillset = BattleWorldManager.Shared.Friend.CharacterDefinition.skills;
				foreach( BattleCharacterDefinition.SkillSlotDefinition s in skillset ) {
					if( s.type == SkillInvokeType.AB_HERO_SKILL ) {
						SkillKeyName = s.keyname;
					}
				}
			}

			if( this.props[ "skill.power"] != null ) {
				SkillLevel = (int)(float) this.props[ "skill.power"];
			}
			else {
				SkillLevel = 1;
			}


			currentState = State.START;
		}

		public override void SetStart() {
			base.SetStart();
			currentState = State.START;
			isFinished = false;
			isStunned = false;

			stunLog = false;
			actionLog = false;
		}

		public override void AdvanceTime (float dt_sec)
		{
			base.AdvanceTime(dt_sec) ;

			// Entering STUNNED before the switch lets the STUNNED case run in the same call; on
			// recovery the machine goes to FINISHED rather than resuming.
			if( isStunned == true && currentState != State.STUNNED ) {
				prevState = currentState;
				currentState = State.STUNNED;
			}

			//----
			switch( currentState ) {
			case State.STUNNED:
				if( isStunned == false )
				{
					currentState = State.FINISHED;
				}
				break;
			case State.START:
				if( !seqPatternRunner.CalculateRange(SkillKeyName) )
				{
					seqPatternRunner.AdvanceBase(dt_sec);
					break;
				}

				if( shouldChargePreAnimation ) // do charge
				{
					this.chargeCount = 0 ;
					this.prevState = this.currentState;
					this.currentState = State.PRECHARGE_WAIT;
					seqPatternRunner.CurrentActionState = UnitActionManager.ActionState.CUSTOM;

					seqPatternRunner.FBXCharacter.Play( "precharge",
						( object param ) => {
						this.prevState = this.currentState;
						this.currentState = State.RUN_SKILL;
					});
				}
				else
				{
					this.prevState = this.currentState;
					this.currentState = State.RUN_SKILL;
				}
				break;
			case State.PRECHARGE_WAIT:
				break;
			case State.CHARGE_WAIT:
				if (seqPatternRunner.FBXCharacter.CurrentAnimationState == null) {
				}
				break;
			case State.RUN_SKILL:
				actionLog = true;
				// The runner sets isUnbeatable back to false once the sequence finishes or a stun
				// starts.
				this.seqPatternRunner.Unit.isUnbeatable = isOutOfRange;
				seqPatternRunner.CurrentActionState = UnitActionManager.ActionState.UNKNOWN;
				// Any skill runner still active on the unit is stopped before the new skill
				// starts.
				CharacterSkillRunner.KillSkillRunner (seqPatternRunner.Unit, true);
				this.seqPatternRunner.RunSkill( this.skillKeyName, this.SkillLevel, false, false,
					(object o) =>
					{
						this.prevState = this.currentState;
						this.currentState = State.FINISHED;
					});

				// RUNNING only waits; the RunSkill callback is what sets FINISHED.
				this.prevState = this.currentState;
				this.currentState = State.RUNNING;
				break;
			case State.RUNNING:
				break;
			case State.FINISHED:
					isFinished = true;
					if( stunLog ) {
						SetStart();
					}
				break;
			}
		}

		public override string ToString ()
		{
			return string.Format ("[SkillRunSequence: currentState = {0}]", currentState);
		}

		protected void PlayChargeAni()
		{
			this.seqPatternRunner.FBXCharacter.Play("charge",
				this.HandleFinishedChargeAni);
		}

		/// <summary>
		/// Example: START zeroes chargeCount when it begins a charge; finished charges 1 and 2
		/// replay the animation, and the third switches to RUN_SKILL.
		/// </summary>
		protected void HandleFinishedChargeAni( object param )
		{
			this.chargeCount ++ ;
			if( this.chargeCount >= kMAX_CHARGE_COUNT )
			{
				this.currentState = State.RUN_SKILL;
			}
			else
			{
				this.PlayChargeAni();
			}
		}
	}
}
