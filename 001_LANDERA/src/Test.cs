/*
 * Attaches an empty Start to a GameObject; it does nothing.
 */
using UnityEngine;

public class Test : MonoBehaviour {
    void Start() {
    }
}
