/*
 * One post row in a discussion list. Set fills the level, name, body, date and like count from a
 * UnitDiscussionDefinition, resizes the two background sprites to the body's line count, and
 * exposes the resulting height as DimensionsY. The like and delete handlers send the post's ID to
 * UnitDiscussionMgr.Shared. Before liking, the like path rejects players below level 7, repeat
 * likes and the player's own posts.
 */
using System;
using UnityEngine;

public class UnitDiscussionItem : MonoBehaviour
{
    #region Const
    /// <summary>
    /// These are the background heights for up to two body lines; each line beyond two adds
    /// _kADDITIONAL_HEIGHT_PER_LINE.
    /// </summary>
    private const float _kBASE_HEIGHT0 = 22f;
    private const float _kBASE_HEIGHT1 = 20f;
    private const float _kADDITIONAL_HEIGHT_PER_LINE = 10f;
    #endregion

    #region Field
    [SerializeField] private tk2dSlicedSprite _sprBG0;
    [SerializeField] private tk2dSlicedSprite _sprBG1;
    [SerializeField] private tk2dSprite _sprBest;
    [SerializeField] private tk2dTextMesh _txtLevel;
    [SerializeField] private DynamicText _txtName;
    [SerializeField] private DynamicText _txtBody;
    [SerializeField] private tk2dTextMesh _txtDate;
    [SerializeField] private tk2dTextMesh _txtDDabongCnt;
    [SerializeField] private GameObject _goBtnDelete;

    private UnitDiscussionDefinition _definition;
    private float _dimensionsY;
    #endregion

    #region Property
    public float DimensionsY
    {
        get
        {
            return _dimensionsY;
        }
    }
    #endregion

    #region Public Method
    public void Set(UnitDiscussionDefinition definition)
    {
        // Passing the same definition again returns at once without refreshing anything.
        if (_definition == definition)
        {
            return;
        }

        _definition = definition;

        // CreatedTimestamp must parse as a number in the invariant culture, and double.Parse
        // throws on a malformed string. The date is shown as a four-digit year, a two-digit month
        // and a two-digit day separated by slashes.
        DateTime datetime = KyUtil.UnixTimeStampToDateTime(double.Parse(definition.CreatedTimestamp, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
        _txtDate.text = string.Format("{0:0000}/{1:00}/{2:00}", datetime.Year, datetime.Month, datetime.Day);

        _txtBody.Text = definition.TxtBody;
        // Own posts get a 466-pixel wrap width; other posts keep whatever width the text already
        // had.
        if (definition.IsMine)
        {
            _txtBody._wordWrapWidth = 466;
            _txtBody.SysFontText.MaxWidthPixels = 466;
        }
        // The line count is the text height divided by 24 with integer division. For example, 120
        // px gives 5 lines, so _dimensionsY is 22 + 3*10 = 52 and _sprBG1 gets 20 + 3*10 = 50,
        // while 1 or 2 lines keep the base heights.
        int lineCount = _txtBody.SysFontText.TextHeightPixels / 24;
        _dimensionsY = _kBASE_HEIGHT0 + (lineCount > 2 ? lineCount - 2 : 0) * _kADDITIONAL_HEIGHT_PER_LINE;
        _sprBG0.dimensions = new Vector2(_sprBG0.dimensions.x, _dimensionsY);
        // Aligns the marker's top edge with the top of the resized background, using the height
        // scaled by 3.
        _sprBest.transform.SetLocalY(_dimensionsY * 3f * 0.5f - _sprBest.renderer.bounds.extents.y);
        _sprBest.gameObject.SetActive(definition.IsBest);

        float offsetY = _kBASE_HEIGHT1 + (lineCount > 2 ? lineCount - 2 : 0) * _kADDITIONAL_HEIGHT_PER_LINE;
        _sprBG1.dimensions = new Vector2(_sprBG1.dimensions.x, offsetY);
        // The delete button also subtracts the best marker's half-height, so the two share the
        // same Y.
        _goBtnDelete.transform.SetLocalY(_dimensionsY * 3f * 0.5f - _sprBest.renderer.bounds.extents.y);

        _txtLevel.text = ("LV" + definition.Level.ToString());
        _txtName.Text = definition.Name;
        _txtDDabongCnt.text = definition.DDabongCnt.ToString();
        _goBtnDelete.SetActive(definition.IsMine);
    }

    public void UpdateDDabongCnt()
    {
        // This needs an earlier Set, since _definition is null until then; it re-reads the count
        // from that definition.
        _txtDDabongCnt.text = _definition.DDabongCnt.ToString();
    }

    public void tk2dEvent_Like()
    {
        // The checks run in order (level under 7, already recommended, own post), and the first
        // one that fails shows its popup and returns. Only a post that passes all three is liked.
        if (PlayerInfo.Shared.Level < 7)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_RCMD_NOT_LV7"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_RCMD_NOT_LV7_DSEC"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
                                               SimpleMessageBoxPopup.Style.CONFIRM,
                                               null, null);
            return;
        }

        if (_definition.IsRecommend)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_DOUBLE_RCMD"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_DOUBLE_RCMD_DSEC"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
                                               SimpleMessageBoxPopup.Style.CONFIRM,
                                               null, null);
            return;
        }

        if (_definition.IsMine)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_RCMD_MY_POST"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_RCMD_MY_POST_DSEC"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                                               TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
                                               SimpleMessageBoxPopup.Style.CONFIRM,
                                               null, null);
            return;
        }
        
        UnitDiscussionMgr.Shared.Like(_definition.ID);
    }

    public void tk2dEvent_Delete()
    {
        // Sends the ID without checks of its own; Set shows this button only when IsMine is true.
        UnitDiscussionMgr.Shared.Delete(_definition.ID);
    }
    #endregion
}
