/*
 * Base for session RPC objects. On network instantiation it keeps the object across scene loads
 * and reads a session id and two client names from the initial data. SendRPC sends either a
 * serialized RPCMessage or a raw string to the ReceiveRPC method that subclasses implement,
 * sending to the server unless another mode is given.
 */
using uLink;

namespace LANDERA.Multi {
	[UnityEngine.RequireComponent( typeof(NetworkView) )]
	public abstract class RPCBase : MonoBehaviour {
		protected int SessionID {
			get;
			private set;
		}

		protected string ClientA {
			get;
			private set;
		}

		protected string ClientB {
			get;
			private set;
		}

		public override string ToString() {
			return string.Format( "[RPCBase: SessionID={0}, {1}, {2}]", SessionID, ClientA, ClientB );
		}

		protected string GetName() {
			return GetType().ToString();
		}

		[RPC]
		protected abstract void ReceiveRPC( string data, NetworkMessageInfo info );

		public void SendRPC( RPCMessage msg, RPCMode rpcMode = RPCMode.Server ) {
			// Both overloads target the same ReceiveRPC name, so the receiver always gets a string
			// and must deserialize it itself.
			networkView.RPC( "ReceiveRPC", rpcMode, RPCMessage.SerializeToString( msg ) );
		}

		public void SendRPC( string msg, RPCMode rpcMode = RPCMode.Server ) {
			networkView.RPC( "ReceiveRPC", rpcMode, msg );
		}

		/*------------------------------------------
	 *	Override Method
	------------------------------------------*/
		protected virtual void uLink_OnNetworkInstantiate( NetworkMessageInfo info ) {
			// Keeps the object alive across scene loads; it goes only when it is destroyed
			// explicitly or the network removes it.
			DontDestroyOnLoad( gameObject );
			if ( info.networkView.initialData != null ) {
				// Reads must follow the order the creator wrote: int, then string, then string.
				// Without initial data, the id stays 0 and the names stay null.
				SessionID = info.networkView.initialData.Read<int>();
				ClientA = info.networkView.initialData.Read<string>();
				ClientB = info.networkView.initialData.Read<string>();
			}
		}

		protected virtual void uLink_OnDisconnectedFromServer( NetworkDisconnection mode ) {
		}
	}
}
