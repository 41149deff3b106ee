/*
 * Lays out a tooltip-style panel whose localised texts are stacked upward from the bottom:
 * sub-description first, description above it, name on top. SetDirection has to run before
 * SetTextID, because SetTextID reads the stored direction to keep the background on screen. For
 * Upper it is kept inside horizontally and for Side_Left vertically, with a 30-unit margin from
 * the tk2d camera's native-resolution edges. The description texts are shown through
 * AlphaTextStream components whose objects are deactivated when their text is absent, and the text
 * meshes' own renderers are disabled once measured.
 */
using UnityEngine;

public class IconDescriptionMoving : MonoBehaviour
{
    public enum Direction
    {
        Upper, Side_Left
    }

    [SerializeField]
    tk2dSlicedSprite bg;

    [SerializeField]
    tk2dTextMesh txtName;
    
    [SerializeField]
    tk2dTextMesh txtDesc;

    [SerializeField]
    tk2dTextMesh txtSubDesc;

    [SerializeField]
    AlphaTextStream _descStream;

    [SerializeField]
    AlphaTextStream _subDescStream;

    [SerializeField]
    public int _minWidth;
    [SerializeField]
    public int _maxHeight;

    [SerializeField]
    Transform _trPoint;

    Direction _direction;

    /// <summary>
    /// Side_Left puts _trPoint at the origin, unrotated, and shifts the background left by half the
    /// minimum width plus 6. Upper raises _trPoint 9 units and turns it 270 degrees, leaving the
    /// background's x to SetTextID.
    /// </summary>
    public void SetDirection(Direction d)
    {
        _direction = d;

        switch (d)
        {
            case Direction.Side_Left:
                _trPoint.localPosition = Vector3.zero;
                _trPoint.localRotation = Quaternion.EulerAngles(0, 0, 0);
                bg.transform.SetLocalX(_minWidth / -2f - 6);
                break;

            case Direction.Upper:
                _trPoint.localPosition = new Vector3(0, 9, 0);
                _trPoint.localRotation = Quaternion.Euler(0, 0, 270);
                break;

            default:
                break;
        }
    }

    public void SetTextID(string name, string desc, string subDesc)
    {
        string text;

        // currPos starts 9 units in from the background's left edge and 9 units up. Each shown
        // text is placed at it, then currPos climbs by that text's rendered height.
        Vector3 currPos = new Vector3(_minWidth / -2f + 9, 9, 0);

        string str_subdesc = null;
        if (subDesc != null)
            str_subdesc = TextLocaleDefinition.GetCurrentLocaleText(subDesc);

        if (!string.IsNullOrEmpty(str_subdesc))
        {
            txtSubDesc.wordWrapWidth = _minWidth - 25;

            text = txtSubDesc.FormatText(str_subdesc);
            txtSubDesc.text = text;
            // Commit rebuilds the mesh so that renderer.bounds below measures the new text rather
            // than the previous one.
            txtSubDesc.Commit();

            _subDescStream.gameObject.SetActive(true);
            _subDescStream.SetText(text);

            _subDescStream.transform.localPosition = currPos;

            currPos.y += (txtSubDesc.renderer.bounds.extents.y * 2.0f);

            txtSubDesc.renderer.enabled = false;
        }
        else
        {
            _subDescStream.gameObject.SetActive(false);
        }

        string str_desc = null;
        if (desc != null)
            str_desc = TextLocaleDefinition.GetCurrentLocaleText(desc);

        if (!string.IsNullOrEmpty(str_desc))
        {
            txtDesc.wordWrapWidth = _minWidth - 25;

            text = txtDesc.FormatText(str_desc);
            txtDesc.text = text;
            txtDesc.Commit();

            _descStream.gameObject.SetActive(true);
            _descStream.SetText(text);

            _descStream.transform.localPosition = currPos;

            currPos.y += (txtDesc.renderer.bounds.extents.y * 2.0f);

            txtDesc.renderer.enabled = false;
        }
        else
        {
            _descStream.gameObject.SetActive(false);
        }
        

        string str_name = null;
        if (name != null)
            str_name = TextLocaleDefinition.GetCurrentLocaleText(name);

        // The name is neither committed nor measured; when shown it adds a fixed 30 units.
        if (!string.IsNullOrEmpty(str_name))
        {
            txtName.text = str_name;

            txtName.gameObject.transform.localPosition = currPos;

            currPos.y += 30;
        }

        // Width is the minimum width and height is everything stacked so far, both stored at a
        // third.
        bg.dimensions = new Vector2(_minWidth / 3f, currPos.y / 3.0f);
        switch (_direction)
        {
            case Direction.Upper:
                // If the panel's left edge falls past the screen's left edge plus 30, the
                // background shifts right by the overshoot; the right edge is handled the same way
                // in mirror. Example: native width 960, _minWidth 200, local x -400. The left edge
                // at -500 is below -450, so the background moves to x 50.
                if (transform.localPosition.x - (_minWidth / 2) < (tk2dCamera.Instance.nativeResolutionWidth / -2) + 30)
                {
                    bg.transform.SetLocalX(((tk2dCamera.Instance.nativeResolutionWidth / -2) + 30) - (transform.localPosition.x - (_minWidth / 2)));
                }
                else if (transform.localPosition.x + (_minWidth / 2) > (tk2dCamera.Instance.nativeResolutionWidth / 2) - 30)
                {
                    bg.transform.SetLocalX(((tk2dCamera.Instance.nativeResolutionWidth / 2) - 30) - (transform.localPosition.x + (_minWidth / 2)));
                }
                else
                {
                    bg.transform.SetLocalX(0.0f);
                }
                break;

            case Direction.Side_Left:
                // Centres the background vertically on the panel, then pushes it by however far
                // its bottom or top passes the 30-unit screen margin.
                bg.transform.SetLocalY(currPos.y / -2.0f);
                if (transform.localPosition.y - (currPos.y / 2.0f) < (tk2dCamera.Instance.nativeResolutionHeight / -2) + 30)
                {
                    bg.transform.AddLocalY(((tk2dCamera.Instance.nativeResolutionHeight / -2) + 30) - (transform.localPosition.y - (currPos.y / 2.0f)));
                }
                else if (transform.localPosition.y + (currPos.y / 2.0f) > (tk2dCamera.Instance.nativeResolutionHeight / 2) - 30)
                {
                    bg.transform.AddLocalY(((tk2dCamera.Instance.nativeResolutionHeight / 2) - 30) - (transform.localPosition.y + (currPos.y / 2.0f)));
                }                
                break;

            default:
                break;
        }
    }

    public static IconDescriptionMoving New()
    {
        GameObject gameObject = Instantiate(Resources.Load("UI/Common/IconDescriptionMoving")) as GameObject;

        IconDescriptionMoving iconDescription = gameObject.GetComponent<IconDescriptionMoving>();

        return iconDescription;
    }
}
