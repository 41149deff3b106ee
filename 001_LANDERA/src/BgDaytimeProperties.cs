/*
 * Per-object depth; the daytime test passes depth / 100 to the shader's _Depth.
 */
using UnityEngine;

public class BgDaytimeProperties : MonoBehaviour
{
	public float depth;
}
