/*
 * Fills one row for an enchant definition. It sets the lock state and description style from the
 * unlock level, the scaled value range, the level label and the grade range.
 */
using System;
using UnityEngine;

public class RemodelInfoView : MonoBehaviour
{
    public tk2dTextMesh _condition;
    public tk2dTextMesh _desc;
    public tk2dTextMesh _gradeMin;
    public tk2dTextMesh _gradeMax;
    public GameObject _lock;

    [SerializeField] private tk2dTextBoxStyleData _2106;
    [SerializeField] private tk2dTextBoxStyleData _2110;
    
    public void Init(WeaponEnchantDefinition def)
    {
        // The row is locked only when the unlock level is above the player's level, so equal
        // levels unlock.
        if (def.unlockCondition > PlayerInfo.Shared.Level)
        {
            _lock.SetActive(true);
            _desc.GetComponent<tk2dTextBoxHelper>().StyleData = _2110;
        }
        else
        {
            _lock.SetActive(false);
            _desc.GetComponent<tk2dTextBoxHelper>().StyleData = _2106;
        }
        
        string s = def.convertTarget.ToString();
        // RATIO targets are scaled by 100 on both bounds, so 0.05 to 0.10 shows as 5 and 10.
        float ratio = s.Contains("RATIO") ? 100 : 1;
        _desc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(def.listFormat), def.convertValueMin * ratio,  def.convertValueMax * ratio);
        _condition.text = string.Format("LV{0}",def.unlockCondition);

        // With a real range, the minimum sits at x 141 next to the maximum. A single grade sits at
        // x 153 alone.
        if (def.gradeMin < def.gradeMax)
        {
            _gradeMin.text = def.gradeMin.ToString();
            _gradeMin.transform.SetLocalX(141);
            _gradeMax.gameObject.SetActive(true);
            _gradeMax.text = def.gradeMax.ToString();
        }
        else
        {
            _gradeMin.text = def.gradeMin.ToString();
            _gradeMin.transform.SetLocalX(153);
            _gradeMax.gameObject.SetActive(false);
        }
    }
}
