/*
 * Plays the fever-mode background overlay and streaking line effects on the battle background
 * layer, driven by BattleWorldManager time ticks instead of Unity updates. The constructor
 * subscribes to OnAdvanceTime and builds the root. Show fades the overlay in and starts spawning
 * lines; Hide fades it out, stops spawning and stores a callback. When the fade-out ends, the
 * callback runs and the instance disposes itself, so each instance covers one show and hide. The
 * static Pooling must have registered the line pool under kFEVER_LINE_POOL_KEY before any line
 * spawns.
 */
using UnityEngine;
using System.Collections.Generic;


public class FeverModeVisualController
{
    protected GameObject goRoot = null;

    protected const string kINTERVAL_SHOWFX_KEY = "fever.interval.showfx";

    private VoidDelegate hideFinishedCallback = null;


    // 페버타임 텍스트

    public const float kFEVERTIME_FADEINOUT_DURATION_SEC = 0.35f;
    public const float kFEVERTIME_CENTER_WAIT_DURATION_SEC = 0.7f;
    protected GameObject goFevertimeText = null;
    PatternActionManager actor = null;
    InterpolateFloatEC ipFevertimeAlpha = null;


    // BG

    public const float kBG_FADEIN_DURATION_SEC = 0.7f;
    public const float kBG_FADEOUT_DURATION_SEC = 0.4f;
    InterpolateFloatE ipBgAlpha = new InterpolateFloatE();
    protected enum BgState { UNKNOWN, SHOW, WAIT, HIDE };
    private FeverModeVisualController.BgState currentBgState = FeverModeVisualController.BgState.UNKNOWN;   // WAIT가 안됐는데 HIDE가 날라옴(BG쉐이더 에러문제)


    // 라인 FX

    private const float kFX_SPAWN_PER_SEC = 30;
    private const float kFX_SPAWN_MARGIN = 0.2f;
    private const float kFX_MOVE_PER_SEC = 4320;
    private const float kBG_HEIGHT = 566.4f;
    private const float kFX_WIDTH = 462;

    public const string kFEVER_LINE_POOL_KEY = "fever.line";
    protected bool shouldShowLineFx = false;
    protected float elapsedSecSpawnFx = 0;
    private List<GameObject> fxLines = new List<GameObject>();


    public FeverModeVisualController()
    {
        // From here on, every tick reaches AdvanceTime until Dispose unsubscribes.
        BattleWorldManager.Shared.OnAdvanceTime += AdvanceTime;

        goRoot = GameObject.Instantiate(Resources.Load("Battle/Fever/feverRoot")) as GameObject;
        goRoot.transform.parent = BattleWorldManager.Shared.tmLayerBg;
        goRoot.transform.Reset();
        goRoot.transform.SetLocalZ(80f);
    }

    /// <summary>
    /// Destroying goRoot also destroys the lines and text still parented to it, and unsubscribing
    /// stops further ticks.
    /// </summary>
    public void Dispose()
    {
        hideFinishedCallback = null;
        GameObject.DestroyImmediate(goRoot);
        goRoot = null;
        BattleWorldManager.Shared.OnAdvanceTime -= AdvanceTime;
    }



    protected void AdvanceTime(float dt_sec)
    {
        AdvanceBg(dt_sec);
        AdvanceLineFx(dt_sec);
    }


    public void Show()
    {
        ShowBg();
        ShowLineFx();
    }

    /// <summary>
    /// The callback fires once, from AdvanceBg, when the fade-out completes.
    /// </summary>
    public void Hide(VoidDelegate finished_callback)
    {
        hideFinishedCallback = finished_callback;
        HideBg();
        HideLineFx();
    }







    // 페버타임 텍스트

    protected void ShowFevertimeText()
    {
        // Sequence: slide from the left screen edge to the centre at y 81 in 0.35 s, hold for 0.7
        // s, then slide to the right edge in 0.35 s, about 1.4 s in total.
        ipFevertimeAlpha = new InterpolateFloatEC();
        Vector2 startPos = new Vector2(ScreenHelper.Shared.ScreenLeft, 81f);
        Vector2 centerPos = new Vector2(0f, 81f);
        Vector2 endPos = new Vector2(ScreenHelper.Shared.ScreenRight, 81f);
        goFevertimeText = GameObject.Instantiate(Resources.Load("Battle/Fever/feverTxtFevertime")) as GameObject;
        goFevertimeText.transform.parent = goRoot.transform;
        goFevertimeText.transform.Reset();
        goFevertimeText.transform.SetLocalZ(BattleWorldManager.Shared.tmLayerVfx.transform.localPosition.z);

        actor = new PatternActionManager();

        PatternActionMoveEase slideIn = new PatternActionMoveEase(goFevertimeText);
        goFevertimeText.transform.localPosition = startPos.ToXY0();
        goFevertimeText.SetChildAlpha(0f);
        slideIn.ipPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
        slideIn.ipPos.end = centerPos.ToXY0();
        slideIn.ipPos.durationSec = kFEVERTIME_FADEINOUT_DURATION_SEC;
        slideIn.OnActivated += (o) =>
        {
            ipFevertimeAlpha.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
            ipFevertimeAlpha.ip.begin = 0f;
            ipFevertimeAlpha.ip.end = 1f;
            // The alpha fade lasts 0.35 - 0.105 = 0.245 s, so the text is fully opaque before the
            // slide-in ends; the slide-out mirrors this from 1 to 0.
            ipFevertimeAlpha.ip.ResetTime(kFEVERTIME_FADEINOUT_DURATION_SEC - 0.105f);
        };
        slideIn.OnBeforeAdvanceTime += (float dt_sec) =>
        {
            ipFevertimeAlpha.ip.AdvanceTime(dt_sec);
            goFevertimeText.SetChildAlpha(ipFevertimeAlpha.ip.value);
        };
        actor.Add(slideIn);
        PatternActionWait centerWait = new PatternActionWait(goFevertimeText);
        centerWait.waitDurationSec = kFEVERTIME_CENTER_WAIT_DURATION_SEC;
        actor.Add(centerWait);

        PatternActionMoveEase slideOut = new PatternActionMoveEase(goFevertimeText);
        slideOut.ipPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
        slideOut.ipPos.end = endPos.ToXY0();
        slideOut.ipPos.durationSec = kFEVERTIME_FADEINOUT_DURATION_SEC;
        slideOut.OnActivated += (o) =>
        {
            ipFevertimeAlpha.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
            ipFevertimeAlpha.ip.begin = 1f;
            ipFevertimeAlpha.ip.end = 0f;
            ipFevertimeAlpha.ip.ResetTime(kFEVERTIME_FADEINOUT_DURATION_SEC - 0.105f);
        };
        slideOut.OnBeforeAdvanceTime += (float dt_sec) =>
        {
            ipFevertimeAlpha.ip.AdvanceTime(dt_sec);
            goFevertimeText.SetChildAlpha(ipFevertimeAlpha.ip.value);
        };

        actor.Add(slideOut);
        actor.ResetSequence();


    }

    /// <summary>
    /// Drives the text sequence and destroys the text and its manager once it completes; with no
    /// sequence running, it does nothing.
    /// </summary>
    protected void AdvanceFevertimeTxt(float dt_sec)
    {
        if (actor != null)
        {
            actor.AdvanceTime(dt_sec);
            if (actor.IsComplete == true)
            {
                GameObject.DestroyImmediate(goFevertimeText);
                goFevertimeText = null;
                actor.Dispose();
                actor = null;
            }
        }
    }




    // BG

    protected void ShowBg()
    {
        currentBgState = BgState.SHOW;
        ipBgAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
        ipBgAlpha.begin = 0f;
        ipBgAlpha.end = 1f;
        ipBgAlpha.ResetTime(kBG_FADEIN_DURATION_SEC);

    }


    /// <summary>
    /// The fade-out always starts from alpha 1 and reuses the easing set by ShowBg.
    /// </summary>
    protected void HideBg()
    {
        currentBgState = BgState.HIDE;
        ipBgAlpha.begin = 1f;
        ipBgAlpha.end = 0f;
        ipBgAlpha.ResetTime(kBG_FADEOUT_DURATION_SEC);

    }


    /// <summary>
    /// SHOW fades the overlay in over 0.7 s and then moves to WAIT, which calls HideInFevermode on
    /// the parallax background every tick. HIDE shows the parallax again while fading out over 0.4
    /// s. UNKNOWN does nothing.
    /// </summary>
    protected void AdvanceBg(float dt_sec)
    {
        switch (currentBgState)
        {
            case BgState.SHOW:
                ParallaxBgManager.Shared.Show();
                ipBgAlpha.AdvanceTime(dt_sec);
                goRoot.SetChildAlpha(ipBgAlpha.value);
                if (ipBgAlpha.IsFinished)
                {
                    currentBgState = BgState.WAIT;

                }
                break;
            case BgState.WAIT:
                ParallaxBgManager.Shared.HideInFevermode();
                break;
            case BgState.HIDE:
                ParallaxBgManager.Shared.Show();
                ipBgAlpha.AdvanceTime(dt_sec);
                goRoot.SetChildAlpha(ipBgAlpha.value);
                // The callback runs before Dispose tears down the root and unsubscribes from
                // ticks.
                if (ipBgAlpha.IsFinished)
                {
                    currentBgState = BgState.UNKNOWN;
                    if (hideFinishedCallback != null)
                    {
                        hideFinishedCallback();
                    }
                    Dispose();
                }
                break;
        }
    }



    // 라인 FX

    protected void ShowLineFx()
    {
        shouldShowLineFx = true;
        // Seeding 0.5 s makes the first tick spawn a burst: with dt 0.016, floor(0.516 × 30) = 15
        // lines, the same number of objects Pooling creates.
        elapsedSecSpawnFx = 0.5f;
    }



    protected void HideLineFx()
    {
        shouldShowLineFx = false;
    }




    /// <summary>
    /// Spawns 30 lines per second and carries the remainder between ticks. For example, 0.05 stored
    /// plus dt 0.02 gives floor(2.1) = 2 spawns, with 0.07 - 2/30 ≈ 0.0033 kept.
    /// </summary>
    protected void AdvanceLineFx(float dt_sec)
    {
        if (shouldShowLineFx == true)
        {
            elapsedSecSpawnFx += dt_sec;
            float f = Mathf.Floor(elapsedSecSpawnFx * kFX_SPAWN_PER_SEC);
            float r = elapsedSecSpawnFx - f / kFX_SPAWN_PER_SEC;
            elapsedSecSpawnFx = r;
            for (int i = 0, len = (int)f; i < len; i++)
            {
                SpawnFx();
            }
        }
        // Movement runs even after spawning has stopped, so lines already on screen finish
        // crossing after Hide.
        AdvanceLineFxMove(dt_sec);
    }

    static GameObjectPoolManager.GameObjectNewDelegate cbt;
    /// <summary>
    /// Registers the line pool only once; later calls return as soon as the key exists.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (pool_manager.ExistPoolContext(kFEVER_LINE_POOL_KEY))
        {
            return;
        }

        GameObjectPoolManager.PoolContext c = pool_manager.GetOrNewPoolContext(kFEVER_LINE_POOL_KEY);
        c.ResourceKey = "Battle/Fever/feverFxLine";
        c.UserTag = null;
        c.OnGrabItem += Pool_OnGrabItem;
        c.OnReleaseItem += Pool_OnReleaseItem;

        c.InstantiateFunc = new GameObjectPoolManager.GameObjectNewDelegate(
            (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject go = GameObject.Instantiate(Resources.Load("Battle/Fever/feverFxLine")) as GameObject;
                return go;
            }
        );
        c.Pooling(15);
    }

    static void Pool_OnReleaseItem(GameObject go)
    {
        // Unparenting on release keeps pooled lines from being destroyed along with goRoot.
        go.transform.parent = null;
    }

    static void Pool_OnGrabItem(GameObject go)
    {
    }

    protected void SpawnFx()
    {
        // The offset from y 81 is between 0.2 and 1 of half the 566.4 px height, that is 56.64 to
        // 283.2 px, above or below with equal chance.
        float normalized_random = Random.Range(kFX_SPAWN_MARGIN, 1f);
        float start_y_px = kBG_HEIGHT / 2f * normalized_random;

        if (Random.Range(0f, 1f) < 0.5)
        {
            start_y_px *= -1;
        }

        GameObject go = ResourceManager.Shared.GrabPoolObject(kFEVER_LINE_POOL_KEY);
        go.transform.parent = goRoot.transform;
        go.transform.Reset();
        go.transform.localPosition = new Vector3(ScreenHelper.Shared.ScreenRight, start_y_px + 81f, -0.5f);

        int sprIdx = 0;
        float[] genRatios = null;
        // The same random value picks the size weights by comparing against the 0.4 and 0.7
        // constants: up to 0.4 favours small, up to 0.7 medium, and above that large, so lines
        // farther from the middle tend to be larger.
        if (normalized_random <= kBG_FADEOUT_DURATION_SEC)
        {
            genRatios = genRatiosA;
        }
        else if (normalized_random <= kBG_FADEIN_DURATION_SEC)
        {
            genRatios = genRatiosB;
        }
        else
        {
            genRatios = genRatiosC;
        }
        // The result is used as an index into sprnames, whose three entries line up with the three
        // weights in each array.
        sprIdx = KyUtil.SelectRandomWithRatio(genRatios);

        string spr_name = string.Format("ui_fever_fx_line_{0}", sprnames[sprIdx]);
        tk2dSprite spr = go.GetComponent<tk2dSprite>();
        spr.SetSprite(spr_name);

        fxLines.Add(go);
    }
    float[] genRatiosA = new float[] { 1f, 0.3f, 0.1f };
    float[] genRatiosB = new float[] { 0.3f, 1f, 0.3f };
    float[] genRatiosC = new float[] { 0.2f, 0.4f, 7f };
    string[] sprnames = new string[] { "small", "medium", "large" };

    /// <summary>
    /// Moves lines left at 4320 px/s; for example, 72 px at dt 1/60.
    /// </summary>
    protected void AdvanceLineFxMove(float dt_sec)
    {
        float boundary = ScreenHelper.Shared.ScreenLeft;

        int cnts = fxLines.Count;
        // c only advances when a line is kept, so removing at c compacts the list in place while i
        // counts the original entries.
        int c = 0;
        for (int i = 0; i < cnts; i++)
        {
            GameObject go = fxLines[c];
            // A line destroyed elsewhere throws on transform access and is simply dropped from the
            // list.
            try
            {
                go.transform.SetLocalX(go.LocalX() - kFX_MOVE_PER_SEC * dt_sec);
            }
            catch
            {
                fxLines.RemoveAt(c);
                continue;
            }

            // A line is released once its right end, x + 462, is past the left screen edge.
            if (go.transform.localPosition.x + (kFX_WIDTH) < boundary)
            {
                GameObjectPoolItem.DestoryOrRelease(go);
                fxLines.RemoveAt(c);
            }
            else
            {
                c = c + 1;
            }
        }
    }



}
