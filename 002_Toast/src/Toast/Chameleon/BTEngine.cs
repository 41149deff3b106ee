/*
 * Drives native feeds, sockets and callbacks from managed code by polling. Executor.Execute must
 * run repeatedly. Each pass polls reserved callbacks through the native shell, steps every queued
 * coroutine once, has native code process all feeds, then runs Feed.Enumerate over a 16-slot
 * table. Connections and feeds wait by yielding null, so they advance only when Execute is called.
 * Feed wraps a native feed handle and keeps a static table of enumerator factories per plugin id,
 * which Enumerate uses to start per-feed enumerators.
 */
namespace Toast.Chameleon {
	public class Executor {
		public delegate void OnConnectFail(int error);
		public delegate System.Collections.IEnumerator OnConnectSuccess(Socket socket);
		
		public delegate int OnFeedResult(Record result);
		
		public const int FEED_END = 0;	// Removes the current feed.
		public const int FEED_SKIP = 1;	// Removes result and continues with request().
		public const int FEED_RESUME = 2;	// Exports result to other ports and continues with request().
		
		/// <summary>
		/// Enumerate fills a null slot when native code reports a new feed, and nulls the slot
		/// again once its enumerator has ended.
		/// </summary>
		private Feed.Enumerable [] _enums = new Feed.Enumerable [16];
		
		//----------------------------------------------------------------
		protected class ReservedCallback {
			public int _id;
			public System.IntPtr _result = System.IntPtr.Zero;
			public OnFeedResult _onResult;
			//.......................................
			public void Call() {
				// Wraps the stored pointer in a Record. Any return other than FEED_END clears
				// _result, while FEED_END leaves it set.
				if (_onResult(new Record(_result)) != FEED_END)
					_result = System.IntPtr.Zero;
			}
		}
		
		protected System.Collections.Generic.List<ReservedCallback> _callbacks = new System.Collections.Generic.List<ReservedCallback>();
		
		protected System.Collections.Generic.List<System.Collections.IEnumerator> _coroutines = new System.Collections.Generic.List<System.Collections.IEnumerator>();
		
		//................................................................
		
		public Executor() {
		}
		
		public virtual void Execute() {
			// The index advances only when nothing was removed, so RemoveAt never skips the
			// following entry.
			for (int i = 0; i < _callbacks.Count; ) {
				if (Skin.TCMCallbackShell(_callbacks[i]._id, ref _callbacks[i]._result) == 0) {
					// When the shell returns 0, an entry with no result pointer is dropped and an
					// entry with one has its callback run.
					if (_callbacks[i]._result == System.IntPtr.Zero) {
						_callbacks.RemoveAt(i);
						continue;
					}
					_callbacks[i].Call();
				}
				i++;
			}
			
			// Each coroutine is stepped once per Execute, and finished ones are removed using the
			// same index rule.
			for (int i = 0; i < _coroutines.Count; ) {
				if (!_coroutines[i].MoveNext())
					_coroutines.RemoveAt(i);
				else
					i++;
			}
			
			
			// Native feed processing runs after callbacks and coroutines, then Enumerate steps the
			// plugin enumerators held in _enums.
			Feed.ProcessAll();
			Feed.Enumerate(_enums);
		}
		
		public virtual void ConnectSocket(Socket socket, string url, bool secure, OnConnectFail onFail, OnConnectSuccess onSuccess) {
			_coroutines.Add(Connector(socket, url, secure, onFail, onSuccess));
		}
		
		/// <summary>
		/// Returns the Feeder iterator without starting it, so nothing runs until MoveNext. state
		/// must be non-null because its id is read here.
		/// </summary>
		public virtual System.Collections.IEnumerator NewFeed(int feedClass, Record state, Socket socket, Resource ports, OnFeedResult onResult) {
			return Feeder(new Feed(feedClass, state, socket, ports), ports, state.GetId(), onResult);
		}
		
		public virtual void StartFeed(int feedClass, Record state, Socket socket, Resource ports, OnFeedResult onResult) {
			_coroutines.Add(NewFeed(feedClass, state, socket, ports, onResult));
		}
		
		/// <summary>
		/// The id is stored as given. Duplicates are allowed, and lookups by id then find only the
		/// first match.
		/// </summary>
		public int ReserveCallback(int id, OnFeedResult onResult) {
			_callbacks.Add(new ReservedCallback{
				_id = id,
				_onResult = onResult});
			return id;
		}
		
		/// <summary>
		/// Unknown ids are ignored. A non-null result hands its pointer to the entry and has its
		/// own pointer cleared, so the Record no longer holds it. The entry is removed when the
		/// callback returned FEED_END and so left _result set.
		/// </summary>
		public void RedirectCallback(int id, Record result) {
			int i = _callbacks.FindIndex(cb => cb._id == id);
			if (i < 0)
				return;
			
			if (result != null) {
				_callbacks[i]._result = result._record;
				result._record = System.IntPtr.Zero;
			}
			
			_callbacks[i].Call();
			if (_callbacks[i]._result != System.IntPtr.Zero)
				_callbacks.RemoveAt(i);
		}
		
		public void RemoveCallback(int id) {
			int i = _callbacks.FindIndex(cb => cb._id == id);
			// Marks the entry with an all-bits-set pointer instead of removing it from the list.
			if (i >= 0)
				_callbacks[i]._result = new System.IntPtr(~0);
		}
		
		//................................................................
		
		private System.Collections.IEnumerator Connector(Socket socket, string url, bool secure, OnConnectFail onFail, OnConnectSuccess onSuccess) {
			int error;
			// Waits one yield per Execute pass until Take with the dummy feed stops returning a
			// negative value, then closes, reconnects and releases the socket. The using block
			// disposes the dummy feed.
			using (Feed dummy = new Feed(100, null, null, null)) {
				for (; socket.Take(dummy) < 0; )
					yield return null;
				
				socket.Close();
				error = socket.Connect(url, secure);
				socket.Release(dummy);
			}
			
			// A nonzero error goes to onFail and ends the coroutine, and onSuccess is never
			// called.
			if (error != 0) {
				onFail(error);
				yield break;
			}
			
			var co = onSuccess(socket);
			// The onSuccess iterator's body runs only on MoveNext, one pass after each yield. A
			// null iterator ends the coroutine at once.
			if (co != null) do
				yield return null;
			while (co.MoveNext());
		}
		
		private System.Collections.IEnumerator Feeder(Feed feed, Resource ports, string id, OnFeedResult onResult) {
			// A feed whose native handle is zero reports null once and stops.
			if (!feed) {
				onResult(null);
				yield break;
			}
			
			int port;
			Record result;
			// Without an id, the first result is read by feed on port 0 and passed to onResult,
			// whose return code is ignored. With an id, the first result is read by id on port 1
			// and enters the loop below, so its code counts.
			if (string.IsNullOrEmpty(id)) {
				for (result = Record.FromPort(ports, feed, 0, out port); result == null; result = Record.FromPort(ports, feed, 0, out port))
					yield return null;
				
				onResult(result);
				result.Dispose();
				result = null;
			}
			else {
				for (result = Record.FromPort(ports, id, 1, out port); result == null; result = Record.FromPort(ports, id, 1, out port))
					yield return null;
			}
			
			// Polls port 1 for the port found above. For example, a return of 1 disposes the
			// result and waits for the next one, and 2 or more also exports it first, passing the
			// code along. A return of 0 or less disposes the result and leaves the loop.
			for (; ; ) {
				for (; result == null; result = Record.FromPort(ports, 1, port))
					yield return null;
				
				int code = onResult(result);
				if (code < FEED_SKIP) {
					result.Dispose();
					break;
				}
				
				if (code >= FEED_RESUME)
					ports.Export(result, code, port);
				
				result.Dispose();
				result = null;
			}
			
			// The ports release the feed before the native feed is deleted.
			ports.Release(feed);
			feed.Dispose();
		}
	}
	
	//----------------------------------------------------------------
	
	public class Feed : System.IDisposable {
		public delegate System.Collections.IEnumerator Initiator(Feed feed, Record state, Resource ports);
		
		/// <summary>
		/// Native feed handle, which is zero when creation failed or after Dispose.
		/// </summary>
		internal System.IntPtr _feed;
		/// <summary>
		/// Shared by all Feed instances and keyed by plugin id. A later Plugin call for the same id
		/// replaces the earlier initiator.
		/// </summary>
		private static System.Collections.Generic.Dictionary<int, Initiator> _initiators = new System.Collections.Generic.Dictionary<int, Initiator>();
		
		public Feed(int feedClass, Record state, Socket socket, Resource ports) {
			// Null arguments are passed to native code as zero pointers.
			_feed = Skin.TCMCreateFeed(feedClass, state != null ? state._record : System.IntPtr.Zero, socket != null ? socket._socket : System.IntPtr.Zero, ports != null ? ports._resource : System.IntPtr.Zero);
		}
		
		/// <summary>
		/// Wraps an existing handle, and Dispose on this object deletes it.
		/// </summary>
		public Feed(System.IntPtr feed) {
			_feed = feed;
		}
		
		~Feed() {
			Dispose();
		}
		
		/// <summary>
		/// Zeroing the handle makes repeat calls, including the one from the finalizer, skip the
		/// native delete.
		/// </summary>
		public void Dispose() {
			if (_feed != System.IntPtr.Zero)
				Skin.TCMDeleteFeed(_feed);
			_feed = System.IntPtr.Zero;
		}
		
		public static bool ProcessAll() {
			return Skin.TCMProcessAllFeeds() == 0;
		}
		
		public static void ClearAll() {
			Skin.TCMClearAllFeeds();
		}
		
		public void Plugin(int plugin, Initiator initiator) {
			Skin.TCMPluginEnumerator(_feed);
			Skin.TCMPluginFeed(_feed, plugin);
			_initiators[plugin] = initiator;
		}
		
		/// <summary>
		/// Throws KeyNotFoundException if no initiator was registered for the plugin id.
		/// </summary>
		public System.Collections.IEnumerator InitiateEnum(int plugin, Record state, Resource ports) {
			return _initiators[plugin](this, state, ports);
		}
		
		public class Enumerable {
			public int _plugin;
			public int _count;	// 0: empty, -1: ended/destroy, n: ready/n events
			public Feed _feed;
			public Record _state;
			public Resource _ports;
			public System.Collections.IEnumerator _enumerator;
			
			public Enumerable(int plugin, Feed feed) {
				_plugin = plugin;
				_feed = feed;
			}
		}
		
		/// <summary>
		/// Null slots send a zero feed and a count of 0. After the native call, feeds, counts and
		/// mems are read back slot by slot.
		/// </summary>
		public static void Enumerate(Enumerable [] enums) {
			System.IntPtr [] feeds = new System.IntPtr [enums.Length];
			int [] counts = new int [enums.Length];
			System.IntPtr [] mems = new System.IntPtr [enums.Length];
			
			for (int i = 0; i != enums.Length; i++) {
				Enumerable enm = enums[i];
				if (enm == null) continue;
				
				feeds[i] = enm._feed._feed;
				counts[i] = enm._count;
			}
			
			Skin.TCMEnumerateAllFeeds(feeds, counts, mems, enums.Length);
			
			for (int i = 0; i != enums.Length; i++) {
				Enumerable enm = enums[i];
				if (enm == null) {
					// A new slot takes counts[i] as its plugin id and starts with _count 0.
					if (feeds[i] != System.IntPtr.Zero)
						enums[i] = new Enumerable(counts[i], new Feed(feeds[i]));
					continue;
				}
				else if (enm._count < 0) {
					// A negative _count, set on an earlier pass, means the enumerator ended, so
					// the feed, state and ports are disposed and the slot is freed.
					enm._feed.Dispose();
					enm._state.Dispose();
					enm._ports.Dispose();
					enums[i] = null;
					continue;
				}
				else if (enm._count == counts[i])
					continue;
				
				// Reached only when the native count differs from _count, so an unchanged count
				// leaves the enumerator unstepped.
				var iter = enm._enumerator;
				// On the first change from 0, the plugin's state and ports are copied out and the
				// enumerator is created, but it is not stepped until a later count change.
				if (enm._count == 0) {
					if (iter == null) {
						System.IntPtr plugin = System.IntPtr.Zero;
						System.IntPtr state = System.IntPtr.Zero;
						System.IntPtr ports = System.IntPtr.Zero;
						Skin.TCMCopyPlugin(feeds[i], ref state, ref plugin, ref ports);
						
						enm._count = counts[i];
						enm._state = new Record(state);
						enm._ports = new Resource(ports);
						enm._enumerator = enm._feed.InitiateEnum(enm._plugin, enm._state, enm._ports);
					}
					continue;
				}
				else if (iter == null)
					continue;
				
				// An exhausted enumerator sets _count to -1 so that the next pass disposes the
				// slot.
				if (!iter.MoveNext()) {
					enm._count = -1;
					continue;
				}
				
				// For example, _count 3 with a native count of 5 steps the enumerator once and
				// stores 5. If the next pass reports 5 again, the slot is skipped.
				enm._count = counts[i];
				
				// Current must be a Resource or null, or the cast throws. Its handle, or zero, is
				// written to the address held in mems[i].
				var mem = iter.Current != null ? ((Resource) iter.Current)._resource : System.IntPtr.Zero;
				
				System.Runtime.InteropServices.Marshal.WriteIntPtr(mems[i], mem);
			}
		}
		
		public static implicit operator bool(Feed feed) {
			// True when the handle is non-zero. A null Feed reference throws here.
			return feed._feed != System.IntPtr.Zero;
		}
	}
}
