/*
 * Five Facebook picture type choices, with Default first at value zero.
 */
namespace WELROFEN {

    public enum LCFacebookPictureType
    {
        Default,
        Square,
        Small,
        Normal,
        Large
    }
}
