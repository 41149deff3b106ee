/*
 * Handles the lobby server's uLink connection events. Once the server is up it creates a networked
 * object from the proxy and owner prefabs. Approval accepts a player only when the login data
 * holds a readable string, which is kept as the player's localData. Connection drops players
 * without that data, and disconnection removes the player's objects, RPCs and instantiations.
 */
using uLink;

namespace LANDERA.Multi{

public class MultiLobby:UnityEngine.MonoBehaviour {
	// 최대 그룹 수
	private const int _kMAX_GROUP = 65534;
	/*------------------------------------------
	 *	Editable-Fields
	------------------------------------------*/
	[UnityEngine.SerializeField]
	private NetworkView _proxyPrefab;
	[UnityEngine.SerializeField]
	private NetworkView _ownerPrefab;

	/*------------------------------------------
	 *	Message handler
	------------------------------------------*/
	private void uLink_OnServerInitialized() {
		// Runs once when the server is initialized, placing the object at the origin in group 0.
		Network.Instantiate( _proxyPrefab, _ownerPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity, 0 );
	}

	private void uLink_OnPlayerApproval( NetworkPlayerApproval approval ) {
		if ( approval.loginData == null ) {
			Debug.Log( "{0}MultiLobby.uLink_OnPlayerApproval\n{1}", Debug.GetUtcNow(), ENETWORK_ERROR_CODE.INVALID_USER );
			approval.Deny( NetworkConnectionError.ConnectionBanned );
		} else {
			string userName;
			if ( approval.loginData.TryRead( out userName ) ) {
				Debug.Log( "{0}MultiLobby.uLink_OnPlayerApproval\n{1}", Debug.GetUtcNow(), userName );
				// This stored name is what uLink_OnPlayerConnected later checks; a player without
				// it is closed there.
				approval.localData = userName;
				approval.Approve();
			} else {
				Debug.Log( "{0}MultiLobby.uLink_OnPlayerApproval\n{1}", Debug.GetUtcNow(), ENETWORK_ERROR_CODE.INVALID_USER );
				approval.Deny( NetworkConnectionError.ConnectionBanned );
			}
		}
	}

	private void uLink_OnPlayerConnected( NetworkPlayer player ) {
		if ( player.localData == null ) {
			Debug.Log( "{0}MultiLobby.uLink_OnPlayerConnected\n{1}\n{2}", Debug.GetUtcNow(), ENETWORK_ERROR_CODE.INVALID_USER, player );
			Network.CloseConnection( player, true );
		} else {
			// The direct cast holds because approval only ever stores a string here.
			string userName = (string)player.localData;
			Debug.Log( "{0}MultiLobby.uLink_OnPlayerConnected\n{1}", Debug.GetUtcNow(), userName );
		}
	}

	private void uLink_OnPlayerDisconnected( NetworkPlayer player ) {
		if ( player.localData == null ) {
			Debug.Log( "{0}MultiLobby.uLink_OnPlayerDisconnected\n{1}\n{2}", Debug.GetUtcNow(), ENETWORK_ERROR_CODE.INVALID_USER, player );
		} else {
			string userName = player.localData as string;
			Debug.Log( "{0}MultiLobby.uLink_OnPlayerDisconnected\n{1}", Debug.GetUtcNow(), userName );
		}
		// Network.DestroyALLObjects는 OnPlayerDisconnected 안에서 호출할 수 없다.
		Network.DestroyPlayerObjects( player );
		// Clearing the player's buffered RPCs and instantiations keeps them from being replayed to
		// players who connect later.
		Network.RemoveRPCs( player );
		Network.RemoveInstantiates( player );
	}
}
}
