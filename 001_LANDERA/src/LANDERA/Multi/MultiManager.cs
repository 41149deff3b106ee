/*
 * Static front for multiplayer calls. Each property and method forwards to a single MultiInterface
 * instance held in a static field. The instance is created on first access as an MCDFMultiManager,
 * so callers never construct or find the component themselves.
 */
using UnityEngine;
using LANDERA.Multi;

/*
 * 1> MultiManager는 MultiInterface와 MultiData객체를 참조한다.
 * 2> MultiInterface는 각각의 LANDERA MultiManager 컴포넌트에서 상속받아 인스턴스를 생성한다.
*/

namespace LANDERA.Multi
{
public class MultiManager
{
	static MultiInterface _interface;

	/// <summary>
	/// Unity's overloaded null check also treats a destroyed component as null. A manager destroyed
	/// earlier is therefore replaced by a fresh one, with reset data, on the next access.
	/// </summary>
	static MultiInterface Interface
	{
		get 
		{
			if (_interface == null)
				_interface = MultiInterface.New<MCDFMultiManager>();
			return _interface;
		}
	}

	public static EMULTI_GAMETYPE GameType 			{ get { return Interface.GameType; } }
	/// <summary>
	/// This is the live MultiData of the interface, not a copy, so writes through it change the
	/// match state directly.
	/// </summary>
	public static MultiData		Datas				{ get { return Interface.MultiData; } }
    public static float RoomSetupProgress { get { return Interface.RoomSetupProgress; } }
	public static EMULTI_STATE	MultiState			{ get { return Interface.MultiState; } }


	public static void SendRPC(RPCMessage msg, bool reliable = false)	{ Interface.SendRPC(msg, reliable); }

	// MultiManager calls(read most methods)
	public static void CreateRandomGame(int stage = 0)				{ Interface.CreateRandomGame(stage); }
	public static void CreatePrivateGame(int roomNumber, int stageNum)	{ Interface.CreatePrivateGame (roomNumber, stageNum); }
	public static void RestartPrivateGame()							{ Interface.RestartPrivateGame (); }
	public static void CreatePvPGame()								{ Interface.CreatePvPGame(); }
	public static void CreatePrivatePvPGame(int roomNumber)			{ Interface.CreatePrivatePvPGame(roomNumber); }
	public static void CreateTWHonorGame(int poolNum)				{ Interface.CreateTWHonorGame(poolNum); }
	public static void CreateTWNormalGame(int poolNum)				{ Interface.CreateTWNormalGame(poolNum); }
	public static void CreateTWPrivateGame(int roomNumber)			{ Interface.CreateTWPrivateGame(roomNumber); }

	public static void LeaveRoom ()									{ Interface.LeaveRoom (); }
}
}
