/*
 * Runs one timed step of behaviour, driven one tick at a time. A caller passes delta seconds to
 * AdvanceTime; the first tick fires OnActivated, every running tick fires OnBeforeAdvanceTime and
 * adds to elapsedSec, and subclasses then act on gameObject. DoSetComplete sets the finished flag
 * and calls afterSetCompleteFunc. Reset rearms the step, and Dispose stops it until the next
 * Reset.
 */
using UnityEngine;


public class PatternAction
{
	public event ObjectDelegate OnActivated;
	public event FloatDelegate OnBeforeAdvanceTime;

	public GameObject		gameObject;					// 制御対象. 必要に応じて子クラスで取得実装.
	public bool				IsRunable {
		get { return isRunable; }
	}
	
	protected float			elapsedSec		= 0;		// 経過時間.
	public float            ElapsedSec {
        get { return this.elapsedSec; }        
    }
	public bool             isComplete;                 // 終了.

	protected bool			isRunable		= true;		// 稼働可能か.

	public ObjectDelegate	afterSetCompleteFunc	= null;	// 終了時の呼び出し.
	
	public PatternAction(GameObject go)
	{
		this.gameObject = go;
	}
	
	public virtual void Dispose()
	{
		this.gameObject = null;
		this.OnActivated			= null;
		this.OnBeforeAdvanceTime	= null;
		this.isRunable				= false;
	}

	public virtual void DoSetComplete()
	{
		this.isComplete		= true;
		if (this.afterSetCompleteFunc != null) this.afterSetCompleteFunc(this);
	}

	public void CancelComplete()
	{
		this.isComplete		= false;
	}
	
	public virtual void Reset()
	{
		this.elapsedSec	= 0;
		this.isRunable		= true;
		this.isComplete	= false;
	}

	public virtual void DoPreActive() {
		if (OnActivated != null) OnActivated(this);
	}
	
	/// <summary>
	/// 時間を進める. isRunable==falseならfalse  かつ  isComplete == false の場合ture.
	/// </summary>
	/// <param name="dt_sec"></param>
	/// <returns></returns>
	public virtual bool AdvanceTime(float dt_sec)
	{
		if (this.isRunable == false || this.isComplete == true) return false;
		// An elapsed time of zero marks the first tick. A dt of 0 leaves it at zero, so
		// OnActivated fires again on the next call.
		if (this.elapsedSec == 0) this.DoPreActive();
		if (this.OnBeforeAdvanceTime != null) this.OnBeforeAdvanceTime(dt_sec);
		this.elapsedSec		+= dt_sec;
		// Returns isRunable rather than true, so a handler that disposed the action during this
		// tick stops the subclass logic.
		return this.isRunable;
	}
}
