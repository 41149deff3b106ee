using System.Collections.Generic;
using uLink;

namespace LANDERA.Multi
{
	/// <summary>
	/// The game server's sessions: at most maxPlayers / playersPerSession of them, each holding up
	/// to playersPerSession players. Ids run from 1, as group 0 is the lobby's own. A session ends
	/// when its last player leaves.
	/// </summary>
	public class SessionManager
	{
		private static SessionManager _inst;
		public static SessionManager Inst {
			get {
				if ( _inst == null ) {
					_inst = new SessionManager();
				}
				return _inst;
			}
		}

		public SessionCallback OnSessionCreated;
		public SessionCallback OnSessionDestroyed;

		private int _playersPerSession = 2;
		private int _maxSessions = 0;
		private readonly Dictionary<int, SessionInfo> _sessions = new Dictionary<int, SessionInfo>();
		private readonly Dictionary<NetworkPlayer, int> _playerSessions = new Dictionary<NetworkPlayer, int>();

		public void Init( int playersPerSession, int maxPlayers ) {
			_playersPerSession = playersPerSession;
			_maxSessions = playersPerSession > 0 ? maxPlayers / playersPerSession : 0;
			_sessions.Clear();
			_playerSessions.Clear();
		}

		public bool TryFindPlayerSession( NetworkPlayer player, out SessionInfo session ) {
			int id;
			session = null;
			return _playerSessions.TryGetValue( player, out id ) && _sessions.TryGetValue( id, out session );
		}

		/// <summary>
		/// Opens a session under the lowest free id and puts the player in it; false when the
		/// player is in a session already or all sessions are taken.
		/// </summary>
		public bool TryAddPlayerToNewSession( NetworkPlayer player, out SessionInfo session ) {
			session = null;
			if ( _playerSessions.ContainsKey( player ) || _sessions.Count >= _maxSessions ) {
				return false;
			}
			int id = 1;
			while ( _sessions.ContainsKey( id ) ) {
				id++;
			}
			session = new SessionInfo( id, 0 );
			_sessions.Add( id, session );
			if ( OnSessionCreated != null ) {
				OnSessionCreated( session );
			}
			return TryAddPlayerToSession( player, id, out session );
		}

		/// <summary>
		/// False when there is no such session, it is full, or the player is in a session already.
		/// </summary>
		public bool TryAddPlayerToSession( NetworkPlayer player, int sessionID, out SessionInfo session ) {
			if ( !_sessions.TryGetValue( sessionID, out session ) ) {
				return false;
			}
			if ( session.PlayerCount >= _playersPerSession || _playerSessions.ContainsKey( player ) ) {
				return false;
			}
			session.PlayerCount++;
			_playerSessions.Add( player, sessionID );
			return true;
		}

		public void RemovePlayer( NetworkPlayer player ) {
			int id;
			if ( !_playerSessions.TryGetValue( player, out id ) ) {
				return;
			}
			_playerSessions.Remove( player );
			SessionInfo session;
			if ( _sessions.TryGetValue( id, out session ) ) {
				session.PlayerCount--;
				if ( session.PlayerCount <= 0 ) {
					_sessions.Remove( id );
					if ( OnSessionDestroyed != null ) {
						OnSessionDestroyed( session );
					}
				}
			}
		}
	}
}
