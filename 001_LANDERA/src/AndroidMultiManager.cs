/*
 * Runs Google Play Games real-time multiplayer behind the shared multiplayer interface. Each
 * Create method first records the request in the base class, then starts a one-opponent quick
 * game. The quick game's variant number encodes the mode, stage or room, so only requests with the
 * same variant are paired. The class passes itself as the listener, so room setup, connection,
 * message and departure callbacks come back here. Those callbacks update MultiState and
 * RoomSetupProgress and hand valid decoded RPC messages to Notify.
 */
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;

public class AndroidMultiManager : LANDERA.Multi.MultiInterface, GooglePlayGames.BasicApi.Multiplayer.RealTimeMultiplayerListener
{
	/// <summary>
	/// Passed as both the minimum and the maximum opponent count, so every quick game has exactly
	/// two players.
	/// </summary>
	const int _kQUICK_GAME_OPPONENTS = 1;

	public AndroidMultiManager() {}

	public override void SendRPC( LANDERA.Multi.RPCMessage msg, bool reliable = false )
    {
        Log(GetName()+".SendRPC() Called = " + msg.ToString());
        // Broadcasts to every other participant, serialized through RPCMessage so that
        // OnRealTimeMessageReceived on the other side can decode it.
        PlayGamesPlatform.Instance.RealTime.SendMessageToAll(reliable, LANDERA.Multi.RPCMessage.Serialize(msg));
	}

	public override void CreateRandomGame( int stage = 0 )
    {
        base.CreateRandomGame(stage);
        // The stage number itself is the variant, so a random raid only pairs with players asking
        // for the same stage.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)stage, this);
	}

	public override void CreatePrivateGame( int roomNumber, int stageNum )
    {
        base.CreatePrivateGame(roomNumber, stageNum);

        // 스테이지 숫자를 백만 단위로 쓰도록 합니다.
        stageNum *= 1000000;
        // Stage and room share one variant. Stage 3 with room 42 gives 3 * 1000000 + 42 = 3000042,
        // so both must agree for a pairing.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)(roomNumber + stageNum), this);
	}

	public override void RestartPrivateGame()
    {
        base.RestartPrivateGame();
        Log(GetName() + ".RestartPrivateGame() Called");
        // Reuses the room and stage the base class stored, so it re-enters the same variant as
        // before.
        CreatePrivateGame(_currRoomNum, _currStageNum);
	}

	public override void CreatePvPGame()
    {
        base.CreatePvPGame();
        // A fixed variant that every public PvP request shares.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, 1000000000u, this);
	}

	public override void CreatePrivatePvPGame( int roomNumber )
    {
        base.CreatePrivatePvPGame(roomNumber);
        // Adding the base-class index constants to the room or pool number gives private PvP and
        // the TW modes variants of their own.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)(_kPVP_INDEX + roomNumber), this);
	}

	public override void CreateTWHonorGame( int poolNum )
    {
        base.CreateTWHonorGame(poolNum);
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)(_kTW_HONOR_INDEX + poolNum), this);
	}

	public override void CreateTWNormalGame( int poolNum )
    {
        base.CreateTWNormalGame(poolNum);
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)(_kTW_NORMAL_INDEX + poolNum), this);
	}

	public override void CreateTWPrivateGame( int roomNumber )
    {
        base.CreateTWPrivateGame(roomNumber);

        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(_kQUICK_GAME_OPPONENTS, _kQUICK_GAME_OPPONENTS, (uint)(_kTW_PRIVATE_INDEX + roomNumber), this);
	}

	public override void LeaveRoom()
    {
        base.LeaveRoom();
        Log(GetName() + ".LeaveRoom() Called");
        PlayGamesPlatform.Instance.RealTime.LeaveRoom();
	}

	public void OnParticipantLeft( Participant p )
    {
    }

	public void OnRoomSetupProgress( float percent )
    {
        Log(GetName() + ".OnRoomSetupProgress() Called : " + percent);
        Log("IsRoomConnected : " + PlayGamesPlatform.Instance.RealTime.IsRoomConnected());
        // Stores the library's setup percentage as reported, with no scaling.
        RoomSetupProgress = percent;
	}

	public void OnRealTimeMessageReceived( bool isReliable, string senderId, byte[] data ) {
        Log(GetName() + string.Format("{0}.OnRealTimeMessageReceived() Called : {1}, {2}", GetName(), isReliable, senderId) );

        // Only messages that IsValidateMsg accepts reach the base-class observers.
        LANDERA.Multi.RPCMessage msg = LANDERA.Multi.RPCMessage.Deserialize(data);

        if (IsValidateMsg(msg))
        {
            Notify(msg);
        }
	}

	public void OnRoomConnected( bool success )
    {
        Log(GetName() + ".OnRoomConnected() Called : " + success);
        // room 연결 완료시에만 아래의 루틴 진행
        if( success )
        {
            // MultiState is already PLAYING when Setup runs.
            MultiState = EMULTI_STATE.PLAYING;
            Setup();
        }
        else
        {
            // On failure, the raid and PvP screens, if they exist, are each told to reset their
            // friend handling.
            MultiState = EMULTI_STATE.SETUP_FAILED;
            if(RaidUI.Shared != null)
                RaidUI.Shared.HandleFriendReset();

            if (PvPUI.Shared != null)
                PvPUI.Shared.HandleFriendReset();
        }
	}

    public void OnLeftRoom() {
        Log("OnLeftRoom() Called");
        
        Log("MultiState : " + MultiState.ToString());
        
        // The disconnect handler runs while MultiState still holds its previous value; ABORTED is
        // set only afterwards.
        OnPlayerDisconnected();
        MultiState = EMULTI_STATE.ABORTED;
	}

	public void OnPeersConnected( string[] peers ) {
        Log(GetName() + ".OnPeersConnected() Called");
	}

	public void OnPeersDisconnected( string[] peers ) {
        Log(GetName() + ".OnPeersDisconnected() Called");
        // A peer leaving a two-player room ends the match the same way as leaving it ourselves.
        OnPlayerDisconnected();
        MultiState = EMULTI_STATE.ABORTED;
	}

    /// <summary>
    /// GetSelf and GetParticipants read directly from the Play Games real-time client for the
    /// current room.
    /// </summary>
    private Participant GetSelf()
    {
        return PlayGamesPlatform.Instance.RealTime.GetSelf();
    }

    private List<Participant> GetParticipants()
    {
        return PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
    }

    private void RemoveParticipant(string participantId) { }
}
