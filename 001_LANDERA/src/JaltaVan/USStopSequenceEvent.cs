/*
 * Sequencer event that stops the assigned USSequencer when fired, and logs a warning naming this
 * event when none is assigned.
 */
using UnityEngine;

namespace JaltaVan
{
	[USequencerEvent("Sequence/Stop uSequence")]
	[USequencerFriendlyName("stop uSequence")]
	public class USStopSequenceEvent : USEventBase 
	{
		public USSequencer sequence;
		
		public override void FireEvent()
		{
			if(!sequence)
			{
				Debug.LogWarning("No sequence for USstopSequenceEvent : " + name, this);
			}
			
			if(sequence)
			{
				sequence.Stop();
			}
		}
		
		public override void ProcessEvent (float deltaTime)
		{
		}
	}
}
