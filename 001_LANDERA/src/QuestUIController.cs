/*
 * Keeps the lobby's quest icons in step with the player's quest list and opens quest dialogues.
 * The instance is reachable through Shared from Awake until OnDestroy. While enabled, it
 * subscribes SetQuest to QuestEventManager.OnUpdateNormalQuest, so each normal-quest update
 * rebuilds the icons and the guide marker. ClearQuest asks the server to complete a quest and
 * opens the closing dialogue with the reply.
 */
using System;
using System.Collections;
using UnityEngine;

public class QuestUIController : MonoBehaviour
    {
        public static QuestUIController Shared
        {
            get
            {
                return QuestUIController._shared;
            }
        }

        private void Awake()
        {
            QuestUIController._shared = this;
        }

        private void OnDestroy()
        {
            QuestUIController._shared = null;
        }

        private void OnEnable()
        {
            QuestEventManager.OnUpdateNormalQuest += new VoidDelegate(this.SetQuest);
        }

        private void OnDisable()
        {
            // Removal with a new delegate works because delegates with the same target and method
            // compare equal.
            QuestEventManager.OnUpdateNormalQuest -= new VoidDelegate(this.SetQuest);
        }

        /// <summary>
        /// Non-null quests fill icons from index 0 in order, skipping nulls. With quests [A, null,
        /// B], icons 0 and 1 show A and B and icon 2 is hidden. An icon is enabled only when its
        /// quest's remainTime is 0 or less.
        /// </summary>
        public void SetQuest()
        {
            NPCManager.Shared.CreateAllQuestNPC();
            int iconIndex = 0;
            bool anyAccepted = false;
            bool noQuest = true;
            for (int i = 0; i < PlayerInfo.Shared.quest.Count; i++)
            {
                QuestEventData questEventData = PlayerInfo.Shared.quest[i];
                if (questEventData != null)
                {
                    this._questIconList[iconIndex].gameObject.SetActive(true);
                    this._questIconList[iconIndex].Set(questEventData);
                    this._questIconList[iconIndex++].QuestEnable = (questEventData.remainTime <= 0f);
                    if (questEventData.isAccepted)
                    {
                        anyAccepted = true;
                    }
                    noQuest = false;
                }
            }
            for (; iconIndex < this._questIconList.Length; iconIndex++)
            {
                this._questIconList[iconIndex].gameObject.SetActive(false);
            }
            // The guide is shown only when no cutscene is running, BREAD_UNLOCK has been seen,
            // TUTO_SISROOM has not, there is at least one quest and none is accepted.
            if (string.IsNullOrEmpty(Cutscene.Meta.Methods.CurrentCutSceneID) && PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString()) && !PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()))
            {
                SimpleTargetFinder.GetTarget("Quest_Guide").SetActive(!anyAccepted && !noQuest);
            }
            else
            {
                SimpleTargetFinder.GetTarget("Quest_Guide").SetActive(false);
            }
        }

        public void ViewQuest(QuestEventData data)
        {
            // Set comes before ViewContent so the dialogue holds the quest it shows.
            QuestDialogue questDialogue = PopupUIManager.Shared.CreatePopup(PopupType.Quest, true).GetComponent<QuestDialogue>();
            questDialogue.Set(data);
            questDialogue.ViewContent();
        }

        /// <summary>
        /// The dialogue opens only when the reply succeeds, and it receives the quest_success
        /// table. The tracking update is called after the request is issued, outside the reply
        /// callback.
        /// </summary>
        public void ClearQuest(QuestEventData data)
        {
            PlayerDataTracker.Shared.AddPlayerTrackingList();
            Hashtable hashtable = NetHelper.PlayerIdParam;
            hashtable.Add("questid", data.ID);
            NetCommunicator.NewRequest("quest_success", hashtable, "quest_clear", null, delegate(NetCommunicator.Response res)
            {
                if (res.IsSucceed)
                {
                    Hashtable result = res.JsonHash["quest_success"] as Hashtable;
                    QuestDialogue questDialogue = PopupUIManager.Shared.CreatePopup(PopupType.Quest, true).GetComponent<QuestDialogue>();
                    questDialogue.Set(data);
                    questDialogue.EndViewContent(result);
                }
            }).Call(true);
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
            {
            PlayerTrackingType.GET_HERO,
            PlayerTrackingType.GET_WEAPON,
            PlayerTrackingType.QUEST,
            PlayerTrackingType.USER_ATTAINMENT
            });
        }

        private static QuestUIController _shared = null;

        /// <summary>
        /// Three slots by default; SetQuest hides every slot it does not fill.
        /// </summary>
        [SerializeField]
        private LobbyQuestIcon[] _questIconList = new LobbyQuestIcon[3];
    }
