/*
 * Lists the sprite collection ids that the cache manager and the linker act on; keys missing from
 * this list are ignored by both. A key's position in the list also picks the linker's serialized
 * slot.
 */
using System.Collections.Generic;

public static class SpriteData
{
	//포트레잇은 각자 따로 스프라이트 콜렉션을 가지고 있기때문에 추가하지 않는다.
	public static readonly List<string> kCOLLECTION_ID_SET	=
		new List<string> {	"AllBreadCollection", "AllFaceCollection", "AllSkillCollection", "battleUICollection",
							"CommonBattle_opt", "CommonCollection_opt", "LobbyUICollection", 
							"Forest_Collection", "Desert_Collection", "Sea_Collection", "Lava_Collection", "Winter_Collection", "War_Collection", "Dungeon_Collection", "PVP_Collection", 
                            "Mtower_Collection", "WorldBoss_Collection", "Soul_Collection", "Canyon_Collection",
                            "EpisodeSeasonSelectCollection",  "LoginButtonsCollection", "PackageCashPopupCollection",
							"Hidden_UI_Collection", "War_Collection",
                            "Victory_Attack_Collection", "battleEffectCollection",
							"BOWcollection", "GUNcollection", "HAMMERcollection", "ORBcollection", "STAFFcolldection", "SWORDcolldection"
						};
}
