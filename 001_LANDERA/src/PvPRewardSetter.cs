/*
 * Shows the honor and item amounts of the round reward row chosen by
 * PvPResultData.GetRewardDataKey, each time Set is called.
 */
using UnityEngine;

public class PvPRewardSetter : MonoBehaviour
{
    [SerializeField]
    tk2dTextMesh   _honor;
    [SerializeField]
    tk2dTextMesh   _weapon;

    public void Set()
    {



        PvPRoundRewardData _reward = PvPRoundRewardData.GetValue(PvPResultData.GetRewardDataKey());

        _honor.text = _reward.Honor.ToString();
        _weapon.text = _reward.Item.ToString();
    }
}
