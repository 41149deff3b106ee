/*
 * Holds only string constants for remote call names, with no state or methods. Each value is its
 * constant's name without the leading k, in mixed case, made of a prefix (RPC_, PVP_ or TW_) and
 * an action. Because they are const, code referencing them compiles the literal values in.
 */
using UnityEngine;

public class RPCMethodInfo{
	/// <summary>
	/// Seven RPC_ names for the session flow, from nickname exchange and readiness through start,
	/// data sync and finish.
	/// </summary>
	public const string kRPC_EXCHANGE_NICKNAME = "RPC_Exchange_Nickname";
    public const string kRPC_REQUEST_NICKNAME = "RPC_Request_Nickname";
	public const string kRPC_SET_READY = "RPC_Set_Ready";
	public const string kRPC_SET_PULLED = "RPC_Set_Pulled";
	public const string kRPC_START = "RPC_Start";
	public const string kRPC_DATA_SYNC = "RPC_Data_Sync";
	public const string kRPC_GAME_FINISH = "RPC_Game_Finish";
	
	
	/// <summary>
	/// Six PVP_ names parallel the first RPC_ group, with no finish entry.
	/// </summary>
	public const string kPVP_EXCHANGE_NICKNAME = "PVP_Exchange_Nickname";
	public const string kPVP_REQUEST_NICKNAME = "PVP_Request_Nickname";
	public const string kPVP_SET_READY = "PVP_Set_Ready";
	public const string kPVP_SET_PULLED = "PVP_Set_Pulled";
	public const string kPVP_START = "PVP_Start";
	public const string kPVP_DATA_SYNC = "PVP_Data_Sync";
	
	/// <summary>
	/// RPC_ names for in-battle actions and an opponent leaving.
	/// </summary>
	public const string kRPC_HANDLE_BATTLEEFFECT = "RPC_Handle_BattleEffect";
	public const string kRPC_SISTER_JUMP = "RPC_Sister_Jump";
	public const string kRPC_SISTER_CONFIRM = "RPC_Sister_Confirm";
	public const string kRPC_SISTER_FINISH = "RPC_Sister_Finish";
	public const string kRPC_BLOCK_TAP = "RPC_Block_Tap";
	public const string kRPC_SP_ACTIVATE = "RPC_SP_Activate";
	public const string kRPC_LEAVE_OPPONENT = "RPC_Leave_Opponent";
	
	/// <summary>
	/// TW_ names cover the same flow plus guardian and party events; readiness is TW_Ready rather
	/// than a Set_Ready form.
	/// </summary>
	public const string kTW_EXCHANGE_NICKNAME = "TW_Exchange_Nickname";
    public const string kTW_REQUEST_NICKNAME = "TW_Request_Nickname";
    public const string kTW_READY = "TW_Ready";
    public const string kTW_SET_PULLED = "TW_Set_Pulled";
    public const string kTW_START = "TW_Start";
    public const string kTW_HANDLE_BATTLEEFFECT = "TW_Handle_BattleEffect";
    public const string kTW_SYNC = "TW_Sync";
    public const string kTW_BLOCK_TAP = "TW_Block_Tap";
    public const string kTW_SP_ACTIVATE = "TW_SP_Activate";
    public const string kTW_GUARDIAN_CHARGE = "TW_Guardian_Charge";
    public const string kTW_GUARDIAN_UPGRADE = "TW_Guardian_Upgrade";
    public const string kTW_PARTY_ELIMINATED = "TW_Party_Eliminated";
    public const string kTW_PARTY_START = "TW_Party_Start";
}
