/*
 * Shows a bread reward by building a sprite at runtime from a texture under Texture/Bread in
 * Resources, and opens an item info panel on tap.
 */
using UnityEngine;

public class BreadRewardIcon : MonoBehaviour {

    [SerializeField]
    private tk2dTextMesh txtGrade;

    [SerializeField]
    private tk2dSprite classType;
    [SerializeField]
    private tk2dSpriteFromTexture breadIcon;

    private BreadDefinition definition;
    private ItemInfoDescription itemInfo;

    public void Set(BreadDefinition d)
    {
        this.definition = d;

        this.txtGrade.text = definition.grade.ToString();
        // The class label is hidden for breads.
        this.classType.gameObject.SetActive(false);
        // A pixels-per-meter of 1 makes each texture pixel one world unit; ForceBuild applies the
        // new texture at once.
        this.breadIcon.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1), (Texture2D)Resources.Load(string.Format("Texture/Bread/{0}", definition.textureName)), tk2dBaseSprite.Anchor.MiddleCenter);
        this.breadIcon.ForceBuild();
    }
    private void tk2dEvent_Click()
    {
        // The panel is created once and reused. It receives the runtime-built collection, and a
        // tap before Set passes a null definition.
        if (this.itemInfo == null)
        {
            this.itemInfo = (Instantiate(Resources.Load("UI/Common/ItemInfoDescription")) as GameObject).GetComponent<ItemInfoDescription>();
            this.itemInfo.transform.parent = this.transform;
            this.itemInfo.transform.Reset();
            itemInfo.transform.localPosition = new Vector3(-1.5f, -1.5f, -100f);
        }

        this.itemInfo.gameObject.SetActive(true);
        this.itemInfo.SetBread(definition, breadIcon.SpriteCollection);
    }
}
