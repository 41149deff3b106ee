// Stand-in for Toast's native socket binding (Toast.Chameleon.Socket, used by BTEngine.cs's
// Executor): a plain stand-in with no network; it keeps what it is asked and answers plainly.
using System;

namespace Toast.Chameleon
{
	public class Socket
	{
		public IntPtr _socket;

		string _url;
		bool _secure;
		bool _connected;
		object _owner;

		/// <summary>Reserves the socket for a feed: 0 when it was free (or already this feed's), -1 when another feed holds it.</summary>
		public int Take(IDisposable feed)
		{
			if (_owner != null && _owner != feed) return -1;
			_owner = feed;
			return 0;
		}

		public void Release(IDisposable feed)
		{
			if (_owner == feed) _owner = null;
		}

		public void Close()
		{
			_connected = false;
		}

		/// <summary>Keeps the address and answers 0 (connected); nothing is sent anywhere.</summary>
		public int Connect(string url, bool secure)
		{
			_url = url;
			_secure = secure;
			_connected = true;
			return 0;
		}
	}
}
