/*
 * Builds the game-over help popup. CheckLinkFlag inspects every unit of the first party preset and
 * returns one flag per GAMEOVER_HELP_LINK value, or null when no flag is raised. SetData takes
 * such an array, creates a GameoverHelpItem for each raised flag in enum order, and adds it to the
 * scroll area through AddItem.
 */
using UnityEngine;

public class GameoverHelpUI : Popup
{
    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;

    public static bool isOpened = true;

    public static bool[] CheckLinkFlag()
    {
        // The array is indexed by the enum's ordinal, so its length is MAX (9).
        bool[] flags = new bool[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.MAX];
        for(int i = 0; i < flags.Length; i++)
        {
            flags[i] = false;
        }

        PartyPreset party = PlayerInfo.Shared.partyPreset[0];

        // Empty ids and ids with no definition are skipped. Most flags, once raised, are never
        // cleared, but WEAPON_UPGRADE and SKILL_GREAT can be set back to false by a later unit.
        foreach (string id in party.PartyIDList)
        {
            if (string.IsNullOrEmpty(id))
                continue;

            BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(id);
            if (unit == null)
                continue;

            // 캐릭터 레벨            
            // 캐릭터 승급 => flaf2
            // 캐릭터 조련 => flag1

            PlayerUnitExData exData = unit.PlayerUnitExData;
            if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_LEVELUP] == false)
            {                
                if (exData.level < exData.maxLevel)
                {
                    // 경험치가 오를 수 있는 상태.
                    flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_LEVELUP] = true;
                }
            }

            if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_UPGRADE] == false)
            {
                if (unit.character.grade < 6)
                {
                    // 등급 승급 가능.
                    flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_UPGRADE] = true;
                }
            }

            if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_TRAINING] == false)
            {
                if (unit.trainingStep < unit.maxTrainingStep)
                {
                    // 조련 가능
                    flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_TRAINING] = true;
                }
            }

            // 장비 확인
            OwnedWeaponDefinition wp = unit.OwnWeapon;
            // A unit without a weapon raises WEAPON_EQUIP and clears WEAPON_UPGRADE. Because the
            // upgrade test below requires WEAPON_EQUIP to be false, no later unit can raise
            // WEAPON_UPGRADE. For example, unit A has no weapon (EQUIP true) and unit B holds a
            // common weapon with slot 1 filled. The convert test fails for B and the upgrade test
            // is skipped, so UPGRADE stays false.
            if (wp == null)
            {
                if (flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_EQUIP] == false)
                {
                    flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_EQUIP] = true;
                    flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_UPGRADE] = false; // 강화는 할 수 없음
                }
            }
            else
            {
                // 변환 체크
                if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_CONVERT] == false)
                {                                
                    // Convert is raised when slot 1 has a usable type (not EXCLUSIVE, not NONE)
                    // but no id, and slots 2 and 3 are each NONE or empty. Once CONVERT is raised,
                    // this whole block, including the upgrade test, is skipped for later units.
                    if(wp.Slot1Type != EWEAPON_SLOT_TYPE.EXCLUSIVE && wp.Slot1Type != EWEAPON_SLOT_TYPE.NONE && string.IsNullOrEmpty(wp.Slot1ID)
                    && (wp.Slot2Type == EWEAPON_SLOT_TYPE.NONE || string.IsNullOrEmpty(wp.Slot2ID))
                    && (wp.Slot3Type == EWEAPON_SLOT_TYPE.NONE || string.IsNullOrEmpty(wp.Slot3ID)))
                    {
                        flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_CONVERT] = true;
                        flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_UPGRADE] = false;
                    }
                    // 강화 가능
                    else if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_EQUIP] == false
                    && flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_UPGRADE] == false)
                    {
                        // Upgrade is offered only for weapons that are neither LEGENDARY nor
                        // LIMITED. Those two rarities go to the exceed check instead, which also
                        // needs a grade below 6.
                        if(wp.weaponDefinition.Rarity != EWEAPON_RARITY_TYPE.LEGENDARY
                        && wp.weaponDefinition.Rarity != EWEAPON_RARITY_TYPE.LIMITED)
                        {
                            flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_UPGRADE] = true;
                        }
                    }
                }

                // 초월 가능
                if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_EXCEED] == false)
                {
                    if(wp.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY
                    || wp.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
                    {
                        if(wp.weaponDefinition.grade < 6)
                        {
                            flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_EXCEED] = true;
                        }
                    }
                }
            }

            // 스킬 장착 가능
            if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.SKILL_LEARN] == false)
            {
                // The normal passive is looked up by key. A missing skill with a character grade
                // above 3 raises SKILL_LEARN and clears SKILL_GREAT. Once SKILL_LEARN is set, no
                // later unit is checked for either skill link.
                PassiveSkillDefinition sk = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(unit.normalPassiveKey);                                
                if(sk == null)
                {
                    // 평타 슬롯이 비어 있음. 계급 체크
                    if(unit.character.grade > 3)
                    {
                        flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.SKILL_LEARN] = true;
                        flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.SKILL_GREAT] = false;
                    }
                }
                else
                {
                    if(flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.SKILL_GREAT] == false)
                    {
                        if(sk.Level <= PassiveSkillDefinition.FindMaxLevel(sk))
                        {
                            flags[(int)GameoverHelpItem.GAMEOVER_HELP_LINK.SKILL_GREAT] = true;
                        }
                    }
                }
            }
        }

        // 모든 플래그가 false 이면 null을 리턴.
        bool isLink = false;
        for(int i = 0; i < flags.Length; i++)
        {
            if(flags[i] == true)
            {
                isLink = true;
            }
        }

        // Callers must check for null before passing the result to SetData, which indexes it
        // without a null check.
        if(isLink == false)
        {
            return null;
        }
        else
        {
            return flags;
        }
    }

    /// <summary>
    /// 계산된 node 정보를 이용해서 게임오버 도움말 UI를 채운다.
    /// </summary>
    public void SetData(bool[] linkFlag)
    {
        // Index i is cast back to GAMEOVER_HELP_LINK, so the array must follow the enum order that
        // CheckLinkFlag uses.
        for(int i = 0; i < linkFlag.Length; i++)
        {
            if(linkFlag[i] == true)
            {
                GameoverHelpItem item = GameoverHelpItem.New((GameoverHelpItem.GAMEOVER_HELP_LINK)i);
                AddItem(item);
            }
        }
    }

    public override void Init()
	{
    }

	public override void Exit()
	{
        PopupUIManager.Shared.ListPop(this, true);
	}

    /// <summary>
    /// The item's tk2dUILayout is appended to the scroll area's content container as a fixed-size
    /// item, and its local z is reset to 0.
    /// </summary>
    public void AddItem(GameoverHelpItem item)
    {
        tk2dUILayout itemLayout = item.GetComponent<tk2dUILayout>();       

        _scrollArea.ContentLayoutContainer.AddLayout(itemLayout, tk2dUILayoutItem.FixedSizeLayoutItem());
        itemLayout.transform.SetLocalZ(0.0f); 
    }

	#region tk2dEvent
	protected void tk2dEvent_Exit()
	{
		Exit();
	}

    #endregion
}
