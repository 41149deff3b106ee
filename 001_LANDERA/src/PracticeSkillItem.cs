/*
 * Displays one passive skill row that switches between a collapsed "off" layer and an expanded
 * "on" layer behind a mask. Setting IsOn only resets a timer. The owning PracticeSkillUI then
 * calls AdvanceTime each frame, which eases the mask's Y scale toward 0 when on, or back to 198
 * when off, and swaps the layers once the mask is closed. IsOnDirect jumps to the end state
 * without animating. The level handlers step Def to a neighbouring passive and refresh both skill
 * infos and the "+N" label, while taps go to the owner.
 */
using UnityEngine;

public class PracticeSkillItem : MonoBehaviour
{
    public PracticeSkillUI Owner { get; set; }
    public PassiveSkillDefinition Def { get; private set; }

    [SerializeField]
    private SimpleSkillInfo _offSkillInfo;
    [SerializeField]
    private SimpleSkillInfo _onSkillInfo;

    [SerializeField]
    private GameObject _onLayer;
    [SerializeField]
    private GameObject _offLayer;
    [SerializeField]
    private GameObject _onMask;

    [SerializeField]
    private tk2dTextMesh _txtLevelValue;


    private bool _isOn;
    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            // Clearing the flag and timer restarts the mask animation in AdvanceTime. Turning on
            // shows the on layer at once, but turning off leaves it visible until AdvanceTime
            // finishes closing the mask.
            IsFinishedMaskMove = false;
            _time = 0f;

            _isOn = value;
            if (_isOn)
            {
                _offLayer.SetActive(!_isOn);
                _onLayer.SetActive(_isOn);
            }
        }
    }

    public bool IsOnDirect
    {
        set
        {
            _isOn = value;
            _offLayer.SetActive(!_isOn);
            _onLayer.SetActive(_isOn);

            // Marking the move finished makes AdvanceTime leave the mask at the scale set here.
            IsFinishedMaskMove = true;
            if (_isOn)
            {
                _onMask.transform.SetScaleY(0);
            }
            else
            {
                _onMask.transform.SetScaleY(_kDetailSize);
            }
        }
    }

    public void Init(PracticeSkillUI owner, PassiveSkillDefinition psd)
    {
        if (false == PassiveSkillDefinition.HasNextPassive(psd))
        {
        }

        if (false == PassiveSkillDefinition.HasPreviousPassive(psd))
        {
        }

        Owner = owner;
        Def = psd;

        _offSkillInfo.Init(Def, true, SimpleSkillInfo.ETYPE.Practice);
        _onSkillInfo.Init(Def, true, SimpleSkillInfo.ETYPE.Practice);
        _onLayer.SetActive(false);
        _onMask.SetActive(true);

        _txtLevelValue.text = string.Format("+{0}", Def.Level);

        // Rows start collapsed, with no animation pending.
        IsOnDirect = false;
    }

    void OnToggle()
    {
        Owner.OnSelectedRune(this);
    }

    void OnEquip()
    {
        Debug.LogWarning("PRESSED SKILL");
        Owner.OnLearnRune();
    }

    void OnLevelUp()
    {
        PassiveSkillDefinition nextPsd;
        // When there is no next passive, the row is left unchanged.
        if (PassiveSkillDefinition.TryGetNextPassive(Def, out nextPsd) == false)
            return;

        Def = nextPsd;

        _offSkillInfo.Init(Def, true, SimpleSkillInfo.ETYPE.Practice);
        _onSkillInfo.UpgradeTo(Def);
        _txtLevelValue.text = string.Format("+{0}", Def.Level);
    }

    void OnLevelDown()
    {
        PassiveSkillDefinition previousPsd;
        if (PassiveSkillDefinition.TryGetPreviousPassive(Def, out previousPsd) == false)
            return;

        Def = previousPsd;

        _offSkillInfo.Init(Def, true, SimpleSkillInfo.ETYPE.Practice);
        _onSkillInfo.UpgradeTo(Def);

        _txtLevelValue.text = string.Format("+{0}", Def.Level);
    }

    public bool IsFinishedMaskMove { get; set; }
    private float _kDetailSize = 198;

    private float _time;
    /// <summary>
    /// _time grows at twice delta, and once it reaches 0.6 it jumps to 1 so the Lerp lands exactly
    /// on its target. With a delta of 0.2 the values are 0.4 and then 0.8, which becomes 1, so the
    /// move ends on the second call. Each step lerps from the current scale, so the motion eases
    /// out.
    /// </summary>
    public void AdvanceTime(float delta)
    {
        if (IsFinishedMaskMove)
            return;

        _time += delta * 2f;
        _time = (_time >= 0.6f) ? 1f : _time;
        if (_time >= 1f)
            IsFinishedMaskMove = true;

        if (IsOn)
        {
            _onMask.transform.SetScaleY(Mathf.Lerp(_onMask.transform.localScale.y, 0f, _time));
        }
        else
        {
            _onMask.transform.SetScaleY(Mathf.Lerp(_onMask.transform.localScale.y, _kDetailSize, _time));

            // The layers swap only after the mask has fully grown back.
            if (IsFinishedMaskMove)
            {
                _offLayer.SetActive(!_isOn);
                _onLayer.SetActive(_isOn);
            }
        }
    }
}
