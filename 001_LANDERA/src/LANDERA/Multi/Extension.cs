/*
 * Extension method telling whether a game type is one of the three private kinds.
 */
using UnityEngine;
using LANDERA.Multi;

namespace LANDERA.Multi
{
	public static class Extension
	{
		public static bool IsPrivate(this EMULTI_GAMETYPE gameType)
		{
			return gameType == EMULTI_GAMETYPE.PVP_PRIVATE || gameType == EMULTI_GAMETYPE.RAID_PRIVATE ||
				gameType == EMULTI_GAMETYPE.TW_PRIVATE;
		}
	}
}
