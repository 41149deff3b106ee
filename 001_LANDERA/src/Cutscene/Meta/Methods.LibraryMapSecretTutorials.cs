/*
 * Runs a set of scripted lobby tutorials as chains of methods, where each step finishes by
 * registering a callback that starts the next step. A typical step shows a dialogue through
 * OnDialogueEvent, then places a MetaTutorialEventBox over a renderer found through
 * SimpleTargetFinder. When the player taps, or the look guide finishes, the step calls the real UI
 * handler itself and moves on. Between screen changes, tk2dUIManager input is switched off and
 * switched back on only inside the callback passed to MuInterval.SetUnique, so a tap cannot land
 * before the next target exists. The shared _cutsceneID names the progress that
 * NetRequest_SetPlayerCutscene saves, and when a required target or list entry is missing, a chain
 * branches to a fail method or saves and finishes early.
 */
using UnityEngine;
using System.Collections;

namespace Cutscene.Meta
{
    public partial class Methods
    {
        //// 02 
        void TutoWeapon_05()
        {
            // 리메이크 셋팅
            if (DM != null)
                DM.Exit();

            // The remodel panel is looked up by its finder key. Its Def supplies both the weapon
            // key sent to the server and the enchant slot data used after a successful response.
            RemodelUI remodel = SimpleTargetFinder.GetFinder("RemodelUI_First").GetComponent<RemodelUI>();

            // The request table starts from NetHelper.PlayerIdParam, and the weapon key and slot
            // number are added to it. Slot is always 1 here, which matches the Slot1ID and
            // Slot1Value read further down.
            Hashtable ht = NetHelper.PlayerIdParam;
            ht.Add("weaponid", remodel.Def.keyname);
            ht.Add("slot", 1);

            NetCommunicator.NewRequest("weapon_convert_tutorial", ht, "weapon_convert_tutorial",
                null,
                (res) =>
                {
                    // There is no failure branch, so a failed response leaves the remodel UI as it
                    // is and registers no follow-up callbacks.
                    if (res.IsSucceed)
                    {
                        remodel.OnReactive();


                        // The cutscene is marked DONE locally and saved to the server here, before
                        // the convert event plays. Because of this, the later steps of this chain
                        // (up to TutoWeapon_07) finish without saving progress again.
                        CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DONE);
                        NetRequest_SetPlayerCutscene(_cutsceneID, null, true);

                        // Both callbacks are assigned before StartWeaponConvertEvent is called, so
                        // they are already set when that event runs. They continue the chain at
                        // TutoWeapon_05_01 and TutoWeapon_05_02.
                        LobbyUIManager.OnFinishWeaponEnchantConfirm = () => { TutoWeapon_05_01();  };
                        LobbyUIManager.OnFinishWeaponConvertEvent = () => { TutoWeapon_05_02(); };

                        // The remodel panel and the object two Owner levels above it are
                        // deactivated, so the convert event plays without the panel showing.
                        remodel.gameObject.SetActive(false);
                        remodel.Owner.Owner.gameObject.SetActive(false);

                        // The enchant definition is found from the weapon's Slot1ID. Its keyname
                        // and Slot1Value are passed, together with the weapon key, to the convert
                        // event.
                        WeaponEnchantDefinition def = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(remodel.Def.Slot1ID);
                        float value = remodel.Def.Slot1Value;

                        LobbyUIManager.Shared.StartWeaponConvertEvent(remodel.Def.keyname, def.keyname, value);
                    }
                }
                ).Call();
        }

        /// <summary>
        /// Rebuilds the weapon screens after the convert event. WeaponManageUI is created first and
        /// RemodelUI second, so the remodel popup is created last. Then it moves on to the next
        /// dialogue.
        /// </summary>
        void TutoWeapon_05_01()
        {
            PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI);
            PopupUIManager.Shared.CreatePopup(PopupType.RemodelUI);

            // The weapon NPC is stopped and set to its idle animation, so it stays still while the
            // tutorial dialogue plays.
            NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).StopMove();
            NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).Fbx.Play("idle");


            TutoWeapon_06();
        }

        /// <summary>
        /// Guides the player to the Confirm button shown at the end of the convert event. Input
        /// stays off until the callback passed to MuInterval.SetUnique (with a 0.5f argument) runs
        /// and places the guide box.
        /// </summary>
        void TutoWeapon_05_02()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            // 확인버튼 누르기.
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true; // input enable

                // The box highlights the renderer registered as "Confirm", but the click is
                // forwarded to the ConfirmWithPortrait component. This means the two finder keys
                // must both resolve to the same dialog.
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, false);

                tuto.SetOnClick(() =>
                {
                    SimpleTargetFinder.GetFinder("ConfirmWithPortrait").GetComponent<ConfirmWithPortrait>().tk2dEvent_Confirm();
                });
            }, 0.5f);
        }


        /// <summary>
        /// After the dialogue, the player is guided through three steps: close the remodel panel,
        /// pick weapon WEP_SW_2_2 in the weapon list, and equip it.
        /// </summary>
        void TutoWeapon_06()
        {
            // 대화: 해머공작병은 드워프 3남매 중 첫째로 가장 기본적인 끝평타 스킬을 사용합니다. 해머공작병을 가슴에..
            OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_2_2", () =>
            {
                // 닫기버튼 누르기
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("RemodelUI_Close").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, false);

                tuto.SetOnClick(() =>
                {
                    // The close is done by sending the "Exit" message to the finder object, not
                    // through the box itself. The cancel sound is played by hand to match a normal
                    // close.
                    SimpleTargetFinder.GetFinder("RemodelUI_Close").SendMessage("Exit");
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);


                    // 자동으로 점멸기 찾아주기
                    WeaponManageUI wmu = SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>();
                    // FindWeapon is given the BattleWeaponDefinition loaded for the fixed key
                    // WEP_SW_2_2. The weapon view read just below is then expected to show that
                    // weapon.
                    BattleWeaponDefinition def = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>("WEP_SW_2_2");
                    wmu.FindWeapon(def);

                    // 점멸기 장착
                    WeaponUI_WeaponView view = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView").GetComponent<WeaponUI_WeaponView>();
                    // If the weapon view is already on, the select tap is skipped and the chain
                    // goes straight to the equip step. Otherwise the player must tap the view, and
                    // the "OnSelect" message is sent for them.
                    if (view.IsOn == false)
                    {
                        MetaTutorialEventBox tuto2 = GetEventBox();
                        tuto2.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView").renderer,
                            TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                        tuto2.SetOnClick(() =>
                        {
                            AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                            view.SendMessage("OnSelect");

                            TutoWeapon_07();
                        });
                    }
                    else
                    {
                        // 대화가 없음.
                        TutoWeapon_07();
                    }
                });
            });

        }

        /// <summary>
        /// Last step of the weapon chain. After the delayed callback re-enables input, the Equip
        /// button is highlighted, and tapping it sends "OnEquip" and calls OnFinished. No save
        /// happens here because TutoWeapon_05 already saved.
        /// </summary>
        void TutoWeapon_07()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            // 장착버튼 누르고
            // 닫기를 위해 인터렉션을 비워둠.
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView_Equip").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, false);

                tuto.SetOnClick(() =>
                {
                    SimpleTargetFinder.GetFinder("WeaponUI_WeaponView_Equip").SendMessage("OnEquip");
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);

                    OnFinished();
                });
            }, 1f);
        }



        //// 03 

        void Start_TutoFriend()
        {
            // TutoFriend_01 is stored in _onEnterStag before GoToPartySelect is called, so the
            // handler is in place before the party select screen is entered.
            _onEnterStag = TutoFriend_01;
            GoToPartySelect();
        }

        /// <summary>
        /// Counts the filled party slots and decides whether the player must first tap the party
        /// preset. Either way, the chain continues at FriendManage_04.
        /// </summary>
        void TutoFriend_01()
        {
            // 대화: 친구는 한명만 두는 것이 아니에요 최대 2명까지 친구를 두고, 이야기 하며 비엑스를 할 수 있어요
            OnDialogueEvent("DIALOGUES_TUTORIAL_FRIEND_1", () =>
            {
                // 배틀 팀셋팅 터치
                int count = 0;
                // Only entries that are neither null nor empty are counted. For example, { "a",
                // "", null } gives 1 and { "a", "b", "c" } gives 3.
                foreach (string summonID in PartySelectUI.Shared._preset.PartyIDList)
                {
                    // With fewer than 3 filled slots the preset tap is skipped entirely. With 3 or
                    // more, the long preset panel is highlighted first.
                    if (string.IsNullOrEmpty(summonID) == false)
                        count++;
                }

                // 소환수 맥스치가 안될 시 
                if (count < 3)
                {
                    FriendManage_04();
                }
                else
                {
                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("PartyPreset_Long").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        // The preset click is sent as a message. Input is then held off until the
                        // delayed callback runs, so the friend step cannot be tapped during the
                        // screen change.
                        SimpleTargetFinder.GetFinder("PartyPreset_Long").SendMessage("tk2dEvent_PartySelectClick");
                        tk2dUIManager.Instance.InputEnabled = false;

                        MuInterval.SetUnique((runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;

                            // 마을광장 친구 터치
                            FriendManage_04();
                        }, 0.5f);
                    });
                }
            }, false); 
        }




        //// 07
        void Start_TutoSisroom()
        {
            // The OnSisterRoom flag is set before the dialogue starts, so the unlock state is
            // already on when tk2dEvent_Sistroom_ForTuto runs.
            LobbyUnlockChecker.Inst.OnSisterRoom = true;
            // 대화: 가까운 마을 광장으로 이동하겠습니다.
            OnDialogueEvent("DIALOGUES_TUTO_SIS_ROOM_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                // Input remains off until tk2dEvent_Sistroom_ForTuto calls back. Only then is the
                // "SisterRoom" target highlighted.
                LobbyUIManager.Shared.tk2dEvent_Sistroom_ForTuto(()=>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("SisterRoom").renderer,
                            TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                            
                        TutoSisroom_01();
                    });
                });
            });
        }

        /// <summary>
        /// Opens the SisterRoom popup in village mode, then after a delay shows the second dialogue
        /// and completes the Sisroom tutorial.
        /// </summary>
        void TutoSisroom_01()
        {
            SisterRoomController src = PopupUIManager.Shared.CreatePopup(PopupType.SisterRoom).GetComponent<SisterRoomController>();
            src.OnVillageMode();

            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                // 대화: 광장 이벤트 입니다. 평소에는 볼 수 없는 모습이군요.
                OnDialogueEvent("DIALOGUES_TUTO_SIS_ROOM_2", () =>
                {
                    // Progress is saved first. CheckUnlockContents and the unlock popup run only
                    // inside the save callback, and OnFinished runs only after that popup closes.
                    NetRequest_SetPlayerCutscene(_cutsceneID, ()=>
                    {
                        LobbyUnlockChecker.Inst.CheckUnlockContents();
                        CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_SISROOM", () =>
                        {
                            OnFinished();
                        });
                    }, true);
                }, false);
            }, 0.5f);
        }



        //// 도서관 튜토리얼
        void TutoLibrary_Start()
        {
            // The library tutorial points at library entries 0, 1, 2, 3 and 4 of
            // LibraryDefinition.GetOrderedList in turn, with a dialogue between each one.
            OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_1", TutoLibrary_HeroCollection, false);
        }

        /// <summary>
        /// Each library step reads the ordered list again and needs Count to be greater than its
        /// index. For example, with Count 3 the steps for indices 0 to 2 run, but
        /// TutoLibrary_CutsceneViewer (index 3) falls through to TutoLibrary_Fail.
        /// </summary>
        void TutoLibrary_HeroCollection()
        {
            int index = 0;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                // LOOK_FINGER_UP pairs with SetOnLookFinish, so this step advances when the look
                // guide finishes rather than on a tap.
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);

                tuto.SetOnLookFinish(() =>
                {
                    OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_2", TutoLibrary_WeaponCollection, false);
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// Uses the same pattern as the previous step, at index 1, and then chains to the index 2
        /// step.
        /// </summary>
        void TutoLibrary_WeaponCollection()
        {
            int index = 1;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);

                tuto.SetOnLookFinish(() =>
                {
                    OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_3", TutoLibrary_HeroStoryCollection, false);
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// Points at entry 2 with a look guide. TutoLibrary_HeroStory then uses the same index
        /// again, so the same item is first shown and then tapped.
        /// </summary>
        void TutoLibrary_HeroStoryCollection()
        {
            int index = 2;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);

                tuto.SetOnLookFinish(() =>
                {
                    OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_4", TutoLibrary_HeroStory, false);
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// Same entry as the previous step, but with a tap guide. The click opens the item through
        /// its LibraryUIItem handler and then starts the hero story walkthrough.
        /// </summary>
        void TutoLibrary_HeroStory()
        {
            int index = 2;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                // 영웅 이야기 항목 누르기
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                tuto.SetOnClick(() =>
                {
                    LibraryUIItem item = SimpleTargetFinder.GetFinder(targetID).GetComponent<LibraryUIItem>();
                    item.tk2dEvent_OnClick();

                    TutoLibrary_HeroStoryLookaround();
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// After the dialogue, the player closes the hero story UI. Then the library scroll is set
        /// to 1f before the dialogue that leads to the cutscene viewer step.
        /// </summary>
        void TutoLibrary_HeroStoryLookaround()
        {
            OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_5", () =>
            {
                // 영웅 이야기 닫기
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("HERO_STORY_UI_CONTROLLER").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                tuto.SetOnClick(() =>
                {
                    HeroStoryUIController controller = SimpleTargetFinder.GetFinder("HERO_STORY_UI_CONTROLLER").GetComponent<HeroStoryUIController>();
                    controller.tk2dEvent_OnExit();

                    // Input is held off while the hero story UI closes. The scroll and the next
                    // dialogue run in the delayed callback, once the library is back.
                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;

                        LibraryUIController library = SimpleTargetFinder.GetFinder("LIBRARY").GetComponent<LibraryUIController>();
                        library.SetScrollValue(1f);

                        OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_6", TutoLibrary_CutsceneViewer, false);
                    }, 0.5f);
                });
            }, false);
        }

        /// <summary>
        /// Index 3 step of the library chain. It uses a look guide, then the dialogue that leads on
        /// to the illustration step.
        /// </summary>
        void TutoLibrary_CutsceneViewer()
        {
            int index = 3;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);

                tuto.SetOnLookFinish(() =>
                {
                    OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_7", TutoLibrary_Illust, false);
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// Final library step at index 4. After the last dialogue, progress is saved under
        /// _cutsceneID with true, and OnFinished is passed as the save callback.
        /// </summary>
        void TutoLibrary_Illust()
        {
            int index = 4;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                string targetID = list[index].ID;

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);

                tuto.SetOnLookFinish(() =>
                {
                    OnDialogueEvent("DIALOGUES_TUTO_LIBRARY_8", () =>
                    {
                        NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished, true);
                    }, false);
                });
            }
            else
            {
                TutoLibrary_Fail();
            }
        }

        /// <summary>
        /// Used when a library entry is missing. It saves under the fixed TUTO_LIBRARY name instead
        /// of _cutsceneID and passes false rather than the true used on the success path.
        /// </summary>
        void TutoLibrary_Fail()
        {
            NetRequest_SetPlayerCutscene(CutsceneData.ETUTO_IDS.TUTO_LIBRARY.ToString(), OnFinished, false);
        }



        //// 영웅 이야기 튜토리얼
        void TutoHerostory_Start()
        {
            // The ordered library list is checked before the first dialogue plays. If entry 2 is
            // missing, TutoHerostory_Fail runs and no dialogue is shown.
            int index = 2;
            OrderedList<LibraryDefinition> list = LibraryDefinition.GetOrderedList();
            if (list != null && list.Count > index)
            {
                OnDialogueEvent("DIALOGUES_TUTO_BOOKROOM_1", () =>
                {
                    // list and index are captured by the closure, so the entry is read only after
                    // the dialogue ends.
                    string targetID = list[index].ID;

                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget(targetID).renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        LibraryUIItem item = SimpleTargetFinder.GetFinder(targetID).GetComponent<LibraryUIItem>();
                        item.tk2dEvent_OnClick();

                        TutoHerostory_Enter();
                    });
                }, false);
            }
            else
            {
                TutoHerostory_Fail();
            }
        }

        /// <summary>
        /// The tutorial target is only looked up when TryFindTutorialTarget returns true. The
        /// "hero.story.content.tutorial.target" key is expected to resolve only after that call
        /// succeeds. Otherwise the tutorial fails and saves.
        /// </summary>
        void TutoHerostory_Enter()
        {
            OnDialogueEvent("DIALOGUES_TUTO_BOOKROOM_2", () =>
            {
                HeroStoryUIController controller = SimpleTargetFinder.GetFinder("HERO_STORY_UI_CONTROLLER").GetComponent<HeroStoryUIController>();
                if (controller.TryFindTutorialTarget())
                {
                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("hero.story.content.tutorial.target").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        HeroStoryContentUIItem content = SimpleTargetFinder.GetFinder("hero.story.content.tutorial.target").GetComponent<HeroStoryContentUIItem>();
                        // OnConfirm is assigned right after the play call, which hands the next
                        // step to the content item's confirm handling.
                        content.tk2dEvent_PlayCutscene();
                        content.OnConfirm = TutoHerostory_Confirm;
                    });
                }
                else
                {
                    TutoHerostory_Fail();
                }
            }, false);
        }

        /// <summary>
        /// Runs through the item's OnConfirm. If no "Confirm" target is registered, the tutorial
        /// fails instead of waiting for a button that is not there.
        /// </summary>
        void TutoHerostory_Confirm()
        {
            if (SimpleTargetFinder.GetTarget("Confirm") != null)
            {
                // 확인버튼 누르기
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                tuto.SetOnClick(() =>
                {
                    ConfirmWithPortrait confirm = SimpleTargetFinder.GetFinder("ConfirmWithPortrait").GetComponent<ConfirmWithPortrait>();
                    confirm.tk2dEvent_Confirm();

                    TutoHerostory_Exit();
                });
            }
            else
            {
                TutoHerostory_Fail();
            }
        }

        /// <summary>
        /// Waits with input off, shows the closing dialogue, and then guides the player to close
        /// the hero story UI. Progress is saved with true before OnFinished.
        /// </summary>
        void TutoHerostory_Exit()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                OnDialogueEvent("DIALOGUES_TUTO_BOOKROOM_3", () =>
                {
                    // 영웅 이야기 닫기
                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("HERO_STORY_UI_CONTROLLER").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        HeroStoryUIController controller = SimpleTargetFinder.GetFinder("HERO_STORY_UI_CONTROLLER").GetComponent<HeroStoryUIController>();
                        controller.tk2dEvent_OnExit();

                        NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished, true);
                    });
                }, false);
            }, 0.5f);
        }

        /// <summary>
        /// Saves under the fixed TUTO_BOOKROOM name with false, mirroring TutoLibrary_Fail for the
        /// hero story chain.
        /// </summary>
        void TutoHerostory_Fail()
        {
            NetRequest_SetPlayerCutscene(CutsceneData.ETUTO_IDS.TUTO_BOOKROOM.ToString(), OnFinished, false);
        }
        


        //// 중반게이트 : 정령의 수호자
        void TekkenUnlock()
        {
            // Progress is saved before the unlock popup appears, and OnFinished waits until that
            // popup is closed.
            NetRequest_SetPlayerCutscene(_cutsceneID, () =>
            {
                CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_GUARDIAN", () =>
                {
                    OnFinished();
                });
            }, true);
        }

        void TekkenCutscene()
        {
            // Plays the SQ_GUARDIAN_1 cutscene through TryPlay_Force with both flags false, and
            // finishes once it calls back. This path does not save progress.
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1.ToString(), () =>
            {
                OnFinished();
            }, false, false);
        }


        //// 튜토리얼
        void TekkenTuto_Start()
        {
            // _cutsceneID is overwritten with the TUTO_GUARDIAN name, so the save in
            // TekkenTuto_Exit is recorded under that id whatever id started this cutscene.
            _cutsceneID = ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString();

            OnDialogueEvent("DIALOGUES_TUTO_GUARDIAN_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                // Input is held off while the lobby grid moves to the PVP state, and the
                // "EnterPvP" guide is placed only in MoveGrid's completion callback.
                LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.PVP, () =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("EnterPvP").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        // The PVP selection runs before the delay. TekkenTuto_Exit starts once
                        // input is re-enabled in the delayed callback.
                        LobbyUIManager.Shared.tk2dEvent_PVPSelect();

                        tk2dUIManager.Instance.InputEnabled = false;

                        MuInterval.SetUnique((runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;

                            TekkenTuto_Exit();
                        }, 0.5f);
                    });
                });
            });
        }
        /// <summary>
        /// Guides the player to the "EnterTekken" button. Its PvPEnterance handler Btn_RPvPWaves is
        /// called before progress is saved, and OnFinished waits for the save callback.
        /// </summary>
        void TekkenTuto_Exit()
        {
            OnDialogueEvent("DIALOGUES_TUTO_GUARDIAN_2", () =>
            {
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("EnterTekken").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                tuto.SetOnClick(() =>
                {
                    SimpleTargetFinder.GetFinder("EnterTekken").GetComponent<PvPEnterance>().Btn_RPvPWaves();

                    NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                    {
                        OnFinished();
                    }, true);
                });
            });
        }




        //// 맵튜토리얼 (기존 quest_zero 의 역할)
        void Start_TutoMap()
        {
            // After the first dialogue, input is held off until the MuInterval.SetUnique callback
            // runs (0.2f argument here, shorter than the 0.5f used elsewhere), and that callback
            // continues with TutoMap_01.
            OnDialogueEvent("DIALOGUES_TUTO_MAP_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique((runcount) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    TutoMap_01();
                }, 0.2f);
            });
        }

        void TutoMap_01()
        {
            // 대화: 왕좌에 도착했군.
            OnDialogueEvent("DIALOGUES_TUTO_MAP_2", () =>
            {
                // The response r is not read, so the guardian_tutorial request's callback always
                // goes on to save the cutscene, re-check unlocks and finish.
                NetCommunicator.NewRequest("guardian_tutorial", NetHelper.PlayerIdParam,
                    "guardian_tutorial", null, (r) =>
                    {
                        NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                        {
                            LobbyUnlockChecker.Inst.CheckUnlockContents();
                            OnFinished();
                        }, true);
                    }).Call();
            }, false);
        }






        // 한입용 튜토리얼
        // 09. 비밀던전 튜토리얼


        void Start_TutoSecret()
        {
            // Goes straight to the first secret dungeon step, with no extra setup.
            TutoSecret_01();
        }

        void TutoSecret_01()
        {
            // 대화: 스테이지 진행 시, 왕좌의 올려진 비밀던전 버튼으로 비밀 지역에 접근할 수 있어.
            OnDialogueEvent("DIALOGUES_TUTO_SECRET_1", () =>
            {
                // 비밀던전 버튼 누르기
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("SecretBtn").renderer,
                    TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                tuto.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);

                    // The secret dungeon popup is created and SetViews is called directly, instead
                    // of relying on the highlighted button's own click handler.
                    SecretDungeonUI ui = PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonUI).GetComponent<SecretDungeonUI>();
                    ui.SetViews();

                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;

                        TutoSecret_02();
                    }, 0.5f);
                });
            });
        }


        void TutoSecret_02()
        {
            // 대화: 비밀단전은 특정 스테이지를 플레이하다 보면 등장하지.
            OnDialogueEvent("DIALOGUES_TUTO_SECRET_2", () =>
            {
                // If SecretDungeonUI.Shared is null or FindOpenedView finds nothing, the tutorial
                // saves with false and finishes without showing further guides.
                if (SecretDungeonUI.Shared != null && SecretDungeonUI.Shared.FindOpenedView())
                {
                    // 다음 버튼 누르기
                    MetaTutorialEventBox tuto = GetEventBox();
                    // An extra renderer (the view's BG target) is passed along with the view
                    // itself to the guide box.
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("SecretDungeonView").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, SimpleTargetFinder.GetTarget("SecretDungeonView_BG").renderer);

                    tuto.SetOnClick(() =>
                    {
                        SecretDungeonView view = SimpleTargetFinder.GetFinder("SecretDungeonView").GetComponent<SecretDungeonView>();
                        // OnPlay is called on the view before input is turned off. The
                        // start-button step then follows in the delayed callback.
                        view.OnPlay();

                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique((runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;

                            MetaTutorialEventBox tuto2 = GetEventBox();

                            TutoSecret_03();
                        }, 0.5f);
                    });
                }
                else
                {
                    // 대화가 없음.. 튜토리얼 종료
                    NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                    {
                        OnFinished();
                    }, false);
                }
            }, false);
        }

        /// <summary>
        /// Shows a look guide on the start button while input is off. In the delayed callback (1f
        /// argument), it removes that guide with tuto.Exit and saves with false before finishing.
        /// </summary>
        void TutoSecret_03()
        {
            MetaTutorialEventBox tuto = GetEventBox();
            tuto.SetEventBox(SimpleTargetFinder.GetTarget("SecretDungeonStart").renderer,
                    TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN, true);
            
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                MetaTutorialEventBox t = GetEventBox(); // 깜빡임 전에 진짜 없는지 확인용..
                tuto.Exit();

                NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                {
                    OnFinished();
                }, false);
            }, 1f);
        }


///////////////// 헌터 뿌리 

        
        void Start_TutoFruit_A()
        {
            // The fruit tutorial opens with dialogue, then moves into the unit management screen.
            OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_1", () =>
            {
                TutoFruit_A_01();
            },
            false);
        }

        void TutoFruit_A_01()
        { 
            
            // Input is turned off before tk2dEvent_UnitManage is called, and again inside its
            // callback. Input comes back on only in the delayed callback that places the unit
            // guide.
            tk2dUIManager.Instance.InputEnabled = false;

            LobbyUIManager.Shared.tk2dEvent_UnitManage(()=>
            {
                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique((runcount) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    // 자동으로 메라 영웅 찾아주기
                    if (PartyManageUIManager.Shared.FindTutorialUnit_ForFruit() == false)
                    {
                        PartyManageUIManager.Shared.FindTutorialUnit(PlayerInfo.Shared.MascotUnitID);
                    }

                    MetaTutorialEventBox tuto = GetEventBox();
                    tuto.SetEventBox(SimpleTargetFinder.GetTarget("PartyUnit").renderer,
                        TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);

                    tuto.SetOnClick(() =>
                    {
                        // 유닛 정보창 띄우기.
                        PartyLayoutItem item = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                        // The item's UnitDefinition is reloaded from LocalDatabase using its own
                        // key before the UnitInfo popup is filled, so the popup receives the
                        // database copy of that definition.
                        item.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(item.UnitDefinition.key);
                        UnitInfo ui = PopupUIManager.Shared.CreatePopup(PopupType.UnitInfo).GetComponent<UnitInfo>();
                        ui.SetInfo(item.UnitDefinition);


                        TutoFruit_A_02();
                    });
                }, 0.5f);
            });
        }

        
        /// <summary>
        /// Input stays off across two delays: the outer one (0.5f) places a look guide on the stat
        /// area, and the inner one (2f) re-enables input and removes the guide before the next
        /// dialogue.
        /// </summary>
        void TutoFruit_A_02()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            MuInterval.SetUnique((runcount) =>
            {
                // 영웅스텟창 보기

                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_OverStat").renderer,
                            TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN, true);

                MuInterval.SetUnique((runcount2) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    MetaTutorialEventBox t = GetEventBox(); // 깜빡임 전에 진짜 없는지 확인용..
                    tuto.Exit();

                    TutoFruit_A_03();
                }, 2f);
            }, 0.5f);
        }

        void TutoFruit_A_03()
        {
            // 대화: 이 근원의 결정을 양손에 쥐고 상처 입은 세계수에게 인도해 주도록.
            OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_2", () =>
            {
                // 획득버튼 누르기
                MetaTutorialEventBox tuto = GetEventBox();
                // This is the same "UnitInfo_OverStat" target as in the previous look step, but
                // now with a tap guide, so the player presses the button that was just shown.
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_OverStat").renderer,
                            TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                
                tuto.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);


                    // The tutorial-specific over-stat handler is called, not the normal button
                    // handler.
                    UnitInfo.Shared.tk2dEvent_OverStat_ForTutorial();

                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((runcount2) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;

                        // If FindFirstFruit succeeds, the chain continues at TutoFruit_A_04.
                        // Otherwise progress is saved with false and the tutorial finishes.
                        if (UnitOverStatUI.Shared.FindFirstFruit())
                        {
                            TutoFruit_A_04();
                        }
                        else
                        {
                            NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                            {
                                OnFinished();
                            }, false);
                        }
                    }, 0.5f);
                });
            }, false);
        }
    }
}
