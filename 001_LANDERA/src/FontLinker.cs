/*
 * Holds a fixed set of tk2d text box style assets assigned in the Unity inspector on a prefab, and
 * exposes each through a read-only property. Get loads that prefab's FontLinker component from
 * Resources on every call, so callers read styles straight from the asset and not from a scene
 * instance. Fields and properties pair one to one by number, and the numbers serve only as names
 * here.
 */
using UnityEngine;

public class FontLinker : MonoBehaviour
{
    #region singleton
    /// <summary>
    /// No instance is cached: each call goes through Resources.Load, which returns null when no
    /// asset at that path carries a FontLinker component.
    /// </summary>
    public static FontLinker Get()
    {
        // The path is relative to a Resources folder and has no extension, so moving or renaming
        // the prefab makes Get return null.
        return Resources.Load<FontLinker>("UI/Common/FontLinker");
    }
    #endregion

    /// <summary>
    /// Private serialized fields let the prefab store the assignment while callers get no setter; a
    /// slot left unassigned in the inspector reads back as null through its property.
    /// </summary>
    [SerializeField] tk2dTextBoxStyleData _font1404;

    /// <summary>
    /// Unity stores each assignment under the field name, so renaming any field here drops its
    /// saved style unless the rename is migrated.
    /// </summary>
    [SerializeField] tk2dTextBoxStyleData _font1609;
    [SerializeField] tk2dTextBoxStyleData _font1610;
    [SerializeField] tk2dTextBoxStyleData _font1612;
    [SerializeField] tk2dTextBoxStyleData _font1613;
    [SerializeField] tk2dTextBoxStyleData _font1617;
    [SerializeField] tk2dTextBoxStyleData _font1626;
    [SerializeField] tk2dTextBoxStyleData _font1631;
    [SerializeField] tk2dTextBoxStyleData _font1632;
    [SerializeField] tk2dTextBoxStyleData _font1633;
    [SerializeField] tk2dTextBoxStyleData _font1635;
    [SerializeField] tk2dTextBoxStyleData _font1636;

    [SerializeField] tk2dTextBoxStyleData _font1803;
    [SerializeField] tk2dTextBoxStyleData _font1808;
    [SerializeField] tk2dTextBoxStyleData _font1809;
    [SerializeField] tk2dTextBoxStyleData _font1813;
    [SerializeField] tk2dTextBoxStyleData _font1819;
    [SerializeField] tk2dTextBoxStyleData _font1825;
    [SerializeField] tk2dTextBoxStyleData _font1832;

    [SerializeField] tk2dTextBoxStyleData _font2102;
    [SerializeField] tk2dTextBoxStyleData _font2105;
    [SerializeField] tk2dTextBoxStyleData _font2110;
    [SerializeField] tk2dTextBoxStyleData _font2111;
    [SerializeField] tk2dTextBoxStyleData _font2112;
    [SerializeField] tk2dTextBoxStyleData _font2113;
    [SerializeField] tk2dTextBoxStyleData _font2121;
    [SerializeField] tk2dTextBoxStyleData _font2122;
    [SerializeField] tk2dTextBoxStyleData _font2123;
    [SerializeField] tk2dTextBoxStyleData _font2124;
    [SerializeField] tk2dTextBoxStyleData _font2126;
    [SerializeField] tk2dTextBoxStyleData _font2129;
    [SerializeField] tk2dTextBoxStyleData _font2133;
    [SerializeField] tk2dTextBoxStyleData _font2134;
    [SerializeField] tk2dTextBoxStyleData _font2137;
    [SerializeField] tk2dTextBoxStyleData _font2138;
    [SerializeField] tk2dTextBoxStyleData _font2141;

    [SerializeField] tk2dTextBoxStyleData _font2412;

    [SerializeField] tk2dTextBoxStyleData _font2705;
    [SerializeField] tk2dTextBoxStyleData _font2707;
    [SerializeField] tk2dTextBoxStyleData _font2708;
    [SerializeField] tk2dTextBoxStyleData _font2709;
    [SerializeField] tk2dTextBoxStyleData _font2711;
    [SerializeField] tk2dTextBoxStyleData _font2712;
    [SerializeField] tk2dTextBoxStyleData _font2720;
    [SerializeField] tk2dTextBoxStyleData _font2721;

    [SerializeField] tk2dTextBoxStyleData _font3301;
    [SerializeField] tk2dTextBoxStyleData _font3302;
    [SerializeField] tk2dTextBoxStyleData _font3303;
    [SerializeField] tk2dTextBoxStyleData _font3304;

    /// <summary>
    /// Each property only returns its backing field, so within this class the styles change only
    /// through serialized data.
    /// </summary>
    public tk2dTextBoxStyleData Font1404 { get { return _font1404; } }
    public tk2dTextBoxStyleData Font1609 { get { return _font1609; } }
    public tk2dTextBoxStyleData Font1610 { get { return _font1610; } }
    public tk2dTextBoxStyleData Font1612 { get { return _font1612; } }
    public tk2dTextBoxStyleData Font1613 { get { return _font1613; } }
    public tk2dTextBoxStyleData Font1617 { get { return _font1617; } }
    public tk2dTextBoxStyleData Font1626 { get { return _font1626; } }
    public tk2dTextBoxStyleData Font1631 { get { return _font1631; } }
    public tk2dTextBoxStyleData Font1632 { get { return _font1632; } }
    public tk2dTextBoxStyleData Font1633 { get { return _font1633; } }
    public tk2dTextBoxStyleData Font1635 { get { return _font1635; } }
    public tk2dTextBoxStyleData Font1636 { get { return _font1636; } }

    public tk2dTextBoxStyleData Font1803 { get { return _font1803; } }
    public tk2dTextBoxStyleData Font1808 { get { return _font1808; } }
    public tk2dTextBoxStyleData Font1809 { get { return _font1809; } }
    public tk2dTextBoxStyleData Font1813 { get { return _font1813; } }
    public tk2dTextBoxStyleData Font1819 { get { return _font1819; } }
    public tk2dTextBoxStyleData Font1825 { get { return _font1825; } }
    public tk2dTextBoxStyleData Font1832 { get { return _font1832; } }

    public tk2dTextBoxStyleData Font2102 { get { return _font2102; } }
    public tk2dTextBoxStyleData Font2105 { get { return _font2105; } }
    public tk2dTextBoxStyleData Font2110 { get { return _font2110; } }
    public tk2dTextBoxStyleData Font2111 { get { return _font2111; } }
    public tk2dTextBoxStyleData Font2112 { get { return _font2112; } }
    public tk2dTextBoxStyleData Font2113 { get { return _font2113; } }
    public tk2dTextBoxStyleData Font2121 { get { return _font2121; } }
    public tk2dTextBoxStyleData Font2122 { get { return _font2122; } }
    /// <summary>
    /// Font2124 is listed before Font2123 here, unlike the field order; each still returns its own
    /// same-numbered field.
    /// </summary>
    public tk2dTextBoxStyleData Font2124 { get { return _font2124; } }
    public tk2dTextBoxStyleData Font2123 { get { return _font2123; } }
    public tk2dTextBoxStyleData Font2126 { get { return _font2126; } }
    public tk2dTextBoxStyleData Font2129 { get { return _font2129; } }
    public tk2dTextBoxStyleData Font2133 { get { return _font2133; } }
    public tk2dTextBoxStyleData Font2134 { get { return _font2134; } }
    public tk2dTextBoxStyleData Font2137 { get { return _font2137; } }
    public tk2dTextBoxStyleData Font2138 { get { return _font2138; } }
    public tk2dTextBoxStyleData Font2141 { get { return _font2141; } }

    public tk2dTextBoxStyleData Font2412 { get { return _font2412; } }

    public tk2dTextBoxStyleData Font2705 { get { return _font2705; } }
    public tk2dTextBoxStyleData Font2707 { get { return _font2707; } }
    public tk2dTextBoxStyleData Font2708 { get { return _font2708; } }
    public tk2dTextBoxStyleData Font2709 { get { return _font2709; } }
    public tk2dTextBoxStyleData Font2711 { get { return _font2711; } }
    public tk2dTextBoxStyleData Font2712 { get { return _font2712; } }
    public tk2dTextBoxStyleData Font2720 { get { return _font2720; } }
    public tk2dTextBoxStyleData Font2721 { get { return _font2721; } }

    public tk2dTextBoxStyleData Font3301 { get { return _font3301; } }
    public tk2dTextBoxStyleData Font3302 { get { return _font3302; } }
    public tk2dTextBoxStyleData Font3303 { get { return _font3303; } }
    public tk2dTextBoxStyleData Font3304 { get { return _font3304; } }
}
