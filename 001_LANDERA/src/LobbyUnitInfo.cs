/*
 * Lays out a lobby unit's stars, name and level, stacking upward from the stars. It also runs in
 * edit mode and returns early while any of its three references is unassigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LobbyUnitInfo : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh txtLevel;
    [SerializeField]
    private tk2dTextMesh txtName;
    [SerializeField]
    private StarSetting star;
    [SerializeField]
    private float starInterval = 13f;

    public void Set(string name, int level, int grade)
    {
        if(txtLevel == null || txtName == null || star == null)
        {
            return;
        }

        txtName.text = name;
        txtLevel.text = string.Format("LV{0}", level);
        star.SetStar(grade, StarSetting.Anchor.Center);

        star.transform.localPosition = Vector3.zero;
        Bounds bounds = txtName.GetEstimatedMeshBoundsForString(txtName.text);
        // The name sits starInterval above the stars and the level sits above the name. A
        // 20-unit-tall name with the default 13 puts the level at y 39.
        txtName.transform.localPosition = new Vector3(0f, starInterval);
        txtLevel.transform.localPosition = new Vector3(0f, starInterval + bounds.size.y + 6);
    }
}
