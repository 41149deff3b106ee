/*
 * Holds the player's single rune passive selection, made up of a character id, a passive id and
 * its RuneData.ETYPE, as a keyed definition in LocalDatabase. ParseRemote builds a fresh object
 * from a server hashtable after removing the stored entry, and Get reads the stored entry back
 * under the fixed key.
 */
using System.Collections;
using System;

public class SetRuneData : IKeyDefinitionData
{
    /// <summary>
    /// Fixed key returned by GetDefinitionKeyName and used by Get and ParseRemote, so at most one
    /// entry of this type is kept.
    /// </summary>
    const string kDATA_KEY = "set.rune.data";

    // 등록된 입수 캐릭터 아이디
    public string CharID { get; set; }

    // 등록된 패시브 아이디
    public string ApplyPassiveID { get; set; }

    /// <summary>
    /// Stays at the enum's default value when the server omits apply_passivetype or sends a name
    /// that is not defined.
    /// </summary>
    public RuneData.ETYPE ApplyPassiveType { get; set; }

    public SetRuneData()
	{
	}

    public string GetDefinitionKeyName()
    {
        return kDATA_KEY;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {

    }

    // 정의 내용 얻기.
    public static SetRuneData Get()
    {
        return LocalDatabase.Shared.GetDefinition<SetRuneData>(kDATA_KEY);
    }

    /// <summary>
    /// 서버에서 데이터 넘어옴.
    /// </summary>
    public static SetRuneData ParseRemote(Hashtable h)
    {
        //룬 패시브는 플레이어 개인 데이터 하나 뿐이여서 그거 하나만 있으면 됨.
        LocalDatabase.Shared.RemoveDefinition<SetRuneData>(kDATA_KEY);

        // The new object is only returned here; this method does not add it to LocalDatabase, so
        // Get finds it only once it is stored.
        SetRuneData pr = new SetRuneData();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    pr.CharID = h[key] as string;
                    break;
                case "apply_passiveid":
                    pr.ApplyPassiveID = h[key] as string;
                    break;
                case "apply_passivetype":
                    string str = h[key] as string;
                    // The value is upper-cased before matching, so a lower-case value selects an
                    // upper-case member name. A name that is still undefined leaves
                    // ApplyPassiveType unchanged.
                    str = str.ToUpper();
                    if( Enum.IsDefined(typeof(RuneData.ETYPE),str))
                    {
                        pr.ApplyPassiveType = (RuneData.ETYPE)Enum.Parse(typeof(RuneData.ETYPE),str);
                    }
                    break;

                default:
                    break;

            }
        }

        return pr;
    }
}
