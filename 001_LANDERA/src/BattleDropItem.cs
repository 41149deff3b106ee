/*
 * Runs a battle reward item (a coin or a chest) from spawn to collection. Static Spawn helpers
 * take a pooled object, launch it with a random upward velocity and register it in a shared active
 * list. Each frame AdvanceActiveItems drives every item's AdvanceTime, which walks it through
 * FALLING (motion with up to three ground contacts), FIN_FALL, SCORING (flying toward a UI slot),
 * FADEOUT_SCORING and FIN_SCORING. Scoring starts when a player-side unit touches the item, when
 * ForceCatchAllItems runs, or when the auto-gain delay passes. Finished items are disposed back to
 * the pool and removed from the list, and the pool's grab and release handlers reset per-use
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;

// 전투 도중의 보상. 바닥에 떨어진 후에 .
public class BattleDropItem : CollideObject
{
    /// <summary>
    /// Pool context key shared by Pooling, which registers the pool, and Spawn, which grabs objects
    /// from it.
    /// </summary>
    public const string kDROP_ITEM_POOL_KEY = "dropitem.pool";

    /// <summary>
    /// Number of ground contacts while falling. The counter drops on each contact, so the first two
    /// contacts bounce and the third ends the fall.
    /// </summary>
    public const int kMAX_BOUNCE_NUM = 3;

    public const float kCATCH_SKIP_SEC = 1.0f; // 유저가 1초 안에 획득하려고 하면 바로 획득하게 해줌

    // 스코어링 스피드의 각 아이템 타입별 임계값
    public const float kSCORING_MOVE_DIV_FACTOR_GOLD	= 10.0f;
    /// <summary>
    /// Divisor for the per-call step toward the UI target while scoring. At 150 units away a chest
    /// moves 10 and a coin (divisor 10) moves 15, and either step is raised to at least 4.
    /// </summary>
    public const float kSCORING_MOVE_DIV_FACTOR_CHEST	= 15.0f;

    /// <summary>
    /// Local z given to coins at spawn; chests get kZ_CHEST instead, so the two kinds sit at
    /// different depths.
    /// </summary>
    public const float kZ_GOLD = 0;
    public const float kZ_CHEST = -5.0f;
    public const float kZ_SCORING_OFFSET = -50.0f;

    /// <summary>
    /// Range for the random launch speed. Spawn normalizes the direction, so the starting velocity
    /// magnitude is exactly this value.
    /// </summary>
    public const float kSPAWN_POWER_MIN = 400.0f;
    public const float kSPAWN_POWER_MAX = 600.0f;

    /// <summary>
    /// Range for the random rotation applied to straight up (0,1) in SpawnCoin and SpawnChest. The
    /// x sign is then mirrored when the player is on the left side.
    /// </summary>
    public const float kSPAWN_ANGLE_MIN = 15.0f;
    public const float kSPAWN_ANGLE_MAX = 45.0f;

    public enum ItemType
    {
        UNKNOWN = 0,
        GOLD = 1,
        CHEST = 2,
    };

    /// <summary>
    /// Lifecycle order. The collider is on only in FALLING and FIN_FALL, and DoScoring acts only
    /// from those two states.
    /// </summary>
    public enum DropState
    {
        UNKNOWN = 0,
        FALLING,
        FIN_FALL,
        SCORING,
        FADEOUT_SCORING,
        FIN_SCORING,
    };
    public delegate void BattleDropItemDelegate(BattleDropItem itm);
    /// <summary>
    /// Raised by DoScoring before the item changes state and leaves the world layer. It is cleared
    /// on Dispose and on pool release, so handlers do not carry over between uses.
    /// </summary>
    public event BattleDropItemDelegate OnScored;

    ItemType currentItemType = ItemType.UNKNOWN;
    public ItemType CurrentItemType
    {
        get { return currentItemType; }
        set { currentItemType = value; }
    }

    int itemSubType = -1;
    public int ItemSubType
    {
        get { return itemSubType; }
        set { itemSubType = value; }
    }

    /// <summary>
    /// Setting this stores the chest kind in ItemSubType and marks the item as a chest. Reading it
    /// on a non-chest item gives BattleChestType.UNKNOWN whatever ItemSubType holds.
    /// </summary>
    public BattleChestType ChestType
    {
        get
        {
            if (CurrentItemType == ItemType.CHEST)
            {
                return (BattleChestType)ItemSubType;
            }
            return BattleChestType.UNKNOWN;
        }
        set
        {
            CurrentItemType = ItemType.CHEST;
            ItemSubType = (int)value;
        }
    }

    float itemAmount = 0;
    public float ItemAmount
    {
        get { return itemAmount; }
        set { itemAmount = value; }
    }

    DropState currentDropState = DropState.UNKNOWN;
    public DropState CurrentDropState
    {
        get { return currentDropState; }
        // Every assignment also switches the collider (on only for FALLING and FIN_FALL) and
        // starts a 0.5 s shrink when entering FADEOUT_SCORING. Writing the field directly would
        // skip both.
        set
        {
            currentDropState = value;

            // 수집되기 전까지만 콜라이더를 유지한다.
            if (CurrentDropState == DropState.FALLING ||
                CurrentDropState == DropState.FIN_FALL)
            {
                collider.enabled = true;
            }
            else
            {
                collider.enabled = false;
            }

            switch (CurrentDropState)
            {
            case DropState.FADEOUT_SCORING:
                BeginFadeOut(0.5f);
                break;
            default:
                break;
            }
        }
    }

    SimpleVelocityObject mover = new SimpleVelocityObject();
    public SimpleVelocityObject Mover
    {
        get { return mover; }
        protected set { mover = value; }
    }

    /// <summary>
    /// Remaining ground contacts. Spawn resets this to kMAX_BOUNCE_NUM because pooled objects keep
    /// the value from their last use.
    /// </summary>
    int leftBounceCount = kMAX_BOUNCE_NUM;
    tk2dSprite sprItem;
    public tk2dSprite SprItem
    {
        get { return sprItem; }
        protected set { sprItem = value; }
    }

    public Bounds SprItemBound
    {
        get
        {
            return SprItem.GetBounds();
        }
    }

    public void SetSpriteVisible(bool spr, bool ani)
    {
        SprItem.renderer.enabled = spr;
    }

    public Vector2 Position
    {
        get { return this.gameObject.LocalXY(); }
        // Writes both the mover's position and the transform, so later AdvanceTimeNoAngular steps
        // continue from here; the transform keeps its current z.
        set
        {
            Mover.pos = value;
            this.transform.localPosition = value.ToXYN(this.gameObject.LocalZ());
        }
    }

    Vector2 scoreDestPosition = Vector2.zero; // 획득후 가야할 위치

    /// <summary>
    /// Only a call made in FALLING or FIN_FALL has any effect. Once the state is SCORING, later
    /// calls (including the repeated auto-gain calls from AdvanceTime) return at the state check.
    /// </summary>
    public void DoScoring()
    {
        switch (CurrentDropState)
        {
        case DropState.FALLING:
        case DropState.FIN_FALL:
            break;
        default:
            return;
        }

        if (OnScored != null)
        {
            OnScored(this);
        }

        Transform t = this.transform;
        // Setting SCORING also turns the collider off, so no later trigger can catch the item
        // again.
        CurrentDropState = DropState.SCORING;
        t.parent = BattleWorldManager.Shared.tmLayerUIdropItem; // UI 레이어로 넘어가고
        // Fixed z inside the UI layer, replacing the spawn z set from kZ_GOLD or kZ_CHEST.
        t.SetLocalZ(-1000.0f);
        // Items that are neither gold nor chest keep this zero and fly to the UI layer's local
        // origin.
        scoreDestPosition = Vector2.zero;
        switch (CurrentItemType)
        {
        case ItemType.GOLD:
            // 워크 배너 위치의 골드아이콘 위치
            scoreDestPosition = (t.parent.InverseTransformPoint(BattleGoldUI.Shared.GoldGainGlobalPosition.ToXY0())).GetXY();

            // The coin sound plays once, at the moment a coin is scored.
            AudioDefinition goldSound = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_BATTLE_COIN");
            AudioManager.Shared.Play(goldSound, false);
            break;
        case ItemType.CHEST:
            // The chest UI's last slot is given in its root's local space. It is converted through
            // world space into the item's new parent space so it matches Position.
            Vector2 localPos = BattleUiManager.Shared.ScoredChestUI.GetLastItemPosition();
            Vector2 worldpos = BattleUiManager.Shared.ScoredChestUI.TmRoot.TransformPoint(localPos.ToXY0()).GetXY();
            scoreDestPosition = ((t.parent.InverseTransformPoint(worldpos.ToXY0()))).GetXY();
            break;
        default:
            break;
        }
    }

    InterpolateVector2E ipFadeOut;
    /// <summary>
    /// Shrinks from the current scale to zero over duration_sec with EaseInBack. It is started only
    /// by the FADEOUT_SCORING state setter.
    /// </summary>
    protected void BeginFadeOut(float duration_sec)
    {
        ipFadeOut.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInBack);
        ipFadeOut.begin = this.transform.localScale.GetXY();
        ipFadeOut.end = Vector2.zero;
        ipFadeOut.ResetTime(duration_sec);
    }
    /// <summary>
    /// Called each frame in FADEOUT_SCORING. When the shrink finishes it sets FIN_SCORING, and
    /// IsFinished becomes true on the next AdvanceTime call, one frame later.
    /// </summary>
    protected void AdvanceFadeOut(float dt_sec)
    {
        ipFadeOut.AdvanceTime(dt_sec);
        this.transform.localScale = new Vector3(ipFadeOut.value.x, ipFadeOut.value.y, 1.0f);
        if (ipFadeOut.IsFinished)
        {
            CurrentDropState = DropState.FIN_SCORING;
        }
    }

    /// <summary>
    /// Multiplies the unit direction through MulEach by (1,-1) scaled by 70% of the speed. For
    /// example, a velocity of (100,-200) (speed about 223.6) has direction (0.447,-0.894) and
    /// becomes about (70,140): moving up again at 70% of its speed.
    /// </summary>
    public void DoBounce()
    {
        float power = Mover.velocity.magnitude;
        Mover.velocity = Mover.velocity.normalized.MulEach(new Vector2(1.0f, -1.0f) * (power * 0.7f));
    }

    /// <summary>
    /// FIN_FALL keeps the collider on, so an item stopped this way can still be caught.
    /// </summary>
    public void FinishFall()
    {
        CurrentDropState = DropState.FIN_FALL;
    }

    public void DoCatchItem()
    {
        DoScoring();
    }

    /// <summary>
    /// Raises the trigger enter event.
    /// </summary>
    /// <param name='c'>
    /// C.
    /// </param>
    void OnTriggerEnter(Collider c)
    {
        // Only player-side battle units catch the item, and only while it is falling or resting.
        // Ground contact is handled by the y check in AdvanceTime, not here.
        CollideObject obj = c.gameObject.GetComponent<CollideObject>();
        if (obj == null)
        {
            return;
        }

        switch (obj.collisionType)
        {
        case LcCollisionType.GROUND:
            break;
        case LcCollisionType.BATTLE_UNIT_CHARACTER:
            // 유저 소유의 캐릭터인 경우에만 획득 가능
            if (CurrentDropState == DropState.FALLING ||
                CurrentDropState == DropState.FIN_FALL)
            {
                BattleUnit unit = c.gameObject.GetComponent<BattleUnit>();
                if (unit.ArmySide == BattleWorldManager.Shared.PlayerSide)
                {
                    DoCatchItem();
                }
            }
            break;
        }
    }

    /// <summary>
    /// Raises the trigger exit event.
    /// </summary>
    /// <param name='c'>
    /// C.
    /// </param>
    void OnTriggerExit(Collider c)
    {
        CollideObject obj = c.gameObject.GetComponent<CollideObject>();
        if (obj == null)
        {
            return;
        }

        switch (obj.collisionType)
        {
        case LcCollisionType.GROUND:
            break;
        case LcCollisionType.BATTLE_UNIT_CHARACTER:
            break;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        SprItem = this.gameObject.GetComponent<tk2dSprite>();
    }

    void Start()
    {

    }

    /// <summary>
    /// Clears listeners before handing the object to the pool helper, so a reused item does not
    /// call old handlers.
    /// </summary>
    public void Dispose()
    {
        OnScored = null;
        GameObjectPoolItem.DestoryOrRelease(this.gameObject);
    }

    bool isFinished = false;
    public bool IsFinished
    {
        get { return isFinished; }
        protected set { isFinished = value; }
    }

    float elapsedSec = 0;
    public float ElapsedSec
    {
        get { return elapsedSec; }
        protected set { elapsedSec = value; }
    }

    /// <summary>
    /// Advances the time.
    /// </summary>
    /// <param name='dt_sec'>
    /// Dt sec.
    /// </param>
    public void AdvanceTime(float dt_sec)
    {
        // Counts from the pool grab, where ElapsedSec is reset to 0. Once it reaches the auto-gain
        // delay the item is scored even if nobody touched it; DoScoring is then called every
        // frame, but only the first call acts.
        ElapsedSec += dt_sec;

        if (ElapsedSec >= BattleSettingData.Shared.AutoCoinGainDelaySec)
        {
            DoScoring();
        }

        switch (CurrentDropState)
        {
        case DropState.FALLING:
            {
                float fallSpeed = 1.5f; // 이 값만큼 곱해준다.
                // Motion runs at 1.5x time, so a 0.02 s frame advances the mover by 0.03 s.
                Position = Mover.AdvanceTimeNoAngular(dt_sec * fallSpeed);

                // The ground is fixed at local y -152, and half the sprite height h keeps the
                // sprite's bottom edge on it rather than its center. For example, with h = 20 and
                // y = -140 the bottom is at -160, so y is clamped to -132.
                float h = this.SprItem.GetBounds().size.y / 2.0f;
                if (Position.y - h < -152.0f)
                {
                    // Spawn turns the collider off, so the item becomes catchable only at its
                    // first ground contact.
                    if (collider.enabled == false)
                    {
                        collider.enabled = true;
                    }
                    Position = new Vector2(Position.x, -152.0f + h);
                    // Starting from 3, the first two contacts bounce and the third switches to
                    // FIN_FALL.
                    leftBounceCount--;
                    if (leftBounceCount <= 0)
                    {
                        CurrentDropState = DropState.FIN_FALL;
                    }
                    else
                    {
                        DoBounce();
                    }
                }
            }
            break;
        case DropState.SCORING:
            {
                // The step is a fixed fraction of the remaining distance per call, not scaled by
                // dt_sec. A coin 200 units away moves 20, then at 180 away moves 18, and once the
                // fraction falls below 4 the step is held at 4.
                Vector2 move = (scoreDestPosition - this.gameObject.LocalXY());
                float distance = move.magnitude;
                Vector2 speed = move / (CurrentItemType == ItemType.GOLD ? kSCORING_MOVE_DIV_FACTOR_GOLD : kSCORING_MOVE_DIV_FACTOR_CHEST);
                if (speed.magnitude < 4.0f)
                {
                    speed = speed.normalized * 4.0f;
                }

                // Snaps to the target when this step would reach or pass it, so the item lands
                // exactly on the destination.
                if (distance <= 1.0f || distance <= speed.magnitude)
                {
                    this.transform.localPosition = scoreDestPosition.ToXYN(this.gameObject.LocalZ());
                    CurrentDropState = DropState.FADEOUT_SCORING;
                }
                else
                {
                    Position = Position + speed;

                    // Rechecks after moving, so a step that lands within 1 unit starts the fade in
                    // this same frame.
                    distance = (scoreDestPosition - Position).magnitude;
                    if (distance <= 1.0f)
                    {
                        CurrentDropState = DropState.FADEOUT_SCORING;
                    }
                }
            }
            break;
        case DropState.FADEOUT_SCORING:
            AdvanceFadeOut(dt_sec);
            break;
        // IsFinished lets AdvanceActiveItems dispose of the item and remove it.
        case DropState.FIN_SCORING:
            IsFinished = true;
            break;
        default:
            break;
        }
    }

    #region Active drop item handling

    /// <summary>
    /// Forces the catch all items.
    /// </summary>
    public static void ForceCatchAllItems()
    {
        // Scores every active item; items already scoring ignore the call. All of them stay in the
        // list until their fade finishes in AdvanceActiveItems.
        int n = activeItems.Count;
        for (int i = 0, count = 0; i < n; i++)
        {
            BattleDropItem itm = activeItems[count];
            itm.DoCatchItem();
            count++;
        }
    }

    /// <summary>
    /// Advances the active items.
    /// </summary>
    /// <param name='dt_sec'>
    /// Dt sec.
    /// </param>
    public static void AdvanceActiveItems(float dt_sec)
    {
        // n is fixed before the loop, and count advances only past kept items, so a removal does
        // not skip the next item. For example, with three items where the second finishes: index 0
        // is kept, index 1 is removed, and index 1 then holds the former third item.
        int n = activeItems.Count;
        for (int i = 0, count = 0; i < n; i++)
        {
            BattleDropItem itm = activeItems[count];
            itm.AdvanceTime(dt_sec);

            if (itm.IsFinished)
            {
                itm.Dispose();
                activeItems.RemoveAt(count);
            }
            else
            {
                count++;
            }
        }
    }

    /// <summary>
    /// Shared by all items. Every Spawn adds to it, AdvanceActiveItems removes finished items one
    /// at a time, and ClearActiveItems empties it.
    /// </summary>
    protected static List<BattleDropItem> activeItems = new List<BattleDropItem>();
    protected static void AddItemToActive(BattleDropItem itm)
    {
        activeItems.Add(itm);
    }

    /// <summary>
    /// Each Dispose is wrapped, so an exception from one item does not stop the others from being
    /// released before the list is cleared.
    /// </summary>
    public static void ClearActiveItems()
    {
        foreach (BattleDropItem itm in activeItems)
        {
            try
            {
                itm.Dispose();
            }
            catch
            {
            }
        }

        activeItems.Clear();
    }

    /// <summary>
    /// Sets FALLING first, which turns the collider on, then turns it off again, so a fresh item
    /// cannot be caught before it hits the ground. The velocity is the normalized dir times power.
    /// </summary>
    protected static BattleDropItem Spawn(Vector2 pos, Vector2 dir, float power)
    {
        GameObject go = ResourceManager.Shared.GrabPoolObject(kDROP_ITEM_POOL_KEY);
        BattleDropItem itm = go.GetComponent<BattleDropItem>();
        itm.collisionType = LcCollisionType.BATTLE_DROP_ITEM;
        itm.CurrentDropState = DropState.FALLING;
        itm.leftBounceCount = kMAX_BOUNCE_NUM;
        itm.Mover.velocity = dir.normalized * power;
        itm.Position = pos;
        itm.collider.enabled = false;

        AddItemToActive(itm);

        return itm;
    }

    public static BattleDropItem SpawnCoin(int amount, Vector2 pos)
    {
        Vector2 dir = new Vector2(0, 1).Rotate(UnityEngine.Random.Range(kSPAWN_ANGLE_MIN, kSPAWN_ANGLE_MAX));
        if (BattleWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE)
        {
            dir = dir.InvertX();
        }
        BattleDropItem itm = Spawn(pos, dir, UnityEngine.Random.Range(kSPAWN_POWER_MIN, kSPAWN_POWER_MAX));
        itm.SetSpriteVisible(true, false);
        itm.gameObject.SetLocalZ(kZ_GOLD);

        // Chooses the sprite by amount: 100 or more is gold, 10 to 99 is silver, and anything
        // below 10 is bronze.
        string sprKey = "item_coin_bronze";
        if (amount >= 100)
        {
            sprKey = "item_coin_gold";
        }
        else if (amount >= 10)
        {
            sprKey = "item_coin_silver";
        }

        itm.sprItem.SetSprite(sprKey);

        itm.CurrentItemType = ItemType.GOLD;
        itm.ItemAmount = amount;

        return itm;
    }

    public static BattleDropItem SpawnChest(BattleChestType chest_type, string chest_spr_key, Vector2 pos)
    {
        Vector2 dir = new Vector2(0, 1).Rotate(UnityEngine.Random.Range(kSPAWN_ANGLE_MIN, kSPAWN_ANGLE_MAX));
        if (BattleWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE)
        {
            dir = dir.InvertX();
        }
        BattleDropItem itm = Spawn(pos, dir, UnityEngine.Random.Range(kSPAWN_POWER_MIN, kSPAWN_POWER_MAX));
        itm.SetSpriteVisible(true, false);
        itm.gameObject.SetLocalZ(kZ_CHEST);

        itm.SprItem.SetSprite(chest_spr_key);

        itm.ChestType = chest_type;
        // A chest always counts as one.
        itm.ItemAmount = 1;

        return itm;
    }

    #endregion

    #region Resource Manager stuffs

    /// <summary>
    /// Registers the pool only once; later calls find the existing context and return. Ten
    /// instances are reserved, each built from the Battle/DropItem prefab and put on the DROP_ITEM
    /// layer recursively.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (pool_manager.ExistPoolContext(kDROP_ITEM_POOL_KEY))
        {
            return;
        }

        const int kRESERVE = 10;

        GameObjectPoolManager.PoolContext poolContext = pool_manager.GetOrNewPoolContext(kDROP_ITEM_POOL_KEY);
        poolContext.ResourceKey = "Battle/DropItem";
        poolContext.UserTag = null;

        poolContext.OnGrabItem += HandlePool_OnGrabItem;
        poolContext.OnReleaseItem += HandlePool_OnReleaseItem;
        poolContext.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
        {
            GameObject go = (GameObject.Instantiate(
                ResourceManager.GetPrefabByPath(_c.ResourceKey)) as GameObject);
            go.SetLayerRecursively("DROP_ITEM");
            return go;
        };
        poolContext.Pooling(kRESERVE);
    }

    /// <summary>
    /// Undoes a used item's world state: detaches it, turns off its collider and drops its
    /// listeners, then deactivates it.
    /// </summary>
    static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.collider.enabled = false;

        BattleDropItem itm = go.GetComponent<BattleDropItem>();
        itm.OnScored = null;

        go.SetActive(false);
    }

    /// <summary>
    /// Resets per-use data on every grab. Drop state, bounce count, velocity and position are set
    /// afterwards by Spawn.
    /// </summary>
    static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
        go.transform.parent = BattleWorldManager.Shared.tmLayerProjectile;
        go.transform.Reset();

        BattleDropItem itm = go.GetComponent<BattleDropItem>();
        itm.CurrentItemType = ItemType.UNKNOWN;
        itm.ItemAmount = 0;
        itm.ElapsedSec = 0;
        itm.IsFinished = false;
    }

    #endregion
}
