/*
 * A hero story category row: Init keeps owner and definition, shows the localized title and runs
 * Refresh, which shows the update sprite while the category has a reward.
 */
using UnityEngine;

public class HeroStoryCategoryUIItem : MonoBehaviour
{
    [SerializeField] private tk2dTextMesh _textTitle;
    [SerializeField] private tk2dSprite _sprUpdate;

    public HeroStoryCategoryDefinition Def { get; private set; }
    HeroStoryUIController Owner { get; set; }

    public void Init(HeroStoryUIController owner, HeroStoryCategoryDefinition def)
    {
        // A null definition clears both references, so later clicks are ignored.
        if(def == null)
        {
            Def = null;
            Owner = null;
            return;
        }

        Def = def;
        Owner = owner;

        _textTitle.text = TextLocaleDefinition.GetCurrentLocaleText(Def.Title);

        Refresh();
    }

    public void Refresh()
    {
        _sprUpdate.gameObject.SetActive(Def.HasReward());
    }

    void tk2dEvent_OnClick()
    {
        if(Def == null)
            return;

        Owner.SetContentView(Def);
    }
}
