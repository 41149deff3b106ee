/*
 * Counts down the time until the guardians may move, drawing the remaining seconds with three
 * digit sprites. Once the stage manager reports RUNNING, it subscribes to the battle controller's
 * time ticks and shows the full unlock timing. Each tick then adds to the elapsed time and redraws
 * the remaining time. When the elapsed time reaches the unlock timing, it shows zero, clears both
 * guardians' move locks and starts them running, and it ignores every tick after that. Other code
 * reaches the instance through Shared and can read or overwrite the elapsed time.
 */
using UnityEngine;

public class TWTopTimeUIManager : MonoBehaviour {

    static TWTopTimeUIManager _shared;
    public static TWTopTimeUIManager Shared {
        get { return _shared; }
    }

    [SerializeField] tk2dSprite[] _sprTimes;

    float elapsedTime;
    float updateTime;

    /// <summary>
    /// Set once the guardians have been released; from then on AdvanceTime returns at once.
    /// </summary>
    bool isStart;

    void Awake() {
        _shared = this;
    }

    void Start() {
        BattleFlowManager.Shared.StageManager.OnChangedRunState += (stage_manager) => {
            switch (stage_manager.CurrentRunState) {
                case BattleStageManager.RunState.RUNNING:
                    BattleController.Shared.OnAdvanceTime += AdvanceTime;
                    SetNumber(BattleSettingData.Shared.guardianSetting.moveUnlockTiming);
                    break;
                default:
                    break;
            }
        };
    }

    void AdvanceTime(float dt_sec) {
        if (isStart)
            return;

        elapsedTime += dt_sec;
        updateTime += dt_sec;
        // updateTime only grows by non-negative deltas from zero, so the display is redrawn on
        // every tick.
        if (updateTime >= 0f) {
            updateTime = 0f;
            SetNumber(BattleSettingData.Shared.guardianSetting.moveUnlockTiming - elapsedTime);
        }

        if (elapsedTime >= BattleSettingData.Shared.guardianSetting.moveUnlockTiming) {
            SetNumber(0f);
            isStart = true;
            TWContext.Shared.ownGuardian.IsMoveLock = false;
            TWContext.Shared.enemyGuardian.IsMoveLock = false;

            TWContext.Shared.ownGuardian.MoveRun();
            TWContext.Shared.enemyGuardian.MoveRun();
        }
    }

    private void SetNumber(float num) {

        // Values are clamped to 0..999 by calling again with the bound, so three digit sprites
        // always suffice.
        if (num > 999) {
            SetNumber(999);
            return;
        }
        if (num < 0) {
            SetNumber(0);
            return;
        }

        // For 125.7: hundreds = 1, tens = 12 and ones = 5; the sprite lookup keeps only the last
        // digit, so it shows 1, 2, 5.
        int hundreds = (int)(num / 100);
        int tens = (int)(num / 10);
        int ones = (int)(num % 10);

        _sprTimes[0].SetSprite(GetSpriteNameOfNumber(hundreds));
        _sprTimes[1].SetSprite(GetSpriteNameOfNumber(tens));
        _sprTimes[2].SetSprite(GetSpriteNameOfNumber(ones));
    }

    string GetSpriteNameOfNumber(int i) {

        // Reducing modulo 10 is what turns a tens value such as 12 into the single digit 2.
        int temp = i % 10;

        return string.Format("ui_ingame_wavetxt_0{0}",temp);
    }

    /// <summary>
    /// Not clamped, so this goes negative once the elapsed time passes the unlock timing.
    /// </summary>
    public float GetTime() {
        return BattleSettingData.Shared.guardianSetting.moveUnlockTiming - elapsedTime;
    }

    public float GetElapsedTime() {
        return elapsedTime;
    }

    public void SetElapsedTime(float t) {
        elapsedTime = t;
    }
    
}
