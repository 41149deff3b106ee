/*
 * Lazily created singleton that builds, tracks and updates lobby NPC units keyed by string ID.
 * Units are built from NpcDefinition, SisterSkillDefinition or BattleCharacterDefinition data.
 * Each is parented to a transform chosen from a position-type string, placed at a z depth that
 * steps down after every creation, and registered in npcList. Calls that take the NPC_ID enum go
 * through GetNpcID, which can swap the rune NPC for a later-season variant. AdvanceTime forwards a
 * time step to every registered unit, and Dispose frees them and drops the singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NPCManager
{
    public enum NPC_ID
    {
        NPC_GYPSI_PORTER,
        NPC_GYPSI_GIRL,
        NPC_RUNE,
        NPC_WEAPON,
        NPC_BREAD,
        NPC_PANDORA,
        NPC_SHOP,
        NPC_SISROOM,
    };

    /// <summary>
    /// Added to npcPos_z after each unit is created, so successive units are placed at z -50, -100,
    /// -150 and so on.
    /// </summary>
    public const float kPOPUP_INTERVAL_SIZE = -50f;

    private static NPCManager _shared = null; 

    public static NPCManager Shared
    {
        get
        {
            // Created on first access; Dispose nulls the field, so the next access builds a fresh
            // manager with an empty list.
            if (_shared == null)
            {
                _shared = new NPCManager();
            }
            return _shared;
        }
    }

    #region Instance Fields
    /// <summary>
    /// Holds every unit added or created here, keyed by NPC ID, sister skill ID or character key
    /// name. The lookups in CreateNPC and CreateQuestNPC return an existing entry instead of
    /// building a duplicate.
    /// </summary>
    private Dictionary<string, VillageUnit> npcList = new Dictionary<string, VillageUnit>();
    /// <summary>
    /// Depth for the next created unit; it starts at -50 and only decreases.
    /// </summary>
    private float npcPos_z = -50;
    #endregion Instance Fields

    public void Dispose()
    {
        _shared = null;

        // Units are released with Free here, whereas RemoveNPC uses Dispose.
        foreach (VillageUnit unit in npcList.Values)
        {
            unit.Free();
        }
    }

    /// <summary>
    /// NPC 등록 
    /// </summary>
    public bool AddNPC(string id, VillageUnit unit)
    {
        // If the ID is already taken, the registered unit is kept, the passed unit is not stored,
        // and false is returned.
        if (npcList.ContainsKey(id) == false)
        {
            npcList.Add(id, unit);
            return true;
        }

        return false;
    }

    public bool RemoveNPC(NPC_ID npc_id)
    { 
        // The enum is mapped through GetNpcID, so NPC_RUNE may remove the unit registered as
        // NPC_CELINE_RUNE.
        return RemoveNPC(GetNpcID(npc_id));
    }

    public bool RemoveNPC(string id)
    {
        VillageUnit unit = null;
        if (npcList.TryGetValue(id, out unit))
        {
            // The unit is disposed before its entry is removed; false means nothing was registered
            // under the ID.
            unit.Dispose();
            npcList.Remove(id);
            return true;   
        } // if

        return false;
    }

    public void CreateAllNPC()
    {
        // CreateNPC returns already registered units, so repeating this call only builds
        // definitions not yet present.
        IEnumerable<NpcDefinition> definitions = LocalDatabase.Shared.GetDefinitions<NpcDefinition>();
        foreach (NpcDefinition def in definitions)
        {
            CreateNPC(def);
        } // foreach
    } // CreateAllNPC

    public VillageUnit CreateUnit(string id, string fbx, string texture, Transform parent, Vector3 pos)
    {
        VillageUnit npc = VillageUnit.New(fbx, texture, null, null, parent, pos, id);
        // Dictionary.Add throws on a duplicate key; CreateNPC and CreateQuestNPC check npcList
        // before calling this.
        npcList.Add(id ,npc);

        // The step comes after the caller has built pos from the current depth, so this unit keeps
        // that depth and the next one gets 50 less.
        npcPos_z += kPOPUP_INTERVAL_SIZE;

        return npc;
    } // CreateUnit

    public VillageUnit CreateNPC(NpcDefinition definition)
    {
        VillageUnit npc = null;

        if (npcList.TryGetValue(definition.ID, out npc))
        {
            return npc;
        } // if

        Transform parent = null;
        float pos_y = 0;
      
        // A PositionType that names a LobbyState member selects the Positions slot at that
        // member's integer value; for a member whose value is 2 the parent is Positions[2]. Any
        // other string parents the NPC to the castle object at y -194.
        if (System.Enum.IsDefined(typeof(LobbyUIManager.LobbyState), definition.PositionType) == true)
        {
            parent = LobbyUIManager.Shared.Positions[(int)System.Enum.Parse(typeof(LobbyUIManager.LobbyState), definition.PositionType)];
        }
        else
        {
            parent = LobbyUIManager.Shared.CastleObject;
            pos_y = -194f;
        }


        Vector3 pos = new Vector3( definition.Offset, pos_y, npcPos_z);

        npc = CreateUnit(definition.ID, definition.Fbx, "NPC/" + definition.TextureName, parent, pos);
        npc.Parts = definition.parts;


        // Both rune IDs get a RuneUnit component pointing back at the unit, plus a staff weapon.
        if( definition.ID == "NPC_RUNE" || definition.ID == "NPC_CELINE_RUNE")
        {
            npc.gameObject.AddComponent<RuneUnit>().unit = npc;
            npc.SetWeapon("CAT_STAFF", "texture_st_rune_weapon");
        }



        return npc;
    } // CreateNPC
   
    /// <summary>
    /// Returns the enum name, except that NPC_RUNE becomes NPC_CELINE_RUNE once the season is 3 or
    /// higher and either the chapter or the stage exceeds 1. Season 3, chapter 1, stage 2 gives
    /// NPC_CELINE_RUNE; season 3, chapter 1, stage 1 gives NPC_RUNE.
    /// </summary>
    private string GetNpcID( NPC_ID npc_id)
    {
        NPC_ID Celine_id = NPC_ID.NPC_RUNE;
        
        if (npc_id == Celine_id)
        {
            if ( PlayerInfo.Shared.playableEpisodeSeasonNumber >= 3 )
            {
                if ( PlayerInfo.Shared.playableChapterNumber > 1 ||  PlayerInfo.Shared.playableStageNumber > 1)
                {
                    return "NPC_CELINE_RUNE";
                }
            }
        }     
        return npc_id.ToString();
    }


    public VillageUnit CreateNPC(NPC_ID npc_id)
    {
        return CreateNPC(GetNpcID(npc_id)); 
    } // CreateNPC

    public VillageUnit CreateNPC(string npc_id)
    {
        return CreateNPC(LocalDatabase.Shared.GetDefinition<NpcDefinition>(npc_id));
    } // CreateNPC


    public VillageUnit GetNPC(NPC_ID npc_id)
    {
        return GetNPC(GetNpcID(npc_id));
    } // GetNPC

    /// <summary>
    /// Returns null instead of throwing when the ID is not registered.
    /// </summary>
    public VillageUnit GetNPC(string id)
    {
        VillageUnit unit = null;
        if (npcList.TryGetValue(id, out unit))
        {
            return npcList[id];
        } // if

        return null;
    } // GetNPC

    public void CreateAllQuestNPC()
    {
        // Quest NPCs are built only in the lobby scene, where the LobbyUIManager parents they use
        // apply.
        if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
        {
            return;
        } // if

        foreach (QuestEventData quest_event in PlayerInfo.Shared.quest)
        {
            // Skips empty slots and quests with positive remainTime, so only events whose timer is
            // at zero or below get an NPC.
            if (quest_event == null || quest_event.remainTime > 0)
                continue;

            CreateQuestNPC(quest_event, quest_event.npcData);
        } // foreach
    } // CreateAllQuestNPC

    public VillageUnit CreateQuestNPC(QuestEventData event_data, QuestNPCData data)
    {
        VillageUnit unit = null;
        // Each branch either reuses a unit already registered under the definition's key or builds
        // a new one. An unknown npcType returns null before the shared setup below.
        switch (data.npcType)
        {
            case "NPC":
                {
                    unit = CreateNPC(data.npcID);

                } break;

            case "SISTER":
                {
                    SisterSkillDefinition def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(data.npcID);
                    // A reused sister keeps its current animation, since AnimationNPC runs only
                    // for new units.
                    if (npcList.TryGetValue(def.Id, out unit) == true)
                    {
                        break;
                    } // if

                    Transform parent = null;
                    float pos_y = 0;

                    if (System.Enum.IsDefined(typeof(LobbyUIManager.LobbyState), data.positionType) == true)
                    {
                        parent = LobbyUIManager.Shared.Positions[(int)System.Enum.Parse(typeof(LobbyUIManager.LobbyState), data.positionType)];
                    }
                    else
                    {
                        parent = LobbyUIManager.Shared.CastleObject;
                        pos_y = -194f;
                    }

                    Vector3 pos = new Vector3(data.offset, pos_y, npcPos_z);
                    // Every sister uses the same lobby model and differs only by the texture named
                    // in its skill definition.
                    unit = CreateUnit(def.Id, "SISTER_room/PC@SIS_LOBBY", "NPC/" + def.FbxTexture, parent, pos);

                    AnimationNPC(data.pattern, unit);
                } break;

            case "CHARACTER":
                {
                    BattleCharacterDefinition def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(data.npcID);
                    // The reuse check keys on GetDefinitionKeyName, while a new unit is registered
                    // under def.keyname.
                    if (npcList.TryGetValue(def.GetDefinitionKeyName(), out unit) == true)
                    {
                        break;
                    } // if

                    Transform parent = null;
                    float pos_y = 0;

                    if (System.Enum.IsDefined(typeof(LobbyUIManager.LobbyState), data.positionType) == true)
                    {
                        parent = LobbyUIManager.Shared.Positions[(int)System.Enum.Parse(typeof(LobbyUIManager.LobbyState), data.positionType)];
                    }
                    else
                    {
                        parent = LobbyUIManager.Shared.CastleObject;
                        pos_y = -194f;

                        
                    }

                    Vector3 pos = new Vector3(data.offset, pos_y, npcPos_z);

                    // The model comes from the character's weapon category and the skin from the
                    // character definition.
                    unit = CreateUnit(def.keyname
                                    , def.battleClass.weaponCategory.fbxName
                                    , def.skinTextureName
                                    , parent
                                    , pos);

                    unit.CharDefinition = def;

                    AnimationNPC(data.pattern, unit);

                } break;

            default:
                return null;
        } // switch

        // Applied to new and reused units alike, so the quest icon always reflects the event
        // passed in.
        unit.FacedSide = data.facedSide;

        unit.IsQuestNPC = true;
        
        unit.QuestIcon.SetState(event_data);

        return unit;
    } // CreateQuestNPC

    /// <summary>
    /// Only the "CHICKEN" pattern attaches an animation, a PointToPointAnimation set with -500, 500
    /// and true. Any other pattern leaves the unit without one.
    /// </summary>
    public void AnimationNPC(string ani_type, VillageUnit unit)
    {
        switch (ani_type)
        {
            case "CHICKEN" :
                NPCAnimation animation = NPCAnimation.New(ani_type, unit);
                (animation as PointToPointAnimation).Set(-500, 500, true);
                break;
        } // switch
    } // AnimationNPC

    public void AdvanceTime(float dt)
    {
         // Quest NPCs are updated here too, since every creation path registers them in npcList.
         foreach ( VillageUnit unit in npcList.Values )
         {
             unit.AdvanceTime(dt);
         } // foreach
    } // AdvanceTime
}
