/*
 * Captures a battle unit's identity, position, body size and key combat values at one moment, so
 * later logic can read them even after the unit dies. While the unit lives, the snapshot keeps a
 * reference to it and subscribes to its death callback. On death that reference is dropped, IsDead
 * becomes true, and only the frozen values remain. TryGetCurrentSnapshot returns fresh values from
 * a live unit or a copy of the frozen ones. Clone and CopyFrom duplicate a snapshot and
 * re-subscribe, so the copy is also released on death.
 */
using UnityEngine;

public class BattleUnitStateSnapshot
{
    private long uniqueID;
    private string partyId;
    private BattleCharacterDefinition charDefinition;
    private BattleWeaponDefinition weaponDefinition;
    private BattleArmySide armySide;
    /// <summary>
    /// The constructor fills only attackDamage, primaryAttackPerSec, maxHp, pureMaxHP and
    /// movePerSec from the unit; every other field stays as a new BattleUnitProps leaves it.
    /// </summary>
    private BattleUnitProps props = new BattleUnitProps();
    private float currentHp;
    private float actionRange;
    protected BattleUnitExData exData;
    private float bodyWidth;
    private Vector2 position;

    protected BattleUnit unit;

    private Vector2 bodyScale;
    private Color bodyColor;
    
    /// <summary>
    /// Critical, penetration, hit and motion values are kept in these fields, not in Props.
    /// </summary>
    private float criticalRatio;
    private float criticalPower;
    private float normalPenetrate;
    private float magicPenetrate;
    private float hitRate;
    private float motionSpeed;
    /// <summary>
    /// A null unit leaves every field at its default, with Props a fresh empty instance; Clone
    /// relies on this before copying. A unit that is already dead is still captured and referenced
    /// but not subscribed, so IsDead stays false for it.
    /// </summary>
    public BattleUnitStateSnapshot(BattleUnit unit)
    {
        if (unit != null)
        {
            this.UniqueID = unit.UniqueID;
            this.PartyId = unit.PartyID;
            this.ArmySide = unit.ArmySide;
            this.CharDefinition = unit.CharacterDefinition;
            this.WeaponDefinition = unit.WeaponDefinition;


            this.Props.attackDamage = unit.AttackDamage;
            this.Props.primaryAttackPerSec = unit.PrimaryAttackPerSec;
            this.Props.maxHp = unit.MaxHP;
            this.Props.pureMaxHP = unit.PureMaxHP;
            this.Props.movePerSec = unit.MovePerSec;

            this.CurrentHp = unit.CurrentHp;
            this.ActionRange = unit.ActionRange;

            this.exData = unit.UnitExData;

            this.Position = unit.Position;
            // This is the collider's unscaled x size; FrontPosX applies BodyScale.x separately.
            this.BodyWidth = unit.BodyCollider.size.x;

            this.BodyScale = unit.BodyFinalScale;
            this.BodyColor = unit.BodyFinalColor;

            this.criticalRatio = unit.CriticalRate;
            this.criticalPower = unit.CriticalPower;
            this.NormalPenetrate = unit.NormalPenetrate;
            this.MagicPenetrate = unit.MagicPenetrate;
            this.HitRate = unit.HitRate;
            this.MotionSpeed = unit.MotionSpeed;
            this.unit = unit;

            this.Init();
        }

    }

    public long UniqueID
    {
        get { return this.uniqueID; }
        protected set { this.uniqueID = value; }
    }
    public string PartyId
    {
        get { return this.partyId; }
        protected set { this.partyId = value; }
    }
    public BattleCharacterDefinition CharDefinition
    {
        get { return this.charDefinition; }
        protected set { this.charDefinition = value; }
    }
    public BattleWeaponDefinition WeaponDefinition
    {
        get { return this.weaponDefinition; }
        protected set { this.weaponDefinition = value; }
    }
    public BattleArmySide ArmySide
    {
        get { return this.armySide; }
        protected set { this.armySide = value; }
    }
    /// <summary>
    /// Both side-derived values come from BattleLogic using the stored ArmySide, so they stay
    /// readable after death.
    /// </summary>
    public BattleArmySide OppositeArmySide
    {
        get
        {
            return BattleLogic.GetOppositeArmySide(this.ArmySide);
        }
    }
    public float ArmySideDirectionValue
    {
        get
        {
            return BattleLogic.GetArmySideDirectionValue(this.ArmySide);
        }
    }
    public BattleUnitProps Props
    {
        get
        {
            return this.props;
        }
        protected set
        {
            this.props = value;
        }
    }
    public float CurrentHp
    {
        get { return this.currentHp; }
        protected set { this.currentHp = value; }
    }
    public float ActionRange
    {
        get { return this.actionRange; }
        set { this.actionRange = value; }
    }

    /// <summary>
    /// The as-casts return null when exData is null or another type, so IsMonster and IsPlayer can
    /// both be false.
    /// </summary>
    public MonsterUnitExData MonsterUnitExData
    {
        get
        {
            return exData as MonsterUnitExData;
        }
    }
    public PlayerUnitExData PlayerUnitExData
    {
        get
        {
            return exData as PlayerUnitExData;
        }
    }

    public bool IsMonster
    {
        get
        {
            return this.MonsterUnitExData != null;
        }
    }
    public bool IsPlayer
    {
        get
        {
            return this.PlayerUnitExData != null;
        }
    }
    public float BodyWidth
    {
        get
        {
            return this.bodyWidth;
        }
        protected set
        {
            this.bodyWidth = value;
        }
    }
    public Vector2 Position
    {
        get { return this.position; }
        protected set { this.position = value; }
    }
    public float PosX
    {
        get
        {
            return this.Position.x;
        }
    }
    /// <summary>
    /// Offsets PosX by half the scaled width in the side's direction. For example, PosX 10,
    /// BodyWidth 2, BodyScale.x 1.5 and a direction value of 1 give 10 + 2 × 0.5 × 1 × 1.5 = 11.5.
    /// </summary>
    public float FrontPosX
    {
        get
        {
            return this.PosX + this.BodyWidth * 0.5f * this.ArmySideDirectionValue * this.BodyScale.x;
        }
    }

    public BattleUnit Unit
    {
        get { return this.unit; }
    }
    /// <summary>
    /// Becomes true once the unit reference is dropped: after the death callback, after Dispose, or
    /// for a snapshot built from null and never copied into.
    /// </summary>
    public bool IsDead
    {
        get
        {
            return this.unit == null;
        }
    }
    public Transform Transform
    {
        get
        {
            if (this.unit == null)
            {
                return null;
            }
            return this.unit.transform;
        }
    }

    public Vector2 BodyScale
    {
        get
        {
            return this.bodyScale;
        }
        protected set
        {
            this.bodyScale = value;
        }
    }
    public Color BodyColor
    {
        get
        {
            return this.bodyColor;
        }
        protected set
        {
            this.bodyColor = value;
        }
    }

    public float CriticalRatio
    {
        get
        {
            return this.criticalRatio;
        }
        set
        {
            this.criticalRatio = value;
        }
    }
    public float CriticalPower
    {
        get
        {
            return this.criticalPower;
        }
        set
        {
            this.criticalPower = value;
        }
    }
    public float NormalPenetrate
    {
        get
        {
            return this.normalPenetrate;
        }
        set
        {
            this.normalPenetrate = value;
        }
    }
    public float MagicPenetrate
    {
        get
        {
            return this.magicPenetrate;
        }
        set
        {
            this.magicPenetrate = value;
        }
    }
    public float HitRate
    {
        get
        {
            return this.hitRate;
        }
        set
        {
            this.hitRate = value;
        }
    }
    public float MotionSpeed
    {
        get
        {
            return this.motionSpeed;
        }
        set
        {
            this.motionSpeed = value;
        }
    }
    /// <summary>
    /// Both node lookups go through the held unit. With no unit they return null or Vector2.zero,
    /// and callers cannot tell the latter from a node at the origin.
    /// </summary>
    public Transform GetNode(string name)
    {
        if (this.unit != null)
        {
            return this.unit.ActionManager.GetNode(name);
        }
        return null;
    }

    public Vector2 GetNodeWorldPosition(string name)
    {
        if (this.unit != null)
        {
            return this.unit.ActionManager.GetNodeWorldPosition(name);
        }
        return Vector2.zero;
    }

    /** self 초기화*/
    protected void Init()
    {
        if (this.unit != null)
        {
            if (this.unit.IsAlive)
            {
                // Every snapshot hooked to the unit is added to its callback, so each one is told
                // of the death. Exceptions from the assignment are swallowed.
                try
                {
                    this.unit.OnBeganDeadSnapshot -= this.unit_OnBeganDead;
                    this.unit.OnBeganDeadSnapshot += this.unit_OnBeganDead;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// A dead snapshot returns a copy rather than itself, so this one's fields stay as they are. A
    /// live one asks the unit for a fresh capture.
    /// </summary>
    public BattleUnitStateSnapshot TryGetCurrentSnapshot()
    {
        if (this.IsDead == true)
        {
            return this.Clone();
        }
        return this.unit.GetCurrentStateSnapshot();
    }
    public BattleUnitStateSnapshot Clone()
    {
        BattleUnitStateSnapshot ret = new BattleUnitStateSnapshot(null);
        ret.CopyFrom(this);
        return ret;
    }
    /// <summary>
    /// Throws if src was disposed, because its Props is then null and cannot be cloned.
    /// </summary>
    public void CopyFrom(BattleUnitStateSnapshot src)
    {
        this.UniqueID = src.UniqueID;
        this.PartyId = src.PartyId;
        this.ArmySide = src.ArmySide;
        this.CharDefinition = src.CharDefinition;
        this.weaponDefinition = src.WeaponDefinition;

        // Props is cloned, so the two snapshots do not share one stat object; definitions and
        // exData are shared references.
        this.Props = src.Props.Clone();
        this.CurrentHp = src.CurrentHp;
        this.ActionRange = src.ActionRange;

        this.exData = src.exData;
        this.Position = src.Position;
        this.BodyWidth = src.BodyWidth;

        this.BodyScale = src.BodyScale;
        this.BodyColor = src.BodyColor;

        this.CriticalRatio = src.CriticalRatio;
        this.CriticalPower = src.CriticalPower;
        this.NormalPenetrate = src.NormalPenetrate;
        this.MagicPenetrate = src.MagicPenetrate;
        this.HitRate = src.HitRate;
        this.MotionSpeed = src.MotionSpeed;

        // The unit reference is carried over as is, so a copy of a dead snapshot stays dead.
        this.unit = src.unit;

        // Re-hooks the death callback, so a live-unit clone is also told of the unit's death.
        this.Init();
    }

    /// <summary>
    /// Removes this snapshot from the unit's callback and drops the reference so the snapshot keeps
    /// only frozen values.
    /// </summary>
    void unit_OnBeganDead(BattleUnit u)
    {
        if (this.unit != null)
        {
            this.unit.OnBeganDeadSnapshot -= this.unit_OnBeganDead;
        }
        this.unit = null;
    }
    /// <summary>
    /// Drops references. Afterwards Props is null, so Clone or TryGetCurrentSnapshot on this
    /// snapshot will throw.
    /// </summary>
    public void Dispose()
    {
        this.PartyId = null;
        this.CharDefinition = null;
        this.WeaponDefinition = null;

        this.Props = null;
        this.exData = null;

        this.unit = null;
    }
}
