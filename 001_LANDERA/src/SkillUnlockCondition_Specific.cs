/*
 * Shows an unlock condition that names one specific character. DescUncompleted and DescCompleted
 * set the helper text for the condition's state, fit a scrolling MovingText into the space after
 * that text, fill it with the target character's grade and localized name, and place the star and
 * underline. Update scrolls the text each frame. Clicking opens the collection detail popup for
 * the character the last Desc call loaded.
 */
using UnityEngine;

public class SkillUnlockCondition_Specific : MonoBehaviour
{
    [SerializeField]
    tk2dTextMesh _textCondition;
    [SerializeField]
    tk2dTextMesh _textConditionHelper;
    string TextConditionHelper
    {
        set { _textConditionHelper.text = value; }
    }
    [SerializeField]
    tk2dTextMesh _textGet;
    [SerializeField]
    GameObject _arrow;
    [SerializeField]
    GameObject _star;
    [SerializeField]
    tk2dSlicedSprite _line;
    [SerializeField]
    MovingText _movingText;

    BattleCharacterDefinition _specificTarget = null;

    public void Awake()
    {
        // The scroll content is padded by the star's width.
        _movingText.ContentSizeOffset = _star.renderer.bounds.size.x;
    }

    // Update is called once per frame
    public void Update ()
    {
        _movingText.AdvanceTime(Time.deltaTime);
    }

	void OnClickSpecificCondition()
	{
		var c = PopupUIManager.Shared.CreatePopup(PopupType.CollectionDetailUI).GetComponent<CollectionDetail>();
		// _specificTarget is set only by DescUncompleted or DescCompleted, so before either runs
		// the popup gets null.
		c.SetPopup(_specificTarget, null);
	}

    public void DescUncompleted(PassiveSkillDefinition psd)
    {
        _arrow.SetActive(true);
        _textGet.gameObject.SetActive(true);
        
        // Level 1 shows the first-unlock text; higher levels show the next-level text.
        if (psd.Level == 1)
            TextConditionHelper = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_UNLOCK_COND_INFO");
        else
            TextConditionHelper = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_NEXTLEV_COND_INFO");

        // Worked example: helper at x 10 and 30 wide gives minX 40; the get label at x 100 and 20
        // wide gives maxX 80, so the scroll text centres at 60 with length 40 minus twice
        // _kTextOffset.
        float minX = _textConditionHelper.transform.localPosition.x +  _textConditionHelper.GetEstimatedMeshBoundsForString(_textConditionHelper.text).size.x;
        float maxX = _textGet.transform.localPosition.x - _textGet.GetEstimatedMeshBoundsForString(_textGet.text).size.x;
        _movingText.transform.SetLocalX((minX + maxX) * 0.5f);
        _movingText.Length = (maxX - minX) - _movingText._kTextOffset * 2f;
        _specificTarget = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(psd.Condition.TypeTarget);
        _movingText.Text = string.Format("{0} {1}", _specificTarget.grade, TextLocaleDefinition.GetCurrentLocaleText(_specificTarget.name));

        // The star sits to the left of the condition text by that text's width, and the underline
        // spans the condition text, the star and 3 more units.
        _star.transform.SetLocalX(-_textCondition.renderer.bounds.size.x);
        _line.dimensions = new Vector2(_textCondition.renderer.bounds.size.x + _star.renderer.bounds.size.x + 3f, _line.dimensions.y);
    }

    public void DescCompleted(PassiveSkillDefinition psd)
    {
        _arrow.SetActive(false);
        _textGet.gameObject.SetActive(false);

        TextConditionHelper = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_UNLOCK_COND_COMPLETE");

        float minX = _textConditionHelper.transform.localPosition.x + _textConditionHelper.GetEstimatedMeshBoundsForString(_textConditionHelper.text).size.x;
        // The get label is hidden here, so the right bound is only its position and the scroll
        // area reaches to it.
        float maxX = _textGet.transform.localPosition.x;
        _movingText.transform.SetLocalX((minX + maxX) * 0.5f);
        _movingText.Length = (maxX - minX) - _movingText._kTextOffset * 2f;
        _specificTarget = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(psd.Condition.TypeTarget);
        _movingText.Text = string.Format("{0} {1}", _specificTarget.grade, TextLocaleDefinition.GetCurrentLocaleText(_specificTarget.name));

        _star.transform.SetLocalX(-_textCondition.renderer.bounds.size.x);
        _line.dimensions = new Vector2(_textCondition.renderer.bounds.size.x + _star.renderer.bounds.size.x + 3f, _line.dimensions.y);
    }

    string GetClassName(string cls)
    {
        // Text through the first underscore is dropped: "cls_warrior" looks up TEXT_CLASS_WARRIOR.
        // With no underscore IndexOf returns -1, Remove(0, 0) removes nothing, and the whole name
        // is upper-cased.
        return TextLocaleDefinition.GetCurrentLocaleText(string.Format("TEXT_CLASS_{0}", cls.Remove(0, cls.IndexOf("_") + 1).ToUpper()));
    }
}
