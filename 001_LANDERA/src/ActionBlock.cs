/*
 * Pooled, touchable block that shows a hero skill, a passive or a guardian action, glides toward a
 * destination and counts down a life time. SetBlock stores the subtype index and then the type,
 * whose setter picks the owning hero, the icon and the gray material before the outline and bridge
 * sprites are chosen. AdvanceTime runs each frame: it moves the block, and reaching the
 * destination raises OnMoveFinished and, through the move-state setter, OnSpChanged.
 * ShowGroupImage takes a run of blocks and turns on the bridges between neighbours plus level
 * animations and effects for runs of two or three. Normal and gray icon materials are static and
 * shared by every block, and the pool methods reset or discard per-block state for reuse.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class ActionBlock : ButtonBaseController, IPoolItem {
	public const int kHERO_SKILL_SUBTYPE_NUM = 3;	// 슬롯 3번째에 있는 특수스킬.

	tk2dSprite sprIcon;
	tk2dSlicedSprite sprGroupBridge;
	Transform trGroupBridge;
	Renderer rdGroupBridge;
	tk2dSprite sprOutline;

	public event ActionBlockDelegate OnChangedGroupBridgeVisible;
	public event VoidDelegate OnSpChanged;
	public event ActionBlockDelegate OnMoveFinished;
	public event ActionBlockDelegate OnTouched;

	public tk2dSprite SprIcon {
		get {
			return sprIcon;
		}
	}
	public tk2dSlicedSprite SprGroupBridge {
		get {
			return sprGroupBridge;
		}
	}
	/// <summary>
	/// Lazily caches the bridge transform; this relies on Awake having already found
	/// sprGroupBridge.
	/// </summary>
	public Transform TrGroupBridge {
		get {
			if (trGroupBridge == null) {
				trGroupBridge = sprGroupBridge.transform;
			}
			return trGroupBridge;
		}
	}
	/// <summary>
	/// Lazily cached; the enabled flag of this renderer is the state that GroupBridgeVisible reads
	/// and writes.
	/// </summary>
	public Renderer RendererGroupBridge {
		get {
			if (rdGroupBridge == null) {
				rdGroupBridge = sprGroupBridge.renderer;
			}
			return rdGroupBridge;
		}
	}
	public tk2dSprite SprOutline {
		get {
			return sprOutline;
		}
	}
  
  protected int subtypeIndex;
  public int SubtypeIndex { 
    get { return subtypeIndex; } 
    protected set { subtypeIndex = value; } 
  }

  #region Life time

  /// <summary>
  /// Seconds left, starting at 6; ResetPoolItem does not set it again.
  /// </summary>
  protected float elapsedLifeTime = 6f; 
  /// <summary>
  /// Frozen while the stage run state is BOSS_WAITING or HIDDEN_WATING. Otherwise it subtracts only
  /// while still positive, so it can stop just below zero, e.g. 0.01 minus a 0.016 frame gives
  /// -0.006 and then stays there.
  /// </summary>
  public void AdvanceLifeTime(float dt_sec) {
    if (BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.BOSS_WAITING ||
        BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.HIDDEN_WATING) {
      return;
    }
    if (elapsedLifeTime > 0) {
      elapsedLifeTime -= dt_sec;
    }
  }
  public float lifetime()
  {
    return elapsedLifeTime;
  }

  #endregion

  #region Block type, subtype

  ActionBlockType currentBlocktype;
  /// <summary>
  /// The setter does the visual work, so assigning the current value again re-applies the icon and
  /// type state; UpdateGrayState uses this.
  /// </summary>
  public ActionBlockType CurrentBlockType {
    get { return currentBlocktype; }
    protected set {
      currentBlocktype = value;
      switch (currentBlocktype) {
        // SubtypeIndex is used directly as the index into the hero array. The gray material is
        // built once, sharing the icon's texture with _Grey set to 1. UpdateGrayState(false) is
        // called so it does not re-enter this setter.
        case ActionBlockType.HERO_SKILL:
          unitNumber = SubtypeIndex;
          SprIcon.SetSprite(BattleContext.Shared.GetHeroes()[unitNumber].ActionManager.GetAnyAdvancedSkill().definition.ActionBlockImage);
          if (grayMaterial == null) {
            grayMaterial = new Material(Shader.Find("LoadComplete/BlendVertexColor_Darken"));

            grayMaterial.mainTexture = SprIcon.renderer.material.mainTexture;
            grayMaterial.SetFloat("_Grey", 1f);
          }
          if (NormalMaterial == null) {
            NormalMaterial = SprIcon.renderer.sharedMaterial;
          }
          UpdateGrayState(false);
          break;
        // The hero comes from GetUnitSubtypeNum and passiveNumber is the index parity (e.g. 5
        // gives 1), while the icon is always taken from passives[0]. The lv4 animation is
        // restarted from the beginning.
        case ActionBlockType.PASSIVE:
          unitNumber = ActionBlockManager.Shared.GetUnitSubtypeNum(SubtypeIndex);
			    passiveNumber = SubtypeIndex % 2;
			    BattleUnit[] units = BattleContext.Shared.GetHeroes();
				  SprIcon.SetSprite(units[unitNumber].SpManager.passives[0].passiveDef.Icon);
          UpdateGrayState(false);
          effectAnimation.Stop();
          effectAnimation.Play("Anim_ActionBlock_lv4");
			    break;
        // A guardian has no hero or passive, so both are -1; lineglow stays on until ResetPoolItem
        // turns it off.
        case ActionBlockType.GUARDIAN:
			    unitNumber = -1;
			    passiveNumber = -1;
          SprIcon.SetSprite(BattleSettingData.Shared.guardianSetting.rp_blockImg);
          lineglow.SetActive(true);
          break;
      }      
    }
  }
  /// <summary>
  /// Indexes 0, 1 and 2 map to fixed colours given as 0-255 RGBA; any other index yields white.
  /// </summary>
  public static Color GetLinkSubtypeColor (int index) {
    Color result = Color.white;
    switch (index) {
    case 2:
        result = KyUtil.FromRGBA255(255, 177, 58, 255);
      break;
    case 1:
        result = KyUtil.FromRGBA255(143, 207, 65, 255);
			break;
    case 0:
      result = KyUtil.FromRGBA255(29f, 194f, 255f, 255f);
			break;
    }
    return result;
  }
  /// <summary>
  /// The returned name is inserted into the effect prefab paths in ActionBlockEffect; any index
  /// outside 0-2 falls back to the same name as 0.
  /// </summary>
  public static string GetLinkSubtypeString(int index) {
    switch (index) {
      case 0: return "yellow";
      case 1: return "green";
      case 2: return "blue";
      default: return "yellow";
    }
  }
  [System.NonSerialized] public int passiveNumber;
  [System.NonSerialized] public int unitNumber;

  #endregion

  #region Gray

  public static UnityEngine.Material normalMaterial;
  static UnityEngine.Material grayMaterial;

  /// <summary>
  /// The setter destroys the previous material with DestroyImmediate before replacing it, so a
  /// renderer still holding the old material loses it.
  /// </summary>
  public static UnityEngine.Material NormalMaterial {
    get { return normalMaterial; }
    set {
      if (normalMaterial != null) {
        UnityEngine.Object.DestroyImmediate(normalMaterial);
      }
      normalMaterial = value;
    }
  }
  public static UnityEngine.Material GrayMaterial {
    get { return grayMaterial; }
    set {
      if (grayMaterial != null) {
        UnityEngine.Object.DestroyImmediate(grayMaterial);
      }
      grayMaterial = value;
    }
  }

  bool isGray;
  /// <summary>
  /// Setting this applies the gray or normal material at once, with the type reset.
  /// </summary>
  public bool IsGray {
    get { return isGray; }
    set {
      isGray = value;
      UpdateGrayState();
    }
  }

  #endregion

  /// <summary>
  /// SubtypeIndex must be assigned before CurrentBlockType, because the type setter reads it. The
  /// outline and bridge sprites are then picked by unitNumber, and a unitNumber outside 0-2 keeps
  /// the previous sprites.
  /// </summary>
  public void SetBlock(ActionBlockType block_type, int subtype_index) {
    SubtypeIndex = subtype_index;
    CurrentBlockType = block_type;

    // Not use gray effect.
    SprIcon.color = Color.white;

    switch (CurrentBlockType) {
      case ActionBlockType.HERO_SKILL:
        // SetSprite can change the tint, so the bridge colour is saved here and restored after the
        // swap.
        Color beforecolor_skill = SprGroupBridge.color;
        switch (unitNumber) {
          case 0:
            SprOutline.SetSprite("ui_skill_icon_edge_yellow");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_yellow");
            break;
          case 1:
            SprOutline.SetSprite("ui_skill_icon_edge_green");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_green");
            break;
          case 2:
            SprOutline.SetSprite("ui_skill_icon_edge_blue");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_blue");
            break;
        }
        SprGroupBridge.color = beforecolor_skill;
      break;
      case ActionBlockType.PASSIVE:
        Color beforeColor = SprGroupBridge.color;
        switch (unitNumber) {
		      case 0:
            SprOutline.SetSprite("ui_skill_icon_special_yellow");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_yellow");
            break;
          case 1:
            SprOutline.SetSprite("ui_skill_icon_special_green");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_green");
            break;
          case 2:
            SprOutline.SetSprite("ui_skill_icon_special_blue");
            SprGroupBridge.SetSprite("ui_skill_icon_bridge_blue");
            break;
	    }
		SprGroupBridge.color = beforeColor;
      break;
      case ActionBlockType.GUARDIAN:
        SprOutline.SetSprite("ui_skill_icon_edge_red");
        // No pasive support for Guardian.
        SprGroupBridge.SetSprite("ui_skill_icon_bridge_yellow");
      break;
    }
  }

  /// <summary>
  /// The normal material is captured lazily from whatever the icon renderer currently holds. With
  /// use_reset, CurrentBlockType is assigned again to re-run its setter, which calls back here with
  /// false; that stops the recursion.
  /// </summary>
  protected void UpdateGrayState(bool use_reset = true) {
    if (IsGray) {
      SprIcon.renderer.sharedMaterial = GrayMaterial;
    } else {
      if (NormalMaterial == null) {
        NormalMaterial = SprIcon.renderer.sharedMaterial;
      }
      SprIcon.renderer.sharedMaterial = NormalMaterial;
      if (use_reset) { CurrentBlockType = CurrentBlockType; } // Reset gray material, icon and color.
    }
  }

  #region Chain

  protected ActionBlockChainState currentChainState = ActionBlockChainState.ISOLATED;
  public ActionBlockChainState CurrentChainState {
    get { return currentChainState; }
    set {
      currentChainState = value;

      // ISOLATED hides the bridge and both effects; GROUPED only makes sure the icon is visible.
      switch (CurrentChainState) {
        case ActionBlockChainState.ISOLATED:
          GroupBridgeVisible = false;
          SprIcon.renderer.enabled = true;
          fx2.SetActive(false);
          fx3.SetActive(false);
          break;
        case ActionBlockChainState.GROUPED:
          SprIcon.renderer.enabled = true;
          break;
      }
    }
  }

  bool isDiscarded = false;
  public UnityEngine.Animation effectAnimation;
  public GameObject fx2;
  public GameObject fx3;
  public GameObject circle;
  public GameObject lineglow;
  UnityEngine.Transform trFx2;
  UnityEngine.Transform trFx3;

  /// <summary>
  /// Size of the last run for which level effects were played. A repeated call with the same size
  /// then does not restart the animations. ShowGroupImage compares against the field of the block
  /// it is called on, and ResetPoolItem sets it to 0.
  /// </summary>
  int groupNum = 1;

  /// <summary>
  /// When shown, the bridge is placed on the side given by ActionBlockMovingDirectionRight. The
  /// collider is shifted 13 units toward that side and widened to 128 by 102 to cover the bridge.
  /// Hiding leaves the collider as it is. The event fires only when visibility actually changes.
  /// </summary>
  public bool GroupBridgeVisible {
    get { return RendererGroupBridge.enabled; }
    set {
      bool wasVisible = GroupBridgeVisible;
      RendererGroupBridge.enabled = value;
      if (GroupBridgeVisible) {
        if (!BattleSettingData.Shared.ActionBlockMovingDirectionRight) {
          this.TrGroupBridge.SetLocalX(45f + this.SprGroupBridge.dimensions.x);
          col.center = new Vector3(13f, 0f, 0f);
        } else {
          this.TrGroupBridge.SetLocalX(-45f);
          col.center = new Vector3(-13f, 0f, 0f);
        }
        col.size = new Vector3(128f, 102f, 2f);
      }
      if (wasVisible != GroupBridgeVisible && OnChangedGroupBridgeVisible != null) {
        OnChangedGroupBridgeVisible(this);
      }
    }
  }
  /// <summary>
  /// For two or more blocks, every block except the last shows a bridge; the last is found by
  /// comparing references with group.Last(). A run of two plays lv2 and shows fx2 on the first
  /// block. A run of three plays lv3 and shows only fx3 on the first block. Longer runs only get
  /// bridges. For zero or one block, only this block's bridge renderer is switched off, without
  /// raising the event.
  /// </summary>
  public void ShowGroupImage( List<ActionBlock> group )
  {
    if( 1 < group.Count )
    {
      foreach( ActionBlock block in group )
      {
        if( block == group.Last() )
        {
          block.GroupBridgeVisible = false;
        }
        else
        {
          block.GroupBridgeVisible = true;
        }
      }

      if( 2 == group.Count )
      {
        if (group.Count != groupNum) {
          groupNum = group.Count;

          foreach (ActionBlock block in group) {
            block.effectAnimation.Stop();
            block.effectAnimation.Play("Anim_ActionBlock_lv2", UnityEngine.PlayMode.StopAll);
          }

          if (BattleSettingData.Shared.ActionBlockMovingDirectionRight) {
            group[0].TrFx2.SetLocalX( 0f );
          }
          group[0].fx2.SetActive(true);
        }
      } 
      else if( 3 == group.Count )
      {
        if (group.Count != groupNum) {
          groupNum = group.Count;
          foreach (ActionBlock block in group) {
            block.effectAnimation.Stop();
            block.effectAnimation.Play("Anim_ActionBlock_lv3", UnityEngine.PlayMode.StopAll);
          }

          group[0].fx2.SetActive(false);
          if (BattleSettingData.Shared.ActionBlockMovingDirectionRight) {
            group[0].TrFx3.SetLocalX( -114f );
          }
          group[0].fx3.SetActive(true);

          group[1].fx2.SetActive(false);
          group[1].fx3.SetActive(false);
          group[2].fx2.SetActive(false);
          group[2].fx3.SetActive(false);
          
        }
      }
    }
    else
    {
      RendererGroupBridge.enabled = false;
    }
  }

  #endregion

  #region Control

  /// <summary>
  /// Children are found by their names, so renaming them in the prefab breaks every lookup here.
  /// </summary>
  void Awake() {
    this.sprIcon = this.gameObject.GetChild1Depth("sprBlock").GetComponent<tk2dSprite>();
    var go = this.gameObject.GetChild1Depth("sprGroupbridge");
    sprGroupBridge = go.GetComponent<tk2dSlicedSprite>();
    var outline = this.gameObject.GetChild1Depth("sprOutline");
    sprOutline = outline.GetComponent<tk2dSprite>();
  }

  void Start() {
  }

  /// <summary>
  /// Only these two events are cleared here; OnSpChanged and OnTouched keep their subscribers.
  /// </summary>
  protected override void ClearEvent() {
    OnChangedGroupBridgeVisible = null;
    OnMoveFinished = null;
    base.ClearEvent();
  }

  #endregion

  #region Move

  public enum MoveState {
    UNKNOWN,
    STOPPED,
    MOVING,
  }

  /// <summary>
  /// The move is advanced before the life time.
  /// </summary>
  public void AdvanceTime(float dt_sec) {
    AdvanceMove(dt_sec);
    AdvanceLifeTime(dt_sec);
  }

  MoveState currentMoveState = MoveState.STOPPED;
  /// <summary>
  /// Acts only on a real change. STOPPED raises OnSpChanged. MOVING writes the chain field
  /// directly, which skips the CurrentChainState setter and so leaves the bridge and effects as
  /// they are.
  /// </summary>
  public MoveState CurrentMoveState {
    get { return currentMoveState; }
    set {
      var prev_state = CurrentMoveState;
      currentMoveState = value;
      if (prev_state != CurrentMoveState)
      {
        switch (CurrentMoveState)
        {
          case MoveState.STOPPED: 
              if (OnSpChanged != null) { OnSpChanged(); }; // Sp changed only on STOPPED.
            break;
          case MoveState.MOVING: 
            currentChainState = ActionBlockChainState.ISOLATED; // Init chain flag on MOVING.
            break;
        }
      }
    }
  }

  Vector2 posDest;
  /// <summary>
  /// If the destination equals the current position, the state does not change and OnMoveFinished
  /// is not raised.
  /// </summary>
  public void MoveTo(Vector2 dest) {
    posDest = dest;
    if (posDest != Position) {
      CurrentMoveState = MoveState.MOVING;
    }
  }

  /// <summary>
  /// The step is per call and not scaled by dt_sec. For example, from 300 away the distance falls
  /// to 200, 133.3, 88.9 and 59.3, then to 39.5; since that is under 50, the block snaps to the
  /// destination and stops.
  /// </summary>
  protected void AdvanceMove(float dt_sec)
  {
    if (CurrentMoveState == MoveState.STOPPED) { return; }

    float dist = (posDest - Position).magnitude;

    if( dist < 50 )
    {
      Position = posDest;
      CurrentMoveState = MoveState.STOPPED;

      if (OnMoveFinished != null) { OnMoveFinished(this); }
    }
    else
    {
      Vector2 dir = (posDest - Position).normalized;
      float distForThisFrame = Mathf.Max(4f, dist / 3); // makes the block will move at least 4px per frame and when the block is closed to the dest, it still has a little glide.
      distForThisFrame = Mathf.Min(distForThisFrame, dist);
      Position += dir * distForThisFrame;
    }
  }

  #endregion

  #region Pool

  public static SimplePool<ActionBlock> pool;

  /// <summary>
  /// Chain and move states go through their setters, so the bridge and effects are hidden. Moving
  /// from STOPPED to UNKNOWN raises no event. isGray is written to the field directly, so no
  /// material is applied here.
  /// </summary>
  public void ResetPoolItem()
  {
    isDiscarded = false;
    isGray = false;
    transform.localPosition = UnityEngine.Vector3.zero;
    CurrentChainState = ActionBlockChainState.ISOLATED;
    CurrentMoveState = ActionBlock.MoveState.UNKNOWN;
    groupNum = 0;
    circle.SetActive(false);
    lineglow.SetActive(false);
  }

  /// <summary>
  /// The isDiscarded flag makes repeated calls do nothing until ResetPoolItem clears it.
  /// </summary>
  public void DiscardPoolItem() {
    if (isDiscarded) {
      return;
    }

    isDiscarded = true;

    ClearEvent();

    InactiveButton();
  }

  /// <summary>
  /// Needs the static pool to have been assigned beforehand.
  /// </summary>
  public void Release() {
    pool.Release(this);
  }

  /// <summary>
  /// Returns null if reading gameObject throws, such as right after a scene change.
  /// </summary>
  public UnityEngine.GameObject PoolItemGameObject {
    get {
      try {
        return this.gameObject;
      }
      catch { // Forced destroyed(Right after scene change).
        return null;
      }
    }
  }

  #endregion

  void OnDestroy() { Dispose(); }

  [SerializeField]
  UnityEngine.BoxCollider col;

  public override void Dispose() { base.Dispose(); }

	protected override void HandleClick() {
  }

  /// <summary>
  /// Raises OnTouched with the block that was passed in, which may be a different block from this
  /// one.
  /// </summary>
  public void RunOnTouched(ActionBlock ab) {
    if (OnTouched != null) {
      OnTouched(ab);
    }
  }

  public UnityEngine.Transform TrFx2 {
    get {
      if( trFx2 == null ) {
        trFx2 = fx2.transform;
      }
      return trFx2;
    }
  }

  public UnityEngine.Transform TrFx3 {
    get {
      if( trFx3 == null ) {
        trFx3 = fx3.transform;
      }
      return trFx3;
    }
  }
}
