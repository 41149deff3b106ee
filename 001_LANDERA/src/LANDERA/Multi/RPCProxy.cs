/*
 * Client session proxy that passes received RPC strings to OnReceiveRPC and publishes the current
 * instance as Inst. Instantiation sets Inst and raises OnNetworkInstantiate; disconnection only
 * clears Inst. OnDisconnectedFromServer is raised from OnDestroy, so listeners such as MatchInfo
 * see a disconnect when the object is destroyed.
 */
using uLink;

namespace LANDERA.Multi {
	public class RPCProxy:RPCBase {
		public static event StringDelegate OnReceiveRPC;
		public static event VoidDelegate OnNetworkInstantiate;
		public static event VoidDelegate OnDisconnectedFromServer;

		/*------------------------------------------
		 *	Override Method
		------------------------------------------*/
		protected override void ReceiveRPC( string data, NetworkMessageInfo info ) {
			if ( OnReceiveRPC != null ) {
				OnReceiveRPC( data );
			}
		}

		/*------------------------------------------
		 *	Properties
		------------------------------------------*/
		public static RPCProxy Inst {
			get;
			private set;
		}

		/*------------------------------------------
	 *	Message handler
	------------------------------------------*/
		protected override void uLink_OnNetworkInstantiate( NetworkMessageInfo info ) {
			// The base call runs first so SessionID is filled before it is logged.
			base.uLink_OnNetworkInstantiate( info );

			Debug.Log( string.Format( "[{0}] {1}.uLink_OnNetworkInstantiate", SessionID, GetName() ) );

			// Set before the event fires, so handlers can use Inst at once.
			Inst = this;
			if ( OnNetworkInstantiate != null )
				OnNetworkInstantiate();
		}

		protected override void uLink_OnDisconnectedFromServer( NetworkDisconnection mode ) {
			base.uLink_OnDisconnectedFromServer( mode );

			// Clears Inst without raising OnDisconnectedFromServer; that event waits for
			// OnDestroy.
			Inst = null;
			if ( Config.ShouldLogNet ) {
				Debug.LogError( string.Format( "[{0}] {1}.uLink_OnDisconnectedFromServer:{2}", SessionID, GetName(), mode ) );
			}
		}

		/*------------------------------------------
	 *	Unity Method
	------------------------------------------*/
		private void OnDestroy() {
			if ( Config.ShouldLogNet ) {
				Debug.LogError( string.Format( "[{0}] {1}.OnDestroy", SessionID, GetName() ) );
			}
			if ( OnDisconnectedFromServer != null ) {
				OnDisconnectedFromServer();
			}
		}
	}
}
