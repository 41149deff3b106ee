/*
 * Shows a unit's face, class icon and HP gauge in a slot laid out horizontally by UnitIndex.
 * Setting TargetUnit moves the HP-change and death subscriptions to the new unit, fills the
 * display and shows the slot; setting it to null hides the slot. UnitIndex should be set before
 * TargetUnit, since UpdateInfo uses it as the face sprite and IsVisible uses it for placement.
 */
using UnityEngine;

public class CharacterInfoUI : MonoBehaviour
{
    public const float kWIDTH = 115f;

    public tk2dSprite sprClassIcon;
    public tk2dSprite sprFace;
    public tk2dHpGaugeController hpGauge;
    public tk2dTextMesh txtHp;

    protected BattleUnit targetUnit;
    protected int unitIndex = -1;

    void Awake()
    {
        IsVisible = false;
    }

    void Start()
    {
    }

    /// <summary>
    /// Clearing TargetUnit first detaches the event handlers before the object is destroyed.
    /// </summary>
    public void Dispose()
    {
        TargetUnit = null;
        DestroyImmediate(gameObject);
    }

    public int UnitIndex
    {
        get
        {
            return unitIndex;
        }
        set
        {
            unitIndex = value;
        }
    }

    public BattleUnit TargetUnit
    {
        get
        {
            return targetUnit;
        }
        set
        {
            if (targetUnit != null)
            {
                targetUnit.OnChangedHp -= UpdateHp;
                targetUnit.OnBeganDead -= HandleUnitDead;
            }

            targetUnit = value;

            if (targetUnit != null)
            {
                targetUnit.OnChangedHp += UpdateHp;
                targetUnit.OnBeganDead += HandleUnitDead;

                UpdateInfo();

                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }
        }
    }

    public void UpdateInfo()
    {
        if (TargetUnit == null)
        {
            return;
        }

        sprFace.SetSprite(UnitIndex);

        // The icon name is the fixed prefix followed by the battle class resource key in lower
        // case.
        string icondefinename = "ui_top_stat_icon_" + TargetUnit.CharacterDefinition.battleClass.ResourceKeyname.ToLower();
        Debugx.Log("class spr name:" + icondefinename);
        sprClassIcon.SetSprite(icondefinename);

        UpdateHp(null);
    }

    /// <summary>
    /// Ignores its argument and reads TargetUnit, which is why UpdateInfo can pass null.
    /// </summary>
    protected void UpdateHp(BattleUnit u)
    {
        hpGauge.GaugeValue = TargetUnit.CurrentHp / TargetUnit.MaxHP;
        txtHp.text = string.Format("{0}", TargetUnit.CurrentHpInt);
        txtHp.Commit();
    }

    protected void HandleUnitDead(BattleUnit u)
    {
        sprFace.color = new Color(0.5f,0.5f,0.5f,1f);
    }

    bool isVisible = true;
    public bool IsVisible
    {
        get
        {
            return isVisible;
        }
        set
        {
            isVisible = value;

            if (isVisible)
            {
                // Slots sit kWIDTH apart; for example, UnitIndex 2 gives x = 230.
                gameObject.transform.localPosition = new Vector3(kWIDTH * UnitIndex, 0, 0);
            }
            else
            {
                KyUtil.SetDeactive(gameObject, -1.5f);
            }
        }
    }


}
