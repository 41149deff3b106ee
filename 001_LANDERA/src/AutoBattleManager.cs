/*
 * Drives automatic block taps for one side of a battle. Once activated, it binds to an
 * ActionBlockManager and the three units that manager controls. AdvanceTime then waits out a delay
 * taken from the settings and lets AutoPlay choose one block group to tap. AutoPlay scans the
 * active groups in order, preferring gray groups, passive groups, full groups of lead-type units
 * and any group of other units. If none of these is chosen, it falls back to FindProperBlock,
 * which scores a lead unit's scattered groups by the gaps between them. Init must run before
 * AdvanceTime, because the selection reads _abManager and _units, and Init throws unless exactly
 * three non-null units are found.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class AutoBattleManager
{
    /// <summary>
    /// AdvanceTime checks this gate. It is set only through ToggleIsActive, On and Off, and it is
    /// cleared when unit validation fails.
    /// </summary>
    bool        _isActive  = false;
    
    ActionBlockManager _abManager   = null;
    BattleUnit[]       _units       = null;
    
    /// <summary>
    /// Seconds accumulated since the last successful tap; it is reset only when AutoPlay actually
    /// taps.
    /// </summary>
    float       _time      = 0;
    /// <summary>
    /// Delay before each automatic tap, read from BattleSettingData in Init.
    /// </summary>
    float       _tapTime   = 0;

    #region AUTO BATTLE CONST VARIABLE
    
    private enum EAUTO_TYPE
    {
        NONE        = -999,
        NO_LEAD     = 0,
        ONE_LEAD    = 1,
        TWO_LEAD    = 2,
        THREE_LEAD  = 3,
    }
    
    /// <summary>
    /// Holds the number of lead-type units. CheckAutoType sets it, the death handlers added in Init
    /// lower it, and it stays NONE until the first Init.
    /// </summary>
    EAUTO_TYPE  _autoType = EAUTO_TYPE.NONE;
    
    #endregion
    
    public AutoBattleManager()
    {
    }

    /// <summary>
    /// Maps the lead count to a limit: 5 for two lead units, 7 for three, and 0 otherwise.
    /// </summary>
    int GetForceTabLimit(EAUTO_TYPE type)
    {
        switch (type)
        {
            case EAUTO_TYPE.TWO_LEAD:   return 5;
            case EAUTO_TYPE.THREE_LEAD: return 7;
        }
        
        return 0;
    }
    
    /// <summary>
    /// Sums the block counts of every non-empty group; null or empty groups add nothing.
    /// </summary>
    int GetBlockCount(List<List<ActionBlock>> blockList)
    {
        int blockCount = 0;

        for(int idx = 0, cnt=blockList.Count; idx < cnt; ++idx)
        {
            if (IsValidBlock(blockList[idx]))
                blockCount += blockList[idx].Count;
        }
        
        return blockCount;
    }
   
    #region INTERFACE

    /// <summary>
    /// Init runs only on the off-to-on transition, so turning auto play off keeps the bound manager
    /// and units.
    /// </summary>
    public void ToggleIsActive(ActionBlockManager abm)
    {
        if (_isActive == false)
            Init(abm);

        _isActive = !_isActive;        
    }

    public void On(ActionBlockManager abm)
    {
        Init(abm);
        _isActive = true;
    }

    public void Off()
    {
        _isActive = false;
    }
    
    #endregion
    
    #region INTERNAL_METHODS
    
    /// <summary>
    /// A BotActionBlockManager uses the bot's shared own units, and any other manager uses the
    /// battle's heroes. CheckAutoType then validates them and may throw before any death handler is
    /// attached.
    /// </summary>
    public void Init(ActionBlockManager abm)
    {
        _abManager = abm;

        if (_abManager is BotActionBlockManager)
        {
            _units = BotActionBlockManager.Shared.ownUnits;
        }
        else
        {
            _units = BattleContext.Shared.GetHeroes();
        }
        
        CheckAutoType(_units);
        
        // 유닛이 사망하면 자동전투 가능한, Lead 유닛 개수가 줄어들어야한다.
        foreach(BattleUnit unit in _units)
        {
            // Each lead-type unit's death lowers _autoType by one, so with two lead units the
            // value drops from TWO_LEAD to ONE_LEAD.
            unit.OnBeganDead += (BattleUnit u) =>
            { 
                if (IsLeadTypeUnit(u) == true)                
                    _autoType--;
            };
        }

        _tapTime = BattleSettingData.Shared.Auto_delay;
    }

    /// <summary>
    /// Requires exactly three non-null units; otherwise it deactivates and throws. The lead count
    /// is then 0 to 3, so Enum.IsDefined accepts it and the cast lands on one of NO_LEAD through
    /// THREE_LEAD.
    /// </summary>
    void CheckAutoType(BattleUnit[] units)
    {
        if (units == null || units.Length != 3)
        {
            _isActive = false;
            throw new Exception("[AutoBattleManager.CheckAutoType] BattleUnitException. Invalid battle units.");
        }
      
        for(int idx = 0; idx < units.Length; ++idx)
        {
            if (units[idx] == null)
            {
                _isActive = false;
                throw new Exception("[AutoBattleManager.CheckAutoType] BattleUnitException. Battle unit is null");
            }
        }
            
        int leadCnt = 0;

        foreach (BattleUnit unit in units)
        {
            if (IsLeadTypeUnit(unit) == true)
                leadCnt++;
        }
        
        if (Enum.IsDefined(typeof(EAUTO_TYPE), leadCnt))
            _autoType = (EAUTO_TYPE)leadCnt;        
    }

    #endregion

    #region AUTO BATTLE
    
    public void AdvanceTime(float dt_sec)
    {
        // 자동전투 플래그 on && 전투 진행 중만 자동전투 가능        
        if (_isActive == false || BattleWorldManager.Shared.CurrentRunState != BattleWorldManager.RunState.RUNNING)
            return;

        _time += dt_sec;

        // Once the delay has passed, AutoPlay is retried on every later call until it taps. For
        // example, with a 1.5 s delay and nothing tappable at 1.5 s, the next frame tries again
        // without waiting another 1.5 s.
        if (_time >= _tapTime)            
            if (AutoPlay() == true)            
                _time = 0;
    }
    
    /// <summary>
    /// Picks at most one group and taps its first block. Per group, empty groups are skipped, and a
    /// gray group is chosen before any range check. Groups whose unit has no target in range are
    /// skipped next. After that, passive groups are chosen first, then lead groups of three or
    /// more, then any group of a non-lead unit. A lead group smaller than three is passed over but
    /// still sets isAvailable.
    /// </summary>
    bool AutoPlay()
    {
        List<List<ActionBlock>> activeBlockGroups = _abManager.GetActiveBlockGroups();
        List<ActionBlock> detectedBlock = null;

        bool isAvailable = false;
        
        for (int idx = 0, cnt=activeBlockGroups.Count; idx < cnt; ++idx)
        {
            List<ActionBlock> blockList = activeBlockGroups[idx];
            
            if (IsValidBlock(blockList) == false) continue;
            if (IsDeadBlock(blockList)) { detectedBlock = blockList; break; }
            if(IsAvailableRange(blockList) == false) continue;

            isAvailable = true;

            // 자동전투가 동작하는 전투 버전 일때는
            // 예외없이 우선적으로 패시브 스킬을 발동시킨다.
            if (IsPassiveBlock(blockList) == true)
            {
                detectedBlock = blockList;
                break;
            }
            
            // 리드 타입일때는
            // 최대 조합 블럭을 선택한다.
            // 카운트가 3, 최초 선택된 블럭 그룹.
            if (IsLeadType(blockList) == true)
            {
                if (IsMaxGroupingBlock(blockList) == true)
                {
                    detectedBlock = blockList;
                    break;
                }

                continue;
            }

            detectedBlock = blockList;
            break;
        }

        // The gap-based fallback runs only when no group was chosen directly and at least one
        // group's unit could reach a target.
        if (IsValidBlock(detectedBlock) == false && isAvailable == true)        
            detectedBlock = FindProperBlock(activeBlockGroups);        

        // 적절한 블록 그룹을 찾은 경우 제어권 이전
        if (IsValidBlock(detectedBlock) == true)
        {
            // Tapping the first block hands the group to the manager; returning true tells
            // AdvanceTime to restart the delay.
            _abManager.HandleBlockTap(detectedBlock[0]);
            return true;
        }
        else        
            return false;
        
    }

    // 리드 타입 유닛의 경우
    // 적절한 블록을 찾아 제어권을 이전할 수 있도록 한다.
    List<ActionBlock> FindProperBlock(List<List<ActionBlock>> blockList)
    {
        // Compares the lead-type units by their cheapest way to gather three blocks and returns
        // the group at the winning tap index. Only strictly positive costs count, so both -1 and 0
        // are ignored. With costs 3 and 1, the unit with cost 1 wins, and on a tie the earlier
        // unit is kept.
        int tapBlockIndex = -1;
        int min = int.MaxValue;
        
        // 3개의 유닛에 대해 최소 연결 비용을 산출
        // 비용은 embty(회색 타일)의 개수로 구한다.
        for (int idx = 0; idx < _units.Length; ++idx)
        {
            // 리드 타입이 아닌 유닛은 연산하지 않음.
            if (IsLeadTypeUnit(_units[idx]) == false) continue;
            
            int tapBlock;
            // Here idx is the position in _units, and it is matched against each block's
            // unitNumber.
            int cost = GetMinBlockConnectionCost(blockList, idx, out tapBlock);
            
            // -1이면 현재 조건에서 연결 불가
            if (cost > 0 && cost < min)
            {
                min = cost;
                tapBlockIndex = tapBlock;
            }
        }
        
        if (tapBlockIndex >= 0)        
            return blockList[tapBlockIndex];
        
        return null;
    }
    
    // unit index는 유닛별 index
    // tapBlockIndex는 blockList의 인덱스
    // 리턴값은 연결되는 비용 (비용은 empty사이의 간격)

    int GetMinBlockConnectionCost(List<List<ActionBlock>> blockList, int unitIndex, out int tapBlockIndex)
    {
        // Gathers, in list order, the indices of the groups whose first block belongs to
        // unitIndex. It returns -1 if any of those groups already holds three or more blocks, or
        // if together they hold fewer than three.
        tapBlockIndex = -1;

        int blockCount = blockList.Count;
        int maxTab = 0;
        
        List<int> blockGroupIndexer = new List<int>();
        
        // 3탭 이상이면 불가능.
        for (int idx = 0; idx < blockCount; ++idx)
        {
            List<ActionBlock> blockArray = blockList[idx];
            
            if (unitIndex != GetUnitIndex(blockArray)) continue; 
            
            if (blockArray.Count >= 3)
                return -1;
                        
            maxTab += blockArray.Count;
            blockGroupIndexer.Add(idx);
        }
        
        if (maxTab >= 3)
        {
            // 연결된 블록 그룹
            if (blockGroupIndexer.Count == 1)
                return 0;
            
            // 비블록 그룹 (empty 블록만 존재)
            int tapTargetIndex = 0;
            
            // Slides a window over the unit's groups. Starting at sampleIdx, it adds group sizes
            // until they reach three, then costs the window as the number of blockList entries
            // lying between consecutive member groups. Example: with member groups of size one at
            // indices 0, 2 and 5, the first window covers all three. The gaps are index 1 and
            // indices 3 and 4, so the cost is 3 and the tap index is 3.
            int sampleIdx = 0;
            int min = int.MaxValue;
            int sampleTab = 0;
            
            for (int idx = sampleIdx, cnt = blockGroupIndexer.Count; idx < cnt; ++idx)
            {
                sampleTab += blockList[blockGroupIndexer[idx]].Count;
                
                if (sampleTab >= 3)
                {
                    int sampleCost = 0;

                    for (int i = sampleIdx; i < idx; ++i)
                    {
                        if (i + 1 < cnt)
                        {
                            if (blockGroupIndexer[i] + 1 < blockGroupIndexer[i + 1])
                            {
                                // This is overwritten for each gap, so a window's tap target is
                                // the first slot after its last gapped group. A window without
                                // gaps keeps the value from an earlier window.
                                tapTargetIndex = blockGroupIndexer[i] + 1;
                                
                                for (int j = tapTargetIndex; j < blockGroupIndexer[i + 1]; ++j)
                                {
                                    sampleCost++;
                                }   
                            }
                        }
                    }

                    if (sampleCost < min)
                    {
                        min = sampleCost;
                        tapBlockIndex = tapTargetIndex;
                    }
                    
                    sampleTab = 0;
                    // Restarts the scan one group later; the loop's own increment then lands
                    // on sampleIdx, so each new window begins at sampleIdx.
                    idx = sampleIdx++;
                }
            }
            
            // The first window always reaches three because the total does, so min is always set.
            // A window with no gaps gives 0, which FindProperBlock ignores.
            return min;
        }

        return -1;
    }
    
    #endregion
   
    #region Check function
   
    void CheckValidBlock(List<ActionBlock> blockList)
    {
        if (blockList == null || blockList.Count <= 0)
            throw new Exception("[AutoBattleManager.CheckValidBlock] ActionBlockException. Invalid block list.");
    }
   
    bool IsValidBlock(List<ActionBlock> blockList)
    {
        if (blockList == null || blockList.Count <= 0)
            return false;
        
        return true;
    }    
   
    /// <summary>
    /// Compares the first block's unitNumber with the manager's leaderNum.
    /// </summary>
    bool IsLeaderBlock(List<ActionBlock> blockList)
    {
        return blockList[0].unitNumber == _abManager.leaderNum;
    }
    
    bool IsPassiveBlock(List<ActionBlock> blockList)
    {
        return blockList[0].CurrentBlockType == ActionBlockType.PASSIVE;
    }
 
    /// <summary>
    /// A group counts as dead when its first block is gray, and AutoPlay taps such groups first.
    /// </summary>
    bool IsDeadBlock(List<ActionBlock> blockList)
    {
        return blockList[0].IsGray;    
    }
   
    // 최대 3개 까지 한번에 조합할 수 있으므로, 그에 상한선을 둔다.
    bool IsMaxGroupingBlock(List<ActionBlock> blockList)
    {
        // 상한선을 둘 필요 없다. 3개 하나만 조건으로 뭉칠 부분으로 두어도 된다.
        return blockList.Count >= 3;       
    }

    /// <summary>
    /// The unit is read from the group's first block, so callers must pass a non-empty group; the
    /// value is used as an index into _units.
    /// </summary>
    int GetUnitIndex(List<ActionBlock> blockList)
    {
        return blockList[0].unitNumber;
    }
   
    /// <summary>
    /// Returns the position 1, 2 or 3 of the smallest value, preferring the earlier position on
    /// ties.
    /// </summary>
    int FindMinimumValue(int value1, int value2, int value3)
    {
        if (value1 <= value2 && value1 <= value3)
            return 1;
        else if (value2 <= value1 && value2 <= value3)
            return 2;
        else if (value3 <= value1 && value3 <= value2)
            return 3;
        
        return UnityEngine.Random.Range(1, 3);
    }    
   
    bool IsLeadType(List<ActionBlock> blockList)
    {
        int unitIndex = GetUnitIndex(blockList);
        
        if (_units == null || _units.Length < unitIndex || _units[unitIndex] == null)
            return false;
        
        return IsLeadTypeUnit(_units[unitIndex]);
    }
    
    /// <summary>
    /// A unit counts as lead type when one of its AB_HERO_SKILL slots names a
    /// CharacterSkillDefinition whose Passive_Type is set; slots with no definition are skipped.
    /// </summary>
    bool IsLeadTypeUnit(BattleUnit unit)
    {
        List<BattleCharacterDefinition.SkillSlotDefinition> skills = unit.CharacterDefinition.skills;
        
        if (skills == null) return false;

        foreach(BattleCharacterDefinition.SkillSlotDefinition skill in skills)
        {
            if (skill.type == SkillInvokeType.AB_HERO_SKILL)
            {
                CharacterSkillDefinition definition = CharacterSkillDefinition.Get(skill.keyname);
                
                if (definition != null && definition.Passive_Type == true)
                    return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// The unit must still be registered in BattleWorldManager and be alive. Then, for each
    /// non-passive skill slot, it asks for the opposing front-line unit among the units in that
    /// skill's action range, and the first hit makes the group usable.
    /// </summary>
    bool IsAvailableRange(List<ActionBlock> blockList)
    {
        int unitIndex = GetUnitIndex(blockList);

        if (_units == null)
            return false;
        
        if (BattleWorldManager.Shared.GetUnit(_units[unitIndex].UniqueID) == null)
            return false;
        
        // 유닛이 살아있는 경우에만
        if (_units[unitIndex].IsAlive == false)
            return false;
  
        // 유닛의 스킬을 돌면서
        // 한 유닛이라도 
        // 발동에 이상이 없으면 true 리턴.
        foreach(UnitActionManager.SkillSlotData skill in _units[unitIndex].ActionManager.skillSlots)
        {
            if (skill.invoketype == SkillInvokeType.PASSIVE)
                continue;

            BattleUnit target = BattleWorldManager.Shared.GetFrontLineUnit(_units[unitIndex].OppositeArmySide, 
                                                                           BattleWorldManager.Shared.GetActionRangedUnits(_units[unitIndex], skill.definition));
            
            if (target != null)            
                return true; 
        }

        
        return false;
    }

    #endregion
}
