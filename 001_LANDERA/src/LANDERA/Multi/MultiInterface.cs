/*
 * Abstract Unity component that is the base for a match network manager. Each Create method
 * records a game type and resets the MultiData, and subclasses supply SendRPC. New puts the
 * component on a fresh GameObject, which Awake keeps across scene loads. Incoming messages are
 * checked with IsValidateMsg and passed by Notify to handler methods looked up by name. Setup
 * reacts to a found room according to the game type, and OnPlayerDisconnected settles the current
 * match when the opponent drops.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using LANDERA.Multi;


/*
	1> MultiInterface에 대한 참조는 MultiManager 전용의 Static 변수를 통해만 이루어진다.
		Instance변수가 아니라 _interface라는 Static변수로 조작함
*/

namespace LANDERA.Multi
{
public abstract class MultiInterface : MonoBehaviour
{
	// 인덱스 재정의
	// 읽기만 가능한 상수. 변경불가
	protected const int _kRAID_INDEX = 				0;
	protected const int _kPVP_INDEX =		1000000000;
	protected const int _kTW_HONOR_INDEX =	1001000000;
	protected const int _kTW_NORMAL_INDEX =	1002000000;
	protected const int _kTW_PRIVATE_INDEX = 1003000000;


	/// <summary>
	/// Set by the Create methods and read by Setup to choose which lobby UI to drive.
	/// </summary>
	public EMULTI_GAMETYPE	GameType;
	public EMULTI_STATE MultiState;
    public float RoomSetupProgress { get; protected set; }

	// MultiData-event fields
	private MultiData _multiData = new MultiData();
	
	public MultiData MultiData { get { return _multiData; } }

	// MultiManager Interface fields
	protected RPCEventHandler	_handler = new RPCEventHandler();
	
	/// <summary>
	/// Only CreatePrivateGame stores these here; the other Create methods leave them unchanged, and
	/// RestartPrivateGame reuses them.
	/// </summary>
	protected int				_currRoomNum;
	protected int				_currStageNum;

	private static NetCommunicator.ResponseDelegate exn;

	public abstract void SendRPC(RPCMessage msg, bool reliable = false);

	protected MultiInterface() {}

	/// <summary>
	/// A new GameObject holds the component, so Awake runs on it and renames the object after the
	/// concrete type.
	/// </summary>
	public static MultiInterface New<T>() where T : MultiInterface
	{
		if (typeof(T) == typeof(MultiInterface))
			throw new NotSupportedException("Please specify a type derived from MultiInterface");

		GameObject obj = new GameObject();
		T multiManager = obj.AddComponent<T>();

		return multiManager as MultiInterface;
	}

	/// <summary>
	/// Every Create method sets GameType and then calls MultiData.Init, so damage, heal and ready,
	/// pulled or finished flags from an earlier match never carry into a new one.
	/// </summary>
	public virtual void CreateRandomGame(int stage = 0)
	{
		GameType = EMULTI_GAMETYPE.RAID_PUBLIC;
		MultiData.Init();
	}

	public virtual void CreatePrivateGame(int roomNumber, int stageNum)
	{
		_currRoomNum = roomNumber;
		_currStageNum = stageNum;
		GameType = EMULTI_GAMETYPE.RAID_PRIVATE;
		MultiData.Init();
	}

	public virtual void RestartPrivateGame()
	{
		GameType = EMULTI_GAMETYPE.RAID_PRIVATE;
		MultiData.Init();
	}

	public virtual void CreatePvPGame()
	{
		GameType = EMULTI_GAMETYPE.PVP_PUBLIC;
		MultiData.Init();
	}

	public virtual void CreatePrivatePvPGame(int roomNumber)
	{
		GameType = EMULTI_GAMETYPE.PVP_PRIVATE;
        MultiData.Init();
    }

	public virtual void CreateTWHonorGame(int poolNum)
	{
		GameType = EMULTI_GAMETYPE.TW_HONOR;
		MultiData.Init();
	}

	public virtual void CreateTWNormalGame(int poolNum)
	{
		GameType = EMULTI_GAMETYPE.TW_NORMAL;
		MultiData.Init();
	}

	public virtual void CreateTWPrivateGame(int roomNumber)
	{
		GameType = EMULTI_GAMETYPE.TW_PRIVATE;
		MultiData.Init();
	}

	public virtual void LeaveRoom() {}

	// 상속 클래스가 하나라도 Awake를 오버라이드 하면 base.Awake()가 호출이 안된다.
	// -> Awake 상속
	protected virtual void Awake()
	{
		DontDestroyOnLoad(gameObject);
		name = GetName();
	}

	/// <summary>
	/// After destruction the MultiData property returns null, so anything that reads
	/// MultiManager.Datas afterwards gets null.
	/// </summary>
	protected virtual void OnDestroy() 
	{
		_multiData = null;
		_handler = null;
	}

	protected string GetName()
	{
		return GetType().ToString();
	}
	
	/// <summary>
	/// The message's MethodName is resolved to a MethodInfo and invoked on _handler with msg.Args
	/// as the arguments. An unknown name is logged and dropped.
	/// </summary>
	protected void Notify(RPCMessage msg)
	{
		MethodInfo methodInfo = RPCMethodDefinition.Inst.GetMethodInfo(msg.MethodName);
		
		if (methodInfo == null)
		{
			Log(string.Format("[MethodInfo not found :{0}]", msg.MethodName));
			return;
		}
		
		// An exception thrown by the handler, or by a wrong argument count or type, is caught and
		// printed only when network logging is on, so one bad message never stops processing.
		try { methodInfo.Invoke(_handler, msg.Args); }
		catch(Exception e) 
		{
			if (Config.ShouldLogNet)
				Console.WriteLine(e.ToString());
		}
	}

	/// <summary>
	/// Only an empty or null method name is rejected; whether the name exists is checked later in
	/// Notify.
	/// </summary>
	protected bool IsValidateMsg(RPCMessage msg)
	{
		if (string.IsNullOrEmpty(msg.MethodName))
		{
			Log("[MethodName is null or empty]");
			return false;
		}
		return true;
	}

    /// <summary>
    /// For raid and PvP the lobby phase is set to Found and a nickname exchange RPC, carrying the
    /// local ready flag, is scheduled through MuInterval.SetUnique. The callback checks that the UI
    /// still exists when it runs.
    /// </summary>
    protected void Setup()
    {
        if (
			GameType == EMULTI_GAMETYPE.RAID_PRIVATE ||
			GameType == EMULTI_GAMETYPE.RAID_PUBLIC)
        {
            MuInterval.SetUnique((int runcount) =>
            {
                if (RaidUI.Shared != null)
                {
                    RaidUI.Shared.CurrentPhase = RaidUI.WaitingPhase.Found;
                    SendRPC(RPCMessage.Build("RPC_Exchange_Nickname", PlayerInfo.Shared.NickName, RaidUI.Shared.myReady));
                }
            }, 0.5f, 1);
        }
		else if (
			GameType == EMULTI_GAMETYPE.PVP_PUBLIC ||		GameType == EMULTI_GAMETYPE.PVP_PRIVATE)
		{
			MuInterval.SetUnique((int runcount) =>
			{
				if (PvPUI.Shared != null)
				{
					PvPUI.Shared.CurrentPhase = PvPUI.WaitingPhase.Found;
					SendRPC(RPCMessage.Build("PVP_Exchange_Nickname", PlayerInfo.Shared.NickName, PvPUI.Shared.myReady));
				}
			}, 0.5f, 1);
		}
		else if (GameType == EMULTI_GAMETYPE.TW_HONOR || 
			GameType == EMULTI_GAMETYPE.TW_NORMAL || 
			GameType == EMULTI_GAMETYPE.TW_PRIVATE)
		{
			// Team war only moves the lobby to its nickname-exchange state; no RPC is sent from
			// here.
			if (TWLobbyUIManager.Shared != null)
			{
				TWLobbyUIManager.Shared.CurrentMatchState = TWLobbyUIManager.MatchState.ExchangingNickname;
			}
		}
    }

	/// <summary>
	/// Does nothing once the match is FINISHED. Otherwise the first branch that matches the current
	/// scene or open UI is handled: raid, PvP or team war battle, then raid, PvP or team war lobby.
	/// If none matches, the opponent is only marked as pulled.
	/// </summary>
	protected void OnPlayerDisconnected()
	{
		if ( MultiState != EMULTI_STATE.FINISHED )
		{
			// 상대 종료했어도 종료상태로 두고 동기화를 피함, 내 데이터만 동기화
			MultiManager.Datas.isAnotherFinished = true;

			//----------------------------------------------------------------------
			// 레이드
			//----------------------------------------------------------------------
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID &&
				RaidFlowManager.isExistShared())
			{
				// 결과 씬부터는 따로 처리
				if (!MultiManager.Datas.isMyFinished && 
					RaidFlowManager.Shared.resultReadyScene != null &&
					RaidFlowManager.Shared.resultReadyScene.CurrentSendResultState == BattleResultReadyScene.SendResultState.SENDING)
				{
					MultiManager.Datas.isMyFinished = true;

					// Keys are added to a clone so the shared player-id parameter table is left
					// unchanged.
					Hashtable request = NetHelper.PlayerIdParam.Clone() as Hashtable;
					request.Add("partner_name", RaidData.Get().nickname);
					request.Add("clear", !BattleResultReadyScene.isFailed);
					request.Add("token", NetHelper.BattleToken);
					// HandleRaidResponse runs on success and on failure alike, so the result scene
					// always moves on; the battle token is cleared only on success.
					NetCommunicator.NewRequest("raiddone", request, "raiddone", null, delegate(NetCommunicator.Response res)
					{
						if (res.IsSucceed)
						{
							NetHelper.ClearBattleToken();
							
							RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
						}
						else
						{
							RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
						}
					}).Call(true);

					
					// After the result is sent, the local tracked player data is refreshed for all
					// of these categories.
					PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[] {
						PlayerTrackingType.GET_HERO,
						PlayerTrackingType.GET_WEAPON,
						PlayerTrackingType.GET_RING,
						PlayerTrackingType.GODDESS_USE,
						PlayerTrackingType.GROWTH_HERO,
						PlayerTrackingType.HERO_GRADE_UP,
						PlayerTrackingType.HUNT,
						PlayerTrackingType.QUEST,
						PlayerTrackingType.STAGE_CLEAR,
						PlayerTrackingType.USE_SKILL,
						PlayerTrackingType.USER_ATTAINMENT,
						PlayerTrackingType.WEEKLY_RANK
					} );
				}
				else
				if (RaidFlowManager.Shared.resultReadyScene != null)
				{
					// If the result was not being sent, the scene still gets HandleRaidResponse so
					// it stops waiting for the partner.
					RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
				}

				// The dropped opponent counts as pulled. When both sides are pulled, the stage
				// moves to the transition, which would otherwise wait for a message that will
				// never come.
				if (!MultiData.isAnotherPulled)
				{
					MultiData.isAnotherPulled = true;
					
					if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
					{
						RaidFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
					}
				}
			}
			//----------------------------------------------------------------------
			// PvP
			//----------------------------------------------------------------------
			else 
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP &&
			         RPvPFlowManager.isExistShared())
			{
				if (RPvPWorldManager.Shared != null && RPvPFlowManager.Shared.resultReadyScene != null)
				{
					RPvPFlowManager.Shared.resultReadyScene.HandleRaidResponse();
				}
				
				
				
				if (!MultiData.isAnotherPulled)
				{
					MultiData.isAnotherPulled = true;		// 끊긴 상대방은 성배를 끝낸것으로 처리
					
					if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
					{
						RPvPFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
					}

				}
				
			}
			//----------------------------------------------------------------------
			// TW
			//----------------------------------------------------------------------
			else 
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW &&
				TWFlowManager.isExistShared())
			{
				if (!MultiData.isAnotherPulled)
				{
					MultiData.isAnotherPulled = true;		// 끊긴 상대방은 성배를 끝낸것으로 처리
					
					if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
					{
						TWFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
					}
					
				}
			}
			//----------------------------------------------------------------------
			// UI
			//----------------------------------------------------------------------
			// 이밖의 경우는 UI에서 알맞게 처리
			else
			if (RaidUI.Shared != null)
			{
				// Outside battle scenes, the open lobby UI resets its partner state.
				RaidUI.Shared.HandleFriendReset();
			}
			//----------------------------------------------------------------------
			// UI
			//----------------------------------------------------------------------
			// 이밖의 경우는 UI에서 알맞게 처리
			else
			if (PvPUI.Shared != null)
			{
				PvPUI.Shared.HandleFriendReset();
			}
			else if (TWLobbyUIManager.Shared != null)
			{
				TWLobbyUIManager.Shared.CurrentMatchState = TWLobbyUIManager.MatchState.Lobby;
			}
			else
			{
				// With no battle scene and no lobby UI open, only the flag is set so later checks
				// do not wait on the opponent.
				MultiData.isAnotherPulled = true;
			}
		}
	}

	/// <summary>
	/// Output goes through Unity's Debug.Log and only when Config.ShouldLogNet is true.
	/// </summary>
	protected void Log(string msg)
	{
		if (Config.ShouldLogNet)
			Debug.Log(msg);
	}
}
}
