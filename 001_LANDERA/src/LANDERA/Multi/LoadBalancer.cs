/*
 * Routes a client's JSON server request to a registered server and answers through the supplied
 * callbacks. RequestServer first asks ServerRegistryManager for a server that already matches the
 * request, then for a generally suitable one, and reports SERVER_IS_FULL when neither exists. The
 * two name helpers return the client-side RPC method names used for the success and error replies.
 */
using System;
using System.Collections;

using Procurios.Public;

using UnityEngine;

namespace LANDERA.Multi {
	[RequireComponent( typeof(ServerRegistryManager) )]
	public class LoadBalancer:MonoBehaviour {
		private void Awake() {
			Debug.Log( string.Format( "****************** Version({0})", "1.0.1" ) );
		}

		/// <summary>
		/// Chat and Multi map to the same name, which is the name of the success RPC declared on
		/// MultiLobbyProxyRPC; any other type gets an empty string.
		/// </summary>
		public static string GetServerSetMethodName( ServerRegistryType type ) {
			switch ( type ) {
			case ServerRegistryType.Chat:
				return "ResponseServerData";
			case ServerRegistryType.Multi:
				return "ResponseServerData";
			default:
				return string.Empty;
			}
		}

		public static string GetServerErrorMethodName( ServerRegistryType type ) {
			switch ( type ) {
			case ServerRegistryType.Chat:
				return "ResponseServerError";
			case ServerRegistryType.Multi:
				return "ResponseServerError";
			default:
				return string.Empty;
			}
		}

		public static void RequestServer( string jsonString, uLink.NetworkPlayer sender, SendHostPort OnSuccess, SendNetworkError OnError ) {
			Hashtable jsonHash = JSON.JsonDecode( jsonString ) as Hashtable;
			// On undecodable JSON, neither callback runs, so the requester gets no reply at all.
			if ( jsonHash == null ) {
				Debug.LogError( "{0}Invalid param.\n{1}", Debug.GetUtcNow(), jsonString );
				return;
			}

			ServerRegistryInfo chosen = ServerRegistryManager.Inst.FindMatchedServer( jsonHash );
			if ( chosen != null ) {
				// not change json info.
				chosen.NumOfUsers++;

				if ( OnSuccess != null ) {
					Debug.LogError( "{0}LoadBalancer.RequestServer.FindMatchedServer\n{1}\n{2}:{3}", Debug.GetUtcNow(), jsonString, chosen.Host, chosen.Port );
					OnSuccess( chosen.Host, chosen.Port, sender );
				}
			} else {
				chosen = ServerRegistryManager.Inst.GetProperServerInfo();
				if ( chosen != null ) {
					// update user info.
					chosen.NumOfUsers++;
					// Records the request on the chosen server so later requests can find it as a
					// match; what is kept depends on the subclass, and the chat registry's Add
					// keeps nothing.
					chosen.Add( jsonHash );

					if ( OnSuccess != null ) {
						Debug.LogError( "{0}LoadBalancer.RequestServer.GetProperServerInfo.\n{1}\n{2}:{3}", Debug.GetUtcNow(), jsonString, chosen.Host, chosen.Port );
						OnSuccess( chosen.Host, chosen.Port, sender );
					}
				} else {
					if ( OnError != null ) {
						Debug.LogError( "{0}LoadBalancer.RequestServer.Error.\n{1}\n{2}", Debug.GetUtcNow(), jsonString, ENETWORK_ERROR_CODE.SERVER_IS_FULL );
						OnError( ENETWORK_ERROR_CODE.SERVER_IS_FULL, sender );
					}
				}
			}
		}
	}
}
