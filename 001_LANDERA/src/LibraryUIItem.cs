/*
 * One entry in the library list. Init stores a library definition, registers the entry with its
 * target finder under the definition's ID, fills title, description and icon, and maps the ID
 * string to an EIDS value. That value drives both Refresh, which shows a "new" or reward badge
 * from each collection's state, and tk2dEvent_OnClick, which opens the matching collection popup.
 */
using System;
using UnityEngine;

public class LibraryUIItem : MonoBehaviour
{
    [SerializeField] private tk2dTextMesh _title;

    [SerializeField] private tk2dSprite _bookIcon = null;
    [SerializeField] private tk2dTextMesh _desc = null;

    [SerializeField] private tk2dSprite _sprUpdate = null;
    [SerializeField] private tk2dSprite _sprReward = null;

    [SerializeField] private SimpleTargetFinder _stf = null;

    private LibraryDefinition.EIDS _id = LibraryDefinition.EIDS.NONE;
    private LibraryDefinition Def { get; set; }

    public void Init(LibraryDefinition def)
    {
        // A null definition leaves the item's previous content untouched.
        if (def == null)
        {
            return;
        }

        Def = def;

        RegistTarget();

        _title.text = TextLocaleDefinition.GetCurrentLocaleText(Def.Title);
        _desc.text = TextLocaleDefinition.GetCurrentLocaleText(Def.Desc);
        _bookIcon.SetSprite(Def.BookIcon);

        // The ID is upper-cased before matching enum names, so "collection_hero" maps to
        // COLLECTION_HERO; an unknown ID is logged and _id is left as it was.
        if (Enum.IsDefined(typeof (LibraryDefinition.EIDS), Def.ID.ToUpperInvariant()))
        {
            _id = (LibraryDefinition.EIDS) Enum.Parse(typeof (LibraryDefinition.EIDS), Def.ID.ToUpperInvariant());
        }
        else
        {
            Debug.LogError("not defined type " + Def.ID.ToUpper());
        }

        // The reward badge starts hidden; Refresh turns it on only for the hero story entry.
        _sprReward.gameObject.SetActive(false);

        Refresh();
    }

    public void Refresh()
    {
        switch (_id)
        {
            case LibraryDefinition.EIDS.COLLECTION_HERO:
                _sprUpdate.gameObject.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Collection));
                break;
            case LibraryDefinition.EIDS.COLLECTION_WEAPON:
                _sprUpdate.gameObject.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection));
                break;
            case LibraryDefinition.EIDS.COLLECTION_HEROSTORY:
                // The hero story entry uses the reward badge instead of the update badge, then
                // refreshes the shared new state for hero stories.
                _sprUpdate.gameObject.SetActive(false);
                _sprReward.gameObject.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.HeroStory));
                NewChecker.refreshNew(LocalNewController.NewType.HeroStory);
                break;
            case LibraryDefinition.EIDS.COLLECTION_EPISODE:
                var defs = CutsceneViewerDefinition.GetOrderedList();
                var isCheck = false;
                // The badge shows if any cutscene entry reports something new; the loop stops at
                // the first one found.
                foreach (var def in defs)
                {
                    if (def.HasNew())
                    {
                        isCheck = true;
                        break;
                    }
                }
                _sprUpdate.gameObject.SetActive(isCheck);
                break;
            case LibraryDefinition.EIDS.COLLECTION_ILLUST:
                _sprUpdate.gameObject.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.IllustCollection));
                break;
        }
    }

    public void tk2dEvent_OnClick()
    {
        switch (_id)
        {
            case LibraryDefinition.EIDS.COLLECTION_HERO:
                PopupUIManager.Shared.CreatePopup(PopupType.CollectionUI, true);
                break;
            case LibraryDefinition.EIDS.COLLECTION_WEAPON:
                PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionUI, true);
                break;
            case LibraryDefinition.EIDS.COLLECTION_HEROSTORY:
                PopupUIManager.Shared.CreatePopup(PopupType.HeroStory, true);
                break;
            case LibraryDefinition.EIDS.COLLECTION_EPISODE:
                PopupUIManager.Shared.CreatePopup(PopupType.CutsceneCollectionUI, true);
                break;
            case LibraryDefinition.EIDS.COLLECTION_ILLUST:
                PopupUIManager.Shared.CreatePopup(PopupType.IllustCollectionUI, true);
                break;
            // Any other value, such as NONE, opens no popup and is logged.
            default:
                Debug.LogError("not defined type " + Def.ID.ToUpper());
                return;
        }
    }

    private void RegistTarget()
    {
        // The key is the raw definition ID, not the upper-cased form used for the enum.
        _stf.Key = Def.ID;
        _stf.Add();
    }
}
