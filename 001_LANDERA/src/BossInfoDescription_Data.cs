/*
 * One icon-and-text row: sets the icon sprite by name and the label text.
 */
using UnityEngine;

public class BossInfoDescription_Data : MonoBehaviour {

    [SerializeField]
    private tk2dSprite infoIcon;
    [SerializeField]
    private tk2dTextMesh txtInfo;

	public void Set(string icon, string value)
    {
        this.infoIcon.SetSprite(icon);
        this.txtInfo.text = value;
    }
}
