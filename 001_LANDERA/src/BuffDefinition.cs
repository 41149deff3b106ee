/*
 * Holds a buff's key name and raw props table parsed from a hashtable. ParseRemote passes the
 * table straight to Parse, and disposal clears both references.
 */
using System.Collections;

public class BuffDefinition : IKeyDefinitionData
{
	public string keyname;
	public Hashtable props;
	
	public static BuffDefinition ParseRemote( Hashtable h )
	{
		return Parse( h );
	}
	
	public static BuffDefinition Parse( Hashtable h )
	{
		BuffDefinition result = new BuffDefinition();
		
		foreach( string key in h.Keys ) {
			switch( key ) {
			case "key":
                result.keyname = (string)h[key];
				break;
			case "props":
				// Unlike an as-cast, this cast throws if props is not a Hashtable.
				result.props = (Hashtable)h[key];
				break;
			}
		}

		return result;
	}

    #region IKeyDefinitionData

    public string GetDefinitionKeyName()
    {
        return keyname;
    }

    public void DisposeDefinition()
    {
        keyname = null;
        props = null;
    }

    public void UpdateOutsideLink()
    {
        // 링크되는 전역 데이터가 없다.
    }
    
    #endregion
}
