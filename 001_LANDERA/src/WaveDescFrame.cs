using UnityEngine;

/// <summary>
/// The "wave n / max" frame that slides in at the start of each wave; its size in pixels.
/// </summary>
public class WaveDescFrame : MonoBehaviour
{
	public const float kSIZE_X = 240f;
	public const float kSIZE_Y = 60f;
}
