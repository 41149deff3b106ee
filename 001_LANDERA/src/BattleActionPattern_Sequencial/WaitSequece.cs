/*
 * A wait step: each override just defers to SequenceBase, so it only counts elapsed time and adds
 * nothing of its own.
 */
using UnityEngine;

#region Sequence
namespace BattleActionPattern_Sequencial
{
	public class WaitSequece: SequenceBase
	{
		public override void Reset (BattleActionSequentialPatternRunner seq_pattern_runner)
		{
			base.Reset (seq_pattern_runner);
		}
		
		public override void AdvanceTime(float dt_sec)
		{
			base.AdvanceTime(dt_sec);
		}
		
		protected override void HandleBegan ()
		{
			base.HandleBegan ();
		}
	}
}

#endregion
