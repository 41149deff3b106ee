/*
 * Runs a list of PatternActions one after another. Each AdvanceTime scales dt by timeScale and
 * feeds it to the action at actionIndex; when that action reports isComplete, the index moves on
 * and the next action is reset. Once the index is past the end, the next tick ends the run and
 * fires OnCompleteAllActions. It then either restarts the sequence for another repeat, or fires
 * OnFinishedRepeat and stays complete.
 */
using System;
using System.Collections.Generic;

public class PatternActionManager
{
	public event FloatDelegate OnAfterAdvanceTime;
	public event ObjectDelegate OnCompleteAllActions;
	public event PatternActionManagerDelegate OnFinishedRepeat;
	protected int actionIndex = 0;
	protected List<PatternAction> actions = new List<PatternAction>();
	public float timeScale = 1;
	protected float elapsedSec = 0;

	private int repeatCount		= 0;
	private int runCount		= 0;

	private bool isComplete = false;

	public PatternAction CurrentActiveAction {
		get {
			if (actionIndex < 0 || actionIndex >= actions.Count)
				return null;
			return actions[actionIndex];
		}
	}

	public virtual void Dispose()
	{
		this.OnAfterAdvanceTime		= null;
		this.OnCompleteAllActions	= null;
		this.OnFinishedRepeat		= null;
		if (this.actions != null) this.actions.Clear();
		this.actions				= null;
	}

	public int RepeatCount {
		get { return this.repeatCount; }
		set { this.repeatCount		= value; }
	}

	public int RunCount {
		get { return this.runCount; }
		protected set { this.runCount= value; }
	}

	public bool IsComplete {
		get { return this.isComplete; }
		protected set { this.isComplete = value; }
	}


	public void ResetSequence()
	{
		actionIndex		= 0;
		isComplete		= false;
		elapsedSec		= 0;
		foreach(PatternAction a in actions) a.Reset();
	}

	/// <summary>
	/// 外部でDisposeを呼びたい.
	/// </summary>
	public void Clear()
	{
		foreach(PatternAction a in actions) a.Dispose();
		actions.Clear();
		ResetSequence();
		RepeatCount		= 0;
		RunCount		= 0;
	}

	public void Add(PatternAction a)
	{
		actions.Add(a);
	}

	public virtual void BuildActions()
	{
	}

	public virtual void ForceFinish()
	{
		// An index of -1 makes CurrentActiveAction null, so the next AdvanceTime takes the
		// end-of-run path, which can still restart if repeats remain.
		actionIndex		= -1;
	}

	public void ReplaceCurrent(PatternAction a)
	{
		PatternAction last = CurrentActiveAction;
		if (last == null) throw new Exception("INVALID actionIndex. can't ReplaceWithCurrent");
		actions.RemoveAt(actionIndex);
		actions.Insert(actionIndex, a);
		// The replacement is reset before the old action is disposed, and it runs from the next
		// tick.
		a.Reset();
		last.Dispose(); last = null;
	}

	public virtual bool AdvanceTime(float dt_sec)
	{
		if (this.isComplete) return false;

		float dt = dt_sec * timeScale;
		this.elapsedSec += dt;

		PatternAction cur = this.CurrentActiveAction;
		if (cur == null) {
			this.isComplete		= true;
			if (OnCompleteAllActions != null) OnCompleteAllActions(this);
			this.RunCount++;
			// Runs total RepeatCount + 1. With RepeatCount 2, runs 1 and 2 reset the sequence, and
			// run 3 (3 > 2) finishes.
			if (this.RepeatCount < this.RunCount) {
				if (OnFinishedRepeat != null) OnFinishedRepeat(this);
			} else {
				ResetSequence();
			}
		} else {
			cur.AdvanceTime(dt);
			if (cur.isComplete) {
				this.actionIndex++;
				// The next action is reset here, before its first tick. The first action depends
				// on ResetSequence or on its own initial state.
				if (this.CurrentActiveAction != null) this.CurrentActiveAction.Reset();
			}
			if (OnAfterAdvanceTime != null) OnAfterAdvanceTime(dt);
		}

		// Cleanup happens only when the run really finished, because a repeat restart has already
		// cleared isComplete.
		if (this.isComplete) this.DoFinishedCleanup();

		return true;
	}

	protected virtual void DoFinishedCleanup()
	{
	}

	public void ResetFinishDelegate()
	{
		OnCompleteAllActions		= null;
	}
}
