/*
 * Runs scripted meta-game tutorials that walk the player through the lobby and party screens.
 * ExecuteMethod stores the cutscene id and completion callback, marks a tutorial as playing, turns
 * off the popup exit button and lobby scrolling, and then dispatches on the EMETHOD value to a
 * start routine. Each flow chains its steps through callbacks: dialogue popups from
 * OnDialogueEvent, highlight boxes from GetEventBox whose click handler runs the next step, and
 * MuInterval delays during which tk2d input is switched off. Most flows shown here end with
 * NetRequest_SetPlayerCutscene, whose success callback is usually OnFinished; OnFinished restores
 * the UI flags and calls the stored callback. The static IsPlayingTutorial and _cutsceneID are
 * shared by every instance, and _onEnterStag holds the step to run once the stage is entered.
 */
using MATSDK;
using System.Collections;
using UnityEngine;

namespace Cutscene.Meta
{
    public partial class Methods
    {
        #region DefaultValue

        //Log
        private const string _kTAG = "<Meta Tutorial> ";
        /// <summary>
        /// Static, so any code can ask whether a tutorial is running. ExecuteMethod sets it to true
        /// and OnFinished sets it to false; Clear leaves it as it is.
        /// </summary>
        public static bool IsPlayingTutorial = false;
        /// <summary>
        /// Completion callback passed to ExecuteMethod. OnFinished invokes it after the tutorial
        /// state has been reset, and Clear drops it without invoking it.
        /// </summary>
        private VoidDelegate _onFinished;
        /// <summary>
        /// Static, so CurrentCutSceneID can expose it without an instance. It holds the id from
        /// ExecuteMethod until OnFinished resets it, and the network and analytics calls read it.
        /// </summary>
        private static string _cutsceneID;
        
        /// <summary>
        /// Dialogue popup most recently opened by OnDialogueEvent. Clear and OnFinished exit it and
        /// null it, so a later null check does not act on a closed popup.
        /// </summary>
        private DialogueManager DM;
        /// <summary>
        /// Continuation for the stage-entry step. GameStart and the setting flow assign it, and
        /// OnEnterStage runs it once and then nulls it.
        /// </summary>
        private VoidDelegate _onEnterStag;

        #endregion
        #region Execute

        /// <summary>
        /// Sets all shared state before the switch, because the start routines and their network
        /// requests read _cutsceneID and _onFinished later. An EMETHOD value with no case starts no
        /// routine, but the tutorial flags set above stay set until OnFinished runs.
        /// </summary>
        public void ExecuteMethod(EMETHOD type, string cutsceneID, VoidDelegate onFinished)
        {
            // Debug builds only: logs each started cutscene id with the tag prefix.
            if (Config.IsDebug)
            {
                Debug.LogWarning(_kTAG + cutsceneID);
            }

            // Both values are overwritten on every call, so starting a second tutorial replaces
            // the first one's callback and id.
            _onFinished = onFinished;
            _cutsceneID = cutsceneID;

            IsPlayingTutorial = true;

            // Stops the player from leaving popups by the exit button while guided; OnFinished
            // turns it back on.
            PopupUIManager.Shared.ExitButtonEnable = false;

            SetDisableLobbyScroll();

            switch (type)
            {
                case EMETHOD.CUTSCENE_TUTORIAL_GAME_START_DEFAULT:
                    GameStart();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_GYPSI:
                    StartGipsyTuto();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_PVP:
                    StartPvP();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_DOC:
                    LearnDungeonStart();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_HARD_UNLOCK:
                    StartHardUnlock();
                    break;

                case EMETHOD.CUTSCENE_BREAD_UNLOCK:
                    StartBreadUnlock();
                    break;

                case EMETHOD.CUTSCENE_CBT_END:
                    CBTBuildFinished();
                    break;

                case EMETHOD.CUTSCENE_RAID_UNLOCK:
                    RaidUnlock();
                    break;

                case EMETHOD.CUTSCENE_PRACTICE_UNLOCK:
                    PracticeUnlock();
                    break;

                case EMETHOD.CUTSCENE_SAVE_HERO:
                    SaveHero();
                    break;

                case EMETHOD.SOUL_UNLOCK:
                    SoulUnlock();
                    break;

                case EMETHOD.CUTSCENE_TUTO_EXCEED_1:
                    Start_TutoExceed01();
                    break;

                case EMETHOD.CUTSCENE_TUTO_SOUL:
                    Start_TutoSoul();
                    break;

                case EMETHOD.CUTSCENE_TUTO_EXCEED_2:
                    Start_TutoExceed02();
                    break;

                case EMETHOD.CUTSCENE_TUTO_SET:
                    Start_TutoSet01();
                    break;

                case EMETHOD.CUTSCENE_TUTO_SHOP:
                    Start_TutoShop();
                    break;

                case EMETHOD.CUTSCENE_TUTO_TRAIN_1:
                    Start_TutoTrain01();
                    break;

                case EMETHOD.CUTSCENE_TUTO_RETURN_1:
                    Start_TutoReturn01();
                    break;

                // Two enum values share one routine; the same applies to the two skill-equip
                // values below.
                case EMETHOD.CUTSCENE_TUTO_GRADEUP_1:
                case EMETHOD.CUTSCENE_GRADEUP_1:
                    Start_TutoGradeup01();
                    break;

                case EMETHOD.CUTSCENE_TUTO_SKILL_EQUIP:
                case EMETHOD.CUTSCENE_TUTORIAL_SKILL_EQUIP:
                    Start_TutoSkillEquip();
                    break;

                case EMETHOD.CUTSCENE_TUTO_LEON_SET:
                    Start_TutoLeonSet();
                    break;

                case EMETHOD.CUTSCENE_TUTO_COMPLETE:
                    Start_TutoComplete();
                    break;

                case EMETHOD.CUTSCENE_TUTO_WEAPON:
                    Start_TutoWeapon();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_FRIEND:
                    Start_TutoFriend();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_SISROOM:
                    Start_TutoSisroom();
                    break;

                case EMETHOD.CUTSCENE_TUTO_LIBRARY:
                    TutoLibrary_Start();
                    break;

                case EMETHOD.CUTSCENE_TUTO_BOOKROOM:
                    TutoHerostory_Start();
                    break;

                case EMETHOD.GUARDIAN_UNLOCK:
                    TekkenUnlock();
                    break;

                case EMETHOD.CUTSCENE_TUTO_GUARDIAN:
                    TekkenTuto_Start();
                    break;

                case EMETHOD.CUTSCENE_TUTO_MAP:
                    Start_TutoMap();
                    break;

                case EMETHOD.CUTSCENE_TUTO_SECRET:
                    Start_TutoSecret();
                    break;

                case EMETHOD.CUTSCENE_TUTO_FRUIT_ROOT1:
                    Start_TutoFruit_A();
                    break;

                case EMETHOD.CUTSCENE_TUTO_FRUIT_ROOT2:
                    Start_TutoFruit_B();
                    break;

                case EMETHOD.CUTSCENE_TUTO_POINT_SHOP:
                    Start_TutoPointShop();
                    break;

                case EMETHOD.CUTSCENE_TUTORIAL_CLEAR_REWARD:
                    Start_TutoClearReward();
                    break;
            }
        }

        /// <summary>
        /// Drops both callbacks and closes any open dialogue without running OnFinished.
        /// IsPlayingTutorial, the exit button, lobby scrolling and _cutsceneID therefore keep their
        /// tutorial-time values.
        /// </summary>
        public void Clear()
        {
            _onFinished = null;
            _onEnterStag = null;

            if (DM != null)
            {
                DM.Exit();
                DM = null;
            }
        }

        /// <summary>
        /// Read-only view of the static id. It is reset in OnFinished, so after a tutorial
        /// completes it no longer holds the finished id.
        /// </summary>
        public static string CurrentCutSceneID
        {
            get { return _cutsceneID; }
        }

        #endregion

        /// <summary>
        /// The steps run in a fixed order. The analytics event goes first, while _cutsceneID still
        /// holds the id. The UI flags are restored and the dialogue is closed next, so the stored
        /// callback sees a finished tutorial with the id already cleared. The asset unload runs
        /// last.
        /// </summary>
        private void OnFinished()
        {
            EventAnalysisManager.Inst.SendEvent(
                EventAnalysisManager.EEVENT_ID.Tutorial_Step, 
                EventAnalysisManager.EPARAM_TYPE.Tutorial, 
                _cutsceneID);

            IsPlayingTutorial = false;

            PopupUIManager.Shared.ExitButtonEnable = true;

            SetEnableLobbyScroll();

            if (DM != null)
            {
                DM.Exit();
                DM = null;
            }

            // Cleared before the callback, so a tutorial started from inside the callback can set
            // its own id without it being wiped afterwards.
            _cutsceneID = string.Empty;

            if (_onFinished != null)
            {
                _onFinished.Invoke();
            }

            // Asks Unity to release assets that are no longer referenced, such as those of the
            // popups just closed.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Creates a new highlight popup on each call, so every step builds and configures its own
        /// box.
        /// </summary>
        private MetaTutorialEventBox GetEventBox()
        {
            return PopupUIManager.Shared.CreatePopup(
                    PopupType.MetaTutorialEventBox, true).GetComponent<MetaTutorialEventBox>();
        }

        #region NetworkSet
        /// <summary>
        /// Records the cutscene as done on the server. For a cutscene whose data ExecuteInfo is the
        /// game-start default, it returns at once, so onSucceed (OnFinished included) is never
        /// invoked. If the request fails, nothing is recorded locally and onSucceed is not called,
        /// which leaves the flow waiting.
        /// </summary>
        private void NetRequest_SetPlayerCutscene(string cutsceneID, VoidDelegate onSucceed = null, bool useShotLoading = true)
        {
            if (CutsceneData.GetValue(cutsceneID).ExecuteInfo == "CUTSCENE_TUTORIAL_GAME_START_DEFAULT")
                return;

			Hashtable parameters = NetHelper.PlayerIdParam;
            // Adds the cutscene id to the player-id parameter table sent to the server.
            parameters["cutscene_id"] = cutsceneID;

            NetCommunicator
                .NewRequest("set_playercutscene", parameters, "set_player_cutscene", null, (NetCommunicator.Response r) =>
                    {
                        if (r.IsSucceed)
                        {
                            // The id is added to the local record only after the server succeeds,
                            // and before onSucceed, so the callback already sees it as played.
                            PlayerCutsceneData.Add(cutsceneID);

                            if (onSucceed != null)
                            {
                                onSucceed();
                            }

                            // MATSDK measurement event reported after the callback, with the id
                            // appended to a fixed prefix.
                            MATBinding.MeasureEvent("FINISH : " + cutsceneID);
                        }
                    }).Call(useShotLoading);
        }

        #endregion

        #region CreatePopup

        /// <summary>
        /// Builds a confirm-style message box from locale keys, with the same locale text for OK
        /// and Cancel. Any close result exits the popup and then runs onFinish, so the flow
        /// continues whichever button is pressed.
        /// </summary>
        private void CreatePopup(string titleID, string messageID, VoidDelegate onFinish)
        {
            SimpleMessageBoxPopup popup =
                PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

            popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText(titleID);
            popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText(messageID);
            popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
            popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
            popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
            popup.OnClose += delegate(Popup p, PopupResult result)
            {
                p.Exit();
                if (onFinish != null)
                    onFinish();
            };
        }

        /// <summary>
        /// Opens a dialogue popup and plays the given dialogue id. When the dialogue ends,
        /// isDestroy chooses between a full Exit and Exit_DontDestroy.
        /// </summary>
        private void OnDialogueEvent(string id, VoidDelegate onFinish, bool isDestroy = false)
        {
            DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
            DM.Play(id, delegate()
            {
                if (DM != null)
                {
                    if (isDestroy)
                    {
                        DM.Exit();           
                    }
                    else
                    {
                        DM.Exit_DontDestroy();
                    }
                }

                if (onFinish != null)
                {
                    onFinish();
                    // The delegate captures onFinish, so nulling it here means a repeated
                    // end-of-dialogue callback does not advance the flow twice.
                    onFinish = null;
                }
            });
        }

        #endregion
        #region GachaTuto

        /// <summary>
        /// Linear search of the gacha shop category for the goods whose Keyname matches. It returns
        /// the first match, or null when none exists.
        /// </summary>
        private ShopCategoryGoods GachaTutoGoods
        {
            get
            {
                ShopCategoryGoods result = null;

                foreach (ShopCategoryGoods g in ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_GACHA))
                {
                    if (g.Keyname == "GACHA_CHA_C")
                    {
                        result = g;
                        break;
                    }
                }

                return result;
            }
        }

        #endregion
        #region LobbyScroll

        /// <summary>
        /// A no-op when no lobby UI manager exists; otherwise forceStop halts lobby scrolling
        /// during the tutorial.
        /// </summary>
        private void SetDisableLobbyScroll()
        {
            if (LobbyUIManager.Shared != null)
            {
                LobbyUIManager.Shared.forceStop = true;
            }
        }

        /// <summary>
        /// Counterpart called from OnFinished; it is likewise skipped when there is no lobby
        /// manager.
        /// </summary>
        private void SetEnableLobbyScroll()
        {
            if (LobbyUIManager.Shared != null)
            {
                LobbyUIManager.Shared.forceStop = false;
            }
        }

        #endregion
        #region Common

        /// <summary>
        /// Picks the entry point from the current screen so the guide starts wherever the player
        /// already is. The checks run in this order: if StartStory is active, the party screen is
        /// open and the stage continuation runs directly; if the direct buttons show the stage
        /// group, the guide goes to season select; if EnterStage is visible, it goes to stage
        /// entry; otherwise it starts from the lobby button.
        /// </summary>
        private void GoToPartySelect()
        {
            if (SimpleTargetFinder.GetFinder("StartStory") != null &&
                SimpleTargetFinder.GetFinder("StartStory").gameObject.activeSelf)
            {
                OnEnterStage();
                return;
            }

            if (PlayerInfoBar.Shared.EnableDirectBtnGroup == PlayerInfoBar.BtnGroupStatus.Stage)
            {
                GoToSeasonSelect();
                return;
            }

            if (SimpleTargetFinder.GetFinder("EnterStage") != null &&
                SimpleTargetFinder.GetFinder("EnterStage").gameObject.activeSelf)
            {
                GoToEnterStage();
                return;
            }

            GoToGameStart();
        }

        /// <summary>
        /// Input is switched off before the battle transition starts. GoToSeasonSelect switches it
        /// back on from the transition's completion callback.
        /// </summary>
        private void GoToGameStart()
        {
            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("GameStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                AudioManager.Shared.Play("SND_START_BUTTON2");
                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.GoToBattle(delegate()
                {
                    GoToSeasonSelect();
                });
            });
        }

        /// <summary>
        /// Re-enables input that an earlier step turned off, then highlights the story entry
        /// button.
        /// </summary>
        private void GoToSeasonSelect()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("EnterStory").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                GoToStageSelect();
            });
        }

        /// <summary>
        /// The new season popup needs time to lay out, so input stays off for a 1-second MuInterval
        /// before the popup scrolls to EPISODE_1_4 and the item is highlighted. After the click,
        /// input goes off again for another 1-second wait before stage entry is shown.
        /// </summary>
        private void GoToStageSelect()
        {
            EpisodeSeasonSelectUI popup = PopupUIManager.Shared.CreatePopup(PopupType.EpisodeSeasonSelectUI, false).GetComponent<EpisodeSeasonSelectUI>();

            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique(delegate(int runcount)
            {
                tk2dUIManager.Instance.InputEnabled = true;
                popup.FindSeasonView(EpisodeSeasonType.EPISODE_1_4);

                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("SeasonSelectItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
                box.SetOnClick(delegate()
                {
                    SimpleTargetFinder.GetFinder("SeasonSelectItem").GetComponent<EpisodeSeasonSelectItem>().OnStartBtnClick();

                    tk2dUIManager.Instance.InputEnabled = false;

                    MuInterval.SetUnique(delegate(int runcount2)
                    {
                        GoToEnterStage();
                    }, 1.0f);
                });
            }, 1.0f);
        }

        /// <summary>
        /// OnEnterStage is subscribed to OnPlay before Play is called, so the stored continuation
        /// runs when the stage actually starts.
        /// </summary>
        private void GoToEnterStage()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("EnterStage").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                StageSelectUIManager.Shared.OnPlay += OnEnterStage;
                StageSelectUIManager.Shared.Play();
            });
        }

        /// <summary>
        /// Runs the stored continuation at most once; later OnPlay notifications find it null and
        /// do nothing.
        /// </summary>
        private void OnEnterStage()
        {
            if (_onEnterStag != null)
            {
                _onEnterStag();
                _onEnterStag = null;
            }
        }
        #endregion

        #region GameStart

        /// <summary>
        /// Stores the last step as the stage-entry continuation, then routes the player to the
        /// party screen from wherever they are.
        /// </summary>
        private void GameStart()
        {
            _onEnterStag = GameStart_LastStep;

            GoToPartySelect();
        }

        /// <summary>
        /// Parameterless overload so the step fits VoidDelegate. Passing true means the cutscene is
        /// recorded but OnFinished is not chained.
        /// </summary>
        private void GameStart_LastStep()
        {
            GameStart_LastStep(true);
        }

        /// <summary>
        /// Final party-screen step. Example: with a preset of "A", "", "B", the count is 2, so
        /// after a 0.5-second wait GameStart_WrongPresetException fills a slot and calls back with
        /// noFinish false. That second pass chains OnFinished; the first pass, with true, records
        /// the cutscene only.
        /// </summary>
        private void GameStart_LastStep(bool noFinish)
        {
            // Only the ALL or FRIEND category proceeds; in any other category the step returns
            // without a highlight and the guide stops here.
            if (!(PartySelectUI.Shared.CurrentCategoryType == PartySelectUI.CategoryType.ALL || PartySelectUI.Shared.CurrentCategoryType == PartySelectUI.CategoryType.FRIEND))
                return;

            // Players owning fewer than three units also get no highlight, since a three-unit
            // party cannot be formed.
            if (PlayerInfo.Shared.ownUnits.Count < 3)
                return;

            int unitCount = 0;
            // Empty or null preset slots are not counted.
            foreach (string s in PartySelectUI.Shared._preset.PartyIDList)
            {
                if (!string.IsNullOrEmpty(s))
                    unitCount++;
            }

            if (unitCount < 3)
            {
                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique(delegate(int runcount)
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    GameStart_WrongPresetException();
                }, 0.5f);
                return;
            }

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("StartStory").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                // The party start is triggered before the cutscene is recorded, so the battle
                // begins whether or not the network call succeeds.
                PartySelectUI.Shared.BtnStart();

                if (noFinish)
                {
                    NetRequest_SetPlayerCutscene(_cutsceneID, null);
                }
                else
                {
                    NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                }
                
            });
        }

        /// <summary>
        /// Scrolls the party list to an unselected character and highlights it. If no
        /// PartySelectUIUnitInfo target is found, the method returns and the flow stops with no
        /// further step.
        /// </summary>
        private void GameStart_WrongPresetException()
        {
            PartySelectUI.Shared.FindUnselectedCharacter();

            GameObject go = SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo");
            if (go == null)
                return;

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(go.renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                PartySelectUIUnitInfo unitInfo = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
                // SendMessage invokes BtnSelected on the component by name, just as the player's
                // own tap would.
                unitInfo.SendMessage("BtnSelected");

                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique(delegate(int runcount)
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    GameStart_LastStep(false);
                }, 0.5f);
            });
        }
        #endregion
        #region Setting

        /// <summary>
        /// Shows the opening dialogue, then guides from the lobby start button to season select.
        /// The stage-entry continuation is set inside the click handler, after the battle
        /// transition has been requested.
        /// </summary>
        private void StartSetting()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SETTING_1_1", delegate()
            {
                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("GameStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
                box.SetOnClick(delegate()
                {
                    AudioManager.Shared.Play("SND_START_BUTTON2");
                    tk2dUIManager.Instance.InputEnabled = false;
                    LobbyUIManager.Shared.GoToBattle(delegate()
                    {
                        GoToSeasonSelect();
                    });

                    _onEnterStag = Setting_03;
                });

            });
        }
        /// <summary>
        /// When FindUnselectedCharacter returns false for this unit, the selection highlight is
        /// skipped and the flow goes straight to Setting_04.
        /// </summary>
        private void Setting_03()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SETTING_1_2", delegate()
            {
                if (!PartySelectUI.Shared.FindUnselectedCharacter("CHA_AR_1_2"))
                {
                    Setting_04();
                    return;
                }

                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
                box.SetOnClick(delegate()
                {
                    PartySelectUIUnitInfo unitInfo = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
                    unitInfo.SendMessage("BtnSelected");

                    tk2dUIManager.Instance.InputEnabled = false;

                    MuInterval.SetUnique(delegate(int runcount)
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        Setting_04();
                    }, 0.5f);
                });
            });
        }

        /// <summary>
        /// Same pattern for a second unit: the highlight and the 0.5-second wait are used only when
        /// FindUnselectedCharacter reports true.
        /// </summary>
        private void Setting_04()
        {
            if (!PartySelectUI.Shared.FindUnselectedCharacter("CHA_PR_1_2"))
            {
                Setting_05();
                return;
            }

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                PartySelectUIUnitInfo unitInfo = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
                unitInfo.SendMessage("BtnSelected");

                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique(delegate(int runcount)
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    Setting_05();
                }, 0.5f);
            });
        }

        /// <summary>
        /// On success, OnFinished runs before BtnStart, so the tutorial state is already cleared
        /// when the party starts.
        /// </summary>
        private void Setting_05()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SETTING_1_3", delegate()
            {
                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("StartStory").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
                box.SetOnClick(delegate()
                {
                    NetRequest_SetPlayerCutscene(_cutsceneID, delegate()
                    {
                        OnFinished();
                        PartySelectUI.Shared.BtnStart();
                    });
                });
            });
        }

        #endregion
        #region FourthStep

        /// <summary>
        /// Calls the server's hero-training tutorial endpoint, then records the cutscene and
        /// finishes. If the first request fails, neither call follows.
        /// </summary>
        private void GetPartyData()
        {
            Hashtable parameters = NetHelper.PlayerIdParam;

            NetCommunicator.NewRequest("hero_training_tutorial_1", parameters, "hero_training_tutorial_1", null, (NetCommunicator.Response r) =>
                {
                    if (r.IsSucceed)
                    {
                        NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                    }
                }).Call(true);
        }

        #endregion
        #region PartyManage

        /// <summary>
        /// Input is switched off once the dialogue ends; PartyManage_01 switches it back on as its
        /// first step.
        /// </summary>
        private void StartPartyManage()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_PARTY_1", delegate()
            {
                tk2dUIManager.Instance.InputEnabled = false;
                PartyManage_01();
            });
        }

        /// <summary>
        /// Input is switched off during the click so the party-manage screen can open;
        /// PartyManage_02 runs from that transition's callback and re-enables input.
        /// </summary>
        private void PartyManage_01()
        {
            tk2dUIManager.Instance.InputEnabled = true;
            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("PartyManager").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                AudioManager.Shared.Play("SND_MESSAGE_CHECK");

                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.tk2dEvent_UnitManage(PartyManage_02);
            });
        }

        /// <summary>
        /// Scrolls to a fixed unit and highlights it. On click, the unit's new label is hidden and
        /// the unit is marked as seen, its definition is reloaded from the local database, and its
        /// info popup opens.
        /// </summary>
        private void PartyManage_02()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            PartyManageUIManager.Shared.FindTutorialCharacter("CHA_AR_2_1");

            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("PartyUnit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0.0f, 0.0f, 0.0f, 0.0f, true);
            box.SetOnClick(delegate()
            {
                PartyLayoutItem partyItem = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                partyItem.goNewLabel.gameObject.SetActive(false);
                LocalNewController.Shared.AddOldList(LocalNewController.NewType.Unit, new string[] { partyItem.UnitDefinition.key });
                partyItem.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(partyItem.UnitDefinition.key);

                UnitInfo unitInfo = PopupUIManager.Shared.CreatePopup(PopupType.UnitInfo, false).GetComponent<UnitInfo>();
                unitInfo.SetInfo(partyItem.UnitDefinition);

                PartyManage_03();
            });
        }

        /// <summary>
        /// Waits 1 second with input off so the unit info popup can appear, then shows the closing
        /// dialogue, records the cutscene, and finishes.
        /// </summary>
        private void PartyManage_03()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique(delegate(int runcount)
            {
                tk2dUIManager.Instance.InputEnabled = true;
                OnDialogueEvent("DIALOGUES_TUTORIAL_PARTY_2", delegate()
                {
                    NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                });
            }, 1f);
        }

        #endregion
        #region WeaponEquip

        /// <summary>
        /// If the party-manage screen is not open, it opens the screen and repeats the
        /// unit-selection steps of PartyManage_02 before the weapon steps. Otherwise it goes
        /// straight to the weapon steps, on the assumption that the unit info is already shown.
        /// </summary>
        private void StartWeaponEquip()
        {
            if (PartyManageUIManager.Shared == null)
            {
                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.tk2dEvent_UnitManage(delegate()
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    PartyManageUIManager.Shared.FindTutorialCharacter("CHA_AR_2_1");

                    PartyLayoutItem partyItem = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                    partyItem.goNewLabel.gameObject.SetActive(false);
                    LocalNewController.Shared.AddOldList(LocalNewController.NewType.Unit, new string[] { partyItem.UnitDefinition.key });
                    partyItem.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(partyItem.UnitDefinition.key);

                    UnitInfo unitInfo = PopupUIManager.Shared.CreatePopup(PopupType.UnitInfo, false).GetComponent<UnitInfo>();
                    unitInfo.SetInfo(partyItem.UnitDefinition);

                    WeaponEquip_01();
                });
            }
            else
            {
                WeaponEquip_01();
            }
        }

        private void WeaponEquip_01()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_1_1", delegate()
            {
                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_Weapon").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
                box.SetOnClick(delegate()
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    UnitInfo unitInfo = SimpleTargetFinder.GetFinder("UnitInfo_Weapon").GetComponent<UnitInfo>();
                    // Opens the weapon-change screen for the selected unit; the next step waits
                    // for it to appear.
                    unitInfo.tk2dEvent_ChangeWeapon();

                    WeaponEquip_02();
                });
            });
        }

        /// <summary>
        /// A 2-second wait with input off lets the weapon screen appear. After the dialogue, the
        /// list scrolls to a fixed weapon definition, and its view is highlighted and selected by
        /// message.
        /// </summary>
        private void WeaponEquip_02()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique(delegate(int runcount)
            {
                tk2dUIManager.Instance.InputEnabled = true;

                OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_1_2", delegate()
                {
                    WeaponManageUI weaponUI = SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>();
                    BattleWeaponDefinition WPDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>("WEP_BO_2_1");
                    weaponUI.FindWeapon(WPDef);

                    MetaTutorialEventBox box = GetEventBox();
                    box.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
                    box.SetOnClick(delegate()
                    {
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                        WeaponUI_WeaponView v = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView").GetComponent<WeaponUI_WeaponView>();
                        v.SendMessage("OnSelect");

                        WeaponEquip_03();
                    });
                });
            }, 2);
        }

        /// <summary>
        /// The equip continuation is assigned to OnEquipDelegate before OnEquip_TutoOnly is sent,
        /// so it is in place when the equip completes. The cutscene id is passed along with the
        /// message.
        /// </summary>
        private void WeaponEquip_03()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique(delegate(int runcount){
                tk2dUIManager.Instance.InputEnabled = true;

                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView_Equip").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
                box.SetOnClick(delegate()
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>().OnEquipDelegate = WeaponEquip_04;
                    WeaponUI_WeaponView v = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView").GetComponent<WeaponUI_WeaponView>();
                    v.SendMessage("OnEquip_TutoOnly", _cutsceneID);
                });
            },0.5f);
        }

        /// <summary>
        /// Closes the weapon screen, the unit info popup and the party-manage screen in that order,
        /// then moves to WeaponEquip_07.
        /// </summary>
        private void WeaponEquip_04()
        {
            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("WeaponManageUI").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
            box.SetOnClick(delegate()
            {
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>().Exit();
                SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().Exit();
                PartyManageUIManager.Shared.tk2dEvent_Exit();
                WeaponEquip_07();
            });
        }

        /// <summary>
        /// Waits 2 seconds with input off, then highlights the unit info popup; the click closes it
        /// and continues with WeaponEquip_06.
        /// </summary>
        private void WeaponEquip_05()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique(delegate(int runcount)
            {
                tk2dUIManager.Instance.InputEnabled = true;

                MetaTutorialEventBox box = GetEventBox();
                box.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
                box.SetOnClick(delegate()
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                    SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().Exit();
                    WeaponEquip_06();
                });
            },2);
        }

        /// <summary>
        /// Highlights the party exit button; the click leaves the party-manage screen and continues
        /// with WeaponEquip_07.
        /// </summary>
        private void WeaponEquip_06()
        {
            MetaTutorialEventBox box = GetEventBox();
            box.SetEventBox(SimpleTargetFinder.GetTarget("Party_Exit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0, 0, 0, 0, true);
            box.SetOnClick(delegate()
            {
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                PartyManageUIManager.Shared.tk2dEvent_Exit();
                WeaponEquip_07();
            });
        }
        #endregion

    }
}
