/*
 * Holds a battle action definition read from a hashtable: its key name, pattern type and a raw
 * props table. ParseRemote unwraps the nested json table before calling Parse, and the
 * IKeyDefinitionData methods expose the key and drop references on disposal.
 */
using System.Collections;
using System;

public class BattleActionDefinition : IKeyDefinitionData
{
    private string keyName;
    public string KeyName {
        get { return keyName; }
        protected set { keyName = value; }
    }
    
	public Hashtable props;
    /// <summary>
    /// Stays BASIC when the table carries no type entry.
    /// </summary>
    BattleActionPatternType patternType = BattleActionPatternType.BASIC;
    public BattleActionPatternType PatternType {
        get { return patternType; }
        protected set { patternType = value; }
    }

    public static string GetKeynameFromRecord( Toast.Chameleon.Record r )
    {
        return r.GetRecord("json").GetString( "key" );
    }

	public static BattleActionDefinition ParseRemote( Hashtable h )
	{
		return Parse( h["json"] as Hashtable );
	}
	
	public static BattleActionDefinition Parse( Hashtable h )
	{
		BattleActionDefinition result = new BattleActionDefinition();
		
		foreach( string key in h.Keys ) {
			switch( key ) {
			case "key":
                result.KeyName = (string)h[key];
				break;
			case "type":
                // Enum.Parse throws if the string is not a defined BattleActionPatternType name.
                result.PatternType = (BattleActionPatternType) Enum.Parse( typeof(BattleActionPatternType), h[key] as string );
				break;
			case "props":
				result.props = h[key] as Hashtable;
				break;
			}
		}

		return result;
	}

    #region IKeyDefinitionData

    public string GetDefinitionKeyName()
    {
        return KeyName;
    }

    public void DisposeDefinition()
    {
        // PatternType is left as is; only the references are released.
        keyName = null;
        props = null;
    }

    public void UpdateOutsideLink()
    {
        // 링크되는 전역 데이터가 없다.
    }
    
    #endregion
}
