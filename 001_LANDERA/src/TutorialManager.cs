/*
 * Runs scripted in-battle tutorials as chains of step methods that are polled every frame. An
 * entry method (Tutorial1, Tutorial3, Tutorial5) stores its first step in OnAdvanceTime, and
 * AdvanceTime calls whichever step is stored unless a dialogue is open. Each step waits on shared
 * fields such as elapsed time, touch flags, enemy death, fever or a hero's SP. When its condition
 * holds, the step opens a dialogue popup, and the dialogue's finish callback stores the next step,
 * resets the timer and spawns blocks, arrows or enemies. The Lock and Unlock helpers freeze and
 * release waves, movement, attacks, block generation and the sister skill around each sequence.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plain class, not a MonoBehaviour, so it holds no frame loop of its own and only advances when
/// some caller invokes AdvanceTime.
/// </summary>
public class TutorialManager {
    public TutorialManager() {}
    /// <summary>
    /// Lazily created single instance. Purge sets it back to null, so the next Shared access builds
    /// a fresh manager with every field at its initial value.
    /// </summary>
    private static TutorialManager _shared = null;
    /// <summary>
    /// Creates the instance on first access and returns that same instance on every later access
    /// until Purge runs.
    /// </summary>
    public static TutorialManager Shared { 
        get {
            if (_shared == null)
                _shared = new TutorialManager();
            return _shared;
        }
    }
    /// <summary>
    /// Does nothing when no instance exists yet; otherwise runs Dispose and drops the instance so
    /// that no step delegate or spawned-object reference survives into the next access.
    /// </summary>
    public static void Purge() {
        if (_shared != null) {
            _shared.Dispose();
            _shared = null;
        }
    }
    
    /// <summary>
    /// UnitID of the first hero that has an SpManager, chosen by Tutorial5 and used as the block
    /// subtype and hero index by every Tutorial5 step; -1 means no such hero was found.
    /// </summary>
    int selectedIndex = -1;
    VoidDelegate onAdvanceTime;
    /// <summary>
    /// Holds the single step to run on each poll. Assigning it replaces the previous step instead
    /// of adding to it, so exactly one step is active at a time, and setting it to null ends the
    /// chain.
    /// </summary>
    public VoidDelegate OnAdvanceTime {
        get { return onAdvanceTime; }
        set { onAdvanceTime = null;
              onAdvanceTime = value; }
    }
    
    /// <summary>
    /// Invokes the stored step only when one is set, so polling after a chain has ended does
    /// nothing.
    /// </summary>
    public void RunOnAdvanceTime() {
        if (OnAdvanceTime != null)
            OnAdvanceTime();
    }
    
    /// <summary>
    /// True from the moment a step opens a dialogue until that dialogue's finish callback clears
    /// it; while true, AdvanceTime skips the step entirely.
    /// </summary>
    bool isDialogue = false;
    /// <summary>
    /// Seconds accumulated by the current step from Time.deltaTime. Each dialogue callback resets
    /// it to 0 so the next step's wait starts fresh.
    /// </summary>
    float time;
    
    /// <summary>
    /// Enemy spawned for the tutorial. Steps check IsDead or IsAlive on it and respawn it between
    /// lessons.
    /// </summary>
    BattleUnit enemy = null;
    /// <summary>
    /// Touch-arrow object pointing at the block or area to touch. Touch handlers hide it and set it
    /// to null so that later null checks skip it.
    /// </summary>
    GameObject arrow = null;
    /// <summary>
    /// Guide overlay component created through a MetaTutorialEventBox popup; the step after it is
    /// created calls Exit on it once its wait is over.
    /// </summary>
    MetaTutorialEventBox curtain = null;
    /// <summary>
    /// Block whose movement or touch a step waits on: the first block in Tutorial1 and Tutorial3,
    /// and the passive block in Tutorial5_3.
    /// </summary>
    ActionBlock ab = null;
    /// <summary>
    /// Set by block OnTouched handlers and cleared before the next batch is spawned, so each step
    /// reacts only to a touch on blocks it spawned.
    /// </summary>
    bool isTouched = false;
    /// <summary>
    /// On-screen hint box. Steps hide it by moving it to local y 10000 and show it again by calling
    /// Reset on its transform.
    /// </summary>
    public TutorialBox tutorialBox = null;
    
    /// <summary>
    /// Returns while a dialogue is open, so the current step is not re-entered and its timer does
    /// not advance until the dialogue callback has chosen the next step. The steps read
    /// Time.deltaTime themselves.
    /// </summary>
    public void AdvanceTime(float dt_sec) {
        if (isDialogue == true)
            return;
        
        RunOnAdvanceTime();
    }
    
    void Dispose() {}
    
    /// <summary>
    /// Starts the gameplay tutorial. Nothing happens until the next AdvanceTime call runs
    /// Tutorial1_1.
    /// </summary>
    public void Tutorial1() {
        OnAdvanceTime = Tutorial1_1;
    }
    
    /// <summary>
    /// Count of touches on the three arrowed blocks in Tutorial1_6; Tutorial1_6_2 hides the hint
    /// box after the first touch and proceeds at three.
    /// </summary>
    int touchedButton = 0;
    
    /// <summary>
    /// Run-once marker for the curtain setup in Tutorial3_2, Tutorial3_3 and Tutorial5_2. A
    /// non-null value means the curtain is already shown; it is set back to null after curtain.Exit
    /// so the next step can build its own curtain.
    /// </summary>
    Popup go_curtain = null;
    BattleUnit targetUnit = null;
    /// <summary>
    /// Number of Tutorial5_2 blocks that have finished moving; block invoking turns back on when it
    /// reaches 2.
    /// </summary>
    int moveFinishBlocks = 0;
    
    /// <summary>
    /// Runs on the first poll. It freezes waves, movement and block generation before the first
    /// dialogue so the battle stands still while the text plays.
    /// </summary>
    public void Tutorial1_1() {
        LockWaveSpawn();
        LockUnitsMove();
        LockBlockGen();
        
        // Set before the dialogue opens because OnAdvanceTime still points at this step; without
        // the flag the next poll would open a second dialogue.
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        // The callback runs when the dialogue finishes. It stores the next step first, then spawns
        // a running enemy and releases movement, so Tutorial1_2 starts polling with an enemy on
        // the field.
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_1", () => {
            OnAdvanceTime = Tutorial1_2;
            dm.Exit();
            isDialogue = false;
            
            enemy = SpawnEnemy();
            enemy.MoveRun();
            
            UnlockUnitsMove();
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// Waits until the first enemy is dead. It then stops all movement and player attacks before
    /// the dialogue explains the next part.
    /// </summary>
    public void Tutorial1_2() {
        if (enemy.IsDead == false)
            return;
        
        LockUnitsMove();
        LockUnitAttack(BattleWorldManager.Shared.PlayerSide);
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_2", () => {
            OnAdvanceTime = Tutorial1_3;
            dm.Exit();
            isDialogue = false;
            
            // After the dialogue, a guide overlay is built over the sprFront object, and the timer
            // is reset so Tutorial1_3 can show it for 2 seconds.
            GameObject go = GameObject.Find("sprFront");
            Popup go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN, true);
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// Lets the overlay stay on screen for 2 accumulated seconds, then removes it and opens the
    /// next dialogue.
    /// </summary>
    public void Tutorial1_3() {
        time += Time.deltaTime;
        
        if (time < 2f)
            return;
        
        curtain.Exit();
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_3", () => {
            OnAdvanceTime = Tutorial1_4;
            dm.Exit();
            isDialogue = false;
            
            // Invoking is turned off while the first block is spawned and is only turned back on
            // after the next dialogue, so the block can arrive but cannot yet be used.
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
            
            // Summon first Action Block
            ab = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
            // The handler only records the touch; Tutorial1_5 reads the flag.
            ab.OnTouched += (block) => {
                isTouched = true;
            };
            
            isTouched = false;
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// Continues only when the block has stopped moving and more than 1 second has passed, so the
    /// dialogue starts after the block settles.
    /// </summary>
    public void Tutorial1_4() {
        time += Time.deltaTime;
        
        if (ab.CurrentMoveState != ActionBlock.MoveState.STOPPED || time <= 1f)
            return;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_4", () => {
            OnAdvanceTime = Tutorial1_5;
            dm.Exit();
            isDialogue = false;
            
            // Turns invoking back on and points an arrow at the settled block. The arrow is a
            // child of the block with local z -1000, so it follows the block.
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
            
            arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
            arrow.transform.parent = ab.transform;
            arrow.transform.Reset();
            arrow.transform.SetLocalZ(-1000f);
            
            // If the first enemy died, a slime is spawned 120 units ahead of the player front
            // line, so the block's skill has a target.
            if (enemy.IsDead == true)
                enemy = SpawnEnemy("MON_SM_SLIME", 120f);
            
            // The hint box is loaded from resources and parented to the camera, so it stays fixed
            // on screen while the camera moves.
            GameObject go_box = (GameObject) Object.Instantiate(Resources.Load("Battle/TutorialBox"));
            tutorialBox = go_box.GetComponent<TutorialBox>();
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_INGAME_1"));
            tutorialBox.transform.parent = MovingCamera.Shared.transform;
            tutorialBox.transform.Reset();
            
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// The guard sits before the timer update, so the 2-second wait counts only frames after the
    /// block was touched; for example, touching at 5 s after the callback still gives a full 2 s
    /// before the dialogue.
    /// </summary>
    public void Tutorial1_5() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        arrow.SetActive(false);
        arrow = null;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_5", () => {
            // From here the chain repeats the touch-then-wait pattern with more blocks each round:
            // one block here, then two in Tutorial1_5_2 and three in Tutorial1_5_3.
            OnAdvanceTime = Tutorial1_5_2;
            dm.Exit();
            isDialogue = false;
            
            if (enemy.IsDead == true)
                enemy = SpawnEnemy("MON_SM_SLIME", 120f);
            
            ActionBlock box;
            
            isTouched = false;
            
            // A loop of one iteration that spawns a single block; the flag is cleared before
            // spawning so only a touch on this new block counts.
            for (int i = 0; i < 1; i++) {
                box = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
                box.OnTouched += (block) => {
                    isTouched = true;
                };
            }

            time = 0f;
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_INGAME_1"));
            tutorialBox.transform.Reset();
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// Same wait as Tutorial1_5, but without a dialogue: once 2 seconds have passed after a touch,
    /// it moves straight to Tutorial1_5_3 and spawns two more blocks in the same poll.
    /// </summary>
    public void Tutorial1_5_2() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        // The next step is stored before the spawn, and isTouched is cleared, so the following
        // polls wait for a touch on the new pair.
        OnAdvanceTime = Tutorial1_5_3;
        
        ActionBlock box;
        
        isTouched = false;
        
        for (int i = 0; i < 2; i++) {
            box = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
            box.OnTouched += (block) => {
                isTouched = true;
            };
        }
        
        time = 0f;
        tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_INGAME_3"));
        tutorialBox.transform.Reset();
    }
    
    /// <summary>
    /// Same wait again. It then spawns three blocks and hands over to Tutorial1_6, which waits for
    /// a touch on any of them.
    /// </summary>
    public void Tutorial1_5_3() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        OnAdvanceTime = Tutorial1_6;
        
        ActionBlock box;
        
        isTouched = false;
        
        for (int i = 0; i < 3; i++) {
            box = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
            box.OnTouched += (block) => {
                isTouched = true;
            };
        }
        
        time = 0f;
        tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_INGAME_3"));
        tutorialBox.transform.Reset();
        
    }
    
    /// <summary>
    /// After a touch and 2 seconds, a dialogue introduces the three-block round in which each block
    /// must be touched.
    /// </summary>
    public void Tutorial1_6() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_6", () => {
            OnAdvanceTime = Tutorial1_6_2;
            dm.Exit();
            isDialogue = false;
            
            if (enemy.IsDead == true)
                enemy = SpawnEnemy("MON_SM_SLIME", 120f);
            
            // Spawns three blocks with subtypes 0, 1 and 2, each carrying its own arrow. Each
            // handler captures its own go_arrow, so touching a block hides only that block's
            // arrow.
            for (int i = 0; i < 3; i++) {
                ActionBlock box = SpawnBlock(ActionBlockType.HERO_SKILL, i);
                
                GameObject go_arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
                go_arrow.transform.parent = box.transform;
                go_arrow.transform.Reset();
                go_arrow.transform.SetLocalZ(-1000f);
                
                box.OnTouched += (block) => {
                    touchedButton++;
                    go_arrow.SetActive(false);
                };
            }
            
            // Reset after the handlers are attached but within the same callback, so only touches
            // after this point are counted.
            touchedButton = 0;
            
            time = 0f;
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_INGAME_2"));
            tutorialBox.transform.Reset();
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
    }
    
    /// <summary>
    /// The hint box is hidden on the first counted touch. The step waits for three counted touches
    /// and then 2 more seconds before the closing dialogue.
    /// </summary>
    public void Tutorial1_6_2() {
        if (touchedButton == 1)
            tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        
        if (touchedButton < 3)
            return;
        
        time += Time.deltaTime;
        
        if (time < 2f)
            return;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        // Final callback of the gameplay chain. Clearing OnAdvanceTime ends polling, and the
        // unlocks return the battle to normal play with the initial blocks added.
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_7", () => {
            OnAdvanceTime = null;
            dm.Exit();
            isDialogue = false;
            
            // For some logistical reasons, call directly:
            if (PlayerCutsceneData.Contains(TutorialNames.TUTO_GAME_PLAY.ToString()) == false) {
                // The request is only sent while the cutscene is not yet in PlayerCutsceneData,
                // and the id is added locally only after a successful response, so a failed
                // request leaves the tutorial unrecorded.
                Hashtable param = NetHelper.PlayerIdParam;
                param["cutscene_id"] = TutorialNames.TUTO_GAME_PLAY.ToString();
                NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene",
                    null, (res) => {
                        if (res.IsSucceed == true)
                            PlayerCutsceneData.Add(TutorialNames.TUTO_GAME_PLAY.ToString());
                        
                        
                    }).Call();
                
            }
            
            UnlockWaveSpawn();
            UnlockUnitsMove();
            UnlockUnitAttack(BattleWorldManager.Shared.PlayerSide);
            UnlockBlockGen();
            
            ActionBlockManager.Shared.AddInitialBlocks();
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_1"));
        // Sent when the dialogue opens, not when it finishes, because the call sits outside the
        // callback.
        AdXTracking.SendAdXEvent("YOUR_ADX_APP_ID","YOUR_ADX_CLIENT_ID","HalfTutorial", string.Empty, string.Empty);
        
    }
    
    /// <summary>
    /// Like Tutorial1_5, it waits for a touch plus 2 seconds. It then finishes off a living enemy
    /// with 9999 damage before the dialogue.
    /// </summary>
    public void Tutorial1_7() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        if (enemy.IsDead == false)
            enemy.HandleDamage(-1, 9999, false, DamageType.UNKNOWN, 
              SkillInvokeType.UNKNOWN, 0, 0);
        
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTO_GAME_PLAY_7", () => {
            OnAdvanceTime = Tutorial1_8;
            dm.Exit();
            isDialogue = false;
            
            // Builds a guide overlay over the PartyInfoUI object; Tutorial1_8 removes it after 2
            // seconds.
            GameObject go = GameObject.Find("PartyInfoUI");
            Popup go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);
            time = 0f;
        });
        
    }
    
    /// <summary>
    /// Shows the party overlay for 2 seconds, then in its callback moves the overlay to the
    /// DropItemUI object for Tutorial1_9.
    /// </summary>
    public void Tutorial1_8() {
        time += Time.deltaTime;
        
        if (time < 2f)
            return;
        
        curtain.Exit();
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_GAME_PLAY_8", () => {
            OnAdvanceTime = Tutorial1_9;
            dm.Exit();
            isDialogue = false;
            
            GameObject go = GameObject.Find("DropItemUI");
            Popup go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);
            time = 0f;
        });
    }
    
    /// <summary>
    /// Removes the drop-item overlay after 2 seconds. The dialogue callback then records the
    /// gameplay tutorial and unlocks the battle, the same way Tutorial1_6_2 does.
    /// </summary>
    public void Tutorial1_9() {
        time += Time.deltaTime;
        
        if (time < 2f)
            return;
        
        curtain.Exit();
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_GAME_PLAY_9", () => {
            OnAdvanceTime = null;
            
            dm.Exit();
            isDialogue = false;
            
            // For some logistical reasons, call directly:
            if (PlayerCutsceneData.Contains(TutorialNames.TUTO_GAME_PLAY.ToString()) == false) {
                Hashtable param = NetHelper.PlayerIdParam;
                param["cutscene_id"] = TutorialNames.TUTO_GAME_PLAY.ToString();
                NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene",
                    null, (res) => {
                        if (res.IsSucceed == true)
                            PlayerCutsceneData.Add(TutorialNames.TUTO_GAME_PLAY.ToString());
                    }).Call();
            }
            
            UnlockWaveSpawn();
            UnlockUnitsMove();
            UnlockUnitAttack(BattleWorldManager.Shared.PlayerSide);
            UnlockBlockGen();
            
            ActionBlockManager.Shared.AddInitialBlocks();
        });
        AdXTracking.SendAdXEvent("YOUR_ADX_APP_ID","YOUR_ADX_CLIENT_ID","HalfTutorial", string.Empty, string.Empty);
    }
    
    /// <summary>
    /// Starts the sister-skill tutorial only when the battle has a sister; otherwise no step is
    /// stored and polling does nothing.
    /// </summary>
    public void Tutorial3() {
        if (BattleContext.Shared.sister == null)
            return;
        
        // Opening
        OnAdvanceTime = Tutorial3_1;
    }
    
    /// <summary>
    /// Also locks the sister skill and sets the fever gauge to 70 before the first dialogue, so the
    /// skill cannot fire until Tutorial3_4 unlocks it.
    /// </summary>
    public void Tutorial3_1() {
        LockWaveSpawn();
        LockUnitsMove();
        LockBlockGen();
        LockSister();
        
        BattleContext.Shared.sister.Fbx.Play("idle");
        BattleContext.Shared.SetFever(70f);
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SIS_SKILL_1", () => {
            OnAdvanceTime = Tutorial3_2;
            dm.Exit();
            isDialogue = false;
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
            
            // Summon first Action Block
            ab = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
            // The handler both records the touch and hides the arrow; the null check lets the same
            // handler run safely after the arrow is already gone.
            ab.OnTouched += (block) => {
                isTouched = true;

                if (arrow != null)
                    arrow.SetActive(false);
                arrow = null;
            };
            
            arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
            arrow.transform.parent = ab.transform;
            arrow.transform.Reset();
            arrow.transform.SetLocalZ(-1000f);
            
            isTouched = false;
            time = 0f;
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_2"));
    }
    
    /// <summary>
    /// After the first touch, builds a guide overlay on the BG child of FeverGauge once and moves
    /// the finger by (-60, 0). The overlay is shown for 2 seconds and then removed.
    /// </summary>
    public void Tutorial3_2() {
        if (isTouched == false)
            return;
        
        if (go_curtain == null) {
            GameObject go_fever = KyExtension.GetChild(GameObject.Find("FeverGauge"), "BG");
            go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go_fever.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN, true);
            curtain.FingerMoveTo(new Vector2(-60f, 0f));
        }
        
        time += Time.deltaTime;
        if (time <= 2f)
            return;
        
        curtain.Exit();
        go_curtain = null;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SIS_SKILL_2", () => {
            OnAdvanceTime = Tutorial3_3;
            dm.Exit();
            isDialogue = false;
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
            isTouched = false;
            
            // Three blocks are spawned, but only the middle one (i == 1) gets the arrow; a touch
            // on any of the three sets isTouched.
            for (int i = 0; i < 3; i++) {
                ActionBlock box = SpawnBlock(ActionBlockType.HERO_SKILL, 0);
                box.OnTouched += (block) => {
                    isTouched = true;
                    if (arrow != null)
                        arrow.SetActive(false);
                    arrow = null;
                };
                if (i == 1) {
                    arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
                    arrow.transform.parent = box.transform;
                    arrow.transform.Reset();
                    arrow.transform.SetLocalZ(-1000f);
                }
            }
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
            
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_2"));
    }
    
    /// <summary>
    /// Repeats the fever-gauge highlight of Tutorial3_2 after the next touch, then moves on to the
    /// enemy part of the lesson.
    /// </summary>
    public void Tutorial3_3() {
        if (isTouched == false)
            return;
        
        if (go_curtain == null) {
            GameObject go_fever = KyExtension.GetChild(GameObject.Find("FeverGauge"), "BG");
            go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go_fever.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN, true);
            curtain.FingerMoveTo(new Vector2(-60f, 0f));
        }
        
        time += Time.deltaTime;
        if (time <= 2f)
            return;
        
        curtain.Exit();
        go_curtain = null;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SIS_SKILL_3", () => {
            OnAdvanceTime = Tutorial3_4;
            dm.Exit();
            isDialogue = false;
            
            // Player units cannot attack, and a goblin is spawned 300 units ahead and set running
            // only if no enemy is held yet.
            LockUnitAttack(BattleWorldManager.Shared.PlayerSide);
            
            if (enemy == null) {
                enemy = SpawnEnemy("MON_SH_GOBLIN_W", 300f);
                enemy.MoveRun();
            }
            
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_2"));
    }
    
    /// <summary>
    /// Waits 3 seconds so the goblin can approach. It then stops the goblin and blocks enemy
    /// attacks, so the dialogue plays over a frozen standoff.
    /// </summary>
    public void Tutorial3_4() {
        time += Time.deltaTime;
        
        if (time <= 3f)
            return;
        
        LockUnitAttack(BattleWorldManager.Shared.PlayerFoeSide);
        enemy.MoveStop();
        
        arrow = null;

        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup(
            PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SIS_SKILL_4", () => {
            OnAdvanceTime = Tutorial3_5;
            dm.Exit();
            isDialogue = false;
            
            LockUnitAttack(BattleWorldManager.Shared.PlayerSide);
            
            if (enemy == null) {
                enemy = SpawnEnemy("MON_SH_GOBLIN_W", 300f);
                enemy.MoveRun();
            }
            time = 0f;
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
            
            // This arrow is parented to the camera, not to a block, at local y 30 and z -50, so it
            // stays at a fixed screen spot above the hint box at y -30.
            arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
            arrow.transform.parent = MovingCamera.Shared.transform;
            arrow.transform.Reset();
            arrow.transform.SetLocalY(30f);
            arrow.transform.SetLocalZ(-50f);
            
            GameObject go_box = (GameObject) Object.Instantiate(Resources.Load("Battle/TutorialBox"));
            tutorialBox = go_box.GetComponent<TutorialBox>();
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_SIS_SKILL_1"));
            tutorialBox.transform.parent = MovingCamera.Shared.transform;
            tutorialBox.transform.Reset();
            tutorialBox.transform.SetLocalY(-30f);
            tutorialBox.transform.SetLocalZ(-100f);
            
            // The sister skill is released only now, after the arrow and hint box are in place.
            UnlockSister();
            time = 0f;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_2"));
    }
    
    /// <summary>
    /// Polls until the fever number is 0. On the first poll at 0 it removes the arrow, re-enables
    /// right-side attacks and hides the box; clearing arrow keeps this from running again.
    /// </summary>
    public void Tutorial3_5() {
        if (BattleContext.Shared.FeverNumber != 0)
            return;
        
        if (arrow != null) {
            arrow.SetActive(false);
            arrow = null;
            
            UnlockUnitAttack(BattleArmySide.RIGHT_SIDE);
            tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        }
        
        time += Time.deltaTime;
        
        // After 2.5 more seconds, enemy attacks are locked again and the closing dialogue opens.
        if (time <= 2.5f)
            return;
        
        LockUnitAttack(BattleWorldManager.Shared.PlayerFoeSide);
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup(
            PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SIS_SKILL_5", () => {
            OnAdvanceTime = Tutorial3_6;
            dm.Exit();
            isDialogue = false;
            
            time = 0f;
            
            // Releases movement, attacks on both sides and block generation. A goblin still alive
            // takes 99999 damage, so the tutorial enemy does not stay in the returning battle.
            UnlockUnitsMove();
            UnlockUnitAttack(BattleArmySide.LEFT_SIDE);
            UnlockUnitAttack(BattleArmySide.RIGHT_SIDE);
            UnlockBlockGen();
            ActionBlockManager.Shared.AddInitialBlocks();
            
            if (enemy.IsAlive == true)
                enemy.HandleDamage(-1, 99999, false, DamageType.UNKNOWN, 
                  SkillInvokeType.UNKNOWN, 0, 0);
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_2"));
    }
    
    /// <summary>
    /// Clears OnAdvanceTime first, so this step runs on exactly one poll. It records the
    /// sister-skill tutorial, resumes waves and sends the sister off.
    /// </summary>
    public void Tutorial3_6() {
        OnAdvanceTime = null;
        
        // For some logistical reasons, call directly:
        if (PlayerCutsceneData.Contains(TutorialNames.TUTO_SIS_SKILL.ToString()) == false) {
            Hashtable param = NetHelper.PlayerIdParam;
            param["cutscene_id"] = TutorialNames.TUTO_SIS_SKILL.ToString();
            NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene",
                null, (res) => {
                    if (res.IsSucceed == true)
                        PlayerCutsceneData.Add(TutorialNames.TUTO_SIS_SKILL.ToString());
                }).Call();
        }
        
        UnlockWaveSpawn();
        BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
    }
    
    /// <summary>
    /// Picks the first hero with an SpManager and stores its UnitID. When no hero has one,
    /// selectedIndex keeps its current value and the tutorial starts only if that value is not -1.
    /// </summary>
    public void Tutorial5() {
        foreach (BattleUnit hero in BattleContext.Shared.GetHeroes()) {
            if (hero.SpManager != null) {
                selectedIndex = hero.UnitID;
                break;
            }
        }
        
        if (selectedIndex == -1)
            return;
        
        // Opening
        OnAdvanceTime = Tutorial5_1;
    }
    
    public void Tutorial5_1() {
        LockWaveSpawn();
        LockUnitsMove();
        LockBlockGen();
        
        // The sister idle animation is played only when the battle has a sister.
        if (BattleContext.Shared.sister != null)
            BattleContext.Shared.sister.Fbx.Play("idle");
        // Invoking is off during the opening dialogue and is turned back on at the end of the
        // callback, after the three blocks and the hint box exist.
        ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SP_SKILL_1", () => {
            OnAdvanceTime = Tutorial5_2;
            dm.Exit();
            isDialogue = false;
            
            // Summon first Action Block
            for (int i = 0; i < 3; i++) {
                // Blocks use selectedIndex as their subtype, so they belong to the chosen hero;
                // the arrow goes on the middle block only.
                ActionBlock box = SpawnBlock(ActionBlockType.HERO_SKILL, selectedIndex);
                box.OnTouched += (block) => {
                    isTouched = true;
                    
                    if (arrow != null)
                        arrow.SetActive(false);
                    arrow = null;
                };
                if (i == 1) {
                    arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
                    arrow.transform.parent = box.transform;
                    arrow.transform.Reset();
                    arrow.transform.SetLocalZ(-1000f);
                }
            }
            
            isTouched = false;
            time = 0f;
            
            GameObject go_box = (GameObject) Object.Instantiate(Resources.Load("Battle/TutorialBox"));
            tutorialBox = go_box.GetComponent<TutorialBox>();
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_SP_SKILL_1"));
            tutorialBox.transform.parent = MovingCamera.Shared.transform;
            tutorialBox.transform.Reset();
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_6"));
    }
    
    /// <summary>
    /// After a touch, the step hides the hint box and, once, highlights the SP bar of the chosen
    /// hero's info panel while that hero's SP is set to 0.
    /// </summary>
    public void Tutorial5_2() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        
        if (go_curtain == null) {
            GameObject go = GameObject.Find("PartyInfoUI");
            PartyInfoUiController ctrl = go.GetComponent<PartyInfoUiController>();
            // The info panel is looked up at 2 - selectedIndex, so for example index 0 maps to
            // panel 2 and index 2 maps to panel 0.
            BattleUnitInfoUI ui = ctrl.GetBattleUnitInfoUI(2 - selectedIndex);
            GameObject go_bg = KyExtension.GetChild(ui.gameObject, "BG");
            GameObject go_bar = KyExtension.GetChild(go_bg, "Bar");
            go_curtain = PopupUIManager.Shared.CreatePopup(PopupType.MetaTutorialEventBox, false);
            curtain = go_curtain.GetComponent<MetaTutorialEventBox>();
            curtain.SetEventBox(go_bar.renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP, true);
            
            targetUnit = BattleContext.Shared.GetHeroes()[selectedIndex];
            targetUnit.SpManager.Sp = 0f;
            
            // go_curtain marks the setup as done so it runs once. It is cleared after Exit.
        }
        
        time += Time.deltaTime;
        
        // For 3 seconds SP rises by 30 per second and is then held at 60; starting from 0, it
        // reaches 60 after about 2 seconds and stays there for the last second.
        if (time < 3f) {
            if (targetUnit.SpManager.Sp < 60f)
                targetUnit.SpManager.Sp += 30f * Time.deltaTime;
            else
                targetUnit.SpManager.Sp = 60f;
            return;
        }
        
        curtain.Exit();
        go_curtain = null;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup(
            PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SP_SKILL_2", () => {
            OnAdvanceTime = Tutorial5_3;
            dm.Exit();
            isDialogue = false;
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
            
            // Invoking stays off until both new blocks report OnMoveFinished, so neither can be
            // used mid-flight. Each touch schedules SP back to 60 through
            // MuInterval.NextFrameOnceUnique.
            for (int i = 0; i < 2; i++) {
                ActionBlock box = SpawnBlock(ActionBlockType.HERO_SKILL, selectedIndex);
                box.OnTouched += (block) => {
                    isTouched = true;
                    
                    if (arrow != null)
                        arrow.SetActive(false);
                    arrow = null;
                    MuInterval.NextFrameOnceUnique(() => {
                        targetUnit.SpManager.Sp = 60f;
                    }, false);
                };
                box.OnMoveFinished += (block) => {
                    moveFinishBlocks++;
                    if (moveFinishBlocks == 2) {
                        ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
                    }
                };
                if (i == 1) {
                    arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
                    arrow.transform.parent = box.transform;
                    arrow.transform.Reset();
                    arrow.transform.SetLocalZ(-1000f);
                }
            }
            
            // Cleared so that Tutorial5_3 spawns its passive block exactly once, guarded by ab ==
            // null.
            ab = null;
            
            isTouched = false;
            time = 0f;
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_SP_SKILL_1"));
            tutorialBox.transform.Reset();
            
            // Reset after the handlers are attached but within the same callback, so the count
            // starts at 0 for these two blocks.
            moveFinishBlocks = 0;
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_6"));
    }
    
    /// <summary>
    /// Makes the SP reset to 60 in Tutorial5_3 happen on the first touched poll only.
    /// </summary>
    bool issetted = false;
    /// <summary>
    /// After a touch, SP is set to 60 once and then handled for 2.5 seconds before the
    /// passive-block dialogue.
    /// </summary>
    public void Tutorial5_3() {
        if (isTouched == false)
            return;
        
        if (issetted == false) {
            targetUnit.SpManager.Sp = 60f;
            issetted = true;
        }
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        
        time += Time.deltaTime;
        if (time <= 2.5f) {
            // While SP is above 0 and below 100, it climbs 40 per second; starting at 60, it
            // reaches 100 after about 1 second. A value below 60 at this point is forced to 0.
            if (targetUnit.SpManager.Sp < 100f && targetUnit.SpManager.Sp != 0f) {
                targetUnit.SpManager.Sp += 40f * Time.deltaTime;
                if (targetUnit.SpManager.Sp < 60f)
                    targetUnit.SpManager.Sp = 0f;
            }
            else if (ab == null) {
                ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
                ab = SpawnBlock(ActionBlockType.PASSIVE, selectedIndex * 2);
                ab.OnTouched += (block) => {
                    isTouched = true;
                    
                    if (arrow != null)
                        arrow.SetActive(false);
                    arrow = null;
                };
            }
            return;
        }
        // After 2.5 seconds the dialogue also waits until the passive block has stopped moving.
        if (ab.CurrentMoveState != ActionBlock.MoveState.STOPPED)
            return;

        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup(
            PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SP_SKILL_3", () => {
            OnAdvanceTime = Tutorial5_4;
            dm.Exit();
            isDialogue = false;
            
            isTouched = false;
            // The arrow marks the passive block, invoking is turned back on, and isTouched is
            // cleared so Tutorial5_4 waits for a touch on it.
            arrow = (GameObject) Object.Instantiate(Resources.Load("Battle/TouchArrow"));
            arrow.transform.parent = ab.transform;
            arrow.transform.Reset();
            arrow.transform.SetLocalZ(-1000f);
            
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
            
            time = 0f;
            tutorialBox.SetTutorialBox(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_BOX_SP_SKILL_2"));
            tutorialBox.transform.Reset();
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_6"));
    }
    
    /// <summary>
    /// Waits for a touch plus 2 seconds, then opens the closing SP dialogue.
    /// </summary>
    public void Tutorial5_4() {
        if (isTouched == false)
            return;
        
        tutorialBox.transform.localPosition = new Vector3(0f, 10000f);
        time += Time.deltaTime;
        
        if (time <= 2f)
            return;
        
        isDialogue = true;
        
        DialogueManager dm = (PopupUIManager.Shared.CreatePopup
            (PopupType.Dialogue, true)).GetComponent<DialogueManager>();
        dm.Play("DIALOGUES_TUTORIAL_SP_SKILL_4", () => {
            OnAdvanceTime = null;
            dm.Exit();
            isDialogue = false;
            
            // For some logistical reasons, call directly:
            if (PlayerCutsceneData.Contains(TutorialNames.TUTO_SP_SKILL.ToString()) == false) {
                Hashtable param = NetHelper.PlayerIdParam;
                param["cutscene_id"] = TutorialNames.TUTO_SP_SKILL.ToString();
                NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene",
                    null, (res) => {
                        if (res.IsSucceed == true)
                            PlayerCutsceneData.Add(TutorialNames.TUTO_SP_SKILL.ToString());
                    }).Call();
            }
            
            UnlockWaveSpawn();
            UnlockUnitsMove();
            UnlockBlockGen();
            if (BattleContext.Shared.sister != null)
                BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
        });
        dm.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_6"));
        // Sent when the closing dialogue opens, before its callback has run.
        AdXTracking.SendAdXEvent("YOUR_ADX_APP_ID","YOUR_ADX_CLIENT_ID","EndTutorial", string.Empty, string.Empty);
    }
    
    /// <summary>
    /// Member names are sent through ToString as the cutscene_id and checked in PlayerCutsceneData,
    /// so renaming a member changes the id that is stored and looked up.
    /// </summary>
    public enum TutorialNames {
        TUTO_GAME_PLAY,
        TUTO_GAME_RESULT,
        TUTO_SIS_SKILL,
        SAVE_HERO,
        TUTO_SP_SKILL
    };
  
    #region Miscellaneous Methods
    /// <summary>
    /// Sets the stage's wave state to UNKNOWN to hold waves; UnlockWaveSpawn sets it to WAIT.
    /// </summary>
    public void LockWaveSpawn() {
        BattleFlowManager.Shared.StageManager.CurrentWaveState = BattleStageManager.WaveState.UNKNOWN;
    }
    
    public void UnlockWaveSpawn() {
        BattleFlowManager.Shared.StageManager.CurrentWaveState = BattleStageManager.WaveState.WAIT;
    }
    
    public void LockBlockGen() {
        ActionBlockManager.Shared.CurrentSpawnState = ActionBlockManager.SpawnState.INACTIVE;
    }
    
    public void UnlockBlockGen() {
        ActionBlockManager.Shared.CurrentSpawnState = ActionBlockManager.SpawnState.ACTIVE;
    }
    
    /// <summary>
    /// Fixes the camera and stops every unit returned at call time; units spawned afterwards are
    /// not stopped by this call.
    /// </summary>
    public void LockUnitsMove() {
        MovingCamera.Shared.IsFixedPosition = true;
        
        System.Collections.Generic.List<BattleUnit> list = BattleWorldManager.Shared.GetAllUnits();
        
        foreach(BattleUnit unit in list)
        {
            unit.MoveStop();
        }
    }
    
    /// <summary>
    /// Frees the camera and sets every current unit running, including any tutorial enemy.
    /// </summary>
    public void UnlockUnitsMove() {
        MovingCamera.Shared.IsFixedPosition = false;
        
        System.Collections.Generic.List<BattleUnit> list = BattleWorldManager.Shared.GetAllUnits();
        
        foreach(BattleUnit unit in list)
        {
            unit.MoveRun();
        }
    }
    
    /// <summary>
    /// Puts only units on the given side into the CUSTOM action state. This affects units present
    /// at call time only, so an enemy spawned after the call, as in Tutorial3_3, is not locked.
    /// </summary>
    public void LockUnitAttack(BattleArmySide side) {
        System.Collections.Generic.List<BattleUnit> list = BattleWorldManager.Shared.GetAllUnits();
        
        foreach(BattleUnit unit in list)
        {
            if (unit.ArmySide == side)
                unit.ActionManager.CurrentActionState = UnitActionManager.ActionState.CUSTOM;
        }
    }
    
    /// <summary>
    /// Returns the given side's current units to the IDLE action state.
    /// </summary>
    public void UnlockUnitAttack(BattleArmySide side) {
        System.Collections.Generic.List<BattleUnit> list = BattleWorldManager.Shared.GetAllUnits();
        
        foreach(BattleUnit unit in list)
        {
            if (unit.ArmySide == side)
                unit.ActionManager.CurrentActionState = UnitActionManager.ActionState.IDLE;
        }
    }
    
    /// <summary>
    /// Sets the shared isLocked flag on SisterSkillHandler; UnlockSister clears it.
    /// </summary>
    public void LockSister() {
        SisterSkillHandler.Shared.isLocked = true;
    }
    
    public void UnlockSister() {
        SisterSkillHandler.Shared.isLocked = false;
    }
    
    /// <summary>
    /// Takes the named unit from the object pool, spawns it on the foe side and places it dest
    /// units ahead of the player front line. With dest 120 and a front line at 50, for example, the
    /// unit stands at x 170.
    /// </summary>
    public BattleUnit SpawnEnemy(string name = "MON_SM_SLIME", float dest = 300f) {
        BattleUnit enemy;
        
        GameObject go = ResourceManager.Shared.GrabPoolObject(name);
        enemy = go.GetComponent<BattleUnit>();
        BattleWorldManager.Shared.SpawnUnitOnSide(enemy, 
			BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
        enemy.PosX = BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerSide) + dest;
        // HP is refilled and redrawn, so a unit reused from the pool starts with full health.
        enemy.CurrentHp = enemy.MaxHP;
        enemy.UpdateHpVisual();
        
        return enemy;
    }
    
    /// <summary>
    /// Opens block generation only for the Spawn call and closes it again. Generation is therefore
    /// always INACTIVE when this returns, even if it was ACTIVE before the call.
    /// </summary>
    public ActionBlock SpawnBlock(ActionBlockType type, int subtype) {
        UnlockBlockGen();
        ActionBlock ab = ActionBlockManager.Shared.Spawn(type, subtype);
        LockBlockGen();
        
        return ab;
    }
    #endregion
}
