/*
 * Shows which voice packs are confirmed: Init reads VoiceConfig, and part A (basic) tints three
 * arrow groups and swaps the normal button for its locked form, while part B (additional) does the
 * same with the fourth group and the all button.
 */
using UnityEngine;

public class VoiceSettingUI : MonoBehaviour
{
    [SerializeField] GameObject _btnNormal;
    [SerializeField] GameObject _btnNormalLock;
    [SerializeField] GameObject _btnAll;
    [SerializeField] GameObject _btnAllLock;

    [SerializeField] tk2dSprite[] _descArrow1;
    [SerializeField] tk2dSprite[] _descArrow2;
    [SerializeField] tk2dSprite[] _descArrow3;
    [SerializeField] tk2dSprite[] _descArrow4;

    /// <summary>
    /// Done arrows use alpha 0.2, half the 0.4 of those still ready; both stay white.
    /// </summary>
    readonly Color _kDONE_COLOR = new Color(1f, 1f, 1f, 0.2f);
    readonly Color _kREADY_COLOR = new Color(1f, 1f, 1f, 0.4f);

    public void Init()
    {
        SetPartA(VoiceConfig.IsConfirmedBasic);
        SetPartB(VoiceConfig.IsConfirmedAddition);
    }

    void SetPartA(bool isDone)
    {
        foreach ( tk2dSprite arrow in _descArrow1 )
            arrow.color = isDone ? _kDONE_COLOR : _kREADY_COLOR;

        foreach ( tk2dSprite arrow in _descArrow2 )
            arrow.color = isDone ? _kDONE_COLOR : _kREADY_COLOR;

        foreach ( tk2dSprite arrow in _descArrow3 )
            arrow.color = isDone ? _kDONE_COLOR : _kREADY_COLOR;

        _btnNormal.SetActive(!isDone);
        _btnNormalLock.SetActive(isDone);
    }

    void SetPartB(bool isDone)
    {
        foreach ( tk2dSprite arrow in _descArrow4 )
            arrow.color = isDone ? _kDONE_COLOR : _kREADY_COLOR;

        _btnAll.SetActive(!isDone);
        _btnAllLock.SetActive(isDone);
    }
}
