// Stand-in for the SysFont plugin's SysFont component, which DynamicText requires beside its
// SysFontText: it loads the system font, and holds nothing the game reads.
using UnityEngine;

public class SysFont : MonoBehaviour
{
}
