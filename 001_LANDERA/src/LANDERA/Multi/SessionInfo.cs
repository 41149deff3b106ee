/*
 * Pairs a fixed session ID with a changing player count.
 */
using UnityEngine;

namespace LANDERA.Multi
{
	public class SessionInfo
	{
		public readonly int ID;
		public int PlayerCount;

		public SessionInfo(int id, int playerCount)
		{
			this.ID = id;
			this.PlayerCount = playerCount;
		}
	}
}
