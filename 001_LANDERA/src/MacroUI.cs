/*
 * Runs the anti-macro quiz popup. Four random hero units race across a scrolling background, each
 * offset by a shuffled rank, and one of them is also shown apart. The player must press the button
 * numbered with that unit's rank before time runs out. Init picks the units and saves the layout
 * in PlayerPrefs, so a reopened quiz shows the same one, and then sets their faces and colours.
 * Update waits one second, then scrolls, counts down and reports a timeout. Each answer, like the
 * timeout, sets MacroManager's IsClear and asks it to send the result, closing this popup when
 * that finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MacroUI : Popup {
    #region constant
    /// <summary>
    /// Seconds after the popup appears before the race moves and the timer starts.
    /// </summary>
    private float waitTime = 1f;
    #endregion

    #region inspector
    [SerializeField]
    private tk2dTextMesh firstText;
    [SerializeField]
    private tk2dTextMesh secondText;
    [SerializeField]
    private tk2dTextMesh thirdText;
    [SerializeField]
    private tk2dTextMesh fourthText;

    [SerializeField]
    private tk2dTextMesh remainTime;

    [SerializeField]
    private tk2dSpriteFromTexture bgTexture;

    [SerializeField]
    private Transform bgTrasform;
    private Vector3 bgStartPos;

    [SerializeField]
    private Transform unitParent;
    private VillageUnit unit;

    [SerializeField]
    private Transform runUnitParent;
    private Vector3 runUnitStartPos;

    [SerializeField]
    private VillageUnit[] runUnits;
    #endregion

    /// <summary>
    /// Runners move this many local units each frame; the background moves one unit less in the
    /// opposite direction.
    /// </summary>
    private int _runSpeed;
    private int _bgSpeed;
    /// <summary>
    /// Rank (1 to 4) of the unit shown apart; the button with this number is the correct answer.
    /// </summary>
    private int _answer;
    /// <summary>
    /// Set once an answer or a timeout has been sent, so further clicks, scrolling and the
    /// countdown stop.
    /// </summary>
    private bool _btnClick;

    private float limitTime;
    private float waitTimer;

    #region mono
    /// <summary>
    /// The background stays hidden unless the texture loads.
    /// </summary>
    void OnEnable()
    {
        bgTexture.renderer.enabled = false;

        var obj = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_bgimage_macro_01"));
        if (obj != null)
        {
            bgTexture.renderer.enabled = true;
            bgTexture.texture = (Texture2D)obj;
            bgTexture.spriteCollectionSize.pixelsPerMeter = 1f;
            bgTexture.ForceBuild();
        }
    }

    /// <summary>
    /// Unloads the loaded background texture when the popup is disabled and clears the sprite.
    /// </summary>
    void OnDisable()
    {
        if (bgTexture != null && bgTexture.texture != null)
        {
            Resources.UnloadAsset(bgTexture.texture);
            bgTexture.texture = null;
            bgTexture.Clear();
        }
    }

    /// <summary>
    /// Disposes units from an earlier Init first, so running it again leaves no stale units behind.
    /// </summary>
    public override void Init()
    {
        if (unit != null)
            unit.Dispose();

        foreach (var element in runUnits)
        {
            if (element != null)
                element.Dispose();
        }

        // The global exit button stays off for the whole quiz; Exit turns it back on.
        PopupUIManager.Shared.ExitButtonEnable = false;
        limitTime = GlobalSettingData.Shared.MacroQuizLimitTime;
        waitTimer = 0;

        remainTime.text = string.Format("{0:00}:{1:00}", (int)limitTime / 60, (int)limitTime % 60);

        // Fills the {0} placeholder in each label with its button number. After the first Init the
        // placeholder is gone, so later calls change nothing.
        firstText.text = firstText.text.Replace("{0}", "1");
        secondText.text = secondText.text.Replace("{0}", "2");
        thirdText.text = thirdText.text.Replace("{0}", "3");
        fourthText.text = fourthText.text.Replace("{0}", "4");

        bgStartPos = bgTrasform.localPosition;

        runUnitStartPos = runUnitParent.localPosition;

        _btnClick = false;

        _runSpeed = Random.Range(6, 10);
        _bgSpeed = _runSpeed - 1;


        // A freshly shuffled rank order is used unless a saved layout exists. In that case the
        // saved ranks and unit keys replace it, so quitting and reopening shows the same quiz.
        int[] rank = { 1, 2, 3, 4 };
        rank.Shuffle();
        string[] defckey = { string.Empty, string.Empty, string.Empty, string.Empty };
        int save_macro = PlayerPrefs.GetInt("SAVE_MACRO", 0);

        if (save_macro != 0)
        {
            rank[0] = PlayerPrefs.GetInt("RANK_1", rank[0]);
            rank[1] = PlayerPrefs.GetInt("RANK_2", rank[1]);
            rank[2] = PlayerPrefs.GetInt("RANK_3", rank[2]);
            rank[3] = PlayerPrefs.GetInt("RANK_4", rank[3]);

            defckey[0] = PlayerPrefs.GetString("DEF_1", string.Empty);
            defckey[1] = PlayerPrefs.GetString("DEF_2", string.Empty);
            defckey[2] = PlayerPrefs.GetString("DEF_3", string.Empty);
            defckey[3] = PlayerPrefs.GetString("DEF_4", string.Empty);
        }

        var charDef = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();

        int count = 0;

        // Keeps drawing until four distinct units are accepted. Only heroes that are not of
        // LIMITED rarity qualify, and a rejected draw retries without advancing count. A slot with
        // a saved key always uses that key.
        while (count < 4)
        {
            BattleCharacterDefinition def;

            if (defckey[count] != string.Empty)
            {
                def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(defckey[count]);
            }
            else
            {
                def = charDef.GetRandom();
            }

            if (def.Type != BattleUnitType.HERO)
                continue;

            if (def.unitRarityType == UnitRarityType.LIMITED)
                continue;

            bool isOverlap = false;
            for (int j = 0; j < count; ++j)
            {
                // Compares the draw with the runners already placed, so all four units have
                // different keys.
                if (this.runUnits[j].CharDefinition.keyname == def.keyname)
                {
                    isOverlap = true;
                    break;
                }
            }
            if (isOverlap)
            {
                continue;
            }

            string defKey = "DEF_" + (count + 1);
            string rankKey = "RANK_" + (count + 1);

            // Saves each accepted slot right away, which is what lets the layout be restored.
            PlayerPrefs.SetString(defKey, def.keyname);
            PlayerPrefs.SetInt(rankKey, rank[count]);

            // Slot 0 becomes the unit shown apart. It stays hidden until the wait ends, and its
            // rank becomes the answer.
            if (count == 0)
            {
                unit = VillageUnit.New(def, null, unitParent, Vector3.zero, null);
                unit.Fbx.PlayLoop("tada", 0.1f, 9999, 0.7f);
                unit.gameObject.SetActive(false);
                _answer = rank[count];
            }

            // Rank sets the runner's starting offset; rank 2 starts at x -100 and z -200, so
            // higher ranks start further back.
            runUnits[count] = VillageUnit.New(def, null, runUnitParent, new Vector3(rank[count] * -50f, 0, rank[count] * -100f), null);
            runUnits[count].Fbx.Play("move");

            count++;
        }

        // Marks the layout as saved; MacroManager clears this mark only after a cleared quiz.
        PlayerPrefs.SetInt("SAVE_MACRO", 1);

        SetUnitRandomFace();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
        PopupUIManager.Shared.ExitButtonEnable = true;
    }

    public void Start()
    {
        Init();
    }

    /// <summary>
    /// Nothing moves until waitTimer passes waitTime, and everything stops once _btnClick is set.
    /// </summary>
    public void Update()
    {
        waitTimer += Time.deltaTime;
        if (waitTime > waitTimer)
            return;

        if (!_btnClick)
        {
            if (unit != null)
            {
                unit.gameObject.SetActive(true);
                unit.AdvanceTime(Time.deltaTime);
                runUnitParent.AddLocalX(_runSpeed);

                // Scrolls the background left until it reaches x -480, where it is clamped and
                // stays.
                if (bgTrasform.localPosition.x > -480f)
                {
                    bgTrasform.AddLocalX(_bgSpeed * (-1));

                    if (bgTrasform.localPosition.x < -480f)
                    {
                        bgTrasform.SetLocalX(-480f);
                    }
                }

                if (limitTime > 0)
                {
                    limitTime -= Time.deltaTime;

                    // Running out of time is reported as a failed answer.
                    if (limitTime < 0)
                    {
                        limitTime = 0;
                        _btnClick = true;
                        MacroManager.Shared.IsClear = false; //시간만료
                        MacroManager.Shared.NetRequest_GetMacroReward(() => { Exit(); });
                    }
                    // The display truncates to whole seconds, so 65.7 s shows as 01:05.
                    remainTime.text = string.Format("{0:00}:{1:00}", (int)limitTime / 60, (int)limitTime % 60);
                }
            }
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        if (unit != null)
            unit.Dispose();

        foreach (var element in runUnits)
        {
            if (element != null)
                element.Dispose();
        }
    }
    #endregion

    /// <summary>
    /// Correct only if the unit shown apart has rank 1. The first press locks out the other buttons
    /// and the timeout, and the popup closes when MacroManager reports that it has finished.
    /// </summary>
    public void BtnFirst()
    {
        if (_btnClick) return;

        if (_answer == 1)
            MacroManager.Shared.IsClear = true;
        else
            MacroManager.Shared.IsClear = false;

        _btnClick = true;
        MacroManager.Shared.NetRequest_GetMacroReward(() => { Exit(); });
    }

    /// <summary>
    /// Same as BtnFirst, but rank 2 is the correct answer.
    /// </summary>
    public void BtnSecond()
    {
        if (_btnClick) return;

        if (_answer == 2)
            MacroManager.Shared.IsClear = true;
        else
            MacroManager.Shared.IsClear = false;

        _btnClick = true;
        MacroManager.Shared.NetRequest_GetMacroReward(() => { Exit(); });
    }

    /// <summary>
    /// Same as BtnFirst, but rank 3 is the correct answer.
    /// </summary>
    public void BtnThird()
    {
        if (_btnClick) return;

        if (_answer == 3)
            MacroManager.Shared.IsClear = true;
        else
            MacroManager.Shared.IsClear = false;

        _btnClick = true;
        MacroManager.Shared.NetRequest_GetMacroReward(() => { Exit(); });
    }

    /// <summary>
    /// Same as BtnFirst, but rank 4 is the correct answer.
    /// </summary>
    public void BtnFourth()
    {
        if (_btnClick) return;

        if (_answer == 4)
            MacroManager.Shared.IsClear = true;
        else
            MacroManager.Shared.IsClear = false;

        _btnClick = true;
        MacroManager.Shared.NetRequest_GetMacroReward(() => { Exit(); });
    }

    /// <summary>
    /// Restarts the race from the stored start positions with a new random speed; the timer and the
    /// units stay as they are.
    /// </summary>
    public void Replay()
    {
        bgTrasform.localPosition = bgStartPos;
        runUnitParent.localPosition = runUnitStartPos;

        _runSpeed = Random.Range(6, 10);
        _bgSpeed = _runSpeed - 1;
    }

    /// <summary>
    /// 유닛의 표정,색깔,채도를 임의로 정해준다.
    /// </summary>
    void SetUnitRandomFace()
    {
        // Pool of face indexes 0 to 6. Each runner takes one index and it is removed, so no two
        // runners get the same face.
        List<int> faceRand = new List<int>();

        for (int i = 0, max = 7; i < max; ++i)
            faceRand.Add(i);

        for (int i = 0; i < 4; ++i)
        {
            int rand = Random.Range(0, (faceRand.Count - 1));

            // Removes the position curves of the named head objects from the unit's animation clip
            // before the face is reset and set.
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/shout", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/smile", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/sleepy", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/groggy", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/cry", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.animation.clip.SetCurve("root/body/head/angry", typeof(Transform), "m_LocalPosition", null);
            runUnits[i].Fbx.ResetFace();
            runUnits[i].Fbx.SetFace((FBXCharacterController.FaceName)faceRand[rand]);
            // Runners get a random grey tint with alpha 0.5 to 0.8. The unit shown apart shares
            // runner 0's face but is opaque and darker (0.7 to 0.9), so it matches by face rather
            // than by exact colour.
            float color = Random.Range(0.8f, 1f);
            runUnits[i].BodyBaseColor = new Color(color, color, color, Random.Range(0.5f, 0.8f));
            if (i == 0)
            {
                unit.Fbx.animation.clip.SetCurve("root/body/head/shout", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.animation.clip.SetCurve("root/body/head/smile", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.animation.clip.SetCurve("root/body/head/sleepy", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.animation.clip.SetCurve("root/body/head/groggy", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.animation.clip.SetCurve("root/body/head/cry", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.animation.clip.SetCurve("root/body/head/angry", typeof(Transform), "m_LocalPosition", null);
                unit.Fbx.ResetFace();
                unit.Fbx.SetFace((FBXCharacterController.FaceName)faceRand[rand]);
                color = Random.Range(0.7f, 0.9f);
                unit.BodyBaseColor = new Color(color, color, color, 1f);
            }

            faceRand.RemoveAt(rand);
        }
    }
}
