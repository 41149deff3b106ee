// Stand-in for 2D Toolkit's camera (tk2dCamera): keeps its native resolution and zoom; made on a new
// object when the scene has none. Nothing is drawn.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	private static tk2dCamera instance;

	public static tk2dCamera Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(tk2dCamera)) as tk2dCamera;
				if (instance == null) instance = new GameObject("tk2dCamera").AddComponent<tk2dCamera>();
			}
			return instance;
		}
	}

	public int nativeResolutionWidth;
	public int nativeResolutionHeight;
	public bool forceResolutionInEditor;
	public float ZoomFactor = 1;

	protected void OnDestroy()
	{
		if (instance == this) instance = null;
	}
}
