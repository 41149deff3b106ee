/*
 * Recycles instances of T. New hands out an idle item from the queue, or creates one through
 * createHandler, and records it in the active list; Release moves it back to the queue. Items that
 * implement IPoolItem are reset on New, and discarded and deactivated on Release. maxCount, set by
 * PreparePool, caps the active count only when it is positive.
 */
using System;
using System.Collections.Generic;

public class SimplePool<T>
{
	public delegate T PoolItemInstantiateFunc();
	public delegate void PoolItemDestoyFunc(T t);

	/// <summary>
	/// Default destroyer for PoolClearGameObject: it discards the item and destroys its GameObject.
	/// Any exception is swallowed, including the one from an item that is not an IPoolItem.
	/// </summary>
	private static PoolItemDestoyFunc epc	= delegate(T t)
	{
		try {
			IPoolItem pi	= t as IPoolItem;
			pi.DiscardPoolItem();

			UnityEngine.GameObject go = pi.PoolItemGameObject;
			if (go != null) UnityEngine.Object.DestroyImmediate(go);
		} catch {
		}
	};
	
	public PoolItemInstantiateFunc createHandler;

	
	private List<T>	actives	= new List<T>();
	private Queue<T> pool	= new Queue<T>();
	public int itemNum		= 0;

	public float deactivePositionFactor		= -1;
	
	public int maxCount		= -1;

	public List<T> ActiveList {
		get { return this.actives; }
	}

	public Queue<T> Pool {
		get { return this.pool; }
	}

	public void PoolClearGameObject()
	{
		PoolClear(epc);
	}

	public void PoolClear(PoolItemDestoyFunc destory_func)
	{
		foreach(T t in actives)
		{
			destory_func(t);
		}
		foreach(T t in pool)
		{
			destory_func(t);
		}
		
		actives.Clear();
		pool.Clear();
		maxCount			= -1;
	}
	
	public void PreparePool(int count)
	{
		// Works only on an empty pool. A count of 0 or less sets no cap and creates nothing.
		if (pool.Count > 0 || actives.Count > 0)
			throw new Exception("already pooled");
		maxCount	= count;
		if (this.maxCount <= 0) return;

		int c		= maxCount - (pool.Count + actives.Count);
		if (c < 0) throw new Exception();
		for(int i=0; i<c;i++)
		{
			T t		= this.createHandler();
			pool.Enqueue(t);
		}
	}

	/// <summary>
	/// プールから作成.
	/// </summary>
	/// <returns></returns>
	public T New()
	{
		T item	= default(T);
		if (pool.Count > 0)	 {
			item= pool.Dequeue();
			actives.Add(item);
		} else {
			// At the cap this returns default(T), which is null for reference types, so callers
			// must check the result.
			if (this.maxCount > 0 && this.actives.Count >= this.maxCount) return item;
			item		= createHandler();
			actives.Add(item);
		}
		
		// itemNum counts successful New calls and is not decreased by Release.
		itemNum++;

		IPoolItem iv = item as IPoolItem;
		if (iv != null) {
			iv.ResetPoolItem();
		}

		return item;
	}

	/// <summary>
	/// プールに戻します.
	/// </summary>
	/// <param name="t"></param>
	public void Release(T t)
	{
		// Items that are not active are ignored, including ones already released.
		if (actives.Remove(t)) {
			pool.Enqueue(t);
			
			IPoolItem iv = t as IPoolItem;
			if (iv != null) {
				iv.DiscardPoolItem();
				if (iv.PoolItemGameObject != null) iv.PoolItemGameObject.SetDeactive(this.deactivePositionFactor);
			}
		}
	}

	public override string ToString ()
	{
		return string.Format ("[act:{0}/que:{1} ({2})]", actives.Count, pool.Count, actives.Count + pool.Count);
	}
}
