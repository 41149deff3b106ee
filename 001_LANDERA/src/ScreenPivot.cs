/*
 * Places this object once, in Start, at a margin from an edge of the camera's view, with positions
 * measured from the view center. The horizontal and vertical axes are set independently, each from
 * an edge choice and a unit of pixels or percent of the view size, while z is kept.
 */
using System;
using UnityEngine;

public class ScreenPivot : MonoBehaviour
{
    public HorizontalLayout horizontalLayout = HorizontalLayout.LEFT;
    public LayoutUnit horizontalLayoutUnit = LayoutUnit.PIXEL;
    public float horizontalMargin;

    public VerticalLayout verticalLayout = VerticalLayout.TOP;
    public LayoutUnit verticalLayoutUnit = LayoutUnit.PIXEL;
    public float verticalMargin;

    protected void UpdateLayout()
    {
        // Any exception, for instance from a null ScreenHelper.Shared, is logged and leaves the
        // position as it was.
        try
        {
            float pos_x = base.gameObject.LocalX();
            float pos_y = base.gameObject.LocalY();
            Vector2 camera_view_size = ScreenHelper.Shared.CameraViewSize;

            // Layout values other than those handled leave the current x unchanged; the same holds
            // for y below.
            switch (horizontalLayout)
            {
                case HorizontalLayout.LEFT:
                    {
                        switch (horizontalLayoutUnit)
                        {
                            case LayoutUnit.PIXEL:
                                // Pixel margins on x are multiplied by ScaleMultiplierForGuide;
                                // e.g. a 1200-wide view, a margin of 20 and a multiplier of 1.5
                                // give -600 + 30 = -570.
                                pos_x = (-camera_view_size.x / 2f) + (horizontalMargin * ScreenHelper.Shared.ScaleMultiplierForGuide);
                                break;

                            case LayoutUnit.PERCENT:
                                // Percent margins are a share of the view width: 10 percent of
                                // 1200 gives -600 + 120 = -480.
                                pos_x = (-camera_view_size.x / 2f) + camera_view_size.x * horizontalMargin / 100f;
                                break;
                        }
                    }
                    break;

                case HorizontalLayout.RIGHT:
                    {
                        switch (horizontalLayoutUnit)
                        {
                            case LayoutUnit.PIXEL:
                                // RIGHT mirrors LEFT, measuring inward from plus half the width.
                                pos_x = (camera_view_size.x / 2f) - (horizontalMargin * ScreenHelper.Shared.ScaleMultiplierForGuide);
                                break;

                            case LayoutUnit.PERCENT:
                                pos_x = (camera_view_size.x / 2f) - camera_view_size.x * horizontalMargin / 100f;
                                break;
                        }
                    }
                    break;
            }

            switch (verticalLayout)
            {
                case VerticalLayout.TOP:
                    {
                        switch (verticalLayoutUnit)
                        {
                            case LayoutUnit.PIXEL:
                                // Vertical pixel margins are used without the guide multiplier;
                                // e.g. an 800-high view with a margin of 40 puts the object at 400
                                // - 40 = 360.
                                pos_y = (camera_view_size.y / 2f) - verticalMargin;
                                break;

                            case LayoutUnit.PERCENT:
                                pos_y = (camera_view_size.y / 2f) - camera_view_size.y * verticalMargin / 100f;
                                break;
                        }
                    }
                    break;

                case VerticalLayout.BOTTOM:
                    {
                        switch (verticalLayoutUnit)
                        {
                            case LayoutUnit.PIXEL:
                                pos_y = (-camera_view_size.y / 2f) + verticalMargin;
                                break;

                            case LayoutUnit.PERCENT:
                                pos_y = (-camera_view_size.y / 2f) + camera_view_size.y * verticalMargin / 100f;
                                break;
                        }
                    }
                    break;
            }

            base.transform.localPosition = new Vector3(pos_x, pos_y, base.transform.localPosition.z);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }

    // Use this for initialization
    void Awake()
    {

    }

    void Start()
    {
        // Only Start calls UpdateLayout here; the method is protected, so a subclass can run it
        // again.
        UpdateLayout();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
