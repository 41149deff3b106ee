/*
 * Shows only the selected monster's object and applies its body texture, plus the manteau texture
 * when it has one, to the first child Renderer of each. Then writes its name and texture name to
 * the monster labels.
 */
using UnityEngine;

public class ECT_MonManager : ECT_CharManager 
{
	public void setFBX(string className)
	{
		//게임 오브젝트의 Show, Hide중에 show 처리. 
		for(int i = 0; i < GameObjectList.Length; i++)
		{
			GameObjectList[i].SetActive(false);
		}
		
		GameObjectList[select_num].SetActive(true);
		
		CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = CharacterList[select_num].FBX_Tex;
		
		if(CharacterList[select_num].Manteau)
		{
			CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = CharacterList[select_num].manteau_Tex;
		}

		Manager.UI_Manager.MonsText.text = CharacterList[select_num].Character_Name;
		Manager.UI_Manager.MonsTextureText.text = CharacterList[select_num].Texture_Name;
	}
}
