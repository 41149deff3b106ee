/*
 * Server session object that registers itself in a static map from session id to instance, so
 * other code can find it with TryGetRPC. Instantiation adds or replaces the entry for its id,
 * disconnect removes the entry, and OnDestroy removes it only when it still points to this object.
 * Incoming ReceiveRPC data is ignored.
 */
using System.Collections.Generic;
using LANDERA.Multi;
using uLink;
using UnityEngine;

public class RPCServer : RPCBase {
	/*------------------------------------------
	 *	Static Method
	------------------------------------------*/
	private static Dictionary<int, RPCServer> _sessionToServerMapping = new Dictionary<int, RPCServer>();

	/// <summary>
	/// Returns false with rpc null when no object is registered for that id.
	/// </summary>
	public static bool TryGetRPC( int sessionId, out RPCServer rpc ) {
		return _sessionToServerMapping.TryGetValue( sessionId, out rpc );
	}

	/*------------------------------------------
	 *	Override Method
	------------------------------------------*/
	protected override void ReceiveRPC( string data, uLink.NetworkMessageInfo info ) {
	}

	/*------------------------------------------
	 *	Message handler
	------------------------------------------*/
	protected override void uLink_OnNetworkInstantiate( uLink.NetworkMessageInfo info ) {
		base.uLink_OnNetworkInstantiate( info );
		// The most recent instance wins: a second object instantiated with session 5 replaces the
		// first one's entry.
		if ( _sessionToServerMapping.ContainsKey( SessionID ) == false ) {
			_sessionToServerMapping.Add( SessionID, this );
		} else {
			_sessionToServerMapping[SessionID] = this;
		}
		UnityEngine.Debug.Log( string.Format( "[{0}:{1}] ({2})uLink_OnNetworkInstantiate", ClientA, ClientB, SessionID ) );
	}

	protected override void uLink_OnDisconnectedFromServer( uLink.NetworkDisconnection mode ) {
		base.uLink_OnDisconnectedFromServer( mode );
		// The entry is dropped on disconnect. OnDestroy also removes it while it still maps
		// to this object.
		if ( _sessionToServerMapping.ContainsKey( SessionID ) ) {
			_sessionToServerMapping.Remove( SessionID );
		}
		UnityEngine.Debug.Log( string.Format( "[{0}:{1}] ({2})uLink_OnDisconnectedFromServer", ClientA, ClientB, SessionID ) );
	}

	/*------------------------------------------
	 *	Unity Method
	------------------------------------------*/
	private void OnDestroy() {
		RPCServer mapped;
		// The identity check keeps a newer object safe: if A and then B registered for session 5,
		// destroying A leaves B mapped.
		if ( _sessionToServerMapping.TryGetValue( SessionID, out mapped ) && mapped == this ) {
			_sessionToServerMapping.Remove( SessionID );
		}
		// Logged only when net logging is on.
		if ( Config.ShouldLogNet ) {
			UnityEngine.Debug.LogError( string.Format( "[{0}:{1}] ({2})OnDestroy", ClientA, ClientB, SessionID ) );
		}
	}
}
