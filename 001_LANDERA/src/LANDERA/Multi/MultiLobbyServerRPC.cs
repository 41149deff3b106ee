/*
 * Server side of the lobby RPC link. RequestServerData passes the client's JSON and sender to
 * LoadBalancer.RequestServer along with two reply methods, which send ResponseServerData or
 * ResponseServerError back to that one player only.
 */
using uLink;

namespace LANDERA.Multi {
	[UnityEngine.RequireComponent( typeof(NetworkView) )]
	public class MultiLobbyServerRPC:MonoBehaviour {
		/*------------------------------------------
	 *	Response Method
	------------------------------------------*/
		private void SendServerData( string host, int port, NetworkPlayer player ) {
			// The RPC name must match the client's [RPC] method on MultiLobbyProxyRPC, and the
			// argument order host then port must match its parameters.
			networkView.RPC( "ResponseServerData", player, host, port );
		}

		private void SendServerError( ENETWORK_ERROR_CODE error, NetworkPlayer player ) {
			networkView.RPC( "ResponseServerError", player, error );
		}

		/*------------------------------------------
	 *	Request Method
	------------------------------------------*/
		[UnityEngine.RPC]
		private void RequestServerData( string jsonString, NetworkMessageInfo info ) {
			LoadBalancer.RequestServer( jsonString, info.sender, new SendHostPort( SendServerData ), new SendNetworkError( SendServerError ) );
		}

		/*------------------------------------------
	 *	Override Method
	------------------------------------------*/
		protected virtual void uLink_OnNetworkInstantiate( NetworkMessageInfo info ) {
		}

		protected virtual void uLink_OnDisconnectedFromServer( uLink.NetworkDisconnection mode ) {
		}
	}
}
