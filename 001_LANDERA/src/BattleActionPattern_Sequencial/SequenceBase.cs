/*
 * Base for one step of a sequential action pattern. It tracks elapsed time, calls a began hook on
 * its first tick and exposes a finished flag that subclasses set. New builds the step subclass
 * named by a table's type and keeps the table as its properties. Reset binds the owning runner and
 * zeroes the time before ticking.
 */
using UnityEngine;
using System.Collections;
using System;
 
namespace BattleActionPattern_Sequencial
{
	public class SequenceBase
	{
		protected BattleActionSequentialPatternRunner seqPatternRunner;
		public SequenceType sequenceType;
		public Hashtable props;

		private float elapsedSec = 0;
		public float ElapsedSec {
			get { return elapsedSec; }
			protected set { elapsedSec = value; }
		}

		public float RequiredSP;

		public bool isStunned = false;
		public bool stunLog = false;
		public bool actionLog = false;


		public virtual void Dispose()
		{
			props = null;
			seqPatternRunner = null;
		}
		public virtual void Reset(BattleActionSequentialPatternRunner seq_pattern_runner)
		{
			seqPatternRunner = seq_pattern_runner;
			elapsedSec = 0;
		}

		public virtual void SetStart()
		{
		}
		
		protected virtual void HandleBegan()
		{
		}
		
		public virtual void AdvanceTime(float dt_sec)
		{
			// A first tick with dt_sec of 0 leaves ElapsedSec at 0, so HandleBegan runs again on
			// the next tick.
			if (ElapsedSec == 0)
				HandleBegan();
			ElapsedSec += dt_sec;
		}

		protected bool isFinished = false;
		public bool IsFinished
		{
			get { return isFinished; }
		}
		
		
		public static SequenceBase New(Hashtable h)
		{
			var type = SequenceType.UNKNOWN;
			// Enum.Parse throws when type is missing or is not a SequenceType name.
			type = (SequenceType)Enum.Parse(typeof(SequenceType), h["type"]as string);
				
			SequenceBase ret = null;
			switch (type) {
			case SequenceType.WAIT:
				ret = new WaitSequece();
				break;
			case SequenceType.SKILL_CHARGE_RUN:
				// Both skill types build SkillRunSequence and differ only by the flag.
				ret = new SkillRunSequence(true);
				break;
			case SequenceType.SKILL_RUN:
				ret = new SkillRunSequence(false);
				break;
			case SequenceType.RANDOM_RUN:
				ret = new RandomRunSequence(false);
				break;
			}
			ret.sequenceType = type;
			ret.props = h;
			return ret;
		}
	}

}
