/*
 * Tracks which chat channels one registered server has active, parsed from decoded JSON
 * hashtables. Init and Update both go through Parse, where "activechannel" replaces the whole set
 * and "addchannel" only adds to it. Contains builds the requested channel from "country" plus
 * either "mychannel" or a random number, and reports whether that channel is active. Add always
 * refuses, so this registry entry never gains channels through a request.
 */
using Procurios.Public;

using System.Collections;
using System.Collections.Generic;

namespace LANDERA.Multi {
	public class ChatServerRegistryInfo:ServerRegistryInfo {
		private readonly HashSet<string> _activatedSet = new HashSet<string>();

		public ChatServerRegistryInfo() {
		}

		private void Parse( Hashtable jsonHash ) {
			foreach ( string key in jsonHash.Keys ) {
				switch ( key ) {
				case "port":
					// The unboxing needs the decoded value to be a boxed float; the int cast then
					// truncates, so 12.9 becomes 12.
					Port = (int)(float)jsonHash[key];
					break;
				case "maxplayers":
					MaxUsers = (int)(float)jsonHash[key];
					break;
				case "numofplayers":
					NumOfUsers = (int)(float)jsonHash[key];
					break;
				case "activechannel":
					// Clearing first makes this key a full replacement: active ["a","b"] followed
					// by activechannel ["c"] leaves only "c".
					_activatedSet.Clear();
					ArrayList activeChannels = jsonHash[key] as ArrayList;
					foreach ( string channel in activeChannels ) {
						if ( _activatedSet.Contains( channel ) == false ) {
							_activatedSet.Add( channel );
						}
					}
					break;
				case "addchannel":
					ArrayList addedChannels = jsonHash[key] as ArrayList;
					// Merges without clearing, so activechannel ["a"] then addchannel ["a","b"]
					// leaves {"a","b"} with no duplicate.
					foreach ( string channel in addedChannels ) {
						if ( _activatedSet.Contains( channel ) == false ) {
							_activatedSet.Add( channel );
						}
					}
					break;
				default:
					break;
				}
			}
		}

		private string GetRandomChannel( string country, int seed ) {
			System.Random r = new System.Random( seed );

			// Next excludes its upper bound, so the number lies in 1..9998; the same seed always
			// gives the same channel.
			int value = r.Next( 1, 9999 );

			return EtcUtils.GetChannel( value, country );
		}

		/*------------------------------------------
		 *	Overrride Methdos
		------------------------------------------*/
		public override void Init( Hashtable jsonHash ) {
			Parse( jsonHash );
		}

		public override void Update( Hashtable jsonHash ) {
			Parse( jsonHash );
		}

		public override bool Contains( Hashtable jsonHash ) {
			if ( jsonHash.ContainsKey( "country" ) ) {
				string country = jsonHash["country"] as string;
				string channel;
				if ( jsonHash.ContainsKey( "mychannel" ) ) {
					int myChannel = (int)(float)jsonHash["mychannel"];

					channel = EtcUtils.GetChannel( myChannel, country );
				} else {
					// Seeding with the tick count makes the channel vary from call to call.
					channel = GetRandomChannel( country, System.Environment.TickCount );
				}

				return _activatedSet.Contains( channel );
			} else {
				Debug.LogError( "ChatServerRegistryInfo.Contains : Invalid format" );
				return false;
			}
		}

		// will not accept anything.
		public override bool Add( Hashtable jsonHash ) {
			return false;
		}
	}
}
