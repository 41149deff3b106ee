/*
 * Runs a soul-mode battle stage. AdvanceTime drives a run-state machine (ready, running, curtain
 * transitions and boss waiting), walks through the stage definition's waves, spawns enemy units
 * from each wave's spawn events and animates a stage-info banner. Init loads a background sized by
 * the wave count, sets the camera bounds and enters READY, which resets the wave counters and
 * shows the banner; Run then enters RUNNING. While RUNNING, each wave waits out a delay, becomes
 * active and ticks its spawn events until all have finished. When the wave whose number equals the
 * wave count starts, BOSS_WAITING halts the player side and plays a boss VFX, after which a
 * cutscene either spawns the wave at once or AfterBossVFX lets the events spawn it over time.
 * Cutscene callbacks toggle the shared static SoulSceneController.isPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SoulStageManager : BattleStageManager {
    /// <summary>
    /// Banner state. Assigning SHOWED through the property restarts elapsedShowedStageInfoSec.
    /// </summary>
    private StageInfoState currentStageInfoState;
    /// <summary>
    /// Seconds the banner has stayed fully shown. At kStageInfoStayDurationWaveActive (3 s),
    /// AdvanceStageInfo starts hiding it.
    /// </summary>
    private float elapsedShowedStageInfoSec;
    /// <summary>
    /// Backing field for CurrentWave. Assigning through the property also resets the per-wave
    /// counters and activates the wave.
    /// </summary>
    private BattleStageDefinition.WaveDefinition currentWave;
    public SoulStageManager() {
        Construct();
    }

    #region Framework

    // Property
    public override BattleStageDefinition Definition
    {
        get { return definition; }
        protected set { definition = value; }
    }

    // Constructor (인스턴스 생성 시 1회 호출)
    protected override void Construct() {
        base.Construct();
    }

    protected override void ConstructDelegate() {
        base.ConstructDelegate();
    }

    // Method
    // Destructor (인스턴스 소멸 시 1회 호출)
    public override void Dispose() {
        // Delegates are detached and the transition is cleared before the definition reference is
        // dropped.
        DisposeDelegate();
        ClearTransition();

        definition = null;
    }

    protected override void DisposeDelegate() {
        base.DisposeDelegate();
    }

    #endregion

    #region Run State
    // Property
    public override RunState CurrentRunState
    {
        get { return currentRunState; }
        set
        {
            var old_run_state = CurrentRunState;
            currentRunState = value;
            // State-specific work and the change notification run only on a real change, so
            // assigning the current state again does nothing.
            if (old_run_state != CurrentRunState) {
                switch (CurrentRunState) {
                    case RunState.READY:
                        // READY puts the wave machine in WAIT with index 0, so the first wave is
                        // read from the start of Definition.waves, and then shows the banner for
                        // 1.2 s.
                        this.elapsedSec = 0f;
                        this.currentWaveState = WaveState.WAIT;
                        this.nextWaveIndex = 0;

                        ShowStageInfo(duration_sec: kDefaultStageInfoDurationSec);
                        break;
                    case RunState.TRANSITION_SHOWED:
                        // Once the curtain has fully lifted, a START_AFTER cutscene is tried. If
                        // TryPlay returns true, the scene is paused and the callback unpauses it.
                        if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId,
                            ECUTSCENE_TIMING.START_AFTER, () => {
                                SoulSceneController.isPause = false;
                            })) {
                                SoulSceneController.isPause = true;
                            }

                        break;
                    case RunState.TRANSITION_SHOWING:
                        break;
                    case RunState.BOSS_WAITING:
                        // Counts living heroes. With none alive the boss intro is skipped.
                        var bttls = BattleContext.Shared.GetHeroes();
                        var x = 0;
                        foreach (var btl in bttls)
                        {
                            if (btl.IsAlive == false) { continue; }
                            
                            x++;
                        }

                        if(x == 0)
                        {
                            // The backing field is set inside this setter, so the notification
                            // below reports RUNNING instead of BOSS_WAITING, and no VFX or
                            // movement stop happens.
                            currentRunState = RunState.RUNNING;
                        }
                        else
                        {
                            // With heroes alive, the camera is frozen and every unit returned for
                            // the player side is stopped. The intro then continues only through
                            // the boss VFX's OnFinished event.
                            MovingCamera.Shared.IsFixedPosition = true;

                            var u = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
                            foreach (var unit in u) {
                                unit.MoveStop();
                            }

                            var vdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_BOSS");
                            if (vdef != null)
                            {
                                var vfx = VFXObject.NewGlobalPositionVFX(vdef, 1f, MovingCamera.Shared.CameraScreen.center, null);
                                vfx.OnFinished += this.HandleVFXFinished;
                            }

                            SisterSkillHandler.Shared.OnScreenButtonPressed += HandleDoNothing;

                            // This pauses SoulContext's sister. AfterBossVFX and the cutscene
                            // callback later resume BattleContext.Shared.sister.
                            if (SoulContext.Shared.sister != null)
                                SoulContext.Shared.sister.PauseMove();
                        }

                        break;
                }

                // Fires after the state-specific work, with CurrentRunState already holding the
                // new value.
                RunOnChangedRunState(this);
            }
        }
    }

    /// <summary>
    /// The end of the boss VFX continues the intro in HandleSkipWarning.
    /// </summary>
    private void HandleVFXFinished(VFXObject vfx)
    {
        HandleSkipWarning();
    }

    private void HandleSkipWarning() {
        // Ignored unless still in BOSS_WAITING. Once either path below has set RUNNING, a later
        // call does nothing.
        if (CurrentRunState != RunState.BOSS_WAITING)
            return;

        //보스생성의 액션블록일 경우 컷씬 분기


        if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId,
            ECUTSCENE_TIMING.BOSS_ALARM_AFTER, () => {
                SoulSceneController.isPause = false;
                ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;

                //11-10 복귀의 컷씬 재생 후 버튼 출력 처리
                SisterSkillHandler.Shared.AddSisterButton();
                MovingCamera.Shared.IsFixedPosition = false;

                CleansingHero = new List<BattleUnit>();

                //컷씬의 재생 여부
                currentRunState = RunState.RUNNING;
                // RUNNING is set through the backing field, so no run-state notification fires for
                // this change.
                CheckWorldRuleWave(0f);

                int cnt = 0;
                // Each spawn event produces its unit immediately. As soon as the wave state is not
                // ACTIVE the whole callback returns, which also skips the player repositioning and
                // sister resume below.
                foreach (var spawnEvent in CurrentWave.spawnEvents) {
                    if (CurrentWaveState != WaveState.ACTIVE)
                        return;

                    waveEventCount++;
                    // The same spawn-and-stat steps as HandleEnemySpawnEvent, applied inline.
                    BattleUnit enemy_unit = SpawnPlayerFoe(spawnEvent.SpawnID, GetSpawnPositionX(spawnEvent.OffsetX));
                    enemy_unit.AttachReward(spawnEvent.Reward);
                    waveUnits.Add(enemy_unit);
                    enemy_unit.name = string.Format("{0}_{1}", spawnEvent.SpawnID, waveEventCount);

                    BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(spawnEvent.SpawnID);

                    if (!spawnEvent.normalPassiveKey.IsNullStr()) {
                        enemy_unit.unitDefinition.normalPassiveKey = spawnEvent.normalPassiveKey;

                        enemy_unit.SpManager = enemy_unit.gameObject.AddComponent<SPManager>();
                        enemy_unit.SetupSPManager(enemy_unit.unitDefinition);
                    }

                    if (!spawnEvent.statID.IsNullStr()) {
                        enemy_unit.CharacterDefinition.StatId = spawnEvent.statID;
                    }

                    if (charDef != null) {
                        enemy_unit.MonsterUnitExData.level = spawnEvent.Level;
                        // Level growth adds (Level − 1) times each growth stat. For example, Level
                        // 5 with growthHp 100 adds 400 to maxHp, and Level 1 adds nothing.
                        enemy_unit.BaseProps.attackDamage += (spawnEvent.Level - 1) * charDef.growthAttackDamage;
                        enemy_unit.BaseProps.maxHp += (spawnEvent.Level - 1) * charDef.growthHp;
                        enemy_unit.BaseProps.defense += (spawnEvent.Level - 1) * charDef.growthDefense;
                        enemy_unit.BaseProps.resist += (spawnEvent.Level - 1) * charDef.growthResist;

                        // pureMaxHP records max HP after level growth but before the soul-mode
                        // multipliers below.
                        enemy_unit.BaseProps.pureMaxHP = enemy_unit.MaxHP;

                        // HP is filled to the grown maximum. It is filled again after the
                        // multipliers change maxHp.
                        enemy_unit.CurrentHp = enemy_unit.MaxHP;
                        enemy_unit.UpdateHpVisual();

                        if (charDef.Type == BattleUnitType.HERO) {
                            SoulContext.Shared.AddEnemyParty(enemy_unit);

                            BattleWeaponDefinition weaponDefinition = BattleWeaponDefinition.GetLegendaryWeaponKey(spawnEvent.SpawnID, enemy_unit.CharacterDefinition.grade);

                            if (weaponDefinition != null)
                                enemy_unit.WeaponDefinition = weaponDefinition;
                        }
                    }

                    // Soul-mode multipliers from BattleSettingData apply after level growth.
                    // pureAtkDmg is captured after the attack multiplier.
                    enemy_unit.BaseProps.attackDamage *= BattleSettingData.Shared.sr_damage_revise;
                    enemy_unit.BaseProps.pureAtkDmg = enemy_unit.BaseProps.attackDamage;
                    enemy_unit.BaseProps.maxHp *= BattleSettingData.Shared.sr_hp_revise;
                    enemy_unit.BaseProps.defense *= BattleSettingData.Shared.sr_def_revise;
                    enemy_unit.BaseProps.resist *= BattleSettingData.Shared.sr_def_revise;

                    enemy_unit.CurrentHp = enemy_unit.MaxHP;

                    enemy_unit.BodyBaseColorBright = Color.white;
                    enemy_unit.BodyBaseColor = Color.white;

                    enemy_unit.MoveRun();

                    enemy_unit.IsMoveLock = spawnEvent.isMoveLock;

                    // The unit is flagged as a ghost, and the ghost VFX is scaled for it and
                    // parented to its transform.
                    enemy_unit.isGhost = true;
                    VFXDefinition vdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_GHOSTERIZATION");
                    VFXObject.NewGlobalPositionVFXScale(vdef, SisterSkillHandler.GetVFXScale(enemy_unit), 1.0f, Vector2.zero, enemy_unit.transform);

                    // Every unit spawned in this wave is passed to SetBoss.
                    SetBoss(enemy_unit);

                    RunOnSpawnedFoe(enemy_unit);

                    //구미호 이펙트 + 적생성 출력
                    enemy_unit.BodyBaseColorBright = KyUtil.FromRGBA255(0f, 255f, 255f, 0f);
                    enemy_unit.BodyBaseColor = KyUtil.FromRGBA255(0f, 255f, 255f, 255f);
                }

                cnt = 0;
                // Player units start running again. Each living one is lined up left of screen
                // centre: the first at centre − 300, the next at centre − 380, then centre − 460.
                // Dead units keep their position and take no slot, because cnt grows only inside
                // the alive check.
                var units = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
                foreach (var unit in units) {
                    unit.MoveRun();
                    if (unit.IsAlive)
                        unit.PosX = MovingCamera.Shared.CameraScreen.center.x - 300f - ((cnt++) * 80f);
                }

                if (BattleContext.Shared.sister != null) {
                    BattleContext.Shared.sister.ResumeMove();
                    BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
                }
                
            })) {
            // Pausing and deactivating action blocks happen only after TryPlay reports that the
            // cutscene started.
            SoulSceneController.isPause = true;
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
        } else {
            // No cutscene for this stage and timing, so the wave spawns through its timed events
            // instead.
            AfterBossVFX();
        }
    }

    /// <summary>
    /// The no-cutscene continuation. Unlike the cutscene callback, it hooks the final wave's spawn
    /// events so AdvanceActiveWave spawns units as the events fire, and it registers SetBoss on
    /// OnSpawnedFoe.
    /// </summary>
    private void AfterBossVFX()
    {
        // 11-10 복귀의 컷씬 재생 후 버튼 출력 처리
        SisterSkillHandler.Shared.AddSisterButton();
        MovingCamera.Shared.IsFixedPosition = false;
        CleansingHero = new List<BattleUnit>();

        // 컷씬의 재생 여부
        currentRunState = RunState.RUNNING;

        foreach (var spawnEvent in CurrentWave.spawnEvents)
        {
            // Needed here because CheckAndInitNextWave returns before subscribing when it detects
            // the final wave.
            spawnEvent.OnEvent += HandleEnemySpawnEvent;
        }


        var units = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
        foreach (var unit in units)
        {
            unit.MoveRun();
        }

        if (BattleContext.Shared.sister != null)
        {
            BattleContext.Shared.sister.ResumeMove();
            BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
        }

        // Each call adds one more SetBoss subscription to OnSpawnedFoe.
        OnSpawnedFoe += SetBoss;
        CheckWorldRuleWave(0f);
    }

    public override void RunOnChangedRunState(BattleStageManager e) {
        base.RunOnChangedRunState(e);
    }
    #endregion

    #region Initialize
    public override void Init(BattleStageDefinition stage_definition) {
        // Must be set before InitBg, which sizes the background from Definition.waves.Count.
        this.Definition = stage_definition;

        InitBg("SOUL");

        SoulWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;       // 플레이어의 진영 (보통 왼쪽)

        // 카메라 영역
        MovingCamera.Shared.MinCameraPosX = 0 + ScreenHelper.Shared.CameraViewSize.x / 2;           // 카메라 최소 위치
        // For example, with BgLength 7500 and a view 1280 wide, the camera centre is bounded to
        // the range 640 to 6860, so the view never passes either end of the background.
        MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x / 2; ;    // 카메라 최대 위치

        // Entering READY through the setter resets the wave machine and shows the banner.
        CurrentRunState = RunState.READY;
    }

    public override void Run() {
        //대사 완료후 시작 상태

        CurrentRunState = RunState.RUNNING;
        // Hides the curtain in case a transition left it visible.
        sprTransitionCurtain.renderer.enabled = false;
    }
    #endregion

    #region Advance Time

    /// <summary>
    /// The banner animates in any run state while either label is active. Waves, world rules and
    /// elapsedSec advance only in RUNNING with a definition. In BOSS_WAITING, READY and the
    /// finished transition states they stay frozen.
    /// </summary>
    public override void AdvanceTime(float dt_sec) {
        if (IsVisibleStageInfo) {
            AdvanceStageInfo(dt_sec);
        }

        switch (CurrentRunState) {
            case RunState.TRANSITION_SHOWING:
                AdvanceTransition(dt_sec);
                break;
            case RunState.RUNNING:
                if (this.Definition == null)
                    break;

                this.elapsedSec += dt_sec;

                AdvanceWave(dt_sec);
                AdvanceWorldRule(dt_sec);
                break;
            case RunState.TRANSITION_HIDING:
                AdvanceTransition(dt_sec);
                break;
        }
    }

    private void InitBg(string theme_name) {
        // The theme is uppercased into a Resources path, so "soul" and "SOUL" both load
        // "BG/BG_SOUL".
        string short_path = string.Format("BG/BG_{0}", theme_name.ToUpper());
        

        GameObject bg_go = MonoBehaviour.Instantiate(Resources.Load(short_path)) as GameObject;
        bg_go.transform.parent = BattleWorldManager.Shared.tmLayerBg;
        bg_go.transform.Reset();

        var pbgmgr = bg_go.GetComponent<ParallaxBgManager>();
        // Each wave gets 2500 units of background length; three waves give 7500.
        pbgmgr.BgLength = this.Definition.waves.Count * 2500;
    }

    #endregion




    #region Transition
    protected override void InitTransition() {
        base.InitTransition();
    }

    protected override void ClearTransition() {
        base.ClearTransition();
    }

    public override void HideForTransition() {
        // ShowTransitionCurtain, called below, activates tmTransition again right away.
        tmTransition.gameObject.SetActive(false);
        CurrentRunState = RunState.TRANSITION_HIDING;

        // The curtain fades in from alpha 0 to 1 over 1 s, covering the scene. On finish,
        // AdvanceTransition disables its renderer and sets TRANSITION_HIDDEN.
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        ipTCurtainAlpha.begin = 0f;
        ipTCurtainAlpha.end = 1f;
        ipTCurtainAlpha.ResetTime(1f);

        ShowTransitionCurtain();
        // Applies the interpolator's starting alpha at once, replacing the full alpha that
        // ShowTransitionCurtain just set.
        this.AdvanceTransition(0f);
    }

    public override void ShowForTransition() {
        tmTransition.gameObject.SetActive(true);
        CurrentRunState = RunState.TRANSITION_SHOWING;

        // The curtain fades out from alpha 1 to 0 over 1 s, revealing the scene. On finish the
        // state becomes TRANSITION_SHOWED, which tries the START_AFTER cutscene.
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipTCurtainAlpha.begin = 1f;
        ipTCurtainAlpha.end = 0f;
        ipTCurtainAlpha.ResetTime(1f);

        ShowTransitionCurtain();
        this.AdvanceTransition(0f);
    }

    private void ShowTransitionCurtain() {
        tmTransition.gameObject.SetActive(true);
        sprTransitionCurtain.renderer.enabled = true;

        Color c = sprTransitionCurtain.color;
        c.a = 1f;
        sprTransitionCurtain.color = c;
    }

    /// <summary>
    /// Copies the interpolated alpha onto the curtain each frame. The end state is chosen from the
    /// current run state, and any other state leaves the run state unchanged.
    /// </summary>
    private void AdvanceTransition(float dt_sec) {
        ipTCurtainAlpha.AdvanceTime(dt_sec);

        Color c = sprTransitionCurtain.color;
        c.a = ipTCurtainAlpha.value;
        sprTransitionCurtain.color = c;

        if (ipTCurtainAlpha.IsFinished) {
            switch (CurrentRunState) {
                case RunState.TRANSITION_SHOWING: CurrentRunState = RunState.TRANSITION_SHOWED; break;
                case RunState.TRANSITION_HIDING:
                    sprTransitionCurtain.renderer.enabled = false;
                    CurrentRunState = RunState.TRANSITION_HIDDEN; break;
            }
        }
    }
    #endregion

    #region Stage Info


    #region Framework
    public override StageInfoState CurrentStageInfoState
    {

        get { return currentStageInfoState; }
        // Unlike the run-state setter, this one has no change check, so assigning SHOWED again
        // also restarts the stay timer.
        protected set
        {
            currentStageInfoState = value;
            switch (CurrentStageInfoState) {
                case StageInfoState.SHOWED:
                    elapsedShowedStageInfoSec = 0f;
                    break;
            }
        }
    }
    #endregion

    private void ShowStageInfo(float duration_sec = kDefaultStageInfoDurationSec) {
        ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(BattleFlowManager.Shared.StageManager.Definition.Chapter.ID);
        // The START_BEFORE cutscene is deferred through MuInterval.NextFrameOnceUnique rather than
        // tried during the READY state change.
        MuInterval.NextFrameOnceUnique(() => {
            if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId,
                ECUTSCENE_TIMING.START_BEFORE, () => {
                    SoulSceneController.isPause = false;
                })) {
                SoulSceneController.isPause = true;
            }
        });
        
        lblStageInfoSmall.Text = string.Format("STAGE {0}", Definition.Priority);
        // Priorities below 8 add a second line: the localized subtitle followed by the player's
        // nickname. Priority 3 shows the name with that line under it, while priority 8 or above
        // shows the name only.
        if (Definition.Priority < 8)
        {
            lblStageInfoLarge.Text = string.Format("{0}\n{1} {2}", TextLocaleDefinition.GetCurrentLocaleText(Definition.Name),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_SUB_LINE"), SoulSelectUI.nickName);
        }
        else
        {
            lblStageInfoLarge.Text = TextLocaleDefinition.GetCurrentLocaleText(Definition.Name);
        }

        lblStageInfoSmall.gameObject.SetActive(true);
        lblStageInfoLarge.gameObject.SetActive(true);

        // Label alpha is forced to 1 here, then the AdvanceStageInfo(0) call at the end overwrites
        // it with the interpolator's starting value of 0.
        Color c = lblStageInfoSmall.SysFontText.FontColor;
        c.a = 1f;
        lblStageInfoSmall.SysFontText.FontColor = c;

        c = lblStageInfoLarge.SysFontText.FontColor;
        c.a = 1f;
        lblStageInfoLarge.SysFontText.FontColor = c;

        // Show creates fresh interpolators. HideStageInfo only reconfigures them, so it needs a
        // prior ShowStageInfo.
        ipStageInfoAlpha = new InterpolateFloatE();
        ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipStageInfoAlpha.begin = 0f;
        ipStageInfoAlpha.end = 1f;
        ipStageInfoAlpha.ResetTime(duration_sec);

        ipStageInfoPos = new InterpolateVector2E();
        ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
        // The banner slides in from 20 units left of its rest x, ScreenRight − 50, and later
        // slides out 20 units to the right. For ScreenRight 640 that is 570 → 590 in, then 590 →
        // 610 out.
        ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight - kStageInfoOffsetX, 0f);
        ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-kStageInfoPositionShiftX, 0f);
        ipStageInfoPos.ResetTime(duration_sec);

        CurrentStageInfoState = StageInfoState.SHOWING;
        this.AdvanceStageInfo(0f);
    }

    private void HideStageInfo(float duration_sec = kDefaultStageInfoDurationSec) {
        ipStageInfoAlpha.begin = 1f;
        ipStageInfoAlpha.end = 0f;
        ipStageInfoAlpha.ResetTime(duration_sec);

        ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight - kStageInfoOffsetX, 0f);
        ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(kStageInfoPositionShiftX, 0f);
        ipStageInfoPos.ResetTime(duration_sec);

        CurrentStageInfoState = StageInfoState.HIDING;
        this.AdvanceStageInfo(0f);
    }

    public const float kStageInfoOffsetX = 50f;
    public const float kStageInfoPositionShiftX = 20f;
    public const float kStageInfoStayDurationWaveActive = 3f;
    public const float kDefaultStageInfoDurationSec = 1.2f;

    private bool IsVisibleStageInfo
    {
        get
        {
            // Both labels are deactivated together when the banner reaches HIDDEN, so this stays
            // true from a show until the hide finishes.
            return lblStageInfoSmall.gameObject.activeSelf || lblStageInfoLarge.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// The first switch animates the banner while showing or hiding. The second counts the stay
    /// time in SHOWED. A full cycle with default durations lasts about 1.2 s in, 3 s held and 1.2 s
    /// out.
    /// </summary>
    private void AdvanceStageInfo(float dt_sec) {
        switch (CurrentStageInfoState) {
            case StageInfoState.SHOWING:
            case StageInfoState.HIDING:
                ipStageInfoAlpha.AdvanceTime(dt_sec);
                ipStageInfoPos.AdvanceTime(dt_sec);

                Color c = lblStageInfoSmall.SysFontText.FontColor;
                c.a = ipStageInfoAlpha.value;
                lblStageInfoSmall.SysFontText.FontColor = c;

                c = lblStageInfoLarge.SysFontText.FontColor;
                c.a = ipStageInfoAlpha.value;
                lblStageInfoLarge.SysFontText.FontColor = c;

                // x is set absolutely from the interpolator. The interpolated y is 0 in both
                // directions and is added to the current y, so the labels keep their vertical
                // layout.
                lblStageInfoSmall.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoSmall.transform.localPosition.z);
                lblStageInfoLarge.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoLarge.transform.localPosition.z);

                if (ipStageInfoAlpha.IsFinished || ipStageInfoAlpha.IsFinished) {
                    switch (CurrentStageInfoState) {
                        case StageInfoState.SHOWING:
                            // The stay timer starts within the same call, because the second
                            // switch below sees SHOWED immediately.
                            CurrentStageInfoState = StageInfoState.SHOWED;
                            break;
                        case StageInfoState.HIDING:
                            lblStageInfoSmall.gameObject.SetActive(false);
                            lblStageInfoLarge.gameObject.SetActive(false);

                            CurrentStageInfoState = StageInfoState.HIDDEN;
                            break;
                    }
                }
                break;
        }

        switch (CurrentStageInfoState) {
            case StageInfoState.SHOWED:
                elapsedShowedStageInfoSec += dt_sec;
                if (elapsedShowedStageInfoSec >= kStageInfoStayDurationWaveActive)
                    HideStageInfo();
                break;
        }
    }
    #endregion

    #region STAGE EVENT
    public override void RunOnLastWaveFoeDieing() {
        base.RunOnLastWaveFoeDieing();
    }
    #endregion

    #region Wave
    #region Spawn Event
    /// <summary>
    /// Takes a pooled object by character id and places it on the player's foe side. The unit is
    /// shifted one collider width against its side direction: with ArmySideDirectionValue −1 and a
    /// collider 60 wide, it sits at xpos + 60.
    /// </summary>
    private BattleUnit SpawnPlayerFoe(string char_id, float xpos) {
        var go = ResourceManager.Shared.GrabPoolObject(char_id);
        var unit = go.GetComponent<BattleUnit>();
        BattleWorldManager.Shared.SpawnUnitOnSide(unit, BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
        unit.PosX = xpos + (unit.BodyCollider.size.x * -unit.ArmySideDirectionValue);

        return unit;
    }

    #endregion

    #region Framework
    public override WaveState CurrentWaveState {
        get { return currentWaveState; }
        set {
            var old_wave_state = CurrentWaveState;

            currentWaveState = value;

            // Listeners are notified only when the wave state actually changes.
            if (old_wave_state != CurrentWaveState) {
                RunOnChangedWaveState(CurrentWaveState);
            }
        }
    }
    #endregion

    public override void RunOnChangedWaveState(WaveState e) {
        base.RunOnChangedWaveState(e);
    }

    public override BattleStageDefinition.WaveDefinition CurrentWave {
        get { return currentWave; }
        // Any assignment, even of the same wave, zeroes the wave timer, the inter-wave wait and
        // the spawn counter, and sets ACTIVE.
        set {
            currentWave = value;
            waveElapsedSec = 0f;
            nextWaveWaitElapsedSec = 0f;
            waveEventCount = 0;
            CurrentWaveState = WaveState.ACTIVE;
        }
    }


    public override BattleStageDefinition.WaveDefinition NextWaveData {
        get {
            // Returns null once nextWaveIndex has passed the last wave, which makes IsLastWave
            // true. The index advances only when every spawn event of the current wave has
            // finished.
            return nextWaveIndex >= Definition.waves.Count ? null : Definition.waves[nextWaveIndex];
        }
    }

    public override bool IsLastWave {
        get {
            return NextWaveData == null;
        }
    }

    /// <summary>
    /// The cycle is WAIT → ACTIVE → FINISHED_SPAWN. Nothing here leaves FINISHED_SPAWN, while
    /// FINISHED_WAVE returns straight to WAIT.
    /// </summary>
    private void AdvanceWave(float dt_sec) {
        switch (CurrentWaveState) {
            case WaveState.WAIT: CheckAndInitNextWave(dt_sec); break;
            case WaveState.ACTIVE: AdvanceActiveWave(dt_sec); break;
            case WaveState.FINISHED_SPAWN: break;
            case WaveState.FINISHED_WAVE: CurrentWaveState = WaveState.WAIT; break;
        }
    }

    private void CheckAndInitNextWave(float dt_sec) {
        // The wait accumulates across frames until BattleNextWaveDelaySec. The CurrentWave setter
        // resets it for the following wave.
        this.nextWaveWaitElapsedSec += dt_sec;

        if (nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec)
            return;

        var wd = NextWaveData;
        Debugx.Assert(wd != null);

        Debug.Log("[WAVE ACTIVEATED] " + wd.No);
        CurrentWave = wd;
        // Cleared for each wave before spawning, so enemyParty holds only this wave's hero-type
        // foes.
        SoulContext.Shared.enemyParty.Clear();

        //11-09 마지막 웨이브 진입 시 보스전 UI 및 이펙트 처리
        if (CurrentWave.No == definition.waves.Count)
        {
            CurrentRunState = RunState.BOSS_WAITING;
            return;
        }


        foreach (var spawnEvent in CurrentWave.spawnEvents) {
            // The events invoke HandleEnemySpawnEvent as AdvanceActiveWave ticks them.
            spawnEvent.OnEvent += HandleEnemySpawnEvent;
        }

        this.CheckWorldRuleWave(dt_sec);
    }

    private void AdvanceActiveWave(float dt_sec) {
        waveElapsedSec += dt_sec;

        int cnt = 0;
        // All spawn events of a wave tick at the same time. The wave's spawning ends only when
        // every event reports IsFinished, so an empty spawnEvents list ends it on the first tick.
        foreach (var spawnEvent in CurrentWave.spawnEvents) {
            spawnEvent.AdvanceTime(dt_sec);
            if (spawnEvent.IsFinished)
                cnt++;
        }

        // 한 웨이브에 모든 스폰기준이 동시 진행형으로 동작되는 구조
        if (cnt == CurrentWave.spawnEvents.Count) {
            CurrentWaveState = WaveState.FINISHED_SPAWN;
            this.nextWaveIndex++;

            //29및  36 몹소환 초기 페이드현상 해결 유도리
            if (SoulContext.Shared.enemyParty.Count < 3)
            {
                BotActionBlockManager.Shared.Reset();
            }
        }
    }

    public override void RunOnSpawnedFoe(BattleUnit e) {
        base.RunOnSpawnedFoe(e);
    }

    private void HandleEnemySpawnEvent(BattleSpawnDefinition e) {
        // Spawns are ignored unless the wave is ACTIVE, so events firing after FINISHED_SPAWN add
        // no units.
        if (CurrentWaveState != WaveState.ACTIVE)
            return;

        waveEventCount++;
        BattleUnit u = SpawnPlayerFoe(e.SpawnID, GetSpawnPositionX(e.OffsetX));
        u.AttachReward(e.Reward);
        waveUnits.Add(u);
        u.name = string.Format("{0}_{1}", e.SpawnID, waveEventCount);

        // A null character definition skips level growth, hero registration and the legendary
        // weapon, but the soul-mode multipliers below still apply.
        BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(e.SpawnID);

        if (!e.normalPassiveKey.IsNullStr()) {
            u.unitDefinition.normalPassiveKey = e.normalPassiveKey;

            u.SpManager = u.gameObject.AddComponent<SPManager>();
            u.SetupSPManager(u.unitDefinition);
        }

        if (!e.statID.IsNullStr()) {
            u.CharacterDefinition.StatId = e.statID;
        }

        if (charDef != null) {
            u.MonsterUnitExData.level = e.Level;
            u.BaseProps.attackDamage += (e.Level - 1) * charDef.growthAttackDamage;
            u.BaseProps.maxHp += (e.Level - 1) * charDef.growthHp;
            u.BaseProps.defense += (e.Level - 1) * charDef.growthDefense;
            u.BaseProps.resist += (e.Level - 1) * charDef.growthResist;

            u.BaseProps.pureMaxHP = u.MaxHP;

            u.CurrentHp = u.MaxHP;
            u.UpdateHpVisual();

            if (charDef.Type == BattleUnitType.HERO) {
                SoulContext.Shared.AddEnemyParty(u);

                BattleWeaponDefinition weaponDefinition = BattleWeaponDefinition.GetLegendaryWeaponKey(e.SpawnID, u.CharacterDefinition.grade);

                if (weaponDefinition != null)
                    u.WeaponDefinition = weaponDefinition;
            }
        }

        u.BaseProps.attackDamage *= BattleSettingData.Shared.sr_damage_revise;
        u.BaseProps.pureAtkDmg = u.BaseProps.attackDamage;
        u.BaseProps.maxHp *= BattleSettingData.Shared.sr_hp_revise;
        u.BaseProps.defense *= BattleSettingData.Shared.sr_def_revise;
        u.BaseProps.resist *= BattleSettingData.Shared.sr_def_revise;

        // HP is filled again because the multipliers changed maxHp.
        u.CurrentHp = u.MaxHP;

        u.BodyBaseColorBright = Color.white;
        u.BodyBaseColor = Color.white;

        u.MoveRun();

        u.IsMoveLock = e.isMoveLock;

        u.isGhost = true;
        VFXDefinition vdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_GHOSTERIZATION");
        VFXObject.NewGlobalPositionVFXScale(vdef, SisterSkillHandler.GetVFXScale(u), 1.0f, Vector2.zero, u.transform);

        // Every spawned foe is passed to SetBoss, and then spawn listeners are notified.
        SetBoss(u);

        RunOnSpawnedFoe(u);

        //구미호 이펙트 + 적생성 출력
        u.BodyBaseColorBright = KyUtil.FromRGBA255(0f, 255f, 255f, 0f);
        u.BodyBaseColor = KyUtil.FromRGBA255(0f, 255f, 255f, 255f);
    }

    public override float GetSpawnPositionX(float offset_x) {
        // Only the wave offset is mirrored by side. Each offset unit is 80 world units, so on
        // LEFT_SIDE an offset of 2 gives front line + kFOE_SPAWN_OFFSET + 160, and on the right
        // side it gives front line + kFOE_SPAWN_OFFSET − 160.
        float side_sign = SoulWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE ? 1 : -1;
        float screen_x = SoulWorldManager.Shared.GetFrontLineX(SoulWorldManager.Shared.PlayerSide, null);
        return screen_x + (kFOE_SPAWN_OFFSET + offset_x * 80f * side_sign);
    }

    #endregion

    /// <summary>
    /// Callback shape for wave-state notifications; it receives the new state.
    /// </summary>
    public delegate void WaveStateDelegate(WaveState wstate);
}
