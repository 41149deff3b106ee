/*
 * Manages a set of stat pages that show battle units' stats, plus a modal picker that lets the
 * player replace the unit shown on one page. Initialize attaches the view to the moving camera and
 * fills up to three pages with player-side units. A page calls TryGetNewUnit with its index. That
 * call pauses the battle, audio and camera shake, and builds one button per candidate unit. A
 * button click reaches SelectNewUnitConfirm, which gives the chosen unit to that page, removes the
 * buttons and undoes the pause. TryGetNewUnit must run first, since it records the page index, the
 * saved layer position and the button-to-unit map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KJStatViewManager : MonoBehaviour {
    private static KJStatViewManager _shared;
    /// <summary>
    /// Looks first for an instance already in the scene, then for a prefab named KJStatViewManager
    /// under Resources, which it instantiates. The result is cached, and stays null if neither
    /// exists.
    /// </summary>
    public static KJStatViewManager Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = FindObjectOfType(typeof(KJStatViewManager)) as KJStatViewManager;
                if (_shared == null)
                {
                    _shared = Resources.Load<KJStatViewManager>("KJStatViewManager");
                    if (_shared != null)
                        _shared = Instantiate(_shared) as KJStatViewManager;
                }
            }

            return _shared;
        }
    }

    [Header("Unit Selection")]
    public List<StatViewPage> statPages;
    
    [Header("Unit Selection")]
    public GameObject SelectUnitPage;
    public GameObject SelectUnitFinger;
    [SerializeField]
    private GameObject _goSortButtonPrefab;
    [SerializeField]
    private Transform _trSortButtonContent;

    private BattleUnit _lastSelectUnit;
    public GameObject BG_SelectUnit;
    /// <summary>
    /// Local position of the battle-unit layer, saved when the picker opens so SelectNewUnitConfirm
    /// can put the layer back after it was pushed forward.
    /// </summary>
    private Vector3 vPrevLayerBattleUnit;

    private bool _initialized;
    
    private readonly int kMAX_SHOW_COUNT = 20;
    private readonly int kMAX_SHOW_PER_LINE = 5;
    
    /// <summary>
    /// Index of the page waiting for a new unit; -1 when no pick is pending.
    /// </summary>
    private int _lastIndex = -1;
    /// <summary>
    /// Maps each picker button's name (its slot number as a string) to the unit that button stands
    /// for.
    /// </summary>
    private Dictionary<string, BattleUnit> selectDictionary = new Dictionary<string, BattleUnit>();
    
    public void Initialize() {
        if (!_initialized)
        {
            ScreenPivot pivot = gameObject.AddComponent<ScreenPivot>();
            pivot.verticalLayout = VerticalLayout.TOP;
            pivot.horizontalLayout = HorizontalLayout.NONE;
            
            transform.parent = MovingCamera.Shared.transform;
            transform.SetLocalX(0);
            transform.SetLocalZ(-1900);

            SelectUnitPage.SetActive(false);
            List<BattleUnit> units = BattleWorldManager.Shared.GetPlayerSideUnits(true);
            // Only the first three pages are filled. With fewer player units, the remaining pages
            // keep whatever unit they already had.
            for (int i = 0; i < 3; ++i)
                if (i < units.Count)
                {
                    statPages[i].index = i;
                    statPages[i].SetUnit(units[i]);
                }

            _initialized = true;
        }
    }

    public void TryGetNewUnit(int index) {
        if (BattleController.Shared.CurrentState != BattleController.State.RUNNING)
            return;

        SelectUnitPage.SetActive(true);

        _lastIndex = index;
        vPrevLayerBattleUnit = BattleWorldManager.Shared.tmLayerBattleUnit.localPosition;
        foreach (var statView in statPages)
            if (statView.index != index)
                statView.OnClick_Close();
        selectDictionary = new Dictionary<string, BattleUnit>();
        List<BattleUnit> leftunitsList = BattleWorldManager.Shared.GetUnits(BattleArmySide.LEFT_SIDE);
        List<BattleUnit> rightunitsList = BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE);

        // The template is switched on only while cloning, so the clones start active while the
        // template itself stays hidden.
        _goSortButtonPrefab.SetActive(true);
        for (int i = 0; i < kMAX_SHOW_COUNT; ++i)
        {
            BattleUnit selectUnit;
            // Left-side units take the first slots and right-side units follow. With 4 left units,
            // slot 6 shows right unit 2. The loop stops at 20 slots or when both lists run out.
            if (i < leftunitsList.Count)
            {
                selectUnit = leftunitsList[i];
            }
            else if(i - leftunitsList.Count < rightunitsList.Count)
            {
                selectUnit = rightunitsList[i - leftunitsList.Count];
            }
            else
            {
                break;
            }
            var unit = Instantiate(_goSortButtonPrefab) as GameObject;
            unit.name = i.ToString();
            unit.transform.parent = _trSortButtonContent;
            unit.transform.Reset();
            // Buttons fill columns of five: slot 7 sits at x = 7/5*138 = 138 and y = 7%5*-40 =
            // -80.
            unit.transform.SetLocalX(i / kMAX_SHOW_PER_LINE * 138);
            unit.transform.SetLocalY(i % kMAX_SHOW_PER_LINE * (-40));
            if (i < leftunitsList.Count)
            {
                unit.GetComponentInChildren<tk2dTextMesh>().text = leftunitsList[i].CharacterDefinition.keyname;
            }
            else
            {
                unit.GetComponentInChildren<tk2dTextMesh>().text = rightunitsList[i - leftunitsList.Count].CharacterDefinition.keyname;
            }
            unit.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
            unit.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "SelectNewUnitConfirm";
            selectDictionary.Add(i.ToString(), selectUnit);
        }
        _goSortButtonPrefab.SetActive(false);

        // The battle pause, the layer move to z -2000, and the audio and camera pauses are all
        // undone in SelectNewUnitConfirm.
        BattleController.Shared.CurrentState = BattleController.State.PAUSE;

        BattleWorldManager.Shared.tmLayerBattleUnit.SetLocalZ(-2000f);

        AudioManager.Shared.PauseAll();
        MovingCamera.Shared.PauseShake();
        MovingCamera.Shared.IsFixedPosition = true;
    }

    public void SelectNewUnitConfirm(tk2dUIItem item)
    {
        // The button's name is its slot number, which is the key used in selectDictionary.
        _lastSelectUnit = selectDictionary[item.name];
        
        if (_lastSelectUnit != null)
        {
            statPages[_lastIndex].SetUnit(_lastSelectUnit);
            _lastSelectUnit = null;
            _lastIndex = -1;
        }

        foreach (Transform child in _trSortButtonContent.transform)
        {
            Destroy(child.gameObject);
        }

        SelectUnitPage.SetActive(false);
        
        BattleController.Shared.CurrentState = BattleController.State.RUNNING;

        // Restores the layer position saved in TryGetNewUnit.
        BattleWorldManager.Shared.tmLayerBattleUnit.localPosition = vPrevLayerBattleUnit;

        AudioManager.Shared.ResumeAll();
        MovingCamera.Shared.ResumeShake();
        MovingCamera.Shared.IsFixedPosition = false;
    }
    
    private void Update()
    {
    }
}
