/*
 * Drives the result screen shown after a soul-region battle. It stays hidden until the shared
 * battle controller enters the RESULT state. Then it attaches itself to the main camera, fills the
 * three party unit panels and runs Co_ResultEffect. That coroutine shows a placeholder reward
 * icon, types out the region name, waits for the experience animation, and then plays a success or
 * fail effect whose finish callback fills in the real reward amount, stars or box name. The
 * sub-coroutines hand control back through the shared effectState field, which the main coroutine
 * polls once per frame. BtnSetting chooses which buttons appear, UnlockBtn hides their "Lock"
 * children depending on pending cutscenes, and every button handler ends by switching to the lobby
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulResultUIManager : MonoBehaviour
{

  public tk2dTextMesh txtTitle;
  public tk2dTextMesh txtStageName;
  public tk2dTextMesh txtStageState;
  public tk2dTextMesh txtEarnGold;
  public tk2dTextMesh txtEarnGoldValue;
  public tk2dTextMesh txtGetReward;
  /// <summary>
  /// On failure, Co_TopInfo assigns failStyleData to this helper before it writes the fail text.
  /// </summary>
  public tk2dTextBoxHelper stageStateTxtHelper;
  public tk2dTextBoxStyleData failStyleData;

  /// <summary>
  /// SetStageName moves these two arrows each time the name changes, so they stay mirrored around
  /// the text's centre.
  /// </summary>
  public Transform leftArrow;
  public Transform rightArrow;
  public GameObject btnNextStage;
  public GameObject btnRestart;
  public GameObject btnLobby;
  public Transform goldPos;
  /// <summary>
  /// Backing field for IsSkip. Reading through the property also clears it.
  /// </summary>
  public bool isSkip;


  /// <summary>
  /// While the state is Skip, BGClickEvent calls SkipEffect. While it is WaitButtenEvent,
  /// BGClickEvent ignores the click. Init resets it to Skip on every result.
  /// </summary>
  public enum BGClickEventState
  {
    Skip,
    WaitButtenEvent
  }

  private BGClickEventState clickEventState;

  /// <summary>
  /// Co_ResultEffect sets one of these phases, starts the matching sub-coroutine and spins until
  /// that coroutine writes Wait back into effectState.
  /// </summary>
  private enum ResultEffectState
  {
    TopInfo,
    UnitExpIncrease,
    OpenChest,
    Wait
  }

  private ResultEffectState effectState;
  /// <summary>
  /// Start pairs index i with PlayerInfo party slot i. Co_UnitGainExpEffect reads indexes 0 to 2
  /// directly, so three entries are expected.
  /// </summary>
  public ResultUnitInfo[] resultUnits = new ResultUnitInfo[3];

  [SerializeField]
  private DungeonResult_SeccessFailObj _seccedEffect;
  [SerializeField]
  private DungeonResult_SeccessFailObj _failEffect;

  [SerializeField]
  private tk2dSprite _rewardImage;
  [SerializeField]
  private tk2dTextMesh _rewardNum;
  [SerializeField]
  private tk2dTextMesh _rewardNum2;
  [SerializeField]
  private GameObject _goRewardArrow;
  [SerializeField]
  private GameObject _goRewardArrow2;
  [SerializeField]
  private GameObject _nonReward;
  [SerializeField]
  private StarSetting _star;
  [SerializeField]
  private GameObject _goRewardBonus;
  /// <summary>
  /// Start sets this from BattleResultReadyScene.isFailed before Init runs. BtnSetting, both reward
  /// methods, UnlockBtn and the lobby handler all branch on it.
  /// </summary>
  bool isSucceed;

  /// <summary>
  /// Reused when a hero reward is shown again. If it is null, a new VillageUnit is created under
  /// _unitParent.
  /// </summary>
  [SerializeField]
  VillageUnit _unit;
  [SerializeField]
  Transform _unitParent;

  /// <summary>
  /// The getter consumes the flag: after it is set true, the first read returns true and clears the
  /// field, and a second read returns false.
  /// </summary>
  public bool IsSkip
  {
    get
    {

      var value = isSkip;
      isSkip = false;
      return value;
    }
    set
    {
      isSkip = value;
    }
  }

  protected void Awake()
  {
  }

  protected void Start()
  {
    // The handler stays subscribed on the shared controller. It runs every time the state changes
    // to RESULT, even though this object is inactive at that moment.
    BattleController.Shared.OnChangedState += (con, newstate, oldstate) =>
    {
      if (newstate == BattleController.State.RESULT)
      {

        gameObject.SetActive(true);

        // Parents the screen to the main camera, resets its transform and pushes it forward on
        // local z. For example, a near clip plane of 0.3 adds 5000.3.
        transform.parent = Camera.main.transform;
        transform.Reset();
        transform.AddLocalZ(Camera.main.nearClipPlane + 5000);
        // WaitForSeconds in Co_TopInfo runs on scaled time, so the typing effect would stall if
        // the battle left timeScale at 0.
        Time.timeScale = 1;

        for (int i = 0; i < resultUnits.Length; i++)
        {
          resultUnits[i].Init(PlayerInfo.Shared.party[i]);
        }

        // This must happen before Init, because Init calls BtnSetting, which reads isSucceed to
        // choose the button layout.
        isSucceed = !BattleResultReadyScene.isFailed;
        // Clears any skip flag left over from an earlier result through the setter.
        IsSkip = false;
        Init();
        ResultEffect();

      }
    };

    // Hides the screen right after subscribing, so it only appears when the RESULT state arrives.
    gameObject.SetActive(false);
  }

  void OnDestroy()
  {
    // Disposes every unit panel when this object is destroyed. The panels were filled in the
    // RESULT handler.
    foreach (var unit in resultUnits)
    {
      unit.Dispose();
    }
  }

  /// <summary>
  /// Resets the screen to its empty state before each result animation: localized title and reward
  /// captions, blank name and state text, blank reward numbers, zero centred stars and a hidden
  /// bonus banner. It then lays out the buttons.
  /// </summary>
  public void Init()
  {
    clickEventState = BGClickEventState.Skip;

    txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_NAME");
    txtGetReward.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETREWARD");
    // Co_TopInfo builds the name by appending to the current text, so it has to start empty.
    txtStageName.text = string.Empty;
    txtStageState.text = string.Empty;

    _rewardNum.text = string.Empty;
    _rewardNum2.text = string.Empty;
    // Weapon, hero and bread previews leave the star widget visible, so they show zero stars until
    // SetResultReward sets the grade.
    _star.SetStar(0, StarSetting.Anchor.Center);
    _goRewardBonus.SetActive(false);
    BtnSetting();
  }

  /// <summary>
  /// Sets the name, then measures its estimated mesh bounds to place the arrows. The left arrow
  /// goes to -(extents.x + center.x) - 15 and the right arrow to the negated value. For example,
  /// center 0 and extents 40 give -55 and 55.
  /// </summary>
  public void SetStageName(string name)
  {
    txtStageName.text = name;
    var bound = txtStageName.GetEstimatedMeshBoundsForString(txtStageName.text);
    leftArrow.SetLocalX(-(bound.extents.x + bound.center.x) - 15f);
    rightArrow.SetLocalX(-(leftArrow.localPosition.x));
  }

  public void SetEarnGold(int n)
  {
  }

  /// <summary>
  /// Entry point for the result sequence. The RESULT handler calls it right after Init.
  /// </summary>
  public void ResultEffect()
  {
    StartCoroutine(Co_ResultEffect());
  }

  /// <summary>
  /// Shows only the icon of the expected reward before the reveal. On success the type comes from
  /// SoulResultData. On failure it comes from the stage's first-clear reward type. Currency-like
  /// types hide the star widget, while Weapon, Hero and Bread keep it visible.
  /// </summary>
  void SetDefaultReward()
  {
    if (isSucceed)
    {
      var data = SoulResultData.Get();
      switch (data.RewardType())
      {
        case DungeonResultData.EREWARD_TYPE.Jewel:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_gold_e_02");

          }
          break;
        case DungeonResultData.EREWARD_TYPE.Gold:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_gold_e_02");
          }
          break;

        case DungeonResultData.EREWARD_TYPE.Weapon:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_02");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Hero:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_01");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Bread:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_03");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Honor:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_common_fame_02");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Powder:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_01");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Piece:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_02");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Crystal:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_03");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Iron:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_iron_b_02");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.RandomBox:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_randombox_sr_shadow");
          }
          break;
     

        // Any other reward type shows the "no reward" object in place of the icon and stars.
        default:
          _star.gameObject.SetActive(false);
          _rewardImage.gameObject.SetActive(false);
          _nonReward.SetActive(true);
          break;
      }
    }
    else
    {
      // The stage is looked up by SoulSelectUI.stageID. Reward types not listed below leave the
      // preview unchanged.
      var stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(SoulSelectUI.stageID);
      switch (stage.FirstClearRewardType)
      {
        case EREWARD_TYPE.GOLD:
        case EREWARD_TYPE.JEWEL:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_gold_e_02");
          }
          break;
        case EREWARD_TYPE.HERO:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_01");
          }
          break;
        case EREWARD_TYPE.WEAPON:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_02");
          }
          break;
        case EREWARD_TYPE.BREAD:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_stage02_icon_03");
          }
          break;
        case EREWARD_TYPE.HONOR:
          {
            _nonReward.SetActive(false);
            _rewardImage.SetSprite("ui_item_common_fame_02");
          }
          break;
        case EREWARD_TYPE.POWDER:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_01");
          }
          break;
        case EREWARD_TYPE.PIECE:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_02");
          }
          break;
        case EREWARD_TYPE.CRYSTAL:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_crystal_b_03");
          }
          break;
        case EREWARD_TYPE.IRON:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_icon_iron_b_02");
          }
          break;

        case EREWARD_TYPE.RANDOMBOX:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardImage.SetSprite("ui_item_randombox_sr_shadow");
          }
          break;
        case EREWARD_TYPE.NONE:
          _star.gameObject.SetActive(false);
          _rewardImage.gameObject.SetActive(false);
          _nonReward.SetActive(true);
          break;
      }
    }
  }

  /// <summary>
  /// Fills in the final reward after the reveal effect. On success, currency types write the amount
  /// and swap to a second sprite. Bread, Weapon and Hero set the star count from the item's grade.
  /// RandomBox picks a box name and sprite. On failure it shows the stage's configured reward value
  /// instead.
  /// </summary>
  void SetResultReward()
  {
    if (isSucceed)
    {
      var data = SoulResultData.Get();
      switch (data.RewardType())
      {
        case DungeonResultData.EREWARD_TYPE.Jewel:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Jewel.ToString();
            _rewardImage.SetSprite("ui_item_jewel_e");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Gold:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Gold.ToString();
            _rewardImage.SetSprite("ui_item_gold_e");
          }

          break;


        case DungeonResultData.EREWARD_TYPE.Honor:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Honor.ToString();
            _rewardImage.SetSprite("ui_item_common_fame_01");
          }
          break;

        case DungeonResultData.EREWARD_TYPE.Bread:
          {
            _nonReward.SetActive(false);
            // Linear search of owned breads for a keyname equal to the first BreadGrade entry. It
            // stops at the first match. With no match the stars stay at Init's zero.
            foreach (var breadDef in PlayerInfo.Shared.ownBreads)
            {
              if (breadDef.keyname == data.BreadGrade[0])
              {
                _star.SetStar(breadDef.breadDefinition.grade, StarSetting.Anchor.Center);
                break;
              }
            }
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Weapon:
          {
            _nonReward.SetActive(false);
            // The first WeaponGrade entry is used as the definition key, and the star count comes
            // from that weapon's grade.
            OwnedWeaponDefinition ownWpnDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(data.WeaponGrade[0]);
            _star.SetStar(ownWpnDef.weaponDefinition.grade, StarSetting.Anchor.Center);
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Hero:
          {
            _nonReward.SetActive(false);
            BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(data.HeroGrade[0]);
            _star.SetStar(unitDef.character.grade, StarSetting.Anchor.Center);
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Powder:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Powder.ToString();
            _rewardImage.SetSprite("ui_icon_crystal_b_01");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Piece:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Piece.ToString();
            _rewardImage.SetSprite("ui_icon_crystal_b_02");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Crystal:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Crystal.ToString();
            _rewardImage.SetSprite("ui_icon_crystal_b_03");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.Iron:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            _rewardNum.text = data.Iron.ToString();
            _rewardImage.SetSprite("ui_icon_iron_b");
          }
          break;
        case DungeonResultData.EREWARD_TYPE.RandomBox:
          {
            _nonReward.SetActive(false);
            _star.gameObject.SetActive(false);
            var stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(SoulSelectUI.stageID);
            // The chapter's subscenario list is indexed by Priority - 1, so priorities start at 1.
            // Priority 1 reads index 0.
            var playableSubscenario = PlayableSubscenario.GetValue(stage.ChapterID)[stage.Priority - 1];

            // REOPEN stages use the repeat-clear key. Any other status uses the first-clear key.
            var soltarKey = (playableSubscenario.Status == PlayableSubscenario.StageStatus.REOPEN) ? stage.ClearRewardValueKey : stage.FirstClearRewardValueKey;

            // Keys other than these two leave the box name and sprite unchanged.
            switch (soltarKey)
            {
              case "RANDOMBOX_SOLTAR_9":
                _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_9_BOX_NAME");
                _rewardImage.SetSprite("ui_item_common_weapon_03");
                break;
              case "RANDOMBOX_SOLTAR_9_PLUS":
                _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_10_BOX_NAME");
                _rewardImage.SetSprite("ui_item_common_weapon_05");
                break;
            }
            // Both reward arrows are hidden for boxes, which show a name instead of an amount.
            _goRewardArrow.SetActive(false);
            _goRewardArrow2.SetActive(false);
          }
          break;

        default:
          _star.gameObject.SetActive(false);
          _rewardImage.gameObject.SetActive(false);
          _nonReward.SetActive(true);
          break;
      }
    }
    else
    {
      // On failure this shows what clearing would have given. A stage whose status is OPEN shows
      // the first-clear reward fields. Any other status shows the regular clear reward fields.
      var stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(SoulSelectUI.stageID);
      if (PlayableSubscenario.GetValue(stage.ChapterID)[stage.Priority - 1].Status == PlayableSubscenario.StageStatus.OPEN)
      {

        switch (stage.FirstClearRewardType)
        {
          case EREWARD_TYPE.GOLD:
          case EREWARD_TYPE.JEWEL:
          case EREWARD_TYPE.HONOR:
          case EREWARD_TYPE.POWDER:
          case EREWARD_TYPE.PIECE:
          case EREWARD_TYPE.CRYSTAL:
          case EREWARD_TYPE.IRON:
            {
              _nonReward.SetActive(false);
              _star.gameObject.SetActive(false);
              // For currency-like types the configured reward value is shown as a plain amount.
              _rewardNum.text = stage.FirstClearRewardValue.ToString();
            }
            break;
          case EREWARD_TYPE.HERO:
          case EREWARD_TYPE.WEAPON:
            {
              _nonReward.SetActive(false);
              // For hero and weapon rewards the configured value is used as the star count. A
              // value of 3 draws three centred stars.
              _star.SetStar(stage.FirstClearRewardValue, StarSetting.Anchor.Center);
            }
            break;

          case EREWARD_TYPE.NONE:
            _star.gameObject.SetActive(false);
            _rewardImage.gameObject.SetActive(false);
            _nonReward.SetActive(true);

            break;
          case EREWARD_TYPE.RANDOMBOX:
            {
              _star.gameObject.SetActive(false);
              _nonReward.SetActive(false);
              // Only the two known keys set a box name. Any other key leaves _rewardNum2 blank, as
              // Init left it.
              var key = stage.FirstClearRewardValueKey;
              switch (key)
              {
                case "RANDOMBOX_SOLTAR_9":
                  _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_9_BOX_NAME");
                  break;
                case "RANDOMBOX_SOLTAR_9_PLUS":
                  _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_10_BOX_NAME");
                  break;
              }
              _goRewardArrow.SetActive(false);
              _goRewardArrow2.SetActive(false);
            }
            break;

        }
      }
      else
      {
        // Same mapping as the branch above, but it reads the regular clear reward type, value and
        // key.
        switch (stage.ClearRewardType)
        {
          case EREWARD_TYPE.GOLD:
          case EREWARD_TYPE.JEWEL:
          case EREWARD_TYPE.HONOR:
          case EREWARD_TYPE.POWDER:
          case EREWARD_TYPE.PIECE:
          case EREWARD_TYPE.CRYSTAL:
          case EREWARD_TYPE.IRON:
            {
              _nonReward.SetActive(false);
              _star.gameObject.SetActive(false);
              _rewardNum.text = stage.ClearRewardValue.ToString();
            }
            break;
          case EREWARD_TYPE.HERO:
          case EREWARD_TYPE.WEAPON:
            {
              _nonReward.SetActive(false);
              _star.SetStar(stage.ClearRewardValue, StarSetting.Anchor.Center);
            }
            break;

          case EREWARD_TYPE.NONE:
            _star.gameObject.SetActive(false);
            _rewardImage.gameObject.SetActive(false);
            _nonReward.SetActive(true);
            break;
          case EREWARD_TYPE.RANDOMBOX:
            {
              _star.gameObject.SetActive(false);
              _nonReward.SetActive(false);
              var key = stage.ClearRewardValueKey;
              switch (key)
              {
                case "RANDOMBOX_SOLTAR_9":
                  _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_9_BOX_NAME");
                  break;
                case "RANDOMBOX_SOLTAR_9_PLUS":
                  _rewardNum2.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_10_BOX_NAME");
                  break;
              }
              _goRewardArrow.SetActive(false);
              _goRewardArrow2.SetActive(false);
            }
            break;

        }
      }
    }
  }

  /// <summary>
  /// Runs the result phases in order. Each phase waits until its sub-coroutine sets effectState to
  /// Wait, and the reward reveal only starts after the experience animation ends.
  /// </summary>
  IEnumerator Co_ResultEffect()
  {
    SetDefaultReward();

    // The escort bonus banner, hidden by Init, is shown only when the battle context reports a
    // successful escort.
    if (BattleContext.Shared.IsSuccessEscort)
      _goRewardBonus.SetActive(true);


    effectState = ResultEffectState.TopInfo;
    // Started by name, so renaming Co_TopInfo would stop this call from finding it without any
    // compile error.
    StartCoroutine("Co_TopInfo");

    // Polls once per frame. Co_TopInfo ends this loop by writing Wait.
    while (effectState == ResultEffectState.TopInfo)
    {
      yield return null;
    }
    
    //유닛 경험치 획득.
    effectState = ResultEffectState.UnitExpIncrease;
    // Also started by name, so it has the same renaming constraint as Co_TopInfo.
    StartCoroutine("Co_UnitGainExpEffect");

    while (effectState == ResultEffectState.UnitExpIncrease)
    {
      yield return null;
    }

    effectState = ResultEffectState.Wait;



    // Success reveal. Hero builds or reuses a VillageUnit model, while Weapon and Bread
    // instantiate a box prefab with the item texture. Each of them hides the flat reward image and
    // plays the first explosion effect at its transform.
    if (isSucceed)
    {
      var data = SoulResultData.Get();
      switch (data.RewardType())
      {
        case DungeonResultData.EREWARD_TYPE.Hero:
          {
            var unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(data.HeroGrade[0]);

            // A unit from an earlier result is reused by swapping its character definition, so a
            // second model is not stacked.
            if (_unit == null)
              _unit = VillageUnit.New(unitDef.character, null, _unitParent, Vector3.zero);
            else
              _unit.CharDefinition = unitDef.character;

            _rewardImage.gameObject.SetActive(false);


            VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"),
             1f, Vector2.zero, _rewardImage.transform);

          }
          break;
        case DungeonResultData.EREWARD_TYPE.Weapon:
          {
            // The box prefab is loaded from Resources, parented to _unitParent, zeroed, then
            // offset 30 up and 1.5 left.
            var rewardWeaponBox = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward")) as GameObject;
            rewardWeaponBox.transform.parent = _unitParent;
            rewardWeaponBox.transform.localPosition = Vector3.zero;
            rewardWeaponBox.transform.AddLocalY(30);
            rewardWeaponBox.transform.AddLocalX(-1.5f);

            var ownWpnDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(data.WeaponGrade[0]);
            var sprite = rewardWeaponBox.GetComponent<tk2dSpriteFromTexture>();

            // The texture is found under Texture/Weapon by the weapon's icon resource name and
            // centred on the sprite.
            sprite.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1.0f), Resources.Load(string.Format("Texture/Weapon/{0}", ownWpnDef.weaponDefinition.IconResourceName)) as Texture, tk2dBaseSprite.Anchor.MiddleCenter);

            // Rebuilds the sprite straight away so the new texture shows in this frame.
            sprite.ForceBuild();

            _rewardImage.gameObject.SetActive(false);

            VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"),
             1f, Vector2.zero, _rewardImage.transform);

          }
          break;
        case DungeonResultData.EREWARD_TYPE.Bread:
          {
            // Same owned-bread search as in SetResultReward. With no match, no box is created and
            // the reward image stays visible.
            foreach (var breadDef in PlayerInfo.Shared.ownBreads)
            {
              if (breadDef.keyname == data.BreadGrade[0])
              {
                var rewardWeaponBox = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward")) as GameObject;
                rewardWeaponBox.transform.parent = _unitParent;
                rewardWeaponBox.transform.localPosition = Vector3.zero;
                rewardWeaponBox.transform.AddLocalY(30);
                rewardWeaponBox.transform.AddLocalX(-1.5f);

                var sprite = rewardWeaponBox.GetComponent<tk2dSpriteFromTexture>();

                sprite.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1.0f),
                  Resources.Load(string.Format("Texture/Bread/{0}", breadDef.breadDefinition.textureName)) as Texture, tk2dBaseSprite.Anchor.MiddleCenter);

                sprite.ForceBuild();

                _rewardImage.gameObject.SetActive(false);

                VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_1"),
                 1f, Vector2.zero, _rewardImage.transform);

                break;
              }
            }

          }
          break;

      }

      // For any real reward, the success effect is switched on and its finish callback fills in
      // the final reward. It then plays the second explosion and, for hero, weapon and bread
      // rewards, opens a confirm popup for the first granted item.
      if (data.RewardType() != DungeonResultData.EREWARD_TYPE.None)
      {
        _seccedEffect.gameObject.SetActive(true);
        _seccedEffect.IsOn = true;
        _seccedEffect.OnFinishBoom = () =>
        {
          SetResultReward();
          VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2"),
           1f, Vector2.zero, _rewardImage.transform);
          switch (data.RewardType())
          {
            case DungeonResultData.EREWARD_TYPE.Hero:
              {
                var popUI = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI, true).GetComponent<DungeonResultConfirmUI>();
                popUI.SetPopup(data.HeroGrade[0], DungeonResultData.EREWARD_TYPE.Hero);

                var obtainedChar = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(data.HeroGrade[0]);
              }
              break;
            case DungeonResultData.EREWARD_TYPE.Weapon:
              {
                var popUI = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI, true).GetComponent<DungeonResultConfirmUI>();
                popUI.SetPopup(data.WeaponGrade[0], DungeonResultData.EREWARD_TYPE.Weapon);

                var ownWpnDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(data.WeaponGrade[0]);
              }
              break;
            case DungeonResultData.EREWARD_TYPE.Bread:
              {
                var popUI = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI, true).GetComponent<DungeonResultConfirmUI>();
                popUI.SetPopup(data.BreadGrade[0], DungeonResultData.EREWARD_TYPE.Bread);
              }
              break;
          }
        };
      }
      else
      {
        // With no reward there is no effect to wait for, so the final reward and second explosion
        // are applied at once.
        SetResultReward();
        VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2"),
         1f, Vector2.zero, _rewardImage.transform);
      }
    }
    else
    {
      // On failure the fail effect plays, and its finish callback fills in the reward the stage
      // would have given.
      _failEffect.gameObject.SetActive(true);
      _failEffect.IsOn = true;
      _failEffect.OnFinishBoom = () =>
      {
        SetResultReward();
      };
    }

    // Runs straight after the effects are started, without waiting for their finish callbacks.
    // SkipEffect can also call it earlier.
    UnlockBtn();



  }

  /// <summary>
  /// Types the localized region name one character every 0.05 seconds, so ten characters take about
  /// half a second. SetStageName re-centres the arrows after each one. It then writes the clear or
  /// fail text and releases the main coroutine.
  /// </summary>
  IEnumerator Co_TopInfo()
  {
    var regionName = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION");
    foreach (var c in regionName)
    {
      SetStageName(txtStageName.text + c);
      yield return new WaitForSeconds(0.05f);
    }
    // A final call with the whole string makes the text exactly the region name and places the
    // arrows for the full width.
    SetStageName(regionName);

    if (isSucceed)
    {
      txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGECLEAR");
    }
    else
    {
      stageStateTxtHelper.StyleData = failStyleData;
      txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGEFAIL");
    }

    // Releases the polling loop in Co_ResultEffect.
    effectState = ResultEffectState.Wait;


  }

  /// <summary>
  /// Starts every unit's experience animation together. It waits until none of the three reports
  /// useAnimation, then one more frame, before releasing the main coroutine.
  /// </summary>
  IEnumerator Co_UnitGainExpEffect()
  {
    foreach (var unit in resultUnits) unit.StartIncreaseAnim();

    while (resultUnits[0].useAnimation || resultUnits[1].useAnimation || resultUnits[2].useAnimation)
      yield return null;

    yield return null;

    effectState = ResultEffectState.Wait;
  }

  /// <summary>
  /// Skipping only unlocks the buttons. The running coroutines and effects keep playing.
  /// </summary>
  public void SkipEffect()
  {
    UnlockBtn();
  }
  /// <summary>
  /// Unlocks buttons by deactivating their "Lock" children. If a next stage exists and IsDoneOrNone
  /// is false for either lobby timing, only lobby is unlocked, plus restart on failure. Otherwise:
  /// failure unlocks lobby and restart, the last stage unlocks lobby alone while an ending cutscene
  /// is pending and lobby plus restart once it is not, and any other success unlocks all three.
  /// </summary>
  public void UnlockBtn()
  {
    string nextStageId = StageDefinition.GetNextStageID(DataCaches.LastStageId);
    bool isLastStage = StageDefinition.isLastStage(DataCaches.LastStageId);

    // Debug-only trace of the cached last stage, its next stage and whether it is the last.
    if (Config.IsDebug)
      Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}", DataCaches.LastStageId, nextStageId, isLastStage));

    if (!string.IsNullOrEmpty(nextStageId) &&
      (!CutsceneManager.Inst.IsDoneOrNone(nextStageId, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE)
      || !CutsceneManager.Inst.IsDoneOrNone(nextStageId, ECUTSCENE_TIMING.AT_LOBBY)))
    {
      //한개 '컷신' 있는 경우
      var obj = KyExtension.GetChild(btnLobby, "Lock");
      if (obj != null) obj.SetActive(false);

      if (!isSucceed)
      {
        obj = KyExtension.GetChild(btnRestart, "Lock");
        if (obj != null) obj.SetActive(false);
      }
      // Returning here keeps next stage locked while a lobby cutscene for the next stage is
      // pending.
      return;
    }

    if (!isSucceed)
    {
      //실패한 경우
      var obj = KyExtension.GetChild(btnLobby, "Lock");
      if (obj != null) obj.SetActive(false);
      obj = KyExtension.GetChild(btnRestart, "Lock");
      if (obj != null) obj.SetActive(false);
    }
    else if (isLastStage)
    {
      //마지막 스테이지, 컷신 설정.
      if (!CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE)
        || !CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING))
      {
        var obj = KyExtension.GetChild(btnLobby, "Lock");
        if (obj != null) obj.SetActive(false);
      }
      else
      {
        var obj = KyExtension.GetChild(btnLobby, "Lock");
        if (obj != null) obj.SetActive(false);
        obj = KyExtension.GetChild(btnRestart, "Lock");
        if (obj != null) obj.SetActive(false);
      }
    }
    else
    {

      //모두 해제.
      var obj = KyExtension.GetChild(btnLobby, "Lock");
      if (obj != null) obj.SetActive(false);
      obj = KyExtension.GetChild(btnNextStage, "Lock");
      if (obj != null) obj.SetActive(false);
      obj = KyExtension.GetChild(btnRestart, "Lock");
      if (obj != null) obj.SetActive(false);
    }
  }
  /// <summary>
  /// Chooses and places buttons. Failure shows lobby at 97.5 and restart at -97.5. A success that
  /// is not the chapter's last stage shows next stage at -100 and lobby at 149. A success on the
  /// last stage shows a centred lobby button. On success the chapter list must not be empty, since
  /// its last entry is read.
  /// </summary>
  public void BtnSetting()
  {
    var list = StageDefinition.GetStageList(SoulSelectUI.chapterID);

    if (!isSucceed)
    {
      btnNextStage.SetActive(false);
      btnLobby.SetActive(true);
      btnRestart.SetActive(true);
      btnLobby.transform.SetLocalX(97.5f);
      btnRestart.transform.SetLocalX(-97.5f);
    }
    else if (list[list.Count - 1].ID != SoulSelectUI.stageID)
    {
      btnRestart.SetActive(false);
      btnNextStage.SetActive(true);
      btnLobby.SetActive(true);
      btnLobby.transform.SetLocalX(149);
      btnNextStage.transform.SetLocalX(-100);
    }
    else
    {
      btnNextStage.SetActive(false);
      btnRestart.SetActive(false);
      btnLobby.SetActive(true);

      // The lone lobby button's down, up and lock sliced sprites are all resized to 99 by 26, so
      // the three layers keep the same size. The "ButtonGraphicDown" and "ButtonGraphicUp"
      // children are dereferenced without a null check, so the lobby button must have them.
      KyExtension.GetChild(btnLobby, "ButtonGraphicDown").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
      KyExtension.GetChild(btnLobby, "ButtonGraphicUp").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
      KyExtension.GetChild(btnLobby, "Lock").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99f, 26f);
      btnLobby.transform.SetLocalX(0);
    }
  }

  /// <summary>
  /// Background tap handler. In Skip state it skips. In WaitButtenEvent it does nothing.
  /// </summary>
  public void BGClickEvent()
  {

    switch (clickEventState)
    {
      case BGClickEventState.Skip:
        SkipEffect();
        break;
      case BGClickEventState.WaitButtenEvent:
        break;
    }

  }

  /// <summary>
  /// Because of short-circuit evaluation, the return-to-lobby cutscene is only tried after a
  /// success with a next stage. If TryPlay returns true, the soul scene is paused, this screen is
  /// hidden and the cutscene's callback unpauses and switches to the lobby. Otherwise, a cleared
  /// last stage tries the ending-before cutscene the same way, and every other case switches to the
  /// lobby at once.
  /// </summary>
  protected void tk2dEvent_GoToLobby()
  {
    string nextStageId = StageDefinition.GetNextStageID(DataCaches.LastStageId);
    bool isLastStage = StageDefinition.isLastStage(DataCaches.LastStageId);

    if (!string.IsNullOrEmpty(nextStageId) && isSucceed && CutsceneManager.Inst.TryPlay(nextStageId, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE, () =>
      {
        SoulSceneController.isPause = false;
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
      }, false, true))
    {   //다음 스테이지 플레이 하기전에 얘기가 있다면, 플레이.

      SoulSceneController.isPause = true;
      gameObject.SetActive(false);
      return;
    }


    if (Config.IsDebug)
      Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}, IsCleartedAt:{3}",
        DataCaches.LastStageId, nextStageId, isLastStage, PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId)));

    if (isSucceed && isLastStage && PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId))
    {
      if (!CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE, () =>
      {
        SoulSceneController.isPause = false;
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
      }, false, false))
      {
        // No ending cutscene was started, so the handler goes straight to the lobby.
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
      }
      else
      {
        SoulSceneController.isPause = true;
        gameObject.SetActive(false);
      }
    }
    else
      GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
  }

  protected void tk2dEvent_Retry()
  {
    // Adds a handler that reopens the soul UI once the lobby starts, provided a lobby instance
    // exists. Each call adds another handler.
    LobbyUIManager.OnStart += () =>
    {
      if (LobbyUIManager.Shared != null)
        LobbyUIManager.Shared.tk2dEvent_Soul();
    };
    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
  }

  protected void tk2dEvent_GoToNextStage()
  {
    // Does the same as tk2dEvent_Retry: it queues a reopen of the soul UI for when the lobby
    // starts, then switches scenes.
    LobbyUIManager.OnStart += () =>
    {
      if (LobbyUIManager.Shared != null)
        LobbyUIManager.Shared.tk2dEvent_Soul();
    };
    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
  }
}
