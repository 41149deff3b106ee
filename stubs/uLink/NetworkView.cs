// Stand-in for uLink's scripting types: MonoBehaviour (with networkView), NetworkView (a network object's
// copy, sending RPCs), NetworkPlayer, NetworkMessageInfo, NetworkPlayerApproval, the data read from a login
// or an instantiation (BitStream) and the RPC attribute. Values travel as their values over the link (Wire.cs).
using System;
using UnityEngine;

namespace uLink
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
	}

	public class NetworkView : UnityEngine.MonoBehaviour
	{
		internal int _viewID, _side;
		internal NetworkPlayer _owner;

		public BitStream initialData { get; internal set; }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRPC(this, name, mode, default(NetworkPlayer), args);
		}

		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			Network.SendRPC(this, name, null, target, args);
		}
	}

	public struct NetworkPlayer
	{
		internal readonly int _id;

		internal NetworkPlayer(int id) { _id = id; }

		public object localData { get { return Network.GetLocalData(this); } }

		public object GetLocalData() { return Network.GetLocalData(this); }

		public void SetLocalData(object data) { Network.SetLocalData(this, data); }

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a._id == b._id; }

		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a._id != b._id; }

		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other)._id == _id; }

		public override int GetHashCode() { return _id; }

		public override string ToString() { return _id.ToString(); }
	}

	public class NetworkMessageInfo
	{
		public readonly NetworkPlayer sender;
		public readonly NetworkView networkView;

		internal NetworkMessageInfo(NetworkPlayer sender, NetworkView networkView)
		{
			this.sender = sender;
			this.networkView = networkView;
		}
	}

	// Neither Approve nor Deny called by the server's scripts lets the player in.
	public class NetworkPlayerApproval
	{
		internal bool _denied;
		internal NetworkConnectionError _error;

		public readonly BitStream loginData;
		public object localData;

		internal NetworkPlayerApproval(BitStream loginData) { this.loginData = loginData; }

		public void Approve() { _denied = false; }

		public void Deny(NetworkConnectionError error)
		{
			_denied = true;
			_error = error;
		}
	}

	// The values a connecting client or an instantiating server wrote, read back in order.
	public class BitStream
	{
		readonly object[] _values;
		int _next;

		internal BitStream(object[] values) { _values = values ?? new object[0]; }

		public T Read<T>()
		{
			T value;
			if (!TryRead(out value))
				throw new InvalidOperationException("BitStream: no " + typeof(T).Name + " to read");
			return value;
		}

		public bool TryRead<T>(out T value)
		{
			value = default(T);
			if (_next >= _values.Length || !(_values[_next] is T))
				return false;
			value = (T)_values[_next++];
			return true;
		}
	}
}
