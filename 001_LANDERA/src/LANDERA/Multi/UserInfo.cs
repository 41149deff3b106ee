/*
 * Immutable record of one connected user: the uLink network player, an id, a game type, a game
 * number and a room number. ToString formats all five for logs.
 */
using uLink;

namespace LANDERA.Multi
{
	public class UserInfo
	{
		public readonly NetworkPlayer Player;
		public readonly string Id;
		public readonly EMULTI_GAMETYPE GameType;
		public readonly int GameNumber;
		public readonly int RoomNumber;
		
		private UserInfo() {}

		public UserInfo(NetworkPlayer player, string id, EMULTI_GAMETYPE gameType, int gameNumber, int roomNumber)
		{
			Player = player;
			Id = id;
			GameNumber = gameNumber;
			GameType = gameType;
			RoomNumber = roomNumber;
		}

		public override string ToString()
		{
			return string.Format("[UserInfo: Player={0}, Id={1}, GameNumber={2}, GameType={3}, RoomNumber={4}]", Player, Id, GameNumber, GameType, RoomNumber);
		}
	}
}
