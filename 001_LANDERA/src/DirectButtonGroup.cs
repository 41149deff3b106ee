/*
 * Holds inspector references to a tk2d layout sizer and to four GameObjects named for sister room,
 * weapon, unit and quest.
 */
using UnityEngine;

public class DirectButtonGroup : MonoBehaviour
{
    public tk2dUILayoutContainerSizer container;

    [SerializeField]
    GameObject sisterRoom_new;
    [SerializeField]
    GameObject weapon_new;
    [SerializeField]
    GameObject unit_new;
    [SerializeField]
    GameObject quest_new;

    public void Refresh_NewState()
    {
    }
}
