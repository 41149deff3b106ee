/*
 * Fills a world-rule panel's face sprite and description text from a rule handler. For a
 * non-opponent handler without an opponent image, the face is chosen by the first sister marker
 * found in Siskey, falling back to face 03. Its text key joins desc and Siskey with an underscore,
 * so "RULE_A" with "SIS_SEA_1" reads "RULE_A_SIS_SEA_1". Otherwise the opponent image is shown,
 * and the text is desc's locale text, or empty when desc is empty.
 */
using UnityEngine;

public class WorldRuleDesc : MonoBehaviour {
	[SerializeField] tk2dSprite _face;
	[SerializeField] tk2dTextMesh _desc;


	public void Set(WorldRuleDefinition.WorldRuleHandlerDefinition handler)
	{
		if(!handler.isOpponent && string.IsNullOrEmpty(handler.opponentImage))
		{
			// Markers are tested in this order, so a key holding two of them gets the earlier
			// one's face.
			if(BattleWorldManager.Shared.Siskey.Contains("SIS_DOG"))
				_face.SetSprite("ui_ingame_face_03");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_FOREST"))
				_face.SetSprite("ui_ingame_face_04");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_DESERT"))
				_face.SetSprite("ui_ingame_face_02");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_SEA"))
				_face.SetSprite("ui_ingame_face_01");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_VOLCANO"))
				_face.SetSprite("ui_ingame_face_05");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_WINTER"))
				_face.SetSprite("ui_ingame_face_06");
			else if(BattleWorldManager.Shared.Siskey.Contains("SIS_CHRONOS"))
				_face.SetSprite("ui_ingame_face_10");
			else
				_face.SetSprite("ui_ingame_face_03");

			_desc.text = TextLocaleDefinition.GetCurrentLocaleText(string.Format("{0}_{1}",handler.desc,BattleWorldManager.Shared.Siskey));
		}
		else
		{
			_face.SetSprite(handler.opponentImage);
			
			if(!string.IsNullOrEmpty(handler.desc))
				_desc.text = TextLocaleDefinition.GetCurrentLocaleText(handler.desc);
			else
				_desc.text = string.Empty;
		}
	}
}
