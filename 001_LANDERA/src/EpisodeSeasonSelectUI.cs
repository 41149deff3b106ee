/*
 * Builds a horizontally scrolling list of episode season cards, with up to two cards (normal and
 * hard) for each of three season types. Each build tears down the previous cards first, so the
 * content width and item list start from zero. The start button closes this popup and opens stage
 * selection. For the sixth episode it first forces a one-time cutscene chosen by the chapter
 * difficulty.
 */
using UnityEngine;
using System.Collections.Generic;
public class EpisodeSeasonSelectUI : Popup
{
    [SerializeField]
    private tk2dUIScrollableArea _scrollableArea = null;

    [SerializeField]
    private EpisodeSeasonSelectItem _prefabLayoutItem = null;

    private float _contentWidth = 0f;
    private List<EpisodeSeasonSelectItem> _items = new List<EpisodeSeasonSelectItem>();

    /// <summary>
    /// Card width and gap together set the scroll length: each card adds 273 + 6 = 279 units.
    /// </summary>
    private float _itemWidth = 273f;
    private float _itemSpace = 6f;

    public override void Init()
    {
        this.SetLayouts();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    private void SetLayouts()
    {
        this.RemoveAllLayouts();


        // Season types 1 to 3 are cast from the loop index, so season 0 and any value above 3 are
        // never listed.
        for (int p = 1; p < 4; p++)
        {
            var season = (EpisodeSeasonType)p;

            EpisodeSeasonSet epiSet =  ChapterDefinition.GetEpisodeSeasonSetBySeasonType(season);

            // The card number counts within a season only. If a season has both lists, normal gets
            // 1 and hard gets 2; a season with only a hard list gives its hard card 1.
            int count = 1;
            if( epiSet.NormalOrderedList.Count > 0 )
            {
                this.AddEpisodeItem(season, false, count);
                ++count;
            }

            if( epiSet.HardOrderedList.Count > 0 )
            {
                this.AddEpisodeItem(season, true, count);
                ++count;
            }
        }

        // Example: three seasons with both lists give six cards, so ContentLength becomes 6 × 279
        // = 1674.
        _scrollableArea.ContentLength = _contentWidth;
    }

    /// <summary>
    /// Each card is instantiated, bound to this popup, recorded in _items for FindSeasonView, and
    /// appended to the scroll container as a fixed-width layout item.
    /// </summary>
    private void AddEpisodeItem(EpisodeSeasonType episodeType, bool isHard, int count = 0)
    {
        var item = GameObject.Instantiate(this._prefabLayoutItem) as EpisodeSeasonSelectItem;
        item.Set(this, episodeType, isHard, count);
        this._items.Add(item);

        var itemLayout = item.GetComponent<tk2dUILayout>();
        _scrollableArea.ContentLayoutContainer.AddLayout(itemLayout, tk2dUILayoutItem.AddPartyItem(_itemWidth));
        itemLayout.transform.SetLocalZ(-1f);

        _contentWidth += _itemWidth + _itemSpace;
    }

    /// <summary>
    /// Destroys every card object, empties the container, and zeroes both lengths, so a repeated
    /// SetLayouts does not stack cards or width.
    /// </summary>
    private void RemoveAllLayouts()
    {
        var layoutContainer = _scrollableArea.ContentLayoutContainer;
        for (int p = 0; p < layoutContainer.layoutItems.Count; p++)
        {
            GameObject.DestroyImmediate(layoutContainer.layoutItems[p].gameObj);
        }

        layoutContainer.layoutItems.Clear();
        layoutContainer.Refresh();
        _scrollableArea.ContentLength = 0f;
        _contentWidth = 0f;
        _items.Clear();
    }

    /// <summary>
    /// Returns true as soon as any card reports the season; false when no card does or the list is
    /// empty.
    /// </summary>
    public bool FindSeasonView(EpisodeSeasonType type)
    {
        foreach (var item in _items)
        {
            if (item.FindSeason(type))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The cutscene branches apply only when the selected season is the sixth episode and that
    /// cutscene has not been recorded as seen. SQ_82 is tied to the normal chapter type and SQ_117
    /// to the hard one. Stage selection opens from the cutscene's completion callback; otherwise it
    /// opens at once.
    /// </summary>
    public void OnStartBtnClick()
    {
        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_82) && ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_6 && StageSelectUIManager.ChapterType == ESUB_CHAPTER_TYPE.NORMAL)
        {
            this.Exit();
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_82.ToString(), () => PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false), false, false);
        }
        else if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_117) && ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_6 && StageSelectUIManager.ChapterType == ESUB_CHAPTER_TYPE.HARD)
        {
            this.Exit();
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_117.ToString(), () => PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false), false, false);
        }
        else
        {
            this.Exit();
            PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false);
        }
    }

    private void OnDestroy()
    {
        _prefabLayoutItem = null;
    }
}
