/*
 * Holds the registry's view of one game server, filled from the JSON that MultiLogicManager sends.
 * Init and Update both run Parse, so each message overwrites whichever fields it carries, and
 * "waitgames" replaces the whole waiting set. Contains and Add take a query with a gametype name,
 * gamenumber and roomnumber, rebuild the key with GetKey, and test or insert it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uLobby;
using UnityEngine;

namespace LANDERA.Multi
{
	public class MultiServerRegistryInfo : ServerRegistryInfo
	{
		private HashSet<string> _waitingPrivateGameSet = new HashSet<string>();

		public MultiServerRegistryInfo()
		{
		}

		#region # Multi Logic Manager Only

		/// <summary>
		/// Enum values format by name, so for example game 3, room 7 of a type named Foo gives
		/// "Foo_3_7"; both sides must build keys this way to match.
		/// </summary>
		public static string GetKey(EMULTI_GAMETYPE type, int gameNumber, int roomNumber)
		{
			return string.Format("{0}_{1}_{2}", type, gameNumber, roomNumber);
		}

		public override string ToString()
		{
			string waitList = "[";
			foreach (string key in _waitingPrivateGameSet)
			{
				waitList = waitList + "'" + key + "',";
			}
			waitList += "]";
			return string.Format("* 1. MaxUsers:{0}\n* 2. NumOfUsers:{1}\n* 3. Address[{2}:{3}]\n* 4. Retio:{4}\n* 5. WatingList:{5}\n", MaxUsers, NumOfUsers, Host, Port, ConnectionRatio, waitList);
		}
		#endregion

		#region # 오버라이딩


		private void Parse(Hashtable jsonHash)
		{
			foreach(string key in jsonHash.Keys)
			{
				switch(key)
				{
					case "ip":
						{
							Host = jsonHash[key] as string;
						}
						break;

					case "port":
						{
							// Numeric values are unboxed as float before the cast to int, so the
							// decoded JSON numbers must arrive boxed as float.
							Port = (int)(float)jsonHash[key];
						}
						break;

					case "maxplayers":
						{
							MaxUsers = (int)(float)jsonHash[key];
						}
						break;

					case "numofplayers":
						{
							NumOfUsers = (int)(float)jsonHash[key];
						}
						break;

					case "waitgames":
						{
							// Cleared first so a key the server removed disappears; duplicates in
							// the list are skipped.
							_waitingPrivateGameSet.Clear();
							ArrayList waitGames = (jsonHash[key] as ArrayList);
							foreach (string id in waitGames)
							{
								if (!_waitingPrivateGameSet.Contains(id))
								{
									_waitingPrivateGameSet.Add(id);
								}
							}
						}
						break;
				}
			}
		}

		public override void Init(Hashtable jsonHash)
		{
			Parse(jsonHash);
		}

		public override void Update(Hashtable jsonHash)
		{
			Parse(jsonHash);
		}

		public override bool Contains(Hashtable jsonHash)
		{
			// Only private game types can match; a known non-private type returns false without
			// logging, while missing keys or an unknown type name log and return false.
			if (jsonHash.ContainsKey("gametype") && jsonHash.ContainsKey("gamenumber") && jsonHash.ContainsKey("roomnumber"))
			{
				string typeStr = jsonHash["gametype"] as string;
				int gameNumber = (int)(float)jsonHash["gamenumber"];
				int roomNumber = (int)(float)jsonHash["roomnumber"];
				if (Enum.IsDefined(typeof(EMULTI_GAMETYPE), typeStr))
				{
					EMULTI_GAMETYPE type = (EMULTI_GAMETYPE)Enum.Parse(typeof(EMULTI_GAMETYPE), typeStr);
					if (type.IsPrivate())
					{
						string id = GetKey(type, gameNumber, roomNumber);
						return _waitingPrivateGameSet.Contains(id);
					}
					else
					{
						return false;
					}
				}
				else
				{
					Debug.LogError("MultiServerRegistryInfo.Contains : Invalid format\n{0}:{1}", "gametype", typeStr);
				}
			}

			Debug.LogError("MultiServerRegistryInfo.Contains : Invalid format\n{0}", jsonHash);
			return false;
		}

		public override bool Add(Hashtable jsonHash)
		{
			// Returns true for any known type name but stores a key only for private types;
			// repeated keys are ignored.
			if (jsonHash.ContainsKey("gametype") && jsonHash.ContainsKey("gamenumber") && jsonHash.ContainsKey("roomnumber"))
			{
				string typeStr = jsonHash["gametype"] as string;
				int gameNumber = (int)(float)jsonHash["gamenumber"];
				int roomNumber = (int)(float)jsonHash["roomnumber"];
				if (Enum.IsDefined(typeof(EMULTI_GAMETYPE), typeStr))
				{
					EMULTI_GAMETYPE type = (EMULTI_GAMETYPE)Enum.Parse(typeof(EMULTI_GAMETYPE), typeStr);
					if (type.IsPrivate())
					{
						string id = GetKey(type, gameNumber, roomNumber);
						if (!_waitingPrivateGameSet.Contains(id))
						{
							_waitingPrivateGameSet.Add(id);
						}
					}
					return true;
				}
				else
				{
					Debug.LogError("MultiServerRegistryInfo.Contains : Invalid format\n{0}:{1}", "gametype", typeStr);
				}
			}
			return false;
		}
		#endregion
	}
}
