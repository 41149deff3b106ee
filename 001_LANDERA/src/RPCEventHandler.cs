/*
 * Receives the calls a peer sends through RPCMessage and applies them to local match state for the
 * RPC_ (raid), PVP_ and TW_ modes. Only names registered in RPCMethodDefinition resolve to these
 * methods. The arguments rebuilt by RPCMessage.Parse must match each parameter list in count and
 * type, so a sender's Build call and the handler's signature have to change together. Each mode's
 * handshake runs in a fixed order: request nickname, exchange nickname (which fetches the
 * partner's info from the server), ready, pulled on both sides, then start. Shared match state
 * lives in MultiManager.Datas, with "another" fields for the peer and "my" fields for the local
 * player.
 */
using LANDERA.Multi;
using System.Collections;
using System.Reflection;
using UnityEngine;

// 현재는 시스템 레벨(최상위레벨)에서 직접 호출하지만
// 어느정도 타이틀, 로비로부터 독립하기 위해서 RPCMethod 클래스를 만듦.
public class RPCEventHandler
{
    public RPCEventHandler() { }

    /// <summary>
    /// Handles the peer's nickname: it asks the server for the partner's raid info, then stores
    /// that info with the nickname. isReady carries the peer's ready flag, and RPC_Request_Nickname
    /// always sends it.
    /// </summary>
    public void RPC_Exchange_Nickname(string nickname, bool isReady = false)
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("nickname", nickname);

        NetCommunicator.ResponseDelegate onResponse = new NetCommunicator.ResponseDelegate((res) =>
        {
            if (res.IsSucceed)
            {
                RaidData.Parse(res.JsonHash);
                RaidData.Get().nickname = nickname;

                // Both peers run this with the names swapped, so they get opposite values. Me
                // "Alice", peer "Bob": "Alice".CompareTo("Bob") < 0 gives 0 here, and Bob's side
                // gets 1. Equal nicknames give both sides 1.
                if (PlayerInfo.Shared.NickName.CompareTo(nickname) < 0)
                {
                    RaidSceneController.uniqueNum = 0;
                }
                else
                {
                    RaidSceneController.uniqueNum = 1;
                }

                if (RaidUI.Shared != null)
                {
                    RaidUI.Shared.HandleFoundFriend();
                }

                // Replays the peer's ready state if the peer was already ready before the
                // exchange.
                if (isReady && RaidUI.Shared != null)
                {
                    RaidUI.Shared.HandleFriendReady();
                }

            }
        });

        var request = NetCommunicator.NewRequest("get_raidinfo", hashtable, "GetRaidInfo", null, onResponse);
        request.Call(true);
    }

    /// <summary>
    /// Sends my nickname and ready flag so the peer runs RPC_Exchange_Nickname; does nothing when
    /// the raid UI is absent.
    /// </summary>
    public void RPC_Request_Nickname()
    {
        if (RaidUI.Shared == null)
        {
            return;
        }
        MultiManager.SendRPC(RPCMessage.Build("RPC_Exchange_Nickname", new object[] { PlayerInfo.Shared.NickName, RaidUI.Shared.myReady }), true);
    }

    public void RPC_Set_Ready()
    {
        if (RaidUI.Shared != null)
        {
            RaidUI.Shared.HandleFriendReady();
        }
    }

    /// <summary>
    /// Marks the peer as pulled. Only a side that has already pulled finds both flags set, so it
    /// sends RPC_Start and begins the transition. e.g. A pulls first and tells B, and B only
    /// records it; later B pulls and tells A, so A starts both sides.
    /// </summary>
    public void RPC_Set_Pulled()
    {
        MultiManager.Datas.isAnotherPulled = true;

        if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
        {
            MultiManager.SendRPC(RPCMessage.Build("RPC_Start", new object[] { }), true);
            RaidFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
        }
    }

    public void RPC_Start()
    {
        RaidFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
    }

    /// <summary>
    /// The peer reports the raid's end. isFailed false kills every live foe and true kills every
    /// live ally, so both screens finish the same way.
    /// </summary>
    public void RPC_Data_Sync(float damage, float heal, bool isFailed)
    {
        if (isFailed == false)
        {
            foreach (BattleUnit unit in BattleWorldManager.Shared.GetAllAliveUnits())
            { // 살아있는 적 유닛을 모두 죽임.
                if (unit.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
                {
                    unit.ForceKill();
                }
            }
        }
        else
        {
            foreach (BattleUnit unit in BattleWorldManager.Shared.GetAllAliveUnits())
            { // 살아있는 아군 유닛을 모두 죽임.
                if (unit.ArmySide == BattleWorldManager.Shared.PlayerSide)
                {
                    unit.ForceKill();
                }
            }
        }

        // Keeps the larger value instead of adding, so a repeated or late sync is never counted
        // twice.
        if (MultiManager.Datas.anotherDealAmount < damage)
        {
            MultiManager.Datas.anotherDealAmount = damage;
        }
        if (MultiManager.Datas.anotherHealAmount < heal)
        {
            MultiManager.Datas.anotherHealAmount = heal;
        }

        // raiddone이 혹시 두번 호출될 가능성?
        if (MultiManager.Datas.isMyFinished == false)
        {
            // isMyFinished makes raiddone go to the server once per match, even if several syncs
            // arrive.
            MultiManager.Datas.isMyFinished = true;

            Hashtable raiddoneParam = NetHelper.PlayerIdParam.Clone() as Hashtable;
            raiddoneParam.Add("partner_name", RaidData.Get().nickname);
            // Uses the local result scene's failure flag when the battle flow is set up, otherwise
            // the peer's reported isFailed.
            raiddoneParam.Add("clear", BattleFlowManager.Shared.IsSetted ? !BattleResultReadyScene.isFailed : !isFailed);
            raiddoneParam.Add("token", NetHelper.BattleToken);

            NetCommunicator.NewRequest("raiddone", raiddoneParam, "raiddone", null, new NetCommunicator.ResponseDelegate((res) =>
            {
                if (res.IsSucceed == true)
                {
                    // The battle token is cleared only on success.
                    NetHelper.ClearBattleToken();

                    Hashtable raiddone = res.JsonHash["raiddone"] as Hashtable;

                    // Forwards my server result to the peer as JSON only while still playing, so
                    // the peer can read my chest in RPC_Game_Finish.
                    if (MultiManager.MultiState == EMULTI_STATE.PLAYING)
                    {
                        string raidDoneResultToJson = string.Empty;

                        raidDoneResultToJson = Procurios.Public.JSON.JsonEncode(raiddone, false);

                        // 상대 정보 준비해주기.
                        MultiManager.SendRPC(RPCMessage.Build("RPC_Game_Finish", new object[] { raidDoneResultToJson }), true);
                    }

                    // The result scene is told on both success and failure, so it can move on
                    // either way.
                    if (RaidFlowManager.Shared.resultReadyScene != null)
                    {
                        RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
                    }
                }
                else
                {
                    if (RaidFlowManager.Shared.resultReadyScene != null)
                    {
                        RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
                    }
                }
            })).Call(true); // cmd lock 해제.

            // Runs right after the request is issued, without waiting for its response.
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
            {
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
            });
        }
    }

    /// <summary>
    /// The peer's raiddone result as JSON. A payload that is not an object skips the chest but
    /// still marks the peer as finished.
    /// </summary>
    public void RPC_Game_Finish(string res)
    {
        Hashtable friendChest = Procurios.Public.JSON.JsonDecode(res) as Hashtable;

        if (friendChest != null)
        {
            RaidResult.ParseFriendChest(friendChest);
        }

        MultiManager.Datas.isAnotherFinished = true;

        RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
    }

    /// <summary>
    /// The peer left, so this records the reason and switches the match state to disconnected.
    /// </summary>
    public void RPC_Leave_Opponent()
    {
        MatchInfo.Inst.Reason = MatchInfo.EDISCONNECT_REASON.LeaveOpponent;
        MatchInfo.Inst.State = MatchInfo.ESTATE.Disconnected;
    }

    /// <summary>
    /// Applies a hit the peer computed and splits the credit. In RAID, damage to a foe counts for
    /// the peer, capped at the target's HP before the hit (HP 30, damage 50 gives 30); on an ally,
    /// heal - myheal goes to me and myheal to the peer. In RPvP, heal counts for the peer and
    /// capped damage for me.
    /// </summary>
    public void RPC_Handle_BattleEffect(long targetUniqueID, float damage, float heal, float myheal, float hp)
    {
        BattleUnit targetUnit = BattleWorldManager.Shared.GetUnit(targetUniqueID);
        if (targetUnit == null)
        {
            return;
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
        {
            if (targetUnit.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
            {
                var amt = Mathf.Min(targetUnit.CurrentHp, damage);
                MultiManager.Datas.anotherDealAmount += amt;
            }
            else
            {
                MultiManager.Datas.myHealAmount += heal - myheal;
                MultiManager.Datas.anotherHealAmount += myheal;
            }
        }
        else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            MultiManager.Datas.anotherHealAmount += heal;
            float dmg = Mathf.Min(targetUnit.CurrentHp, damage);
            MultiManager.Datas.myDealAmount += dmg;
        }

        // Heal is applied before damage, both with the sender's hp; the caps above read CurrentHp
        // before either is applied.
        targetUnit.HandleHealRaid(heal, hp);
        targetUnit.HandleDamageRaid(damage, hp);
    }

    /// <summary>
    /// These sister calls are ignored once the battle reaches RESULT_READY.
    /// </summary>
    public void RPC_Sister_Jump()
    {
        if (BattleController.Shared.CurrentState == BattleController.State.RESULT_READY)
        {
            return;
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
        {
            // 레이드에선 동료의 피버 점프가 내 피버 점프를 유도함.
            RaidContext.Shared.HandleFriendSisterJump();
        }
        else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            RPvPContext.Shared.HandleEnemySisterJump();
        }
    }

    public void RPC_Sister_Confirm()
    {
        if (BattleController.Shared.CurrentState == BattleController.State.RESULT_READY)
        {
            return;
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
        {
            RaidContext.Shared.HandleFriendFeverActive();
        }
        else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            RPvPContext.Shared.HandleEnemyFeverActive();
        }
        else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
        {
            // Only Confirm is forwarded in TW mode; Jump and Finish do nothing there.
            TWContext.Shared.HandleEnemyFeverActive();
        }
    }

    public void RPC_Sister_Finish(bool isDown)
    {
        if (BattleController.Shared.CurrentState == BattleController.State.RESULT_READY)
        {
            return;
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
        {
            RaidContext.Shared.HandleFriendFeverFinished(isDown);
        }
        else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            RPvPContext.Shared.HandleEnemyFeverFinished(isDown);
        }
    }

    /// <summary>
    /// Replays the peer's skill tap on the unit with that ID, using the same buff adjustments as a
    /// local tap.
    /// </summary>
    public void RPC_Block_Tap(long uniqueID, int level)
    {
        BattleUnit action_unit = BattleWorldManager.Shared.GetUnit(uniqueID);

        if (action_unit != null && action_unit.IsAlive && action_unit != null && action_unit.IsAlive == true)
        {
            // 레벨 보정
            var changeBuffs = action_unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_POWER);
            // A CHANGE_POWER buff overrides the sent level and counts its uses; e.g. with
            // reset_count 3 the buff is removed on the third tap.
            if (changeBuffs.Count != 0)
            {
                ChangePowerBuff buff = changeBuffs[0] as ChangePowerBuff;
                level = buff.level;

                if (buff.reset_count == ++buff.count)
                {
                    action_unit.BuffManager.RemoveBuff(buff.uniqueID);
                }
            }

            // 사용횟수 보정
            ChangeBlockBuff cbbuff = null;
            var changeBlackBuffs = action_unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
            if (changeBlackBuffs.Count != 0)
            {
                cbbuff = changeBlackBuffs[0] as ChangeBlockBuff;

                // A limit_count of -1 is never decremented; any other value counts down once per
                // tap.
                if (cbbuff.limit_count != -1)
                {
                    cbbuff.limit_count--;
                }
            }

            // 스킬 실행
            action_unit.ActionManager.RunSkill(SkillInvokeType.AB_HERO_SKILL, level, false, false,
                (System.Object o) =>
                {
                    // Removes the CHANGE_BLOCK buff only after the skill finishes with the count
                    // at 0. The unit is looked up again because it may have died in the meantime.
                    if (cbbuff != null && cbbuff.limit_count == 0)
                    {
                        // 버프를 떼어냄.
                        action_unit = BattleWorldManager.Shared.GetUnit(uniqueID);
                        if (action_unit != null && action_unit.IsAlive == true)
                        {
                            action_unit.BuffManager.RemoveBuff(cbbuff.uniqueID);
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Activates SP number num on a live unit; missing or dead units are ignored.
    /// </summary>
    public void RPC_SP_Activate(long uniqueID, int num)
    {
        BattleUnit unit = BattleWorldManager.Shared.GetUnit(uniqueID);

        if (unit != null && unit.IsAlive == true)
        {
            unit.SpManager.ActivateSP(num);
        }
    }

    /// <summary>
    /// PvP counterpart of RPC_Exchange_Nickname: it fetches the partner's PvP info and sets
    /// RPvPSceneController.uniqueNum by the same comparison. A failed response leaves everything
    /// unchanged.
    /// </summary>
    public void PVP_Exchange_Nickname(string nickname, bool isReady = false)
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("nickname", nickname);

        var request = NetCommunicator.NewRequest("get_pvpinfo", hashtable, "GetPvPInfo", null,
            new NetCommunicator.ResponseDelegate(res =>
            {
                if (!res.IsSucceed)
                {
                    return;
                }

                RPvPData.Parse(res.JsonHash);
                RPvPData.Get().nickname = nickname;

                if (PlayerInfo.Shared.NickName.CompareTo(nickname) < 0)
                {
                    RPvPSceneController.uniqueNum = 0;
                }
                else
                {
                    RPvPSceneController.uniqueNum = 1;
                }

                if (PvPUI.Shared != null)
                {
                    PvPUI.Shared.HandleFoundFriend();
                }

                if (isReady && PvPUI.Shared != null)
                {
                    PvPUI.Shared.HandleFriendReady();
                }
            }));
        request.Call(true);
    }

    /// <summary>
    /// Sends my nickname and ready flag so the peer runs PVP_Exchange_Nickname.
    /// </summary>
    public void PVP_Request_Nickname()
    {
        if (PvPUI.Shared == null)
        {
            return;
        }

        MultiManager.SendRPC(RPCMessage.Build("PVP_Exchange_Nickname", new object[] { PlayerInfo.Shared.NickName, PvPUI.Shared.myReady }), true);
    }

    public void PVP_Set_Ready()
    {
        if (PvPUI.Shared != null)
        {
            PvPUI.Shared.HandleFriendReady();
        }
    }

    /// <summary>
    /// Same two-sided pulled handshake as RPC_Set_Pulled, ending in PVP_Start.
    /// </summary>
    public void PVP_Set_Pulled()
    {
        MultiManager.Datas.isAnotherPulled = true;

        if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
        {
            MultiManager.SendRPC(RPCMessage.Build("PVP_Start", new object[] { }), true);
            RPvPFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
        }
    }

    public void PVP_Start()
    {
        RPvPFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
    }

    /// <summary>
    /// Keeps only the largest peer totals; unlike RPC_Data_Sync, it kills no units and sends
    /// nothing to the server.
    /// </summary>
    public void PVP_Data_Sync(float damage, float heal)
    {
        if (MultiManager.Datas.anotherDealAmount < damage)
        {
            MultiManager.Datas.anotherDealAmount = damage;
        }

        if (MultiManager.Datas.anotherHealAmount < heal)
        {
            MultiManager.Datas.anotherHealAmount = heal;
        }
    }

    /// <summary>
    /// Acts only while the lobby is waiting for a nickname. Moving to GettingInfo at once turns a
    /// duplicate message into a no-op.
    /// </summary>
    public void TW_Exchange_Nickname(string nickname, string league, int rank, int rating)
    {
        if (TWLobbyUIManager.Shared != null && TWLobbyUIManager.Shared.CurrentMatchState == TWLobbyUIManager.MatchState.ExchangingNickname)
        {
            TWLobbyUIManager.Shared.CurrentMatchState = TWLobbyUIManager.MatchState.GettingInfo;

            if (PlayerInfo.Shared.NickName.CompareTo(nickname) < 0)
            {
                TWSceneController.uniqueNum = 0;
            }
            else
            {
                TWSceneController.uniqueNum = 1;
            }

            var hashtable = new Hashtable();
            hashtable.Add("nickname", nickname);

            NetCommunicator.NewRequest("get_3waveinfo", hashtable, "get_3waveinfo", null, (res) =>
            {
                if (res.IsSucceed)
                {
                    TWData.Parse(res.JsonHash);
                    TWData.Get().nickname = nickname;

                    // Enum.IsDefined is case-sensitive, so the league is upper-cased first; an
                    // unknown name falls back to BRONZE.
                    league = league.ToUpper();

                    if (System.Enum.IsDefined(typeof(ELEAGUE_TYPE), league))
                    {
                        TWData.Get().League = (ELEAGUE_TYPE)System.Enum.Parse(typeof(ELEAGUE_TYPE), league);
                    }
                    else
                    {
                        TWData.Get().League = ELEAGUE_TYPE.BRONZE;
                    }

                    TWData.Get().Rank = rank;
                    TWData.Get().Rating = rating;

                    // Advances to Readying only if nothing changed the state while the request was
                    // out; a failed response leaves it at GettingInfo.
                    if (TWLobbyUIManager.Shared != null && TWLobbyUIManager.Shared.CurrentMatchState == TWLobbyUIManager.MatchState.GettingInfo)
                    {
                        TWLobbyUIManager.Shared.CurrentMatchState = TWLobbyUIManager.MatchState.Readying;
                    }
                }
            }).Call(true);
        }
    }

    /// <summary>
    /// Sends nickname, league name, rank and rating in the order TW_Exchange_Nickname expects.
    /// </summary>
    public void TW_Request_Nickname()
    {
        if (TWLobbyUIManager.Shared != null)
        {
            MultiManager.SendRPC(RPCMessage.Build("TW_Exchange_Nickname", new object[] { PlayerInfo.Shared.NickName, PvPPlayerInfo.Shared.League.ToString(), PvPPlayerInfo.Shared.Rank, PvPResultData.GetLeagueRating() }), true);
        }
    }

    /// <summary>
    /// Records the peer's ready flag, then lets the lobby check whether both sides are ready.
    /// </summary>
    public void TW_Ready()
    {
        if (TWLobbyUIManager.Shared != null)
        {
            MultiManager.Datas.isAnotherReadyed = true;
            TWLobbyUIManager.Shared.CheckReady();
        }
    }

    /// <summary>
    /// Same pulled handshake, ending in TW_Start.
    /// </summary>
    public void TW_Set_Pulled()
    {
        MultiManager.Datas.isAnotherPulled = true;

        if (MultiManager.Datas.isMyPulled && MultiManager.Datas.isAnotherPulled)
        {
            MultiManager.SendRPC(RPCMessage.Build("TW_Start", new object[] { }), true);
            TWFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
        }
    }

    public void TW_Start()
    {
        TWFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.TRANSITION_SHOWING;
    }

    /// <summary>
    /// In TW only the sent hp is applied; damage and heal go unused.
    /// </summary>
    public void TW_Handle_BattleEffect(long targetUniqueID, float damage, float heal, float hp)
    {
        BattleUnit targetUnit = BattleWorldManager.Shared.GetUnit(targetUniqueID);

        if (targetUnit == null || !targetUnit.IsAlive)
        {
            return;
        }

        // 3wave의 경우 damage, heal은 실제 battleObject의 damage와 heal과는 다름.
        // 메시지의 효율을 높이기 위하여 후단에 처리 후 hp만 보내서 싱크만 맞춤.
        targetUnit.HandleHPSync(hp);
    }

    /// <summary>
    /// Applies the peer's periodic state. Every field only moves forward: guardian levels rise,
    /// enemies die and time advances, never the reverse.
    /// </summary>
    public void TW_Sync(int partyNumber, int spawnNumber, int level2, int level3, int level4, bool isAlive1, bool isAlive2, bool isAlive3, float time)
    {
        // spawnNumber 0 kills the enemy guardian. A value below the local count replaces the enemy
        // party with partyNumber, and a higher value changes nothing.
        if (spawnNumber != TWContext.Shared.enemySpawnNumber)
        {
            if (spawnNumber == 0)
            {
                if (TWContext.Shared.enemyGuardian != null && TWContext.Shared.enemyGuardian.IsAlive)
                {
                    TWContext.Shared.enemyGuardian.HandleHPSync(0);
                }
            }
            else if (spawnNumber < TWContext.Shared.enemySpawnNumber)
            {
                // 상대가 내 파티를 죽이지 못했음.
                TW_Party_Eliminated();
                TW_Party_Start(partyNumber);
            }
        }

        // Indices 2 to 4 are checked. e.g. peer level 3 against local 2 upgrades to 3, while a
        // lower peer level is ignored.
        if (level2 > TWContext.Shared.e_guardianUpgradeLevelList[2])
        {
            TWFlowManager.Shared.UpgradeEnemyGuardian(2, level2);
        }
        if (level3 > TWContext.Shared.e_guardianUpgradeLevelList[3])
        {
            TWFlowManager.Shared.UpgradeEnemyGuardian(3, level3);
        }
        if (level4 > TWContext.Shared.e_guardianUpgradeLevelList[4])
        {
            TWFlowManager.Shared.UpgradeEnemyGuardian(4, level4);
        }

        // Expects GetEnemies to hold at least three units.
        if (!isAlive1 && TWContext.Shared.GetEnemies()[0].IsAlive)
        {
            TWContext.Shared.GetEnemies()[0].HandleHPSync(0);
        }
        if (!isAlive2 && TWContext.Shared.GetEnemies()[1].IsAlive)
        {
            TWContext.Shared.GetEnemies()[1].HandleHPSync(0);
        }
        if (!isAlive3 && TWContext.Shared.GetEnemies()[2].IsAlive)
        {
            TWContext.Shared.GetEnemies()[2].HandleHPSync(0);
        }

        // Elapsed time only moves forward, to the peer's value.
        if (time > TWTopTimeUIManager.Shared.GetElapsedTime())
        {
            TWTopTimeUIManager.Shared.SetElapsedTime(time);
        }
    }

    /// <summary>
    /// Same tap handling as RPC_Block_Tap, for TW mode.
    /// </summary>
    public void TW_Block_Tap(long uniqueID, int level)
    {
        BattleUnit action_unit = BattleWorldManager.Shared.GetUnit(uniqueID);

        if (action_unit != null && action_unit.IsAlive && action_unit != null && action_unit.IsAlive == true)
        {
            // 레벨 보정
            var changeBuffs = action_unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_POWER);
            if (changeBuffs.Count != 0)
            {
                ChangePowerBuff buff = changeBuffs[0] as ChangePowerBuff;
                level = buff.level;

                if (buff.reset_count == ++buff.count)
                {
                    action_unit.BuffManager.RemoveBuff(buff.uniqueID);
                }
            }

            // 사용횟수 보정
            ChangeBlockBuff cbbuff = null;
            var changeBlackBuffs = action_unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
            if (changeBlackBuffs.Count != 0)
            {
                cbbuff = changeBlackBuffs[0] as ChangeBlockBuff;

                if (cbbuff.limit_count != -1)
                {
                    cbbuff.limit_count--;
                }
            }

            // 스킬 실행
            action_unit.ActionManager.RunSkill(SkillInvokeType.AB_HERO_SKILL, level, false, false,
                (System.Object o) =>
                {
                    if (cbbuff != null && cbbuff.limit_count == 0)
                    {
                        // 버프를 떼어냄.
                        action_unit = BattleWorldManager.Shared.GetUnit(uniqueID);
                        if (action_unit != null && action_unit.IsAlive == true)
                        {
                            action_unit.BuffManager.RemoveBuff(cbbuff.uniqueID);
                        }
                    }
                });
        }
    }

    public void TW_SP_Activate(long uniqueID, int num)
    {
        BattleUnit unit = BattleWorldManager.Shared.GetUnit(uniqueID);

        if (unit != null && unit.IsAlive == true)
        {
            unit.SpManager.ActivateSP(num);
        }
    }

    /// <summary>
    /// Applies the guardian setting's enemy addstate to the enemy guardian while it is alive;
    /// enemyGuardian must already be set.
    /// </summary>
    public void TW_Guardian_Charge()
    {
        if (TWContext.Shared.enemyGuardian.IsAlive)
        {
            PassiveSkillHandler.InvokeOtherAddstate(BattleSettingData.Shared.guardianSetting.rp_addkey_emeny, TWContext.Shared.enemyGuardian, null, 1, -1, false, 0, 0);
        }
    }

    /// <summary>
    /// Applies the peer's guardian upgrade without comparing levels, unlike TW_Sync.
    /// </summary>
    public void TW_Guardian_Upgrade(int index, int level)
    {
        TWFlowManager.Shared.UpgradeEnemyGuardian(index, level);
    }

    /// <summary>
    /// Also called by TW_Sync when the peer's spawn count falls below the local one.
    /// </summary>
    public void TW_Party_Eliminated()
    {
        TWFlowManager.Shared.ChangeEnemyParty();
    }

    public void TW_Party_Start(int partyNumber)
    {
        TWFlowManager.Shared.BuildNextEnemyParty(partyNumber);
    }
}
