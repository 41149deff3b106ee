/*
 * Fills an account summary panel (portrait, nickname, level, gold and crystal) either from
 * explicit values or from a PlayerInfo, whose Golds and Jewels feed the gold and crystal labels. A
 * null or empty nickname shows as empty text, and the level gets an "LV" prefix, so level 7 reads
 * "LV7".
 */
using UnityEngine;

public class AccountInfo : MonoBehaviour {

    [SerializeField]
    private SimpleUnitinfo portaitInfo = null;
    [SerializeField]
    private tk2dTextMesh txtGold = null;
    [SerializeField]
    private tk2dTextMesh txtCrystal = null;
    [SerializeField]
    private tk2dTextMesh txtLevel = null;
    [SerializeField]
    private DynamicText txtNickName = null;

    public void Set(string nickname, BattleUnitDefinition definition, int level, long gold, long crystal)
    {
        portaitInfo.Set(definition);
        txtNickName.Text = string.IsNullOrEmpty(nickname) ? string.Empty : nickname;
        txtLevel.text = string.Format("LV{0}", level);
        txtGold.text = gold.ToString();
        txtCrystal.text = crystal.ToString();
    }

    public void Set(PlayerInfo playerInfo)
    {
        // The costume lookup runs only when a key is set. Without a key, or when no definition is
        // found, the portrait gets a null face texture.
        CostumeDefinition cosDefinit = null;
        if (playerInfo.MascotCostumeKey != null)
        {
            cosDefinit = LocalDatabase.Shared.GetDefinition<CostumeDefinition>(playerInfo.MascotCostumeKey);
        }
        portaitInfo.Set(playerInfo.MascotUnit, cosDefinit != null ? cosDefinit.FaceTexture : null);
        txtNickName.Text = string.IsNullOrEmpty(playerInfo.NickName) ? string.Empty : playerInfo.NickName;
        txtLevel.text = string.Format("LV{0}", playerInfo.Level);
        txtGold.text = playerInfo.Golds.ToString();
        txtCrystal.text = playerInfo.Jewels.ToString();
    }
			
}
