/*
 * Runs scripted lobby tutorials for the bakery, weapon exceed, soul, party setup, shop gacha and
 * unit training, plus several one-step unlock cutscenes, as chains of private steps on the shared
 * Methods class. Most steps queue a dialogue through OnDialogueEvent. When it ends, the step
 * highlights a UI target through the event box from GetEventBox and moves to the next step either
 * on a click (SetOnClick) or after a MuInterval.SetUnique delay. While grids scroll or intervals
 * run, input is turned off through tk2dUIManager.Instance.InputEnabled, and the callback that
 * continues the chain turns it back on. Progress is saved on the server with
 * NetRequest_SetPlayerCutscene, usually under Methods._cutsceneID, and each chain ends in
 * OnFinished. Some steps hand the next step to other components by storing it in a callback they
 * raise later: bakery result handlers, SoulSelectUI.OnInit, _onEnterStag and
 * LobbyUIManager.OnGachaPopupEvent.
 */
namespace Cutscene.Meta
{
    using System.Collections;
    using uLink;
    using Random = UnityEngine.Random;

    public partial class Methods
    {
        /// <summary>
        /// After the BREAD_4 dialogue, the small bakery slot is highlighted only when it is READY.
        /// Clicking it starts the bake and makes the bakery report its outcome to TutoBread_07 on
        /// success or TutoBread_Failed on failure. In any other state, no guide is shown and no
        /// follow-up is wired.
        /// </summary>
        private void TutoBread_06()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_BREAD_4", () =>
            {
                // The bakery manager is looked up through the BAKERY_EXIT finder, the same finder
                // TutoBread_07 uses to exit.
                BakeryUIManager bakery = SimpleTargetFinder.GetFinder("BAKERY_EXIT").GetComponent<BakeryUIManager>();
                BakeryItem item = SimpleTargetFinder.GetFinder("BAKERY_SMALL_START").GetComponent<BakeryItem>();

                if (item.State == EBAKERY_ITEM_STATE.READY)
                {
                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("BAKERY_SMALL_START").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    evt.SetOnClick(() =>
                    {
                        item.tk2dEvent_OnBake();
                        bakery.OnBakeSucceed = this.TutoBread_07;
                        bakery.OnBakeFailed = this.TutoBread_Failed;
                    });
                }
            }, false);
        }

        /// <summary>
        /// Success path of the bake: after the BREAD_5 dialogue the exit is highlighted. Clicking
        /// it leaves the bakery and shows the bread unlock popup, whose close callback ends the
        /// cutscene.
        /// </summary>
        private void TutoBread_07()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_BREAD_5", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("BAKERY_EXIT").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                evt.SetOnClick(() =>
                {
                    // 나간다!
                    BakeryUIManager bakery = SimpleTargetFinder.GetFinder("BAKERY_EXIT").GetComponent<BakeryUIManager>();
                    bakery.Exit();

                    CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_BREAD", () => this.OnFinished());
                });
            }, false);
        }

        /// <summary>
        /// Failure path of the bake. It records progress under the BREAD_UNLOCK enum name rather
        /// than _cutsceneID, and finishes without showing the unlock popup.
        /// </summary>
        private void TutoBread_Failed()
        {
            this.NetRequest_SetPlayerCutscene(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(), this.OnFinished, false);
        }

        /// <summary>
        /// Records the cutscene first, then re-evaluates lobby unlocks inside the server callback
        /// so the check runs after the save. Only when the global settings flag a CBT build does it
        /// show the end-of-test popup before finishing.
        /// </summary>
        private void CBTBuildFinished()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, () =>
            {
                LobbyUnlockChecker.Inst.CheckUnlockContents();

                if (GlobalSettingData.Shared.IsCBT)
                {
                    CreatePopup("TEXT_CBT_END_TITLE", "TEXT_CBT_END_TITLE_DESC", () => this.OnFinished());
                }
                else
                {
                    this.OnFinished();
                }
            }, true);
        }

        /// <summary>
        /// The same pattern as RaidUnlock and SoulUnlock: save the cutscene, then show the unlock
        /// popup whose close handler calls OnFinished. Only the popup text key differs.
        /// </summary>
        private void PracticeUnlock()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, () =>
            {
                CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_PRACTICE", this.OnFinished);
            }, true);
        }

        /// <summary>
        /// Shows the raid unlock popup after the save callback.
        /// </summary>
        private void RaidUnlock()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, () =>
            {
                CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_RAID", this.OnFinished);
            }, true);
        }

        /// <summary>
        /// Shows the soul unlock popup after the save callback.
        /// </summary>
        private void SoulUnlock()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, () =>
            {
                CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_SOUL", this.OnFinished);
            }, true);
        }

        /// <summary>
        /// First exceed tutorial step. Input stays off while the lobby scrolls to the Forge grid
        /// and comes back in MoveGrid's completion callback. Clicking the highlighted forge opens
        /// the weapon management popup, then input is locked again for a .5f interval before
        /// TutoExceed01_01 runs.
        /// </summary>
        private void Start_TutoExceed01()
        {
            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_1_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Forge, () =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("Forge").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    evt.SetOnClick(() =>
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI);
                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique(
                            (int runcount) =>
                            {
                                tk2dUIManager.Instance.InputEnabled = true;
                                this.TutoExceed01_01();
                            },
                            .5f);
                    });
                });
            }, false);
        }

        /// <summary>
        /// Points at the powder counter with a look guide that takes no click. Input is held off
        /// for an interval of 2, after which the guide is closed and the iron counter step follows.
        /// </summary>
        private void TutoExceed01_01()
        {
            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_1_2", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("PlayerInfoBar_Powder").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP);

                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(
                    (int runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        MetaTutorialEventBox ee = this.GetEventBox();
                        ee.Exit();
                        this.TutoExceed01_02();
                    }, 2);
            }, false);
        }

        /// <summary>
        /// Same timed look guide as the powder step, aimed at the iron counter, leading to the
        /// weapon dig step.
        /// </summary>
        private void TutoExceed01_02()
        {
            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_1_3", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("PlayerInfoBar_Iron").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP);

                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(
                    (int runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        MetaTutorialEventBox ee = this.GetEventBox();
                        ee.Exit();
                        this.TutoExceed01_03();
                    }, 2);
            }, false);
        }

        /// <summary>
        /// Asks the server for a tutorial weapon under the request name exceed_weapon_tutorial.
        /// Input stays off until one of the two paths through the response re-enables it before
        /// TutoExceed01_04. The cutscene is saved as soon as any response arrives, before the
        /// payload is read, so the tutorial counts as passed even when no weapon comes back.
        /// </summary>
        private void TutoExceed01_03()
        {
            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_1_4", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                // 무기 발굴
                NetCommunicator.NewRequest("exceed_weapon_tutorial", NetHelper.PlayerIdParam, "exceed_weapon_tutorial", null, (r) =>
                {
                    // 튜토리얼 넘어감
                    this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, null, true);

                    ArrayList weapon_id_list = r.JsonHash["exceed_weapon_tutorial"] as ArrayList;
                    // When the list is missing or empty, the weapon reveal is skipped and the
                    // chain jumps straight to the final exceed step.
                    if (weapon_id_list == null || weapon_id_list.Count == 0)
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        this.TutoExceed01_04();
                        return;
                    }
                    // Only the first entry is used; its weapon_id string is the key of the owned
                    // weapon.
                    Hashtable ticket_data = weapon_id_list[0] as Hashtable;


                    string weapon_key = ticket_data["weapon_id"] as string;


                    // The open weapon management popup is refreshed so it lists the new weapon,
                    // then scrolled to it by that key.
                    WeaponManageUI weaponManageUI = SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>();
                    weaponManageUI.Refresh();
                    weaponManageUI.FindWeaponByID(weapon_key);

                    // The collection is updated only when the local database already holds an
                    // owned-weapon definition for the key.
                    OwnedWeaponDefinition owned_weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weapon_key);
                    if (owned_weapon != null)
                    {
                        WeaponCollectionData.AddToCollection(owned_weapon.weaponDefinition);
                    }

                    // Holds the look guide on the weapon view for an interval of 2, then closes it
                    // and continues.
                    MetaTutorialEventBox evt2 = this.GetEventBox();
                    evt2.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP);

                    MuInterval.SetUnique(
                        (int runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            MetaTutorialEventBox ee = this.GetEventBox();
                            ee.Exit();
                            this.TutoExceed01_04();
                        }, 2);
                }).Call(true);
            }, false);
        }

        /// <summary>
        /// Last exceed step: dialogue, then the exceed unlock popup, whose close ends the cutscene.
        /// </summary>
        private void TutoExceed01_04()
        {
            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_1_5", () =>
            {
                CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_EXCEED", () => this.OnFinished());
            }, false);
        }

        /// <summary>
        /// Closes the weapon management popup if a finder for it is registered, then goes to the
        /// battle screen. TutoSoul_01 is passed as the callback for when that screen is reached.
        /// Input turned off here is turned back on by the interval callbacks in TutoSoul_02.
        /// </summary>
        private void Start_TutoSoul()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SOUL_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                SimpleTargetFinder weaponManageUIFinder = SimpleTargetFinder.GetFinder("WeaponManageUI");
                if (weaponManageUIFinder != null)
                {
                    weaponManageUIFinder.GetComponent<WeaponManageUI>().Exit();
                }

                LobbyUIManager.Shared.GoToBattle(this.TutoSoul_01);
            }, false);
        }

        /// <summary>
        /// Opens the soul screen and registers TutoSoul_02 as SoulSelectUI.OnInit, so the next step
        /// runs when that UI reports it has initialised.
        /// </summary>
        private void TutoSoul_01()
        {
            LobbyUIManager.Shared.tk2dEvent_Soul_forTuto();
            SoulSelectUI.OnInit = this.TutoSoul_02;
        }

        /// <summary>
        /// The path depends on the selected stage. When it is CLEAR, the retry button is pointed
        /// out for an interval of 2 before path A. For any other status, a .5f pause leads to path
        /// B.
        /// </summary>
        private void TutoSoul_02()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SOUL_2", () =>
            {
                // Reads the currently selected playable subscenario from the shared soul select
                // UI.
                if (SoulSelectUI.Shared.SelectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.CLEAR)
                {
                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("Soul_Retry").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);

                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique(
                        (int runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            MetaTutorialEventBox ee = this.GetEventBox();
                            ee.Exit();
                            this.TutoSoul_03_A();
                        }, 2);
                }
                else
                {
                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique(
                        (int runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            this.TutoSoul_03_B();
                        }, .5f);
                }
            }, false);
        }

        /// <summary>
        /// Path A always asks the player to tap the soul item. The click sets the toggle on in
        /// code, then a .5f locked interval leads to TutoSoul_04.
        /// </summary>
        private void TutoSoul_03_A()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SOUL_3", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("SoulSelectItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_UP);
                evt.SetOnClick(
                    () =>
                    {
                        SimpleTargetFinder.GetFinder("SoulSelectItem").GetComponent<tk2dUIToggleButton>().IsOn = true;

                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique(
                            (int runcount) =>
                            {
                                tk2dUIManager.Instance.InputEnabled = true;
                                this.TutoSoul_04();
                            }, .5f);
                    });
            }, false);
        }

        /// <summary>
        /// Path B checks the soul item toggle first. If it is already on, the guide is skipped and
        /// the chain goes directly to TutoSoul_04.
        /// </summary>
        private void TutoSoul_03_B()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SOUL_3", () =>
            {
                tk2dUIToggleButton button = SimpleTargetFinder.GetFinder("SoulSelectItem").GetComponent<tk2dUIToggleButton>();
                if (button.IsOn == true)
                {
                    this.TutoSoul_04();
                }
                else
                {
                    // Toggle is off: the same tap guide as path A, ending in the same .5f
                    // interval.
                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("SoulSelectItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_UP);
                    evt.SetOnClick(
                        () =>
                        {
                            SimpleTargetFinder.GetFinder("SoulSelectItem").GetComponent<tk2dUIToggleButton>().IsOn = true;

                            tk2dUIManager.Instance.InputEnabled = false;
                            MuInterval.SetUnique(
                                (int runcount) =>
                                {
                                    tk2dUIManager.Instance.InputEnabled = true;
                                    this.TutoSoul_04();
                                }, .5f);
                        });
                }
            }, false);
        }

        /// <summary>
        /// Has no dialogue. It highlights the game start button, and the click starts play through
        /// the tutorial-specific entry point before the final soul dialogue after a .5f interval.
        /// </summary>
        private void TutoSoul_04()
        {
            MetaTutorialEventBox evt = this.GetEventBox();
            evt.SetEventBox(SimpleTargetFinder.GetTarget("Soul_GameStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
            evt.SetOnClick(
                () =>
                    {
                        SoulSelectUI.Shared.OnPlay_ForTuto();

                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique(
                            (int runcount) =>
                                {
                                    tk2dUIManager.Instance.InputEnabled = true;
                                    this.TutoSoul_05();
                                }, .5f);
                    });
        }

        /// <summary>
        /// After the last soul dialogue the cutscene save is sent with OnFinished as its callback.
        /// The reward request is sent right after it, without waiting for the save.
        /// </summary>
        private void TutoSoul_05()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SOUL_4", () =>
            {
                this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, this.OnFinished, true);

                Hashtable send = NetHelper.PlayerIdParam;

                // 보상 : 8강 다 깨게해준다
                NetCommunicator.NewRequest("weapon_upgrade_support_1_tutorial", send, "weapon_upgrade_support_1_tutorial", null, (res) =>
                {
                    if (res.IsSucceed == true)
                    {
                        EpisodeBonusData reward_data = new EpisodeBonusData();
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_GOLD, 52500));
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_IRON, 4000));
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_POWDER, 350));
                        reward_data.PopupName = "TEXT_TUTO_SOUL_REWARD_TITLE";
                        reward_data.PopupDesc = "TEXT_TUTO_SOUL_REWARD_DESC";
                        EpisodeBonusUI popup_content = PopupUIManager.Shared.CreatePopup(PopupType.EpisodeBonusUI, true).GetComponent<EpisodeBonusUI>();
                        popup_content.SetPopup(reward_data);
                    }
                }).Call(true);
            }, false);
        }

        /// <summary>
        /// Saves the cutscene before the dialogue is even queued, with no callback. When the
        /// dialogue ends, the cutscene is finished before the reward request is sent.
        /// </summary>
        private void Start_TutoExceed02()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, null, true);

            OnDialogueEvent("DIALOGUES_TUTO_EXCEED_2_1", () =>
            {
                this.OnFinished();

                // 보상 : 8강 다 깨게해준다
                Hashtable send = NetHelper.PlayerIdParam;
                NetCommunicator.NewRequest("weapon_upgrade_support_2_tutorial", send, "weapon_upgrade_support_2_tutorial", null, (res) =>
                {
                    // As in TutoSoul_05, the listed rewards (24000 iron, 330 pieces, 270 crystals)
                    // are literals, and the popup appears only when the request succeeds.
                    if (res.IsSucceed == true)
                    {
                        EpisodeBonusData reward_data = new EpisodeBonusData();
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_IRON, 24000));
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_PIECE, 330));
                        reward_data.RewardList.Add(new EpisodeBonusData.EpisodeBonusItem(EpisodeBonusData.EITEM_TYPE.ITEM_CRYSTAL, 270));
                        reward_data.PopupName = "TEXT_TUTO_EXCEED_2_REWARD_TITLE";
                        reward_data.PopupDesc = "TEXT_TUTO_EXCEED_2_REWARD_DESC";
                        EpisodeBonusUI popup_content = PopupUIManager.Shared.CreatePopup(PopupType.EpisodeBonusUI, true).GetComponent<EpisodeBonusUI>();
                        popup_content.SetPopup(reward_data);
                    }
                }).Call(true);
            }, false);
        }

        /// <summary>
        /// Only records the cutscene and finishes once the save callback fires.
        /// </summary>
        private void SaveHero()
        {
            this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, this.OnFinished, true);
        }

        /// <summary>
        /// Public guide for the game start button that uses the extended SetEventBox overload. The
        /// click plays the start sound, turns input off and goes to battle with FocusSeasonSelect
        /// as the arrival callback. Lobby scrolling is re-enabled while the guide is shown.
        /// </summary>
        public void FocusGameStart()
        {
            MetaTutorialEventBox evt = this.GetEventBox();
            evt.SetEventBox(SimpleTargetFinder.GetTarget("GameStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0f, 0f, 0f, 0f, false);
            evt.SetOnClick(() =>
            {
                AudioManager.Shared.Play("SND_START_BUTTON2");
                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.GoToBattle(this.FocusSeasonSelect);
            });

            this.SetEnableLobbyScroll();
        }

        /// <summary>
        /// Second half of the FocusGameStart chain: highlights the story entry, and the click moves
        /// on to stage selection.
        /// </summary>
        public void FocusSeasonSelect()
        {
            MetaTutorialEventBox evt = this.GetEventBox();
            evt.SetEventBox(SimpleTargetFinder.GetTarget("EnterStory").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, null, 0f, 0f, 0f, 0f, false);
            evt.SetOnClick(() =>
            {
                this.GoToStageSelect();
            });

            this.SetEnableLobbyScroll();
        }

        /// <summary>
        /// Party setup tutorial entry. The click goes to battle with GoToSeasonSelect as the
        /// arrival callback and stores TutoSet01_01 in _onEnterStag as the next step, so this chain
        /// continues from the stage entry rather than from a click here.
        /// </summary>
        private void Start_TutoSet01()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SET_1", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("GameStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                evt.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_START_BUTTON2");
                    tk2dUIManager.Instance.InputEnabled = false;
                    LobbyUIManager.Shared.GoToBattle(this.GoToSeasonSelect);
                    this._onEnterStag = this.TutoSet01_01;
                });
            }, false);
            // The dialogue bookmark is set to the localized TEXT_TUTORIAL_1 label, as in the other
            // party setup steps.
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
        }

        /// <summary>
        /// When FindUnselectedCharacter for CHA_WI_1_2 returns false, no selection is prompted and
        /// the chain moves on after a .5f interval. Otherwise the unit info panel is highlighted
        /// and the click sends BtnSelected to it as if the player had picked the unit.
        /// </summary>
        private void TutoSet01_01()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SET_2", () =>
            {
                if (PartySelectUI.Shared.FindUnselectedCharacter("CHA_WI_1_2") == false)
                {
                    MuInterval.SetUnique(
                        (int runcount) =>
                        {
                            // Re-enables input here because the stage entry path disabled it in
                            // Start_TutoSet01.
                            tk2dUIManager.Instance.InputEnabled = true;
                            this.TutoSet01_02();
                        }, .5f);
                }
                else
                {
                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    evt.SetOnClick(() =>
                    {
                        PartySelectUIUnitInfo info = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
                        info.SendMessage("BtnSelected");

                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique(
                            (int runcount) =>
                            {
                                tk2dUIManager.Instance.InputEnabled = true;
                                this.TutoSet01_02();
                            }, .5f);
                    });
                }
            }, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
        }

        /// <summary>
        /// Same check-then-select pattern as TutoSet01_01 for CHA_PR_1_2, run without a dialogue.
        /// </summary>
        private void TutoSet01_02()
        {
            if (PartySelectUI.Shared.FindUnselectedCharacter("CHA_PR_1_2") == false)
            {
                MuInterval.SetUnique(
                    (int runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        this.TutoSet01_03();
                    }, .5f);
            }
            else
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                evt.SetOnClick(() =>
                {
                    PartySelectUIUnitInfo info = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
                    info.SendMessage("BtnSelected");

                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique(
                        (int runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            this.TutoSet01_03();
                        }, .5f);
                });
            }
        }

        /// <summary>
        /// Final party step: clicking the story start saves the cutscene, and the party's BtnStart
        /// is called only from the save callback, so the stage starts after the server has the
        /// progress.
        /// </summary>
        private void TutoSet01_03()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SET_3", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("StartStory").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                evt.SetOnClick(() =>
                {
                    // 튜토리얼 완료
                    this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, () => PartySelectUI.Shared.BtnStart(), true);
                });
            }, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
        }

        /// <summary>
        /// Marks the shop as open for the unlock checker before anything is shown. The lobby
        /// scrolls to the shop grid with input off. Clicking the shop refreshes the shop
        /// categories, and only in that refresh callback is the shop popup created on the gacha tab
        /// and the next step started.
        /// </summary>
        private void Start_TutoShop()
        {
            LobbyUnlockChecker.Inst.OnShop = true;

            OnDialogueEvent("DIALOGUES_TUTO_SHOP_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Shop, () =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("Shop").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    evt.SetOnClick(() =>
                    {
                        ShopCategoryDefinition.Refresh(
                            () =>
                            {
                                ShopUIManager shopUI = PopupUIManager.Shared.CreatePopup(PopupType.Shop).GetComponent<ShopUIManager>();
                                shopUI.ChangeTab(Category.SHOP_CAT_GACHA);
                                this.TutoShop_01();
                            });
                    });
                });
            }, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_3"));
        }

        /// <summary>
        /// Sets the cutscene to DOING before the purchase. TutoShop_02 sets it to DONE only on a
        /// successful response.
        /// </summary>
        private void TutoShop_01()
        {
            CutsceneManager.Inst.SetCutsceneState(Methods._cutsceneID, CutsceneManager.ECUTSCENE_STATE.DOING);

            OnDialogueEvent("DIALOGUES_TUTO_SHOP_2", () =>
            {
                MetaTutorialEventBox evt = this.GetEventBox();
                evt.SetEventBox(SimpleTargetFinder.GetTarget("GachaShopItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                // The click sends the tutorial gacha purchase with the tutorial goods key, and
                // TutoShop_02 receives the response. The cutscene save goes out in the same click
                // without waiting for the purchase.
                evt.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");

                    // 얘가 Request
                    Hashtable ht = NetHelper.PlayerIdParam;
                    ht.Add("gachaid", this.GachaTutoGoods.Keyname);
                    NetCommunicator.NewRequest("buy_gacha_tutorial", ht, "gachatuto", null, this.TutoShop_02).Call(true);

                    this.NetRequest_SetPlayerCutscene(Methods._cutsceneID, null, true);
                });
            }, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_3"));

            AdXTracking.SendAdXEvent("YOUR_ADX_CLIENT_ID", "YOUR_ADX_APP_ID", "LevelStartMonetize", string.Empty, string.Empty);
        }

        /// <summary>
        /// Handles only successful purchases; on failure nothing follows and the state stays DOING.
        /// The unit key is the id of the first item under buy_gacha.item_key. The buy-again token
        /// is optional and defaults to empty, for example {"buy_gacha":{"item_key":[{"id":"X"}]}}
        /// gives key X and an empty token.
        /// </summary>
        private void TutoShop_02(NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                CutsceneManager.Inst.SetCutsceneState(Methods._cutsceneID, CutsceneManager.ECUTSCENE_STATE.DONE);

                Hashtable ht = res.JsonHash;
                Hashtable buyGacha = ht["buy_gacha"] as Hashtable;
                ArrayList itemKeys = (ArrayList)buyGacha["item_key"];
                Hashtable target_data = (Hashtable)itemKeys[0];
                string key = (string)target_data["id"];

                string buy_again_token = string.Empty;
                if (buyGacha.Contains("token") == true)
                {
                    buy_again_token = (string)buyGacha["token"];
                }

                this.TutoShop_03(key, buy_again_token);
            }
        }

        /// <summary>
        /// Schedules the gacha animation for the next frame under the name GachaEvent. In the same
        /// call it installs the static OnGachaPopupEvent handler, which the lobby invokes to show
        /// the result.
        /// </summary>
        private void TutoShop_03(string key, string buy_again_token)
        {
            MuInterval.NextFrameOnce(
                "GachaEvent",
                () =>
                {
                    LobbyUIManager.Shared.StartGachaEvent(key);
                });

            LobbyUIManager.OnGachaPopupEvent = () =>
                {
                    // The unit definition is looked up by the key returned from the purchase, and
                    // the goods come from GachaTutoGoods.
                    BattleUnitDefinition sel_unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
                    ShopCategoryGoods goods = this.GachaTutoGoods;

                    AudioManager.Shared.Play("SND_SHOP_GACHA_GET");

                    GachaGetConfirmUI confirm = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
                    confirm.Set(sel_unit, buy_again_token, goods);

                    // 방송
                    if (sel_unit.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
                    {
                        ChatCommunicator.Broadcast_LinkedText_Hero(sel_unit.character.keyname, goods.Name);
                    }

                    MetaTutorialEventBox evt = this.GetEventBox();
                    evt.SetEventBox(SimpleTargetFinder.GetTarget("GachaGetConfirmUI").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    // Clicking the confirm popup closes it, refreshes the new-item markers, then
                    // continues to the closing shop dialogue.
                    evt.SetOnClick(() =>
                        {
                            AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                            confirm.Exit();

                            LocalNewController.Shared.Refresh();

                            this.TutoShop_04();
                        });
                };
        }

        /// <summary>
        /// Re-checks lobby unlocks after the last shop dialogue, then ends the cutscene.
        /// </summary>
        private void TutoShop_04()
        {
            OnDialogueEvent("DIALOGUES_TUTO_SHOP_3", () =>
            {
                LobbyUnlockChecker.Inst.CheckUnlockContents();

                this.OnFinished();
            }, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_3"));
        }

        /// <summary>
        /// Training tutorial entry: the dialogue's end callback is TutoTrain01_01 directly, and the
        /// bookmark uses TEXT_TUTORIAL_4.
        /// </summary>
        private void Start_TutoTrain01()
        {
            OnDialogueEvent("DIALOGUES_TUTO_TRAIN_1_1", this.TutoTrain01_01, false);
            this.DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_4"));
        }

        /// <summary>
        /// Opens unit management, and in its callback selects CHA_WA_2_6 as the tutorial character
        /// and locks input for .5f. The interval then reads the unit on the PartyUnit finder and
        /// marks it as no longer new. It opens a unit info popup for that unit and highlights its
        /// training button. Clicking the button starts training and moves on to TutoTrain01_02.
        /// </summary>
        private void TutoTrain01_01()
        {
            LobbyUIManager.Shared.tk2dEvent_UnitManage(() =>
            {
                // 초월된 영웅으로 잠깐 넘어감
                PartyManageUIManager.Shared.FindTutorialCharacter("CHA_WA_2_6");
                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(
                    (int runcount) =>
                    {
                        PartyLayoutItem clicked = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                        // Marking the unit key as old in the new-item controller and hiding its
                        // label removes the new badge for this unit.
                        LocalNewController.Shared.AddOldList(LocalNewController.NewType.Unit, new string[] { clicked.UnitDefinition.key });
                        clicked.goNewLabel.gameObject.SetActive(false);
                        // The item's definition is replaced by the one fetched from the local
                        // database with the same key before it is passed to the info popup.
                        clicked.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(clicked.UnitDefinition.key);
                        UnitInfo info = PopupUIManager.Shared.CreatePopup(PopupType.UnitInfo).GetComponent<UnitInfo>();
                        info.SetInfo(clicked.UnitDefinition, null, -1);

                        tk2dUIManager.Instance.InputEnabled = true;
                        MetaTutorialEventBox evt = this.GetEventBox();
                        evt.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_Training").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                        evt.SetOnClick(
                            () =>
                            {
                                AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                                info.tk2dEvent_Trainning();
                                this.TutoTrain01_02();
                            });

                    }, .5f);
            });
        }
    }
}
