/*
 * Shows one party member's battle panel: HP and SP bars with numbers, level, grade, three buff
 * icons, a leader marker, and a face that turns grey on death. Assigning Unit moves the HP, death
 * and SP event subscriptions from the previous unit to the new one and points the unit back at
 * this panel, so the bars refresh when the unit reports changes. Buff icons are the only part
 * recomputed every frame. Start must have filled bufficons in ATK, DEF, SPD order before Update or
 * HandleUnitDead index it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleUnitInfoUI : MonoBehaviour
{
    public tk2dSlicedSprite facebg;
    public tk2dClippedSprite face;
    public tk2dUIProgressBar hpbar;
    public tk2dUIProgressBar spbar;
    public tk2dSlicedSprite spcolor;
    public tk2dTextMesh hptext;
    public tk2dTextMesh sptext;
    public tk2dTextMesh level;
    public tk2dTextMesh grades;
    public GameObject star;
    public GameObject leader;
    public tk2dSlicedSprite faceFrame;

    /// <summary>
    /// Assigned at runtime rather than serialized; ChangeLeader forwards to it, so it has to be set
    /// before that is called.
    /// </summary>
    [System.NonSerialized] public PartyInfoUiController cont;
    [SerializeField] BattleUnit unit;
    bool isdead = false;

    public BattleUnit Unit
    {
        get
        {
            return unit;
        }
        set
        {
            // Detach from the old unit first, so its HP, death and SP events stop driving this
            // panel and it no longer points back here.
            if (unit != null)
            {
                unit.OnChangedHp -= UpdateHp;
                unit.OnBeganDead -= HandleUnitDead;
                unit.battleUnitInfoUI = null;
                // If SpManager is null, the member access throws; the empty catch swallows that so
                // the swap still completes.
                try
                {
                    unit.SpManager.OnSpChanged -= UpdateSP;
                }
                catch
                {

                }
            }

            unit = value;

            if (unit != null)
            {
                unit.OnChangedHp += UpdateHp;
                unit.OnBeganDead += HandleUnitDead;
                unit.battleUnitInfoUI = this;
				// Units without an SpManager get no SP subscription, and UpdateSP then shows zero.
				if (unit.SpManager != null) {
					unit.SpManager.OnSpChanged += UpdateSP;
				}
                MuInterval.SetUnique((_) => { UpdateInfo(); }, 1f);

                if(unit.isLeader) SetLeader(true);
            }
        }
    }

    void Start()
    {
        GameObject atkBuffIcon = KyExtension.GetChild(gameObject, "ATKBuff");
        bufficons.Add(atkBuffIcon);
        atkBuffIcon.SetActive(false);
        GameObject defBuffIcon = KyExtension.GetChild(gameObject, "DEFBuff");
        bufficons.Add(defBuffIcon);
        defBuffIcon.SetActive(false);
        GameObject spdBuffIcon = KyExtension.GetChild(gameObject, "SPDBuff");
        bufficons.Add(spdBuffIcon);
        spdBuffIcon.SetActive(false);
    }

    List<GameObject> bufficons = new List<GameObject>();
    // Update is called once per frame
    void Update()
    {
        if (unit == null || unit.BuffManager == null)
        {
            return;
        }

        var list = unit.BuffManager.GetBuffs();

        bool[] tempbuff = { false, false, false };

        foreach (var item in list)
        {
            switch (item.bufficon)
            {
                case PassiveSkillDefinition.BuffIcon.ATK:
                    tempbuff[0] = true;
                    break;
                case PassiveSkillDefinition.BuffIcon.DEF:
                    tempbuff[1] = true;
                    break;
                case PassiveSkillDefinition.BuffIcon.SPD:
                    tempbuff[2] = true;
                    break;
            }
        }

        // Index i matches the order Start added the icons: 0 ATK, 1 DEF, 2 SPD. Buffs with any
        // other icon type set no flag.
        for (int i = 0; i < 3; i++)
        {
            if (tempbuff[i])
            {
                bufficons[i].SetActive(true);
            }
            else
            {
                bufficons[i].SetActive(false);
            }
        }
    }

    public void UpdateInfo()
    {
        if (Unit == null)
            return;

        UpdateHp(Unit);

        UpdateSP();

        level.text = string.Format("LV{0}", unit.PlayerUnitExData.level);
        grades.text = unit.CharacterDefinition.grade.ToString();
    }

    /// <summary>
    /// Rebinds UpdateSP to the unit's current SpManager. Removing before adding keeps a single
    /// subscription however often this is called, and the catch covers a null SpManager.
    /// </summary>
    public void SetSpGauge()
    {
        if (unit != null)
        {
            try
            {
                unit.SpManager.OnSpChanged -= UpdateSP;
            }
            catch
            {

            }
            if (unit.SpManager != null)
            {
                unit.SpManager.OnSpChanged += UpdateSP;
            }
        }
    }

    protected void UpdateHp(BattleUnit u)
    {
        if (u == null)
            return;

        // This is the only place that clears the dead state: a unit that is alive again gets its
        // face back to white.
        if (isdead && u.IsAlive)
        {
            isdead = false;
            face.color = Color.white;
        }

        hpbar.Value = u.CurrentHp / u.MaxHP;
        hptext.text = string.Format("{0}", u.CurrentHpInt);
    }

    protected void UpdateSP()
    {
        if (unit.SpManager == null)
        {
            spbar.Value = 0f;
            sptext.text = string.Format("{0}", 0);
            return;
        }

        // A full bar is 100 SP per passive; for example, 2 passives and 150 SP give 150 / 200 =
        // 0.75.
        spbar.Value = (unit.SpManager.Sp / (unit.SpManager.passives.Count * 100f));
        sptext.text = string.Format("{0}", (int)unit.SpManager.Sp);
    }

    protected void HandleUnitDead(BattleUnit u)
    {
        // These icons stay off only until Update next finds matching buffs in BuffManager.
        for (int i = 0; i < 3; i++)
        {
            bufficons[i].SetActive(false);
        }
        face.color = new Color(0.5f,0.5f,0.5f,1f);
        isdead = true;
    }

    void OnDestroy()
    {
        DestroyImmediate(face);
        face = null;
    }

    public void SetLeader(bool on)
    {
        leader.SetActive(on);
        faceFrame.SetSprite(on ? "ui_ingame_frame_profile_B_02" : "ui_ingame_frame_profile_A_01");
    }

    /// <summary>
    /// Does nothing unless the global setting allows leader changes and this unit is alive and not
    /// already the leader; the change itself is carried out by cont.
    /// </summary>
    public void ChangeLeader()
    {
        if(!GlobalSettingData.Shared.is_leader_changeable)
        {
            return;
        }
        if (unit == null || unit.IsAlive == false || unit.isLeader == true) 
            return;
        cont.ChangeLeader(unit);
    }
}
