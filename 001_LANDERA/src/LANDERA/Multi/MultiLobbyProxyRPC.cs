/*
 * Client side of the lobby RPC link. When its networked object is instantiated it stores itself as
 * Inst and raises OnNetworkInstantiate; RequestServerData then sends the JSON request to the
 * server through that instance. The server's replies arrive as the ResponseServerData and
 * ResponseServerError RPCs and are passed on as static events.
 */
using uLink;

namespace LANDERA.Multi {
	[UnityEngine.RequireComponent( typeof(NetworkView) )]
	public class MultiLobbyProxyRPC:MonoBehaviour {
		/*------------------------------------------
	 *	Static Member
	------------------------------------------*/
		public static event VoidDelegate OnNetworkInstantiate;
		public static event SetHostPort OnResponseServerData;
		public static event NetworkError OnResponseServerError;
		/*------------------------------------------
	 *	Properties
	------------------------------------------*/
		private static MultiLobbyProxyRPC Inst {
			// Stays null until uLink_OnNetworkInstantiate runs, and nothing here sets it back to
			// null.
			get;
			set;
		}

		/*------------------------------------------
	 *	Request Method
	------------------------------------------*/
		[UnityEngine.RPC]
		private void ResponseServerData( string host, int port, NetworkMessageInfo info ) {
			// Forwards only host and port; the sender information is dropped.
			if ( OnResponseServerData != null ) {
				OnResponseServerData( host, port );
			}
		}

		[UnityEngine.RPC]
		private void ResponseServerError( ENETWORK_ERROR_CODE error, NetworkMessageInfo info ) {
			if ( OnResponseServerError != null ) {
				OnResponseServerError( error );
			}
		}

		/*------------------------------------------
	 *	Server send Method
	------------------------------------------*/
		public static void RequestServerData( string jsonString ) {
			if ( Inst != null ) {
				// The RPC name must match the [RPC] method on MultiLobbyServerRPC. If called
				// before instantiation, the request is not sent; only an error is logged.
				Inst.networkView.RPC( "RequestServerData", RPCMode.Server, jsonString );
			} else {
				Debug.LogError( "MultiLobbyProxyRPC.RequestServerData:Instance is null" );
			}
		}

		/*------------------------------------------
	 *	Override Method
	------------------------------------------*/
		protected virtual void uLink_OnNetworkInstantiate( NetworkMessageInfo info ) {
			Debug.LogError( "uLink_OnNetworkInstantiate1" );
			// Set before the event fires, so handlers can call RequestServerData at once.
			Inst = this;
			if ( OnNetworkInstantiate != null )
				OnNetworkInstantiate();
		}
		protected virtual void uLink_OnDisconnectedFromServer( uLink.NetworkDisconnection mode ) {
			Debug.LogError( "uLink_OnDisconnectedFromServer" );
		}
	}
}
