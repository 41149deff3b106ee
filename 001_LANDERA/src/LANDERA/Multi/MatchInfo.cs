/*
 * Keeps one lazily created match state for the client and turns RPCProxy's instantiate and destroy
 * events into Matched and Disconnected states. Changing State raises OnMatched or OnDisconnected
 * only when the value actually changes. Reason records why the session ended, set by GameDone or
 * by the disconnect handler.
 */
namespace LANDERA.Multi {
	public class MatchInfo {
		public enum ESTATE {
			Ready,
			Matched,
			Failed,
			Disconnected,
			GameDone
		}

		public enum EDISCONNECT_REASON {
			None,
			Timeout,
			LeaveOpponent,
			GameDone
		}

		private static MatchInfo _inst;
		private ESTATE _state;
		private EDISCONNECT_REASON _reason;

		/*------------------------------------------
		 *	Constructor
		------------------------------------------*/
		private MatchInfo() {
			// Subscribing in the private constructor ties the subscriptions to the single instance
			// built by Inst.
			RPCProxy.OnNetworkInstantiate += OnNetworkInstantiate;
			RPCProxy.OnDisconnectedFromServer += OnDisconnectedFromServer;
		}

		public static event VoidDelegate OnMatched;
		public static event VoidDelegate OnDisconnected;

		~MatchInfo() {
			RPCProxy.OnNetworkInstantiate -= OnNetworkInstantiate;
			RPCProxy.OnDisconnectedFromServer -= OnDisconnectedFromServer;
		}

		public static MatchInfo Inst {
			get {
				if ( _inst == null ) {
					_inst = new MatchInfo();
				}
				return _inst;
			}
		}

		public ESTATE State {
			get {
				return _state;
			}
			set {
				Debug.Log( "[Change State] {0}->{1}", _state, value );
				// Assigning the current state again fires nothing, so, for example, a second
				// instantiate while Matched does not raise OnMatched twice.
				if ( _state != value ) {
					_state = value;
					switch ( _state ) {
					case ESTATE.Matched:
						if ( OnMatched != null )
							OnMatched();
						break;

					case ESTATE.Disconnected:
						if ( OnDisconnected != null )
							OnDisconnected();
						break;
					}
				}
			}
		}

		public EDISCONNECT_REASON Reason {
			get {
				return _reason;
			}
			set {
				_reason = value;
			}
		}

		public void Init() {
			// State is set before Reason, so an OnDisconnected or OnMatched handler would still
			// see the previous Reason.
			State = ESTATE.Ready;
			Reason = EDISCONNECT_REASON.None;
		}

		public void GameDone() {
			State = ESTATE.GameDone;
			Reason = EDISCONNECT_REASON.GameDone;
		}

		private void OnNetworkInstantiate() {
			Debug.Log( "OnNetworkInstantiate:{0}", State );
			State = ESTATE.Matched;
		}

		private void OnDisconnectedFromServer() {
			Debug.Log( "OnDisconnectedFromServer:{0}", Reason );
			// Runs after State has already raised OnDisconnected, so handlers read the old Reason;
			// it is then overwritten with Timeout, even after GameDone.
			State = ESTATE.Disconnected;
			Reason = EDISCONNECT_REASON.Timeout;
		}
	}
}
