/*
 * Shows a rolling damage-per-second figure, the best figure seen so far, and a short
 * skill-activation label. Damage from units passed to Setup is added to the current slot of a
 * ten-slot ring buffer. Every 0.1 seconds Update shows the sum of all slots and moves on to a
 * freshly cleared slot, so the figure covers roughly the last second. Battle state changes hide
 * the meter at START, and at RUNNING show it and register it with the practice stage manager.
 */
using UnityEngine;

public class DPSMeters : MonoBehaviour
{
  private static DPSMeters _shared;
  public static DPSMeters Shared { get { return _shared; } }
  [SerializeField]
  private NumericSpriteManager _bestDPS;
  [SerializeField]
  private NumericSpriteManager _currentDPS;
  [SerializeField]
  private tk2dTextMesh _activate;
  private float elapsedTime = 0;
  public float best = 0;
  private int index = 0;
  private float updateTime = 0.1f;
  private float[] damages = new float[1000 / 100];

  void Awake()
  {
    if (_shared == null)
    {
      _shared = this;
    }
  }

  void Start()
  {
    BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;
  }

  void Update()
  {
    elapsedTime += Time.deltaTime;

    if (elapsedTime >= updateTime)
    {
      _currentDPS.SetNumber((int)SumDamages());

      // Wraps the slot index (for example 9 becomes 0) and clears that slot before it collects
      // again, which drops damage older than ten ticks.
      index = (++index) % (1000 / 100);
      damages[index] = 0;

      elapsedTime = 0;
    }

    showTime += Time.deltaTime;

    // showTime is zeroed by ActivateSkill, so the label is cleared 1.5 seconds after the last
    // activation.
    if (showTime >= 1.5f)
    {
      _activate.text = string.Empty;
    }
  }

  void HandleBattleController_OnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
  {
    switch (newstate)
    {
      case BattleController.State.START: this.gameObject.SetActive(false); break;
      case BattleController.State.READY_STAGE: break;
      case BattleController.State.RUNNING:
        this.gameObject.SetActive(true);
        PracticeFlowManager.Shared.StageManager.meters = this;
        break;
      case BattleController.State.FINISHED: break;
    }
  }

  public void Setup(BattleUnit unit)
  {
    unit.OnHandleDamage += HandleDamageEffect;
  }

  void HandleDamageEffect(float damage)
  {
    damages[index] += damage;
  }

  float SumDamages()
  {
    float sum = 0;

    for (int i = 0; i < 1000 / 100; ++i)
    {
      sum += damages[i];
    }

    if (sum > best)
    {
      best = sum;
      _bestDPS.SetNumber((int)best);
    }

    return sum;
  }

  float showTime = 1;

  public void ActivateSkill(string name)
  {
    if (string.IsNullOrEmpty(name))
      return;

    showTime = 0;

    _activate.text = string.Format("{0}{1}", TextLocaleDefinition.GetCurrentLocaleText(name), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_SKILL_ACTIVATION"));
  }
}
