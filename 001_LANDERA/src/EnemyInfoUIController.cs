/*
 * Drives the single enemy info panel, reachable through Shared while the component exists. Other
 * code calls AddEnemyQueue with units to display. Each running frame, Update consumes that queue:
 * in normal mode it shows the panel only while units were queued since the last frame, and it
 * clears the queue at the end. The shown unit is the first queued one, re-picked every 0.5 s, or
 * sooner when it dies or drops out of the queue. SetBoss switches to a boss layout that stays up,
 * limited to queued bosses, until every boss registered through it is dead.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EnemyInfoUIController : MonoBehaviour
{
    private static EnemyInfoUIController _shared = null;

    public static EnemyInfoUIController Shared
    {
        get
        {
            return _shared;
        }
    }

    public GameObject EnemyUI;
    public tk2dTextMesh nametext;
    public tk2dTextMesh leveltext;
    public tk2dClippedSprite face;
    public tk2dTextMesh hptext;
    public tk2dTextMesh sptext;

    public PvPBar hpbar;
    public tk2dUIProgressBar spbar;
    public List<GameObject> go_buffs;
    public tk2dSlicedSprite iconframeonly;
    public tk2dSlicedSprite barframe;
    public tk2dSlicedSprite sprhpbar;

    public tk2dTextMesh grades;
    public GameObject star;
    public GameObject bossCrown;

    bool isActive = false;
    /// <summary>
    /// Filled by AddEnemyQueue between frames and cleared by Update. ChangeTarget reads index 0, so
    /// the queue must be non-empty when that runs.
    /// </summary>
    List<BattleUnit> unitQueue = new List<BattleUnit>();
    float targetTime = 0f;
    float showtime = 0f;
    BattleUnit showUnit;

    bool isSP = false;
    /// <summary>
    /// The last live max HP, kept so the text can still show it after the shown unit dies.
    /// </summary>
    float maxHP = 0f;
    bool shouldUpdate = false;

    bool isboss = false;

    void Awake()
    {
        _shared = this;
    }

    void OnDestroy()
    {
        _shared = null;
    }



    // Use this for initialization
    void Start()
    {
        EnemyUI.SetActive(false);
        sptext.text = string.Empty;
        foreach (var item in go_buffs)
        {
            item.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing changes outside the RUNNING battle state, and queued units are left in place
        // until then.
        if (BattleController.Shared.CurrentState != BattleController.State.RUNNING)
        {
            return;
        }

        if (isActive == false && showUnit != null)
        {
            UpdateBuffIcon();
        }

        // Units with a pattern runner refresh every frame, so the SP bar keeps moving even when
        // nothing is queued.
        if (isSP)
        {
            UpdateInfo();
        }

        if (isboss)
        {
            // Boss mode with nothing queued this frame: the panel stays up unless every registered
            // boss is dead, in which case it returns to the normal frame and hides.
            if (shouldUpdate == false)
            {
                int i = 0;
                foreach (var item in bosses)
                {
                    if (item.IsAlive == false)
                        i++;
                }
                if (i == bosses.Count)
                {
                    isboss = false;
                    bosses.Clear();
                    ChangeToNormalFrame();

                    isActive = false;
                    EnemyUI.SetActive(false);
                }
                return;
            }
            // Keeps only queued bosses still present in the world, so non-boss enemies are not
            // shown while a boss is up.
            List<BattleUnit> tempq = new List<BattleUnit>();
            foreach (var item in unitQueue)
            {
                if (BattleWorldManager.Shared.Units.Contains(item) == false)
                    continue;

                if (item.CharacterDefinition.Type == BattleUnitType.BOSS)
                {
                    tempq.Add(item);
                }
            }

            if (tempq.Count == 0)
            {
                shouldUpdate = false;
                unitQueue.Clear();
                return;
            }

            unitQueue = tempq.Clone();
        }
        else
        {
            // Normal mode hides the panel on any frame where nothing was queued, so callers must
            // queue every frame to keep it visible.
            if (shouldUpdate == false)
            {
                isActive = false;
                EnemyUI.SetActive(false);
                return; 
            }
        }

        shouldUpdate = false;
        showtime = 0f;

        if (isActive == false)
        {
            isActive = true;
            EnemyUI.SetActive(true);
            ChangeTarget();
            targetTime = 0f;
        }

        // Only frames that reach this point accumulate time. At 60 fps, targetTime passes 0.5
        // after about 30 such frames, and ChangeTarget then jumps back to the first queued unit;
        // in between, CheckTarget keeps the current one.
        targetTime += Time.deltaTime;

        if (targetTime >= 0.5f)
        {
            targetTime = 0f;
            ChangeTarget();
        }
        else
        {
            CheckTarget();
            UpdateInfo();
        }
        unitQueue.Clear();
    }

    /// <summary>
    /// Keeps the shown unit only while it is alive and was queued again this frame.
    /// </summary>
    void CheckTarget()
    {
        if (showUnit.IsAlive == false)
        {
            ChangeTarget();
            return;
        }

        bool ischange = false;
        foreach (var item in unitQueue)
        {
            if (item == showUnit)
                ischange = true;
        }
        if (!ischange)
            ChangeTarget();
    }

    void ChangeTarget()
    {
        // Always takes the first queued unit, so the order of AddEnemyQueue calls decides who is
        // shown.
        showUnit = unitQueue[0];
        if (!string.IsNullOrEmpty(showUnit.CharacterDefinition.name))
        {
            string name = TextLocaleDefinition.GetCurrentLocaleText(showUnit.CharacterDefinition.name);
            KyUtil.tk2dTextDetruncationByPixelWidth(name, nametext, 160f);
        }
        else
        {
            KyUtil.tk2dTextDetruncationByPixelWidth(string.Empty, nametext, 160f);
        }

        if (showUnit.IsHero)
        {
            leveltext.text = string.Format("LV {0}", showUnit.PlayerUnitExData.level);
        }
        else
        {
            leveltext.text = string.Format("LV {0}", showUnit.MonsterUnitExData.level);
        }

        // The star and grade appear only for units whose default stat id contains DRK.
        if (showUnit.CharacterDefinition.defaultStatId.Contains("DRK"))
        {
            star.SetActive(true);
            grades.text = showUnit.CharacterDefinition.grade.ToString();
        }
        else
        {
            star.SetActive(false);
        }

        face.SetSprite(showUnit.CharacterDefinition.FaceImageResourceName);

        UpdateInfo();   // 피3공1이 갱신전 정보로 나와서 하나더 추가
    }

    void UpdateInfo()
    {
        // With no live unit, the bar empties and the text reads 0 over the cached maxHP; for
        // example, "0  /  1200" after a 1200 HP unit dies.
        if (showUnit == null || showUnit.IsAlive == false)
        {
            hpbar.Value = 0f;
            hptext.text = string.Format("{0}  /  {1}", 0f, (int)maxHP);
            return;
        }

        hpbar.Value = showUnit.CurrentHp / showUnit.MaxHP;
        hptext.text = string.Format("{0}  /  {1}", showUnit.CurrentHPString, showUnit.MaxHPString);
        maxHP = showUnit.MaxHP;

        // Only a BattleActionSequentialPatternRunner supplies an SP ratio, and this check also
        // decides whether Update keeps calling UpdateInfo every frame.
        BattleActionSequentialPatternRunner spskillactor = showUnit.ActionManager as BattleActionSequentialPatternRunner;

        if (spskillactor != null)
        {
            isSP = true;
            spbar.Value = (spskillactor.spRatio);
        }
        else
        {
            isSP = false;
            spbar.Value = 0f;
        }
        UpdateBuffIcon();
    }

    void UpdateBuffIcon()
    {
        if (showUnit.BuffManager == null)
        {
            return;
        }

        var list = showUnit.BuffManager.GetBuffs();

        if (list == null)
        {
            return;
        }

        // Indexes match go_buffs: 0 ATK, 1 DEF, 2 SPD.
        bool[] isbuff = { false, false, false };

        foreach (var item in list)
        {
            switch (item.bufficon)
            {
                case PassiveSkillDefinition.BuffIcon.ATK:
                    isbuff[0] = true;
                    break;
                case PassiveSkillDefinition.BuffIcon.DEF:
                    isbuff[1] = true;
                    break;
                case PassiveSkillDefinition.BuffIcon.SPD:
                    isbuff[2] = true;
                    break;
            }
        }

        for (int i = 0; i < 3; i++)
        {
            if (isbuff[i])
            {
                go_buffs[i].SetActive(true);
            }
            else
            {
                go_buffs[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Appends without checking for duplicates; shouldUpdate tells the next Update that something
    /// was queued.
    /// </summary>
    public void AddEnemyQueue(BattleUnit u)
    {
        unitQueue.Add(u);
        shouldUpdate = true;
    }

    /// <summary>
    /// Boss layout: a taller 261 by 57 bar frame at y -83, an 8 px HP bar, and the crown.
    /// ChangeToNormalFrame restores 234 by 39 at y -74 with a 4 px bar.
    /// </summary>
    void ChangeToBossFrame(int num)
    {
        iconframeonly.SetSprite("ui_ingame_frame_profile_B_02");

        barframe.SetSprite("ui_bar_bg_boss_01");
        barframe.borderLeft = 0.78571427f;
        barframe.borderRight = 0.14285715f;
        barframe.dimensions = new Vector2(261f, 57f);
        KyExtension.SetLocalY(barframe.gameObject.transform, -83f);

        sprhpbar.dimensions = new Vector2(74f, 8f);
        bossCrown.SetActive(true);
    }

    void ChangeToNormalFrame()
    {
        iconframeonly.SetSprite("ui_ingame_frame_profile_B_01");

        barframe.SetSprite("ui_bar_bg_B_01");
        barframe.borderLeft = 0.4f;
        barframe.borderRight = 0.4f;
        barframe.dimensions = new Vector2(234f, 39f);
        KyExtension.SetLocalY(barframe.gameObject.transform, -74f);

        sprhpbar.dimensions = new Vector2(74f, 4f);
        bossCrown.SetActive(false);
    }
    List<BattleUnit> bosses = new List<BattleUnit>();


    static Dictionary<string, int> cbs;

    /// <summary>
    /// Every BOSS-type unit is recorded for the all-dead check, but only the first one while boss
    /// mode is off sets the frame and becomes the shown unit.
    /// </summary>
    public void SetBoss(BattleUnit boss, string name)
    {
        if (boss == null) return;
        if (boss.CharacterDefinition.Type != BattleUnitType.BOSS) return;

        bosses.Add(boss);

        if (isboss) return;

        isboss = true;
        ChangeToBossFrame(GetNumOfTheme(name));

        showUnit = boss;
        string kname = TextLocaleDefinition.GetCurrentLocaleText(showUnit.CharacterDefinition.name);
        KyUtil.tk2dTextDetruncationByPixelWidth(kname, nametext, 160f);

        if (showUnit.CharacterDefinition.defaultStatId.Contains("DRK"))
        {
            star.SetActive(true);
            grades.text = showUnit.CharacterDefinition.grade.ToString();
        }
        else
        {
            star.SetActive(false);
        }

        // Level always comes from MonsterUnitExData here, unlike ChangeTarget, which checks
        // IsHero.
        leveltext.text = string.Format("LV {0}", showUnit.MonsterUnitExData.level);

        face.SetSprite(showUnit.CharacterDefinition.FaceImageResourceName);

        UpdateInfo();

        EnemyUI.SetActive(true);
        isActive = true;
    }

    /// <summary>
    /// Case-insensitive: FOREST gives 2, SEA 3, VOLCANO 4, and DESERT, DUNGEON or any other name 1.
    /// </summary>
    public int GetNumOfTheme(string name)
    {
        switch (name.ToUpper())
        {
            case "FOREST":
                return 2;
            case "DESERT":
                return 1;
            case "SEA":
                return 3;
            case "VOLCANO":
                return 4;
            case "DUNGEON":
                return 1;
            default:
                return 1;
        }
    }



}
