/*
 * Shows left and right arrow buttons around the current entry of a weapon list, each with the
 * neighbour's portrait and grade. CurrIdx drives the display: changing it re-runs UpdateState,
 * which chooses which arrows are visible and fills their portraits. The arrow handlers move the
 * index by one and then call the optional click delegates.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponNavigator : MonoBehaviour
{
    [SerializeField]
    GameObject                          _btnLeft;
    [SerializeField]
    GameObject                          _btnRight;
    [SerializeField]
    tk2dSprite                          _portraitLeft;
    [SerializeField]
    tk2dSprite                          _portraitRight;
    [SerializeField]
    tk2dTextMesh                        _txtStarCountLeft;
    [SerializeField]
    tk2dTextMesh                        _txtStarCountRight;

    List<BattleWeaponDefinition>        _defList;
    /// <summary>
    /// -1 means no current entry and hides both arrows.
    /// </summary>
    int                                 _currIdx = -1;

    public int                          CurrIdx
    {
        get
        {
            return _currIdx;
        }
        set
        {
            // Only a changed value triggers a refresh.
            if (_currIdx != value)
            {
                _currIdx = value;
                UpdateState();
            }
        }
    }

    public VoidDelegate                 OnLeftBtnClick;
    public VoidDelegate                 OnRightBtnClick;

    /// <summary>
    /// Pushes the arrows outward by the screen margin scaled by the screen ratio, each to its own
    /// side.
    /// </summary>
    void Awake()
    {
        var margin = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        _btnLeft.transform.AddLocalX(-margin);
        _btnRight.transform.AddLocalX(margin);
    }

    void OnDestroy()
    {
        DestroyImmediate(_portraitLeft);
        _portraitLeft = null;
        DestroyImmediate(_portraitRight);
        _portraitRight = null;
    }

    /// <summary>
    /// The explicit UpdateState refreshes even when currIdx equals the old index, where the CurrIdx
    /// setter would skip it, e.g. a new list passed with the same index.
    /// </summary>
    public void Init(List<BattleWeaponDefinition> defList, int currIdx)
    {
        _defList = defList;
        CurrIdx = currIdx;
        UpdateState();
    }

    void UpdateState()
    {
        // With three items: index 0 shows only right, index 2 only left, index 1 both with
        // portraits of items 0 and 2. The index-0 branch runs first, so a one-item list at index 0
        // shows neither arrow.
        if (CurrIdx == -1)
        {
            _btnLeft.SetActive(false);
            _btnRight.SetActive(false);
        }
        else if (CurrIdx == 0)
        {
            _btnLeft.SetActive(false);
            _btnRight.SetActive(_defList.Count > 1);
        }
        else if (CurrIdx == _defList.Count - 1)
        {
            _btnLeft.SetActive(true);
            _btnRight.SetActive(false);
        }
        else
        {
            _btnLeft.SetActive(true);
            _btnRight.SetActive(true);
        }

        // Portraits and grades are read only for visible arrows, so CurrIdx - 1 and CurrIdx + 1
        // stay inside the list.
        if (_btnLeft.activeSelf)
        {
            _txtStarCountLeft.text = _defList[CurrIdx - 1].grade.ToString();
            EtcUtils.SetWeapon(_portraitLeft, _defList[CurrIdx - 1], new Vector3(2, 5, -0.1f));
        }
        if (_btnRight.activeSelf)
        {
            _txtStarCountRight.text = _defList[CurrIdx + 1].grade.ToString();
            EtcUtils.SetWeapon(_portraitRight, _defList[CurrIdx + 1], new Vector3(2, 5, -0.1f));
        }
    }

    public void tk2d_OnBtnLeft()
    {
        // The index moves before the delegate runs, so a listener reading CurrIdx sees the new
        // value.
        --CurrIdx;

        if ( OnLeftBtnClick  != null )
        {
            OnLeftBtnClick();   
        }
    }

    public void tk2d_OnBtnRight()
    {
        ++CurrIdx;

        if ( OnRightBtnClick != null )
        {
            OnRightBtnClick();
        }
    }
}
