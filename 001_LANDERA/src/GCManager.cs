/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

public class GCManager : MonoBehaviour {
}
