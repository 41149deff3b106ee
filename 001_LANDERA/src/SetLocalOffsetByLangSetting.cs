/*
 * Applies a one-time, per-language shift to this object's local position on Start. The KOR, ENG or
 * JAP vector is chosen for Korean, English or Japanese, any other locale gets a zero offset, and
 * each axis is handed to the AddLocal helpers before the component removes itself so it cannot
 * apply twice.
 */
using UnityEngine;

public class SetLocalOffsetByLangSetting : MonoBehaviour {
    #region Field
    [SerializeField] public Vector3 KOR = Vector3.zero;
    [SerializeField] public Vector3 ENG = Vector3.zero;
    [SerializeField] public Vector3 JAP = Vector3.zero;
    #endregion

    #region System Method
    private void Start()
    {
        Vector3 offset = Vector3.zero;

        if (TextLocaleDefinition.CurrentType == TextLocalType.KO_KR)
        {
            offset = KOR;
        }
        else if (TextLocaleDefinition.CurrentType == TextLocalType.EN_US)
        {
            offset = ENG;
        }
        else if (TextLocaleDefinition.CurrentType == TextLocalType.JA_JP)
        {
            offset = JAP;
        }

        transform.AddLocalX(offset.x);
        transform.AddLocalY(offset.y);
        transform.AddLocalZ(offset.z);

        DestroyImmediate(this);
    }

    #endregion
}
