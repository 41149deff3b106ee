/*
 * Keeps named pools of reusable GameObjects, one PoolContext per string key, each holding a FIFO
 * queue of idle items and a list of items handed out. Grab reuses a queued item or builds one
 * through InstantiateFunc and tags it with a GameObjectPoolItem, and Release moves it back and
 * reparents it under the pool root. The manager creates contexts on first request and can pre-fill
 * several of them. PurgeAll disposes every context and empties the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPoolManager {
	public delegate GameObject GameObjectNewDelegate(PoolContext c);
	public class PoolContext {
		public event GameObjectDelegate OnGrabItem = null;
		public event GameObjectDelegate OnReleaseItem = null;

		string _key;
		public string Key {
			get { return _key; }
			protected set { _key = value; }
		}
		protected List<GameObjectPoolItem> _activeItems = new List<GameObjectPoolItem>();
		public List<GameObjectPoolItem> ActiveItems {
			get { return _activeItems; }
			protected set { _activeItems = value; }
		}
		Queue<GameObjectPoolItem> _pool = new Queue<GameObjectPoolItem>();
		public Queue<GameObjectPoolItem> Pool {
			get { return _pool; }
			set { _pool = value; }
		}
		string _userTag;
		public string UserTag {
			get { return _userTag; }
			set { _userTag = value; }
		}
		string _prefabPath;
		public string ResourceKey {
			get { return _prefabPath; }
			set { _prefabPath = value; }
		}
		public int TotalItemCount {
			get {
				return Pool.Count + ActiveItems.Count;
			}
		}
		/// <summary>
		/// Any value of zero or below leaves the pool uncapped in Pooling. Grab ignores this cap.
		/// </summary>
		int _poolingLimitCount=-1;
		public int PoolingLimitCount {
			get { return _poolingLimitCount; }
			set { _poolingLimitCount = value; }
		}
		GameObjectNewDelegate _instantiateFunc;
		public GameObjectNewDelegate InstantiateFunc {
			get { return _instantiateFunc; }
			set { _instantiateFunc = value; }
		}

		float _poolPositionFactor = 2.0f;
		public float PoolPositionFactor {
			set { _poolPositionFactor = value; }
			get { return _poolPositionFactor; }
		}

		Transform _tmPoolRoot;
		public Transform TmPoolRoot {
			get { return _tmPoolRoot; }
			set { _tmPoolRoot = value; }
		}

		public PoolContext(string key, GameObjectPoolManager.GameObjectNewDelegate creator,Transform tm_pool_root=null) {
			Key = key;
			InstantiateFunc = creator;
			// Replaces the 2.0 default with a random value between -3 and 3 for each context.
			PoolPositionFactor = UnityEngine.Random.Range (-3.0f, 3.0f);
			TmPoolRoot = tm_pool_root;
		}

		public void Pooling(int amount) {
			if (amount <= 0) {
				throw new System.Exception ("amount is zero or negative");
			}
			if (InstantiateFunc == null) {
				throw new System.Exception ("InstantiateFunction is null");
			}
			// The amount is a target total, not a number to add. With 3 pooled and 1 active,
			// amount 10 gives 6 new items. A limit of 8 trims that to 8 - 4 = 4.
			int count = amount- this.TotalItemCount;
			if (PoolingLimitCount > 0) {
				count = (this.TotalItemCount + count) > PoolingLimitCount ? PoolingLimitCount-this.TotalItemCount : count;
			}
			if (count <= 0) {
				return;
			}
			List<GameObjectPoolItem> pis=new List<GameObjectPoolItem>();
			int index = 0;
			while (index < count) {
				index++;
				var pi = New ();
				ActiveItems.Add (pi);
				pis.Add(pi);
			}

			// Each new item fires the grab and release handlers and then goes through Release,
			// which moves it from ActiveItems into Pool.
			foreach (var itm in pis) {
				if (OnGrabItem != null) {
					OnGrabItem (itm.gameObject);
				}
				if (OnReleaseItem != null) {
					OnReleaseItem (itm.gameObject);
				}
				this.Release (itm);
			}
		}

		protected GameObjectPoolItem New() {
			var go=InstantiateFunc (this);
			var poolItem=go.AddComponent<GameObjectPoolItem>();
			poolItem.PoolContext = this;
			return poolItem;
		}

		public GameObjectPoolItem Grab() {
			GameObjectPoolItem item = null;
			// The queue hands back the item released longest ago first.
			if (Pool.Count > 0) {
				item=Pool.Dequeue ();
			}else {
				item=New ();
			}
			ActiveItems.Add (item);
			if (OnGrabItem != null) {
				OnGrabItem (item.gameObject);
			}
			return item;
		}

		public void Release(GameObjectPoolItem itm) {
			// Remove fails for an item that is not active, such as one already released. That item
			// is not enqueued again and raises no event, but it is still reparented and reset.
			if (ActiveItems.Remove (itm)) {
				Pool.Enqueue (itm);
				if (OnReleaseItem != null) {
					OnReleaseItem (itm.gameObject);
				}
			}
			itm.transform.parent = TmPoolRoot;
			itm.transform.Reset ();
		}

		/// <summary>
		/// Pool and ActiveItems become null, so any later Grab, Release or Pooling call on this
		/// context throws.
		/// </summary>
		public void Dispose() {
			Key = null;
			InstantiateFunc = null;
			UserTag = null;
			ResourceKey = null;
			foreach (var itm in Pool) {
				itm.Dispose ();
			}
			Pool.Clear ();
			Pool = null;
			foreach (var item in ActiveItems) {
				item.Dispose ();
			}
			ActiveItems.Clear ();
			ActiveItems = null;
			OnGrabItem = null;
			OnReleaseItem = null;
		}
	}

	Transform _defaultPoolRoot;
	public Transform DefaultPoolRoot {
		get { return _defaultPoolRoot; }
		set { _defaultPoolRoot = value; }
	}

	Dictionary<string,PoolContext> contextTable = new Dictionary<string, PoolContext>();

	public bool ExistPoolContext(string key) {
		return contextTable.ContainsKey (key);
	}
	/// <summary>
	/// An existing context is returned unchanged, and creator and tm_pool_root are ignored for it.
	/// The default root is copied only when the context is created.
	/// </summary>
	public PoolContext GetOrNewPoolContext(string key,GameObjectNewDelegate creator=null,Transform tm_pool_root=null) {
		if (contextTable.ContainsKey (key)) {
			return contextTable [key];
		}
		var ctx = new PoolContext (key, creator,tm_pool_root);
		if (ctx.TmPoolRoot == null) {
			ctx.TmPoolRoot=_defaultPoolRoot;
		}
		contextTable.Add (key, ctx);
		return ctx;
	}

	public void Pooling( string[] keys=null,int amount=10) {
		// Copies the keys first, because PoolingOne may add to the table during the loop.
		if (keys == null) {
			//All keys
			var lst=new List<string>(contextTable.Keys);
			keys=lst.ToArray();
		}
		foreach (var k in keys) {
			PoolingOne (k, amount);
		}
	}

	public void PoolingOne(string key,int amount =10) {
		// An unknown key gets a context with no creator, so its Pooling call throws.
		var ctx = GetOrNewPoolContext (key);
		if (ctx != null) {
			ctx.Pooling (amount);
		}
	}

	/// <summary>
	/// After this, any key can be registered again as a fresh context.
	/// </summary>
	public void PurgeAll() {
		foreach(var ctx in contextTable.Values) {
			ctx.Dispose ();
		}
		contextTable.Clear ();
	}
}
