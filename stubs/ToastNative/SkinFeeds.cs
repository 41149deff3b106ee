// Stand-in for Toast's native feeds, resources (ports) and Java/ObjC shell behind Skin: plain, as
// there is no network and no Java or ObjC runtime here. Handles are kept; nothing ever arrives on
// a port, no feed is reported, and shell calls answer "no result".
using System;
using System.Collections.Generic;

namespace Toast.Chameleon
{
	public static partial class Skin
	{
		sealed class Resource
		{
			public int Class;
			public readonly List<KeyValuePair<int, Node>> Exported = new List<KeyValuePair<int, Node>>();
		}

		sealed class Feed
		{
			public int Class;
			public IntPtr State, Socket, Ports;
			public readonly List<int> Plugins = new List<int>();
		}

		static int _nextTag;

		public static IntPtr TCMCreateResource(int kind, ref TCMValue value, int resourceClass)
		{
			lock (_lock)
			{
				IntPtr handle = NewHandle();
				_handles[handle] = new Resource { Class = resourceClass };
				return handle;
			}
		}

		public static void TCMDeleteResource(IntPtr resource)
		{
			lock (_lock)
			{
				object obj;
				if (_handles.TryGetValue(resource, out obj) && obj is Resource) _handles.Remove(resource);
			}
		}

		/// <summary>Gives the feed a new tag for the pair of resources.</summary>
		public static void TCMTakeResource(IntPtr feed, IntPtr[] resources, ref int tag)
		{
			lock (_lock) tag = _nextTag++;
		}

		public static void TCMReleaseResource(IntPtr feed, IntPtr resource)
		{
		}

		/// <summary>Keeps a copy of the record on the resource, under its tag.</summary>
		public static void TCMExportResource(IntPtr resource, IntPtr record, int tag, int port)
		{
			lock (_lock)
			{
				object obj;
				Node node = Resolve(record);
				if (node != null && _handles.TryGetValue(resource, out obj) && obj is Resource)
					((Resource) obj).Exported.Add(new KeyValuePair<int, Node>(tag, node.Copy()));
			}
		}

		/// <summary>Nothing arrives from the network: always -1 (nothing to import).</summary>
		public static int TCMImportResource(IntPtr resource, IntPtr record, IntPtr key, int tag, ref int port)
		{
			return -1;
		}

		public static IntPtr TCMCreateFeed(int feedClass, IntPtr state, IntPtr socket, IntPtr ports)
		{
			lock (_lock)
			{
				IntPtr handle = NewHandle();
				_handles[handle] = new Feed { Class = feedClass, State = state, Socket = socket, Ports = ports };
				return handle;
			}
		}

		public static void TCMDeleteFeed(IntPtr feed)
		{
			lock (_lock)
			{
				object obj;
				if (_handles.TryGetValue(feed, out obj) && obj is Feed) _handles.Remove(feed);
			}
		}

		public static int TCMProcessAllFeeds()
		{
			return 0;
		}

		public static void TCMClearAllFeeds()
		{
			lock (_lock)
			{
				var feeds = new List<IntPtr>();
				foreach (var pair in _handles)
					if (pair.Value is Feed) feeds.Add(pair.Key);
				foreach (IntPtr feed in feeds) _handles.Remove(feed);
			}
		}

		public static void TCMPluginEnumerator(IntPtr feed)
		{
		}

		public static void TCMPluginFeed(IntPtr feed, int plugin)
		{
			lock (_lock)
			{
				object obj;
				if (_handles.TryGetValue(feed, out obj) && obj is Feed) ((Feed) obj).Plugins.Add(plugin);
			}
		}

		/// <summary>No native feed has events: the arrays are left as they are.</summary>
		public static void TCMEnumerateAllFeeds(IntPtr[] feeds, int[] counts, IntPtr[] mems, int length)
		{
		}

		public static void TCMCopyPlugin(IntPtr feed, ref IntPtr state, ref IntPtr plugin, ref IntPtr ports)
		{
			state = IntPtr.Zero;
			plugin = IntPtr.Zero;
			ports = IntPtr.Zero;
		}

		/// <summary>No reserved callback ever fires: -1.</summary>
		public static int TCMCallbackShell(int id, ref IntPtr result)
		{
			return -1;
		}

		/// <summary>No Java or ObjC runtime: no class, field, method or callback is found (ptr -1).</summary>
		public static int TCMLoadShell(int flags, IntPtr record, int[] args, int count, ref int type, ref int ptr)
		{
			ptr = -1;
			return -1;
		}

		public static int TCMInvokeShell(int flags, IntPtr record, int[] args, int count, int type, ref int ptr)
		{
			ptr = -1;
			return -1;
		}

		public static void TCMClearShell(int flags, IntPtr record, int pointer)
		{
		}
	}
}
