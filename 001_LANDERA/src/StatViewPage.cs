/*
 * Shows one battle unit's combat stats on a panel that slides between an open and a closed
 * position. The panel is positioned and its tween set up lazily the first time a unit is assigned.
 * While the panel is open, each frame copies the unit's stats and face sprite into the text
 * meshes. Selecting a unit passes the page's index to KJStatViewManager, which later calls SetUnit
 * with the chosen unit.
 */
using UnityEngine;

public class StatViewPage : MonoBehaviour {
    [SerializeField]
    private TweenPosition _tweenPosition;
    public int index;
    
    [SerializeField]
    private BattleUnit targetUnit;

    private bool isOpen;

    public GameObject btn_Open;
    public GameObject btn_Close;

    public tk2dClippedSprite faceBG;

    [Header("Stat")]
    public tk2dTextMesh text_AtkDmg;
    public tk2dTextMesh text_PenDef;
    public tk2dTextMesh text_PenRst;
    public tk2dTextMesh text_CritPower;
    public tk2dTextMesh text_CritRate;
    public tk2dTextMesh text_Hitrate;
    public tk2dTextMesh text_Defense;
    public tk2dTextMesh text_Resist;
    public tk2dTextMesh text_Dodge;

    private bool isInitialized;

    /// <summary>
    /// Closed pages rest at y = 130 and open pages at 130 - 219.5 = -89.5. Pages are spaced 180
    /// apart along x, so page 2 sits at x = 360.
    /// </summary>
    public static readonly float kTWEEN_Y_ORIGIN = 130f;
    public static readonly float kTWEEN_Y_DISTANCE = 219.5f;
    public static readonly float kPAGE_DISTANCE = 180f;

    public void Initialize(int index) {
        transform.SetLocalX(index * kPAGE_DISTANCE);
        transform.SetLocalY(kTWEEN_Y_ORIGIN);

        _tweenPosition.from = new Vector3(transform.localPosition.x, kTWEEN_Y_ORIGIN, _tweenPosition.from.z);
        _tweenPosition.to = new Vector3(transform.localPosition.x, kTWEEN_Y_ORIGIN - kTWEEN_Y_DISTANCE, _tweenPosition.from.z);
        isInitialized = true;

        OnClick_Close();
    }

    public void SetUnit(BattleUnit newUnit) {
        // Assigning the same unit again, matched by UniqueID, does nothing. The first assignment
        // also runs Initialize, which closes the panel.
        if (targetUnit != null && targetUnit.UniqueID == newUnit.UniqueID)
            return;

        if (!isInitialized)
            Initialize(index);

        targetUnit = newUnit;
    }

    private void Update() {
        // Stats are read again every frame rather than only on assignment, so the panel tracks any
        // change to the unit while it is open.
        if (targetUnit != null && isOpen)
            UpdateInfoUI();
    }

    private void OnClick_Open() {
        isOpen = true;
        btn_Open.SetActive(!isOpen);
        btn_Close.SetActive(isOpen);
        _tweenPosition.PlayForward();
    }

    public void OnClick_Close() {
        isOpen = false;
        btn_Open.SetActive(!isOpen);
        btn_Close.SetActive(isOpen);
        _tweenPosition.PlayReverse();
    }

    private void OnClick_SelectUnit() {
        KJStatViewManager.Shared.TryGetNewUnit(index);
    }

    private void UpdateInfoUI() {
        text_AtkDmg.text = targetUnit.AttackDamage.ToString();
        text_PenDef.text = targetUnit.NormalPenetrate.ToString();
        text_PenRst.text = targetUnit.MagicPenetrate.ToString();
        text_CritPower.text = targetUnit.CriticalPower.ToString();
        text_CritRate.text = targetUnit.CriticalRate.ToString();
        text_Hitrate.text = targetUnit.HitRate.ToString();
        text_Defense.text = targetUnit.Defense.ToString();
        text_Resist.text = targetUnit.Resist.ToString();
        text_Dodge.text = targetUnit.Dodge.ToString();
        faceBG.SetSprite(targetUnit.CharacterDefinition.FaceImageResourceName);
    }
}
