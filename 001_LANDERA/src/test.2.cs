/*
 * Exercises per-game-type wait lists. Two PVP_PRIVATE users are added to the same list and all
 * lists are logged. The first user is then removed and the lists are logged again.
 */
using UnityEngine;
using System.Collections.Generic;

using LANDERA;
using LANDERA.Multi;
using Debug = UnityEngine.Debug;

public class test : MonoBehaviour
{
    /// <summary>
    /// Holds one list per game type, indexed by the enum value cast to int, so any EMULTI_GAMETYPE
    /// used must be below 8. Awake fills every slot before Start reads them.
    /// </summary>
    private List<UserInfo>[] _waitListArray = new List<UserInfo>[8];

    private void Awake()
    {
        for (int i = 0, llen = _waitListArray.Length; i < llen; ++i)
        {
            _waitListArray[i] = new List<UserInfo>();
        }
    }

    void Start()
    {
        UserInfo waitUser = new UserInfo(default(uLink.NetworkPlayer), "1", EMULTI_GAMETYPE.PVP_PRIVATE, 1, 1);

        List<UserInfo> waitList = GetWaitList(waitUser.GameType);
        waitList.Add(waitUser);

        UserInfo waitUser2 = new UserInfo(default(uLink.NetworkPlayer), "2", EMULTI_GAMETYPE.PVP_PRIVATE, 2, 2);

        waitList = GetWaitList(waitUser2.GameType);
        waitList.Add(waitUser2);

        Print();

        UserInfo waitUser3 = waitList[0];
        waitList.Remove(waitUser3);

        Print();
    }

    private List<UserInfo> GetWaitList(EMULTI_GAMETYPE type)
    {
        return _waitListArray[(int)type];
    }

    void Print()
    {
        Debug.LogError("Print");
        foreach (List<UserInfo> list in _waitListArray)
        {
            foreach (UserInfo user in list)
            {
                Debug.LogError(user);
            }
        }
    }
}
