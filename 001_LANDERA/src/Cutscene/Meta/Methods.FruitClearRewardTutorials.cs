/*
 * Runs two branches of a fruit tutorial, a point-shop tutorial and a clear-reward tutorial as
 * chains of steps. In each step a target found through SimpleTargetFinder is highlighted, the code
 * waits on a dialogue, a click or a MuInterval callback, and then the next step is called. Before
 * each MuInterval wait, tk2d input is turned off, and the callback turns it back on, so taps
 * cannot land during the pause. Branch A ends by also sending the ROOT2 trigger, and branch B the
 * ROOT1 trigger, before the current cutscene's own request opens the unlock popup and calls
 * OnFinished. Branch B can also end early when no fruit is found.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace Cutscene.Meta
{
    public partial class Methods
    {
        //튜토리얼-과일
        void TutoFruit_A_04()
        {
            // Look-only highlight on the stat item; it is kept in tuto so the MuInterval callback
            // can close it with Exit before moving on.
            MetaTutorialEventBox tuto = GetEventBox();
            tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUIItem").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);

            //본부터 보여주기
            tk2dUIManager.Instance.InputEnabled = false;
            // Called with 1.0f and a count of 1; the callback restores input, closes the highlight
            // and passes control to TutoFruit_A_05.
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                MetaTutorialEventBox _e = GetEventBox();
                tuto.Exit();
                TutoFruit_A_05();
            }, 1.0f, 1);
        }
        /// <summary>
        /// Waits for the ROOT1_3 dialogue to close, then turns the stat item into a touch target
        /// whose click calls the item's own tk2dEvent_Select handler and moves to step A_06.
        /// </summary>
        void TutoFruit_A_05()
        {
            //설명
            OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_3", () =>
            {
                MetaTutorialEventBox _e = GetEventBox();
                _e.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUIItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                _e.SetOnClick(() =>
                {
                    UnitOverStatUIItem _c = SimpleTargetFinder.GetFinder("UnitOverStatUIItem").GetComponent<UnitOverStatUIItem>();
                    _c.tk2dEvent_Select();

                    TutoFruit_A_06();
                });
            });
        }
        /// <summary>
        /// Two nested waits: the outer one (2.0f) holds the look-only box on the stat background,
        /// and the inner one (0.2f) sits between the ROOT1_4 and ROOT1_5 dialogues; input is
        /// disabled before each wait and restored inside each callback.
        /// </summary>
        void TutoFruit_A_06()
        {
            MetaTutorialEventBox tuto = GetEventBox();
            tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUI_StatBg").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);

            //그림 나타나기
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                MetaTutorialEventBox _e = GetEventBox();
                tuto.Exit();

                OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_4", () =>
                {
                    // Input is locked again here because the outer callback already re-enabled it
                    // before this dialogue.
                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((int runcount2) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_5", () =>
                        {
                            TutoFruit_A_07();
                        });
                    }, 0.2f, 1);
                });
            }, 2.0f, 1);
        }
        void TutoFruit_A_07()
        {
            //닫기 나오게
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT1_6", () =>
                {
                    MetaTutorialEventBox _e = GetEventBox();
                    _e.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUI_Exit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    _e.SetOnClick(() =>
                    {
                        // All popups are closed first, so the stat window is gone before the
                        // cutscene requests and the unlock popup.
                        PopupUIManager.Shared.AllExitPopup();

                        //선택지2 포기하고 다음꺼 들어가기
                        NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT2.ToString(), null, false);

                        // Only this request, for the current _cutsceneID, carries a callback; the
                        // ROOT2 request above passes null, so the unlock popup and OnFinished run
                        // from this one's callback.
                        NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                        {
                            CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_FRUIT", () =>
                            {
                                OnFinished();
                            });
                        },true);
                    });
                });
            }, 0.2f, 1);
        }

        //턴트리얼-과일 분기부터
        void Start_TutoFruit_B()
        {
           // Entry for branch B: the ROOT2_1 dialogue runs first, then B_01 opens unit management.
           OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_1", () =>
           {
               TutoFruit_B_01();
           });
        }
        void TutoFruit_B_01() //처음은 그림 보여주고..
        {
            tk2dUIManager.Instance.InputEnabled = false;
            // Input is turned off before tk2dEvent_UnitManage and kept off inside its callback, so
            // it comes back only when the 0.5f MuInterval callback runs.
            LobbyUIManager.Shared.tk2dEvent_UnitManage(() =>
            {
                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique((int runcount) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;

                    // A unit suited to the fruit tutorial is tried first; if none is found, the
                    // player's mascot unit is used instead, and either way the next lines look up
                    // the PartyUnit target.
                    if (PartyManageUIManager.Shared.FindTutorialUnit_ForFruit() == false)
                    {
                        PartyManageUIManager.Shared.FindTutorialUnit(PlayerInfo.Shared.MascotUnitID);
                    }

                    MetaTutorialEventBox _e = GetEventBox();
                    _e.SetEventBox(SimpleTargetFinder.GetTarget("PartyUnit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    _e.SetOnClick(() =>
                    {
                        PartyLayoutItem _c = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                        // The unit definition is fetched again from LocalDatabase by its own key,
                        // and the item is given that copy before it feeds the UnitInfo popup.
                        _c.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_c.UnitDefinition.key);
                        UnitInfo i = PopupUIManager.Shared.CreatePopup(PopupType.UnitInfo, false).GetComponent<UnitInfo>();
                        i.SetInfo(_c.UnitDefinition, null);

                        TutoFruit_B_02();
                    });
                }, 0.5f, 1);
            });
        }
        /// <summary>
        /// After a 0.5f wait the overstat area gets a look-only box, then a second 2f wait closes
        /// it and moves to B_03; input is locked before each wait.
        /// </summary>
        void TutoFruit_B_02() //오버 스텟창에 과일이 있는지 확인
        {
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                MetaTutorialEventBox tuto = GetEventBox();
                tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_OverStat").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);


                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique((int runcount2) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    MetaTutorialEventBox _e = GetEventBox();
                    tuto.Exit();
                    TutoFruit_B_03();
                }, 2f, 1);
            }, 0.5f, 1);
        }
        void TutoFruit_B_03() //오버스텟 창에 과일 보여주자..
        {
            OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_2", () =>
            {
                MetaTutorialEventBox _e = GetEventBox();
                _e.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_OverStat").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                _e.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    UnitInfo.Shared.tk2dEvent_OverStat_ForTutorial();

                    //그림 나타나는 시간 기다리세요
                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((int runcount2) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        // True continues to B_04; false finishes the cutscene at once with the
                        // flag false, without the unlock popup or the ROOT1 request that B_07
                        // sends.
                        if (UnitOverStatUI.Shared.FindFirstFruit()) //유닛 오버스텟창에 뭐 톱니 과일을 하나 썼을 경우
                        {
                            TutoFruit_B_04();
                        }else
                        {
                            NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                            {
                                OnFinished();
                            }, false);
                        }
                    }, 0.5f, 1);
                });
            });
        }
        void TutoFruit_B_04() //그림 있네요! 이거 조금 기다리시면 잘보입니다.. 
        {
            MetaTutorialEventBox tuto = GetEventBox();
            tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUIItem").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);

            //본부터 보여주기
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                MetaTutorialEventBox _e = GetEventBox();
                tuto.Exit();
                TutoFruit_B_05();
            }, 1.0f, 1);
        }
        /// <summary>
        /// Same click step as A_05, with ROOT2_3 as the dialogue and B_06 as the next step.
        /// </summary>
        void TutoFruit_B_05() //이그림 클릭해서 보세요!
        {
            //선택지2 다음
            OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_3", () =>
            {
                MetaTutorialEventBox _e = GetEventBox();
                _e.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUIItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                _e.SetOnClick(() =>
                {
                    UnitOverStatUIItem _c = SimpleTargetFinder.GetFinder("UnitOverStatUIItem").GetComponent<UnitOverStatUIItem>();
                    _c.tk2dEvent_Select();

                    TutoFruit_B_06();
                });
            });
        }
        /// <summary>
        /// Mirrors A_06 with the ROOT2_4 and ROOT2_5 dialogues, then goes on to B_07.
        /// </summary>
        void TutoFruit_B_06() //이 그림 설명을 확인하면서 잘 기억해두자~
        {
            MetaTutorialEventBox tuto = GetEventBox();
            tuto.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUI_StatBg").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN);

            //설명
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                MetaTutorialEventBox _e = GetEventBox();
                tuto.Exit();

                OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_4", () =>
                {
                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique((int runcount2) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_5", () =>
                        {
                            TutoFruit_B_07();
                        });
                    }, 0.2f, 1);
                });
            }, 2.0f, 1);
        }
        void TutoFruit_B_07()
        {
            //닫기 나오게
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((int runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                OnDialogueEvent("DIALOGUES_TUTO_FRUIT_ROOT2_6", () =>
                {
                    MetaTutorialEventBox _e = GetEventBox();
                    _e.SetEventBox(SimpleTargetFinder.GetTarget("UnitOverStatUI_Exit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);
                    _e.SetOnClick(() =>
                    {
                        PopupUIManager.Shared.AllExitPopup();

                        //선택지1 포기하고 다음꺼 들어가기
                        NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT1.ToString(), null, false);

                        // Mirror of A_07: the ROOT1 request goes out with no callback, and only
                        // this request for _cutsceneID leads to the unlock popup and OnFinished.
                        NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                        {
                            CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_FRUIT", () =>
                            {
                                OnFinished();
                            });
                        }, true);
                    });
                });
            }, 0.2f, 1);
        }

        //상점구매
        void Start_TutoPointShop()
        {
            // The point-shop tutorial is a single dialogue followed by the cutscene request whose
            // callback finishes it.
            OnDialogueEvent("DIALOGUES_TUTO_POINT_SHOP_1", () =>
            {
                NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                {
                    OnFinished();
                }, true);
            });
        }

        //첫번째 클리어 후 보상
        void Start_TutoClearReward() //기본형
        {
            // Forwards straight to step 1, so both entry names start the same chain.
            Start_TutoClearReward1();
        }
        void Start_TutoClearReward1() //몇번째 클리어 후 이벤트는 완료된다
        {
            OnDialogueEvent("DIALOGUES_TUTO_CLEAR_REWARD_1", () =>
            {
                Start_TutoClearReward2();
            });
        }
        void Start_TutoClearReward2() //보여줄게 팝업 보여주기
        {
            //A팝업 생성
            GameObject _instance = Object.Instantiate(Resources.Load("UI/TutorialClearRewardInfo")) as GameObject;
            // Init runs before target, waitForClickTime and waitTime are set, so these three
            // assignments override whatever Init may have set.
            TutorialClearRewardInfo _c = _instance.GetComponent<TutorialClearRewardInfo>();
            _c.transform.position = new Vector3(30f, -160f ,-3000f);
            _c.Init();
            _c.target = 1f;
            _c.waitForClickTime = 1f;
            _c.waitTime =3f;
            // The chain does not go on by itself: step 3 runs only when this panel raises
            // OnFinish.
            _c.OnFinish += Start_TutoClearReward3;
        }
        void Start_TutoClearReward3() //클리어 확인해보세요 대사
        {
            //선택지2
            OnDialogueEvent("DIALOGUES_TUTO_CLEAR_REWARD_2", () =>
            {
                NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                {
                    OnFinished();
                }, true);
            });
        }
    }

}
