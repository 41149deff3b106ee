/*
 * Decides when the player must take the anti-macro quiz and settles its result with the server.
 * CheckMacro gates the quiz on an active penalty, a pending quiz, the cooldown, player level,
 * elapsed play time and repeat plays counted by Play. OpenPopupUI shows the quiz and marks it
 * pending in PlayerPrefs, so the mark survives a restart. The quiz UI sets IsClear and then calls
 * NetRequest_GetMacroReward. Its response handler either shows a reward and clears the pending
 * state, or sets a penalty deadline and shows the countdown popup, and the shared _onFinished and
 * _onExit callbacks run when those popups close.
 */
using UnityEngine;
using System.Collections;

public class MacroManager {
    #region shared

    static MacroManager _shared = null;
    public static MacroManager Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new MacroManager();
            }
            return _shared;
        }
    }
    #endregion

    /// <summary>
    /// PlayerPrefs key whose value 1 means a quiz was opened and has not been settled yet;
    /// MacroKeyCheck reads it.
    /// </summary>
    private const string _KMACRO_KET = "check_macro";
    /// <summary>
    /// PlayerPrefs key holding how many times in a row the current stage has been played, written
    /// by Play and read by CheckMacro.
    /// </summary>
    private const string _KMACRO_STAGET_COUNT = "check_macro_count";

    private bool _isInitPenaltyTime;
    private bool _isClear;

    private string _macroStage = string.Empty;
    private int _macroStageCount;
    /// <summary>
    /// Multiplier for the play-time trigger: a quiz is due once unscaled time passes MacroTimer
    /// minutes times this value. It starts at 1 and Purge resets it to 1.
    /// </summary>
    private int _macroTimeCount = 1;

    private VoidDelegate _onFinished;
    private VoidDelegate _onExit;


    /// <summary>
    /// Unscaled time before which no new quiz is offered unless one is already pending; it is set
    /// only after a cleared quiz.
    /// </summary>
    private float _lastMacroTime;

    public bool IsInitPenaltyTime
    {
        get { return _isInitPenaltyTime; }
    }

    public bool IsClear
    {
        get { return _isClear; }
        set { _isClear = value; }
    }

    public string MacroStage
    {
        get { return _macroStage; }
    }

    public int MacroStageCount
    {
        get { return _macroStageCount; }
    }

    public int MacroTimeCount
    {
        get { return _macroTimeCount; }
    }

    public bool MacroKeyCheck
    {
        get
        {
            int check = PlayerPrefs.GetInt(_KMACRO_KET, 0);
            if (check == 1)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Drops both callbacks and resets the time and stage counters, including the stored stage
    /// count, but leaves the pending-quiz flag as it is.
    /// </summary>
    public void Purge()
    {
        this._onFinished = null;
        this._onExit = null;

        this._macroTimeCount = 1;
        this._macroStageCount = 0;
        PlayerPrefs.SetInt(_KMACRO_STAGET_COUNT, 0);
    }

    /// <summary>
    /// Sends whatever IsClear holds, so the caller must set IsClear first. OnFinished replaces any
    /// earlier callback and runs when the resulting popup closes.
    /// </summary>
    public void NetRequest_GetMacroReward(VoidDelegate OnFinished = null)
    {
        _onFinished = OnFinished;
        var param = NetHelper.PlayerIdParam;
        param.Add("clear", _isClear);

        NetCommunicator.NewRequest("get_macro_reward", param,"GetMacroReward", null, HandleResponse_GetMacroReward).Call();
    }

    /// <summary>
    /// On a failed response nothing runs, so neither callback fires. A success without macro_reward
    /// clears the pending flag and runs both callbacks at once.
    /// </summary>
    private void HandleResponse_GetMacroReward(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            Hashtable hash = res.JsonHash;
            if (hash.Contains("macro_reward"))
            {
                Hashtable reward = hash["macro_reward"] as Hashtable;

                // A cleared quiz wipes the pending flag, the stage count and SAVE_MACRO, so
                // MacroUI builds a new layout next time instead of reloading the saved one.
                if (_isClear)
                {
                    PlayerPrefs.SetInt(_KMACRO_KET, 0);
                    PlayerPrefs.SetInt(_KMACRO_STAGET_COUNT, 0);
                    PlayerPrefs.SetInt("SAVE_MACRO", 0);

                    if (reward.Contains("reward_type"))
                    {
                        EREWARD_TYPE type = (EREWARD_TYPE)System.Enum.Parse(typeof(EREWARD_TYPE), reward["reward_type"] as string);
                        // The double cast unboxes the value as a float first, so reward_value must
                        // be held as a boxed float or the cast throws.
                        int value = (int)(float)reward["reward_value"];

                        PlayerInfo.Shared.HasNewMail = true;

                        string iconKey = EtcUtils.GetSingleRewardTextureName(type, value);
                        var popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward).GetComponent<SingleRewardPopup>();
                        popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_SUCCESS_TITLE")).
                            SetUpperLabel(string.Empty).
                            SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC"))).
                            SetImage(iconKey, Vector2.one).
                            SetLowerLabel(value, EtcUtils.GetRewardTextStyle27(type)).
                            SetOnExit(() =>
                           {
                                if(_onFinished != null) { _onFinished(); }
                                if (_onExit != null) { _onExit(); }
                           });

                        // Moves the time trigger to the next multiple of MacroTimer minutes after
                        // now. With MacroTimer 30, time 4000 s and count 1: 4000 > 1800, so count
                        // becomes 4000 / 1800 + 1 = 3, and the next quiz is due after 5400 s.
                        if (Time.unscaledTime > GlobalSettingData.Shared.MacroTimer * 60 * _macroTimeCount)
                        {
                            _macroTimeCount = (int)Time.unscaledTime / (60 * GlobalSettingData.Shared.MacroTimer) + 1;
                        }

                        // Starts a cooldown of MacroQuizCoolTime minutes from now.
                        _lastMacroTime = Time.unscaledTime + GlobalSettingData.Shared.MacroQuizCoolTime * 60;
                    }
                }
                else
                {
                    // On failure the pending flag stays set, so CheckMacro asks for the quiz again
                    // as soon as the penalty ends.
                    if (reward.Contains("penalty_time"))
                    {
                        int value = (int)(float)reward["penalty_time"];
                        // The penalty is a server-given number of seconds counted from now in UTC,
                        // and MacroFailMessageBoxPopup counts down to it.
                        PlayerInfo.Shared.MacroPenaltyDatetime = System.DateTime.UtcNow.AddSeconds(value);

                        var popup = PopupUIManager.Shared.CreatePopup(PopupType.MacroFailMessage).GetComponent<MacroFailMessageBoxPopup>();
                        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_TITLE");
                        popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_REMAIN_TIME");
                        popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

                        // Only _onFinished runs when this popup closes; _onExit is not called on
                        // failure.
                        popup.OnClose += (Popup pop, PopupResult result1) =>
                        {
                            pop.Exit();
                            if (_onFinished != null) { _onFinished(); }
                        };
                    }
                }
            }
            else
            {
                PlayerPrefs.SetInt(_KMACRO_KET, 0);
                if (_onFinished != null) { _onFinished(); }
                if (_onExit != null) { _onExit(); }
            }
        }
    }

    /// <summary>
    /// Stores OnExit for the reward popup and marks the quiz pending; the created MacroUI sets
    /// itself up from its own Start.
    /// </summary>
    public void OpenPopupUI(VoidDelegate OnExit = null)
    {
        MacroUI ui = PopupUIManager.Shared.CreatePopup(PopupType.MacroUI).GetComponent<MacroUI>();
        _onExit = OnExit;
        PlayerPrefs.SetInt(_KMACRO_KET, 1);
    }

    /// <summary>
    /// The checks run in a fixed order. An active penalty blocks everything, even a pending quiz. A
    /// pending quiz ignores the cooldown and the level limit. After those come the elapsed-time
    /// trigger and then the stage-repeat trigger.
    /// </summary>
    public bool CheckMacro()
    {
        if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
            return false;

        if (MacroKeyCheck)
            return true;

        if (_lastMacroTime > Time.unscaledTime)
            return false;

        if (PlayerInfo.Shared.Level < GlobalSettingData.Shared.MacroQuizUnlockUserLevel)
            return false;

        if (Time.unscaledTime > GlobalSettingData.Shared.MacroTimer * 60 * _macroTimeCount)
            return true;


        // Reads the stored count back because Play writes it to PlayerPrefs. Reaching
        // MacroStageCnt resets the count to zero, so each trigger needs a fresh run of plays.
        _macroStageCount = PlayerPrefs.GetInt(_KMACRO_STAGET_COUNT, 0);

        if (_macroStageCount >= GlobalSettingData.Shared.MacroStageCnt)
        {
            _macroStageCount = 0;
            PlayerPrefs.SetInt(_KMACRO_STAGET_COUNT, _macroStageCount);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts consecutive plays of the same stage, and switching stage restarts the count. Playing
    /// A, A, then B stores 1, 2, then 1.
    /// </summary>
    public void Play(string playStage)
    {
        if (_macroStage != playStage)
        {
            _macroStage = playStage;
            _macroStageCount = 0;
            PlayerPrefs.SetInt(_KMACRO_STAGET_COUNT, _macroStageCount);
        }

        _macroStageCount = PlayerPrefs.GetInt(_KMACRO_STAGET_COUNT, 0);
        _macroStageCount++;
        PlayerPrefs.SetInt(_KMACRO_STAGET_COUNT, _macroStageCount);
    }
}
