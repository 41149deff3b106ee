/*
 * Controls a lock over a party-change button in battle. The lock is shown at start and again each
 * time a new own party comes in, and it is removed once any hero has died. Pressing the button
 * kills every living hero as a ghost and, while the game is playing, tells the other side by RPC.
 */
using UnityEngine;
using LANDERA.Multi;

public class TWPartyChange : MonoBehaviour
{
    [SerializeField]
    private GameObject _goLock;

    void Start()
    {   
        _goLock.SetActive(true);
        TWWorldManager.Shared.OnBeganUnitDead += delegate(BattleUnit u)
        {
            // Only left-side deaths count; the dead heroes are counted on the next frame rather
            // than inside the event.
            if (u.ArmySide == BattleArmySide.LEFT_SIDE)
            {
                MuInterval.NextFrameOnceUnique(delegate()
                    {
                        int cnt = 0;
                        foreach (BattleUnit unit in TWContext.Shared.GetHeroes())
                        {
                            if (!unit.IsAlive)
                                ++cnt;
                        }
                        if (cnt > 0)
                        {
                            _goLock.SetActive(false);

                        }
                    }, false);
            }
        };

        TWWorldManager.Shared.OnGoNextOwnParty += delegate()
        {
            _goLock.SetActive(true);
        };
    }

    private void BtnChange()
    {
        if (TWWorldManager.Shared.isUILock)
        {
            return;
        }


        foreach (BattleUnit unit in TWContext.Shared.GetHeroes())
        {    
            if (unit.IsAlive)
            {
                unit.isGhost = true;
                unit.ForceKill();
            }
        }

		if(MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			MultiManager.SendRPC(RPCMessage.Build("TW_Party_Eliminated"), false);
		}
    }
}
