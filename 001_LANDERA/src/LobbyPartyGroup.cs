/*
 * Lobby component that shows the three party members and keeps them in step with the player's
 * party. Start makes the first instance Shared, fills every slot from PlayerInfo.Shared.party and
 * subscribes OnChange, which redraws only the slots whose indexes are reported as changed.
 * OnDestroy disposes the members, unsubscribes and clears Shared. Successful server responses
 * trigger a full Refresh, which also updates the leader in the player info bar.
 */
using UnityEngine;

public class LobbyPartyGroup : MonoBehaviour
{
    /// <summary>
    /// Party size. SetParty and Refresh walk slots 0 to 2, so units and startPos need at least this
    /// many entries.
    /// </summary>
    private const int kUNIT_COUNT = 3;
    private static LobbyPartyGroup _shared;
    public static LobbyPartyGroup Shared
    {
        get { return _shared; }
    }

    public LobbyUIManager lobby;
    public int selectedIndex = 0;
    public VoidDelegate OnClickPartyGroup = null;
    public VoidDelegate OnSetPlayerParty = null;

    public PartyMember[] units = new PartyMember[kUNIT_COUNT];
    public Transform[] startPos = new Transform[kUNIT_COUNT];

    private void Start()
    {
        // Only the first instance becomes Shared. A later one still sets up and tracks its party.
        if (_shared == null)
        {
            _shared = this;
        }

        // 파티에 속해있는 유닛들을 셋팅한다
        SetParty();
        PlayerInfo.Shared.OnChangedPartyIndexes += OnChange;
    }

    private void OnChange(int[] nar)
    {
        AudioManager.Shared.Play("SND_CHA_CHANGE", false);
        foreach (int i in nar)
        {
            SetPartyOfIndex(i);
        }
    }

    private void OnDestroy()
    {
        foreach (PartyMember pm in units)
        {
            pm.Dispose();
        }

        PlayerInfo.Shared.OnChangedPartyIndexes -= OnChange;
        _shared = null;
    }

    public void SetParty()
    {
        for(int i=0; i<kUNIT_COUNT; ++i)
        {
            SetPartyOfIndex(i);
        }
    }

    /// <summary>
    /// Hands the slot's definition to its member view, then moves the model only if the member
    /// ended up with a unit, so an empty slot is not moved.
    /// </summary>
    public void SetPartyOfIndex(int index)
    {
        BattleUnitDefinition partyMember = PlayerInfo.Shared.party[index];
        units[index].SetPartyMember(partyMember);
        if (units[index].unit != null)
        {
            units[index].Move();
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < kUNIT_COUNT; i++)
        {
            SetPartyOfIndex(i);
        }
        PlayerInfoBar.Shared.SetLeader();
    }

    private void HandleResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            // On success the selected slot plays tada once and then loops idle. The one-shot
            // OnSetPlayerParty callback runs and is cleared before the party is redrawn.
            units[selectedIndex].unit.Fbx.Play("tada", (o) => { units[selectedIndex].unit.Fbx.Play("idle", null, null, true); }, null, true);

            if (OnSetPlayerParty != null)
            {
                OnSetPlayerParty();
                OnSetPlayerParty = null;
            }
            Refresh();
        }
    }

    private void HandleResponse_SetLeader(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            Refresh();
        }
    }

    public void PartySet(BattleUnitDefinition definition)
    {
    }

    public void AllUnSelect()
    {

    }

    public void StartUnitAnim()
    {
        for (int i=0; i<units.Length; ++i)
        {
            // Each member is reset to its start position before its movement begins.
            units[i].transform.localPosition = startPos[i].localPosition;
            units[i].MoveUnit();
        }
    }

    public void InitUnit()
    {
        lobby.blackCurtainAnim.Reset();
        foreach (PartyMember pm in units)
        {
            pm.InitUnitAnim();
        }
    }
}
