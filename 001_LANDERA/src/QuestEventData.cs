/*
 * Holds one quest definition read from a server Hashtable: its goal, unlock condition, grade,
 * dialogue ids, NPCs and reward. ParseRemote walks every key once and ignores unknown ones. Enum
 * fields are assigned only when the text names a defined member, so bad values leave the defaults.
 * NPC data for the ongoing quest and for the end NPCs comes from QuestNPCData.ParseRemote. The id
 * doubles as the definition key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class QuestEventData : IKeyDefinitionData
{
	protected string id;
	protected string unlockCond;
	protected string unlockCondValue;

	/// <summary>
	/// Has no public setter and is set here only by ParseRemote. It keeps the default value 0 until
	/// a valid goal_type is parsed.
	/// </summary>
	protected PlayerTrackingType _goalType;
	
	public string ID{
		get { return id; }
		set { id = value;}
	}
	public string UnlockCond{
		get { return unlockCond;}
		set {unlockCond = value;}
	}
	public string UnlockCondValue{
		get { return unlockCondValue;}
		set {unlockCondValue = value;}
	}
	
	public PlayerTrackingType GoalType{
		get { return _goalType;}
	}
		
    protected string goalTarget;
    public string GoalTarget{
		get { return goalTarget;}
		set {goalTarget = value;}
	}
	
    /// <summary>
    /// Stays 0 when goal_value is missing or is not an integer string.
    /// </summary>
    protected int _goalValue;
    public int GoalValue{
		get { return _goalValue;}
	}

	public string Title
	{
		get; private set;
	}
	
	public string QuestName
	{
		get; private set;
	}
	
    public EQUEST_GRADE Grade
    {
        get; private set;
    }


    /**
     * 대사스크립트  퀘스트 진행시.
     */
    public string dialogueID;

    /**
     * 가이드 바로가기 안내 퀘스트 완료시.
     */
    public string shortcut;

    /**
     * 핸디캡 체크포인트.(각 종류 선행 퀘스트.)
     */
    public string checkPoint;

    /**
     * 도전항목 타입.
     */
    public string goalType_TextID;
   
    /**
     * NPC 이미지
     */
	 public string npcTexture;
	 
	 /**
     * 해당 NPC가 속한 마을정보
     */
    public string toNPC;
    public QuestNPCData npcData;
   
    /**
     * 완료 보상 타입
     */
    public EREWARD_TYPE RewardType
    {
        get; private set;
    }
    /**
     * 완료 target 대상
     */
    public string reward_target;
    
    /**
     * 완료 보상 갯수
     */
    public string reward_value;

    /**
     * 완료대사
     */
    public string completeDialogueID;

    /**
    *  퀘스트 반복
    */
    public bool repetition;

    /**
     * 퀘스트 수락여부
     */
    public bool isAccepted;

	/// <summary>
	/// Starts at 99, and ParseRemote never changes it.
	/// </summary>
	public float remainTime = 99f;
	
	/// <summary>
	/// Created up front so the endnpc case can append to it without a null check.
	/// </summary>
	public List<QuestNPCData> endNpcDataList = new List<QuestNPCData>();

    #region IKeyDefinitionData members

    public static void ClearDefinsition()
    {
    }

    public string GetDefinitionKeyName()
    {
        return ID;
    }

    public void DisposeDefinition()
    {
    }

    /// <summary>
    /// Reads the "id" field of a record, the same key that ParseRemote stores in ID.
    /// </summary>
    public static string GetKeynameFromRecord(Toast.Chameleon.Record r) {
        return r.GetString("id");
    }

    public void UpdateOutsideLink()
    {
    }

    #endregion

    #region Parse

    public static QuestEventData ParseRemote(Hashtable h)
    {
        QuestEventData obj = new QuestEventData();

		foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    obj.ID = h[key] as string;
                    break;

                case "goal_type":
                    {
                        string goalType = h[key] as string;
                        // Uses an exact, case-sensitive name match; otherwise _goalType keeps its
                        // default.
                        if (Enum.IsDefined(typeof(PlayerTrackingType), goalType)) {
						    obj._goalType = (PlayerTrackingType)(int)Enum.Parse(typeof(PlayerTrackingType), goalType);
                        }
					}
					break;
					
				case "goal_target":
					obj.GoalTarget = h[key] as string;
					break;
					
				case "goal_value":
					{
					string s = h[key] as string;
					// TryParse writes 0 to _goalValue when it fails. A text such as "5.5", or a
					// non-string value that the as-cast turns into null, therefore leaves the goal
					// at 0.
					if(int.TryParse(s, out obj._goalValue) == false){
						// ERROR!
					}
					}
					break;
                
				case "unlockcond":
					obj.UnlockCond = h[key] as string;
					break;

				case "unlockcond_value":
					obj.UnlockCondValue = h[key] as string;
					break;
				
                case "grade":
                    {
                        string grade = h[key] as string;
                        if (Enum.IsDefined(typeof(EQUEST_GRADE), grade)) {
                            obj.Grade = (EQUEST_GRADE)(int)Enum.Parse(typeof(EQUEST_GRADE), grade);
                        }
                    }
                    break;

                case "dialogueid":
                    //퀘스트 진행중일때 스크립트
                    obj.dialogueID = h[key] as string;
                    break;

                case "shortcut":
                    //퀘스트 진행시 터치하면 발생하는 이벤트.
                    obj.shortcut = h[key] as string;
                    break;

                case "checkpoint":
                    //해당 퀘스트 수락 가능 여부.
                    obj.checkPoint = h[key] as string;
                    break;

                case "goaltype_text":
                    obj.goalType_TextID = h[key] as string;
                    break;

                case "npctexture":
                    //진행중 NPC이미지.
                    obj.npcTexture = h[key] as string;
                    break;

                case "tonpc":
                    //진행중 NPC.
                    obj.npcData = QuestNPCData.ParseRemote(h[key] as Hashtable);
                    break;
                case "endnpc":
					//퀘스트 수락가능한 NPC	
					if(h[key] != null && h[key] is ArrayList)
					{
						foreach (Hashtable remote in h[key] as ArrayList)
                        {
							obj.endNpcDataList.Add( QuestNPCData.ParseRemote(remote));
						}
					}
                    break;
                case "reward_type":
                    {
                        string type = h[key] as string;
                       if (Enum.IsDefined(typeof(EREWARD_TYPE), type)) {
							obj.RewardType = (EREWARD_TYPE)(int)Enum.Parse(typeof(EREWARD_TYPE), type);
						}
                    }
                    break;

                case "reward_target":
                    obj.reward_target = h[key] as string;
                    break;

                case "reward_value":
                    obj.reward_value = h[key] as string;
                    break;

                case "complete_dialogueid":
                    //퀘스트 완료 스크립트.
                    obj.completeDialogueID = h[key] as string;
                    break;

                case "repetition":
                    // Only the exact text "TRUE" counts as true; "true" or a non-string value
                    // gives false.
                    obj.repetition = (h[key] as string) == "TRUE" ? true : false;
                    break;

                case "is_accept":
                    // Unboxes a bool directly, so a string such as "TRUE" here throws
                    // InvalidCastException.
                    obj.isAccepted = (bool)h[key];
                    break;

                case "quest_name":
					obj.QuestName = h[key] as string;
					break;
                
                case "questtitle_text":
                    obj.Title = h[key] as string;
                    break;
            }
        }

        return obj;
    }
    #endregion
}
