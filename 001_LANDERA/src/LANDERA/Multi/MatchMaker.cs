/*
 * Pairs waiting users by game type, game number and room number. Each game type has its own wait
 * dictionary keyed by network player. Find either pairs the new user with one waiting user and
 * raises OnSucceed, or adds the new user to the wait list; Stop removes a waiting user.
 */
using System.Collections.Generic;

using UnityEngine;

namespace LANDERA.Multi {
	public class MatchMaker:MonoBehaviour {
		private const string _kTAG = "[ Match Maker ] ";

		public static MatchMaker Inst {
			get {
				if ( _inst == null ) {
					var go = new GameObject( "MatchMaker" );
					_inst = go.AddComponent<MatchMaker>();
				}
				return _inst;
			}
		}

		private static MatchMaker _inst;

		/// <summary>
		/// Eight slots indexed by the game type's integer value; a type value of eight or more
		/// would throw.
		/// </summary>
		private readonly Dictionary<uLink.NetworkPlayer, UserInfo>[] _waitInfoArray
			= new Dictionary<uLink.NetworkPlayer, UserInfo>[8];

		public UserInfosDelegate OnSucceed;
		public UserInfoDelegate OnFailed;

		private Dictionary<uLink.NetworkPlayer, UserInfo> GetWaitInfo( EMULTI_GAMETYPE type ) {
			return _waitInfoArray[(int)type];
		}
		private void Awake() {

		}

		private void Start() {
			// The dictionaries exist only after Start, so Find, Stop and ContainsInWaitList must
			// not run before it, or they get a null slot.
			for ( int i = 0, cnt = _waitInfoArray.Length; i < cnt; ++i ) {
				_waitInfoArray[i] = new Dictionary<uLink.NetworkPlayer, UserInfo>();
			}
		}

		public void Find( UserInfo newUser ) {

			var waitInfo = GetWaitInfo(newUser.GameType);

			foreach (var key in waitInfo.Keys) {
				var userInfo = waitInfo[key];
				// A pair needs the same game number and room number and a different Id; the game
				// type already matches because both share this dictionary.
				if ( newUser.GameNumber == userInfo.GameNumber
				     && newUser.RoomNumber == userInfo.RoomNumber
				     && newUser.Id != userInfo.Id ) {
					if ( OnSucceed != null ) {
						OnSucceed( newUser, userInfo );
						// Removing just before returning avoids continuing the enumeration after
						// the dictionary changes. Without an OnSucceed subscriber no pair is made
						// and the user is queued instead.
						waitInfo.Remove( key );
						return;
					}
				}
			}

			if ( newUser.GameType.IsPrivate() ) {
				Debug.Log( string.Format( "{0}{1}Waiting another...\n{2}", Debug.GetUtcNow(), _kTAG, newUser ) );
			}
			// Dictionary.Add throws if this player is already waiting.
			waitInfo.Add( newUser.Player, newUser );
		}

		public void Stop( UserInfo ui ) {
			var waitInfo = GetWaitInfo( ui.GameType );
			if (waitInfo.ContainsKey( ui.Player )) {
				Debug.Log( string.Format( "{0}{1}Stop : {2}", Debug.GetUtcNow(), _kTAG, ui ) );
				waitInfo.Remove( ui.Player );
			}
		}

		public bool ContainsInWaitList( UserInfo ui ) {
			var waitInfo = GetWaitInfo( ui.GameType );
			return waitInfo.ContainsKey( ui.Player );
		}
	}
}
