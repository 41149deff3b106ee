/*
 * Writes a level pair such as LV5 and /10 into two tk2d texts and places one beside the other
 * using estimated bounds.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitLevelSetting : MonoBehaviour
{
    public TextMesh textLevel;
    public TextMesh textMaxLevel;

    public tk2dTextMesh txtLevel;
    public tk2dTextMesh txtMaxLevel;

    public void SetLevel( int level, int max_level, bool is_right = true, string interval = "")
    {
        txtLevel.text = string.Format("LV{0}{1}", interval, level);
        txtMaxLevel.text = string.Format( "/{0}", max_level);
        
        if(is_right)
        {
            var max_bounds = txtMaxLevel.GetEstimatedMeshBoundsForString(txtMaxLevel.text);
            // Right-anchored: the level text moves to the max text's left bounds edge, x plus
            // center minus extents; otherwise the max text starts at the level text's right edge.
            txtLevel.transform.SetLocalX(txtMaxLevel.transform.localPosition.x - max_bounds.extents.x + max_bounds.center.x);
        }
        else
        {
            var level_bounds = txtLevel.GetEstimatedMeshBoundsForString(txtLevel.text);
            txtMaxLevel.transform.SetLocalX(txtLevel.transform.localPosition.x + level_bounds.extents.x + level_bounds.center.x);
        }
    }
}
