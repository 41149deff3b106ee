/*
 * Maps a character key to its default weapon key, parsed from a remote hashtable. The character
 * key serves as the definition key, so lookups go by character.
 */
using System.Collections;

public class CharacterDefaultWeaponDefinition : IKeyDefinitionData
{
    // 캐릭터 키 이름
    public string characterKeyname;
    // 무기 키 이름
    public string weaponKeyname;
    
    #region IKeyDefinitionData

    public string GetDefinitionKeyName()
    {
        return characterKeyname;
    }

    public void DisposeDefinition()
    {
        characterKeyname = weaponKeyname = null;
    }

    public void UpdateOutsideLink()
    {
        // 외부 데이터와 연결 될 상황이 아직 없음
    }
    
    #endregion
    
    public static CharacterDefaultWeaponDefinition ParseRemote(Hashtable h)
    {
        CharacterDefaultWeaponDefinition result = new CharacterDefaultWeaponDefinition();

        // Keys other than characterid and weaponid are ignored.
        string[] keyArray = h.GetKeyArray();
        for (int i = 0, size = keyArray.Length; i < size; ++i)
        {
            switch( keyArray[i] )
            {
                case "characterid":
                    // The as-cast leaves the field null when the value is not a string.
                    result.characterKeyname = h[keyArray[i]] as string;
                    break;
                case "weaponid":
                    result.weaponKeyname = h[keyArray[i]] as string;
                    break;
            }
        }

        return result;
    }
}
