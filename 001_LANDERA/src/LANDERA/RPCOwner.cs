/*
 * Keeps a static reference to the networked RPC owner object for as long as it is live. It
 * forwards received RPC strings and network lifecycle events to static delegates. The instance is
 * set when uLink instantiates it and cleared when the server connection drops.
 */
using UnityEngine;

using uLink;

namespace LANDERA
{
	namespace Multi
	{

		public class RPCOwner : RPCBase
		{
			private static	RPCOwner	_inst	= null;

			public static RPCOwner	Inst
			{
				get { return	_inst;	}
			}

			//--------------------
			// members declaration
			//--------------------
			public static	StringDelegate	OnReceiveRPC;
			/// <summary>
			/// These are static, so their subscribers outlive any single instance. Subscribers must
			/// unsubscribe themselves.
			/// </summary>
			public static	VoidDelegate	OnNetworkInstantiate;
			public static	VoidDelegate	OnDisconnectedFromServer;

			//--------------------
			// members function
			//--------------------
			protected override void ReceiveRPC( string data, NetworkMessageInfo info )
			{
				// Only the data string is passed on; the message info is not forwarded to
				// subscribers.
				if ( OnReceiveRPC != null )
				{
					OnReceiveRPC( data );
				}
			}

			//--------------------
			// uLink messages
			//--------------------
			protected override void uLink_OnNetworkInstantiate( uLink.NetworkMessageInfo info )
			{
				base.uLink_OnNetworkInstantiate( info );
				if ( Config.ShouldLogNet )
					Debug.LogError( $"[{SessionID}] {GetName()}.uLink_OnNetworkInstantiate" );

				// The instance is set before the callback fires, so handlers can already use Inst.
				_inst	= this;

				if ( OnNetworkInstantiate != null )
				{
					OnNetworkInstantiate();
				}
				return;
			}

			protected override void uLink_OnDisconnectedFromServer( uLink.NetworkDisconnection mode )
			{
				base.uLink_OnDisconnectedFromServer( mode );
				if ( Config.ShouldLogNet )
					Debug.LogError( $"[{SessionID}] {GetName()}.uLink_OnDisconnectedFromServer" );

				// The instance is cleared before the callback, so disconnect handlers see Inst as
				// null.
				_inst	= null;

				if ( OnDisconnectedFromServer != null )
				{
					OnDisconnectedFromServer();
				}
			}
		}
	}
}
