using UnityEngine;
using LANDERA.Multi;

#pragma warning disable 162

namespace LANDERA.Multi
{
/*
// MultiManager(Editor Specific)
// Temporary Class for MCDFMultiManager 
*/
public class EditorMultiManager : MultiInterface
{
	public EditorMultiManager() {}


	/// <summary>
	/// Nothing goes over the network here, so no reply arrives and Notify is never triggered from
	/// this path.
	/// </summary>
	public override void SendRPC (RPCMessage msg, bool reliable = false)
	{
		if (Config.ShouldLogNet)
			Debug.Log(GetName() + ".SendRPC() Called = " + msg.ToString());
	}

	
	public override void CreateRandomGame(int stage = 0)
	{
		base.CreateRandomGame(stage);
	}

	
	public override void CreatePrivateGame(int roomNumber, int stageNum)
	{
		base.CreatePrivateGame (roomNumber, stageNum);
	}

	
	public override void RestartPrivateGame()
	{
		base.RestartPrivateGame ();
	}
	
	
	public override void CreatePvPGame()
	{
		base.CreatePvPGame();
	}
	
	
	public override void CreatePrivatePvPGame(int roomNumber)
	{
		base.CreatePrivatePvPGame(roomNumber);
	}

	
	public override void CreateTWHonorGame(int poolNum)
	{
		base.CreateTWHonorGame(poolNum);
	}
	
	
	public override void CreateTWNormalGame(int poolNum)
	{
		base.CreateTWNormalGame(poolNum);
	}

	
	public override void LeaveRoom ()
	{
		base.LeaveRoom ();
	}
}
}
