/*
 * Shows one daily or weekly quest as a row in a quest list and lets the player claim its reward.
 * Set takes the owning list and the player's progress record, and looks up the quest definition by
 * the record's Id. It then fills the type tag, shortcut button, texts, progress bar and reward
 * preview, and last picks one of three visual states. Claiming sends a request to the server. On
 * success OnResponse marks the record cleared and shows a reward popup; otherwise it refreshes the
 * state and shows a failure message. Set must run before the click handlers, since they read the
 * record and definition it stores.
 */
using System;
using System.Collections;
using UnityEngine;

public class QuestReviewItem : MonoBehaviour
    {
        private const float _kREWARD_OFFSET = 9f;

        // Progress
        [SerializeField]
        private GameObject _incompleteLayer;

        // Clear
        [SerializeField]
        private GameObject _completeLayer;

        // Reward
        [SerializeField]
        private GameObject _getRewardLayer;

        [SerializeField]
        private GameObject _informationLayer;

        // Clear
        [SerializeField]
        private GameObject _receiveRewardLayer;

        [SerializeField]
        private GameObject _rewardLayer;

        /// <summary>
        /// Badge whose tweener is started when the row enters the Reward state.
        /// </summary>
        [SerializeField]
        private UnitUpgradeBadge _getRewardBadge;

        [SerializeField]
        private tk2dClippedSprite _questNPC;

        [SerializeField]
        private tk2dTextMesh _txtType;

        [SerializeField]
        private tk2dTextMesh _txtTitle;

        [SerializeField]
        private tk2dSlicedSprite _questBadge;

        [SerializeField]
        private tk2dTextMesh _txtGoal;

        [SerializeField]
        private tk2dTextMesh _txtProgress;

        [SerializeField]
        private tk2dTextMesh _txtNumOfReward;

        [SerializeField]
        private tk2dUIProgressBar _progress;

        [SerializeField]
        private GameObject _starLayer;

        [SerializeField]
        private tk2dTextMesh _starNumber;

        [SerializeField]
        private tk2dSprite _reward;

        [SerializeField]
        private tk2dSprite _bread;

        [SerializeField]
        private tk2dTextMesh _rewardNumber;

        [SerializeField]
        private tk2dTextMesh _rewardName;

        [SerializeField]
        private tk2dSlicedSprite _progressBGSprite;

        [SerializeField]
        private tk2dSlicedSprite _progressSprite;

        [SerializeField]
        private tk2dUIToggleButton _toggle;

        [SerializeField]
        private GameObject _btnShortcut;

        /// <summary>
        /// Player's progress record for this row, stored by Set; OnResponse sets its IsCleared flag
        /// when the server reports success.
        /// </summary>
        private PlayerPeriodQuestData _playerDailyQuestData;

        /// <summary>
        /// Owning list, used only by OnClickShortCut to close it before navigating.
        /// </summary>
        private QuestReview _owner;
        /// <summary>
        /// Quest definition looked up by the record's Id in Set; it supplies the goal, texts, NPC
        /// face, shortcut and reward data.
        /// </summary>
        private QuestEventData _questData;

        private QuestReviewItem.EQUEST_STATE _questState;

        /// <summary>
        /// Local z of the toggle's on-state object as captured in Awake; Set puts it back when the
        /// quest has a shortcut. Although the field is serialized, Awake overwrites any inspector
        /// value.
        /// </summary>
        [SerializeField]
        private float _originOnStateLocalZPos;

        /// <summary>
        /// Tint for finished quests: white at 0.4 alpha, the same value that _kGAIN_ALPHA writes
        /// into the text materials.
        /// </summary>
        private readonly Color _kGAIN_COLOR = new Color(1f, 1f, 1f, 0.4f);
        private const float _kGAIN_ALPHA = 0.4f;

        public tk2dUIToggleButton Toggle
        {
            get
            {
                return this._toggle;
            }
        }

        /// <summary>
        /// Each of the three branches sets every layer and tint explicitly, so a row that is reused
        /// for another quest never keeps layers from its previous state. Progress and Reward draw
        /// texts and sprites at full opacity; Clear hides the reward preview and fades them.
        /// </summary>
        private QuestReviewItem.EQUEST_STATE QuestState
        {
            get
            {
                return this._questState;
            }
            set
            {
                this._questState = value;
                switch (value)
                {
                    case QuestReviewItem.EQUEST_STATE.Progress:
                        {
                            this._getRewardLayer.SetActive(false);
                            this._completeLayer.SetActive(false);
                            this._receiveRewardLayer.SetActive(false);
                            this._rewardLayer.SetActive(true);
                            this._incompleteLayer.SetActive(true);
                            this._txtTitle.renderer.material.SetFloat("_Alpha", 1f);
                            this._txtGoal.renderer.material.SetFloat("_Alpha", 1f);
                            this._questNPC.color = Color.white;
                            this._progressSprite.color = Color.white;
                            this._progressBGSprite.color = Color.white;
                            break;
                        }
                    case QuestReviewItem.EQUEST_STATE.Reward:
                        {
                            this._incompleteLayer.SetActive(false);
                            this._receiveRewardLayer.SetActive(false);
                            this._completeLayer.SetActive(false);
                            this._rewardLayer.SetActive(true);
                            this._getRewardLayer.SetActive(true);
                            // Only the Reward state starts the badge's tweener; no branch here
                            // stops it.
                            this._getRewardBadge.StartTweener();
                            this._txtTitle.renderer.material.SetFloat("_Alpha", 1f);
                            this._txtGoal.renderer.material.SetFloat("_Alpha", 1f);
                            this._questNPC.color = Color.white;
                            this._progressSprite.color = Color.white;
                            this._progressBGSprite.color = Color.white;
                            break;
                        }
                    case QuestReviewItem.EQUEST_STATE.Clear:
                        {
                            this._getRewardLayer.SetActive(false);
                            this._incompleteLayer.SetActive(false);
                            this._rewardLayer.SetActive(false);
                            this._receiveRewardLayer.SetActive(true);
                            this._completeLayer.SetActive(true);
                            // The text materials are faded through their _Alpha shader property,
                            // while the sprites take the alpha of _kGAIN_COLOR.
                            this._txtTitle.renderer.material.SetFloat("_Alpha", QuestReviewItem._kGAIN_ALPHA);
                            this._txtGoal.renderer.material.SetFloat("_Alpha", QuestReviewItem._kGAIN_ALPHA);
                            this._questNPC.color = this._kGAIN_COLOR;
                            this._progressSprite.color = this._kGAIN_COLOR;
                            this._progressBGSprite.color = this._kGAIN_COLOR;
                            break;
                        }
                }
            }
        }

        private void Awake()
        {
            // Runs before Set can move the on-state object, so the captured z is the one laid out
            // in the scene.
            this._originOnStateLocalZPos = this._toggle.onStateGO.transform.localPosition.z;
        }

        /// <summary>
        /// Throws when data is null, before anything is stored. It also throws when the Id has no
        /// QuestEventData, but by then the owner and record are already stored.
        /// </summary>
        public void Set(QuestReview owner, PlayerPeriodQuestData data)
        {
            if (data == null)
            {
                throw new Exception("PlayerDailyQuestData is null");
            }
            this._owner = owner;
            this._playerDailyQuestData = data;
            this._questData = LocalDatabase.Shared.GetDefinition<QuestEventData>(this._playerDailyQuestData.Id);
            if (this._questData == null)
            {
                throw new Exception("Not found key - " + this._playerDailyQuestData.Id);
            }
            // The grade picks the localized type label and the tag sprite.
            switch (this._playerDailyQuestData.Type)
            {
                case EQUEST_GRADE.DAILY:
                    {
                        this._txtType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_DAILY");
                        this._questBadge.SetSprite("ui_tag_quest_01_01");
                        break;
                    }
                case EQUEST_GRADE.WEEKLY:
                    {
                        this._txtType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_WEEKLY");
                        this._questBadge.SetSprite("ui_tag_quest_01_02");
                        break;
                    }
                default:
                    // Any other grade returns here, leaving the shortcut, texts, progress, reward
                    // preview and state as they were.
                    return;
            }
            // Without a shortcut, the on-state object is moved to the off-state object's z, so
            // both states sit at the same depth; with one, the z captured in Awake is put back.
            if (string.IsNullOrEmpty(this._questData.shortcut))
            {
                this._btnShortcut.SetActive(false);
                this._toggle.onStateGO.transform.SetLocalZ(this._toggle.offStateGO.transform.localPosition.z);
            }
            else
            {
                this._btnShortcut.SetActive(true);
                this._toggle.onStateGO.transform.SetLocalZ(this._originOnStateLocalZPos);
            }
            this._txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText(this._questData.QuestName);
            this._txtGoal.text = TextLocaleDefinition.GetCurrentLocaleText(this._questData.goalType_TextID);
            // Progress is clamped to the goal for display. With GoalValue 5, Count 3 gives "3/5"
            // and a bar value of 0.6; Count 7 gives "5/5" and 1.0.
            int num = (this._playerDailyQuestData.Count > this._questData.GoalValue) ? this._questData.GoalValue : this._playerDailyQuestData.Count;
            this._txtProgress.text = string.Format("{0}/{1}", num, this._questData.GoalValue);
            this._progress.Value = (float)num / (float)this._questData.GoalValue;
            this._questNPC.SetSprite(ResourceManager.Shared.AllFaceCollection, this._questData.npcTexture);
            // The reward preview is filled before SetState, which only toggles the layers and
            // tints around it.
            this.SetRewardInfo(this._questData);
            this.SetState(this._playerDailyQuestData, this._questData);
        }

        /// <summary>
        /// Fills the reward preview from the definition's RewardType and reward_value. The scale
        /// and both labels are reset first because the same row can be Set again with a different
        /// quest, and only some branches write them. RANDOMBOX, for example, shrinks the icon to
        /// 0.7.
        /// </summary>
        private void SetRewardInfo(QuestEventData data)
        {
            EtcUtils.SetRewardTextStyle21(this._rewardNumber, data.RewardType);
            this._reward.transform.localScale = Vector3.one;
            this._rewardName.text = string.Empty;
            this._rewardNumber.text = string.Empty;
            // HERO, WEAPON, BREAD and RING show the star layer with reward_target as its text and
            // hide the count label. RANDOMBOX and ADDSTATITEM show the reward's name. Any other
            // type shows reward_value itself as the number.
            switch (data.RewardType)
            {
                case EREWARD_TYPE.HERO:
                case EREWARD_TYPE.WEAPON:
                    {
                        this._bread.gameObject.SetActive(false);
                        this._reward.gameObject.SetActive(true);
                        EtcUtils.SetMultiReward(this._reward, data.RewardType, data.reward_value);
                        this._txtNumOfReward.gameObject.SetActive(false);
                        this._starLayer.SetActive(true);
                        this._starNumber.text = data.reward_target;
                        break;
                    }
                case EREWARD_TYPE.BREAD:
                    {
                        this._reward.gameObject.SetActive(false);
                        this._txtNumOfReward.gameObject.SetActive(false);
                        // Bread uses its own sprite, so the generic reward sprite is hidden.
                        this._bread.gameObject.SetActive(true);
                        this._starLayer.SetActive(true);
                        EtcUtils.SetMultiReward(this._bread, data.RewardType, data.reward_value);
                        this._starNumber.text = data.reward_target;
                        break;
                    }
                case EREWARD_TYPE.RANDOMBOX:
                    {
                        this._reward.transform.localScale = Vector3.one * 0.7f;
                        this._starLayer.SetActive(false);
                        this._bread.gameObject.SetActive(false);
                        this._reward.gameObject.SetActive(true);
                        EtcUtils.SetMultiReward(this._reward, data.RewardType, data.reward_value);
                        this._txtNumOfReward.gameObject.SetActive(true);
                        this._rewardName.GetComponent<tk2dTextBoxHelper>().StyleData = EtcUtils.GetRewardTextStyle21Not4B(EREWARD_TYPE.RANDOMBOX);
                        // When reward_value is not a key of RandomboxTable, the name stays empty
                        // from the reset above.
                        if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(data.reward_value))
                        {
                            this._rewardName.text = TextLocaleDefinition.GetCurrentLocaleText(GlobalSettingData.Shared.RandomboxTable[data.reward_value].Text);
                        }
                        break;
                    }
                case EREWARD_TYPE.ADDSTATITEM:
                    {
                        this._starLayer.SetActive(false);
                        this._bread.gameObject.SetActive(false);
                        this._reward.gameObject.SetActive(true);
                        EtcUtils.SetMultiReward(this._reward, data.RewardType, data.reward_value);
                        this._txtNumOfReward.gameObject.SetActive(true);
                        this._rewardName.GetComponent<tk2dTextBoxHelper>().StyleData = EtcUtils.GetRewardTextStyle21Not4B(EREWARD_TYPE.ADDSTATITEM);
                        AddStatItemDefinition definition = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(data.reward_value);
                        // A missing definition also leaves the name empty.
                        if (definition != null)
                        {
                            this._rewardName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.Name);
                        }
                        break;
                    }
                case EREWARD_TYPE.RING:
                    {
                        this._bread.gameObject.SetActive(false);
                        this._reward.gameObject.SetActive(true);
                        EtcUtils.SetMultiReward(this._reward, data.RewardType, data.reward_value);
                        this._txtNumOfReward.gameObject.SetActive(false);
                        this._starLayer.SetActive(true);
                        this._starNumber.text = data.reward_target;
                        break;
                    }
                default:
                    {
                        this._starLayer.SetActive(false);
                        this._bread.gameObject.SetActive(false);
                        this._reward.gameObject.SetActive(true);
                        EtcUtils.SetMultiReward(this._reward, data.RewardType, data.reward_value);
                        this._txtNumOfReward.gameObject.SetActive(true);
                        // Only this branch gives the number label text; in every other branch it
                        // stays empty from the reset.
                        this._rewardNumber.text = data.reward_value;
                        break;
                    }
            }
        }

        /// <summary>
        /// IsCleared takes precedence over the count. Otherwise a count below the goal means
        /// Progress, and a count at or over it means Reward. With GoalValue 5, Count 4 gives
        /// Progress, Count 5 or 6 gives Reward, and any count with IsCleared set gives Clear.
        /// </summary>
        private void SetState(PlayerPeriodQuestData playerDailyQuestData, QuestEventData questEventData)
        {
            if (playerDailyQuestData.IsCleared)
            {
                this.QuestState = QuestReviewItem.EQUEST_STATE.Clear;
                return;
            }
            if (playerDailyQuestData.Count < questEventData.GoalValue)
            {
                this.QuestState = QuestReviewItem.EQUEST_STATE.Progress;
                return;
            }
            this.QuestState = QuestReviewItem.EQUEST_STATE.Reward;
        }

        /// <summary>
        /// Sends the claim for this row's quest Id, and OnResponse handles the reply.
        /// UpdatePlayerPeriodQuest is called right after the request is issued, not from the reply.
        /// </summary>
        private void OnClickRequestReward()
        {
            Hashtable hashtable = NetHelper.PlayerIdParam;
            hashtable.Add("questid", this._playerDailyQuestData.Id);
            NetCommunicator.NewRequest("periodquest_success", hashtable, "dailyquestsuccess", null, new NetCommunicator.ResponseDelegate(this.OnResponse)).Call(true);
            QuestEventManager.Inst.UpdatePlayerPeriodQuest();
        }

        /// <summary>
        /// Handles the claim reply, and ignores a reply whose IsSucceed is false. Otherwise it
        /// reads the periodquest_success table key by key, so the order of keys does not matter and
        /// absent keys keep their defaults.
        /// </summary>
        private void OnResponse(NetCommunicator.Response res)
        {
            if (res.IsSucceed)
            {
                EREWARD_TYPE rewardType = EREWARD_TYPE.NONE;
                string reward_value = null;
                bool succeeded = false;
                Hashtable hashtable = res.JsonHash["periodquest_success"] as Hashtable;
                foreach (string key in hashtable.Keys)
                {
                    switch (key)
                    {
                        case "reward_type":
                            {
                                string rewardTypeName = (string)hashtable["reward_type"];
                                // A type name that is not a member of EREWARD_TYPE leaves
                                // rewardType at NONE, which later sends the reply down the failure
                                // path.
                                if (Enum.IsDefined(typeof(EREWARD_TYPE), rewardTypeName))
                                {
                                    rewardType = (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), rewardTypeName);
                                }
                                break;
                            }
                        case "reward_value":
                            {
                                reward_value = (string)hashtable["reward_value"];
                                break;
                            }
                        // This key is matched exactly as the server spells it. Changing the
                        // spelling here would leave succeeded false, and every claim would fall through
                        // to the failure message.
                        case "suceess":
                            {
                                succeeded = (bool)hashtable["suceess"];
                                // IsCleared is only ever set to true here; a false flag does not
                                // reset it.
                                if (succeeded)
                                {
                                    this._playerDailyQuestData.IsCleared = succeeded;
                                }
                                break;
                            }
                    }
                }
                // A reward popup needs all three: the success flag, a non-empty reward_value and a
                // known reward type.
                if (succeeded && !string.IsNullOrEmpty(reward_value) && rewardType != EREWARD_TYPE.NONE)
                {
                    // This checks the quest definition's reward type, not the type in the reply.
                    // For a random box the opening animation plays first; its completion callback
                    // closes it and then shows the reward popup. The callback captures pop so it
                    // can close that same popup.
                    if (this._questData.RewardType == EREWARD_TYPE.RANDOMBOX)
                    {
                        RandomBoxOpenAni pop = PopupUIManager.Shared.CreatePopup(PopupType.RandomBoxOpenAni, true).GetComponent<RandomBoxOpenAni>();
                        pop.Set(this._questData.reward_value, delegate()
                        {
                            pop.Exit();
                            this.SetRewardPopup(rewardType, reward_value);
                        });
                    }
                    else
                    {
                        this.SetRewardPopup(rewardType, reward_value);
                    }
                    // This path returns without calling SetState, so the row's layers are not
                    // refreshed here.
                    return;
                }
                // Reached when any of the three values is missing. If the flag was true, IsCleared
                // is already set and SetState shows Clear, yet the failure message still appears.
                this.SetState(this._playerDailyQuestData, this._questData);
                SimpleMessageBoxPopup simpleMessageBoxPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
                simpleMessageBoxPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_FAIL_TITLE");
                simpleMessageBoxPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_FAIL_DESC");
                simpleMessageBoxPopup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
                simpleMessageBoxPopup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
                simpleMessageBoxPopup.OnClose = delegate(Popup p, PopupResult result)
                {
                    p.Exit();
                };
            }
        }

        /// <summary>
        /// Shows the completion popup for the reward in the reply. HERO, BREAD and RING search the
        /// player's owned items for reward_value; WEAPON and ADDSTATITEM look it up in
        /// LocalDatabase. When no match is found, no popup is shown. Only HERO and WEAPON add to a
        /// collection.
        /// </summary>
        private void SetRewardPopup(EREWARD_TYPE rewardType, string reward_value)
        {
            switch (rewardType)
            {
                case EREWARD_TYPE.HERO:
                    {
                        BattleUnitDefinition battleUnitDefinition = null;
                        // The first owned unit whose key matches is used; any later duplicate is
                        // never reached.
                        foreach (BattleUnitDefinition ownedUnit in PlayerInfo.Shared.ownUnits)
                        {
                            if (ownedUnit.key == reward_value)
                            {
                                battleUnitDefinition = ownedUnit;
                                break;
                            }
                        }
                        if (battleUnitDefinition != null)
                        {
                            CollectionData.AddToCollection(battleUnitDefinition.character);
                            PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)

                                .GetComponent<SingleRewardPopup>()
                                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))

                                .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(battleUnitDefinition.character.name))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                                .SetUnit(battleUnitDefinition);

                        }
                        break;
                    }
                case EREWARD_TYPE.WEAPON:
                    {
                        OwnedWeaponDefinition definition = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(reward_value);
                        if (definition != null)
                        {
                            WeaponCollectionData.AddToCollection(definition.weaponDefinition);
                            PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)

                                .GetComponent<SingleRewardPopup>()
                                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))

                                .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(definition.weaponDefinition.name))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                                .SetWeapon(definition.weaponDefinition);
                        }
                        break;
                    }
                case EREWARD_TYPE.BREAD:
                    {
                        OwnedBreadDefinition ownedBreadDefinition = null;
                        foreach (OwnedBreadDefinition ownedBread in PlayerInfo.Shared.ownBreads)
                        {
                            if (ownedBread.keyname == reward_value)
                            {
                                ownedBreadDefinition = ownedBread;
                                break;
                            }
                        }
                        if (ownedBreadDefinition != null)
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)
                                .GetComponent<SingleRewardPopup>()

                                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))

                                .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(ownedBreadDefinition.breadDefinition.name))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                                .SetImage(ownedBreadDefinition.breadDefinition.textureName, LobbyUIManager.Shared.allBreadCollection, new Vector2(3f, 3f))
                                .SetStar(ownedBreadDefinition.breadDefinition.grade);
                        }
                        break;
                    }
                case EREWARD_TYPE.ADDSTATITEM:
                    {
                        AddStatItemData addStatItem = LocalDatabase.Shared.GetDefinition<AddStatItemData>(reward_value);
                        if (addStatItem != null)
                        {
                            PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)
                                .GetComponent<SingleRewardPopup>()

                                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))

                                .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(addStatItem.Definition.Name))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                                .SetImage(addStatItem.Definition.Texture, LobbyUIManager.Shared.allAddStatCollection, Vector2.one);
                        }
                        break;
                    }
                case EREWARD_TYPE.RING:
                    {
                        OwnedRingDefinition ownedRingDefinition = null;
                        foreach (OwnedRingDefinition ownedRing in PlayerInfo.Shared.ownRings)
                        {
                            // Rings are matched by the key name their definition reports.
                            if (ownedRing.GetDefinitionKeyName() == reward_value)
                            {
                                ownedRingDefinition = ownedRing;
                                break;
                            }
                        }
                        if (ownedRingDefinition != null)
                        {
                            // The chain calls SetUpperLabel twice. The first call passes an empty
                            // string; the last passes the ring's localized name when IsAppraise is
                            // true, otherwise the TEXT_RING_UNCONFIRMED text.
                            PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)
                                .GetComponent<SingleRewardPopup>()

                                .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))

                                .SetUpperLabel(string.Empty)
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                                .SetImage(ownedRingDefinition.ringDefinition.textureName, LobbyUIManager.Shared.allRingCollection, Vector2.one * 3f)

                                .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(ownedRingDefinition.IsAppraise ? ownedRingDefinition.ringDefinition.name : "TEXT_RING_UNCONFIRMED"));

                        }
                        break;
                    }
                default:
                    {
                        // Any other type takes its texture from EtcUtils and shows reward_value as
                        // the lower label in the type's style.
                        string singleRewardTextureName = EtcUtils.GetSingleRewardTextureName(rewardType, reward_value);
                        PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false)

                            .GetComponent<SingleRewardPopup>()
                            .SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))
                            .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
                            .SetUpperLabel(string.Empty)
                            .SetImage(singleRewardTextureName, Vector2.one)
                            .SetLowerLabel(reward_value, EtcUtils.GetRewardTextStyle27(rewardType));

                        break;
                    }
            }
        }

        /// <summary>
        /// Closes the owning list before following the quest's shortcut string.
        /// </summary>
        private void OnClickShortCut()
        {
            this._owner.tk2dEvent_Exit();
            EtcUtils.ShortCut(this._questData.shortcut);
        }

        /// <summary>
        /// Visual states of a row, chosen by SetState and applied by the QuestState setter.
        /// </summary>
        private enum EQUEST_STATE
        {
            Progress,
            Reward,
            Clear
        }
    }
